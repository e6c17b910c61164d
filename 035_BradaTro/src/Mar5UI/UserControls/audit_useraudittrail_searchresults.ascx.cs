/*
 * Shows a paged, two-level grid of user audit actions, grouped either by date or by user, with
 * controls for sorting, filtering and printing. The chosen grouping, filter and sort are kept in
 * ViewState under fixed keys. On each bind, getAllUserActionByDateData turns those keys into
 * retrieval arguments for the master rows, and RadUserAuditTrailResultsGrid_DetailTableDataBind
 * does the same for each expanded row's detail table. Every handler that changes ViewState also
 * rebinds the grid and calls setupQueryString, which rebuilds the client script in strQuerystring.
 * A host switches the control to print view with setForPrintingView, which turns paging off and
 * fetches every row. Failures are written to the trace and reported to the host through the
 * Exception event. The define keeps the System.Diagnostics.Trace calls in this file compiled in.
 */
#define TRACE
using System;
using System.Collections.Generic;
using System.Text;

using System.Data;

using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using Telerik.WebControls;
using Store.Dal.Mar6Resources;
using Store.Dal.Mar6User;

namespace Mar5UI.UserControls
{
    public partial class audit_useraudittrail_searchresults : UserControl
    {
        #region Declarations

        /// <summary>
        /// Trace category passed with every Trace.WriteLine in the control, so all of its messages
        /// can be filtered together.
        /// </summary>
        private const string _cat = "auditUAT" ;
        private const string _subcat = "ASCX" ;

        /// <summary>
        /// Text of the first entry in the user filter combo. fillComboBox gives that entry an empty
        /// value, and the data code treats an empty user value as no user filter.
        /// </summary>
        private const string ALLUSERS = "All Users";
        private const string ALLCONFIGSECTIONS = "All Configuration Sections";
        #endregion

        #region Fields

        #region Public
        #region Events

        /// <summary>
        /// Signature of the Exception event, which carries a user-facing exception rather than the
        /// one that was caught.
        /// </summary>
        public delegate void ExceptionHandler(object sender, Exception se);
        /// <summary>
        /// Raised only by DisplayException(Exception). If no handler is attached, failures are
        /// traced and otherwise dropped.
        /// </summary>
        public event ExceptionHandler Exception;
        #endregion

        #region Properties
        /// <summary>
        /// Bound to comboSortBy. The selected index is stored as ViewState["sortingchosen"], where
        /// 0 means date, 1 user and 2 action, so reordering these entries changes which sort column
        /// each choice maps to.
        /// </summary>
        private string[] orderItemsList = new string[] { "Date / Time", "User", "Action" };
        /// <summary>
        /// Direction wording for comboOrder when sorting by date. Index 0 maps to DateNewestFirst
        /// and 1 to DateOldestFirst.
        /// </summary>
        private string[] oldLateOrderItemList = new string[] { "Latest on top", "Oldest on top" };
        /// <summary>
        /// Direction wording for comboOrder when sorting by user or action. Index 0 maps to the
        /// A-to-Z column and 1 to the Z-to-A column.
        /// </summary>
        private string[] AZOrderItemList = new string[] { "A on top", "Z on top" };
        private string[] bigSmallOrderItemList = new string[] { "Biggest on top", "Smallest on top" };
        /// <summary>
        /// Bound to comboFilterList. The selected index becomes ViewState["filterchosen"]: 0
        /// filters by date, 1 by user and 2 by action.
        /// </summary>
        private string[] filterItemList = new string[] { "Date / Time", "User", "Action" };
        /// <summary>
        /// Bound to comboFilterDateList. The index becomes ViewState["filterdaterange"]: 0 means no
        /// date limit, 1 the chosen day, 2 before it and 3 after it.
        /// </summary>
        private string[] filterDateItemList = new string[] { "ANY", "IS EXACTLY", "IS BEFORE", "IS AFTER" };
        /// <summary>
        /// Client script text built by setupQueryString: a call that opens either the print view or
        /// the print warning page. It starts empty and is rebuilt after each load, grouping change
        /// or applied filter.
        /// </summary>
        public string strQuerystring = "";

        /// <summary>
        /// Only stores and returns _vm. Page_Load calls AddAjaxControl on it outside print view, so
        /// it must be set before Page_Load in that case. If it is null, the outer catch of
        /// Page_Load reports a load error.
        /// </summary>
        public BradaTro.Web.ViewMaster vm
        {
            get { return _vm; }
            set { _vm = value; }
        }

        /// <summary>
        /// Name of a client function. Page_Load assigns it as the request-start handler of both the
        /// grid and the filtering Ajax panel when it is not null, so the host must set it before
        /// Page_Load.
        /// </summary>
        public string RequestStartFunction
        {
            get { return requestStartFunction; }
            set { requestStartFunction = value; }
        }

        /// <summary>
        /// Name of a client function. Page_Load assigns it to the grid's OnRequestEnd and to the
        /// panel's OnResponseEnd when it is not null.
        /// </summary>
        public string RequestEndFunction
        {
            get { return requestEndFunction; }
            set { requestEndFunction = value; }
        }
        /// <summary>
        /// Cache behind intNumberOfItemsPerPage. A value of -1 means the profile has not been read
        /// yet in this request.
        /// </summary>
        private int NumberOfItemsPerPage = -1;


        /// <summary>
        /// Reads the profile property "ResultsPP" once and caches it. If the property is absent, is
        /// not an int, throws, or holds a negative number, the value falls back to 25. For example,
        /// a profile value of 50 gives 50 for every later read in the request, and a missing
        /// property gives 25. A stored 0 is kept as it is.
        /// </summary>
        private int intNumberOfItemsPerPage
        {
            get
            {
                if (NumberOfItemsPerPage < 0)
                {
                    try
                    {
                        // The null check comes before the cast because unboxing null to int
                        // throws. A value of another type throws on the cast and is swallowed by
                        // the empty catch.
                        if (Context.Profile.GetPropertyValue("ResultsPP") != null)
                        {
                            NumberOfItemsPerPage = (int)Context.Profile.GetPropertyValue("ResultsPP");
                        }
                    }
                    catch { /* Use default */ }
                    if (NumberOfItemsPerPage < 0) { NumberOfItemsPerPage = 25; }
                }
                return NumberOfItemsPerPage;
            }
            set { NumberOfItemsPerPage = value; }
        }

        /// <summary>
        /// Backing value for intNumberOfItemsPerPageDetail. The getter overwrites it on every read.
        /// </summary>
        private int NumberOfItemsPerPageDetail = -1;


        /// <summary>
        /// The getter always copies the master page size, so detail tables page by the same number
        /// of rows as the master table, and a value assigned through the setter lasts only until
        /// the next read.
        /// </summary>
        private int intNumberOfItemsPerPageDetail
        {
            get
            {
                NumberOfItemsPerPageDetail = intNumberOfItemsPerPage;
                return NumberOfItemsPerPageDetail;
            }
            set { NumberOfItemsPerPageDetail = value; }
        }

        #endregion

        #region Variables

        CSHelper _settings;
        /// <summary>
        /// False unless setForPrintingView has been called. It stops Ajax registration, combo
        /// loading and row click popups, and it makes the data methods fetch all rows instead of
        /// one page.
        /// </summary>
        private bool blnPrintView = false;
        private BradaTro.Web.ViewMaster _vm;
        private string requestStartFunction;
        private string requestEndFunction;

        #endregion
        #endregion

        #endregion

        #region Methods

        #region Public
        #region Event Methods
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
        }

        /// <summary>
        /// Runs on every request, postbacks included. It wires the host's client hooks and, outside
        /// print view, registers the Ajax controls and rebuilds the print script. Any failure
        /// inside ends in the outer catch, which reports a generic load error rather than letting
        /// the exception reach the page.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                #region Estabilsh RequestStart and RequestEnd Funcitons

                // The hooks are set again from the properties on each request, so the host has to
                // assign RequestStartFunction and RequestEndFunction every time, not just on the
                // first load.
                try
                {
                    if (requestStartFunction != null)
                    {
                        this.RadUserAuditTrailResultsGrid.ClientSettings.ClientEvents.OnRequestStart = requestStartFunction;
                        this.RadAjaxPanelFiltering.ClientEvents.OnRequestStart = requestStartFunction;
                    }
                    if (requestEndFunction != null)
                    {
                        this.RadUserAuditTrailResultsGrid.ClientSettings.ClientEvents.OnRequestEnd = requestEndFunction;
                        this.RadAjaxPanelFiltering.ClientEvents.OnResponseEnd = requestEndFunction;
                    }
                }
                catch (Exception ex) { string strpg_load_start_req_func = "Warning: An exception occured from User Page Load, attaching scripts to master file [ASCX]: " + ex.Message;       System.Diagnostics.Trace.WriteLine(strpg_load_start_req_func, _cat);   throw ex; }

                #endregion

