/*
 * Turns an incoming identity into an AdaPrincipal carrying roles and a list of subordinate
 * identities, and issues hash tokens built with the configured security key. Init must run first:
 * it records the process's own Windows identity, reads admin and service-account settings,
 * installs a system principal as the domain's default thread principal, and creates the
 * configuration source and directory cache that the other members use. OnAuthenticate does the
 * work: it resolves the user in the directory and rebuilds an identity with a token of the user's
 * GUID. It then derives roles from service names, administrator checks and the full-access group,
 * and collects subordinates from managed groups, user remappings and shared mailboxes.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Security.Permissions;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;
using System.Diagnostics;
using System.Configuration;

using ML.Remoting;

using BradaTro.CS;
using BradaTro.Ada.DE;
using BradaTro.Ada.Elements;
using BradaTro.Ada.Configuration;

using BradaTro.Exceptions;

namespace BradaTro.Ada.Security
{
    public class AdaAuthentication : MarshalByRefObject, IRemotingComponent
    {
        /// <summary>
        /// Static, so values read by Init apply to every instance; all three default to the same
        /// account, so an identity with that name receives all three service roles.
        /// </summary>
        private static string coreService = "NT AUTHORITY\\SYSTEM";
        private static string searchService = "NT AUTHORITY\\SYSTEM";
        private static string storeService = "NT AUTHORITY\\SYSTEM";

        private const string _cat = "AdaAuthentication";
        
        private const string fullAccessString = "FULLACCESS";

        private const string systemIdentityName = "ADA\\System";
        private const string guestIdentityName = "ADA\\Guest";


        /// <summary>
        /// Holds the first instance constructed; later constructions still succeed but do not
        /// replace it.
        /// </summary>
        private static AdaAuthentication INSTANCE;

        private string admGroup = "BUILTIN\\Administrators";
        /// <summary>
        /// Names from the OtherAdmins setting; null when the setting is absent or empty.
        /// </summary>
        private string[] otherAdmins = null;
        /// <summary>
        /// When true, IsAdministrator skips the Windows token and impersonation checks and goes
        /// straight to directory group membership.
        /// </summary>
        private bool resolveInAda = false;

        /// <summary>
        /// The account this process runs as, captured by Init; IsInternalRequest and the system
        /// principal depend on it, so neither works before Init.
        /// </summary>
        private static WindowsIdentity internalIdentity = null;

        private IAdaConfiguration configuration = null;

        AdaDirectoryCache directoryCache = null;

        public AdaAuthentication()
        {
            if (INSTANCE == null)
            {
                INSTANCE = this;
            }
        }

        /// <summary>
        /// Returns the first-constructed instance if there is one; otherwise returns a new one,
        /// which the constructor then records.
        /// </summary>
        public static AdaAuthentication CreateInstance()
        {
            if (INSTANCE != null)
                return INSTANCE;
            return new AdaAuthentication();
        }

        [SecurityPermissionAttribute(SecurityAction.LinkDemand, Infrastructure = true)]
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public bool Init(string configDir)
        {
            Trace.WriteLine("Initializing from: " + configDir, _cat);

            // Captured before SetThreadPrincipal below, which builds the system principal from
            // this identity.
            internalIdentity = System.Security.Principal.WindowsIdentity.GetCurrent();
            Trace.WriteLine("Internal identity set: " + internalIdentity.Name, _cat);

            if (!String.IsNullOrEmpty(ConfigurationManager.AppSettings["AdminsGroup"]))
            {
                admGroup = ConfigurationManager.AppSettings["AdminsGroup"];
            }

            if (!String.IsNullOrEmpty(ConfigurationManager.AppSettings["AdminResolveInAda"]))
            {
                // Boolean.Parse accepts true or false in any letter case; other text throws
                // FormatException and aborts Init.
                resolveInAda = Boolean.Parse(ConfigurationManager.AppSettings["AdminResolveInAda"]);
            }

            if (!String.IsNullOrEmpty(ConfigurationManager.AppSettings["OtherAdmins"]))
            {
                // Split on ';' with empty entries kept; e.g. "DOM\a;DOM\b" yields two names,
                // matched ignoring case in IsAdministrator.
                otherAdmins = ConfigurationManager.AppSettings["OtherAdmins"].Split(';');
            }

            if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["CoreService"]))
            {
                coreService = ConfigurationManager.AppSettings["CoreService"];
            }

            if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["SearchService"]))
            {
                searchService = ConfigurationManager.AppSettings["SearchService"];
            }

            if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["StoreService"]))
            {
                storeService = ConfigurationManager.AppSettings["StoreService"];
            }

            // AppDomain allows the default thread principal to be set only once, so a second Init
            // in the same domain throws here.
            AppDomain.CurrentDomain.SetThreadPrincipal(GetSystemPrincipal());

            // Compared exactly, so only the lowercase string "true" selects the remote source; any
            // other value, including a missing key, selects the local one.
            if (ConfigurationManager.AppSettings["RemoteAdaConfiguration"] == "true")
            {
                Trace.WriteLine("Using remote ADA configuration", _cat);
                this.configuration = new AdaConfigurationRemote();
            }
            else
            {
                Trace.WriteLine("Using local ADA configuration", _cat);
                this.configuration = new AdaConfigurationLocal();
            }

            // Created last; OnAuthenticate and IsAdministrator use it and fail if Init has not
            // run.
            directoryCache = AdaDirectoryCache.CreateInstance();

            return true;
        }

        /// <summary>
        /// Releases nothing; the configuration, cache and static values set by Init stay in place.
        /// </summary>
        public void UnInit()
        { 
        }

        private static AdaIdentity GetSystemIdentity()
        {
            return new AdaWindowsIdentity(internalIdentity);
        }

        private static AdaIdentity GetGuestIdentity()
        {
            // Wraps the anonymous Windows identity.
            return new AdaWindowsIdentity(System.Security.Principal.WindowsIdentity.GetAnonymous());
        }

        internal static AdaPrincipal GetSystemPrincipal()
        {
            AdaIdentity identity = GetSystemIdentity();
            string[] roles = { "System" }; // no constants
            // The system principal carries only the System role and a null subordinate list.
            AdaPrincipal user = new AdaPrincipal(identity, roles, null);

            return user;
        }

        internal static AdaPrincipal GetGuestPrincipal()
        {
            AdaIdentity identity = GetGuestIdentity();
            string[] roles = { "Guest" };
            AdaPrincipal user = new AdaPrincipal(identity, roles, null);

            return user;
        }

        /// <summary>
        /// Only Windows-based identities qualify, and the name must equal the process account's
        /// name ignoring case, as for a caller running under the same service account.
        /// </summary>
        private static bool IsInternalRequest(System.Security.Principal.IIdentity incomingIdentity)
        {
            if (!(incomingIdentity is AdaWindowsIdentity)
                && !(incomingIdentity is WindowsIdentity))
                return false;

            if (internalIdentity.Name.Equals(
                incomingIdentity.Name, StringComparison.CurrentCultureIgnoreCase))
            {
                return true;
            }

            return false;
        }

        private static bool IsCoreService(AdaIdentity identity)
        {
            return String.Equals(coreService, identity.Name, StringComparison.CurrentCultureIgnoreCase);
        }

        private static bool IsSearchService(AdaIdentity identity)
        {
            return String.Equals(searchService, identity.Name, StringComparison.CurrentCultureIgnoreCase);
        }

        private static bool IsStoreService(AdaIdentity identity)
        {
            return String.Equals(storeService, identity.Name, StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Checks in order: the OtherAdmins names; then, unless resolveInAda is set, the Windows
        /// token of a Windows identity or the impersonated token of a forms identity; then
        /// membership in admGroup through the directory. A Windows identity that has a token gets
        /// its answer from the token alone and never reaches the directory step.
        /// </summary>
        private bool IsAdministrator(AdaIdentity identity)
        {
            if (otherAdmins != null)
            {
                foreach (string admin in otherAdmins)
                {
                    if (String.Equals(admin, identity.Name, StringComparison.CurrentCultureIgnoreCase))
                    {
                        return true;
                    }
                }
            }

            AdaWindowsIdentity adaIdentity = identity as AdaWindowsIdentity;
            AdaFormsIdentity formIdentity = identity as AdaFormsIdentity;

            if (!resolveInAda && adaIdentity != null && adaIdentity.SystemIdentity != null)
            {
                WindowsPrincipal windowsPrincipal = new WindowsPrincipal(adaIdentity.SystemIdentity);
                return windowsPrincipal.IsInRole(WindowsBuiltInRole.Administrator);
            }

            if (!resolveInAda && formIdentity != null)
            {
                WindowsImpersonationContext context = null; // impersonate user

                try
                {
                    // A throw during impersonation makes the answer false without trying the
                    // directory.
                    context = formIdentity.ImpersonateUser();
                    // Without impersonation (no LogonUser on this platform) the current token is
                    // the service's own, which says nothing about the user: the directory group
                    // below decides.
                    if (context != null)
                    {
                        WindowsPrincipal windowsPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                        return windowsPrincipal.IsInRole(WindowsBuiltInRole.Administrator);
                    }
                }
                catch (Exception exception)
                {
                    Trace.WriteLine("Warning: IsAdministrator, failed to impersonate: " + exception.Message, _cat);
                    return false;
                }
                finally
                {
                    // Undo runs before Dispose, so the thread returns to the service's own token
                    // even when the role check returned early.
                    if (context != null)
                    {
                        context.Undo(); // restore
                        context.Dispose();
                    }
                }
            }

            if (admGroup.StartsWith("BUILTIN\\"))
            {
                int i = identity.Name.IndexOf('\\');
                if (i<0)
                    return false;

                string domain = identity.Name.Substring(0, i + 1);
                admGroup = admGroup.Replace("BUILTIN\\", domain);
            }

            // Any directory failure, such as a group that cannot be resolved, counts as not an
            // administrator.
            try
            {
                Group adminInfo = directoryCache.GetGroupInfoByName(admGroup);
                if (directoryCache.IsUserInGroup(identity.Guid, adminInfo.ID))
                {
                    return true;
                }

                return false;
            }
            catch (Exception exception)
            {
                Trace.WriteLine("Warning: failed to resolve group: " + exception.Message, _cat);
                return false;
            }
        }

        /// <summary>
        /// The WindowsIdentity cast is tried first; an AdaWindowsIdentity is judged by the Windows
        /// token it wraps, and one without a token counts as not LocalSystem.
        /// </summary>
        private static bool CheckLocalSystemAccount(System.Security.Principal.IIdentity identity)
        {
            WindowsIdentity winIdentity = identity as WindowsIdentity;
            AdaWindowsIdentity adaIdentity = identity as AdaWindowsIdentity;

            if (winIdentity != null)
            {
                return winIdentity.IsSystem;
            }

            if (adaIdentity != null && adaIdentity.SystemIdentity!=null)
            {
                return adaIdentity.SystemIdentity.IsSystem;
            }

            return false;
        }

        public AdaToken FullAccessToken
        {
            // The PrincipalPermission demands are combined, so a caller in any one of the three
            // roles passes.
            [PrincipalPermissionAttribute(SecurityAction.Demand, Role = "Administrator")]
            [PrincipalPermissionAttribute(SecurityAction.Demand, Role = "System")]
            [PrincipalPermissionAttribute(SecurityAction.Demand, Role = "FullAccess")]
            get
            {
                // The same key and the same constant input give the same token for every caller.
                AdaToken token = HashStringPrivate(fullAccessString);
                return token;
            }
        }

        [PrincipalPermissionAttribute(SecurityAction.Demand, Role = "System")]
        [PrincipalPermissionAttribute(SecurityAction.Demand, Role = "Administrator")]
        [PrincipalPermissionAttribute(SecurityAction.Demand, Role = "FullAccess")]
        public AdaToken HashString(string original)
        {
            return HashStringPrivate(original);
        }

        /// <summary>
        /// Fetches the key from configuration on each call and builds a new AdaHashProvider, so
        /// tokens follow whatever key the configuration returns at that moment.
        /// </summary>
        private AdaToken HashStringPrivate(string original)
        {
            byte[] key = configuration.GetSecurityKey();

            AdaToken token;
            AdaHashProvider hashProvider = new AdaHashProvider(key);
            token = hashProvider.GenerateToken(original);

            return token;
        }

        /// <summary>
        /// Builds the principal in stages. Stages that fail on directory data log and degrade
        /// rather than fail. An AdaException from any stage passes out unchanged, and any other
        /// exception that escapes becomes AuthenticationFailed.
        /// </summary>
        internal void OnAuthenticate(System.Security.Principal.IIdentity identity, 
            out AdaPrincipal user, bool ignoreSystemPrincipal)
        {
            try
            {
                // The internal-request shortcut is taken only when the caller allows it; both
                // Authenticate overloads pass true and so skip it.
                if (!ignoreSystemPrincipal && IsInternalRequest(identity))
                {
                    user = GetSystemPrincipal();
                    return;
                }
                List<string> rolesList = new List<string>();
                bool isSystemRequired = false;
                
                WindowsIdentity winIdentity = identity as WindowsIdentity;
                AdaFormsIdentity aformIdentity = identity as AdaFormsIdentity;
                AdaWindowsIdentity awindowsIdentity = identity as AdaWindowsIdentity;

                Trace.WriteLine("Create Identity from " + identity.Name + " >>", _cat);

                // LocalSystem maps to the system principal regardless of ignoreSystemPrincipal.
                if (CheckLocalSystemAccount(identity))
                {
                    user = GetSystemPrincipal();
                    return;
                }

                // Get user information from name
                Person userInfo;
                try
                {
                    if (winIdentity != null)
                    {
                        Trace.WriteLine("Identity type is Windows", _cat);
                        userInfo = directoryCache.GetUserInfoByName(winIdentity.Name);
                    }
                    else if (awindowsIdentity != null)
                    {
                        Trace.WriteLine("Identity type is AdaWindows", _cat);
                        userInfo = directoryCache.GetUserInfoByName(awindowsIdentity.Name);
                    }
                    else if (aformIdentity != null)
                    {
                        Trace.WriteLine("Identity type is AdaForms", _cat);
                        // authenticate user
                        string authenticatedGuid = 
                            directoryCache.AuthenticateUser(
                                aformIdentity.Name, 
                                aformIdentity.Password);

                        // A null or empty GUID means the directory rejected the name and password.
                        if (authenticatedGuid == null || authenticatedGuid.Length == 0)
                        {
                            Trace.WriteLine("Warning: User authentication failed", _cat);
                            throw new AdaException(AdaError.AuthenticationFailed);
                        }

                        userInfo = directoryCache.GetUserInfoByName(authenticatedGuid);
                    }
                    else
                    {
                        Trace.WriteLine("Warning: Authentication type not supported", _cat);
                        throw new AdaException(AdaError.AuthenticationFailed, new NotSupportedException("Authentication type not supported"));
                    }
                }
                catch (AdaException)
                {
                    throw;
                }
                catch (Exception exception)
                {
                    // Any other failure during the lookup yields the Guest principal, with only
                    // the Guest role, instead of an error.
                    Trace.WriteLine(
                        "Warning: User is is not in AD. Return generic Guest principal << " +
                         exception.Message, _cat);
                    user = GetGuestPrincipal();
                    return;
                }

                // Get user attributes
                string userDisplayName = userInfo.DisplayName;
                string userGuid = userInfo.ID;

                Trace.WriteLine("User located: " + userGuid, _cat);

                // The token is the keyed hash of the directory GUID, so a user gets the same token
                // whichever identity type the call came in with.
                AdaToken token = HashStringPrivate(userGuid);

                // Set identity
                AdaIdentity adaIdentity;
                if (winIdentity != null)
                {
                    // The original Windows identity is kept in SystemIdentity so IsAdministrator
                    // and CheckLocalSystemAccount can inspect its token later.
                    adaIdentity = new AdaWindowsIdentity(winIdentity.Name, userDisplayName, token, userGuid, userInfo.Mail);
                    ((AdaWindowsIdentity)adaIdentity).SystemIdentity = winIdentity;
                }
                else if (awindowsIdentity != null)
                {
                    adaIdentity = new AdaWindowsIdentity(awindowsIdentity.Name, userDisplayName, token, userGuid, userInfo.Mail);
                    ((AdaWindowsIdentity)adaIdentity).SystemIdentity = awindowsIdentity.SystemIdentity;
                }
                else if (aformIdentity != null)
                {
                    // The forms identity takes the directory's UserName rather than the name
                    // supplied, keeps the supplied password and is then marked authenticated.
                    adaIdentity = new AdaFormsIdentity(userInfo.UserName, aformIdentity.Password, userDisplayName, token, userGuid, userInfo.Mail);
                    (adaIdentity as AdaFormsIdentity).Authenticate();
                }
                else
                {
                    throw new NotSupportedException("Authentication type not supported");
                }

                Trace.WriteLine("Identity created <<", _cat);

                // Assign roles
                Trace.WriteLine("Discover roles >>", _cat);

                // Service checks compare the rebuilt identity's name; a match for any of them also
                // adds System, which is added once even when several match.
                if (IsCoreService(adaIdentity))
                {
                    rolesList.Add("CoreService");
                    Trace.WriteLine("User is Core service", _cat);
                    isSystemRequired = true;
                }
                if (IsStoreService(adaIdentity))
                {
                    rolesList.Add("StoreService");
                    Trace.WriteLine("User is Store service", _cat);
                    isSystemRequired = true;
                }
                if (IsSearchService(adaIdentity))
                {
                    rolesList.Add("SearchService");
                    Trace.WriteLine("User is Search service", _cat);
                    isSystemRequired = true;
                }
                if (isSystemRequired)
                {
                    rolesList.Add("System");
                }

                if (IsAdministrator(adaIdentity))
                {
                    rolesList.Add("Administrator");
                    Trace.WriteLine("User is Administrator", _cat);
                }

                string fullAccessGroup;
                // User is added only when this block completes, so if the full-access lookup
                // throws, the principal gets neither FullAccess nor User. A null or empty group
                // GUID skips the membership check but still grants User.
                try
                {
                    fullAccessGroup = configuration.GetFullAccessGroupGuid();

                    Trace.WriteLine("Full access group GUID is:" + fullAccessGroup, _cat);

                    if (fullAccessGroup != null && fullAccessGroup.Length > 0
                        && directoryCache.IsUserInGroup(userGuid, fullAccessGroup))
                    {
                        rolesList.Add("FullAccess");
                        Trace.WriteLine("User is in full access group", _cat);
                    }

                    rolesList.Add("User");
                }
                catch (Exception exception)
                {
                    Trace.WriteLine("Warning: failed to resolve membership: " + exception.Message, _cat);
                }
                Trace.WriteLine("Roles discovery finished<<", _cat);

                List<AdaIdentity> subordinatesList = new List<AdaIdentity>();
                Trace.WriteLine("Subordinates discovery", _cat);
                // Assign Subordinates
                string[] manager_groups =
                   configuration.GetManagedGroupsGuids(userGuid);

                // Null means no access groups are configured; an empty array simply adds no
                // subordinates.
                if (manager_groups != null)
                {
                    Trace.WriteLine("User manages: " + manager_groups.Length + " groups", _cat);

                    foreach (string group in manager_groups)
                    {
                        // A failing group is logged and skipped; subordinates already gathered
                        // from earlier groups stay.
                        try
                        {
                            // get members of the group
                            Person[] members = directoryCache.GetGroupMembers(group);

                            foreach (Person user2 in members)
                            {
                                // A member is dropped if an earlier group already supplied the
                                // same GUID or if it is the user; e.g. groups {A, B} and {B, self}
                                // give the subordinates A and B.
                                bool ignore = false;
                                foreach (AdaIdentity existing in subordinatesList)
                                {
                                    if (existing.Guid == user2.ID)
                                    {
                                        ignore = true;
                                        Trace.WriteLine("Remove duplicate", _cat);
                                        break;
                                    }
                                }

                                if (user2.ID == userGuid) // remove self
                                {
                                    ignore = true;
                                    Trace.WriteLine("Remove self", _cat);
                                }

                                if (!ignore)
                                {
                                    token = HashStringPrivate(user2.ID);
                                    AdaIdentity subordinate =
                                        new AdaIdentity(user2.UserName, user2.DisplayName, token, user2.ID, user2.Mail);
                                    subordinatesList.Add(subordinate);
                                }
                            }
                        }
                        catch (Exception exception)
                        {
                            Trace.WriteLine("Warning: failed to resolve group/subordinate: " + exception.Message, _cat);
                        }
                    }
                }

                // The user is put first so that remappings aimed at the user are resolved along
                // with those of each subordinate.
                List<AdaIdentity> subordinatesAll = new List<AdaIdentity>(subordinatesList.Count + 1);
                subordinatesAll.Add(adaIdentity);
                subordinatesAll.AddRange(subordinatesList);

                // Assign users mappings
                Dictionary<string, SimpleUser> usersNotAda = new Dictionary<string, SimpleUser>();

                Trace.WriteLine("Resolving redirects", _cat);

                foreach (AdaIdentity existing in subordinatesAll)
                {
                    SimpleUser[] newmappings = configuration.GetReMappedUsers(existing.Guid);

                    // Length is read without a null check, so the configuration must return an
                    // empty array, not null, when nothing is mapped.
                    if (newmappings.Length > 0)
                    {
                        Trace.WriteLine("Redirects found: " + newmappings.Length, _cat);

                        foreach (SimpleUser newuser in newmappings)
                        {
                            // Keyed by GUID; when several identities map to the same original
                            // user, the first mapping is kept.
                            if (!usersNotAda.ContainsKey(newuser.UserGuid))
                            {
                                usersNotAda.Add(newuser.UserGuid, newuser);
                            }
                            else
                            {
                                Trace.WriteLine(
                                    string.Format("skipping {0} - {1}; already in subordinates",
                                    newuser.UserName, newuser.UserGuid), _cat);
                            }
                        }
                    }
                }

                // Shared mailboxes
                string[] sharinggroups = configuration.GetSharingGroups();
                if (sharinggroups != null && sharinggroups.Length > 0)
                {
                    Trace.WriteLine("Resolving shared mailboxes", _cat);
                    try
                    {
                        Trace.WriteLine("Sharing groups " + sharinggroups.Length, _cat);
                        List<SimpleUser> shareAll = new List<SimpleUser>();

                        foreach (string sharinggroup in sharinggroups)
                        {
                            // Only sharing groups the user belongs to contribute mailboxes.
                            if (directoryCache.IsUserInGroup(userGuid, sharinggroup))
                            {
                                SimpleUser[] mailboxes =
                                    configuration.GetSharedMailboxes(sharinggroup);

                                if (mailboxes != null && mailboxes.Length > 0)
                                {
                                    shareAll.AddRange(mailboxes);
                                }
                            }
                        }

                        Trace.WriteLine("Shared mailboxes found: " + shareAll.Count, _cat);

                        foreach (SimpleUser share in shareAll)
                        {
                            // The indexer replaces any remapped user with the same GUID, so a
                            // shared mailbox entry wins over a remap.
                            usersNotAda[share.UserGuid] = share;
                        }
                    }
                    catch (Exception exception)
                    {
                        // A failure at any point drops all shared mailboxes, because they are
                        // merged only after every group has been checked; remapped users already
                        // gathered are kept.
                        Trace.WriteLine("Warning: failed to get groups of user - " + exception, _cat);
                    }
                }

                // Merge

                foreach (string guid in usersNotAda.Keys)
                {
                    // Remapped and shared users become subordinates unless they are already
                    // subordinates from a managed group or are the user.
                    bool ignore = false;
                    foreach (AdaIdentity existing in subordinatesList)
                    {
                        if (existing.Guid == guid)
                        {
                            ignore = true;
                            break;
                        }
                    }

                    if (guid == userGuid) // remove self
                    {
                        ignore = true;
                    }

                    if (!ignore)
                    {
                        token = HashStringPrivate(guid);

                        AdaIdentity newsub = null;
                        // A GUID the directory can no longer resolve still becomes a subordinate,
                        // named "Deleted", with the configured user name as display name and an
                        // empty mail address.
                        try
                        {
                            Person notadauser = directoryCache.GetUserInfoByID(guid);
                            newsub = new AdaIdentity(notadauser.UserName, notadauser.DisplayName, token, notadauser.ID, notadauser.Mail);
                        }
                        catch (Exception)
                        {
                            Trace.WriteLine("Merge - deleted user: " + guid, _cat);
                            newsub = new AdaIdentity("Deleted", 
                                usersNotAda[guid].UserName,
                                token, guid, "");
                        }

                        subordinatesList.Add(newsub);
                    }
                }

                Trace.WriteLine("Preparing principal", _cat);
                // The subordinate list excludes the user, who appears only as the principal's
                // identity.
                user = new AdaPrincipal(adaIdentity, rolesList.ToArray(), subordinatesList.ToArray());

                Trace.WriteLine(
                    "Principal is ready. Identity:" +
                    adaIdentity.Name +
                    " roles: " + rolesList.Count +
                    " subordinates: " + subordinatesList.Count, _cat);
            }
            catch (AdaException)
            {
                throw;
            }
            catch (Exception exception)
            {
                Trace.WriteLine("Error: OnAuthenticate - " + exception.Message, _cat);
                // The second line logs the full exception text including the stack trace, after
                // the message alone above.
                Trace.WriteLine("Error: OnAuthenticate - " + exception, _cat);
                throw new AdaException(AdaError.AuthenticationFailed, exception);
            }
        }

        public AdaPrincipal Authenticate()
        {
            Trace.WriteLine("Authenticate", _cat);

            // A thread that already carries an AdaPrincipal gets it back as it is, without any
            // directory lookup.
            AdaPrincipal user = System.Threading.Thread.CurrentPrincipal as AdaPrincipal;
            if (user != null)
            {
                Trace.WriteLine("Principal is already assigned: " + user.Identity.Name, _cat);
                return user;
            }

            // Otherwise the thread's current identity goes through the full authentication path.
            OnAuthenticate(System.Threading.Thread.CurrentPrincipal.Identity, out user, true);

            return user;
        }

        /// <summary>
        /// Unlike HashString, this overload admits only the FullAccess role.
        /// </summary>
        [PrincipalPermissionAttribute(SecurityAction.Demand, Role = "FullAccess")]
        public AdaPrincipal Authenticate(System.Security.Principal.IIdentity identity)
        {
            Trace.WriteLine("Authenticate identity", _cat);

            AdaPrincipal user;
            OnAuthenticate(identity, out user, true);

            return user;
        }
    } // class
} // namespace
