/*
 * Shows retention-policy audit results in a paged grid with filter and sort menus, and builds the
 * script that opens a print view carrying the same settings. OnInit fills the combo boxes and
 * builds a first print script; Page_Load wires the client ajax hooks and registers the menu
 * controls with the view master; the apply button saves the chosen filter and sort settings into
 * ViewState, rebinds page one and rebuilds the print script. getAllRetentionData turns those
 * ViewState values into a store query, and PopulateImportData or dataBindRetentionDataGrid bind
 * its rows and total to the grid. A print page calls setForPrintingView instead, which seeds the
 * same ViewState keys and turns paging off so the whole result is fetched, and errors go to Trace
 * and to listeners of the Exception event.
 */
namespace Mar5UI.UserControls
{
    using BradaTro.CS;
    using BradaTro.UserManagement;
    using BradaTro.Web;
    using System.Data;
    using Mar5UI;
    using System;
    using System.Collections.Generic;
    using System.Web;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    using Telerik.WebControls;
    using BradaTro.Ada.Security;
    using BradaTro.Store;
    using Store.Audit;

    /// <summary>
    /// Search results control for the retention policy audit.
    /// </summary>
    public class audit_retentionpolicy_searchresults : System.Web.UI.UserControl
    {
        #region constants

        /// <summary>
        /// Trace category passed as the second argument of every Trace.WriteLine call in this
        /// control, so all its messages can be filtered together.
        /// </summary>
        private const string _cat = "auditRP";
        private const string _subcat = "ASCX";

        /// <summary>
        /// Text of the first item DatabaseComboBind adds to the database filter; that item's value
        /// is blank, and getAllRetentionData and setupQueryString both skip the database filter
        /// when the saved value is blank.
        /// </summary>
        private const string ALLDATABASES = "All Databases";
        /// <summary>
        /// Text of the first item RulesComboBind adds to the rule filter; like the database entry
        /// it carries a blank value, which leaves ruleGuid at Guid.Empty in getAllRetentionData.
        /// </summary>
        private const string ALLRULES = "All Rules";

        #endregion constants

        #region exception handeling

        /// <summary>
        /// Exception handler delegate type for visible exceptions
        /// </summary>
        public delegate void ExceptionHandler(object sender, Exception se);

        /// <summary>
        /// Hooked by the exception display page to handle exceptions
        /// </summary>
        public event ExceptionHandler Exception;

        #endregion exception handeling

        #region private members

        /// <summary>
        /// list of sorting items that will be bound to the controls
        /// </summary>
        private string[] orderItemsList = { "Date", "Archive Store", "Retention Policy", "Deleted Emails" };

        /// <summary>
        /// list of sorting switches that will be bound to the controls
        /// </summary>
        private string[] oldLateOrderItemList = { "Latest on top", "Oldest on top" };

        /// <summary>
        /// list of sorting switches that will be bound to the controls
        /// </summary>
        private string[] AZOrderItemList = { "A on top", "Z on top" };

        /// <summary>
        /// list of sorting switches that will be bound to the controls
        /// </summary>
        private string[] bigSmallOrderItemList = { "Biggest on top", "Smallest on top" };

        /// <summary>
        /// lis of filtering items that will be bound to the controls
        /// </summary>
        private string[] filterItemList = { "Date", "Archive Store", "Retention Policy" };

        /// <summary>
        /// list of filtering options that will be bound to the controls
        /// </summary>
        private string[] filterDateItemList = { "ANY", "IS EXACTLY", "IS BEFORE", "IS AFTER" };

        /// <summary>
        /// QueryString
        /// </summary>
        public string strQuerystring = "";

        /// <summary>
        /// Built in OnInit from the current HttpContext, after base.OnInit has run.
        /// </summary>
        private CSHelper _settings;

        /// <summary>
        /// true when the control is displayed in the printing view
        /// </summary>
        private bool blnPrintView;

        /// <summary>
        /// Backing field for vm; Page_Load calls AddAjaxControl on it whenever the control is not
        /// in print view, so a host must assign vm before Page_Load or the resulting exception is
        /// caught there and reported as a page load error.
        /// </summary>
        private BradaTro.Web.ViewMaster _vm;

        /// <summary>
        /// Name of a client function; when left null, Page_Load leaves the grid's and the ajax
        /// panel's request-start event unset.
        /// </summary>
        private string requestStartFunction;

        /// <summary>
        /// Name of a client function; when left null, Page_Load leaves the grid's request-end and
        /// the panel's response-end events unset.
        /// </summary>
        private string requestEndFunction;

        #endregion private members

        #region Controls

        /// <summary>
        /// phScripts and phFilterSortingMenu are hidden by setForPrintingView, so the print view
        /// renders neither the scripts nor the filter and sort menu.
        /// </summary>
        protected PlaceHolder phScripts;
        protected PlaceHolder phFilterSortingMenu;
        /// <summary>
        /// Each animated placeholder has a static image twin; disableMenus hides the animated one
        /// and shows the image so the menu looks inactive.
        /// </summary>
        protected PlaceHolder phAnimatedSortFilter;
        protected Image imgStaticSortFilter;
        protected PlaceHolder phAnimatedPrint;
        protected Image imgStaticPrint;
        /// <summary>
        /// comboFilterList picks which one of comboFilterDateList, comboFilterDB or comboFilterRule
        /// is visible, following the order Date, Archive Store, Retention Policy.
        /// </summary>
        protected RadComboBox comboFilterList;
        protected RadComboBox comboFilterDateList;
        protected PlaceHolder plhDateCondition;
        protected RadDatePicker txtDate;
        protected HtmlGenericControl imgCalendar;
        protected RadComboBox comboFilterDB;
        protected RadComboBox comboFilterRule;
        /// <summary>
        /// comboSortBy chooses the column and comboOrder the direction; comboOrder's items are
        /// swapped by comboSortBy_SelectedIndexChanged to match the column.
        /// </summary>
        protected RadComboBox comboSortBy;
        protected RadComboBox comboOrder;
        protected Button btnApplySortingFiltering;
        protected RadAjaxPanel RadAjaxPanelFiltering;
        /// <summary>
        /// The grid uses custom paging: its DataSource holds one page of rows while
        /// VirtualItemCount holds the store's total, so the pager can show every page.
        /// </summary>
        protected RadGrid RadRetentionResultsGrid;

        #endregion

        #region public properties

        /// <summary>
        /// Sets/Gets the view master used to register ajax controls
        /// </summary>
        public BradaTro.Web.ViewMaster vm
        {
            get { return _vm; }
            set { _vm = value; }
        }

        /// <summary>
        /// Sets/Gets the client function called when an ajax request starts
        /// </summary>
        public string RequestStartFunction
        {
            get { return requestStartFunction; }
            set { requestStartFunction = value; }
        }

