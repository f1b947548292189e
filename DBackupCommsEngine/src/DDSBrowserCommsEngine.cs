using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Security;
using System.Text;
using System.Xml;

using CHServices;
using DDSErrorLib;

namespace DBackupCommsEngine
{
	/// <summary>
	/// The client side of the protocol that DDSServerCommsEngineAsync serves: each request is a
	/// message header, then its text (UTF-16) ending in "::"; the answer is a header whose
	/// lDataSize is an error code (below zero) or, for answers that carry data, the byte count of
	/// the text that follows. Also the client of a client's mini server
	/// (GetDDSClientNativeDriveLetter).
	/// A connection is logged in once (RequestServerLogin); after a login with the server's
	/// password the server encrypts its data with the password key, so the login state is kept
	/// with the connection, which the alive-server list lends to one engine after another.
	/// </summary>
	public class DDSBrowserCommsEngine : CommsEngine
	{
		private class LoginState
		{
			public byte[] Key = new byte[16];
			public byte[] IV = new byte[16];
			public bool Admin;
		}

		private static readonly ConditionalWeakTable<NetStream, LoginState> s_loginStates = new ConditionalWeakTable<NetStream, LoginState>();

		/// <summary>The answers after whose header their data follows.</summary>
		private static readonly HashSet<DBackupMsgType> s_dataAnswers = new HashSet<DBackupMsgType>
		{
			DBackupMsgType.DBackupMsgType_DDSServer_FolderInfoResponse,
			DBackupMsgType.DBackupMsgType_DDSClient_GetObjectInfoResponse,
			DBackupMsgType.DBackupMsgType_DDSClient_GetChildObjectInfoResponse,
			DBackupMsgType.DBackupMsgType_DDSServer_GetEventInfoResponse,
			DBackupMsgType.DBackupMsgType_DDSServer_GetServerPolicyResponse,
			DBackupMsgType.DBackupMsgType_DDSClient_GetGeneralInfoResponse,
		};

		public DDSBrowserCommsEngine()
		{
			m_log = new LBLogger("DDSBrowserCommsEngine");
		}

		private static LoginState StateOf(NetStream netStream)
		{
			return s_loginStates.GetValue(netStream, ns => new LoginState());
		}

		/// <summary>
		/// Sends one request and reads its answer. szReply gets the answer's text (decrypted
		/// after an administrator login), or "" when the answer carries none.
		/// </summary>
		private DDSErrors.DDSERROR Request(NetStream netStream, DBackupMsgType msgType, string szText, out string szReply)
		{
			szReply = "";
			if (netStream == null || !netStream.CheckConnected())
			{
				return DDSErrors.DDSERROR.ERROR_COMMS_FAILURE;
			}

			MsgHeader msgHeader = new MsgHeader();
			msgHeader.szSignature = szDDSMsgSignature;
			msgHeader.msgType = msgType;
			msgHeader.dataType = DBackupMsgDataType.DBackupMsgDataType_Literal;
			msgHeader.lDataSize = Encoding.Unicode.GetByteCount(szText + "::");
			msgHeader.szExtraData = "";

			if (!SendMsgHeader(netStream.Stream, msgHeader, szText + "::"))
			{
				netStream.Close();
				return DDSErrors.DDSERROR.ERROR_COMMS_FAILURE;
			}

			MsgHeader answer = new MsgHeader();
			if (!ReceiveMsgHeader(netStream.Stream, ref answer))
			{
				netStream.Close();
				return DDSErrors.DDSERROR.ERROR_COMMS_FAILURE;
			}

			if (DDSErrors.IsError(answer.lDataSize))
			{
				return (DDSErrors.DDSERROR)answer.lDataSize;
			}

			if (s_dataAnswers.Contains(answer.msgType) && answer.lDataSize > 0)
			{
				byte[] data = new byte[answer.lDataSize];
				if (!ReadExactly(netStream.Stream, data, data.Length))
				{
					netStream.Close();
					return DDSErrors.DDSERROR.ERROR_COMMS_FAILURE;
				}
				szReply = Encoding.Unicode.GetString(data);
				LoginState state = StateOf(netStream);
				if (state.Admin)
				{
					szReply = DecryptString(szReply, state.Key, state.IV);
				}
			}

			return (answer.msgType == DBackupMsgType.DBackupMsgType_DDSServer_ServerLoginResponse)
				? (DDSErrors.DDSERROR)answer.lDataSize
				: DDSErrors.DDSERROR.DDS_OK;
		}

