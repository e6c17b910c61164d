/*
 * Shows audit records of access-control changes in a paged Telerik RadGrid, with combo boxes to
 * choose one filter and one sort, and a print button whose JavaScript is built in code. On the
 * first request OnInit fills the combo boxes. The Apply button copies their selected indices and
 * values into ViewState, resets to the first page and rebinds through PopulateImportData and
 * getAllAccessCtrl, which turn those ViewState entries into arguments for
 * AuditDataRetrieval.GetAccessControlData. setupQueryString reads the same ViewState keys to
 * rebuild strQuerystring, the print action, and setForPrintingView switches the control into a
 * print mode that hides the menus, turns off paging and fills ViewState from its arguments. Errors
 * are traced, passed to subscribers of the Exception event as a short message, and often also swap
 * the animated menus for static images; the TRACE symbol defined here makes the Trace.WriteLine
 * calls in this file compile in.
 */
#define TRACE

namespace Mar5UI.UserControls
{
    using System;
    using System.Diagnostics;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Collections.Generic;
    using Telerik.WebControls;
    
    using Store.Audit;
    using BradaTro.Store;
    using BradaTro.Ada.Security;
    
    public class audit_accesscontrol_searchresults : System.Web.UI.UserControl
    {
        // Constansts
        private const string _cat = "auditAC";
        /// <summary>
        /// _cat is the trace category and _subcat a tag written in brackets into each trace
        /// message, so every line from this control can be picked out of the trace output.
        /// </summary>
        private const string _subcat = "ASCX";
        /// <summary>
        /// Text of the first entry that fillComboBox adds to both user combo boxes; its value is
        /// empty, which setupQueryString and getAllAccessCtrl both treat as no user chosen.
        /// </summary>
        private const string ALLUSERS = "All Users";
        /// <summary>
        /// The position of each entry carries its meaning. Selected indices, not texts, are stored
        /// in ViewState and switched on in getAllAccessCtrl, setupQueryString and the combo change
        /// handlers, so reordering or inserting entries changes which sort or filter runs.
        /// </summary>
        private string[] orderItemsList = {"Date / Time", "User Making Changes", "Affected User", "Permission Change"};
        /// <summary>
        /// Order choices for a date sort: index 0 becomes SortColumn.DateDesc in getAllAccessCtrl
        /// and index 1 becomes DateAsc.
        /// </summary>
        private string[] oldLateOrderItemList = {"Latest on top", "Oldest on top"};
        /// <summary>
        /// Order choices shared by the three text sorts: index 0 maps to the ascending SortColumn
        /// value for the chosen column and index 1 to the descending one.
        /// </summary>
        private string[] AZOrderItemList = {"A on top", "Z on top"};
        private string[] filterItemList = { "Date / Time", "User Making Changes", "Affected User", "Permission Type" };
        /// <summary>
        /// Index 0 means no date condition, so plhDateCondition stays hidden for it; indices 1 to 3
        /// select the exact-day, before and after windows worked out in getAllAccessCtrl.
        /// </summary>
        private string[] filterDateItemList = {"ANY", "IS EXACTLY", "IS BEFORE", "IS AFTER"};
        /// <summary>
        /// In getAllAccessCtrl index 0 leaves AccessGranted null, 1 sets it true and 2 sets it
        /// false.
        /// </summary>
        private string[] filterGrantedItemList = {"All Permissions", "Granted", "Revoked"};
        /// <summary>
        /// Holds the print action as JavaScript once setupQueryString has run, and an empty string
        /// before then; as an ordinary field it does not survive postbacks and is rebuilt from
        /// ViewState on each request that calls setupQueryString.
        /// </summary>
        public string strQuerystring = "";

        private CSHelper _settings;
        /// <summary>
        /// True only after setForPrintingView; as a plain field it is false again at the start of
        /// every request, so it must be set before OnInit and Page_Load run for them to skip the
        /// combo, AJAX and print setup.
        /// </summary>
        private bool blnPrintView;
        private BradaTro.Web.ViewMaster _vm;
        private string requestStartFunction;
        private string requestEndFunction;
        /// <summary>
        /// -1 marks the page size as not yet read; intNumberOfItemsPerPage reads the profile
        /// whenever this is negative.
        /// </summary>
        private int NumberOfItemsPerPage = -1;

        public delegate void ExceptionHandler(object sender, System.Exception se);
        /// <summary>
        /// Raised by DisplayException; with no subscriber, errors reach only the trace output.
        /// </summary>
        public event ExceptionHandler Exception;

        #region Controls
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
        protected Telerik.WebControls.RadComboBox comboFilterConfigUsers;
        protected Telerik.WebControls.RadComboBox comboFilterAffectedUsers;
        protected Telerik.WebControls.RadComboBox comboFilterPermission;
        protected Telerik.WebControls.RadComboBox comboSortBy;
        protected Telerik.WebControls.RadComboBox comboOrder;
        protected System.Web.UI.WebControls.Button btnApplySortingFiltering;
        protected Telerik.WebControls.RadAjaxPanel RadAjaxPanelFiltering;
        protected Telerik.WebControls.RadGrid RadAccessControlResultsGrid;
        #endregion

        /// <summary>
        /// Page_Load calls AddAjaxControl on this object for the sort and filter controls whenever
        /// the control is not in print view, so it must be assigned before Page_Load; if it is null
        /// the resulting exception is reported as a load error and the menus are disabled.
        /// </summary>
        public BradaTro.Web.ViewMaster vm
        {
            get
            {
                return _vm;
            }
            set
            {
                _vm = value;
            }
        }

        /// <summary>
        /// Name of a client-side function; when not null, Page_Load assigns it to the request-start
        /// event of both the grid and the filtering AJAX panel, so it has to be set before
        /// Page_Load runs.
        /// </summary>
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
        /// Page_Load assigns this to the grid's OnRequestEnd and to the panel's OnResponseEnd; when
        /// it is null neither handler is touched.
        /// </summary>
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

