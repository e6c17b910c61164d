using System;
using System.Threading;

namespace BradaTro.Web.UserControls
{
    /// <summary>
    /// An already completed result, returned by a control's begin handler that failed, so the page ends the task;
    /// the end handler returns at once when it gets one.
    /// </summary>
    internal sealed class FailedResult : IAsyncResult
    {
        private readonly object state;
        private ManualResetEvent handle;

        public FailedResult(object state) { this.state = state; }

        public object AsyncState { get { return state; } }

        public WaitHandle AsyncWaitHandle
        {
            get
            {
                if (handle == null) handle = new ManualResetEvent(true);
                return handle;
            }
        }

        public bool CompletedSynchronously { get { return true; } }

        public bool IsCompleted { get { return true; } }
    }
}
