/*
 * Shows data-integrity audit records in a RadGrid that is grouped either by event type or by date,
 * with nested detail tables that end in individual trace rows, and lets the user pick one filter,
 * a sort field, an order and a server. Pressing Apply, or calling setForPrintingView, writes the
 * choices into a shared set of ViewState keys, and getAllDataIntegrityData (top level) and
 * RadDataIntegrityResultsGrid_DetailTableDataBind (nested levels) both turn those same keys into
 * retrieval calls. ViewState["groupby"] decides whether the top level lists event names or dates,
 * and label text read from parent rows carries each group key down to the child query.
 * setupQueryString turns the same state into the client script that opens the print view, while
 * leaf rows get a popup link with base64-packed fields. Print mode depends on the blnPrintView
 * field, so setForPrintingView must run before Page_Load on each request; failures are logged
 * through Trace and reported to the host through the Exception event.
 */
#define TRACE
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Mar5.Dal;
using System.Collections.Generic;
using BradaTro.Store;
using BradaTro.Ada.Security;
using Store.Audit;
using System.Text;

using Telerik.WebControls;
namespace Mar5UI.UserControls
{
    
    /// <summary>
    ///		Summary description for audit_dataintegrity_searchresults.ascx.
    /// </summary>
    public partial  class audit_dataintegrity_searchresults : System.Web.UI.UserControl
    {
        #region constants

        /// <summary>
        /// Every Trace.WriteLine call in this control passes _cat as the trace category and puts
        /// _subcat in square brackets inside the message, so the two values tag all of its log
        /// lines.
        /// </summary>
        private const String _cat = "auditDI";
        private const String _subcat = "ASCX";

        /// <summary>
        /// Display text for the first item of each filter combo. fillComboBox gives that item an
        /// empty value, and the filter code treats an empty value as "no filter", so picking an
        /// "All ..." entry narrows nothing.
        /// </summary>
        private const String ALLUSERS = "All Users";
        private const String ALLEVENTS = "All Events";
        private const String ALLDATABASES = "All Databases";
        private const String ALLACTIONS = "All Actions";
        private const String ALLHOSTS = "All Hosts";
        #endregion
        #region Controls

        protected System.Web.UI.WebControls.PlaceHolder phScripts;
        protected System.Web.UI.WebControls.PlaceHolder phFilterSortingMenu;
        protected System.Web.UI.WebControls.PlaceHolder phAnimatedSortFilter;
        protected System.Web.UI.WebControls.Image imgStaticSortFilter;
        protected System.Web.UI.WebControls.PlaceHolder phAnimatedPrint;
        protected System.Web.UI.WebControls.Image imgStaticPrint;
        protected System.Web.UI.WebControls.PlaceHolder phAnimatedSQLServer;
        protected System.Web.UI.WebControls.Image imgStaticSQLServer;


        protected System.Web.UI.WebControls.ImageButton imgGrpByEvent;
        protected System.Web.UI.WebControls.ImageButton imgGrpByDate;


        protected RadComboBox comboFilterList;
        protected RadComboBox comboFilterDateList;
        protected System.Web.UI.WebControls.PlaceHolder plhDateCondition;
        protected Telerik.WebControls.RadDatePicker  txtDate;
        protected System.Web.UI.HtmlControls.HtmlGenericControl imgCalendar;   
       
        protected RadComboBox comboFilterEvent;
        protected RadComboBox comboFilterDatabase;
        protected RadComboBox comboFilterDatabaseUser;
        protected RadComboBox comboFilterAction;
        protected RadComboBox comboFilterOriginatingFrom;
        protected RadComboBox comboSortBy;
        protected RadComboBox comboOrder;
        protected System.Web.UI.WebControls.Button btnApplySortingFiltering;

        protected System.Web.UI.WebControls.PlaceHolder phServerMenu;
        protected RadComboBox comboServer;

        protected RadAjaxPanel RadAjaxPanelFiltering;
        protected RadGrid RadDataIntegrityResultsGrid;
        
        #endregion
        #region eventhandling

        /// <summary>
        /// Raised by the one-argument DisplayException with a user-facing exception. When no
        /// handler is attached, the error is only written to the trace log and nothing is shown to
        /// the user.
        /// </summary>
        public event ExceptionHandler Exception;

        #endregion
        #region Variables

        /// <summary>
        /// The position of each label is the index stored in ViewState["sortingchosen"]. Index 0
        /// (Date / Time) through 4 (Originating From) map to the sort switch cases in both data
        /// methods, so reordering this array changes which column is sorted.
        /// </summary>
        private string[] orderItemsList = { "Date / Time", "Database", "Database User", "Action", "Originating From"};
        /// <summary>
        /// Order labels used when sorting by date. Order index 0 ("Latest on top") becomes
        /// SortColumn.DateDescending and index 1 becomes DateAscending.
        /// </summary>
        private string[] oldLateOrderItemList = { "Latest on top", "Oldest on top" };
        /// <summary>
        /// Order labels used for the text columns (sort indexes 1 to 4). Order index 0 ("A on top")
        /// maps to the Ascending variant of the chosen column and index 1 maps to the Descending
        /// variant.
        /// </summary>
        private string[] AZOrderItemList = { "A on top", "Z on top" };
        private string[] bigSmallOrderItemList = { "Biggest on top", "Smallest on top"};

        /// <summary>
        /// The index of each entry is the value saved as ViewState["filterchosen"], read by the
        /// switch statements in both data methods, by setupQueryString and by
        /// comboFilterList_SelectedIndexChanged. For example, index 2 (Database) makes
        /// ViewState["filterdatabase"] the only value that is used.
        /// </summary>
        private string[] filterItemList = { "Date / Time", "Event Type", "Database", "Database User", "Action", "Originating From"};
        /// <summary>
        /// The index is saved as ViewState["filterdaterange"]. 0 leaves both date bounds null; 1, 2
        /// and 3 build exact, before and after ranges around the picked date.
        /// </summary>
        private string[] filterDateItemList = { "ANY", "IS EXACTLY", "IS BEFORE", "IS AFTER"};

        /// <summary>
        /// Despite the name, setupQueryString leaves a complete JavaScript statement here, either a
        /// window.open call or an openPrintPreviewPopupWindow call that carries the query string.
        /// </summary>
        public string strQuerystring = "";

        /// <summary>
        /// Recreated from the current HttpContext at the start of every Page_Load.
        /// </summary>
        private CSHelper _settings;

        /// <summary>
        /// Backing store for the page size, where -1 means "not yet read from the profile". In
        /// print mode getAllDataIntegrityData overwrites it with the total row count so that
        /// everything fits on one page.
        /// </summary>
        private int NumberOfItemsPerPage = -1;
        /// <summary>
        /// The first read on each request fetches the "ResultsPP" profile value and caches it. An
        /// absent value, a failing profile lookup or a value that is not a boxed int is swallowed
        /// and gives 25. A stored 0 is kept, because only negative values trigger the default.
        /// </summary>
        private int intNumberOfItemsPerPage
        {
            get
            {
                if (NumberOfItemsPerPage < 0)
                {
                    try
                    {
                        if (this.Context.Profile.GetPropertyValue("ResultsPP") != null)
                        {
                            NumberOfItemsPerPage = (int)this.Context.Profile.GetPropertyValue("ResultsPP");
                        }
                    }
                    catch {  }
                    // Reached when the profile returned null, threw, or stored a negative number;
                    // in each of these cases the page size falls back to 25.
                    if (NumberOfItemsPerPage < 0)
                    {
                        NumberOfItemsPerPage = 25;
                    }
                }
               
                return NumberOfItemsPerPage;
            }
            set
            {
                NumberOfItemsPerPage = value;
            }
        }

        private int NumberOfItemsPerPageDetail = -1;
        /// <summary>
        /// The getter copies the master page size on every read, so a value assigned through the
        /// setter is overwritten on the next read and detail tables always page with the same size
        /// as the master table.
        /// </summary>
        private int intNumberOfItemsPerPageDetail
        {
            get
            {
                NumberOfItemsPerPageDetail = intNumberOfItemsPerPage;
                return NumberOfItemsPerPageDetail;
            }
            set
            {
                NumberOfItemsPerPageDetail = value;
            }
        }

        /// <summary>
        /// Guards the one-time combo loading in Page_Load. A new control instance is created per
        /// request, so it starts false each time and only the IsPostBack check prevents a reload on
        /// postbacks.
        /// </summary>
        private bool comboBoxesLoaded = false;
        /// <summary>
        /// Switched on only by setForPrintingView. It is a plain field and is not kept in
        /// ViewState, so print mode lasts for one request and must be set again before Page_Load on
        /// each request that needs it.
        /// </summary>
        private bool blnPrintView = false;
        private BradaTro.Web.ViewMaster _vm;

        #endregion
        #region Properties
        // Don't confuse this with Telerik.WebControls.RadGrid.ClientSettings.ClientEvents.    OnRequestStart
        public BradaTro.Web.ViewMaster vm
        {
            get { return _vm; }
            set { _vm = value; }
        }

        /// <summary>
        /// Name of a client function. Page_Load attaches it as the request-start handler of both
        /// the grid and the Ajax panel; when it is null, no handler is assigned.
        /// </summary>
        private string requestStartFunction;
        public string RequestStartFunction
        {
            get
            {
                return requestStartFunction;
            }
            set
            {
                requestStartFunction = value;
            }
        }

        /// <summary>
        /// Attached by Page_Load as the grid's OnRequestEnd and as the Ajax panel's OnResponseEnd,
        /// so one function handles the end of both kinds of request.
        /// </summary>
        private string requestEndFunction;
        public string RequestEndFunction
        {
            get
            {
                return requestEndFunction;
            }
            set
            {
                requestEndFunction = value;
            }
        }

