using System;
using System.IO;
using System.IO.Compression;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;

using DDSErrorLib;

namespace DBackupCommsEngine
{
	/// <summary>
	/// Message types of the one protocol that the backup server (DDSServerCommsEngineAsync), its
	/// clients (DDSBrowserCommsEngine) and the client's mini server (DDSClientMiniServerCommsEngine)
	/// speak. The Ack is zero: after sending one, the server's send loop (which takes zero as its
	/// "nothing else to send" state) goes on receiving.
	/// </summary>
	public enum DBackupMsgType : int
	{
		DBackupMsgType_Ack = 0,
		DBackupMsgType_RequestFailure = 1,

		// Client requests
		DBackupMsgType_DDSClient_StoreRequest = 10,
		DBackupMsgType_DDSClient_DataInfo,
		DBackupMsgType_DDSClient_StoreSDData,
		DBackupMsgType_DDSClient_StoreData,
		DBackupMsgType_DDSClient_FolderInfoRequest,
		DBackupMsgType_DDSClient_FileRestoreRequest,
		DBackupMsgType_DDSClient_FileDeleteRequest,
		DBackupMsgType_DDSClient_FolderDeleteRequest,
		DBackupMsgType_DDSClient_FileSDRequest,
		DBackupMsgType_DDSClient_FileExistsRequest,
		DBackupMsgType_DDSClient_ServerLoginRequest,
		DBackupMsgType_DDSClient_GetObjectInfoRequest,
		DBackupMsgType_DDSClient_GetChildObjectInfoRequest,
		DBackupMsgType_DDSClient_GetEventInfoRequest,
		DBackupMsgType_DDSClient_CreateObjectNodeRequest,
		DBackupMsgType_DDSClient_SetObjectInfoRequest,
		DBackupMsgType_DDSClient_SetObjectInfoAdminRequest,
		DBackupMsgType_DDSClient_LogToNetRequest,
		DBackupMsgType_DDSClient_ClientResyncAdminRequest,
		DBackupMsgType_DDSClient_GetServerPolicyRequest,
		DBackupMsgType_DDSClient_SetServerPolicyRequest,
		DBackupMsgType_DDSClient_CreateBackupSetRequest,
		DBackupMsgType_DDSClient_CloseBackupSetRequest,
		DBackupMsgType_DDSClient_DeleteBackupSetRequest,
		DBackupMsgType_DDSClient_GetGeneralInfoRequest,
		DBackupMsgType_DDSClient_BatchFileExistsRequest,
		DBackupMsgType_DDSClient_SetServerPropertyRequest,
		DBackupMsgType_DDSClient_GetObjectInfoResponse,
		DBackupMsgType_DDSClient_GetChildObjectInfoResponse,
		DBackupMsgType_DDSClient_GetGeneralInfoResponse,

		// Server responses
		DBackupMsgType_DDSServer_StoreResult = 100,
		DBackupMsgType_DDSServer_FolderInfoResponse,
		DBackupMsgType_DDSServer_FolderInfoDataSend,
		DBackupMsgType_DDSServer_FileRestoreResponse,
		DBackupMsgType_DDSServer_FileRestoreDataSend,
		DBackupMsgType_DDSServer_FileDeleteResponse,
		DBackupMsgType_DDSServer_FolderDeleteResponse,
		DBackupMsgType_DDSServer_FileSDResponse,
		DBackupMsgType_DDSServer_FileSDResponse_DataSend,
		DBackupMsgType_DDSServer_FileExistsResponse,
		DBackupMsgType_DDSServer_FileExistsResponse_DEF,
		DBackupMsgType_DDSServer_BatchFileExistsResponse,
		DBackupMsgType_DDSServer_BatchFileExistsResponse_DataSend,
		DBackupMsgType_DDSServer_ServerLoginResponse,
		DBackupMsgType_DDSServer_GetObjectInfoResponse_DataSend,
		DBackupMsgType_DDSServer_GetChildObjectInfoResponse_DataSend,
		DBackupMsgType_DDSServer_GetEventInfoResponse,
		DBackupMsgType_DDSServer_GetEventInfoResponse_DataSend,
		DBackupMsgType_DDSServer_CreateObjectNodeResponse,
		DBackupMsgType_DDSServer_SetObjectInfoResponse,
		DBackupMsgType_DDSServer_SetObjectInfoAdminResponse,
		DBackupMsgType_DDSServer_LogToNetResponse,
		DBackupMsgType_DDSServer_ClientResyncAdminResponse,
		DBackupMsgType_DDSServer_GetServerPolicyResponse,
		DBackupMsgType_DDSServer_GetServerPolicyResponse_DataSend,
		DBackupMsgType_DDSServer_SetServerPolicyResponse,
		DBackupMsgType_DDSServer_CreateBackupSetResponse,
		DBackupMsgType_DDSServer_CloseBackupSetResponse,
		DBackupMsgType_DDSServer_DeleteBackupSetResponse,
		DBackupMsgType_DDSServer_GetGeneralInfoResponse_DataSend,
		DBackupMsgType_DDSServer_SetServerPropertyResponse,

