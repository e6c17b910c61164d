/*
 * Counts threads between paired Enter and Exit calls and exposes a ManualResetEvent that starts
 * signaled. The first Enter resets it and the last Exit sets it, so waiting on Completed blocks
 * until the count is back to zero. Dispose closes the event.
 */
using System;
using System.Threading;

namespace Search.Indexer
{
    class SyncManager : IDisposable
    {
        private ManualResetEvent eventBlock;
        private int currentThreads;

        public ManualResetEvent Completed
        {
            get { return eventBlock; }
        }

        public SyncManager()
        {
            eventBlock = new ManualResetEvent(true);
        }

        public void Enter()
        {
            if (Interlocked.Increment(ref currentThreads) == 1)
            {
                eventBlock.Reset();
            }
        }

        public void Exit()
        {
            if (Interlocked.Decrement(ref currentThreads) == 0)
            {
                eventBlock.Set();
            }
        }

        public void Dispose()
        {
            if (eventBlock != null)
            {
                eventBlock.Close();
            }
        }
    }
}
