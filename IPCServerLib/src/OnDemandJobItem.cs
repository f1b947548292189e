/*
 * Represents one request passed from a waiting sender to a consumer. The sender blocks in
 * WaitForCompletion, and the consumer stores a reply with SetComplete, which signals an auto-reset
 * event. The event lock lets SetComplete and disposal run from different threads without
 * signalling a disposed event.
 */
using System;
using System.Text;
using System.Threading;

namespace IPCServerLib
{
    public class OnDemandJobItem : IDisposable
    {
        private bool _disposed;
        /// <summary>
        /// Auto-reset, so a single Set releases one WaitOne and then returns to unsignalled.
        /// </summary>
        private AutoResetEvent _jobCompleteEvent = new AutoResetEvent(false);
        private readonly object _eventLock = new object();

        private string _response = String.Empty;

        public OnDemandJobItem(string requestData)
        {
            this.Request = requestData;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
                if (disposing)
                {
                    lock (_eventLock)
                    {
                        if (_jobCompleteEvent != null)
                        {
                            _jobCompleteEvent.Dispose();
                            _jobCompleteEvent = null;
                        }
                    }
                }

                this._disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        public void Close()
        {
            Dispose(true);
        }

        public string Request { get; set; }
        public string Response
        {
            get { return _response; }
        }

        public bool WaitForCompletion(int timeout)
        {
            bool result = false;
            if (_jobCompleteEvent.WaitOne(timeout))
            {
                result = true;
            }

            return result;
        }

        public void SetComplete(string response)
        {
            // The response is stored before the event is set, so a woken waiter reads the new
            // value.
            _response = response;
            lock (_eventLock)
            {
                if (_jobCompleteEvent != null)
                {
                    _jobCompleteEvent.Set();
                }
            }
        }

        public void SetComplete(byte[] response)
        {
            // Bytes are decoded with the system default encoding.
            SetComplete(System.Text.Encoding.Default.GetString(response));
        }
    }
}
