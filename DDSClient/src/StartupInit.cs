/*
 * Validates a registry product key by length and computes a 160-bit digest of a byte message,
 * rendered as base-32 text. Init reads a value under a local-machine key and succeeds only when
 * its upper-cased text is 39 characters long; any exception is logged and yields false.
 * GenerateCryptohash pads the message, seeds a six-word state through MDInit, runs MDCompress over
 * all but the last 64-byte block and then calls MDFinish. ConvertHashToString turns the first five
 * state words, topped up from the sixth, into 32 characters. With splitting on it yields 39
 * characters, the same length Init accepts.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Security.Cryptography;

namespace DDSClient
{
	/// <summary>
	/// This class is used to  check if everything is OK at startup
	/// </summary>
	public class StartupInit
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public StartupInit()
		{
		}

		/// <summary>
		/// Checks that the product key stored in the registry has the expected length
		/// </summary>
		public bool Init()
		{
            // Stays false unless the key is read and has the right length, so every failure path
            // returns false.
            bool bRet = false;

            try
            {
                string szSubKey = @"Software\TelroLin Software\ObnoTra\ObnoTra Client Service\";
                // Passed as the writable flag of OpenSubKey, so the key is opened read-only.
                bool bErr = false;
                object szVal = "";
                // OpenSubKey returns null when the key is absent; the following GetValue then
                // throws, and the catch turns that into a false result.
                Microsoft.Win32.RegistryKey rkey4 =
                    Microsoft.Win32.Registry.LocalMachine.OpenSubKey(szSubKey, bErr);

                //Find the stored path
                szVal = rkey4.GetValue("ProductKey");
                // A missing value makes GetValue return null, so ToString throws here and the
                // catch path is taken.
                string szTemp = szVal.ToString().ToUpper();
                rkey4.Close();

                // Only the length is checked, not the characters; 39 equals 32 digest characters
                // plus 7 dashes from ConvertHashToString with splitting on.
                if (szTemp.Length == 39)
                    bRet = true;
           }
           catch (Exception exMy)
           {
               // Logs under a fixed source name; the exception is swallowed and Init returns
               // false.
               DDSErrorLib.LBLogger lblogger = new DDSErrorLib.LBLogger(@"StartupInit Client");
               lblogger.LogException(exMy);
           }

            return bRet;
		}


        /// <summary>
        /// Hashes byteMessage into dwHash. dwHash must hold at least six elements because MDInit
        /// writes six, and its old contents are overwritten rather than combined. The project must
        /// allow unsafe code for the pointer work below.
        /// </summary>
        public void GenerateCryptohash( byte[] byteMessage, UInt32[] dwHash)
        {
            unsafe
            {
            uint luMsgLen = (uint)byteMessage.Length;
            // The pad length is 1 to 64, never 0: a 10-byte message pads by 54 to 64 bytes, and a
            // 64-byte message pads by a full 64 to 128.
            uint luPadLen = 64 - (uint)byteMessage.Length % 64;

            // As we're going to work with the amount of 64 bit blocks
            // we need to add 64 to make sure that the padded message
            // is big enough for the last step.
            if (luPadLen == 0)
                luPadLen = 64;

            uint luPaddedLen = luMsgLen + luPadLen;

            Byte[] byteMessageDataPadded = new Byte[luPaddedLen];
            byteMessage.CopyTo(byteMessageDataPadded, 0);

            // Always in range, since at least one padding byte exists; the rest of the padding
            // stays zero from array creation.
            byteMessageDataPadded[luMsgLen] = 0x8;

            // Initialize the digest buffer

            MDInit(dwHash);

            // For example, 100 bytes pad to 128, giving 2 blocks, and the loop below compresses
            // just the first; a 10-byte message gives 1 block and the loop compresses none.
            uint luBlocks = luPaddedLen / 64;
            luBlocks -= 1;

            // Pins both arrays so the garbage collector cannot move them while raw pointers into
            // them are in use.
            fixed (byte* pbMessage = byteMessageDataPadded)
            {

                fixed (UInt32* pdwHash = dwHash)
                {

                    int nHandlePadded = 0;
                    // Work each 512 bit block
                    int nLoop = 0;

                    for (nLoop = 0; nLoop != luBlocks; nLoop++)
                    {
                        // Each call reads sixteen 32-bit words, the 64 bytes at the current
                        // offset, and updates the five state words in place.
                        MDCompress(pdwHash, (UInt32*)(pbMessage + nHandlePadded));
                        nHandlePadded += 64;
                    }

                    // MDFinish derives its byte count, last-byte mask and marker bit from these
                    // fixed values; the worked numbers are traced there.
                    uint luLswlen = 511;
                    uint luMswlen = 0;

                    // Receives the start of the padded buffer and runs one or two more
                    // compressions on the state.
                    MDFinish(pdwHash, pbMessage, luLswlen, luMswlen);
                }
               }
            }
        }

        /// <summary>
        /// Consumes dwHash, shifting its words left as it runs, so the caller's array is changed.
        /// dwHash needs at least six elements because word 5 is read. szString is appended to, not
        /// cleared.
        /// </summary>
        public void ConvertHashToString(UInt32[] dwHash, StringBuilder szString, bool bSplitUpString)
        {
            int nCounter;
            int nLoop;
            UInt32 dwTemp;
            UInt32 dwTemp2;
            int nCounter2;
            Char chLetter;

            // 32 characters of 5 bits each cover the 160 bits of words 0 to 4.
            nCounter = 32;
            nCounter2 = 0;
            for (nLoop = 0; nLoop != nCounter; nLoop++)
            {
                // Takes the top 5 bits of word 0 as the next character value, 0 to 31.
                dwTemp = dwHash[0];
                dwTemp = dwTemp >> 27;
                dwTemp = dwTemp & 31;

                // Shifts words 0 to 4 left by 5 as one big-endian bit string, refilling each
                // word's low 5 bits from the top of the next. Word 5 is never shifted, so its top
                // bits feed word 4 on every pass.
                for (int i = 0; i != 5; i++)
                {
                    dwHash[i] = dwHash[i] << 5;
                    dwHash[i] = dwHash[i] & 0xffffffE0;
                    dwTemp2 = dwHash[i + 1];
                    dwTemp2 = dwTemp2 >> 27;
                    dwTemp2 = dwTemp2 & 31;
                    dwHash[i] = dwHash[i] | dwTemp2;
                }

                byte chCurrentChar = (byte)dwTemp;

                // Maps 0-9 to '0'-'9' and 10-31 to 'A'-'V'; for example, 12 gives 12 - 10 + 0x41 =
                // 0x43, which is 'C'.
                if (chCurrentChar < 10)
                {
                    int b = chCurrentChar;
                    int a = b + (int)0x30;
                    chLetter = Convert.ToChar(a);
                }
                else
                {
                    int b = chCurrentChar;
                    int a = b - 10;
                    a = a + (int)0x41;
                    chLetter = Convert.ToChar(a);
                }

                szString.Append(chLetter);

                nCounter2++;
                if (bSplitUpString == true)
                {
                    // Adds a dash after characters 4, 8, ..., 28 but not after the last, so 32
                    // characters plus 7 dashes make 39.
                    if (nCounter2 % 4 == 0 && nCounter2 != 0 && nCounter2 != nCounter)
                    {
                        szString.Append('-');
                    }
                }
            }
        }


        /// <summary>
        /// Seeds the state: MDCompress uses words 0 to 4 as its chaining values, and word 5 is read
        /// only by ConvertHashToString. The array must have six or more elements.
        /// </summary>
        private void MDInit(UInt32[] dwMDBuf)
        {

            dwMDBuf[0] = 0x67452301;
            dwMDBuf[1] = 0xefcdab89;
            dwMDBuf[2] = 0x98badcfe;
            dwMDBuf[3] = 0x10325476;
            dwMDBuf[4] = 0xc3d2e1f0;
            dwMDBuf[5] = 0x98227a3d;
        }

        /// <summary>
        /// Compresses one 16-word block X into the five state words at pdwMDBuf. Two lines run over
        /// separate copies of the state: a..e go through FF1 to FF5, and aa..ee go through FFF5
        /// down to FFF1. Each round has 16 steps with its own word order and shift amounts.
        /// </summary>
        private unsafe void MDCompress(UInt32* pdwMDBuf, UInt32* X)
        {

            UInt32 a = *pdwMDBuf;
            UInt32 b = *(pdwMDBuf + 1);
            UInt32 c = *(pdwMDBuf + 2);
            UInt32 d = *(pdwMDBuf + 3);
            UInt32 e = *(pdwMDBuf + 4);

            // The second copy feeds the parallel line, which never reads a..e.
            UInt32 aa = *pdwMDBuf;
            UInt32 bb = *(pdwMDBuf + 1);
            UInt32 cc = *(pdwMDBuf + 2);
            UInt32 dd = *(pdwMDBuf + 3);
            UInt32 ee = *(pdwMDBuf + 4);

            /* Round 1 */
            FF1(ref a, b, ref c, d, e, *X, 11);
            // Each step updates the first ref word and rotates the second by 10; the names shift
            // one position per step, so every word is updated in turn.
            FF1(ref e, a, ref b, c, d, *(X + 1), 14);
            FF1(ref d, e, ref a, b, c, *(X + 2), 15);
            FF1(ref c, d, ref e, a, b, *(X + 3), 12);
            FF1(ref b, c, ref d, e, a, *(X + 4), 5);
            FF1(ref a, b, ref c, d, e, *(X + 5), 8);
            FF1(ref e, a, ref b, c, d, *(X + 6), 7);
            FF1(ref d, e, ref a, b, c, *(X + 7), 9);
            FF1(ref c, d, ref e, a, b, *(X + 8), 11);
            FF1(ref b, c, ref d, e, a, *(X + 9), 13);
            FF1(ref a, b, ref c, d, e, *(X + 10), 14);
            FF1(ref e, a, ref b, c, d, *(X + 11), 15);
            FF1(ref d, e, ref a, b, c, *(X + 12), 6);
            FF1(ref c, d, ref e, a, b, *(X + 13), 7);
            FF1(ref b, c, ref d, e, a, *(X + 14), 9);
            FF1(ref a, b, ref c, d, e, *(X + 15), 8);

            FF2(ref e, a, ref b, c, d, *(X + 7), 7);
            FF2(ref d, e, ref a, b, c, *(X + 4), 6);
            FF2(ref c, d, ref e, a, b, *(X + 13), 8);
            FF2(ref b, c, ref d, e, a, *(X + 1), 13);
            FF2(ref a, b, ref c, d, e, *(X + 10), 11);
            FF2(ref e, a, ref b, c, d, *(X + 6), 9);
            FF2(ref d, e, ref a, b, c, *(X + 15), 7);
            FF2(ref c, d, ref e, a, b, *(X + 3), 15);
            FF2(ref b, c, ref d, e, a, *(X + 12), 7);
            FF2(ref a, b, ref c, d, e, *X, 12);
            FF2(ref e, a, ref b, c, d, *(X + 9), 15);
            FF2(ref d, e, ref a, b, c, *(X + 5), 9);
            FF2(ref c, d, ref e, a, b, *(X + 2), 11);
            FF2(ref b, c, ref d, e, a, *(X + 14), 7);
            FF2(ref a, b, ref c, d, e, *(X + 11), 13);
            FF2(ref e, a, ref b, c, d, *(X + 8), 12);

            FF3(ref d, e, ref a, b, c, *(X + 3), 11);
            FF3(ref c, d, ref e, a, b, *(X + 10), 13);
            FF3(ref b, c, ref d, e, a, *(X + 14), 6);
            FF3(ref a, b, ref c, d, e, *(X + 4), 7);
            FF3(ref e, a, ref b, c, d, *(X + 9), 14);
            FF3(ref d, e, ref a, b, c, *(X + 15), 9);
            FF3(ref c, d, ref e, a, b, *(X + 8), 13);
            FF3(ref b, c, ref d, e, a, *(X + 1), 15);
            FF3(ref a, b, ref c, d, e, *(X + 2), 14);
            FF3(ref e, a, ref b, c, d, *(X + 7), 8);
            FF3(ref d, e, ref a, b, c, *X, 13);
            FF3(ref c, d, ref e, a, b, *(X + 6), 6);
            FF3(ref b, c, ref d, e, a, *(X + 13), 5);
            FF3(ref a, b, ref c, d, e, *(X + 11), 12);
            FF3(ref e, a, ref b, c, d, *(X + 5), 7);
            FF3(ref d, e, ref a, b, c, *(X + 12), 5);

            FF4(ref c, d, ref e, a, b, *(X + 1), 11);
            FF4(ref b, c, ref d, e, a, *(X + 9), 12);
            FF4(ref a, b, ref c, d, e, *(X + 11), 14);
            FF4(ref e, a, ref b, c, d, *(X + 10), 15);
            FF4(ref d, e, ref a, b, c, *X, 14);
            FF4(ref c, d, ref e, a, b, *(X + 8), 15);
            FF4(ref b, c, ref d, e, a, *(X + 12), 9);
            FF4(ref a, b, ref c, d, e, *(X + 4), 8);
            FF4(ref e, a, ref b, c, d, *(X + 13), 9);
            FF4(ref d, e, ref a, b, c, *(X + 3), 14);
            FF4(ref c, d, ref e, a, b, *(X + 7), 5);
            FF4(ref b, c, ref d, e, a, *(X + 15), 6);
            FF4(ref a, b, ref c, d, e, *(X + 14), 8);
            FF4(ref e, a, ref b, c, d, *(X + 5), 6);
            FF4(ref d, e, ref a, b, c, *(X + 6), 5);
            FF4(ref c, d, ref e, a, c, *(X + 2), 12);

            FF5(ref b, c, ref d, e, a, *(X + 4), 9);
            FF5(ref a, b, ref c, d, e, *X, 15);
            FF5(ref e, a, ref b, c, d, *(X + 5), 5);
            FF5(ref d, e, ref a, b, c, *(X + 9), 11);
            FF5(ref c, d, ref e, a, b, *(X + 7), 6);
            FF5(ref b, c, ref d, e, a, *(X + 12), 8);
            FF5(ref a, b, ref c, d, e, *(X + 2), 13);
            FF5(ref e, a, ref b, c, d, *(X + 10), 12);
            FF5(ref d, e, ref a, b, c, *(X + 14), 5);
            FF5(ref c, d, ref e, a, b, *(X + 1), 12);
            FF5(ref b, c, ref d, e, a, *(X + 3), 13);
            FF5(ref a, b, ref c, d, e, *(X + 8), 14);
            FF5(ref e, a, ref b, c, d, *(X + 11), 11);
            FF5(ref d, e, ref a, b, c, *(X + 6), 8);
            FF5(ref c, d, ref e, a, c, *(X + 15), 5);
            FF5(ref b, c, ref d, e, a, *(X + 13), 6);

            // The parallel line starts from the untouched second copy and uses its own
            // message-word order.
            FFF5(ref aa, bb, ref cc, dd, ee, *(X + 5), 8);
            FFF5(ref ee, aa, ref bb, cc, dd, *(X + 14), 9);
            FFF5(ref dd, ee, ref aa, bb, cc, *(X + 7), 9);
            FFF5(ref cc, dd, ref ee, aa, bb, *X, 11);
            FFF5(ref bb, cc, ref dd, ee, aa, *(X + 9), 13);
            FFF5(ref aa, bb, ref cc, dd, ee, *(X + 2), 15);
            FFF5(ref ee, aa, ref bb, cc, dd, *(X + 11), 15);
            FFF5(ref dd, ee, ref aa, bb, cc, *(X + 4), 5);
            FFF5(ref cc, dd, ref ee, aa, bb, *(X + 13), 7);
            FFF5(ref bb, cc, ref dd, ee, aa, *(X + 6), 7);
            FFF5(ref aa, bb, ref cc, dd, ee, *(X + 15), 8);
            FFF5(ref ee, aa, ref bb, cc, dd, *(X + 8), 11);
            FFF5(ref dd, ee, ref aa, bb, cc, *(X + 1), 14);
            FFF5(ref cc, dd, ref ee, aa, cc, *(X + 10), 14);
            FFF5(ref bb, cc, ref dd, ee, aa, *(X + 3), 12);
            FFF5(ref aa, bb, ref cc, dd, ee, *(X + 12), 6);

            FFF4(ref ee, aa, ref bb, cc, dd, *(X + 6), 9);
            FFF4(ref dd, ee, ref aa, bb, cc, *(X + 11), 13);
            FFF4(ref cc, dd, ref ee, aa, bb, *(X + 3), 15);
            FFF4(ref bb, cc, ref dd, ee, aa, *(X + 7), 7);
            FFF4(ref aa, bb, ref cc, dd, ee, *X, 12);
            FFF4(ref ee, aa, ref bb, cc, dd, *(X + 13), 8);
            FFF4(ref dd, ee, ref aa, bb, cc, *(X + 5), 9);
            FFF4(ref cc, dd, ref ee, aa, bb, *(X + 10), 11);
            FFF4(ref bb, cc, ref dd, ee, aa, *(X + 14), 7);
            FFF4(ref aa, bb, ref cc, dd, ee, *(X + 15), 7);
            FFF4(ref ee, aa, ref bb, cc, dd, *(X + 8), 12);
            FFF4(ref dd, ee, ref aa, bb, cc, *(X + 12), 7);
            FFF4(ref cc, dd, ref ee, aa, cc, *(X + 4), 6);
            FFF4(ref bb, cc, ref dd, ee, aa, *(X + 9), 15);
            FFF4(ref aa, bb, ref cc, dd, ee, *(X + 1), 13);
            FFF4(ref ee, aa, ref bb, cc, dd, *(X + 2), 11);

            FFF3(ref dd, ee, ref aa, bb, cc, *(X + 15), 9);
            FFF3(ref cc, dd, ref ee, aa, bb, *(X + 5), 7);
            FFF3(ref bb, cc, ref dd, ee, aa, *(X + 1), 15);
            FFF3(ref aa, bb, ref cc, dd, ee, *(X + 3), 11);
            FFF3(ref ee, aa, ref bb, cc, dd, *(X + 7), 8);
            FFF3(ref dd, ee, ref aa, bb, cc, *(X + 14), 6);
            FFF3(ref cc, dd, ref ee, aa, bb, *(X + 6), 6);
            FFF3(ref bb, cc, ref dd, ee, aa, *(X + 9), 14);
            FFF3(ref aa, bb, ref cc, dd, ee, *(X + 11), 12);
            FFF3(ref ee, aa, ref bb, cc, dd, *(X + 8), 13);
            FFF3(ref dd, ee, ref aa, bb, cc, *(X + 12), 5);
            FFF3(ref cc, dd, ref ee, aa, cc, *(X + 2), 14);
            FFF3(ref bb, cc, ref dd, ee, aa, *(X + 10), 13);
            FFF3(ref aa, bb, ref cc, dd, ee, *(X + 0), 13);
            FFF3(ref ee, aa, ref bb, cc, dd, *(X + 4), 7);
            FFF3(ref dd, ee, ref aa, bb, cc, *(X + 13), 5);

            FFF2(ref cc, dd, ref ee, aa, bb, *(X + 8), 15);
            FFF2(ref bb, cc, ref dd, ee, aa, *(X + 6), 5);
            FFF2(ref aa, bb, ref cc, dd, ee, *(X + 4), 8);
            FFF2(ref ee, aa, ref bb, cc, dd, *(X + 1), 11);
            FFF2(ref dd, ee, ref aa, bb, cc, *(X + 3), 14);
            FFF2(ref cc, dd, ref ee, aa, bb, *(X + 11), 14);
            FFF2(ref bb, cc, ref dd, ee, aa, *(X + 15), 6);
            FFF2(ref aa, bb, ref cc, dd, ee, *X, 14);
            FFF2(ref ee, aa, ref bb, cc, dd, *(X + 5), 6);
            FFF2(ref dd, ee, ref aa, bb, cc, *(X + 12), 9);
            FFF2(ref cc, dd, ref ee, aa, cc, *(X + 2), 12);
            FFF2(ref bb, cc, ref dd, ee, aa, *(X + 13), 9);
            FFF2(ref aa, bb, ref cc, dd, ee, *(X + 9), 12);
            FFF2(ref ee, aa, ref bb, cc, dd, *(X + 7), 5);
            FFF2(ref dd, ee, ref aa, bb, cc, *(X + 10), 15);
            FFF2(ref cc, dd, ref ee, aa, bb, *(X + 14), 8);

            FFF1(ref bb, cc, ref dd, ee, aa, *(X + 12), 8);
            FFF1(ref aa, bb, ref cc, dd, ee, *(X + 15), 5);
            FFF1(ref ee, aa, ref bb, cc, dd, *(X + 10), 12);
            FFF1(ref dd, ee, ref aa, bb, cc, *(X + 4), 9);
            FFF1(ref cc, dd, ref ee, aa, bb, *(X + 1), 12);
            FFF1(ref bb, cc, ref dd, ee, aa, *(X + 5), 5);
            FFF1(ref aa, bb, ref cc, dd, ee, *(X + 8), 14);
            FFF1(ref ee, aa, ref bb, cc, dd, *(X + 7), 6);
            FFF1(ref dd, ee, ref aa, bb, cc, *(X + 6), 8);
            FFF1(ref cc, dd, ref ee, aa, cc, *(X + 2), 13);
            FFF1(ref bb, cc, ref dd, ee, aa, *(X + 13), 6);
            FFF1(ref aa, bb, ref cc, dd, ee, *(X + 15), 5);
            FFF1(ref ee, aa, ref bb, cc, dd, *X, 15);
            FFF1(ref dd, ee, ref aa, bb, cc, *(X + 3), 13);
            FFF1(ref cc, dd, ref ee, aa, bb, *(X + 9), 11);
            FFF1(ref bb, cc, ref dd, ee, aa, *(X + 11), 11);

            // The final mix adds each old state word to one word from each line. New word 0 is
            // held in dwTemp because old word 1 is still needed for it, and old word 0 must
            // survive until new word 4 is computed.
            UInt32 dwTemp = dd + c + *(pdwMDBuf + 1);
            *(pdwMDBuf + 1) = *(pdwMDBuf + 2) + d + ee;
            *(pdwMDBuf + 2) = *(pdwMDBuf + 3) + e + aa;
            *(pdwMDBuf + 3) = *(pdwMDBuf + 4) + a + bb;
            *(pdwMDBuf + 4) = *(pdwMDBuf + 0) + b + cc;
            *pdwMDBuf = dwTemp;
        }

        /// <summary>
        /// Builds the final block from the leading bytes at outstring and folds it, with the length
        /// words, into MDBuf through one or two compressions.
        /// </summary>
        private unsafe void MDFinish(UInt32* MDBuf, Byte* outstring, UInt32 lswlen, UInt32 mswlen)
        {
            UInt32 i, j;
            byte cbit;
            UInt32[] X = new UInt32[16];

            // Gives the number of bytes to read from the bit count: with lswlen 511, (511 + 7) / 8
            // = 64 bytes, enough to fill all 16 words.
            j = ((lswlen & 511) + 7) / 8;


            int z;
            // The last-byte mask keeps only the lswlen & 7 low bits, or all 8 when the count is
            // byte-aligned; for 511 that is 7 bits, mask 127.
            if ((lswlen & 7) != 0)
            {
                z = ((1 << ((byte)(lswlen & 7))) - 1);
            }
            else
            {
                z = 255;
            }

            cbit = Convert.ToByte(z);
            // Packs bytes little-endian into X: byte i lands in word i / 4 at bit 8 * (i % 4). The
            // last byte is masked, and the pointer is not advanced past it.
            for (i = 0; i < j; i++)
            {
                if (i == j - 1)
                {
                    X[i >> 2] = X[i >> 2] ^ (((uint)*outstring & (uint)cbit) << (8 * ((int)i & 3)));
                }
                else {
                    X[i >> 2] = X[i >> 2] ^ ((uint)*outstring++ << (8 * ((int)i & 3)));
                }
            }

            // Sets a single marker bit; for 511 it is word 15, bit 8 * 3 + 7 - 7 = 24.
            X[((lswlen >> 5) & 15)] ^= (UInt32)1 << (8 * (int)((lswlen >> 3) & 3) + 7 - (int)((lswlen)& 7));

            // When 448 or more bits are used, words 14 and 15 are taken, so this block is
            // compressed first; 511 takes this branch.
            if ((lswlen & 511) > 447)
            {
                fixed (UInt32* pnData = X)
                {
                    MDCompress(MDBuf, pnData);
                }
            }

            // X is not cleared after the first compression, so words 0 to 13 still hold the bytes
            // packed above when this block is compressed.
            X[14] = lswlen;
            X[15] = mswlen;

            fixed (UInt32* pnData = X)
            {
                MDCompress(MDBuf, pnData);
            }
        }

        /// <summary>
        /// Rotates left by n; callers pass values from 5 to 15, where both shift counts stay within
        /// 1 to 31.
        /// </summary>
        private uint ROL(uint x, uint n)
        {
            return (x << (int)n) | (x >> (32 - (int)n));
        }


        /// <summary>
        /// Bitwise parity of the three inputs.
        /// </summary>
        private uint F1(uint x, uint y, uint z)
        {
            return (x ^ y ^ z);
        }

        /// <summary>
        /// Chooses bits of y where x is set and bits of z elsewhere.
        /// </summary>
        private uint F2(uint x, uint y, uint z)
        {
            return ((x & y) | (~x & z));
        }


        /// <summary>
        /// Sets each bit where x is 1 or y is 0, then flips it where z is 1.
        /// </summary>
        private uint F3(uint x, uint y, uint z)
        {
            return ((x | ~y) ^ z);
        }

        /// <summary>
        /// Chooses bits of x where z is set and bits of y elsewhere.
        /// </summary>
        private uint F4(uint x, uint y, uint z)
        {
            return ((x & z) | (y & ~z));
        }

        /// <summary>
        /// Flips x wherever y is 1 or z is 0.
        /// </summary>
        private uint F5(uint x, uint y, uint z)
        {
            return (x ^ (y | ~z));
        }

        /// <summary>
        /// One step: adds F1 of b, c, d and the message word x to a, rotates by s, adds e, then
        /// rotates c by 10. Both a and c are ref, so the caller's state words change.
        /// </summary>
        private void FF1(ref uint a, uint b, ref uint c, uint d, uint e, uint x, uint s)
        {
            a = a + (F1(b, c, d) + x);
            a = ROL(a, s) + e;
            c = ROL(c, 10);
        }

        /// <summary>
        /// Same step shape as FF1, but adds F2 and a fixed round constant in place of x.
        /// </summary>
        private void FF2(ref uint a, uint b, ref uint c, uint d, uint e, uint x, uint s)
        {
            a = a + (F2(b, c, d) + 0x5A827999);
            a = ROL(a, s) + e;
            c = ROL(c, 10);
        }

        /// <summary>
        /// As FF2, with F3 and its own round constant.
        /// </summary>
        private void FF3(ref uint a, uint b, ref uint c, uint d, uint e, uint x, uint s)
        {
            a = a + (F3(b, c, d) + 0x6ED9EBA1);
            a = ROL(a, s) + e;
            c = ROL(c, 10);
        }

        /// <summary>
        /// As FF2, with F4 and its own round constant.
        /// </summary>
        private void FF4(ref uint a, uint b, ref uint c, uint d, uint e, uint x, uint s)
        {
            a = a + (F4(b, c, d) + 0x8F1BBCDC);
            a = ROL(a, s) + e;
            c = ROL(c, 10);
        }

        /// <summary>
        /// As FF2, with F5 and its own round constant.
        /// </summary>
        private void FF5(ref uint a, uint b, ref uint c, uint d, uint e, uint x, uint s)
        {
            a = a + (F5(b, c, d) + 0xA953FD4E);
            a = ROL(a, s) + e;
            c = ROL(c, 10);
        }

        /// <summary>
        /// Same body as FF1; used for the last round of the parallel line on aa..ee.
        /// </summary>
        private void FFF1(ref uint a, uint b, ref uint c, uint d, uint e, uint x, uint s)
        {
            a = a + (F1(b, c, d) + x);
            a = ROL(a, s) + e;
            c = ROL(c, 10);
        }

        /// <summary>
        /// Parallel-line counterpart using F2 and a separate constant.
        /// </summary>
        private void FFF2(ref uint a, uint b, ref uint c, uint d, uint e, uint x, uint s)
        {
            a = a + (F2(b, c, d) + 0x7A6D76E9);
            a = ROL(a, s) + e;
            c = ROL(c, 10);
        }

        /// <summary>
        /// Parallel-line counterpart using F3 and a separate constant.
        /// </summary>
        private void FFF3(ref uint a, uint b, ref uint c, uint d, uint e, uint x, uint s)
        {
            a = a + (F3(b, c, d) + 0x6D703EF3);
            a = ROL(a, s) + e;
            c = ROL(c, 10);
        }

        /// <summary>
        /// Parallel-line counterpart using F4 and a separate constant.
        /// </summary>
        private void FFF4(ref uint a, uint b, ref uint c, uint d, uint e, uint x, uint s)
        {
            a = a + (F4(b, c, d) + 0x5C4DD124);
            a = ROL(a, s) + e;
            c = ROL(c, 10);
        }

        /// <summary>
        /// Parallel-line counterpart using F5, applied first on aa..ee.
        /// </summary>
        private void FFF5(ref uint a, uint b, ref uint c, uint d, uint e, uint x, uint s)
        {
            a = a + (F5(b, c, d) + 0x50A28BE6);
            a = ROL(a, s) + e;
            c = ROL(c, 10);
        }

    }
}