		/// <summary>
		/// Logs the connection in with the product key, and as administrator when a password is
		/// given. A refused password answers with a new seed (a negative number), from which both
		/// sides make the key for the next try.
		/// </summary>
		public DDSErrors.DDSERROR RequestServerLogin(NetStream netStream, string szProductKey, string szPassword)
		{
			if (netStream == null || !netStream.CheckConnected())
			{
				return DDSErrors.DDSERROR.ERROR_COMMS_FAILURE;
			}
			LoginState state = StateOf(netStream);
			string szText = szProductKey;
			if (szPassword != null)
			{
				szText += "\n" + szPassword;
			}

			MsgHeader msgHeader = new MsgHeader();
			msgHeader.szSignature = szDDSMsgSignature;
			msgHeader.msgType = DBackupMsgType.DBackupMsgType_DDSClient_ServerLoginRequest;
			msgHeader.dataType = DBackupMsgDataType.DBackupMsgDataType_Literal;
			msgHeader.szExtraData = "";
			string szSend = EncryptString(szText, state.Key, state.IV) + "::";
			msgHeader.lDataSize = Encoding.Unicode.GetByteCount(szSend);

			MsgHeader answer = new MsgHeader();
			if (!SendMsgHeader(netStream.Stream, msgHeader, szSend) || !ReceiveMsgHeader(netStream.Stream, ref answer))
			{
				netStream.Close();
				return DDSErrors.DDSERROR.ERROR_COMMS_FAILURE;
			}

			DDSErrors.DDSERROR result = (DDSErrors.DDSERROR)answer.lDataSize;
			if (result == DDSErrors.DDSERROR.DDS_OK)
			{
				state.Admin = (szPassword != null);
			}
			else if (!Enum.IsDefined(typeof(DDSErrors.DDSERROR), result))
			{
				// A refused password: the answer is the seed of the next password key.
				MakePasswordKey(answer.lDataSize, state);
			}
			return result;
		}

		private static void MakePasswordKey(long lSeed, LoginState state)
		{
			StringBuilder sb = new StringBuilder();
			CHGenerator chGen = new CHGenerator();
			uint[] results = new uint[6];
			chGen.GenerateCryptohash(Encoding.ASCII.GetBytes(lSeed.ToString()), results);
			chGen.ConvertHashToString(results, sb, false);
			string szHash = sb.ToString();
			for (int i = 0; i != 16; i++)
			{
				state.Key[i] = (byte)szHash[i];
				state.IV[i] = (byte)szHash[i + 16];
			}
		}

		/// <summary>Appends the server's listing of a backup folder to sbData.</summary>
		public DDSErrors.DDSERROR GetDDSFolderData(NetStream netStream, string szFullFolderPath, ref StringBuilder sbData)
		{
			string szReply;
			DDSErrors.DDSERROR result = Request(netStream, DBackupMsgType.DBackupMsgType_DDSClient_FolderInfoRequest, szFullFolderPath, out szReply);
			sbData.Append(szReply);
			return result;
		}

		public DDSErrors.DDSERROR GetDDSChildObjectInfo(NetStream netStream, int iObjectType, int iInfoLevel, ref StringBuilder sbData)
		{
			string szReply;
			DDSErrors.DDSERROR result = Request(netStream, DBackupMsgType.DBackupMsgType_DDSClient_GetChildObjectInfoRequest, "<objectrequest xmlns=\"www.ixranix.com\"><objecttype>"
				+ iObjectType + "</objecttype><infolevel>" + iInfoLevel + "</infolevel></objectrequest>", out szReply);
			sbData.Append(szReply);
			return result;
		}

