using System;   
using System.Diagnostics;
using System.Text;
using System.Security.Principal;
using System.Threading;

#if STORE_AUDIT
using BradaTro.Store;
#endif


namespace Store.Core
{
    /// <summary>
    /// performs recording of access events into the audit archiver application.
    /// </summary>
    internal sealed class AuditHelper
    {

        /// <summary>
        /// This id identifies the store to the audit trail on every entry.
        /// </summary>
        private static string APP_ID = "LANDETRO.MailArchiver.Store";
        private static string CATEGORY = "AuditHelper";

        // private members
        private IPrincipal storePrincipal;
        private AddAuditEntryDelegate addAuditEntry;

        private delegate void AddAuditEntryDelegate(string methodName, bool status, string inputParams, string metaData, bool checkRole, IPrincipal caller);

        /// <summary>
        /// ctor. 
        /// </summary>
        /// <param name="principal">The principal of the store user</param>
        internal AuditHelper(IPrincipal principal)
        {
            this.storePrincipal = principal;
            this.addAuditEntry = new AddAuditEntryDelegate(BeginAddAuditEntry);
        }

        /// <summary>
        /// Adds an audit entry asynchronuosly. 
        /// </summary>
        /// <param name="methodName">name of the calling method</param>
        /// <param name="status">status boolean param</param>
        /// <param name="inputParams">string representation of the input parameters</param>
        /// <param name="metaData">string representation of the output parameters</param>
        internal void AddAuditEntry(string methodName, bool status, string inputParams, string metaData)
        {
            this.AddAuditEntry(methodName, status, inputParams, metaData, false);
        }


        /// <summary>
        /// Adds an audit entry asynchronuosly. 
        /// </summary>
        /// <param name="methodName">name of the calling method</param>
        /// <param name="status">status boolean param</param>
        /// <param name="inputParams">string representation of the input parameters</param>
        /// <param name="metaData">string representation of the output parameters</param>
        /// <param name="checkRole">weather or not to check the caller to be an application</param>
        internal void AddAuditEntry(string methodName, bool status, string inputParams, string metaData, bool checkRole)
        {
            // Returns at once; the work runs on a thread-pool thread through the delegate's
            // BeginInvoke. The EndAuditEntry callback must always call EndInvoke so the async
            // call's resources are released.
            // The caller's principal goes along: Mono does not carry it to the thread of an
            // asynchronous delegate call.
            this.addAuditEntry.BeginInvoke(
                methodName, status, inputParams, metaData, checkRole, Thread.CurrentPrincipal
                , new AsyncCallback(this.EndAuditEntry), null);
        }


#if STORE_AUDIT
        /// <summary>
        /// adds an audit entry for a database to the audit database. 
        /// </summary>
        /// <param name="databaseId">id of the affected database</param>
        /// <param name="affectedMessagesCount">number of affected messages</param>
        /// <param name="auditSource">source of the audited operation</param>
        internal static void AddAuditEntry(System.Guid databaseId, int affectedMessagesCount, Store.Audit.AuditSource auditSource)
        {
            // Database audit entries are written synchronously. A failure is traced and never
            // reaches the caller.
            try
            {
                AuditDataUpload.AddAuditTrail(APP_ID, databaseId, affectedMessagesCount, auditSource);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("error: AddAuditEntry failed - " + ex.Message, CATEGORY);
            }
        }

#endif

