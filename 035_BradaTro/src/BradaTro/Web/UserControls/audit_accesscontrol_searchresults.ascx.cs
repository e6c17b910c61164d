/*
 * Shows access-control audit records in a Telerik grid with server-side paging. It offers menus to
 * filter by one criterion (date range, user making changes, affected user, or granted/revoked) and
 * to sort by one column, and it builds a script that opens a print view. On the first request
 * OnInit fills the combo boxes from resource-key arrays. The Apply button copies the selections
 * into ViewState, and getAllAccessCtrl reads those same ViewState keys to build the store query
 * for whatever page PopulateImportData asks for. A host page can instead call setForPrintingView,
 * which seeds those keys, hides the menus and fetches every row at once. Errors are traced and
 * passed to the host through the Exception event, usually with the sort/filter and print icons
 * switched to static images.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace BradaTro.Web.UserControls
{
    public partial class audit_accesscontrol_searchresults : System.Web.UI.UserControl
    {
        /// <summary>
        /// Trace category passed to every Trace.WriteLine call in this control, so its warnings and
        /// errors can be filtered together.
        /// </summary>
        private const string _cat = "auditAC";
        private const string _subcat = "ASCX";

        // Indicates the exception state
        public delegate void ExceptionHandler(object sender, Exception se);
        /// <summary>
        /// Raised only by the one-argument DisplayException. The exception it carries is a new one
        /// that holds just a localized, user-facing message. If the host does not subscribe, errors
        /// leave nothing but trace output.
        /// </summary>
        public event ExceptionHandler Exception;

        //setting private object variables
        private string allUsers = string.Empty;

        //array items to use in comboboxes
        //1. SortBy
        private string[] orderItemsList ={
		                                   "/common_auditing.FilterSortEnum.DateTime",
		                                   "/common_auditing.FilterSortEnum.UserMakingChanges",
		                                   "/common_auditing.FilterSortEnum.AffectedUser",
		                                   "/common_auditing.FilterSortEnum.PermissionChange" };

        //2. Order
        private string[] oldLateOrderItemList = {"/common_auditing.FilterSortEnum.LatestOnTop",
		                                         "/common_auditing.FilterSortEnum.OldestOnTop"};

        /// <summary>
        /// Positions in all of these arrays matter. The SelectedIndex values stored in ViewState
        /// are compared with fixed numbers in setupQueryString,
        /// comboFilterList_SelectedIndexChanged and getAllAccessCtrl, so reordering an array
        /// changes which filter or sort is applied. In this A/Z list, index 0 maps to the ascending
        /// sort column and index 1 to the descending one. For the date sort, oldLateOrderItemList
        /// index 0 (latest on top) maps to DateDesc.
        /// </summary>
        private string[] AZOrderItemList ={"/searchresults_ascx.comboOrder.AOnTop",
		                                   "/searchresults_ascx.comboOrder.ZOnTop"};

        //3. Filter Items
        private string[] filterItemList ={"/common_auditing.FilterSortEnum.DateTime",
				                          "/common_auditing.FilterSortEnum.UserMakingChanges",
				                          "/common_auditing.FilterSortEnum.AffectedUser",
		                                  "/common_auditing.FilterSortEnum.PermissionChange" };

        //4. Date Items
        private string[] filterDateItemList ={"/common_auditing.FilterSortEnum.Date_ANY",
                                              "/common_auditing.FilterSortEnum.Date_ISEXACTLY",
                                              "/common_auditing.FilterSortEnum.Date_ISBEFORE",
                                              "/common_auditing.FilterSortEnum.Date_ISAFTER" };

        //5. Grant/Revoke Chosen filter
        private string[] filterGrantedItemList ={"/common_auditing.FilterSortEnum.AllPermissions",
                                                 "/common_auditing.FilterSortEnum.Granted",
                                                 "/common_auditing.FilterSortEnum.Revoked" };

        //6. Custom Query String
        public string strQuerystring = "";


        //controls on this user control
        protected PlaceHolder phScripts;
        /// <summary>
        /// Hidden by setForPrintingView together with phScripts, so a print view shows only the
        /// grid.
        /// </summary>
        protected PlaceHolder phFilterSortingMenu;
        /// <summary>
        /// The animated placeholder and the static image are alternatives. disableMenus hides the
        /// placeholder and shows the image.
        /// </summary>
        protected PlaceHolder phAnimatedSortFilter;
        protected Image imgStaticSortFilter;

        /// <summary>
        /// Same pairing as the sort/filter icons. Both disableMenus and a failure in
        /// setupQueryString switch to the static image.
        /// </summary>
        protected PlaceHolder phAnimatedPrint;
        protected Image imgStaticPrint;

        /// <summary>
        /// Chooses which single filter applies. Its index is saved as "filterchosen", and its
        /// change handler shows only the value control for that choice.
        /// </summary>
        protected Telerik.WebControls.RadComboBox comboFilterList;
        protected Telerik.WebControls.RadComboBox comboFilterDateList;
        /// <summary>
        /// Wraps the date picker. It is visible only while the date filter is chosen with a range
        /// other than "any" (index 0).
        /// </summary>
        protected PlaceHolder plhDateCondition;
        protected Telerik.WebControls.RadDatePicker txtDate;
        protected HtmlGenericControl imgCalendar;

        /// <summary>
        /// Filled by fillComboBox. Item values are user keys, and the leading item has an empty
        /// value, which getAllAccessCtrl and setupQueryString both read as "no user filter".
        /// </summary>
        protected Telerik.WebControls.RadComboBox comboFilterConfigUsers;
        protected Telerik.WebControls.RadComboBox comboFilterAffectedUsers;
        /// <summary>
        /// Index 0 means all permissions, 1 granted and 2 revoked. getAllAccessCtrl maps these to a
        /// Permission of null, true and false.
        /// </summary>
        protected Telerik.WebControls.RadComboBox comboFilterPermission;

        protected Telerik.WebControls.RadComboBox comboSortBy;
        protected Telerik.WebControls.RadComboBox comboOrder;
        /// <summary>
        /// Registered with the view master as an Ajax control in Page_Load, except in print view.
        /// </summary>
        protected Button btnApplySortingFiltering;

        protected Telerik.WebControls.RadAjaxPanel RadAjaxPanelFiltering;

        //importData grid
        protected Telerik.WebControls.RadGrid RadAccessControlResultsGrid;

        //strings provider
        protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;



        //*****************settings ****************************
        private CSHelper _settings;
        /// <summary>
        /// Set only by setForPrintingView. It skips Ajax registration, query-string building and
        /// menu disabling, and makes getAllAccessCtrl fetch all rows. It stops OnInit's combo
        /// loading only if it is set before OnInit runs.
        /// </summary>
        private Boolean blnPrintView = false;

        //numberofitemsper page
        private int NumberOfItemsPerPage = -1;
        /// <summary>
        /// Reads the page size lazily from the profile property "ResultsPP". A missing property
        /// leaves -1, which becomes 25. A stored 50 is cached and returned. A read or cast that
        /// throws also gives 25. Values of zero or more are kept as they are. The setter replaces
        /// the cached value, and assigning a negative number makes the next get read the profile
        /// again.
        /// </summary>
        private int intNumberOfItemsPerPage
        {
            get
            {
                // -1 is the "not yet read" sentinel, so the profile is read at most once per
                // instance unless the setter resets it.
                if (NumberOfItemsPerPage < 0)
                {
                    try
                    {
                        if (Context.Profile.GetPropertyValue("ResultsPP") != null)
                        {
                            // The unboxing cast throws if the property holds something other than
                            // an int; the catch below then falls back to 25.
                            NumberOfItemsPerPage = (int)Context.Profile.GetPropertyValue("ResultsPP");
                        }
                    }
                    catch (Exception e)
                    {
                        System.Diagnostics.Trace.WriteLine("Warning: An exception occured while getting intNumberOfItemsPerPage from Property [ASCX]: " + e.Message, _cat);
                        NumberOfItemsPerPage = 25;
                    }
                    if (NumberOfItemsPerPage < 0)
                        NumberOfItemsPerPage = 25;
                }
                return NumberOfItemsPerPage;
            }

            set { NumberOfItemsPerPage = value; }
        }



        //*****************page methods ****************************
        //viewmaster

        private ViewMaster _vm;
        /// <summary>
        /// Host-supplied view master. Outside print view, Page_Load calls AddAjaxControl on it, so
        /// it must be assigned before Page_Load. A null vm throws there, and the error is reported
        /// with the menus disabled.
        /// </summary>
        public ViewMaster vm
        {
            get { return _vm; }
            set { _vm = value; }
        }

        //Ajax calls
        private string requestStartFunction;
        /// <summary>
        /// Client-side handler text. When it is non-null, Page_Load assigns it to OnRequestStart on
        /// both the grid and the Ajax filtering panel, so the host must set it before Page_Load.
        /// </summary>
        public string RequestStartFunction
        {
            get { return this.requestStartFunction; }
            set { this.requestStartFunction = value; }
        }

        /// <summary>
        /// When non-null, Page_Load assigns this to the grid's OnRequestEnd and to the Ajax panel's
        /// OnResponseEnd, so one client function covers the end of both kinds of request.
        /// </summary>
        private string requestEndFunction;
        public string RequestEndFunction
        {
            get { return this.requestEndFunction; }
            set { this.requestEndFunction = value; }
        }

        // Returns the resource string for the filterPopupButton's ToolTip.
        protected string GetSortFilterTitle()
        {
            return StringsProvider1.GetString("/common_auditing.SortFilter.Title");
        }

        // Returns the resource string for the printPopupButton's ToolTip.
        protected string GetPrintPreviewTitle()
        {
            return StringsProvider1.GetString("/common_auditing.PrintPreview.Title");
        }





        #region UserControl Methods

        //page load
        protected void Page_Load(object sender, System.EventArgs e)
        {
            // Runs on every request, postbacks included. Each inner try traces which step failed
            // and rethrows. The outer catch turns any failure into one localized error and
            // disables the menus.
            try
            {
                //putting right tool tips
                imgStaticSortFilter.ToolTip = GetSortFilterTitle();
                imgStaticPrint.ToolTip = GetPrintPreviewTitle();

                //setting up labels text
                allUsers = StringsProvider1.GetString("/common_auditing..AllUsers");

                //setting localised labels texts
                btnApplySortingFiltering.Text = ResourceHelper.GetApplySortingFiltering;
                // Localizes the date picker calendar's fast-navigation texts on every request.
                ResourceHelper.Common.SetRADCalendarFastNavigationText(txtDate.Calendar);


                // If the property was never set, the grid and panel keep their existing client
                // events.
                if (requestStartFunction != null)
                {
                    try
                    {
                        RadAccessControlResultsGrid.ClientSettings.ClientEvents.OnRequestStart = requestStartFunction;
                        RadAjaxPanelFiltering.ClientEvents.OnRequestStart = requestStartFunction;
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine("Warning: An exception occured while doing requestStartFunction.Exception during Page_Load(). [ASCX]: ", _cat);
                        throw ex;
                    }
                }

                if (requestEndFunction != null)
                {
                    try
                    {
                        RadAccessControlResultsGrid.ClientSettings.ClientEvents.OnRequestEnd = requestEndFunction;
                        RadAjaxPanelFiltering.ClientEvents.OnResponseEnd = requestEndFunction;
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine("Warning: An exception occured while setting request event handlers.Exception during Page_Load(). [ASCX]: ", _cat);
                        throw ex;
                    }
                }

                // In print view the interactive controls are not registered and no print script is
                // built, because the menus are hidden.
                if (!blnPrintView)
                {
                    //adding ajax control
                    try
                    {
                        // vm must be non-null here. The two filter combos are included because
                        // their handlers change which filter controls are visible.
                        vm.AddAjaxControl(btnApplySortingFiltering);
                        vm.AddAjaxControl(comboFilterDateList);
                        vm.AddAjaxControl(comboFilterList);
                        vm.AddAjaxControl(comboOrder);
                        vm.AddAjaxControl(comboSortBy);
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine("Warning: An exception occured while adding AJAX Control to View Master.Exception during Page_Load(). [ASCX]: ", _cat);
                        throw ex;
                    }

                    //setting querystring and button function
                    try
                    {
                        // Built from the ViewState saved by the last Apply. On an Apply postback,
                        // the click handler runs after Page_Load and rebuilds it, so the print
                        // script follows the new selections.
                        setupQueryString();
                    }
                    catch (Exception ex1)
                    {
                        System.Diagnostics.Trace.WriteLine("Warning: An exception occured, while creating querystring in PageLoad() [ASCX]: " + ex1.Message, _cat);
                        throw ex1;
                    }
                }

            }
            catch (Exception ex)
            {
                DisplayException(ex, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingPage"), "Exception during Page_Load()", true);
            }
        }

        /// <summary>
        /// Calls BeginInit/EndInit on StringsProvider1 before base.OnInit, so GetString is ready
        /// for the handlers that follow. A CSHelper is created for every request. Any failure is
        /// reported with the menus disabled.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            try
            {
                ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
                ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
                base.OnInit(e);

                //settings
                _settings = new CSHelper(Context);

                // The combos are filled only on the first non-print request, so postbacks do not
                // reload the lists or reset the user's selections.
                if (!Page.IsPostBack && !blnPrintView)
                {
                    try
                    {
                        LoadComboSortInformation();
                        LoadComboFilterInformation();
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine("Warning: An exception occured while loading sorting and filteringcomboboxes. Exception during OnInit(). [ASCX]: ", _cat);
                        throw ex;
                    }
                    // On a first request ViewState holds no filter keys, so this produces the
                    // print-preview warning script.
                    setupQueryString();

                    // The date picker defaults to today, which is used if a date range is chosen
                    // without picking a date.
                    txtDate.SelectedDate = DateTime.Today;
                }
            }
            catch (Exception ex)
            {
                DisplayException(ex, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileInitialisingPage"), "Exception during OnInit()", true);
            }

        }

        #region events



        //1. Filter date list button
        protected void btnFilterdateimg_Click(object sender, ImageClickEventArgs e)
        {
            // Reveals the date condition without checking the chosen date range. Failures are
            // reported without disabling the menus.
            try
            {
                plhDateCondition.Visible = true;
            }
            catch (Exception ex)
            {
                DisplayException(ex,
                                    StringsProvider1.GetString("/common_auditing..ErrorOccuredEnablingDateFiltering"),
                                   "Exception during btnFilterdateimg_Click()", false);
            }
        }


        //2. When apply/go button is pressed
        protected void btnApplySortingFiltering_Click(object sender, EventArgs e)
        {
            // Saves every selection, including those of hidden controls, then reloads page one and
            // rebuilds the print script. Paging later reuses these saved values, not whatever the
            // combos show at that moment.
            try
            {
                try
                {
                    // These eight ViewState keys are the contract shared with setForPrintingView,
                    // setupQueryString and getAllAccessCtrl. List combos store their index, the
                    // user combos store the selected user key, and the date picker stores its
                    // date.
                    this.ViewState["filterchosen"] = comboFilterList.SelectedIndex;
                    this.ViewState["filterdaterange"] = comboFilterDateList.SelectedIndex;
                    this.ViewState["filterconfiguser"] = comboFilterConfigUsers.SelectedValue;
                    this.ViewState["filteraffecteduser"] = comboFilterAffectedUsers.SelectedValue;
                    this.ViewState["filterpermission"] = comboFilterPermission.SelectedIndex;
                    this.ViewState["filterdate"] = txtDate.SelectedDate;
                    this.ViewState["sortingchosen"] = comboSortBy.SelectedIndex;
                    this.ViewState["sortingorder"] = comboOrder.SelectedIndex;
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Warning: An exception occured while filling ViewState.Exception during btnApplySortingFiltering_Click(). [ASCX]: ", _cat);
                    throw ex;
                }

                //get requested and show
                RadAccessControlResultsGrid.MasterTableView.CurrentPageIndex = 0;
                PopulateImportData(0);

                //set print querystring
                setupQueryString();
            }
            catch (Exception ex)
            {
                DisplayException(ex,
                                    StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileApplyingSortFilter"),
                                   "Exception during btnApplySortingFiltering_Click()", true);
            }
        }


        /// <summary>
        /// Leaves a JavaScript statement in strQuerystring, not a bare query string. It first
        /// builds the parameter list from ViewState, then wraps it in either a direct window.open
        /// of the print view or a call to the warning popup. Any exception hides the animated print
        /// icon and shows the static one instead.
        /// </summary>
        private void setupQueryString()
        {
            try
            {
                // Without a saved date there are no parameters at all. This is the case on a first
                // request before any Apply.
                if (ViewState["filterdate"] != null)
                {
                    strQuerystring = "filterdateD={0}&filterdateM={1}&filterdateY={2}&filterchosen={3}&filterdaterange={4}&filterconfiguser={5}&filteraffecteduser={6}&filterpermission={7}&sortingchosen={8}&sortingorder={9}";
                    // The date is split into parts: a day of 5 and month of 3 give
                    // filterdateD=5&filterdateM=3. The user keys and permission are URL-encoded;
                    // the index values are plain integers.
                    strQuerystring = String.Format(strQuerystring,
                                                                    ((DateTime)ViewState["filterdate"]).Day,
                                                                    ((DateTime)ViewState["filterdate"]).Month,
                                                                    ((DateTime)ViewState["filterdate"]).Year,
                                                                    ViewState["filterchosen"].ToString(),
                                                                    ViewState["filterdaterange"].ToString(),
                                                                    HttpUtility.UrlEncode(ViewState["filterconfiguser"].ToString()),
                                                                    HttpUtility.UrlEncode(ViewState["filteraffecteduser"].ToString()),
                                                                    HttpUtility.UrlEncode(ViewState["filterpermission"].ToString()),
                                                                    ViewState["sortingchosen"].ToString(),
                                                                    ViewState["sortingorder"].ToString()
                                                                );
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine("Info: Filter date was not found in the viewstate to generate the querystring. Invalid condition setupQueryString(). [ASCX]", _cat);
                    strQuerystring = "";
                }
                // Opens the print view directly only when the chosen filter really restricts rows:
                // a date range above 0, a non-empty user key, or a permission above 0. For
                // example, filterchosen 3 with filterpermission 0 (all) leads to the warning page.
                if (ViewState["filterchosen"] != null)
                {
                    if ((((int)ViewState["filterchosen"] == 0) && ((int)ViewState["filterdaterange"] > 0)) ||
                            (((int)ViewState["filterchosen"] == 1) && (ViewState["filterconfiguser"].ToString() != string.Empty) ||
                                (((int)ViewState["filterchosen"] == 2) && (ViewState["filteraffecteduser"].ToString() != string.Empty)) ||
                                    ((int)ViewState["filterchosen"] == 3) && ((int)ViewState["filterpermission"] > 0)))
                    {
                        // Opens auditing_accesscontrol_printview.aspx in a new window with the
                        // parameters built above. The printing page can pass them on to
                        // setForPrintingView.
                        strQuerystring = String.Format("window.open('{0}', '_blank', 'toolbar=no, menubar=yes, status=yes, scrollbars=yes, resizable=yes')", "auditing_accesscontrol_printview.aspx?" + strQuerystring);
                    }
                    else
                    {
                        // An unrestricted print goes through the warning page first. prntPg=1
                        // comes before the same parameters.
                        strQuerystring = "openPrintPreviewPopupWindow('auditing_printpreview_warning.aspx?prntPg=1&" + strQuerystring + "');";
                    }
                }
                else
                {
                    // No filter was ever applied, so the warning page receives whatever parameters
                    // exist, which may be none.
                    strQuerystring = "openPrintPreviewPopupWindow('auditing_printpreview_warning.aspx?prntPg=1&" + strQuerystring + "');";
                }
            }
            catch (Exception ex)
            {
                // A missing or unexpected ViewState value during formatting lands here. The print
                // menu falls back to its static image, and strQuerystring keeps whatever it held
                // last.
                System.Diagnostics.Trace.WriteLine("Warning: Exception while building the query string for the PrintPreview page. Invalid condition setupQueryString(). [ASCX]: " + ex.Message, _cat);
                phAnimatedPrint.Visible = false;
                imgStaticPrint.Visible = true;
            }
        }

        //3.
        protected void comboSortBy_SelectedIndexChanged(object o, Telerik.WebControls.RadComboBoxSelectedIndexChangedEventArgs e)
        {
            // Reloads the order choices for the new sort column: index 0 (date) uses latest/oldest
            // on top, and indexes 1 to 3 use A/Z on top. Both lists have two entries, so a saved
            // sortingorder of 0 or 1 keeps its meaning in getAllAccessCtrl.
            try
            {
                switch (comboSortBy.SelectedIndex)
                {
                    case 0:
                        ResourceHelper.ComboAssignLocalisedStrings(comboOrder, oldLateOrderItemList);
                        break;
                    case 1:
                        ResourceHelper.ComboAssignLocalisedStrings(comboOrder, AZOrderItemList);
                        break;
                    case 2:
                        ResourceHelper.ComboAssignLocalisedStrings(comboOrder, AZOrderItemList);
                        break;
                    case 3:
                        ResourceHelper.ComboAssignLocalisedStrings(comboOrder, AZOrderItemList);
                        break;
                }
                comboOrder.DataBind();
            }
            catch (Exception ex)
            {
                DisplayException(ex,
                                    StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingSortingInfo"),
                                   "Exception during loading of appropriate combobox for comboSortBy.selectedIndex:" + comboSortBy.SelectedIndex + " comboSortBy_SelectedIndexChanged()", false);
            }


        }

        //4.
        protected void comboFilterList_SelectedIndexChanged(object o, Telerik.WebControls.RadComboBoxSelectedIndexChangedEventArgs e)
        {
            // Shows only the value control for the chosen filter and hides the rest. The date
            // condition is shown only for the date filter with a range other than "any".
            try
            {
                switch (comboFilterList.SelectedIndex)
                {
                    case 0:
                        comboFilterPermission.Visible = false;
                        comboFilterDateList.Visible = true;
                        comboFilterAffectedUsers.Visible = false;
                        comboFilterConfigUsers.Visible = false;
                        plhDateCondition.Visible = false;
                        // The date range combo keeps its earlier selection, so returning to the
                        // date filter restores the picker's visibility to match that selection.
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
                        comboFilterPermission.Visible = false;
                        comboFilterDateList.Visible = false;
                        comboFilterAffectedUsers.Visible = false;
                        comboFilterConfigUsers.Visible = true;
                        plhDateCondition.Visible = false;
                        break;
                    case 2:
                        comboFilterPermission.Visible = false;
                        comboFilterDateList.Visible = false;
                        comboFilterAffectedUsers.Visible = true;
                        comboFilterConfigUsers.Visible = false;
                        plhDateCondition.Visible = false;
                        break;
                    case 3:
                        comboFilterPermission.Visible = true;
                        comboFilterDateList.Visible = false;
                        comboFilterAffectedUsers.Visible = false;
                        comboFilterConfigUsers.Visible = false;
                        plhDateCondition.Visible = false;
                        break;
                }
                comboOrder.DataBind();
            }
            catch (Exception ex)
            {
                DisplayException(ex,
                                    StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingFilteringInfo"),
                                   "Exception during loading of appropriate combobox for comboFilterList.SelectedIndex:" + comboFilterList.SelectedIndex + " comboFilterList_SelectedIndexChanged()", false);
            }
        }

        //5.
        protected void comboFilterDateList_SelectedIndexChanged(object o, Telerik.WebControls.RadComboBoxSelectedIndexChangedEventArgs e)
        {
            try
            {
                // Index 0 is "any date", which needs no date, so the picker is hidden. The other
                // three ranges all use the picked date.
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
                                   "Exception while setting phlDateCondition visibility for comboFilterDateList.SelectedIndex:" + comboFilterDateList.SelectedIndex + " comboFilterDateList_SelectedIndexChanged()", false);
            }
        }

        //grid
        protected void RadAccessControlResultsGrid_PageIndexChanged(Object source, Telerik.WebControls.GridPageChangedEventArgs e)
        {
            // e.NewPageIndex is zero-based and is passed straight through. The data is filtered by
            // the values saved at the last Apply.
            try
            {
                PopulateImportData(e.NewPageIndex);
            }
            catch (Exception ex)
            {
                DisplayException(ex,
                                    StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileRetreivingDataForNewPage"),
                                   "Exception while changing page index to:" + e.NewPageIndex + " RadAccessControlResultsGrid_PageIndexChanged()", false);
            }
        }

        /// <summary>
        /// Adds a go-to-page box and button to the master table's pager only; pagers of other table
        /// views are left alone. This runs whenever grid items are created, so on postbacks the
        /// controls exist again for ItemCommand to find by ID.
        /// </summary>
        protected void RadAccessControlResultsGrid_ItemCreated(object sender, Telerik.WebControls.GridItemEventArgs e)
        {
            try
            {
                if (e.Item is Telerik.WebControls.GridPagerItem && e.Item.OwnerTableView == RadAccessControlResultsGrid.MasterTableView)
                {
                    Telerik.WebControls.GridPagerItem item = e.Item as Telerik.WebControls.GridPagerItem;

                    // add some tags for updated page label layout
                    item.PagerContentCell.Controls.Add(new LiteralControl("<span style='width:10px; height:18px;'></span>\n"));
                    item.PagerContentCell.Controls.Add(new LiteralControl("<span style='width:10px; height:18px;border-left:1px solid #aaaaaa;'></span>\n"));

                    // add label for page
                    Label label = new Label();
                    label.ID = "txtPageLabel";
                    label.Text = StringsProvider1.GetString("/common_auditing.txtPageLabel");
                    item.PagerContentCell.Controls.Add(label);

                    // add space between label and input
                    item.PagerContentCell.Controls.Add(new LiteralControl("\n"));

                    // add input box
                    TextBox input = new TextBox();
                    input.ID = "txtPageInput";
                    input.CssClass = "editbox";
                    // ElementInFocus is a client-side global. The highlight set on hover is
                    // removed on mouseout only when the box does not have focus.
                    input.Attributes["onfocus"] = "ElementInFocus=this; this.className='editbox editbox_focus'";
                    input.Attributes["onblur"] = "ElementInFocus=null; this.className='editbox'";
                    input.Attributes["onmouseover"] = "this.className='editbox editbox_focus'";
                    input.Attributes["onmouseout"] = "if (ElementInFocus != this) {this.className='editbox';}";
                    input.Width = 30;
                    input.Style["text-align"] = "right";
                    item.PagerContentCell.Controls.Add(input);

                    // add space between input and button
                    item.PagerContentCell.Controls.Add(new LiteralControl("\n"));

                    // add submit button
                    Button button = new Button();
                    // The button has the fixed ID butGotoPage and its text comes from the string
                    // resources.
                    button.ID = "butGotoPage";
                    button.Text = StringsProvider1.GetString("/common_auditing.butGotoPage");
                    button.CssClass = "button";
                    button.Attributes["onfocus"] = "ElementInFocus=this; this.className='button button_highlight'";
                    button.Attributes["onblur"] = "ElementInFocus=null; this.className='button'";
                    button.Attributes["onmouseover"] = "this.className='button button_highlight'";
                    button.Attributes["onmouseout"] = "if (ElementInFocus != this) {this.className='button';}";
                    button.UseSubmitBehavior = true;
                    button.Height = 20;
                    // This command name sends the click to the PageCustom branch of
                    // RadAccessControlResultsGrid_ItemCommand, which reads txtPageInput from the
                    // same pager item.
                    button.CommandName = "PageCustom";
                    item.PagerContentCell.Controls.Add(button);
                }

            }
            catch (Exception ex)
            {
                DisplayException(ex,
                                    StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileBindingDataToGrid"),
                                    "Exception while RadAccessControlResultsGrid_ItemCreated()", false);
            }
        }

        /// <summary>
        /// Handles two commands, ExpandCollapse and PageCustom. Failures are reported without
        /// disabling the menus.
        /// </summary>
        protected void RadAccessControlResultsGrid_ItemCommand(object sender, Telerik.WebControls.GridCommandEventArgs e)
        {
            try
            {
                if (e.CommandName == "ExpandCollapse")
                {
                    // The row is styled bold and blue when it is being expanded, and the style is
                    // cleared when it is collapsed.
                    string styleExpanded = "font-weight:bold; color:#0000ff;";
                    string styleIdle = "";
                    // e.Item.Expanded is still false here even after clicking expand, by design
                    if (!e.Item.Expanded)
                        e.Item.Attributes["style"] = styleExpanded;
                    else
                        e.Item.Attributes["style"] = styleIdle;
                }

                if (e.CommandName == "PageCustom")
                {
                    // Looks up the input added by ItemCreated inside the pager item that raised
                    // the command.
                    TextBox textBox = e.Item.FindControl("txtPageInput") as TextBox;
                    Int32 requestedPageNumber;
                    if (textBox != null)
                        if (Int32.TryParse(textBox.Text, out requestedPageNumber))
                            if (requestedPageNumber >= 1 && requestedPageNumber <= RadAccessControlResultsGrid.MasterTableView.PageCount)
                            {
                                RadAccessControlResultsGrid.MasterTableView.CurrentPageIndex = requestedPageNumber - 1;
                                PopulateImportData(requestedPageNumber - 1);
                            }
                }
            }
            catch (Exception ex)
            {
                DisplayException(ex,
                                    StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileBindingDataToGrid"),
                                    "Exception while RadAccessControlResultsGrid_ItemCommand()", false);
            }
        }


        #endregion


        /// <summary>
        /// Wraps the given script in a script element and adds it to the grid's control collection,
        /// so it is emitted with the grid. The text is inserted as given, so the caller supplies
        /// plain JavaScript without script tags.
        /// </summary>
        public void AttachClientScript(string script)
        {
            try
            {
                LiteralControl ltrlScript = new LiteralControl(string.Format("<script type='text/javascript'>{0}</script>", script));
                RadAccessControlResultsGrid.Controls.Add(ltrlScript);
            }
            catch (Exception ex)
            {
                DisplayException(ex,
                                    StringsProvider1.GetString("/common_auditing..CouldNotAttachScriptingInfo"),
                                    "Could not AttachClientScript", false);
            }

        }

        #endregion

        #region controls methods

        //1. methods to bind data setup default view

        public void dataBindAccessControlGrid()
        {
            // Public entry point that binds the first page using whatever filter values ViewState
            // holds. PopulateImportData does the same for other page indexes.
            try
            {
                int total = 0;

                // Null means getAllAccessCtrl failed and has already reported the error.
                global::Store.Audit.AccessControlData[] acData = getAllAccessCtrl(out total, 0);
                if (acData == null)
                {
                    // An empty array gives the grid a data source it can bind, so an empty table
                    // is shown instead of leaving the old data.
                    acData = new global::Store.Audit.AccessControlData[0];
                    disableMenus();
                    System.Diagnostics.Trace.WriteLine("Info: Data requested but was found empty. Menu disabled[ASCX]: ", _cat);
                }
                // A query with no matching rows also switches off the menus.
                if (acData.Length == 0)
                {
                    disableMenus();
                    System.Diagnostics.Trace.WriteLine("Info: Data requested but was found empty. Menu disabled[ASCX]: ", _cat);
                }


                RadAccessControlResultsGrid.DataSource = acData;
                // Custom paging: VirtualItemCount is the full matching count while DataSource
                // holds one page. For example, a total of 60 with a page size of 25 gives 3 pages.
                RadAccessControlResultsGrid.PageSize = intNumberOfItemsPerPage;
                RadAccessControlResultsGrid.VirtualItemCount = total;
                RadAccessControlResultsGrid.DataBind();
            }
            catch (Exception ex)
            {
                DisplayException(ex,
                                        StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileBindingDataToGrid"),
                                       "Could not dataBindAccessControlGrid()", false);
            }
        }


        /// <summary>
        /// Switches the sort/filter and print icons from their animated placeholders to static
        /// images. Nothing changes in print view. Errors are only traced, so calling this from
        /// error handlers cannot throw.
        /// </summary>
        private void disableMenus()
        {
            try
            {
                if (!blnPrintView)
                {
                    phAnimatedSortFilter.Visible = false;
                    imgStaticSortFilter.Visible = true;

                    phAnimatedPrint.Visible = false;
                    imgStaticPrint.Visible = true;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occurred while disableMenus()[ASCX]: " + ex.Message, _cat);
            }
        }

        //2. sets for printing view
        public void setForPrintingView(int filterChosen, int filterDateRange, string filterConfigUser, string filterAffectedUser, int filterPermission, DateTime filterDate, int sortingChosen, int sortingOrder)
        {
            // Hides the menus and scripts, turns off grid paging, and writes the given values
            // under the same ViewState keys the Apply handler uses. getAllAccessCtrl then builds
            // the query unchanged. blnPrintView makes that query fetch all rows in one call.
            try
            {
                phFilterSortingMenu.Visible = false;
                phScripts.Visible = false;

                // With paging off, all the rows that getAllAccessCtrl returns in print view show
                // on one page.
                RadAccessControlResultsGrid.AllowCustomPaging = false;
                RadAccessControlResultsGrid.AllowPaging = false;

                blnPrintView = true;

                this.ViewState["filterchosen"] = filterChosen;
                this.ViewState["filterdaterange"] = filterDateRange;
                this.ViewState["filterconfiguser"] = filterConfigUser;
                this.ViewState["filteraffecteduser"] = filterAffectedUser;
                this.ViewState["filterpermission"] = filterPermission;
                this.ViewState["filterdate"] = filterDate;
                this.ViewState["sortingchosen"] = sortingChosen;
                this.ViewState["sortingorder"] = sortingOrder;
            }
            catch (Exception ex)
            {
                DisplayException(ex,
                                        StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileSettingPrinting"),
                                       "An error while setForPrintingView() while putting values to viewstate", false);
            }
        }
        #endregion

        #region Page Helper Functions

        //controls functions use in aspx page

        public string GetDateTimeValue(object s)
        {
            // Returns an empty string for anything that is not an AccessControlData. Otherwise the
            // record's date is formatted through CultureHelper for the current context.
            try
            {
                global::Store.Audit.AccessControlData acData = s as global::Store.Audit.AccessControlData;

                return acData == null ? "" : CultureHelper.GetDateString(Context, acData.Date, true);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while GetDateTimeValue() [ASCX]: " + ex.Message, _cat);
                return string.Empty;
            }

        }

        public string GetChangesMadeByValue(object s)
        {
            try
            {
                global::Store.Audit.AccessControlData acData = s as global::Store.Audit.AccessControlData;

                // The user name is HTML-encoded because the returned text is written into the page
                // markup.
                return acData == null ? "" : HttpUtility.HtmlEncode(acData.ConfigUser);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while GetChangesMadeByValue() [ASCX]: " + ex.Message, _cat);
                return string.Empty;
            }

        }

        public string GetAffectedUserValue(object s)
        {
            try
            {
                global::Store.Audit.AccessControlData acData = s as global::Store.Audit.AccessControlData;

                // Encoded like the other user columns. On an exception this getter returns null
                // rather than an empty string.
                return acData == null ? "" : HttpUtility.HtmlEncode(acData.AffectedUser);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while GetAffectedUserValue() [ASCX]: " + ex.Message, _cat);
                return null;
            }

        }

        /// <summary>
        /// Builds the permission text from two facts: Permission true picks the granted messages
        /// and false the revoked ones, and AccessType picks the wording. Full access needs no name,
        /// while the other types put AccessUserName into {0} of their FORMAT string. Any other
        /// AccessType gives an empty string. The whole message, name included, is HTML-encoded at
        /// the end.
        /// </summary>
        public string GetPermissionChangeValue(object s)
        {
            try
            {
                global::Store.Audit.AccessControlData acData = s as global::Store.Audit.AccessControlData;

                if (acData == null)
                    return "";

                string strMessage = "";

                if (acData.Permission)
                {
                    switch (acData.AccessType)
                    {
                        case global::Store.Audit.AccessType.FullAccess:
                            strMessage = StringsProvider1.GetString("/common_auditing..GrantedFullAccessRights");
                            break;
                        case global::Store.Audit.AccessType.Manager:
                            strMessage = string.Format(StringsProvider1.GetString("/common_auditing..GrantedManagerAccessFORMAT"), acData.AccessUserName);
                            break;
                        case global::Store.Audit.AccessType.SharedMailbox:
                            strMessage = string.Format(StringsProvider1.GetString("/common_auditing..GrantedGroupAccessFORMAT"), acData.AccessUserName);
                            break;
                        case global::Store.Audit.AccessType.User:
                            strMessage = string.Format(StringsProvider1.GetString("/common_auditing..GrantedUserAccessFORMAT"), acData.AccessUserName);
                            break;
                    }
                }
                else
                {
                    switch (acData.AccessType)
                    {
                        case global::Store.Audit.AccessType.FullAccess:
                            strMessage = StringsProvider1.GetString("/common_auditing..RevokedFullAccessRights");
                            break;
                        case global::Store.Audit.AccessType.Manager:
                            strMessage = string.Format(StringsProvider1.GetString("/common_auditing..RevokedManagerAccessFORMAT"), acData.AccessUserName);
                            break;
                        case global::Store.Audit.AccessType.SharedMailbox:
                            strMessage = string.Format(StringsProvider1.GetString("/common_auditing..RevokedGroupAccessFORMAT"), acData.AccessUserName);
                            break;
                        case global::Store.Audit.AccessType.User:
                            strMessage = string.Format(StringsProvider1.GetString("/common_auditing..RevokedUserAccessFORMAT"), acData.AccessUserName);
                            break;
                    }
                }


                return HttpUtility.HtmlEncode(strMessage);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while GetPermissionChangeValue() [ASCX]: " + ex.Message, _cat);
                return string.Empty;
            }

        }

        #endregion



        #region Page internal functions



        //setting up filter list
        private void LoadComboSortInformation()
        {
            // Fills the sort combo, and starts the order combo on the latest/oldest list to match
            // the initial date sort. It also fills both user filter combos. Any failure is
            // reported with the menus disabled.
            try
            {
                ResourceHelper.ComboAssignLocalisedStrings(comboSortBy, orderItemsList);
                ResourceHelper.ComboAssignLocalisedStrings(comboOrder, oldLateOrderItemList);
                UserComboBind();
            }
            catch (Exception ex)
            {
                DisplayException(ex,
                                    StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingSortingComboBoxes"),
                                   "An error while LoadComboSortInformation() while loading array items", true);
            }
        }

        /// <summary>
        /// Fills the three filter list combos in turn. Each inner catch traces the resource error
        /// and throws a new generic exception naming the list that failed, which the outer catch
        /// reports with menus disabled. The first failure stops the remaining lists from loading.
        /// </summary>
        private void LoadComboFilterInformation()
        {
            try
            {
                //adding items
                try
                {
                    ResourceHelper.ComboAssignLocalisedStrings(comboFilterList, filterItemList);
                }
                catch (Exception ex1)
                {
                    System.Diagnostics.Trace.WriteLine("Warning: An exception occured while loading the filterItemList LoadComboFilterInformation() [ASCX]: " + ex1.Message, _cat);
                    throw new Exception("Exception while loading the filterItemList");
                }
                try
                {
                    ResourceHelper.ComboAssignLocalisedStrings(comboFilterDateList, filterDateItemList);
                }
                catch (Exception ex1)
                {
                    System.Diagnostics.Trace.WriteLine("Warning: An exception occured while loading the filterDateItemList LoadComboFilterInformation() [ASCX]: " + ex1.Message, _cat);
                    throw new Exception("Exception while loading the filterDateItemList");
                }

                try
                {
                    ResourceHelper.ComboAssignLocalisedStrings(comboFilterPermission, filterGrantedItemList);
                }
                catch (Exception ex1)
                {
                    System.Diagnostics.Trace.WriteLine("Warning: An exception occured while loading the filterGrantedItemList LoadComboFilterInformation() [ASCX]: " + ex1.Message, _cat);
                    throw new Exception("Exception while loading the filterGrantedItemList");
                }

            }
            catch (Exception ex)
            {
                DisplayException(ex,
                                    StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingFilteringComboBoxes"),
                                   "An error while LoadComboFilterInformation() while loading the filtering data", true);
            }

        }

        /// <summary>
        /// Gets both user dictionaries in one store call and loads each into its combo, with
        /// allUsers as the leading item's text.
        /// </summary>
        private void UserComboBind()
        {
            try
            {
                Dictionary<string, string> configUserDetails;
                Dictionary<string, string> affectedUserDetails;
                getAllUsers(out configUserDetails, out affectedUserDetails);

                // getAllUsers sets both dictionaries to null after reporting its own error. This
                // raises an extra localized message without tracing or disabling the menus.
                if (configUserDetails == null)
                    DisplayException(new Exception(StringsProvider1.GetString("/common_auditing..ErrorCannotGetListOfUsersMakingChanges")));

                else
                {
                    fillComboBox(configUserDetails, comboFilterConfigUsers, allUsers);
                }

                if (configUserDetails == null)
                    DisplayException(new Exception(StringsProvider1.GetString("/common_auditing..ErrorCannotGetListOfAffectedUsers")));

                else
                {
                    fillComboBox(affectedUserDetails, comboFilterAffectedUsers, allUsers);
                }
            }
            catch (Exception ex)
            {
                DisplayException(ex,
                                    StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileBindingUserData"),
                                   "An error while loading UserComboBind()", true);
            }
        }

        /// <summary>
        /// Clears the combo and, when values exist, adds a leading item with an empty value and
        /// then one item per entry, with the key as value and the dictionary value as text. It then
        /// selects the leading item, so the default is "no user filter".
        /// </summary>
        private void fillComboBox(Dictionary<string, string> listValues, Telerik.WebControls.RadComboBox combobox, string defaultValue)
        {
            try
            {
                combobox.Items.Clear();

                if (listValues != null)
                {
                    // because nothing is currently selected, you want to set a default text as it is now

                    Telerik.WebControls.RadComboBoxItem item = new Telerik.WebControls.RadComboBoxItem();
                    item.Text = defaultValue;
                    // An empty value means "not filtered": getAllAccessCtrl skips the Guid parse
                    // for it, and setupQueryString then chooses the warning page.
                    item.Value = "";
                    combobox.Items.Add(item);

                    foreach (KeyValuePair<string, string> si in listValues)
                    {
                        item = new Telerik.WebControls.RadComboBoxItem();
                        item.Text = si.Value;
                        // The key becomes the item value, which getAllAccessCtrl later turns into
                        // a Guid. A key that is not GUID text therefore makes filtering fail.
                        item.Value = si.Key;
                        combobox.Items.Add(item);
                    }
                    combobox.SelectedIndex = 0;
                }
                else
                    disableMenus();
            }
            catch (Exception ex)
            {
                DisplayException(ex,
                                    StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingInfoToComboBoxes"),
                                   "An error while loading fillComboBox()", true);
            }

        }


        /// <summary>
        /// Both out parameters must be assigned on every path. On failure they are set to null and
        /// the error is reported with menus disabled.
        /// </summary>
        private void getAllUsers(out Dictionary<string, string> configUserDetails, out Dictionary<string, string> affectedUserDetails)
        {
            try
            {
                // The store call runs inside the scope returned by AdaCallContext.Enter(true). The
                // using block disposes that scope whether the call returns or throws.
                using (BradaTro.Ada.Security.AdaCallContext.Enter(true))
                {
                    BradaTro.Store.AuditDataRetrieval myDataRetrieval = BradaTro.Store.AuditDataRetrieval.CreateInstance();
                    myDataRetrieval.GetAccessControlFilters(out configUserDetails, out affectedUserDetails);
                }
            }
            catch (Exception ex)
            {
                configUserDetails = null;
                affectedUserDetails = null;
                DisplayException(ex,
                                    StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileGettingUsersForFilterMenu"),
                                   "An error while loading getthis.allusers()", true);
            }
        }



        /// <summary>
        /// Turns the ViewState selections into store query arguments and returns one page of rows,
        /// with total set to the full matching count. The filter is read first, then the sort, then
        /// the store call. Any failure is reported and gives null with total 0.
        /// </summary>
        private global::Store.Audit.AccessControlData[] getAllAccessCtrl(out int total, int pageNumber)
        {

            //default values                
            Guid ConfigUser = Guid.Empty;
            Guid ChangesToUser = Guid.Empty;
            bool? Permission = null;
            DateTime? FromDateTime = null;
            DateTime? ToDateTime = null;
            int NumberOfRows = intNumberOfItemsPerPage;
            int intFilterChosen = -1;
            int intSortingChosen = -1;

            global::Store.Audit.SortColumn wantedSortColumn = global::Store.Audit.SortColumn.DateDesc;

            try
            {
                //putting filter values          
                if (this.ViewState["filterchosen"] != null)
                {
                    try
                    {
                        // The stored value is parsed from its string form, so anything whose
                        // ToString is an integer is accepted.
                        intFilterChosen = int.Parse(this.ViewState["filterchosen"].ToString());
                        switch (intFilterChosen)
                        {
                            case 0:
                                // The date filter applies only when both the range index and the
                                // date were saved. Otherwise the dates stay null.
                                if ((this.ViewState["filterdaterange"] != null) && (this.ViewState["filterdate"] != null))
                                {

                                    int intFilterDateRange = int.Parse(this.ViewState["filterdaterange"].ToString());

                                    DateTime tmpDate = (DateTime)this.ViewState["filterdate"];

                                    switch (intFilterDateRange)
                                    {
                                        case 0:         //any
                                            FromDateTime = null;
                                            ToDateTime = null;
                                            break;


                                        // A picked day D gives the range from D to D plus one day.
                                        case 1:         //is exactly this day
                                            FromDateTime = tmpDate;
                                            ToDateTime = tmpDate.AddDays(1);
                                            break;

                                        // Rows from 1 January 1950 up to the picked date are
                                        // included.
                                        case 2:         //is before this day
                                            FromDateTime = new DateTime(1950, 1, 1);
                                            ToDateTime = tmpDate;
                                            break;

                                        // The range starts the day after the picked date and ends
                                        // now. For a picked day D, rows start at D plus one day.
                                        case 3:         //is after this day
                                            FromDateTime = tmpDate.AddDays(1);
                                            ToDateTime = DateTime.Now;
                                            break;
                                    }
                                }
                                break;
                            case 1:
                                if ((this.ViewState["filterconfiguser"] != null) && (this.ViewState["filterconfiguser"].ToString() != string.Empty))
                                {
                                    // The Guid constructor throws on text that is not a GUID. The
                                    // catch below reports this as a filtering error and returns
                                    // null.
                                    ConfigUser = new Guid(this.ViewState["filterconfiguser"].ToString());
                                }
                                break;
                            case 2:
                                if ((this.ViewState["filteraffecteduser"] != null) && (this.ViewState["filteraffecteduser"].ToString() != string.Empty))
                                {
                                    ChangesToUser = new Guid(this.ViewState["filteraffecteduser"].ToString());
                                }
                                break;
                            case 3:
                                if ((this.ViewState["filterpermission"] != null))
                                {

                                    int intFilterPermission = int.Parse(this.ViewState["filterpermission"].ToString());
                                    // A permission index outside 0 to 2 leaves Permission null,
                                    // which applies no permission limit.
                                    switch (intFilterPermission)
                                    {
                                        case 0:
                                            Permission = null;
                                            break;
                                        case 1:
                                            Permission = true;
                                            break;
                                        case 2:
                                            Permission = false;
                                            break;
                                    }
                                }
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A bad filter value ends the whole query. The user sees the localized
                        // filtering error, and the grid gets null with total 0.
                        DisplayException(ex, StringsProvider1.GetString("/common_auditing..ErrorOccuredDuringFiltering"), "An error while during filtering. Filter requested: " + intFilterChosen + " is invalid getAllAccessCtrl()", true);
                        total = 0;
                        return null;
                    }
                }

                //putting sorting values
                if (this.ViewState["sortingchosen"] != null)
                {
                    try
                    {
                        // sortingorder has no null check of its own. The Apply handler and
                        // setForPrintingView always write it together with sortingchosen.
                        intSortingChosen = int.Parse(this.ViewState["sortingchosen"].ToString());
                        // Order 0 is the first entry of the order list (latest on top, A on top)
                        // and any other value the second. The sort index picks the column.
                        int intSortingOrder = int.Parse(this.ViewState["sortingorder"].ToString());

                        // Sort 0 with order 0 gives DateDesc; sort 2 with order 1 gives
                        // AffectedUserDesc. A sort index outside 0 to 3 keeps the DateDesc
                        // default.
                        switch (intSortingChosen)
                        {
                            case 0:
                                if (intSortingOrder == 0)
                                {
                                    wantedSortColumn = global::Store.Audit.SortColumn.DateDesc;
                                }
                                else
                                {
                                    wantedSortColumn = global::Store.Audit.SortColumn.DateAsc;
                                }
                                break;
                            case 1:
                                if (intSortingOrder == 0)
                                {
                                    wantedSortColumn = global::Store.Audit.SortColumn.UserNameAsc;
                                }
                                else
                                {
                                    wantedSortColumn = global::Store.Audit.SortColumn.UserNameDesc;
                                }
                                break;
                            case 2:
                                if (intSortingOrder == 0)
                                {
                                    wantedSortColumn = global::Store.Audit.SortColumn.AffectedUserAsc;
                                }
                                else
                                {
                                    wantedSortColumn = global::Store.Audit.SortColumn.AffectedUserDesc;
                                }
                                break;
                            case 3:
                                if (intSortingOrder == 0)
                                {
                                    wantedSortColumn = global::Store.Audit.SortColumn.PermissionAsc;
                                }
                                else
                                {
                                    wantedSortColumn = global::Store.Audit.SortColumn.PermissionDesc;
                                }
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        DisplayException(ex, StringsProvider1.GetString("/common_auditing..ErrorOccuredDuringSorting"), "An error while during sorting. sorting requested: " + intSortingChosen + " is invalid getAllAccessCtrl()", true);
                        total = 0;
                        return null;
                    }
                }


                //getting data reference
                try
                {
                    // The store calls run inside the scope from AdaCallContext.Enter(true), which
                    // is disposed when this block exits.
                    using (BradaTro.Ada.Security.AdaCallContext.Enter(true))
                    {
                        BradaTro.Store.AuditDataRetrieval myDataRetrieval = BradaTro.Store.AuditDataRetrieval.CreateInstance();
                        global::Store.Audit.AccessControlData[] acData;

                        if (blnPrintView)
                        {
                            // In print view, this first call starts at row 1 with a row count of 0
                            // and is used for its total. The array it returns is replaced by the
                            // next call.
                            acData = myDataRetrieval.GetAccessControlData(ConfigUser,
                                                                   ChangesToUser,
                                                                   Permission,
                                                                   FromDateTime,
                                                                   ToDateTime,
                                                                   wantedSortColumn,
                                                                   1,
                                                                   0,
                                                                   out total);
                            // With a known total, the next call asks for every matching row. With
                            // a total of 0, the page size is kept.
                            if (total != 0)
                                NumberOfRows = total;
                            pageNumber = 0;// we have already got all the data
                        }
                        else
                            NumberOfRows = intNumberOfItemsPerPage;
                        // The start row is one-based: page index 2 with 25 rows per page starts at
                        // row 51. In print view pageNumber is 0, so it starts at row 1.
                        acData = myDataRetrieval.GetAccessControlData(ConfigUser,
                                                                                ChangesToUser,
                                                                                Permission,
                                                                                FromDateTime,
                                                                                ToDateTime,
                                                                                wantedSortColumn,
                                                                                (pageNumber * intNumberOfItemsPerPage) + 1,
                                                                                NumberOfRows,
                                                                                out total);
                        return acData;
                    }
                }
                catch (Exception)
                {
                    // total is set before the rethrow, and the outer catch then reports the error
                    // and returns null.
                    total = 0;
                    throw;
                }

            }
            catch (Exception ex)
            {
                // A LocalizedException supplies its own localized message, which replaces the
                // generic load error shown to the user.
                string strErrorOccuredWhileLoadingAccessControlData = StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingAccessControlData");
                total = 0;
                LANDETRO.Common.LocalizedException localizedException = ex as LANDETRO.Common.LocalizedException;
                if (localizedException != null)
                {
                    strErrorOccuredWhileLoadingAccessControlData = localizedException.GetLocalizedMessage();
                }

                DisplayException(ex,
                                        strErrorOccuredWhileLoadingAccessControlData,
                                       "An error while getting all the access control data in method getAllAccessCtrl()",
                                       true);
                total = 0;
                return null;
            }



        }

        /// <summary>
        /// Binds the zero-based page pageIndex using the saved ViewState filters. It is used by the
        /// Apply button, the grid's page change and the go-to-page button.
        /// </summary>
        private void PopulateImportData(int pageIndex)
        {
            try
            {
                int total = 0;

                // When getAllAccessCtrl fails, it returns null with total 0 after reporting, and
                // that null is bound as it is. dataBindAccessControlGrid substitutes an empty
                // array instead.
                RadAccessControlResultsGrid.DataSource = getAllAccessCtrl(out total, pageIndex);
                RadAccessControlResultsGrid.PageSize = intNumberOfItemsPerPage;
                RadAccessControlResultsGrid.VirtualItemCount = total;
                RadAccessControlResultsGrid.DataBind();
            }
            catch (Exception ex)
            {
                DisplayException(ex,
                                        StringsProvider1.GetString("/common_auditing..ErrorOccuredWhilePopulatingAccessControlData"),
                                       "An error while populating and binding the access control data in method getAllAccessCtrl()",
                                       true);
            }
        }


        #endregion

        #region Private Functions

        // standard exception procedure. Exceptions are traced
        // and passed on to the host through the Exception event.
        protected void DisplayException(Exception se)
        {
            // Raises the Exception event only when a handler is attached. Anything a handler
            // throws is traced and swallowed, so reporting an error never throws into the caller.
            try
            {
                if (Exception != null)
                    Exception(this, se);

            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: An exception occured at DisplayException(Exception se) [ASCX]: " + ex.Message, _cat);
            }

        }

        /// <summary>
        /// Traces the technical title with the original message, then passes to the host only a new
        /// exception holding the localized text. With disableMenu set outside print view, the icons
        /// also switch to static images.
        /// </summary>
        protected void DisplayException(Exception se, String strMessageToBeDisplayed, string strTitle, bool disableMenu)
        {
            try
            {
                System.Diagnostics.Trace.WriteLine("Error: " + strTitle + " [ASCX]: " + se.Message, _cat);
                // The original exception is not passed on, so the host sees just the user-facing
                // message; the details exist only in the trace.
                this.DisplayException(new Exception(strMessageToBeDisplayed));
                if (disableMenu && !blnPrintView)
                    disableMenus();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: An exception occured while displaying error message [ASCX]: " + ex.Message, _cat);
            }
        }
        #endregion
    }


}