		public DDSErrors.DDSERROR SetClientObjectInfo_Admin(NetStream netStream, string szXml)
		{
			string szReply;
			return Request(netStream, DBackupMsgType.DBackupMsgType_DDSClient_SetObjectInfoAdminRequest, szXml, out szReply);
		}

		public DDSErrors.DDSERROR GetServerPolicy_Admin(NetStream netStream, ref StringBuilder sbPolicy)
		{
			string szReply;
			DDSErrors.DDSERROR result = Request(netStream, DBackupMsgType.DBackupMsgType_DDSClient_GetServerPolicyRequest, "GET", out szReply);
			sbPolicy.Append(szReply);
			return result;
		}

		public DDSErrors.DDSERROR SetServerPolicy_Admin(NetStream netStream, string szXml)
		{
			string szReply;
			return Request(netStream, DBackupMsgType.DBackupMsgType_DDSClient_SetServerPolicyRequest, szXml, out szReply);
		}

		public DDSErrors.DDSERROR RequestClientResyncPulse_Admin(NetStream netStream)
		{
			string szReply;
			return Request(netStream, DBackupMsgType.DBackupMsgType_DDSClient_ClientResyncAdminRequest, "RESYNC", out szReply);
		}

		public DDSErrors.DDSERROR RequestDDSEventInfoFromRemoteServer(NetStream netStream, string szObjectID, string szInfoLevels,
			string szStartDate, string szEndDate, ref StringBuilder sbData)
		{
			string szReply;
			DDSErrors.DDSERROR result = Request(netStream, DBackupMsgType.DBackupMsgType_DDSClient_GetEventInfoRequest, "<eventrequest xmlns=\"www.ixranix.com\"><oids>"
				+ SecurityElement.Escape(szObjectID) + "</oids><levels>" + SecurityElement.Escape(szInfoLevels) + "</levels><startdate>"
				+ SecurityElement.Escape(szStartDate) + "</startdate><enddate>" + SecurityElement.Escape(szEndDate) + "</enddate></eventrequest>", out szReply);
			sbData.Append(szReply);
			return result;
		}

		public DDSErrors.DDSERROR RequestDeleteBackupSet_Admin(NetStream netStream, string szClientName, string szBackupSetName, bool bDelete)
		{
			string szReply;
			return Request(netStream, DBackupMsgType.DBackupMsgType_DDSClient_DeleteBackupSetRequest,
				szClientName + "\n" + szBackupSetName + "\n" + bDelete.ToString(), out szReply);
		}

		public DDSErrors.DDSERROR RequestDDSGeneralInfoFromRemoteServer(NetStream netStream, string szInfoType, ref StringBuilder sbData)
		{
			string szReply;
			DDSErrors.DDSERROR result = Request(netStream, DBackupMsgType.DBackupMsgType_DDSClient_GetGeneralInfoRequest, szInfoType, out szReply);
			sbData.Append(szReply);
			return result;
		}

		public DDSErrors.DDSERROR RequestServerSetProperty_Admin(NetStream netStream, string szProperty, string szData)
		{
			string szReply;
			return Request(netStream, DBackupMsgType.DBackupMsgType_DDSClient_SetServerPropertyRequest, szProperty + "\n" + szData, out szReply);
		}

		/// <summary>
		/// Deletes a backup folder on the server at szIP (its default port), over a connection of
		/// its own, logged in with the client's ProductKey: SSL unless the client's UseSSL setting
		/// says False, as the client's other connections.
		/// </summary>
		public bool DeleteDDSFolder(string szIP, string szFullDDSPath)
		{
			const string szKey = @"HKEY_LOCAL_MACHINE\Software\TelroLin Software\ObnoTra\ObnoTra Client";
			object useSSL = Microsoft.Win32.Registry.GetValue(szKey, "UseSSL", null);
			NetStream netStream = (useSSL == null || Convert.ToBoolean(useSSL)) ? (NetStream)new SecureNetStream() : new NonSecureNetStream();
			netStream.IP = szIP;
			try
			{
				return RequestServerLogin(netStream, (Microsoft.Win32.Registry.GetValue(szKey, "ProductKey", null) as string) ?? "", null) == DDSErrors.DDSERROR.DDS_OK
					&& RequestFolderDelete(netStream, szFullDDSPath) == DDSErrors.DDSERROR.DDS_OK;
			}
			finally
			{
				netStream.Close();
			}
		}