        /// <summary>
        /// Formats the meta data as per the following convention:
        /// prop1: value1; prop2: value2; ...
        /// </summary>
        /// <param name="metaData">alternating property names and values</param>
        /// <returns>the formatted meta data</returns>
        internal static string FormatMeta(params object[] metaData)
        {
            StringBuilder sb = new StringBuilder();

            // Even indexes are names and get ": " after them, odd indexes are values and get ";".
            // For example ("Count", 3) gives "Count: 3;". An odd number of arguments leaves a
            // trailing name with no value.
            for (int index = 0; index < metaData.Length; ++index)
            {
                object prop = metaData[index];

                if (prop != null)
                {
                    // A list is written as its element count, not its contents. A null item is
                    // written as "[]".
                    if (prop is System.Collections.IList)
                    {
                        sb.AppendFormat(
                            "{0}{1}", ((System.Collections.IList)prop).Count, (index % 2 == 0 ? ": " : ";"));
                    }
                    else
                    {
                        if (prop is string)
                        {
                            // Backslashes are escaped first, so the backslashes added for ':' and
                            // ';' are not doubled. For example "a:b" becomes "a\:b".
                            prop = ((string)prop).Replace("\\", "\\\\");
                            prop = ((string)prop).Replace(":", "\\:");
                            prop = ((string)prop).Replace(";", "\\;");
                        }

                        sb.AppendFormat(
                            "{0}{1}", prop, (index % 2 == 0 ? ": " : ";"));
                    }
                }
                else
                {
                    sb.AppendFormat(
                        "[]{0}", (index % 2 == 0 ? ": " : ";"));
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// to add info into the audit trail store aynchronously
        /// </summary>
        /// <param name="methodName">method used for the audited access</param>
        /// <param name="status">status of the access (true in case of success and false in case of failure)</param>
        /// <param name="inputParams">input parameters as string</param>
        /// <param name="metaData">meats data as string</param>
        /// <param name="checkRole">checks for the caller to be a priviledge application</param>
        /// <param name="caller">the principal of the audited call</param>
        private void BeginAddAuditEntry(string methodName, bool status, string inputParams, string metaData, bool checkRole, IPrincipal caller)
        {
            IPrincipal threadPrincipal = Thread.CurrentPrincipal;
            Thread.CurrentPrincipal = caller;
            try
            {
                // With checkRole set, callers in the "System" or "SearchService" role are not
                // audited at all. Without it, every call is recorded.
                if (!checkRole    //  no check needed
                    || (checkRole && !Thread.CurrentPrincipal.IsInRole("System") && !Thread.CurrentPrincipal.IsInRole("SearchService") ))   //  check needed
                {
                    string userName = AdaHelper.CurrentUserName;
                    string userDisplayName = AdaHelper.CurrentUserDisplayName;
                    System.Guid userGuid = System.Guid.Empty;

                    string userID = AdaHelper.CurrentUserGuid;

                    // The user guid stays Guid.Empty unless both name and id are present. A
                    // malformed id makes the Guid constructor throw, and the catch below only
                    // traces it, so the entry is lost.
                    if (!String.IsNullOrEmpty(userName) && !String.IsNullOrEmpty(userID))
                    {
                        userGuid = new System.Guid(userID);
                    }

                    IPrincipal callerPrincipalCtx = null;

                    try
                    {
                        callerPrincipalCtx = Thread.CurrentPrincipal;
                        // The upload runs under the store's own principal, not the caller's. The
                        // caller's principal was captured first, so the role checks above still
                        // see the caller.
                        Thread.CurrentPrincipal = this.storePrincipal;

#if STORE_AUDIT
                        AuditDataUpload.AddAuditTrail(APP_ID, userName, userDisplayName, userGuid, methodName, status, inputParams, metaData);
#endif
                    }
                    finally
                    {
                        // The principal is restored only when one was captured. If the thread had
                        // no current principal, the store principal stays set on this pooled
                        // thread.
                        if (callerPrincipalCtx != null)
                        {   // reverts to the principal context of the caller
                            Thread.CurrentPrincipal = callerPrincipalCtx;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("error: AddAuditEntry failed - " + ex.Message, CATEGORY);


                // The whole inner-exception chain, with stack traces, is written to the trace,
                // because this thread has no caller to pass the failure back to.
                StringBuilder error = new StringBuilder();

                while (ex != null)
                {
                    error.AppendFormat("  message: {0} ", ex.Message);
                    error.AppendLine();

                    error.AppendFormat("  stack trace: {0} ", (ex.StackTrace == null ? "-none-" : ex.StackTrace));
                    error.AppendLine();

                    ex = ex.InnerException;
                }

                Trace.WriteLine(error.ToString(), CATEGORY);
            }
            finally
            {
                Thread.CurrentPrincipal = threadPrincipal;
            }
        }

        /// <summary>
        /// method invoked when the auditing addition is completed. Usually no exceptions should be thrown
        /// </summary>
        /// <param name="result">result of the method: if not null an exception occured</param>
        private void EndAuditEntry(IAsyncResult result)
        {
            try
            {
                // Exceptions from the audit work are caught and traced inside it, so this catch
                // only sees failures of the EndInvoke call itself.
                this.addAuditEntry.EndInvoke(result);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("error: EndAuditEntry - " + ex.Message, CATEGORY);
            }
        }

    }
}
