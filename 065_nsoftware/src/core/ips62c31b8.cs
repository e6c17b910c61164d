using System;
using System.Threading;
using nsoftware.core.j2cs;

namespace nsoftware.core {
    /// <summary>
    /// The IAsyncResult of the socket layer; c marks a successful completion.
    /// </summary>
    internal class ips62c31b8 : IAsyncResult {
        private object state;
        private bool completedSynchronously;
        private bool completed;
        private ManualResetEvent handle;
        internal bool c;

        internal ips62c31b8(object state) : this(state, false, false) {
        }

        internal ips62c31b8(object state, bool completedSynchronously, bool completed) {
            this.state = state;
            this.completedSynchronously = completedSynchronously;
            this.completed = completed;
        }

        public object AsyncState { get { return state; } }

        public bool CompletedSynchronously { get { return completedSynchronously; } }

        public bool IsCompleted { get { return completed; } }

        public WaitHandle AsyncWaitHandle {
            get {
                lock (this) {
                    if (handle == null) handle = new ManualResetEvent(completed);
                    return handle;
                }
            }
        }
    }
}