        /// <summary>
        /// Page size, read once per control instance from the user's profile property ResultsPP and
        /// cached in NumberOfItemsPerPage. If reading throws, the property is missing or the stored
        /// value is negative, 25 is used; a stored 0 is kept, because only negative values trigger
        /// the fallback. Example: a profile value of 50 gives grid pages of 50 rows and fetch start
        /// positions 1, 51, 101.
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
                    catch (Exception e)
                    {
                        System.Diagnostics.Trace.WriteLine("Warning: An exception occured while getting intNumberOfItemsPerPage from Property [" + _subcat + "]: " + e.Message, _cat);
                        NumberOfItemsPerPage = 25;
                    }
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

        #region Page_Load
        /// <summary>
        /// Wires the optional client callbacks, then, outside print view, registers the sort and
        /// filter controls with vm and rebuilds strQuerystring. Each inner catch traces and
        /// rethrows to the outer catch, which reports a load error and disables the menus, so one
        /// failure is traced twice and stops the remaining steps.
        /// </summary>
        protected void Page_Load(System.Object sender, System.EventArgs e)
        {
            try
            {
                if (requestStartFunction != null)
                {
                    try
                    {
                        RadAccessControlResultsGrid.ClientSettings.ClientEvents.OnRequestStart = requestStartFunction;
                        RadAjaxPanelFiltering.ClientEvents.OnRequestStart = requestStartFunction;
                    }
                    catch (Exception ie1)
                    {
                        System.Diagnostics.Trace.WriteLine("Warning: An exception occured while doing requestStartFunction.Exception during Page_Load(). [" + _subcat + "]: ", _cat);
                        throw ie1;
                    }
                }

                if (requestEndFunction != null)
                {
                    try
                    {
                        RadAccessControlResultsGrid.ClientSettings.ClientEvents.OnRequestEnd = requestEndFunction;
                        RadAjaxPanelFiltering.ClientEvents.OnResponseEnd = requestEndFunction;
                    }
                    catch (Exception ie2)
                    {
                        System.Diagnostics.Trace.WriteLine("Warning: An exception occured while setting request event handlers.Exception during Page_Load(). [" + _subcat + "]: ", _cat);
                        throw ie2;
                    }
                }

                // blnPrintView is only true here if setForPrintingView already ran during this
                // request; print mode hides the menus, so the AJAX registration and print action
                // are skipped.
                if (!blnPrintView)
                {

                    try
                    {

                        vm.AddAjaxControl(btnApplySortingFiltering);
                        vm.AddAjaxControl(comboFilterDateList);
                        vm.AddAjaxControl(comboFilterList);
                        vm.AddAjaxControl(comboOrder);
                        vm.AddAjaxControl(comboSortBy);
                    }
                    catch (Exception ie)
                    {
                        System.Diagnostics.Trace.WriteLine("Warning: An exception occured while adding AJAX Control to View Master.Exception during Page_Load(). [" + _subcat + "]: ", _cat);
                        throw ie;
                    }

                    try
                    {
                        // Runs on every non-print request because strQuerystring is not kept
                        // between requests; on an Apply postback this still sees the old
                        // ViewState, since Load runs before the click handler, which calls
                        // setupQueryString again afterwards.
                        setupQueryString();
                    }
                    catch (Exception ie)
                    {
                        System.Diagnostics.Trace.WriteLine("Warning: An exception occured, while creating querystring in PageLoad() [" + _subcat + "]: " + ie.Message, _cat);
                        throw ie;
                    }
                }
            }
            catch (Exception se)
            {
                DisplayException(se, "An error occurred while loading the page", "Exception during Page_Load()", true);
            }
        }
        #endregion

        #region OnInit

        /// <summary>
        /// base.OnInit runs first, then the combo boxes are filled only on the first, non-postback
        /// request outside print view; on postbacks they are not refilled here.
        /// </summary>
        protected override void OnInit(System.EventArgs e)
        {
            try
            {

                base.OnInit(e);

                _settings = new CSHelper(this.Context);

                if (!this.Page.IsPostBack && !blnPrintView)
                {
                    try
                    {
                        LoadComboSortInformation();
                        LoadComboFilterInformation();
                    }
                    catch (Exception ie)
                    {
                        System.Diagnostics.Trace.WriteLine("Warning: An exception occured while loading sorting and filteringcomboboxes. Exception during OnInit(). [" + _subcat + "]: ", _cat);
                        throw ie;
                    }

                    // On the first request ViewState holds no filter yet, so this produces the
                    // warning-page action with an empty query and writes an info trace line.
                    setupQueryString();
                    // Defaults the date picker to DateTime.Now, a value that carries the current
                    // time of day as well as the date.
                    txtDate.SelectedDate = DateTime.Now;

                }
            }
            catch (Exception ie)
            {
                DisplayException(ie, "An error occurred while initialising the page", "Exception during OnInit()", true);
            }
        }
        #endregion

        #region UI Events

        /// <summary>
        /// Shows the date condition area when the calendar image is clicked, whatever condition is
        /// currently selected.
        /// </summary>
        protected void btnFilterdateimg_Click(object sender, ImageClickEventArgs e)
        {
            try
            {
                plhDateCondition.Visible = true;
            }
            catch (Exception ex)
            {
                DisplayException(ex, "An error occurred while enabling date filtering", "Exception during btnFilterdateimg_Click()", false);
            }
        }

        /// <summary>
        /// Snapshots all filter and sort selections into ViewState at once, because
        /// setupQueryString and getAllAccessCtrl read these keys together and expect all of them
        /// present. Only the entry matching filterchosen is applied; the other filter values are
        /// stored but ignored.
        /// </summary>
        protected void btnApplySortingFiltering_Click(System.Object sender, System.EventArgs e)
        {
            try
            {

                try
                {
                    ViewState["filterchosen"] = comboFilterList.SelectedIndex;
                    ViewState["filterdaterange"] = comboFilterDateList.SelectedIndex;
                    // SelectedValue is the dictionary key that fillComboBox gave the item, or an
                    // empty string for the All Users entry.
                    ViewState["filterconfiguser"] = comboFilterConfigUsers.SelectedValue;
                    ViewState["filteraffecteduser"] = comboFilterAffectedUsers.SelectedValue;
                    ViewState["filterpermission"] = comboFilterPermission.SelectedIndex;
                    ViewState["filterdate"] = txtDate.SelectedDate;
                    ViewState["sortingchosen"] = comboSortBy.SelectedIndex;
                    ViewState["sortingorder"] = comboOrder.SelectedIndex;
                }
                catch (Exception e1)
                {
                    System.Diagnostics.Trace.WriteLine("Warning: An exception occured while filling ViewState.Exception during btnApplySortingFiltering_Click(). [" + _subcat + "]: ", _cat);
                    throw e1;
                }

                // Returns the grid to its first page so a changed result set is not shown at a
                // page index that may no longer exist, then fetches page 0 with the new settings.
                RadAccessControlResultsGrid.MasterTableView.CurrentPageIndex = 0;
                PopulateImportData(0);
                // Rebuilt after the ViewState update so the print action matches the filter just
                // applied.
                setupQueryString();
            }
            catch (Exception ie)
            {
                DisplayException(ie, "An error occurred while while applying sorting/filtering", "Exception during btnApplySortingFiltering_Click()", true);
            }
        }

