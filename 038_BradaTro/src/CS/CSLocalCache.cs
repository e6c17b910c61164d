/*
 * Gives one module access to its configuration sections (archiving, security, data sources,
 * licensing, retention, search, pooling, auditing and others) by passing every property read,
 * write and GetSafe call to a CSCacheHolder. The constructor works out a module name, creates the
 * holder under that name and subscribes to the holder's SettingsChanged event, which it re-raises
 * to its own subscribers. Dispose, or the finalizer if Dispose was never called, unsubscribes and
 * deletes the holder by the same name.
 */
using System;
using System.Diagnostics;
using System.Web.Hosting;

namespace BradaTro.CS
{
	public class CSLocalCache : IDisposable
	{
        private string _cat = "CSCache";
        private CSCacheHolder holder;
        private string moduleName;
        public event SettingsChangedEventHandler SettingsChanged;

        /// <summary>
        /// The parameterless and name-only constructors pass TimeSpan.MinValue as the polling
        /// interval.
        /// </summary>
        public CSLocalCache() : this(TimeSpan.MinValue, "")
        {}

        public CSLocalCache(string moduleName)
            : this(TimeSpan.MinValue, moduleName)
        { }

        public CSLocalCache(TimeSpan pollingInterval)
            : this(pollingInterval, "")
        { }

        public CSLocalCache(TimeSpan pollingInterval, string moduleName)
        {
            // With a null or empty name, an ASP.NET-hosted domain gets "ASPNET". Any other domain
            // gets its friendly name with every ".exe" removed, so "Tool.exe" becomes "Tool".
            if (string.IsNullOrEmpty(moduleName))
            {
                // Under Mono, touching HostingEnvironment outside ASP.NET breaks the domain's
                // appSettings, so it is asked only where ASP.NET set up the domain.
                if (AppDomain.CurrentDomain.GetData(".appVPath") != null && HostingEnvironment.IsHosted)
                {
                    moduleName = "ASPNET";
                }
                else
                {
                    moduleName = AppDomain.CurrentDomain.FriendlyName.Replace(".exe", "");
                }
            }
            // Removes '/', '\', '*' and '?', so "a/b*c" becomes "abc". Names that differ only in
            // these characters therefore share one holder.
            this.moduleName = moduleName.Replace("/", "").Replace("\\", "").Replace("*", "").Replace("?", "");
            // Traces the name before those characters are removed, not the stored one.
            Trace.WriteLine("Create for: " + moduleName, _cat);
            // The holder is keyed by the cleaned name, and Dispose deletes it by that same key.
            holder = CSCacheHolder.CreateCacheHolder(pollingInterval, this.moduleName);
            // Dispose removes this subscription with a new delegate. That works because delegates
            // compare equal by target and method.
            holder.SettingsChanged += new SettingsChangedEventHandler(holder_SettingsChanged);
        }

        private void holder_SettingsChanged(object sender, SettingsEventArgs e)
        {
            this.OnSettingsChanged(this, e);
        }

        /// <summary>
        /// Each subscriber is started separately with BeginInvoke, so the raising thread does not
        /// wait for handlers and one handler cannot stop the others. Handlers always receive this
        /// as sender, whatever sender came in.
        /// </summary>
        protected virtual void OnSettingsChanged(object sender, SettingsEventArgs e)
        {
            if (this.SettingsChanged != null)
            {
                foreach (SettingsChangedEventHandler handler in this.SettingsChanged.GetInvocationList())
                {
                    handler.BeginInvoke(this, e, null, null);
                }
            }
        }

        /// <summary>
        /// Every section property reads and writes the holder's value directly. Each GetSafe method
        /// calls the holder's method of the same kind, for example GetSafeStore for Store and
        /// GetSafePool for PoolConnections.
        /// </summary>
        public CSArchiving Archiving
        {
            get { return this.holder.Archiving; }
            set { this.holder.Archiving = value; }
        }

        public CSArchiving GetSafeArchiving()
        {
            return this.holder.GetSafeArchiving();
        }
        
        public CSSecurity Security
        {
            get { return this.holder.Security; }
            set { this.holder.Security = value; }
        }

        public CSSecurity GetSafeSecurity()
        {
            return this.holder.GetSafeSecurity();
        }
        
        public CSDataSources DataSources
        {
            get { return this.holder.DataSources; }
            set { this.holder.DataSources = value; }
        }

        public CSDataSources GetSafeDataSources()
        {
            return this.holder.GetSafeDataSources();
        }
        
        public CSLicensing Licensing
        {
            get { return this.holder.Licensing; }
            set { this.holder.Licensing = value; }
        }

        public CSLicensing GetSafeLicensing()
        {
            return this.holder.GetSafeLicensing();
        }
        
        public CSOther Other
        {
            get { return this.holder.Other; }
            set { this.holder.Other = value; }
        }

        public CSOther GetSafeOther()
        {
            return this.holder.GetSafeOther();
        }
        
        public CSDatabases Store
        {
            get { return this.holder.Store; }
            set { this.holder.Store = value; }
        }

        public CSDatabases GetSafeStore()
        {
            return this.holder.GetSafeStore();
        }
        
        public CSRetention Retention
        {
            get { return this.holder.Retention; }
            set { this.holder.Retention = value; }
        }

        public CSRetention GetSafeRetention()
        {
            return this.holder.GetSafeRetention();
        }

        public CSSearch Search
        {
            get { return this.holder.Search; }
            set { this.holder.Search = value; }
        }

        public CSSearch GetSafeSearch()
        {
            return this.holder.GetSafeSearch();
        }
        
        public CSDbPool PoolConnections
        {
            get { return this.holder.PoolConnections; }
            set { this.holder.PoolConnections = value; }
        }

        public CSDbPool GetSafePool()
        {
            return this.holder.GetSafePool();
        }

        public CSCategory Category
        {
            get { return this.holder.Category; }
            set { this.holder.Category = value; }
        }

        public CSCategory GetSafeCategory()
        {
            return this.holder.GetSafeCategory();
        }

        public CSAuditing Auditing
        {
            get { return this.holder.Auditing; }
            set { this.holder.Auditing = value; }
        }

        public CSAuditing GetSafeAuditing()
        {
            return this.holder.GetSafeAuditing();
        }

        public CSUMPolling UMPolling
        {
            get { return this.holder.UMPolling; }
            set { this.holder.UMPolling = value; }
        }

        public CSUMPolling GetSafeUMPolling()
        {
            return this.holder.GetSafeUMPolling();
        }

        /// <summary>
        /// Exceptions from tracing, unsubscribing or deleting the holder are swallowed, so a
        /// Dispose run from the finalizer cannot throw. A second call deletes the same module name
        /// again.
        /// </summary>
        public void Dispose()
        {
            try
            {
                Trace.WriteLine("Dispose for: " + moduleName, _cat);

                if (holder != null)
                {
                    holder.SettingsChanged -= new SettingsChangedEventHandler(holder_SettingsChanged);
                }

                CSCacheHolder.DeleteCacheHolder(moduleName);

            }
            catch (Exception)
            {
            }

            // Called after cleanup so the finalizer does not repeat Dispose once it has run.
            GC.SuppressFinalize(this);
        }

        ~CSLocalCache()
        {
            this.Dispose();
        }

    }
}
