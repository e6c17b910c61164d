/*
 * Shows retention-policy results in a paged grid, one row per RetentionData record (date, archive
 * store name, rule name, message count), with sort and filter combo boxes and a print-preview
 * button. On the first non-print request OnInit fills the combos from the backend's retention
 * filters. Apply copies the chosen indices and values into ViewState, and getAllRetentionData
 * reads only that ViewState to turn them into store and rule Guids, a date range and a SortColumn
 * for AuditDataRetrieval.GetRetentionData. setupQueryString uses the same ViewState keys to build
 * the print button's JavaScript. In print view, setForPrintingView writes those keys itself and
 * turns off paging and menus. Every error goes to DisplayException, which hands it to the host
 * through the Exception event.
 */
#region

using System;
using System.Diagnostics;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using BradaTro.Ada.Security;
using Store.Audit;
using LANDETRO.Common;
using BradaTro.Store;
using Telerik.WebControls;
using System.Collections.Generic;

#endregion

namespace BradaTro.Web.UserControls
{
    /// <summary>
    /// A host page talks to this control through vm, RequestStartFunction, RequestEndFunction, the
    /// Exception event, setForPrintingView, dataBindRetentionDataGrid and the public Get...Value
    /// formatters, which each take a data item.
    /// </summary>
    public class audit_retentionpolicy_searchresults : UserControl
    {
        #region Constants

        /// <summary>
        /// Category string passed with every Trace.WriteLine in this control, so its trace lines
        /// can be filtered together.
        /// </summary>
        private const string _cat = "auditRP";
        private const string _subcat = "ASCX";

        #endregion

        #region Controls

        /// <summary>
        /// ASP.NET fills these protected fields from the controls in the matching markup that carry
        /// the same ID, so renaming a field means renaming that control's ID too.
        /// </summary>
        protected PlaceHolder phScripts;
        protected PlaceHolder phFilterSortingMenu;
        protected PlaceHolder phAnimatedSortFilter;
        protected Image imgStaticSortFilter;
        protected PlaceHolder phAnimatedPrint;
        protected Image imgStaticPrint;
        protected Label lblFilterBy;
        /// <summary>
        /// Position 0, 1 and 2 mean date, archive store and retention policy, as in filterItemList.
        /// Both getAllRetentionData and setupQueryString switch on this index.
        /// </summary>
        protected RadComboBox comboFilterList;
        /// <summary>
        /// Positions 0 to 3 mean any, is exactly, is before and is after, as in filterDateItemList.
        /// Position 0 hides the date picker.
        /// </summary>
        protected RadComboBox comboFilterDateList;
        protected PlaceHolder plhDateCondition;
        protected RadDatePicker txtDate;
        protected System.Web.UI.HtmlControls.HtmlGenericControl imgCalendar;
        /// <summary>
        /// Item values are database keys. getAllRetentionData parses them as Guids, and the first
        /// "all" item has an empty value, which means no store filter.
        /// </summary>
        protected RadComboBox comboFilterDB;
        /// <summary>
        /// Works like comboFilterDB: rule keys as values, parsed as Guids later, with an empty
        /// value on the first "all" item.
        /// </summary>
        protected RadComboBox comboFilterRule;
        protected Label lblSortBy;
        protected RadComboBox comboSortBy;
        /// <summary>
        /// Holds only two entries. Index 0 is the first entry of whichever pair
        /// comboSortBy_SelectedIndexChanged loaded, and getAllRetentionData turns it into a
        /// concrete SortColumn.
        /// </summary>
        protected RadComboBox comboOrder;
        protected Button btnApplySortingFiltering;
        protected RadAjaxPanel RadAjaxPanelFiltering;
        /// <summary>
        /// Bound with custom paging: each bind supplies one page of rows, and VirtualItemCount
        /// carries the full total so the pager can count pages.
        /// </summary>
        protected RadGrid RadRetentionResultsGrid;
        protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;

        #endregion

        #region Variables

        /// <summary>
        /// Created from the request context during OnInit.
        /// </summary>
        private CSHelper _settings;

        /// <summary>
        /// Only setForPrintingView sets this to true. When it is true, OnInit skips loading the
        /// combos, Page_Load skips Ajax wiring and the print script, rows get no click handler,
        /// errors leave the menus alone and the full result set is fetched.
        /// </summary>
        private bool blnPrintView = false;

        /// <summary>
        /// Backing field for vm. Page_Load registers the filter and sort controls with it for Ajax,
        /// so the host has to set it before Page_Load in non-print mode.
        /// </summary>
        private ViewMaster _vm;

        /// <summary>
        /// Names of client-side functions for the grid's and the Ajax panel's request events. While
        /// they are null, Page_Load leaves those events untouched.
        /// </summary>
        private string requestStartFunction;
        private string requestEndFunction;

        /// <summary>
        /// Localized text for the leading "all" item in the store and rule combos. It must be
        /// loaded before DatabaseComboBind and RulesComboBind run, because they copy it into the
        /// first item.
        /// </summary>
        private string allDatabases = string.Empty;
        private string allRules = string.Empty;

        /// <summary>
        /// Resource keys for comboSortBy. The position of each key is the sort index used by
        /// comboSortBy_SelectedIndexChanged and getAllRetentionData, so reordering it changes which
        /// column gets sorted.
        /// </summary>
        private readonly string[] orderItemsList = new[] {
            "/common_auditing.FilterSortEnum.Date",
            "/common_auditing.FilterSortEnum.ArchiveStore",
            "/common_auditing.FilterSortEnum.RetentionPolicy",
            "/common_auditing.FilterSortEnum.DeletedEmails"
        };

        /// <summary>
        /// Order pair for the date column. Index 0 (latest on top) becomes SortColumn.DateDesc.
        /// </summary>
        private readonly string[] oldLateOrderItemList = new[] {
            "/common_auditing.FilterSortEnum.LatestOnTop",
            "/common_auditing.FilterSortEnum.OldestOnTop"
        };

        /// <summary>
        /// Order pair shared by the archive store and retention policy columns. Index 0 (A on top)
        /// becomes an ascending name sort.
        /// </summary>
        private readonly string[] AZOrderItemList = new[] {
            "/searchresults_ascx.comboOrder.AOnTop",
            "/searchresults_ascx.comboOrder.ZOnTop"
        };

        /// <summary>
        /// Order pair for the deleted e-mails column. Index 0 (biggest on top) becomes
        /// SortColumn.TotalMessagesDesc.
        /// </summary>
        private readonly string[] bigSmallOrderItemList = new[] {
            "/common_auditing.FilterSortEnum.BiggestOnTop",
            "/common_auditing.FilterSortEnum.SmallestOnTop"
        };

        /// <summary>
        /// Has three entries whose positions 0 to 2 match the cases in
        /// comboFilterList_SelectedIndexChanged, setupQueryString and getAllRetentionData.
        /// </summary>
        private readonly string[] filterItemList = new[] {
            "/common_auditing.FilterSortEnum.Date",
            "/common_auditing.FilterSortEnum.ArchiveStore",
            "/common_auditing.FilterSortEnum.RetentionPolicy"
        };

