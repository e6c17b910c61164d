/*
 * Static helpers built around the current thread principal: reading its GUID, checking the
 * FullAccess role and narrowing a user list to the caller and its subordinates. The GUID helpers
 * cast Thread.CurrentPrincipal or its Identity to the Ada types, which throws InvalidCastException
 * for any other principal. Also formats user lists as quoted text, compares lists, builds an
 * embedded Firebird connection string and logs exception chains.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

using BradaTro.Ada.Security;

using FirebirdSql.Data.FirebirdClient;

namespace Search.Meta
{
    internal sealed class Utilities
    {
        #region Trace
        private static string CATEGORY = "IndexStoreUtilities";
        /// <summary>
        /// Gates the verbose traces below; its level is read from the application configuration
        /// under the switch name Global.
        /// </summary>
        static System.Diagnostics.TraceSwitch traceSwitch = new System.Diagnostics.TraceSwitch("Global", "All purpose switch");
        #endregion

        #region Security

        public static string MyGuid()
        {
            // Returned upper-cased, unlike the GUIDs from GetSubordinatesUsers, which keep the
            // identity's casing.
            return ((AdaIdentity)Thread.CurrentPrincipal.Identity).Guid.ToUpper();
        }

        public static bool IsFullAccess()
        {
            bool ret = Thread.CurrentPrincipal.IsInRole("FullAccess");
            // Traces only a positive result, and only at verbose level.
            System.Diagnostics.Trace.WriteLineIf(ret && traceSwitch.TraceVerbose, "User has full access", CATEGORY);
            return ret;
        }

        /// <summary>
        /// Returns a list of users that are subordinate
        /// to the current thread principal.
        /// </summary>
        /// <returns></returns>
        public static List<string> GetSubordinatesUsers(string[] users)
        {
            // A null users array means no filter, so all subordinates plus the caller are
            // returned. Otherwise matching ignores case by upper-casing both sides, and results
            // keep the identity's casing, subordinates first and the caller last. Example: users
            // ["ab12"] with a subordinate "AB12" returns that GUID; an empty array returns an
            // empty list.
            List<string> ret = new List<string>();
            List<string> _users = new List<string>();

            if (users != null)
            {
                foreach (string u in users)
                {
                    _users.Add(u.ToUpper());
                }
            }

            AdaIdentity[] subordinates = ((AdaPrincipal)Thread.CurrentPrincipal).GetSubordinates();

            for (int k = 0; k < subordinates.Length; k++)
            {
                System.Diagnostics.Trace.WriteLineIf(traceSwitch.TraceVerbose, "Subordinate guid: " + subordinates[k].Guid.ToUpper(), CATEGORY);
                if (users == null || _users.Contains(subordinates[k].Guid.ToUpper()))
                    ret.Add(subordinates[k].Guid);
            }

            string me = ((AdaIdentity)Thread.CurrentPrincipal.Identity).Guid.ToUpper();
            System.Diagnostics.Trace.WriteLineIf(traceSwitch.TraceVerbose, "My guid: " + me, CATEGORY);
            if (users == null || _users.Contains(me))
                ret.Add(((AdaIdentity)Thread.CurrentPrincipal.Identity).Guid);

            return ret;
        }

        /// <summary>
        /// Formats an array of usernames into a comma separated list with quotes.
        /// </summary>
        /// <param name="users">Users</param>
        /// <returns></returns>
        public static string FormatUsersList(List<string> users)
        {
            StringBuilder sb = new StringBuilder();

            for (int k = 0; k < users.Count; k++)
            {
                // Example: ["a1", "b2"] becomes 'A1','B2'; TrimEnd strips only the final comma
                // because every entry ends in a quote, and an empty list gives an empty string.
                sb.AppendFormat("'{0}',", users[k].ToUpper());
            }

            return sb.ToString().TrimEnd(new char[] { ',' });
        }

        /// <summary>
        /// True when the counts match and every item of list1 occurs in list2, case-sensitively.
        /// Duplicates are not counted, so ["a","a"] and ["a","b"] compare equal.
        /// </summary>
        public static bool CompareLists(List<string> list1, List<string> list2)
        {
            bool ret = true;

            if (list1.Count == list2.Count)
            {
                foreach (string l1 in list1)
                {
                    if (!list2.Contains(l1))
                    {
                        ret = false;
                        break;
                    }
                }
            }
            else
            {
                ret = false;
            }

            return ret;
        }
        #endregion

        #region Database

        /// <summary>
        /// Builds the connectionstring with embedded security.
        /// </summary>
        /// <param name="database">Database to connect to.</param>
        /// <returns>The connectionstring built</returns>
        public static string BuildConnectionString(string database)
        {
            // The embedded server type runs the engine in-process against the file named by
            // database, with fixed built-in credentials.
            FbConnectionStringBuilder cs = new FbConnectionStringBuilder();
            cs.Database = database;
            cs.UserID = "SYSDBA";
            cs.Password = "masterkey";
            cs.ServerType = FbServerType.Embedded;

            return cs.ConnectionString;
        }

        #endregion

        #region Error
        public static void LogError(string message, Exception ex, string category)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("{0} ", message);
            sb.AppendLine();

            // Walks the InnerException chain from outermost to innermost, writing each message and
            // stack trace, with -none- for an exception that was never thrown.
            while (ex != null)
            {
                sb.AppendFormat("message: {0} ", ex.Message);
                sb.AppendLine();
                sb.AppendFormat("stack trace: {0} ", ex.StackTrace == null ? "-none-" : ex.StackTrace);
                sb.AppendLine();

                ex = ex.InnerException;
            }

            // The same text goes to standard output and to Trace under the caller's category.
            Console.Out.WriteLine(sb.ToString());
            System.Diagnostics.Trace.WriteLine(sb.ToString(), category);
        }
        #endregion
    }
}
