/*
 * Shows audit records of mail forwarding, printing and downloading in a paged Telerik grid, with
 * one filter and one sort order chosen from combo boxes. On the first non-print request, OnInit
 * fills the sort, filter and user combos. The Apply button copies the selections into ViewState,
 * resets the grid to page 0 and calls PopulateImportData. PopulateImportData calls getAllDLP,
 * which turns those ViewState indexes into store arguments and fetches one page under an elevated
 * call context. setupQueryString turns the same ViewState into the client script behind the print
 * button. setForPrintingView writes ViewState directly and switches to an unpaged print mode.
 * Errors are traced and passed to the host through the Exception event.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using BradaTro.Ada.Elements;
using System.Diagnostics;
using Telerik.WebControls;
using System.Collections.Generic;
using BradaTro.CS;

namespace Mar5UI.UserControls
{
    public partial class audit_dataleakageprevention_searchresults : System.Web.UI.UserControl
    {
        #region Private constants

        /// <summary>
        /// Trace category passed with every Trace.WriteLine in this control, so its messages can be
        /// filtered together.
        /// </summary>
        private const string _cat = "auditDLP";
        private const string _subcat = "ASCX";

        #endregion

        #region filtering and sorting a lists

        /// <summary>
        /// The position of each entry is the sortingchosen index that getAllDLP reads: 0 date, 1
        /// user, 2 action, 3 affected emails. comboSortBy_SelectedIndexChanged switches on the same
        /// positions, so reordering this array changes what every stored index means.
        /// </summary>
        private string[] orderItemsList = { "Date / Time", "User", "Action Performed", "Affected Emails" };
        /// <summary>
        /// The three order lists share one convention: position 0 is stored as sortingorder 0 and
        /// position 1 as sortingorder 1. getAllDLP maps each pair to an ascending or descending
        /// store sort for the chosen column.
        /// </summary>
        private string[] oldLateOrderItemList = { "Latest on top", "Oldest on top" };
        private string[] AZOrderItemList = { "A on top", "Z on top" };
        private string[] bigSmallOrderItemList = { "Biggest on top", "Smallest on top" };
        /// <summary>
        /// The position is the filterchosen index: 0 date, 1 user, 2 action. It drives the control
        /// visibility in comboFilterList_SelectedIndexChanged, the validity test in
        /// setupQueryString and the filter building in getAllDLP.
        /// </summary>
        private string[] filterItemList = { "Date / Time", "User", "Action Performed" };
        /// <summary>
        /// The position is the filterdaterange index used in getAllDLP: 0 no date limit, 1 the
        /// exact day, 2 strictly before the day, 3 strictly after the day.
        /// </summary>
        private string[] filterDateItemList = { "ANY", "IS EXACTLY", "IS BEFORE", "IS AFTER" };


        // The order is: All, Forward, Print, Download
        // REMEMBER to change indexies in function getAllDLP if change in the order of these values
        private string[] filterActionItemList = { "All Actions", "Forward", "Print", "Download" };


        #endregion
        /// <summary>
        /// Despite its name, after setupQueryString runs this holds a complete JavaScript
        /// statement, either a window.open call or a warning popup call. It is public so the markup
        /// can emit it.
        /// </summary>
        public string strQuerystring = "";
        private const string ALLUSERS = "All Users";

        /// <summary>
        /// -1 is a sentinel meaning the profile has not been read yet in this request.
        /// </summary>
        private int NumberOfItemsPerPage = -1;
        /// <summary>
        /// Reads the ResultsPP profile value lazily and caches it in the field. A missing value, a
        /// value that is not an int (the cast throws and the exception is swallowed) or a negative
        /// value falls back to 25. For example, a stored 50 gives 50 and no stored value gives 25.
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
                    catch
                    {
                    }

                    if (NumberOfItemsPerPage < 0)
                        NumberOfItemsPerPage = 25;
                }
                return NumberOfItemsPerPage;
            }
            set
            {
                NumberOfItemsPerPage = value;
            }
        }
        #region Events handling
        /// <summary>
        /// Handlers receive the user-facing exception built by the DisplayException overloads.
        /// Without a subscriber, errors reach the trace log only.
        /// </summary>
        public delegate void ExceptionHandler(object sender, Exception se);
        public event ExceptionHandler Exception;
        #endregion


        #region Protected variables - let children see them

        /// <summary>
        /// Fields bound to server controls declared in the control's markup. They are null until
        /// the page framework creates the control tree.
        /// </summary>
        protected global::System.Web.UI.WebControls.PlaceHolder phScripts;
        protected global::System.Web.UI.WebControls.PlaceHolder phFilterSortingMenu;
        protected global::System.Web.UI.WebControls.PlaceHolder phAnimatedSortFilter;
        protected global::System.Web.UI.WebControls.Image imgStaticSortFilter;
        protected global::System.Web.UI.WebControls.PlaceHolder phAnimatedPrint;
        protected global::System.Web.UI.WebControls.Image imgStaticPrint;
        protected global::Telerik.WebControls.RadComboBox comboFilterList;
        protected global::Telerik.WebControls.RadComboBox comboFilterDateList;
        protected global::System.Web.UI.WebControls.PlaceHolder plhDateCondition;
        protected global::Telerik.WebControls.RadDatePicker txtDate;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl imgCalendar;
        protected global::Telerik.WebControls.RadComboBox comboFilterUser;
        protected global::Telerik.WebControls.RadComboBox comboFilterAction;
        protected global::Telerik.WebControls.RadComboBox comboSortBy;
        protected global::Telerik.WebControls.RadComboBox comboOrder;
        protected global::System.Web.UI.WebControls.Button btnApplySortingFiltering;
        protected global::Telerik.WebControls.RadAjaxPanel RadAjaxPanelFiltering;
        protected global::Telerik.WebControls.RadGrid RadDataleakagePreventionResultsGrid;

        #endregion

        
        #region Private Variables
        /// <summary>
        /// Created anew in each OnInit.
        /// </summary>
        private CSHelper _settings;
        /// <summary>
        /// Set only by setForPrintingView. When set, it skips Ajax registration, combo loading and
        /// query-string building, stops DisplayException from disabling menus, and makes getAllDLP
        /// return every matching row.
        /// </summary>
        private bool blnPrintView = false;

        #endregion

        #region attachClientScript function
        public void AttachClientScript(string script)
        {
            // The script is added as a literal child of the grid, so it renders inside the grid's
            // output. A failure is traced and not rethrown, so a caller cannot tell that the
            // script was dropped.
            try
            {
                LiteralControl ltScript =
                    new LiteralControl(String.Format("<script type='text/javascript'>{0}</script>", script));
                this.RadDataleakagePreventionResultsGrid.Controls.Add(ltScript);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception was found in AttachClientScript() [ASCX]: " + ex.Message, _cat);
            }
        }
        #endregion

        #region Protected getters
        private BradaTro.Web.ViewMaster _vm;
        /// <summary>
        /// Page_Load calls AddAjaxControl on this, so outside print view it has to be assigned
        /// before Page_Load. A null value throws there, and the outer catch turns that into the
        /// generic load error.
        /// </summary>
        public BradaTro.Web.ViewMaster vm
        {
            get { return _vm; }
            set { _vm = value; }
        }

        /// <summary>
        /// A function to dynamically set the OnRequestStart JavaScript function for the datagrid.
        /// This enables us to easily write reusable, "generic" webforms without hardcoding the required JavaScript function into each usercontrol
        /// </summary>
        private string requestStartFunction;

        /// <summary>
        /// Holds the name of a client-side handler. If it stays null, Page_Load leaves the grid's
        /// and panel's request-start events untouched.
        /// </summary>
        public string RequestStartFunction
        {
            get { return requestStartFunction; }
            set { requestStartFunction = value; }
        }


        /// <summary>
        /// A function to dynamically set the OnRequestEnd JavaScript function for the datagrid.
        /// This enables us to easily write reusable, "generic" webforms without hardcoding the required JavaScript function into each usercontrol
        /// </summary>
        private string requestEndFunction;

        /// <summary>
        /// If this stays null, Page_Load leaves the end events untouched. Otherwise the same
        /// function is used for the grid's OnRequestEnd and the panel's OnResponseEnd.
        /// </summary>
        public string RequestEndFunction
        {
            get { return requestEndFunction; }
            set { requestEndFunction = value; }
        }

        #endregion

        #region Viewmaster support


        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
        }
        #endregion

        #region Page_load, OnInit
        protected void Page_Load(object sender, EventArgs e)
        {
            // The inner try blocks trace a specific message and rethrow. This outer catch then
            // traces again and sends one generic message to the Exception event, without disabling
            // the menus.
            try
            {

                try
                {
                    if (this.requestStartFunction != null)
                    {
                        // Handle the Request Start
                        this.RadDataleakagePreventionResultsGrid.ClientSettings.ClientEvents.OnRequestStart =
                            this.requestStartFunction;
                        // The Ajax panel that hosts the filter and sort controls gets the same
                        // start handler, so grid paging and filter postbacks share one client
                        // hook.
                        this.RadAjaxPanelFiltering.ClientEvents.OnRequestStart = this.requestStartFunction;
                    }
                    if (this.requestEndFunction != null)
                    {
                        // Handle the Request End
                        this.RadDataleakagePreventionResultsGrid.ClientSettings.ClientEvents.OnRequestEnd =
                            this.requestEndFunction;
                        this.RadAjaxPanelFiltering.ClientEvents.OnResponseEnd = this.requestEndFunction;
                    }



                }
                catch (Exception ie)
                {
                    System.Diagnostics.Trace.WriteLine("Warning: An exception occured from Page Load, attaching scripts to master file [ASCX]: " + ie.Message, _cat);
                    throw ie;
                }

                // ADD to Ajax panel
                if (!this.blnPrintView)
                {
                    try
                    {

                        // Registers these controls with the view master's Ajax handling so that
                        // their postbacks refresh through Ajax.
                        vm.AddAjaxControl(this.btnApplySortingFiltering);
                        vm.AddAjaxControl(this.comboFilterDateList);
                        vm.AddAjaxControl(this.comboFilterList);
                        vm.AddAjaxControl(this.comboFilterUser);
                        vm.AddAjaxControl(this.comboOrder);
                        vm.AddAjaxControl(this.comboSortBy);

                    }
                    catch (Exception ie)
                    {
                        System.Diagnostics.Trace.WriteLine("Warning: An exception occured from Page Load, attaching controls to Ajax [ASCX]: " + ie.Message, _cat);
                        throw ie;
                    }

                    try
                    {
                        // Rebuilt on every non-print load, because ViewState restored from the
                        // previous postback may hold newer filter values than the last build used.
                        setupQueryString();
                    }
                    catch (Exception ie)
                    {
                        System.Diagnostics.Trace.WriteLine("Warning: An exception occured, while creating querystring in PageLoad() [ASCX]: " + ie.Message, _cat);
                        throw ie;
                    }

                    System.Diagnostics.Trace.WriteLine("Info; Pageload, Data loaded to printview [ASCX]", _cat);
                }

            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured from Page Load [ASCX]: " + ex.Message, _cat);
                DisplayException(new Exception("An error occurred while loading the page"));
            }
        }

        protected override void OnInit(EventArgs e)
        {
            // The first non-print request fills the combos, builds the query string and sets the
            // date picker to today. On that request no filter is stored in ViewState yet, so the
            // print button gets the warning script. Print mode skips all of this.
            try
            {
                base.OnInit(e);

                _settings = new CSHelper(Context);
                if (!Page.IsPostBack && !blnPrintView)
                {
                    LoadComboSortInformation();
                    LoadComboFilterInformation();
                    setupQueryString();
                    txtDate.SelectedDate = DateTime.Now;
                }
            }
            catch (Exception ex)
            {
                // Passing true disables the animated sort and print menus, because a failed
                // initialisation leaves the combos unusable.
                DisplayException(ex, "An error occured while initailising the page", "An error occcured during page initialisation OnInit()", true);
            }
        }
        #endregion

        #region Events for changing behaviour of controls and sorting applied

        protected void btnFilterdateimg_Click(object sender, ImageClickEventArgs e)
        {
            try
            {
                // Only reveals the date condition placeholder. It does not change any stored
                // filter.
                plhDateCondition.Visible = true;
            }
            catch (Exception ex)
            {
                DisplayException(ex, "An error occured while loading menu information", "An error occured while loading the filterDate btnFilterdateimg_Click()", false);
            }
        }

        protected void btnApplySortingFiltering_Click(object sender, EventArgs e)
        {
            try
            {
                // The selections must be in ViewState before PopulateImportData runs, because
                // getAllDLP reads only ViewState and never the combos.
                try
                {
                    ViewState["filterchosen"] = comboFilterList.SelectedIndex;
                    ViewState["filterdaterange"] = comboFilterDateList.SelectedIndex; ;
                    // Unlike the other filter entries, this stores the item's Value: a user key,
                    // or an empty string for the All Users entry. getAllDLP later parses that key
                    // as a Guid.
                    ViewState["filteruser"] = comboFilterUser.SelectedValue;
                    ViewState["filteraction"] = comboFilterAction.SelectedIndex;
                    ViewState["filterdate"] = txtDate.SelectedDate;

                    ViewState["sortingchosen"] = comboSortBy.SelectedIndex;
                    ViewState["sortingorder"] = comboOrder.SelectedIndex;
                }
                catch (Exception ie)
                {
                    System.Diagnostics.Trace.WriteLine("Warning: An exception occured while applying sorting and filtering event, saving values to viewstate [ASCX]: " + ie.Message, _cat);
                    throw ie;
                }


                try
                {
                    // The grid's page index is reset along with the fetch of page 0, so that the
                    // pager and the data agree after a new filter is applied.
                    RadDataleakagePreventionResultsGrid.MasterTableView.CurrentPageIndex = 0;
                    PopulateImportData(0);
                }
                catch (Exception ie)
                {
                    System.Diagnostics.Trace.WriteLine("Warning: An exception occured while applying sorting and filtering event, populating data [ASCX]: " + ie.Message, _cat);
                    throw ie;
                }

                // Runs after the data reload, so the print button reflects the filter just
                // applied.
                setupQueryString();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured in btnApplySortingFiltering_Click() while applying sorting and filtering event [ASCX]: " + ex.Message, _cat);
                DisplayException(new Exception("An error occurred while applying sorting and filtering conditions"));
            }

        }

        private void setupQueryString()
        {
            try
            {
                // The parameter string is built only when a filter date exists in ViewState. Apply
                // and setForPrintingView both store one, so in practice it is missing only before
                // any filter has been applied.
                if (ViewState["filterdate"] != null)
                {
                    // The date is split into day, month and year parameters. The user key and
                    // action index are URL-encoded, and all other values are plain integers.
                    strQuerystring = "filterdateD={0}&filterdateM={1}&filterdateY={2}&filterchosen={3}&filterdaterange={4}&filteruser={5}&filteraction={6}&sortingchosen={7}&sortingorder={8}";
                    strQuerystring = String.Format(strQuerystring,

                    ((DateTime)ViewState["filterdate"]).Day,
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
                    // Leaving the string empty makes the second stage below produce the warning
                    // popup with no parameters.
                    System.Diagnostics.Trace.WriteLine("Info: Filter date was not found in the viewstate to generate the querystring. Invalid condition setupQueryString(). [ASCX]", _cat);
                    strQuerystring = "";
                }

                if (ViewState["filterchosen"] != null)
                {
                    // A print is allowed only when the chosen filter actually narrows the data.
                    // Date filter (0) needs a condition other than ANY, user filter (1) needs a
                    // non-empty user key, and action filter (2) needs an action other than All
                    // Actions. For example, filterchosen 2 with filteraction 1 opens the print
                    // view, while filterchosen 2 with filteraction 0 shows the warning.
                    if ((((int)ViewState["filterchosen"] == 0) && ((int)ViewState["filterdaterange"] > 0)) ||
                    (((int)ViewState["filterchosen"] == 1) && (ViewState["filteruser"].ToString() != string.Empty)) ||
                    (((int)ViewState["filterchosen"] == 2) && ((int)ViewState["filteraction"] > 0)))
                    {
                        //valid conditions
                        strQuerystring = string.Format(@"window.open('{0}', '_blank', 'toolbar=no, menubar=yes, status=yes, scrollbars=yes, resizable=yes')",
                        String.Format("{0}?{1}", "auditing_dataleakageprevention_printview.aspx", strQuerystring));
                    }
                    else
                    {
                        //Filtering options are invalid.
                        strQuerystring = string.Format("openPrintPreviewPopupWindow('{0}');", "auditing_printpreview_warning.aspx?prntPg=5&" + strQuerystring);
                    }
                }
                else
                {
                    //no filtering found
                    strQuerystring = string.Format("openPrintPreviewPopupWindow('{0}');", "auditing_printpreview_warning.aspx?prntPg=5&" + strQuerystring);
                }

            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: Exception while building the query string for the PrintPreview page. Invalid condition setupQueryString(). [ASCX]: " + ex.Message, _cat);
                // Any failure while building the script, such as a ViewState entry that is missing
                // or of the wrong type, swaps the animated print menu for its static image.
                phAnimatedPrint.Visible = false;
                imgStaticPrint.Visible = true;
            }
        }

        protected void comboSortBy_SelectedIndexChanged(object o, Telerik.WebControls.RadComboBoxSelectedIndexChangedEventArgs e)
        {
            try
            {
                // Picks the order labels that fit the chosen column: dates get latest/oldest, user
                // and action both get A/Z, and affected emails get biggest/smallest. An index
                // outside 0–3 rebinds whatever list is already set.
                switch (comboSortBy.SelectedIndex)
                {
                    case 0: comboOrder.DataSource = oldLateOrderItemList;
                        break;
                    case 1: comboOrder.DataSource = AZOrderItemList;
                        break;
                    case 2: comboOrder.DataSource = AZOrderItemList;
                        break;
                    case 3: comboOrder.DataSource = bigSmallOrderItemList;
                        break;
                    default: break;

                }
                try
                {
                    comboOrder.DataBind();
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Warning: An exception occured while loading sorting infomation. An error occured for comboSortBy_SelectedIndexChanged() while comboOrder.DataBind() [ASCX]: " + ex.Message, _cat);
                    // The detailed message goes to the trace, while the rethrown generic exception
                    // is reported by the outer catch without disabling the menus.
                    throw new Exception("An error occurred while while comboOrder.DataBind()");
                }

            }
            catch (Exception ex)
            {
                DisplayException(ex, "An error occurred while loading sorting infomation", "An error occured for comboSortBy_SelectedIndexChanged()", false);
            }
        }

        protected void comboFilterList_SelectedIndexChanged(object o, Telerik.WebControls.RadComboBoxSelectedIndexChangedEventArgs e)
        {
            try
            {
                // Shows only the input that belongs to the chosen filter. For the date filter, the
                // date picker placeholder becomes visible only when a condition other than ANY is
                // already selected.
                switch (comboFilterList.SelectedIndex)
                {
                    case 0:
                        comboFilterAction.Visible = false;
                        comboFilterDateList.Visible = true;
                        comboFilterUser.Visible = false;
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
                    default: break;
                }
            }
            catch (Exception ex)
            {
                DisplayException(ex, "An error occurred while loading filtering infomation", "An error occured while loading the filtering data comboFilterList_SelectedIndexChanged()", false);
            }
        }

        protected void comboFilterDateList_SelectedIndexChanged(object o, Telerik.WebControls.RadComboBoxSelectedIndexChangedEventArgs e)
        {
            try
            {
                // Index 0 is ANY, which needs no date, so the picker is hidden. Errors here are
                // traced only and never reach the Exception event.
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
        #endregion

        #region Telerik webcontrols events

        protected void RadDataleakagePreventionResultsGrid_PageIndexChanged(object source, Telerik.WebControls.GridPageChangedEventArgs e)
        {
            try
            {
                // The grid uses custom paging, so each page change fetches just that page from the
                // store. Failures here are traced only.
                PopulateImportData(e.NewPageIndex);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while RadDataleakagePreventionResultsGrid_PageIndexChanged(). [ASCX]: " + ex.Message, _cat);
            }
        }

        protected void RadDataleakagePreventionResultsGrid_ItemCreated(object sender, Telerik.WebControls.GridItemEventArgs e)
        {
            try
            {
                // Only the master table's pager gets the extra controls. The framework raises
                // ItemCreated again when the item is rebuilt on postback, so the text box exists
                // when ItemCommand looks for it.
                if (e.Item is GridPagerItem && e.Item.OwnerTableView == this.RadDataleakagePreventionResultsGrid.MasterTableView)
                {
                    GridPagerItem item = e.Item as GridPagerItem;

                    // Two empty spans act as spacing and as a vertical divider before the
                    // go-to-page controls.
                    item.PagerContentCell.Controls.Add(new LiteralControl("<span style='width:10px; height:18px;'></span>\n"));

                    item.PagerContentCell.Controls.Add(new LiteralControl("<span style='width:10px; height:18px;border-left:1px solid #aaaaaa;'></span>\n"));

                    Label PL = new Label();
                    PL.ID = "txtPageLabel";
                    PL.Text = "View page";
                    item.PagerContentCell.Controls.Add(PL);

                    item.PagerContentCell.Controls.Add(new LiteralControl("\n"));

                    TextBox TB = new TextBox();
                    TB.ID = "txtPageInput";
                    TB.CssClass = "editbox";
                    TB.Width = 30;

                    // ElementInFocus is a client-side global that these handlers share. It stops
                    // mouseout from removing the highlight while the box has focus.
                    TB.Attributes["onfocus"] = "ElementInFocus=this; this.className='editbox editbox_focus'";
                    TB.Attributes["onblur"] = "ElementInFocus=null; this.className='editbox'";
                    TB.Attributes["onmouseover"] = "this.className='editbox editbox_focus'";
                    TB.Attributes["onmouseout"] = "if (ElementInFocus != this) {this.className='editbox';}";
                    TB.Style["text-align"] = "right";

                    item.PagerContentCell.Controls.Add(TB);


                    item.PagerContentCell.Controls.Add(new LiteralControl("\n"));

                    Button B = new Button();
                    B.ID = "butGotoPage";
                    B.Text = "Go";
                    B.CssClass = "button";
                    B.Height = 20;

                    B.Attributes["onfocus"] = "ElementInFocus=this; this.className='button button_highlight'";
                    B.Attributes["onblur"] = "ElementInFocus=null; this.className='button'";
                    B.Attributes["onmouseover"] = "this.className='button button_highlight'";
                    B.Attributes["onmouseout"] = "if (ElementInFocus != this) {this.className='button';}";

                    B.UseSubmitBehavior = true;

                    // This command name bubbles to
                    // RadDataleakagePreventionResultsGrid_ItemCommand, which reads the typed page
                    // number.
                    B.CommandName = "PageCustom";
                    item.PagerContentCell.Controls.Add(B);

                }
            }
            catch (Exception ex)
            {
                DisplayException(ex, "An error occurred while loading page information", "An error occured while creating custom pager in RadDataleakagePreventionResultsGrid_ItemCreated()", false);
            }
        }

        protected void RadDataleakagePreventionResultsGrid_ItemCommand(object sender, GridCommandEventArgs e)
        {
            try
            {
                // A row whose Expanded flag is false when this command arrives gets the bold blue
                // style, and a row that is expanded has its style cleared.
                if (e.CommandName == "ExpandCollapse")
                {
                    string style = "font-weight:bold; color:#0000ff;";
                    string none = "";

                    if (!e.Item.Expanded)
                    {
                        e.Item.Attributes["style"] = style;
                    }
                    else
                    {
                        e.Item.Attributes["style"] = none;
                    }
                }
                if (e.CommandName == "PageCustom")
                {
                    TextBox TB = e.Item.FindControl("txtPageInput") as TextBox;
                    int page;

                    // The user types a 1-based page number, checked against 1 through PageCount.
                    // Text that does not parse, or that falls out of range, is ignored without any
                    // message. For example, typing 3 sets index 2, and with 25 rows per page
                    // getAllDLP requests rows starting at 51.
                    if ((TB != null) && (Int32.TryParse(TB.Text, out page)) && (page >= 1) && (page <= this.RadDataleakagePreventionResultsGrid.MasterTableView.PageCount))
                    {
                        this.RadDataleakagePreventionResultsGrid.MasterTableView.CurrentPageIndex = page - 1;
                        PopulateImportData((page - 1));
                    }
                }

            }
            catch (Exception ex)
            {
                DisplayException(ex, "An error occurred while loading certain data in the grid", "An error occurred in RadDataleakagePreventionResultsGrid_ItemCommand() command name: \"" + e.CommandName + "\"", false);
            }
        }


        #endregion

        #region Population and retrieval - this is where missing events in Datagrid are found

        public void dataBindDataLeakagePreventionDataGrid()
        {
            // This public entry point always loads page 0 using whatever filter and sort are in
            // ViewState. A null result becomes an empty array so that the grid still binds and
            // shows no rows.
            try
            {
                int total = 0;
                Store.Audit.DLPData[] dataleakageData = getAllDLP(out total, 0);

                if (dataleakageData == null) dataleakageData = new Store.Audit.DLPData[] { };
                if (dataleakageData.Length == 0)
                {
                    // An empty result, whether from no matches or a swallowed store error, swaps
                    // the animated menus for their static images.
                    disableMenus();
                }

                this.RadDataleakagePreventionResultsGrid.DataSource = dataleakageData;
                this.RadDataleakagePreventionResultsGrid.PageSize = intNumberOfItemsPerPage;
                // VirtualItemCount tells the grid the full number of matches, so the pager shows
                // every page even though DataSource holds only one page.
                this.RadDataleakagePreventionResultsGrid.VirtualItemCount = total;
                this.RadDataleakagePreventionResultsGrid.DataBind();
                // DON'T REBIND - WILL HAVE RACE CONDITION WITH Telerik Grid on MasterData fields. Getting the telerik grid to be the source and underlying source, bind twice to it

            }
            catch (Exception ex)
            {
                DisplayException(ex, "An error occurred while loading and binding data", "An error occurred in dataBindDataLeakagePreventionDataGrid()", true);
            }
        }

        /// <summary>
        /// Called from dataBindDataLeakagePreventionDataGrid() when there is an error.
        /// In case the datasource comes back as 0 and have such a problem, display for the user to use reloqd on the left navigation
        /// </summary>
        private void disableMenus()
        {
            // Replaces the animated sort/filter and print menus with their static images. It is
            // called on an empty result and by DisplayException when disableMenu is true outside
            // print view. Failures are traced only.
            try
            {
                phAnimatedSortFilter.Visible = false;
                imgStaticSortFilter.Visible = true;
                phAnimatedPrint.Visible = false;
                imgStaticPrint.Visible = true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while disableMenus()[ASCX]: " + ex.Message, _cat);
            }
        }

        /// <summary>
        /// If chosen to view data in printview. This function will be called in the Print view. Checks for possible null values incases of no data [ASCX]
        /// </summary>
        /// <param name="filterChosen"></param>
        /// <param name="filterDateRange"></param>
        /// <param name="filterUser"></param>
        /// <param name="filterDate"></param>
        /// <param name="sortingChosen"></param>
        /// <param name="sortingOrder"></param>
        /// <param name="filterAction"></param>
        public void setForPrintingView(int filterChosen, int filterDateRange, string filterUser, DateTime filterDate, int sortingChosen, int sortingOrder, int filterAction)
        {
            // Uses the same ViewState keys that the Apply button fills, so getAllDLP reads print
            // arguments exactly as it reads interactive ones. The flag takes effect in OnInit and
            // Page_Load only if this runs before them. filterUser must be a user key string, or
            // empty for no user, and filterAction is the position in filterActionItemList.
            try
            {
                phFilterSortingMenu.Visible = false;
                phScripts.Visible = false;

                blnPrintView = true;
                // With paging off, the grid renders every row that getAllDLP returns. In print
                // mode that is the whole result set.
                RadDataleakagePreventionResultsGrid.AllowCustomPaging = false;
                RadDataleakagePreventionResultsGrid.AllowPaging = false;

                ViewState["filterchosen"] = filterChosen;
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

        #region GetValues: for each data field



        /// <summary>
        /// Overrides the default Date and Time value formating (default DataFormatString).
        /// </summary>
        public string GetDateTimeValue(object s)
        {
            // Shows the day, full month name and four-digit year, with no time of day. Any object
            // that is not a DLPData record renders as an empty string.
            try
            {
                Store.Audit.DLPData dlp = s as Store.Audit.DLPData;
                if (dlp == null) return "";
                return dlp.Date.ToString("dd MMMM yyyy");
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while GetDateTimeValue() [ASCX]: " + ex.Message, _cat);
                return string.Empty;
            }
        }
        /// <summary>
        /// Overrides the default user name value formating (default DataFormatString).
        /// </summary>
        public string GetUserValue(object s)
        {
            try
            {
                Store.Audit.DLPData dlp = s as Store.Audit.DLPData;
                if (dlp == null) return "";
                // HTML-encoded because the returned text is written straight into the grid's
                // markup.
                return HttpUtility.HtmlEncode(dlp.UserName);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while GetUserValue() [ASCX]: " + ex.Message, _cat);
                return string.Empty;
            }
        }

        /// <summary>
        /// Overrides the default Action Performed value formating (default DataFormatString).
        /// </summary>
        public string GetActionPerformedValue(object s)
        {
            try
            {
                Store.Audit.DLPData dlp = s as Store.Audit.DLPData;
                if (dlp == null) return "";
                // Renders the action enum's member name, HTML-encoded.
                return HttpUtility.HtmlEncode(dlp.Action.ToString());
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while GetActionPerformedValue() [ASCX]: " + ex.Message, _cat);
                return string.Empty;
            }
        }

        /// <summary>
        /// Overrides the default Affected Emails value formating (default DataFormatString).
        /// </summary>
        public string GetAffectedEmailsValue(object s)
        {
            try
            {
                Store.Audit.DLPData dlp = s as Store.Audit.DLPData;
                if (dlp == null) return "";

                // The count of affected messages as a plain number. It is the column that sort
                // option 3 orders by.
                return dlp.TotalMessages.ToString();

            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while GetAffectedEmailsValue() [ASCX]: " + ex.Message, _cat);
                return string.Empty;
            }
        }

        #endregion

        #region Private methods to - combo binding for user,

        /// <summary>
        /// Loads the sorting information for the webcontrols in order to execute sorting functionality
        /// </summary>
        private void LoadComboSortInformation()
        {
            // The order combo starts with the date labels because the sort combo's first entry,
            // index 0, is Date / Time. The user combo is filled here too, so it is loaded only on
            // the first non-print request.
            try
            {
                // Loading sort details like data, oldest, ... etc
                comboSortBy.DataSource = orderItemsList;
                // DataBind fills the combo from the array's entries in array order.
                comboSortBy.DataBind();

                comboOrder.DataSource = oldLateOrderItemList;
                comboOrder.DataBind();
                // User Data Combo Box - for filtering User and All Actions.

                UserComboBind();
            }
            catch (Exception ex)
            {
                DisplayException(ex, "An error occured while loading the sorting combo boxes", "An error while LoadComboSortInformation() while loading array items", true);
            }
        }

        /// <summary>
        /// Loads the filtering information for the webcontrols in order to execute the filtering functionality
        /// </summary>
        private void LoadComboFilterInformation()
        {
            // Each bind has its own try block so the trace names the list that failed. The
            // rethrown exception is reported once by the outer catch, which also disables the
            // menus.
            try
            {
                // Loading filter information like data range, singles, range, ... etc
                try
                {
                    comboFilterList.DataSource = filterItemList;
                    comboFilterList.DataBind();
                }
                catch (Exception ie)
                {
                    System.Diagnostics.Trace.WriteLine("Warning: An exception occured while loading the filterItemList LoadComboFilterInformation() [ASCX]: " + ie.Message, _cat);
                    throw new Exception("Exception while loading the filterItemList");
                }

                try
                {
                    comboFilterDateList.DataSource = filterDateItemList;
                    comboFilterDateList.DataBind();
                }
                catch (Exception ie)
                {
                    System.Diagnostics.Trace.WriteLine("Warning: An exception occured while loading the filterDateItemList LoadComboFilterInformation() [ASCX]: " + ie.Message, _cat);
                    throw new Exception("Exception while loading the filterDateItemList");
                }


                // Loading action information for the filtering, single selection
                try
                {
                    // The item positions are the filteraction indexes that getAllDLP maps to store
                    // actions.
                    comboFilterAction.DataSource = filterActionItemList;
                    comboFilterAction.DataBind();
                }
                catch (Exception ie)
                {
                    System.Diagnostics.Trace.WriteLine("Warning: An exception occured while loading the filterActionItemList LoadComboFilterInformation() [ASCX]: " + ie.Message, _cat);
                    throw new Exception("Exception while loading the filterActionItemList");
                }
            }
            catch (Exception ex)
            {
                DisplayException(ex, "An error occured while loading the filtering combo boxes", "An error while LoadComboFilterInformation() while loading the filtering data", true);
            }
        }

        /// <summary>
        /// Binding user information from the audit store, to the combo box
        /// </summary>
        /// <returns>Number of items bound to the combobox</returns>
        private int UserComboBind()
        {
            try
            {
                // Dictionary keys become item Values and dictionary values become the displayed
                // text. getAllDLP later parses a selected key with new Guid, so keys must be GUID
                // strings.
                Dictionary<string, string> usersList = getAllUsers();
                int numberOfItemsBound = 0;

                comboFilterUser.Items.Clear();

                if (usersList != null)
                {
                    // The leading All Users item has an empty Value. getAllDLP treats an empty
                    // filteruser as no user filter, and setupQueryString treats it as an invalid
                    // print filter.
                    RadComboBoxItem rcbUser = new RadComboBoxItem();
                    rcbUser.Text = ALLUSERS;
                    rcbUser.Value = "";
                    comboFilterUser.Items.Add(rcbUser);

                    foreach (KeyValuePair<string, string> user in usersList)
                    {
                        rcbUser = new RadComboBoxItem();
                        rcbUser.Text = user.Value;
                        rcbUser.Value = user.Key;
                        comboFilterUser.Items.Add(rcbUser);
                        numberOfItemsBound++;
                    }

                    // numberOfItemsBound counts real users only and leaves out All Users. When the
                    // store returns no list, the combo stays empty, an error is raised and 0 is
                    // returned. -1 is returned only when an exception reaches the catch below.
                    comboFilterUser.SelectedIndex = 0;
                }
                else
                {
                    DisplayException(new Exception("Cannot get the list of Users"));
                }

                return numberOfItemsBound;
            }
            catch (Exception ex)
            {
                DisplayException(ex, "An error occured while binding user data", "An error while loading UserComboBind()", true);
                return (-1);
            }
        }
        #endregion
        #region getAllUsers, getAllDLP, PopulateImportData - handle the data retrival
        /// <summary>
        /// Gets all the userData from the database
        /// </summary>
        /// <returns>Returns a dictionary of the User information</returns>
        private Dictionary<string, string> getAllUsers()
        {
            try
            {
                Dictionary<string, string> usersList = null;

                try
                {
                    // The store query runs inside an elevated call context, which is disposed when
                    // the using block ends.
                    using (BradaTro.Ada.Security.AdaCallContext elevate = BradaTro.Ada.Security.AdaCallContext.Enter(true))
                    {
                        BradaTro.Store.AuditDataRetrieval audit = BradaTro.Store.AuditDataRetrieval.CreateInstance();
                        audit.GetDLPFilters(out usersList);
                    }
                }
                catch (Exception se)
                {
                    // A store failure is reported here and null is returned. UserComboBind then
                    // reports its own Cannot get the list of Users error as well.
                    DisplayException(se);
                }

                return usersList;
            }
            catch (Exception ex)
            {
                DisplayException(ex, "An error occured while get filtering information", "An error while geting user information for a combobox in getAllUsers()", true);
                return null;
            }
        }

        /// <summary>
        /// Returns the data leakage data that has been received from the database. Via this method all parameters to retrieve the records are set
        /// </summary>
        /// <param name="total">A value from this method which determines the total records found during the search conditions</param>
        /// <returns>Returns the Data retrieved from the database</returns>
        private Store.Audit.DLPData[] getAllDLP(out int total, int pageNumber)
        {
            // Defaults mean no restriction: an empty Guid for every user, null dates for any time,
            // Any for the action, and DateTimeSent for latest on top. Only the one filter named by
            // filterchosen is applied, so the date, user and action filters never combine.
            int pageSizeDisplayed = intNumberOfItemsPerPage;

            Guid userGuid = new Guid();
            DateTime? dateStart = new DateTime?();
            DateTime? dateFinish = new DateTime?();

            int filterChosen = -1;
            int sortChosen = -1;

            Store.Audit.AuditAction actionRequested = Store.Audit.AuditAction.Any;
            Store.Audit.SortColumn orderSorting = Store.Audit.SortColumn.DateTimeSent;

            try
            {
                #region set Filtering parameters

                if (ViewState["filterchosen"] != null)
                {
                    try
                    {
                        // Any parse or cast failure in the filter block is caught below, which
                        // reports it, disables the menus, sets total to 0 and returns null.
                        filterChosen = int.Parse(ViewState["filterchosen"].ToString());

                        switch (filterChosen)
                        {
                            case 0:
                                if (ViewState["filterdaterange"] != null && ViewState["filterdate"] != null)
                                {
                                    int dateFilteringChosen = int.Parse(ViewState["filterdaterange"].ToString());
                                    DateTime basedDate = (DateTime)ViewState["filterdate"];
                                    switch (dateFilteringChosen)
                                    {
                                        // Date conditions are relative to the picked day. Exactly
                                        // uses that day as both bounds. Before runs from a fixed
                                        // early date to the day before, and After runs from the
                                        // day after to now. For example, with the 10th picked,
                                        // Before ends on the 9th and After starts on the 11th.
                                        case 0: { dateStart = null; dateFinish = null; }
                                            break;
                                        case 1: { dateStart = new DateTime?(basedDate); dateFinish = new DateTime?(basedDate); }
                                            break;
                                        case 2: { dateStart = new DateTime?(new DateTime(1950, 1, 1)); dateFinish = new DateTime?(basedDate.AddDays(-1)); }
                                            break;
                                        case 3: { dateStart = new DateTime?(basedDate.AddDays(1)); dateFinish = new DateTime?(DateTime.Now); }
                                            break;
                                    }
                                }
                                break;
                            case 1:
                                if (ViewState["filteruser"] != null && ViewState["filteruser"].ToString() != string.Empty)
                                {
                                    // A key that is not a GUID string makes the Guid constructor
                                    // throw a FormatException, which the catch below handles.
                                    userGuid = new Guid(ViewState["filteruser"].ToString());
                                }
                                break;
                            case 2:
                                if (ViewState["filteraction"] != null)
                                {
                                    // The order is: All, Forward, Print, Download
                                    // This cannot be changed unless you change the filterActionItemList[] order

                                    int idFilterAction = int.Parse(ViewState["filteraction"].ToString());

                                    switch (idFilterAction)
                                    {
                                        // All
                                        case 0: actionRequested = Store.Audit.AuditAction.Any; break;
                                        // Mail Recipient Forwarded to another email
                                        case 1: actionRequested = Store.Audit.AuditAction.MailRemoteSent; break;
                                        // Mail Printed
                                        case 2: actionRequested = Store.Audit.AuditAction.MailPrinted; break;
                                        // Mail Downloaded
                                        case 3: actionRequested = Store.Audit.AuditAction.MailDownloaded; break;
                                    }
                                }
                                break;
                            default:
                                break;
                        }

                    }
                    catch (Exception ie)
                    {
                        DisplayException(ie, "An error occured during filtering", "An error while during filtering. Filter requested: " + filterChosen + " is invalid getAllDLP()", true);
                        total = 0;
                        return null;
                    }
                }

                #endregion

                #region set sorting parameters

                if (ViewState["sortingchosen"] != null)
                {
                    try
                    {
                        sortChosen = int.Parse(ViewState["sortingchosen"].ToString());
                        // sortingorder is read together with sortingchosen. If it is missing,
                        // ToString on null throws and the catch below returns null.
                        int sortOrder = int.Parse(ViewState["sortingorder"].ToString());
                        switch (sortChosen)
                        {
                            case 0:
                                if (sortOrder == 0)
                                {
                                    orderSorting = Store.Audit.SortColumn.DateTimeSent; // Date and Time, latest on top
                                }
                                else
                                {
                                    orderSorting = Store.Audit.SortColumn.DateTimeSentDown; // Date and Time, oldest on top
                                }
                                break;
                            case 1:
                                if (sortOrder == 0)
                                {
                                    orderSorting = Store.Audit.SortColumn.UserNameAlphabeticallyAcending; // User Name Ascending
                                }
                                else
                                {
                                    orderSorting = Store.Audit.SortColumn.UserNameAlphabeticallyDescending; // User Name Descending
                                }
                                break;
                            case 2:
                                if (sortOrder == 0)
                                {
                                    orderSorting = Store.Audit.SortColumn.AuditActionAlphabeticallyAscending; // Action Ascending
                                }
                                else
                                {
                                    orderSorting = Store.Audit.SortColumn.AuditActionAlphabeticallyDescending; // Action Descending
                                }
                                break;
                            case 3:
                                if (sortOrder == 0)
                                {
                                    // For affected emails, position 0 is Biggest on top, so it
                                    // maps to the descending TotalMessagesDown column. For the
                                    // other columns, position 0 maps to the latest-first or A-to-Z
                                    // order.
                                    orderSorting = Store.Audit.SortColumn.TotalMessagesDown; // Affected Emails, biggest on top
                                }
                                else
                                {
                                    orderSorting = Store.Audit.SortColumn.TotalMessagesAsc; // Affected Emails, smallest on top
                                }
                                break;

                            default: break;
                        }

                    }
                    catch (Exception ie)
                    {
                        DisplayException(ie, "An error occured during sorting", "An error while during sorting. sorting requested: " + sortChosen + " is invalid getAllDLP()", true);
                        total = 0;
                        return null;
                    }
                }
                #endregion

                Store.Audit.DLPData[] dataleakageData;

                // getting paginated data leakage data
                try
                {
                    using (BradaTro.Ada.Security.AdaCallContext elevate = BradaTro.Ada.Security.AdaCallContext.Enter(true))
                    {
                        BradaTro.Store.AuditDataRetrieval audit = BradaTro.Store.AuditDataRetrieval.CreateInstance();
                        // In print mode the first call, with page size 0, serves only to learn
                        // total. The page size then becomes that total, or stays the per-page size
                        // when total is 0, and the page is forced to 0. For example, 240 matches
                        // lead to a second call for rows 1 through 240.
                        if (blnPrintView)
                        {
                            dataleakageData = audit.GetDLPData(userGuid, actionRequested, dateStart, dateFinish, orderSorting, 1, 0, out total);
                            pageSizeDisplayed = (total == 0) ? pageSizeDisplayed : total;
                            pageNumber = 0;

                        }
                        else
                        {
                            pageSizeDisplayed = intNumberOfItemsPerPage;
                        }
                        // The start position is 1-based, computed as pageNumber times the per-page
                        // size plus 1. Page index 2 at 25 rows per page starts at row 51. The
                        // second call's out parameter overwrites total.
                        dataleakageData = audit.GetDLPData(userGuid, actionRequested, dateStart, dateFinish, orderSorting, pageNumber * intNumberOfItemsPerPage + 1, pageSizeDisplayed, out total);
                    }
                }
                catch (Exception se)
                {
                    // A store failure gives an empty array with total 0 and does not disable the
                    // menus. This differs from the null returned by the filter and sort parse
                    // failures above.
                    total = 0;
                    dataleakageData = new Store.Audit.DLPData[] { };
                    DisplayException(se);
                }

                return dataleakageData;
            }
            catch (Exception ex)
            {
                DisplayException(ex, "An error occured while loading Data Leakage Data", "An error while getting all the Data Leakage data in method getAllDLP()", true);
                total = 0;
                return null;
            }

        }


        /// <summary>
        /// Populates the DLP data and populates the Datagrid based on page Index
        /// </summary>
        /// <param name="pageIndex">Current page for sorting</param>
        private void PopulateImportData(int pageIndex)
        {
            try
            {
                // Same binding sequence as dataBindDataLeakagePreventionDataGrid, but for any
                // page, and without the check that disables the menus on an empty result.
                int total = 0;
                this.RadDataleakagePreventionResultsGrid.DataSource = getAllDLP(out total, pageIndex);
                this.RadDataleakagePreventionResultsGrid.PageSize = intNumberOfItemsPerPage;
                this.RadDataleakagePreventionResultsGrid.VirtualItemCount = total;
                this.RadDataleakagePreventionResultsGrid.DataBind(); // To Fix RadGridExpandion
                // DON'T REBIND - WILL HAVE RACE CONDITION WITH Telerik Grid on MasterData
            }
            catch (Exception ex)
            {
                DisplayException(ex, "An error occured while populating Data Leakage Data", "An error while populating and binding the data leakage data in method getAllAccessCtrl()", true);
            }
        }
        #endregion

        #region Exception Message display overloads
        /// <summary>
        /// Event that is invoked on the exception
        ///
        /// </summary>
        /// <param name="se"> Exception to be handled</param>
        protected void DisplayException(Exception se)
        {
            try
            {
                // The event is raised only when a handler is attached. An exception thrown by a
                // handler is traced and does not propagate to the caller.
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
        /// Displays a customized message in the UI, custom specific message, custom title
        /// </summary>
        /// <param name="se"></param>
        /// <param name="strMessageToBeDisplayed"></param>
        /// <param name="strTitle">Title entered in this parameter is what will appear in, error log.
        ///  Preferably if this method has been used to decide that a menu can no longer function to, say "An error while Filtering" or "An error while Sorting"</param>
        protected void DisplayException(Exception se, string strMessageToBeDisplayed, string strTitle, bool disableMenu)
        {
            try
            {
                // The original exception's message goes only to the trace. Handlers receive a new
                // exception carrying just strMessageToBeDisplayed.
                System.Diagnostics.Trace.WriteLine("Error: " + strTitle + " [ASCX]: " + se.Message, _cat);
                DisplayException(new Exception(strMessageToBeDisplayed));

                // Menus are never disabled in print view, because that view hides the filter menu
                // anyway.
                if (disableMenu && !blnPrintView) disableMenus();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: an error occured while displaying error message [ASCX]: " + ex.Message, _cat);
            }
        }
        #endregion
    }
}
