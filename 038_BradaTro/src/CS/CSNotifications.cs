/*
 * Passes a CSCoordinator's SettingsChanged events on to its own subscribers, starting each handler
 * asynchronously. As a MarshalByRefObject whose lifetime lease is disabled, it can be reached
 * through remoting without expiring. Dispose detaches it from the coordinator.
 */
using System;

namespace BradaTro.CS
{
    public class CSNotifications : MarshalByRefObject, IDisposable
    {
        public event SettingsChangedEventHandler SettingsChanged;

        private CSCoordinator coordinator;

		/// <summary>
		/// Only code in this assembly can create it, and it subscribes to the coordinator at once.
		/// </summary>
		internal CSNotifications(CSCoordinator csc)
		{
            coordinator = csc;
            coordinator.SettingsChanged += new SettingsChangedEventHandler(csc_SettingsChanged);
		}

        protected virtual void OnSettingsChanged(object sender, SettingsEventArgs e)
        {
            if (this.SettingsChanged != null)
            {
                foreach (SettingsChangedEventHandler handler in this.SettingsChanged.GetInvocationList())
                {
                    // Handlers get this as sender, so the sender passed from csc_SettingsChanged
                    // is not forwarded.
                    handler.BeginInvoke(this, e, null, null);
                }
            }
        }

        public void csc_SettingsChanged(object sender, SettingsEventArgs e)
        {
            this.OnSettingsChanged(sender, e);
        }

        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Infrastructure = true)]
        public override object InitializeLifetimeService()
        {
            // A null lease keeps the remoted object alive instead of letting it expire.
            return null;
        }

        /// <summary>
        /// Errors while unsubscribing are swallowed. The coordinator reference is kept, so a second
        /// call unsubscribes again.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (this.coordinator != null)
                {
                    this.coordinator.SettingsChanged -= new SettingsChangedEventHandler(csc_SettingsChanged);
                }
            }
            catch (Exception)
            {
            }
            GC.SuppressFinalize(this);
        }

        ~CSNotifications()
        {
            this.Dispose();
        }

    }
}