        /// <summary>
        /// Sets/Gets the client function called when an ajax request ends
        /// </summary>
        public string RequestEndFunction
        {
            get { return requestEndFunction; }
            set { requestEndFunction = value; }
        }

        #endregion public properties

        #region page_related

        /// <summary>
        /// -1 marks the page size as not yet loaded; the intNumberOfItemsPerPage getter fills it on
        /// first use.
        /// </summary>
        private int NumberOfItemsPerPage = -1;

        /// <summary>
        /// Sets/Gets the number of items dispalyed per page
        /// </summary>
        private int intNumberOfItemsPerPage
        {
            get
            {
                // Loaded at most once per control instance; after that the cached value is
                // returned without reading the profile again.
                if (NumberOfItemsPerPage < 0)
                {
                    try
                    {
                        // profile data
                        if (Context.Profile.GetPropertyValue("ResultsPP") != null)
                        {
                            // The profile value is cast to int, so a value of another type throws
                            // InvalidCastException, which the empty catch swallows, leaving the
                            // field at -1 for the default below.
                            NumberOfItemsPerPage = (int)Context.Profile.GetPropertyValue("ResultsPP");
                        }
                    }
                    catch { } // do nothing (use default value)

                    // Still negative when the profile has no value, the read threw, or the profile
                    // holds a negative number: a stored -5 is copied in, then replaced by 25 here.
                    // A stored 0 is kept as 0.
                    if (NumberOfItemsPerPage < 0) // default value
                    {
                        NumberOfItemsPerPage = 25;
                    }
                } // not initialised
                return NumberOfItemsPerPage;
            }

            // Setting a negative value makes the next get reload from the profile and apply the
            // default again.
            set { NumberOfItemsPerPage = value; }
        }

        /// <summary>
        /// OnPreRender method for the custom control's code.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreRender(EventArgs e)
        {
            // Only forwards to the base implementation; nothing is added before rendering.
            base.OnPreRender(e);
        }

        #endregion page_related


        #region events

