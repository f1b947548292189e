/*
 * Bounded blocking queue of pending jobs, which sender threads add to with a timeout and consumer
 * threads take from with a timeout. Clear drains it and closes every job it removes, logging
 * failures rather than throwing.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

using DDSErrorLib;

namespace IPCServerLib
{
    /// <summary>
    /// Queue to store on demand jobs
    /// </summary>
    internal class OnDemandJobQueue : IDisposable
    {
        /// <summary>
        /// Capacity of each queue; TryAdd blocks once this many jobs are waiting.
        /// </summary>
        private static readonly int _maxQueueLength = 100;
        private bool _disposed;
        private BlockingCollection<OnDemandJobItem> _q = new BlockingCollection<OnDemandJobItem>(_maxQueueLength);

        public OnDemandJobQueue()
        {
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
                if (disposing)
                {
                    if (_q != null)
                    {
                        _q.Dispose();
                        _q = null;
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

        public bool AddJob(OnDemandJobItem job, int addTimeoutMs)
        {
            bool added = _q.TryAdd(job, addTimeoutMs);

            return added;
        }

        public OnDemandJobItem GetNextJob(int timeout, out bool hasTimedOut)
        {
            OnDemandJobItem job = null;

            // TryTake returns false when nothing arrives in time, leaving job null. For example, a
            // timeout of 500 on an empty queue returns null with hasTimedOut true after 500 ms.
            hasTimedOut = !_q.TryTake(out job, timeout); 

            return job;
        }

        internal void Clear()
        {
            try
            {
                OnDemandJobItem job = null;
                // Each take waits up to 1000 ms, so the loop ends about a second after the queue
                // becomes empty.
                while (_q.TryTake(out job, 1000))
                {
                    try
                    {
                        job.Close();
                    }
                    catch (Exception ex)
                    {
                        LBLogger lb = new LBLogger("OnDemandJobQueue");
                        lb.LogException(ex);
                    }

                    job = null;
                }
            }
            catch (Exception ex)
            {
                LBLogger lb = new LBLogger("OnDemandJobQueue - Ex");
                lb.LogException(ex);
            }
            finally
            {
                // If items remain, for instance after an exception broke the loop, the collection
                // is replaced by an empty one of the same capacity.
                if (_q.Count > 0)
                {
                    _q = new BlockingCollection<OnDemandJobItem>(_maxQueueLength);
                }
            }
        }
    }
}
