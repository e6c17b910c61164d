/*
 * Reads security settings from a CSCoordinator and serves them through IAdaConfiguration. The
 * constructor initializes at once unless the adaLazyInitialize app setting is "true". Every
 * accessor except IsReliableData calls Initialize first. Initialize creates the coordinator once,
 * caches its Security section and subscribes to SettingsChanged, so the cached section is replaced
 * when security settings change. A ConfigurationException from the coordinator is traced and
 * rethrown as AdaException with AdaError.ConfigurationFailed, and the lookups filter the cached
 * arrays by user guid or group.
 */
namespace BradaTro.Ada.Configuration
{
	using System;
	using System.Diagnostics;
	using System.Collections.Generic;
	using BradaTro.CS;
	using BradaTro.Ada.Elements;
	using BradaTro.Exceptions;

	/// <summary>
	/// AdaConfigurationLocal is used for local configuration access to directly obtain BradaTro.ConfigurationServices (only!) structures.
	/// </summary>
	public class AdaConfigurationLocal : IAdaConfiguration
	{
		/// <summary>
		/// Coordinator kept so the change handler can read its Security section again.
		/// </summary>
		CSCoordinator configuration;
		CSNotifications notifications;
		/// <summary>
		/// Cached Security section that all accessors read; being non-null also marks
		/// initialization as done.
		/// </summary>
		CSSecurity csSecurity;
        /// <summary>
        /// Trace category used by every Trace.WriteLine in this class.
        /// </summary>
        private string _cat = "AdaConfigurationL";

        public AdaConfigurationLocal()
        {
            // A missing setting (null) or any value other than exactly "true", including "True",
            // means eager initialization.
            string sLazy = System.Configuration.ConfigurationManager.AppSettings["adaLazyInitialize"];
            if (sLazy != "true")
                Initialize();
            else 
		        Trace.WriteLine("Lazy initialization requested", _cat);
        }

		/// <summary>
		/// initialize instance parameters
		/// </summary>
		private void Initialize()
		{
            // csSecurity is assigned only after CreateInstance succeeds, so if coordinator
            // creation threw earlier, the next accessor call tries again.
            if (csSecurity != null)
                return;
            try
            {
                Trace.WriteLine("Initialize...", _cat);
                configuration = CSCoordinator.CreateInstance();
                csSecurity = configuration.Security;
                notifications = CSCoordinator.CreateNotifications();
                // Subscribing here ties later refreshes of csSecurity to
                // configuration_SettingsChanged.
                notifications.SettingsChanged += new SettingsChangedEventHandler(configuration_SettingsChanged);
            }
            catch (BradaTro.Exceptions.ConfigurationException cex)
            {
                Trace.WriteLine("Error: AdaConfigurationBradatro() - " + cex.Message, _cat);
                // Callers see only AdaException; the original exception travels as the inner
                // exception.
                throw new AdaException(AdaError.ConfigurationFailed, cex);
            }
            Trace.WriteLine("Initialize ok", _cat);
		}

        #region IAdaConfiguration Members

        /// <summary>
        /// Reading the property itself may raise ConfigurationException, so the read sits inside
        /// the try.
        /// </summary>
        public byte[] GetSecurityKey()
        {
            Initialize();
            try
            {
                return csSecurity.SecurityKey;
            }
            catch (BradaTro.Exceptions.ConfigurationException cex)
            {
                Trace.WriteLine("Error: SecurityKey - " + cex.Message, _cat);
                throw new AdaException(AdaError.ConfigurationFailed, cex);
            }
        }

        public string GetFullAccessGroupGuid()
        {
            Initialize();
            try
            {
                return csSecurity.FullAccessGroup;
            }
            catch (BradaTro.Exceptions.ConfigurationException cex)
            {
                Trace.WriteLine("Error: FullAccessGroup - " + cex.Message, _cat);
                throw new AdaException(AdaError.ConfigurationFailed, cex);
            }
        }

