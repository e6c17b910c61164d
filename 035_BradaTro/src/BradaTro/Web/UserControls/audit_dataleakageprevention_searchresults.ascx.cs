/*
 * Shows data leakage prevention audit events in a Telerik grid, with combo boxes for filtering and
 * sorting and a launcher for a print view. On the first request OnInit fills the combos and builds
 * the print launcher script. The Apply button copies the chosen indices into ViewState under fixed
 * keys, and getAllDLP turns those keys into date, user, action and sort arguments for
 * AuditDataRetrieval.GetDLPData. The grid pages through results with custom paging, using
 * VirtualItemCount and one fetch per page. A host page can call setForPrintingView to fill the
 * same ViewState keys and switch to print mode, which loads the whole result set at once. Errors
 * are traced, turned into localized text and passed to the host through the Exception event.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Telerik.WebControls;
using System.Diagnostics;
using BradaTro;
using System.Globalization;
using System.Resources;
using LANDETRO.Common;
using Store.Audit;
using BradaTro.Store;
using BradaTro.CS;
using BradaTro.Ada.Security;

namespace BradaTro.Web.UserControls
{
    /// <summary>
    /// Code behind for the control; the protected control fields below are bound by ID to the
    /// server controls declared in the markup.
    /// </summary>
    public class audit_dataleakageprevention_searchresults : System.Web.UI.UserControl
    {
        /// <summary>
        /// Signature of the Exception event, which receives the control as sender and an exception
        /// whose Message holds the text to show.
        /// </summary>
        public delegate void ExceptionHandler(object sender, Exception se);
        /// <summary>
        /// DisplayException(Exception) raises this event, and it is the only way errors reach the
        /// host; with no subscriber the message is dropped.
        /// </summary>
        public event ExceptionHandler Exception;
        /// <summary>
        /// Trace category passed to every Trace.WriteLine call in this control.
        /// </summary>
        private const String _cat = "auditDLP";
        private const String _subcat = "ASCX";
        /// <summary>
        /// Text of the first, catch-all entry of the user filter combo. Page_Load fills it from the
        /// string resources, and the entry's value is empty so that getAllDLP applies no user
        /// filter.
        /// </summary>
        string allUsers = String.Empty;

        protected System.Web.UI.WebControls.PlaceHolder phScripts;
        protected System.Web.UI.WebControls.PlaceHolder phFilterSortingMenu;
        /// <summary>
        /// The animated and static images come in pairs; disableMenus and the error path of
        /// setupQueryString hide the animated placeholder and show the static image in its place.
        /// </summary>
        protected System.Web.UI.WebControls.PlaceHolder phAnimatedSortFilter;
        protected System.Web.UI.WebControls.Image imgStaticSortFilter;
        protected System.Web.UI.WebControls.PlaceHolder phAnimatedPrint;
        protected System.Web.UI.WebControls.Image imgStaticPrint;
        protected System.Web.UI.WebControls.Label lblFilterBy;
        /// <summary>
        /// Its SelectedIndex is saved as "filterchosen" and selects which secondary filter control
        /// is shown: 0 date, 1 user, 2 action.
        /// </summary>
        protected Telerik.WebControls.RadComboBox comboFilterList;
        protected Telerik.WebControls.RadComboBox comboFilterDateList;
        /// <summary>
        /// Holds the date picker; it is visible only while the date filter is active with a range
        /// other than the first "any" entry.
        /// </summary>
        protected System.Web.UI.WebControls.PlaceHolder plhDateCondition;
        protected Telerik.WebControls.RadDatePicker txtDate;
        protected System.Web.UI.HtmlControls.HtmlGenericControl imgCalendar;
        /// <summary>
        /// Items are filled by UserComboBind, and the SelectedValue, a user key, is saved as
        /// "filteruser".
        /// </summary>
        protected Telerik.WebControls.RadComboBox comboFilterUser;
        protected Telerik.WebControls.RadComboBox comboFilterAction;
        protected System.Web.UI.WebControls.Label lblSortBy;
        /// <summary>
        /// The index is saved as "sortingchosen"; changing it refills comboOrder with direction
        /// labels that suit the chosen column.
        /// </summary>
        protected Telerik.WebControls.RadComboBox comboSortBy;
        protected Telerik.WebControls.RadComboBox comboOrder;
        protected System.Web.UI.WebControls.Button btnApplySortingFiltering;
        protected Telerik.WebControls.RadAjaxPanel RadAjaxPanelFiltering;
        /// <summary>
        /// Uses custom paging: only the current page is bound, and VirtualItemCount carries the
        /// full match count so the pager can work out PageCount.
        /// </summary>
        protected Telerik.WebControls.RadGrid RadDataleakagePreventionResultsGrid;
        protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;

        // February 2010: part of the localization process to enable to localize the comboboxes for sorting as 
        // well as filtering

        //Setup the various items for the sorting/filtering comboboxes
        string[] orderItemsList = { "/common_auditing.FilterSortEnum.DateTime", "/common_auditing.FilterSortEnum.User", "/common_auditing.FilterSortEnum.ActionPerformed", "/common_auditing.FilterSortEnum.AffectedEmails" };
        /// <summary>
        /// These three lists fill comboOrder for the sort columns in orderItemsList (0 date, 1
        /// user, 2 action, 3 affected emails), and getAllDLP reads comboOrder index 0 as the first
        /// label of each pair; for example, date with index 0 (latest on top) becomes
        /// SortColumn.DateDesc.
        /// </summary>
        string[] oldLateOrderItemList = { "/common_auditing.FilterSortEnum.LatestOnTop", "/common_auditing.FilterSortEnum.OldestOnTop" };
        string[] AZOrderItemList = { "/searchresults_ascx.comboOrder.AOnTop", "/searchresults_ascx.comboOrder.ZOnTop" };
        string[] bigSmallOrderItemList = { "/common_auditing.FilterSortEnum.BiggestOnTop", "/common_auditing.FilterSortEnum.SmallestOnTop" };

        /// <summary>
        /// Index order must match the filter switch in getAllDLP and the checks in
        /// setupQueryString: 0 date, 1 user, 2 action.
        /// </summary>
        string[] filterItemList = { "/common_auditing.FilterSortEnum.DateTime", "/common_auditing.FilterSortEnum.User", "/common_auditing.FilterSortEnum.ActionPerformed" };
        /// <summary>
        /// Index order matches the date range switch in getAllDLP: 0 any date, 1 exactly on, 2
        /// before, 3 after the picked date.
        /// </summary>
        string[] filterDateItemList = { "/common_auditing.FilterSortEnum.Date_ANY", "/common_auditing.FilterSortEnum.Date_ISEXACTLY", "/common_auditing.FilterSortEnum.Date_ISBEFORE", "/common_auditing.FilterSortEnum.Date_ISAFTER" };
        /// <summary>
        /// Index order matches the action switch in getAllDLP: 0 maps to AuditAction.None (no
        /// action filter), 1 Forward, 2 Print, 3 Download.
        /// </summary>
        string[] filterActionItemList = { "/common_auditing.FilterSortEnum.AllActions", "/common_auditing.FilterSortEnum.Forward", "/common_auditing.FilterSortEnum.Print", "/common_auditing.FilterSortEnum.Download" };

        /// <summary>
        /// Despite its name, after setupQueryString runs this holds a complete JavaScript statement
        /// that opens either the print view or the warning popup, with the filter query string
        /// embedded in it.
        /// </summary>
        public string strQuerystring = "";
        /// <summary>
        /// -1 is a sentinel that means the page size has not been resolved yet; the
        /// intNumberOfItemsPerPage getter replaces it on first read.
        /// </summary>
        int NumberOfItemsPerPage = -1;
        private CSHelper _settings;
        /// <summary>
        /// The host supplies this. When not in print view, Page_Load calls AddAjaxControl on it, so
        /// it must be set before Load runs; otherwise that call throws and the user sees the
        /// generic load error.
        /// </summary>
        public ViewMaster vm
        {
            set { _vm = value; }
            get { return _vm; }
        }

        /// <summary>
        /// Set only by setForPrintingView. It turns off menus, Ajax registration and paging, and
        /// makes getAllDLP fetch every matching record at once.
        /// </summary>
        private bool blnPrintView = false;
        private ViewMaster _vm = null;

        private string requestStartFunction;
        /// <summary>
        /// Name of a client-side function that Page_Load attaches to the OnRequestStart event of
        /// both the grid and the Ajax panel; if it is left null, neither handler is changed.
        /// </summary>
        public string RequestStartFunction
        {
            get { return requestStartFunction; }
            set { requestStartFunction = value; }
        }

        private string requestEndFunction;
        /// <summary>
        /// Same as RequestStartFunction for the end of a request, except that the grid receives it
        /// as OnRequestEnd and the panel as OnResponseEnd.
        /// </summary>
        public string RequestEndFunction
        {
            get { return requestEndFunction; }
            set { requestEndFunction = value; }
        }

        /// <summary>
        /// Page size, resolved lazily: if no value is cached, the profile property "ResultsPP" is
        /// read, and if that is missing or unreadable the size falls back to 25. Assigning a
        /// negative value makes the next read resolve the size again.
        /// </summary>
        private int intNumberOfItemsPerPage
        {

            get
            {
                if (NumberOfItemsPerPage < 0)
                {
                    //Load resultsPerPage from Session. If session variable not available read from property value
                    try
                    {
                        // The direct cast requires the profile value to be a boxed int; any
                        // failure here is swallowed so that the fallback below applies.
                        if (Context.Profile.GetPropertyValue("ResultsPP") != null)
                            NumberOfItemsPerPage = (int)Context.Profile.GetPropertyValue("ResultsPP");
                    }
                    catch
                    {
                    }



                    //if no value is still found to return, then hard code a value
                    if (NumberOfItemsPerPage < 0)
                        NumberOfItemsPerPage = 25;
                }
                return NumberOfItemsPerPage;
            }
            set { NumberOfItemsPerPage = value; }
        }


        #region Accessory Functions To set the printView

        /// <summary>
        /// This function is used in /admin/searchView.aspx.cs when the print preview is requsted get the \"No Records\" from /common_results.ascx.resx
        /// </summary>
        /// <returns></returns>
        protected string GetNoRecordsText()
        {
            return StringsProvider1.GetString("/common_results.lblNoRecords");
        }

        /// <summary>
        /// This function is used in /common_message.inc file
        /// </summary>
        /// <returns></returns>
        protected string GetSortFilterTitle()
        {
            return StringsProvider1.GetString("/common_auditing.SortFilter.Title");
        }

        /// <summary>
        /// This function is used in /common_message.inc file
        /// </summary>
        /// <returns></returns>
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
        /// Sets localized texts and client event hooks on every request, then outside print view
        /// registers the filter controls with the view master and rebuilds the print launcher
        /// script. Each inner block traces its own step and rethrows, and the outer catch turns any
        /// failure into one localized message.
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
                    // Filled here, after OnInit has already run UserComboBind on the first
                    // request.
                    allUsers = StringsProvider1.GetString("/common_auditing..AllUsers");


                    //Setup the common culture settings on a form
                    ResourceHelper.Common.SetRADCalendarFastNavigationText(txtDate.Calendar);

                    //Attach the Ajax start request function if set
                    if (requestStartFunction != null)
                    {
                        // The grid and the filtering panel get the same function, so the client
                        // hook fires for both paging and filtering round trips.
                        RadDataleakagePreventionResultsGrid.ClientSettings.ClientEvents.OnRequestStart = requestStartFunction;
                        RadAjaxPanelFiltering.ClientEvents.OnRequestStart = requestStartFunction;
                    }

                    //Attach the Ajax end request function if set
                    if (requestEndFunction != null)
                    {
                        RadDataleakagePreventionResultsGrid.ClientSettings.ClientEvents.OnRequestEnd = requestEndFunction;
                        RadAjaxPanelFiltering.ClientEvents.OnResponseEnd = requestEndFunction;
                    }


                }
                catch (Exception ox)
                {

                    System.Diagnostics.Trace.WriteLine("Warning: An exception occured from Page Load, attaching scripts to master file [ASCX]: " + ox.Message, _cat);
                    throw ox;
                }


                // In print view the filter menu is hidden, so there is nothing to register and no
                // print launcher is needed.
                if (!blnPrintView)
                {


                    // Registering these controls with the view master lets them take part in its
                    // Ajax handling; comboFilterAction is not among them.
                    try
                    {
                        //add moveable buttons to the viewMaster page
                        vm.AddAjaxControl(btnApplySortingFiltering);
                        vm.AddAjaxControl(comboFilterDateList);
                        vm.AddAjaxControl(comboFilterList);
                        vm.AddAjaxControl(comboFilterUser);
                        vm.AddAjaxControl(comboOrder);
                        vm.AddAjaxControl(comboSortBy);
                    }
                    catch (Exception ex)
                    {

                        System.Diagnostics.Trace.WriteLine("Warning: An exception occured from Page Load, attaching controls to Ajax [ASCX]: " + ex.Message, _cat);
                        throw ex;
                    }


                    try
                    {
                        // Rebuilt on every non-print request so that strQuerystring is filled
                        // again for the current round trip from the saved ViewState.
                        setupQueryString();
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine("Warning: An exception occured, while creating querystring in PageLoad() [ASCX]: " + ex.Message, _cat);
                        throw ex;
                    }

                    System.Diagnostics.Trace.WriteLine("Info; Pageload, Data loaded to printview [ASCX]", _cat);
                }

            }
            catch (Exception ox)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured from Page Load [ASCX]: " + ox.Message, _cat);
                // Only the localized text reaches the host; the technical message goes to the
                // trace log.
                DisplayException(new Exception(StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingPage")));

            }

        }
        /// <summary>
        /// On the first, non-print request this fills the combos before ViewState tracking and
        /// Load, builds the initial print launcher and sets the picker to today. Any failure is
        /// shown and disables the menus.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            try
            {
                ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
                ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
                // base.OnInit runs after the strings provider is initialised, so resource lookups
                // in the steps below can use it.
                base.OnInit(e);

                _settings = new CSHelper(this.Context);
                // blnPrintView can be true here only if setForPrintingView was called before the
                // control's Init.
                if (!Page.IsPostBack && !blnPrintView)
                {
                    //Load the sortBy combo data, and the orders in the 2nd combobox
                    LoadComboSortInformation();
                    //Load the filter combobox
                    LoadComboFilterInformation();
                    //Build a querystring for the printview.
                    setupQueryString();
                    //Set default date to today
                    txtDate.SelectedDate = DateTime.Today;

                }


            }
            catch (Exception se)
            {

                // Passing true also disables the sort/filter and print menus, because a failed
                // setup leaves the combos unusable.
                DisplayException(se, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileInitialisingPage"), "An error occcured during page initialisation OnInit()", true);

            }
        }

        #region Exception Handling Section
        /// <summary>
        /// Shows the date condition placeholder; nothing else changes, and nothing is saved to
        /// ViewState.
        /// </summary>
        protected void btnFilterdateimg_Click(object sender, ImageClickEventArgs e)
        {

            try
            {
                //Displaly controls
                plhDateCondition.Visible = true;
            }
            catch (Exception se)
            {

                DisplayException(se, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingMenuInfo"), "An error occured while loading the filterDate btnFilterdateimg_Click()", false);
            }

        }


        /// <summary>
        /// Saves the current selections to ViewState, then returns the grid to its first page,
        /// fetches the data again and rebuilds the print launcher from the new values. The three
        /// steps depend on this order, because the fetch and the script both read the ViewState
        /// keys set first.
        /// </summary>
        protected void btnApplySortingFiltering_Click(object sender, EventArgs e)
        {
            try
            {
                //add all the values to the view state
                try
                {
                    // The filter, date range, action, sort and order values are saved as indices
                    // into their resource lists; only the user filter is saved as the selected
                    // item's value.
                    ViewState["filterchosen"] = comboFilterList.SelectedIndex;
                    ViewState["filterdaterange"] = comboFilterDateList.SelectedIndex;
                    ViewState["filteruser"] = comboFilterUser.SelectedValue;
                    ViewState["filteraction"] = comboFilterAction.SelectedIndex;
                    // SelectedDate is nullable; a null here makes setupQueryString skip the query
                    // part and getAllDLP skip the date range.
                    ViewState["filterdate"] = txtDate.SelectedDate;
                    ViewState["sortingchosen"] = comboSortBy.SelectedIndex;
                    ViewState["sortingorder"] = comboOrder.SelectedIndex;
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Warning: An exception occured while applying sorting and filtering event, saving values to viewstate [ASCX]: " + ex.Message, _cat);
                    throw ex;
                }

                //Populate the images
                try
                {
                    // The page index is reset before binding so the grid does not stay on a page
                    // number beyond the new, possibly smaller, result set.
                    RadDataleakagePreventionResultsGrid.MasterTableView.CurrentPageIndex = 0;
                    PopulateImportData(0);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Warning: An exception occured while applying sorting and filtering event, populating data [ASCX]: " + ex.Message, _cat);
                    throw ex;
                }

                setupQueryString();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured in btnApplySortingFiltering_Click() while applying sorting and filtering event [ASCX]: " + ex.Message, _cat);
                // The message passed here is used directly as the resource key.
                DisplayException(new Exception(StringsProvider1.GetString("An error occurred while applying sorting and filtering conditions")));

            }

        }
        /// <summary>
        /// This is used to setup to produce a querystring of the filtered info that was requested, to later pass it on to the 
        /// print preview page
        /// </summary>
        private void setupQueryString()
        {
            // First the filter values are built into a query string, then the string is wrapped in
            // a script. The launch target depends on whether the chosen filter actually narrows
            // the results: a real filter opens the print view, and anything else opens the warning
            // page with the same parameters.
            try
            {

                //Setup the querystring based on the provided values
                if (ViewState["filterdate"] != null)
                {
                    // Example: date 10 of month 3, date filter (0) with range 1, user empty,
                    // action index 0, sort 0, order 1 gives
                    // "filterdateD=10&filterdateM=3&filterdateY=…&filterchosen=0&filterdaterange=1&filteruser=&filteraction=0&sortingchosen=0&sortingorder=1".
                    // The user value is URL-encoded because it is free text.
                    strQuerystring = "filterdateD={0}&filterdateM={1}&filterdateY={2}&filterchosen={3}&filterdaterange={4}&filteruser={5}&filteraction={6}&sortingchosen={7}&sortingorder={8}";
                    strQuerystring = String.Format(strQuerystring, ((DateTime)ViewState["filterdate"]).Day,
                                               ((DateTime)ViewState["filterdate"]).Month,
                                               ((DateTime)ViewState["filterdate"]).Year,
                                               ViewState["filterchosen"].ToString(),
                                               ViewState["filterdaterange"].ToString(),
                                               HttpUtility.UrlEncode(ViewState["filteruser"].ToString()),
                                               HttpUtility.UrlEncode(ViewState["filteraction"].ToString()),
                                               ViewState["sortingchosen"].ToString(),
                                               ViewState["sortingorder"].ToString());
                }
                else
                {
                    // With no saved date the query part stays empty, but a launcher script is
                    // still produced by the branch below.
                    System.Diagnostics.Trace.WriteLine("Info: Filter date was not found in the viewstate to generate the querystring. Invalid condition setupQueryString(). [ASCX]", _cat);
                    strQuerystring = "";
                }

                //This is due to the fact that the print preview is not required in certain cases
                //1.)	Filter chosen is date  in which case the querystring should have a filterdaterange >0
                //2.)	Filter chosen is user in which case the querystring should have a non empty filteruser value
                //3.)	Filter chosen is action in which case the querystring should have a filteraction >0
                if (ViewState["filterchosen"] != null)
                {


                    // && binds tighter than ||, so each filter index is tested only against its
                    // own value. For example, filterchosen 1 with an empty filteruser matches no
                    // branch and leads to the warning page, while filterchosen 2 with filteraction
                    // 3 opens the print view.
                    if ((((int)ViewState["filterchosen"]) == 0 && ((int)ViewState["filterdaterange"]) > 0) ||
                        ((int)ViewState["filterchosen"]) == 1 && ViewState["filteruser"].ToString() != String.Empty ||
                        ((int)ViewState["filterchosen"]) == 2 && ((int)ViewState["filteraction"]) > 0)
                    {

                        //Reopen Search Results - Print View to pick up the settings from the querystring

                        strQuerystring = String.Format("window.open('{0}', '_blank', 'toolbar=no, menubar=yes, status=yes, scrollbars=yes, resizable=yes')", "auditing_dataleakageprevention_printview.aspx?" + strQuerystring);

                    }
                    else
                    {
                        //filter condition not important, now warning to show
                        strQuerystring = String.Format("openPrintPreviewPopupWindow('auditing_printpreview_warning.aspx?prntPg=5&{0}');", strQuerystring);

                    }
                }
                else
                {
                    //filter condition not important, now warning to show
                    strQuerystring = String.Format("openPrintPreviewPopupWindow('auditing_printpreview_warning.aspx?prntPg=5&{0}');", strQuerystring);

                }

            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: Exception while building the query string for the PrintPreview page. Invalid condition setupQueryString(). [ASCX]: " + ex.Message, _cat);

                // If the script cannot be built, the print menu falls back to its static image, so
                // a broken launcher is not offered.
                phAnimatedPrint.Visible = false;
                imgStaticPrint.Visible = true;
            }

        }
        #endregion

        #region V2 Automatic Select item changes
        //===================================================================== 
        // Event: comboSortBy_SelectedIndexChanged
        //===================================================================== 
        protected void comboSortBy_SelectedIndexChanged(object o, Telerik.WebControls.RadComboBoxSelectedIndexChangedEventArgs e)
        {
            try
            {
                // Chooses the direction labels for comboOrder from the sort column index. The
                // index order of these lists matters, because getAllDLP reads order index 0 and 1
                // per column.
                switch (comboSortBy.SelectedIndex)
                {
                    case 0:
                        ResourceHelper.ComboAssignLocalisedStrings(comboOrder, oldLateOrderItemList);
                        break;
                    // Index 1 (user) and index 2 (action) both use the A-to-Z labels; getAllDLP
                    // maps index 0 of either to the ascending sort.
                    case 1:
                        ResourceHelper.ComboAssignLocalisedStrings(comboOrder, AZOrderItemList);
                        break;
                    case 2:
                        ResourceHelper.ComboAssignLocalisedStrings(comboOrder, AZOrderItemList);
                        break;
                    case 3:
                        ResourceHelper.ComboAssignLocalisedStrings(comboOrder, bigSmallOrderItemList);
                        break;
                }

                try
                {
                    // A bind failure is rethrown as a plain exception so the outer catch shows the
                    // localized sorting error.
                    comboOrder.DataBind();
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Warning: An exception occured while loading sorting infomation. An error occured for comboSortBy_SelectedIndexChanged() while comboOrder.DataBind() [ASCX]: " + ex.Message, _cat);
                    throw new Exception("An error occurred while while comboOrder.DataBind()");
                }
            }
            catch (Exception se)
            {
                DisplayException(se, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingSortingInfo"), "An error occured for comboSortBy_SelectedIndexChanged()", false);
            }
        }
        //===================================================================== 
        // End Event: comboSortBy_SelectedIndexChanged
        //===================================================================== 

        //===================================================================== 
        // Event: comboFilterList_SelectedIndexChanged
        //===================================================================== 
        protected void comboFilterList_SelectedIndexChanged(object o, Telerik.WebControls.RadComboBoxSelectedIndexChangedEventArgs e)
        {
            try
            {


                // Shows only the secondary control that matches the chosen filter and hides the
                // others; the saved filter is not touched until Apply is pressed.
                switch (comboFilterList.SelectedIndex)
                {
                    // For the date filter, the date picker is shown only when the range combo is
                    // not on index 0 ("any").
                    case 0:

                        comboFilterAction.Visible = false;
                        comboFilterDateList.Visible = true;
                        comboFilterUser.Visible = false;
                        plhDateCondition.Visible = false;




                        //if a * was selected, then hide the date selection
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

                        comboFilterAction.Visible = false;
                        comboFilterDateList.Visible = false;
                        comboFilterUser.Visible = true;
                        plhDateCondition.Visible = false;

                        break;
                    case 2:

                        comboFilterAction.Visible = true;
                        comboFilterDateList.Visible = false;
                        comboFilterUser.Visible = false;
                        plhDateCondition.Visible = false;
                        break;

                }

            }
            catch (Exception se)
            {
                DisplayException(se, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingFilteringInfo"), "An error occured while loading the filtering data comboFilterList_SelectedIndexChanged()", false);
            }


        }

        /// <summary>
        /// Keeps the date picker visible only for a concrete range (exactly, before, after); index
        /// 0 means any date and needs no picker.
        /// </summary>
        protected void comboFilterDateList_SelectedIndexChanged(object o, Telerik.WebControls.RadComboBoxSelectedIndexChangedEventArgs e)
        {
            try
            {


                //if a * was selected, then hide the date selection
                if (comboFilterDateList.SelectedIndex == 0)
                {
                    plhDateCondition.Visible = false;
                }
                else
                {
                    plhDateCondition.Visible = true;
                }

            }
            catch (Exception ox)
            {
                // Failures are only traced here and nothing is shown to the user.
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while comboFilterDateList_SelectedIndexChanged(). [ASCX]: " + ox.Message, _cat);
            }


        }

        //===================================================================== 
        // End Event: comboFilterList_SelectedIndexChanged
        //===================================================================== 
        #endregion

        #region Grid Methods

        /// <summary>
        /// This event is executed when the data leakage prevention results grid to be bound or viewed has more than one page of data.
        /// This will result in the function PopulateImportData() to be executed which will invoke getAllDLP() function. 
        /// This function will collect the data for the appropriate page to be viewed.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        protected void RadDataleakagePreventionResultsGrid_PageIndexChanged(object source, GridPageChangedEventArgs e)
        {

            try
            {
                // With custom paging the grid holds only one page, so a page change must fetch
                // that page again from the store.
                PopulateImportData(e.NewPageIndex);

            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while RadDataleakagePreventionResultsGrid_PageIndexChanged(). [ASCX]: " + ex.Message, _cat);
            }


        }

        /// <summary>
        /// This method is used to customise the look and feel of the page reffered to be browsed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void RadDataleakagePreventionResultsGrid_ItemCreated(object sender, GridItemEventArgs e)
        {
            try
            {
                // Only the master table's pager gets the extra controls, so nested tables keep the
                // default pager.
                if (e.Item is GridPagerItem && e.Item.OwnerTableView == RadDataleakagePreventionResultsGrid.MasterTableView)
                {
                    GridPagerItem itemPager = e.Item as GridPagerItem;

                    //extra spacer
                    itemPager.PagerContentCell.Controls.Add(new LiteralControl("<span style='width:10px; height:18px;'></span>\n"));

                    //spacer bar
                    itemPager.PagerContentCell.Controls.Add(new LiteralControl("<span style='width:10px; height:18px;border-left:1px solid #aaaaaa;'></span>\n"));

                    //add in custom input box
                    Label label = new Label();
                    label.ID = "txtPageLabel";
                    label.Text = StringsProvider1.GetString("/common_auditing.txtPageLabel");
                    itemPager.PagerContentCell.Controls.Add(label);

                    //space it from the previous element
                    itemPager.PagerContentCell.Controls.Add(new LiteralControl("\n"));

                    //add in custom input box
                    TextBox tbox = new TextBox();
                    // The fixed ID lets ItemCommand find this text box within the pager item when
                    // the Go button is pressed.
                    tbox.ID = "txtPageInput";
                    tbox.CssClass = "editbox";
                    tbox.Width = 30;
                    // Client handlers switch the focus style and keep it while the box has focus;
                    // ElementInFocus is a page-level script variable that these handlers both set
                    // and read.
                    tbox.Attributes["onfocus"] = "ElementInFocus=this; this.className='editbox editbox_focus'";
                    tbox.Attributes["onblur"] = "ElementInFocus=null; this.className='editbox'";
                    tbox.Attributes["onmouseover"] = "this.className='editbox editbox_focus'";
                    tbox.Attributes["onmouseout"] = "if (ElementInFocus != this) {this.className='editbox';}";
                    tbox.Style["text-align"] = "right";
                    itemPager.PagerContentCell.Controls.Add(tbox);

                    //space it from the previous element
                    itemPager.PagerContentCell.Controls.Add(new LiteralControl("\n"));

                    //add in custom input box
                    Button goBut = new Button();
                    goBut.ID = "butGotoPage";
                    goBut.Text = StringsProvider1.GetString("/common_auditing.butGotoPage");
                    goBut.CssClass = "button";
                    goBut.Height = 20;
                    goBut.Attributes["onfocus"] = "ElementInFocus=this; this.className='button button_highlight'";
                    goBut.Attributes["onblur"] = "ElementInFocus=null; this.className='button'";
                    goBut.Attributes["onmouseover"] = "this.className='button button_highlight'";
                    goBut.Attributes["onmouseout"] = "if (ElementInFocus != this) {this.className='button';}";
                    goBut.UseSubmitBehavior = true;
                    // Posting back with this command name routes the click to the "PageCustom"
                    // branch of ItemCommand.
                    goBut.CommandName = "PageCustom";

                    itemPager.PagerContentCell.Controls.Add(goBut);
                }
            }
            catch (Exception ox)
            {
                DisplayException(ox, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingPageInfo"), "An error occured while creating custom pager in RadDataleakagePreventionResultsGrid_ItemCreated()", false);
            }

        }

        /// <summary>
        /// This method is used to identify the command that was pressed  
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void RadDataleakagePreventionResultsGrid_ItemCommand(object sender, GridCommandEventArgs e)
        {

            try
            {
                // Styles a row when its expand/collapse command arrives: if the item is not marked
                // Expanded it gets the bold blue style, otherwise its inline style is cleared.
                if (e.CommandName == "ExpandCollapse")
                {

                    String sNewItemStyle = "font-weight:bold; color:#0000ff;";
                    String sOrigItemStyle = "";

                    if (!(e.Item).Expanded)
                    {
                        ((WebControl)e.Item).Attributes["style"] = sNewItemStyle;
                    }
                    else
                    {
                        ((WebControl)e.Item).Attributes["style"] = sOrigItemStyle;
                    }
                }

                if (e.CommandName == "PageCustom")
                {
                    //get a handle to the custom control
                    TextBox tbCurrentPage = e.Item.FindControl("txtPageInput") as TextBox;

                    //grab the value from the custom input box if an integer, and ensure its within range then jump to the page
                    int pageIndex;
                    // The user types a 1-based page number, and only a whole number from 1 to
                    // PageCount is accepted. Example: with 4 pages, "3" moves to page index 2,
                    // while "0", "5" or "abc" leave the page as it is, without a message.
                    if (tbCurrentPage != null && int.TryParse(tbCurrentPage.Text, out pageIndex) && pageIndex >= 1 && pageIndex <= RadDataleakagePreventionResultsGrid.MasterTableView.PageCount)
                    {
                        // The index is set before binding so the pager shows the same page whose
                        // records are fetched.
                        RadDataleakagePreventionResultsGrid.MasterTableView.CurrentPageIndex = pageIndex - 1;
                        PopulateImportData(pageIndex - 1);
                    }
                }
            }
            catch (Exception ox)
            {
                DisplayException(ox, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingCertainDataInGrid"), "An error occurred in RadDataleakagePreventionResultsGrid_ItemCommand() command name: \"" + e.CommandName + "\"", false);
            }

        }


        #endregion

        #region Attach Scripts
        /// <summary>
        /// This function is used to attach a client script to the aspx page. Use this function to attach the client script in searchView.aspx
        /// for opening a print preview window popup to the web.
        /// </summary>
        public void AttachClientScript(String script)
        {

            try
            {
                // The script text is inserted into the tag as given, without encoding, so the
                // caller must pass well-formed JavaScript.
                LiteralControl litc = new LiteralControl(String.Format("<script type='text/javascript'>{0}</script>", script));
                RadDataleakagePreventionResultsGrid.Controls.Add(litc);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception was found in AttachClientScript() [ASCX]: " + ex.Message, _cat);

            }
        }
        #endregion

        #region Setup and populate data functions

        /// <summary>
        /// Binds the first page of results when the host asks for it and disables the menus when
        /// there is nothing to show. It must run after any setForPrintingView call so that
        /// getAllDLP sees print mode and the saved filters.
        /// </summary>
        public void dataBindDataLeakagePreventionDataGrid()
        {

            int total = 0;
            DLPData[] list = null;
            try
            {


                //Set the list items to be the data leakage data.
                list = getAllDLP(out total, 0);

                // getAllDLP returns null after a filtering, sorting or general failure, and an
                // empty array keeps the bind below from failing on that.
                if (list == null)
                {
                    list = new DLPData[0];
                }

                // With no records, sorting, filtering and printing are not offered.
                if (list.Length == 0)
                {
                    disableMenus();
                }


                RadDataleakagePreventionResultsGrid.DataSource = list;
                // PageSize and VirtualItemCount together let the grid work out PageCount. Example:
                // 60 matches at 25 per page gives 3 pages, with only the first 25 bound.
                RadDataleakagePreventionResultsGrid.PageSize = (intNumberOfItemsPerPage);
                RadDataleakagePreventionResultsGrid.VirtualItemCount = total;
                RadDataleakagePreventionResultsGrid.DataBind();

            }
            catch (Exception ex)
            {
                String m = StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingBindingData");
                list = new DLPData[0];
                total = 0;
                // A LocalizedException carries its own user-facing text, which takes the place of
                // the generic message.
                LocalizedException localizedEx = ex as LocalizedException;
                if (localizedEx != null)
                {
                    m = localizedEx.GetLocalizedMessage();
                }

                DisplayException(ex, m, "An error occurred in dataBindDataLeakagePreventionDataGrid()", true);
            }
        }

        /// <summary>
        /// Swaps the animated sort/filter and print placeholders for their static images, so those
        /// menus are no longer offered. Failures are only traced.
        /// </summary>
        private void disableMenus()
        {
            try
            {
                phAnimatedSortFilter.Visible = false;
                imgStaticSortFilter.Visible = true;
                phAnimatedPrint.Visible = false;
                imgStaticPrint.Visible = true;


            }
            catch (Exception ox)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while disableMenus()[ASCX]: " + ox.Message, _cat);

            }

        }
        /// <summary>
        /// Switches the control into print mode and seeds the same ViewState keys that the Apply
        /// button writes, so getAllDLP applies the filters passed in, usually taken from the print
        /// view query string. Call it before data binding.
        /// </summary>
        public void setForPrintingView(int filterChosen, int filterDateRange, String filterUser, DateTime filterDate, int sortingChosen, int sortingOrder, int filterAction)
        {
            try
            {
                phFilterSortingMenu.Visible = false;
                phScripts.Visible = false;

                blnPrintView = true;
                // Paging is turned off so that the single bind shows every record returned by
                // getAllDLP's print branch.
                RadDataleakagePreventionResultsGrid.AllowCustomPaging = false;
                RadDataleakagePreventionResultsGrid.AllowPaging = false;

                //add all the values to the view state

                ViewState["filterchosen"] = filterChosen;
                // The keys and value meanings must match btnApplySortingFiltering_Click exactly:
                // indices for the filter, range, action, sort and order, and the user key as a
                // string.
                ViewState["filterdaterange"] = filterDateRange;
                ViewState["filteruser"] = filterUser;
                ViewState["filteraction"] = filterAction;
                ViewState["filterdate"] = filterDate;
                ViewState["sortingchosen"] = sortingChosen;
                ViewState["sortingorder"] = sortingOrder;



            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occurred while setForPrintingView()[ASCX]: " + ex.Message, _cat);

            }

        }

        #endregion

        #region Get Value For Grid Functions

        /// <summary>
        /// Grid binding helpers: each returns an empty string when the row is not a DLPData or when
        /// formatting throws, so a bad row never breaks rendering.
        /// </summary>
        public string GetDateTimeValue(Object s)
        {
            try
            {
                DLPData data = s as DLPData;
                if (data == null) { return ""; }
                // Formats the event time through CultureHelper using the current request context;
                // the false flag is passed through unchanged.
                return CultureHelper.GetDateString(Context, data.Date, false);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while GetDateTimeValue() [ASCX]: " + ex.Message, _cat);
                return String.Empty;
            }
        }

        public string GetUserValue(Object s)
        {
            try
            {
                DLPData data = s as DLPData;
                if (data == null) { return ""; }
                // The user name is HTML-encoded because the value is written into the page.
                return HttpUtility.HtmlEncode(data.UserName);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while GetUserValue() [ASCX]: " + ex.Message, _cat);
                return String.Empty;
            }
        }

        public string GetActionPerformedValue(Object s)
        {
            try
            {
                String str = String.Empty;
                DLPData data = s as DLPData;
                if (data != null)
                {
                    // A forward shows the target address through a format resource. Other actions
                    // look up a resource whose key is built from the enum name; for example,
                    // AuditAction.Print gives "/common_auditing.FilterSortEnum.Print", the same
                    // key that the action filter list uses.
                    if (data.Action == AuditAction.Forward)
                    {
                        str = String.Format(StringsProvider1.GetString("/auditing_dataleakageprevention_aspx..ForwardedToFORMAT"), data.EmailAddress);
                    }
                    else
                    {
                        str = StringsProvider1.GetString("/common_auditing.FilterSortEnum." + data.Action);
                    }
                }

                // Encoding is applied after formatting, so an email address inserted into the
                // format string is encoded as well.
                return HttpUtility.HtmlEncode(str);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while GetActionPerformedValue() [ASCX]: " + ex.Message, _cat);
                return String.Empty;
            }

        }


        public string GetAffectedEmailsValue(Object s)
        {
            try
            {
                DLPData data = s as DLPData;
                if (data == null) { return ""; }
                // Number of messages affected by the event, written as a plain integer string.
                return data.TotalMessages.ToString();
            }
            catch (Exception ex)
            {

                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while GetAffectedEmailsValue() [ASCX]: " + ex.Message, _cat);
                return String.Empty;
            }
        }

        #endregion

        #region Setup Filtering/Sorting Combo Box Information

        /// <summary>
        /// This function loads the soring combobox data, first this must be done since the sort order value is dependent on it, so
        /// call UserComboBind();
        /// </summary>
        private void LoadComboSortInformation()
        {
            // The sort column combo and the default order labels (latest/oldest, matching column
            // index 0) are loaded before the user combo is bound. Any failure shows an error and
            // disables the menus.
            try
            {
                // Sorting Info

                ResourceHelper.ComboAssignLocalisedStrings(comboSortBy, orderItemsList);
                ResourceHelper.ComboAssignLocalisedStrings(comboOrder, oldLateOrderItemList);

                //Load from the c# library - A common function throws an exception if exception occurs, In this case, just display an error and clear the control
                UserComboBind();
            }
            catch (Exception se)
            {
                DisplayException(se, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingSortingComboBoxes"), "An error while LoadComboSortInformation() while loading array items", true);
            }

        }

        /// <summary>
        /// This function loads the filtering information into the filter combo box
        /// </summary>
        private void LoadComboFilterInformation()
        {
            // Each resource load is wrapped so that the trace names the list that failed; the
            // rethrown exception is then shown through the outer catch, which also disables the
            // menus.
            try
            {
                //Filtering Info - load in the arrays, from the resx file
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

                try
                {
                    ResourceHelper.ComboAssignLocalisedStrings(comboFilterAction, filterActionItemList);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Warning: An exception occured while loading the filterActionItemList LoadComboFilterInformation() [ASCX]: " + ex.Message, _cat);
                    throw new Exception("Exception while loading the filterActionItemList");
                }


            }
            catch (Exception se)
            {
                DisplayException(se, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingFilteringComboBoxes"), "An error while LoadComboFilterInformation() while loading the filtering data", true);
            }
        }


        /// <summary>
        /// This function obtains a list of emails, to be used in the Email Combo listing function
        /// </summary>
        /// <returns></returns>
        private int UserComboBind()
        {
            // Fills the user filter with a catch-all first entry followed by one entry per pair
            // from getAllUsers. It returns the number of users added (the catch-all entry is not
            // counted), 0 when no list could be obtained, and -1 on an exception.
            try
            {

                // Keys become item values, later parsed as a Guid by getAllDLP, and dictionary
                // values become the display text.
                Dictionary<string, string> _emailListDLP = getAllUsers();

                int itemsLoaded = 0;
                // Cleared first, so calling this again does not duplicate entries.
                comboFilterUser.Items.Clear();


                if (_emailListDLP != null)
                {
                    // The empty value of this entry is what setupQueryString and getAllDLP treat
                    // as no user filter.
                    RadComboBoxItem itemEmail = new Telerik.WebControls.RadComboBoxItem();
                    itemEmail.Text = allUsers;
                    itemEmail.Value = "";

                    comboFilterUser.Items.Add(itemEmail);

                    foreach (KeyValuePair<String, String> pr in _emailListDLP)
                    {
                        itemEmail = new Telerik.WebControls.RadComboBoxItem();

                        itemEmail.Text = pr.Value;
                        itemEmail.Value = pr.Key;
                        comboFilterUser.Items.Add(itemEmail);
                        itemsLoaded++;
                    }
                    // Selects the catch-all entry, so the default is no user filtering.
                    comboFilterUser.SelectedIndex = 0;
                }
                else
                {
                    // A null list means retrieval failed; the combo stays empty and the error is
                    // reported without disabling the menus.
                    DisplayException(new Exception(StringsProvider1.GetString("/common_auditing..ErrorCannotGetListUsers")));
                }

                return itemsLoaded;
            }
            catch (Exception se)
            {
                DisplayException(se, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileBindingUserData"), "An error while loading UserComboBind()", true);
                return -1;
            }
        }
        #endregion

        #region Get Data

        /// <summary>
        /// This function is used to obtain a list of users for the filtering combobox
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, string> getAllUsers()
        {
            // Gets the user list for the filter combo from the audit store. A retrieval error is
            // reported here and null is returned, which UserComboBind treats as a failure.
            try
            {

                Dictionary<string, string> list = null;

                try
                {
                    // Retrieval runs inside an AdaCallContext scope that the using block disposes
                    // when the call finishes.
                    using (AdaCallContext context = AdaCallContext.Enter(true))
                    {
                        AuditDataRetrieval auditDataRetrieval = AuditDataRetrieval.CreateInstance();
                        auditDataRetrieval.GetDLPFilters(out list);
                    }
                }

                catch (Exception ex) { DisplayException(ex); }

                // list keeps whatever value the retrieval left in it, and it is still null if
                // retrieval was never reached.
                return list;
            }
            catch (Exception sx)
            {
                DisplayException(sx, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileCollectingFilteringInfo"), "An error while geting user information for a combobox in getAllUsers()", true);
                return null;
            }
        }

        /// <summary>
        /// Total will get the total number of records/rows in the list of DLP events
        /// Get all the DLP events
        /// </summary>
        /// <param name="total"></param>
        /// <returns></returns>
        private DLPData[] getAllDLP(out int total, int pageNumber)
        {
            // Converts the ViewState indices into query arguments, then fetches either one page
            // or, in print view, every match. The defaults below mean no filter and newest first,
            // so a missing filter or sort key changes nothing. Errors while interpreting a filter
            // or sort return null with total 0; errors from the store return an empty array.
            try
            {

                //By default, get all records
                Guid email = new Guid();
                // new Guid() is Guid.Empty; it stays that way unless a user filter is chosen.
                DateTime? dateFrom = null;
                DateTime? dateTo = null;

                // Set it to number of items per page
                int requestedNumberOfItems = intNumberOfItemsPerPage;

                // Kept at -1 until parsed, so the error trace shows -1 when parsing itself failed.
                int filter = -1;
                int sorting = -1;


                AuditAction action = AuditAction.None;
                // DateDesc is the default and matches sort column 0 with order 0 (latest on top).
                SortColumn sortOption = SortColumn.DateDesc;

                //Determine values for Filtering
                if (ViewState["filterchosen"] != null)
                {

                    try
                    {

                        // Only the branch matching the filter index is applied, so a user or
                        // action value left over from earlier is ignored while the date filter is
                        // active.
                        filter = int.Parse(ViewState["filterchosen"].ToString());

                        switch (filter)
                        {
                            case 0:
                                //filterdaterange - 

                                if (ViewState["filterdaterange"] != null && ViewState["filterdate"] != null)
                                {
                                    // Range indices follow filterDateItemList. Any other value
                                    // leaves both bounds null.
                                    int filterDateRange = int.Parse(ViewState["filterdaterange"].ToString());
                                    DateTime filterdate = (DateTime)ViewState["filterdate"];

                                    switch (filterDateRange)
                                    {
                                        case 0:
                                            dateFrom = null;
                                            dateTo = null;
                                            break;
                                        // "Is exactly" passes the same day as both bounds; whether
                                        // that includes the whole day depends on how GetDLPData
                                        // compares the time part.
                                        case 1:
                                            dateFrom = filterdate;
                                            dateTo = filterdate;
                                            break;

                                        // "Is before" means from the fixed 1950 lower bound up to
                                        // the day before the picked date; for example, picking the
                                        // 10th gives an upper bound of the 9th.
                                        case 2:
                                            dateFrom = new DateTime(1950, 01, 01);
                                            dateTo = filterdate.AddDays(-1);
                                            break;
                                        // "Is after" means from the day after the picked date up
                                        // to the current time; for example, picking the 10th gives
                                        // a lower bound of the 11th.
                                        case 3:
                                            dateFrom = filterdate.AddDays(1);
                                            dateTo = DateTime.Now;
                                            break;

                                    }
                                }

                                break;
                            case 1:
                                // filteruser - if not empty, get the guid

                                if (ViewState["filteruser"] != null && (ViewState["filteruser"]).ToString() != String.Empty)
                                {
                                    // An empty value means all users; any other value must parse
                                    // as a Guid, and a parse failure is caught below as a
                                    // filtering error.
                                    email = new Guid(ViewState["filteruser"].ToString());
                                }
                                break;
                            case 2:
                                // filteraction - just get the enum value
                                if (ViewState["filteraction"] != null)
                                {

                                    // Action indices follow filterActionItemList; 0 keeps
                                    // AuditAction.None, which means no action filter.
                                    switch (int.Parse(ViewState["filteraction"].ToString()))
                                    {
                                        case 0:
                                            action = AuditAction.None;
                                            break;
                                        case 1:
                                            action = AuditAction.Forward;
                                            break;
                                        case 2:
                                            action = AuditAction.Print;
                                            break;
                                        case 3:
                                            action = AuditAction.Download;
                                            break;
                                    }
                                }
                                break;


                        }
                    }
                    catch (Exception ex)
                    {
                        // Passing true disables the menus, and returning null makes the callers
                        // bind an empty grid.
                        DisplayException(ex, StringsProvider1.GetString("/common_auditing..ErrorOccuredDuringFiltering"), "An error while during filtering. Filter requested: " + filter + " is invalid getAllDLP()", true);
                        total = 0;
                        return null;
                    }
                }



                //Determine values for sorting
                if (ViewState["sortingchosen"] != null)
                {

                    try
                    {
                        sorting = int.Parse((ViewState["sortingchosen"]).ToString());
                        // The order index is read only together with a sort column; 0 is the first
                        // label in comboOrder for that column.
                        int sortingOrder = int.Parse((ViewState["sortingorder"]).ToString());

                        switch (sorting)
                        {
                            case 0:
                                if (sortingOrder == 0)
                                {
                                    sortOption = SortColumn.DateDesc;
                                }
                                else
                                {
                                    sortOption = SortColumn.DateAsc;
                                }
                                break;
                            // For the user column, order 0 ("A on top") is ascending; the same
                            // holds for the action column below.
                            case 1:
                                if (sortingOrder == 0)
                                {
                                    sortOption = SortColumn.UserNameAsc;
                                }
                                else
                                {
                                    sortOption = SortColumn.UserNameDesc;

                                }
                                break;
                            case 2:
                                if (sortingOrder == 0)
                                {
                                    sortOption = SortColumn.AuditActionAsc;
                                }
                                else
                                {
                                    sortOption = SortColumn.AuditActionDesc;
                                }
                                break;
                            case 3:
                                if (sortingOrder == 0)
                                {
                                    // Order 0 for affected emails is "biggest on top" in
                                    // comboOrder.
                                    sortOption = SortColumn.TotalMessagesDesc;
                                }
                                else
                                {
                                    sortOption = SortColumn.TotalMessagesAsc;
                                }
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        DisplayException(ex, StringsProvider1.GetString("/common_auditing..ErrorOccuredDuringSorting"), "An error while during sorting. sorting requested: " + sorting + " is invalid getAllDLP()", true);
                        total = 0;
                        return null;
                    }

                }

                try
                {
                    using (AdaCallContext context = AdaCallContext.Enter(true))
                    {
                        DLPData[] result;
                        AuditDataRetrieval auditDataRetrieval = AuditDataRetrieval.CreateInstance();

                        // The first call asks for zero rows only to learn how many records match,
                        // so that the second call can request all of them.
                        if (blnPrintView)
                        {
                            result = auditDataRetrieval.GetDLPData(
                            email,                      // From
                            action,                     // Action
                            dateFrom,                   // Since
                            dateTo,                     // Until
                            sortOption,                 // Sort by
                            1,                          // Start from the first result.
                            0,                          // Only the total count is needed.
                            out total);                 // How many results matched the request.

                            // When nothing matches, the size stays at one page, so the second call
                            // still asks for a positive count.
                            if (total != 0)
                            {
                                requestedNumberOfItems = total;
                            }

                            // Print view always starts from the first record, whatever page index
                            // was passed in.
                            pageNumber = 0;
                        }
                        else
                        {
                            requestedNumberOfItems = intNumberOfItemsPerPage;
                        }

                        // The start position is 1-based: page index 2 at 25 per page starts at
                        // record 51, and page 0 starts at record 1.
                        result = auditDataRetrieval.GetDLPData(
                                email,                      // From
                                action,                     // Action
                                dateFrom,                   // Since
                                dateTo,                     // Until
                                sortOption,                 // Sort by
                                pageNumber * intNumberOfItemsPerPage + 1,    // Start from this result.
                                requestedNumberOfItems,             // How many results to retrieve.
                                out total);                 // How many results matched the request.
                        return result;
                    }
                }
                catch (Exception ex)
                {
                    // Store failures are reported without a custom message, and an empty array
                    // with total 0 makes the grid show no rows instead of failing.
                    total = 0;
                    DisplayException(ex);
                    return new DLPData[0];
                }

            }
            catch (Exception ex)
            {
                DisplayException(ex, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingDataLeakageData"), "An error while getting all the Data Leakage data in method getAllDLP()", true);
                total = 0;
                return null;
            }
        }

        /// <summary>
        /// Fetches and binds one page for paging and filter changes, setting PageSize and
        /// VirtualItemCount the same way as the initial bind. Unlike the initial bind, it does not
        /// disable the menus on empty results.
        /// </summary>
        private void PopulateImportData(int pageIndex)
        {
            try
            {
                int totalAuditLog = 0;

                // A null result from getAllDLP is bound as is; total is 0 in every failure path.
                RadDataleakagePreventionResultsGrid.DataSource = getAllDLP(out totalAuditLog, pageIndex);
                RadDataleakagePreventionResultsGrid.PageSize = (intNumberOfItemsPerPage);
                RadDataleakagePreventionResultsGrid.VirtualItemCount = totalAuditLog;
                RadDataleakagePreventionResultsGrid.DataBind();
            }
            catch (Exception ex)
            {
                DisplayException(ex, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhilePopulatingDataLeakageData"), "An error while populating and binding the data leakage data in method getAllAccessCtrl()", true);
            }
        }

        #endregion

        #region Automatically Display Exceptions Caught
        /// <summary>
        /// This default implementation is used when calling DisplayException(se), the message isnt display in a div tag in the page, instead its pushed
        /// upwards to the master page  This is used in the administration interface to ensure that you dont have to configure every control if you want
        /// an exception message to appear. 
        /// </summary>
        /// <param name="se"></param>
        protected void DisplayException(Exception se)
        {
            // Raises the Exception event with the exception as given, so se.Message is the text
            // the host shows. A failure inside a handler is only traced.
            try
            {

                if (Exception != null)
                    Exception(this, se);
            }
            catch (Exception ox)
            {
                System.Diagnostics.Trace.WriteLine("Error: an error occured at DisplayException(Exception se) [ASCX]: " + ox.Message, _cat);
            }

        }

        /// <summary>
        /// This default implementation is used when calling DisplayException(se), the message isnt display in a div tag in the page, instead its pushed
        /// upwards to the master page  This is used in the administration interface to ensure that you dont have to configure every control if you want
        /// an exception message to appear. 
        /// </summary>
        /// <param name="se"></param>
        protected void DisplayException(Exception se, string strMessageToBeDisplayed, string strTitle, bool disableMenu)
        {
            // Traces the technical title with the original message, passes only the localized text
            // to the host, and can also disable the menus.
            try
            {

                System.Diagnostics.Trace.WriteLine("Error: " + strTitle + " [ASCX]: " + se.Message, _cat);
                DisplayException(new Exception(strMessageToBeDisplayed));
                // Menus are disabled only outside print view, because in print view the
                // sort/filter menu is already hidden.
                if (disableMenu && !blnPrintView)
                    disableMenus();
            }
            catch (Exception ox)
            {
                System.Diagnostics.Trace.WriteLine("Error: an error occured while displaying error message [ASCX]: " + ox.Message, _cat);
            }
        }
        #endregion


    }


}
