/*
 * Shows a paged grid of message threads for one connection and user filter, where each thread row
 * expands into an indented list of its messages. PopulateThreadList asks CacheHelper for the
 * requested page and binds it at once on a hit. On a miss it binds a placeholder row and registers
 * a page async task: BeginThreadList calls the retrieval delegate, waits for it and runs
 * EndThreadList, which audits, caches and binds the result. Detail rows come from the cache or
 * from BuildMessageList, which flattens the dataset's parent/child relations depth-first.
 * Connection, user and single-thread state live in ViewState so they survive postbacks, and errors
 * go out through the Exception event instead of being thrown; defining TRACE keeps the
 * Trace.WriteLine calls compiled in.
 */
#define TRACE

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Security.Cryptography;
using System.Web;
using System.Web.Caching;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using BradaTro.Web;
using BradaTro.Store;
using BradaTro.Ada.Security;
using Telerik.WebControls;
using Store.Audit;
using Store.Core;
using Store.Dal.Elements.Email;
using Store.Dal.Elements;

using System.Diagnostics;

namespace BradaTro.Web.UserControls
{
    /// <summary>
    /// Two-level grid: master rows are MessageThread items (or one dummy string row in
    /// single-thread mode) and the first detail table holds UIMessage rows; the public Get* methods
    /// format those items for the markup.
    /// </summary>
    public class Conversations : System.Web.UI.UserControl
    {

        /// <summary>
        /// Trace category passed to every Trace.WriteLine in this control.
        /// </summary>
        private const string _cat = "conversations";
        private int numItemsPerPage = -1;  // -1 means we'll use the user profile setting
        /// <summary>
        /// Compiled recipients stylesheet, filled on first use by GetRecepients from the
        /// application Cache or by loading it.
        /// </summary>
        private XslCompiledTransform recepientTrans;

        protected Telerik.WebControls.RadGrid RadConversationGrid;
        protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;

        // Constructors
        public Conversations()
        { }

        #region Events
        /// <summary>
        /// Signature of the handlers that DisplayException calls with this control as sender.
        /// </summary>
        public delegate void ExceptionHandler(object sender, Exception se);
        /// <summary>
        /// When no handler is attached, errors caught in this control are only written to the
        /// trace.
        /// </summary>
        public event ExceptionHandler Exception;
        #endregion

        #region Delegates
        /// <summary>
        /// Same shape as EmailMessageRetrieval.GetThreads so it can be started with BeginInvoke;
        /// the total count comes back through the out parameter of EndInvoke.
        /// </summary>
        protected delegate MessageThread[] GetThreadsDelegate(Guid databaseId, int pageNo, int count, String[] usersGuids, out int total); 
        /// <summary>
        /// Same as GetThreadsDelegate but with no user filter; used when every user's threads are
        /// listed.
        /// </summary>
        protected delegate MessageThread[] GetThreadsAllDelegate(Guid databaseId, int pageNo, int count, out int total);
        #endregion  // Delegates


        #region Properties
        /// <summary>
        /// Resolved once per control instance: a non-null profile value "ResultsPP" wins, any
        /// exception from the profile is swallowed, and 25 is used while the value is still
        /// negative. Example: profile value 50 gives 50; no profile property gives 25. Setting a
        /// non-negative value skips the profile, and setting a negative one makes the next get look
        /// it up again.
        /// </summary>
        public int ThreadsPerPage
        {
            get
            {
                if (numItemsPerPage < 0)
                {
                    try
                    {
                        if (Context.Profile.GetPropertyValue("ResultsPP") != null)
                        {
                            numItemsPerPage = (int)Context.Profile.GetPropertyValue("ResultsPP");
                        }
                    }
                    catch { }
                    if (numItemsPerPage < 0)
                    {
                        numItemsPerPage = 25;
                    }
                }
                return numItemsPerPage;
            }
            set
            {
                numItemsPerPage = value;
            }
        }
        // single thread data

        private bool ShowSingleThread
        {
            // ViewState overrides the field, so a value set on an earlier postback is restored;
            // with nothing in ViewState the field's default of false is returned.
            get { if (ViewState["ShowSingleThread"] != null) { showSingleThread = (bool) ViewState["ShowSingleThread"]; } return showSingleThread; }
            set { ViewState["ShowSingleThread"] = value; showSingleThread = value; }
        }
        private int SingleThreadId
        {
            // Thread id used by DetailTableDataBind in single-thread mode in place of the parent
            // row's data key.
            get { if (ViewState["SingleThreadId"] != null) { singleThreadId = (int) ViewState["SingleThreadId"]; } return singleThreadId; }
            set { ViewState["SingleThreadId"] = value; singleThreadId = value; }
        }
        private string SingleThreadIndex
        {
            // Thread index string paired with SingleThreadId for the single-thread query.
            get { if (ViewState["SingleThreadIndex"] != null) { singleThreadIndex = ViewState["SingleThreadIndex"].ToString(); } return singleThreadIndex; }
            set { ViewState["SingleThreadIndex"] = value; singleThreadIndex = value; }
        }

        /// <summary>
        /// Backing fields, read only when the matching ViewState key is absent.
        /// </summary>
        private bool showSingleThread;
        private int singleThreadId;
        private string singleThreadIndex;

        /// <summary>
        /// Name of a client-side function; Page_Load copies it to the grid's OnRequestStart only
        /// when it is not null, so it has to be set before Page_Load runs.
        /// </summary>
        public string RequestStartFunction
        {
            get { return this.requestStartFunction; }
            set { this.requestStartFunction = value; }
        }
        
