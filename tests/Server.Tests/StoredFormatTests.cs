using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using DBackupCommsEngine;
using DDSServer;
using DDSStreamWrapper;
using Xunit;

namespace Server.Tests
{
	public class StoredFormatTests
	{
		static byte[] ReadAll(Stream s, long count)
		{
			byte[] bytes = new byte[count];
			int read = 0, n;
			while (read < count && (n = s.Read(bytes, read, (int)count - read)) > 0)
			{
				read += n;
			}
			Assert.Equal(count, read);
			return bytes;
		}

		/// <summary>Stores a file as the server does with what a client sent: its diff (all new data) and definition.</summary>
		static void Store(BackupDataManager manager, byte[] content, byte[] definition)
		{
			string lbx, lbd;
			Assert.True(manager.CreateNewTempDDSFilename(@"$ROOT\PC1\", out lbx));
			Assert.True(manager.CreateNewTempDDSFilename(@"$ROOT\PC1\", out lbd));
			using (BinaryWriter w = new BinaryWriter(File.Create(lbx)))
			{
				w.Write(1);
				w.Write((long)content.Length);
				w.Write((byte)1);
				w.Write(content.Length);
				w.Write(content);
			}
			File.WriteAllBytes(lbd, definition);
			uint high = 0, low = 0;
			Assert.Equal(0u, manager.AddFile(@"PC1\C\docs\a.txt", lbx, lbd, "OS=0:12|SD=0|T=lbx|V=1|BT=1d:2f", 1, 1, ref high, ref low, true));
		}

		/// <summary>
		/// A file a client sent (its diff) is stored through the backup data manager, and read back
		/// as the server sends it on restore; its definition comes back through the server's key.
		/// </summary>
		[Fact]
		public void StoredFileAndDefinitionComeBackAsSent()
		{
			ServerFixture.Setup();
			BackupDataManager manager = new BackupDataManager(ServerFixture.DataPath);
			manager.OpenDatabase(2, "TESTSERVER");

			byte[] content = Encoding.ASCII.GetBytes("the file's content");
			byte[] definition = Encoding.ASCII.GetBytes("the definition");
			Store(manager, content, definition);

			string path;
			ulong start, length, plainLength;
			IntPtr handle;
			Assert.Equal(0u, manager.GetFileStreamData(@"$ROOT\PC1\C\docs\a.txt", "", "FileData", out path, out start, out length, out plainLength, out handle));
			CryptoStreamWrapper restored = new CryptoStreamWrapper(path, 0, FileMode.Open, FileAccess.Read);
			Assert.Equal(content, ReadAll(restored.m_encStream, (long)length));
			restored.Close();

			int version;
			string defPath;
			Assert.Equal(80u, manager.DoesFileExist(@"$ROOT\PC1\C\docs\a.txt", "", "", 0, true, out version, out defPath));
			Assert.Equal(0u, manager.GetDEFFileStreamData(@"$ROOT\PC1\C\docs\a.txt", defPath, "FileData", out path, out start, out length, out plainLength, out handle));
			RemoteEndPointTracker tracker = new RemoteEndPointTracker();
			string err = "";
			Assert.True(tracker.Init(ref err));
			CryptoStreamWrapper def = new CryptoStreamWrapper(handle, (long)start, SymmetricAlgorithm.Create().CreateDecryptor(tracker.Key, tracker.IV), FileAccess.Read);
			Assert.Equal(definition, ReadAll(def.m_encStream, (long)plainLength));
			def.Close();
			manager.CloseDatabase();
		}

		/// <summary>
		/// The integrity check (maintenance pass 3) finds a stored file whose bytes no longer match
		/// the checksum it was stored with, and reports it.
		/// </summary>
		[Fact]
		public void IntegrityCheckReportsADamagedFile()
		{
			ServerFixture.Setup();
			using (Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(WelbeTix.ServerInstanceInfo.InstanceRegistryKey))
			{
				rk.SetValue("NumberOfFilesToCheckPerRun", 10);
			}
			BackupDataManager manager = new BackupDataManager(ServerFixture.DataPath);
			manager.OpenDatabase(2, "TESTSERVER");
			Store(manager, Encoding.ASCII.GetBytes("the file's content"), new byte[0]);
			string lbx = Directory.GetFiles(ServerFixture.DataPath, "*.lbx", SearchOption.AllDirectories)[0];
			File.AppendAllText(lbx, "damage");

			string err = "";
			// The check itself went through: the damaged file is reported in its text, not as an error code.
			Assert.Equal(0u, manager.DoMaintenance("DDSMaintenance3", "", ref err));
			Assert.Contains("failed checksum test", err);
			manager.CloseDatabase();
		}
	}
}