        /// <summary>
        /// Page load event
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event arguments</param>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            // Inner catches log a step-specific trace and rethrow, so every failure reaches the
            // outer catch, which reports one generic message through the Exception event instead
            // of breaking the page.
            try
            {
                #region attach client scripts

                try
                {
                    // Each function is applied only when set; the grid gets OnRequestStart and
                    // OnRequestEnd while the ajax panel gets OnRequestStart and OnResponseEnd, so
                    // both show the same waiting behaviour.
                    if (requestStartFunction != null)
                    {
                        //handle waiting
                        RadRetentionResultsGrid.ClientSettings.ClientEvents.OnRequestStart = requestStartFunction;
                        RadAjaxPanelFiltering.ClientEvents.OnRequestStart = requestStartFunction;
                    }

                    if (requestEndFunction != null)
                    {
                        //handle waiting
                        RadRetentionResultsGrid.ClientSettings.ClientEvents.OnRequestEnd = requestEndFunction;
                        RadAjaxPanelFiltering.ClientEvents.OnResponseEnd = requestEndFunction;
                    }
                }
                catch (System.Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Warning: An exception occured from Page Load, attaching scripts to master file: " + ex.Message, _cat);
                    throw ex;
                }

                #endregion attach client scripts

                #region populate and setup

                // In print view the filter and sort menu is hidden, so registering its controls
                // for ajax and building the print script are both skipped.
                if (!blnPrintView)
                {
                    #region Ajax Controls

                    try
                    {
                        // Registration runs on every non-print request, postbacks included, so the
                        // apply button and all six combo boxes are passed to the view master each
                        // time.
                        vm.AddAjaxControl(btnApplySortingFiltering);

                        vm.AddAjaxControl(comboFilterDB);
                        vm.AddAjaxControl(comboFilterDateList);
                        vm.AddAjaxControl(comboFilterList);
                        vm.AddAjaxControl(comboFilterRule);
                        vm.AddAjaxControl(comboOrder);
                        vm.AddAjaxControl(comboSortBy);
                    }
                    catch (System.Exception se2)
                    {
                        System.Diagnostics.Trace.WriteLine("Warning: An exception occured from Page Load, attaching controls to Ajax [ASCX]: " + se2.Message, _cat);
                        throw se2;
                    }

                    #endregion Ajax Controls

                    try
                    {
                        // Rebuilt on every non-print load; since Page_Load runs before postback
                        // click handlers, it reflects the ViewState of the previous apply, and
                        // btnApplySortingFiltering_Click rebuilds it again after saving new
                        // settings.
                        setupQueryString();
                    }
                    catch (System.Exception se3)
                    {
                        System.Diagnostics.Trace.WriteLine("Warning: An exception occured, while creating querystring in PageLoad() [ASCX]: " + se3.Message, _cat);
                        throw se3;
                    }

                    System.Diagnostics.Trace.WriteLine("Info: Pageload, Data loaded to printview [ASCX]", _cat);
                }

                #endregion populate and setup
            }
            catch (Exception lException)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured from Page Load [ASCX]: " + lException.Message, _cat);
                DisplayException(new Exception("An error occurred while loading the page"));
            }
        }

        /// <summary>
        /// On initialisation event
        /// </summary>
        /// <param name="e">Event arguments</param>
        protected override void OnInit(EventArgs e)
        {
            // base.OnInit runs first, then the helper is created, then the first-request setup;
            // the catch reports a failure and disables the menus.
            try
            {
                // Initialise custom base configuration
                base.OnInit(e);

                _settings = new CSHelper(Context);

                // Runs only on the first request; on postbacks the combo boxes keep their items
                // and selections from view state. blnPrintView becomes true only through
                // setForPrintingView, so it blocks this setup only if that was called before init.
                if (!Page.IsPostBack && !blnPrintView)
                {
                    // Loading the sort combos also fetches the database and rule lists and fills
                    // the two filter combos from them.
                    LoadComboSortInformation();
                    LoadComboFilterInformation();

                    // On the first request no filter keys are in ViewState yet, so
                    // setupQueryString falls through to the warning-page script.
                    setupQueryString();

                    // The picker starts at the current date; the date only reaches ViewState when
                    // the apply button is clicked.
                    txtDate.SelectedDate = DateTime.Now;
                }
            }
            catch (Exception lException)
            {
                DisplayException(lException, "An error occured while initailising the page", "An error occcured during page initialisation OnInit()", true);
            }
        }

        /// <summary>
        /// show the calendar date box for date filtering
        /// </summary>
        protected void btnFilterdateimg_Click(object sender, ImageClickEventArgs e)
        {
            try
            {
                // Shows the date condition placeholder regardless of which filter condition is
                // selected.
                plhDateCondition.Visible = true;
            }
            catch (Exception lexception)
            {
                DisplayException(lexception, "An error occured while loading menu information", "An error occured while loading the filterDate btnFilterdateimg_Click()", false);
            }
        }

        /// <summary>
        /// function to apply the values in the comboboxes i.e sorting and filtering
        /// </summary>
        protected void btnApplySortingFiltering_Click(object sender, System.EventArgs e)
        {
            // Order matters: settings are saved to ViewState first because getAllRetentionData and
            // setupQueryString read only ViewState, not the combo boxes.
            try
            {
                #region saving filtering settings to viewstate

                try
                {
                    // save the values in the viewstate
                    ViewState["filterchosen"] = comboFilterList.SelectedIndex;
                    ViewState["filterdaterange"] = comboFilterDateList.SelectedIndex;
                    ViewState["filterdatabase"] = comboFilterDB.SelectedValue;
                    ViewState["filterdate"] = txtDate.SelectedDate;
                    ViewState["filterrule"] = comboFilterRule.SelectedValue;

                    ViewState["sortingchosen"] = comboSortBy.SelectedIndex;
                    ViewState["sortingorder"] = comboOrder.SelectedIndex;
                }
                catch (Exception se2)
                {
                    System.Diagnostics.Trace.WriteLine("Warning: An exception occured in btnApplySortingFiltering_Click(), applying sorting and filtering event, saving values to viewstate [ASCX]: " + se2.Message, _cat);
                    throw se2;
                }

                #endregion saving filtering settings to viewstate

                #region Populating the grid, applying filtering and sorting

                try
                {
                    // The new filter can change the page count, so paging restarts at the first
                    // page and data for page index 0 is fetched to match.
                    RadRetentionResultsGrid.MasterTableView.CurrentPageIndex = 0;
                    PopulateImportData(0);
                }
                catch (Exception se3)
                {
                    System.Diagnostics.Trace.WriteLine("Warning: An exception occured while applying sorting and filtering event, populating data [ASCX]: " + se3.Message, _cat);
                    throw se3;
                }

                #endregion Populating the grid, applying filtering and sorting

                // send the values in the query string
                setupQueryString();
            }
            catch (Exception se)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured from User Audit Trail Control, applying sorting and filtering event [ASCX]: " + se.Message, _cat);
                DisplayException(new Exception("An error occurred while applying sorting and filtering conditions"));
            }
        }

        /// <summary>
        /// function to form the query string to send to the print preview page containing filtering and sorting conditions
        /// </summary>
        private void setupQueryString()
        {
            // Builds strQuerystring in two stages: first the parameter list from ViewState, then
            // the same field is rewrapped as a JavaScript call that opens either the print view or
            // a warning page.
            try
            {
                // filterdate is written together with the other six keys by the apply button and
                // setForPrintingView, so its presence stands in for all of them; the date goes out
                // as separate day, month and year numbers.
                if (ViewState["filterdate"] != null)
                {
                    strQuerystring = "filterdateD={0}&filterdateM={1}&filterdateY={2}&"
                        + "filterchosen={3}&filterdaterange={4}&filterrule={5}&filterdatabase={6}&"
                        + "sortingchosen={7}&sortingorder={8}";

                    // Rule and database values are URL-encoded because they come from combo item
                    // values, while the index values are plain integers.
                    strQuerystring = string.Format(strQuerystring,
                        ((DateTime)ViewState["filterdate"]).Day, ((DateTime)ViewState["filterdate"]).Month, ((DateTime)ViewState["filterdate"]).Year,
                        ViewState["filterchosen"].ToString(), ViewState["filterdaterange"].ToString(),
                        HttpUtility.UrlEncode(ViewState["filterrule"].ToString()), HttpUtility.UrlEncode(ViewState["filterdatabase"].ToString()),
                        ViewState["sortingchosen"].ToString(), ViewState["sortingorder"].ToString());
                }
                else
                {
                    // Without a saved date, strQuerystring keeps its current content and is still
                    // wrapped into one of the scripts below.
                    System.Diagnostics.Trace.WriteLine("Info: Filter date was not found in the viewstate to generate the querystring. Invalid condition setupQueryString(). [ASCX]", _cat);
                }

                // The direct print view opens only when a real filter is active: filter 0 with a
                // date condition other than ANY, or filter 1 or 2 with a non-blank value. For
                // example, filterchosen 0 with filterdaterange 0 goes to the warning page, while
                // filterchosen 1 with a chosen database opens the print view.
                if (ViewState["filterchosen"] != null)
                {
                    if ((((int)ViewState["filterchosen"] == 0) && ((int)ViewState["filterdaterange"] > 0)) ||
                        ((int)ViewState["filterchosen"] == 1 && ViewState["filterdatabase"].ToString() != String.Empty) ||
                        ((int)ViewState["filterchosen"] == 2 && ViewState["filterrule"].ToString() != string.Empty))
                    {
                        // From here on strQuerystring holds script text, a window.open call on the
                        // print view page with the parameters appended after the question mark.
                        strQuerystring = String.Format("window.open('{0}', '_blank', 'toolbar=no, menubar=yes, status=yes, scrollbars=yes, resizable=yes')",
                                    "auditing_retentionpolicy_printview.aspx?" + strQuerystring);
                    }
                    else
                    {
                        // Any active filter check that fails sends the parameters to the warning
                        // page with prntPg=6 added in front of them.
                        strQuerystring = String.Format("openPrintPreviewPopupWindow('auditing_printpreview_warning.aspx?prntPg=6&{0}');", strQuerystring);
                    }
                }
                else
                {
                    // No saved filter at all, as on the first request, also leads to the warning
                    // page.
                    strQuerystring = String.Format("openPrintPreviewPopupWindow('auditing_printpreview_warning.aspx?prntPg=6&{0}');", strQuerystring);
                }
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: Exception while building the query string for the PrintPreview page. Invalid condition setupQueryString(). [ASCX]: " + ex.Message, _cat);
                // When the script cannot be built, the print menu is switched to its static image
                // so it looks inactive.
                phAnimatedPrint.Visible = false;
                imgStaticPrint.Visible = true;
            }
        }

        /// <summary>
        /// sort combo box index changed event handler
        /// loads the sorting switches depending on its selected index
        /// </summary>
        protected void comboSortBy_SelectedIndexChanged(object o, RadComboBoxSelectedIndexChangedEventArgs e)
        {
            try
            {
                // Indexes follow orderItemsList: Date uses latest/oldest, Archive Store and
                // Retention Policy both use A/Z, Deleted Emails uses biggest/smallest. Any other
                // index keeps the old DataSource, which is then bound again.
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
                        comboOrder.DataSource = bigSmallOrderItemList;
                        break;
                }

                try
                {
                    // A bind failure is replaced by a short message and rethrown to the outer
                    // catch, which reports it without disabling the menus.
                    comboOrder.DataBind();
                }
                catch (System.Exception ex2)
                {
                    System.Diagnostics.Trace.WriteLine("Warning: An exception occured while loading sorting infomation. An error occured for comboSortBy_SelectedIndexChanged() while comboOrder.DataBind() [ASCX]: " + ex2.Message, _cat);
                    throw new Exception("An error occurred while while comboOrder.DataBind()");
                }
            }
            catch (Exception lexception)
            {
                DisplayException(lexception, "An error occurred while loading sorting infomation", "An error occured for comboSortBy_SelectedIndexChanged()", false);
            }
        }

        /// <summary>
        /// filter combo box index changed event handler
        /// loads the filtering options depending on its selected index
        /// </summary>
        protected void comboFilterList_SelectedIndexChanged(object o, RadComboBoxSelectedIndexChangedEventArgs e)
        {
            try
            {
                // Indexes follow filterItemList; each case shows exactly one filter input and
                // hides the other two, and any other index changes nothing.
                switch (comboFilterList.SelectedIndex)
                {
                    case 0:
                        comboFilterDateList.Visible = true;
                        comboFilterDB.Visible = false;
                        plhDateCondition.Visible = false;
                        comboFilterRule.Visible = false;

                        // For the date filter, the date picker placeholder is shown only when the
                        // current condition is not ANY, the first entry of filterDateItemList.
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
                    default:
                        break;
                }
            }
            catch (Exception lexception)
            {
                DisplayException(lexception, "An error occurred while loading filtering infomation", "An error occured while loading the filtering data comboFilterList_SelectedIndexChanged()", false);
            }
        }

        /// <summary>
        /// filter index combo box index changed event handler
        /// hides the calendar picker if the selectedindex is equal to ANY
        /// </summary>
        protected void comboFilterDateList_SelectedIndexChanged(object o, RadComboBoxSelectedIndexChangedEventArgs e)
        {
            try
            {
                // Index 0 is ANY, which needs no date, so the picker is hidden; IS EXACTLY, IS
                // BEFORE and IS AFTER show it.
                if (comboFilterDateList.SelectedIndex == 0)
                {
                    plhDateCondition.Visible = false;
                }
                else
                {
                    plhDateCondition.Visible = true;
                }
            }
            catch (Exception lException)
            {
                DisplayException(lException, "An error occurred while setting the filtering information", String.Format("Exception while setting phlDateCondition visibility for comboFilterDateList.SelectedIndex:{0} comboFilterDateList_SelectedIndexChanged()", comboFilterDateList.SelectedIndex), false);
            }
        }

        /// <summary>
        /// Grid page change event
        /// pass a new page index to the populateImportData function for obtaining correct page
        /// </summary>
        protected void RadRetentionResultsGrid_PageIndexChanged(object source, GridPageChangedEventArgs e)
        {
            try
            {
                // NewPageIndex is zero-based and goes straight to PopulateImportData, which
                // computes the store's start row from it.
                PopulateImportData(e.NewPageIndex);
            }
            catch (Exception lexception)
            {
                DisplayException(lexception, "An error occurred while retreiving data for the new page", String.Format("Exception while changing page index to:{0} RadRetentionResultsGrid_PageIndexChanged()", e.NewPageIndex), false);
            }
        }

        /// <summary>
        /// Grid item creation event
        /// Custom pager addition, done dynamically rather than adding manually
        /// </summary>
        protected void RadRetentionResultsGrid_ItemCreated(object sender, Telerik.WebControls.GridItemEventArgs e)
        {
            try
            {
                // Only the master table's pager gets the extra controls. They are added each time
                // the item is created, with fixed IDs, so ItemCommand can find the text box again
                // by ID on postback.
                if (e.Item is GridPagerItem && e.Item.OwnerTableView == RadRetentionResultsGrid.MasterTableView)
                {
                    GridPagerItem pager = (e.Item as GridPagerItem);
                    //seperator
                    pager.PagerContentCell.Controls.Add(new LiteralControl("<span style='width:10px; height:18px;'></span>\n"));
                    //seperator
                    pager.PagerContentCell.Controls.Add(new LiteralControl("<span style='width:10px; height:18px;border-left:1px solid #aaaaaa;'></span>\n"));

                    //textbox controls
                    Label lblControl = new Label();
                    lblControl.ID = "txtPageLabel";
                    lblControl.Text = "View page";
                    pager.PagerContentCell.Controls.Add(lblControl);
                    //whitespace
                    pager.PagerContentCell.Controls.Add(new LiteralControl("\n"));

                    TextBox txtControl = new TextBox();
                    txtControl.ID = "txtPageInput";
                    txtControl.CssClass = "editbox";
                    txtControl.Width = 30;
                    // ElementInFocus is a client-side variable set on focus and cleared on blur,
                    // which lets the mouseout handler keep the focus style while the box still has
                    // focus.
                    txtControl.Attributes["onfocus"] = "ElementInFocus=this; this.className='editbox editbox_focus'";
                    txtControl.Attributes["onblur"] = "ElementInFocus=null; this.className='editbox'";
                    txtControl.Attributes["onmouseover"] = "this.className='editbox editbox_focus'";
                    txtControl.Attributes["onmouseout"] = "if (ElementInFocus != this) {this.className='editbox';}";
                    txtControl.Style["text-align"] = "right";
                    pager.PagerContentCell.Controls.Add(txtControl);
                    //whitespace
                    pager.PagerContentCell.Controls.Add(new LiteralControl("\n"));

                    // The Go button sends the PageCustom command that
                    // RadRetentionResultsGrid_ItemCommand turns into a page change.
                    Button btnControl = new Button();
                    btnControl.ID = "butGotoPage";
                    btnControl.Text = "Go";
                    btnControl.CssClass = "button";
                    btnControl.Height = 20;
                    btnControl.Attributes["onfocus"] = "ElementInFocus=this; this.className='button button_highlight'";
                    btnControl.Attributes["onblur"] = "ElementInFocus=null; this.className='button'";
                    btnControl.Attributes["onmouseover"] = "this.className='button button_highlight'";
                    btnControl.Attributes["onmouseout"] = "if (ElementInFocus != this) {this.className='button';}";
                    // A submitting button posts the form, so its command reaches the grid's
                    // ItemCommand event along with the page number typed in the text box.
                    btnControl.UseSubmitBehavior = true;
                    btnControl.CommandName = "PageCustom";
                    pager.PagerContentCell.Controls.Add(btnControl);
                }
            }
            catch (Exception dfe)
            {
                DisplayException(dfe, "An error occurred while attaching data to grid", "Exception while RadRetentionResultsGrid_ItemCreated()", false);
            }
        }

        /// <summary>
        /// Grid command event
        /// for expanding collapsing events and custom page changing
        /// </summary>
        protected void RadRetentionResultsGrid_ItemCommand(object sender, Telerik.WebControls.GridCommandEventArgs e)
        {
            try
            {
                // For ExpandCollapse, a row whose Expanded flag is false gets the bold blue style,
                // otherwise its style is cleared.
                if (e.CommandName == "ExpandCollapse")
                {
                    string style = "font-weight:bold; color:#0000ff;";
                    string removestyle = "";

                    if (!e.Item.Expanded)
                    {
                        e.Item.Attributes["style"] = style;
                    }
                    else
                    {
                        e.Item.Attributes["style"] = removestyle;
                    }
                }

                // The user types a one-based page number: typing 3 with 25 rows per page sets
                // CurrentPageIndex to 2 and fetches from store row 2 * 25 + 1 = 51. Non-numeric or
                // out-of-range input is ignored without a message.
                if (e.CommandName == "PageCustom")
                {
                    // Get the new page index from the page number TextBox
                    TextBox txtPageIndex = e.Item.FindControl("txtPageInput") as TextBox;
                    int newPageIndex;

                    if ((txtPageIndex != null) && (int.TryParse(txtPageIndex.Text, out newPageIndex)))
                    {
                        // First check whether new page is in range
                        if (newPageIndex >= 1 && newPageIndex <= RadRetentionResultsGrid.MasterTableView.PageCount)
                        {
                            // Set the CurrentPageIndex and rebind, forcing rebind command since bind command ignores it
                            RadRetentionResultsGrid.MasterTableView.CurrentPageIndex = newPageIndex - 1;
                            PopulateImportData(newPageIndex - 1);
                        }
                    }
                }
            }
            catch (Exception dfe)
            {
                DisplayException(dfe, "An error occurred while attaching data to grid", "Exception while RadRetentionResultsGrid_ItemCommand()", false);
            }
        }

        /// <summary>
        /// telerik grid item bound event, attaches the row click script to open the extended view
        /// </summary>
        protected void RadRetentionResultsGrid_ItemDataBound(object sender, Telerik.WebControls.GridItemEventArgs e)
        {
            try
            {
                // Only rows bound to RetentionData get a click script. Each field is
                // Base64-encoded, the fields are joined as key=value pairs separated by '|', and
                // the whole string is encoded again before being appended to the extended view
                // page address.
                if (e.Item.DataItem is RetentionData)
                {
                    RetentionData data = e.Item.DataItem as RetentionData;

                    // go to extended view
                    string dataValue;
                    string extendedViewPopupLocation;
                    string onrowclickscript = "dateD={0}|dateM={1}|dateY={2}|store={3}|rule={4}|delemails={5}";

                    // Each field is encoded from its UTF-16 bytes; for example a day of "5" gives
                    // the bytes 35 00, which encode to "NQA=". A null RuleName makes toBase64
                    // return null, which String.Format inserts as an empty string.
                    onrowclickscript = String.Format(onrowclickscript, toBase64(data.Date.Day.ToString()), toBase64(data.Date.Month.ToString()), toBase64(data.Date.Year.ToString())
                        , toBase64(data.DbName.ToString()), toBase64(data.RuleName), toBase64(data.TotalMessages.ToString()));
                    // The outer encoding also works on the UTF-16 bytes of the joined string, so
                    // the address carries a single Base64 value after the question mark.
                    onrowclickscript = toBase64(onrowclickscript);

                    extendedViewPopupLocation = "auditing_retentionpolicyview.aspx?";

                    string onclickType = "openWindow('{0}')";
                    dataValue = extendedViewPopupLocation + onrowclickscript;

                    // The print view gets no click handlers, so its rows do not open the extended
                    // view.
                    if (!blnPrintView)
                    {
                        e.Item.Attributes["onclick"] = String.Format(onclickType,
                            dataValue);
                    }
                }
            }
            catch (Exception ex)
            {
                DisplayException(ex, "An error occurred while binding data to the grid", "An error occurred in RadRetentionResultsGrid_ItemDataBound()", false);
            }
        }

        /// <summary>
        /// changing the string to base64
        /// </summary>
        private string toBase64(string value)
        {
            try
            {
                // Encoding.Unicode is UTF-16 little-endian, two bytes per character, so n
                // characters become 2n bytes and about 4 * ceil(2n / 3) Base64 characters. A null
                // value throws, is traced, and yields null.
                byte[] databytes = new byte[value.Length];

                databytes = System.Text.Encoding.Unicode.GetBytes(value);

                return Convert.ToBase64String(databytes);
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured occured while toBase64(). [ASCX]: " + ex.Message, _cat);
                return null;
            }
        }

        #endregion events

        #region public methods

        public void AttachClientScript(String script)
        {
            try
            {
                // The script is wrapped in a script tag and added to the grid's Controls, so it
                // renders with the grid.
                LiteralControl literalControl = new LiteralControl(string.Format("<script type='text/javascript'>{0}</script>", script));
                RadRetentionResultsGrid.Controls.Add(literalControl);
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception was found in AttachClientScript() [ASCX]: " + ex.Message, _cat);
            }
        }

        /// <summary>
        /// Load initial set of retention data into the grid
        /// </summary>
        public void dataBindRetentionDataGrid()
        {
            // Loads page 0 using whatever filter and sort settings are in ViewState, which is how
            // the print view gets its rows after setForPrintingView.
            int total = 0;

            try
            {
                //load the first page of data
                RetentionData[] data = getAllRetentionData(out total, 0 /* current page */);

                // A null result, which getAllRetentionData returns on a filter, sort or unexpected
                // failure, is replaced by an empty array so the grid still binds.
                if (data == null)
                {
                    data = new RetentionData[0];
                }

                // With no rows the filter, sort and print menus are switched to their inactive
                // images.
                if (data.Length == 0)
                {
                    disableMenus();
                }

                RadRetentionResultsGrid.DataSource = data;
                // PageSize and VirtualItemCount let the pager show every page while only one page
                // of rows is bound; for example a total of 60 with 25 per page gives 3 pages.
                RadRetentionResultsGrid.PageSize = intNumberOfItemsPerPage;
                RadRetentionResultsGrid.VirtualItemCount = total;
                RadRetentionResultsGrid.DataBind();
            }
            catch (Exception lexception)
            {
                DisplayException(lexception, "An error occurred while loading and binding data", "An error occurred in dataBindDataLeakagePreventionDataGrid()", true);
            }
        }

        /// <summary>
        /// disables the filtering and sorting menu
        /// </summary>
        private void disableMenus()
        {
            // Swaps both animated menus for their static images; failures are only traced, since
            // this also runs inside the error handler.
            try
            {
                //sorting and filtering
                phAnimatedSortFilter.Visible = false;
                imgStaticSortFilter.Visible = true;

                //printing
                phAnimatedPrint.Visible = false;
                imgStaticPrint.Visible = true;
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while disableMenus()[ASCX]: " + ex.Message, _cat);
            }
        }

        /// <summary>
        /// Set up the control to the printing view
        /// </summary>
        /// <param name="filterChosen"></param>
        /// <param name="filterDateRange"></param>
        /// <param name="filterDatabase"></param>
        /// <param name="filterRule"></param>
        /// <param name="sortingChosen"></param>
        /// <param name="sortingOrder"></param>
        public void setForPrintingView(int filterChosen, int filterDateRange, string filterDatabase, string filterRule, DateTime filterDate, int sortingChosen, int sortingOrder)
        {
            // Call before dataBindRetentionDataGrid: the data fetch reads blnPrintView and the
            // ViewState keys set here. The keys match those written by the apply button, so the
            // print page reproduces the on-screen filter and sort.
            try
            {
                phFilterSortingMenu.Visible = false;
                phScripts.Visible = false;
                blnPrintView = true;

                // With paging off the grid renders every row bound, and getAllRetentionData in
                // print view asks the store for the full total instead of a single page.
                this.RadRetentionResultsGrid.AllowCustomPaging = false;
                this.RadRetentionResultsGrid.AllowPaging = false;

                ViewState["filterchosen"] = filterChosen;
                ViewState["filterdaterange"] = filterDateRange;
                ViewState["filterdatabase"] = filterDatabase;
                ViewState["filterdate"] = filterDate;
                ViewState["filterrule"] = filterRule;

                ViewState["sortingchosen"] = sortingChosen;
                ViewState["sortingorder"] = sortingOrder;
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occurred while setForPrintingView()[ASCX]: " + ex.Message, _cat);
            }
        }

        /// <summary>
        /// Get Clent Date formatted value
        /// </summary>
        public string GetDateValue(object s)
        {
            try
            {
                // Returns an empty string for anything that is not RetentionData, so an unexpected
                // data item shows a blank cell.
                RetentionData report = s as RetentionData;
                if (report == null) { return ""; }

                // "dd MMMM yyyy" writes the full month name in the current culture.
                return report.Date.ToString("dd MMMM yyyy");
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while GetDateValue() [ASCX]: " + ex.Message, _cat);
                return string.Empty;
            }
        }

        /// <summary>
        /// Get the archive store name attribute
        /// </summary>
        public string GetArchiveStoreValue(object s)
        {
            try
            {
                RetentionData report = s as RetentionData;
                if (report == null) { return ""; }

                // The store name is HTML-encoded because the returned text goes into markup.
                return HttpUtility.HtmlEncode(report.DbName);
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while GetArchiveStoreValue() [ASCX]: " + ex.Message, _cat);
                return string.Empty;
            }
        }

        /// <summary>
        /// Get the retention policy name attribute
        /// </summary>
        public string GetRetentionPolicyValue(object s)
        {
            try
            {
                RetentionData report = s as RetentionData;
                if (report == null) { return ""; }

                // The policy name is HTML-encoded for the same reason as the store name.
                return HttpUtility.HtmlEncode(report.RuleName);
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while GetRetentionPolicyValue() [ASCX]: " + ex.Message, _cat);
                return string.Empty;
            }
        }

        /// <summary>
        /// Get the number of deleted emails attribute
        /// </summary>
        public string GetDeletedEmailsValue(object s)
        {
            try
            {
                RetentionData report = s as RetentionData;
                if (report == null) { return ""; }

                // The count is a number, so it goes out without HTML encoding.
                return report.TotalMessages.ToString();
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while GetDeletedEmailsValue() [ASCX]: " + ex.Message, _cat);
                return string.Empty;
            }
        }

        #endregion public methods

        #region private methods

        /// <summary>
        /// load all the sort combo boxes with appropriate informartion
        /// </summary>
        private void LoadComboSortInformation()
        {
            try
            {
                // The column list and the first direction list are bound together, matching
                // comboSortBy's first entry, Date, with latest/oldest.
                comboSortBy.DataSource = orderItemsList;
                comboSortBy.DataBind();

                comboOrder.DataSource = oldLateOrderItemList;
                comboOrder.DataBind();


                #region handle db filter

                Dictionary<string, string> databases;
                Dictionary<string, string> ruleDetails;
                // One store call returns both the database list and the rule list for the filter
                // combos.
                getAllRules(out databases, out ruleDetails);

                // A null database list, which getAllRules returns after an error, is reported
                // instead of bound.
                if (databases == null)
                {
                    DisplayException(new Exception("Cannot get the list of databases"));
                }
                else
                {
                    DatabaseComboBind(databases);
                }

                if (databases == null)
                {
                    DisplayException(new Exception("Cannot get the list of retentionn policies"));
                }
                else
                {
                    // A null rule list reaching RulesComboBind is reported inside that method,
                    // which also disables the menus.
                    RulesComboBind(ruleDetails);
                }

                #endregion handle db filter
            }
            catch (Exception lexception)
            {
                DisplayException(lexception, "An error occured while loading the sorting combo boxes", "An error while LoadComboSortInformation() while loading array items", true);
            }
        }

        /// <summary>
        /// load all the filter combo boxes with appropriate informartion
        /// </summary>
        private void LoadComboFilterInformation()
        {
            try
            {
                // Each inner catch traces the cause and rethrows a short message; the outer catch
                // reports it and disables the menus.
                try
                {
                    comboFilterList.DataSource = filterItemList;
                    comboFilterList.DataBind();
                }
                catch (System.Exception ex2)
                {
                    System.Diagnostics.Trace.WriteLine("Warning: An exception occured while loading the filterItemList LoadComboFilterInformation() [ASCX]: " + ex2.Message, _cat);
                    throw new System.Exception("Exception while loading the filterItemList");
                }

                try
                {
                    comboFilterDateList.DataSource = filterDateItemList;
                    comboFilterDateList.DataBind();
                }
                catch (System.Exception ex2)
                {
                    System.Diagnostics.Trace.WriteLine("Warning: An exception occured while loading the filterDateItemList LoadComboFilterInformation() [ASCX]: " + ex2.Message, _cat);
                    throw new System.Exception("Exception while loading the filterDateItemList");
                }
            }
            catch (Exception lexception)
            {
                DisplayException(lexception, "An error occured while loading the filtering combo boxes", "An error while LoadComboFilterInformation() while loading the filtering data", true);
            }
        }

        /// <summary>
        /// add all databases to the database name combo box
        /// </summary>
        private int DatabaseComboBind(Dictionary<string, string> databases)
        {
            int count = 0;

            try
            {
                // Items are cleared first so a repeated call does not add duplicates. The list
                // starts with the All Databases entry, then one item per entry with the dictionary
                // value as text and the key as value.
                comboFilterDB.Items.Clear();
                if (databases != null)
                {
                    Telerik.WebControls.RadComboBoxItem itemN;

                    itemN = new Telerik.WebControls.RadComboBoxItem();
                    itemN.Text = ALLDATABASES;
                    itemN.Value = "";
                    comboFilterDB.Items.Add(itemN);

                    // Keys are later parsed with new Guid in getAllRetentionData, so a key that is
                    // not a Guid string makes that filter fail and be reported.
                    foreach (var database in databases)
                    {
                        itemN = new Telerik.WebControls.RadComboBoxItem();
                        itemN.Text = database.Value;
                        itemN.Value = database.Key;
                        comboFilterDB.Items.Add(itemN);

                        count++;
                    }
                    // Selects the All Databases entry, so the default database filter is blank.
                    comboFilterDB.SelectedIndex = 0;
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine("Warning: An exception occured databases returned null LoadComboFilterInformation() [ASCX]", _cat);
                    throw new System.Exception("List of databases returned null");
                }

                // The count excludes the All Databases item: two databases give three items and a
                // return of 2; -1 marks a failure.
                return count;
            }
            catch (Exception ex)
            {
                DisplayException(ex, "Database information could not be loaded for filtering", "An exception occured in DatabaseComboBind() while loading databases for combobox", true);

                return -1;
            }
        }

        /// <summary>
        /// add all retention policies to the rule name combo box
        /// </summary>
        private int RulesComboBind(Dictionary<string, string> ruleDetails)
        {
            int count = 0;

            try
            {
                // Mirrors DatabaseComboBind: clear, add the All Rules entry with a blank value,
                // then one item per rule with its name as text and its key as value.
                comboFilterRule.Items.Clear();
                if (ruleDetails != null)
                {
                    Telerik.WebControls.RadComboBoxItem itemN;

                    itemN = new Telerik.WebControls.RadComboBoxItem();
                    itemN.Text = ALLRULES;
                    itemN.Value = "";
                    comboFilterRule.Items.Add(itemN);

                    foreach (var rule in ruleDetails)
                    {
                        itemN = new Telerik.WebControls.RadComboBoxItem();
                        itemN.Text = rule.Value;
                        itemN.Value = rule.Key;
                        comboFilterRule.Items.Add(itemN);

                        count++;
                    }
                    // Selects All Rules, so the default rule filter is blank.
                    comboFilterRule.SelectedIndex = 0;
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine("Warning: An exception occured Rules returned null RulesComboBind() [ASCX]", _cat);
                    throw new System.Exception("List of rules returned null");
                }

                // Counts only the real rules, not the All Rules entry; -1 is returned after a
                // reported failure.
                return count;
            }
            catch (Exception ex)
            {
                DisplayException(ex, "Rules information could not be loaded for filtering", "An exception occured in RulesComboBind() while loading rules list for combobox", true);

                return -1;
            }
        }

        /// <summary>
        /// Querys the import filters (list of databases)
        /// </summary>
        private Dictionary<string, string> getAllDatabases()
        {
            try
            {
                // The store is queried inside an AdaCallContext scope that the using block
                // disposes when the call returns or throws.
                using (BradaTro.Ada.Security.AdaCallContext context = BradaTro.Ada.Security.AdaCallContext.Enter(true))
                {
                    BradaTro.Store.AuditDataRetrieval retrieval = BradaTro.Store.AuditDataRetrieval.CreateInstance();
                    return retrieval.GetImportFilters();
                }
            }
            catch (Exception ex)
            {
                DisplayException(ex, "Database information could not be loaded for filtering", "An exception occured in getAllDatabases() while loading database list for combobox", true);

                // Null after a reported failure, so callers must check for it.
                return null;
            }
        }

        /// <summary>
        /// Querys the databases and retention policies available for filtering
        /// </summary>
        private void getAllRules(out Dictionary<string, string> dbDetails, out Dictionary<string, string> ruleDetails)
        {
            try
            {
                using (BradaTro.Ada.Security.AdaCallContext context = BradaTro.Ada.Security.AdaCallContext.Enter(true))
                {
                    BradaTro.Store.AuditDataRetrieval retrieval = BradaTro.Store.AuditDataRetrieval.CreateInstance();
                    
                    // Both out parameters are filled by the store call.
                    retrieval.GetRetentionFilters(out dbDetails, out ruleDetails);
                }
            }
            catch (Exception ex)
            {
                // Both out values are set to null on failure, which the language requires before
                // returning and which LoadComboSortInformation checks.
                dbDetails = null;
                ruleDetails = null;
                DisplayException(ex, "Rules information could not be loaded for filtering", "An exception occured in getAllRules() while loading rules list for combobox", true);
            }
        }

        /// <summary>
        /// Get the retention data from the DB taking into account sorting/filtering
        /// </summary>
        private RetentionData[] getAllRetentionData(out int total, int pageNumber)
        {
            # region defaults

            // Defaults mean no filter: Guid.Empty for database and rule and null dates. Only one
            // filter applies per query, because filterchosen selects a single branch below.
            Guid dbGuid = Guid.Empty;

            Guid ruleGuid = Guid.Empty;

            DateTime? startDate = null;
            DateTime? endDate = null;

            int noOfRows = (int)intNumberOfItemsPerPage;

            int filterChosenIndex = -1;

            // Kept outside the try so the sorting error message can name the index that failed.
            int sortingChosenIndex = -1;

            // Without saved sort settings, such as on the first bind, the list is sorted by
            // DateDesc.
            SortColumn sortBy = SortColumn.DateDesc;

            # endregion defaults

            try
            {
                #region filtering

                if (ViewState["filterchosen"] != null)
                {
                    try
                    {
                        filterChosenIndex = int.Parse(ViewState["filterchosen"].ToString());

                        switch (filterChosenIndex)
                        {
                            case 0:
                                // Conditions follow filterDateItemList: ANY sets no range, IS
                                // EXACTLY sets start and end to the date, IS BEFORE runs from a
                                // fixed early date to the day before, IS AFTER runs from the next
                                // day to now. A date on the 10th gives a range ending on the 9th
                                // for IS BEFORE and starting on the 11th for IS AFTER.
                                if ((ViewState["filterdaterange"] != null) && (ViewState["filterdate"] != null))
                                {
                                    int filterDateRangeIndex = int.Parse(ViewState["filterdaterange"].ToString());
                                    DateTime filterDate = (DateTime)ViewState["filterdate"];

                                    switch (filterDateRangeIndex)
                                    {
                                        case 0:
                                            {
                                                startDate = null;
                                                endDate = null;
                                                break;
                                            }
                                        case 1:
                                            {
                                                startDate = filterDate;
                                                endDate = filterDate;
                                                break;
                                            }
                                        case 2:
                                            {
                                                startDate = new DateTime(1950, 1, 1);
                                                endDate = filterDate.AddDays(-1);
                                                break;
                                            }
                                        case 3:
                                            {
                                                startDate = filterDate.AddDays(+1);
                                                endDate = DateTime.Now;
                                                break;
                                            }
                                        default: break;
                                    }
                                }
                                break;
                            case 1:
                                if (ViewState["filterdatabase"] != null && ViewState["filterdatabase"].ToString() != String.Empty)
                                {
                                    // new Guid throws on a value that is not a Guid string; the
                                    // catch below reports it and returns null with a total of 0.
                                    dbGuid = new Guid(ViewState["filterdatabase"].ToString());
                                }
                                break;
                            case 2:
                                if (ViewState["filterrule"] != null && ViewState["filterrule"].ToString() != string.Empty)
                                {
                                    ruleGuid = new Guid(ViewState["filterrule"].ToString());
                                }
                                break;
                            default: break;
                        }
                    }
                    catch (System.Exception ex2)
                    {
                        // Any parse or cast failure in filtering stops the query: the caller gets
                        // null and a total of 0.
                        DisplayException(ex2, "An error occured during filtering", "An error while during filtering. Filter requested: " + filterChosenIndex + " is invalid getAllRetentionData()", true);
                        total = 0;
                        return null;
                    }
                }

                #endregion filtering

                #region sorting

                if (ViewState["sortingchosen"] != null)
                {
                    try
                    {
                        sortingChosenIndex = int.Parse(ViewState["sortingchosen"].ToString());
                        // sortingorder is parsed together with sortingchosen; both are written as
                        // a pair, and a missing value throws into the catch below.
                        int sortingOrderIndex = int.Parse(ViewState["sortingorder"].ToString());

                        switch (sortingChosenIndex)
                        {
                            // Order index 0 is always the first direction entry, which means
                            // descending for dates and counts but ascending for the two names:
                            // Date 0 gives DateDesc, Archive Store 0 gives DatabaseNameAsc,
                            // Deleted Emails 0 gives TotalMessagesDesc.
                            case 0:
                                // sortingOrderIndex 0 is the first order entry, "Latest on top".
                                if (sortingOrderIndex == 0)
                                {
                                    sortBy = SortColumn.DateDesc;
                                }
                                else
                                {
                                    sortBy = SortColumn.DateAsc;
                                }
                                break;
                            case 1:
                                if (sortingOrderIndex == 0)
                                {
                                    sortBy = SortColumn.DatabaseNameAsc;
                                }
                                else
                                {
                                    sortBy = SortColumn.DatabaseNameDesc;
                                }
                                break;
                            case 2:
                                if (sortingOrderIndex == 0)
                                {
                                    sortBy = SortColumn.RuleNameAsc;
                                }
                                else
                                {
                                    sortBy = SortColumn.RuleNameDesc;
                                }
                                break;
                            case 3:
                                if (sortingOrderIndex == 0)
                                {
                                    sortBy = SortColumn.TotalMessagesDesc;
                                }
                                else
                                {
                                    sortBy = SortColumn.TotalMessagesAsc;
                                }
                                break;
                            default: break;
                        }
                    }
                    catch (System.Exception ex2)
                    {
                        DisplayException(ex2, "An error occured during sorting", "An error while during sorting. sorting requested: " + sortingChosenIndex + " is invalid getAllRetentionData()", true);
                        total = 0;
                        return null;
                    }
                }

                #endregion sorting

                RetentionData[] data;
                try
                {
                    using (BradaTro.Ada.Security.AdaCallContext context = BradaTro.Ada.Security.AdaCallContext.Enter(true))
                    {
                        BradaTro.Store.AuditDataRetrieval retrieval = BradaTro.Store.AuditDataRetrieval.CreateInstance();
                        // Print view makes two calls: the first asks for 0 rows from row 1 only to
                        // learn the total, then the full total is fetched from row 1. If the total
                        // is 0, noOfRows stays at the page size.
                        if (blnPrintView)
                        {
                            data = retrieval.GetRetentionData(dbGuid, ruleGuid, startDate, endDate, sortBy, 1, 0, out total); // just to get the total

                            if (total != 0)
                            {
                                noOfRows = total;
                            }
                            pageNumber = 0;
                        }
                        else
                        {
                            noOfRows = (int)intNumberOfItemsPerPage;
                        }

                        // Start rows are one-based: page index 2 with 25 rows per page starts at
                        // row 51, and in print view pageNumber is forced to 0, so it starts at row
                        // 1.
                        data = retrieval.GetRetentionData(dbGuid, ruleGuid, startDate, endDate, sortBy, (pageNumber * intNumberOfItemsPerPage) + 1, noOfRows, out total);
                    }
                }
                catch (Exception ex)
                {
                    // return empty array
                    total = 0;
                    // A store failure yields an empty array rather than null, so the grid binds
                    // with no rows; the generic exception is reported without disabling the menus.
                    data = new RetentionData[0];
                    DisplayException(ex);
                }

                return data;
            }
            catch (System.Exception ex)
            {
                DisplayException(ex, "An error occured while loading Retention Data", "An error while getting all the access control data in method getAllRetentionData()", true);

                total = 0;
                // Any other unexpected failure returns null with a total of 0, after reporting it
                // and disabling the menus.
                return null;
            }
        }

        /// <summary>
        /// function to check and populate the grid with data depending on sort, filter conditions and page index
        /// pass no parameters if sort and filter are not intended, this funciton will use default settings and populate the grid.
        /// </summary>
        private void PopulateImportData(int pageIndex)
        {
            try
            {
                int total;

                // Binds the result directly and, unlike dataBindRetentionDataGrid, does not call
                // disableMenus on an empty result, so the menus stay active after a filter that
                // matches nothing.
                RadRetentionResultsGrid.DataSource = getAllRetentionData(out total, pageIndex);
                RadRetentionResultsGrid.PageSize = intNumberOfItemsPerPage;
                RadRetentionResultsGrid.VirtualItemCount = total;
                RadRetentionResultsGrid.DataBind();
            }
            catch (Exception lexception)
            {
                DisplayException(lexception, "An error occured while populating Retention Data", "An error while populating and binding the retention data in method PopulateImportData()", true);
            }
        }

        /// <summary>
        /// delegate handler for Exception events
        /// </summary>
        /// <param name="se">Exception</param>
        protected void DisplayException(Exception se)
        {
            try
            {
                // The event is raised only when a handler is subscribed; without one the message
                // is dropped. A handler that throws is traced, not rethrown.
                if (Exception != null)
                {
                    Exception(this, se);
                }
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: an error occured at DisplayException(Exception se) [ASCX]: " + ex.Message, _cat);
            }
        }

        /// <summary>
        /// delegate handler for Exception events
        /// </summary>
        /// <param name="se">Exception</param>
        protected void DisplayException(Exception se, string strMessageToBeDisplayed, string strTitle, bool disableMenu)
        {
            try
            {
                // The original exception is only traced with its title; listeners receive a new
                // Exception that carries just the user-facing message.
                System.Diagnostics.Trace.WriteLine("Error: " + strTitle + " [ASCX]: " + se.Message, _cat);

                DisplayException(new Exception(strMessageToBeDisplayed));
                // Menus are disabled only outside print view, where the menu placeholders are
                // hidden anyway.
                if (disableMenu && !blnPrintView)
                {
                    disableMenus();
                }
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: an error occured while displaying error message [ASCX]: " + ex.Message, _cat);
            }
        }

        #endregion private methods
    }
}