        /// <summary>
        /// Copied to the grid's OnRequestEnd client event in Page_Load under the same rule as
        /// RequestStartFunction.
        /// </summary>
        public string RequestEndFunction
        {
            get { return this.requestEndFunction; }
            set { this.requestEndFunction = value; }
        }
        /// <summary>
        /// Database identifier (the connection ID)
        /// </summary>
        public string ConnectionId
        {
            // Read from ViewState once and kept in the field. Callers wrap it in new Guid(...),
            // which throws FormatException unless it holds a GUID string; it is also the key
            // passed to every CacheHelper.
            get
            {
                if (connectionId == null)
                {
                    connectionId = (string)ViewState["ConnectionID"];
                }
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
            // Used only as the connection name in the Browse audit entry written by EndThreadList.
            get
            {
                if (connectionName == null)
                {
                    connectionName = (string) ViewState["ConnectionName"];
                }
                return connectionName;
            }    
            set 
            {
                ViewState["ConnectionName"] = value;   
                connectionName = value; 
            }
        }

        /// <summary>
        /// User ID of the user whose messages we'll show
        /// </summary>
        public string User
        {
            // "*" lists everyone's threads through GetThreadsAll, "%" lists the current principal
            // plus its subordinates, and any other value is sent as a single user GUID. The value
            // is also part of every cache key.
            get
            {
                if (user == null)
                {
                    user = (string) ViewState["User"];
                }
                return user;
            }    
            set 
            {
                ViewState["User"] = value;     
                user = value; 
            }
        }
 
        #endregion // Properties

        /// <summary>
        /// Backing fields for the ViewState-persisted properties above, filled lazily by their
        /// getters.
        /// </summary>
        private string connectionId;
        private string connectionName;
        private string user;

        private string requestStartFunction;
        private string requestEndFunction;

        /// <summary>
        /// Master-table pager captured in ItemCreated; InvokeDefaultButton does nothing while it is
        /// null.
        /// </summary>
        private Telerik.WebControls.GridPagerItem pagerItem;

        /// <summary>
        /// BeginThreadList sets at most one of these two; EndThreadList checks asyncThreads first
        /// to decide which EndInvoke matches the result.
        /// </summary>
        private GetThreadsDelegate asyncThreads;
        private GetThreadsAllDelegate asyncThreadsAll;
        /// <summary>
        /// Created in BeginThreadList and disposed in the finally of EndThreadList.
        /// </summary>
        private AuditWrapper _aw;

        #region Handling Events
        /// <summary>
        /// StringsProvider1 is initialised before its strings are read. The same localized pager
        /// format goes to the master table and to DetailTables[0], so at least one detail table has
        /// to be declared in the markup.
        /// </summary>
        protected override void  OnInit(EventArgs e)
        {
            StringsProvider1.BeginInit();
            StringsProvider1.EndInit();

            base.OnInit(e);
            RadConversationGrid.PreRender += new EventHandler(RadConversationGrid_PreRender);
            RadConversationGrid.MasterTableView.PagerStyle.PagerTextFormat = StringsProvider1.GetString(RadConversationGrid, "PagerFormat");
            // also localize for our child table
            RadConversationGrid.MasterTableView.DetailTables[0].PagerStyle.PagerTextFormat = StringsProvider1.GetString(RadConversationGrid, "PagerFormat");
            
            // the control can be hosted under a rewritten url, so adjust the RadAjax URL
            if (Context.Items["original_url"] != null)
            {
                // Points AJAX requests at the URL stored in Context.Items so that they reach the
                // same page.
                RadConversationGrid.AjaxUrl = Context.Items["original_url"].ToString();
            }
        }

        /// <summary>
        /// Acts as a click on the Go button: it sends a PageCustom command for the captured pager
        /// through RadConversationGrid_ItemCommand, which reads the page number typed into the
        /// pager's text box.
        /// </summary>
        public void InvokeDefaultButton()
        {
            if (pagerItem != null)
            {
                Telerik.WebControls.GridCommandEventArgs ge = new GridCommandEventArgs(pagerItem, this, new CommandEventArgs("PageCustom", null));
                this.RadConversationGrid_ItemCommand(null, ge);
            }
        }

        /// <summary>
        /// Runs on every request, so the extra pager controls are recreated before postback data is
        /// applied. Only the master table's pager is extended, with separator spans, a label, a
        /// page text box and a Go button.
        /// </summary>
        protected void RadConversationGrid_ItemCreated(object sender, Telerik.WebControls.GridItemEventArgs e)
        {
            // only for the upppermost items (not child tables)
            if (e.Item is Telerik.WebControls.GridPagerItem && e.Item.OwnerTableView == this.RadConversationGrid.MasterTableView)
            {
                this.pagerItem = e.Item as Telerik.WebControls.GridPagerItem;
                pagerItem.PagerContentCell.Controls.Add(new LiteralControl("<span style='width:10px; height:18px;'></span>\n"));
                pagerItem.PagerContentCell.Controls.Add(new LiteralControl("<span style='width:10px; height:18px;border-left:1px solid #aaaaaa;'></span>\n"));
                
                Label lLabel = new Label();
                lLabel.ID = "txtPageLabel";
                // Added with an ID but no text.
                pagerItem.PagerContentCell.Controls.Add(lLabel);

                pagerItem.PagerContentCell.Controls.Add(new LiteralControl("\n"));
                TextBox textBox = new TextBox();
                // ItemCommand looks up this ID with FindControl to read the requested page.
                textBox.ID = "txtPageInput";
                textBox.CssClass = "editbox";
                // ElementInFocus is a client-side global; the mouseout handler checks it so a
                // focused box keeps its highlight.
                textBox.Attributes["onfocus"] = "ElementInFocus=this; this.className='editbox editbox_focus'";
                textBox.Attributes["onblur"] = "ElementInFocus=null; this.className='editbox'";
                textBox.Attributes["onmouseover"] = "this.className='editbox editbox_focus'";
      			textBox.Attributes["onmouseout"] = "if (ElementInFocus != this) {this.className='editbox';}";
                textBox.Width = 30;
                textBox.Style["text-align"] = "right";
                pagerItem.PagerContentCell.Controls.Add(textBox);
                
                pagerItem.PagerContentCell.Controls.Add(new LiteralControl("\n"));

                Button goButton = new Button();
                goButton.ID = "butGotoPage";
                goButton.CssClass = "button";
                goButton.Attributes["onfocus"] = "ElementInFocus=this; this.className='button button_highlight'";
                goButton.Attributes["onblur"] = "ElementInFocus=null; this.className='button'";
                goButton.Attributes["onmouseover"] = "this.className='button button_highlight'";
      			goButton.Attributes["onmouseout"] = "if (ElementInFocus != this) {this.className='button';}";
                goButton.UseSubmitBehavior = true; 
                goButton.Height = Unit.Pixel(20);
                // The PageCustom command name sends the click to RadConversationGrid_ItemCommand.
                goButton.CommandName = "PageCustom";
                pagerItem.PagerContentCell.Controls.Add(goButton);
            } 

        }

        /// <summary>
        /// Picks the grid CSS class from the mode. In single-thread mode AJAX is switched off, so
        /// the grid posts back in the normal way.
        /// </summary>
        void RadConversationGrid_PreRender(object sender, EventArgs e)
        {
            if (!ShowSingleThread)
            {
                // this will ensure that the columns fit the width
                RadConversationGrid.CssClass = "browse_main_grid";
            }
            else
            {
                RadConversationGrid.CssClass = "browse_main_grid_single";
                RadConversationGrid.EnableAJAX = false;
            }
        }

        /// <summary>
        /// Hooks the optional client request handlers into the grid; null properties leave the
        /// grid's own settings unchanged.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            if (this.requestStartFunction != null)
            {
                this.RadConversationGrid.ClientSettings.ClientEvents.OnRequestStart = this.requestStartFunction;
            }
            if (this.requestEndFunction != null)
            {
                this.RadConversationGrid.ClientSettings.ClientEvents.OnRequestEnd = this.requestEndFunction;
            }
        }        

