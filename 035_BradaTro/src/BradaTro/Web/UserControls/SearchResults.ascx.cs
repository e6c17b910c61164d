/*
 * Shows paged e-mail search results in a Telerik RadGrid with a sort-field combo and a sort-order
 * combo, and runs each search as an asynchronous page task. Search options, owner ids, extra
 * options and audit text live in view state behind properties with lazy field caches, so they
 * survive postbacks. DataBind, DataBindCurrent, the combo change handlers and the grid's page
 * event all lead to PerformSearch. PerformSearch narrows the database ids, clamps date and size
 * ranges to configured limits, sets paging and sort, binds a placeholder row and registers
 * BeginSearch, EndSearch and TimeoutSearch. EndSearch binds the hits and writes an audit entry,
 * and errors are passed to the Exception event. The Get* methods format each row's cells for the
 * grid template.
 */
using System;


using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml;
using System.Xml.Xsl;
using System.IO;
using Search.Query;
using Telerik.WebControls;
using BradaTro.Web;
using System.Drawing;
using LANDETRO.Common.Web.Localization;

namespace BradaTro.Web.UserControls
{
    public class SearchResults : System.Web.UI.UserControl
    {
        /// <summary>
        /// Trace category for every Trace.WriteLine in this control.
        /// </summary>
        private const string _cat = "searchresults";
        /// <summary>
        /// -1 means "not resolved yet"; the HitsPerPage getter fills it from the profile, or with
        /// 25, on first read.
        /// </summary>
        private int hitsPerPage = -1;

        protected System.Web.UI.WebControls.Label txtSortLabel;
        protected RadComboBox comboSortBy;
        protected RadComboBox comboOrder;
        protected RadGrid RadSearchGrid;
        protected StringsProvider StringsProvider1;

        #region Globals

        /// <summary>
        /// Upper bound for "msgsize" range ends, held as a long; OnInit replaces it with the
        /// MaxSearchMessageSize app setting when that is present.
        /// </summary>
        long MaxMessageSize = Int32.MaxValue;
        /// <summary>
        /// Limits for "sentdate" and "recvdate" ranges, compared as ticks in PerformSearch; the
        /// defaults leave ranges unclamped until OnInit reads MaxSearchDate and MinSearchDate.
        /// </summary>
        DateTime MaxMessageDate = DateTime.MaxValue;
        DateTime MinMessageDate = DateTime.MinValue;

        /// <summary>
        /// Field caches behind the view-state properties below; on a new request they are null
        /// until a getter reloads them from view state.
        /// </summary>
        private global::Search.Query.SearchOptions searchParams;
        private List<string> owners;
        private CSHelper _settings;
        private global::Search.Query.SearchOptions_ex searchExOptions;
        /// <summary>
        /// Compiled recipients transform for this instance, taken from or put into the application
        /// Cache by FormatXmlAddresses.
        /// </summary>
        private XslCompiledTransform recepientTrans;

        /// <summary>
        /// Reads the store settings of the CSHelper built in OnInit; before OnInit has run,
        /// _settings is null and this throws NullReferenceException.
        /// </summary>
        private BradaTro.CS.CSDatabases StoreSettings
        {
            get
            {
                return _settings.Store;
            }
        }

        #endregion

        
        /// <summary>
        /// Text the grid template shows when no rows are bound, taken from the localized string
        /// table.
        /// </summary>
        protected string GetNoRecordsText()
        {
            return StringsProvider1.GetString("/common_results.lblNoRecords");
        }

        #region Initialisation

        /// <summary>
        /// Builds the settings helper, reads the configured search limits and fills the sort combo
        /// before view state and posted values are applied.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            ((System.ComponentModel.ISupportInitialize)StringsProvider1).BeginInit();
            ((System.ComponentModel.ISupportInitialize)StringsProvider1).EndInit();

            base.OnInit(e);

            _settings = new CSHelper(this.Context);
            
            RadSearchGrid.MasterTableView.PagerStyle.PagerTextFormat = StringsProvider1.GetString(this.RadSearchGrid, "PagerFormat");
            
            // DateTime.Parse and Int64.Parse throw on malformed settings, which aborts
            // initialisation; the dates are parsed with the current culture.
            string strMaxDate = System.Configuration.ConfigurationManager.AppSettings["MaxSearchDate"];
            if (!String.IsNullOrEmpty(strMaxDate))
                this.MaxMessageDate = DateTime.Parse(strMaxDate);
            string strMinDate = System.Configuration.ConfigurationManager.AppSettings["MinSearchDate"];
            if (!String.IsNullOrEmpty(strMinDate))
                this.MinMessageDate = DateTime.Parse(strMinDate);
            string strMaxSize = System.Configuration.ConfigurationManager.AppSettings["MaxSearchMessageSize"];
            if (!String.IsNullOrEmpty(strMaxSize))
                this.MaxMessageSize = Int64.Parse(strMaxSize);