		/// <summary>
		/// Asks the client service on szMachine (its mini server) for the local path of its share
		/// szShare; szPath gets it. False when the share is not known there or the machine does not
		/// answer.
		/// </summary>
		public bool GetDDSClientNativeDriveLetter(string szMachine, string szShare, ref string szPath)
		{
			try
			{
				using (TcpClient client = new TcpClient())
				{
					client.Connect(szMachine, GetMiniServerPort());
					Stream stream = client.GetStream();

					MsgHeader msgHeader = new MsgHeader();
					msgHeader.szSignature = szDDSMsgSignature;
					msgHeader.msgType = DBackupMsgType.MSG_MS_NATIVE_DRIVE_REQUEST;
					msgHeader.dataType = DBackupMsgDataType.MSG_DATA_STRING;
					msgHeader.lDataSize = 1L;
					msgHeader.szExtraData = "";
					if (!SendMsgHeader(stream, msgHeader, "\\\\" + szMachine + "\\" + szShare + "::"))
					{
						return false;
					}

					MsgHeader answer = new MsgHeader();
					if (!ReceiveMsgHeader(stream, ref answer) || answer.msgType != DBackupMsgType.MSG_MS_NATIVE_DRIVE_REPLY
						|| answer.dataType != DBackupMsgDataType.MSG_DATA_STRING)
					{
						return false;
					}
					string szReply = StreamDataIn(stream);
					if (szReply == null)
					{
						return false;
					}
					szPath = szReply.Substring(0, szReply.Length - 2);
					return true;
				}
			}
			catch (Exception e)
			{
				m_log.LogException(e);
				return false;
			}
		}

		/// <summary>The mini server's port, as the client service reads it (MiniServerPort, default 11001).</summary>
		private static int GetMiniServerPort()
		{
			int port = 11001;
			try
			{
				using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\TelroLin Software\ObnoTra\ObnoTra Client\", false))
				{
					object value = (key == null) ? null : key.GetValue("MiniServerPort");
					if (value != null)
					{
						port = Convert.ToInt32(value);
					}
				}
			}
			catch (Exception)
			{
			}
			return port;
		}
			#region The client service's requests (its job processor's path to the server)

		/// <summary>Sends a request's header and text ("::" ended) and reads the answer's header.</summary>
		private bool SendRequest(NetStream netStream, DBackupMsgType msgType, string szText, ref MsgHeader answer)
		{
			if (netStream == null || !netStream.CheckConnected())
			{
				return false;
			}
			MsgHeader msgHeader = new MsgHeader();
			msgHeader.szSignature = szDDSMsgSignature;
			msgHeader.msgType = msgType;
			msgHeader.dataType = DBackupMsgDataType.DBackupMsgDataType_Literal;
			msgHeader.szExtraData = "";
			msgHeader.lDataSize = (szText == null) ? 0 : Encoding.Unicode.GetByteCount(szText + "::");
			if (!SendMsgHeader(netStream.Stream, msgHeader, (szText == null) ? null : szText + "::")
				|| !ReceiveMsgHeader(netStream.Stream, ref answer))
			{
				netStream.Close();
				return false;
			}
			return true;
		}

		/// <summary>Reads lLength bytes of an answer's data into target.</summary>
		private bool ReceiveData(NetStream netStream, long lLength, Stream target)
		{
			byte[] buffer = new byte[_BufferSize];
			while (lLength > 0)
			{
				int read = netStream.Stream.Read(buffer, 0, (int)Math.Min(buffer.Length, lLength));
				if (read <= 0)
				{
					netStream.Close();
					return false;
				}
				target.Write(buffer, 0, read);
				lLength -= read;
			}
			return true;
		}

