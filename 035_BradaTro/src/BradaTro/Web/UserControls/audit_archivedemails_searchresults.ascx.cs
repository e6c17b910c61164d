/*
 * Runs the search-results panel for archived-email audit records: a RadGrid of archive runs, a
 * sort/filter menu and a print-preview link. On the first request OnInit fills the combo boxes
 * from localized arrays and the store's database list, and Page_Load wires client events and
 * registers the menu controls with the host ViewMaster. The apply button, setForPrintingView, the
 * paging events and setupQueryString share state through six ViewState keys: filterchosen,
 * filterdaterange, filterdatabase, filterdate, sortingchosen and sortingorder.
 * getAllArchivedEmails turns those keys into a filtered, sorted, paged GetArchiveData call, and
 * PopulateImportData or dataBindArchivedEmailsDataGrid binds the result. Errors are traced and
 * passed to the host through the Exception event rather than thrown.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;


using ML.NS;


using System.Collections.Generic;
using System.Runtime.CompilerServices;

using System.Diagnostics;

using System.Resources;

using System.Globalization;



using BradaTro.CS;
using Store.Audit;
using System.Web.Services.Protocols;

using System.Linq;

using BradaTro.Store;


using LANDETRO.Common;

using Telerik.WebControls;

namespace BradaTro.Web.UserControls
{
    /// <summary>
    /// Summary description for audit_archivedemails_searchresults.
    /// </summary>
    public class audit_archivedemails_searchresults : System.Web.UI.UserControl
    {
        /// <summary>
        /// Trace category and tag added to every Trace.WriteLine in this control, so its messages
        /// can be filtered together.
        /// </summary>
        private const string _cat = "auditAE";
        private const string _subcat = "ASCX";
        /// <summary>
        /// Text of the first database combo entry. It is paired with an empty value, which
        /// getAllArchivedEmails and setupQueryString read as "no database chosen".
        /// </summary>
        private const string ALLDATABASES = "All Databases";
        
        #region Validation Script - API/WEB

        #region API EXCEPTIONS

        #region API DELEGATE

        /// <summary>
        /// Signature of the handlers the host attaches to receive errors that this control catches
        /// and does not rethrow.
        /// </summary>
        public delegate void ExceptionHandler(Object sender, Exception se);

        #endregion API DELEGATE

        #region API EVENT

        /// <summary>
        /// Add and remove are synchronized on the instance, so concurrent subscriptions cannot lose
        /// an update to the backing delegate h.
        /// </summary>
        public event ExceptionHandler Exception
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { h += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { h -= value; }
        }

        #endregion API EVENT

        #endregion API EXCEPTIONS     

        /// <summary>
        /// Backing delegate for the Exception event, invoked only by DisplayException(Exception)
        /// and only when at least one handler is attached.
        /// </summary>
        private ExceptionHandler h;

        #region API PROPERTIES

        /// <summary>
        /// Created in OnInit from the current HttpContext.
        /// </summary>
        private CSHelper _settings;

        // Flag which puts the page into a PrintView mode
        bool blnPrintView = false;

        /// <summary>
        /// Host ViewMaster. Page_Load calls AddAjaxControl on it outside print view, so it must be
        /// set before Page_Load in that mode or the load fails and an error is reported.
        /// </summary>
        public ViewMaster vm
        {
            get { return _vm; }
            set { _vm = value; }
        }
        private ViewMaster _vm;

        private string requestStartFunction;

        /// <summary>
        /// Name of a client function. When set, Page_Load assigns it to the OnRequestStart client
        /// event of both the grid and the filtering Ajax panel.
        /// </summary>
        public string RequestStartFunction
        {
            get { return requestStartFunction; }
            set { requestStartFunction = value; }

        }

        private string requestEndFunction;

        /// <summary>
        /// Client function Page_Load assigns to the grid's OnRequestEnd and to the filtering
        /// panel's OnResponseEnd. The two controls expose differently named events for the same
        /// moment.
        /// </summary>
        public string RequestEndFunction
        {
            get { return requestEndFunction; }
            set { requestEndFunction = value; }

        }


        #endregion API PROPERTIES

        #endregion Validation Script - API

        #region Controls

        protected PlaceHolder phScripts;
        protected PlaceHolder phFilterSortingMenu;
        protected PlaceHolder phAnimatedSortFilter;
        protected System.Web.UI.WebControls.Image imgStaticSortFilter;
        protected PlaceHolder phAnimatedPrint;
        protected System.Web.UI.WebControls.Image imgStaticPrint;
        protected Label lblFilterBy;
        protected RadComboBox comboFilterList;
        protected RadComboBox comboFilterDateList;
        protected PlaceHolder plhDateCondition;
        protected RadDatePicker txtDate;
        protected HtmlGenericControl imgCalendar;
        protected RadComboBox comboFilterDB;
        protected Label lblSortBy;
        protected RadComboBox comboSortBy;
        protected RadComboBox comboOrder;
        protected Button btnApplySortingFiltering;
        protected RadAjaxPanel RadAjaxPanelFiltering;
        protected RadGrid RadArchivedEmailsResultsGrid;
        protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;

        #endregion Controls

        /// <summary>
        /// Sort column keys. OnInit replaces them in place with localized text. comboSortBy is
        /// bound to this array, so its selected index is compared against SortingBy values, and
        /// this order must match that enum.
        /// </summary>
        private string[] orderItemsList = new string[] { "ArchivedDate", "ArchiveStore", "AmountArchived" };
        private string[] oldLateOrderItemList = new string[] { "LatestOnTop", "OldestOnTop" };
        private string[] AZOrderItemList = new string[] { "AOnTop", "ZOnTop" };
        private string[] bigSmallOrderItemList = new string[] { "BiggestOnTop", "SmallestOnTop" };
        /// <summary>
        /// Filter kinds bound to comboFilterList. The selected index is compared against FilterBy
        /// values, so position 0 and 1 must line up with Filter_ArchivedDate and
        /// Filter_ArchiveStore.
        /// </summary>
        private string[] filterItemList = new string[] { "ArchivedDate", "ArchiveStore" }; // for combo filter list (date, instore)
        /// <summary>
        /// Date conditions bound to comboFilterDateList. Index 0 is treated as "any date" by the
        /// visibility handlers and by setupQueryString's test filterdaterange &gt; 0, and
        /// getAllArchivedEmails maps indices through DateChain.
        /// </summary>
        private string[] filterDateItemList = new string[] { "Date_ANY", "Date_ISEXACTLY", "Date_ISBEFORE", "Date_ISAFTER" }; // date range filter array

        // Query string that will be generated for the PrintPreview to use as filteting and sorting options
        public string strQuerystring = "";

        /// <summary>
        /// Cache for the page size; -1 means it has not been read from the profile yet.
        /// </summary>
        private int NumberOfItemsPerPage = -1;
        /// <summary>
        /// Lazily reads the user's "ResultsPP" profile value once per instance. A missing value, a
        /// failed read or a cast failure all leave the cache at -1, which then falls back to 25.
        /// </summary>
        private int intNumberOfItemsPerPage  
        {
            get { 
                if (NumberOfItemsPerPage < 0)
                {
                    try
                    {
                        // The profile read sits inside a try with an empty catch, so a missing
                        // property or a non-int value does not stop the page. It just yields the
                        // default below.
                        if (Context.Profile.GetPropertyValue("ResultsPP") != null)
                        {
                            NumberOfItemsPerPage = (int)Context.Profile.GetPropertyValue("ResultsPP");
                        }
                    }
                    catch { }

                    // Only a negative cache triggers the default; any non-negative profile value
                    // is kept as read.
                    if (NumberOfItemsPerPage < 0)
                    {
                        NumberOfItemsPerPage = 25;
                    }
                }
                return NumberOfItemsPerPage;
            }
            set { NumberOfItemsPerPage = value; }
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

        
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
        }

        /// <summary>
        /// Replaces each key in the array with the localized string found under
        /// /common_auditing.FilterSortEnum.&lt;key&gt;. The array is changed in place and also
        /// returned, so the caller's field ends up holding display text instead of keys.
        /// </summary>
        private string[] TranslateSotingFilteringArray(string[] arrFilterOrder)
        {
            for (int i = 0; i < arrFilterOrder.Length; i++)
            {
                arrFilterOrder[i] = StringsProvider1.GetString(String.Format("/common_auditing.FilterSortEnum.{0}", arrFilterOrder[i]));
            } // for

            return arrFilterOrder;
        }



        /// <summary>
        /// Per-request setup after init: tooltips, the button text, calendar navigation text,
        /// optional client event hooks, and, outside print view, Ajax registration and the
        /// print-preview script. Each inner catch traces and rethrows, so any step failing ends at
        /// the outer catch, which reports one localized "error loading page" message.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                try
                {
                    // Setup labels in menus                          
                    imgStaticSortFilter.ToolTip = GetSortFilterTitle();
                    imgStaticPrint.ToolTip = GetPrintPreviewTitle();

                    // apply button's text
                    btnApplySortingFiltering.Text = ResourceHelper.GetApplySortingFiltering;

                    // Setup Calendar Navigation strings
                    ResourceHelper.Common.SetRADCalendarFastNavigationText(txtDate.Calendar);

                    // The grid and the filtering panel get the same hook only when the host set
                    // RequestStartFunction; otherwise their client events are left as declared.
                    if (requestStartFunction != null)
                    {
                        RadArchivedEmailsResultsGrid.ClientSettings.ClientEvents.OnRequestStart = requestStartFunction;
                        RadAjaxPanelFiltering.ClientEvents.OnRequestStart = requestStartFunction;
                    }
                    if (requestEndFunction != null)
                    {
                        RadArchivedEmailsResultsGrid.ClientSettings.ClientEvents.OnRequestEnd = requestEndFunction;
                        RadAjaxPanelFiltering.ClientEvents.OnResponseEnd = requestEndFunction;

                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Warning: An exception from Page Load, attaching scripts to master file [" + _subcat + "]: " + ex.Message, _cat);
                    throw ex;
                }


                // In print view the menus and the ViewMaster registration are not used, so this
                // whole block is skipped.
                if (!blnPrintView)
                {
                    // Before the page loads, IF IT IS NOT POSTBACK, Attach the menu controls to an Ajax Panel                    
                    try
                    {
                        // Registers the menu controls so their postbacks are handled as Ajax
                        // requests through the host ViewMaster.
                        vm.AddAjaxControl(btnApplySortingFiltering);
                        vm.AddAjaxControl(comboFilterDateList);
                        vm.AddAjaxControl(comboFilterList);
                        vm.AddAjaxControl(comboOrder);
                        vm.AddAjaxControl(comboSortBy);
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine("Warning: An exception from Page Load, attaching controls to Ajax [" + _subcat + "]: " + ex.Message, _cat);
                        throw ex;
                    }

                    // prepare the query string
                    try
                    {
                        // Rebuilds strQuerystring from the current ViewState on every non-print
                        // load, so the print link reflects the last applied sort and filter.
                        setupQueryString();
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine("Warning: An exception occured, while creating querystring in PageLoad() [" + _subcat + "]: " + ex.Message, _cat);
                        throw ex;
                    }                    
                    
                    #region Testing Script
                    System.Diagnostics.Trace.WriteLine("Info: Pageload, Data loaded to printview [" + _subcat + "]", _cat);
                    #endregion Testing Script
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception from Page Load [" + _subcat + "]: " + ex.Message, _cat);
                // The host receives only a new Exception carrying the localized message, not the
                // original exception.
                DisplayException(new Exception(StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingPage")));
            }

        }

        /// <summary>
        /// Initializes the string provider, localizes the combo arrays, then on a first non-print
        /// request fills the combos and sets defaults. All of this happens before ViewState is
        /// loaded, so the ViewState read by setupQueryString here is still empty.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {

            try
            {
                ((System.ComponentModel.ISupportInitialize)(StringsProvider1)).BeginInit();
                ((System.ComponentModel.ISupportInitialize)(StringsProvider1)).EndInit();

                // The arrays are localized before base.OnInit and before binding. This relies on
                // StringsProvider1 having been initialized just above, and each request's new
                // control instance starts again from the key arrays.
                orderItemsList = TranslateSotingFilteringArray(orderItemsList);
                oldLateOrderItemList = TranslateSotingFilteringArray(oldLateOrderItemList);
                AZOrderItemList = TranslateSotingFilteringArray(AZOrderItemList);
                bigSmallOrderItemList = TranslateSotingFilteringArray(bigSmallOrderItemList);
                filterItemList = TranslateSotingFilteringArray(filterItemList);
                filterDateItemList = TranslateSotingFilteringArray(filterDateItemList);

                // The base init runs only after the arrays are translated, and before the settings
                // helper and data loading.
                base.OnInit(e);

                _settings = new CSHelper(Context);

                // blnPrintView is set only by setForPrintingView. This branch therefore runs for a
                // normal first GET and is skipped on postbacks, where the combos keep their items
                // through ViewState.
                if (!Page.IsPostBack && !blnPrintView)
                {
                    // load the combo box items - done manually, calls to db not possible from here
                    try
                    {
                        LoadComboSortInformation();
                        LoadComboFilterInformation();
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine("Warning: An exception occured while loading information to the combo boxes [" + _subcat + "]: " + ex.Message, _cat);
                        // The original message goes only to the trace; the outer catch reports a
                        // localized initialization error to the host and disables the menus.
                        throw new Exception("An error occured while loading information to the combo boxes");
                    }               

                    // prepare the query string
                    setupQueryString();

                    // The date picker defaults to today so a date condition has a value as soon as
                    // it is shown.
                    txtDate.SelectedDate = DateTime.Today;
                }
            }
            catch (Exception se)
            {
                DisplayException(se, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileInitialisingPage"), "An error occcured during page initialisation OnInit()", true);
            }

        }
        
        /// <summary>
        /// Reveals the date-condition area when the calendar image button is clicked. Errors go to
        /// the host with the menus left enabled.
        /// </summary>
        protected void btnFilterdateimg_Click(object sender, System.Web.UI.ImageClickEventArgs e)
        {
            try
            {
                plhDateCondition.Visible = true;
            }
            catch (Exception ex)
            {
                DisplayException(ex, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingMenuInfo"), "An error occured while loading the filterDate btnFilterdateimg_Click()", false);
            }
        }


        /// <summary>
        /// Stores the current menu choices in ViewState, rebinds the grid from its first page, and
        /// rebuilds the print link so the link matches the new query.
        /// </summary>
        protected void btnApplySortingFiltering_Click(object sender, EventArgs e)
        {
            try
            {
                #region TRY PUTTING INFO TO VIEW STATE


                try
                {
                    // Indices are stored rather than the display text, because the text is
                    // localized and the later switches compare indices against enum values.
                    this.ViewState["filterchosen"] = comboFilterList.SelectedIndex;
                    this.ViewState["filterdaterange"] = comboFilterDateList.SelectedIndex;
                    this.ViewState["filterdatabase"] = comboFilterDB.SelectedValue;
                    this.ViewState["filterdate"] = txtDate.SelectedDate;

                    this.ViewState["sortingchosen"] = comboSortBy.SelectedIndex;
                    this.ViewState["sortingorder"] = comboOrder.SelectedIndex;
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Warning: An exception occured while filling ViewState. Exception during btnApplySortingFiltering_Click(). [" + _subcat + "]: ", _cat);
                    throw ex;
                }
                #endregion TRY PUTTING INFO TO VIEW STATE


                // Show the After requests have been applied at the Datagrid - page 0
                RadArchivedEmailsResultsGrid.MasterTableView.CurrentPageIndex = 0;
                // Paging restarts at 0 because the new filter can produce fewer pages than the
                // page that was being shown.
                PopulateImportData(0);

                // prepare the query string
                setupQueryString();

            }
            catch (Exception ex)
            {
                DisplayException(ex, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileApplyingSortFilter"), "Exception during btnApplySortingFiltering_Click()", true);
            }
        }



        /// <summary>
        /// Builds strQuerystring as a client-side JavaScript call. It either opens the print view
        /// directly or goes through a warning page. The query carries the ViewState date split into
        /// day, month and year, plus the URL-encoded database value and the four indices.
        /// </summary>
        private void setupQueryString()
        {
            try
            {
                // filterdate is used as the marker that a query was applied or passed in. Without
                // it the parameter string is empty, and the result is the warning page with only
                // prntPg=8.
                if (this.ViewState["filterdate"] != null)
                {
                    strQuerystring = "filterdateD={0}&filterdateM={1}&filterdateY={2}&filterchosen={3}&filterdaterange={4}&filterdatabase={5}&sortingchosen={6}&sortingorder={7}";
                    // Each date part is a separate parameter. For example, a date with day 5,
                    // month 3 and year Y gives filterdateD=5&filterdateM=3&filterdateY=Y, followed
                    // by the index parameters.
                    strQuerystring = String.Format(strQuerystring,                                                                                                           
                                                    ((DateTime)this.ViewState["filterdate"]).Day,
                                                    ((DateTime)this.ViewState["filterdate"]).Month,
                                                    ((DateTime)this.ViewState["filterdate"]).Year,
                                                    this.ViewState["filterchosen"].ToString(),
                                                    this.ViewState["filterdaterange"].ToString(),
                                                    HttpUtility.UrlEncode(this.ViewState["filterdatabase"].ToString()),
                                                    this.ViewState["sortingchosen"].ToString(),
                                                    this.ViewState["sortingorder"].ToString()
                                                  );
                                        
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine("Info: Filter date was not found in the viewstate to generate the querystring. Invalid condition setupQueryString(). [" + _subcat + "]: ", _cat);
                    strQuerystring = "";
                }

                // A direct print-view window is opened only for a concrete filter: by date with a
                // condition other than index 0, or by store with a chosen database. Every other
                // combination, including no filter at all, goes through the warning page.
                if (this.ViewState["filterchosen"] != null)
                {
                    // This expects filterdaterange and filterdatabase to be in ViewState whenever
                    // filterchosen is. Both the apply button and setForPrintingView store all six
                    // keys together.
                    if ((((int)this.ViewState["filterchosen"] == (int)FilterBy.Filter_ArchivedDate) && ((int)this.ViewState["filterdaterange"] > 0))
                        || (((int)this.ViewState["filterchosen"] == (int)FilterBy.Filter_ArchiveStore) && (this.ViewState["filterdatabase"].ToString() != String.Empty)))
                    {
                        // In case of filtering by date with range equals to ANY we do not need warning.
                        strQuerystring = String.Format("window.open('{0}', '_blank', 'toolbar=no, menubar=yes, status=yes, scrollbars=yes, resizable=yes')",
                                "auditing_archivedemails_printview.aspx?" + strQuerystring);
                    }
                    else
                    {
                        // In all other cases we show warning to make sure that it is proper query.
                        strQuerystring = String.Format("openPrintPreviewPopupWindow('auditing_printpreview_warning.aspx?prntPg=8&{0}');", strQuerystring);
                    }
                }
                else
                {
                    // Reached when no filter has been applied yet. The query string is usually
                    // empty here, since the filter keys are stored together.
                    strQuerystring = String.Format("openPrintPreviewPopupWindow('auditing_printpreview_warning.aspx?prntPg=8&{0}');", strQuerystring);
                }
            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.WriteLine("Warning: Exception while building the query string for the PrintPreview page. Invalid condition setupQueryString(). [" + _subcat + "]: " + exc.Message, _cat);
                // On failure the animated print menu is replaced by the static image, so no print
                // link built from a broken query is offered.
                phAnimatedPrint.Visible = false;
                imgStaticPrint.Visible = true;
            }
        }

        #region Order Filter operation - SELECTED INDEX CHANGED


        /// <summary>
        /// Rebinds comboOrder with the pair of order labels that fits the chosen sort column:
        /// latest/oldest for the date, A/Z for the store name, biggest/smallest for the count. Only
        /// the index position of the chosen order is used later, so position 0 of each pair is what
        /// SortingOrder.Sorting_ASCENDING is compared against.
        /// </summary>
        protected void comboSortBy_SelectedIndexChanged(Object o, RadComboBoxSelectedIndexChangedEventArgs e)
        {
            try
            {

                // The selected index is compared against SortingBy values, so the order of
                // orderItemsList must match that enum.
                switch (comboSortBy.SelectedIndex)
                {
                    case (int)SortingBy.Sorting_IMPORTDATE:
                        comboOrder.DataSource = oldLateOrderItemList;
                        break;
                    case (int)SortingBy.Sorting_NAME:
                        comboOrder.DataSource = AZOrderItemList;
                        break;
                    case (int)SortingBy.Sorting_COUNT:
                        comboOrder.DataSource = bigSmallOrderItemList;
                        break;
                    // For an unknown index the current DataSource is kept and rebound below; only
                    // a trace warning marks the case.
                    default:
                        System.Diagnostics.Trace.WriteLine("Warning: The order chosen is invalid at comboSortBy_SelectedIndexChanged(). comboSortBy.SelectedIndex is invalid: \"" + comboSortBy.SelectedIndex + "\" . [" + _subcat + "]: ", _cat);
                        break;
                }

                // bind the data
                try
                {
                    // The bind failure is wrapped in a plain exception. The outer catch turns it
                    // into a localized message for the host without disabling the menus.
                    comboOrder.DataBind();
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Warning: An exception occurred while loading sorting infomation. An error occured for comboSortBy_SelectedIndexChanged() while comboOrder.DataBind() [" + _subcat + "]: " + ex.Message, _cat);
                    throw new Exception("An error occurred while while comboOrder.DataBind()");
                }
            }
            catch (Exception ec)
            {
                DisplayException(ec, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingSortingInfo"), "An error occured for comboSortBy_SelectedIndexChanged()", false);
            }
        }

        #endregion Report operations - SELECTED INDEX CHANGED

        #region FILTER SELECTED INDEX CHANGED


        /// <summary>
        /// Shows only the controls that belong to the chosen filter kind. A date filter shows the
        /// condition list and, unless the condition is "any", the date picker. A store filter shows
        /// the database combo.
        /// </summary>
        protected void comboFilterList_SelectedIndexChanged(Object o, RadComboBoxSelectedIndexChangedEventArgs e)
        {
            try
            {
                switch (comboFilterList.SelectedIndex)
                {
                    case (int)FilterBy.Filter_ArchivedDate:
                        // Filter by dates
                        comboFilterDateList.Visible = true;
                        comboFilterDB.Visible = false;
                        plhDateCondition.Visible = false;

                        // Index 0 of the date condition list is "any date", which needs no date,
                        // so the picker stays hidden.
                        if (comboFilterDateList.SelectedIndex == 0) // date range = any
                            plhDateCondition.Visible = false;
                        else
                            plhDateCondition.Visible = true;
                        break;
                    // A store filter hides both date controls, because getAllArchivedEmails then
                    // ignores filterdaterange and filterdate.
                    case (int)FilterBy.Filter_ArchiveStore:
                        // Filter database
                        comboFilterDateList.Visible = false;
                        comboFilterDB.Visible = true;
                        plhDateCondition.Visible = false;
                        break;
                    default:
                        System.Diagnostics.Trace.WriteLine("Warning: The filter chosen is invalid at comboFilterList_SelectedIndexChanged(). comboFilterList.SelectedIndex is invalid: \"" + comboFilterList.SelectedIndex + "\" . [" + _subcat + "]: ", _cat);
                        break;

                }
            }
            catch (Exception se)
            {
                DisplayException(se, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingFilteringInfo"), "An error occured while loading the filtering data comboFilterList_SelectedIndexChanged()", false);
            }
        }
        #endregion FILTER SELECTED INDEX CHANGED

        #region FILTER DATE RANGE SELECTED INDEX CHANGED
        /// <summary>
        /// Keeps the date picker hidden while the "any date" condition at index 0 is selected, and
        /// shows it for every other condition. Errors are only traced.
        /// </summary>
        protected void comboFilterDateList_SelectedIndexChanged(Object o, RadComboBoxSelectedIndexChangedEventArgs e)
        {
            try
            {

                if (comboFilterDateList.SelectedIndex == 0)
                    plhDateCondition.Visible = false;
                else
                    plhDateCondition.Visible = true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while comboFilterDateList_SelectedIndexChanged(). [" + _subcat + "]: " + ex.Message, _cat);
            }
        }
        #endregion FILTER DATE RANGE SELECTED INDEX CHANGED

        #region Data Grid Methods

        /// <summary>
        /// Loads the page the grid moves to. Custom paging means the grid holds only one page of
        /// rows, so each page change must fetch again.
        /// </summary>
        protected void RadArchivedEmailsResultsGrid_PageIndexChanged(object source, GridPageChangedEventArgs e)
        {
            try
            {
                // The new index is zero-based and is passed unchanged to getAllArchivedEmails,
                // which converts it to a one-based start row.
                PopulateImportData(e.NewPageIndex);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while RadArchivedEmailsResultsGrid_PageIndexChanged(). [" + _subcat + "]: " + ex.Message, _cat);
            }


        }


        /// <summary>
        /// Adds a "go to page" box to the master table's pager: a separator, a label, a text box
        /// and a submit button. The button's CommandName is handled in
        /// RadArchivedEmailsResultsGrid_ItemCommand.
        /// </summary>
        protected void RadArchivedEmailsResultsGrid_ItemCreated(object sender, Telerik.WebControls.GridItemEventArgs e)
        {
            try
            {
                // Only pager items of the master table get the extra controls; other items and
                // nested tables are left as they are.
                if (e.Item is GridPagerItem && e.Item.OwnerTableView == RadArchivedEmailsResultsGrid.MasterTableView)
                {
                    GridPagerItem pagerItem = e.Item as GridPagerItem;

                    // Add a left vertical bar
                    pagerItem.PagerContentCell.Controls.Add(new LiteralControl("<span style='width:10px; height:18px;'></span>\n"));
                    // Two empty spans give spacing and a left border that visually divides the
                    // standard pager from the custom controls.
                    pagerItem.PagerContentCell.Controls.Add(new LiteralControl("<span style='width:10px; height:18px;border-left:1px solid #aaaaaa;'></span>\n"));

                    // Add a label 'Go To Page'
                    Label lblGoTo = new Label();
                    // Fixed IDs matter: the command handler finds the text box by the ID
                    // txtPageInput within the pager item.
                    lblGoTo.ID = "txtPageLabel";
                    lblGoTo.Text = StringsProvider1.GetString("/common_auditing.txtPageLabel");
                    pagerItem.PagerContentCell.Controls.Add(lblGoTo);
                    pagerItem.PagerContentCell.Controls.Add(new LiteralControl("\n"));

                    // Add textbox to input the page number where to go.
                    TextBox txtPageInput = new TextBox();
                    txtPageInput.ID = "txtPageInput";
                    txtPageInput.CssClass = "editbox";
                    txtPageInput.Width = 30;
                    // These handlers keep the focus style while the element has focus. The
                    // client-side variable ElementInFocus stops onmouseout from removing the style
                    // from the focused box.
                    txtPageInput.Attributes["onfocus"] = "ElementInFocus=this; this.className='editbox editbox_focus'";
                    txtPageInput.Attributes["onblur"] = "ElementInFocus=null; this.className='editbox'";
                    txtPageInput.Attributes["onmouseover"] = "this.className='editbox editbox_focus'";
                    txtPageInput.Attributes["onmouseout"] = "if (ElementInFocus != this) {this.className='editbox';}";
                    txtPageInput.Style["text-align"] = "right";

                    pagerItem.PagerContentCell.Controls.Add(txtPageInput);
                    pagerItem.PagerContentCell.Controls.Add(new LiteralControl("\n"));

                    // Add button to redirect to the page
                    // We have to put button instead of ImageButton because ImageBitton behaves weird.
                    Button butPageNavigate = new Button();
                    // Same focus and hover styling scheme as the text box, using the
                    // button_highlight class.
                    butPageNavigate.ID = "butGotoPage";
                    butPageNavigate.Text = StringsProvider1.GetString("/common_auditing.butGotoPage");
                    butPageNavigate.CssClass = "button";
                    butPageNavigate.Height = 20;
                    butPageNavigate.Attributes["onfocus"] = "ElementInFocus=this; this.className='button button_highlight'";
                    butPageNavigate.Attributes["onblur"] = "ElementInFocus=null; this.className='button'";
                    butPageNavigate.Attributes["onmouseover"] = "this.className='button button_highlight'";
                    butPageNavigate.Attributes["onmouseout"] = "if (ElementInFocus != this) {this.className='button';}";
                    butPageNavigate.UseSubmitBehavior = true;
                    // The grid raises ItemCommand with this command name when the button submits,
                    // which triggers the page jump below.
                    butPageNavigate.CommandName = "PageCustom";

                    
                    pagerItem.PagerContentCell.Controls.Add(butPageNavigate);
                }

            }
            catch (Exception se)
            {
                DisplayException(se, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingPageInfo"), "An error occured while creating custom pager in RadArchivedEmailsResultsGrid_ItemCreated()", false);
            }
        }

        /// <summary>
        /// Handles two grid commands: it highlights a row being expanded and clears the style on
        /// collapse, and it jumps to the page typed into the custom pager box.
        /// </summary>
        protected void RadArchivedEmailsResultsGrid_ItemCommand(object sender, GridCommandEventArgs e)
        {
            try
            {
                if (e.CommandName == "ExpandCollapse")
                {
                    string selectedStyle = "font-weight:bold; color:#0000ff;";
                    string notSelectedStyle = "";

                    // The command fires before the state changes, so a row that is not yet
                    // Expanded is about to open and gets the bold blue style.
                    if (e.Item.Expanded == false) // the item will expand after this finishes
                    {
                        e.Item.Attributes["style"] = selectedStyle;
                    }
                    else
                    {
                        e.Item.Attributes["style"] = notSelectedStyle;
                    }
                }

                if (e.CommandName == "PageCustom")
                {
                    TextBox txtPageInput = e.Item.FindControl("txtPageInput") as TextBox;

                    int pageNumberToGoTo;

                    // Non-numeric text, values below 1 and values above PageCount are ignored with
                    // no message. For example, with 4 pages "5" does nothing, while "3" moves to
                    // page index 2.
                    if (txtPageInput != null && Int32.TryParse(txtPageInput.Text, out pageNumberToGoTo)
                        && pageNumberToGoTo >= 1 && pageNumberToGoTo <= RadArchivedEmailsResultsGrid.MasterTableView.PageCount)
                    {
                        // The page box is one-based while CurrentPageIndex and PopulateImportData
                        // use zero-based indices, hence the minus one.
                        RadArchivedEmailsResultsGrid.MasterTableView.CurrentPageIndex = pageNumberToGoTo - 1;
                        PopulateImportData(pageNumberToGoTo - 1);
                    }
                }
            }
            catch (Exception ex)
            {
                DisplayException(ex, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingCertainDataInGrid"), "An error occurred in RadArchivedEmailsResultsGrid_ItemCommand() command name: \"" + e.CommandName + "\"", false);
            }
        }

        #endregion Data Grid Methods

        #region ADDITIONAL METHODS

        /// <summary>
        /// Wraps the given JavaScript in a script element and adds it to the grid's controls, so it
        /// is written out with the grid. The script text is inserted as is; failures are only
        /// traced.
        /// </summary>
        public void AttachClientScript(string script)
        {
            try
            {
                LiteralControl litCtrl = new LiteralControl(String.Format("<script type='text/javascript'>{0}</script>", script));
                RadArchivedEmailsResultsGrid.Controls.Add(litCtrl);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occurred in AttachClientScript(). SCRIPT: \"" + script + "\" [" + _subcat + "]: " + ex.Message, _cat);
            }
        }

        #endregion ADDITIONAL METHODS



        #region Data Grid UserControl Specific Methods

        /// <summary>
        /// Binds the first page of results using whatever filter and sort are in ViewState. When
        /// there are no rows it also disables the menus.
        /// </summary>
        public void dataBindArchivedEmailsDataGrid()
        {
            try
            {
                int numOfEmails;
                
                // Page index 0 is always requested. In print view getAllArchivedEmails expands
                // this to every row in one call.
                ArchiveData[] theSources = getAllArchivedEmails(out numOfEmails, 0);

                // handle when there isn't any data to handle
                if (theSources == null)
                {
                    // A null result becomes an empty array so the length check and the grid bind
                    // below work on a real array.
                    theSources = new ArchiveData[0];

                    disableMenus();
                    System.Diagnostics.Trace.WriteLine("Info: Data requested but was found empty. Menu disabled[" + _subcat + "]: ", _cat);                    
                }
                if (theSources.Length == 0)
                {
                    disableMenus();
                    System.Diagnostics.Trace.WriteLine("Info: Data requested but was found empty. Menu disabled[" + _subcat + "]: ", _cat);
                }

                // Rows for one page are bound, with VirtualItemCount set to the total, so the
                // grid's custom pager can compute the page count from numOfEmails and PageSize.
                RadArchivedEmailsResultsGrid.DataSource = theSources;
                RadArchivedEmailsResultsGrid.PageSize = this.intNumberOfItemsPerPage;
                RadArchivedEmailsResultsGrid.VirtualItemCount = numOfEmails;

                RadArchivedEmailsResultsGrid.DataBind();
            }
            catch (Exception ex)
            {
                DisplayException(ex, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingBindingData"), "An error occurred in dataBindArchivedEmailsDataGrid()", true);
            }
        }

        /// <summary>
        /// Replaces the animated sort/filter and print menus with their static images. It is
        /// skipped in print view, where setForPrintingView has already hidden the menu area.
        /// </summary>
        private void disableMenus()
        {
            try
            {
                if (!blnPrintView)
                {
                    // disable all menus
                    phAnimatedSortFilter.Visible = false;
                    imgStaticSortFilter.Visible = true;
                    phAnimatedPrint.Visible = false;
                    imgStaticPrint.Visible = true;
                }
            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occurred while disableMenus()[" + _subcat + "]: " + exc.Message, _cat);
            }
        }

        /// <summary>
        /// Switches the control to printing: it hides the menu and script placeholders, turns off
        /// paging, and stores the passed query values under the same six ViewState keys that the
        /// apply button writes. It must run before the grid is bound, because getAllArchivedEmails
        /// reads these keys and blnPrintView when it is called.
        /// </summary>
        public void setForPrintingView(int filterChosen, int filterDateRange, string filterDatabase, DateTime filterDate, int sortingChosen, int sortingOrder)
        {

            try
            {
                // Remove the filter/sort menu and disable paging on the datagrid.
                phFilterSortingMenu.Visible = false;
                // blnPrintView also tells Page_Load to skip Ajax registration, tells disableMenus
                // and DisplayException not to touch the menus, and makes getAllArchivedEmails
                // fetch every row.
                phScripts.Visible = false;
                blnPrintView = true; // used in order to not try disable controls, which are not available.

                // With paging off, the grid shows every row it is given, which matches the single
                // full-size fetch made in print view.
                RadArchivedEmailsResultsGrid.AllowCustomPaging = false;
                RadArchivedEmailsResultsGrid.AllowPaging = false;
                
                // put the querystring values into the viewstate
                this.ViewState["filterchosen"] = filterChosen;

                // Stored as int, string and DateTime. setupQueryString casts filterdate straight
                // to DateTime and the others are read through ToString.
                this.ViewState["filterdaterange"] = filterDateRange;
                this.ViewState["filterdatabase"] = filterDatabase;
                this.ViewState["filterdate"] = filterDate;

                this.ViewState["sortingchosen"] = sortingChosen;
                this.ViewState["sortingorder"] = sortingOrder;
            }
            catch (Exception ex)
            {
                DisplayException(ex, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileSettingPrinting"), "An error while setForPrintingView() while putting values to viewstate", false);
            }

        }


        #endregion Data Grid UserControl Specific Methods




        #region Value HELPERS

        // USE IN RepeaterItem's property
        // ImportedOn
        public string GetArchivedOnValue(Object s)
        {
            // Grid template helper: returns the localized date string of the bound ArchiveData
            // row, or an empty string for any other item or on error.
            try
            {
                // get the item from the databound object
                ArchiveData theValue = s as ArchiveData;

                // check if the object is null
                if (null == theValue)
                    return "";

                // The date is formatted for the current request's culture through CultureHelper;
                // the final false argument is passed through as given.
                return CultureHelper.GetDateString(Context, theValue.Date, false);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An ecxeption occured while GetArchivedOnValue() [" + _subcat + "]: " + ex.Message, _cat);
                return String.Empty;
            }
        }


        // USE IN RepeaterItem's property
        // ArchivedIntoArchiveStore
        public string GetArchivedIntoArchiveStoreValue(Object s)
        {
            // Grid template helper: returns the row's database name, HTML-encoded because it is
            // written into the page as markup text.
            try
            {
                // get the item from the databound object
                ArchiveData theValue = s as ArchiveData;

                // check if the object is null
                if (null == theValue)
                    return "";

                // Encoding prevents characters such as < or & in a database name from being read
                // as markup.
                return HttpUtility.HtmlEncode(theValue.DbName);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An ecxeption occured while GetArchivedIntoArchiveStoreValue() [" + _subcat + "]: " + ex.Message, _cat);
                return String.Empty;
            }
        }


        // USE IN RepeaterItem's property
        // NumberOfEmailsArchived
        public string GetNumberOfArchivedValuesValue(Object s)
        {
            // Grid template helper: returns the row's message count as text, or an empty string
            // when the item is not an ArchiveData.
            try
            {
                // get the item from the databound object
                ArchiveData theValue = s as ArchiveData;

                // check if the object is null
                if (null == theValue)
                    return "";

                return theValue.TotalMessages.ToString();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An ecxeption occured while GetNumberOfArchivedValuesValue() [" + _subcat + "]: " + ex.Message, _cat);
                return String.Empty;
            }
        }

        /// <summary>
        /// Binds the sort column combo and a default order combo, then fills the database combo, so
        /// comboFilterDB is loaded as part of the sort setup.
        /// </summary>
        private void LoadComboSortInformation()
        {
            try
            {
                comboSortBy.DataSource = orderItemsList;
                comboSortBy.DataBind();

                // The first entry of orderItemsList is the date column, so the order combo starts
                // with the latest/oldest pair that comboSortBy_SelectedIndexChanged would choose
                // for it.
                comboOrder.DataSource = oldLateOrderItemList;
                comboOrder.DataBind();

                // The returned count is not checked here; DatabaseComboBind reports its own
                // failures through DisplayException.
                DatabaseComboBind();
            }
            catch (Exception exc)
            {
                DisplayException(exc, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingSortingComboBoxes"), "An error while LoadComboSortInformation() while loading array items", true);
            }
        }

        
        /// <summary>
        /// Binds the filter kind combo and the date condition combo from their localized arrays. A
        /// failure disables the menus via DisplayException.
        /// </summary>
        private void LoadComboFilterInformation()
        {
            try
            {
                comboFilterList.DataSource = filterItemList; // for combo filter list
                comboFilterList.DataBind();

                comboFilterDateList.DataSource = filterDateItemList;
                comboFilterDateList.DataBind();
            }
            catch (Exception exc)
            {
                DisplayException(exc, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingFilteringComboBoxes"), "An error while LoadComboFilterInformation() while loading the filtering data", true);
            }
        }

        // ! OPERATION FILTER - BIND DATABASES       
        private int DatabaseComboBind()
        {
            // Rebuilds comboFilterDB from the store's database list: an "All Databases" entry with
            // an empty value first, then one item per entry. It returns the number of databases
            // added, not counting the first entry, or -1 on failure.
            try
            {
                // A null result means the lookup failed, and getAllDatabases has already reported
                // it. In that case the combo is left empty.
                Dictionary<String, String> serDBs = getAllDatabases();          
                int totalCount = 0;

                // Items are cleared first so a repeated call does not duplicate entries.
                comboFilterDB.Items.Clear();

                if (serDBs != null)
                {
                    // add the first row
                    RadComboBoxItem newItem = new RadComboBoxItem();

                    newItem.Text = ALLDATABASES;
                    // The empty value is the "no database" marker tested in setupQueryString and
                    // getAllArchivedEmails.
                    newItem.Value = "";
                    comboFilterDB.Items.Add(newItem);

                    foreach (KeyValuePair<String, String> dbKeyValue in serDBs)
                    {
                        newItem = new RadComboBoxItem();

                        // The dictionary value is shown and the key is stored.
                        // getAllArchivedEmails later parses that key with new Guid(...), so keys
                        // must be GUID strings.
                        newItem.Text = dbKeyValue.Value;
                        newItem.Value = dbKeyValue.Key;
                        comboFilterDB.Items.Add(newItem);

                        totalCount++;
                    }

                    // Selecting index 0 makes "All Databases" the default, so filterdatabase is
                    // empty until the user picks a database.
                    comboFilterDB.SelectedIndex = 0;
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine("Warning: The list of databases returned is null in function DatabaseComboBind() [" + _subcat + "]", _cat);
                }

                // An empty dictionary still adds the "All Databases" entry and returns 0.
                return totalCount;
            }
            catch (Exception exc)
            {
                DisplayException(exc, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileCollectingTheListOfDBs"), "An error occured while adding the list of databases to comboFilterDB in function DatabaseComboBind()", true);
                // -1 separates a failure from an empty database list, which returns 0.
                return -1;
            }
        }


        // ! OPERATION FILTER - BIND DATABASES       
        private Dictionary<String, String> getAllDatabases()
        {
            // Fetches the database list as a key/value dictionary from
            // AuditDataRetrieval.GetArchiveFilters, inside an AdaCallContext scope. It returns
            // null when the call fails.
            try
            {
                Dictionary<String, String>  serDBs = null;

                
                try
                {
                    // The call context is entered with true and is disposed by the using block as
                    // soon as the list is read, including when the call throws.
                    using (BradaTro.Ada.Security.AdaCallContext called = BradaTro.Ada.Security.AdaCallContext.Enter(true))
                    {
                        BradaTro.Store.AuditDataRetrieval asmxHandler = BradaTro.Store.AuditDataRetrieval.CreateInstance();
                        serDBs = asmxHandler.GetArchiveFilters();
                    }
                }
                catch (Exception excOther) 
                {
                    // This path passes the original exception to the host, unlike the overload
                    // that wraps a localized message.
                    DisplayException(excOther);
                }

                // serDBs stays null when the inner call failed, which DatabaseComboBind checks
                // for.
                return serDBs;
            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception thrown in function getAllDatabases() [" + _subcat + "]: " + exc.Message, _cat);
                return null;
            }
        }


        /// <summary>
        /// Turns the ViewState query into GetArchiveData arguments: a database GUID, an optional
        /// date window, a SortColumn, a one-based start row and a page size. It returns the rows
        /// and sets total. Any failure yields an empty array, total 0 and a message sent to the
        /// host.
        /// </summary>
        private ArchiveData[] getAllArchivedEmails(out int total, int pageNumber)
        {
            // filter variables            
            Guid dbGuid = new Guid();
            // Null bounds leave the date window open. They stay null unless a date filter with a
            // condition other than "any" is applied.
            DateTime? beginDate = null;
            DateTime? endDate = null;
            // The page size comes from the profile (default 25). Print view replaces it with the
            // total row count.
            int size = intNumberOfItemsPerPage;

            // sorting variables
            SortColumn orderBy = SortColumn.DateDesc;

            // result variable         
            ArchiveData[] theRows;

            #region Initialize required variables by passing them to the viewstate variables

            #region FILTERING

            try
            {
                // Without filterchosen no filter is applied, and dbGuid and both dates keep their
                // initial values.
                if (this.ViewState["filterchosen"] != null)
                {
                    #region READ AND SET FILTERING

                    int filterChosen;

                    // Try read the lists
                    try
                    {
                        // Values are read via ToString and int.Parse, so ints stored by either the
                        // apply button or setForPrintingView are read the same way.
                        filterChosen = int.Parse(this.ViewState["filterchosen"].ToString());

                        switch (filterChosen)
                        {
                            #region Filter By Date

                            case (int)FilterBy.Filter_ArchivedDate:

                                // A date filter needs both the condition index and the date. If
                                // either is missing, the dates stay null.
                                if (this.ViewState["filterdaterange"] != null && this.ViewState["filterdate"] != null)
                                {
                                    int filterDateRange = int.Parse(this.ViewState["filterdaterange"].ToString());
                                    DateTime filterDate = (DateTime)this.ViewState["filterdate"];

                                    switch (filterDateRange)
                                    {
                                        // "Any date" leaves both bounds open.
                                        case (int)DateChain.DateChain_ANY:
                                            beginDate = null;
                                            endDate = null;
                                            break;
                                        // Begin and end are the same date, so the window is that
                                        // single date as passed to GetArchiveData.
                                        case (int)DateChain.DateChain_ISEXACTLY:
                                            beginDate = filterDate;
                                            endDate = filterDate;
                                            break;
                                        case (int)DateChain.DateChain_ISBEFORE:

                                            // The lower bound is set far in the past to leave the
                                            // start in effect open. The upper bound is the day
                                            // before the chosen date, so for a chosen day D the
                                            // window ends at D minus one day.
                                            beginDate = new DateTime(1950, 1, 1); // just to set up something older that is generally possible (off the measured scale)
                                            endDate = filterDate.AddDays(-1); // so that one day before is the end
                                            break;
                                        // The window starts the day after the chosen date and ends
                                        // at the current time. For example, choosing day D gives D
                                        // plus one day up to now.
                                        case (int)DateChain.DateChain_ISAFTER:
                                            beginDate = filterDate.AddDays(1);
                                            endDate = DateTime.Now;
                                            break;
                                    }

                                }
                                break;

                            #endregion Filter By Date                                                   

                            #region Filter By Database

                            case (int)FilterBy.Filter_ArchiveStore:
                                if (this.ViewState["filterdatabase"] != null && this.ViewState["filterdatabase"].ToString() != String.Empty)
                                {
                                    // A non-empty value is parsed as a GUID. A value that is not a
                                    // GUID throws here and is reported as a filtering failure.
                                    dbGuid = new Guid(this.ViewState["filterdatabase"].ToString());
                                }
                                break;
                            #endregion Filter By Database                                                


                        }                        
                    }
                    catch (Exception exc)
                    {
                        System.Diagnostics.Trace.WriteLine("Warning: Failed while managing filtering in getAllArchivedEmails() [" + _subcat + "]: " + exc.Message, _cat);
                        // The specific cause goes only to the trace. The outer catch then returns
                        // no rows and shows the collecting-data message.
                        throw new Exception("Failed during filtering case statement");
                    }

                    #endregion READ AND SET FILTERING
                                        
                }

            #endregion FILTERING

            #region SORTING

                // Without sortingchosen, orderBy keeps its initial SortColumn.DateDesc.
                if (this.ViewState["sortingchosen"] != null)
                {
                    #region READ AND SET SORTING

                    int sortingChosen;
                    int sortingOrder;
                
                    try
                    {
                        sortingChosen = int.Parse(this.ViewState["sortingchosen"].ToString());
                        // sortingorder is the index in the two-item order combo, compared against
                        // SortingOrder.Sorting_ASCENDING to choose between the two SortColumn
                        // values of each column.
                        sortingOrder = int.Parse(this.ViewState["sortingorder"].ToString());

                        // One SortColumn value is chosen per column and order index. An unknown
                        // column index keeps the previous orderBy.
                        switch (sortingChosen)
                        {
                            case (int)SortingBy.Sorting_IMPORTDATE:
                                if (sortingOrder == (int)SortingOrder.Sorting_ASCENDING)
                                    orderBy = SortColumn.DateDesc;
                                else
                                    orderBy = SortColumn.DateAsc;
                                break;
                            case (int)SortingBy.Sorting_NAME:

                                if (sortingOrder == (int)SortingOrder.Sorting_ASCENDING)
                                    orderBy = SortColumn.DatabaseNameAsc;
                                else
                                    orderBy = SortColumn.DatabaseNameDesc;
                                break;
                            case (int)SortingBy.Sorting_COUNT:
                                if (sortingOrder == (int)SortingOrder.Sorting_ASCENDING)
                                    orderBy = SortColumn.TotalMessagesDesc;
                                else
                                    orderBy = SortColumn.TotalMessagesAsc;
                                break;
                        }
                    }
                    catch (Exception exc)
                    {
                        System.Diagnostics.Trace.WriteLine("Warning: Failed while managing sorting in getAllArchivedEmails() [" + _subcat + "]: " + exc.Message, _cat);
                        throw new Exception("Failed during sorting case statement");
                    }

                    #endregion READ AND SET SORTING                   
                }

            #endregion SORTING

            #endregion Initialize required variables by passing them to the viewstate variables


                // Assign sorting and filtering values in the method
                try
                {
                    // The store is queried inside a disposable AdaCallContext scope, the same way
                    // as getAllDatabases.
                    using (BradaTro.Ada.Security.AdaCallContext called = BradaTro.Ada.Security.AdaCallContext.Enter(true))
                    {
                        BradaTro.Store.AuditDataRetrieval asmxHandler = BradaTro.Store.AuditDataRetrieval.CreateInstance();
                

                // when printing we want all results in 1 page, therefore I first call with size = 0 that will
                // return total and change pageNumber and size variables. Then actual call same as parameters
                // will be executed.
                if (blnPrintView)
                {
                    // In print view a first call with start row 1 and size 0 is made only to learn
                    // the total, so the second call can request every row on one page.
                    theRows = asmxHandler.GetArchiveData(dbGuid, beginDate, endDate, orderBy, 1, 0, out total);

                    // With a total of 0 the size stays at the page size, so the second call still
                    // sends a positive size.
                    if (total != 0)
                    {
                        size = total;
                    }
                    // Resetting to page 0 makes the second call start at row 1, so the printed
                    // list begins at the first row.
                    pageNumber = 0;
                }
                else
                {
                    // Outside print view the size is the profile page size.
                    size = intNumberOfItemsPerPage;
                }

                // The start row is one-based: page index 2 with 25 rows per page starts at row 2 *
                // 25 + 1 = 51. The offset uses the profile page size even in print view, where
                // pageNumber is 0.
                theRows = asmxHandler.GetArchiveData(dbGuid, beginDate, endDate, orderBy,
                    pageNumber * intNumberOfItemsPerPage + 1, size, out total);
                    }
                } 
                catch(Exception eigan)
                {
                    System.Diagnostics.Trace.WriteLine("Warning: Failed while while assigning sorting filtering in getAllArchivedEmails() [" + _subcat + "]: " + eigan.Message, _cat);
                    // Rethrown unchanged so the outer catch can check whether it is a
                    // LocalizedException.
                    throw;
                }
            }
            catch (Exception exc)
            {
                String errorMessage = StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileCollectingData");

                // Callers always get an array, and total is set, even after a failure.
                theRows = new ArchiveData[0];

                total = 0;

                // A LocalizedException supplies its own localized text in place of the generic
                // collecting-data message.
                LocalizedException locExc = exc as LocalizedException;

                if (locExc != null)
                {
                    errorMessage = locExc.GetLocalizedMessage();
                }

                DisplayException(exc, errorMessage, "An error occurred getAllArchivedEmails()", false);
            }               

            // theRows holds the second query's result, or the empty array from the catch.
            return theRows;
        }

        /// <summary>
        /// Fetches and binds one page of results for the given zero-based index. VirtualItemCount
        /// is set from the total so custom paging works. It is used by the apply button, the grid's
        /// page change and the custom page box.
        /// </summary>
        private void PopulateImportData(int pageIndex)
        {
            try
            {
                int numOfFolders;

                // PageSize must match the size getAllArchivedEmails used, or the pager's page
                // count would not fit the rows fetched.
                RadArchivedEmailsResultsGrid.DataSource = getAllArchivedEmails(out numOfFolders, pageIndex);
                RadArchivedEmailsResultsGrid.PageSize = this.intNumberOfItemsPerPage;
                RadArchivedEmailsResultsGrid.VirtualItemCount = numOfFolders;

                RadArchivedEmailsResultsGrid.DataBind();
            }
            catch (Exception ex)
            {
                DisplayException(ex, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhilePopulatingData"), "An error occurred while PopulateImportData()", false);
            }
        }


        #endregion Value HELPERS 

        #region Exception Handling

        /// <summary>
        /// Raises the Exception event with the given exception when a handler is attached; with no
        /// handler the error is dropped. If a handler throws, that failure is traced and a generic
        /// exception is thrown to the caller.
        /// </summary>
        protected void DisplayException(Exception se)
        {
            try
            {
                if (null != h)
                    h(this, se);
            }
            catch (Exception err)
            {
                System.Diagnostics.Trace.WriteLine("Error: An error occured in DisplayException() [" + _subcat + "]: " + err.Message, _cat);
                // This is the only path in the control that lets an exception escape a catch to
                // the caller, and it happens only when an event handler fails.
                throw new Exception("An error occured in DisplayException()");
            }

        }

        /// <summary>
        /// Traces the technical title and message, sends the host only the localized message, and
        /// optionally disables the menus. It swallows any failure of its own, including the one the
        /// overload above throws.
        /// </summary>
        protected void DisplayException(Exception se, string strMessageToBeDisplayed, string strTitle, bool disableMenu)
        {
            try
            {
                System.Diagnostics.Trace.WriteLine("Error: " + strTitle + " [" + _subcat + "]: " + se.Message, _cat);

                // A new Exception is made from the display text, so handlers see the user-facing
                // message and not the original exception's details.
                DisplayException(new Exception(strMessageToBeDisplayed));

                // Menus are only swapped outside print view, where the menu placeholders are still
                // present.
                if (disableMenu && !blnPrintView)
                {
                    disableMenus();
                }
            }
            catch (Exception err)
            {
                System.Diagnostics.Trace.WriteLine("Error: an error occured while displaying error message [" + _subcat + "]: " + err.Message, _cat);
            }
        }


        #endregion Exception Handling
    }
}