        /// <summary>
        /// Has four entries whose positions 0 to 3 match the date-range cases in
        /// getAllRetentionData.
        /// </summary>
        private readonly string[] filterDateItemList = new[] {
            "/common_auditing.FilterSortEnum.Date_ANY",
            "/common_auditing.FilterSortEnum.Date_ISEXACTLY",
            "/common_auditing.FilterSortEnum.Date_ISBEFORE",
            "/common_auditing.FilterSortEnum.Date_ISAFTER"
        };

        /// <summary>
        /// Despite its name, once setupQueryString has run this holds a JavaScript call for the
        /// print button, either a window.open of the print view or an openPrintPreviewPopupWindow
        /// call, not a bare querystring.
        /// </summary>
        public string strQuerystring = "";

        #endregion

        #region Options

        /// <summary>
        /// -1 means the page size has not been read yet in this request. Any value of 0 or more is
        /// treated as already loaded.
        /// </summary>
        private int NumberOfItemsPerPage = -1;

        /// <summary>
        /// Reads the profile setting ResultsPP once per control instance and caches it. A missing
        /// profile value or a failing read or cast leaves -1, which falls back to 25. For example,
        /// a stored 50 gives 50 and a missing value gives 25. Only negative values fall back, so a
        /// stored 0 is returned as it is.
        /// </summary>
        private int intNumberOfItemsPerPage
        {
            get
            {
                if (NumberOfItemsPerPage < 0)
                {
                    try
                    {
                        // The null check comes first because unboxing a null to int would throw.
                        if (Context.Profile.GetPropertyValue("ResultsPP") != null)
                        {
                            NumberOfItemsPerPage = (int)Context.Profile.GetPropertyValue("ResultsPP");
                        }
                    }
                    catch { }

                    if (NumberOfItemsPerPage < 0)
                    {
                        NumberOfItemsPerPage = 25;
                    }
                }

                return NumberOfItemsPerPage;
            }

            // A value of 0 or more here skips the profile read. A negative value makes the next
            // get read the profile again.
            set
            {
                NumberOfItemsPerPage = value;
            }
        }

        #endregion

        #region handling of events

        /// <summary>
        /// The only path by which errors reach the host. If nothing has subscribed,
        /// DisplayException traces the error and the user sees nothing.
        /// </summary>
        public event ExceptionHandler Exception;

        public delegate void ExceptionHandler(object sender, Exception se);

        /// <summary>
        /// Must be set before Page_Load on non-print requests. Otherwise the AddAjaxControl calls
        /// throw, and the load ends with the generic page-load error.
        /// </summary>
        public ViewMaster vm
        {
            get { return _vm; }
            set { _vm = value; }
        }

        #endregion

        #region DirectVM Request start variables

        /// <summary>
        /// Page_Load assigns this to the grid's and panel's start events, so it only takes effect
        /// if it is set before Page_Load runs.
        /// </summary>
        public string RequestStartFunction
        {
            get { return requestStartFunction; }
            set { requestStartFunction = value; }
        }

        /// <summary>
        /// Used for the grid's OnRequestEnd but the panel's OnResponseEnd, so one client function
        /// serves both.
        /// </summary>
        public string RequestEndFunction
        {
            get { return requestEndFunction; }
            set { requestEndFunction = value; }
        }

        protected string GetNoRecordsText()
        {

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

        #region PageLoad

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
        }

        /// <summary>
        /// Runs on every request, postbacks included, after OnInit. Each inner block traces its own
        /// message and rethrows, so the outer catch reports a single localized message to the host.
        /// Wiring tooltips, strings and client events comes first; Ajax registration and the print
        /// script come after, and only outside print view.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                #region images and buttons

                try
                {
                    imgStaticSortFilter.ToolTip = GetSortFilterTitle();
                    imgStaticPrint.ToolTip = GetPrintPreviewTitle();

                    //sorting/ filtering
                    btnApplySortingFiltering.Text = ResourceHelper.GetApplySortingFiltering;

                    //strings
                    allDatabases = StringsProvider1.GetString("/common_auditing..AllDatabases");
                    allRules = StringsProvider1.GetString("/common_auditing..AllRules");

                    //calender
                    ResourceHelper.Common.SetRADCalendarFastNavigationText(txtDate.Calendar);

                    //set client Events
                    if (requestStartFunction != null)
                    {
                        RadRetentionResultsGrid.ClientSettings.ClientEvents.OnRequestStart = requestStartFunction;
                        RadAjaxPanelFiltering.ClientEvents.OnRequestStart = requestStartFunction;
                    }

                    if (requestEndFunction != null)
                    {
                        RadRetentionResultsGrid.ClientSettings.ClientEvents.OnRequestEnd = requestEndFunction;
                        RadAjaxPanelFiltering.ClientEvents.OnResponseEnd = requestEndFunction;
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Warning: An exception occured from Page Load, attaching scripts to master file: " + ex.Message, _cat);

                    throw ex;
                }
                #endregion

                #region Printing

                //only do this, if print mode is false
                if (!blnPrintView)
                {
                    //attach controls to ajax
                    try
                    {
                        // The six filter and sort controls, plus the apply button, are registered
                        // so their postbacks go through Ajax instead of a full page refresh.
                        vm.AddAjaxControl(btnApplySortingFiltering);

                        vm.AddAjaxControl(comboFilterDB);
                        vm.AddAjaxControl(comboFilterDateList);
                        vm.AddAjaxControl(comboFilterList);
                        vm.AddAjaxControl(comboFilterRule);

                        vm.AddAjaxControl(comboOrder);
                        vm.AddAjaxControl(comboSortBy);
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine("Warning: An exception occured from Page Load, attaching controls to Ajax [ASCX]: " + ex.Message, _cat);

                        throw ex;
                    }

                    //create the querystring for page, used by the Print Preview button
                    try
                    {
                        // Runs on every postback from the selections already in ViewState. Click
                        // handlers run after Page_Load, so an apply click calls this again once
                        // the new selections are saved.
                        setupQueryString();
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine("Warning: An exception occured, while creating querystring in PageLoad() [ASCX]: " + ex.Message, _cat);

                        throw ex;
                    }

                    System.Diagnostics.Trace.WriteLine("Info: Pageload, Data loaded to printview [ASCX]", _cat);
                }
                #endregion
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured from Page Load [ASCX]: " + ex.Message, _cat);

                // The host receives only a new exception that carries the localized text. The
                // original message appears only in the trace line above.
                DisplayException(new Exception(StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingPage")));
            }
        }
        #endregion

        #region PageInit

        /// <summary>
        /// StringsProvider1 gets its BeginInit/EndInit before any GetString call in this control.
        /// On the first non-print request this method binds every combo and sets the default date.
        /// ASP.NET loads ViewState only after Init, and on a first request there is none, so
        /// setupQueryString here finds no filter date. It produces an empty querystring and the
        /// warning-page script
        /// openPrintPreviewPopupWindow('auditing_printpreview_warning.aspx?prntPg=6&amp;').
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            try
            {
                ((System.ComponentModel.ISupportInitialize)StringsProvider1).BeginInit();
                ((System.ComponentModel.ISupportInitialize)StringsProvider1).EndInit();

                base.OnInit(e);

                _settings = new CSHelper(Context);

                // Postbacks keep the combo items in their own state, and print view has no menu,
                // so the backend lookups are made only on the first non-print request.
                if ((!Page.IsPostBack) && (!blnPrintView))
                {
                    allDatabases = StringsProvider1.GetString("/common_auditing..AllDatabases");
                    allRules = StringsProvider1.GetString("/common_auditing..AllRules");

                    LoadComboSortInformation();
                    LoadComboFilterInformation();


                    //setting up value
                    setupQueryString();

                    // Only a default for the picker. The filter date reaches ViewState, and so the
                    // query, only when Apply is clicked.
                    txtDate.SelectedDate = DateTime.Today;

                }
            }
            catch (Exception ex)
            {
                // Passes true so that the sort/filter and print icons switch to their static
                // images after a failed initialisation.
                DisplayException(ex,
                    StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileInitialisingPage"),
                    "An error occcured during page initialisation OnInit()",
                    true);
            }
        }
        #endregion