        /// <summary>
        /// Builds strQuerystring in two stages: first a query string carrying the stored date as
        /// separate day, month and year numbers plus every stored index and value, then a
        /// JavaScript call that opens either the print view or a warning page with that query
        /// appended. All eight ViewState keys are expected together; a missing one makes a cast or
        /// ToString throw, and the catch traces it and swaps the animated print image for the
        /// static one.
        /// </summary>
        void setupQueryString()
        {
            try
            {
                //Build querystring
                if (ViewState["filterdate"] != null)
                {
                    strQuerystring = "filterdateD={0}&filterdateM={1}&filterdateY={2}&filterchosen={3}&filterdaterange={4}&filterconfiguser={5}&filteraffecteduser={6}&filterpermission={7}&sortingchosen={8}&sortingorder={9}";

                    // Only day, month and year are sent, so any time of day in filterdate is
                    // dropped; the user values are URL-encoded because they are dictionary keys
                    // rather than fixed numbers.
                    strQuerystring = string.Format(strQuerystring, ((DateTime)ViewState["filterdate"]).Day, ((DateTime)ViewState["filterdate"]).Month, ((DateTime)ViewState["filterdate"]).Year, ViewState["filterchosen"].ToString(), ViewState["filterdaterange"].ToString(), HttpUtility.UrlEncode(ViewState["filterconfiguser"].ToString()), HttpUtility.UrlEncode(ViewState["filteraffecteduser"].ToString()), HttpUtility.UrlEncode(ViewState["filterpermission"].ToString()), ViewState["sortingchosen"].ToString(), ViewState["sortingorder"].ToString());
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine("Info: Filter date was not found in the viewstate to generate the querystring. Invalid condition setupQueryString(). [" + _subcat + "]", _cat);
                    strQuerystring = "";
                }

                // Check if printpreview should be disabled
                if (ViewState["filterchosen"] != null)
                {
                    // The print view opens directly only when the chosen filter narrows the
                    // results: a date filter with a condition other than ANY, a non-empty user
                    // making changes, a non-empty affected user, or a permission index of Granted
                    // or Revoked. Example: filterchosen 0 with filterdaterange 0 fails the test
                    // and goes to the warning page, while filterchosen 3 with filterpermission 2
                    // opens the print view.
                    if ((((int)ViewState["filterchosen"] == 0) && ((int)ViewState["filterdaterange"] > 0)) || (((int)ViewState["filterchosen"] == 1) && ViewState["filterconfiguser"].ToString() != String.Empty) || (((int)ViewState["filterchosen"] == 2) && ViewState["filteraffecteduser"].ToString() != String.Empty) || (((int)ViewState["filterchosen"] == 3) && ((int)ViewState["filterpermission"] > 0)))
                    {
                        // From here on, strQuerystring holds JavaScript for the page to run, not a
                        // bare query string. Each call to setupQueryString rebuilds it from
                        // ViewState.
                        strQuerystring = string.Format("window.open('{0}', '_blank', 'toolbar=no, menubar=yes, status=yes, scrollbars=yes, resizable=yes')", "auditing_accesscontrol_printview.aspx?" + strQuerystring);
                    }
                    else
                    {
                        strQuerystring = string.Format("openPrintPreviewPopupWindow('auditing_printpreview_warning.aspx?prntPg=1&{0}');", strQuerystring);
                    }
                }
                else
                {
                    // No filter has been applied yet, for example on first load, so the print
                    // button goes to the warning page. If the ViewState date was also missing,
                    // strQuerystring is empty here.
                    strQuerystring = string.Format("openPrintPreviewPopupWindow('auditing_printpreview_warning.aspx?prntPg=1&{0}');", strQuerystring);
                }
            }
            catch (Exception ie)
            {
                System.Diagnostics.Trace.WriteLine("Warning: Exception while building the query string for the PrintPreview page. Invalid condition setupQueryString(). [" + _subcat + "]: " + ie.Message, _cat);
                phAnimatedPrint.Visible = false;
                imgStaticPrint.Visible = true;
            }
        }

        #endregion

        #region Select/Filter for combobox events

        /// <summary>
        /// Rebinds comboOrder with the order wording that suits the chosen column: latest/oldest
        /// for dates, A/Z for the three text columns. Both lists have two entries, so the stored
        /// sortingorder is 0 or 1 whichever list is shown, and getAllAccessCtrl maps it per column.
        /// </summary>
        protected void comboSortBy_SelectedIndexChanged(object o, RadComboBoxSelectedIndexChangedEventArgs e)
        {
            try
            {
                switch (comboSortBy.SelectedIndex)
                {
                    case 0:
                        //Date
                        comboOrder.DataSource = oldLateOrderItemList;
                        break;
                    case 1:
                        //User Making Changes
                        comboOrder.DataSource = AZOrderItemList;
                        break;
                    case 2:
                        //Affected User
                        comboOrder.DataSource = AZOrderItemList;
                        break;
                    case 3:
                        //Permission Change
                        comboOrder.DataSource = AZOrderItemList;
                        break;
                }
                // An index outside 0 to 3 leaves DataSource unchanged, so this rebinds whichever
                // list was set before.
                comboOrder.DataBind();
            }
            catch (Exception ie)
            {
                DisplayException(ie, "An error occurred while loading the sorting information", "Exception during loading of appropriate combobox for comboSortBy.selectedIndex:" + comboSortBy.SelectedIndex + " comboSortBy_SelectedIndexChanged()", false);
            }
        }