            comboOrder.OffsetX = 2;
            comboOrder.OffsetY = 2;
            comboSortBy.OffsetX = 2;
            comboSortBy.OffsetY = 2;


            // Items are rebuilt on every init. Their values ("sentdate", "Relevance", "subject",
            // "xmlsender", "xmlto", "msgsize") are what UpdateCombobox switches on and what
            // PerformSearch sends as the sort field.
            comboSortBy.Items.Clear();
            comboSortBy.Items.Add(new RadComboBoxItem(StringsProvider1.GetString(comboSortBy, "SentDate"), "sentdate"));
            comboSortBy.Items.Add(new RadComboBoxItem(StringsProvider1.GetString(comboSortBy, "Relevance"), "Relevance"));
            
            comboSortBy.Items.Add(new RadComboBoxItem(StringsProvider1.GetString(comboSortBy, "Subject"), "subject"));
            comboSortBy.Items.Add(new RadComboBoxItem(StringsProvider1.GetString(comboSortBy, "Sender"), "xmlsender"));
            comboSortBy.Items.Add(new RadComboBoxItem(StringsProvider1.GetString(comboSortBy, "Recipient"), "xmlto"));
            comboSortBy.Items.Add(new RadComboBoxItem(StringsProvider1.GetString(comboSortBy, "Size"), "msgsize"));
            
            // Index 1 selects Relevance here; DataBind2 without preserveSort later moves the
            // selection to index 0, "sentdate".
            comboSortBy.SelectedIndex = 1;

        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Reads the ResultsPP profile property only while the field is negative. Any exception
        /// from the profile, such as a missing property or a value that is not an int, is
        /// swallowed, and a value still below zero becomes 25. The setter stores any value, and a
        /// negative one makes the next read go back to the profile.
        /// </summary>
        public int HitsPerPage
        {
            get
            {
                if (hitsPerPage < 0)
                {
                    try
                    {
                        if (this.Context.Profile.GetPropertyValue("ResultsPP") != null)
                        {
                            hitsPerPage = (int)Context.Profile.GetPropertyValue("ResultsPP");
                        }
                    }
                    catch { }

                    if (hitsPerPage < 0) hitsPerPage = 25;
                }
                return hitsPerPage;
            }

            set
            {
                hitsPerPage = value;
            }
        }


        /// <summary>
        /// The setter writes both view state and the field, and the getter reloads from view state
        /// when the field is null. PerformSearch changes the returned object in place: its database
        /// ids, ranges, paging and sort.
        /// </summary>
        public global::Search.Query.SearchOptions SearchParams
        {
            get
            {
                if (searchParams == null)
                {
                    searchParams = (global::Search.Query.SearchOptions)this.ViewState["SearchParams"];
                }
                return searchParams;
            }
            set
            {
                this.ViewState["SearchParams"] = value;
                searchParams = value;
            }
        }

        /// <summary>
        /// An empty list is stored as null, so callers read null, not an empty list, when there are
        /// no owners. The value is passed to the search as the owner ids.
        /// </summary>
        public List<string> Owners
        {
            get
            {
                if (owners == null)
                {
                    owners = (List<string>)this.ViewState["Owners"];
                }
                return owners;
            }
            set
            {
                if (value != null && value.Count == 0)
                {
                    this.ViewState["Owners"] = null;
                    owners = null;
                }
                else
                {
                    this.ViewState["Owners"] = value;
                    owners = value;
                }
            }
        }

        /// <summary>
        /// Same view-state pattern as SearchParams; when this is null, BeginSearch uses default
        /// options without pass-through or limit.
        /// </summary>
        public global::Search.Query.SearchOptions_ex SearchExOptions
        {
            get
            {
                if (searchExOptions == null)
                {
                    searchExOptions = (global::Search.Query.SearchOptions_ex)this.ViewState["SearchExOptions"];
                }
                return searchExOptions;
            }

            set
            {
                this.ViewState["SearchExOptions"] = value;
                searchExOptions = value;
            }
        }


        /// <summary>
        /// The getter requests sorting unless the sort combo's value is exactly "SentDate". Setting
        /// false selects that value and records it in view state; setting true changes nothing.
        /// </summary>
        public bool Sort
        {
            get
            {
                return (comboSortBy.SelectedValue != "SentDate");
            }
            set
            {
                if (!value)
                {
                    comboSortBy.SelectedValue = "SentDate";
                    this.ViewState["comboSortBy"] = comboSortBy.SelectedValue;
                }
            }
        }