        #region Filtering Callback functions

        /// <summary>
        /// Only shows the date-condition placeholder. Nothing is saved or queried until Apply is
        /// clicked.
        /// </summary>
        protected void btnFilterdateimg_Click(object sender, ImageClickEventArgs e)
        {
            try
            {
                plhDateCondition.Visible = true;
            }
            catch (Exception ex)
            {
                DisplayException(ex,
                    StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingMenuInfo"),
                    "An error occured while loading the filterDate btnFilterdateimg_Click()",
                    false);
            }
        }

        /// <summary>
        /// Filtering and sorting only take effect here. Data loading and the print script read
        /// ViewState rather than the controls, so a combo change without Apply affects neither. The
        /// steps run in order: save the selections, rebind from page 0, then rebuild the print
        /// script from the new values.
        /// </summary>
        protected void btnApplySortingFiltering_Click(object sender, EventArgs e)
        {
            try
            {
                //saving viewstates not saved in the form.
                try
                {
                    //fv
                    this.ViewState["filterchosen"] = comboFilterList.SelectedIndex;
                    // Indices are stored as boxed ints because setupQueryString casts them
                    // straight to int. Store and rule keep SelectedValue strings, where an empty
                    // string means "all". SelectedDate is a DateTime?, so an empty picker stores
                    // null, which setupQueryString treats as "no querystring".
                    this.ViewState["filterdaterange"] = comboFilterDateList.SelectedIndex;
                    this.ViewState["filterdatabase"] = comboFilterDB.SelectedValue;
                    this.ViewState["filterdate"] = txtDate.SelectedDate;
                    this.ViewState["filterrule"] = comboFilterRule.SelectedValue;

                    this.ViewState["sortingchosen"] = comboSortBy.SelectedIndex;
                    this.ViewState["sortingorder"] = comboOrder.SelectedIndex;
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Warning: An exception occured in btnApplySortingFiltering_Click(), applying sorting and filtering event, saving values to viewstate [ASCX]: " + ex.Message, _cat);

                    throw ex;
                }

                //3. populating and binding the data
                try
                {
                    // A new filter can change the page count, so the grid goes back to its first
                    // page before the rebind.
                    RadRetentionResultsGrid.MasterTableView.CurrentPageIndex = 0;
                    PopulateImportData(0);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Warning: An exception occured while applying sorting and filtering event, populating data [ASCX]: " + ex.Message, _cat);

                    throw ex;
                }

                //4. setting the querystring
                setupQueryString();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured from User Audit Trail Control, applying sorting and filtering event [ASCX]: " + ex.Message, _cat);

                DisplayException(new Exception(StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileApplyingSortFilter")));
            }
        }

        /// <summary>
        /// Builds the querystring from ViewState only when a filter date exists, then chooses the
        /// button script. If the chosen filter actually narrows the results, the print view opens
        /// directly; otherwise the warning page opens with the querystring appended. For example,
        /// filterchosen 1 with a non-empty store opens auditing_retentionpolicy_printview.aspx.
        /// Filterchosen 0 with date range 0 (any) goes to the warning page. Any exception, such as
        /// a missing ViewState key, keeps the previous value and shows the static print image.
        /// </summary>
        private void setupQueryString()
        {
            try
            {
                //fv
                if (this.ViewState["filterdate"] != null)
                {
                    // Placeholders 0 to 8 are filled in this order: day, month and year of the
                    // date, filter index, date range, rule, database, sort index and sort order.
                    strQuerystring = "filterdateD={0}&filterdateM={1}&filterdateY={2}&filterchosen={3}&filterdaterange={4}&filterrule={5}&filterdatabase={6}&sortingchosen={7}&sortingorder={8}";

                    strQuerystring = string.Format(strQuerystring,
                        ((DateTime)this.ViewState["filterdate"]).Day,
                        ((DateTime)this.ViewState["filterdate"]).Month,
                        ((DateTime)this.ViewState["filterdate"]).Year,
                        this.ViewState["filterchosen"].ToString(),
                        this.ViewState["filterdaterange"].ToString(),
                        HttpUtility.UrlEncode(this.ViewState["filterrule"].ToString()),
                        HttpUtility.UrlEncode(this.ViewState["filterdatabase"].ToString()),
                        this.ViewState["sortingchosen"].ToString(),
                        this.ViewState["sortingorder"].ToString());
                }
                else
                {
                    strQuerystring = "";

                    System.Diagnostics.Trace.WriteLine("Info: Filter date was not found in the viewstate to generate the querystring. Invalid condition setupQueryString(). [ASCX]", _cat);
                }

                //see if the page should be printed.
                //contains details such as if filter is true, then what dates there must be
                if (this.ViewState["filterchosen"] != null)
                    if ((((int)this.ViewState["filterchosen"]) == 0 && ((int)this.ViewState["filterdaterange"] > 0)) ||
                        ((int)this.ViewState["filterchosen"] == 1 && this.ViewState["filterdatabase"].ToString() != string.Empty) ||
                        ((int)this.ViewState["filterchosen"] == 2 && this.ViewState["filterrule"].ToString() != string.Empty)
                        )
                    {
                        // The print view gets the querystring after its "?" and opens in a new
                        // window with its own toolbar and scroll settings.
                        strQuerystring = string.Format("window.open('{0}', '_blank', 'toolbar=no, menubar=yes, status=yes, scrollbars=yes, resizable=yes')",
                            "auditing_retentionpolicy_printview.aspx?" + strQuerystring);
                    }
                    else
                    {
                        // The current querystring follows the fixed prntPg parameter, so the
                        // warning page receives the same filter values as the print view would.
                        strQuerystring = string.Format("openPrintPreviewPopupWindow('auditing_printpreview_warning.aspx?prntPg=6&{0}');", strQuerystring);
                    }
                else
                {
                    strQuerystring = string.Format("openPrintPreviewPopupWindow('auditing_printpreview_warning.aspx?prntPg=6&{0}');", strQuerystring);
                }

            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: Exception while building the query string for the PrintPreview page. Invalid condition setupQueryString(). [ASCX]: " + ex.Message, _cat);

                // The print icon falls back to its static image whenever the script could not be
                // built.
                phAnimatedPrint.Visible = false;
                imgStaticPrint.Visible = true;
            }
        }
        #endregion

        #region combo filter functions

        /// <summary>
        /// Refills comboOrder with the order pair that fits the chosen column. Store (1) and policy
        /// (2) share the A–Z pair. An index outside 0 to 3 leaves the existing items in place but
        /// still binds them. Nothing is saved to ViewState here; that happens only on Apply.
        /// </summary>
        protected void comboSortBy_SelectedIndexChanged(object o, Telerik.WebControls.RadComboBoxSelectedIndexChangedEventArgs e)
        {
            try
            {

                switch (comboSortBy.SelectedIndex)
                {
                    case 0:
                        //oldestontop and latestontop
                        ResourceHelper.ComboAssignLocalisedStrings(comboOrder, oldLateOrderItemList);
                        break;
                    case 1:
                        //AZ
                        ResourceHelper.ComboAssignLocalisedStrings(comboOrder, AZOrderItemList);
                        break;
                    case 2:
                        //AZ
                        ResourceHelper.ComboAssignLocalisedStrings(comboOrder, AZOrderItemList);
                        break;
                    case 3:
                        //biggest and smallest
                        ResourceHelper.ComboAssignLocalisedStrings(comboOrder, bigSmallOrderItemList);
                        break;
                }

                //bind into the ascx
                try
                {
                    comboOrder.DataBind();
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Warning: An exception occured while loading sorting infomation. An error occured for comboSortBy_SelectedIndexChanged() while comboOrder.DataBind() [ASCX]: " + ex.Message, _cat);

                    // Replaced with a generic exception so the outer catch reports the localized
                    // sorting message.
                    throw new Exception("An error occurred while while comboOrder.DataBind()");
                }

            }
            catch (Exception ex)
            {
                DisplayException(ex,
                    StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingSortingInfo"),
                    "An error occured for comboSortBy_SelectedIndexChanged()",
                    false);
            }
        }

        /// <summary>
        /// Shows exactly one filter input for the chosen filter: date range, store combo or rule
        /// combo. The date picker is hidden first and then shown again only when the date filter
        /// uses a range other than "any". An index outside 0 to 2 changes nothing.
        /// </summary>
        protected void comboFilterList_SelectedIndexChanged(object o, Telerik.WebControls.RadComboBoxSelectedIndexChangedEventArgs e)
        {
            try
            {

                switch (comboFilterList.SelectedIndex)
                {
                    case 0:
                        comboFilterDateList.Visible = true;
                        comboFilterDB.Visible = false;
                        plhDateCondition.Visible = false;
                        comboFilterRule.Visible = false;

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
                        comboFilterRule.Visible = false;


                        break;

                    case 2:
                        comboFilterDateList.Visible = false;
                        comboFilterDB.Visible = false;
                        plhDateCondition.Visible = false;
                        comboFilterRule.Visible = true;

                        break;
                }
            }
            catch (Exception ex)
            {
                DisplayException(ex,
                    StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingFilteringInfo"),
                    "An error occured while loading the filtering data comboFilterList_SelectedIndexChanged()",
                    false);
            }
        }

        /// <summary>
        /// The date picker is needed only for "is exactly", "is before" and "is after", which are
        /// indices 1 to 3.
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
                DisplayException(ex,
                    StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileSettingFilteringInfo"),
                    string.Format("Exception while setting phlDateCondition visibility for comboFilterDateList.SelectedIndex:{0} comboFilterDateList_SelectedIndexChanged()", comboFilterDateList.SelectedIndex),
                    false);
            }
        }

