/*
 * Shows a grid of mail accounts and their message counts for one database connection, filled by a
 * page async task that DataBind registers. BeginPopulateList chooses the count query by role. A
 * FullAccess principal gets counts for every account; anyone else gets counts for their own
 * identity and their subordinates, passed as identity Guid strings. The chosen delegate is kept in
 * a field so EndPopulateList can end the same call, fill in names and addresses, sort, write an
 * audit entry and bind the grid. Errors are traced and passed to the Exception event instead of
 * being thrown to the page.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;
using System.Web.UI;
using System.Runtime.CompilerServices;
using System.Threading;

using BradaTro.Ada.Services;

using Telerik.WebControls;
using LANDETRO.Common.Web.Localization;
using Store.Audit;
using Store.Core;
using Store.Dal.Elements;
using Store.Dal.Elements.Email;
using System.Diagnostics;

using BradaTro.Ada.DE;
using BradaTro.Ada.Elements;
using BradaTro.Ada.Security;

using LoaderModule = BradaTro.Web.LoaderModule;

namespace BradaTro.Web.UserControls
{
    /// <summary>
    ///		Summary description for Accounts.
    /// </summary>
    public class Accounts : UserControl
    {
        /// <summary>
        /// Trace category used by every message this control writes.
        /// </summary>
        private const string _cat = "acclist";
        /// <summary>
        /// Per-request cache of the view-state value, null until the property is first set or read.
        /// </summary>
        private string connectionId;
        private string connectionName;

        protected RadGrid AccountsGrid;
        protected StringsProvider StringsProvider1;
        
        /// <summary>
        /// Exception handler definition. Any class that will require to recieve exception information should subscribe to this event
        /// </summary>
        public delegate void ExceptionHandler(object sender, Exception se);

        /// <summary>
        /// This event will be fired if any exceptions/errors has occured while user control runs
        /// </summary>
        public event ExceptionHandler Exception
        {
            // Synchronized makes add and remove lock on the control instance, so concurrent
            // subscriptions cannot lose handlers from the backing delegate.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { w += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { w -= value; }
        }

        /// <summary>
        /// Backing delegate of the Exception event; null while nobody subscribes.
        /// </summary>
        private ExceptionHandler w;

        /// <summary>
        /// Set only on the FullAccess path, so EndPopulateList can tell which delegate's EndInvoke
        /// belongs to the pending call by which field is non-null.
        /// </summary>
        private GetMessageCountAllDelegate asyncCountAll;
        /// <summary>
        /// Set only on the subordinate path; checked after asyncCountAll in EndPopulateList.
        /// </summary>
        private GetMessagesCountDelegate asyncCount;
        /// <summary>
        /// Created in BeginPopulateList and used by EndPopulateList to log the listing; if Begin
        /// fails before creating it, it stays null and the audit step is skipped.
        /// </summary>
        private AuditWrapper aw;

        protected override void OnInit(EventArgs e)
        {
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
            base.OnInit(e);
        }



        /// <summary>
        /// With no subscribers the error is dropped here; callers have already traced it.
        /// </summary>
        protected void DisplayException(Exception se)
        {
            if (w != null)
                w(this, se);
        }

        /// <summary>
        /// The getter reads view state only once per request and caches it in the field. The setter
        /// writes both, so gets in the same request and after a postback return the same value.
        /// </summary>
        public string ConnectionId
        {
            get
            {
                if (connectionId == null) connectionId = (string)ViewState["ConnectionID"];
                return connectionId;
            }
            set
            {
                ViewState["ConnectionID"] = value;
                connectionId = value;
            }
        }

        public string ConnectionName
        {
            get
            {
                if (connectionName == null) connectionName = (string)ViewState["ConnectionName"];
                return connectionName;
            }
            set
            {
                ViewState["ConnectionName"] = value;
                connectionName = value;
            }
        }


        protected void Page_Load(object sender, EventArgs e)
        { }


        /// <summary>
        /// Does not bind at once. It registers Begin, End and Timeout handlers as a parallel page
        /// async task, so the grid is filled when the page runs its async tasks. Registration
        /// errors go to the Exception event.
        /// </summary>
        public override void DataBind()
        {
            System.Diagnostics.Trace.WriteLine("Databind", _cat);
            try
            {
                PageAsyncTask t = new PageAsyncTask(BeginPopulateList, EndPopulateList, TimeoutPopulateList, null, true);
                Page.RegisterAsyncTask(t);
            }
            catch (Exception se)
            {
                System.Diagnostics.Trace.WriteLine("Error: Databind prepare  " + se, _cat);
                DisplayException(se);
            }
        }

        /// <summary>
        /// Signatures matching the retrieval methods on EmailMessageRetrieval, so they can run
        /// through BeginInvoke and EndInvoke.
        /// </summary>
        protected delegate MessagesCount[] GetMessageCountAllDelegate(Guid databaseId);
        protected delegate MessagesCount[] GetMessagesCountDelegate(Guid databaseId, string[] users);

        /// <summary>
        /// Called by the grid template for each row. It returns "-" for anything that is not a
        /// MessagesCount, and HTML-encodes the text because it is written into markup.
        /// </summary>
        protected string GetUserName(object o)
        {
            MessagesCount mc = o as MessagesCount;
            return mc is null ? "-" : HttpUtility.HtmlEncode(mc.DisplayName);
        }

        protected string GetAccountName(object o)
        {
            MessagesCount mc = o as MessagesCount;
            return mc is null ? "-" : HttpUtility.HtmlEncode(mc.Name);
        }

        protected string GetPrimaryAddress(object o)
        {
            MessagesCount mc = o as MessagesCount;
            return mc is null ? "-" : HttpUtility.HtmlEncode(mc.PrimaryEmail);
        }

        /// <summary>
        /// A non-MessagesCount row shows "0"; the number needs no encoding.
        /// </summary>
        protected string GetEmailsCount(object o)
        {
            MessagesCount mc = o as MessagesCount;
            return mc is null ? "0" : mc.Count.ToString();
        }

        // called first, before response ready to respond to client
        IAsyncResult BeginPopulateList(object sender, EventArgs e, AsyncCallback cb, object state)
        {
            System.Diagnostics.Trace.WriteLine("Begin accounts list bind", _cat);
            //verify that timeout value is defined big enought to get all correspond to the purpose, no more than 600

            this.Page.AsyncTimeout = TimeSpan.FromMinutes(10);


            // On an error an already completed result is returned so the page ends the task; the
            // error has already been passed to DisplayException.
            IAsyncResult ar;
            // A bad connection Guid, a missing principal or a failing role lookup all end in the
            // catch below.
            try
            {
                using (AdaCallContext.Enter(false))
                {
                    // connect to db
                    EmailMessageRetrieval emr = EmailMessageRetrieval.CreateInstance();
                    AdaPrincipal p = Thread.CurrentPrincipal as AdaPrincipal;


                    aw = new AuditWrapper(Context, ViewState, false);

                    // process query 
                    if (p.IsInRole("FullAccess"))
                    {
                        asyncCountAll = emr.GetMessageCountAll;
                        ar = asyncCountAll.BeginInvoke(new Guid(connectionId), null, state);
                    }
                    else
                    {
                        // Collects the current identity's Guid followed by its subordinates'
                        // Guids; a user with two subordinates sends three.
                        ArrayList users = new ArrayList();
                        List<BradaTro.Ada.Security.AdaIdentity> accounts = new List<BradaTro.Ada.Security.AdaIdentity>();
                        accounts.Add(p.Identity as AdaIdentity);
                        accounts.AddRange(p.GetSubordinates());
                        System.Diagnostics.Trace.WriteLine("For " + accounts.Count + " accounts", _cat);
                        foreach (AdaIdentity a in accounts)
                        {
                            users.Add(a.Guid);
                        }
                        asyncCount = emr.GetMessagesCount;
                        // ToArray(typeof(string)) needs every element to be a string, which the
                        // identity Guid values are.
                        ar = asyncCount.BeginInvoke(new Guid(connectionId), (string[])users.ToArray(typeof(string)), null, state);
                    }

                }
            }
            catch (Exception se)
            {
                System.Diagnostics.Trace.WriteLine("Error: BeginPopulateList " + se, _cat);
                DisplayException(se);
                // A completed FailedResult handed to the callback lets the page finish the task;
                // EndPopulateList recognises it and returns at once.
                ar = new FailedResult(state);
                if (cb != null) cb(ar);
            }
            finally
            {
                System.Diagnostics.Trace.WriteLine("Begin completed", _cat);
            }

            // Mono's page runs the end handler of the task on the pool thread that completes the call,
            // while the page goes on to render without the list: the call is ended here, on the page's thread.
            if (ar != null)
            {
                // Blocks until the delegate call finishes, so the grid is bound before this method
                // returns.
                ar.AsyncWaitHandle.WaitOne();
                EndPopulateList(ar);
            }
            return ar;
        }

        /// <summary>
        /// Runs when the task exceeds Page.AsyncTimeout. It binds an empty grid so the control
        /// still renders, then reports a TimeoutException.
        /// </summary>
        void TimeoutPopulateList(IAsyncResult ar)
        {
            System.Diagnostics.Trace.WriteLine("Warning: Timeout accounts list bind", _cat);
            AccountsGrid.DataSource = null;
            AccountsGrid.DataBind();
            DisplayException(new System.TimeoutException());
        }

        void EndPopulateList(IAsyncResult ar)
        {
            // The error was already reported in BeginPopulateList, and there is no delegate call
            // to end.
            if (ar is FailedResult) return;

            // If the browser has gone, the response is ended, skipping the name lookups, audit and
            // binding.
            if (!this.Response.IsClientConnected)
            {
                this.Response.End();
                return;
            }
            try
            {
                System.Diagnostics.Trace.WriteLine("End accounts list bind", _cat);
                // Sets the culture from the browser before any localized text is produced for the
                // grid.
                LoaderModule.SetCultureFromBrowser(Context);
                // get result
                MessagesCount[] emails = null;
                if (asyncCountAll != null)
                {
                    emails = asyncCountAll.EndInvoke(ar);
                }
                else if (asyncCount != null)
                {
                    emails = asyncCount.EndInvoke(ar);
                }
                // get names, set db

                AdaIdentity user = null;
                AdaInformation ai = new AdaInformation();
                // Overwrites each row's name, display name and primary address with the directory
                // values for the row's account Guid.
                for (int i = 0; i < emails.Length; i++)
                {
                    try
                    {
                        user = ai.GetUserByID(emails[i].Guid);
                        emails[i].Name = user.Name;
                        emails[i].DisplayName = user.DisplayName;
                        emails[i].PrimaryEmail = user.PrimaryEmail;
                    }
                    catch (Exception ste)
                    {
                        // A failed lookup keeps the row but brackets its existing display name,
                        // e.g. "Smith" becomes "[Smith]", and the loop continues with the next
                        // row.
                        emails[i].DisplayName = "[" + emails[i].DisplayName + "]";
                        System.Diagnostics.Trace.WriteLine("Error: Build email list (i) " + ste, _cat);
                    }
                }
                // sort
                Array.Sort(emails, new AccountListComparer());

                System.Diagnostics.Trace.WriteLine("Total: " + emails.Length, _cat);

                // log
                if (aw != null) using (AdaCallContext.Enter(false))
                    {
                        aw.EnsureContext();
                        // Records the listing against this connection, with the number of rows as
                        // "total".
                        aw.LogDBAction(AuditAction.AccountList, new Guid(ConnectionId), ConnectionName, null, true, "total", emails.Length);
                    }

                // show
                AccountsGrid.DataSource = emails;
                AccountsGrid.DataBind();

            }
            catch (Exception se)
            {
                System.Diagnostics.Trace.WriteLine("Error: end list: " + se, _cat);
                DisplayException(se);
            }

        }
    }

}
