/*
 * Defines signed status codes, with zero for success and negative numbers for failures, and maps
 * each code to a user-facing message. It also provides checks that classify either a numeric code
 * or a message string as an error. GetErrorString produces the text, IsError(string) tests its
 * prefix, and IsErrorString compares text against one code's full message. The alias region gives
 * several names to one number, so converting a value back to a name may report any of its aliases.
 * The class holds no state, and every member besides the empty constructor is static or constant.
 */
using System;

namespace DDSErrorLib
{
	/// <summary>
	///   <para>Summary description for DDSErrors.</para>
	/// </summary>
	public class DDSErrors
	{
		/// <summary>
		/// Codes are zero or negative so that IsError(Int64) can treat any value below zero as a
		/// failure. -13 has no member, and a cast of -13 maps to the default message.
		/// </summary>
		public enum DDSERROR
		{
			#region rsGetErrorString errors up to -44 - These will become DDS as error lib is reused.

			/// <summary>
			/// Zero is the only success value. IsDDSStatusCode accepts zero and every negative
			/// number, whether or not it is declared here.
			/// </summary>
			SUCCESS							= 0,
			/// <summary>
			/// Declared values run without a gap down to -47, except at -13. A new code needs an
			/// unused negative number so that IsError(Int64) still counts it as a failure.
			/// </summary>
			GENERAL_ERROR					= -1,
			ACCESS_DENIED					= -2,
			CLIENT_NOT_FOUND				= -3,
			xxx								= -4,
			DECRYPT_FAILED					= -5,
			REMOTING_CALL_FAILED			= -6,
			IPC_OPEN_FAILED					= -7,
			IO_ERROR						= -8,
			INTERNAL_ERROR					= -9,
			SERVER_REFUSED_REQUEST			= -10,
			SERVER_BUSY						= -11,
			OUT_OF_LICENSES					= -12,
			SERVER_NOT_FOUND				= -14,
			PERMISSIONS_CHECK_FAILED		= -15,
			FILE_TOO_BIG					= -16,
			PATH_TOO_LONG					= -17,
			FILE_NOT_FOUND					= -18,
			ENCRYPT_FAILED	    			= -19,
			RESTORE_FAILED					= -20,
			DECOMPRESSION_FAILED			= -21,
			SHARING_VIOLATION				= -22,
			NOT_LOGGED_IN					= -23,
			ADMIN_PASSWORD_REJECTED			= -24,
			SERVER_DATABASE_ERROR			= -25,
			INVALID_PARAMETERS				= -26,
			SYSTEM_INITIALIZING				= -27,
			OBJECT_NOT_FOUND				= -28,
			CLIENT_HAS_NO_VALID_OBJECT_ID	= -29,
			POLICY_INVALID_OR_NOT_FOUND		= -30,
			ERROR_LOADING_BACKUP_SET		= -31,
			NAMED_BACKUP_SET_ALREADY_EXISTS	= -32,
			OPERATION_CANCELLED             = -33,
			CALCULATING_LINK_SPEED          = -34,
			STATS_GENERATION_FAILED			= -35,
			COMPRESSION_FAILED		     	= -36,
			FILE_TYPE_REJECTED              = -37,
			FILE_EXISTS_SEND_DIFF           = -38,
			DEF_STREAM_RECEIVE_FAILED       = -39,
			FILE_EXISTS_SAME_VERSION        = -40,
			FILE_EXISTS_PREVIOUS_VERSION		= -41,
			CLIENT_PRODUCTKEY_REJECTED		= -42,
			ZERO_LENGTH_FILE				= -43,
			TIMEOUT							= -44,

			// New Errors

			BACKUP_VOLUME_FULL  = -45,
            /// <summary>
            /// TRANSPORT_EXCEPTION at -47 is the lowest declared value, so any smaller number falls
            /// to the default message in GetErrorString.
            /// </summary>
            STATUS_UNKNOWN = -46,
            TRANSPORT_EXCEPTION = -47,
            #endregion

			#region Other names of the codes above, as the other parts spell them (added; each keeps its code's number, as codes go over the wire)