        protected void comboFilterList_SelectedIndexChanged(object o, RadComboBoxSelectedIndexChangedEventArgs e)
        {
            try
            {
                // Shows only the input that belongs to the chosen filter and hides the rest,
                // matching getAllAccessCtrl, which applies only the chosen filter.
                switch (comboFilterList.SelectedIndex)
                {
                    case 0:
                        //Date
                        comboFilterPermission.Visible = false;
                        comboFilterDateList.Visible = true;
                        comboFilterAffectedUsers.Visible = false;
                        comboFilterConfigUsers.Visible = false;
                        plhDateCondition.Visible = false;
                        // For a date filter the date picker area appears only when a condition
                        // other than ANY is selected.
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
                        //User Making Changes
                        comboFilterPermission.Visible = false;
                        comboFilterDateList.Visible = false;
                        comboFilterAffectedUsers.Visible = false;
                        comboFilterConfigUsers.Visible = true;
                        plhDateCondition.Visible = false;
                        break;
                    case 2:
                        //Affected User
                        comboFilterPermission.Visible = false;
                        comboFilterDateList.Visible = false;
                        comboFilterAffectedUsers.Visible = true;
                        comboFilterConfigUsers.Visible = false;
                        plhDateCondition.Visible = false;
                        break;
                    case 3:
                        //Permission Change
                        comboFilterPermission.Visible = true;
                        comboFilterDateList.Visible = false;
                        comboFilterAffectedUsers.Visible = false;
                        comboFilterConfigUsers.Visible = false;
                        plhDateCondition.Visible = false;
                        break;
                }
                comboOrder.DataBind();
            }
            catch (Exception ie)
            {
                DisplayException(ie, "An error occurred while loading the filtering information", "Exception during loading of appropriate combobox for comboFilterList.SelectedIndex:" + comboFilterList.SelectedIndex + " comboFilterList_SelectedIndexChanged()", false);
            }
        }

        protected void comboFilterDateList_SelectedIndexChanged(object o, RadComboBoxSelectedIndexChangedEventArgs e)
        {
            try
            {
                // Index 0 is ANY, which needs no date, so the picker area is hidden.
                if (comboFilterDateList.SelectedIndex == 0)
                {
                    plhDateCondition.Visible = false;
                }
                else
                {
                    plhDateCondition.Visible = true;
                }
            }
            catch (Exception ie)
            {
                DisplayException(ie, "An error occurred while setting the filtering information", "Exception while setting phlDateCondition visibility for comboFilterDateList.SelectedIndex:" + comboFilterDateList.SelectedIndex + " comboFilterDateList_SelectedIndexChanged()", false);
            }
        }

        #endregion
        
        #region Grid events
        
        /// <summary>
        /// The grid holds only one page of rows at a time, so changing page fetches just that page
        /// from the store.
        /// </summary>
        protected void RadAccessControlResultsGrid_PageIndexChanged(object source, GridPageChangedEventArgs e)
        {
            try
            {
                PopulateImportData(e.NewPageIndex);
            }
            catch (Exception ie)
            {
                DisplayException(ie, "An error occurred while retreiving data for the new page", "Exception while changing page index to:" + e.NewPageIndex + " RadAccessControlResultsGrid_PageIndexChanged()", false);
            }
        }

        /// <summary>
        /// Adds a "View page" label, a page-number box and a Go button to the pager of the master
        /// table only, not to any detail table. The fixed IDs matter: ItemCommand finds the box by
        /// txtPageInput, and the button's PageCustom command is what
        /// RadAccessControlResultsGrid_ItemCommand handles. The client handlers toggle CSS classes
        /// and record focus in a page-level variable named ElementInFocus, which the mouseout
        /// handler checks so a focused field keeps its highlight.
        /// </summary>
        protected void RadAccessControlResultsGrid_ItemCreated(object sender, GridItemEventArgs e)
        {
            try
            {
                if (e.Item is GridPagerItem && e.Item.OwnerTableView == RadAccessControlResultsGrid.MasterTableView)
                {
                    GridPagerItem pager = e.Item as GridPagerItem;
                    // Two spacer spans, the second with a left border, separate the built-in pager
                    // from the added controls.
                    pager.PagerContentCell.Controls.Add(new LiteralControl("<span style='width:10px; height:18px;'></span>\n"));
                    pager.PagerContentCell.Controls.Add(new LiteralControl("<span style='width:10px; height:18px;border-left:1px solid #aaaaaa;'></span>\n"));

                    // View page
                    Label rdoResultsSearchPage;
                    rdoResultsSearchPage = new Label();
                    rdoResultsSearchPage.ID = "txtPageLabel";
                    rdoResultsSearchPage.Text = "View page";
                    pager.PagerContentCell.Controls.Add(rdoResultsSearchPage);
                    pager.PagerContentCell.Controls.Add(new LiteralControl("\n"));

                    TextBox txtPage = new TextBox();
                    txtPage.ID = "txtPageInput";
                    txtPage.CssClass = "editbox";
                    txtPage.Attributes["onfocus"] = "ElementInFocus=this; this.className='editbox editbox_focus'";
                    txtPage.Attributes["onblur"] = "ElementInFocus=null; this.className='editbox'";
                    txtPage.Attributes["onmouseover"] = "this.className='editbox editbox_focus'";
                    txtPage.Attributes["onmouseout"] = "if (ElementInFocus != this) {this.className='editbox';}";
                    txtPage.Width = Unit.Pixel(30);
                    txtPage.Style["text-align"] = "right";
                    pager.PagerContentCell.Controls.Add(txtPage);
                    pager.PagerContentCell.Controls.Add(new LiteralControl("\n"));

                    Button btnGoToPage = new Button();
                    btnGoToPage.ID = "butGotoPage";
                    btnGoToPage.Text = "Go";
                    btnGoToPage.CssClass = "button";
                    btnGoToPage.Attributes["onfocus"] = "ElementInFocus=this; this.className='button button_highlight'";
                    btnGoToPage.Attributes["onblur"] = "ElementInFocus=null; this.className='button'";
                    btnGoToPage.Attributes["onmouseover"] = "this.className='button button_highlight'";
                    btnGoToPage.Attributes["onmouseout"] = "if (ElementInFocus != this) {this.className='button';}";
                    btnGoToPage.UseSubmitBehavior = true;
                    btnGoToPage.Height = Unit.Pixel(20);
                    btnGoToPage.CommandName = "PageCustom";
                    pager.PagerContentCell.Controls.Add(btnGoToPage);
                }
            }
            catch (Exception ie)
            {
                DisplayException(ie, "An error occurred while attaching data to grid", "Exception while RadAccessControlResultsGrid_ItemCreated()", false);
            }
        }

