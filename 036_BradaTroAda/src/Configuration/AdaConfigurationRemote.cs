/*
 * Supplies the security configuration (hash key, full-access group, managed groups, user
 * remappings and shared mailboxes) from a CSSecurity section held in a CSLocalCache named "ADA".
 * Every query except IsReliableData reads the section afresh through GetCSSection. If the normal
 * read throws ConfigurationException, GetCSSection falls back to a safe section and records this
 * in safeMode for IsReliableData. A ConfigurationException that still escapes is logged and
 * rethrown as an AdaException with ConfigurationFailed. The list queries filter or deduplicate the
 * section's arrays in memory and keep configuration order.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Security.Principal;

using BradaTro.CS;
using BradaTro.Ada.Elements;
using BradaTro.Ada.Security;
using BradaTro.Exceptions;

namespace BradaTro.Ada.Configuration
{
    public class AdaConfigurationRemote : IAdaConfiguration
    {
        /// <summary>
        /// Created once in the constructor and shared by every query; the section is fetched from
        /// it on each call rather than stored in this class.
        /// </summary>
        private CSLocalCache csl = null;
        /// <summary>
        /// Written on every GetCSSection call, so it reflects only the most recent read, not all
        /// reads since construction.
        /// </summary>
        private bool safeMode = false;
        private string _cat = "AdaConfigurationR";

        /// <summary>
        /// Only creates the cache; no section is read until the first query, so configuration
        /// errors surface then.
        /// </summary>
        public AdaConfigurationRemote()
        {
            Trace.WriteLine("Always lazy initialize for remote ADA", _cat);
            csl = new CSLocalCache("ADA");
        }

        /// <summary>
        /// Reads the section inside an AdaCallContext entered with false, which is disposed on
        /// every exit path, including the fallback return.
        /// </summary>
        private CSSecurity GetCSSection()
        {
            using (AdaCallContext callContext = AdaCallContext.Enter(false))
            {
                try
                {
                    CSSecurity security = csl.Security;
                    // Cleared on success, so once the normal read works again IsReliableData
                    // reports true again.
                    safeMode = false;
                    return security;
                }
                catch(Exceptions.ConfigurationException exception)
                {
                    Trace.WriteLine("Error: CS failed - " + exception.Message, _cat);

                    Trace.WriteLine("Warning: using safe configuration", _cat);
                    safeMode = true;
                    // If GetSafeSecurity also throws ConfigurationException, the exception leaves
                    // this method and the calling query wraps it.
                    return csl.GetSafeSecurity();
                }
            }
        }

        public byte[] GetSecurityKey()
        {
            try
            {
                return GetCSSection().SecurityKey;
            }
            catch (Exceptions.ConfigurationException exception)
            {
                Trace.WriteLine("Error: SecurityKey - " + exception.Message, _cat);
                throw new AdaException(AdaError.ConfigurationFailed, exception);
            }
        }

        public string GetFullAccessGroupGuid()
        {
            try
            {
                return GetCSSection().FullAccessGroup;
            }
            catch(Exceptions.ConfigurationException exception)
            {
                Trace.WriteLine("Error: FullAccessGroup - " + exception.Message, _cat);
                throw new AdaException(AdaError.ConfigurationFailed, exception);
            }
        }

        public string[] GetManagedGroupsGuids(string userGuid)
        {
            ManagedGroup[] groups = null;

            try
            {
                groups = GetCSSection().AccessGroups;
            }
            catch(Exceptions.ConfigurationException exception)
            {
                Trace.WriteLine("Error: AccessGroups - " + exception.Message, _cat);
                throw new AdaException(AdaError.ConfigurationFailed, exception);
            }

            // Null means no access groups are configured and is passed on as null; a configured
            // list with no match for this manager gives an empty array instead.
            if (groups == null) return null;

            List<string> list = new List<string>();

            foreach (ManagedGroup group in groups)
            {
                // Manager is matched to userGuid with ordinal, case-sensitive string equality.
                if (group.Manager == userGuid)
                {
                    list.Add(group.Group);
                }
            }

            return list.ToArray();
        }

        public SimpleUser[] GetReMappedUsers(string userGuid)
        {
            UserMapper[] mappers = null;

            try
            {
                mappers = GetCSSection().UsersMap;
            }
            catch(Exceptions.ConfigurationException exception)
            {
                Trace.WriteLine("Error: GetReMappedUsers - " + exception.Message, _cat);
                throw new AdaException(AdaError.ConfigurationFailed, exception);
            }

            // Unlike the other list queries this never returns null: a missing UsersMap gives an
            // empty array.
            List<SimpleUser> toReturn = new List<SimpleUser>();

            if (mappers != null)
            {
                foreach (UserMapper mapper in mappers)
                {
                    foreach (string newUser in mapper.NewUsers)
                    {
                        // A mapper contributes its OriginalUser when any of its NewUsers equals
                        // userGuid; break stops scanning that mapper, and Contains skips an
                        // original already in the list.
                        if (newUser.Equals(userGuid) && !toReturn.Contains(mapper.OriginalUser))
                        {
                            toReturn.Add(mapper.OriginalUser);
                            break;
                        }
                    }
                }
            }

            return toReturn.ToArray();
        }

        /// <summary>
        /// Returns false when the safe fallback was used on the last read.
        /// </summary>
        public bool IsReliableData()
        {
            return !safeMode;
        }

        /// <param name="group">guid of the sharing group</param>
        public SimpleUser[] GetSharedMailboxes(string group)
        {
            SharedMailbox[] sharedUsers = null;

            try
            {
                sharedUsers = GetCSSection().SharedMailboxes;
            }
            catch(Exceptions.ConfigurationException exception)
            {
                Trace.WriteLine("Error: SharedMailboxes - " + exception.Message, _cat);
                throw new AdaException(AdaError.ConfigurationFailed, exception);
            }

            // Null means no shared mailboxes are configured; no match for the group gives an empty
            // array.
            if (sharedUsers == null) return null;

            List<SimpleUser> toReturn = new List<SimpleUser>();

            foreach (SharedMailbox mbox in sharedUsers)
            {
                if (mbox.Group == group)
                {
                    toReturn.Add(mbox.Mailbox);
                }
            }

            return toReturn.ToArray();
        }

        public string[] GetSharingGroups()
        {
            SharedMailbox[] sharedUsers = null;

            try
            {
                sharedUsers = GetCSSection().SharedMailboxes;
            }
            catch (Exceptions.ConfigurationException exception)
            {
                Trace.WriteLine("Error: SharedMailboxes - " + exception.Message, _cat);
                throw new AdaException(AdaError.ConfigurationFailed, exception);
            }

            if (sharedUsers == null) return null;

            List<string> toReturn = new List<string>();

            foreach (SharedMailbox mbox in sharedUsers)
            {
                // Keeps each group once, in order of first appearance; e.g. entries for groups A,
                // B, A give [A, B].
                if (!toReturn.Contains(mbox.Group))
                {
                    toReturn.Add(mbox.Group);
                }
            }

            return toReturn.ToArray();
        }
    }
}