                // Print view hides the menus and may have no Ajax host, so registration and script
                // building are skipped there.
                if (!blnPrintView)
                {
                    #region Attach to Ajax
                    try
                    {
                        // Each grouping, sorting and filtering control is passed to AddAjaxControl
                        // on the host-supplied object.
                        this.vm.AddAjaxControl(imgGrpByDate);
                        this.vm.AddAjaxControl(imgGrpByUser);
                        this.vm.AddAjaxControl(btnApplySortingFiltering);

                        this.vm.AddAjaxControl(comboFilterConfigSection);
                        this.vm.AddAjaxControl(comboFilterDateList);
                        this.vm.AddAjaxControl(comboFilterList);
                        this.vm.AddAjaxControl(comboFilterUser);
                        this.vm.AddAjaxControl(comboOrder);
                        this.vm.AddAjaxControl(comboSortBy);

                        // OnInit runs before view state is restored, so on a postback only this
                        // call sees the restored filter and grouping values when it rebuilds
                        // strQuerystring.
                        try { this.setupQueryString(); }
                        catch (Exception ex) { string strpg_setup_qrystr = "Warning: An exception occured from User Audit Trail Control, while creating querystring [ASCX]: " + ex.Message; System.Diagnostics.Trace.WriteLine(strpg_setup_qrystr, _cat); throw ex; }
                    }
                    catch (Exception ex) { string strpg_att_all_ajax = "Warning: An exception occured from Page Load, attaching controls to Ajax [ASCX]: " + ex.Message; System.Diagnostics.Trace.WriteLine(strpg_att_all_ajax, _cat); throw ex; }
                    #endregion

                    System.Diagnostics.Trace.WriteLine("Info: Pageload, Data loaded to printview [ASCX]", _cat);
                }
            }
            catch (Exception ex) 
            { 
                // The detailed message goes only to the trace. The host receives a fixed text
                // through DisplayException.
                string str_PgLoad = "Warning: An exception occured from Page Load: " + ex.Message; System.Diagnostics.Trace.WriteLine(str_PgLoad, _cat);
                DisplayException(new Exception("An error occurred while loading the page"));
            } 
        }

        
        /// <summary>
        /// Runs before view state is loaded. On the first request outside print view, it fills the
        /// sorting and filtering combos, builds the initial print script and sets the date picker.
        /// Any failure is traced and reported as a generic initialization error.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            try
            {
                base.OnInit(e);
                _settings = new CSHelper(Context);

                #region Populate sorting and filtering

                // Postbacks skip this block, so the combos are not refilled and the date picker is
                // not reset on later requests.
                if (!Page.IsPostBack && !blnPrintView)
                {
                    #region Load sorting and filtering

                    // Sorting is loaded before filtering. Both methods report their own failures
                    // and disable the menus, so this catch only sees exceptions they do not handle
                    // themselves.
                    try { this.LoadComboSortInformation(); this.LoadComboFilterInformation(); }
                    catch (Exception ex)
                    { 
                        string str_PgInitLdSortAndFilt = "Warning: An exception occured from User Audit Trail Control, while loading filtering and sorting combo boxes: " + ex.Message;
                        System.Diagnostics.Trace.WriteLine(str_PgInitLdSortAndFilt, _cat);  
                        throw ex; 
                    }

                    #endregion

                    #region Setup Querystring

                    // ViewState is empty here, so setupQueryString sets groupby to "date" and
                    // produces
                    // openPrintPreviewPopupWindow('auditing_printpreview_warning.aspx?prntPg=7&groupby=date');.
                    // The groupby default it writes is also what later code relies on.
                    try { this.setupQueryString(); }
                    catch (Exception ex)
                    { 
                        string str_PgInitQueryStr = "Warning: An exception occured from User Audit Trail Control, while creating querystring: " + ex.Message;
                        System.Diagnostics.Trace.WriteLine(str_PgInitQueryStr, _cat);  
                        throw ex; 
                    }

                    #endregion

                    // Gives the date filter a starting value of the current local time, so Apply
                    // stores a date even if the user never opens the picker.
                    this.txtDate.SelectedDate = DateTime.Now;

                }

                #endregion
            }

            catch (Exception se)
            {
                string strPgInit = "Warning: An exception occured from User Audit Trail Control init: " + se.Message ;
                System.Diagnostics.Trace.WriteLine(strPgInit, _cat);
                DisplayException(new Exception("An error occurred while initializing the page"));  
            }
        }

        #region Button Clicks and SelectedIndexChanged

        #region Querystring

        /// <summary>
        /// Builds strQuerystring from the grouping, filter and sort in ViewState and wraps it in a
        /// client call. When a filter is actually active, the call opens the print view directly;
        /// otherwise it goes through the warning page. If ViewState["filterdate"] is set, every
        /// other filter and sort key must be set too, as btnApplySortingFiltering_Click and
        /// setForPrintingView do, or ToString on a null entry throws and is rethrown.
        /// </summary>
        private void setupQueryString()
        {
            try
            {
                if (ViewState["filterdate"] != null)
                {
                    // The trailing ampersand lets the groupby pair be appended in either branch.
                    strQuerystring = "filterdateD={0}&filterdateM={1}&filterdateY={2}&filterchosen={3}&filterdaterange={4}&filteruser={5}&filteraction={6}&sortingchosen={7}&sortingorder={8}&";
                    // The day, month and year are sent as separate numbers. The user and action
                    // values are URL-encoded because they are free text. The combo indexes go out
                    // as they are.
                    strQuerystring = string.Format(strQuerystring, ((DateTime)ViewState["filterdate"]).Day, ((DateTime)ViewState["filterdate"]).Month, ((DateTime)ViewState["filterdate"]).Year, ViewState["filterchosen"].ToString(), ViewState["filterdaterange"].ToString(), HttpUtility.UrlEncode(ViewState["filteruser"].ToString()), HttpUtility.UrlEncode(ViewState["filteraction"].ToString()), ViewState["sortingchosen"].ToString(), ViewState["sortingorder"].ToString());
                    // Defaulting groupby to "date" in ViewState is a side effect:
                    // getMainHeaderTitle and the GetUserDate methods call
                    // ViewState["groupby"].ToString() without a null check.
                    if (ViewState["groupby"] == null) { ViewState["groupby"] = "date"; }
                    strQuerystring += string.Format("groupby={0}", ViewState["groupby"].ToString());
                }
                else
                {
                    // Without a stored date only the grouping is sent, for example "groupby=user".
                    if (ViewState["groupby"] == null) { ViewState["groupby"] = "date"; }
                    strQuerystring = string.Format("groupby={0}", ViewState["groupby"].ToString());
                }

                // The int casts below need the filter indexes to be stored as boxed ints, which is
                // how both writers store them.
                if (ViewState["filterchosen"] != null)
                {
                    // A filter counts as active for a date filter with a range other than ANY, a
                    // user filter with a non-empty user, or an action filter whose value is not
                    // "None". For example, filterchosen 1 with an empty user goes to the warning
                    // page, filterchosen 0 with range 2 opens the print view directly, and an
                    // action filter on "All" also opens it directly because "All" is not "None".
                    if ((((int)ViewState["filterchosen"] == 0) && ((int)ViewState["filterdaterange"]) > 0) || (((int)ViewState["filterchosen"] == 1) && (ViewState["filteruser"].ToString() != string.Empty)) || ((((int)ViewState["filterchosen"] == 2) && ViewState["filteraction"].ToString() != string.Empty) && ((int)ViewState["filterchosen"] == 2) && (ViewState["filteraction"].ToString().CompareTo("None"))!=0))
                    {
                        // The result has the form
                        // window.open('auditing_useraudittrailprintview.aspx?filterdateD=...&groupby=date',
                        // '_blank', ...). The whole parameter string becomes the print view's
                        // query.
                        strQuerystring = string.Format("window.open('{0}', '_blank', 'toolbar=no, menubar=yes, status=yes, scrollbars=yes, resizable=yes')", "auditing_useraudittrailprintview.aspx?" + strQuerystring);
                    }
                    else
                    {
                        // The warning page receives prntPg=7 followed by the same parameters, so
                        // it can pass them on unchanged.
                        strQuerystring = string.Format("openPrintPreviewPopupWindow('auditing_printpreview_warning.aspx?prntPg=7&{0}');", strQuerystring);
                    }

                }
                else
                {
                    strQuerystring = string.Format("openPrintPreviewPopupWindow('auditing_printpreview_warning.aspx?prntPg=7&{0}');", strQuerystring);
                }
            }
            catch (Exception ex)
            {
                string strqrystr = "Warning: An exception occured while, applying sorting and filtering event, generating querystring: " + ex.Message;
                System.Diagnostics.Trace.WriteLine(strqrystr, _cat);  
                throw ex;
            }
        }


        #endregion

        /// <summary>
        /// Shows the placeholder that holds the date picker for the date filter condition.
        /// </summary>
        protected void btnFilterdateimg_Click(object sender, ImageClickEventArgs e)
        {
            try { plhDateCondition.Visible = true; }
            catch (Exception ex)
            {
                DisplayException(ex, "An error occured while loading menu information", "An error occured while loading the filterDate btnFilterdateimg_Click()", false);
            }
        }


        /// <summary>
        /// Applies the chosen filter and sort in three steps whose order matters. The selections
        /// are saved to ViewState, the grid is refetched from the first page, and then the print
        /// script is rebuilt. The fetch and the script both read the values the first step writes.
        /// An error at any step stops the later steps and is reported with one generic message.
        /// </summary>
        protected void btnApplySortingFiltering_Click(object sender, EventArgs e)
        {
            try
            {
                #region Setup ViewState for sorting and filtering

                try
                {
                    // All seven keys are written together, which meets setupQueryString's
                    // requirement that they are all present once filterdate is. The indexes are
                    // stored as ints and read back elsewhere with casts or int.Parse.
                    this.ViewState["filterchosen"] = this.comboFilterList.SelectedIndex;
                    this.ViewState["filterdaterange"] = this.comboFilterDateList.SelectedIndex;
                    this.ViewState["filteruser"] = this.comboFilterUser.SelectedValue;
                    // The date is stored whichever filter is chosen, so it reaches the print
                    // script even when the filter is by user or action.
                    this.ViewState["filterdate"] = this.txtDate.SelectedDate;
                    this.ViewState["filteraction"] = this.comboFilterConfigSection.SelectedValue;
                    this.ViewState["sortingchosen"] = this.comboSortBy.SelectedIndex;
                    this.ViewState["sortingorder"] = this.comboOrder.SelectedIndex;
                }
                catch (Exception ex)
                {
                    string strSortVswS = "Warning: An exception occured while from UAT Control, applying sorting and filtering event, saving values to viewstate: " + ex.Message;
                    System.Diagnostics.Trace.WriteLine(strSortVswS, _cat);
                    throw ex;
                }

                #endregion

                #region Populate Data
                try
                {
                    // Page 0 is set on the grid and also passed to the fetch, so the pager
                    // position and the rows shown stay in step after the filter changes.
                    RadUserAuditTrailResultsGrid.MasterTableView.CurrentPageIndex = 0;
                    this.PopulateImportData(0);
                }
                catch (Exception ex)
                {
                    string strSortVswP = "Warning: An exception occured while from UAT Control, applying sorting and filtering event, populating data: " + ex.Message;
                    System.Diagnostics.Trace.WriteLine(strSortVswP, _cat);  
                    throw ex;
                }

                #endregion

                #region Querystring
                try
                {
                    this.setupQueryString();
                }
                catch (Exception ex)
                {
                    string strSortVswQ = "Warning: An exception occured while getting data from UAT Control, applying sorting and filtering event, generating querystring: " + ex.Message;
                    System.Diagnostics.Trace.WriteLine(strSortVswQ, _cat);  
                    throw ex;
                }

                #endregion

            }
            catch (Exception ex)
            {
                string strSortVsw = "Warning: An exception occured while getting data from User Audit Trail Control, applying sorting and filtering event: " + ex.Message;
                System.Diagnostics.Trace.WriteLine(strSortVsw, _cat);  
                DisplayException(new Exception("An error occurred while applying sorting and filtering conditions")); 
            }
        }


        /// <summary>
        /// Switches to date grouping. The first column of the first detail table is shown, the sort
        /// is reset to newest first, the order combo is rebound with date wording, and then page 0
        /// is refetched and the print script rebuilt. Filter values already in ViewState are kept.
        /// </summary>
        protected void imgGrpByDate_Click(object sender, ImageClickEventArgs e)
        {
            try
            {
                ViewState["groupby"] = "date";
                RadUserAuditTrailResultsGrid.MasterTableView.DetailTables[0].Columns[0].Visible = true;

                // ViewState and the combos are reset together, so a later Apply reads the same
                // sort that is on screen.
                ViewState["sortingchosen"] = 0;
                ViewState["sortingorder"] = 0;

                this.comboSortBy.SelectedIndex = 0;
                comboOrder.DataSource = oldLateOrderItemList;
                comboOrder.DataBind();
                this.comboOrder.SelectedIndex = 0;

                // Passing false keeps the menus enabled even when the new grouping returns no
                // rows.
                this.dataBindUserAuditTrailDataGrid(false);
                this.setupQueryString();
            }
            catch (Exception ex)
            {
                string strgby_date = "Warning: An exception occured while getting data from User Audit Trail Control, Group by date button event: " + ex.Message;
                System.Diagnostics.Trace.WriteLine(strgby_date, _cat);  
                DisplayException(new Exception("An error occurred while grouping by date")); 
            }
        }


        /// <summary>
        /// Switches to user grouping. The first detail column is hidden, the sort is reset to user
        /// A to Z with A/Z wording in the order combo, and the grid and print script are rebuilt.
        /// The stored filters are kept.
        /// </summary>
        protected void imgGrpByUser_Click(object sender, ImageClickEventArgs e)
        {
            try
            {
                ViewState["groupby"] = "user";
                RadUserAuditTrailResultsGrid.MasterTableView.DetailTables[0].Columns[0].Visible = false;

                // Index 1 of orderItemsList is the user sort, so with sortingorder 0 the data code
                // picks UserDisplayNameAtoZ.
                ViewState["sortingchosen"] = 1;
                ViewState["sortingorder"] = 0;

                this.comboSortBy.SelectedIndex = 1;
                comboOrder.DataSource = AZOrderItemList;
                comboOrder.DataBind();
                this.comboOrder.SelectedIndex = 0;

                this.dataBindUserAuditTrailDataGrid(false);
                this.setupQueryString();
            }
            catch (Exception ex)
            {
                string strgby_user = "Warning: An exception occured while getting data from User Audit Trail Control, Group by user button event: " + ex.Message;
                System.Diagnostics.Trace.WriteLine(strgby_user, _cat);  
                DisplayException(new Exception("An error occurred while grouping by users")); 
            }
        }


        /// <summary>
        /// Changes only the wording of the direction combo to match the chosen sort column.
        /// ViewState is not touched until Apply is clicked.
        /// </summary>
        protected void comboSortBy_SelectedIndexChanged(object o, RadComboBoxSelectedIndexChangedEventArgs e)
        {
            try
            {
                // Both user (1) and action (2) use the A/Z wording. Any other index leaves the
                // previous data source in place.
                switch (comboSortBy.SelectedIndex)
                {
                    case 0:
                        comboOrder.DataSource = oldLateOrderItemList; break;
                    case 1:
                        comboOrder.DataSource = AZOrderItemList; break;
                    case 2:
                        comboOrder.DataSource = AZOrderItemList; break;
                }

                // A bind failure is traced here and replaced with a generic exception, which the
                // outer catch reports without disabling the menus.
                try { comboOrder.DataBind(); }
                catch (Exception ex)
                {
                    string strcombosort_cb = "Warning: An exception occured while loading sorting infomation. An error occured for comboSortBy_SelectedIndexChanged() while comboOrder.DataBind() [ASCX]: " + ex.Message;
                    System.Diagnostics.Trace.WriteLine(strcombosort_cb, _cat);    
                    throw new Exception("An error occurred while while comboOrder.DataBind()");
                }
            }
            catch (Exception ex)
            {
                DisplayException(ex, "An error occurred while loading sorting infomation", "An error occured for comboSortBy_SelectedIndexChanged()", false);
            }
        }


        /// <summary>
        /// Shows only the input that matches the chosen filter type and hides the others. For a
        /// date filter, the date picker appears only when the range is not ANY.
        /// </summary>
        protected void comboFilterList_SelectedIndexChanged(object o, RadComboBoxSelectedIndexChangedEventArgs e)
        {
            try
            {
                switch (comboFilterList.SelectedIndex)
                {
                    case 0:
                        comboFilterDateList.Visible = true;
                        comboFilterUser.Visible = false;
                        plhDateCondition.Visible = false;
                        comboFilterConfigSection.Visible = false;

                        // The visibility of the date picker follows the range already selected, so
                        // switching back to a date filter restores the earlier state.
                        if (comboFilterDateList.SelectedIndex == 0)
                        {
                            plhDateCondition.Visible = false;
                        }
                        else
                        {
                            plhDateCondition.Visible = true;
                        }

                        break;
                    case 1:
                        comboFilterDateList.Visible = false;
                        comboFilterUser.Visible = true;
                        plhDateCondition.Visible = false;
                        comboFilterConfigSection.Visible = false;

                        break;
                    case 2:
                        comboFilterDateList.Visible = false;
                        comboFilterUser.Visible = false;
                        plhDateCondition.Visible = false;
                        comboFilterConfigSection.Visible = true;

                        break;
                }
            }
            catch(Exception ex)
            {
                DisplayException(ex, "An error occurred while loading filtering infomation", "An error occured while loading the filtering data comboFilterList_SelectedIndexChanged()", false);
            }
        }


        /// <summary>
        /// Index 0 is ANY, which needs no date, so the picker is hidden. Every other range needs a
        /// day and shows it.
        /// </summary>
        protected void comboFilterDateList_SelectedIndexChanged(object o, RadComboBoxSelectedIndexChangedEventArgs e)
        {
            try
            {
                if (comboFilterDateList.SelectedIndex == 0)
                {
                    plhDateCondition.Visible = false;
                }
                else
                {
                    plhDateCondition.Visible = true;
                }
            }
            catch(Exception ex)
            {
                DisplayException(ex, "An error occurred while setting the filtering information", "Exception while setting phlDateCondition visibility for comboFilterDateList.SelectedIndex:" + comboFilterDateList.SelectedIndex + " comboFilterDateList_SelectedIndexChanged()", false);
            }
        }