		/// <summary>
		/// Adds an event record (a LOGTONET_JOB's fields: error number, level, caption, body) to the
		/// server's log: the server's log request, under the object ID that the server's object
		/// info gives for the client szClientName.
		/// </summary>
		public DDSErrors.DDSERROR RequestLogToNet(NetStream netStream, string szClientName, string szEventData)
		{
			string szReply = "";
			string[] fields = szEventData.Split(new char[] { '\n' }, 4);
			DDSErrors.DDSERROR result = (fields.Length < 4) ? DDSErrors.DDSERROR.DDSERR_BADREQUESTDATA
				: Request(netStream, DBackupMsgType.DBackupMsgType_DDSClient_GetObjectInfoRequest, "<objectrequest xmlns=\"www.ixranix.com\"><objecttype>3</objecttype>"
				+ "<scope>policy</scope><clientname>" + SecurityElement.Escape(szClientName) + "</clientname></objectrequest>", out szReply);
			if (result != DDSErrors.DDSERROR.DDS_OK)
			{
				return result;
			}
			XmlDocument objects = new XmlDocument();
			objects.LoadXml(szReply);
			return Request(netStream, DBackupMsgType.DBackupMsgType_DDSClient_LogToNetRequest, "<logrequest xmlns=\"www.ixranix.example\"><oid>"
				+ objects.GetElementsByTagName("oID")[0].InnerText + "</oid><errornumber>" + SecurityElement.Escape(fields[0]) + "</errornumber><level>"
				+ SecurityElement.Escape(fields[1]) + "</level><title>" + SecurityElement.Escape(fields[2]) + "</title><body>"
				+ SecurityElement.Escape(fields[3]) + "</body></logrequest>", out szReply);
		}

		/// <summary>Deletes a backed up version (szBackupDate) of a file, to the recycle area or for good.</summary>
		public DDSErrors.DDSERROR RequestFileDelete(NetStream netStream, string szDDSPathname, string szBackupDate, bool bRecycle)
		{
			MsgHeader answer = new MsgHeader();
			if (!SendRequest(netStream, DBackupMsgType.DBackupMsgType_DDSClient_FileDeleteRequest,
				"FN=" + szDDSPathname + "\nBT=" + szBackupDate + "\nR=" + (bRecycle ? "1" : "0"), ref answer))
			{
				return DDSErrors.DDSERROR.ERROR_COMMS_FAILURE;
			}
			return (DDSErrors.DDSERROR)answer.lDataSize;
		}

		/// <summary>Deletes a backup folder.</summary>
		public DDSErrors.DDSERROR RequestFolderDelete(NetStream netStream, string szFullDDSPath)
		{
			string szReply;
			return Request(netStream, DBackupMsgType.DBackupMsgType_DDSClient_FolderDeleteRequest, "FN=" + szFullDDSPath, out szReply);
		}

		/// <summary>Writes the stored data of a backed up version of a file to szTargetPathname.</summary>
		public DDSErrors.DDSERROR RequestFileRestore(NetStream netStream, string szDDSPathname, string szBackupDate, string szTargetPathname)
		{
			MsgHeader answer = new MsgHeader();
			if (!SendRequest(netStream, DBackupMsgType.DBackupMsgType_DDSClient_FileRestoreRequest,
				"FN=" + szDDSPathname + "\nBT=" + szBackupDate, ref answer))
			{
				return DDSErrors.DDSERROR.ERROR_COMMS_FAILURE;
			}
			if (DDSErrors.IsError(answer.lDataSize))
			{
				return (DDSErrors.DDSERROR)answer.lDataSize;
			}
			using (FileStream target = new FileStream(szTargetPathname, FileMode.Create, FileAccess.Write))
			{
				if (!ReceiveData(netStream, answer.lDataSize, target))
				{
					return DDSErrors.DDSERROR.ERROR_COMMS_FAILURE;
				}
			}
			return DDSErrors.DDSERROR.DDS_OK;
		}

