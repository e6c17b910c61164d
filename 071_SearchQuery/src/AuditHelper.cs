using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.Security.Principal;
using System.Threading;

using Ada = BradaTro.Ada;
using Store = BradaTro.Store;


namespace Search.Query {
    /// <summary>
    /// Holds the query and owner list that an audit entry describes; marked serializable so
    /// instances can cross remoting boundaries.
    /// </summary>
    [Serializable]
    public class AuditHelper
    {
        private delegate void AddAuditTrailDelegate(string applicationId, string userName, string userDisplayName, Guid userGuid, string methodName, bool status, string inputData, string metaData);
        const string _cat = "AuditHelper";
        /// <summary>
        /// Identifies the search service to the audit trail on every entry.
        /// </summary>
        const string APP_ID = "LANDETRO.MailArchiver.Search";

        private static AddAuditTrailDelegate addAuditTrail;

        #region Constructor

        private SearchOptions query = null;
        public AuditHelper () {
        }

        #endregion

        #region Properties
        public SearchOptions Query {
            get {
                return query;
            }
            set {
                this.query = value;
            }
        }

        private List<string> owners = new List<string>();
        public List<string> Owners {
            get {
                return owners;
            }
        }

        #endregion

        #region Private Members
        /// <summary>
        /// Formats arguments as alternating key/value pairs: even positions end with ": " and odd
        /// positions with ";". For example, ("user", "a;b") gives "user: a\;b;". Lists are written
        /// as their element count, and null is written as "[]".
        /// </summary>
        private static string FormatMeta(params object[] metaData)
        {
            StringBuilder sb = new StringBuilder();

            for (int count = 0; count < metaData.Length; count++)
            {
                object item = metaData[count];

                if (item != null)
                {
                    if (item is System.Collections.IList)
                    {
                        sb.AppendFormat("{0}{1}", ((System.Collections.IList)item).Count, (count % 2 == 0 ? ": " : ";"));
                    }
                    else
                    {
                        if (item is string)
                        {
                            // Backslashes must be escaped first, or the escapes added for ':' and
                            // ';' below would themselves be doubled.
                            item = ((string)item).Replace(@"\", @"\\");
                            item = ((string)item).Replace(@":", @"\:");
                            item = ((string)item).Replace(@";", @"\;");
                        }

                        sb.AppendFormat("{0}{1}", item, (count % 2 == 0 ? ": " : ";"));
                    }
                }
                else
                {
                    sb.AppendFormat("[]{0}", (count % 2 == 0 ? ": " : ";"));
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Records one search in the audit trail of the Store service (/AuditUpload): the stores,
        /// field and range conditions and the query that ran as input, the owners searched, the
        /// hit count and any error as meta data. The entry is sent without waiting; a failure is
        /// only traced, so auditing never breaks a search.
        /// </summary>
        internal static void LogSearchRequest(SearchOptions so, SearchOptions_ex sox, _searchresults sr, List<string> ownerids, Exception error)
        {
            try
            {
                IPrincipal principal = Thread.CurrentPrincipal;
                string userName = (principal != null && principal.Identity != null) ? principal.Identity.Name : string.Empty;
                string userDisplayName = userName;
                Guid userGuid = Guid.Empty;

                Ada.Security.AdaIdentity identity = (principal != null) ? principal.Identity as Ada.Security.AdaIdentity : null;
                if (identity != null)
                {
                    userDisplayName = identity.DisplayName;
                    if (!String.IsNullOrEmpty(userName) && !String.IsNullOrEmpty(identity.Guid))
                    {
                        userGuid = new Guid(identity.Guid);
                    }
                }

                string inputData = FormatMeta(
                    "Stores", (so != null) ? so.DBIds : null,
                    "Fields", (so != null) ? so.Fields : null,
                    "Ranges", (so != null) ? so.RangeFields : null,
                    "Query", (sr != null) ? sr.Q : ((sox != null) ? sox.RawQuery : null));
                string metaData = FormatMeta(
                    "Owners", ownerids,
                    "Hits", (sr != null) ? sr.filecount : 0,
                    "Error", (error != null) ? error.Message : null);

#if STORE_AUDIT
                if (addAuditTrail == null)
                {
                    addAuditTrail = new AddAuditTrailDelegate(global::BradaTro.Store.AuditDataUpload.AddAuditTrail);
                }
                addAuditTrail.BeginInvoke(APP_ID, userName, userDisplayName, userGuid, "Search", error == null, inputData, metaData, new AsyncCallback(EndAddAuditTrail), null);
#endif
            }
            catch (Exception e)
            {
                Trace.WriteLine("error: LogSearchRequest - " + e.Message, _cat);
            }
        }

        /// <summary>
        /// Completion callback for the asynchronous audit call. EndInvoke must run to collect the
        /// result, and any failure is only traced, so auditing never breaks the caller.
        /// </summary>
        static void EndAddAuditTrail(IAsyncResult result) {
            try {
                addAuditTrail.EndInvoke(result);
            }
            catch (Exception e) {
                Trace.WriteLine("error: EndAuditEntry - " + e.Message, _cat);
            }
        }

        #endregion
    }
}