        /// <summary>
        /// A null or empty value keeps the current selection but still rebuilds the order combo,
        /// which resets the order to its first item.
        /// </summary>
        public string SortField
        {
            get
            {
                return comboSortBy.SelectedValue;
            }
            set
            {
                if (!String.IsNullOrEmpty(value))
                {
                    comboSortBy.SelectedValue = value;
                    this.ViewState["comboSortBy"] = comboSortBy.SelectedValue;
                }
                this.UpdateCombobox();
            }
        }

        /// <summary>
        /// True only when the order combo's value is "ASC". The setter records the new value in
        /// view state, so comboOrder_SelectedIndexChanged does not take it for a user change.
        /// </summary>
        public bool SortAscending
        {
            get
            {
                return (comboOrder.SelectedValue == "ASC");
            }
            set
            {
                if (value == true)
                {
                    this.comboOrder.SelectedValue = "ASC";
                }
                else
                {
                    this.comboOrder.SelectedValue = "DESC";
                }
                this.ViewState["comboOrder"] = comboOrder.SelectedValue;
            }
        }

        #endregion

        /// <summary>
        /// Raised by DisplayException for every reported error; with no subscribers, errors only
        /// reach the trace.
        /// </summary>
        public delegate void ExceptionHandler(object sender, System.Exception se);
        public event ExceptionHandler Exception;

        /// <summary>
        /// Signature of the anonymous search method built in BeginSearch and run through
        /// BeginInvoke and EndInvoke.
        /// </summary>
        protected delegate SearchEmailResults SearchDelegate(SearchOptions so, SearchOptions_ex sox, System.Collections.Generic.List<String> ownerids);


        #region Page events

        /// <summary>
        /// Name of a client-side function that Page_Load puts into the grid's OnRequestStart; null
        /// leaves the grid's own setting in place.
        /// </summary>
        private string requestStartFunction = null;
        public string RequestStartFunction
        {
            get
            {
                return requestStartFunction;
            }
            set
            {
                this.requestStartFunction = value;
            }
        }
        
        /// <summary>
        /// Name of a client-side function that Page_Load puts into the grid's OnRequestEnd; null
        /// leaves the grid's own setting in place.
        /// </summary>
        private string requestEndFunction = null;

        public string RequestEndFunction
        {
            get
            {
                return requestEndFunction;
            }
            set
            {
                this.requestEndFunction = value;
            }
        }



        /// <summary>
        /// When true, PerformSearch prepares the parameters but binds an empty grid and runs no
        /// search.
        /// </summary>
        private bool setResultEmpty = false;
        public bool SetResultEmpty
        {
            get { return setResultEmpty; }
            set { setResultEmpty = value; }
        }

        /// <summary>
        /// Text passed to the audit log in EndSearch; a value in view state replaces the field on
        /// every read.
        /// </summary>
        private string auditingInfo;
        public string AuditingInfo
        {
            get
            {
                if (this.ViewState["AuditingInfo"] != null)
                {
                    this.auditingInfo = this.ViewState["AuditingInfo"].ToString();
                }

                return this.auditingInfo;
            }
            set
            {
                this.ViewState["AuditingInfo"] = value;
                this.auditingInfo = value;
            }
        }


        /// <summary>
        /// Wires the client functions into the grid. For a postback whose __EVENTTARGET ends with a
        /// combo's ID, it calls that combo's handler with null arguments; the handler compares
        /// against view state, so an unchanged value starts no search.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            if (requestStartFunction != null)
                RadSearchGrid.ClientSettings.ClientEvents.OnRequestStart = requestStartFunction;

            if (requestEndFunction != null)
                RadSearchGrid.ClientSettings.ClientEvents.OnRequestEnd = requestEndFunction;

            string target = Request.Form["__EVENTTARGET"];
            if (!string.IsNullOrEmpty(target))
            {
                if (Request.Form["__EVENTTARGET"].EndsWith(comboSortBy.ID))
                    comboSortBy_SelectedIndexChanged(null, null);
                if (Request.Form["__EVENTTARGET"].EndsWith(comboOrder.ID))
                    comboOrder_SelectedIndexChanged(null, null);
            }
        }

        /// <summary>
        /// Returns the two combo boxes, for callers that need the controls that post back from this
        /// control.
        /// </summary>
        public Control[] GetPostbackControls()
        {
            return new Control[] { this.comboOrder, this.comboSortBy };
        }

        /// <summary>
        /// A plain DataBind always starts fresh, with the sort reset and the grid on page 0.
        /// </summary>
        public override void DataBind()
        {
            this.DataBind2(false);
        }

        /// <summary>
        /// With preserveSort false, the sort goes back to the first item ("sentdate") and the order
        /// to its first item (DESC, newest on top), and both are recorded in view state. In every
        /// case the grid moves to page 0 and a search starts.
        /// </summary>
        public void DataBind2(bool preserveSort)
        {
            if (!preserveSort)
            {
                comboSortBy.SelectedIndex = 0;
                this.ViewState["comboSortBy"] = comboSortBy.SelectedValue;
                this.UpdateCombobox();
            }
            RadSearchGrid.CurrentPageIndex = 0;
            this.PerformSearch(0);
        }