		// The client's mini server
		MSG_MS_NATIVE_DRIVE_REQUEST = 200,
		MSG_MS_NATIVE_DRIVE_REPLY,
		MSG_MS_RESTORE_FILE_REQUEST,
		MSG_MS_RESTORE_FILE_REPLY,
		MSG_MS_BACKUP_FILE_REQUEST,
		MSG_MS_BACKUP_FILE_REPLY,
	}

	/// <summary>
	/// What the data after a message header is.
	/// </summary>
	public enum DBackupMsgDataType : int
	{
		DBackupMsgDataType_Literal = 1,
		MSG_DATA_STRING = 2,
		MSG_DATA_ERROR = 3,
	}

	/// <summary>
	/// The fixed-layout message header. On the wire (little-endian): the signature (16 bytes,
	/// ASCII, zero padded), msgType, dataType (4 bytes each), lDataSize, lVal (8 bytes each) and
	/// szExtraDataLength (4 bytes): HeaderSize bytes. The szExtraData text (UTF-16) follows it,
	/// szExtraDataLength bytes long, then the message's data.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct MsgHeader
	{
		public const int SignatureSize = 16;
		public const int HeaderSize = SignatureSize + 4 + 4 + 8 + 8 + 4;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = SignatureSize)]
		public string szSignature;
		public DBackupMsgType msgType;
		public DBackupMsgDataType dataType;
		public long lDataSize;
		public long lVal;
		public int szExtraDataLength;
		[MarshalAs(UnmanagedType.LPWStr)]
		public string szExtraData;
	}

	/// <summary>
	/// Base of each side of the protocol: the message header to and from bytes, a socket or a
	/// stream; text data in; the compression of text data.
	/// </summary>
	public class CommsEngine
	{
		public const string szDDSMsgSignature = "DDSMSGV9";

		protected const int _BufferSize = 65564;

		/// <summary>Text data above this many characters goes compressed.</summary>
		protected const int _MinExtraDataSizeBeforeCompressionRequired = 4096;

		protected int m_iHeaderSizeInBytes = MsgHeader.HeaderSize;

		/// <summary>Field names of a file-exists answer's extra data: "DL=&lt;n&gt;;V=&lt;n&gt;".</summary>
		protected const string DiffStreamLengthHeaderString = "DL=";
		protected const string VersionHeaderString = "V=";

		protected LBLogger m_log = new LBLogger("CommsEngine");

		/// <summary>
		/// Writes the header, then its szExtraData, into buffer; returns the byte count. The
		/// extra data's length is taken from szExtraData.
		/// </summary>
		protected long MsgHeaderToByteBuffer(byte[] buffer, MsgHeader msgHeader)
		{
			byte[] extra = Encoding.Unicode.GetBytes(msgHeader.szExtraData ?? "");
			MemoryStream ms = new MemoryStream(buffer, true);
			BinaryWriter bw = new BinaryWriter(ms);
			byte[] sig = new byte[MsgHeader.SignatureSize];
			Encoding.ASCII.GetBytes(msgHeader.szSignature ?? "", 0, Math.Min((msgHeader.szSignature ?? "").Length, MsgHeader.SignatureSize), sig, 0);
			bw.Write(sig);
			bw.Write((int)msgHeader.msgType);
			bw.Write((int)msgHeader.dataType);
			bw.Write(msgHeader.lDataSize);
			bw.Write(msgHeader.lVal);
			bw.Write(extra.Length);
			bw.Write(extra);
			bw.Flush();
			return ms.Position;
		}

		/// <summary>
		/// Reads a header from the first HeaderSize of length bytes in buffer. False while fewer
		/// bytes have come, or when the signature is not this protocol's. szExtraData is left to the
		/// caller, which reads it after the header.
		/// </summary>
		protected bool ReceiveMsgHeader(byte[] buffer, int length, ref MsgHeader msgHeader)
		{
			if (length < MsgHeader.HeaderSize)
			{
				return false;
			}
			string sig = Encoding.ASCII.GetString(buffer, 0, MsgHeader.SignatureSize).TrimEnd('\0');
			if (sig != szDDSMsgSignature)
			{
				return false;
			}
			msgHeader.szSignature = sig;
			msgHeader.msgType = (DBackupMsgType)BitConverter.ToInt32(buffer, 16);
			msgHeader.dataType = (DBackupMsgDataType)BitConverter.ToInt32(buffer, 20);
			msgHeader.lDataSize = BitConverter.ToInt64(buffer, 24);
			msgHeader.lVal = BitConverter.ToInt64(buffer, 32);
			msgHeader.szExtraDataLength = BitConverter.ToInt32(buffer, 40);
			return true;
		}

		/// <summary>Reads a whole header and its szExtraData from the stream.</summary>
		protected bool ReceiveMsgHeader(Stream stream, ref MsgHeader msgHeader)
		{
			try
			{
				byte[] buffer = new byte[MsgHeader.HeaderSize];
				if (!ReadExactly(stream, buffer, buffer.Length) || !ReceiveMsgHeader(buffer, buffer.Length, ref msgHeader))
				{
					return false;
				}
				msgHeader.szExtraData = "";
				if (msgHeader.szExtraDataLength > 0)
				{
					byte[] extra = new byte[msgHeader.szExtraDataLength];
					if (!ReadExactly(stream, extra, extra.Length))
					{
						return false;
					}
					msgHeader.szExtraData = Encoding.Unicode.GetString(extra);
				}
				return true;
			}
			catch (Exception e)
			{
				m_log.LogException(e);
				return false;
			}
		}

		protected bool ReceiveMsgHeader(Socket socket, ref MsgHeader msgHeader)
		{
			return ReceiveMsgHeader(new NetworkStream(socket, false), ref msgHeader);
		}

		/// <summary>Sends the header, its szExtraData, then szData (UTF-16) when given.</summary>
		protected bool SendMsgHeader(Stream stream, MsgHeader msgHeader, string szData)
		{
			try
			{
				byte[] data = (szData == null) ? new byte[0] : Encoding.Unicode.GetBytes(szData);
				byte[] buffer = new byte[MsgHeader.HeaderSize + Encoding.Unicode.GetByteCount(msgHeader.szExtraData ?? "") + data.Length];
				long lHeaderBytes = MsgHeaderToByteBuffer(buffer, msgHeader);
				data.CopyTo(buffer, lHeaderBytes);
				stream.Write(buffer, 0, buffer.Length);
				stream.Flush();
				return true;
			}
			catch (Exception e)
			{
				m_log.LogException(e);
				return false;
			}
		}

		protected bool SendMsgHeader(Stream stream, MsgHeader msgHeader)
		{
			return SendMsgHeader(stream, msgHeader, null);
		}

		protected bool SendMsgHeader(Socket socket, MsgHeader msgHeader, string szData)
		{
			return SendMsgHeader(new NetworkStream(socket, false), msgHeader, szData);
		}

		protected bool SendMsgHeader(Socket socket, MsgHeader msgHeader)
		{
			return SendMsgHeader(socket, msgHeader, null);
		}

		/// <summary>
		/// Reads UTF-16 text up to and including its "::" end mark; null when the stream ends or
		/// fails first.
		/// </summary>
		protected string StreamDataIn(Stream stream)
		{
			try
			{
				StringBuilder sb = new StringBuilder();
				byte[] ch = new byte[2];
				while (ReadExactly(stream, ch, 2))
				{
					sb.Append(BitConverter.ToChar(ch, 0));
					if (sb.Length >= 2 && sb[sb.Length - 1] == ':' && sb[sb.Length - 2] == ':')
					{
						return sb.ToString();
					}
				}
			}
			catch (Exception e)
			{
				m_log.LogException(e);
			}
			return null;
		}

		protected string StreamDataIn(Socket socket)
		{
			return StreamDataIn(new NetworkStream(socket, false));
		}

		/// <summary>Reads exactly count bytes; false when the stream ends first.</summary>
		protected static bool ReadExactly(Stream stream, byte[] buffer, int count)
		{
			int offset = 0;
			while (offset < count)
			{
				int read = stream.Read(buffer, offset, count - offset);
				if (read <= 0)
				{
					return false;
				}
				offset += read;
			}
			return true;
		}

		/// <summary>
		/// Login and administrator text goes as it is, as the server's own EncryptString and
		/// DecryptString leave it: the connection (SSL) is what protects it.
		/// </summary>
		protected string EncryptString(string szText, byte[] key, byte[] iv)
		{
			return szText;
		}

		protected string DecryptString(string szText, byte[] key, byte[] iv)
		{
			return szText;
		}

		#region Compression of text data (GZip of its UTF-16 bytes)

		protected byte[] CompressStringToByteArray(string szData)
		{
			MemoryStream ms = new MemoryStream();
			using (GZipStream zip = new GZipStream(ms, CompressionMode.Compress, true))
			{
				byte[] bytes = Encoding.Unicode.GetBytes(szData);
				zip.Write(bytes, 0, bytes.Length);
			}
			return ms.ToArray();
		}

		protected string DecompressByteArrayToString(byte[] data)
		{
			MemoryStream result = new MemoryStream();
			using (GZipStream zip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
			{
				zip.CopyTo(result);
			}
			return Encoding.Unicode.GetString(result.ToArray());
		}

		protected string CompressToBase64(string szData)
		{
			return Convert.ToBase64String(CompressStringToByteArray(szData));
		}

		protected string DecompressFromBase64(string szBase64)
		{
			return DecompressByteArrayToString(Convert.FromBase64String(szBase64));
		}

		#endregion
	}
}