        /// <summary>
        /// Handles two commands: ExpandCollapse restyles the row, and PageCustom jumps to the page
        /// typed into the pager box.
        /// </summary>
        protected void RadAccessControlResultsGrid_ItemCommand(object sender, GridCommandEventArgs e)
        {
            try
            {
                if(e.CommandName=="ExpandCollapse")
                {
                    string highlightStyle = "font-weight:bold; color:#0000ff;";
                    string unhighlightStyle = "";
                    // The style follows the Expanded flag as it stands when the command arrives: a
                    // row not marked expanded is set to bold blue, a row marked expanded has its
                    // style cleared.
                    if (!e.Item.Expanded)
                    {
                        e.Item.Attributes["style"] = highlightStyle;
                    }
                    else
                    {
                        e.Item.Attributes["style"] = unhighlightStyle;
                    }
                }

                //GO TO PAGE
                if (e.CommandName=="PageCustom")
                {

                    TextBox txtPage = e.Item.FindControl("txtPageInput") as TextBox;
                    int page;

                    // The box takes a 1-based page number; anything that is not an integer from 1
                    // to PageCount is ignored without a message. Example: entering 3 with
                    // PageCount 5 sets CurrentPageIndex 2 and fetches page index 2, while entering
                    // 6 or letters does nothing.
                    if (txtPage != null && int.TryParse(txtPage.Text, out page) && page >= 1 && page <= RadAccessControlResultsGrid.MasterTableView.PageCount)
                    {
                        RadAccessControlResultsGrid.MasterTableView.CurrentPageIndex = page - 1;
                        PopulateImportData(page - 1);
                    }
                }

            }
            catch (Exception ie)
            {
                DisplayException(ie, "An error occurred while attaching data to grid", "Exception while RadAccessControlResultsGrid_ItemCommand()", false);
            }
        }

        #endregion
        
        #region Utility methods

        /// <summary>
        /// Wraps the given text in a script element and adds it to the grid's child controls, so it
        /// is rendered as part of the grid's output; the text is inserted as given.
        /// </summary>
        public void AttachClientScript(string script)
        {
            try
            {
                LiteralControl attachment = new LiteralControl(string.Format("<script type='text/javascript'>{0}</script>", script));
                RadAccessControlResultsGrid.Controls.Add(attachment);
            }
            catch (Exception ie)
            {
                DisplayException(ie, "Could not attach scripting information", "Could not AttachClientScript", false);
            }
        }

        /// <summary>
        /// Loads the first page for the current ViewState settings and binds it. A null result is
        /// replaced with an empty array so the grid still binds, and both null and empty results
        /// disable the menus. PageSize and VirtualItemCount let the pager count all matching rows
        /// while DataSource holds only the fetched page; for example 120 matching rows at 25 per
        /// page give five pages.
        /// </summary>
        public void dataBindAccessControlGrid()
        {
            try
            {
                int total = 0;

                AccessControlData[] e = getAllAccessCtrl(out total, 0);

                if (e == null)
                {
                    e = new AccessControlData[0];
                    disableMenus();
                    System.Diagnostics.Trace.WriteLine("Info: Data requested but was found empty. Menu disabled[" + _subcat + "]: ", _cat);
                }

                if (e.Length == 0)
                {
                    disableMenus();
                    System.Diagnostics.Trace.WriteLine("Info: Data requested but was found empty. Menu disabled[" + _subcat + "]: ", _cat);
                }
                RadAccessControlResultsGrid.DataSource = e;
                RadAccessControlResultsGrid.PageSize = intNumberOfItemsPerPage;
                RadAccessControlResultsGrid.VirtualItemCount = total;
                RadAccessControlResultsGrid.DataBind();
            }
            catch (Exception ie)
            {
                DisplayException(ie, "Could not bind data to data grid", "Could not dataBindAccessControlGrid()", false);
            }
        }