        #endregion
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);            
        }
        #region Page and Toolbar events

        /// <summary>
        /// This is the page load
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            // Exceptions rethrown by the inner blocks land in the outer catch, which logs the
            // detail and reports only a generic message through the Exception event.
            try
            {
                // Loading the combos is limited to the first, non-print request. Later postbacks
                // keep the user's selections instead of rebinding and resetting the lists.
                _settings = new CSHelper(Context);
                // Load Page and ComboBoxes //
                if (!Page.IsPostBack && !blnPrintView && !comboBoxesLoaded)
                {
                    // When the sort or filter lists fail to load, the menus are disabled and the
                    // method returns at once, skipping the client handler setup, the vm
                    // registration and the print script for this request.
                    try
                    {
                        LoadComboSortInformation();
                        LoadComboFilterInformation(false);
                        this.comboBoxesLoaded = true;
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine("Warning: An exception occured from User Audit Trail" +
                            " Control, while loading filtering and sorting combo boxes in PageLoad() [" + _subcat + "]: " +
                            ex.Message, _cat);
                        // Swaps the animated menu images for static ones and disables both
                        // group-by buttons so the user cannot act on lists that failed to load.
                        disableMenus();
                        return;
                    }
                    // On the first load the date picker starts at the current date and time, so an
                    // IS EXACTLY, IS BEFORE or IS AFTER filter uses that moment until the user
                    // picks another date.
                    txtDate.SelectedDate = DateTime.Now;
                }
                #region Javascript Handling
                // Runs on every request, postbacks included, so the client handlers stay attached
                // each time the grid and the panel are rendered.
                try
                {
                    // Attach IT!
                    if (requestStartFunction != null)
                    {
                        RadDataIntegrityResultsGrid.ClientSettings.ClientEvents.OnRequestStart = requestStartFunction;
                        RadAjaxPanelFiltering.ClientEvents.OnRequestStart = requestStartFunction;
                    }
                    if (requestEndFunction != null)
                    {
                        RadDataIntegrityResultsGrid.ClientSettings.ClientEvents.OnRequestEnd = requestEndFunction;
                        RadAjaxPanelFiltering.ClientEvents.OnResponseEnd = requestEndFunction;
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Warning: An exception occured from User Page Load, attaching scripts to master file in PageLoad() [" +
                        _subcat + "]: " + ex.Message, _cat);
                    throw ex;                   
                }
                #endregion

                #region Printing Handling(Allow generation of query string for toolbar Menu to populate print view with the population)
                // this is the se section for normal stuff
                if (!blnPrintView)
                {
                    // Every control whose event changes grouping, filtering, sorting or server is
                    // passed to vm.AddAjaxControl. vm must therefore be assigned before Page_Load
                    // in normal mode; a null vm throws here, and the exception is rethrown to the
                    // outer catch.
                    try
                    {
                        // this section hookup all the controls for createing a Query string for printing purpose
                        vm.AddAjaxControl(imgGrpByDate);
                        vm.AddAjaxControl(imgGrpByEvent);
                        vm.AddAjaxControl(btnApplySortingFiltering);

                        vm.AddAjaxControl(comboFilterEvent);
                        vm.AddAjaxControl(comboFilterDatabaseUser);
                        vm.AddAjaxControl(comboFilterDatabase);
                        vm.AddAjaxControl(comboFilterAction);
                        vm.AddAjaxControl(comboFilterOriginatingFrom);
                        vm.AddAjaxControl(comboFilterDateList);
                        vm.AddAjaxControl(comboFilterList);
                        vm.AddAjaxControl(comboOrder);
                        vm.AddAjaxControl(comboSortBy);
                        vm.AddAjaxControl(comboServer);
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine("Warning: An exception occured from Page Load, attaching controls to Ajax in PageLoad() [" +
                            _subcat + "]: " + ex.Message, _cat);
                        throw ex;                       
                    }

                    // Generate the Query string
                    try
                    {
                        // Generates the Query string for the print Option
                        setupQueryString();
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine("Warning: An exception occured, while creating querystring in PageLoad() [" + _subcat + "]: " +
                            ex.Message, _cat);
                        throw ex;                       
                    }

                    // Reached only in normal mode after the controls are registered and
                    // strQuerystring has been rebuilt from the current ViewState.
                    System.Diagnostics.Trace.WriteLine("Info: Pageload, Data loaded in PageLoad() [" + _subcat + "]", _cat);
                }
                    #endregion
                else
                {
                    // This section is where print request is been made ONLY
                    ExpandAllNested();
                }
            }
            catch (Exception ex)
            {
                // The original exception text goes only to the trace log; the user sees a fixed
                // message through the Exception event.
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured from Page Load [" + _subcat + "]: " + ex.Message, _cat);
                DisplayException(new Exception("An error occurred while loading the page"));
             
            }
        }

        /// <summary>
        /// Initialises the control
        /// </summary>
        /// <param name="e"></param>

        protected override void OnInit(EventArgs e)
        {
            // A failure in base initialisation is logged and reported, and because disableMenu is
            // true the menus are also disabled unless print view is already on.
            try
            {
                base.OnInit(e);
            }
            catch (Exception ex)
            {
                DisplayException(ex, "An error occured while initailising the page", "An error occcured during page initialisation OnInit()", true);
            }
        }

        #endregion    

        #region comboboxes and menu buttons
        /// <summary>
        /// Only reveals the date condition area; no filter value is saved until Apply is pressed.
        /// </summary>
        protected void btnFilterdateimg_Click(object sender, System.Web.UI.ImageClickEventArgs e)
        {
            try
            {
                // Only visibility changes here; the picked date is read from txtDate later by
                // btnApplySortingFiltering_Click.
                plhDateCondition.Visible = true;
            }
            catch (Exception ex)
            {
                DisplayException(ex, "An error occured while loading menu information", "An error occured while loading the filterDate btnFilterdateimg_Click()", false);
            }
        }

        /// <summary>
        /// Snapshots every filter and sort combo into ViewState, rebinds the master grid from its
        /// first page, and then rebuilds the print script so that it matches the new conditions.
        /// </summary>
        protected void btnApplySortingFiltering_Click(object sender, System.EventArgs e)
        {
            try
            {
                #region viewstate values Setup

                // The values of all filter combos are stored, not just the chosen one; the data
                // methods later read only the key that matches filterchosen. The sort index and
                // the order index are always written together, because the data methods parse both
                // whenever sortingchosen is present.
                try
                {
                    // filtering
                    ViewState["filterchosen"] = comboFilterList.SelectedIndex;
                    ViewState["filterdaterange"] = comboFilterDateList.SelectedIndex;
                    // Whether this value is null decides which query string form setupQueryString
                    // builds: null gives only server and groupby, a date gives the full filter and
                    // sort string.
                    ViewState["filterdate"] = txtDate.SelectedDate;

                    ViewState["filterevent"] = comboFilterEvent.SelectedValue;
                    ViewState["filterdatabase"] = comboFilterDatabase.SelectedValue;
                    ViewState["filterdatabaseuser"] = comboFilterDatabaseUser.SelectedValue;
                    ViewState["filteraction"] = comboFilterAction.SelectedValue;
                    ViewState["filteroriginatingfrom"] = comboFilterOriginatingFrom.SelectedValue;

                    // sorting
                    ViewState["sortingchosen"] = comboSortBy.SelectedIndex;
                    ViewState["sortingorder"] = comboOrder.SelectedIndex;
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Warning: An exception occured Data Integrity"
                    + " Control, applying sorting and filtering event, saving values to viewstate[" + _subcat + "]: " + ex.Message, _cat);
                    throw ex;            
                }
                #endregion

                // The master view is reset to page 0 before rebinding, so a narrower result set
                // never opens on a page index past its last page.
                try
                {
                    // Populate the datagrid for the filtering //
                    RadDataIntegrityResultsGrid.MasterTableView.CurrentPageIndex = 0;
                    PopulateImportData(0);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Warning: An exception occured from Data Integrity"
                    + " Control, applying sorting and filtering event, populating data [" + _subcat + "]: " + ex.Message, _cat);
                    throw ex;
                              
                }

                // Generates the Query string for the print Option
                setupQueryString();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured from data Integrity"
                + " Control, applying sorting and filtering event[" + _subcat + "]: " + ex.Message, _cat);

                DisplayException(new Exception("An error occurred while applying sorting and filtering conditions"));                
            }
        }

        /// <summary>
        /// Builds the script that opens the print view or the print preview warning
        /// </summary>
        private void setupQueryString()
        {
            // Resolves the server name, makes sure groupby has a value, builds a query string from
            // the ViewState keys, and then wraps it in a direct print-view window call or in a
            // call to the warning popup. Any failure leaves strQuerystring with whatever value it
            // had reached and switches the print button to its static image.
            try
            {
                // Sever
                string server = "";
                // "(localhost)" is sent as an empty server name. The same conversion is repeated
                // in ItemDataBound, DetailTableDataBind, getAllDataIntegrityData and
                // LoadComboFilterInformation, so all of them must be kept in step.
                if (!blnPrintView)
                {
                    if (comboServer.SelectedItem != null)
                    {
                        server = comboServer.SelectedItem.Text.Equals("(localhost)",
                            StringComparison.InvariantCultureIgnoreCase) ? string.Empty : comboServer.SelectedItem.Text;
                    }
                    else
                    {
                        server = string.Empty;
                    }
                }  // if it is printview the the values will be in viewstate
                else
                {
                    // In print view the server comes from ViewState["server"], which only
                    // setForPrintingView writes; when that key is missing the ToString call throws
                    // and the catch at the end of this method hides the print button.
                    server = (ViewState["server"].ToString().Equals("(localhost)", 
                        StringComparison.InvariantCultureIgnoreCase) ? string.Empty : ViewState["server"].ToString());
                }


                // Event grouping is the default view, and this also guarantees that the groupby
                // ToString below cannot fail on a first load.
                if (ViewState["groupby"] == null)
                {
                    ViewState["groupby"] = "event";
                }
                // ViewState["filterdate"] is set only by Apply or by setForPrintingView, and both
                // write all the keys used below together, so its presence is taken to mean that
                // every filter key is available.
                if (ViewState["filterdate"] != null)
                {
                    strQuerystring = "filterdateD={0}&filterdateM={1}&filterdateY={2}&filterchosen={3}&filterdaterange={4}&filterevent={5}&filteraction={6}&sortingchosen={7}&sortingorder={8}&filterdatabase={9}&filterdatabaseuser={10}&filteroriginatingfrom={11}&";
                    // Indexes go into the string as raw integers, while the free-text values are
                    // URL-encoded. The date travels as separate day, month and year fields, so its
                    // time of day is dropped. The trailing "&" lets the server and groupby pair be
                    // appended directly.
                    strQuerystring = string.Format(strQuerystring
                        , ((DateTime)ViewState["filterdate"]).Day
                        , ((DateTime)ViewState["filterdate"]).Month
                        , ((DateTime)ViewState["filterdate"]).Year
                        , ViewState["filterchosen"].ToString()
                        , ViewState["filterdaterange"].ToString()
                        , HttpUtility.UrlEncode(ViewState["filterevent"].ToString())
                        , HttpUtility.UrlEncode(ViewState["filteraction"].ToString())
                        , ViewState["sortingchosen"].ToString()
                        , ViewState["sortingorder"].ToString()
                        , HttpUtility.UrlEncode(ViewState["filterdatabase"].ToString())
                        , HttpUtility.UrlEncode(ViewState["filterdatabaseuser"].ToString())
                        , HttpUtility.UrlEncode(ViewState["filteroriginatingfrom"].ToString()));

                    // groupby is either "event" or "date", so it is added to the string without
                    // encoding.
                    strQuerystring += string.Format("server={0}&groupby={1}", HttpUtility.UrlEncode(server), ViewState["groupby"].ToString());
                }
                else
                {
                    // Before any filter has been applied, the print page receives only the server
                    // and the grouping.
                    strQuerystring = string.Format("server={0}&groupby={1}", HttpUtility.UrlEncode(server), ViewState["groupby"].ToString());
                }

                // Only show the pop up warning window if not enough filtering is being applied
                if (ViewState["filterchosen"] != null)
                {
                    // The print view opens directly only when the chosen filter really narrows the
                    // data: for Date (index 0), a range other than ANY; for the others, a
                    // non-empty combo value, with Action also excluding "None", which is the value
                    // of its "All Actions" item. For example, filterchosen 2 with an empty
                    // filterdatabase goes to the warning page.
                    if ((int)ViewState["filterchosen"] == 0 && ((int)ViewState["filterdaterange"] > 0) ||
                        ((int)ViewState["filterchosen"] == 1 && ViewState["filterevent"].ToString() != string.Empty) ||
                        ((int)ViewState["filterchosen"] == 2 && ViewState["filterdatabase"].ToString() != string.Empty) ||
                        ((int)ViewState["filterchosen"] == 3 && ViewState["filterdatabaseuser"].ToString() != string.Empty) ||
                        ((int)ViewState["filterchosen"] == 4 && ViewState["filteraction"].ToString() != string.Empty &&
                        (int)ViewState["filterchosen"] == 4 && ViewState["filteraction"].ToString().CompareTo("None") != 0) ||
                        ((int)ViewState["filterchosen"] == 5 && ViewState["filteroriginatingfrom"].ToString() != string.Empty))
                        {
                            // The print view opens in a new window; from this point strQuerystring
                            // holds this script and no longer a bare query string.
                            strQuerystring = string.Format("window.open('{0}', '_blank', 'toolbar=no, menubar=yes, status=yes, scrollbars=yes, resizable=yes')", 
                                "auditing_dataintegrity_printview.aspx?" + strQuerystring);
                        }
                        else
                        {
                            // Not enough filtering was applied, so the warning page is opened
                            // instead, with prntPg=4 put in front of the same query string.
                            strQuerystring = string.Format("openPrintPreviewPopupWindow('auditing_printpreview_warning.aspx?prntPg=4&{0}');",
                            strQuerystring);
                        }
                }
                else
                {
                    // No filter has ever been applied in this view state, so the warning page is
                    // always used.
                    strQuerystring = string.Format("openPrintPreviewPopupWindow('auditing_printpreview_warning.aspx?prntPg=4&{0}');",
                    strQuerystring);
                }
            }
            catch (Exception ex)
            {
                // The print button is turned into its static image so the user cannot start
                // printing with an incomplete script.
                System.Diagnostics.Trace.WriteLine("Warning: Exception while building the query string for the PrintPreview page. Invalid condition " +
                    "setupQueryString(). [" + _subcat + "]: " + ex.Message, _cat);
                phAnimatedPrint.Visible = false;
                imgStaticPrint.Visible = true;
            }
        }

        /// <summary>
        /// Switches the top level to date groups and rebinds from page 0. The print script is then
        /// rebuilt because groupby is part of its query string.
        /// </summary>
        protected void imgGrpByDate_Click(object sender, System.Web.UI.ImageClickEventArgs e)
        {
            try
            {
                // Set before binding, because getAllDataIntegrityData and the detail binder both
                // branch on this key.
                ViewState["groupby"] = "date";
                dataBindDataIntegrityDataGrid(false);
                setupQueryString();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured from Data Integrity" 
                + " Control, Group by date button event [" + _subcat + "]: " + ex.Message, _cat);

                DisplayException(new Exception("An error occurred while grouping by date"));
                
            }
        }

        /// <summary>
        /// Same as the date button but for event groups. disableMenu is false, so an empty result
        /// does not lock the menus.
        /// </summary>
        protected void imgGrpByEvent_Click(object sender, System.Web.UI.ImageClickEventArgs e)
        {
            try
            {
                ViewState["groupby"] = "event";
                dataBindDataIntegrityDataGrid(false);
                setupQueryString();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured from Data Integrity" 
                + " Control, Group by userbutton event [" + _subcat + "]: " + ex.Message, _cat);

                DisplayException(new Exception("An error occurred while grouping by users"));
            }
        }

        /// <summary>
        /// Reloads the order combo so that its labels match the chosen sort field. The order index
        /// later combines with the sort index, so for example Database (1) with "Z on top" (1)
        /// gives SortColumn.DbNameDescending.
        /// </summary>
        protected void comboSortBy_SelectedIndexChanged(object o, Telerik.WebControls.RadComboBoxSelectedIndexChangedEventArgs e)
        {
            try
            {
                // Index 0 is Date / Time and gets Latest/Oldest labels; indexes 1 to 4 get A/Z
                // labels. Any other index keeps the previous data source, which is bound again
                // below.
                switch (comboSortBy.SelectedIndex)
                {
                    case 0:
                        comboOrder.DataSource = oldLateOrderItemList;
                        break;
                    case 1:
                        comboOrder.DataSource = AZOrderItemList;
                        break;
                    case 2:
                        comboOrder.DataSource = AZOrderItemList;
                        break;
                    case 3:
                        comboOrder.DataSource = AZOrderItemList;
                        break;
                    case 4:
                        comboOrder.DataSource = AZOrderItemList;
                        break;
                    default:
                        break;
                }
                try
                {
                    // A binding failure is logged and replaced by a generic exception, which the
                    // outer catch reports without disabling the menus.
                    comboOrder.DataBind();
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Warning: An exception occured while loading sorting infomation. An error occured for " +
                         "comboSortBy_SelectedIndexChanged() while comboOrder.DataBind() [" + _subcat + "]: " + ex.Message, _cat);

                    throw new Exception("An error occurred while while comboOrder.DataBind()");
                }
            }
            catch (Exception ex)
            {
                DisplayException(ex, "An error occurred while loading sorting infomation" ,"An error occured for comboSortBy_SelectedIndexChanged()", false); 
            }
        }

        /// <summary>
        /// Shows only the input that belongs to the chosen filter. Nothing is written to ViewState
        /// until Apply is pressed, so changing this combo alone does not change the results.
        /// </summary>
        protected void comboFilterList_SelectedIndexChanged(object o, Telerik.WebControls.RadComboBoxSelectedIndexChangedEventArgs e)
        {
            try
            {
                // Each case index matches a position in filterItemList: 0 Date / Time, 1 Event
                // Type, 2 Database, 3 Database User, 4 Action, 5 Originating From.
                switch (comboFilterList.SelectedIndex)
                {
                    case 0:
                        comboFilterDateList.Visible = true;
                        plhDateCondition.Visible = false;

                        comboFilterEvent.Visible = false;
                        comboFilterDatabase.Visible = false;
                        comboFilterDatabaseUser.Visible = false;
                        comboFilterAction.Visible = false;
                        comboFilterOriginatingFrom.Visible = false;

                        // For the date filter, the picker is shown only when a range other than
                        // ANY (index 0) is selected, the same rule
                        // comboFilterDateList_SelectedIndexChanged applies.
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
                        plhDateCondition.Visible = false;

                        comboFilterEvent.Visible = true;
                        comboFilterDatabase.Visible = false;
                        comboFilterDatabaseUser.Visible = false;
                        comboFilterAction.Visible = false;
                        comboFilterOriginatingFrom.Visible = false;
                        break;
                    case 2:
                        comboFilterDateList.Visible = false;
                        plhDateCondition.Visible = false;

                        comboFilterEvent.Visible = false;
                        comboFilterDatabase.Visible = true;
                        comboFilterDatabaseUser.Visible = false;
                        comboFilterAction.Visible = false;
                        comboFilterOriginatingFrom.Visible = false;

                        break;
                    case 3:
                        comboFilterDateList.Visible = false;
                        plhDateCondition.Visible = false;

                        comboFilterEvent.Visible = false;
                        comboFilterDatabase.Visible = false;
                        comboFilterDatabaseUser.Visible = true;
                        comboFilterAction.Visible = false;
                        comboFilterOriginatingFrom.Visible = false;

                        break;
                    case 4:
                        comboFilterDateList.Visible = false;
                        plhDateCondition.Visible = false;

                        comboFilterEvent.Visible = false;
                        comboFilterDatabase.Visible = false;
                        comboFilterDatabaseUser.Visible = false;
                        comboFilterAction.Visible = true;
                        comboFilterOriginatingFrom.Visible = false;

                        break;
                    case 5:
                        comboFilterDateList.Visible = false;
                        plhDateCondition.Visible = false;

                        comboFilterEvent.Visible = false;
                        comboFilterDatabase.Visible = false;
                        comboFilterDatabaseUser.Visible = false;
                        comboFilterAction.Visible = false;
                        comboFilterOriginatingFrom.Visible = true;
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                DisplayException(ex, "An error occurred while loading filtering infomation", "An error occured while loading the filtering data comboFilterList_SelectedIndexChanged()", false); 
            }
        }

        /// <summary>
        /// Keeps the date picker hidden while ANY is selected, because that choice ignores the
        /// date.
        /// </summary>
        protected void comboFilterDateList_SelectedIndexChanged(object o, Telerik.WebControls.RadComboBoxSelectedIndexChangedEventArgs e)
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
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while comboFilterDateList_SelectedIndexChanged(). [" + _subcat + 
                    "]: " + ex.Message, _cat);
            }
        }
        /// <summary>
        /// Rebinds the grid for the newly selected server, then refreshes the server-specific
        /// filter lists and the print script. Failures are only logged, not shown to the user.
        /// </summary>
        protected void comboServer_SelectedIndexChanged(object o, Telerik.WebControls.RadComboBoxSelectedIndexChangedEventArgs e)
        {
            try
            {                
                // The rebind reads the selected server from the combo but filter values from
                // ViewState, so conditions applied before the switch still apply to the new
                // server.
                dataBindDataIntegrityDataGrid(false);                
                // Passing true skips refilling the server list, so the current selection survives.
                // It also skips reloading the fixed combos, while the event, database, user and
                // host lists are rebuilt and reset to their "All" item.
                LoadComboFilterInformation(true);
                setupQueryString();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while comboFilterDateList_SelectedIndexChanged(). [" + _subcat + 
                    "]: " + ex.Message, _cat);
            }
        }
        #endregion

        #region Tree View Data

        /// <summary>
        /// Only paging of the master table is handled here; a page change in a nested table is
        /// ignored by this handler.
        /// </summary>
        protected void RadDataIntegrityResultsGrid_PageIndexChanged(object source, Telerik.WebControls.GridPageChangedEventArgs e)
        {
            try
            {
                // A new page is fetched with PopulateImportData, which passes the page index on to
                // the retrieval offset.
                if (e.Item.OwnerTableView == RadDataIntegrityResultsGrid.MasterTableView)
                {
                    PopulateImportData(e.NewPageIndex);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while RadDataIntegrityResultsGrid_PageIndexChanged(). [" + _subcat + 
                    "]: " + ex.Message, _cat);
            }
        }

        /// <summary>
        /// Adds a "View page" box and a "Go" button to every pager row. The IDs are fixed because
        /// RadDataIntegrityResultsGrid_ItemCommand finds the text box by "txtPageInput" inside the
        /// same pager item.
        /// </summary>
        protected void RadDataIntegrityResultsGrid_ItemCreated(object sender, GridItemEventArgs e)
        {

            try
            {
                // Only pager rows are changed; data and header rows pass through untouched.
                if (e.Item is GridPagerItem)
                {
                    GridPagerItem pagerItem = e.Item as GridPagerItem;
                    LiteralControl literal1 = new LiteralControl("<span style='width:10px; height:18px;'></span>\n");
                    pagerItem.PagerContentCell.Controls.Add(literal1);
                    LiteralControl literal2 = new LiteralControl("<span style='width:10px; height:18px;border-left:1px solid #aaaaaa;'></span>\n");
                    pagerItem.PagerContentCell.Controls.Add(literal2);
                    System.Web.UI.WebControls.Label txtLabel = new Label();
                    txtLabel.ID = "txtPageLabel";
                    txtLabel.Text = "View page";
                    pagerItem.PagerContentCell.Controls.Add(txtLabel);
                    LiteralControl literal4 = new LiteralControl("\n");
                    pagerItem.PagerContentCell.Controls.Add(literal4);
                    System.Web.UI.WebControls.TextBox txtBox = new TextBox();
                    txtBox.ID = "txtPageInput";
                    txtBox.CssClass = "editbox";
                    txtBox.Width = Unit.Pixel((30));
                    txtBox.Style["text-align"] = "right";
                    // ElementInFocus is a page-level script variable; the mouse-out handler checks
                    // it so the focused box keeps its highlight when the pointer leaves.
                    txtBox.Attributes["onfocus"] = "ElementInFocus=this; this.className='editbox editbox_focus'";
                    txtBox.Attributes["onblur"] = "ElementInFocus=null; this.className='editbox'";
                    txtBox.Attributes["onmouseover"] = "this.className='editbox editbox_focus'";
                    txtBox.Attributes["onmouseout"] = "if (ElementInFocus != this) {this.className='editbox';}";
                    pagerItem.PagerContentCell.Controls.Add(txtBox);
                    LiteralControl literal3 = new LiteralControl("\n");
                    pagerItem.PagerContentCell.Controls.Add(literal3);
                    System.Web.UI.WebControls.Button btn = new Button();
                    btn.ID = "butGotoPage";
                    btn.Text = "Go";
                    btn.CssClass = "button";
                    btn.Height = Unit.Pixel((20));
                    btn.UseSubmitBehavior = true;
                    // The command name is what RadDataIntegrityResultsGrid_ItemCommand matches to
                    // jump to the typed page.
                    btn.CommandName = "PageCustom";
                    btn.Attributes["onfocus"] = "ElementInFocus=this; this.className='button button_highlight'";
                    btn.Attributes["onblur"] = "ElementInFocus=null; this.className='button'";
                    btn.Attributes["onmouseover"] = "this.className='button button_highlight'";
                    btn.Attributes["onmouseout"] = "if (ElementInFocus != this) {this.className='button';}";
                    pagerItem.PagerContentCell.Controls.Add(btn);
                }
            }
            catch (Exception ex)
            {
                DisplayException(ex,"An error occurred while loading page information", "An error occured while creating custom pager in RadDataIntegrityResultsGrid_ItemCreated()", false);
            }

        }

        /// <summary>
        /// Handles two commands: row expand and collapse styling, and the custom page jump added by
        /// ItemCreated.
        /// </summary>
        protected void RadDataIntegrityResultsGrid_ItemCommand(object sender, Telerik.WebControls.GridCommandEventArgs e)
        {
            try
            {
                if (e.CommandName == "ExpandCollapse")
                {
                    string expandStyle = "font-weight:bold; color:#0000ff;";
                    string collapsStyle = "";
                    // Expanded still holds the state before the toggle, so a row that is collapsed
                    // now and about to open gets the bold blue style, and an open row loses it.
                    if (!e.Item.Expanded)
                    {
                        e.Item.Attributes["style"] = expandStyle;
                    }
                    else
                    {
                        e.Item.Attributes["style"] = collapsStyle;
                    }
                }

                // The user types a 1-based page number. For example, "3" with a PageCount of 5
                // becomes CurrentPageIndex 2. Text that does not parse, or a number outside 1 to
                // PageCount such as 0 or 6, is ignored without a message.
                if (e.CommandName == "PageCustom")
                {
                    TextBox tBox = e.Item.FindControl("txtPageInput") as TextBox;

                    int iValue;
                    if (tBox != null && int.TryParse(tBox.Text, out iValue) && iValue >= 1 && iValue <= e.Item.OwnerTableView.PageCount)
                    {
                        e.Item.OwnerTableView.CurrentPageIndex = iValue - 1;

                        // The master table needs an explicit fetch because it uses custom paging
                        // through PopulateImportData; nested tables are rebound by the grid, which
                        // runs the detail bind handler again.
                        if (e.Item.OwnerTableView == RadDataIntegrityResultsGrid.MasterTableView)
                        {
                            PopulateImportData(iValue - 1);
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
                DisplayException(ex, "An error occurred while loading certain data in the grid", "An error occurred in RadDataIntegrityResultsGrid_ItemCommand() command name: \""
                        + e.CommandName + "\"", false);
            }
        }

        /// <summary>
        /// Group rows, whose data item is an event name (string) or a date (DateTime), are made
        /// clickable to toggle expansion. Leaf TraceData rows get an onclick that opens the detail
        /// view with all identifying fields packed into the URL.
        /// </summary>
        protected void RadDataIntegrityResultsGrid_ItemDataBound(object sender, Telerik.WebControls.GridItemEventArgs e)
        {
            try
            {
                if (e.Item.DataItem is string || e.Item.DataItem is DateTime)
                {

                    string script = "document.getElementById('{0}').click()";
                    // Only controls whose exact type is GridImageButton are returned. The first
                    // one carrying the ExpandCollapse command supplies the client ID that a click
                    // anywhere on the row passes its click to.
                    List<Control> controls = FindControlsByType(e.Item, typeof(GridImageButton));
                    foreach (GridImageButton imgBtn in controls)
                    {
                        if (imgBtn.CommandName == "ExpandCollapse")
                        {
                            e.Item.Attributes["onclick"] = string.Format(script, imgBtn.ClientID);
                            break;
                        }
                    }

                    System.Diagnostics.Trace.WriteLine("Info: Data Integrity datagrid bound set onclick for expand and collapse for  master items [" +
                            _subcat + "] ", _cat);
                }
                else if (e.Item.DataItem is TraceData)
                {
                    // Leaf row: every identifying field is gathered as a string so it can be
                    // base64-packed below.
                    TraceData itemData = (TraceData)e.Item.DataItem;
                    string eventType = "";
                    string server = "";

                    // In normal mode a missing server selection makes this line throw, and the
                    // whole row binding is reported as an error.
                    if (!blnPrintView)
                    {
                        server = comboServer.SelectedItem.Text.Equals("(localhost)", 
                            StringComparison.InvariantCultureIgnoreCase) ? string.Empty : comboServer.SelectedItem.Text;
                    }
                    else
                    {
                        server = (ViewState["server"].ToString().Equals("(localhost)", 
                            StringComparison.InvariantCultureIgnoreCase) ? string.Empty : ViewState["server"].ToString());
                    }

                    string db = itemData.DbName;
                    string user = itemData.DbUser;
                    string action = itemData.TraceAction;
                    string originatingFrom = itemData.HostName;
                    string traceId = "";
                    string SeqNo = "";
                    string year = itemData.Date.Year.ToString();
                    string month = itemData.Date.Month.ToString();
                    string day = itemData.Date.Day.ToString();
                    string hour = itemData.Date.Hour.ToString();
                    string min = itemData.Date.Minute.ToString();
                    string second = itemData.Date.Second.ToString();
                    // A null sequence number or trace id becomes an empty string, so the packed
                    // URL always contains all fourteen keys.
                    if (itemData.SeqNo != null)
                    {
                        SeqNo = itemData.SeqNo.ToString();
                    }
                    if (itemData.TraceId != null)
                    {
                        traceId = itemData.TraceId.ToString();
                    }

                    // The event name sits at a different depth depending on grouping. In event
                    // grouping it is the lblEventDateSplit label of the grandparent (top-level
                    // event row). In date grouping it is the lblCleanEventName_Date label of the
                    // direct parent.
                    if (ViewState["groupby"].ToString() == "event")
                    {
                        eventType = ((Label)((GridItem)e.Item.OwnerTableView.ParentItem).OwnerTableView.ParentItem
                            .FindControl("lblEventDateSplit")).Text;
                    }
                    else
                    {
                        eventType = ((Label)e.Item.OwnerTableView.ParentItem.FindControl("lblCleanEventName_Date")).Text;
                    }
                    string info = "dtY={0}|dtM={1}|dtD={2}|dtH={3}|dtMN={4}|dtS={5}|event={6}|server={7}|db={8}|usr={9}|action={10}|orig={11}|traceid={12}|seqno={13}";
                    // Each field is base64-encoded separately and then joined with "|" separators.
                    // The base64 alphabet contains no "|", so a value can never break the
                    // separators; a null field becomes an empty slot, because toBase64 returns
                    // null and string.Format writes null as empty.
                    info = string.Format(info, toBase64(year), toBase64(month), toBase64(day), toBase64(hour), toBase64(min), 
                        toBase64(second), toBase64(eventType), toBase64(server), toBase64(db), toBase64(user),
                        toBase64(action), toBase64(originatingFrom), toBase64(traceId), toBase64(SeqNo));

                    //make base64
                    info = toBase64(info);


                    // By this point info has been base64-encoded a second time as a whole, so the
                    // detail page gets a single opaque token after the "?" and not name=value
                    // pairs.
                    string urlFormat = "auditing_dataintegrityview.aspx?{0}";

                    string url = string.Format(urlFormat, info);

                    string format = "openWindow('{0}')";

                    // Print view rows get no click handler, so printed rows do not open popups.
                    if (!blnPrintView)
                    {
                        e.Item.Attributes["onclick"] = string.Format(format, url);
                    }

                    System.Diagnostics.Trace.WriteLine("Info: Set popup on click [" + _subcat + "]", _cat);

                }

            }
            catch (Exception ex)
            {
                DisplayException(ex, "An error occurred while binding data to the grid", "An error occurred in RadDataIntegrityResultsGrid_ItemDataBound()", false);
            }
        }

        /// <summary>
        /// Converts a string to Base64
        /// </summary>
        /// <param name="value">string to be convert to Base64 </param>
        /// <returns></returns>
        private string toBase64(string value)
        {

            // Converts a string to Base64 so that all the spaces and fun characters get placed into the text properly
            try
            {
                // Encoding.Unicode gives two bytes per character (UTF-16 little-endian) before
                // base64. For example, "5" becomes the bytes 0x35 0x00, which encode to "NQA=".
                byte[] data = new byte[value.Length];
                data = System.Text.Encoding.Unicode.GetBytes(value);

                return System.Convert.ToBase64String(data);

            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while toBase64(). [" + _subcat + "]: "
                        + ex.Message, _cat);
                // A null input throws on value.Length and ends up here, so a null field is logged
                // and returned as null.
                return null;
            }
        }
        // Only Event and Date are retrieved thats all have to go and get the data when we have all the other information
        protected void RadDataIntegrityResultsGrid_DetailTableDataBind(object source, GridDetailTableDataBindEventArgs e)
        {

            #region Variables

            // Collate pageindex and intNumberOfItemsPerPageDetail
            int total;

            // Filtering
            DateTime? startDate = null;
            // Filter defaults of null, None or DateDescending mean "unrestricted" or "newest
            // first" when ViewState holds no choice; the group key of the parent row later
            // overrides eventType and, at leaf level, both date bounds.
            DateTime? endDate = null;
            TraceEventType eventType = TraceEventType.None;
            string DbName = null;
            string DbUser = null;
            TraceAction TraceAction = TraceAction.None;
            string HostName = null;
            // Used when no sort was ever applied, matching the default "Latest on top" order.
            SortColumn sortColumn = SortColumn.DateDescending;
            #endregion

            try
            {
                #region Filter Checked

                # region filtering

                // Turns the saved filter index into exactly one retrieval argument. This block
                // mirrors the one in getAllDataIntegrityData, so the top level and the nested
                // levels filter the same way and must be edited together.
                if (ViewState["filterchosen"] != null)
                {
                    try
                    {
                        int intFilterChosen = int.Parse(ViewState["filterchosen"].ToString());
                        switch (intFilterChosen)
                        {
                            case 0:

                                // For filtering of Date
                                // Date range selected
                                if (ViewState["filterdaterange"] != null && ViewState["filterdate"] != null)
                                {
                                    // filterdaterange and filterdate are read only together; if
                                    // either is missing, the date bounds stay null and no date
                                    // filter applies.
                                    int intFilterDateRange = int.Parse(ViewState["filterdaterange"].ToString());
                                    DateTime dtFilterDate = (DateTime)ViewState["filterdate"];

                                    switch (intFilterDateRange)
                                    {
                                        // ANY
                                        case 0:
                                            startDate = null;
                                            endDate = null;
                                            break;

                                        // IS EXACTLY
                                        case 1:
                                            // Both bounds are set to the same picked DateTime,
                                            // including its time of day.
                                            startDate = dtFilterDate;
                                            endDate = dtFilterDate;
                                            break;

                                        // IS BEFORE
                                        case 2:
                                            // IS BEFORE runs from a fixed early lower bound up to
                                            // exactly one day before the picked moment, because
                                            // AddDays(-1) keeps the time of day.
                                            startDate = new DateTime(1950, 1, 1);
                                            endDate = dtFilterDate.AddDays(-1);
                                            break;

                                        // IS AFTER
                                        case 3:
                                            // IS AFTER starts one full day after the picked moment
                                            // and ends at the current time of this request.
                                            startDate = dtFilterDate.AddDays(1);
                                            endDate = DateTime.Now;
                                            break;

                                        default:
                                            break;
                                    }
                                }
                                break;

                            case 1:
                                // For filtering of Event Type
                                if (ViewState["filterevent"] != null && ViewState["filterevent"].ToString().Trim() != "")
                                {
                                    // The value parses case-insensitively into TraceEventType; an
                                    // unknown name throws, and the catch below logs it and
                                    // rethrows to the outer handler.
                                    eventType = (TraceEventType)Enum.Parse(typeof(TraceEventType), ViewState["filterevent"].ToString(), true);
                                }
                                break;
                            case 2:
                                // For filtering of Database
                                if (ViewState["filterdatabase"] != null && ViewState["filterdatabase"].ToString().Trim() != "")
                                {
                                    // Database and user names are trimmed before use, so
                                    // surrounding spaces in the combo value do not reach the
                                    // query.
                                    DbName = ViewState["filterdatabase"].ToString().Trim();
                                }
                                break;
                            case 3:
                                // For filtering of Database User
                                if (ViewState["filterdatabaseuser"] != null && ViewState["filterdatabaseuser"].ToString().Trim() != "")
                                {
                                    DbUser = ViewState["filterdatabaseuser"].ToString().Trim();
                                }
                                break;

                            case 4:
                                // For filtering of Action
                                if (ViewState["filteraction"] != null && ViewState["filteraction"].ToString().Trim() != "")
                                {
                                    // The "All Actions" item carries the value "None", which
                                    // parses to TraceAction.None and so behaves like no action
                                    // filter.
                                    TraceAction = (TraceAction)Enum.Parse(typeof(TraceAction), ViewState["filteraction"].ToString(), true);
                                }

                                break;
                            case 5:
                                // For filtering of Originating From User
                                if (ViewState["filteroriginatingfrom"] != null && ViewState["filteroriginatingfrom"].ToString().Trim() != "")
                                {
                                    HostName = ViewState["filteroriginatingfrom"].ToString().Trim();
                                }
                                break;
                            default:
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine("Warning: Data Integrity datagrid binding, failed while setting filtering Error [" + _subcat + "]: " + ex.Message, _cat);
                        throw ex; 
                    }
                }
                #endregion


                System.Diagnostics.Trace.WriteLine("Info: Set up filtering setup for user audit trail [" + _subcat + "]", _cat);

                #endregion

                #region Sort Checked
                #region DataIntegritySorting
                if (ViewState["sortingchosen"] != null)
                {
                    try
                    {
                        int intSortingChosen = int.Parse(ViewState["sortingchosen"].ToString());
                        // The order index is parsed whenever a sort field exists. Apply and
                        // setForPrintingView always store both keys together, so they must stay
                        // paired.
                        int intSortingOrder = int.Parse(ViewState["sortingorder"].ToString());
                        switch (intSortingChosen)
                        {
                            // Order index 0 means descending for the date field (Latest on top)
                            // but ascending for every text field (A on top), matching the order
                            // labels loaded by comboSortBy_SelectedIndexChanged.
                            case 0:
                                // Date Sorting
                                if (intSortingOrder == 0)
                                {
                                    sortColumn = SortColumn.DateDescending;
                                }
                                else
                                {
                                    sortColumn = SortColumn.DateAscending;
                                }

                                break;
                            case 1:

                                // Database Sorting
                                if (intSortingOrder == 0)
                                {
                                    sortColumn = SortColumn.DbNameAscending;
                                }
                                else
                                {
                                    sortColumn = SortColumn.DbNameDescending;
                                }

                                break;
                            case 2:

                                // Database User Sorting
                                if (intSortingOrder == 0)
                                {
                                    sortColumn = SortColumn.DbUserAscending;
                                }
                                else
                                {
                                    sortColumn = SortColumn.DbUserDescending;
                                }

                                break;
                            case 3:

                                // Action Sorting
                                if (intSortingOrder == 0)
                                {
                                    sortColumn = SortColumn.TraceActionAscending;
                                }
                                else
                                {
                                    sortColumn = SortColumn.TraceActionDescending;
                                }


                                break;
                            case 4:

                                // Originating From Sorting
                                if (intSortingOrder == 0)
                                {
                                    sortColumn = SortColumn.HostNameAscending;
                                }
                                else
                                {
                                    sortColumn = SortColumn.HostNameDescending;
                                }



                                break;
                            default:
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine("Warning: An exception occured" +
                            " RadDataIntegrityResultsGrid_DetailTableDataBind(), failed while setting sorting [" + _subcat + 
                            "]: " + ex.Message, _cat);

                        throw ex;                        
                    }
                }
                System.Diagnostics.Trace.WriteLine("Info: Set up sorting setup for user audit trail in RadDataIntegrityResultsGrid_DetailTableDataBind() [" +
                            _subcat + "] ", _cat);
                #endregion
                #endregion

                #region Bind snd jazz

                // populate results datagrid
                string strServer = null;
                // Any failure while resolving the server (no combo selection, or a missing
                // ViewState["server"]) leaves strServer null, and the retrieval is still attempted
                // with that null value.
                try
                {
                    if (!blnPrintView)
                    {
                        strServer = comboServer.SelectedItem.Text.Equals("(localhost)", 
                            StringComparison.InvariantCultureIgnoreCase) ? string.Empty : comboServer.SelectedItem.Text;
                    }
                    else
                    {
                        strServer = (ViewState["server"].ToString().Equals("(localhost)", 
                            StringComparison.InvariantCultureIgnoreCase) ? string.Empty : ViewState["server"].ToString());
                    }
                }
                catch
                {
                    // A null server here differs from the empty string used for "(localhost)";
                    // both are passed to the retrieval calls unchanged.
                    strServer = null;
                }
                // Bind Data
                if (ViewState["groupby"].ToString() == "event")
                {

                    #region Grouping by Event Data
                    // HasDetailTables marks the middle level. In event grouping this level lists
                    // the dates of one event, and the level below it lists the trace rows for one
                    // date.
                    if (e.DetailTableView.HasDetailTables)
                    {
                        // The parent row's label holds the event name. It is parsed
                        // case-sensitively and replaces any event filter that came from ViewState,
                        // so each event row shows only its own dates.
                        string strGrpEventType = ((Label)e.DetailTableView.ParentItem.FindControl("lblEventDateSplit")).Text;
                        getListOFEventsName();
                        eventType = (TraceEventType)Enum.Parse(typeof(TraceEventType), strGrpEventType);

                        List<DateTime> dates = null;

                        using (BradaTro.Ada.Security.AdaCallContext.Enter(true))
                        {
                            AuditDataRetrieval objAuditDataRetrieval = AuditDataRetrieval.CreateInstance();
                            if (!blnPrintView)
                            {
                                // The offset is 1-based. For example, detail page index 2 with 25
                                // rows per page requests rows starting at offset 51, count 25.
                                dates = objAuditDataRetrieval.GetDIDateData(strServer, user: DbUser, db: DbName, originatingFrom: HostName,
                                    eType: eventType, action: TraceAction,
                                    dateFrom: startDate, dateTo: endDate,
                                    sortCol: sortColumn,
                                    offset: (e.DetailTableView.CurrentPageIndex * intNumberOfItemsPerPageDetail) + 1,
                                    requestedCount: intNumberOfItemsPerPageDetail, totalCount: out total);
                                // A null result becomes an empty list so that the detail table
                                // binds to no rows instead of failing.
                                if (dates == null)
                                {
                                    dates = new List<DateTime>(0);
                                }
                                // The page size is set only when it is non-zero; a profile value
                                // of 0 leaves the detail table's own page size in place.
                                if (intNumberOfItemsPerPageDetail != 0)
                                {
                                    e.DetailTableView.PageSize = intNumberOfItemsPerPageDetail;
                                }
                            }
                            else
                            {
                                // Print mode fetches in two steps: a call asking for 0 rows
                                // supplies the total, and the second call asks for that many rows
                                // from offset 1, so the whole group lands on one page.
                                dates = objAuditDataRetrieval.GetDIDateData(strServer, user: DbUser, db: DbName, originatingFrom: HostName,
                                    eType: eventType, action: TraceAction,
                                    dateFrom: startDate, dateTo: endDate,
                                    sortCol: sortColumn,
                                    offset: 1,
                                    requestedCount: 0, totalCount: out total);
                                if (dates == null)
                                {
                                    dates = new List<DateTime>(0);
                                }
                                else
                                {
                                    dates = objAuditDataRetrieval.GetDIDateData(strServer, user: DbUser, db: DbName, originatingFrom: HostName,
                                        eType: eventType, action: TraceAction,
                                        dateFrom: startDate, dateTo: endDate,
                                        sortCol: sortColumn,
                                        offset: 1,
                                        requestedCount: total, totalCount: out total);
                                }
                                // With PageSize equal to the total, the detail table shows every
                                // row on a single page; a zero total keeps the existing page size.
                                if (total != 0)
                                {
                                    e.DetailTableView.PageSize = total;
                                }
                            }
                        }
                        // The table uses the retrieval's total as VirtualItemCount, so its pager
                        // counts all matching rows while holding only the current page.
                        e.DetailTableView.DataSource = dates;
                        e.DetailTableView.VirtualItemCount = total;
                    }
                    else
                    {
                        // Leaf level in event grouping: the event comes from the grandparent row
                        // and the exact timestamp comes from the parent row.
                        string[] strGrpEventType;
                        DateTime dtGrpEventType;
                        string strSplitGrpEventType;
                        try
                        {
                            // This is the Event name split up
                            strSplitGrpEventType = ((Label)e.DetailTableView.ParentItem.OwnerTableView.ParentItem.FindControl("lblEventDateSplit")).Text;

                            // This is the Date entry split up
                            string strGrpDate = ((Label)e.DetailTableView.ParentItem.FindControl("lblCleanEventName_Date")).Text;
                            // The date label is expected in the six-part
                            // "year;month;day;hour;minute;second" form that GetEvent_DateValue
                            // returns when withLink is false; fewer parts or non-numeric text
                            // throws.
                            strGrpEventType = strGrpDate.Split(';');
                            dtGrpEventType = new DateTime(int.Parse(strGrpEventType[0]), int.Parse(strGrpEventType[1]), 
                                int.Parse(strGrpEventType[2]), int.Parse(strGrpEventType[3]),
                                int.Parse(strGrpEventType[4]), int.Parse(strGrpEventType[5]));

                            // Both bounds are set to the parent's timestamp, to the second, which
                            // replaces any date range from the ViewState filter for this leaf
                            // table.
                            startDate = dtGrpEventType;
                            endDate = dtGrpEventType;

                            // This is the Event string thats needed to get a value
                            eventType = (TraceEventType)Enum.Parse(typeof(TraceEventType), strSplitGrpEventType);
                        }
                        catch (Exception ex)
                        {
                            System.Diagnostics.Trace.WriteLine("Warning: An exception occured Event not found in " +
                            "RadDataIntegrityResultsGrid_DetailTableDataBind() [" + _subcat + "]: " + ex.Message, _cat);

                            // Any parse or lookup failure becomes a plain "Event not found"
                            // exception, which the outer catch reports as a binding error.
                            throw new Exception("Event not found");
                        }

                        using (BradaTro.Ada.Security.AdaCallContext.Enter(true))
                        {
                            AuditDataRetrieval objAuditDataRetrieval = AuditDataRetrieval.CreateInstance();
                            TraceData[] d = null;
                            if (!blnPrintView)
                            {
                                // Same 1-based paging as the middle level, but the result is the
                                // TraceData rows that the leaf template and ItemDataBound consume.
                                d = objAuditDataRetrieval.GetDISeverityActions(strServer, user: DbUser, db: DbName, originatingFrom: HostName,
                                    eType: eventType, action: TraceAction,
                                    dateFrom: startDate, dateTo: endDate,
                                    sortCol: sortColumn,
                                    offset: (e.DetailTableView.CurrentPageIndex * intNumberOfItemsPerPageDetail) + 1,
                                    requestedCount: intNumberOfItemsPerPageDetail, totalCount: out total);
                                if (intNumberOfItemsPerPageDetail != 0)
                                {
                                    e.DetailTableView.PageSize = intNumberOfItemsPerPageDetail;
                                }
                            }
                            else
                            {
                                // The first call supplies only the total; the second asks for that
                                // many rows, so print mode shows the whole leaf group at once.
                                d = objAuditDataRetrieval.GetDISeverityActions(strServer, user: DbUser, db: DbName, originatingFrom: HostName,
                                    eType: eventType, action: TraceAction,
                                    dateFrom: startDate, dateTo: endDate,
                                    sortCol: sortColumn,
                                    offset: 1,
                                    requestedCount: 0, totalCount: out total);
                                d = objAuditDataRetrieval.GetDISeverityActions(strServer, user: DbUser, db: DbName, originatingFrom: HostName,
                                    eType: eventType, action: TraceAction,
                                    dateFrom: startDate, dateTo: endDate,
                                    sortCol: sortColumn,
                                    offset: 1,
                                    requestedCount: total, totalCount: out total);
                                if (total != 0)
                                {
                                    e.DetailTableView.PageSize = total;
                                }
                            }
                            // Assigned even when the retrieval returns null, in which case the
                            // table binds with no data source.
                            e.DetailTableView.DataSource = d;
                            e.DetailTableView.VirtualItemCount = total;
                        }
                    }
                    #endregion
                }
                else
                {
                    #region Grouping by Date Data   
                    // Middle level in date grouping: the parent row is a date and this level lists
                    // event names under it.
                    if (e.DetailTableView.HasDetailTables)
                    {

                        // You need to check if there is actually at least one record otherwise it will 
                        // show everything from the entire list of events
                        // check if there is ... data
                        
                        string[] strEvents;
                        // Without an event filter every TraceEventType name except None is listed;
                        // with one, only that name is listed.
                        if (eventType == TraceEventType.None)
                        {
                            strEvents = getListOFEventsName();
                        }
                        else
                        {
                            strEvents = new string[1];
                            strEvents[0] = Enum.GetName(typeof(TraceEventType), eventType);
                        }
                       
                        e.DetailTableView.DataSource = strEvents;
                        // Page size and virtual count both equal the list length, so all event
                        // names show on one page without paging.
                        e.DetailTableView.PageSize = strEvents.Length;
                        e.DetailTableView.VirtualItemCount = strEvents.Length;
                    }
                    else
                    {
                        // Leaf level in date grouping: the roles of the labels are the reverse of
                        // event grouping. The grandparent's lblEventDateSplit holds the six-part
                        // date and the parent's lblCleanEventName_Date holds the event name.
                        string strGrpEventType;
                        try
                        {
                            // This is the Date entry split up
                            string strGrp = ((Label)e.DetailTableView.ParentItem.OwnerTableView.ParentItem.FindControl("lblEventDateSplit")).Text;

                            // The date is expected in the "year;month;day;hour;minute;second" form
                            // that GetEventDateValueSplit returns in date grouping.
                            string[] strGrpArr = strGrp.Split(';');
                            DateTime dtGrpData = new DateTime(int.Parse(strGrpArr[0]), int.Parse(strGrpArr[1]), int.Parse(strGrpArr[2])
                                , int.Parse(strGrpArr[3]), int.Parse(strGrpArr[4]), int.Parse(strGrpArr[5]));

                            startDate = dtGrpData;
                            endDate = dtGrpData;

                            // This is the Event string thats needed to get a value
                            strGrpEventType = ((Label)e.DetailTableView.ParentItem.FindControl("lblCleanEventName_Date")).Text;
                            // The event name is parsed case-sensitively; it must match a
                            // TraceEventType name exactly.
                            eventType = (TraceEventType)Enum.Parse(typeof(TraceEventType), strGrpEventType);
                        }
                        catch (Exception ex)
                        {
                            System.Diagnostics.Trace.WriteLine("Warning: An exception occured Event not found in RadDataIntegrityResultsGrid_DetailTableDataBind() [" +
                                    _subcat + "]: " + ex.Message, _cat);

                            throw new Exception("Event not found");
                        }

                        using (BradaTro.Ada.Security.AdaCallContext.Enter(true))
                        {
                            AuditDataRetrieval objAuditDataRetrieval = AuditDataRetrieval.CreateInstance();
                            TraceData[] d = null;
                            if (!blnPrintView)
                            {
                                // Same paging and result handling as the event-grouping leaf, but
                                // keyed by the date of the grandparent and the event of the
                                // parent.
                                d = objAuditDataRetrieval.GetDISeverityActions(strServer, user: DbUser, db: DbName, originatingFrom: HostName,
                                    eType: eventType, action: TraceAction,
                                    dateFrom: startDate, dateTo: endDate,
                                    sortCol: sortColumn,
                                    offset: (e.DetailTableView.CurrentPageIndex * intNumberOfItemsPerPageDetail) + 1,
                                    requestedCount: intNumberOfItemsPerPageDetail, totalCount: out total);
                                if (intNumberOfItemsPerPageDetail != 0)
                                {
                                    e.DetailTableView.PageSize = intNumberOfItemsPerPageDetail;
                                }
                            }
                            else
                            {
                                // Print mode again requests 0 rows to learn the total and then
                                // fetches that many rows in one call.
                                d = objAuditDataRetrieval.GetDISeverityActions(strServer, user: DbUser, db: DbName, originatingFrom: HostName,
                                    eType: eventType, action: TraceAction,
                                    dateFrom: startDate, dateTo: endDate,
                                    sortCol: sortColumn,
                                    offset: 1,
                                    requestedCount: 0, totalCount: out total);
                                d = objAuditDataRetrieval.GetDISeverityActions(strServer, user: DbUser, db: DbName, originatingFrom: HostName,
                                    eType: eventType, action: TraceAction,
                                    dateFrom: startDate, dateTo: endDate,
                                    sortCol: sortColumn,
                                    offset: 1,
                                    requestedCount: total, totalCount: out total);
                                if (total != 0)
                                {
                                    e.DetailTableView.PageSize = total;
                                }
                            }
                            e.DetailTableView.DataSource = d;
                            e.DetailTableView.VirtualItemCount = total;
                        }
                    }

                    #endregion
                }
                #endregion
            }
            catch (Exception ex)
            {
                // All errors from binding a detail table end up here and are reported without
                // disabling the menus.
                DisplayException(ex, "An error occured while binding data to grid","An error occurred in RadDataIntegrityResultsGrid_DetailTableDataBind()", false);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Collects, depth first, every descendant of root whose runtime type is exactly the given
        /// type; subclasses do not match and root itself is not examined. Returns null if the
        /// search throws.
        /// </summary>
        private List<Control> FindControlsByType(Control root, Type type)
        {
            try
            {
                // The list is filled by the recursive overload and returned in document order.
                List<Control> list = new List<Control>();

                FindControlsByType(root, type, list);

                return list;

            }
            catch (Exception ex)
            {
                // We could go recursive here, but there is not too much point because if we cannot set this then there is something 
                // seriously wrong with the page.
                System.Diagnostics.Trace.WriteLine("Warning: An exception was found in FindControlsByType(Control root, Type type) [" +
                            _subcat + "]: " + ex.Message, _cat);
                return null;
            }
        }

        /// <summary>
        /// Recursive walk that appends matches to currentList. A failure inside one subtree is
        /// logged in that call, and the caller carries on with the remaining siblings.
        /// </summary>
        private void FindControlsByType(Control root, Type type, List<Control> currentList)
        {
            try
            {
                if (root.HasControls())
                {
                    foreach (Control c in root.Controls)
                    {
                        // GetType() == type is an exact match, so a control derived from the
                        // searched type is not collected.
                        if (c.GetType() == type)
                        {
                            currentList.Add(c);
                        }
                        // Recursion happens for every child, matched or not, so matches nested
                        // inside other matches are also found.
                        FindControlsByType(c, type, currentList);
                    }
                }
            }
            catch (Exception ex)
            {
                // We could go recursive here, but there is not too much point because if we cannot set this then there is something 
                // seriously wrong with the page.
                System.Diagnostics.Trace.WriteLine("Warning: An exception was found in FindControlsByType(Control root, Type type, List<Control> currentList)" +
                            " [" + _subcat + "]: " + ex.Message, _cat);
            }
        }

        /// <summary>
        /// Wraps the given text in a script element and adds it as a literal child of the grid. The
        /// text is inserted as is, so it must already be valid JavaScript.
        /// </summary>
        public void AttachClientScript(string script)
        {
            try
            {
                LiteralControl clientScript = new System.Web.UI.LiteralControl(string.Format("<script type='text/javascript'>{0}</script>", script));
                RadDataIntegrityResultsGrid.Controls.Add(clientScript);
            }
            catch (Exception ex)
            {
                // We could go recursive here, but there is not too much point because if we cannot set this then there is something 
                // seriously wrong with the page.
                System.Diagnostics.Trace.WriteLine("Warning: An exception was found in AttachClientScript() [" +
                            _subcat + "]: " + ex.Message, _cat);
            }
        }

        /// <summary>
        /// Returns the column header that fits the current grouping for the two known label names;
        /// any other name, or a missing groupby key, gives an empty string.
        /// </summary>
        public string getMainHeaderTitle(string labelName)
        {
            try
            {
                // In event grouping the outer column is "Event Type" and the inner one "Date /
                // Time"; date grouping swaps them.
                if (ViewState["groupby"].ToString() == "event")
                {
                    if (labelName == "lblEventOrDate")
                    {
                        return "Event Type";
                    }

                    if (labelName == "lblEvent_DateTime")
                    {
                        return "Date / Time";
                    }
                }
                else
                {
                    if (labelName == "lblEventOrDate")
                    {
                        return "Date";
                    }

                    if (labelName == "lblEvent_DateTime")
                    {
                        return "Event Type";
                    }
                }
                return "";
            }
            catch (Exception ex)
            {
                // We could go recursive here, but there is not too much point because if we cannot set this then there is something
                // seriously wrong with the page.
                System.Diagnostics.Trace.WriteLine("Warning: An exception was found in getMainHeaderTitle() [" +
                            _subcat + "]: " + ex.Message, _cat);
                return string.Empty;
            }
        }

        /// <summary>
        /// Binds the master grid from page 0. The flag is passed to getAllDataIntegrityData as its
        /// check for whether any data exists, and it also decides whether an empty result disables
        /// the menus. In print view every master row is expanded after binding.
        /// </summary>
        public void dataBindDataIntegrityDataGrid(bool disableMenu)
        {
            try
            {
                // Bind data to results datagrid
                int totalCount;
                // The result is either a string array of event names or a List<DateTime>,
                // depending on groupby.
                object dataList = getAllDataIntegrityData(out totalCount, 0, disableMenu);
                if (dataList == null)
                {
                    // End of data
                    // Need to return empty list - NET2 grid throws exception otherwise
                    dataList = new ImportData[] { };
                    // With disableMenu true, an empty or missing result also locks the sort,
                    // server and print menus.
                    if (disableMenu)
                    {
                        disableMenus();
                    }
                }
                RadDataIntegrityResultsGrid.DataSource = dataList;
                // The read goes through the property, so in print mode it gets the total count
                // that getAllDataIntegrityData stored there.
                RadDataIntegrityResultsGrid.PageSize = intNumberOfItemsPerPage;
                // Custom paging: the grid shows only the rows in DataSource but builds its pager
                // from this total.
                RadDataIntegrityResultsGrid.VirtualItemCount = totalCount;
                RadDataIntegrityResultsGrid.DataBind();
                // In print view the bound master rows are expanded so that their detail tables
                // bind and get printed.
                if (this.blnPrintView)
                {
                    ExpandAll();
                }
            }
            catch (Exception ex)
            {
                DisplayException(ex, "An error occurred while loading and binding data", "An error occurred in dataBindDataIntegrityDataGrid()", true);
            }
        }

        /// <summary>
        /// Replaces the animated sort, server and print menus with static images and disables both
        /// grouping buttons. Called when no servers exist, when no data exists, on load failures,
        /// and from DisplayException when asked outside print view.
        /// </summary>
        private void disableMenus()
        {
            try
            {
                phAnimatedSortFilter.Visible = false;
                imgStaticSortFilter.Visible = true;

                phAnimatedSQLServer.Visible = false;
                imgStaticSQLServer.Visible = true;

                phAnimatedPrint.Visible = false;
                imgStaticPrint.Visible = true;

                // The grouping buttons are disabled instead of hidden, so they still render but
                // cannot post back.
                imgGrpByDate.Enabled = false;
                imgGrpByEvent.Enabled = false;
            }
            catch (Exception ex)
            {
                // Just log it, no point in worrying because it does not completely crash the system
                // It means that the system has a menu that looks stupid, but thats it.
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while disableMenus()[" + _subcat + "]: " + ex.Message, _cat);
            }
        }

        /// <summary>
        /// Expands only the master-level data rows found in the master table view's first child
        /// container.
        /// </summary>
        private void ExpandAll()
        {
            try
            {
                // Controls[0] is taken to be the container that holds the master rows; other item
                // types, such as pager rows, are skipped by the type check below.
                foreach (GridItem item in this.RadDataIntegrityResultsGrid.MasterTableView.Controls[0].Controls)
                {
                    if (item is GridDataItem)
                    {
                        item.Expanded = true;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception was found in ExpandAll() [" +
                            _subcat + "]: " + ex.Message, _cat);
            }
        }

        /// <summary>
        /// Called by Page_Load in print view; it expands the items currently in the grid's Items
        /// collection.
        /// </summary>
        private void ExpandAllNested()
        {
            try
            {
                foreach (GridDataItem master in this.RadDataIntegrityResultsGrid.Items)
                {
                    master.Expanded = true;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception was found in ExpandAllNested() [" +
                            _subcat + "]: " + ex.Message, _cat);
            }
        }

        /// <summary>
        /// Switches the control to a print layout for this request: hides the menus and scripts,
        /// turns paging off, and fills every ViewState key that Apply would set, plus the server
        /// and the grouping. It must run before Page_Load, because Page_Load reads blnPrintView,
        /// and Page_Load's print branch does not bind the grid itself.
        /// </summary>
        public void setForPrintingView(int filterChosen, int filterDateRange, string filteraction,
            string filterevent, string filterdatabase, string filterdatabaseuser, DateTime filterDate,
            string filteroriginatingfrom, int sortingChosen, int sortingOrder, string server, string groupby)
        {
            try
            {
                // The filter menu, server menu and script area are hidden, leaving only the
                // results table.
                phFilterSortingMenu.Visible = false;
                phServerMenu.Visible = false;
                phScripts.Visible = false;

                // set image to show table only
                this.blnPrintView = true;
                // With both paging flags off, the grid renders every row, which matches the data
                // methods fetching the full total in print mode.
                RadDataIntegrityResultsGrid.AllowCustomPaging = false;
                RadDataIntegrityResultsGrid.AllowPaging = false;


                // These keys match the ones btnApplySortingFiltering_Click writes, so the data
                // methods and setupQueryString read print and normal state the same way.
                ViewState["filterchosen"] = filterChosen;
                ViewState["filterdaterange"] = filterDateRange;
                ViewState["filterdate"] = filterDate;
                ViewState["filterevent"] = filterevent;
                ViewState["filterdatabase"] = filterdatabase;
                ViewState["filterdatabaseuser"] = filterdatabaseuser;
                ViewState["filteraction"] = filteraction;
                ViewState["filteroriginatingfrom"] = filteroriginatingfrom;

                ViewState["sortingchosen"] = sortingChosen;
                ViewState["sortingorder"] = sortingOrder;

                // Only print mode stores the server in ViewState; normal mode reads it from
                // comboServer each time.
                ViewState["server"] = server;
                ViewState["groupby"] = groupby;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception was found in setForPrintingView() [" +
                            _subcat + "]: " + ex.Message, _cat);
            }
        }

        /// <summary>
        /// Formats the top-level group value. In event grouping it returns an icon tag built from
        /// the event name followed by the name, so "X" gives an image at img/X16.gif; in date
        /// grouping it returns the date as "dd MMMM yyyy" in the current culture.
        /// </summary>
        public string GetEventDateValue(object s)
        {
            try
            {
                // Your tying to retrieve an event not a date time!
                if (ViewState["groupby"].ToString() == "event")
                {
                    string eventS = s.ToString();
                    if (eventS == null)
                    {
                        return "";
                    }
                    // The event name is used both as the tooltip and in the icon's file name, so
                    // every event name needs a matching image file.
                    eventS = string.Format("<img title=\"{0}\" src=\"img/{0}16.gif\">&nbsp;&nbsp;{0}", eventS);
                    return eventS;
                }
                else
                {
                    // In date grouping the value must be a DateTime; any other type throws the
                    // cast, and the method returns an empty string.
                    DateTime eventDate = (DateTime)s;
                    return eventDate.ToString("dd MMMM yyyy");
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while GetEventDateValue() [" +
                            _subcat + "]: " + ex.Message, _cat);
                return string.Empty;
            }
        }
        /// <summary>
        /// Returns the top-level group key in the machine-readable form that DetailTableDataBind
        /// parses back: the raw event name, or the date as six semicolon-separated integers.
        /// </summary>
        public string GetEventDateValueSplit(object s)
        {
            try
            {
                // Your tying to retrieve an event not a date time!
                if (ViewState["groupby"].ToString() == "event")
                {
                    string eventS = s.ToString();
                    if (eventS == null)
                    {
                        return "";
                    }
                    return eventS;
                }
                else
                {
                    DateTime eventDate = (DateTime)s;

                    // The parts have no zero padding, so a time of 9:05:03 gives the parts 9, 5
                    // and 3; the parser only needs integers, so the padding makes no difference
                    // there.
                    return string.Format("{0};{1};{2};{3};{4};{5}",
                        eventDate.Year.ToString(), eventDate.Month.ToString(), eventDate.Day.ToString(),
                        eventDate.Hour.ToString(), eventDate.Minute.ToString(), eventDate.Second.ToString());
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while GetEventDateValueSplit() [" +
                            _subcat + "]: " + ex.Message, _cat);
                return string.Empty;
            }
        }

        /// <summary>
        /// Formats the second-level group value, with the roles of event and date swapped relative
        /// to GetEventDateValue. withLink selects display text; without it the code returns the
        /// semicolon key that the leaf binder parses.
        /// </summary>
        public string GetEvent_DateValue(object s, bool withLink)
        {
            try
            {
                if (s == null)
                {
                    return "";
                }
                // Your tying to retrieve an event not a date time!
                if (ViewState["groupby"].ToString() == "event")
                {
                    // In event grouping the second level holds the dates returned by the
                    // retrieval, so s is cast to DateTime.
                    DateTime eventDate = (DateTime)s;

                    if (withLink)
                    {
                        return eventDate.ToString("dd MMMM yyyy");
                    }
                    else
                    {
                        // This six-part string is what DetailTableDataBind splits on ';' to
                        // rebuild the exact timestamp for the leaf query.
                        return string.Format("{0};{1};{2};{3};{4};{5}",
                        eventDate.Year.ToString(), eventDate.Month.ToString(), eventDate.Day.ToString(),
                        eventDate.Hour.ToString(), eventDate.Minute.ToString(), eventDate.Second.ToString());
                    }
                }
                else
                {
                    // In date grouping the second level holds event names; without withLink the
                    // raw name is returned for an exact enum parse.
                    string eventS = s.ToString();
                    if (withLink)
                    {
                        eventS = string.Format("<img border=0 title=\"{0}\" src=\"img/{0}16.gif\">&nbsp;&nbsp;{0}", eventS);
                    }
                    return eventS;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while GetEvent_DateValue() [" +
                            _subcat + "]: " + ex.Message, _cat);
                return string.Empty;
            }
        }

        /// <summary>
        /// Leaf template helper. A value that is not TraceData gives an empty string, and the time
        /// is printed in 24-hour form as hours:minutes:seconds.
        /// </summary>
        public string GetTraceTime(object s)
        {
            try
            {
                TraceData item = s as TraceData;
                if (item == null)
                {
                    return "";
                }
                return item.Date.ToString("HH:mm:ss");
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while GetTraceTime() [" +
                            _subcat + "]: " + ex.Message, _cat);
                return string.Empty;
            }
        }

        /// <summary>
        /// The database name is HTML-encoded before it is placed in the page.
        /// </summary>
        public string GetTraceDatabase(object s)
        {
            try
            {
                TraceData item = s as TraceData;
                if (item == null)
                {
                    return "";
                }
                return HttpUtility.HtmlEncode(item.DbName);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while GetTraceDatabase() [" +
                            _subcat + "]: " + ex.Message, _cat);
                return string.Empty;
            }
        }

        public string GetTraceDatabaseUser(object s)
        {
            try
            {
                TraceData item = s as TraceData;
                if (item == null)
                {
                    return "";
                }
                return HttpUtility.HtmlEncode(item.DbUser);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while GetTraceDatabaseUser() [" +
                            _subcat + "]: " + ex.Message, _cat);
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the trace action text of a TraceData row as it is stored, or an empty string for
        /// any other value.
        /// </summary>
        public string GetTraceAction(object s)
        {
            try
            {
                TraceData item = s as TraceData;
                if (item == null)
                {
                    return "";
                }
                return item.TraceAction;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while GetTraceAction() [" +
                            _subcat + "]: " + ex.Message, _cat);
                return string.Empty;
            }
        }

        public string GetTraceOriginatingFrom(object s)
        {
            try
            {
                TraceData item = s as TraceData;
                if (item == null)
                {
                    return "";
                }
                return HttpUtility.HtmlEncode(item.HostName);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while GetTraceOriginatingFrom() [" +
                            _subcat + "]: " + ex.Message, _cat);
                return string.Empty;
            }
        }

        /// <summary>
        /// Converts the trace id to text; a value that is not TraceData gives an empty string.
        /// </summary>
        public string GetTraceId(object s)
        {
            try
            {
                TraceData item = s as TraceData;
                if (item == null)
                {
                    return "";
                }
                return item.TraceId.ToString();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while GetTraceId() [" +
                            _subcat + "]: " + ex.Message, _cat);
                return string.Empty;
            }
        }

        public string GetSeqNo(object s)
        {
            try
            {
                TraceData item = s as TraceData;
                if (item == null)
                {
                    return "";
                }
                return item.SeqNo.ToString();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while GetTraceId() [" +
                            _subcat + "]: " + ex.Message, _cat);
                return string.Empty;
            }
        }

        #region ComboBoxes Setup
        /// <summary>
        /// Loads the combo boxes for both the filter and sorting
        /// </summary>
        private void LoadComboSortInformation()
        {
            try
            {
                // The sort fields are bound together with the date order labels, because Date /
                // Time is index 0 and is therefore selected first.
                comboSortBy.DataSource = orderItemsList;
                comboSortBy.DataBind();

                comboOrder.DataSource = oldLateOrderItemList;
                comboOrder.DataBind();
            }
            catch (Exception ex)
            {
                DisplayException(ex, "An error occured while loading the sorting combo boxes", "An error while LoadComboSortInformation() while loading the sorting data", true);   
            }
        }

        /// <summary>
        /// Fills the filter combos. With updateDueToServerChange false it also loads the server
        /// list and the fixed combos; with true it only refreshes the lists that depend on the
        /// server. The server list is filled first so that the selected server is known before its
        /// filter values are fetched.
        /// </summary>
        private void LoadComboFilterInformation(bool updateDueToServerChange)
        {
            try
            {
                // Fill the comboServer content by retrieving all the primary database names in the database
                // Supports multiple server retrieval
                if (!updateDueToServerChange)
                {
                    // Filling the server list first means comboServer has its primary server
                    // selected before the server name is read below.
                    fillServerList();
                }

                string server = null;
                // An empty server list disables the menus and leaves server null, which is still
                // passed to getAllFilters.
                if (comboServer.Items.Count == 0)
                {
                    disableMenus();
                }
                else if (comboServer.SelectedItem != null)
                {
                    server = comboServer.SelectedItem.Text.Equals("(localhost)", 
                        StringComparison.InvariantCultureIgnoreCase) ? string.Empty : comboServer.SelectedItem.Text;
                }
                else
                {
                    server = string.Empty;
                }

                if (!updateDueToServerChange)
                {
                    // Static lists are bound only on a full load, so a server change does not
                    // reset the chosen filter type or date range.
                    comboFilterList.DataSource = filterItemList;
                    comboFilterList.DataBind();

                    comboFilterDateList.DataSource = filterDateItemList;
                    comboFilterDateList.DataBind();
                }

                // Event names do not depend on the server, yet they are rebuilt on every call,
                // which also resets the event selection to "All Events".
                fillComboBox(getListOFEventsNameDictionary(), comboFilterEvent, ALLEVENTS);
                comboFilterEvent.Sort = Telerik.WebControls.RadComboBoxSort.Ascending;

                List<string> databaseDetails, userDetails, hostDetails;
                // One retrieval call supplies all three lists for the selected server; on failure
                // all three are null.
                getAllFilters(server, out databaseDetails, out userDetails, out hostDetails);

                // A null list makes fillComboBox stop after its default item, so that combo offers
                // only its "All ..." entry.
                fillComboBox(databaseDetails, comboFilterDatabase, ALLDATABASES);
                fillComboBox(userDetails, comboFilterDatabaseUser, ALLUSERS);
                fillComboBox(hostDetails, comboFilterOriginatingFrom, ALLHOSTS);

                if (!updateDueToServerChange)
                {
                    // The "All Actions" item carries the enum name of TraceAction.None as its
                    // value, which setupQueryString checks against "None" and which the data
                    // methods parse to TraceAction.None.
                    comboFilterAction.Items.Add(new RadComboBoxItem(ALLACTIONS, Enum.GetName(typeof(TraceAction), TraceAction.None)));
                    // Each string becomes an item value that the data methods pass to Enum.Parse
                    // for TraceAction, so every entry must be a valid TraceAction name or
                    // filtering by it will throw.
                    string[] fillActions = { "ServiceState", "Dbcc", "Schema", "DirectAccess", "BackupRestore", "TraceChange", "UpgradeSchema", "UpdateSchema",
                                         "CreateArchiveUser", "CreateBrowseUser"};

                    RadComboBoxItem item;
                    foreach (string s in fillActions)
                    {
                        item = new RadComboBoxItem();
                        item.Value = s;
                        item.Text = s;
                        item.Selected = false;
                        comboFilterAction.Items.Add(item);
                        item = null;
                    }

                    // Action items are added only on a full load, so a server change keeps the
                    // action list as it is.
                    comboFilterAction.Sort = RadComboBoxSort.Ascending;
                }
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
        /// Helper method that fills the values of the different combo boxes
        /// </summary>
        /// <param name="listValues">List of Dictionary values that will be used for the values</param>
        /// <param name="combobox">the combo box to be be filled in</param>
        private void fillComboBox(Dictionary<string, string> listValues, RadComboBox combobox, string defaultValue)
        {
            try
            {
                // Items are cleared first, so repeated calls such as a server change rebuild the
                // list instead of appending to it.
                combobox.Items.Clear();
                RadComboBoxItem firstItem = new RadComboBoxItem();
                firstItem.Text = defaultValue;
                // The empty value is what makes this item mean "no filter", because the data
                // methods skip values that are blank after trimming.
                firstItem.Value = "";
                combobox.Items.Add(firstItem);
                // A null dictionary, as getListOFEventsNameDictionary returns on failure, leaves
                // only the default item.
                if (listValues != null)
                {
                    foreach (KeyValuePair<string, string> kvp in listValues)
                    {
                        firstItem = new RadComboBoxItem();
                        firstItem.Text = kvp.Value;
                        firstItem.Value = kvp.Key;
                        combobox.Items.Add(firstItem);
                    }
                }
                // The default "All" item is selected after every fill, so any earlier choice in
                // this combo is lost.
                combobox.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while fillComboBox(1) for \"" + defaultValue + "\" [" +
                    _subcat + "]: " + ex.Message, _cat);
            }

        }

        /// <summary>
        /// Helper method that fills the values of the different combo boxes
        /// </summary>
        /// <param name="listValues">List of string values that will be used for the values</param>
        /// <param name="combobox">the combo box to be be filled in</param>
        private void fillComboBox(List<string> listValues, RadComboBox combobox, string defaultValue)
        {
            try
            {
                // Same as the dictionary overload, but each string serves as both text and value.
                combobox.Items.Clear();
                RadComboBoxItem firstItem = new RadComboBoxItem();
                firstItem.Text = defaultValue;
                firstItem.Value = "";
                combobox.Items.Add(firstItem);

                // A null list throws here; the catch logs it, leaving only the default item and
                // skipping the SelectedIndex reset.
                foreach (string s in listValues)
                {
                    firstItem = new RadComboBoxItem();
                    firstItem.Text = s;
                    firstItem.Value = s;
                    combobox.Items.Add(firstItem);
                }

                combobox.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while fillComboBox(2) for \"" + defaultValue + "\" [" +
                    _subcat + "]: " + ex.Message, _cat);
            }
        }

        /// <summary>
        /// This method wraps up the the functionality of collating the filter information
        /// Essentially this encapuslates the conversions
        /// </summary>
        /// <param name="databaseDetails"> List of unique DbNames from AdaServerAudit with the specified where condition.</param>
        /// <param name="userDetails"></param>
        /// <param name="hostDetails"></param>
        private void getAllFilters(string server, out List<string> databaseDetails, out List<string> userDetails, out List<string> hostDetails)
        {
            try
            {
                // Return all the unique databases, users and host ofrom AdaServerAuditing [ServerAuditHosts]
                // wheree there actually is information for events
                using (BradaTro.Ada.Security.AdaCallContext.Enter(true))
                {
                    // A single retrieval call fills all three out lists for the given server name.
                    AuditDataRetrieval objAuditDataRetrieval = AuditDataRetrieval.CreateInstance();
                    objAuditDataRetrieval.GetDIFilters(server, out databaseDetails, out userDetails, out hostDetails);
                }
                
            }
            catch (Exception ex)
            {
                // Out parameters must be assigned on every path, so failure yields three nulls,
                // which fillComboBox turns into "All"-only combos.
                databaseDetails = null;
                userDetails = null;
                hostDetails = null;
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while getAllFilters() [" +
                    _subcat + "]: " + ex.Message, _cat);
            }
        }

        /// <summary>
        /// Returns every TraceEventType name except those equal to "none" after trimming and
        /// ignoring case, in Enum.GetNames order. The array is sized one smaller than the name
        /// count, so names None, A and B give {A, B}.
        /// </summary>
        private string[] getListOFEventsName()
        {
            try
            {
                string[] data = new string[Enum.GetNames(typeof(TraceEventType)).Length - 1];
                int i = 0;
                foreach (string s in Enum.GetNames(typeof(TraceEventType)))
                {
                    // The comparison trims and lowercases, so the enum member None is excluded
                    // whatever its casing.
                    if (s.ToString().Trim().ToLower() != "none")
                    {
                        data[i] = s.ToString();
                        i++;
                    }
                }
                return data;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while getListOFEventsName() [" +
                    _subcat + "]: " + ex.Message, _cat);
                return new string[] { };
            }
        }

        /// <summary>
        /// Builds a name-to-name map of the same event names for the event filter combo, so the
        /// item value is the exact enum name that Enum.Parse reads back. Returns null on failure.
        /// </summary>
        private Dictionary<string, string> getListOFEventsNameDictionary()
        {
            try
            {
                Dictionary<string, string> dict = new Dictionary<string, string>(Enum.GetNames(typeof(TraceEventType)).Length - 1);
                int i = 0;
                foreach (string s in Enum.GetNames(typeof(TraceEventType)))
                {
                    if (s.ToString().Trim().ToLower() != "none")
                    {
                        // Key and value are the same enum name; the value is the combo's display
                        // text and the key its item value.
                        dict[s.ToString()] = s.ToString();
                        i++;
                    }
                }
                return dict;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while getListOFEventsNameDictionary() [" +
                    _subcat + "]: " + ex.Message, _cat);
                return null;
            }

        }

        /// <summary>
        /// Loads the server combo from the audit settings. The combo is enabled only when auditing
        /// is enabled and a primary audit database is set, and the primary database is pre-selected
        /// by its Guid.
        /// </summary>
        private void fillServerList()
        {
            try
            {
                // A fresh CSHelper is built here instead of reusing _settings.
                CSHelper CS = new CSHelper(Context);
                AuditHelper objAuditHelper = new AuditHelper(CS.Auditing);

                List<ServerDetails> servers = new List<ServerDetails>();
                using (BradaTro.Ada.Security.AdaCallContext.Enter(false))
                {
                    // The enabled state follows the audit Enabled flag, converted to a bool.
                    comboServer.Enabled = Convert.ToBoolean(objAuditHelper.Audit.Enabled);
                    if (objAuditHelper.Audit.PrimaryAuditDatabase == null ||
                        string.IsNullOrEmpty(objAuditHelper.Audit.PrimaryAuditDatabase.DbGuid))
                    {
                        comboServer.Enabled = false;
                        // Without a primary audit database the combo is disabled and shows a
                        // single placeholder whose Guid is null, prompting the user to configure
                        // one.
                        servers.Add(new ServerDetails("Specify primary server", null, null, false, null));
                    }
                    // Servers whose Guid is null or empty are dropped, so every real item has a
                    // usable value for SelectedValue.
                    foreach (ServerDetails details in objAuditHelper.GetServers(CS.Store))
                    {
                        if (!string.IsNullOrEmpty(details.Guid))
                        {
                            servers.Add(details);
                        }
                    }
                    // The placeholder counts toward the total, so menus are disabled only when
                    // there is neither a placeholder nor any server with a Guid.
                    if (servers.Count == 0)
                    {
                        disableMenus();
                    }

                    // Item text comes from ServerName and the value from Guid; the other code
                    // reads the server by its text, not its value.
                    comboServer.DataSource = servers;
                    comboServer.DataTextField = "ServerName";
                    comboServer.DataValueField = "Guid";
                    comboServer.DataBind();

                    if (objAuditHelper.Audit.PrimaryAuditDatabase != null
                        && !string.IsNullOrEmpty(objAuditHelper.Audit.PrimaryAuditDatabase.DbGuid))
                    {
                        comboServer.SelectedValue = objAuditHelper.Audit.PrimaryAuditDatabase.DbGuid;
                    }
                }
            }
            catch (Exception ex)
            {
                DisplayException(ex, "Could not load server infomration", "An error occured while loading server information in fillServerList()", true);
            }
        }

        #endregion

        /// <summary>
        /// Based on the controls that are on the page it retrives all the required information for the page
        /// This will retrieve all the data for you
        /// </summary>
        /// <returns></returns>
        private object getAllDataIntegrityData(out int total, int pageNumber, bool checkIfNoDataAvail)
        {
            #region Variables

            // Filtering
            DateTime? startDate = null;
            // Top-level counterpart of DetailTableDataBind: it rebuilds the same filter and sort
            // arguments from ViewState and returns either event names (string[]) or dates
            // (List<DateTime>). null means there is nothing to bind.
            DateTime? endDate = null;

            TraceEventType eventType = TraceEventType.None;
            string DbName = null;
            string DbUser = null;
            TraceAction TraceAction = TraceAction.None;
            string HostName = null;
            // Stays DateDescending, newest first, when no sort has been applied.
            SortColumn sortColumn = SortColumn.DateDescending;

            // Receives the date list in date grouping; in event grouping the method returns names
            // and leaves this unused.
            List<DateTime> dates = null;
            
            #endregion



            try
            {
                #region Filter Checked


                # region filtering
                // This block mirrors the filter block in DetailTableDataBind; the one difference
                // is that a failure is replaced with a generic exception instead of being
                // rethrown.
                if (ViewState["filterchosen"] != null)
                {
                    try
                    {
                        int intFilterChosen = int.Parse(ViewState["filterchosen"].ToString());
                        switch (intFilterChosen)
                        {
                            case 0:

                                // For filtering of Date
                                // Date range selected
                                if (ViewState["filterdaterange"] != null && ViewState["filterdate"] != null)
                                {
                                    int intFilterDateRange = int.Parse(ViewState["filterdaterange"].ToString());
                                    DateTime dtFilterDate = (DateTime)ViewState["filterdate"];

                                    switch (intFilterDateRange)
                                    {
                                        // ANY
                                        case 0:
                                            startDate = null;
                                            endDate = null;
                                            break;

                                        // IS EXACTLY
                                        case 1:
                                            startDate = dtFilterDate;
                                            endDate = dtFilterDate;
                                            break;

                                        // IS BEFORE
                                        case 2:
                                            startDate = new DateTime(1950, 1, 1);
                                            endDate = dtFilterDate.AddDays(-1);
                                            break;

                                        // IS AFTER
                                        case 3:
                                            startDate = dtFilterDate.AddDays(1);
                                            endDate = DateTime.Now;
                                            break;

                                        default:
                                            break;
                                    }
                                }
                                break;

                            case 1:
                                // For filtering of Event Type
                                if (ViewState["filterevent"] != null && ViewState["filterevent"].ToString().Trim() != "")
                                {
                                    eventType = (TraceEventType)Enum.Parse(typeof(TraceEventType), ViewState["filterevent"].ToString(), true);
                                }
                                break;
                            case 2:
                                // For filtering of Database
                                if (ViewState["filterdatabase"] != null && ViewState["filterdatabase"].ToString().Trim() != "")
                                {
                                    DbName = ViewState["filterdatabase"].ToString().Trim();
                                }
                                break;
                            case 3:
                                // For filtering of Database User
                                if (ViewState["filterdatabaseuser"] != null && ViewState["filterdatabaseuser"].ToString().Trim() != "")
                                {
                                    DbUser = ViewState["filterdatabaseuser"].ToString().Trim();
                                }
                                break;

                            case 4:
                                // For filtering of Action
                                if (ViewState["filteraction"] != null && ViewState["filteraction"].ToString().Trim() != "")
                                {
                                    TraceAction = (TraceAction)Enum.Parse(typeof(TraceAction), ViewState["filteraction"].ToString(), true);
                                }

                                break;
                            case 5:
                                // For filtering of Originating From User
                                if (ViewState["filteroriginatingfrom"] != null && ViewState["filteroriginatingfrom"].ToString().Trim() != "")
                                {
                                    HostName = ViewState["filteroriginatingfrom"].ToString().Trim();
                                }
                                break;
                            default:
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine("Warning: An exception occured while managing filtering in getAllDataIntegrityData() [" +
                            _subcat + "]: " + ex.Message, _cat);
                        
                        throw new Exception("Failed during filtering case statement");
                    }
                }
                
                #endregion


                #endregion

                #region Sort Checked
                // This sort mapping must match the one in DetailTableDataBind so that both grid
                // levels are ordered the same way.
                if (ViewState["sortingchosen"] != null)
                {
                    try
                    {
                        int intSortingChosen = int.Parse(ViewState["sortingchosen"].ToString());
                        int intSortingOrder = int.Parse(ViewState["sortingorder"].ToString());
                        switch (intSortingChosen)
                        {
                            case 0:
                                // Date Sorting
                                if (intSortingOrder == 0)
                                {
                                    sortColumn = SortColumn.DateDescending;
                                }
                                else
                                {
                                    sortColumn = SortColumn.DateAscending;
                                }
                                break;
                            case 1:

                                // Database Sorting
                                if (intSortingOrder == 0)
                                {
                                    sortColumn = SortColumn.DbNameAscending;
                                }
                                else
                                {
                                    sortColumn = SortColumn.DbNameDescending;
                                }

                                break;
                            case 2:

                                // Database User Sorting
                                if (intSortingOrder == 0)
                                {
                                    sortColumn = SortColumn.DbUserAscending;
                                }
                                else
                                {
                                    sortColumn = SortColumn.DbUserDescending;
                                }

                                break;
                            case 3:

                                // Action Sorting
                                if (intSortingOrder == 0)
                                {
                                    sortColumn = SortColumn.TraceActionAscending;
                                }
                                else
                                {
                                    sortColumn = SortColumn.TraceActionDescending;
                                }


                                break;
                            case 4:

                                // Originating From Sorting
                                if (intSortingOrder == 0)
                                {
                                    sortColumn = SortColumn.HostNameAscending;
                                }
                                else
                                {
                                    sortColumn = SortColumn.HostNameDescending;
                                }


                                break;
                            default:
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine("Warning: An exception occured while managing sorting in " +
                            "getAllDataIntegrityData() [" + _subcat + "]: " + ex.Message, _cat);

                        throw new Exception("Failed during sorting case statement");
                    }
                }
                #endregion

                #region Data Call
                // A failure while reading the server leaves null, the same as in the detail
                // binder.
                string strServer = null;
                try
                {
                    if (!blnPrintView)
                    {
                        strServer = comboServer.SelectedItem.Text.Equals("(localhost)", 
                            StringComparison.InvariantCultureIgnoreCase) ? string.Empty : comboServer.SelectedItem.Text;
                    }
                    else
                    {
                        strServer = (ViewState["server"].ToString().Equals("(localhost)", 
                            StringComparison.InvariantCultureIgnoreCase) ? string.Empty : ViewState["server"].ToString());
                    }
                }
                catch
                {
                    strServer = null;
                }


                // Every retrieval call below is made inside this using block.
                using (BradaTro.Ada.Security.AdaCallContext.Enter(true))
                {
                    AuditDataRetrieval objAuditDataRetrieval = AuditDataRetrieval.CreateInstance();

                    // When a groupby has occurred for date its ViewState["groupby"] == date else its for event
                    // Trouble is if it hasnt had group for date this wont initiallized
                    if (ViewState["groupby"] == null)
                    {
                        // Both a missing and an empty groupby fall back to event grouping, so the
                        // string comparisons below always see a value.
                        ViewState["groupby"] = "event";
                    }
                    else if (string.IsNullOrEmpty(ViewState["groupby"].ToString()))
                    {
                        ViewState["groupby"] = "event";
                    }

                    // Print mode always returns the full set on one page, with no paging offset.
                    if (blnPrintView)
                    {
                        // Event names need no query: the whole list, or only the filtered event,
                        // and the total is the name count.
                        if (ViewState["groupby"].ToString() == "event")
                        {
                            string[] events;
                            if (eventType == TraceEventType.None)
                            {
                                events = getListOFEventsName();
                            }
                            else
                            {
                                events = new string[1];
                                events[0] = Enum.GetName(typeof(TraceEventType), eventType);
                            }
                            total = events.Length;
                            return events;
                        }
                        else
                        {
                            // The first call, asking for 0 rows, supplies the total of matching
                            // dates.
                            dates = objAuditDataRetrieval.GetDIDateData(strServer, user: DbUser, db: DbName, originatingFrom: HostName,
                                eType: eventType, action: TraceAction,
                                dateFrom: startDate, dateTo: endDate,
                                sortCol: sortColumn,
                                offset: 1,
                                requestedCount: 0, totalCount: out total);
                            // Storing the total as the page size makes the caller set the grid's
                            // PageSize to it, so all dates print on one page.
                            intNumberOfItemsPerPage = total;
                            pageNumber = 0;
                            // A zero total returns null, which the callers replace with an empty
                            // array.
                            if (total == 0)
                            {
                                return null;
                            }
                            // The second call fetches exactly the total just reported, starting at
                            // offset 1.
                            dates = objAuditDataRetrieval.GetDIDateData(strServer, user: DbUser, db: DbName, originatingFrom: HostName,
                                eType: eventType, action: TraceAction,
                                dateFrom: startDate, dateTo: endDate,
                                sortCol: sortColumn,
                                offset: 1,
                                requestedCount: total, totalCount: out total);
                            return dates;
                        }
                    }
                    else
                    {
                        if (ViewState["groupby"].ToString() == "event")
                        {
                            // Becomes true only when the existence check below finds no records at
                            // all for the server.
                            bool noData = false;

                            if (checkIfNoDataAvail)
                            {
                                // The check ignores every filter and asks for one row; only the
                                // reported total is used, so an audit store without records shows
                                // no event groups at all.
                                List<DateTime> sampleData = objAuditDataRetrieval.GetDIDateData(strServer, user: null, db: null, originatingFrom: null,
                                    eType: TraceEventType.None, action: TraceAction.None,
                                    dateFrom: null, dateTo: null,
                                    sortCol: sortColumn,
                                    offset: 0,
                                    requestedCount: 1, totalCount: out total);
                                // Zero or a negative total counts as "no data"; the caller then
                                // binds an empty array and, when it asked for the check, disables
                                // the menus.
                                if (total <= 0)
                                {
                                    noData = true;
                                }
                            }

                            string[] events;
                            if (noData)
                            {
                                events = null;
                                total = 0;
                            }
                            else
                            {
                                // Event names are listed whether or not each event has records
                                // under the current filters; with an event filter only that one
                                // name is returned.
                                if (eventType == TraceEventType.None)
                                {
                                    events = getListOFEventsName();
                                }
                                else
                                {
                                    events = new string[1];
                                    events[0] = Enum.GetName(typeof(TraceEventType), eventType);
                                }
                                // total is the number of names, so the master pager counts event
                                // groups, not records.
                                total = events.Length;
                                
                            }
                            return events;
                            
                        }
                        else
                        {
                            // Normal date grouping fetches one page. The offset is 1-based, so
                            // page index 1 with 25 rows per page starts at offset 26.
                            dates = objAuditDataRetrieval.GetDIDateData(strServer, user: DbUser, db: DbName, originatingFrom: HostName,
                                eType: eventType, action: TraceAction,
                                dateFrom: startDate, dateTo: endDate,
                                sortCol: sortColumn,
                                offset: (pageNumber * intNumberOfItemsPerPage) + 1,
                                requestedCount: intNumberOfItemsPerPage, totalCount: out total);
                            // A zero total returns null so that the caller binds an empty list.
                            if (total == 0)
                            {
                                return null;
                            }
                            return dates;
                        }

                    }
                    
                }


                #endregion
            }
            catch (Exception ex)
            {
                // total must be assigned on this path too, so it is zeroed before the error is
                // reported.
                total = 0;

                // disableMenu is false here; callers decide for themselves whether an empty result
                // should lock the menus.
                DisplayException(ex, "An error occured while collecting data", "An error occurred getAllDataIntegrityData()", false);
                // Just incase if you need to bind data, you dont want it to crash if there is no data.                                    

                if (ViewState["groupby"] == null)
                {
                    // An empty collection of the type that matches the current grouping is
                    // returned, so the grid can still bind after an error.
                    return new string[] { };
                }
                else if (ViewState["groupby"].ToString() == "event")
                {
                    return new string[] { };
                }
                else
                {
                    return new List<DateTime>(0);
                }                
            }
        }


        /// <summary>
        /// Binds the master grid at the given page index without the existence check, menu
        /// disabling or print expansion that dataBindDataIntegrityDataGrid adds. It is used by
        /// Apply, master paging and the custom page jump.
        /// </summary>
        private void PopulateImportData(int pageIndex)
        {

            try
            {
                // Bind data to results datagrid
                int totalCount;
                // The page index reaches the retrieval offset only in date grouping; event
                // grouping always returns the full name list.
                object dataList = getAllDataIntegrityData(out totalCount, pageIndex, false);
                if (dataList == null)
                {
                    // End of data
                    // Need to return empty list - NET2 grid throws exception otherwise
                    dataList = new ImportData[] { };
                }


                // The page size is taken from the profile value, and the total from the retrieval,
                // for custom paging.
                RadDataIntegrityResultsGrid.DataSource = dataList;
                RadDataIntegrityResultsGrid.PageSize = intNumberOfItemsPerPage;
                RadDataIntegrityResultsGrid.VirtualItemCount = totalCount;
                RadDataIntegrityResultsGrid.DataBind();
            }
            catch (Exception ex)
            {
                DisplayException(ex, "An error occurred while populating data", "An error occurred while PopulateImportData()", false);
            }
        }

        #endregion

        #region GlobalExceptionHandler

        /// <summary>
        /// Raises the Exception event with the given error
        /// </summary>
        protected void DisplayException(Exception se)
        {
            try
            {
                // Handlers receive only the exception passed in; the four-argument overload passes
                // one that carries the user-facing message.
                if (Exception != null)
                {
                    Exception(this, se);
                }
            }
            catch (Exception ex)
            {
                // A failing handler is logged, and a new exception is thrown to the caller;
                // Page_Load and the click handlers call this from their catch blocks, so that
                // exception leaves those methods.
                System.Diagnostics.Trace.WriteLine("Error: An error occured in DisplayException() [" + _subcat + "]: " + ex.Message, _cat);
                throw new Exception("An error occured in DisplayException()");
            }
        }

        protected void DisplayException(Exception se, string strMessageToBeDisplayed, string strTitle, bool disableMenu)
        {
            try
            {
                // The technical title and the original message go only to the trace log.
                System.Diagnostics.Trace.WriteLine("Error: " + strTitle + " [" + _subcat + "]: " + se.Message, _cat);
                // The host receives only the user-facing text in a new exception, not the original
                // exception.
                DisplayException(new Exception(strMessageToBeDisplayed));
                // Print view never disables its menus, because setForPrintingView has already
                // hidden them.
                if (disableMenu && !blnPrintView)
                {
                    disableMenus();
                }
                
            }
            catch (Exception ex)
            {
                // We could go recursive here, but there is not too much point because if we cannot set this then there is something 
                // seriously wrong with the page.
                System.Diagnostics.Trace.WriteLine("Error: an error occured while displaying error message [" + _subcat + "]: " + ex.Message, _cat);
            }
        }

        /// <summary>
        /// Signature of the Exception event; sender is this control and se carries the message
        /// meant for the user.
        /// </summary>
        public delegate void ExceptionHandler(object sender, Exception se);

        #endregion

    }
}