        #endregion

        #region data grid functions

        /// <summary>
        /// e.NewPageIndex is zero-based. The filters come from ViewState, so paging keeps the last
        /// applied filter even if the combos have been changed since.
        /// </summary>
        protected void RadRetentionResultsGrid_PageIndexChanged(object source, Telerik.WebControls.GridPageChangedEventArgs e)
        {
            try
            {
                //so when the user changes pages, refresh of the data will happen too
                PopulateImportData(e.NewPageIndex);
            }
            catch (Exception ex)
            {
                DisplayException(ex,
                    StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileRetreivingDataForNewPage"),
                    string.Format("Exception while changing page index to:{0} RadRetentionResultsGrid_PageIndexChanged()", e.NewPageIndex),
                    false);
            }
        }

        /// <summary>
        /// Runs for every grid item but adds controls only to the master table's pager. The label,
        /// textbox and button are created again each time items are built, so they exist on the
        /// postback when their command is handled. Their fixed IDs let ItemCommand find the textbox
        /// in the same pager item.
        /// </summary>
        protected void RadRetentionResultsGrid_ItemCreated(object sender, GridItemEventArgs e)
        {
            try
            {
                if (e.Item is GridPagerItem && (e.Item.OwnerTableView == RadRetentionResultsGrid.MasterTableView))
                {
                    GridPagerItem pager = (e.Item as GridPagerItem);

                    //add page number dropdown and goto button to standard telerik pager
                    pager.PagerContentCell.Controls.Add(new LiteralControl("<span style='width:10px; height:18px;'></span>\n"));
                    pager.PagerContentCell.Controls.Add(new LiteralControl("<span style='width:10px; height:18px;border-left:1px solid #aaaaaa;'></span>\n"));

                    //label
                    Label txtPageLabel = new Label();
                    txtPageLabel.ID = "txtPageLabel";
                    txtPageLabel.Text = StringsProvider1.GetString("/common_auditing.txtPageLabel");
                    pager.PagerContentCell.Controls.Add(txtPageLabel);
                    pager.PagerContentCell.Controls.Add(new LiteralControl("\n"));

                    //textbox
                    TextBox txtPageInput = new TextBox();
                    txtPageInput.ID = "txtPageInput";
                    txtPageInput.CssClass = "editbox";
                    txtPageInput.Width = 30;
                    // These handlers rely on a client-side ElementInFocus variable. It keeps the
                    // highlight on a focused box when the mouse leaves it.
                    txtPageInput.Attributes["onfocus"] = "ElementInFocus=this; this.className='editbox editbox_focus'";
                    txtPageInput.Attributes["onblur"] = "ElementInFocus=null; this.className='editbox'";
                    txtPageInput.Attributes["onmouseover"] = "this.className='editbox editbox_focus'";
                    txtPageInput.Attributes["onmouseout"] = "if (ElementInFocus != this) {this.className='editbox';}";

                    txtPageInput.Style["text-align"] = "right";
                    pager.PagerContentCell.Controls.Add(txtPageInput);
                    pager.PagerContentCell.Controls.Add(new LiteralControl("\n"));

                    //button
                    Button butGotoPage = new Button();
                    butGotoPage.ID = "butGotoPage";
                    butGotoPage.Text = StringsProvider1.GetString("/common_auditing.butGotoPage");
                    butGotoPage.CssClass = "button";
                    butGotoPage.Height = 20;
                    butGotoPage.Attributes["onfocus"] = "ElementInFocus=this; this.className='button button_highlight'";
                    butGotoPage.Attributes["onblur"] = "ElementInFocus=null; this.className='button'";
                    butGotoPage.Attributes["onmouseover"] = "this.className='button button_highlight'";
                    butGotoPage.Attributes["onmouseout"] = "if (ElementInFocus != this) {this.className='button';}";

                    // Clicking the button sends the PageCustom command, which
                    // RadRetentionResultsGrid_ItemCommand handles by reading the textbox in the
                    // same pager item.
                    butGotoPage.UseSubmitBehavior = true;
                    butGotoPage.CommandName = "PageCustom";

                    pager.PagerContentCell.Controls.Add(butGotoPage);
                }
            }
            catch (Exception ex)
            {
                DisplayException(ex,
                    StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileAttachingDataToGrid"),
                    "Exception while RadRetentionResultsGrid_ItemCreated()",
                    false);
            }
        }