		/// <summary>The stored security descriptor of a backed up version of a file.</summary>
		public DDSErrors.DDSERROR RequestFileSD(NetStream netStream, string szDDSPathname, string szBackupDate, out byte[] sd)
		{
			sd = null;
			MsgHeader answer = new MsgHeader();
			if (!SendRequest(netStream, DBackupMsgType.DBackupMsgType_DDSClient_FileSDRequest,
				"FN=" + szDDSPathname + "\nBT=" + szBackupDate, ref answer))
			{
				return DDSErrors.DDSERROR.ERROR_COMMS_FAILURE;
			}
			if (DDSErrors.IsError(answer.lDataSize))
			{
				return (DDSErrors.DDSERROR)answer.lDataSize;
			}
			MemoryStream ms = new MemoryStream();
			if (!ReceiveData(netStream, answer.lDataSize, ms))
			{
				return DDSErrors.DDSERROR.ERROR_COMMS_FAILURE;
			}
			sd = ms.ToArray();
			return DDSErrors.DDSERROR.DDS_OK;
		}

		/// <summary>
		/// Whether the server holds this version of the file. DDSERROR_FILE_CHANGED: it holds an
		/// earlier one, whose definition (definition) and version number (iVersion) come with the
		/// answer; DDSERROR_NOT_PRESENT: it holds none.
		/// </summary>
		public DDSErrors.DDSERROR RequestFileExists(NetStream netStream, string szDDSPathname, string szModifiedDate, string szFileSize,
			uint uiSetID, out int iVersion, out byte[] definition)
		{
			iVersion = 0;
			definition = null;
			MsgHeader answer = new MsgHeader();
			if (!SendRequest(netStream, DBackupMsgType.DBackupMsgType_DDSClient_FileExistsRequest,
				"FN=" + szDDSPathname + "\nMT=" + szModifiedDate + "\nOS=" + szFileSize + "\nSI=" + uiSetID.ToString("X"), ref answer))
			{
				return DDSErrors.DDSERROR.ERROR_COMMS_FAILURE;
			}
			if (!string.IsNullOrEmpty(answer.szExtraData))
			{
				// "<diff definition length header><n>;<version header><n>": the version is the last number.
				string szVersion = answer.szExtraData.Substring(answer.szExtraData.LastIndexOf(';') + 1);
				int iDigits = szVersion.Length;
				while (iDigits > 0 && char.IsDigit(szVersion[iDigits - 1]))
				{
					iDigits--;
				}
				int.TryParse(szVersion.Substring(iDigits), out iVersion);
				MemoryStream ms = new MemoryStream();
				if (!ReceiveData(netStream, answer.lDataSize, ms))
				{
					return DDSErrors.DDSERROR.ERROR_COMMS_FAILURE;
				}
				definition = ms.ToArray();
				return DDSErrors.DDSERROR.DDSERROR_FILE_CHANGED;
			}
			return (DDSErrors.DDSERROR)answer.lDataSize;
		}

		/// <summary>Opens a backup set on the server; its ID (the answer's lDataSize), or an error code (below zero).</summary>
		public int RequestCreateBackupSet(NetStream netStream, string szClientName, string szSetName, uint uiSetType)
		{
			MsgHeader answer = new MsgHeader();
			if (!SendRequest(netStream, DBackupMsgType.DBackupMsgType_DDSClient_CreateBackupSetRequest,
				szClientName + "\n" + szSetName + "\n" + uiSetType, ref answer))
			{
				return (int)DDSErrors.DDSERROR.ERROR_COMMS_FAILURE;
			}
			return (int)answer.lDataSize;
		}

		/// <summary>Closes a backup set on the server (szOptions: COMPLETE or INCOMPLETE).</summary>
		public DDSErrors.DDSERROR RequestCloseBackupSet(NetStream netStream, string szClientName, uint uiSetID, bool bCancel, string szOptions)
		{
			MsgHeader answer = new MsgHeader();
			if (!SendRequest(netStream, DBackupMsgType.DBackupMsgType_DDSClient_CloseBackupSetRequest,
				szClientName + "\n" + uiSetID + "\n" + bCancel + "\n" + szOptions, ref answer))
			{
				return DDSErrors.DDSERROR.ERROR_COMMS_FAILURE;
			}
			return DDSErrors.IsError(answer.lDataSize) ? (DDSErrors.DDSERROR)answer.lDataSize : DDSErrors.DDSERROR.DDS_OK;
		}