        /// <summary>
        /// Returns null when AccessGroups is null; otherwise it returns the Group of each entry
        /// whose Manager equals userGuid using ordinal string equality. For example, entries
        /// (A,m1),(B,m2),(C,m1) with userGuid m1 give [A,C]. No match gives an empty array, and
        /// duplicates are not removed.
        /// </summary>
        public string[] GetManagedGroupsGuids(string userGuid)
        {
            Initialize();
            ManagedGroup[] groups = null;
            try
            {
                groups =csSecurity.AccessGroups;
            }
            catch (BradaTro.Exceptions.ConfigurationException cex)
            {
                Trace.WriteLine("Error: AccessGroups - " + cex.Message, _cat);
                throw new AdaException(AdaError.ConfigurationFailed, cex);
            }

	        if (groups == null)
		        return null;

	        List<string> fin = new List<string>();
	        foreach (ManagedGroup mg in groups)
			{
		        if (mg.Manager == userGuid)
			        fin.Add(mg.Group);
			}

	        return fin.ToArray();
		}

        /// <summary>
        /// Unlike the other lookups, this returns an empty array when UsersMap is null. Each mapper
        /// whose NewUsers contains userGuid adds its OriginalUser once: break stops after the first
        /// hit, and Contains skips an OriginalUser already collected from an earlier mapper.
        /// </summary>
        public SimpleUser[] GetReMappedUsers(string userGuid)
        {
            UserMapper[] usersMap = null;
            Initialize();
            try
            {
                usersMap = csSecurity.UsersMap;
            }
            catch (BradaTro.Exceptions.ConfigurationException cex)
            {
                Trace.WriteLine("Error: GetReMappedUsers - " + cex.Message, _cat);
                throw new AdaException(AdaError.ConfigurationFailed, cex);
            }

	        List<SimpleUser> fin = new List<SimpleUser>();
            if (usersMap != null)
            {
                foreach (UserMapper umg in usersMap)
                {
                    foreach (string us in umg.NewUsers)
                        if (us.Equals(userGuid) && (!fin.Contains(umg.OriginalUser)))
                        {
                            fin.Add(umg.OriginalUser);
                            break;
                        }
                }
            }

	        return fin.ToArray();
        }

        /// <summary>
        /// Always reports the data as reliable; nothing is read from configuration.
        /// </summary>
        public bool IsReliableData()
        {
	        return true;
        }

        /// <summary>
        /// Returns null when no mailboxes are configured; otherwise it returns the Mailbox of each
        /// entry whose Group equals group, or an empty array if none match.
        /// </summary>
        public SimpleUser[] GetSharedMailboxes(string group)
        {
	        Initialize();
            SharedMailbox[] mailboxes = null;
            try
            {
                mailboxes = csSecurity.SharedMailboxes;
            }
            catch (BradaTro.Exceptions.ConfigurationException cex)
            {
                Trace.WriteLine("Error: SharedMailboxes - " + cex.Message, _cat);
                throw new AdaException(AdaError.ConfigurationFailed, cex);
            }

	        if (mailboxes == null)
		        return null;

	        List<SimpleUser> fin = new List<SimpleUser>();
	        foreach (SharedMailbox sm in mailboxes)
			{
		        if (sm.Group == group)
			        fin.Add(sm.Mailbox);
			}

	        return fin.ToArray();
        }

        /// <summary>
        /// Distinct groups in first-seen order: (g1,x),(g2,y),(g1,z) gives [g1,g2]. Returns null
        /// when no mailboxes are configured.
        /// </summary>
        public string[] GetSharingGroups()
        {
	        Initialize();
            SharedMailbox[] mailboxes = null;
            try
            {
                mailboxes = csSecurity.SharedMailboxes;
            }
            catch (BradaTro.Exceptions.ConfigurationException cex)
            {
                Trace.WriteLine("Error: SharedMailboxes - " + cex.Message, _cat);
                throw new AdaException(AdaError.ConfigurationFailed, cex);
            }

	        if (mailboxes == null)
		        return null;

	        List<string> fin = new List<string>();
	        foreach (SharedMailbox sm in mailboxes)
			{
		        if (!fin.Contains(sm.Group))
			        fin.Add(sm.Group);
			}

	        return fin.ToArray();
        }

        #endregion

		/// <summary>
		/// Only a change to the Security section replaces the cache. If re-reading fails, the error
		/// is traced and the previous section stays in use.
		/// </summary>
		void configuration_SettingsChanged(object sender, SettingsEventArgs e)
		{
			try
			{
				if (e.SectionChanged == CSType.Security)
					csSecurity = configuration.Security;
			}
			catch (BradaTro.Exceptions.ConfigurationException cex)
			{
				Trace.WriteLine("Error: SettingsChanged - " + cex.Message, _cat);
			}
		}
	}
}
