using System;
using System.Diagnostics;

namespace LANDETRO.VSS
{
    /// <summary>
    /// Lets a component take part in Volume Shadow Copy backups: work that must not overlap a
    /// snapshot runs inside a using block on CheckVssParticipation(), and a backup or shutdown
    /// is reported through the returned VssParticipation. Windows VSS does not exist on this
    /// platform, so no backup ever runs: the check never reports a backup or a shutdown in
    /// progress and never calls the backup-in-progress action.
    /// </summary>
    public class VssWriterListener : IDisposable
    {
        /// <summary>
        /// Called while a backup is in progress, before the participation is handed back.
        /// </summary>
        public delegate void Action();

        /// <summary>
        /// The state handed to one piece of work; dispose it when the work is done.
        /// </summary>
        public class VssParticipation : IDisposable
        {
            /// <summary>
            /// Returned when the writer is being shut down for a backup: the caller stops its work.
            /// </summary>
            public static readonly VssParticipation ShutdownInProgress = new VssParticipation("ShutdownInProgress");

            private readonly string state;

            internal VssParticipation(string state)
            {
                this.state = state;
            }

            public void Dispose()
            {
            }

            public override string ToString()
            {
                return state;
            }
        }

        private readonly string category;
        private readonly string writerName;
        private bool stopped;

        public VssWriterListener(string category)
            : this(category, null)
        {
        }

        public VssWriterListener(string category, string writerName)
        {
            this.category = category;
            this.writerName = writerName;
            Trace.WriteLine("VSS listener created" + (writerName != null ? " for " + writerName : "") + " (no VSS on this platform)", category);
        }

        /// <summary>
        /// The participation for one piece of work; never ShutdownInProgress here.
        /// </summary>
        public VssParticipation CheckVssParticipation()
        {
            return new VssParticipation("None");
        }

        /// <summary>
        /// As CheckVssParticipation(); backupInProgress would be called during a backup, which
        /// never happens here.
        /// </summary>
        public VssParticipation CheckVssParticipation(Action backupInProgress)
        {
            return CheckVssParticipation();
        }

        public void Stop()
        {
            if (!stopped)
            {
                stopped = true;
                Trace.WriteLine("VSS listener stopped", category);
            }
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