        /// <summary>
        /// Replaces the base binding: the grid is reset to the first page and the list is loaded
        /// through the cache or async path, without calling base.DataBind.
        /// </summary>
        public override void DataBind()
        {
            RadConversationGrid.CurrentPageIndex = 0;
            PopulateThreadList(0);
        }

        /// <summary>
        /// Reloads whatever page the grid currently shows, for example after the connection or user
        /// changed.
        /// </summary>
        public void DataBindCurrentPage()
        {
            PopulateThreadList(RadConversationGrid.CurrentPageIndex);
        }

        /// <summary>
        /// Switches to single-thread mode and stores it in ViewState. A one-element string array
        /// gives the master table exactly one row, which ItemDataBound recognises by its string
        /// type. DataKeyNames is cleared because a string has no ThreadId, and detail paging is off
        /// so the whole thread is listed. The detail rows are then produced by DetailTableDataBind
        /// from SingleThreadId and SingleThreadIndex.
        /// </summary>
        public void DataBindSingleThread(int singleThreadId, string singleThreadIndex)
        {
            ShowSingleThread = true;
            SingleThreadId = singleThreadId;
            SingleThreadIndex = singleThreadIndex;
            RadConversationGrid.ShowHeader = false;
            RadConversationGrid.ShowFooter = false;
            RadConversationGrid.MasterTableView.DetailTables[0].AllowPaging = false;
            RadConversationGrid.MasterTableView.DataKeyNames = null;
            RadConversationGrid.DataSource = new string[] { "" };
            RadConversationGrid.SelectedIndexes.Add(0, 0, 0);
            RadConversationGrid.DataBind();
        }

        /// <summary>
        /// Wraps the given text in a script element and adds it to the grid's controls; the text is
        /// inserted as it is, without encoding.
        /// </summary>
        public void AttachClientScript(string script)
        {
            LiteralControl construct = new LiteralControl(String.Format("<script type='text/javascript'>{0}</script>", script));
            RadConversationGrid.Controls.Add(construct);
        }
        #endregion // Handling Events


        #region Exception Chain Display 
        /// <summary>
        /// Notifies of exception by raising the Exception event.
        /// </summary>
        /// <param name="se"></param>
        protected void DisplayException(Exception se)
        {
            // Raises Exception with this control as sender when at least one handler is attached.
            if (Exception != null)
            {
                Exception(this, se);
            }
        }
        #endregion 
    

        #region Asynchronous Calls 
        /*************************/

        protected void RadConversationGrid_PageIndexChanged(object source, Telerik.WebControls.GridPageChangedEventArgs e)
        {
            // Detail tables have pagers of their own; only a page change on the master table
            // reloads the thread list.
            Telerik.WebControls.GridPagerItem pgItem = e.Item as Telerik.WebControls.GridPagerItem;
            // detect if pgItem.Owner == our datagrid, else skip
            if (pgItem != null && pgItem.OwnerTableView == this.RadConversationGrid.MasterTableView)
            {
                PopulateThreadList(e.NewPageIndex);
            }
        }

