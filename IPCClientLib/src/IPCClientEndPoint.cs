/*
 * Public entry point that keeps one IPCClient across calls, sends a message and blocks until its
 * reply arrives. Inside the send, any failure becomes a one-element array holding one of
 * IPCClient's "Error - " messages, so no exception reaches the caller. The client is created
 * lazily on the first send. It is dropped after any failure or cancel, so the next send opens a
 * fresh channel. The byte[] overload is built on the string overloads and uses IsError to tell a
 * reply from one of those messages. SignalCancel lets another thread end a blocking send early.
 */
using System;
using System.ServiceModel;
using System.Text;
using System.Runtime.Remoting;
using IPCClientLib.IPCServiceReference;

namespace IPCClientLib
{
    public class IPCClientEndPoint : IDisposable
    {
        private bool _disposed = false;
        /// <summary>
        /// This is null before the first send and after any failure, cancel or Close, and IPCSend
        /// recreates it on demand.
        /// </summary>
        private IPCClient _ipcClient;


        public void Dispose()
        {
            Dispose(true);
        }

        public void Close()
        {
            CloseSession();
            Dispose(true);
        }

        public string[] IPCSend(string msg, int timeout)
        {
            bool timedOut = false;
            return IPCSend(msg, timeout, out timedOut);
        }

        /// <summary>
        /// The overloads that take no message type send MessageType_OnDemandJob.
        /// </summary>
        public string[] IPCSend(string msg, int timeout, out bool timedOut)
        {
            return IPCSend(IPCMessageTypesIPCMessageType.MessageType_OnDemandJob, msg, timeout, out timedOut);
        }

        public string[] IPCSend(IPCMessageTypesIPCMessageType msgType, string msg, int timeout)
        {
            bool timedOut = false;
            return IPCSend(msgType, msg, timeout, out timedOut);
        }

        public string[] IPCSend(IPCMessageTypesIPCMessageType msgType, string msg, int timeout, out bool timedOut)
        {
            // for IPC remoting, turn off CustomErrors
            if (RemotingConfiguration.CustomErrorsMode != CustomErrorsModes.Off)
            {
                // This is a process-wide setting, changed on the first send and left off for every
                // later remoting call.
                RemotingConfiguration.CustomErrorsMode = CustomErrorsModes.Off;

            }
            string[] result = null;
            timedOut = false;
            try
            {
                if (_ipcClient == null)
                {
                    _ipcClient = new IPCClient();
                }

                _ipcClient.IPCSend(msgType, msg, timeout);
                // The same millisecond timeout bounds both the server call and this wait.
                result = _ipcClient.GetResult(timeout);
                // A cancelled call is still open on this client's channel, and its late reply
                // would answer the next call: the next call takes a new client.
                if (result.Length > 0 && result[0] == IPCClient._cancelledErrorMsg)
                {
                    _ipcClient = null;
                }
            }
            catch (TimeoutException )
            {
                CloseSession();
                string[] sz = new string[1];
                sz[0] = IPCClient._timeoutErrorMsg;
                result = sz;
                // timedOut is set for a wait timeout and for a transport failure, where no reply
                // or a failed EndIPCSend occurred. It stays false when the server is not found and
                // for other errors.
                timedOut = true;
            }
            catch (IPCTransportException)
            {
                CloseSession();
                string[] sz = new string[1];
                sz[0] = IPCClient._transportExceptionErrorMsg;
                result = sz;
                timedOut = true;
            }
            catch (EndpointNotFoundException)
            {
                // Every failure branch discards the client, so the next send starts with a new
                // channel.
                CloseSession();
                string[] sz = new string[1];
                sz[0] = IPCClient._serverNotFoundErrorMsg;
                result = sz;
            }
            catch (RemotingException )
            {
                CloseSession();
                string[] sz = new string[1];
                sz[0] = IPCClient._internalErrorMsg;
                result = sz;
            }
            catch (Exception)
            {
                // Any other exception, including one rethrown by IPCClient.IPCSend, becomes the
                // internal error message.
                CloseSession();
                string[] sz = new string[1];
                sz[0] = IPCClient._internalErrorMsg;
                result = sz;
            }
            return result;
        }

        private void CloseSession()
        {
            // Errors from closing are ignored, and the field is cleared in every case.
            try
            {
                if (_ipcClient != null)
                {
                    _ipcClient.Close();
                    _ipcClient = null;
                }
            }
            catch (Exception) {}
            _ipcClient = null;
        }

        /// <summary>
        /// Used by SD to see if it can get the data from RS.
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="timeout"></param>
        /// <param name="byteSDData"></param>
        /// <returns>bool for call success</returns>
        public bool IPCSend(string msg, int timeout, out byte[] byteSDData)
        {
            bool success = false;
            byteSDData = null;

            // Present the message to the IPC protocol and check the return
            string[] response = IPCSend(msg, timeout);

            // If valid response and data return TRUE and provide what we got back
            if ((response != null) && (response.Length > 0))
            {
                // Only the first element counts. It is data if it is non-empty and does not start
                // with "Error - ". For example, "Error - Server not found." gives false and leaves
                // byteSDData null.
                success = !IsError(response[0]);
                if (success)
                {
                    // Encoding.Default follows the machine's default code page, so the bytes
                    // produced depend on that setting.
                    byteSDData = Encoding.Default.GetBytes(response[0]);
                }
            }
            else
            {
                success = false;
            }

            return success;
        }

        private bool IsError(string sz)
        {
            // IndexOf returning 0 means the string begins with the prefix, which covers every
            // error message IPCClient defines.
            return (sz == null) || (sz == "") || (sz.IndexOf("Error - ") == 0);
        }

        public void SignalCancel()
        {
            // Does nothing before the first send or after a failure or a cancel, because no client
            // exists then.
            if (_ipcClient != null)
            {
                _ipcClient.SignalCancel();
            }
        }

        // Protected methods -------------------------------------------------------------------
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                // IPCClient.Dispose aborts the channel, whereas Close first tries a graceful
                // CloseSession.
                if (disposing && _ipcClient != null)
                {
                    _ipcClient.Dispose();
                    _ipcClient = null;
                }

                _disposed = true;
            }
        }
    }
}
