/*
 * Hosts the server side of the IPC contract. Each incoming request is wrapped in a job and placed
 * on one of two static bounded queues, chosen by message type. The calling thread then blocks
 * until a consumer completes the job or the timeout expires. Consumers pull jobs through
 * GetNextJob, so both sides meet only through these shared queues. The reply, or an error text, is
 * returned as an already completed async result that EndIPCSend unwraps.
 */
using System;

using System.ServiceModel;
using System.Collections.ObjectModel;

using IPCLibSupport;
using IPCLibSupport.IPCMessageTypes;


namespace IPCServerLib
{
    /// <summary>
    /// Service that IPC on-demand clients can connect to
    /// </summary>
    public class IPCServerService : IIPCServerService
    {
        /// <summary>
        /// Static, so every service instance and every consumer share the same two queues, one per
        /// message type.
        /// </summary>
        private static OnDemandJobQueue _onDemandJobQueue = new OnDemandJobQueue();
        private static OnDemandJobQueue _logToNetJobQueue = new OnDemandJobQueue();
        /// <summary>
        /// Milliseconds a sender waits for room when a queue already holds its maximum number of
        /// jobs.
        /// </summary>
        private static readonly int _queueAddTimeout = 10000;

        public static void InitQueues()
        {
            _onDemandJobQueue.Clear();
            _logToNetJobQueue.Clear();
        }

        /// <summary>
        /// Consumer entry point. hasTimedOut is true when no job arrived within timeout, and an
        /// unrecognised type returns null with hasTimedOut false.
        /// </summary>
        public static OnDemandJobItem GetNextJob(IPCMessageType messageType, int timeout, out bool hasTimedOut)
        {
            hasTimedOut = false;
            OnDemandJobItem job = null;

            switch (messageType)
            {
                case IPCMessageType.OnDemandIPC:
                    job = _onDemandJobQueue.GetNextJob(timeout, out hasTimedOut);
                    break;
                case IPCMessageType.LogToNetIPC:
                    job = _logToNetJobQueue.GetNextJob(timeout, out hasTimedOut);
                    break;
            }
            return job;
        }


        public IAsyncResult BeginIPCSend(IPCMessageType msgType, string someText, int timeoutMs, AsyncCallback callback, object state)
        {
            // Single-element result that starts as the request text and is overwritten with either
            // the response or an error message on every path.
            Collection<String> result = new Collection<string>()
                                          {
                                                someText
                                          };
            OnDemandJobItem job = null;

            try
            {
                job = new OnDemandJobItem(someText);
                OnDemandJobQueue queue = this.GetMessageQueueType(msgType);

                if (queue != null)
                {
                    bool added = queue.AddJob(job, _queueAddTimeout); 

                    if (added)
                    {
                        // Blocks this thread until a consumer calls SetComplete on the job or
                        // timeoutMs elapses.
                        bool hasCompleted = job.WaitForCompletion(timeoutMs);

                        if (!hasCompleted)
                        {
                            result[0] = "Error: Request timed out.";
                        }
                        else
                        {
                            result[0] = job.Response;
                        }
                    }
                    else
                    {
                        result[0] = "Error - Timeout adding item to queue.";
                    }
                }
                else
                {
                    result[0] = "Error - IPC queue type not known.";
                }

            }
            catch (Exception ex)
            {
                result[0] = "Error: " + ex.Message;
            }
            finally
            {
                // The job is closed even if it timed out and is still queued; a later SetComplete
                // then finds its event gone and only stores the response.
                if (job != null)
                {
                    job.Close();
                    job = null;
                }
            }

            return new CompletedAsyncResult<Collection<String>>(result);
        }

        private OnDemandJobQueue GetMessageQueueType(IPCMessageType msgType)
        {
            OnDemandJobQueue queue = null;
            switch (msgType)
            {
                case IPCMessageType.OnDemandIPC:
                    queue = _onDemandJobQueue;
                    break;
                case IPCMessageType.LogToNetIPC:
                    queue = _logToNetJobQueue;
                    break;
            }

            return queue;
        }


        public Collection<string> EndIPCSend(IAsyncResult asyncResult)
        {
            CompletedAsyncResult<Collection<String>> result = asyncResult as CompletedAsyncResult<Collection<String>>;

            if (result != null)
            {
                   return  result.Data; 
            }
            else
            {
                return null;
            }
        }
    }
}