        /// <summary>
        /// pageIndex is zero-based while CacheHelper pages are one-based, so index 2 reads cached
        /// page 3. A cache hit binds at once; a miss binds a placeholder and defers loading to a
        /// page async task.
        /// </summary>
        private void PopulateThreadList(int pageIndex)
        {
            System.Diagnostics.Trace.WriteLine("Thread list bind, page: " + pageIndex, _cat);
            try
            {
                using (BradaTro.Ada.Security.AdaCallContext.Enter(false))
                {
                    // A negative index puts the master table back on its first page.
                    if (pageIndex < 0)
                    {
                        RadConversationGrid.MasterTableView.CurrentPageIndex = 0;
                    }
                    int total = 0;
                    CacheHelper ch = new CacheHelper(Context, ConnectionId);
                    System.Diagnostics.Trace.WriteLine("Calling cachehelper for user " + user + " db " + ConnectionId + " page " + (pageIndex + 1).ToString(), _cat);
                    MessageThread[] threads = ch.LoadThreads(User, pageIndex + 1);
                    // The count is loaded on both paths but only used on a cache hit.
                    total = ch.LoadThreadsCount(User);

                    if (threads != null)
                    {
                        System.Diagnostics.Trace.WriteLine("Thread list found in cache", _cat);
                        RadConversationGrid.PageSize = ThreadsPerPage;
                        // VirtualItemCount lets the grid work out its pager from the total while
                        // only one page of rows is bound. Example: total 120 at 25 per page gives
                        // 5 pages.
                        RadConversationGrid.VirtualItemCount = total;
                        RadConversationGrid.DataSource = threads;
                        RadConversationGrid.DataBind();
                    }
                    else
                    {
                        System.Diagnostics.Trace.WriteLine("Thread list not found in cache, prepare async call", _cat);
                        // bind a placeholder until the asynchronous call completes
                        MessageThread holder = new MessageThread();
                        holder.Topic = "holder";
                        RadConversationGrid.DataSource = new MessageThread[] { holder };
                        RadConversationGrid.DataBind();

                        // Begin, end and timeout handlers with null state, allowed to run in
                        // parallel with other tasks; the page runs registered tasks before
                        // rendering.
                        PageAsyncTask task = new PageAsyncTask(
                            new BeginEventHandler(BeginThreadList),
                            new EndEventHandler(EndThreadList),
                            new EndEventHandler(TimeoutThreadList),
                            null,
                            true);
                        Page.RegisterAsyncTask(task);
                    }
                }
            }
            catch (Exception se)
            {
                System.Diagnostics.Trace.WriteLine("Error: PopulateThreads " + se, _cat);
                DisplayException(se);
            }
        }


        /// <summary>
        /// The page number comes from MasterTableView.CurrentPageIndex and not from
        /// PopulateThreadList's argument, so a caller must set that index first, as the PageCustom
        /// branch does. The user filter becomes null for "*", one GUID for a single user, or the
        /// subordinates followed by the current user for "%".
        /// </summary>
        private IAsyncResult BeginThreadList(object sender, EventArgs e, AsyncCallback cb, object state)
        {
            System.Diagnostics.Trace.WriteLine("Begin thread list", _cat);
            int total;

            EmailMessageRetrieval t = EmailMessageRetrieval.CreateInstance();

            // prepare subordinates

            string[] userGuids = null;

            using (BradaTro.Ada.Security.AdaCallContext.Enter(false))
            {
                if ( (! User.Equals("*")) && (! User.Equals("%")))
                {
                    userGuids = new string[] {User};
                }
                else if (User.Equals("%"))
                {
                    AdaPrincipal p = System.Threading.Thread.CurrentPrincipal as AdaPrincipal;
                    AdaIdentity id = System.Threading.Thread.CurrentPrincipal.Identity as AdaIdentity;
                    AdaIdentity [] subs = p.GetSubordinates();
                    // One slot more than the subordinates for the current user. Example: two
                    // subordinates give three entries, with the current user at index 2.
                    userGuids = new string[subs.Length + 1]; // + user
                    int ind = 0;
                    foreach (AdaIdentity i in subs)
                    {
                        userGuids[ind] = i.Guid; ind++;
                    }
                    // last add
                    userGuids[ind] = id.Guid;
                }
            }

            // Mono's page runs the end handler of the task on the pool thread that completes the call,
            // while the page goes on to render without the list: the call is ended below, on the page's thread.
            IAsyncResult started;
            using (BradaTro.Ada.Security.AdaCallContext.Enter(false))
            {
                // prepare audit call
                _aw = new AuditWrapper(Context, ViewState);

                try
                {
                    // No user list means "*" was requested, so threads for all users are fetched.
                    if ((userGuids == null) || (userGuids.Length == 0))
                    {
                        asyncThreadsAll = new GetThreadsAllDelegate(t.GetThreadsAll);
                        // No callback is passed; completion is awaited below through the wait
                        // handle.
                        started = asyncThreadsAll.BeginInvoke(new Guid(ConnectionId), RadConversationGrid.MasterTableView.CurrentPageIndex + 1, ThreadsPerPage, out total, null, state) as IAsyncResult;
                    }
                    else
                    {
                        asyncThreads = new GetThreadsDelegate(t.GetThreads);
                        started = asyncThreads.BeginInvoke(new Guid(ConnectionId), RadConversationGrid.MasterTableView.CurrentPageIndex + 1, ThreadsPerPage, userGuids, out total, null, state) as IAsyncResult;
                    }
                }
                catch (Exception se)
                {
                    System.Diagnostics.Trace.WriteLine("Error: " + se, _cat);
                    DisplayException(se);
                    // An already completed result means no asynchronous operation was started.
                    started = new FailedResult(state);
                    if (cb != null) cb(started);
                    return started;
                }
                finally
                {
                    System.Diagnostics.Trace.WriteLine("Begin thread list completed", _cat);
                }
            }
            // Once the call has finished, EndThreadList binds the grid before this method returns.
            started.AsyncWaitHandle.WaitOne();
            EndThreadList(started);
            return started;
        }

        /// <summary>
        /// Binds an empty source in place of the placeholder and reports a TimeoutException through
        /// the Exception event.
        /// </summary>
        private void TimeoutThreadList(IAsyncResult ar)
        {
            System.Diagnostics.Trace.WriteLine("Warning: Timeout thread list", _cat);
            RadConversationGrid.DataSource = null;
            RadConversationGrid.DataBind();
            DisplayException(new TimeoutException());
        }