        /// <summary>
        /// Runs the search again for the page the grid is showing now.
        /// </summary>
        public void DataBindCurrent()
        {
            this.PerformSearch(this.RadSearchGrid.CurrentPageIndex);
        }

        #endregion

        /// <summary>
        /// Returns every configured database and sets activeDatabase to the one whose Guid matches
        /// the active database for the message type, compared case-insensitively. With no match,
        /// activeDatabase stays null. On an exception the error is reported and the method returns
        /// the array read so far, or an empty one.
        /// </summary>
        private BradaTro.CS.Database[] LoadDatabases(BradaTro.CS.MessageType mt, out BradaTro.CS.Database activeDatabase)
        {
            System.Diagnostics.Trace.WriteLine("Load databases", _cat);

            activeDatabase = null;
            BradaTro.CS.Database[] dbs = new BradaTro.CS.Database[0];

            try
            {
                dbs = StoreSettings.Databases;
                string activeDatabaseGuid = StoreSettings.GetActiveDatabase(mt);
                for(int q=0;q<dbs.Length;q++)
                {
                    if (activeDatabaseGuid.Equals(dbs[q].Guid, StringComparison.InvariantCultureIgnoreCase))
                    {
                        activeDatabase = dbs[q];
                        break;
                    }
                }

            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Error: LoadDatabases " + e, _cat);
                DisplayException(e);
            }

            System.Diagnostics.Trace.WriteLine("Load DB total:" + dbs.Length, _cat);
            return dbs;
        }

        /// <summary>
        /// Rebuilds the order items for the selected sort field. For example, "sentdate" gives
        /// Newest (DESC) then Oldest (ASC), while Relevance and unknown values give only DESC. The
        /// first item is selected and recorded, so the order handler sees no change.
        /// </summary>
        private void UpdateCombobox()
        {
            comboOrder.Items.Clear();

            switch (comboSortBy.SelectedValue)
            {
                case "Relevance":
                    comboOrder.Items.Add(new RadComboBoxItem(StringsProvider1.GetString(comboOrder, "MostRelevantOnTop"), "DESC"));
                    break;
                case "sentdate":
                    comboOrder.Items.Add(new RadComboBoxItem(StringsProvider1.GetString(comboOrder, "NewestOnTop"), "DESC"));
                    comboOrder.Items.Add(new RadComboBoxItem(StringsProvider1.GetString(comboOrder, "OldestOnTop"), "ASC"));
                    break;
                case "subject":
                case "xmlsender":
                case "xmlto":
                    comboOrder.Items.Add(new RadComboBoxItem(StringsProvider1.GetString(comboOrder, "AOnTop"), "ASC"));
                    comboOrder.Items.Add(new RadComboBoxItem(StringsProvider1.GetString(comboOrder, "ZOnTop"), "DESC"));
                    break;
                case "msgsize":
                    comboOrder.Items.Add(new RadComboBoxItem(StringsProvider1.GetString(comboOrder, "SmallestOnTop"), "ASC"));
                    comboOrder.Items.Add(new RadComboBoxItem(StringsProvider1.GetString(comboOrder, "LargestOnTop"), "DESC"));
                    break;
                default:
                    comboOrder.Items.Add(new RadComboBoxItem(StringsProvider1.GetString(comboOrder, "MostRelevantOnTop"), "DESC"));
                    break;
            }

            comboOrder.SelectedIndex = 0;
            this.ViewState["comboOrder"] = comboOrder.SelectedValue;
        }

        /// <summary>
        /// Rebuilds the order combo and searches from page 0 only when the value differs from the
        /// last recorded one, then records the current value.
        /// </summary>
        protected void comboSortBy_SelectedIndexChanged(object o, Telerik.WebControls.RadComboBoxSelectedIndexChangedEventArgs e)
        {
            if ((string)this.ViewState["comboSortBy"] != comboSortBy.SelectedValue)
            {
                UpdateCombobox();
                PerformSearch(0);
            }

            this.ViewState["comboSortBy"] = comboSortBy.SelectedValue;
        }

        /// <summary>
        /// Searches from page 0 only when the order differs from the last recorded value, then
        /// records it.
        /// </summary>
        protected void comboOrder_SelectedIndexChanged(object o, Telerik.WebControls.RadComboBoxSelectedIndexChangedEventArgs e)
        {
            if ((string)this.ViewState["comboOrder"] != comboOrder.SelectedValue)
            {
                PerformSearch(0);
            }
            this.ViewState["comboOrder"] = comboOrder.SelectedValue;
        }