        /// <summary>
        /// Replaces the animated sort/filter and print placeholders with their static images,
        /// except in print view. It never rethrows, which matters because DisplayException calls it
        /// while already handling an error.
        /// </summary>
        void disableMenus()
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
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occurred while disableMenus()[" + _subcat + "]: " + e.Message, _cat);
            }

        }
        #endregion

        #region Methods needed for printing
        /// <summary>
        /// Puts the control into print mode for this request: it hides the filter menu and scripts,
        /// turns off paging so all rows show together, sets blnPrintView and stores the arguments
        /// under the same ViewState keys as the Apply button. The integer arguments use the same
        /// index meanings as the combo boxes, and the two user arguments must be empty or Guid
        /// strings, because getAllAccessCtrl parses them as Guids. It must run before OnInit and
        /// Page_Load for them to skip their setup, and before data is fetched so getAllAccessCtrl
        /// asks for every row.
        /// </summary>
        public void setForPrintingView(int filterChosen, int filterDateRange, string filterConfigUser, string filterAffectedUser, int filterPermission, DateTime filterDate, int sortingChosen, int sortingOrder)
        {
            try
            {
                phFilterSortingMenu.Visible = false;
                phScripts.Visible = false;
                RadAccessControlResultsGrid.AllowCustomPaging = false;
                RadAccessControlResultsGrid.AllowPaging = false;
                blnPrintView = true;
                ViewState["filterchosen"] = filterChosen;
                ViewState["filterdaterange"] = filterDateRange;
                ViewState["filterconfiguser"] = filterConfigUser;
                ViewState["filteraffecteduser"] = filterAffectedUser;
                ViewState["filterpermission"] = filterPermission;
                ViewState["filterdate"] = filterDate;
                ViewState["sortingchosen"] = sortingChosen;
                ViewState["sortingorder"] = sortingOrder;
            }
            catch (Exception ie)
            {
                DisplayException(ie, "An error occured while setting for printing", "An error while setForPrintingView() while putting values to viewstate", false);
            }
        }
        #endregion

        #region DataGrid datatype handlers

        /// <summary>
        /// GetDateTimeValue
        /// </summary>
        public string GetDateTimeValue(object s)
        {
            // Returns the row's date as two-digit day, full month name, four-digit year and
            // 24-hour time with seconds; the month name follows the current culture. Anything that
            // is not an AccessControlData gives an empty string.
            try
            {
                AccessControlData data = s as AccessControlData;
                if (null == data)
                    return "";
                return data.Date.ToString("dd MMMM yyyy HH:mm:ss");
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while GetDateTimeValue() [" + _subcat + "]: " + e.Message, _cat);
                return String.Empty;
            }
        }

        /// <summary>
        /// GetChangesMadeByValue
        /// </summary>
        public string GetChangesMadeByValue(object s)
        {
            try
            {
                AccessControlData data = s as AccessControlData;
                if (null == data)
                    return "";

                // The user name is HTML-encoded before it is placed in the page, so characters
                // such as < or & appear as text.
                return HttpUtility.HtmlEncode(data.ConfigUser);
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while GetChangesMadeByValue() [" + _subcat + "]: " + e.Message, _cat);
                return String.Empty;
            }
        }

        /// <summary>
        /// GetAffectedUserValue
        /// </summary>
        public string GetAffectedUserValue(object s)
        {
            try
            {
                AccessControlData data = s as AccessControlData;
                if (null == data)
                    return "";
                // Affected user names are encoded the same way before display.
                return HttpUtility.HtmlEncode(data.AffectedUser);
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while GetAffectedUserValue() [" + _subcat + "]: " + e.Message, _cat);
                return null;
            }
        }

        /// <summary>
        /// GetPermissionChangeValue
        /// </summary>
        public string GetPermissionChangeValue(object s)
        {
            try
            {
                AccessControlData data = s as AccessControlData;
                if (null == data)
                    return "";
                // The permission text is HTML-encoded too, so it renders as plain text.
                return HttpUtility.HtmlEncode(data.Permission);
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while GetPermissionChangeValue() [" + _subcat + "]: " + e.Message, _cat);
                return String.Empty;
            }
        }
 
        #endregion

        #region Default load methods
        /// <summary>
        /// Loads the sort column list, then the date order list that matches index 0 (Date), so the
        /// first pair shown agrees, then fills both user filter combos. Failures are reported with
        /// the menus disabled.
        /// </summary>
        private void LoadComboSortInformation()
        {
            try
            {
                comboSortBy.DataSource = orderItemsList;
                comboSortBy.DataBind();
                comboOrder.DataSource = oldLateOrderItemList;
                comboOrder.DataBind();
                UserComboBind();
            }
            catch (Exception ie)
            {
                DisplayException(ie, "An error occured while loading the sorting combo boxes", "An error while LoadComboSortInformation() while loading array items", true);
            }
        }

        /// <summary>
        /// Binds the filter column, date condition and permission lists in turn. Each inner catch
        /// traces the original message and throws a new exception naming the list, which the outer
        /// catch reports, so the lists after a failing one stay unbound.
        /// </summary>
        private void LoadComboFilterInformation()
        {
            try
            {

                try
                {
                    comboFilterList.DataSource = filterItemList;
                    comboFilterList.DataBind();
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Warning: An exception occured while loading the filterItemList LoadComboFilterInformation() [" + _subcat + "]: " + ex.Message, _cat);
                    throw new Exception("Exception while loading the filterItemList");
                }

                try
                {
                    comboFilterDateList.DataSource = filterDateItemList;
                    comboFilterDateList.DataBind();
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Warning: An exception occured while loading the filterDateItemList LoadComboFilterInformation() [" + _subcat + "]: " + ex.Message, _cat);
                    throw new Exception("Exception while loading the filterDateItemList");

                }

                try
                {
                    comboFilterPermission.DataSource = filterGrantedItemList;
                    comboFilterPermission.DataBind();
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Warning: An exception occured while loading the filterGrantedItemList LoadComboFilterInformation() [" + _subcat + "]: " + ex.Message, _cat);
                    throw new Exception("Exception while loading the filterGrantedItemList");
                }
            }
            catch (Exception ie)
            {
                DisplayException(ie, "An error occured while loading the filtering combo boxes", "An error while LoadComboFilterInformation() while loading the filtering data", true);
            }
        }

        /// <summary>
        /// Fetches both user lists in one call and fills each combo with an All Users entry
        /// followed by the users. When getAllUsers fails it has already reported the error and set
        /// both lists to null, so neither combo is filled here.
        /// </summary>
        private void UserComboBind()
        {
            try
            {
                Dictionary<string, string> configUserDetails;
                Dictionary<string, string> affectedUserDetails;

                getAllUsers(out configUserDetails, out affectedUserDetails);

                if (configUserDetails == null)
                {
                    DisplayException(new Exception("Cannot get the list of users making changes"));
                }
                else
                {
                    fillComboBox(configUserDetails, comboFilterConfigUsers, ALLUSERS);
                }

                if (configUserDetails == null)
                {
                    DisplayException(new Exception("Cannot get the list of affected users"));
                }
                else
                {
                    fillComboBox(affectedUserDetails, comboFilterAffectedUsers, ALLUSERS);
                }
            }
            catch (Exception ie)
            {
                DisplayException(ie, "An error occured while binding user data", "An error while loading UserComboBind()", true);
            }
        }

        /// <summary>
        /// Clears the combo first so repeated calls do not duplicate items. The dictionary value
        /// becomes the visible text and the key the item value; getAllAccessCtrl later parses that
        /// key as a Guid, so a key that is not a Guid string makes filtering fail. A null
        /// dictionary leaves the combo empty and disables the menus. Example: two users give three
        /// items, with All Users at index 0 and selected.
        /// </summary>
        void fillComboBox(Dictionary<string, string> listValues, RadComboBox combobox, string defaultValue)
        {
            try
            {
                combobox.Items.Clear();

                if (listValues != null)
                {

                    // Add the default value
                    RadComboBoxItem item = new RadComboBoxItem();
                    item.Text = defaultValue;
                    item.Value = "";
                    combobox.Items.Add(item);

                    foreach (KeyValuePair<string, string> entry in listValues)
                    {
                        item = new RadComboBoxItem();
                        item.Text = entry.Value;
                        item.Value = entry.Key;
                        combobox.Items.Add(item);
                    }
                    combobox.SelectedIndex = 0;
                }
                else
                {
                    // Disable menus.
                    disableMenus();
                }
            }
            catch (Exception ie)
            {
                DisplayException(ie, "An error occured while filling a combobox", "An error while loading fillComboBox()", true);
            }
        }

        /// <summary>
        /// Both lists come from one GetAccessControlFilters call inside an AdaCallContext scope
        /// that the using block disposes even when the call throws. The catch assigns both out
        /// parameters because C# requires every out parameter to be set before the method returns,
        /// and null is what UserComboBind tests for.
        /// </summary>
        void getAllUsers(out Dictionary<string, string> configUserDetails, out Dictionary<string, string> affectedUserDetails)
        {
            try
            {
                using(AdaCallContext context = AdaCallContext.Enter(true))
                { 
                    AuditDataRetrieval ad = AuditDataRetrieval.CreateInstance();
                    ad.GetAccessControlFilters(out configUserDetails, out affectedUserDetails);
                }
            }
            catch (Exception ie)
            {
                configUserDetails = null;
                affectedUserDetails = null;
                DisplayException(ie, "An error occured while getting users for filter menu", "An error while loading getAllUsers()", true);
            }
        }

        #endregion

        #region Get the data from the dataase
        /// <summary>
        /// Turns the ViewState selections into arguments for GetAccessControlData and fetches one
        /// page, or every row in print view. Defaults are no date bounds, AccessGranted null, user
        /// Guids left as constructed and DateDesc order, which is what a request with nothing
        /// stored uses. Only the filter named by filterchosen is applied. Parse or cast failures in
        /// the filter or sort stage report an error, set total to 0 and return null; a failure in
        /// the fetch itself gives an empty array instead.
        /// </summary>
        AccessControlData[] getAllAccessCtrl(out int total, int pageNumber)
        {
            try
            {

                Guid configUser = new Guid();
                Guid affectedUser = new Guid();
                Nullable<bool> AccessGranted = null;
                Nullable<DateTime> start = null;
                Nullable<DateTime> end = null;
                // cols is the number of rows requested; it starts as the page size and is replaced
                // by the total in print view.
                int cols = intNumberOfItemsPerPage, filterCond = -1, sortcond = -1;
                SortColumn sortCol = SortColumn.DateDesc;

                //Get Filtering Data
                if (ViewState["filterchosen"] != null)
                {
                    try
                    {
                        filterCond = int.Parse(ViewState["filterchosen"].ToString());
                        switch (filterCond)
                        {
                            //Date
                            case 0:

                                if (ViewState["filterdaterange"] != null && ViewState["filterdate"] != null)
                                {
                                    int daterange = int.Parse(ViewState["filterdaterange"].ToString());
                                    DateTime filDate = (DateTime)ViewState["filterdate"];

                                    // All windows use filDate as stored, including any time part:
                                    // IS EXACTLY covers filDate up to one day later, IS BEFORE
                                    // runs from a fixed early date up to filDate, and IS AFTER
                                    // starts one day after filDate and ends at the current moment.
                                    // An index outside 0 to 3 leaves both bounds null.
                                    switch (daterange)
                                    {
                                        //ANY
                                        case 0:
                                            start = null;
                                            end = null;
                                            break;
                                        //IS EXACTLY
                                        case 1:
                                            start = filDate;
                                            end = filDate.AddDays(1);
                                            break;
                                        //IS BEFORE
                                        case 2:
                                            start = new DateTime(1950, 1, 1);
                                            end = filDate;
                                            break;
                                        //IS AFTER
                                        case 3:
                                            start = filDate.AddDays(1);
                                            end = DateTime.Now;
                                            break;
                                    }
                                }
                                break;

                            //User Making Changes
                            case 1:
                                if (ViewState["filterconfiguser"] != null && ViewState["filterconfiguser"].ToString() != string.Empty)
                                {
                                    // A stored value that is not a Guid string throws here and
                                    // ends in the filter catch, which returns null.
                                    configUser = new Guid(ViewState["filterconfiguser"].ToString());
                                }
                                break;
                            //Affected User
                            case 2:
                                if (ViewState["filteraffecteduser"] != null && ViewState["filteraffecteduser"].ToString() != string.Empty)
                                {
                                    affectedUser = new Guid(ViewState["filteraffecteduser"].ToString());
                                }
                                break;
                            //Permission Change
                            case 3:
                                if (ViewState["filterpermission"] != null)
                                {
                                    int permission = int.Parse(ViewState["filterpermission"].ToString());
                                    // Index 0 (All Permissions) leaves AccessGranted null, the
                                    // same as having no permission filter.
                                    switch (permission)
                                    {
                                        //All
                                        case 0:
                                            AccessGranted = null;
                                            break;
                                        //Granted
                                        case 1:
                                            AccessGranted = true;
                                            break;
                                        //Denied
                                        case 2:
                                            AccessGranted = false;
                                            break;
                                    }

                                }
                                break;
                        }
                    }
                    catch (Exception ie)
                    {
                        DisplayException(ie, "An error occured during filtering", "An error while during filtering. Filter requested: " + filterCond + " is invalid getAllAccessCtrl()", true);
                        total = 0;
                        return null;
                    }
                }
                //Getting sorting Data
                if (ViewState["sortingchosen"] != null)
                {
                    try
                    {
                        sortcond = int.Parse(ViewState["sortingchosen"].ToString());
                        // sortingorder is read whenever sortingchosen exists, so the two keys must
                        // be stored together; a missing sortingorder throws on ToString and ends
                        // in the sort catch.
                        int sortorder = int.Parse(ViewState["sortingorder"].ToString());

                        switch (sortcond)
                        {
                            //Date
                            case 0:

                                // Order index 0 maps to DateDesc for dates but to the Asc values
                                // for the three text columns below, matching the wording bound
                                // into comboOrder.
                                if (sortorder == 0)
                                {
                                    sortCol = SortColumn.DateDesc;
                                }
                                else
                                {
                                    sortCol = SortColumn.DateAsc;
                                }
                                break;
                            //User Making Changes
                            case 1:
                                if (sortorder == 0)
                                {
                                    sortCol = SortColumn.ConfigUserAsc;
                                }
                                else
                                {
                                    sortCol = SortColumn.ConfigUserDesc;
                                }
                                break;
                            //Affected User
                            case 2:
                                if (sortorder == 0)
                                {
                                    sortCol = SortColumn.AffectedUserAsc;
                                }
                                else
                                {
                                    sortCol = SortColumn.AffectedUserDesc;
                                }
                                break;
                            //Permission
                            case 3:
                                if (sortorder == 0)
                                {
                                    sortCol = SortColumn.PermissionAsc;
                                }
                                else
                                {
                                    sortCol = SortColumn.PermissionDesc;
                                }
                                break;
                        }
                    }
                    catch (Exception ie)
                    {
                        DisplayException(ie, "An error occured during sorting", "An error while during sorting. sorting requested: " + sortcond + " is invalid getAllAccessCtrl()", true);
                        total = 0;
                        return null;
                    }
                }

                //Get the data from the database
                AccessControlData[] accessctrl;
                try
                {
                    // Each fetch runs inside an AdaCallContext scope that the using block disposes
                    // even when the call throws.
                    using (AdaCallContext context = AdaCallContext.Enter(true))
                    {
                        AuditDataRetrieval ad = AuditDataRetrieval.CreateInstance();
                        // Print view makes two calls: the first asks for zero rows starting at 1
                        // only to learn total, then cols becomes that total so the second call
                        // returns all matching rows. If total is 0, cols stays at the page size.
                        if (blnPrintView)
                        {
                            // Get all data
                            accessctrl = ad.GetAccessControlData(configUser, affectedUser, AccessGranted, start, end, sortCol, 1, 0, out total);
                            if (total != 0)
                            {
                                cols = total;
                            }

                            // Resetting pageNumber makes the second call start at position 1
                            // whatever page index the caller passed.
                            pageNumber = 0;

                        }
                        else
                        {
                            cols = intNumberOfItemsPerPage;
                        }

                        // The start position is page index times page size plus one. Example: page
                        // index 2 with 25 rows per page starts at 51 and asks for 25 rows, while
                        // print view starts at 1 and asks for total rows. This call writes total
                        // again, so the caller gets the count from the last call.
                        accessctrl = ad.GetAccessControlData(configUser, affectedUser, AccessGranted, start, end, sortCol, (pageNumber * intNumberOfItemsPerPage) + 1, cols, out total);
                    }
                }
                catch (Exception ie)
                {
                    // A fetch failure gives an empty array rather than null and is passed on
                    // through the one-argument DisplayException, so subscribers receive the
                    // original exception and the menus stay enabled.
                    total = 0;
                    accessctrl = new AccessControlData[0];
                    DisplayException(ie);
                }

                //Return the result
                return accessctrl;
            }
            catch (Exception ie)
            {
                DisplayException(ie, "An error occured while loading Acess Control Data", "An error while getting all the access control data in method getAllAccessCtrl()", true);
                total = 0;
                return null;
            }
        }

        /// <summary>
        /// Called by Apply, page changes and the Go button; it binds whatever getAllAccessCtrl
        /// returns, including null, and unlike dataBindAccessControlGrid it does not disable the
        /// menus when no rows come back.
        /// </summary>
        void PopulateImportData(int pageIndex)
        {
            try
            {
                int total = 0;
                AccessControlData[] e = getAllAccessCtrl(out total, pageIndex);
                RadAccessControlResultsGrid.DataSource = e;
                RadAccessControlResultsGrid.PageSize = intNumberOfItemsPerPage;
                RadAccessControlResultsGrid.VirtualItemCount = total;
                RadAccessControlResultsGrid.DataBind();
            }
            catch (Exception ie)
            {
                DisplayException(ie, "An error occured while populating Acess Control Data", "An error while populating and binding the access control data in method getAllAccessCtrl()", true);
            }
        }
        #endregion

        #region Common methods

        /// <summary>
        /// Display an exception on the MasterPage
        /// </summary>
        protected void DisplayException(System.Exception se)
        {
            try
            {
                // Only raises the event when something has subscribed; an exception from a handler
                // is caught and traced, so error reporting does not throw into the caller.
                if (Exception != null)
                {
                    Exception(this, se);
                }
            }
            catch (Exception ie)
            {
                System.Diagnostics.Trace.WriteLine("Error: An exception occured at DisplayException(Exception se) [" + _subcat + "]: " + ie.Message, _cat);
            }
        }

        /// <summary>
        /// Displays a message along with the exception description passed
        /// </summary>
        /// <param name="se"></param>
        /// <param name="strMessageToBeDisplayed"></param>
        /// <param name="strTitle"></param>
        protected void DisplayException(System.Exception se, string strMessageToBeDisplayed, string strTitle, bool disableMenu)
        {
            try
            {
                // The original message goes only to the trace; subscribers receive a new exception
                // carrying just strMessageToBeDisplayed, not the original exception.
                System.Diagnostics.Trace.WriteLine("Error: " + strTitle + " [" + _subcat + "]: " + se.Message, _cat);
                DisplayException(new Exception(strMessageToBeDisplayed));
                // Menus are left alone in print view, where disableMenus would skip them anyway.
                if (disableMenu && !blnPrintView)
                {
                    disableMenus();
                }
            }
            catch (Exception ie)
            {
                System.Diagnostics.Trace.WriteLine("Error: An exception occured while displaying error message [" + _subcat + "]: " + ie.Message, _cat);
            }
        }
        #endregion
    }
}
