// Replacement for the larger program's F2FSServices COM compressor (CF2FCompressorClass), handing
// the work on to System.IO.Compression. Each buffer is compressed on its own into one frame:
// a 4-byte little-endian length, then a complete deflate stream of the buffer.
using System;
using System.IO;
using System.IO.Compression;

namespace F2FSServices
{
    public class CF2FCompressorClass
    {
        bool m_bCalcCRC;
        uint m_uiCRC;

        /// <summary>Starts a compressed stream; with bCalcCRC the CRC-32 of the raw bytes is kept.</summary>
        public bool BeginCompress(bool bCalcCRC)
        {
            m_bCalcCRC = bCalcCRC;
            m_uiCRC = 0xFFFFFFFF;
            return true;
        }

        /// <summary>Compresses the first uiLength bytes of inBuffer into one frame, handed back as a byte[] in outBuffer.</summary>
        public void GetNextCompressedBuffer(byte[] inBuffer, uint uiLength, ref object outBuffer)
        {
            if (m_bCalcCRC)
            {
                m_uiCRC = Crc32.Update(m_uiCRC, inBuffer, 0, (int)uiLength);
            }
            MemoryStream ms = new MemoryStream();
            ms.Write(new byte[4], 0, 4);
            using (DeflateStream ds = new DeflateStream(ms, CompressionMode.Compress, true))
            {
                ds.Write(inBuffer, 0, (int)uiLength);
            }
            byte[] frame = ms.ToArray();
            BitConverter.GetBytes(frame.Length - 4).CopyTo(frame, 0);
            outBuffer = frame;
        }

        /// <summary>Ends the stream; returns the CRC-32 of the raw bytes (0 when none was asked for).</summary>
        public int EndCompress()
        {
            return m_bCalcCRC ? (int)(m_uiCRC ^ 0xFFFFFFFF) : 0;
        }
    }

    /// <summary>The CRC-32 (IEEE 802.3) used over the raw data.</summary>
    static class Crc32
    {
        static readonly uint[] s_table = MakeTable();

        static uint[] MakeTable()
        {
            uint[] table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                }
                table[n] = c;
            }
            return table;
        }

        public static uint Update(uint crc, byte[] buffer, int offset, int count)
        {
            for (int i = offset; i < offset + count; i++)
            {
                crc = s_table[(crc ^ buffer[i]) & 0xFF] ^ (crc >> 8);
            }
            return crc;
        }
    }
}