        /// <summary>
        /// Prepares SearchParams for the given zero-based page and either binds an empty grid or
        /// registers the asynchronous search. The grid receives real hits only later, in EndSearch.
        /// </summary>
        private void PerformSearch(int pageIndex)
        {
            System.Diagnostics.Trace.WriteLine("Perform search, page:" + pageIndex, _cat);

            // A negative index is turned into page 0 for both the grid and the offset below.
            if (pageIndex < 0)
            {
                this.RadSearchGrid.CurrentPageIndex = 0;
                pageIndex = 0;
            }

            // Binding an empty array lets the grid show its no-records text.
            if (SearchParams == null)
            {
                System.Diagnostics.Trace.WriteLine("Search Parameters where null for page:" + pageIndex + ". No results displayed.", _cat);
                this.RadSearchGrid.DataSource = new SimpleMessage[] { };
                this.RadSearchGrid.DataBind();
                return;
            }

            // Test for all databases, hence fill the database array.
            if (SearchParams.DBIds != null && SearchParams.DBIds.Count == 1 && SearchParams.DBIds[0] == "*")
            {
                // The single "*" entry is replaced, in place, by the Guids of visible databases.
                // The ids are therefore explicit for the rest of this search and for later
                // postbacks. If no database is visible, the method returns without binding or
                // searching.
                System.Diagnostics.Trace.WriteLine("All databases search", _cat);
                SearchParams.DBIds.Clear();

                BradaTro.CS.Database activeDatabase = null;
                BradaTro.CS.Database[] dbs = LoadDatabases(BradaTro.CS.MessageType.Eml, out activeDatabase);
                foreach (BradaTro.CS.Database db in dbs)
                {
                    System.Diagnostics.Trace.WriteLine("DB ID:" + db.Guid.ToString() + ", Visible: " + db.Visible, _cat);
                    if (db.Visible) 
                        SearchParams.DBIds.Add(db.Guid);
                }

                if (SearchParams.DBIds.Count == 0)
                {
                    return;
                }
            }
            else
            {
                // Removes hidden databases from the requested ids by comparing their Guid strings;
                // ids of visible or unknown databases stay.
                System.Diagnostics.Trace.WriteLine("Specific databases search", _cat);
                BradaTro.CS.Database activeDatabase = null;
                BradaTro.CS.Database[] dbs = LoadDatabases(BradaTro.CS.MessageType.Eml, out activeDatabase);
                foreach (BradaTro.CS.Database db in dbs)
                {
                    if (!db.Visible)
                    {
                        System.Diagnostics.Trace.WriteLine(String.Format("Comparing DBs {0}", db.Guid.ToString()), _cat);
                        if (SearchParams.DBIds.Contains(db.Guid.ToString()))
                        {
                            System.Diagnostics.Trace.WriteLine(String.Format("Removed DB, found in params", db.Guid.ToString()), _cat);
                            SearchParams.DBIds.Remove(db.Guid.ToString());
                        }
                    }
                }
            }

            // Only narrows ranges: date ends above MaxMessageDate and starts below MinMessageDate
            // are pulled in, and size ranges get only an upper clamp. Other field names are left
            // unchanged.
            foreach (RangeFieldOpt opt in SearchParams.RangeFields)
            {
                switch (opt.fieldname)
                {
                    case "sentdate":
                    case "recvdate":
                        if (opt.end > this.MaxMessageDate.Ticks)
                        {
                            opt.end = this.MaxMessageDate.Ticks;
                        }
                        if (opt.start < this.MinMessageDate.Ticks)
                        {
                            opt.start = this.MinMessageDate.Ticks;
                        }
                        break;
                    case "msgsize":
                        if (opt.end > this.MaxMessageSize)
                        {
                            opt.end = this.MaxMessageSize;
                        }
                        break;
                }
            }

            SearchParams.HitsPerPage = HitsPerPage;
            // Offset of the first hit. For example, page index 2 with 25 hits per page gives
            // offset 50.
            SearchParams.HitOffset = pageIndex * HitsPerPage;

            // SortField and Ascending are set only when sorting; otherwise whatever values the
            // object already holds stay, with Sort false.
            if (Sort)
            {
                SearchParams.Sort = true;
                SearchParams.SortField = SortField;
                SearchParams.Ascending = SortAscending;
            }
            else
            {
                SearchParams.Sort = false;
            }

            System.Diagnostics.Trace.WriteLine("Sorting: " + SearchParams.Sort + " by: " + SearchParams.SortField + " asc:" + SearchParams.Ascending, _cat);
            if (SearchParams.SearchQuery != null
                && SearchParams.SearchQuery.Tags != null)
                System.Diagnostics.Trace.WriteLine("Tags: " + SearchParams.SearchQuery.Tags.Length, _cat);

            // The empty array replaces any rows, and the search task is not registered.
            if (SetResultEmpty == true)
            {
                System.Diagnostics.Trace.WriteLine("Function overriden SetResultEmpty = true hence do not search and set result to empty.", _cat);
                this.RadSearchGrid.DataSource = new SimpleMessage[] { };
                this.RadSearchGrid.DataBind();
                return;
            }
            else
            {
                // Bind a dummy recrord in order to make the result set visible.
                SimpleMessage dummyRecord = new SimpleMessage();
                // This placeholder is a SimpleMessage, so ItemDataBound also gives it a click
                // handler; EndSearch or TimeoutSearch replace it.
                dummyRecord.Subject = "holder";
                this.RadSearchGrid.DataSource = new SimpleMessage[] { dummyRecord };
                this.RadSearchGrid.DataBind();

                // BeginSearch starts the work, EndSearch binds the result and TimeoutSearch runs
                // if the page's async timeout passes first.
                PageAsyncTask task = new PageAsyncTask(BeginSearch, EndSearch, TimeoutSearch, null, true);
                this.Page.RegisterAsyncTask(task);
            }
        }

