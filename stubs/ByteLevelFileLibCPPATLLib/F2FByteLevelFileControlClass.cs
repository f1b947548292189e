// Replacement for the larger program's ByteLevelFileLibCPPATL COM component
// (F2FByteLevelFileControlClass: byte-level file definitions and diffs), written over System.IO.
// It builds into ByteLevelFileLibCPPATLLib's project, beside that part's event provider.
//
// Definition (as 003's CompressedBackupStream writes it): int32 library version, then records of
//   int32 type (0), int64 start, int32 length, uint32 weak checksum, 32 ASCII chars strong hash.
// The weak checksum is the rolling rsync/Adler sum (a | b << 16, mod 2^16) of the block; the
// strong hash the block's MD5 in upper-case hex.
// Diff (GetDiffBytes): int32 diff version, int64 length of the new file, then operations:
//   byte 0 (copy): int64 start, int32 length of a block of the version the definition describes;
//   byte 1 (data): int32 length, then that many bytes of the new file.
// The CRC of a diff is the CRC-32 (IEEE) of its bytes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ByteLevelFileLibCPPATLLib
{
    public class F2FByteLevelFileControlClass
    {
        const int LibraryVersion = 1;
        const int HashLength = 32;
        const int MaxDataBlock = 65536;
        const uint ERROR_FILE_NOT_FOUND = 2;
        const uint ERROR_INVALID_DATA = 13;

        class BlockDef
        {
            public long Start;
            public int Length;
            public uint Checksum;
            public string Hash;
        }

        byte[] m_diff;
        int m_diffPos;

        public void GetByteLevelLibVersion(out int iVersion)
        {
            iVersion = LibraryVersion;
        }

        /// <summary>The weak checksum and strong hash of a block (the first uiLength bytes of the byte[] buffer).</summary>
        public void ComputeFileDef_ByteArray(ref object buffer, uint uiLength, out string szStrongHash, out uint uiChecksum)
        {
            byte[] bytes = (byte[])buffer;
            uiChecksum = WeakChecksum(bytes, 0, (int)uiLength);
            szStrongHash = StrongHash(bytes, 0, (int)uiLength);
        }

        /// <summary>Diffs the file against the blocks of both definition files.</summary>
        public uint ComputeFileDiff_File(int iDiffVersion, string szFilePath, string szDefinitionPath, string szPreviousDiffDefinition)
        {
            byte[] definition = File.Exists(szDefinitionPath) ? File.ReadAllBytes(szDefinitionPath) : new byte[0];
            byte[] previous = File.Exists(szPreviousDiffDefinition) ? File.ReadAllBytes(szPreviousDiffDefinition) : new byte[0];
            uint uiCRC;
            return ComputeDiff(iDiffVersion, szFilePath, definition, definition.Length, previous, previous.Length, out uiCRC);
        }

        /// <summary>Diffs the file against the blocks of both definitions.</summary>
        public uint ComputeFileDiff_ByteArray(int iDiffVersion, string szFilePath, ref object definition, int iDefinitionLength,
            ref object previousDiffDefinition, int iPreviousDiffDefinitionLength, out uint uiCRC)
        {
            return ComputeDiff(iDiffVersion, szFilePath, (byte[])definition, iDefinitionLength,
                (byte[])previousDiffDefinition, iPreviousDiffDefinitionLength, out uiCRC);
        }

        public void GetDiffLength(out int iLengthHigh, out uint uiLengthLow)
        {
            long length = m_diff == null ? 0 : m_diff.Length;
            iLengthHigh = (int)(length >> 32);
            uiLengthLow = (uint)(length & 0xFFFFFFFF);
        }

        /// <summary>Copies the next bytes of the diff into the byte[] buffer.</summary>
        public void GetDiffBytes(int iUseCachedKey, ref object buffer, int iBytesToRead, out uint uiBytesRead)
        {
            byte[] bytes = (byte[])buffer;
            int count = m_diff == null ? 0 : Math.Min(Math.Min(iBytesToRead, bytes.Length), m_diff.Length - m_diffPos);
            if (count > 0)
            {
                Buffer.BlockCopy(m_diff, m_diffPos, bytes, 0, count);
                m_diffPos += count;
            }
            uiBytesRead = (uint)count;
        }

        public void DiffStream_Close()
        {
            m_diff = null;
            m_diffPos = 0;
        }

        /// <summary>
        /// Server side: reads the diff in szDiffPath from iDiffOffset and the definition of its base
        /// version in szDefinitionPath, and writes the new version's definition over the latter
        /// (a copied block keeps its record, new data gets records of its own).
        /// </summary>
        public uint ComputeDiffDefinition(int iVersion, string szDiffPath, string szDefinitionPath, int iDiffOffset,
            out uint uiMaximumRevInDiff, out uint uiMinimumRevIsDataFirstRev)
        {
            uiMaximumRevInDiff = UInt32.MaxValue;
            uiMinimumRevIsDataFirstRev = UInt32.MaxValue;
            try
            {
                byte[] definition = File.Exists(szDefinitionPath) ? File.ReadAllBytes(szDefinitionPath) : new byte[0];
                Dictionary<long, BlockDef> byStart = new Dictionary<long, BlockDef>();
                foreach (BlockDef block in ReadDefinition(definition, definition.Length))
                {
                    byStart[block.Start] = block;
                }

                MemoryStream output = new MemoryStream();
                BinaryWriter writer = new BinaryWriter(output);
                writer.Write(LibraryVersion);
                using (FileStream diff = new FileStream(szDiffPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    diff.Position = iDiffOffset;
                    BinaryReader reader = new BinaryReader(diff);
                    reader.ReadInt32();
                    reader.ReadInt64();
                    long position = 0;
                    while (diff.Position < diff.Length)
                    {
                        byte op = reader.ReadByte();
                        if (op == 0)
                        {
                            long start = reader.ReadInt64();
                            int length = reader.ReadInt32();
                            BlockDef block;
                            if (!byStart.TryGetValue(start, out block) || block.Length != length)
                            {
                                return ERROR_INVALID_DATA;
                            }
                            WriteRecord(writer, position, length, block.Checksum, block.Hash);
                            position += length;
                        }
                        else if (op == 1)
                        {
                            int length = reader.ReadInt32();
                            byte[] data = reader.ReadBytes(length);
                            if (data.Length != length)
                            {
                                return ERROR_INVALID_DATA;
                            }
                            for (int offset = 0; offset < length; offset += MaxDataBlock)
                            {
                                int blockLength = Math.Min(MaxDataBlock, length - offset);
                                WriteRecord(writer, position, blockLength, WeakChecksum(data, offset, blockLength), StrongHash(data, offset, blockLength));
                                position += blockLength;
                            }
                        }
                        else
                        {
                            return ERROR_INVALID_DATA;
                        }
                    }
                }
                File.WriteAllBytes(szDefinitionPath, output.ToArray());
                uiMaximumRevInDiff = (uint)iVersion;
                uiMinimumRevIsDataFirstRev = (uint)iVersion;
                return 0;
            }
            catch (FileNotFoundException)
            {
                return ERROR_FILE_NOT_FOUND;
            }
            catch (Exception)
            {
                return ERROR_INVALID_DATA;
            }
        }

        uint ComputeDiff(int iDiffVersion, string szFilePath, byte[] definition, int iDefinitionLength,
            byte[] previous, int iPreviousLength, out uint uiCRC)
        {
            uiCRC = 0;
            DiffStream_Close();
            byte[] file;
            try
            {
                using (FileStream fs = new FileStream(szFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    file = new byte[fs.Length];
                    int read = 0;
                    while (read < file.Length)
                    {
                        int n = fs.Read(file, read, file.Length - read);
                        if (n <= 0) break;
                        read += n;
                    }
                }
            }
            catch (Exception)
            {
                return ERROR_FILE_NOT_FOUND;
            }

            // Known blocks by length, then by weak checksum.
            Dictionary<int, Dictionary<uint, List<BlockDef>>> blocks = new Dictionary<int, Dictionary<uint, List<BlockDef>>>();
            List<BlockDef> known = ReadDefinition(definition, iDefinitionLength);
            known.AddRange(ReadDefinition(previous, iPreviousLength));
            foreach (BlockDef block in known)
            {
                Dictionary<uint, List<BlockDef>> byChecksum;
                if (!blocks.TryGetValue(block.Length, out byChecksum))
                {
                    blocks[block.Length] = byChecksum = new Dictionary<uint, List<BlockDef>>();
                }
                List<BlockDef> list;
                if (!byChecksum.TryGetValue(block.Checksum, out list))
                {
                    byChecksum[block.Checksum] = list = new List<BlockDef>();
                }
                list.Add(block);
            }
            List<int> lengths = new List<int>(blocks.Keys);
            lengths.Sort((x, y) => y.CompareTo(x));

            MemoryStream output = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(output);
            writer.Write(iDiffVersion);
            writer.Write((long)file.Length);

            // One rolling checksum per block length, kept for the window at position pos.
            uint[] a = new uint[lengths.Count];
            uint[] b = new uint[lengths.Count];
            int pos = 0;
            int literalStart = 0;
            bool fresh = true;
            while (pos < file.Length)
            {
                BlockDef match = null;
                for (int i = 0; i < lengths.Count && match == null; i++)
                {
                    int length = lengths[i];
                    if (pos + length > file.Length)
                    {
                        continue;
                    }
                    if (fresh)
                    {
                        Sums(file, pos, length, out a[i], out b[i]);
                    }
                    List<BlockDef> candidates;
                    if (blocks[length].TryGetValue((a[i] & 0xFFFF) | (b[i] << 16), out candidates))
                    {
                        string hash = StrongHash(file, pos, length);
                        match = candidates.Find(c => c.Hash == hash);
                    }
                }
                if (match != null)
                {
                    WriteData(writer, file, literalStart, pos - literalStart);
                    writer.Write((byte)0);
                    writer.Write(match.Start);
                    writer.Write(match.Length);
                    pos += match.Length;
                    literalStart = pos;
                    fresh = true;
                    continue;
                }
                // Roll every window one byte on.
                for (int i = 0; i < lengths.Count; i++)
                {
                    int length = lengths[i];
                    if (pos + length < file.Length)
                    {
                        uint outByte = file[pos];
                        uint inByte = file[pos + length];
                        a[i] = (a[i] - outByte + inByte) & 0xFFFF;
                        b[i] = (b[i] - (uint)length * outByte + a[i]) & 0xFFFF;
                    }
                }
                fresh = false;
                pos++;
            }
            WriteData(writer, file, literalStart, file.Length - literalStart);

            m_diff = output.ToArray();
            m_diffPos = 0;
            uiCRC = Crc32(m_diff);
            return 0;
        }

        static void WriteData(BinaryWriter writer, byte[] file, int start, int length)
        {
            if (length > 0)
            {
                writer.Write((byte)1);
                writer.Write(length);
                writer.Write(file, start, length);
            }
        }

        static void WriteRecord(BinaryWriter writer, long start, int length, uint checksum, string hash)
        {
            writer.Write(0);
            writer.Write(start);
            writer.Write(length);
            writer.Write(checksum);
            writer.Write(Encoding.ASCII.GetBytes(hash));
        }

        static List<BlockDef> ReadDefinition(byte[] definition, int length)
        {
            List<BlockDef> list = new List<BlockDef>();
            const int recordLength = 4 + 8 + 4 + 4 + HashLength;
            for (int pos = 4; definition != null && pos + recordLength <= length; pos += recordLength)
            {
                BlockDef block = new BlockDef();
                block.Start = BitConverter.ToInt64(definition, pos + 4);
                block.Length = BitConverter.ToInt32(definition, pos + 12);
                block.Checksum = BitConverter.ToUInt32(definition, pos + 16);
                block.Hash = Encoding.ASCII.GetString(definition, pos + 20, HashLength);
                if (block.Length > 0)
                {
                    list.Add(block);
                }
            }
            return list;
        }

        static void Sums(byte[] data, int offset, int length, out uint a, out uint b)
        {
            a = 0;
            b = 0;
            for (int i = 0; i < length; i++)
            {
                a += data[offset + i];
                b += (uint)(length - i) * data[offset + i];
            }
            a &= 0xFFFF;
            b &= 0xFFFF;
        }

        static uint WeakChecksum(byte[] data, int offset, int length)
        {
            uint a, b;
            Sums(data, offset, length, out a, out b);
            return a | (b << 16);
        }

        static string StrongHash(byte[] data, int offset, int length)
        {
            using (MD5 md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(data, offset, length)).Replace("-", "");
            }
        }

        static uint Crc32(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte x in data)
            {
                crc ^= x;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
                }
            }
            return crc ^ 0xFFFFFFFF;
        }
    }
}