#endregion
        #region Grid Events

        /// <summary>
        /// Only master paging is handled here, by refetching that page of groups. Detail tables
        /// page through RadUserAuditTrailResultsGrid_DetailTableDataBind instead.
        /// </summary>
        protected void RadUserAuditTrailResultsGrid_PageIndexChanged(object source, GridPageChangedEventArgs e)
        {
            try
            {
                if (e.Item.OwnerTableView == RadUserAuditTrailResultsGrid.MasterTableView)
                {
                    PopulateImportData(e.NewPageIndex);
                }
            }
            catch (Exception ex)
            {
                DisplayException(ex, "An error occurred while retreiving data for the new page", "Exception while changing page index to:" + e.NewPageIndex + " RadUserAuditTrailResultsGrid_PageIndexChanged()", false);
            }
        }


        /// <summary>
        /// Adds a "View page [box] Go" input to every pager item as it is created, after the
        /// built-in pager content. The fixed IDs txtPageInput and butGotoPage let ItemCommand find
        /// the box through FindControl on the pager item.
        /// </summary>
        protected void RadUserAuditTrailResultsGrid_ItemCreated(object sender, GridItemEventArgs e)
        {
            try
            {
                if (e.Item is GridPagerItem)
                {

                    GridPagerItem pager = e.Item as GridPagerItem;

                    // add the input controls to navigate to specific page
                    pager.PagerContentCell.Controls.Add(new LiteralControl("<span style='width:10px; height:18px;'></span>\n"));
                    // A spacer span with a left border separates the built-in pager from the added
                    // input.
                    pager.PagerContentCell.Controls.Add(new LiteralControl("<span style='width:10px; height:18px;border-left:1px solid #aaaaaa;'></span>\n"));
                    Label lbl = new Label();
                    lbl.ID = "txtPageLabel";
                    lbl.Text = "View page";
                    pager.PagerContentCell.Controls.Add(lbl);
                    pager.PagerContentCell.Controls.Add(new LiteralControl("\n"));

                    TextBox input = new TextBox();
                    input.ID = "txtPageInput";
                    input.CssClass = "editbox";
                    input.Width = Unit.Pixel(30);
                    // These handlers read and write a page-level client variable named
                    // ElementInFocus, so the hover style is not removed from the element that has
                    // focus.
                    input.Attributes["onfocus"] = "ElementInFocus=this; this.className='editbox editbox_focus'";
                    input.Attributes["onblur"] = "ElementInFocus=null; this.className='editbox'";
                    input.Attributes["onmouseover"] = "this.className='editbox editbox_focus'";
                    input.Attributes["onmouseout"] = "if (ElementInFocus != this) {this.className='editbox';}";
                    input.Style["text-align"] = "right";
                    pager.PagerContentCell.Controls.Add(input);
                    pager.PagerContentCell.Controls.Add(new LiteralControl("\n"));

                    Button button = new Button();
                    button.ID = "butGotoPage";
                    button.Text = "Go";
                    button.CssClass = "button";
                    button.Height = Unit.Pixel(20);
                    button.Attributes["onfocus"] = "ElementInFocus=this; this.className='button button_highlight'";
                    button.Attributes["onblur"] = "ElementInFocus=null; this.className='button'";
                    button.Attributes["onmouseover"] = "this.className='button button_highlight'";
                    button.Attributes["onmouseout"] = "if (ElementInFocus != this) {this.className='button';}";
                    // The Go button raises a grid item command named PageCustom, which ItemCommand
                    // handles.
                    button.UseSubmitBehavior = true;
                    button.CommandName = "PageCustom";

                    pager.PagerContentCell.Controls.Add(button);
                }
            }
            catch (Exception ex)
            {
                DisplayException(ex, "An error occurred while attaching data to grid", "Exception while RadUserAuditTrailResultsGrid_ItemCreated()", false);
            }
        }


        /// <summary>
        /// Handles two commands. ExpandCollapse restyles the row that was clicked, and PageCustom
        /// jumps to the page typed into the pager box.
        /// </summary>
        protected void RadUserAuditTrailResultsGrid_ItemCommand(object sender, GridCommandEventArgs e)
        {
            try
            {
                if (e.CommandName == "ExpandCollapse")
                {
                    string expandColor = "font-weight:bold; color:#0000ff;";
                    string collapseColor = "";
                    // A row that is not yet expanded gets the bold blue style, and an expanded row
                    // has it cleared.
                    if (!e.Item.Expanded)
                    {
                        e.Item.Attributes["style"] = expandColor;
                    }
                    else
                    {
                        e.Item.Attributes["style"] = collapseColor;
                    }
                }
                // The number typed in is 1-based and is accepted only from 1 to the table's
                // PageCount. For example, "3" with 5 pages sets page index 2. The inputs "0", "9"
                // and "abc" are ignored without any message.
                if (e.CommandName == "PageCustom")
                {
                    TextBox txtPageInput = e.Item.FindControl("txtPageInput") as TextBox;
                    int pageIndex;
                    if (txtPageInput != null
                        && int.TryParse(txtPageInput.Text, out pageIndex)
                        && pageIndex >= 1
                        && pageIndex <= e.Item.OwnerTableView.PageCount)
                    {
                        e.Item.OwnerTableView.CurrentPageIndex = pageIndex - 1;

                        // The master table uses custom paging, so it needs an explicit fetch for
                        // the new page. Detail tables only need Rebind, which runs
                        // DetailTableDataBind again.
                        if (e.Item.OwnerTableView == RadUserAuditTrailResultsGrid.MasterTableView)
                        {
                            PopulateImportData(pageIndex - 1);
                        }
                        else
                        {
                            e.Item.OwnerTableView.Rebind();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DisplayException(ex, "An error occurred while attaching data to grid", "Exception while RadUserAuditTrailResultsGrid_ItemCommand()", false);
            }
        }


        /// <summary>
        /// Runs for every bound item. A master row is bound either to a KeyValuePair&lt;Guid,
        /// string&gt; (user grouping) or to a DateTime (date grouping), and the whole row is made
        /// clickable to expand it. A detail row is bound to a DataRowView, and its click opens a
        /// popup URL that carries the action's identifying values.
        /// </summary>
        protected void RadRetentionResultsGrid_ItemDataBound(object sender, GridItemEventArgs e)
        {
            try
            {
                #region Variables

                // Client script that clicks the row's own expand button, so a click anywhere on
                // the master row toggles it.
                string strMasterJS = "document.getElementById('{0}').click()";

                #endregion

                #region MasterTableView MasterItem binding, When bound to MasterTableView grid rows

                if (e.Item.DataItem is KeyValuePair<Guid, string> || e.Item.DataItem is DateTime)
                {
                    // Searches the row's control tree for image buttons and uses only the first
                    // one whose command is ExpandCollapse.
                    var expButtons = FindControlsByType(e.Item, typeof(GridImageButton));
                    foreach (GridImageButton btnExp in expButtons)
                    {
                        if (btnExp.CommandName == "ExpandCollapse")
                        {
                            e.Item.Attributes["onclick"] = string.Format(strMasterJS, btnExp.ClientID);
                            break;
                        }
                    }
                    System.Diagnostics.Trace.WriteLine("Info: User Audit Trail datagrid bound set onclick for expand and collapse for master items", _cat);
                }

                #endregion

                #region DataGrid SettingUp PopUp URL - When bound to DataTableView grid rows
                else if (e.Item.DataItem is System.Data.DataRowView) // when bound to grid rows
                {
                    string userActionId = "";
                    string query = "";
                    string qryString = "";
                    string strDisplayName = "";
                    string strUname= "";
            
                    string strDate = "";
                    string strUserGuid = "";
                    string action = "";
                    string split;

                    #region Populating ids


                    // Date grouping binds UserDateActionsRow. Here strDate receives the formatted
                    // user name, and a null display name or user name is passed through as null so
                    // that FormatUserName applies its null rules.
                    if (((System.Data.DataRowView)e.Item.DataItem).Row is Store.Audit.UserActionsDataSet.UserDateActionsRow)
                    {
                        Store.Audit.UserActionsDataSet.UserDateActionsRow row = ((System.Data.DataRowView)e.Item.DataItem).Row as Store.Audit.UserActionsDataSet.UserDateActionsRow;
                        userActionId = row.UserActionId.ToString();
                        action = row.Action;

                        if (row.IsUserDisplayNameNull()) { strDisplayName = null; }
                        else { strDisplayName = row.UserDisplayName; }

                        if (row.IsUserNameNull()) { strUname = null; }
                        else { strUname = row.UserName; }
                        strDate = FormatUserName(strDisplayName, strUname);

                        strUserGuid = row.UserGuid;

                        split = ((Label)e.Item.OwnerTableView.ParentItem.FindControl("lblUserDateSplit")).Text;
                    }
                    else if (((System.Data.DataRowView)e.Item.DataItem).Row is Store.Audit.UserActionsDataSet.UserActionsRow)
                    {
                        // User grouping binds UserActionsRow. In this case strDate comes from the
                        // parent row's lblUserDate label, and the user value comes from the row's
                        // CallerId.
                        Store.Audit.UserActionsDataSet.UserActionsRow row = ((System.Data.DataRowView)e.Item.DataItem).Row as Store.Audit.UserActionsDataSet.UserActionsRow;
                        userActionId = row.UserActionId.ToString();
                        action = row.Action;
                        strDate = ((Label)e.Item.OwnerTableView.ParentItem.FindControl("lblUserDate")).Text;

                        strUserGuid = row.CallerId;
                    }

                    #endregion

                    // Setup PopUp URL

                    qryString = "uname={0}|actionid={1}|actionname={2}|userguid={3}";
                    // Each value is Base64-encoded on its own before being joined with "|" and
                    // "=". This keeps separators inside values from being read as field
                    // boundaries, and then the whole string is Base64-encoded again into a single
                    // opaque query value.
                    qryString = string.Format(qryString, toBase64(strDate), toBase64(userActionId), toBase64(action), toBase64(strUserGuid));
                    qryString = toBase64(qryString);

                    string fileName = "auditing_useraudittrailview.aspx?";

                    query = fileName + qryString;

                    string strPxy = "openWindow('{0}')";

                    // Print view leaves detail rows without a click handler, so no popup opens
                    // from a printed grid.
                    if(blnPrintView==false)
                        e.Item.Attributes["onclick"] = string.Format(strPxy,query);

                    System.Diagnostics.Trace.WriteLine("Info: Set popup on click url for action: " + userActionId, _cat); 
                }

                #endregion
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while getting data from User Audit Trail Control, RadRetentionResultsGrid_ItemDataBound event: " + ex.Message, _cat);  
                DisplayException(new Exception("An error occurred while binding data to results grid")); 
            }
        }


        /// <summary>
        /// Encodes the UTF-16 little-endian bytes of the string as Base64. For example, "A" gives
        /// the bytes 41 00, which encode as "QQA=". The input must not be null, since value.Length
        /// is read first.
        /// </summary>
        private string toBase64(string value)
        {
            byte[] binVal = new byte[value.Length];
            binVal = System.Text.Encoding.Unicode.GetBytes(value);
            return Convert.ToBase64String(binVal);
        }


        /// <summary>
        /// Fills one expanded detail table. It rebuilds the same filter and sort as the master
        /// fetch, then narrows the query to the parent row's group: one user's actions in user
        /// grouping, or one day in date grouping. The table gets one page of rows, or every row in
        /// print view. Errors are traced and reported with a fixed message.
        /// </summary>
        protected void RadUserAuditTrailResultsGrid_DetailTableDataBind(object source, GridDetailTableDataBindEventArgs e)
        {
            try
            {
                #region Variables

                string split;
                
                int total;
                Store.Audit.UserActionsDataSet data=null;
                DateTime? filterStartDate = null;
                DateTime? filterEndDate = null;
                Guid filterUser = Guid.Empty;
                Store.Audit.AuditAction filterAction = Store.Audit.AuditAction.All;
                Store.Audit.SortColumn sortchosen = Store.Audit.SortColumn.DateNewestFirst;
                // Starts as the configured page size and is replaced by the detail page size or,
                // in print view, by the total row count. It decides the PageSize set at the end.
                int intNumberOfItemsPerPageMaster = intNumberOfItemsPerPage;
                #endregion

                #region Get Data for detail tables

                #region Filtering and sorting
                if (ViewState["filterchosen"] != null)
                {
                    #region Filtering

                    try
                    {
                        // Each case reads only the ViewState keys its own filter needs. A parse
                        // failure is traced and rethrown, so the outer catch reports it.
                        switch (int.Parse(ViewState["filterchosen"].ToString()))
                        {
                            case 0:
                                // Dates
                                if ((this.ViewState["filterdaterange"] != null) && (this.ViewState["filterdate"] != null))
                                {
                                    int filterdateRange = int.Parse(this.ViewState["filterdaterange"].ToString());
                                    DateTime filterdate = (DateTime)this.ViewState["filterdate"];

                                    // The date window depends on the grouping. For a chosen day D
                                    // with range 1 (IS EXACTLY), user grouping asks for D to D
                                    // plus one day, while date grouping passes D as both start and
                                    // end. Range 2 (IS BEFORE) ends at D in user grouping and at D
                                    // minus one day in date grouping, and starts at a fixed early
                                    // date in both. Range 3 (IS AFTER) runs from D plus one day to
                                    // now.
                                    if ((this.ViewState["groupby"].ToString() == "user"))
                                    {
                                        switch (filterdateRange)
                                        {
                                            case 0: filterStartDate = null; filterEndDate = null; break;
                                            case 1: filterStartDate = filterdate; filterEndDate = filterdate.AddDays(+1.0); break;
                                            case 2: filterStartDate = new DateTime(1950, 1, 1); filterEndDate = filterdate; break;
                                            case 3: filterStartDate = filterdate.AddDays(+1.0); filterEndDate = DateTime.Now; break;
                                        }
                                    }
                                    else
                                    {
                                        switch (filterdateRange)
                                        {
                                            case 0: filterStartDate = null; filterEndDate = null; break;
                                            case 1: filterStartDate = filterdate; filterEndDate = filterdate; break;
                                            case 2: filterStartDate = new DateTime(1950, 1, 1); filterEndDate = filterdate.AddDays(-1.0); break;
                                            case 3: filterStartDate = filterdate.AddDays(+1.0); filterEndDate = DateTime.Now; break;
                                        }
                                    }

                                }
                                break;
                            case 1:
                                // User
                                if ((this.ViewState["filteruser"] != null) && (this.ViewState["filteruser"].ToString() != string.Empty))
                                {
                                    // Text that is not a valid Guid makes this constructor throw,
                                    // which reaches the rethrow below.
                                    filterUser = new Guid(this.ViewState["filteruser"].ToString());
                                }
                                break;
                            case 2:
                                // Config Section
                                if (this.ViewState["filteraction"] != null)
                                {
                                    // Parsing ignores case, so "all" and "All" both give
                                    // AuditAction.All. A name that is not in the enum throws.
                                    filterAction = (Store.Audit.AuditAction)Enum.Parse(typeof(Store.Audit.AuditAction), this.ViewState["filteraction"].ToString(), true);
                                }
                                break;
                        }

                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine("Warning: User Audit Trail datagridinding, failed while setting filtering", _cat);  
                        throw ex;
                    }
                    #endregion
                }
                System.Diagnostics.Trace.WriteLine("Info: Set up filtering setup for user audit trail", _cat);  
                if (ViewState["sortingchosen"] != null)
                {
                    #region Sorting

                    try
                    {
                        // Whenever sortingchosen is set, sortingorder must be set too. The pair
                        // picks one of six sort columns; for example (1, 1) gives
                        // UserDisplayNameZtoA. A sort code outside 0 to 2 keeps DateNewestFirst.
                        int sortingchosencode = int.Parse(ViewState["sortingchosen"].ToString());
                        int sortingordercode = int.Parse(ViewState["sortingorder"].ToString());

                        switch (sortingchosencode)
                        {
                            case 0:
                                if (sortingordercode == 0)
                                {
                                    sortchosen = Store.Audit.SortColumn.DateNewestFirst;
                                }
                                else
                                {
                                    sortchosen = Store.Audit.SortColumn.DateOldestFirst;
                                } 
                                break;
                            case 1:
                                if (sortingordercode == 0)
                                {
                                    sortchosen = Store.Audit.SortColumn.UserDisplayNameAtoZ;
                                }
                                else
                                {
                                    sortchosen = Store.Audit.SortColumn.UserDisplayNameZtoA;
                                } 
                                break;
                            case 2:
                                if (sortingordercode == 0)
                                {
                                    sortchosen = Store.Audit.SortColumn.ActionAtoZ;
                                }
                                else
                                {
                                    sortchosen = Store.Audit.SortColumn.ActionZtoA;
                                }
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine("Warning: User Audit Trail datagridinding, failed while setting sorting", _cat);  
                        throw ex;
                    }

                    #endregion
                }
                System.Diagnostics.Trace.WriteLine("Info: Set up sorting setup for user audit trail", _cat);  

                #endregion

                // ViewState["groupby"] must already be set, which setupQueryString or
                // getAllUserActionByDateData does on earlier calls.
                if (this.ViewState["groupby"].ToString() == "user")
                {
                    // In user grouping, the parent row's lblUserDateSplit text is parsed as a
                    // Guid, and that Guid replaces any user filter chosen by the user.
                    split = ((Label)e.DetailTableView.ParentItem.FindControl("lblUserDateSplit")).Text;
                    filterUser = new Guid(split);

                    // Every retrieval in this control runs inside the disposable scope from
                    // AdaCallContext.Enter(true), which is disposed when the block ends.
                    using (BradaTro.Ada.Security.AdaCallContext.Enter(true))
                    {
                        BradaTro.Store.AuditDataRetrieval ar = BradaTro.Store.AuditDataRetrieval.CreateInstance();

                        if (blnPrintView == false)
                        {
                            // The start row is 1-based, calculated as page index × page size + 1.
                            // For example, detail page index 2 with 25 rows per page starts at row
                            // 51 and asks for 25 rows.
                            data = ar.GetUserActions(filterUser, filterAction, filterStartDate, filterEndDate, sortchosen, e.DetailTableView.CurrentPageIndex * intNumberOfItemsPerPageDetail + 1, intNumberOfItemsPerPageDetail, out total);
                            intNumberOfItemsPerPageMaster = intNumberOfItemsPerPageDetail;

                            System.Diagnostics.Trace.WriteLine("Info: Retereived data for Users Grouping in printview", _cat); 
                        }
                        else
                        {
                            // get the total quantity user data
                            data = ar.GetUserActions(filterUser, filterAction, filterStartDate, filterEndDate, sortchosen, 1, 0, out total);
                            // set the total quantity user data as the intNumberOfItemsPerPage value 
                            intNumberOfItemsPerPageMaster = total;
                            // get the total no of logs for that user. With this we will prepare the relevent datasets for grids in the printvew
                            data = ar.GetUserActions(filterUser, filterAction, filterStartDate, filterEndDate, sortchosen, e.DetailTableView.CurrentPageIndex * intNumberOfItemsPerPageDetail + 1, intNumberOfItemsPerPageMaster, out total);
                            System.Diagnostics.Trace.WriteLine("Info: Retereived data for Users Grouping NON printview", _cat); 
                        }
                    }
                }
                else
                {
                    // split the date for comparison
                    split = ((Label)e.DetailTableView.ParentItem.FindControl("lblUserDateSplit")).Text;
                    // The label holds "year;month;day" without zero padding, as
                    // GetUserDateValueSplit writes it. The parsed day becomes a window from that
                    // midnight to the next one.
                    string[] buf = split.Split(new char[] { ';' });
                    int year = int.Parse(buf[0]);
                    int month = int.Parse(buf[1]);
                    int day = int.Parse(buf[2]);
                    DateTime auditDateTime = new DateTime(year, month, day);
                    filterStartDate = auditDateTime;
                    filterEndDate = auditDateTime.AddDays(+1.0);

                    data = null;

                    using (BradaTro.Ada.Security.AdaCallContext.Enter(true))
                    {
                        BradaTro.Store.AuditDataRetrieval ar = BradaTro.Store.AuditDataRetrieval.CreateInstance();
                        
                        if (blnPrintView == false)
                        {
                            data = ar.GetUserDateActions(filterUser, filterAction, filterStartDate, filterEndDate, sortchosen, e.DetailTableView.CurrentPageIndex * intNumberOfItemsPerPageDetail + 1, intNumberOfItemsPerPageDetail, out total);
                            intNumberOfItemsPerPageMaster = intNumberOfItemsPerPageDetail;
                            System.Diagnostics.Trace.WriteLine("Info: Retereived data for Date Grouping in printview", _cat); 
                        }
                        else
                        {
                            // get the total quantity user data
                            data = ar.GetUserDateActions(filterUser, filterAction, filterStartDate, filterEndDate, sortchosen, 1, 0, out total);
                            // set the total quantity user data as the intNumberOfItemsPerPage value 
                            intNumberOfItemsPerPageMaster = total;
                            // get the total no of logs for that date. With this we will prepare the relevent datasets for grids in the printvew
                            data = ar.GetUserDateActions(filterUser, filterAction, filterStartDate, filterEndDate, sortchosen, e.DetailTableView.CurrentPageIndex * intNumberOfItemsPerPageDetail + 1, intNumberOfItemsPerPageMaster, out total);
                            System.Diagnostics.Trace.WriteLine("Info: Retereived data for Date Grouping NON printview", _cat); 
                        }
                    }

                }

                // The table to bind is picked by grouping name: "UserActions" for user grouping
                // and "UserDateActions" for date grouping.
                e.DetailTableView.DataSource = data.Tables[(this.ViewState["groupby"].ToString() == "user") ? "UserActions" : "UserDateActions"];
                // A zero page size is never assigned. In print view with no matching rows, the
                // table keeps its existing page size.
                if (intNumberOfItemsPerPageMaster != 0) e.DetailTableView.PageSize = intNumberOfItemsPerPageMaster;
                // The virtual count tells the grid how many rows exist in total, so the pager can
                // count pages even though only one page was fetched.
                e.DetailTableView.VirtualItemCount = total;
                #endregion
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while getting data from User Audit Trail Control, RadUserAuditTrailResultsGrid_DetailTableDataBind event: " + ex.Message, _cat);  
                DisplayException(new Exception("An error occurred while binding detail data to results grid")); 
            }
        }


        #region Private methods for RadUserAuditTrailResultsGrid_ItemDataBound function
        /// <summary>
        /// Collects every descendant of root whose runtime type is exactly the given type;
        /// subclasses do not match. The search is depth-first, with a parent listed before its
        /// children. If an exception escapes, this overload returns null instead of a list.
        /// </summary>
        private List<Control> FindControlsByType(Control root, Type type)
        {
            try
            {
                var result = new List<Control>();
                FindControlsByType(root, type, result);
                return result;
            }
            catch(Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception was found in FindControlsByType(Control root, Type type) [ASCX]: " + e.Message, _cat);  
                return null;
            }
        }
        /// <summary>
        /// Recurses into each child after checking it. An exception while walking a subtree is
        /// traced, and the items already added to currentList are kept.
        /// </summary>
        private void FindControlsByType(Control root, Type type, List<Control> currentList)
        {
            try
            {
                if (root.HasControls())
                {
                    foreach (Control control in root.Controls)
                    {
                        if (control.GetType() == type)
                        {
                            currentList.Add(control);
                        }
                        FindControlsByType(control, type, currentList);
                    }
                }
                System.Diagnostics.Trace.WriteLine("Info: Find control by type [ASCX]", _cat);  
            }
            catch(Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception was found in FindControlsByType(Control root, Type type, List<Control> currentList) [ASCX]: " + e.Message, _cat);  
            }
        }

        #endregion

        /// <summary>
        /// Builds the user label from a display name and a user name, where blank means empty or
        /// only whitespace. With both present the result is display name followed by the user name
        /// in parentheses, with no space, for example ("Disp","acct") gives "Disp(acct)". A blank
        /// user name gives the display name alone. A null display name gives the user name, or
        /// "N/A" when the user name is also null or blank. A blank display name gives the user
        /// name, or null when the user name is null or blank.
        /// </summary>
        private string FormatUserName(string strDisplayName, string strUname)
        {
            if (strDisplayName == null)
            {
                if(strUname==null)
                {
                    System.Diagnostics.Trace.WriteLine("Warning: In FormatUserName() Display name and user name set to null", _cat);  
                    return "N/A";
                }
                else if(strUname.Trim() == "")
                {
                    System.Diagnostics.Trace.WriteLine("Warning: In FormatUserName() Display name set to null and user name set to empty string", _cat);  
                    return "N/A";
                }
                return strUname;
            }
            else if (strDisplayName.Trim() == "")
            {
                if (strUname == null)
                {
                    System.Diagnostics.Trace.WriteLine("Warning: In FormatUserName() Display name set to empty string and user name set to null", _cat);  
                    return null;
                }
                else if (strUname.Trim() == "")
                {
                    System.Diagnostics.Trace.WriteLine("Warning: In FormatUserName() Display name set to empty string and user name set to empty string", _cat);  
                    return null;
                }
                return strUname;
            }
            else
            {
                if(strUname == null) { return strDisplayName; }
                else if(strUname.Trim() == "")
                {
                    return strDisplayName;
                }
                else
                {
                    return string.Format("{0}({1})", strDisplayName, strUname);
                }
            }
        }
        #endregion

        #endregion
        #region Functions

        #region Sorting, Filtering and Datagrid

        /// <summary>
        /// Wraps the text in a script element and adds it as a child control of the grid, so it
        /// renders with the grid. The script text is inserted as it is. A failure is only traced.
        /// </summary>
        public void AttachClientScript(string script)
        {
            try
            {
                LiteralControl that = new LiteralControl(string.Format("<script type='text/javascript'>{0}</script>", script));
                this.RadUserAuditTrailResultsGrid.Controls.Add(that);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception was found in AttachClientScript() [ASCX]: " + ex.Message, _cat);  
            }
        }

        /// <summary>
        /// Returns header text for the two swappable header labels. lblUserOrDate reads "User" in
        /// user grouping and "Date" otherwise, and lblUser_DateTime reads "Date / Time" or "User".
        /// Any other label name returns an empty string, and so does a missing groupby, through the
        /// catch.
        /// </summary>
        public string getMainHeaderTitle(string labelName)
        {
            try
            {
                if (this.ViewState["groupby"].ToString() == "user")
                {
                    if (labelName == "lblUserOrDate") { return "User"; }
                    else if (labelName == "lblUser_DateTime") { return "Date / Time"; }
                }
                else
                {
                    if (labelName == "lblUserOrDate") { return "Date"; }
                    else if (labelName == "lblUser_DateTime") { return "User"; }
                }
                return "";
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception was found in getMainHeaderTitle() [ASCX]: " + ex.Message, _cat);  
                return string.Empty;
            }
        }

        /// <summary>
        /// Binds the first page of master rows for the current ViewState. An empty result becomes
        /// an empty array so the grid still renders, and when disableMenu is true it also disables
        /// the menus. In print view every row is then expanded so their detail tables appear.
        /// </summary>
        public void dataBindUserAuditTrailDataGrid(bool disableMenu)
        {
            try
            {
                int total;
                // Page 0 is always requested here. PopulateImportData is the path for other pages.
                object data = this.getAllUserActionByDateData(out total, 0);

                if (data == null)
                {
                    data = new Store.Audit.DLPData[0];
                    if (disableMenu)
                    {
                        this.disableMenus();
                    }

                }

                RadUserAuditTrailResultsGrid.DataSource = data;
                // With custom paging, DataSource holds only the current page, so PageSize and
                // VirtualItemCount are what let the pager show the right number of pages.
                RadUserAuditTrailResultsGrid.PageSize = intNumberOfItemsPerPage;
                RadUserAuditTrailResultsGrid.VirtualItemCount = total;
                RadUserAuditTrailResultsGrid.DataBind();

                if (blnPrintView == true)
                {
                    ExpandAll();
                }
            }
            catch (Exception ex)
            {
                DisplayException(ex, "An error occurred while loading and binding data", "An error occurred in dataBindUserAuditTrailDataGrid()", true);
            }
        }

        /// <summary>
        /// Replaces the animated sort and print placeholders with their static images and disables
        /// both grouping buttons. It is used when there is no data or when loading fails with
        /// disableMenu set.
        /// </summary>
        private void disableMenus()
        {
            try
            {
                imgStaticSortFilter.Visible = true;
                phAnimatedSortFilter.Visible = false;
                imgStaticPrint.Visible = true;
                phAnimatedPrint.Visible = false;

                imgGrpByUser.Enabled = false;
                imgGrpByDate.Enabled = false;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An error occurred while disableMenus()[ASCX]: " + ex.Message, _cat);  
            }
        }

        /// <summary>
        /// Walks the item controls under the master table's first child control and expands only
        /// data items. This is done after DataBind so the items exist.
        /// </summary>
        private void ExpandAll()
        {
            try
            {
                foreach (GridItem item in RadUserAuditTrailResultsGrid.MasterTableView.Controls[0].Controls)
                {
                    if (item is GridDataItem)
                    {
                        item.Expanded = true;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception was found in ExpandAll() [ASCX]: " + ex.Message, _cat);  
            }

        }

        /// <summary>
        /// Switches the control to print view. It hides the menus and scripts, turns paging off,
        /// and writes all eight ViewState keys from the arguments. It has to run before the grid is
        /// bound, and before Page_Load if Ajax registration is to be skipped. Any groupby value
        /// other than "user" is handled as date grouping.
        /// </summary>
        public void setForPrintingView(int filterChosen, int filterDateRange, string filteraction, string filterUser, DateTime filterDate, int sortingChosen, int sortingOrder, string groupby)
        {
            try
            {
                this.phFilterSortingMenu.Visible = false;
                this.phScripts.Visible = false;
                blnPrintView = true;
                this.RadUserAuditTrailResultsGrid.AllowCustomPaging = false;
                this.RadUserAuditTrailResultsGrid.AllowPaging = false;


                this.ViewState["filterchosen"] = filterChosen;
                this.ViewState["filterdaterange"] = filterDateRange;
                // The user is stored as text and the indexes as ints, which matches what
                // btnApplySortingFiltering_Click stores, so the same parsing code serves both
                // paths.
                this.ViewState["filteruser"] = filterUser;
                this.ViewState["filterdate"] = filterDate;
                this.ViewState["filteraction"] = filteraction;
                this.ViewState["sortingchosen"] = sortingChosen;
                this.ViewState["sortingorder"] = sortingOrder;
                this.ViewState["groupby"] = groupby;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception was found in setForPrintingView() [ASCX]: " + ex.Message, _cat);  
            }
        }

        /// <summary>
        /// Label text for a master row. In user grouping the item is a KeyValuePair&lt;Guid,
        /// string&gt;, whose ToString has the form "[key, value]". The part after the first comma,
        /// minus the closing bracket, is HTML-encoded, so "[g, Disp(acct)]" gives " Disp(acct)"
        /// with the leading space kept. In date grouping the item is a DateTime, formatted as a
        /// two-digit day, the full month name and a four-digit year.
        /// </summary>
        public string GetUserDateValue(Object s)
        {
            try
            {
                if (ViewState["groupby"].ToString() == "user")
                {

                    string str = s.ToString().Split(new char[] { ',' })[1].Substring(0, s.ToString().Split(new char[] { ',' })[1].Length - 1);
                    if (str == null)
                    { return ""; }
                    else
                    { return HttpUtility.HtmlEncode(str); }
                }
                else
                {
                    DateTime date;
                    date = (DateTime)s;
                    return date.ToString("dd MMMM yyyy");
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while GetUserDateValue() [ASCX]: " + ex.Message, _cat);  
                return string.Empty;
            }
        }

        /// <summary>
        /// Key text for a master row's lblUserDateSplit label, in the form DetailTableDataBind
        /// parses. In user grouping, "[key, value]" is cut at the first comma and the opening
        /// bracket is dropped, which leaves the Guid text. In date grouping the result is
        /// year;month;day without padding.
        /// </summary>
        public string GetUserDateValueSplit(Object s)
        {
            try
            {
                if (ViewState["groupby"].ToString() == "user")
                {
                    string str = s.ToString().Split(new char[] { ',' })[0].Substring(1);
                    if (str == null)
                    { return ""; }
                    else
                    { return HttpUtility.HtmlEncode(str); }
                }
                else
                {
                    DateTime date;
                    date = (DateTime)s;
                    return date.Year.ToString() + ";" + date.Month.ToString() + ";" + date.Day.ToString();
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while GetUserDateValueSplit() [ASCX]: " + ex.Message, _cat);  
                return string.Empty;
            }
        }

        /// <summary>
        /// Second column of a detail row. User grouping shows the full audit timestamp with a
        /// 24-hour time, and date grouping shows the HTML-encoded user label. Database nulls reach
        /// FormatUserName as empty strings through ToString, so its blank rules apply rather than
        /// its null rules.
        /// </summary>
        public string GetUser_DateValue(Object s)
        {
            try
            {
                DataRowView row = (DataRowView)s;
                if (row == null)
                { return ""; }
                if (this.ViewState["groupby"].ToString() == "user")
                {
                    return DateTime.Parse(row["AuditDate"].ToString()).ToString("dd MMMM yyyy HH:mm:ss");
                }
                else
                {
                    return HttpUtility.HtmlEncode(FormatUserName(row["UserDisplayName"].ToString(), row["UserName"].ToString()));
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while GetUser_DateValue() [ASCX]: " + ex.Message, _cat);  
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns only the time of the row's AuditDate on a 24-hour clock. A null row returns an
        /// empty string, and a parse failure is traced and also returns an empty string.
        /// </summary>
        public string GetTimeValue(Object s)
        {
            try
            {
                DataRowView row = (DataRowView)s;
                if (row == null)
                { return ""; }
                return DateTime.Parse(row["AuditDate"].ToString()).ToString("HH:mm:ss");
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while GetTimeValue() [ASCX]: " + ex.Message, _cat);  
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the row's Action column as text, or an empty string for a null row or on
        /// failure.
        /// </summary>
        public string GetAction(Object s)
        {
            try
            {
                DataRowView row = (DataRowView)s;
                if (row == null)
                { return ""; }
                return row["Action"].ToString();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while GetAction() [ASCX]: " + ex.Message, _cat);  
                return string.Empty;
            }
        }

        /// <summary>
        /// Binds the sort column list and the date-wording direction list, which match the default
        /// sort of newest date first. It then fills the user filter from the retrieval layer, with
        /// the All Users entry first.
        /// </summary>
        private void LoadComboSortInformation()
        {
            try
            {

                comboSortBy.DataSource = this.orderItemsList;
                comboSortBy.DataBind();

                comboOrder.DataSource = oldLateOrderItemList;
                comboOrder.DataBind();

                Dictionary<string, string> userDetails;

                // getAllFilters returns null on failure, and fillComboBox then leaves only the All
                // Users entry.
                this.getAllFilters(out userDetails);
                this.fillComboBox(userDetails, this.comboFilterUser, ALLUSERS);
            }
            catch (Exception ex)
            {
                DisplayException(ex, "An error occured while loading the sorting combo boxes", "An error while LoadComboSortInformation() while loading the sorting data", true);
            }
        }

        /// <summary>
        /// Builds the action filter. An "All Actions" entry carries the enum name of
        /// AuditAction.All. Then, in enum order, each enum name that is in the fixed list of eleven
        /// is added, with its name as both text and value, so Enum.Parse can turn the stored value
        /// back into the enum. Names outside the list are not offered.
        /// </summary>
        private void LoadComboFilterInformation()
        {
            try
            {
                comboFilterList.DataSource = this.filterItemList;
                comboFilterList.DataBind();

                this.comboFilterDateList.DataSource = this.filterDateItemList;
                this.comboFilterDateList.DataBind();

                this.comboFilterConfigSection.Items.Add(new RadComboBoxItem("All Actions", Enum.GetName(typeof(Store.Audit.AuditAction), Store.Audit.AuditAction.All)));

                foreach (string sec in Enum.GetNames(typeof(Store.Audit.AuditAction)))
                {
                    if (
                        (sec.ToString()=="Browse")                    ||
                        (sec.ToString()=="Search")                    ||
                        (sec.ToString()=="AccountList")               ||
                        (sec.ToString()=="Forward")                   ||
                        (sec.ToString()=="View")                      ||
                        (sec.ToString()=="Print")                     ||
                        (sec.ToString()=="Download") ||
                        (sec.ToString() == "OpenAttachment") ||                       
                        (sec.ToString()=="Labels")                    ||
                        (sec.ToString()=="AddLabel")                  ||
                        (sec.ToString() == "RemoveLabel"))


                    {
                        RadComboBoxItem item = new RadComboBoxItem();
                        item.Value = sec.ToString();
                        item.Text = sec.ToString();
                        item.Selected = false;
                        this.comboFilterConfigSection.Items.Add(item);
                        item = null;
                    }
                }

                // The combo is set to ascending sort, and All is selected as the starting value,
                // which the data code treats as no action filter.
                this.comboFilterConfigSection.Sort = RadComboBoxSort.Ascending;
                this.comboFilterConfigSection.SelectedValue = Enum.GetName(typeof(Store.Audit.AuditAction), Store.Audit.AuditAction.All);
            }
            catch (Exception ex)
            {
                DisplayException(ex, "An error occured while loading the filtering combo boxes", "An error while LoadComboFilterInformation() while loading the filtering data", true);
            }
        }


        private string getFaceTextForAuditing(string value)
        {
            return value;

        }



        /// <summary>
        /// Clears the combo, adds the default entry with an empty value, then adds one entry per
        /// dictionary pair, using the pair's value as text and its key as value. For example,
        /// {"k1":"Disp"} gives [All Users/"", Disp/k1]. The first entry is selected only when the
        /// dictionary is not null.
        /// </summary>
        private void fillComboBox(Dictionary<string, string> listValues, RadComboBox combobox, string defaultValue)
        {
            try
            {
                combobox.Items.Clear();

                RadComboBoxItem tempItem = new RadComboBoxItem();
                tempItem.Text = defaultValue;
                tempItem.Value = "";
                combobox.Items.Add(tempItem);

                if (listValues != null)
                {
                    foreach (KeyValuePair<string, string> kvp in listValues)
                    {
                        tempItem = new RadComboBoxItem();
                        tempItem.Text = kvp.Value;
                        tempItem.Value = kvp.Key;
                        combobox.Items.Add(tempItem);
                    }

                    combobox.SelectedIndex = 0;
                }

            }
            catch(Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while fillComboBox() for \"" + defaultValue + "\" [ASCX]: " + ex.Message, _cat);  
            }
        }

        /// <summary>
        /// Fetches the user list through the retrieval layer inside the same call scope the data
        /// fetches use. On any failure the out parameter is set to null, because it must be
        /// assigned before the method returns.
        /// </summary>
        private void getAllFilters(out Dictionary<string,string> userDetails)
        {
            try
            {
                using (BradaTro.Ada.Security.AdaCallContext.Enter(true))
                {
                    BradaTro.Store.AuditDataRetrieval ar = BradaTro.Store.AuditDataRetrieval.CreateInstance();
                    ar.GetUserFilters(out userDetails);
                }
            }
            catch (Exception ex)
            {
                userDetails = null;
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while getAllFilters() [ASCX]: " + ex.Message, _cat);  
            }
        }

        /// <summary>
        /// Fetches master rows for the ViewState filter, sort and grouping. It returns a
        /// Dictionary&lt;Guid, string&gt; for user grouping or a List&lt;DateTime&gt; for date
        /// grouping, and null when there are no rows or the fetch fails. total is always assigned,
        /// and it is 0 on failure.
        /// </summary>
        private object getAllUserActionByDateData(out int total, int pageNumber)
        {
            Guid filterUser = Guid.Empty;
            DateTime? filterStartDate = null;
            DateTime? filterEndDate = null;
            int intNumberOfItemsPerPageMaster = intNumberOfItemsPerPage;
            Store.Audit.AuditAction filterAction = Store.Audit.AuditAction.All;
            Store.Audit.SortColumn sortchosen = Store.Audit.SortColumn.DateNewestFirst;

            try
            {
                #region Filtering and sorting

                if (ViewState["filterchosen"] != null)
                {
                    #region filtering

                    try
                    {
                        switch (int.Parse(ViewState["filterchosen"].ToString()))
                        {
                            case 0:
                                // Dates
                                if ((this.ViewState["filterdaterange"] != null) && (this.ViewState["filterdate"] != null))
                                {
                                    int filterdateRange = int.Parse(this.ViewState["filterdaterange"].ToString());
                                    DateTime filterdate = (DateTime)this.ViewState["filterdate"];

                                    if ((this.ViewState["groupby"].ToString() == "user"))
                                    {
                                        switch (filterdateRange)
                                        {
                                            case 0: filterStartDate = null; filterEndDate = null; break;
                                            case 1: filterStartDate = filterdate; filterEndDate = filterdate.AddDays(+1.0); break;
                                            case 2: filterStartDate = new DateTime(1950, 1, 1); filterEndDate = filterdate; break;
                                            case 3: filterStartDate = filterdate.AddDays(+1.0); filterEndDate = DateTime.Now; break;
                                        }
                                    }
                                    else
                                    {
                                        switch (filterdateRange)
                                        {
                                            case 0: filterStartDate = null; filterEndDate = null; break;
                                            case 1: filterStartDate = filterdate; filterEndDate = filterdate; break;
                                            case 2: filterStartDate = new DateTime(1950, 1, 1); filterEndDate = filterdate.AddDays(-1.0); break;
                                            case 3: filterStartDate = filterdate.AddDays(+1.0); filterEndDate = DateTime.Now; break;
                                        }
                                    }

                                }
                                break;
                            case 1:
                                // User
                                if ((this.ViewState["filteruser"] != null) && (this.ViewState["filteruser"].ToString() != string.Empty))
                                {
                                    filterUser = new Guid(this.ViewState["filteruser"].ToString());
                                }
                                break;
                            case 2:
                                // Config Section
                                if (this.ViewState["filteraction"] != null)
                                {
                                    filterAction = (Store.Audit.AuditAction)Enum.Parse(typeof(Store.Audit.AuditAction), this.ViewState["filteraction"].ToString(), true);
                                }
                                break;
                        }

                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine("Warning: Failed while managing filtering in getAllUserActionByDateData() [ASCX]: " + ex.Message, _cat); 
                        // The detail is traced and a generic exception is thrown. The outer catch
                        // then reports it and returns null with a total of 0.
                        throw new Exception("Failed during filtering case statement");
                    }
                    #endregion
                }

                if (ViewState["sortingchosen"] != null)
                {
                    #region sorting

                    try
                    {
                        int sortingchosencode = int.Parse(ViewState["sortingchosen"].ToString());
                        int sortingordercode = int.Parse(ViewState["sortingorder"].ToString());

                        switch (sortingchosencode)
                        {
                            case 0:
                                if (sortingordercode == 0)
                                {
                                    sortchosen = Store.Audit.SortColumn.DateNewestFirst;
                                }
                                else
                                {
                                    sortchosen = Store.Audit.SortColumn.DateOldestFirst;
                                }    
                                break;
                            case 1:
                                if (sortingordercode == 0)
                                {
                                    sortchosen = Store.Audit.SortColumn.UserDisplayNameAtoZ;
                                }
                                else
                                {
                                    sortchosen = Store.Audit.SortColumn.UserDisplayNameZtoA;
                                }  
                                break;
                            case 2:
                                if (sortingordercode == 0)
                                {
                                    sortchosen = Store.Audit.SortColumn.ActionAtoZ;
                                }
                                else
                                {
                                    sortchosen = Store.Audit.SortColumn.ActionZtoA;
                                } 
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine("Warning: Failed while managing sorting in getAllUserActionByDateData() [ASCX]: " + ex.Message, _cat);  
                        throw new Exception("Failed during sorting case statement");
                    }

                    #endregion

                }
                #endregion

                using (BradaTro.Ada.Security.AdaCallContext.Enter(true))
                {
                    BradaTro.Store.AuditDataRetrieval ar = BradaTro.Store.AuditDataRetrieval.CreateInstance();

                    // Sets the grouping default here as well, so a first bind without
                    // setupQueryString still has a value.
                    if (this.ViewState["groupby"] == null) { this.ViewState["groupby"] = "date"; }

                    if (this.blnPrintView == false)
                    {
                        if (this.ViewState["groupby"].ToString() == "user") 
                        {
                            // The start row is 1-based, calculated as pageNumber × page size + 1.
                            // For example, pageNumber 3 with 25 rows per page starts at row 76.
                            Dictionary<Guid, string> data = ar.GetUserData(filterUser, filterAction, filterStartDate, filterEndDate, sortchosen, pageNumber * intNumberOfItemsPerPage+1, intNumberOfItemsPerPage, out total);
                            // A total of 0 is returned as null, so callers substitute an empty
                            // array and, where asked, disable the menus.
                            if (total == 0) { return null; }
                            try 
                            {
                                if (data != null)
                                {return data;} 
                                else {return null;}
                            }
                            catch (Exception ex) { DisplayException(ex, "Invalid values returned", "An error occurred in getAllUserActionByDateData(), Invalid Values returned", false); return null; }
                        }
                        else
                        {
                            List<DateTime> data = ar.GetUserDateData(filterUser, filterAction, filterStartDate, filterEndDate, sortchosen, pageNumber * intNumberOfItemsPerPage+1, intNumberOfItemsPerPage, out total);
                            if (total == 0) { return null; }
                            return data;
                        }
                    }
                    else
                    {
                        if (this.ViewState["groupby"].ToString() == "user")
                        {

                            // get the total quantity user data
                            Dictionary<Guid, string> data = ar.GetUserData(filterUser, filterAction, filterStartDate, filterEndDate, sortchosen, 1, 0, out total);

                            // set the total quantity user data as the intNumberOfItemsPerPage value 
                            intNumberOfItemsPerPageMaster = total;

                            // get the total no of logs for that user. With this we will prepeare the relevent datasets for grids in the printvew
                            pageNumber = 0;
                            try
                            {
                                // If the counting call returns no dictionary, the second fetch is
                                // skipped and null is returned.
                                if (data != null)
                                {
                                    data = ar.GetUserData(filterUser, filterAction, filterStartDate, filterEndDate, sortchosen, (pageNumber * intNumberOfItemsPerPage) + 1, intNumberOfItemsPerPageMaster, out total);
                                    if (total == 0) { return null; }
                                    return data;
                                }
                                else { return null; }
                            }
                            catch (Exception ex) { DisplayException(ex, "Invalid values returned", "An error occurred in getAllUserActionByDateData()", false); return null; }
                        }
                        else
                        {

                            // The same two-call pattern for date grouping, but here the list from
                            // the first call is not checked for null.
                            List<DateTime> data = ar.GetUserDateData(filterUser, filterAction, filterStartDate, filterEndDate, sortchosen, 1, 0, out total);
                            intNumberOfItemsPerPageMaster = total;
                            pageNumber = 0;
                            data = ar.GetUserDateData(filterUser, filterAction, filterStartDate, filterEndDate, sortchosen, (pageNumber * intNumberOfItemsPerPage) + 1, intNumberOfItemsPerPageMaster, out total);
                            if (total == 0) { return null; }
                            return data;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                total = 0;
                DisplayException(ex, "An error occured while collecting data", "An error occurred getAllUserActionByDateData()", false);
                return null;
            }
        }



        /// <summary>
        /// Binds the given master page after a page change or an applied filter. Unlike
        /// dataBindUserAuditTrailDataGrid, it never disables menus and never expands rows.
        /// </summary>
        private void PopulateImportData(int pageIndex)
        {
            try
            {

                int total;
                object data = this.getAllUserActionByDateData(out total, pageIndex);

                if (data == null)
                {
                    data = new Store.Audit.DLPData[0];
                }

                RadUserAuditTrailResultsGrid.DataSource = data;
                RadUserAuditTrailResultsGrid.PageSize = intNumberOfItemsPerPage;
                RadUserAuditTrailResultsGrid.VirtualItemCount = total;
                RadUserAuditTrailResultsGrid.DataBind();
            }
            catch (Exception ex)
            {
                DisplayException(ex, "An error occurred while populating data", "An error occurred while PopulateImportData()", false);
            }
        }
        #endregion


        #region ExceptionStuff

        /// <summary>
        /// Raises the Exception event with the given exception when a handler is attached. If the
        /// handler throws, the error is traced and replaced with a generic exception thrown back to
        /// the caller, which is often already inside a catch block.
        /// </summary>
        protected void DisplayException(Exception se)
        {
            try
            {
                if (this.Exception != null)
                    this.Exception(this, se);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: An error occured in DisplayException() [ASCX]: " + ex.Message, _cat);  
                throw new Exception("An error occured in DisplayException()");
            }
        }

        /// <summary>
        /// Traces the title and the original message, and gives the host only the user-facing text.
        /// Outside print view it also disables the menus when asked. All its own failures are
        /// caught, so it never throws.
        /// </summary>
        protected void DisplayException(Exception se, string strMessageToBeDisplayed, string strTitle,bool disableMenu)
        {
            try
            {
                System.Diagnostics.Trace.WriteLine("Error: " + strTitle + " [ASCX]: " + se.Message, _cat);  
                DisplayException(new Exception(strMessageToBeDisplayed));
                if (disableMenu && !blnPrintView)
                {
                    disableMenus();
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: an error occured while displaying error message [ASCX]: " + ex.Message, _cat);  
            }

        }

        #endregion
        #endregion
        #endregion
        #endregion
    }
}