        /// <summary>
        /// Set in BeginSearch and read in EndSearch of the same request; EndInvoke must be called
        /// on the same delegate instance that began the call.
        /// </summary>
        SearchDelegate asyncSearch;
        AuditWrapper aw;

        IAsyncResult BeginSearch(object sender, EventArgs e, AsyncCallback cb, object state)
        {
            System.Diagnostics.Trace.WriteLine("Begin search", _cat);

            try
            {
                using (BradaTro.Ada.Security.AdaCallContext ctx = BradaTro.Ada.Security.AdaCallContext.Enter(false))
                {
                    // Captures the request's context and view state so EndSearch can write the
                    // audit entry later.
                    this.aw = new AuditWrapper(              //Passing session information
                    this.Context,
                    this.ViewState);


                    SearchQuery sq = new SearchQuery();
                    // Mono runs BeginInvoke of the proxy's method on a pool thread, outside this
                    // thread's call context, so the search is made in the signed-in user's context there.
                    BradaTro.Ada.Security.AdaPrincipal caller = System.Threading.Thread.CurrentPrincipal as BradaTro.Ada.Security.AdaPrincipal;
                    // caller was read on the request thread; when it is null, the search runs
                    // without an extra call context.
                    this.asyncSearch = delegate (SearchOptions so, SearchOptions_ex sox, List<string> ownerids)
                    {
                        if (caller == null)
                            return sq.Search(so, sox, ownerids);
                        using (new BradaTro.Ada.Security.AdaCallContext(caller, false))
                            return sq.Search(so, sox, ownerids);
                    };
                    global::Search.Query.SearchOptions_ex Sep;
                    if (SearchExOptions == null)
                    {
                        Sep = new global::Search.Query.SearchOptions_ex();
                        Sep.UsePassThrough = false;
                        Sep.UseLimit = false;
                    }
                    else
                    {
                        Sep = SearchExOptions;
                    }
                    // The delegate runs sq.Search on a thread-pool thread. Sep is never null,
                    // because a default without pass-through or limit is used when no options were
                    // set.
                    // Mono's page goes on (PreRenderComplete, view state, render) once the search's
                    // wait handle is set, which is before the callback has ended the task
                    // (EndSearch binds the grid on the pool thread): the page waits for the end too.
                    System.Threading.ManualResetEvent ended = new System.Threading.ManualResetEvent(false);
                    // The wrapper sets ended even when the page's callback throws, so the
                    // PreRenderComplete wait below cannot hang on a failed callback.
                    IAsyncResult result = asyncSearch.BeginInvoke(SearchParams, Sep, Owners, delegate (IAsyncResult r)
                    {
                        try { cb(r); }
                        finally { ended.Set(); }
                    }, state);
                    // The wait is bounded by the page's AsyncTimeout; after that, the page goes on
                    // even if the search has not ended.
                    this.Page.PreRenderComplete += delegate { ended.WaitOne(this.Page.AsyncTimeout); };
                    return result;
                }
            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.WriteLine("Error: begin Search: " + exc, _cat);
                DisplayException(exc);
                // An already completed result is returned after the exception has already been
                // reported to listeners, so the page ends the task.
                IAsyncResult failed = new FailedResult(state);
                // The callback is called at once with the failed result, and EndSearch returns
                // straight away for it.
                if (cb != null) cb(failed);
                return failed;
            }
            finally
            {
                System.Diagnostics.Trace.WriteLine("Begin search completed", _cat);
            }
        }

        //End Async Search
        void TimeoutSearch(IAsyncResult ar)
        {
            // Binding null removes the placeholder row before the timeout is reported.
            this.RadSearchGrid.DataSource = null;
            this.RadSearchGrid.DataBind();

            System.Diagnostics.Trace.WriteLine("Warning: Timeout search", _cat);
            DisplayException(new System.TimeoutException());
        }