        /// <summary>
        /// Collects the delegate result, writes a Browse audit entry, caches the page and total
        /// under the same keys PopulateThreadList reads, and binds the grid. Any error binds an
        /// empty source and is reported; the audit wrapper is disposed in every case past the first
        /// checks.
        /// </summary>
        private void EndThreadList(IAsyncResult ar)
        {
            if (ar is FailedResult) return;

            // When the browser has gone away, Response.End stops the rest of the request and
            // nothing is bound.
            if (!(Response.IsClientConnected))
            {
                Response.End();
                return;
            }
            try
            {
                // done in context thread with proper security call context
                System.Diagnostics.Trace.WriteLine("End thread list", _cat);
                // Sets the thread's culture, which controls how the "g" date formats used later in
                // binding look.
                BradaTro.Web.LoaderModule.SetCultureFromBrowser(Context);

                // thread array 
                int total = -1;
                CacheHelper ch = new CacheHelper(Context, ConnectionId);

                MessageThread [] arrayObj = null;
                if (asyncThreads != null)
                { 
                    arrayObj = asyncThreads.EndInvoke(out total, ar);
                }
                else if (asyncThreadsAll != null)
                {
                    arrayObj = asyncThreadsAll.EndInvoke(out total, ar);
                }

                System.Diagnostics.Trace.WriteLine(String.Format("Completed. Total num of threads: {0}", total), _cat);

                if (_aw != null)
                {
                    using (BradaTro.Ada.Security.AdaCallContext.Enter(false))
                    {
                        _aw.EnsureContext();
                        // log auditing info
                        if (! ShowSingleThread)
                        {
                            _aw.LogDBAction(AuditAction.Browse, new Guid(ConnectionId), ConnectionName, null, true,
                                new object[] { "filter", User, "total", total, "page", RadConversationGrid.MasterTableView.CurrentPageIndex + 1 });
                        }
                    };
                }

                // Saved under User and the one-based page, the same key PopulateThreadList passes
                // to LoadThreads, so returning to this page hits the cache.
                ch.SaveThreads(arrayObj, User, RadConversationGrid.MasterTableView.CurrentPageIndex + 1);
                ch.SaveThreadsCount(total, User);

                RadConversationGrid.PageSize = this.ThreadsPerPage;
                RadConversationGrid.VirtualItemCount = total;

                RadConversationGrid.DataSource = arrayObj;
                RadConversationGrid.DataBind();
            }
            catch (Exception se)
            {
                System.Diagnostics.Trace.WriteLine("Error: end thread list: " + se, _cat);
                // Replaces the placeholder with an empty grid before reporting the error.
                RadConversationGrid.DataSource = null;
                RadConversationGrid.DataBind();
 
                DisplayException(se);
            }
            finally
            {
                if (_aw != null)
                {
                    _aw.Dispose();
                }
            }
        }

        /// <summary>
        /// Handles three kinds of data item: the dummy string row of single-thread mode,
        /// MessageThread master rows and UIMessage detail rows.
        /// </summary>
        protected void RadConversationGrid_ItemDataBound(object sender, Telerik.WebControls.GridItemEventArgs e)
        {
            // check what is exact context for databinding
            // if a not bound , means placeholder is bound
            if (e.Item.DataItem is string)
            {
                // hide the thread expanding button since there is no data for it
                Label lTopic = e.Item.FindControl("txtTopic") as Label;
                if (lTopic != null)
                {
                   // Only the first ExpandCollapse button is hidden; FindControlsByType searches
                   // the whole row, nested controls included.
                   List < Control> list = FindControlsByType(e.Item, typeof(GridImageButton));
                   foreach (GridImageButton butt in list)
                   {
                       if (butt.CommandName == "ExpandCollapse")
                       {
                           butt.Visible = false;
                           break;
                       }
                   }
                }
            }

            // onmouseover check the type of data bound
            // make a label to be part of the text so when cursor moves over it, we have the impression that the whole row is underlined
            if (e.Item.DataItem is MessageThread)
            {
                Label lTopic = e.Item.FindControl("txtTopic") as Label;

                // Each format takes a client id as {0}: hovering colours the topic label blue,
                // leaving sets it back to black, and clicking runs the row's expand button.
                string fProp = "document.getElementById('{0}').style.color='#0000ff';";
                string fPropBack = "document.getElementById('{0}').style.color='#000000';";
                string fPropClick = "document.getElementById('{0}').click()";
                if (lTopic != null)
                {
                    e.Item.Attributes["onmouseover"] = String.Format(fProp, lTopic.ClientID);
                    e.Item.Attributes["onmouseout"] = String.Format(fPropBack, lTopic.ClientID);
                }

                List < Control> list = FindControlsByType(e.Item, typeof(GridImageButton));
                foreach (GridImageButton butt in list)
                {
                   if (butt.CommandName == "ExpandCollapse")
                   {
                       // A click anywhere on the master row clicks the first ExpandCollapse
                       // button, so the whole row expands or collapses the thread.
                       e.Item.Attributes["onclick"] = String.Format(fPropClick, butt.ClientID);
                       break;
                   }
                }
            }

            if (e.Item.DataItem is UIMessage)
            {
                UIMessage m = e.Item.DataItem as UIMessage;
                // A seqGuid stored in ViewState is added to the message URL; the cast requires
                // that value to be a Guid.
                if (this.ViewState["seqGuid"] != null)
                {
                    string url = "mailview.aspx?id={0}&connectionId={1}&seqGuid={2}";
                    string clickUrl = String.Format(url, m.ID, m.ConnectionId, (Guid)this.ViewState["seqGuid"]);

                    string naviscript;
                    // Single-thread mode replaces the current page with location.replace, which
                    // adds no history entry; otherwise the client-side openWindow function gets
                    // the URL.
                    if (ShowSingleThread)
                    {
                        naviscript = "location.replace('{0}')";
                    }
                    else
                    {
                        naviscript = "openWindow('{0}')";
                    }
                    e.Item.Attributes["onclick"] = String.Format(naviscript, clickUrl);
                }
                else
                {
                    string url = "mailview.aspx?id={0}&connectionId={1}";
                    string clickUrl = String.Format(url, m.ID, m.ConnectionId);

                    string naviscript;
                    if (ShowSingleThread)
                    {
                        naviscript = "location.replace('{0}')";
                    }
                    else
                    {
                        naviscript = "openWindow('{0}')";
                    }
                    e.Item.Attributes["onclick"] = String.Format(naviscript, clickUrl);
                }
            }
        }