			/// <summary>
			/// Each alias is defined from a primary member rather than from a literal, so
			/// renumbering a primary moves its aliases with it. A switch cannot list an alias and
			/// its primary as separate cases, because they share one constant value.
			/// </summary>
			NO_ERROR = SUCCESS, noError = SUCCESS, DDS_OK = SUCCESS, DDSERR_OK = SUCCESS, ERROR_SUCCESS = SUCCESS, DDSERROR_SUCCESS = SUCCESS,
			FAIL = GENERAL_ERROR, DDSERROR_GENERAL_FAILURE = GENERAL_ERROR,
			DDSERROR_AUTH_FAILED = ACCESS_DENIED, DDSERR_FILEACCESSDENIED = ACCESS_DENIED, DDS_INSUFFICIENT_PRIVILEGES = ACCESS_DENIED,
			restoreDecryptFailed = DECRYPT_FAILED,
			DDSERR_IPCFAILED = IPC_OPEN_FAILED,
			/// <summary>
			/// Socket send failures share IO_ERROR, so the code alone cannot tell a network send
			/// failure from a file I/O failure.
			/// </summary>
			DDSERR_IO = IO_ERROR, DDSERR_FILEIOERROR = IO_ERROR, DDSERR_SOCKETSEND = IO_ERROR,
			/// <summary>
			/// This alias equals SERVER_REFUSED_REQUEST, not OUT_OF_LICENSES or
			/// CLIENT_PRODUCTKEY_REJECTED, so it produces the refused-request message.
			/// </summary>
			DDSERROR_LICENSEKEY_FAILED = SERVER_REFUSED_REQUEST,
			ERROR_COMMS_FAILURE = SERVER_NOT_FOUND,
			DDS_UNTRUSTED_DATA = PERMISSIONS_CHECK_FAILED,
			DDSERR_FILEPATHTOOLONG = PATH_TOO_LONG,
			DDSERROR_NOT_FOUND = FILE_NOT_FOUND, DDSERROR_NOT_PRESENT = FILE_NOT_FOUND, DDSERR_FILENOTFOUND = FILE_NOT_FOUND,
			RESTORE_FILE_ERROR = RESTORE_FAILED,
			RESTORE_COMPRESSION_ERROR = DECOMPRESSION_FAILED,
			DDSERROR_AUTH_DENIED = NOT_LOGGED_IN, ERROR_SERVER_LOGIN_REQUIRED = NOT_LOGGED_IN,
			DDSERROR_INVALID_LOGIN = ADMIN_PASSWORD_REJECTED, INVALID_CREDENTIALS = ADMIN_PASSWORD_REJECTED,
			ERROR_DATABASE = SERVER_DATABASE_ERROR,
			/// <summary>
			/// This line and the next two give INVALID_PARAMETERS eight more names, and all of them
			/// produce the same invalid-parameters message.
			/// </summary>
			ERROR_BAD_PARAM = INVALID_PARAMETERS, DDSERROR_INVALID_PARAM = INVALID_PARAMETERS, DDSERROR_INVALID_CLIENTREQUESTMESSAGE = INVALID_PARAMETERS,
			INVALID_POST_PARAMETERS = INVALID_PARAMETERS, INVALID_PASSWORD_LENGTH = INVALID_PARAMETERS,
			DDSERR_BADCALLREQUEST = INVALID_PARAMETERS, DDSERR_BADREQUESTDATA = INVALID_PARAMETERS, DDSERR_ACCESPARAMS = INVALID_PARAMETERS,
			ERROR_NOT_FOUND = OBJECT_NOT_FOUND, DDSERROR_ENOMATCH = OBJECT_NOT_FOUND,
			DDSERROR_POLICYFILENOTFOUND = POLICY_INVALID_OR_NOT_FOUND,
			DDSERROR_STATS_NOT_CONFIGURED = STATS_GENERATION_FAILED,
			DDSERROR_FILE_CHANGED = FILE_EXISTS_SEND_DIFF,
			DDSERROR_INVALID_INSTALLATION = CLIENT_PRODUCTKEY_REJECTED,
			DDSERROR_DEVICE_FULL = BACKUP_VOLUME_FULL, DDSERROR_VOLUME_FULL = BACKUP_VOLUME_FULL,
			/// <summary>
			/// DDSERROR_VOLUME_NONE_OR_UNKNOWN equals STATUS_UNKNOWN, not BACKUP_VOLUME_FULL, so it
			/// yields the unknown-status text.
			/// </summary>
			ERROR_UNKNOWN = STATUS_UNKNOWN, DDSERROR_UNKNOWN = STATUS_UNKNOWN, unknwonDDSServerFailure = STATUS_UNKNOWN, DDSERROR_VOLUME_NONE_OR_UNKNOWN = STATUS_UNKNOWN,

			#endregion
		}

		/// <summary>The success code under the name the backup client store compares with (added).</summary>
		public const DDSERROR DDSSUCCESS = DDSERROR.SUCCESS;

