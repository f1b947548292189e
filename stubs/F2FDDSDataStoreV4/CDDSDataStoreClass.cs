// Replacement for the larger program's F2FDDSDataStoreV4 COM component (CDDSDataStoreClass: the
// backup server's per-client data store), written over System.IO. It really keeps what it is given,
// under the folder that OpenDatabase names (<data root>\<client>, made when something is stored):
//   <set name>.lbs                backup sets: Name, ID, Flags (hex, Globals.BackupSetGlobals),
//                                 Closed, Log lines ("key=value"), read by 002's BackupSetInfo;
//   Files\<path>\<version>.dat    each version of each file in full (the diff a client sends,
//                                 applied to the version before it);
//   Files\<path>\<version>.def    its definition (what the next diff is computed against),
//                                 encrypted with the server's key as the server reads it;
//   Files\<path>\<version>.txt    its text data (OS=, MT=, SD=, BT= ... fields, '|' separated);
//   Files\<path>\<version>.sd     its security descriptor, when the client sent one;
//   Files\<path>\<version>_<CRC>_<BT high>_<BT low>_diff.lbx   the diff as the client sent it,
//                                 its CRC-32 (CRC= of the text data) in its name, which the
//                                 server's integrity check (005's FileVerification) tests.
// The diff is the byte-level library's (stubs/ByteLevelFileLibCPPATLLib): int32 version, int64
// length, then operations: 0 = int64 start, int32 length copied from the version before; 1 =
// int32 length and that many bytes. The client's temp file holds the security descriptor (SD=
// bytes, hex) ahead of the diff. Return codes are Win32 error codes (0 is success).
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace F2FDDSDataStoreV4
{
	public class CDDSDataStoreClass
	{
		const uint ERROR_SUCCESS = 0;
		const uint ERROR_FILE_NOT_FOUND = 2;
		const uint ERROR_PATH_NOT_FOUND = 3;
		const uint ERROR_INVALID_DATA = 13;
		const uint ERROR_FILE_EXISTS = 80;
		const uint ERROR_ALREADY_EXISTS = 183;
		const uint INVALID_HANDLE_VALUE = 0xFFFFFFFF;

		const uint BackupSetFlags_PendingDelete = 0x00000004;
		const uint BackupSetFlags_Incomplete = 0x00000008;

		static readonly Dictionary<string, SemaphoreSlim> s_access = new Dictionary<string, SemaphoreSlim>();

		string m_szFolder;
		string m_szClientName;
		uint m_uiMaxPreviousVersions = 2;
		List<string[]> m_found;
		int m_iFound;

		/// <summary>A path of this machine for a store path (backslashes, maybe a drive letter).</summary>
		static string ToNative(string path)
		{
			if (Path.DirectorySeparatorChar == '/')
			{
				if (path.Length > 1 && path[1] == ':')
				{
					path = path.Substring(2);
				}
				path = path.Replace('\\', '/');
			}
			return path;
		}

		string FilesFolder
		{
			get { return Path.Combine(m_szFolder, "Files"); }
		}

		/// <summary>
		/// The file's folder for a DDS path: what follows the client's name and a set's name ("CLIENT\C\a.txt",
		/// "$ROOT\CLIENT\All Files\C\a.txt" or "$ROOT\CLIENT\Nightly\C\a.txt" give C\a.txt).
		/// </summary>
		string RelativePath(string szDDSPathname)
		{
			string szSetName;
			return RelativePath(szDDSPathname, out szSetName);
		}

		/// <summary>As RelativePath; szSetName gets the named set that the path goes through, or null.</summary>
		string RelativePath(string szDDSPathname, out string szSetName)
		{
			szSetName = null;
			List<string> parts = new List<string>(szDDSPathname.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries));
			int i = parts.FindIndex(delegate(string p) { return string.Compare(p, m_szClientName, true) == 0; });
			parts.RemoveRange(0, i + 1);
			if (parts.Count > 0 && (parts[0] == "All Files" || File.Exists(SetPath(parts[0]))))
			{
				szSetName = (parts[0] == "All Files") ? null : parts[0];
				parts.RemoveAt(0);
			}
			return string.Join(Path.DirectorySeparatorChar.ToString(), parts.ToArray());
		}

		string FileFolder(string szDDSPathname)
		{
			return Path.Combine(FilesFolder, RelativePath(szDDSPathname));
		}

		static Dictionary<string, string> ParseTextData(string szTextData)
		{
			Dictionary<string, string> fields = new Dictionary<string, string>();
			foreach (string part in (szTextData ?? "").Split('|'))
			{
				int i = part.IndexOf('=');
				if (i > 0)
				{
					fields[part.Substring(0, i)] = part.Substring(i + 1);
				}
			}
			return fields;
		}

		/// <summary>The stored versions of a file, oldest first.</summary>
		static List<uint> Versions(string folder)
		{
			List<uint> versions = new List<uint>();
			if (Directory.Exists(folder))
			{
				foreach (string dat in Directory.GetFiles(folder, "*.dat"))
				{
					uint v;
					if (uint.TryParse(Path.GetFileNameWithoutExtension(dat), out v))
					{
						versions.Add(v);
					}
				}
			}
			versions.Sort();
			return versions;
		}

		/// <summary>The version backed up at szFileBackupTime (BT=), or the newest when it is empty.</summary>
		static bool FindVersion(string folder, string szFileBackupTime, out uint uiVersion)
		{
			uiVersion = 0;
			List<uint> versions = Versions(folder);
			for (int i = versions.Count - 1; i >= 0; i--)
			{
				string text = File.ReadAllText(Path.Combine(folder, versions[i] + ".txt"));
				string bt;
				if (string.IsNullOrEmpty(szFileBackupTime) || (ParseTextData(text).TryGetValue("BT", out bt) && string.Compare(bt, szFileBackupTime, true) == 0))
				{
					uiVersion = versions[i];
					return true;
				}
			}
			return false;
		}

		/// <summary>The key the server decrypts definitions with: the hash of seed 0, as the
		/// server's own password key is made.</summary>
		static SymmetricAlgorithm ServerCipher()
		{
			StringBuilder sb = new StringBuilder();
			uint[] hash = new uint[6];
			CHServices.CHGenerator generator = new CHServices.CHGenerator();
			generator.GenerateCryptohash(Encoding.ASCII.GetBytes("0"), hash);
			generator.ConvertHashToString(hash, sb, false);
			Rijndael cipher = Rijndael.Create();
			cipher.Key = Encoding.ASCII.GetBytes(sb.ToString(0, 16));
			cipher.IV = Encoding.ASCII.GetBytes(sb.ToString(16, 16));
			return cipher;
		}

		#region Store

		public uint OpenDatabase(string szPath, string szOptions)
		{
			m_szFolder = ToNative(szPath);
			m_szClientName = Path.GetFileName(m_szFolder);
			string max;
			if (ParseTextData(szOptions).TryGetValue("MaxPreviousVersions", out max))
			{
				m_uiMaxPreviousVersions = Convert.ToUInt32(max);
			}
			return ERROR_SUCCESS;
		}

		public uint CloseDatabase(string szOptions)
		{
			return ERROR_SUCCESS;
		}

		public bool WaitForAccess(uint uiTimeoutMs)
		{
			SemaphoreSlim access;
			lock (s_access)
			{
				if (!s_access.TryGetValue(m_szFolder, out access))
				{
					access = new SemaphoreSlim(1, 1);
					s_access[m_szFolder] = access;
				}
			}
			return access.Wait((int)uiTimeoutMs);
		}

		public bool ReleaseAccess()
		{
			lock (s_access)
			{
				s_access[m_szFolder].Release();
			}
			return true;
		}

		public bool GetFreeDiskSpace(string szDDSDrive, out uint ulSpaceHigh, out uint ulSpaceLow)
		{
			ulong free = (ulong)new DriveInfo(Path.GetPathRoot(Path.GetFullPath(m_szFolder))).AvailableFreeSpace;
			ulSpaceHigh = (uint)(free >> 32);
			ulSpaceLow = (uint)(free & 0xFFFFFFFF);
			return true;
		}

		public bool GetDDSTempFileName(out string szTempPathname)
		{
			string folder = Path.Combine(m_szFolder, "Temp");
			Directory.CreateDirectory(folder);
			szTempPathname = Path.Combine(folder, Guid.NewGuid().ToString("N") + ".tmp");
			File.WriteAllBytes(szTempPathname, new byte[0]);
			return true;
		}

		/// <summary>Where the diff starts in a received file: after the security descriptor.</summary>
		public uint GetFileDataStartPosition(string szDiffPathname, string szTextData, out uint uiStreamStartOffset)
		{
			string sd;
			uiStreamStartOffset = ParseTextData(szTextData).TryGetValue("SD", out sd) ? Convert.ToUInt32(sd, 16) : 0;
			return File.Exists(szDiffPathname) ? ERROR_SUCCESS : ERROR_FILE_NOT_FOUND;
		}

		/// <summary>
		/// Stores a new version of szOriginalPathname: the diff (LBX, after its security descriptor)
		/// applied to the version before, the new definition (LBD) and the text data. The backup
		/// time (BT=) is returned in its two halves.
		/// </summary>
		public uint AddFile(string szOriginalPathname, string szTempLBXPathname, string szTempLBDPathname, string szTextData, string szExtension,
			uint uiVersionNumber, uint uiMaxVersionNumberFound, uint uiMinVersionNumberFound, ref uint uiBackupHigh, ref uint uiBackupLow, bool bAddToDataset)
		{
			try
			{
				string folder = FileFolder(szOriginalPathname);
				Directory.CreateDirectory(folder);
				uint start;
				GetFileDataStartPosition(szTempLBXPathname, szTextData, out start);
				byte[] received = File.ReadAllBytes(szTempLBXPathname);

				List<uint> versions = Versions(folder);
				byte[] previous = (versions.Count > 0) ? File.ReadAllBytes(Path.Combine(folder, versions[versions.Count - 1] + ".dat")) : new byte[0];
				byte[] content = ApplyDiff(received, (int)start, previous);

				string name = Path.Combine(folder, uiVersionNumber.ToString());
				if (start > 0)
				{
					byte[] sd = new byte[start];
					Array.Copy(received, sd, (int)start);
					File.WriteAllBytes(name + ".sd", sd);
				}
				File.WriteAllBytes(name + ".dat", content);
				byte[] definition = File.Exists(szTempLBDPathname) ? File.ReadAllBytes(szTempLBDPathname) : new byte[0];
				using (ICryptoTransform encryptor = ServerCipher().CreateEncryptor())
				{
					File.WriteAllBytes(name + ".def", encryptor.TransformFinalBlock(definition, 0, definition.Length));
				}
				File.WriteAllText(name + ".txt", szTextData);

				Dictionary<string, string> fields = ParseTextData(szTextData);
				string bt;
				if (fields.TryGetValue("BT", out bt) && bt.IndexOf(':') > 0)
				{
					uiBackupHigh = Convert.ToUInt32(bt.Substring(0, bt.IndexOf(':')), 16);
					uiBackupLow = Convert.ToUInt32(bt.Substring(bt.IndexOf(':') + 1), 16);
				}
				string crc;
				if (!fields.TryGetValue("CRC", out crc))
				{
					crc = Crc32(received, (int)start, received.Length - (int)start).ToString("X");
				}
				using (FileStream lbx = File.Create(string.Format("{0}_{1}_{2:X}_{3:X}_diff.lbx", name, crc, uiBackupHigh, uiBackupLow)))
				{
					lbx.Write(received, (int)start, received.Length - (int)start);
				}
				if (bAddToDataset)
				{
					AddToOpenSet(RelativePath(szOriginalPathname), name + ".dat");
				}

				// Keep the newest version and MaxPreviousVersions before it.
				versions = Versions(folder);
				for (int i = 0; i < versions.Count - (int)m_uiMaxPreviousVersions - 1; i++)
				{
					DeleteVersion(folder, versions[i]);
				}

				File.Delete(szTempLBXPathname);
				File.Delete(szTempLBDPathname);
				return ERROR_SUCCESS;
			}
			catch (Exception)
			{
				return ERROR_INVALID_DATA;
			}
		}

		static byte[] ApplyDiff(byte[] diff, int offset, byte[] previous)
		{
			MemoryStream output = new MemoryStream();
			if (diff.Length <= offset)
			{
				return output.ToArray();
			}
			using (BinaryReader reader = new BinaryReader(new MemoryStream(diff, offset, diff.Length - offset)))
			{
				reader.ReadInt32();
				reader.ReadInt64();
				while (reader.BaseStream.Position < reader.BaseStream.Length)
				{
					byte op = reader.ReadByte();
					if (op == 0)
					{
						long blockStart = reader.ReadInt64();
						int length = reader.ReadInt32();
						output.Write(previous, (int)blockStart, length);
					}
					else if (op == 1)
					{
						int length = reader.ReadInt32();
						output.Write(reader.ReadBytes(length), 0, length);
					}
					else
					{
						throw new InvalidDataException("Unknown diff operation " + op);
					}
				}
			}
			return output.ToArray();
		}

		static void DeleteVersion(string folder, uint uiVersion)
		{
			foreach (string extension in new string[] { ".dat", ".def", ".txt", ".sd" })
			{
				File.Delete(Path.Combine(folder, uiVersion + extension));
			}
			foreach (string lbx in Directory.GetFiles(folder, uiVersion + "_*.lbx"))
			{
				File.Delete(lbx);
			}
		}

		static uint Crc32(byte[] data, int offset, int count)
		{
			uint crc = 0xFFFFFFFF;
			for (int i = offset; i < offset + count; i++)
			{
				crc ^= data[i];
				for (int k = 0; k < 8; k++)
				{
					crc = ((crc & 1) != 0) ? (0xEDB88320 ^ (crc >> 1)) : (crc >> 1);
				}
			}
			return crc ^ 0xFFFFFFFF;
		}

		/// <summary>
		/// 0 when no version of the file is stored; 80 when one is, with its version and the
		/// definition its next diff is computed against.
		/// </summary>
		public uint DoesFileExist(string szDDSPathname, string szFileModifiedTime, string szLargeOriginalFileSize, uint uiSetID,
			bool ignorePreviousRTFiles, out int iVersion, out string szDefPath)
		{
			iVersion = -1;
			szDefPath = "";
			string folder = FileFolder(szDDSPathname);
			List<uint> versions = Versions(folder);
			if (versions.Count == 0)
			{
				return ERROR_SUCCESS;
			}
			uint newest = versions[versions.Count - 1];
			iVersion = (int)newest;
			szDefPath = Path.Combine(folder, newest + ".def");
			return ERROR_FILE_EXISTS;
		}

		/// <summary>The stored version as a file: its full content (FileData).</summary>
		public uint GetFileStreamData(string szDDSPathname, string szFileBackupTime, string szStreamType, out string szStreamPathname,
			out uint uiOffsetHigh, out uint uiOffsetLow, out uint uiStreamLengthHigh, out uint uiStreamLengthLow,
			out uint uiUnencryptedStreamLengthHigh, out uint uiUnencryptedStreamLengthLow, out ulong handle)
		{
			szStreamPathname = "";
			uiOffsetHigh = uiOffsetLow = uiStreamLengthHigh = uiStreamLengthLow = uiUnencryptedStreamLengthHigh = uiUnencryptedStreamLengthLow = 0;
			handle = ulong.MaxValue;
			string folder = FileFolder(szDDSPathname);
			uint uiVersion;
			if (!FindVersion(folder, szFileBackupTime, out uiVersion))
			{
				return Directory.Exists(folder) ? ERROR_FILE_NOT_FOUND : ERROR_PATH_NOT_FOUND;
			}
			szStreamPathname = Path.Combine(folder, uiVersion + ".dat");
			long length = new FileInfo(szStreamPathname).Length;
			uiStreamLengthHigh = uiUnencryptedStreamLengthHigh = (uint)(length >> 32);
			uiStreamLengthLow = uiUnencryptedStreamLengthLow = (uint)(length & 0xFFFFFFFF);
			return ERROR_SUCCESS;
		}

		/// <summary>
		/// The definition as an open handle at its start: the "offset" and length are the count of
		/// its (encrypted) bytes to read, the unencrypted length that of the plain definition.
		/// </summary>
		public uint GetDEFFileStreamData(string szDDSPathname, string szDEFFilePath, string szStreamType, out string szStreamPathname,
			out uint uiOffsetHigh, out uint uiOffsetLow, out uint uiStreamLengthHigh, out uint uiStreamLengthLow,
			out uint uiUnencryptedStreamLengthHigh, out uint uiUnencryptedStreamLengthLow, out ulong handle)
		{
			szStreamPathname = szDEFFilePath;
			uiOffsetHigh = uiOffsetLow = uiStreamLengthHigh = uiStreamLengthLow = uiUnencryptedStreamLengthHigh = uiUnencryptedStreamLengthLow = 0;
			handle = ulong.MaxValue;
			if (!File.Exists(szDEFFilePath))
			{
				return ERROR_FILE_NOT_FOUND;
			}
			byte[] encrypted = File.ReadAllBytes(szDEFFilePath);
			long plainLength;
			using (ICryptoTransform decryptor = ServerCipher().CreateDecryptor())
			{
				plainLength = decryptor.TransformFinalBlock(encrypted, 0, encrypted.Length).Length;
			}
			FileStream fs = new FileStream(szDEFFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
			handle = (ulong)(long)fs.SafeFileHandle.DangerousGetHandle();
			fs.SafeFileHandle.SetHandleAsInvalid();
			GC.SuppressFinalize(fs);
			uiOffsetLow = uiStreamLengthLow = (uint)encrypted.Length;
			uiUnencryptedStreamLengthLow = (uint)plainLength;
			return ERROR_SUCCESS;
		}

		public uint RestoreFile(string szDDSPathname, string szFileBackupTime, string szOptions, string szTempPathname)
		{
			string folder = FileFolder(szDDSPathname);
			uint uiVersion;
			if (!FindVersion(folder, szFileBackupTime, out uiVersion))
			{
				return ERROR_FILE_NOT_FOUND;
			}
			File.Copy(Path.Combine(folder, uiVersion + ".dat"), ToNative(szTempPathname), true);
			return ERROR_SUCCESS;
		}

		public uint GetFileSDData(string szDDSPathname, string szFileBackupTime, string szOptions, out object objSDData)
		{
			objSDData = null;
			string folder = FileFolder(szDDSPathname);
			uint uiVersion;
			if (!FindVersion(folder, szFileBackupTime, out uiVersion))
			{
				return ERROR_FILE_NOT_FOUND;
			}
			// A version backed up without a security descriptor has an empty one.
			string szSD = Path.Combine(folder, uiVersion + ".sd");
			objSDData = File.Exists(szSD) ? File.ReadAllBytes(szSD) : new byte[0];
			return ERROR_SUCCESS;
		}

		/// <summary>Deletes the version backed up at szFileBackupTime, or every version when it is empty; a file without versions is gone.</summary>
		public uint DeleteDDSFile(string szDDSPathname, string szFileBackupTime, bool bRecycle)
		{
			string folder = FileFolder(szDDSPathname);
			if (string.IsNullOrEmpty(szFileBackupTime))
			{
				if (!Directory.Exists(folder))
				{
					return ERROR_FILE_NOT_FOUND;
				}
				Directory.Delete(folder, true);
				return ERROR_SUCCESS;
			}
			uint uiVersion;
			if (!FindVersion(folder, szFileBackupTime, out uiVersion))
			{
				return ERROR_FILE_NOT_FOUND;
			}
			DeleteVersion(folder, uiVersion);
			if (Versions(folder).Count == 0)
			{
				// The file's last version is gone: so is the file.
				Directory.Delete(folder, true);
			}
			return ERROR_SUCCESS;
		}

		public uint DeleteDDSFolder(string szDDSPath)
		{
			string folder = FileFolder(szDDSPath);
			if (!Directory.Exists(folder))
			{
				return ERROR_PATH_NOT_FOUND;
			}
			Directory.Delete(folder, true);
			return ERROR_SUCCESS;
		}

		#endregion

		#region Finding

		/// <summary>
		/// Lists a folder of the store. The client's own folder lists its backup sets (their flags as
		/// BS_hex, the time they were made as CT=high:low and last changed, as their .lbs file was
		/// rewritten, as MT=high:low) and "All Files"; any other folder its
		/// sub-folders and each version of its files (MT=, BT=, the size; RTF for a real-time one);
		/// under a named set, only those stored while it was open.
		/// </summary>
		public uint BeginFindFiles(string szDDSPathname, string szOptions)
		{
			m_found = new List<string[]>();
			m_iFound = 0;
			string szSetName;
			string relative = RelativePath(szDDSPathname, out szSetName);
			if (!Directory.Exists(m_szFolder))
			{
				return ERROR_PATH_NOT_FOUND;
			}
			// A named set lists what its .files list holds.
			string[] setFiles = null;
			if (szSetName != null)
			{
				string files = Path.ChangeExtension(SetPath(szSetName), ".files");
				setFiles = File.Exists(files) ? File.ReadAllLines(files) : new string[0];
			}
			if (relative.Length == 0 && szDDSPathname.IndexOf("All Files") == -1 && setFiles == null)
			{
				foreach (string lbs in Directory.GetFiles(m_szFolder, "*.lbs"))
				{
					Dictionary<string, string> set = ReadSet(lbs);
					long made = File.GetCreationTime(lbs).ToFileTime();
					m_found.Add(new string[] { set["Name"], "BS_" + set["Flags"] + "\nCT=" + HiLo(made) + "\nMT=" + HiLo(File.GetLastWriteTime(lbs).ToFileTime()), "", "", "0", "" });
				}
				m_found.Add(new string[] { "All Files", "BS_0", "", "", "0", "" });
				return ERROR_SUCCESS;
			}
			string folder = Path.Combine(FilesFolder, relative);
			if (!Directory.Exists(folder))
			{
				return ERROR_PATH_NOT_FOUND;
			}
			foreach (string sub in Directory.GetDirectories(folder))
			{
				string inSet = Path.Combine(relative, Path.GetFileName(sub));
				if (setFiles != null && !Array.Exists(setFiles, delegate(string f) { return f == inSet || f.StartsWith(inSet + Path.DirectorySeparatorChar); }))
				{
					continue;
				}
				List<uint> versions = Versions(sub);
				if (versions.Count == 0)
				{
					m_found.Add(new string[] { Path.GetFileName(sub), "DIR", "", "", "0", "" });
					continue;
				}
				foreach (uint version in versions)
				{
					string file = Path.Combine(sub, version.ToString());
					Dictionary<string, string> fields = ParseTextData(File.ReadAllText(file + ".txt"));
					string mt, bt, si;
					fields.TryGetValue("MT", out mt);
					fields.TryGetValue("BT", out bt);
					// A version stored outside any backup set (SI=0) came from the client's real-time monitor.
					string type = (fields.TryGetValue("SI", out si) && si == "0") ? "RTF" : "FILE";
					m_found.Add(new string[] { Path.GetFileName(sub), type + "\nMT=" + mt + "\nBT=" + bt, bt ?? "", "", HiLo(new FileInfo(file + ".dat").Length), "" });
				}
			}
			return ERROR_SUCCESS;
		}

		static string HiLo(long value)
		{
			return Convert.ToString(value >> 32, 16) + ":" + Convert.ToString(value & 0xFFFFFFFFL, 16);
		}

		bool NextFound(out string szPathname, out string szModifiedTime, out string szBackupTime, out string szOptions, out string szSize, out string szOriginalDatafileExtensionUsed)
		{
			szPathname = szModifiedTime = szBackupTime = szOptions = szSize = szOriginalDatafileExtensionUsed = "";
			if (m_found == null || m_iFound >= m_found.Count)
			{
				return false;
			}
			string[] f = m_found[m_iFound++];
			szPathname = f[0];
			szModifiedTime = f[1];
			szBackupTime = f[2];
			szOptions = f[3];
			szSize = f[4];
			szOriginalDatafileExtensionUsed = f[5];
			return true;
		}

		public bool FindFirstFileA(out string szPathname, out string szModifiedTime, out string szBackupTime, out string szOptions, out string szSize, out string szOriginalDatafileExtensionUsed)
		{
			m_iFound = 0;
			return NextFound(out szPathname, out szModifiedTime, out szBackupTime, out szOptions, out szSize, out szOriginalDatafileExtensionUsed);
		}

		public bool FindNextFileA(out string szPathname, out string szModifiedTime, out string szBackupTime, out string szOptions, out string szSize, out string szOriginalDatafileExtensionUsed)
		{
			return NextFound(out szPathname, out szModifiedTime, out szBackupTime, out szOptions, out szSize, out szOriginalDatafileExtensionUsed);
		}

		public uint EndFindNextFile(string szOptions)
		{
			m_found = null;
			return ERROR_SUCCESS;
		}

		#endregion

		#region Backup sets

		string SetPath(string szSetName)
		{
			return Path.Combine(m_szFolder, szSetName + ".lbs");
		}

		static Dictionary<string, string> ReadSet(string lbs)
		{
			Dictionary<string, string> set = new Dictionary<string, string>();
			foreach (string line in File.ReadAllLines(lbs))
			{
				int i = line.IndexOf('=');
				if (i > 0)
				{
					set[line.Substring(0, i)] = line.Substring(i + 1);
				}
			}
			return set;
		}

		static void WriteSet(string lbs, Dictionary<string, string> set)
		{
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, string> kv in set)
			{
				lines.Add(kv.Key + "=" + kv.Value);
			}
			File.WriteAllLines(lbs, lines.ToArray());
		}

		string FindSet(uint uiSetID)
		{
			if (!Directory.Exists(m_szFolder))
			{
				return null;
			}
			foreach (string lbs in Directory.GetFiles(m_szFolder, "*.lbs"))
			{
				if (ReadSet(lbs)["ID"] == uiSetID.ToString())
				{
					return lbs;
				}
			}
			return null;
		}

		/// <summary>Lists a stored file in the open sets; the scheduler's job data (Logs\*.xml) becomes their Log.</summary>
		void AddToOpenSet(string relativePath, string szDataPathname)
		{
			if (!Directory.Exists(m_szFolder))
			{
				return;
			}
			bool bLog = relativePath.StartsWith("Logs" + Path.DirectorySeparatorChar) && relativePath.EndsWith(".xml", StringComparison.OrdinalIgnoreCase);
			foreach (string lbs in Directory.GetFiles(m_szFolder, "*.lbs"))
			{
				Dictionary<string, string> set = ReadSet(lbs);
				if (set["Closed"] == "False")
				{
					File.AppendAllText(Path.ChangeExtension(lbs, ".files"), relativePath + Environment.NewLine);
					if (bLog)
					{
						set["Log"] = szDataPathname;
						WriteSet(lbs, set);
					}
				}
			}
		}

		public uint CreateBackupSet(string szSetName, uint uiFlags, out uint uiNewSetID)
		{
			uiNewSetID = 0;
			Directory.CreateDirectory(m_szFolder);
			string lbs = SetPath(szSetName);
			if (File.Exists(lbs))
			{
				return ERROR_ALREADY_EXISTS;
			}
			uint id = 1;
			foreach (string other in Directory.GetFiles(m_szFolder, "*.lbs"))
			{
				id = Math.Max(id, Convert.ToUInt32(ReadSet(other)["ID"]) + 1);
			}
			Dictionary<string, string> set = new Dictionary<string, string>();
			set["Name"] = szSetName;
			set["ID"] = id.ToString();
			set["Flags"] = uiFlags.ToString("X");
			set["Closed"] = "False";
			WriteSet(lbs, set);
			uiNewSetID = id;
			return ERROR_SUCCESS;
		}

		/// <summary>Closes the set; a cancelled set is removed. Status INCOMPLETE flags it so.</summary>
		public uint CloseBackupSet(uint uiSetID, bool bCancel, string szStatus)
		{
			string lbs = FindSet(uiSetID);
			if (lbs == null)
			{
				return ERROR_FILE_NOT_FOUND;
			}
			if (bCancel)
			{
				File.Delete(lbs);
				File.Delete(Path.ChangeExtension(lbs, ".files"));
				return ERROR_SUCCESS;
			}
			Dictionary<string, string> set = ReadSet(lbs);
			if (string.Compare(szStatus, "INCOMPLETE", true) == 0)
			{
				set["Flags"] = (Convert.ToUInt32(set["Flags"], 16) | BackupSetFlags_Incomplete).ToString("X");
			}
			set["Closed"] = "True";
			WriteSet(lbs, set);
			return ERROR_SUCCESS;
		}

		public uint DeleteBackupSet(string szSetName)
		{
			string lbs = SetPath(szSetName);
			if (!File.Exists(lbs))
			{
				return ERROR_FILE_NOT_FOUND;
			}
			File.Delete(lbs);
			File.Delete(Path.ChangeExtension(lbs, ".files"));
			return ERROR_SUCCESS;
		}

		public uint SetBackupSetDeletePending(string szSetName, bool bDelete)
		{
			string lbs = SetPath(szSetName);
			if (!File.Exists(lbs))
			{
				return ERROR_FILE_NOT_FOUND;
			}
			Dictionary<string, string> set = ReadSet(lbs);
			uint flags = Convert.ToUInt32(set["Flags"], 16);
			flags = bDelete ? (flags | BackupSetFlags_PendingDelete) : (flags & ~BackupSetFlags_PendingDelete);
			set["Flags"] = flags.ToString("X");
			WriteSet(lbs, set);
			return ERROR_SUCCESS;
		}

		#endregion

		/// <summary>
		/// DDSMaintenance1 removes the sets flagged for deletion; RTDataDiscard removes all but the
		/// newest version of each file. Other passes have nothing to do here.
		/// </summary>
		public uint DoMaintenance(string szType, string szOptions)
		{
			if (string.Compare(szType, "DDSMaintenance1", true) == 0 && Directory.Exists(m_szFolder))
			{
				foreach (string lbs in Directory.GetFiles(m_szFolder, "*.lbs"))
				{
					if ((Convert.ToUInt32(ReadSet(lbs)["Flags"], 16) & BackupSetFlags_PendingDelete) != 0)
					{
						File.Delete(lbs);
						File.Delete(Path.ChangeExtension(lbs, ".files"));
					}
				}
			}
			else if (string.Compare(szType, "RTDataDiscard", true) == 0 && Directory.Exists(FilesFolder))
			{
				foreach (string folder in Directory.GetDirectories(FilesFolder, "*", SearchOption.AllDirectories))
				{
					List<uint> versions = Versions(folder);
					for (int i = 0; i < versions.Count - 1; i++)
					{
						DeleteVersion(folder, versions[i]);
					}
				}
			}
			return ERROR_SUCCESS;
		}
	}
}