        /// <summary>
        /// For ExpandCollapse, Expanded still holds the state before the toggle, so a row about to
        /// collapse loses its style and a row about to expand turns bold blue. For PageCustom, only
        /// a whole number from 1 to PageCount is accepted. Example: "3" with 5 pages loads index 2,
        /// while "0", "9" or "abc" are ignored without any message.
        /// </summary>
        protected void RadConversationGrid_ItemCommand(object sender, Telerik.WebControls.GridCommandEventArgs e)
        {
            if (e.CommandName == "ExpandCollapse")
            {
                // this is the magic to highlight the line that was expanded
                string defaultStyle = "font-weight:bold; color:#0000ff;";
                string standardStyle = "";
                if (e.Item.Expanded)
                {
                    e.Item.Attributes["style"] = standardStyle; // default 
                }
                else {
                    e.Item.Attributes["style"] = defaultStyle;   // expanded 
                }
            }

            if (e.CommandName == "PageCustom")
            {
                TextBox textBox = e.Item.FindControl("txtPageInput") as TextBox;
                if (textBox != null)
                {
                    int pageInt;
                    if (int.TryParse(textBox.Text, out pageInt) && (pageInt >= 1) && (pageInt <= RadConversationGrid.MasterTableView.PageCount))
                    {
                        RadConversationGrid.MasterTableView.CurrentPageIndex = pageInt - 1;
                        PopulateThreadList(pageInt - 1);
                    }
                }
            }
        }


        /// <summary>
        /// Supplies each detail table's rows. In single-thread mode the list is built fresh from
        /// the stored thread keys and not cached; otherwise the parent row's ThreadId and
        /// ThreadIndex keys are used with a per-user cache, building and saving the list on a miss.
        /// </summary>
        protected void RadConversationGrid_DetailTableDataBind(object source, Telerik.WebControls.GridDetailTableDataBindEventArgs e)
        {
            try
            {
                Int32 threadId;
                String threadIndex;
                ArrayList aList = null; // declaration here to avoid a warning about unassigned usage

                if (ShowSingleThread)
                {
                    threadId = SingleThreadId;
                    threadIndex = SingleThreadIndex;
                    System.Diagnostics.Trace.WriteLine("Message List for single thread: " + threadId, _cat);
                    // default is * for full access. and the user id for lower access
                    if (AdaHelper.IsFullAccess)
                    {
                        // Users with full access see every message of the thread; everyone else
                        // sees their own and their subordinates' messages.
                        aList = BuildMessageList("*", threadId, threadIndex);
                    }
                    else
                    {
                        aList = BuildMessageList("%", threadId, threadIndex);
                    }
                }
                else
                {
                    // The parent row must carry ThreadId as an Int32 data key, or the cast throws
                    // and the error is reported through DisplayException.
                    threadId = (Int32)((GridEditableItem)e.DetailTableView.ParentItem).GetDataKeyValue("ThreadId");
                    threadIndex = ((GridEditableItem)e.DetailTableView.ParentItem).GetDataKeyValue("ThreadIndex").ToString() ;
                    CacheHelper ch = new CacheHelper(Context, ConnectionId);

                    System.Diagnostics.Trace.WriteLine("Message List :: Calling cachehelper for user " + User + " threadId " + threadId + " and threadIndex " + threadIndex, _cat);

                    aList = ch.LoadMessages(User, threadId, threadIndex);

                    if (aList == null)
                    {
                        System.Diagnostics.Trace.WriteLine("MessageList does not exist in cache", _cat);
                        aList = BuildMessageList(User, threadId, threadIndex);
                        ch.SaveMessages(aList, User, threadId, threadIndex);
                    }
                    else
                    {
                        System.Diagnostics.Trace.WriteLine("MessageList loaded from cache", _cat);
                    }
                }

                // Only the source is set; the grid binds the detail table itself after this event.
                e.DetailTableView.DataSource = aList;

            }
            catch (Exception se)
            {
                System.Diagnostics.Trace.WriteLine("Error: DetailTableBind " + se, _cat);
                DisplayException(se);
            }
        }