		/// <summary>
		/// Nothing needs an instance, because every other member is static or const.
		/// </summary>
		public DDSErrors()
		{
		}

		/// <summary>
		/// Switches on the underlying value, so an alias returns its primary's text. For example,
		/// (DDSERROR)(-26) and DDSERROR.ERROR_BAD_PARAM both return the invalid-parameters message.
		/// Any integer cast to DDSERROR is accepted without a range check. LBLogger.Log stores the
		/// INTERNAL_ERROR text as its reply when the network send throws.
		/// </summary>
		public static string GetErrorString(DDSErrors.DDSERROR error)
		{
			// Each message that begins with "Error - " is detected by IsError(string).
			// FILE_EXISTS_SEND_DIFF and FILE_EXISTS_PREVIOUS_VERSION have no such prefix, so their
			// text does not test as an error even though their codes are negative.
			switch (error)
			{
				// This text has no "Error - " prefix, so IsError(string) returns false for the
				// success message.
				case DDSERROR.SUCCESS :
					return "Success.";
				case DDSERROR.GENERAL_ERROR :
					return "Error - General error.";
				case DDSERROR.ACCESS_DENIED :
					return "Error - Access denied: You do not have the correct permissions to perform this operation.";
				case DDSERROR.CLIENT_NOT_FOUND :
					return "Error - Unable to find the remote ObnoTra Client.";
				case DDSERROR.DECRYPT_FAILED :
					return "Error - Decryption failed.";
				case DDSERROR.DECOMPRESSION_FAILED :
					return "Error - Decompression failed.";
				case DDSERROR.REMOTING_CALL_FAILED :
					return "Error - Invalid remote user account or remote service not found.";
				case DDSERROR.IPC_OPEN_FAILED :
					return "Error - IPC Open failed.";
				case DDSERROR.IO_ERROR :
					return "Error - General IO error.";
				case DDSERROR.INTERNAL_ERROR :
					return "Error - Internal error.";
				case DDSERROR.SERVER_REFUSED_REQUEST :
					return "Error - The server refused the request - Do you have enough licenses?";
				case DDSERROR.SERVER_BUSY :
					return "Error - The server is busy.";
				case DDSERROR.OUT_OF_LICENSES :
					return "Error - Not enough licenses.";
				case DDSERROR.SERVER_NOT_FOUND :
					return "Error - Server not found.";
				case DDSERROR.PERMISSIONS_CHECK_FAILED :
					return "Error - Unable to check permissions.  Access is denied.";
				case DDSERROR.FILE_TOO_BIG :
					return "Error - The file is too big.";
				case DDSERROR.PATH_TOO_LONG :
					return "Error - The path is too long.";
				case DDSERROR.FILE_NOT_FOUND :
					return "Error - File not found.";
				case DDSERROR.ENCRYPT_FAILED :
					return "Error - File encryption failed.";
				case DDSERROR.COMPRESSION_FAILED :
					return "Error - File compression failed.  Check file permissions.";
				case DDSERROR.RESTORE_FAILED :
					return "Error - File restore failed.  Try restoring without file permissions or check free disk space.";
				case DDSERROR.SHARING_VIOLATION :
					return "Error - Sharing violation.  Unable to backup the file as it is currently in use.";
				case DDSERROR.NOT_LOGGED_IN :
					return "Error - You must login to use this resource.";
				case DDSERROR.ADMIN_PASSWORD_REJECTED :
					return "Error - The administator password you supplied is incorrect.";
				case DDSERROR.SERVER_DATABASE_ERROR :
					return "Error - There was a problem querying or updating the local ObnoTra Server database.";
				case DDSERROR.INVALID_PARAMETERS :
					return "Error - A function was passed invalid parameters.";
				// This case and CALCULATING_LINK_SPEED ask the user to wait, but both keep the
				// error prefix and a negative code, so both IsError overloads treat them as
				// failures.
				case DDSERROR.SYSTEM_INITIALIZING :
					return "Error - The ObnoTra system is currently initializing.  Please wait.";
				case DDSERROR.OBJECT_NOT_FOUND :
					return "Error - The ObnoTra Object System could not find the named object.";
				case DDSERROR.CLIENT_HAS_NO_VALID_OBJECT_ID :
					return "Error - The ObnoTra Client does not currently have a valid object ID.";
				case DDSERROR.POLICY_INVALID_OR_NOT_FOUND :
					return "Error - The object policy is invalid or or the policy does not exist.";
				case DDSERROR.ERROR_LOADING_BACKUP_SET :
					return "Error - There has been an error loading one or more backup sets.  Please check the event log for details.";
				case DDSERROR.NAMED_BACKUP_SET_ALREADY_EXISTS :
					return "Error - A backup set already exists with this name.  Please use another name.";
				case DDSERROR.OPERATION_CANCELLED :
					return "Error - The operation was cancelled.";
				case DDSERROR.CALCULATING_LINK_SPEED :
					return "Error - Determining Primary Server link speed.  Please wait.";
				case DDSERROR.FILE_TYPE_REJECTED :
					return "Error - File Type is in Excluded Files list.";
				case DDSERROR.FILE_EXISTS_SEND_DIFF :
					return "File Exists Client must now send DIFF.";
				case DDSERROR.DEF_STREAM_RECEIVE_FAILED :
					return "Error - Failed to receive file definition from server.";
				// Unlike the two neighbouring file-exists cases, this one keeps the prefix, so its
				// text does test as an error.
				case DDSERROR.FILE_EXISTS_SAME_VERSION :
					return "Error - File exists and is the same version.";
				case DDSERROR.FILE_EXISTS_PREVIOUS_VERSION :
					return "File exists but in a previous version";
				case DDSERROR.CLIENT_PRODUCTKEY_REJECTED :
					return "Error - Client product key rejected.";
				case DDSERROR.ZERO_LENGTH_FILE :
					return "Error - Zero length files not supported in this release.";
				case DDSERROR.TIMEOUT :
					return "Error - The operation timed out.";
				case DDSERROR.BACKUP_VOLUME_FULL :
					return "Error - The backup volume is full.";
				case DDSERROR.STATUS_UNKNOWN :
					return "Error - The Status is unknown.";
				// The message mentions a client setting, but this method only returns the text and
				// reads no configuration.
				case DDSERROR.TRANSPORT_EXCEPTION :
					return "Error - An IPC transport exception occurred.  Consider increasing the IPCOperationTimeout value in the client '.config' file.";
				// Undeclared values, including -4 (xxx) and -13, fall through to here.
				default :
					// The default text carries the error prefix, so an unknown code still tests as
					// an error through IsError(string).
					return "Error - Invalid Error Code";
			}
		}