		/// <summary>
		/// Stores a file on the server: the store request, the file's description (szDataInfo:
		/// "OP=&lt;backup path&gt;|" then its fields), its security descriptor, then its data in
		/// pieces, the last marked "E". The server's store result is returned.
		/// </summary>
		public DDSErrors.DDSERROR StoreFile(NetStream netStream, string szDataInfo, byte[] sd, Stream data)
		{
			MsgHeader answer = new MsgHeader();
			if (!SendRequest(netStream, DBackupMsgType.DBackupMsgType_DDSClient_StoreRequest, null, ref answer))
			{
				return DDSErrors.DDSERROR.ERROR_COMMS_FAILURE;
			}
			if (answer.msgType != DBackupMsgType.DBackupMsgType_Ack || answer.lDataSize != 1)
			{
				return DDSErrors.DDSERROR.DDSERROR_LICENSEKEY_FAILED;
			}
			if (!SendRequest(netStream, DBackupMsgType.DBackupMsgType_DDSClient_DataInfo, szDataInfo, ref answer))
			{
				return DDSErrors.DDSERROR.ERROR_COMMS_FAILURE;
			}
			if (answer.msgType != DBackupMsgType.DBackupMsgType_Ack || answer.lDataSize != 1)
			{
				return DDSErrors.IsError(answer.lDataSize) ? (DDSErrors.DDSERROR)answer.lDataSize : DDSErrors.DDSERROR.DDSERROR_GENERAL_FAILURE;
			}

			MsgHeader msgHeader = new MsgHeader();
			msgHeader.szSignature = szDDSMsgSignature;
			msgHeader.dataType = DBackupMsgDataType.DBackupMsgDataType_Literal;
			msgHeader.msgType = DBackupMsgType.DBackupMsgType_DDSClient_StoreSDData;
			msgHeader.szExtraData = "";
			sd = sd ?? new byte[0];
			msgHeader.lDataSize = sd.Length;
			if (!SendBytes(netStream, msgHeader, sd, sd.Length) || !ReceiveMsgHeader(netStream.Stream, ref answer))
			{
				netStream.Close();
				return DDSErrors.DDSERROR.ERROR_COMMS_FAILURE;
			}

			// Pieces small enough for the server's receive buffer with their header.
			byte[] buffer = new byte[32 * 1024];
			msgHeader.msgType = DBackupMsgType.DBackupMsgType_DDSClient_StoreData;
			int read = ReadFull(data, buffer);
			while (true)
			{
				byte[] next = new byte[buffer.Length];
				int nextRead = (read == buffer.Length) ? ReadFull(data, next) : 0;
				msgHeader.lDataSize = read;
				msgHeader.szExtraData = (nextRead == 0) ? "E" : "";
				if (!SendBytes(netStream, msgHeader, buffer, read))
				{
					netStream.Close();
					return DDSErrors.DDSERROR.ERROR_COMMS_FAILURE;
				}
				if (nextRead == 0)
				{
					break;
				}
				buffer = next;
				read = nextRead;
			}
			if (!ReceiveMsgHeader(netStream.Stream, ref answer))
			{
				netStream.Close();
				return DDSErrors.DDSERROR.ERROR_COMMS_FAILURE;
			}
			return (DDSErrors.DDSERROR)answer.lDataSize;
		}

		private bool SendBytes(NetStream netStream, MsgHeader msgHeader, byte[] data, int count)
		{
			try
			{
				byte[] buffer = new byte[MsgHeader.HeaderSize + Encoding.Unicode.GetByteCount(msgHeader.szExtraData ?? "") + count];
				long lHeaderBytes = MsgHeaderToByteBuffer(buffer, msgHeader);
				Buffer.BlockCopy(data, 0, buffer, (int)lHeaderBytes, count);
				netStream.Stream.Write(buffer, 0, buffer.Length);
				netStream.Stream.Flush();
				return true;
			}
			catch (Exception e)
			{
				m_log.LogException(e);
				return false;
			}
		}

		private static int ReadFull(Stream stream, byte[] buffer)
		{
			int total = 0;
			int read;
			while (total < buffer.Length && (read = stream.Read(buffer, total, buffer.Length - total)) > 0)
			{
				total += read;
			}
			return total;
		}

		#endregion
	}
}