        /// <summary>
        /// Chooses the query from forUser like BeginThreadList does. When "*" is requested without
        /// full access, no branch runs and the empty dataset yields an empty list. Rows that have
        /// no parent in any parent relation are roots, and each root is expanded depth-first by
        /// ProcessChildNodes.
        /// </summary>
        ArrayList BuildMessageList(string forUser, Int32 threadId, string threadIndex)
        {
            EmailMessageRetrieval _core = EmailMessageRetrieval.CreateInstance();
            MessageDataSet messages = new MessageDataSet();

            using (BradaTro.Ada.Security.AdaCallContext.Enter(false))
            {
                // prepare audit object
                AuditWrapper aw = new AuditWrapper(Context, ViewState, false);
                // note: no audit is send since this is not a request from the user
                try
                {
                    // messages are filtered , depending on user
                    if ((!forUser.Equals("*")) && (!forUser.Equals("%")))
                    {
                        string[] arr = new string[] { forUser };
                        messages = _core.GetMessagesDS(new Guid(ConnectionId), threadId, threadIndex, TagType.None, "COLOUR", arr);
                    }
                    else if (forUser.Equals("%"))
                    {
                        // build the subordinates too
                        AdaPrincipal p = System.Threading.Thread.CurrentPrincipal as AdaPrincipal;
                        AdaIdentity id = System.Threading.Thread.CurrentPrincipal.Identity as AdaIdentity;
                        AdaIdentity[] subs = p.GetSubordinates();
                        string[] arr = new string[subs.Length + 1]; // + user
                        int ind = 0;
                        foreach (AdaIdentity i in subs)
                        {
                            arr[ind] = i.Guid; ind++;
                        }

                        // last add
                        arr[ind] = id.Guid;
                        messages = _core.GetMessagesDS(new Guid(ConnectionId), threadId, threadIndex, TagType.None, "COLOUR", arr);
                    }
                    else if ((forUser.Equals("*")) && (AdaHelper.IsFullAccess))
                    {
                        // for administration operations => all messages for the thread
                        messages = _core.GetMessagesDSAll(new Guid(ConnectionId), threadId, threadIndex, TagType.None, "COLOUR");
                    }

                }
                finally
                {
                    if (aw != null)
                    {
                        aw.Dispose();
                    }
                }
                ArrayList l = new ArrayList();
                // Every row is checked against every parent relation; a single parent is enough to
                // skip it as a root.
                foreach (MessageDataSet.MessageDataTableRow mr in messages.MessageDataTable)
                {
                    bool isRoot = true;

                    foreach (DataRelation rel in mr.Table.ParentRelations)
                    {
                        if (mr.GetParentRow(rel) != null)
                        {
                            isRoot = false;
                            break;
                        }
                    }
                    if (isRoot)
                    {
                        ProcessChildNodes(mr, ref l, 0);
                    }
                }
                return l;
            }

        }

        /// <summary>
        /// Pre-order walk: the row is added before its children, and each child gets level + 1.
        /// Example: root A with reply B and B's reply C gives A(0), B(1), C(2), which GetSpaces
        /// later indents.
        /// </summary>
        void ProcessChildNodes(MessageDataSet.MessageDataTableRow mr, ref ArrayList messageList, int level)
        {
            // extract the properties

            UIMessage m = new UIMessage();
            m.Indentlevel = level;
            m.ID = mr.ID;
            m.DT = mr.DT;
            // The sender is set only when both address and name are present: the full address goes
            // in an encoded title and the name, cut to 50 characters, is encoded as the visible
            // text.
            if (!mr.IsFromNull() && !mr.IsFromNameNull())
            {
                m.From = @"<span title='" + System.Web.HttpUtility.HtmlEncode(mr.From)
                    + "'>" + System.Web.HttpUtility.HtmlEncode(StringCut(mr.FromName, 50)) + "</span>";
            }
            if (!mr.IsRecipientsNull())
            {
                m.Recipients = mr.Recipients;
            }
            m.ConnectionId = ConnectionId;
            m.Size = mr.Size;
            // Stored cut but not encoded; GetSubject encodes it when rendering.
            m.Subject = StringCut(mr.Subject, 50);
            m.ThreadID = mr.ThreadID;
            m.ThreadIndex = mr.ThreadIndex;
            m.AttachmentCount = mr.AttachCount;
            if (!mr.IsFlagNull()) {
                m.Flag = mr.Flag;
            }
            else {
                // A null flag becomes an empty string.
                m.Flag = "";
            }

            messageList.Add(m);

            // Every relation in which this table is the parent is followed, including
            // self-relations between messages.
            if (mr.Table.ChildRelations.Count > 0)
            {
                foreach (DataRelation rel in mr.Table.ChildRelations)
                {
                    foreach (MessageDataSet.MessageDataTableRow childRow in mr.GetChildRows(rel))
                    {
                        ProcessChildNodes(childRow, ref messageList, level + 1);
                    }
                }
            }

        }

        /// <summary>
        /// An empty or null value turns into the localized "Empty" string. A value no longer than l
        /// is returned as it is; a longer one keeps its first l characters plus "...". Example: a
        /// 60-character subject with l = 50 becomes 53 characters.
        /// </summary>
        private string StringCut(string s, int l)
        {
            if (String.IsNullOrEmpty(s))
            {
                return StringsProvider1.GetString(RadConversationGrid, "Empty");
            }

            if (l >= s.Length)
            {
                return s;
            }

            string result = s.Substring(0, l) + "...";
            return result;
        }
        #endregion // Asynchronous Calls


        #region Helper Functions
        /// <summary>
        /// Short "g" date and time in the current culture; any other item gives an empty string.
        /// </summary>
        public string GetLastDate(object o)
        {
            if (o is MessageThread)
            {
                MessageThread m = (MessageThread)o;
                return m.LastDate.ToString("g" /*general*/);
            }
            else return "";
        }

        public string GetConversationEmailCount(object o)
        {
            if (o is MessageThread)
            {
                MessageThread m = (MessageThread)o;
                return System.Web.HttpUtility.HtmlEncode(m.MessagesCount.ToString());
            }
            else return "";
        }

        /// <summary>
        /// Topic cut to 100 characters, then encoded; unlike the other helpers it returns null for
        /// non-thread items.
        /// </summary>
        public string GetConversationTopic(object o)
        {
            if (o is MessageThread)
            {
                MessageThread m = (MessageThread)o;
                return System.Web.HttpUtility.HtmlEncode(StringCut(m.Topic, 100));
            }
            return null;
        }

