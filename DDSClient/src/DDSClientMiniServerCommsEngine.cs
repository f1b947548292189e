/*
 * Serves one request per connection: it reads a message header, dispatches on its type and writes
 * one reply header through the inherited CommsEngine helpers. A native-drive request maps a share
 * path to a local path through the interop services. Restore and backup requests are forwarded
 * over the shared IPC client as a two-line job message, and the first IPC reply is passed back.
 * Success replies carry a string payload ending in "::" with lDataSize 1; failures carry the error
 * data type, lDataSize 0 and no payload. The result is true only when a reply was sent
 * successfully.
 */
using System.Net.Sockets;
using System.Xml.XPath;
using System.Security.Cryptography;
using Monitors;
using DDSClientServices;
using DDSInteropServices;
using DBackupCommsEngine;
using IPCClientLib;
using DDSErrorLib;

namespace DDSClient
{
	public class DDSClientMiniServerCommsEngine : CommsEngine
	{
		/// <summary>
		/// Shared by both the restore and the backup IPC calls.
		/// </summary>
		private int _ipcRequestTimeout = 120000;	// Default 2 minute wait for a reply.

		public DDSClientMiniServerCommsEngine()
		{
		}

		public bool DoServiceRequest(Socket socket, IPCClientEndPoint ipcClient)
		{
			bool bFinished = false;

			MsgHeader msgHeader = new MsgHeader();
			bool bOkay = ReceiveMsgHeader(socket, ref msgHeader);
			if (bOkay)
			{
				// Message types other than these three get no reply and the method returns false,
				// as it does when the header cannot be read.
				switch (msgHeader.msgType)
				{
					// This is the mini-server agent service
					case DBackupMsgType.MSG_MS_NATIVE_DRIVE_REQUEST:
						bFinished = HandleNativeDriveRequest(ref msgHeader, socket, msgHeader.lDataSize);
						break;

					// This is the mini-server agent service
					case DBackupMsgType.MSG_MS_RESTORE_FILE_REQUEST:
						bFinished = HandleFileRestoreRequest(ref msgHeader, socket, msgHeader.lDataSize, ipcClient);
						break;

					// This is the mini-server agent service
					case DBackupMsgType.MSG_MS_BACKUP_FILE_REQUEST:
						bFinished = HandleFileBackupRequest(ref msgHeader, socket, msgHeader.lDataSize, ipcClient);
						break;
						
				}
			}

			return bFinished;
		}

		private bool HandleNativeDriveRequest(ref MsgHeader msgHeader, Socket socket, long dataSize)
		{
			bool bResult = false;
			string ddsUncPath = "";

			// StreamDataIn gives null when the payload cannot be read; here that case still gets
			// an error reply, unlike in the restore and backup handlers.
			if ((ddsUncPath = StreamDataIn(socket)) != null)
			{
				CDDSLocalInteropServicesClass iop = new CDDSLocalInteropServicesClass();

				string szShadowName;
				// A return of zero is taken as success; any other code produces an error reply.
				if (iop.GetLocalPathFromShareName(ddsUncPath, out szShadowName) == 0x0000)
				{
					// return the client directory
					msgHeader.lDataSize = 1L;

					msgHeader.szSignature = szDDSMsgSignature;
					msgHeader.msgType = DBackupMsgType.MSG_MS_NATIVE_DRIVE_REPLY;
					msgHeader.dataType = DBackupMsgDataType.MSG_DATA_STRING;
					bResult = SendMsgHeader(socket, msgHeader, szShadowName + "::");
				}
				else
				{
					msgHeader.lDataSize = 0L;
					msgHeader.szSignature = szDDSMsgSignature;
					msgHeader.msgType = DBackupMsgType.MSG_MS_NATIVE_DRIVE_REPLY;
					msgHeader.dataType = DBackupMsgDataType.MSG_DATA_ERROR;
					bResult = SendMsgHeader(socket, msgHeader);
				}
			}
			else
			{
				msgHeader.lDataSize = 0L;
				msgHeader.szSignature = szDDSMsgSignature;
				msgHeader.msgType = DBackupMsgType.MSG_MS_NATIVE_DRIVE_REPLY;
				msgHeader.dataType = DBackupMsgDataType.MSG_DATA_ERROR;
				bResult = SendMsgHeader(socket, msgHeader);
			}

			return bResult;
		}