        /// <summary>
        /// Ends the delegate call, audits the search and binds one page of hits, with the total
        /// count used for paging.
        /// </summary>
        void EndSearch(IAsyncResult ar)
        {
            // The error for a FailedResult was already reported in BeginSearch.
            if (ar is FailedResult) return;

            if (!this.Response.IsClientConnected)
            {
                // When the client has gone, the result is dropped without binding or auditing.
                this.Response.End();
                return;
            }
            //reload the culture incase asp prematurely ends the execution of this thread.
            LoaderModule.SetCultureFromBrowser(this.Context);
            // Mono calls this on the pool thread that ran the search, where HttpContext.Current is
            // not set: the strings (of an error message too) read it.
            HttpContext current = HttpContext.Current;
            // The previous value is restored in the finally block, whatever happens.
            HttpContext.Current = this.Context;
            try
            {
                System.Diagnostics.Trace.WriteLine("End search", _cat);

                if (ar == null)
                {
                    // A null result is only traced here; what follows runs as usual.
                    System.Diagnostics.Trace.WriteLine("AR is null", _cat);
                }
                SearchEmailResults res = null;
                // EndInvoke rethrows any exception raised by sq.Search, so search errors land in
                // the catch below.
                res = asyncSearch.EndInvoke(ar);

                System.Diagnostics.Trace.WriteLine("Search completed. Hits:" + res.Hits.Count + ", Total results: " + res.Hitcount, _cat);
                //end async

                if (aw != null)
                {
                    // The audit entry records the total hits, the one-based page, the sort field
                    // and the sort direction.
                    using (BradaTro.Ada.Security.AdaCallContext.Enter(false))
                    {
                        aw.EnsureContext();
                        aw.LogSearchAction(AuditingInfo, true, new Object[] { "total", res.Hitcount, "page", RadSearchGrid.CurrentPageIndex + 1, "sort", SortField, "asc", SortAscending });
                    }
                }

                RadSearchGrid.PageSize = this.HitsPerPage;
                // The grid pages over the full hit count although only one page of hits is bound.
                // For example, 130 hits at 25 per page gives 6 pages.
                RadSearchGrid.VirtualItemCount = (int)res.Hitcount;
                RadSearchGrid.DataSource = res.Hits;
                RadSearchGrid.DataBind();

            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Error: End Search: " + e, _cat);
                // Clears the rows, including the placeholder, before the error is reported.
                this.RadSearchGrid.DataSource = null;
                this.RadSearchGrid.DataBind();
                DisplayException(e);
            }
            finally
            {
                HttpContext.Current = current;
            }
        }

        protected void RadSearchGrid_PageIndexChanged(object source, Telerik.WebControls.GridPageChangedEventArgs e)
        {
            // Every page change runs a new search with the grid's new zero-based index.
            PerformSearch(e.NewPageIndex);
        }

        public void AttachClientScript(string script)
        {
            // The text is placed as it is inside a script element that is added to the grid's
            // controls.
            LiteralControl lit = new LiteralControl(string.Format("<script type='text/javascript'>{0}</script>", script));
            RadSearchGrid.Controls.Add(lit);
        }

        #region Page Events

        /// <summary>
        /// Passes the exception to Exception subscribers, if there are any.
        /// </summary>
        protected void DisplayException(Exception se)
        {
            if (Exception != null)
                Exception(this, se);
        }

        #endregion

        /// <summary>
        /// Gives each SimpleMessage row an onclick that highlights the row and opens mailview.aspx
        /// with the message and database ids. A "seqGuid" in view state is added to the link and
        /// must be a Guid, or the cast throws.
        /// </summary>
        protected void RadSearchGrid_ItemDataBound(object sender, Telerik.WebControls.GridItemEventArgs e)
        {
            if (e.Item.DataItem is SimpleMessage)
            {
                SimpleMessage msg = (SimpleMessage)e.Item.DataItem;
                string link;

                if (this.ViewState["seqGuid"] != null)
                {
                    link = string.Format("mailview.aspx?id={0}&connectionId={1}&seqGuid={2}", msg.BradatroId, msg.DatabaseId, (Guid)this.ViewState["seqGuid"]);
                }
                else
                {
                    link = string.Format("mailview.aspx?id={0}&connectionId={1}", msg.BradatroId, msg.DatabaseId);
                }

                e.Item.Attributes.Add("onclick", string.Format("this.style.backgroundColor='lightsteelblue'; openSearchWindow('{0}');", link));
            }
        }

        /// <summary>
        /// Returns "[empty]" for null or empty text and leaves strings shorter than l unchanged.
        /// Longer ones are cut to l characters plus "...": a 100-character subject with l = 100
        /// becomes 100 characters followed by "...".
        /// </summary>
        private string StringCut(string s, int l)
        {
            if (string.IsNullOrEmpty(s))
                return "[empty]";
            else
                if (s.Length < l)
                    return s;
                else
                {
                    string ret = s.Substring(0, l) + "...";
                    return ret;
                }
        }