        /// <summary>
        /// Two non-breaking spaces per indent level, so a level-2 reply gets four.
        /// </summary>
        public string GetSpaces(object s)
        {
            UIMessage m = s as UIMessage;
            if (m != null)
            {
                string sSpaces = "";
                for (int i = m.Indentlevel * 2, c = 0; c < i; c++) { sSpaces += "&nbsp;"; }
                return sSpaces;
            }

            return "";
        }

        public string GetSubject(object s)
        {
            UIMessage m = s as UIMessage;
            if (m != null)
            {
                // The subject was already cut to 50 characters in ProcessChildNodes, and is
                // encoded here.
                return System.Web.HttpUtility.HtmlEncode(m.Subject);
            }
            return "";
        }

        public string GetSender(object s)
        {

            UIMessage m = s as UIMessage;
            if (m != null)
            {
                return (m.From); // already HTML encoded in ProcessChildNodes
            }

            return "";
        }

        /// <summary>
        /// Transforms the recepient list and prepare it for html output
        /// </summary>
        /// <returns></returns>
        public string GetRecepients(object s)
        {
            // Converts the recipients string to XML with EmailAddressCollection.FormatProperXml
            // and runs the recipients stylesheet on it. The compiled transform is shared app-wide
            // under the Cache key "recepients.xsl", non-removable, loaded once from the
            // XSLRecepientsPath app setting. The transform output is returned as markup; any
            // failure is traced and the raw recipients are returned HTML-encoded.
            UIMessage m = s as UIMessage;
            if (m == null)
            {
                return "";
            }

            try
            {
                if (String.IsNullOrEmpty(m.Recipients))
                    return "";
                
                XmlElement doc = EmailAddressCollection.FormatProperXml(m.Recipients);
                
                if (recepientTrans == null)
                {
                    recepientTrans = Cache["recepients.xsl"] as XslCompiledTransform;
                    if (recepientTrans == null)
                    {
                        System.Diagnostics.Trace.WriteLine("Loading and compiling recepients transform", _cat);
                        recepientTrans = new XslCompiledTransform();
                        string xslpath = Request.MapPath(System.Configuration.ConfigurationManager.AppSettings["XSLRecepientsPath"]);
                        recepientTrans.Load(xslpath);
                        System.Diagnostics.Trace.WriteLine("Loading ok", _cat);
                        Cache.Insert("recepients.xsl", recepientTrans, null, System.Web.Caching.Cache.NoAbsoluteExpiration, System.Web.Caching.Cache.NoSlidingExpiration, CacheItemPriority.NotRemovable, null);
                    }
                }

                // The transform writes into an in-memory string, which is returned whole.
                StringWriter sw = new StringWriter();
                XmlTextWriter tx = new XmlTextWriter(sw);
                recepientTrans.Transform(doc, tx);
                return sw.ToString();
            }
            catch(Exception se) 
            {
                System.Diagnostics.Trace.WriteLine("Cannot transform recepients: " + se.Message, _cat);
                return System.Web.HttpUtility.HtmlEncode(m.Recipients);
            }
        }

        public string GetMessageDate(object s)
        {
            UIMessage m = s as UIMessage;
            if (m != null)
            {
                return m.DT.ToString("g" /*general*/);
            }

            return "";
        }

        /// <summary>
        /// Sizes above 1022976 bytes are shown in MB and those above 999 bytes in KB, rounded away
        /// from zero; everything else is shown in bytes. Examples: 1,023,000 gives about 0.9756 to
        /// MBFormat, 1,500 gives 1 KB, 512 gives 512 bytes. Non-message items get KBFormat with
        /// "0".
        /// </summary>
        public string GetMessageSize(object s)
        {
            if (s is UIMessage)
            {
                UIMessage m = (UIMessage)s;
                int num = m.Size;
                if (num > 1022976)
                {
                    // round up to MB (1M = 1048576)
                    return (String.Format(ResourceHelper.Common.MBFormat, ((double)num) / 1024 / 1024));
                }
                if (num > 999)
                {
                    //round up to KB
                    return (String.Format(ResourceHelper.Common.KBFormat, (int)Math.Round((double)num / 1024, MidpointRounding.AwayFromZero)));
                }

                return String.Format(ResourceHelper.Common.bytesFormat, num);
            }

            return String.Format(ResourceHelper.Common.KBFormat, "0");
        }

        /// <summary>
        /// Picks the envelope icon under the application path, using the attachment variant when
        /// the message has at least one attachment.
        /// </summary>
        public string GetMessageImage(object s)
        {
            string imgpath = Request.ApplicationPath + "/Img/envelope.gif";
            string imgpathAttachment = Request.ApplicationPath + "/Img/envelope_attach.gif";

            UIMessage m = s as UIMessage;
            if (m == null)
            {
                return imgpath;
            }

            if (m.AttachmentCount > 0)
            {
                return imgpathAttachment;
            }

            return imgpath;
        }
        #region utility
        /// <summary>
        /// Collects every descendant of root whose runtime type is exactly the given type;
        /// subclasses do not match, and results come in depth-first document order.
        /// </summary>
        private List<Control> FindControlsByType(Control root, Type type)
        {
            List<Control> result = new List<Control>();
            FindControlsByType(root, type, result);
            return result;
        }

        /// <summary>
        /// Recurses into every child, matched or not, so controls nested inside a matching control
        /// are found too.
        /// </summary>
        private void FindControlsByType(Control root, Type type, List<Control> currentList)
        {
            if (root.HasControls())
            {
                foreach (Control child in root.Controls)
                {
                    if (child.GetType() == type)
                    {
                        currentList.Add(child);
                    }
                    FindControlsByType(child, type, currentList);
                }
            }
        }
        #endregion
        #endregion // Helper Functions
    }
}