        /// <summary>
        /// Handles row expand styling and the custom go-to-page command from the pager. Any other
        /// command passes through untouched.
        /// </summary>
        protected void RadRetentionResultsGrid_ItemCommand(object sender, GridCommandEventArgs e)
        {
            try
            {
                if (e.CommandName == "ExpandCollapse")
                {
                    string strCSSItemBold = "font-weight:bold; color:#0000ff;";
                    string strCSSItemNoBold = "";

                    // When Expanded is still false as the command arrives, the row is styled bold
                    // and blue; otherwise its inline style is cleared.
                    if (!e.Item.Expanded)
                    {
                        e.Item.Attributes["style"] = strCSSItemBold;
                    }
                    else
                    {
                        e.Item.Attributes["style"] = strCSSItemNoBold;
                    }
                }

                // The user types a one-based page number, which becomes a zero-based index. For
                // example, entering 3 with PageCount 5 sets CurrentPageIndex to 2 and loads page
                // 2. Input of 0, 6 or text that is not a number is ignored without any message.
                if (e.CommandName == "PageCustom")
                {
                    TextBox txtPageInput = e.Item.FindControl("txtPageInput") as TextBox;
                    int page;

                    if (txtPageInput != null && int.TryParse(txtPageInput.Text, out page))
                    {
                        if (page >= 1 && page <= RadRetentionResultsGrid.MasterTableView.PageCount)
                        {
                            RadRetentionResultsGrid.MasterTableView.CurrentPageIndex = page - 1;
                            PopulateImportData(page - 1);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DisplayException(ex, 
                    StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileAttachingDataToGrid"),
                    "Exception while RadRetentionResultsGrid_ItemCommand()",
                    false);
            }
        }

        /// <summary>
        /// For each RetentionData row, builds the key=value pairs for the detail popup. Each value
        /// is Base64-encoded, the pairs are joined with "|", and the whole string is Base64-encoded
        /// again. For example, a day of 7 becomes "7", then the UTF-16 bytes 37 00, then "NwA=".
        /// The row gets an onclick that opens the detail page only outside print view.
        /// </summary>
        protected void RadRetentionResultsGrid_ItemDataBound(object sender, GridItemEventArgs e)
        {
            try
            {
                if (e.Item.DataItem is RetentionData)
                {
                    RetentionData retdata = e.Item.DataItem as RetentionData;

                    string strBeginning = "dateD={0}|dateM={1}|dateY={2}|store={3}|rule={4}|delemails={5}";
                    strBeginning = string.Format(strBeginning,
                        toBase64(retdata.Date.Day.ToString()),
                        toBase64(retdata.Date.Month.ToString()),
                        toBase64(retdata.Date.Year.ToString()),
                        toBase64(retdata.DbName.ToString()),
                        toBase64(retdata.RuleName),
                        toBase64(retdata.TotalMessages.ToString()));
                    strBeginning = toBase64(strBeginning);

                    //retention view popup
                    string pageToLoad = "auditing_retentionpolicyview.aspx?";
                    string finalPage = pageToLoad + strBeginning;
                    string js = "openWindow('{0}')";

                    //grid click item expand
                    if (!blnPrintView)
                    {
                        e.Item.Attributes["onclick"] = string.Format(js, finalPage);
                    }

                }
            }
            catch (Exception ex)
            {
                DisplayException(ex,
                    StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileBindingDataToGrid"), 
                    "An error occurred in RadRetentionResultsGrid_ItemDataBound()",
                    false);
            }
        }
        #endregion

        #region helper functions

        /// <summary>
        /// Encodes the UTF-16 little-endian bytes (Encoding.Unicode) as Base64, so a decoder has to
        /// use Encoding.Unicode as well. An empty string gives an empty result. A null input throws
        /// on value.Length, which is traced, and the method returns null.
        /// </summary>
        private string toBase64(string value)
        {
            try
            {
                // Get the bytes representing the string
                byte[] bytes = new byte[value.Length];
                bytes = System.Text.Encoding.Unicode.GetBytes(value);

                // Convert the bytes to a base64-encoded string
                // To decode, use the System.Convert.FromBase64String(string) method.
                return System.Convert.ToBase64String(bytes);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured occured while toBase64(). [ASCX]: " + ex.Message, _cat);

                return null;
            }
        }

        #endregion

        #region Attach Client Scripts

        /// <summary>
        /// Attaches a javascript script to be rendered with the user control.
        /// </summary>
        /// <param name="script">The script to be attached</param>
        public void AttachClientScript(string script)
        {
            // The script text goes between the script tags verbatim and is added to the grid's
            // child controls, so it renders inside the grid. Failures are only traced.
            try
            {
                LiteralControl ctrlScript = new LiteralControl(
                    string.Format("<script type='text/javascript'>{0}</script>", script));

                RadRetentionResultsGrid.Controls.Add(ctrlScript);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception was found in AttachClientScript() [ASCX]: " + ex.Message, _cat);
            }
        }
        #endregion

        #region Binding data to grid

        /// <summary>
        /// Host entry point for the first load. It always fetches page 0 with the current ViewState
        /// filters. A null result becomes an empty array so the grid can still bind. No rows
        /// switches the menus to their static icons. Unlike PopulateImportData, the error path
        /// prefers a LocalizedException's own localized message over the generic one.
        /// </summary>
        public void dataBindRetentionDataGrid()
        {
            int total = 0;

            RetentionData[] retdata = null;

            try
            {
                retdata = getAllRetentionData(out total, 0);

                if (retdata == null)
                {
                    retdata = new RetentionData[0];
                }

                if (retdata.Length == 0)
                {
                    disableMenus();
                }

                RadRetentionResultsGrid.DataSource = retdata;
                // PageSize has to match the page size getAllRetentionData used for its start
                // offset, so both come from intNumberOfItemsPerPage.
                RadRetentionResultsGrid.PageSize = intNumberOfItemsPerPage;
                RadRetentionResultsGrid.VirtualItemCount = total;
                RadRetentionResultsGrid.DataBind();
            }
            catch (Exception ex)
            {
                string strMessageToBeDisplayed = StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingBindingData");
                retdata = new RetentionData[0];
                total = 0;

                // A backend LocalizedException already carries text fit for the user, so that text
                // replaces the generic message.
                LocalizedException locEx = ex as LocalizedException;
                if (locEx != null)
                {
                    strMessageToBeDisplayed = locEx.GetLocalizedMessage();
                }

                DisplayException(ex,
                    strMessageToBeDisplayed,
                    "An error occurred in dataBindDataLeakagePreventionDataGrid()",
                    true);
            }
        }

        /// <summary>
        /// Puts the static images in place of the animated sort/filter and print placeholders. It
        /// runs when there are no rows and on error paths that pass disableMenu true.
        /// </summary>
        private void disableMenus()
        {
            try
            {
                //disable sort/ filter image
                this.phAnimatedSortFilter.Visible = false;
                this.imgStaticSortFilter.Visible = true;

                //disable print image
                this.phAnimatedPrint.Visible = false;
                this.imgStaticPrint.Visible = true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while disableMenus()[ASCX]: " + ex.Message, _cat);
            }
        }
        #endregion

        #region set for printing view

        /// <summary>
        /// Switches the control into print mode: the menus and scripts are hidden, paging is turned
        /// off so every row renders, and the given values go into the same ViewState keys Apply
        /// uses, so getAllRetentionData applies them. It must be called before the data is bound.
        /// For OnInit and Page_Load to skip their non-print work, it must also come before they
        /// run.
        /// </summary>
        public void setForPrintingView(
            int filterChosen, int filterDateRange, string filterDatabase, string filterRule, DateTime filterDate, int sortingChosen, int sortingOrder)
        {
            try
            {
                this.phFilterSortingMenu.Visible = false;

                this.phScripts.Visible = false;

                //initialisation of variables
                blnPrintView = true;

                #region hide grid elements

                //hide pageing buttons
                RadRetentionResultsGrid.AllowCustomPaging = false;
                RadRetentionResultsGrid.AllowPaging = false;

                #endregion

                #region query settings

                //Read in querystring
                this.ViewState["filterchosen"] = filterChosen;
                this.ViewState["filterdaterange"] = filterDateRange;
                this.ViewState["filterdatabase"] = filterDatabase;
                this.ViewState["filterdate"] = filterDate;
                this.ViewState["filterrule"] = filterRule;

                this.ViewState["sortingchosen"] = sortingChosen;
                this.ViewState["sortingorder"] = sortingOrder;
                #endregion
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occurred while setForPrintingView()[ASCX]: " + ex.Message, _cat);
            }
        }
        #endregion

        #region handling of functions for printing

        /// <summary>
        /// Returns "" for anything that is not a RetentionData. Otherwise it formats the record's
        /// date through CultureHelper for the current request's culture.
        /// </summary>
        public string GetDateValue(object s)
        {
            try
            {
                RetentionData data = s as RetentionData;

                if (data == null)
                {
                    return "";
                }

                return CultureHelper.GetDateString(this.Context, data.Date, false);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while GetDateValue() [ASCX]: " + ex.Message, _cat);

                return string.Empty;
            }
        }

        /// <summary>
        /// The store name is HTML-encoded before it is returned, because it is rendered as HTML. A
        /// non-RetentionData item gives "".
        /// </summary>
        public string GetArchiveStoreValue(object s)
        {
            try
            {
                RetentionData data = s as RetentionData;

                if (data == null)
                {
                    return "";
                }

                return HttpUtility.HtmlEncode(data.DbName);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while GetArchiveStoreValue() [ASCX]: " + ex.Message, _cat);

                return string.Empty;
            }
        }

        /// <summary>
        /// The rule name is HTML-encoded the same way as the store name, and a non-RetentionData
        /// item gives "".
        /// </summary>
        public string GetRetentionPolicyValue(object s)
        {
            try
            {
                RetentionData data = s as RetentionData;

                if (data == null)
                {
                    return "";
                }

                return HttpUtility.HtmlEncode(data.RuleName);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while GetRetentionPolicyValue() [ASCX]: " + ex.Message, _cat);

                return string.Empty;
            }
        }

        /// <summary>
        /// The count is a number, so it is returned through ToString without HTML encoding. A
        /// non-RetentionData item gives "".
        /// </summary>
        public string GetDeletedEmailsValue(object s)
        {
            try
            {
                RetentionData data = s as RetentionData;

                if (data == null)
                {
                    return "";
                }

                return data.TotalMessages.ToString();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while GetDeletedEmailsValue() [ASCX]: " + ex.Message, _cat);

                return string.Empty;
            }
        }
        #endregion

        #region Binding of data for filtering and sorting combo boxes

        /// <summary>
        /// Loads the sort columns and, by default, the date order pair to match sort index 0. A
        /// single backend call then supplies both the store and the rule dictionaries for the
        /// filter combos. Each missing dictionary is reported separately through the host event.
        /// </summary>
        private void LoadComboSortInformation()
        {
            try
            {
                //1.Sort rule and retention policy
                ResourceHelper.ComboAssignLocalisedStrings(comboSortBy, orderItemsList);
                ResourceHelper.ComboAssignLocalisedStrings(comboOrder, oldLateOrderItemList);

                //2.populate combo box for Filtering - destination archive stores
                Dictionary<string, string> dbDetails;
                Dictionary<string, string> ruleDetails;

                // Any failure sets both dictionaries to null after reporting, so the null checks
                // below cover a failed call.
                getAllRules(out dbDetails, out ruleDetails);

                if (dbDetails == null)
                {
                    DisplayException(new Exception(StringsProvider1.GetString("/common_auditing..ErrorCannotGetListOfDBs")));
                }
                else
                {
                    DatabaseComboBind(dbDetails);
                }

                //combo bind functions for rule details
                if (dbDetails == null)
                {
                    DisplayException(new Exception(StringsProvider1.GetString("/common_auditing..ErrorCannotGetListOfRetentionPolicies")));
                }
                else
                {
                    RulesComboBind(ruleDetails);
                }
            }
            catch (Exception ex)
            {
                DisplayException(ex,
                    StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingSortingComboBoxes"),
                    "An error while LoadComboSortInformation() while loading array items",
                    true);
            }
        }

        /// <summary>
        /// Each list load has its own trace line that names the list that failed. Both rethrow a
        /// generic exception, so the outer catch reports one localized message and switches the
        /// menus to static icons.
        /// </summary>
        private void LoadComboFilterInformation()
        {
            try
            {
                //binding of filtering and sorting
                try
                {
                    ResourceHelper.ComboAssignLocalisedStrings(comboFilterList, filterItemList);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Warning: An exception occured while loading the filterItemList LoadComboFilterInformation() [ASCX]: " + ex.Message, _cat);

                    throw new Exception("Exception while loading the filterItemList");
                }

                try
                {
                    ResourceHelper.ComboAssignLocalisedStrings(comboFilterDateList, filterDateItemList);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Warning: An exception occured while loading the filterDateItemList LoadComboFilterInformation() [ASCX]: " + ex.Message, _cat);

                    throw new Exception("Exception while loading the filterDateItemList");
                }
            }
            catch (Exception ex)
            {
                DisplayException(ex,
                    StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingFilteringComboBoxes"),
                    "An error while LoadComboFilterInformation() while loading the filtering data",
                    true);
            }
        }

        /// <summary>
        /// Clears the combo, adds the "all" item with an empty value and then one item per
        /// dictionary entry, with the key as value and the value as text. The keys are later parsed
        /// as Guids. It returns the number of stores, not counting "all": two stores give three
        /// items and a return of 2. On failure it returns -1.
        /// </summary>
        private int DatabaseComboBind(Dictionary<string, string> databases)
        {
            try
            {
                int i = 0;
                comboFilterDB.Items.Clear();

                if (databases == null)
                {
                    System.Diagnostics.Trace.WriteLine("Warning: An exception occured databases returned null LoadComboFilterInformation() [ASCX]", _cat);

                    throw new Exception("List of databases returned null");
                }
                else
                {
                    RadComboBoxItem item = new RadComboBoxItem();
                    item.Text = allDatabases;
                    item.Value = "";
                    comboFilterDB.Items.Add(item);

                    foreach (KeyValuePair<string, string> kvp in databases)
                    {
                        item = new RadComboBoxItem();
                        item.Text = kvp.Value;
                        item.Value = kvp.Key;
                        comboFilterDB.Items.Add(item);
                        i++;
                    }
                }

                // Selecting index 0 starts the combo on "all", which means no store filter.
                comboFilterDB.SelectedIndex = 0;

                return i;
            }
            catch (Exception ex)
            {
                DisplayException(ex,
                    StringsProvider1.GetString("/common_auditing..ErrorDbInfoCouldNotBeLoadedForFiltering"),
                    "An exception occured in DatabaseComboBind() while loading databases for combobox",
                    true);

                return -1;
            }
        }

        /// <summary>
        /// Works like DatabaseComboBind for retention rules: an empty-valued "all" item first, rule
        /// keys as values, and a return of the rule count or -1 on failure.
        /// </summary>
        private int RulesComboBind(Dictionary<string, string> ruleDetails)
        {
            try
            {
                int i = 0;
                comboFilterRule.Items.Clear();

                if (ruleDetails == null)
                {
                    System.Diagnostics.Trace.WriteLine("Warning: An exception occured Rules returned null RulesComboBind() [ASCX]", _cat);

                    throw new Exception("List of rules returned null");
                }
                else
                {
                    RadComboBoxItem item = new RadComboBoxItem();
                    item.Text = allRules;
                    item.Value = "";
                    comboFilterRule.Items.Add(item);

                    foreach (KeyValuePair<string, string> kvp in ruleDetails)
                    {
                        item = new RadComboBoxItem();
                        item.Text = kvp.Value;
                        item.Value = kvp.Key;
                        comboFilterRule.Items.Add(item);
                        i++;
                    }
                }

                comboFilterRule.SelectedIndex = 0;

                return i;
            }
            catch (Exception ex)
            {
                DisplayException(ex,
                    StringsProvider1.GetString("/common_auditing..ErrorRulesInfoCouldNotBeLoadedForFiltering"),
                    "An exception occured in RulesComboBind() while loading rules list for combobox",
                    true);

                return -1;
            }
        }
        #endregion

        #region data retrieval from database for application list and filters

        /// <summary>
        /// Fetches the import filter dictionary inside an AdaCallContext scope. A failure is
        /// reported to the host with menus switched to static icons, and the method returns null.
        /// </summary>
        private Dictionary<string, string> getAllDatabases()
        {
            try
            {
                Dictionary<string, string> dbDetails;
                // The using block disposes the call context even when the backend call throws.
                using (AdaCallContext cc = AdaCallContext.Enter(true))
                {
                    AuditDataRetrieval auditDataRetrieval = AuditDataRetrieval.CreateInstance();
                    dbDetails = auditDataRetrieval.GetImportFilters();
                }

                return dbDetails;
            }
            catch (Exception ex)
            {
                DisplayException(ex,
                    StringsProvider1.GetString("/common_auditing..ErrorDbInfoCouldNotBeLoadedForFiltering"),
                    "An exception occured in getAllDatabases() while loading database list for combobox",
                    true);

                return null;
            }
        }

        /// <summary>
        /// A single backend call fills both dictionaries. Out parameters must be assigned on every
        /// path, so the catch sets both to null before reporting.
        /// </summary>
        private void getAllRules(out Dictionary<string, string> dbDetails, out Dictionary<string, string> ruleDetails)
        {
            try
            {
                using (AdaCallContext cc = AdaCallContext.Enter(true))
                {
                    AuditDataRetrieval auditDataRetrieval = AuditDataRetrieval.CreateInstance();
                    auditDataRetrieval.GetRetentionFilters(out dbDetails, out ruleDetails);
                }
            }
            catch (Exception ex)
            {
                dbDetails = null;
                ruleDetails = null;
                DisplayException(ex,
                    StringsProvider1.GetString("/common_auditing..ErrorRulesInfoCouldNotBeLoadedForFiltering"),
                    "An exception occured in getAllRules() while loading rules list for combobox",
                    true);
            }
        }
        #endregion

        #region Retrieving the retention data

        #region Primary functions

        /// <summary>
        /// Turns the saved ViewState selections into query arguments. The defaults mean no filter:
        /// empty Guids for store and rule, null dates and newest first. Only the chosen filter's
        /// values are read, so one filter applies at a time. A bad filter or sort value is
        /// reported, total becomes 0 and the method returns null. A backend failure returns an
        /// empty array instead.
        /// </summary>
        private RetentionData[] getAllRetentionData(out int total, int pageNumber)
        {
            Guid adDatabaseGuid = new Guid();
            Guid ruleId = new Guid();
            DateTime? dtFrom = null;
            DateTime? dtTo = null;
            int itemsPerPage = intNumberOfItemsPerPage;

            int filterChosen = -1;   
            int sortingChosen = -1;  
            SortColumn order = SortColumn.DateDesc;

            try
            {
                //Retrieving filtering data
                if (this.ViewState["filterchosen"] != null)
                {
                    #region processing filtering

                    try
                    {
                        // Parsing through ToString accepts a boxed int from ViewState as well as a
                        // numeric string.
                        filterChosen = int.Parse(this.ViewState["filterchosen"].ToString());

                        switch (filterChosen)
                        {
                            case 0:
                                {
                                    if ((this.ViewState["filterdaterange"] != null) && (this.ViewState["filterdate"] != null))
                                    {
                                        int filterdaterange = int.Parse(this.ViewState["filterdaterange"].ToString());
                                        DateTime filterdate = (DateTime)this.ViewState["filterdate"];

                                        // A range outside 0 to 3 leaves both dates null, the same
                                        // as "any".
                                        switch (filterdaterange)
                                        {
                                            case 0://any
                                                dtFrom = null;
                                                dtTo = null;
                                                break;

                                            case 1://is exactly
                                                dtFrom = filterdate;
                                                dtTo = filterdate;
                                                break;

                                            case 2://before
                                                // "Before" runs from a fixed early lower bound up to
                                                // the day before the chosen date.
                                                dtFrom = new DateTime(1950, 1, 1);
                                                dtTo = filterdate.AddDays(-1);
                                                break;

                                            case 3://after
                                                // "After" runs from the day after the chosen date up
                                                // to the current time.
                                                dtFrom = filterdate.AddDays(1);
                                                dtTo = DateTime.Now;
                                                break;
                                        }
                                    }
                                    break;
                                }

                            case 1://destination archive store
                                {
                                    if ((this.ViewState["filterdatabase"] != null) && (this.ViewState["filterdatabase"].ToString() != string.Empty))
                                    {
                                        // Text that is not a valid Guid throws FormatException
                                        // here. The catch below then reports a filtering error and
                                        // returns null.
                                        adDatabaseGuid = new Guid(this.ViewState["filterdatabase"].ToString());
                                    }

                                    break;
                                }

                            case 2://retention rule
                                {
                                    if ((this.ViewState["filterrule"] != null) && (this.ViewState["filterrule"].ToString() != string.Empty))
                                    {
                                        ruleId = new Guid(this.ViewState["filterrule"].ToString());
                                    }

                                    break;
                                }
                        }

                    }
                    catch (Exception ex)
                    {
                        DisplayException(ex,
                            StringsProvider1.GetString("/common_auditing..ErrorOccuredDuringFiltering"),
                            "An error while during filtering. Filter requested: " + filterChosen + " is invalid getAllRetentionData()",
                            true);

                        total = 0;
                        return null;
                    }
                    #endregion
                }

                //Retrieving sorting data
                if (this.ViewState["sortingchosen"] != null)
                {
                    try
                    {
                        #region processing sorting

                        sortingChosen = int.Parse(this.ViewState["sortingchosen"].ToString());

                        // Read without a null check, because Apply and setForPrintingView always
                        // write sortingorder together with sortingchosen.
                        int sortingOrder = int.Parse(this.ViewState["sortingorder"].ToString());

                        // The sort index follows orderItemsList: date, archive store, retention
                        // policy, deleted e-mails. An order index of 0 is the first entry of the
                        // order list, such as latest on top.
                        switch (sortingChosen)
                        {
                            case 0:
                                if (sortingOrder == 0) order = SortColumn.DateDesc;
                                else order = SortColumn.DateAsc;
                                break;
                            case 1:
                                if (sortingOrder == 0) order = SortColumn.DatabaseNameAsc;
                                else order = SortColumn.DatabaseNameDesc;
                                break;
                            case 2:
                                if (sortingOrder == 0) order = SortColumn.RuleNameAsc;
                                else order = SortColumn.RuleNameDesc;
                                break;
                            case 3:
                                // For the count column, order 0 means biggest on top, so it is
                                // descending, unlike the name columns.
                                if (sortingOrder == 0) order = SortColumn.TotalMessagesDesc;
                                else order = SortColumn.TotalMessagesAsc;
                                break;
                        }
                        #endregion
                    }
                    catch (Exception ex)
                    {
                        DisplayException(ex,
                            StringsProvider1.GetString("/common_auditing..ErrorOccuredDuringSorting"),
                            "An error while during sorting. sorting requested: " + sortingChosen + " is invalid getAllRetentionData()",
                            true);
                        total = 0;
                        return null;
                    }
                }

                AuditDataRetrieval auditDataRetrieval;

                RetentionData[] retdata = null;
                try
                {
                    using (AdaCallContext cc = AdaCallContext.Enter(true))
                    {
                        auditDataRetrieval = AuditDataRetrieval.CreateInstance();

                        //adds support for printing, to print the whole set rather than just 1 page
                        if (blnPrintView)
                        {
                            retdata = auditDataRetrieval.GetRetentionData(adDatabaseGuid, ruleId, dtFrom, dtTo, order, 1, 0, out total);

                            if (total != 0)
                            {
                                itemsPerPage = total;
                            }

                            pageNumber = 0;
                        }
                        else
                        {
                            itemsPerPage = intNumberOfItemsPerPage;
                        }

                        // The start index is one-based. For example, page 2 with 25 per page
                        // starts at 2 × 25 + 1 = 51 and asks for 25 rows.
                        retdata = auditDataRetrieval.GetRetentionData(adDatabaseGuid, ruleId, dtFrom, dtTo, order, pageNumber * intNumberOfItemsPerPage + 1, itemsPerPage, out total);
                    }
                }
                catch (Exception ex)
                {
                    total = 0;
                    retdata = new RetentionData[0];
                    // Unlike the other error paths, this passes the backend exception itself to
                    // the host, not a localized message.
                    DisplayException(ex);
                }

                return retdata;
            }
            catch (Exception ex)
            {
                DisplayException(ex,
                    StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingRetentionData"),
                    "An error while getting all the access control data in method getAllRetentionData()",
                    true);
                total = 0;
                return null;
            }
        }


        #endregion

        #region Secondary functions

        /// <summary>
        /// populate the retention data grid
        /// </summary>
        /// <param name="pageIndex"></param>
        private void PopulateImportData(int pageIndex)
        {
            try
            {
                int total = 0;
                RadRetentionResultsGrid.DataSource = getAllRetentionData(out total, pageIndex);
                RadRetentionResultsGrid.PageSize = intNumberOfItemsPerPage;
                RadRetentionResultsGrid.VirtualItemCount = total;
                RadRetentionResultsGrid.DataBind();
            }
            catch (Exception ex)
            {
                DisplayException(ex,
                    StringsProvider1.GetString("/common_auditing..ErrorOccuredWhilePopulatingRetentionData"),
                    "An error while populating and binding the retention data in method PopulateImportData()",
                    true);
            }
        }
        #endregion

        #endregion

        #region display excpetion functions

        /// <summary>
        /// Raises the Exception event only if a handler is attached. An exception thrown by the
        /// handler is traced and not rethrown, so reporting an error never throws.
        /// </summary>
        protected void DisplayException(Exception se)
        {
            try
            {
                if (Exception != null)
                {
                    Exception(this, se);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: an error occured at DisplayException(Exception se) [ASCX]: " + ex.Message, _cat);
            }
        }

        /// <summary>
        /// Traces the title with the original message. The host receives only a new exception
        /// carrying the display message. The menus switch to static icons only when asked and never
        /// in print view, where the menus are already hidden.
        /// </summary>
        protected void DisplayException(Exception se, string strMessageToBeDisplayed, string strTitle, bool disableMenu)
        {
            try
            {
                System.Diagnostics.Trace.WriteLine("Error: " + strTitle + " [ASCX]: " + se.Message, _cat);

                this.DisplayException(new Exception(strMessageToBeDisplayed));

                if (disableMenu && !blnPrintView)
                {
                    this.disableMenus();
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: an error occured while displaying error message [ASCX]: " + ex.Message, _cat);
            }
        }
        #endregion
    }
}