        /// <summary>
        /// Returns "" for null. Any other object must be a SimpleMessage, or the cast throws; the
        /// cut subject is HTML-encoded.
        /// </summary>
        public string GetSubject(object s)
        {
            if (s == null)
                return "";
            SimpleMessage sm = (SimpleMessage)s;
            return HttpUtility.HtmlEncode(this.StringCut(sm.Subject, 100));
        }

        /// <summary>
        /// Returns "" for null, or the sender addresses rendered through FormatXmlAddresses.
        /// </summary>
        public string GetSender(object s)
        {
            if (s == null)
                return "";
            SimpleMessage sm = (SimpleMessage)s;
            return this.FormatXmlAddresses(sm.Sender);
        }

        /// <summary>
        /// Returns "" for null, or the recipient addresses rendered through FormatXmlAddresses.
        /// </summary>
        public string GetRecepients(object s)
        {
            if (s == null)
                return "";
            SimpleMessage sm = (SimpleMessage)s;
            return this.FormatXmlAddresses(sm.Recipients);
        }

        /// <summary>
        /// Turns the stored address string into an XML element and renders it with the XSLT found
        /// at the XSLRecepientsPath setting. The compiled transform stays in the application Cache
        /// with no expiry, so later requests reuse it. On any failure, the HTML-encoded source is
        /// returned instead.
        /// </summary>
        protected string FormatXmlAddresses(string source)
        {
            try
            {
                if (string.IsNullOrEmpty(source))
                    return "";

                XmlElement doc = global::Store.Dal.Elements.Email.EmailAddressCollection.FormatProperXml(source);

                if (recepientTrans == null)
                {
                    recepientTrans = Cache["recepients.xsl"] as XslCompiledTransform;
                    if (recepientTrans == null)
                    {
                        System.Diagnostics.Trace.WriteLine("Loading and compiling recepients transform", _cat);
                        recepientTrans = new XslCompiledTransform();
                        string xslPath = Request.MapPath(ConfigurationManager.AppSettings["XSLRecepientsPath"]);
                        recepientTrans.Load(xslPath);
                        System.Diagnostics.Trace.WriteLine("Loading ok", _cat);
                        Cache.Insert("recepients.xsl", recepientTrans, null, System.Web.Caching.Cache.NoAbsoluteExpiration, System.Web.Caching.Cache.NoSlidingExpiration, System.Web.Caching.CacheItemPriority.NotRemovable, null);
                    }
                }

                StringWriter writer = new StringWriter();
                XmlTextWriter xwriter = new XmlTextWriter(writer);

                recepientTrans.Transform(doc, xwriter);

                // The transform's output is returned as it is; only the failure path encodes.
                return writer.ToString();
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Cannot transform addresses: " + e.Message, _cat);
                return HttpUtility.HtmlEncode(source);
            }
        }

        public string GetMessageDate(object s)
        {
            if (s == null)
                return "";
            SimpleMessage sm = (SimpleMessage)s;
            // "g" is the culture's short date and time pattern; EndSearch sets the culture from
            // the browser before binding.
            return sm.SentDate.ToString("g");
        }

        /// <summary>
        /// Sizes above 999 × 1024 = 1,022,976 bytes are shown in MB with N formatting, sizes above
        /// 999 as rounded KB, and smaller ones in bytes. For example, 1,500 bytes gives 1.46, shown
        /// as "1 KB". Null or any other object gives "0 KB".
        /// </summary>
        public string GetMessageSize(object s)
        {
            if (s is SimpleMessage)
            {
                SimpleMessage sm = (SimpleMessage)s;
                int size = sm.Size;

                if (size > 999 * 1024)
                {
                    return String.Format("{0:N} MB", (double)size / 1024 / 1024);
                }
                else
                 if (size > 999)
                {
                    return String.Format("{0} KB", (int)Math.Round((double)size / 1024, MidpointRounding.AwayFromZero));
                }
                else
                {
                    return String.Format("{0} b", size);
                }
            }
            else
            {
                //Else just show the KB range.
                return "0 KB";
            }
        }

        public string GetMessageImage(object s)
        {
            // Both icon paths hang off the application path; null or a message without attachments
            // gets the plain envelope.
            string noattach = this.Request.ApplicationPath + "/Img/envelope.gif";
            string attach = this.Request.ApplicationPath + "/Img/envelope_attach.gif";

            if (s == null)
                return noattach;
            SimpleMessage sm = (SimpleMessage)s;
            if (sm.HasAttachments)
                return attach;
            else
                return noattach;

        }
    }
}
