using System;
using BradaTro.Ada.Security;
using BradaTro.Ada.Services;
using System.Threading;

namespace Store.UpdatesNotification
{
    /// <summary>
    /// Access is granted to FullAccess, SearchService or System callers, to the caller's own
    /// identity, or to one of the caller's subordinates. Every other user is denied.
    /// </summary>
    internal class AdaHelper
    {
        /// <summary>
        /// Returns the username of an ADA accessible user.
        /// </summary>
        /// <param name="userGuid"></param>
        /// <param name="userName"></param>
        /// <returns></returns>
        public static bool CanAccessUser(string userGuid, out string userName)
        {
            userName = string.Empty;
            // user is not FullAccess? check user subordinates
            if (IsFullAccess()
                || Thread.CurrentPrincipal.IsInRole("SearchService")
                || Thread.CurrentPrincipal.IsInRole("System"))
            {
                // Get username
                userName = AdaInformation.CreateInstance().GetUserByID(userGuid).DisplayName;
                // Privileged roles skip the identity checks entirely, so the name is taken from
                // the directory lookup.
                return true;
            }
            else
            {
                //check if it is the current user
                if ((Thread.CurrentPrincipal.Identity as AdaIdentity).Guid.CompareTo(userGuid) == 0)
                {
                    // The caller asked about themselves, so the display name comes from the
                    // current identity with no directory call.
                    userName = (Thread.CurrentPrincipal.Identity as AdaIdentity).DisplayName;
                    return true;
                }
                // check if the user is a subordinate of the current user
                foreach (AdaIdentity identity in (Thread.CurrentPrincipal as AdaPrincipal).GetSubordinates())
                {
                    if (identity.Guid.CompareTo(userGuid) == 0)
                    {
                        userName = identity.DisplayName;
                        return true;
                    }
                }
                // Get username
                userName = AdaInformation.CreateInstance().GetUserByID(userGuid).DisplayName;
                //user not subordinate return false
                return false;
            }
        }
        /// <summary>
        /// Returns whether the Current User is in the FullAccess role.
        /// </summary>
        /// <returns></returns>
        public static bool IsFullAccess()
        {
            return Thread.CurrentPrincipal.IsInRole("FullAccess");
        }
    }
}
