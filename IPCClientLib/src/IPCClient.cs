/*
 * Turns one asynchronous IPC send on a generated service client into a blocking call that can be
 * cancelled. IPCSend starts the request with EndIPCSend as its callback. The callback stores the
 * reply in _result and sets _doneEvent. GetResult waits, up to the given timeout, on that event or
 * on _cancelledEvent, which SignalCancel sets. Callers must pair each IPCSend with one GetResult,
 * because both events auto-reset and _result is cleared once read. A timeout or a missing reply is
 * raised as an exception, while a cancel comes back as a one-line error result.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading;
using System.Configuration;
using IPCClientLib.IPCServiceReference;


namespace IPCClientLib
{
    internal class IPCClient : IDisposable
    {
        /// <summary>
        /// Each of these messages starts with "Error - ", the prefix that IPCClientEndPoint.IsError
        /// uses to tell a failure from a real reply.
        /// </summary>
        public static string _internalErrorMsg = "Error - Internal error.";
        public static string _timeoutErrorMsg = "Error - The operation timed out.";
        public static string _transportExceptionErrorMsg = "Error - An IPC transport exception occurred.  Consider increasing the IPCOperationTimeout value in the client '.config' file.";
        public static string _cancelledErrorMsg = "Error - The operation was cancelled.";
        public static string _serverNotFoundErrorMsg = "Error - Server not found.";

        private bool _disposed = false;
        private IPCServerServiceClient _client = new IPCServerServiceClient();

        private readonly int _cancelledEventIndex = 1;
        /// <summary>
        /// This field is never assigned, so it stays 0. The done event therefore sits at index 0
        /// and the cancel event at index 1.
        /// </summary>
        private readonly int _doneEventIndex;

        private AutoResetEvent _doneEvent = new AutoResetEvent(false);
        private AutoResetEvent _cancelledEvent = new AutoResetEvent(false);

        /// <summary>
        /// WaitAny reports the lowest signalled index. A reply that arrives together with a cancel
        /// is therefore returned rather than lost.
        /// </summary>
        private AutoResetEvent[] _waitHandles = new AutoResetEvent[2];
        /// <summary>
        /// EndIPCSend writes this on the callback thread, and GetResult reads it after _doneEvent
        /// fires. It is null after a failed EndIPCSend or after a reply has been taken.
        /// </summary>
        private string[] _result = null;

        // Public methods --------------------------------------------------------------------

        public IPCClient()
        {
            _waitHandles[_doneEventIndex] = _doneEvent;
            _waitHandles[_cancelledEventIndex] = _cancelledEvent;

            // Configure optional timeout override
            _client.SetOpTimeout(GetConfiguredOperationTimeout());
        }

        //  GetConfiguredOperationTimeout -- Returns the operation time-out used
        //                                   by the channel in performing the IPC
        //                                   communication, not for internal wait
        //                                   behavior.
        private static TimeSpan GetConfiguredOperationTimeout()
        {
            try
            {
                // The value goes through TimeSpan.Parse, so "00:02:30" gives two and a half
                // minutes. A missing key gives one minute, and so does an unparsable value, which
                // is also traced.
                if (ConfigurationManager.AppSettings["IPCOperationTimeout"] != null)
                {
                    return TimeSpan.Parse(ConfigurationManager.AppSettings["IPCOperationTimeout"]);
                }
                else
                {
                    return new TimeSpan(0, 1, 0); // One minute. 
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.ToString());
                return new TimeSpan(0, 1, 0); // One minute. 
            }
        }


        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// The channel is closed gracefully first, then Dispose aborts it and frees the events.
        /// Errors from each step are swallowed, so a failing close still lets the events be
        /// released.
        /// </summary>
        public void Close()
        {
            try
            {
                _client.Close();
            }
            catch (Exception) {}
            try
            {
                Dispose(true);
            }
            catch (Exception) {}
        }

        public void IPCSend(String msg, Int32 timeout)
        {
            IPCSend(IPCMessageTypesIPCMessageType.MessageType_OnDemandJob, msg, timeout);
        }

        public void IPCSend(IPCMessageTypesIPCMessageType msgType, String msg, Int32 timeout)
        {
            try
            {
                object state = new object();
                // BeginIPCSend returns at once, and the reply arrives later through EndIPCSend.
                // The same timeout is sent to the server as timeoutMs and is later passed to
                // GetResult. If the call fails synchronously, the channel is aborted and the
                // exception is rethrown.
                _client.BeginIPCSend(msgType, msg.ToString(), timeout, EndIPCSend, state);
            }
            catch (TimeoutException)
            {
                _client.Abort();
                throw;
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
                _client.Abort();
                throw;
            }
        }

        public void EndIPCSend(IAsyncResult asyncResult)
        {
            try
            {
                // Any failure here, including a fault from the server, is swallowed and leaves
                // _result null. GetResult reports that case as IPCTransportException.
                _result = _client.EndIPCSend(asyncResult);
            }
            catch (Exception) {}
            finally
            {
                // The field is copied to a local because Dispose may set it to null. The catch
                // covers an event that is disposed between the null check and Set.
                AutoResetEvent doneEvent = _doneEvent;
                if (doneEvent != null)
                {
                    try { doneEvent.Set(); } catch (ObjectDisposedException) {}
                }
            }
        }


        public string[] GetResult(Int32 timeout)
        {
            string[] result = null;

            // The timeout is in milliseconds, and Timeout.Infinite (-1) waits with no limit.
            Int32 handle = WaitHandle.WaitAny(_waitHandles, timeout);

            if (handle == WaitHandle.WaitTimeout)
            {
                // The channel is aborted so the pending reply is abandoned. The TimeoutException
                // then leads IPCClientEndPoint to close the session.
                _client.Abort();
                throw new TimeoutException();
            }

            else if (handle == _doneEventIndex)
            {
                if (_result != null)
                {
                    // A copy is returned and _result is cleared, so this reply cannot be handed
                    // back for a later request.
                    result = new string[_result.Length];
                    _result.CopyTo(result, 0);
                    _result = null;
                }
                else
                {
                    throw new IPCTransportException();
                }
            }
            else
            {
                // The outstanding send is left running, and the cancel is reported as a result
                // rather than as an exception.
                result = new string[] { _cancelledErrorMsg };
            }

            return result;
        }

        /// <summary>
        /// This is an auto-reset event, so a cancel signalled while no GetResult is waiting stays
        /// set. It then ends the next wait immediately.
        /// </summary>
        public void SignalCancel()
        {
            _cancelledEvent.Set();
        }

        // Protected methods -------------------------------------------------------------------
        protected virtual void Dispose(bool disposing)
        {
            if(!_disposed)
            {
                if (disposing)
                {
                    // Abort drops the channel at once, without waiting for a pending reply.
                    try { _client.Abort(); } catch (Exception) {}
                    if (_doneEvent != null)
                    {
                        _doneEvent.Dispose();
                        _doneEvent = null;
                    }
                    if (_cancelledEvent != null)
                    {
                        _cancelledEvent.Dispose();
                        _cancelledEvent = null;
                    }
                }

                _disposed = true;
            }
        }
    }
}
