/*
 * Shows bulk-import audit records in a paged, sortable and filterable grid, and builds the client
 * script for a print preview of the same selection. On first load, OnInit fills the sort and
 * filter combo boxes and the database list. The apply button copies the current selections into
 * ViewState, and every fetch through getAllBulkImports reads its filter, sort and page from those
 * ViewState keys rather than from the controls. Grid paging, a custom go-to-page box and the apply
 * button all call PopulateImportData with a zero-based page index. In print view,
 * setForPrintingView stores the selections and sets blnPrintView, so paging is off and all
 * matching rows are fetched in one call. Failures are written to the trace and passed to the host
 * through the Exception event with a localized message.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace BradaTro.Web.UserControls
{
    public class audit_bulkimports_searchresults : System.Web.UI.UserControl
    {
        public delegate void ExceptionHandler(object sender, Exception se);
        /// <summary>
        /// Raised by DisplayException with the exception to show. The control only traces errors
        /// itself, so with no subscriber they reach nothing but the trace.
        /// </summary>
        public event ExceptionHandler Exception;

        /// <summary>
        /// Trace category passed to every Trace.WriteLine call in this control.
        /// </summary>
        private const string _cat = "auditBI";
        private const string _subcat = "ASCX";

        /// <summary>
        /// ASP.NET fills these protected fields from the controls with matching IDs in the markup.
        /// </summary>
        protected System.Web.UI.WebControls.PlaceHolder phScripts;
        protected System.Web.UI.WebControls.PlaceHolder phFilterSortingMenu;
        protected System.Web.UI.WebControls.PlaceHolder phAnimatedSortFilter;
        protected System.Web.UI.WebControls.Image imgStaticSortFilter;
        protected System.Web.UI.WebControls.PlaceHolder phAnimatedPrint;
        protected System.Web.UI.WebControls.Image imgStaticPrint;
        protected Telerik.WebControls.RadComboBox comboFilterList;
        protected Telerik.WebControls.RadComboBox comboFilterDateList;
        protected System.Web.UI.WebControls.PlaceHolder plhDateCondition;
        protected Telerik.WebControls.RadDatePicker txtDate;
        protected System.Web.UI.HtmlControls.HtmlGenericControl imgCalendar;
        protected Telerik.WebControls.RadComboBox comboFilterDB;
        protected Telerik.WebControls.RadComboBox comboSortBy;
        protected Telerik.WebControls.RadComboBox comboOrder;
        protected System.Web.UI.WebControls.Button btnApplySortingFiltering;
        protected Telerik.WebControls.RadAjaxPanel RadAjaxPanelFiltering;
        protected Telerik.WebControls.RadGrid RadBulkImportResultsGrid;
        protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;

        /// <summary>
        /// Localized label for the first entry of the database combo. Fields do not survive between
        /// requests, so OnInit sets it before DatabaseComboBind uses it, and Page_Load sets it
        /// again on every request.
        /// </summary>
        private string allDatabases = string.Empty;

        #region ArrayDeclaration
        /// <summary>
        /// These are resource keys, and their order fixes the combo indexes.
        /// comboSortBy_SelectedIndexChanged and getAllBulkImports read sort index 0, 1 and 2 as
        /// import date, archive store and amount imported.
        /// </summary>
        private string[] orderItemsList = new string[] { "/common_auditing.FilterSortEnum.ImportDate", "/common_auditing.FilterSortEnum.ArchiveStore", "/common_auditing.FilterSortEnum.AmountImported" };
        /// <summary>
        /// One two-entry order list exists for each sort column. Index 0 of each list maps in
        /// getAllBulkImports to DateDesc, DatabaseNameAsc and TotalMessagesDesc respectively.
        /// </summary>
        private string[] oldLateOrderItemList = new string[] { "/common_auditing.FilterSortEnum.LatestOnTop", "/common_auditing.FilterSortEnum.OldestOnTop" };
        private string[] AZOrderItemList = new string[] { "/searchresults_ascx.comboOrder.AOnTop", "/searchresults_ascx.comboOrder.ZOnTop" };
        private string[] bigSmallOrderItemList = new string[] { "/common_auditing.FilterSortEnum.BiggestOnTop", "/common_auditing.FilterSortEnum.SmallestOnTop" };
        /// <summary>
        /// Filter index 0 is the date filter and 1 is the archive-store filter. This matches the
        /// switch in getAllBulkImports and the visibility switch in
        /// comboFilterList_SelectedIndexChanged.
        /// </summary>
        private string[] filterItemList = new string[] { "/common_auditing.FilterSortEnum.ImportDate", "/common_auditing.FilterSortEnum.ArchiveStore" };
        /// <summary>
        /// getAllBulkImports maps indexes 0 to 3 to no date bounds, the single chosen day,
        /// everything before it and everything after it. Index 0 also hides plhDateCondition.
        /// </summary>
        private string[] filterDateItemList = new string[] { "/common_auditing.FilterSortEnum.Date_ANY", "/common_auditing.FilterSortEnum.Date_ISEXACTLY", "/common_auditing.FilterSortEnum.Date_ISBEFORE", "/common_auditing.FilterSortEnum.Date_ISAFTER" };
        #endregion

        #region PublicVariables
        /// <summary>
        /// After setupQueryString runs, this holds a complete client-side script call for the print
        /// action, not a bare query string.
        /// </summary>
        public string strQuerystring = "";
        /// <summary>
        /// -1 marks the page size as not yet read; intNumberOfItemsPerPage replaces it on first use
        /// in the request.
        /// </summary>
        private int NumberOfItemsPerPage = -1;

        /// <summary>
        /// ViewMaster instance containing supporting methods for pages using common controls (such as printing warnings).
        /// </summary>
        private ViewMaster _vm;

        /// <summary>
        /// The host must assign this before Page_Load when not in print view, because Page_Load
        /// calls it to register the combo boxes and the apply button. A null value makes that step
        /// throw, which ends in the generic page-load error.
        /// </summary>
        public ViewMaster vm
        {
            get { return _vm; }
            set { this._vm = value; }
        }

        /// <summary>
        /// Use this only for printing
        /// </summary>
        private bool blnPrintView = false;
        private CSHelper _settings;

        /// <summary>
        /// Defines on start handler to be assigned to AJAX grid and filtering panel at Page_Load()
        /// </summary>
        private string requestStartFunction;

        /// <summary>
        /// Defines OnEnd event to be assigned to AJAX grid and filtering panel at Page_Load()
        /// </summary>
        private string requestEndFunction;

       /// <summary>
        /// Defines on start handler to be assigned to AJAX grid and filtering panel at Page_Load()
        /// </summary>
        public string RequestStartFunction { set { requestStartFunction = value; } get { return requestStartFunction; } }

        /// <summary>
        /// Defines OnEnd event to be assigned to AJAX grid and filtering panel at Page_Load()
        /// </summary>
        public string RequestEndFunction { set { requestEndFunction = value; } get { return requestEndFunction; } }

        #endregion
        #region PageSizeManagement
        /// <summary>
        /// On first read, the page size comes from the profile property ResultsPP when it is
        /// present. A missing value, a value that is not an int (the cast throws and is caught) or
        /// a failing lookup all fall back to 25. The result is cached in NumberOfItemsPerPage for
        /// the rest of the request.
        /// </summary>
        private int intNumberOfItemsPerPage
        {
            get
            {
                if (NumberOfItemsPerPage < 0)
                {
                    // get the number of pages from the profile.
                    try { if (Context.Profile.GetPropertyValue("ResultsPP") != null) NumberOfItemsPerPage = (int)Context.Profile.GetPropertyValue("ResultsPP"); }
                    catch { }
                    // Still negative here means the profile gave nothing usable. For example, a
                    // stored -5 and a failed lookup both end as 25.
                    if (NumberOfItemsPerPage < 0)
                        NumberOfItemsPerPage = 25;
                }
                return NumberOfItemsPerPage;
            }
            set { NumberOfItemsPerPage = value; }
        }
        #endregion

        #region GetLocalisedStrings

        /// <summary>
        /// Localized text for an empty result set. This getter and the two below only look up
        /// strings in StringsProvider1.
        /// </summary>
        protected string GetNoRecordsText()
        {
            // return default text
            return StringsProvider1.GetString("/common_results.lblNoRecords");
        }
        protected string GetSortFilterTitle()
        {
            return StringsProvider1.GetString("/common_auditing.SortFilter.Title");
        }
        protected string GetPrintPreviewTitle()
        {
            return StringsProvider1.GetString("/common_auditing.PrintPreview.Title");
        }

        #endregion

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
        }

        /// <summary>
        /// Runs on every request, including postbacks and print view. It sets tooltips and the
        /// button text, reloads allDatabases and wires the client AJAX handlers; outside print view
        /// it then registers controls through vm and rebuilds the print script. Each inner block
        /// traces and rethrows, so any failure ends in the outer catch, which raises one generic
        /// localized error.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                try
                {
                    imgStaticSortFilter.ToolTip = GetSortFilterTitle();
                    imgStaticPrint.ToolTip = GetPrintPreviewTitle();
                    btnApplySortingFiltering.Text = ResourceHelper.GetApplySortingFiltering;
                    //Retrieves all databases string value
                    allDatabases = StringsProvider1.GetString("/common_auditing..AllDatabases");
                    // Customize the calendar 
                    ResourceHelper.Common.SetRADCalendarFastNavigationText(this.txtDate.Calendar);
                    // Attach the request start handler if it is assigned
                    if (requestStartFunction != null)
                    {
                        // The same start function goes to both the grid and the filtering panel,
                        // so an AJAX request from either one triggers it. When left null, neither
                        // control's handler is touched.
                        RadBulkImportResultsGrid.ClientSettings.ClientEvents.OnRequestStart = requestStartFunction;
                        RadAjaxPanelFiltering.ClientEvents.OnRequestStart = requestStartFunction;
                    }
                    // Attach the request end handler if it is assigned
                    if (requestEndFunction != null)
                    {
                        RadBulkImportResultsGrid.ClientSettings.ClientEvents.OnRequestEnd = requestEndFunction;
                        RadAjaxPanelFiltering.ClientEvents.OnResponseEnd = requestEndFunction;
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Warning: An exception from Page Load, attaching scripts to master file [ASCX]: " + ex.Message, _cat);
                    throw ex;
                }

                // Print view skips AJAX registration and the print script, because
                // setForPrintingView has hidden the menus they serve.
                if (!this.blnPrintView)
                {
                    #region AddAjaxControls
                    try
                    {
                        // Add ajax controls. Server-side code executed during the AJAX request can trigger controls to be added to the AJAX panel.
                        vm.AddAjaxControl(this.btnApplySortingFiltering);
                        vm.AddAjaxControl(this.comboFilterDateList);
                        vm.AddAjaxControl(this.comboFilterList);
                        vm.AddAjaxControl(this.comboOrder);
                        vm.AddAjaxControl(this.comboSortBy);
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine("Warning: An exception from Page Load, attaching controls to Ajax [ASCX]: " + ex.Message, _cat);
                        throw ex;
                    }
                    #endregion

                    #region CreateQueryString
                    try
                    {
                        // strQuerystring is a plain field lost between requests, so it is rebuilt
                        // on every non-print load from the selection stored in ViewState.
                        setupQueryString();
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine("Warning: An exception occured, while creating querystring in PageLoad() [ASCX]: " + ex.Message, _cat);
                        throw ex;
                    }
                    #endregion
                    System.Diagnostics.Trace.WriteLine("Info: Pageload, Data loaded to printview [ASCX]", _cat);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception from Page Load [ASCX]: " + ex.Message, _cat);
                // The original exception text only goes to the trace. The host receives a new
                // exception carrying the localized generic message.
                DisplayException(new Exception(StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingPage")));
            }
        }

        /// <summary>
        /// Runs before Page_Load. On the first request that is neither a postback nor print view,
        /// it fills the sort, order, filter and database combos, builds the print script and sets
        /// the date picker to today. On postbacks this block is skipped.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            try
            {
                ((System.ComponentModel.ISupportInitialize)StringsProvider1).BeginInit();
                ((System.ComponentModel.ISupportInitialize)StringsProvider1).EndInit();

                // The string provider's BeginInit/EndInit pair runs before base.OnInit and before
                // any GetString call in this method.
                base.OnInit(e);
                _settings = new CSHelper(Context);

                // blnPrintView is only true here if setForPrintingView was called before OnInit.
                // Otherwise a print page would also load the combos and build the print script.
                if (!this.Page.IsPostBack && !blnPrintView)
                {
                    #region InitialiseComboBoxInformation
                    try
                    {
                        // allDatabases must be set before LoadComboSortInformation, whose
                        // DatabaseComboBind uses it as the text of the first database entry.
                        allDatabases = StringsProvider1.GetString("/common_auditing..AllDatabases");
                        LoadComboSortInformation();
                        LoadComboFilterInformation();
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine("Warning: An exception occured while loading information to the combo boxes [ASCX]: " + ex.Message, _cat);
                        // Both loaders catch and report their own errors, so only a failure of the
                        // string lookup reaches this catch.
                        throw new Exception("An error occured while loading information to the combo boxes");
                    }
                    #endregion

                    // ViewState is empty on the first request, so this produces the warning-page
                    // script with no filter values.
                    setupQueryString();
                    //Defines filter date to current date for default filtering option (Import Date - Any)
                    this.txtDate.SelectedDate = DateTime.Today;                 

                }
            }
            catch (System.Exception se)
            {
                // The last argument disables the sort and print menus, so a failed initialisation
                // leaves only their static images.
                this.DisplayException(se, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileInitialisingPage"), "An error occcured during page initialisation OnInit()", true);
            }
        }

        protected void btnFilterdateimg_Click(object sender, System.Web.UI.ImageClickEventArgs e)
        {
            try { plhDateCondition.Visible = true; }
            catch (Exception ex)
            {
                // The false argument reports the error without swapping the menus to static
                // images.
                DisplayException(ex, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingMenuInfo"), "An error occured while loading the filterDate btnFilterdateimg_Click()", false);
            }
        }

        /// <summary>
        /// Outside print view, this is the only place that copies the combo and date selections
        /// into ViewState. Paging and the print script therefore keep using the last applied
        /// selection, even if the user changes a combo without applying.
        /// </summary>
        protected void btnApplySortingFiltering_Click(object sender, EventArgs e)
        {
            try
            {
                #region PopulateLocalViewState
                try
                {
                    // Indexes, not texts, are stored, so their meaning depends on the order of
                    // filterItemList, filterDateItemList, orderItemsList and the order lists.
                    ViewState["filterchosen"] = comboFilterList.SelectedIndex;
                    ViewState["filterdaterange"] = comboFilterDateList.SelectedIndex;
                    // The value, not the index, is stored because getAllBulkImports turns it into
                    // a Guid. The first entry, whose value is empty, leaves the database filter
                    // unset.
                    ViewState["filterdatabase"] = comboFilterDB.SelectedValue;
                    ViewState["filterdate"] = txtDate.SelectedDate;
                    ViewState["sortingchosen"] = comboSortBy.SelectedIndex;
                    ViewState["sortingorder"] = comboOrder.SelectedIndex;
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Warning: An exception occured while filling ViewState. Exception during btnApplySortingFiltering_Click(). [ASCX]: ", _cat);
                    throw ex;
                }
                #endregion
                // The grid goes back to its first page before fetching, because a new filter may
                // have fewer pages than the page being shown. PopulateImportData then fetches page
                // 0, and setupQueryString rebuilds the print script from the new ViewState.
                RadBulkImportResultsGrid.MasterTableView.CurrentPageIndex = 0;
                PopulateImportData(0);
                setupQueryString();
            }
            catch (Exception ex)
            {
                DisplayException(ex, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileApplyingSortFilter"), "Exception during btnApplySortingFiltering_Click()", true);
            }
        }

        /// <summary>
        /// Build the Querystring for the print preview page and sets the print preview button
        /// </summary>
        private void setupQueryString()
        {
            #region PopulateAndCreateQueryString
            try
            {
                // The filter date is split into day, month and year fields; for example, day 7 and
                // month 3 give filterdateD=7&filterdateM=3 followed by the year. The other keys
                // are read without null checks, so they must have been stored together, as
                // btnApplySortingFiltering_Click and setForPrintingView do. The database value is
                // URL-encoded because it is an arbitrary string.
                if (this.ViewState["filterdate"] != null)
                {
                    strQuerystring = "filterdateD={0}&filterdateM={1}&filterdateY={2}&filterchosen={3}&filterdaterange={4}&filterdatabase={5}&sortingchosen={6}&sortingorder={7}";
                    strQuerystring = string.Format(strQuerystring, ((DateTime)this.ViewState["filterdate"]).Day, ((DateTime)this.ViewState["filterdate"]).Month, ((DateTime)this.ViewState["filterdate"]).Year, this.ViewState["filterchosen"].ToString(), this.ViewState["filterdaterange"].ToString(), HttpUtility.UrlEncode(this.ViewState["filterdatabase"].ToString()), this.ViewState["sortingchosen"].ToString(), this.ViewState["sortingorder"].ToString());
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine("Info: Filter date was not found in the viewstate to generate the querystring. Invalid condition setupQueryString(). [ASCX]: ", _cat);
                    strQuerystring = "";
                }
                #region PrintButtonAssignment
                // Only two cases open auditing_bulkimport_printview.aspx directly in a new window:
                // a date filter other than Any (filterchosen 0 with filterdaterange above 0), or
                // an archive-store filter with a database chosen. Anything else goes through the
                // warning page with prntPg=2, carrying the same query. That includes nothing
                // applied yet, and filterchosen 1 with the first database entry.
                if (this.ViewState["filterchosen"] != null)
                {
                    if (((int)this.ViewState["filterchosen"] == 0 && (int)this.ViewState["filterdaterange"] > 0) ||
                        ((int)this.ViewState["filterchosen"] == 1 && this.ViewState["filterdatabase"].ToString() != String.Empty))
                    {
                        strQuerystring = String.Format("window.open('{0}', '_blank', 'toolbar=no, menubar=yes, status=yes, scrollbars=yes, resizable=yes')", "auditing_bulkimport_printview.aspx?" + strQuerystring);
                    }
                    else
                        strQuerystring = string.Format("openPrintPreviewPopupWindow('auditing_printpreview_warning.aspx?prntPg=2&{0}');", strQuerystring);
                }
                else
                    strQuerystring = string.Format("openPrintPreviewPopupWindow('auditing_printpreview_warning.aspx?prntPg=2&{0}');", strQuerystring);
                #endregion
            }
            catch (Exception ex)
            {
                // On any failure, the animated print placeholder is hidden and the static print
                // image shown, so the print action is no longer offered.
                System.Diagnostics.Trace.WriteLine("Warning: Exception while building the query string for the PrintPreview page. Invalid condition setupQueryString(). [ASCX]: " + ex.Message, _cat);
                phAnimatedPrint.Visible = false;
                imgStaticPrint.Visible = true;
            }
            #endregion
        }

        /// <summary>
        /// Retrieves the orderItemList array depending on which sorting option the user has chosen
        /// </summary>
        /// <param name="o"></param>
        /// <param name="e"></param>
        protected void comboSortBy_SelectedIndexChanged(object o, Telerik.WebControls.RadComboBoxSelectedIndexChangedEventArgs e)
        {
            try
            {
                // Refills comboOrder with the two order labels for the chosen sort column, so
                // order index 0 and 1 keep the meanings getAllBulkImports expects for that column.
                // An unexpected index is traced, and the current list is rebound unchanged.
                switch (comboSortBy.SelectedIndex)
                {
                    case 0:
                        ResourceHelper.ComboAssignLocalisedStrings(this.comboOrder, oldLateOrderItemList);
                        break;
                    case 1:
                        ResourceHelper.ComboAssignLocalisedStrings(this.comboOrder, AZOrderItemList);
                        break;
                    case 2:
                        ResourceHelper.ComboAssignLocalisedStrings(this.comboOrder, bigSmallOrderItemList);
                        break;
                    default:
                        System.Diagnostics.Trace.WriteLine("Warning: The order chosen is invalid at comboSortBy_SelectedIndexChanged(). comboSortBy.SelectedIndex is invalid: \"" + comboSortBy.SelectedIndex + "\" . [ASCX]: ", _cat);
                        break;
                }
                #region ReassignValuesToComboBox
                try
                {
                    comboOrder.DataBind();
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Warning: An exception occurred while loading sorting infomation. An error occured for comboSortBy_SelectedIndexChanged() while comboOrder.DataBind() [ASCX]: " + ex.Message, _cat);
                    // A DataBind failure is replaced by a generic exception, which the outer catch
                    // reports without disabling the menus.
                    throw new Exception("An error occurred while while comboOrder.DataBind()");
                }
                #endregion
            }
            catch (Exception ex)
            {
                DisplayException(ex, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingSortingInfo"), "An error occured for comboSortBy_SelectedIndexChanged()", false);
            }
        }

        protected void comboFilterList_SelectedIndexChanged(object o, Telerik.WebControls.RadComboBoxSelectedIndexChangedEventArgs e)
        {
            try
            {
                // Index 0 (date) shows the date-range combo, and shows plhDateCondition only when
                // a range other than Any is already chosen. Index 1 (archive store) shows the
                // database combo and hides both date controls. Only visibility changes here;
                // nothing is stored until the apply button runs.
                switch (comboFilterList.SelectedIndex)
                {
                    case 0:
                        comboFilterDateList.Visible = true;
                        comboFilterDB.Visible = false;
                        plhDateCondition.Visible = false;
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
                        comboFilterDB.Visible = true;
                        plhDateCondition.Visible = false;
                        break;
                    default:
                        System.Diagnostics.Trace.WriteLine("Warning: The filter chosen is invalid at comboFilterList_SelectedIndexChanged(). comboFilterList.SelectedIndex is invalid: \"" + comboFilterList.SelectedIndex + "\" . [ASCX]: ", _cat);
                        break;
                }
            }
            catch (Exception ex)
            {
                DisplayException(ex, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingFilteringInfo"), "An error occured while loading the filtering data comboFilterList_SelectedIndexChanged()", false);
            }

        }

        protected void comboFilterDateList_SelectedIndexChanged(object o, Telerik.WebControls.RadComboBoxSelectedIndexChangedEventArgs e)
        {
            try
            {
                // Any (index 0) needs no date, so plhDateCondition is hidden. Errors here are only
                // traced, not raised to the host.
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
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while comboFilterDateList_SelectedIndexChanged(). [ASCX]: " + ex.Message, _cat);
            }
        }

        protected void RadBulkImportResultsGrid_PageIndexChanged(object source, Telerik.WebControls.GridPageChangedEventArgs e)
        {
            try
            {
                // e.NewPageIndex is zero-based and goes straight to PopulateImportData, which
                // takes the filter and sort from ViewState and reports its own errors.
                PopulateImportData(e.NewPageIndex);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while RadBulkImportResultsGrid_PageIndexChanged(). [ASCX]: " + ex.Message, _cat);
            }
        }

        protected void RadBulkImportResultsGrid_ItemCreated(object sender, Telerik.WebControls.GridItemEventArgs e)
        {

            try
            {
                // The OwnerTableView check limits the go-to-page box to the pager of the top-level
                // table, so pagers of nested tables are left as they are. The box is two spacer
                // spans, a label, a text box and a submit button.
                if (e.Item is Telerik.WebControls.GridPagerItem && e.Item.OwnerTableView == RadBulkImportResultsGrid.MasterTableView)
                {
                    Telerik.WebControls.GridPagerItem pagerItem = e.Item as Telerik.WebControls.GridPagerItem;
                    pagerItem.PagerContentCell.Controls.Add(new LiteralControl("<span style='width:10px; height:18px;'></span>\n"));
                    pagerItem.PagerContentCell.Controls.Add(new LiteralControl("<span style='width:10px; height:18px;border-left:1px solid #aaaaaa;'></span>\n"));

                    Label lbl = new Label();
                    lbl.ID = "txtPageLabel";
                    lbl.Text = StringsProvider1.GetString("/common_auditing.txtPageLabel");
                    pagerItem.PagerContentCell.Controls.Add(lbl);
                    pagerItem.PagerContentCell.Controls.Add(new LiteralControl("\n"));

                    TextBox txt = new TextBox();
                    // This ID must stay in step with the FindControl call in
                    // RadBulkImportResultsGrid_ItemCommand, which reads the typed page number from
                    // it.
                    txt.ID = "txtPageInput";
                    txt.CssClass = "editbox";
                    txt.Width = 30;
                    // ElementInFocus is a script variable shared by these handlers. onmouseout
                    // removes the highlight only when the element is not the focused one, so a
                    // focused box keeps its style when the mouse leaves.
                    txt.Attributes["onfocus"] = "ElementInFocus=this; this.className='editbox editbox_focus'";
                    txt.Attributes["onblur"] = "ElementInFocus=null; this.className='editbox'";
                    txt.Attributes["onmouseover"] = "this.className='editbox editbox_focus'";
                    txt.Attributes["onmouseout"] = "if (ElementInFocus != this) {this.className='editbox';}";
                    txt.Style["text-align"] = "right";
                    pagerItem.PagerContentCell.Controls.Add(txt);
                    pagerItem.PagerContentCell.Controls.Add(new LiteralControl("\n"));

                    Button btn = new Button();
                    btn.ID = "butGotoPage";
                    btn.Text = StringsProvider1.GetString("/common_auditing.butGotoPage");
                    btn.CssClass = "button";
                    btn.Height = 20;
                    btn.Attributes["onfocus"] = "ElementInFocus=this; this.className='button button_highlight'";
                    btn.Attributes["onblur"] = "ElementInFocus=null; this.className='button'";
                    btn.Attributes["onmouseover"] = "this.className='button button_highlight'";
                    btn.Attributes["onmouseout"] = "if (ElementInFocus != this) {this.className='button';}";
                    btn.UseSubmitBehavior = true;
                    // The PageCustom command name is what RadBulkImportResultsGrid_ItemCommand
                    // checks to run the go-to-page logic.
                    btn.CommandName = "PageCustom";
                    pagerItem.PagerContentCell.Controls.Add(btn);
                }
            }
            catch (Exception ex)
            {
                DisplayException(ex, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingPageInfo"), "An error occured while creating custom pager in RadBulkImportResultsGrid_ItemCreated()", false);
            }
        }

        protected void RadBulkImportResultsGrid_ItemCommand(object sender, Telerik.WebControls.GridCommandEventArgs e)
        {
            try
            {
                //overview is to have bold when expanded
                if (e.CommandName == "ExpandCollapse")
                {
                    string normalCss = "font-weight:bold; color:#0000ff;";
                    string expandedCss = "";

                    // A row whose Expanded flag is still false when the command arrives gets the
                    // bold blue inline style; otherwise its style attribute is cleared.
                    if (!e.Item.Expanded)
                    {
                        e.Item.Attributes["style"] = normalCss;
                    }
                    else
                    {
                        e.Item.Attributes["style"] = expandedCss;
                    }
                }

                if (e.CommandName == "PageCustom")
                {// Go to page implementation
                    TextBox pageInput = e.Item.FindControl("txtPageInput") as TextBox;
                    int pageChoice;

                    // Input is one-based and checked against PageCount. For example, typing 3 with
                    // 5 pages sets CurrentPageIndex to 2 and fetches page index 2, while 0, 6 or
                    // non-numeric text does nothing.
                    if (pageInput != null && int.TryParse(pageInput.Text, out pageChoice))
                    {
                        if (pageChoice >= 1 && pageChoice <= RadBulkImportResultsGrid.MasterTableView.PageCount)
                        {
                            RadBulkImportResultsGrid.MasterTableView.CurrentPageIndex = (pageChoice - 1);
                            this.PopulateImportData(pageChoice - 1);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // The command name is included in the traced title, so a failure can be traced to
                // the command that caused it.
                DisplayException(ex, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingCertainDataInGrid"), "An error occurred in RadBulkImportResultsGrid_ItemCommand() command name: \"" + e.CommandName + "\"", false);
            }
        }

        /// <summary>
        /// Wraps the given text in a script element and adds it as a literal child of the grid, so
        /// it is output wherever the grid renders. The text is inserted as is, and failures are
        /// only traced.
        /// </summary>
        public void AttachClientScript(string script)
        {
            try
            {
                LiteralControl CheckScript = new LiteralControl(string.Format("<script type='text/javascript'>{0}</script>", script));
                RadBulkImportResultsGrid.Controls.Add(CheckScript);
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occurred in AttachClientScript(). SCRIPT: \"" + script + "\" [ASCX]: " + e.Message, _cat);
            }
        }
        /// <summary>
        /// Loads page index 0 with whatever filter and sort ViewState holds, and binds it. Unlike
        /// PopulateImportData, it also disables the sort and print menus when nothing is found.
        /// VirtualItemCount is the full match count, so with custom paging, 25 per page and 60
        /// matches, the grid offers 3 pages while holding only the first 25 rows.
        /// </summary>
        public void dataBindBulkDataGrid()
        {
            try
            {
                int total = 0;
                global::Store.Audit.ImportData[] auditDataArray = this.getAllBulkImports(out total, 0);
                // A null result is replaced by an empty array, so the grid still binds, just to no
                // rows.
                if (auditDataArray == null)
                {
                    auditDataArray = new global::Store.Audit.ImportData[0];
                    disableMenus();
                    System.Diagnostics.Trace.WriteLine("Info: Data requested but was found empty. Menu disabled[ASCX]: ", _cat);
                }
                if (auditDataArray.Length == 0)
                {
                    disableMenus();
                    System.Diagnostics.Trace.WriteLine("Info: Data requested but was found empty. Menu disabled[ASCX]: ", _cat);
                }
                this.RadBulkImportResultsGrid.DataSource = auditDataArray;
                RadBulkImportResultsGrid.PageSize = this.intNumberOfItemsPerPage;
                RadBulkImportResultsGrid.VirtualItemCount = total;
                RadBulkImportResultsGrid.DataBind();
            }
            catch (Exception ex)
            {
                this.DisplayException(ex, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingBindingData"), "An error occurred in dataBindBulkDataGrid()", true);
            }
        }

        /// <summary>
        /// Disables the clickable functionalities and displays in static text with no hyperlink
        /// </summary>
        private void disableMenus()
        {
            try
            {
                // In print view setForPrintingView has already hidden the menus, so nothing is
                // swapped. Otherwise the animated sort/filter and print placeholders give way to
                // their static images.
                if (!this.blnPrintView)
                {
                    this.phAnimatedSortFilter.Visible = false;
                    this.imgStaticSortFilter.Visible = true;
                    this.phAnimatedPrint.Visible = false;
                    this.imgStaticPrint.Visible = true;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occurred while disableMenus()[ASCX]: " + ex.Message, _cat);
            }
        }

        /// <summary>
        /// Distinguishes between this page for viewing purposes and that for printing purposes only
        /// </summary>
        /// <param name="filterChosen"></param>
        /// <param name="filterDateRange"></param>
        /// <param name="filterDatabase"></param>
        /// <param name="filterDate"></param>
        /// <param name="sortingChosen"></param>
        /// <param name="sortingOrder"></param>
        public void setForPrintingView(int filterChosen, int filterDateRange, string filterDatabase, DateTime filterDate, int sortingChosen, int sortingOrder)
        {
            try
            {
                // Must run before this control's OnInit and Page_Load, so that blnPrintView stops
                // them from loading combos, registering AJAX controls and building the print
                // script. The values go to the same ViewState keys that
                // btnApplySortingFiltering_Click writes, so getAllBulkImports reads both sources
                // the same way.
                phFilterSortingMenu.Visible = false;
                phScripts.Visible = false;

                blnPrintView = true;                
                // Paging is switched off so the grid shows every row that getAllBulkImports
                // fetches in its single print-view call.
                RadBulkImportResultsGrid.AllowCustomPaging=false;
                RadBulkImportResultsGrid.AllowPaging = false;

                //Gets the values from the querystring, for the filtering and saves them to the viewState to be used in getAllBulkImports() for the printing filtering
                ViewState["filterchosen"] = filterChosen;
                ViewState["filterdaterange"] = filterDateRange;
                ViewState["filterdatabase"] = filterDatabase;
                ViewState["filterdate"] = filterDate;
                ViewState["sortingchosen"] = sortingChosen;
                ViewState["sortingorder"] = sortingOrder;

            }
            catch (Exception ex)
            {
                this.DisplayException(ex, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileSettingPrinting"), "An error while setForPrintingView() while putting values to viewstate", false);
            }
        }

        /// <summary>
        /// Returns the Import Date value
        /// </summary>
        /// <param name="s">object to be converted to ImportData</param>
        /// <returns>Import Date string</returns>
        public string GetImportedOnValue(Object s)
        {
            try
            {
                // Anything that is not an ImportData, including null, gives an empty string. The
                // date is formatted through CultureHelper for the current request.
                global::Store.Audit.ImportData impData = s as global::Store.Audit.ImportData;
                if (impData == null) return "";

                return CultureHelper.GetDateString(Context, impData.Date, false);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An ecxeption occured while GetImportedOnValue() [ASCX]: " + ex.Message, _cat);
                return string.Empty;
            }
        }
        /// <summary>
        /// Returns the database value
        /// </summary>
        /// <param name="s">object to be converted to ImportData</param>
        /// <returns>Database string</returns>
        public string GetImportedIntoArchiveStoreValue(Object s)
        {
            try
            {
                global::Store.Audit.ImportData impData = s as global::Store.Audit.ImportData;
                if (impData == null) return "";

                // The archive-store name is HTML-encoded before it is returned, so a character
                // such as < in a name is shown as text rather than read as markup.
                return HttpUtility.HtmlEncode(impData.DbName);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An ecxeption occured while GetImportedIntoArchiveStoreValue() [ASCX]: " + ex.Message, _cat);
                return string.Empty;
            }
        }
        /// <summary>
        /// Returns the total amount imported value from the database
        /// </summary>
        /// <param name="s">object to be converted to ImportData</param>
        /// <returns>Amount imported string</returns>
        public string GetNumberOfImportedValuesValue(Object s)
        {
            try
            {
                global::Store.Audit.ImportData impData = s as global::Store.Audit.ImportData;
                if (impData == null) return "";

                // Non-ImportData input gives an empty string; otherwise the count is returned
                // through plain ToString.
                return impData.TotalMessages.ToString();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An ecxeption occured while GetNumberOfImportedValuesValue() [ASCX]: " + ex.Message, _cat);
                return string.Empty;
            }
        }

        private void LoadComboSortInformation()
        {
            // Loads the sort columns, the order labels that match sort index 0, and the database
            // list. Errors are reported with the menus disabled and are not rethrown.
            try
            {
                // Set items to srot by combobox
                ResourceHelper.ComboAssignLocalisedStrings(this.comboSortBy, orderItemsList);
                // Initialises values for combo order box
                ResourceHelper.ComboAssignLocalisedStrings(this.comboOrder, oldLateOrderItemList);
                // Initialises values for combo database box
                DatabaseComboBind();
            }
            catch (Exception ex)
            {
                DisplayException(ex, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingSortingComboBoxes"), "An error while LoadComboSortInformation() while loading array items", true);
            }
        }

        private void LoadComboFilterInformation()
        {
            try
            {
                // The filter and date-range items come from filterItemList and filterDateItemList,
                // so their indexes follow those arrays.
                ResourceHelper.ComboAssignLocalisedStrings(this.comboFilterList, filterItemList);
                ResourceHelper.ComboAssignLocalisedStrings(this.comboFilterDateList, filterDateItemList);
                
            }
            catch (Exception ex)
            {
                DisplayException(ex, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingFilteringComboBoxes"), "An error while LoadComboFilterInformation() while loading the filtering data", true);
            }
        }

        /// <summary>
        /// Initialises values for combo database box
        /// </summary>
        private int DatabaseComboBind()
        {
            // Returns the number of databases added, not counting the first entry: 0 when the list
            // is null, and -1 after a failure.
            int intReturnVal = 0;
            #region LoadDatabaseList
            try
            {
                System.Collections.Generic.Dictionary<string, string> dictionaryDatabases = this.getAllDatabases();
                int index = 0;
                this.comboFilterDB.Items.Clear();
                if (dictionaryDatabases != null)
                {
                    // The first item carries the allDatabases text and an empty value, which
                    // getAllBulkImports and setupQueryString treat as no database chosen. Each
                    // dictionary key becomes an item value and each dictionary value its text.
                    Telerik.WebControls.RadComboBoxItem rcbi = new Telerik.WebControls.RadComboBoxItem();
                    rcbi.Text = allDatabases;
                    rcbi.Value = "";
                    this.comboFilterDB.Items.Add(rcbi);
                    foreach (System.Collections.Generic.KeyValuePair<string, string> kvp in dictionaryDatabases)
                    {
                        rcbi = new Telerik.WebControls.RadComboBoxItem();
                        rcbi.Text = kvp.Value;
                        // Keys must be Guid strings, because getAllBulkImports passes the stored
                        // value to the Guid constructor, and a bad key makes the whole fetch fail.
                        rcbi.Value = kvp.Key;
                        this.comboFilterDB.Items.Add(rcbi);
                        index++;
                    }
                    // Defines the selected index in the combo box to "ALL"
                    this.comboFilterDB.SelectedIndex = 0;
                }
                else
                {
                    // With a null list, the combo stays empty, without even the first entry.
                    System.Diagnostics.Trace.WriteLine("Warning: The list of databases returned is null in function DatabaseComboBind() [ASCX]", _cat);
                }
                intReturnVal = index;
                
            }
            catch (Exception ex)
            {
                DisplayException(ex, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileCollectingTheListOfDBs"), "An error occured while adding the list of databases to comboFilterDB in function DatabaseComboBind()", true);
                intReturnVal = -1;
            }
            #endregion
            return intReturnVal;
        }

        /// <summary>
        /// Collects the list of databases
        /// </summary>
        /// <returns>Dictionary of the list of databases</returns>
        private System.Collections.Generic.Dictionary<string, string> getAllDatabases()
        {
            System.Collections.Generic.Dictionary<string, string> s;
            try
            {
                s = null;
                try
                {
                    // The filter dictionary is fetched inside an AdaCallContext scope that the
                    // using block disposes. If that fails, the raw exception goes to the Exception
                    // event and null is returned, which DatabaseComboBind treats as an empty list.
                    using (BradaTro.Ada.Security.AdaCallContext ctx = BradaTro.Ada.Security.AdaCallContext.Enter(true))
                    {
                        BradaTro.Store.AuditDataRetrieval audDataRet =  BradaTro.Store.AuditDataRetrieval.CreateInstance();
                        s = audDataRet.GetImportFilters();
                    }
                }
                catch (Exception ex)
                {
                    this.DisplayException(ex);
                }
                return s;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception thrown in function getAllDatabases() [ASCX]: " + ex.Message, _cat);
                s = null;
            }
            return s;
        }

        private global::Store.Audit.ImportData[] getAllBulkImports(out int total, int pageNumber)
        {
            // Turns the filter and sort held in ViewState into arguments for GetImportData and
            // fetches one page. With nothing applied, the defaults are: database left at its
            // default Guid, no date bounds, newest first, and the page size from
            // intNumberOfItemsPerPage. Any failure returns an empty array with total 0 and reports
            // the error to the host.
            System.Guid database = new Guid();
            DateTime? fromDate = null;
            DateTime? toDate = null;
            int numberOfItemsToRetrieve = this.intNumberOfItemsPerPage;
            global::Store.Audit.SortColumn sortOption = global::Store.Audit.SortColumn.DateDesc;
            global::Store.Audit.ImportData[] returnVal;
                
            try
            {
                //Filter condition
                if (this.ViewState["filterchosen"] != null)
                {
                    int filterOption;
                    try
                    {
                        // Values are parsed through ToString, so a boxed int and a numeric string
                        // both work.
                        filterOption = int.Parse(this.ViewState["filterchosen"].ToString());

                        switch (filterOption)
                        {
                            case 0://Date
                                // For a chosen day D, Exactly passes D as both bounds. Before
                                // passes a fixed early start and D minus one day, and After passes
                                // D plus one day up to the current time. For example, Before with
                                // D on the 10th gives an upper bound on the 9th. An index outside
                                // 0 to 3 leaves both bounds null, the same as Any.
                                if (this.ViewState["filterdaterange"] != null && this.ViewState["filterdate"] != null)
                                {
                                    int chosenFilterDate = int.Parse(this.ViewState["filterdaterange"].ToString());
                                    DateTime filterdate = (DateTime)this.ViewState["filterdate"];
                                    switch (chosenFilterDate)
                                    {
                                        case 0://Any
                                            fromDate = null;
                                            toDate = null;
                                            break;
                                        case 1://ISEXACTLY
                                            fromDate = filterdate;
                                            toDate = filterdate;
                                            break;
                                        case 2://ISBEFORE
                                            fromDate = new DateTime(1950, 1, 1);
                                            toDate = filterdate.AddDays(-1);
                                            break;
                                        case 3://ISAFTER
                                            fromDate = filterdate.AddDays(1);
                                            toDate = DateTime.Now;
                                            break;
                                    }
                                }
                                break;
                            case 1://Database
                                // The first database entry stores an empty value, so the database
                                // argument keeps its default. Any other value must parse as a
                                // Guid, or this step throws.
                                if (this.ViewState["filterdatabase"] != null && this.ViewState["filterdatabase"].ToString() != string.Empty)
                                {
                                    database = new Guid(this.ViewState["filterdatabase"].ToString());
                                }
                                break;
                            default:
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine("Warning: Failed while managing filtering in getAllBulkImports() [ASCX]: " + ex.Message, _cat);
                        // The parse or Guid error is replaced by a generic exception, which the
                        // outer catch turns into an empty result.
                        throw new Exception("Failed during filtering case statement");
                    }
                }

                //Sorting condition
                if (this.ViewState["sortingchosen"] != null)
                {
                    try
                    {
                        // sortingorder is read without a null check, so it must be stored whenever
                        // sortingchosen is, as both writers of ViewState do.
                        int sortingChoice = int.Parse(this.ViewState["sortingchosen"].ToString());
                        int sortingOrder = int.Parse(this.ViewState["sortingorder"].ToString());

                        // Order index 0 is always the first label of the list set by
                        // comboSortBy_SelectedIndexChanged: latest, A first, or biggest. An
                        // unexpected column index keeps the DateDesc default.
                        switch (sortingChoice)
                        {
                            case 0://Import Date
                                if (sortingOrder == 0)//latest on top
                                    sortOption = global::Store.Audit.SortColumn.DateDesc;
                                else//oldest on top
                                    sortOption = global::Store.Audit.SortColumn.DateAsc;
                                break;
                            case 1://Archive Store
                                if (sortingOrder == 0)//A-z Sort
                                    sortOption = global::Store.Audit.SortColumn.DatabaseNameAsc;
                                else//z-a Sort
                                    sortOption = global::Store.Audit.SortColumn.DatabaseNameDesc;
                                break;
                            case 2://Amount Imported
                                if (sortingOrder == 0)//Biggest on top
                                    sortOption = global::Store.Audit.SortColumn.TotalMessagesDesc;
                                else//Smallest on top
                                    sortOption = global::Store.Audit.SortColumn.TotalMessagesAsc;
                                break;
                            default:
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine("Warning: Failed while managing sorting in getAllBulkImports() [ASCX]: " + ex.Message, _cat);
                        throw new Exception("Failed during sorting case statement");
                    }
                }

                //Data Retrieval
                try
                {
                    using (BradaTro.Ada.Security.AdaCallContext ctx = BradaTro.Ada.Security.AdaCallContext.Enter(true))                    
                    {   
                        //get the total number of items to display.
                        BradaTro.Store.AuditDataRetrieval audDataRet = BradaTro.Store.AuditDataRetrieval.CreateInstance();
                        if (this.blnPrintView)
                        {
                            //to do the page count per page
                            returnVal = audDataRet.GetImportData(database, fromDate, toDate, sortOption, 1, 0, out total);
                            // Print view first asks for zero rows from position 1 only to learn
                            // the total, then requests that many rows, so the whole selection
                            // comes back in one page. If the total is 0, the page size is used
                            // instead.
                            if (total != 0) numberOfItemsToRetrieve = total;
                            pageNumber = 0;
                        }
                        else
                            numberOfItemsToRetrieve = intNumberOfItemsPerPage;

                        // The start position is one-based: page index 2 with 25 per page gives
                        // start 51 and a count of 25. In print view pageNumber was forced to 0, so
                        // start is 1.
                        returnVal = audDataRet.GetImportData(database, fromDate, toDate, sortOption, pageNumber * intNumberOfItemsPerPage + 1, numberOfItemsToRetrieve, out total);
                    }    
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Warning: Failed while while assigning sorting filtering in getAllBulkImports() [ASCX]: " + ex.Message, _cat);
                    // throw without an argument passes on the original exception, so the outer
                    // catch can still check whether it is a LocalizedException.
                    throw;
                }
            }
            catch (Exception ex)
            {
                returnVal = new global::Store.Audit.ImportData[0];
                total = 0;
                string errorMessage =StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileCollectingData");
                returnVal = new global::Store.Audit.ImportData[0];
                total = 0;
                // A LocalizedException supplies its own localized text in place of the generic
                // message. The menus are not disabled on this path.
                if ((ex as LANDETRO.Common.LocalizedException) != null)
                    errorMessage = ((LANDETRO.Common.LocalizedException)ex).GetLocalizedMessage();

                DisplayException(ex, errorMessage, "An error occurred getAllBulkImports()", false);
            }

            return returnVal;
        }

        private void PopulateImportData(int pageIndex)
        {
            try
            {
                int total = 0;

                // Fetches and binds one zero-based page for paging, go-to-page and apply. The page
                // size and full match count are set each time, so the grid's page count follows
                // the current filter; unlike dataBindBulkDataGrid, the menus are left alone when
                // nothing matches.
                RadBulkImportResultsGrid.DataSource = this.getAllBulkImports(out total, pageIndex);

                RadBulkImportResultsGrid.PageSize = this.intNumberOfItemsPerPage;
                RadBulkImportResultsGrid.VirtualItemCount = total;
                RadBulkImportResultsGrid.DataBind();
            }
            catch (Exception ex)
            {
                DisplayException(ex, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhilePopulatingData"), "An error occurred while PopulateImportData()", false);
            }
        }

        #region ExceptionHandlingFunctions
        protected void DisplayException(Exception se)
        {
            // The event is raised with se only when there is a subscriber. An exception from a
            // subscriber is traced and replaced by a generic one, which the four-argument overload
            // below catches.
            try
            { if (this.Exception != null) Exception(this, se); }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: An error occured in DisplayException() [ASCX]: " + ex.Message, _cat);
                throw new Exception("An error occured in DisplayException()");
            }
        }

        protected void DisplayException(Exception se, string strMessageToBeDisplayed, string strTitle, Boolean disableMenu)
        {
            try
            {                
                // Logs the title and the original message, then raises the event with a new
                // exception holding only strMessageToBeDisplayed. When asked, and not in print
                // view, it swaps the menus to their static images. Any error inside is only
                // traced.
                System.Diagnostics.Trace.WriteLine("Error: " + strTitle + " [ASCX]: " + se.Message, _cat);
                DisplayException(new Exception(strMessageToBeDisplayed));
                if (disableMenu && !blnPrintView)
                    disableMenus();
            }
            catch (Exception ex)
            { System.Diagnostics.Trace.WriteLine("Error: an error occured while displaying error message [ASCX]: " + ex.Message, _cat); }
        }
        #endregion
    }
}