		private bool HandleFileRestoreRequest(ref MsgHeader msgHeader, Socket socket,
												long dataSize, IPCClientEndPoint ipcClient)
		{
			bool bResult = false;
			string szFileToRestore = "";

			if ((szFileToRestore = StreamDataIn(socket)) != null)
			{
				// remove trailing :: that we've probably got.
				if (szFileToRestore.Length > 2)
				{
					// Only the second-to-last character is checked, and a match drops the last
					// two, so "C:\a.txt::" becomes "C:\a.txt". Payloads of two characters or
					// fewer, and unreadable ones, get no reply and return false.
					if (szFileToRestore[szFileToRestore.Length - 2] == ':')
					{
						szFileToRestore = szFileToRestore.Substring(0, szFileToRestore.Length - 2);
					}

					string szRestoredFilename;
					// On success bResult is then overwritten with the outcome of sending the
					// reply.
					bResult = AskClientServiceToRestoreFile(szFileToRestore, ipcClient, out szRestoredFilename);
					if (bResult)
					{
						msgHeader.lDataSize = 1L;
						msgHeader.szSignature = szDDSMsgSignature;
						msgHeader.msgType = DBackupMsgType.MSG_MS_RESTORE_FILE_REPLY;
						msgHeader.dataType = DBackupMsgDataType.MSG_DATA_STRING;
						bResult = SendMsgHeader(socket, msgHeader, szRestoredFilename + "::");
					}
					else
					{
						msgHeader.lDataSize = 0L;
						msgHeader.szSignature = szDDSMsgSignature;
						msgHeader.msgType = DBackupMsgType.MSG_MS_RESTORE_FILE_REPLY;
						msgHeader.dataType = DBackupMsgDataType.MSG_DATA_ERROR;
						bResult = SendMsgHeader(socket, msgHeader);
					}
				}
			}

			return bResult;
		}

		public bool AskClientServiceToRestoreFile(string szData, IPCClientEndPoint ipcClient, out string szRestoredFilename)
		{
			bool bResult = false;

			// The job keyword and the file data are separated by a newline, and _ipcRequestTimeout
			// is passed as the wait for a reply.
			string message = "RESTORE_JOB\n";
			message += szData;
			string[] replies = ipcClient.IPCSend(message, _ipcRequestTimeout);
			// A null or empty reply array leaves bResult false with an empty output. Otherwise
			// DDSErrors.IsError on the first reply decides success, and only that first reply is
			// handed back.
			if (replies != null && replies.Length > 0)
			{
				if (!DDSErrors.IsError(replies[0]))
				{
					szRestoredFilename = replies[0];
					bResult = true;
				}
				else
				{
					szRestoredFilename = "";
					bResult = false;
				}
			}
			else
			{
				szRestoredFilename = "";
			}

			return bResult;
		}

		private bool HandleFileBackupRequest(ref MsgHeader msgHeader, Socket socket, long dataSize, IPCClientEndPoint ipcClient)
		{
			bool bResult = false;
			string szFileToBackup = "";

			if ((szFileToBackup = StreamDataIn(socket)) != null)
			{
				// remove trailing :: that we've probably got.
				if (szFileToBackup.Length > 2)
				{
					// Same trailing "::" handling as the restore request, with the same no-reply
					// path for short or unreadable payloads.
					if (szFileToBackup[szFileToBackup.Length - 2] == ':')
					{
						szFileToBackup = szFileToBackup.Substring(0, szFileToBackup.Length - 2);
					}

					string szCompletionData;
					bResult = AskClientServiceToBackupFile(szFileToBackup, ipcClient, out szCompletionData);
					if (bResult)
					{
						msgHeader.lDataSize = 1L;
						msgHeader.szSignature = szDDSMsgSignature;
						msgHeader.msgType = DBackupMsgType.MSG_MS_BACKUP_FILE_REPLY;
						msgHeader.dataType = DBackupMsgDataType.MSG_DATA_STRING;
						bResult = SendMsgHeader(socket, msgHeader, szCompletionData + "::");
					}
					else
					{
						msgHeader.lDataSize = 0L;
						msgHeader.szSignature = szDDSMsgSignature;
						msgHeader.msgType = DBackupMsgType.MSG_MS_BACKUP_FILE_REPLY;
						msgHeader.dataType = DBackupMsgDataType.MSG_DATA_ERROR;
						bResult = SendMsgHeader(socket, msgHeader);
					}
				}
			}

			return bResult;
		}

		public bool AskClientServiceToBackupFile(string szData, IPCClientEndPoint ipcClient, out string szCompletionData)
		{
			bool bResult = false;

			// Mirrors the restore request with the backup keyword; the first non-error reply
			// becomes the completion data sent back over the socket.
			string message = "BACKUP_JOB\n";
			message += szData;
			string[] replies = ipcClient.IPCSend(message, _ipcRequestTimeout);
			if (replies != null && replies.Length > 0)
			{
				if (!DDSErrors.IsError(replies[0]))
				{
					szCompletionData = replies[0];
					bResult = true;
				}
				else
				{
					szCompletionData = "";
					bResult = false;
				}
			}
			else
			{
				szCompletionData = "";
			}

			return bResult;
		}
	}
}