		/// <summary>
		/// Only a prefix at index zero counts. For example, "x Error - y" has the prefix at index 2
		/// and returns false. LBLogger.Log calls this on the first value of an IPC reply and
		/// ignores the result.
		/// </summary>
		public static bool IsError(string sz)
		{
			// A null or empty string counts as an error. Otherwise the text must start with the
			// exact, case-sensitive prefix "Error - "; "error - x" returns false.
			if (sz == null || sz == "" || sz.IndexOf("Error - ") == 0)
				return true;
			else
				return false;
		}

		/// <summary>
		/// A DDSERROR value needs an explicit cast to reach this overload, since enums do not
		/// convert implicitly to Int64.
		/// </summary>
		public static bool IsError(Int64 lErrorCode)
		{
			// Only the sign is checked, so an undeclared negative such as -13 or -1000 counts as
			// an error, and any positive value does not.
			if (lErrorCode < 0)
				return true;
			else
				return false;
		}

		/// <summary>
		/// Differs from IsError(Int64) only at zero. For example, 0 gives true here and false
		/// there, 5 gives false in both, and -3 gives true in both.
		/// </summary>
		public static bool IsDDSStatusCode (Int64 lErrorCode)
		{
			// Positive values are outside the status range; zero and negatives are accepted.
			if (lErrorCode <= 0)
				return true;
			else
				return false;
		}

		/// <summary>
		/// For example, "error - file not found." matches the FILE_NOT_FOUND message. A null
		/// szString compares as less than any message and returns false. An alias code yields its
		/// primary's text, so it matches the same strings.
		/// </summary>
		public static bool IsErrorString (string szString, DDSErrors.DDSERROR error)
		{
			// The comparison ignores case, so the text must match the whole message for that code,
			// not only its prefix.
			return (0 == String.Compare(szString, GetErrorString(error), true));
		}

		#region Added for 012 DDSClientRemotingServerImpl (client helper): the byte length of an error code sent in place of data
		/// <summary>
		/// sizeof(int) is always 4 in C#. This matches the int underlying type of DDSERROR, so a
		/// code fits this length exactly.
		/// </summary>
		public const int DDS_ERROR_LENGTH = sizeof(int);
		#endregion
	}
}
