/*
 * Lists audit records of configuration changes in a paged Telerik grid and lets the user filter
 * them by date, user or configuration section and sort them. The filter and sort choices are kept
 * in ViewState under shared keys, filled either by the Apply button or by setForPrintingView.
 * getAllConfigurationData reads those keys to build its filter arguments, its sort column and the
 * row window, then queries the audit store. PopulateImportData and dataBindRetentionDataGrid bind
 * the page that comes back, and setupQueryString turns the same keys into a client script that
 * opens either a print view or a warning page. Failures are traced and passed to the host through
 * the Exception event. blnPrintView is read in OnInit and Page_Load, so setForPrintingView changes
 * those steps only if it is called before them.
 */
using System;
using System.Data;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using Telerik.WebControls;

using System.Resources;
using Mar6resources;
using Store.Audit;
using BradaTro.Net;
using BradaTro.Web;

using System.IO.IsolatedStorage;

using System.Collections.Generic;

using Store.Management.Providers;
using Store.Core;
using Store.Management;
using Store.Management.Base;
using BradaTro.CS;
using BradaTro.VXML;
using Store.Core.Encoder;
using Search.Meta;

using System.Text;
using System.Runtime.CompilerServices;

using BradaTro.Ada.Transactions;
using BradaTro.Ada.Security;
using BradaTro.Ada.Elements;

namespace Mar5UI.UserControls
{
    public class audit_configurationmanagement_searchresults : 
        System.Web.UI.UserControl
    {
        #region Exception handling
        /// <summary>
        /// Trace category passed with every Trace.WriteLine in this control, so all of its messages
        /// can be filtered together.
        /// </summary>
        private const string _cat = "auditCM";
        private const string _subcat = "ASCX";
        public delegate void ExceptionHandler(object sender, Exception se);
        private ExceptionHandler h;
        /// <summary>
        /// Hosts subscribe here to receive user-facing error messages from DisplayException.
        /// Synchronized add and remove lock on the instance, so concurrent subscriptions cannot
        /// lose a handler from the multicast delegate in h.
        /// </summary>
        public event ExceptionHandler Exception
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { h += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { h -= value; }
        }

        /// <summary>
        /// The positions must match the sortChosen cases in getAllConfigurationData: 0 is date, 1
        /// is user and 2 is section.
        /// </summary>
        private string[] orderItemsList = { "Date / Time", "User", "Configuration Section" };
        /// <summary>
        /// Index 0, latest on top, maps to SortColumn.DateDesc, and index 1 maps to
        /// SortColumn.Date.
        /// </summary>
        private string[] oldLateOrderItemList = { "Latest on top", "Oldest on top" };
        /// <summary>
        /// Index 0, A on top, maps to the ascending UserName or Section column, and index 1 maps to
        /// the Desc variant.
        /// </summary>
        private string[] AZOrderItemList = { "A on top", "Z on top" };
        private string[] bigSmallOrderItemList = { "Biggest on top", "Smallest on top" };

        /// <summary>
        /// The positions must match comboFilterList_SelectedIndexChanged, the filterChosen switch
        /// and the checks in setupQueryString: 0 is date, 1 is user and 2 is section.
        /// </summary>
        private string[] filterItemList = { "Date / Time", "User", "Configuration Section" };

        /// <summary>
        /// The index becomes drange in getAllConfigurationData: 0 sets no date bounds, 1 covers one
        /// day, 2 ends at the date and 3 starts the day after it.
        /// </summary>
        private string[] filterDateItemList = { "ANY", "IS EXACTLY", "IS BEFORE", "IS AFTER" };

        /// <summary>
        /// Once setupQueryString has run this holds a complete JavaScript statement, either
        /// window.open or openPrintPreviewPopupWindow, and not a bare query string. It stays empty
        /// until that method runs.
        /// </summary>
        public string strQuerystring = "";

        private CSHelper _settings;

        /// <summary>
        /// -1 means the page size has not been read yet. intNumberOfItemsPerPage fills it lazily
        /// once per control instance.
        /// </summary>
        private int NumberOfItemsPerPage = -1;

        /// <summary>
        /// Set only by setForPrintingView. When true, Ajax registration, print-script building, row
        /// click handlers and menu disabling are skipped, and getAllConfigurationData fetches the
        /// whole result set instead of one page.
        /// </summary>
        private bool blnPrintView = false;

        /// <summary>
        /// Must be assigned through vm before Page_Load when not in print view, because Page_Load
        /// calls vm.AddAjaxControl. A null value throws there and the host sees only the generic
        /// load-error message.
        /// </summary>
        BradaTro.Web.ViewMaster _vm;

        /// <summary>
        /// Name of a client-side function. It is wired to both the grid and the Ajax panel only
        /// when it is non-null.
        /// </summary>
        private string requestStartFunction;

        private string requestEndFunction;
        #endregion
        #region Attributes

        /// <summary>
        /// Text of the first user-filter item. Its value is empty, which getAllConfigurationData
        /// reads as no user filter.
        /// </summary>
        private const string ALLUSERS = "All Users";
        private const string ALLCONFIGSECTIONS = "All Configuration Sections";

        #endregion

        #region Controls
        protected PlaceHolder phScripts;
        protected PlaceHolder phFilterSortingMenu;
        protected PlaceHolder phAnimatedSortFilter;
        protected System.Web.UI.WebControls.Image imgStaticSortFilter;
        protected PlaceHolder phAnimatedPrint;
        protected System.Web.UI.WebControls.Image imgStaticPrint;
        protected RadComboBox comboFilterList;
        protected RadComboBox comboFilterDateList;
        protected PlaceHolder plhDateCondition;
        protected RadDatePicker txtDate;
        protected HtmlGenericControl imgCalendar;
        protected RadComboBox comboFilterUser;
        protected RadComboBox comboFilterConfigSection;
        protected RadComboBox comboSortBy;
        protected RadComboBox comboOrder;
        protected System.Web.UI.WebControls.Button btnApplySortingFiltering;
        protected RadAjaxPanel RadAjaxPanelFiltering;
        protected RadGrid RadRetentionResultsGrid;
        #endregion

        #region Properties
        /// <summary>
        /// Host-supplied view master used to register this control's combos and button for Ajax
        /// updates.
        /// </summary>
        public BradaTro.Web.ViewMaster vm
        {
            set { _vm = value; }
            get { return _vm; }
        }

        public string RequestStartFunction
        {
            get { return requestStartFunction; }
            set { requestStartFunction = value; }
        }

        public string RequestEndFunction
        {
            get { return requestEndFunction; }
            set { requestEndFunction = value; }
        }

        /// <summary>
        /// Reads the profile property ResultsPP on first access. A missing property, a failing
        /// profile or a value that is not an int is swallowed, and any value still below zero
        /// becomes 25. A stored 0 or a positive number is kept as it is.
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
                            NumberOfItemsPerPage = (int)this.Context.Profile.GetPropertyValue("ResultsPP");
                    }
                    catch{}

                    if (NumberOfItemsPerPage < 0)
                        NumberOfItemsPerPage = 25;
                }
                return NumberOfItemsPerPage;
            }
            set { NumberOfItemsPerPage = value; }
        }
        #endregion

        #region Rendering
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
        }
        #endregion

        #region Page events
        /// <summary>
        /// Connects the client request callbacks and, outside print view, registers the controls
        /// with Ajax and rebuilds the print script. The inner catches trace the detail and rethrow.
        /// The outer catch reports only a generic message and leaves the menus enabled.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                #region Add AJAX and client side scripts
                try
                {
                    // The grid uses OnRequestStart and OnRequestEnd, while the Ajax panel uses
                    // OnRequestStart and OnResponseEnd, so one function name serves both controls.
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
                    System.Diagnostics.Trace.WriteLine("Warning: An exception from PageLoad, attaching scripts to master file [ASCX]: " + ex.Message, _cat);
                    throw ex;
                }
                #endregion

                if (!blnPrintView)
                {
                    #region Add controls to ajax
                    try
                    {
                        vm.AddAjaxControl(btnApplySortingFiltering);
                        vm.AddAjaxControl(comboFilterConfigSection);
                        vm.AddAjaxControl(comboFilterDateList);
                        vm.AddAjaxControl(comboFilterList);
                        vm.AddAjaxControl(comboFilterUser);
                        vm.AddAjaxControl(comboOrder);
                        vm.AddAjaxControl(comboSortBy);
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine("Warning: An exception from PageLoad, attaching controls to Ajax [ASCX]: " + ex.Message, _cat);
                        throw ex;
                    }
                    #endregion

                    #region Setup querystring for PopUp printpreview
                    try
                    {
                        // Rebuilt on every load so that strQuerystring reflects the current
                        // ViewState, because the field is not persisted between requests.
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
            catch (Exception se)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception from Page Load [ASCX]: " + se.Message, _cat);
                DisplayException(new Exception("An error occurred while loading the page"));
            }
        }

        /// <summary>
        /// On the first non-postback request outside print view, fills the combos, builds an
        /// initial print script and sets the date picker to today. On later postbacks the combos
        /// are not reloaded, so they depend on their own saved state.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            try
            {
                base.OnInit(e);

                _settings = new CSHelper(this.Context);

                if (!this.Page.IsPostBack && !blnPrintView)
                {
                    // load combo boxes
                    try
                    {
                        LoadComboSortInformation();
                        LoadComboFilterInformation();
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine("Warning: An exception occured while loading information to the combo boxes [ASCX]: " + ex.Message, _cat);
                        // The detail is already traced, so the outer catch reports a generic
                        // message and disables the menus.
                        throw new Exception("An error occured while loading information to the combo boxes");
                    }

                    // On a first load ViewState holds no filter keys, so this yields
                    // openPrintPreviewPopupWindow('auditing_printpreview_warning.aspx?prntPg=3&');
                    // with an empty parameter list.
                    setupQueryString();

                    txtDate.SelectedDate = DateTime.Today;
                }
            }
            catch (Exception se)
            {
                DisplayException(se, "An error occured while initailising the page", "An error occcured during page initialisation OnInit()", true); ;
            }
        }

        /// <summary>
        /// Shows the date-condition area that holds the date picker.
        /// </summary>
        protected void btnFilterdateimg_Click(object sender, ImageClickEventArgs e)
        {
            try
            {
                plhDateCondition.Visible = true;
            }
            catch (Exception se)
            {
                DisplayException(se, "An error occured while loading menu information", "An error occured while loading the filterDate btnFilterdateimg_Click()", false);
            }
        }

        /// <summary>
        /// Copies the current combo and picker selections into the ViewState keys that
        /// setupQueryString and getAllConfigurationData read. The copy has to happen before
        /// PopulateImportData, which takes its filters only from ViewState. setupQueryString runs
        /// last so the print script matches the data just shown.
        /// </summary>
        protected void btnApplySortingFiltering_Click(object sender, EventArgs e)
        {
            try
            {
                try
                {
                    ViewState["filterchosen"] = comboFilterList.SelectedIndex;
                    ViewState["filterdaterange"] = comboFilterDateList.SelectedIndex;
                    ViewState["filteruser"] = comboFilterUser.SelectedValue;
                    // The date is stored even when the filter is not a date filter, because
                    // setupQueryString builds its string only when this key is present.
                    ViewState["filterdate"] = txtDate.SelectedDate;
                    ViewState["filtersection"] = comboFilterConfigSection.SelectedValue;
                    ViewState["sortingchosen"] = comboSortBy.SelectedIndex;
                    ViewState["sortingorder"] = comboOrder.SelectedIndex;
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Warning: An exception occured while filling ViewState. Exception during btnApplySortingFiltering_Click(). [ASCX]: " + ex.Message, _cat);
                    throw ex;
                }

                // A new filter can shrink the result set, so paging starts again at the first
                // page.
                RadRetentionResultsGrid.MasterTableView.CurrentPageIndex = 0;
                PopulateImportData(0);
                setupQueryString();
            }
            catch (Exception se)
            {
                DisplayException(se, "An error occurred while while applying sorting/filtering", "Exception during btnApplySortingFiltering_Click()", true);
            }
        }

        /// <summary>
        /// Builds the print script in two stages. The first stage formats the ViewState filters as
        /// URL parameters, and the second wraps them in a client call. Any failure is traced and
        /// swaps the animated print icon for the static one, leaving strQuerystring as far as it
        /// got.
        /// </summary>
        private void setupQueryString()
        {
            // building querystring for the print preview page
            try
            {
                if (ViewState["filterdate"] != null)
                {
                    strQuerystring = "filterdateD={0}&filterdateM={1}&filterdateY={2}&filterchosen={3}&filterdaterange={4}&filteruser={5}&filtersection={6}&sortingchosen={7}&sortingorder={8}";
                    // User and section are URL-encoded because they come from data and may contain
                    // reserved characters. The day, month, year and combo indexes are plain
                    // numbers.
                    strQuerystring = String.Format(strQuerystring, ((DateTime)ViewState["filterdate"]).Day, ((DateTime)ViewState["filterdate"]).Month, ((DateTime)ViewState["filterdate"]).Year,
                                                                    ViewState["filterchosen"].ToString(), ViewState["filterdaterange"].ToString(), HttpUtility.UrlEncode(ViewState["filteruser"].ToString()),
                                                                    HttpUtility.UrlEncode(ViewState["filtersection"].ToString()), ViewState["sortingchosen"].ToString(), ViewState["sortingorder"].ToString());
                }
                else
                    System.Diagnostics.Trace.WriteLine("Info: Filter date was not found in the viewstate to generate the querystring. Invalid condition setupQueryString(). [ASCX]", _cat);


                // checking if its ok to open the popup window or display a warning that querystring will result in an empty table
                if (ViewState["filterchosen"] != null)
                {
                    // A direct print view opens only when the filter actually restricts the data:
                    // a date filter with a range index above 0, or a user or section filter with a
                    // non-empty value. For example, filterchosen 1 with an empty filteruser goes
                    // to the warning page, while filterchosen 0 with filterdaterange 2 opens
                    // auditing_configmanagement_printview.aspx with the parameters.
                    if ((((int)ViewState["filterchosen"] == 0 && (int)ViewState["filterdaterange"] > 0) ||
                        ((int)ViewState["filterchosen"] == 1 && ViewState["filteruser"].ToString() != String.Empty) ||
                        ((int)ViewState["filterchosen"] == 2 && ViewState["filtersection"].ToString() != String.Empty)))
                    {
                        strQuerystring = string.Format("window.open('{0}', '_blank', 'toolbar=no, menubar=yes, status=yes, scrollbars=yes, resizable=yes')", "auditing_configmanagement_printview.aspx?" + strQuerystring);
                    }
                    else
                    {
                        // The warning page receives prntPg=3 plus the same parameters, so it can
                        // still link on to the print view.
                        strQuerystring = String.Format("openPrintPreviewPopupWindow('auditing_printpreview_warning.aspx?prntPg=3&{0}');", strQuerystring);
                    }
                }
                else
                {
                    strQuerystring = String.Format("openPrintPreviewPopupWindow('auditing_printpreview_warning.aspx?prntPg=3&{0}');", strQuerystring);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: Exception while building the query string for the PrintPreview page. Invalid condition setupQueryString(). [ASCX]: " + ex.Message, _cat);
                phAnimatedPrint.Visible = false;
                imgStaticPrint.Visible = true;
            }
        }

        /// <summary>
        /// Only indexes 0 to 2 change the data source. Any other index rebinds comboOrder with the
        /// list it already had.
        /// </summary>
        protected void comboSortBy_SelectedIndexChanged(object o, RadComboBoxSelectedIndexChangedEventArgs e)
        {
            try
            {
                switch (comboSortBy.SelectedIndex)
                {
                    // The order list must line up with the sort column: date uses newest/oldest
                    // wording, and user and section use A/Z wording. Order index 0 maps to the
                    // descending date column or the ascending user and section columns in
                    // getAllConfigurationData.
                    case 0:
                        comboOrder.DataSource = oldLateOrderItemList;
                        break;
                    case 1:
                        comboOrder.DataSource = AZOrderItemList;
                        break;
                    case 2:
                        comboOrder.DataSource = AZOrderItemList;
                        break;
                }

                try
                {
                    comboOrder.DataBind();
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Warning: An exception occurred while loading sorting infomation. An error occured for comboSortBy_SelectedIndexChanged() while comboOrder.DataBind() [ASCX]: " + ex.Message, _cat);
                    // Replaced by a generic exception so that the outer catch passes a user-facing
                    // message to DisplayException without disabling the menus.
                    throw new Exception("An error occurred while while comboOrder.DataBind()");
                }
            }
            catch (Exception se)
            {
                DisplayException(se, "An error occurred while loading sorting infomation", "An error occured for comboSortBy_SelectedIndexChanged()", false);
            }
        }

        /// <summary>
        /// Shows only the editor for the chosen filter type. For the date filter, the date picker
        /// area appears only when a range other than ANY is selected, because ANY sets no date
        /// bounds.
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
                        if (comboFilterDateList.SelectedIndex == 0)
                            plhDateCondition.Visible = false;
                        else
                            plhDateCondition.Visible = true;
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
            catch (Exception se)
            {
                DisplayException(se, "An error occurred while loading filtering infomation", "An error occured while loading the filtering data comboFilterList_SelectedIndexChanged()", false);
            }
        }

        /// <summary>
        /// Hides the date picker for ANY, index 0, and shows it for every other range, matching the
        /// date branch of comboFilterList_SelectedIndexChanged.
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
                    plhDateCondition.Visible = true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while comboFilterDateList_SelectedIndexChanged(). [ASCX]: " + ex.Message, _cat);
            }
        }
        #endregion

        #region Control events
        /// <summary>
        /// The grid holds just one fetched page with VirtualItemCount set to the full total, so
        /// each page change queries the store for the new page. Failures are only traced and are
        /// not shown to the user.
        /// </summary>
        protected void RadBulkImportResultsGrid_PageIndexChanged(object source, GridPageChangedEventArgs e)
        {
            try
            {
                PopulateImportData(e.NewPageIndex);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while RadBulkImportResultsGrid_PageIndexChanged(). [ASCX]: " + ex.Message, _cat);
            }
        }

        /// <summary>
        /// Adds a page-jump box to the master table's pager. The text box ID txtPageInput and the
        /// command name PageCustom must stay in step with RadRetentionResultsGrid_ItemCommand,
        /// which looks them up. ItemCreated runs again whenever the pager is built, including on
        /// postback, so the controls exist again when their command event fires.
        /// </summary>
        protected void RadRetentionResultsGrid_ItemCreated(object sender, GridItemEventArgs e)
        {
            try
            {
                if (e.Item is GridPagerItem && e.Item.OwnerTableView == RadRetentionResultsGrid.MasterTableView)
                {
                    // Add custom pager
                    GridPagerItem pager = e.Item as GridPagerItem;

                    // Controls in a pager
                    pager.PagerContentCell.Controls.Add(new System.Web.UI.LiteralControl("<span style='width:10px; height:18px;'></span>\n"));
                    pager.PagerContentCell.Controls.Add(new System.Web.UI.LiteralControl("<span style='width:10px; height:18px;border-left:1px solid #aaaaaa;'></span>\n"));
                    Label lblText = new Label();
                    lblText.ID = "txtPageLabel";
                    lblText.Text = "View page";
                    pager.PagerContentCell.Controls.Add(lblText);
                    pager.PagerContentCell.Controls.Add(new System.Web.UI.LiteralControl("\n"));
                    TextBox edit = new TextBox();
                    edit.ID = "txtPageInput";
                    edit.CssClass = "editbox";
                    edit.Width = 30;
                    // The mouseout handlers keep the highlight while the element has focus by
                    // comparing the element with the page-level ElementInFocus variable, which the
                    // focus and blur handlers set.
                    edit.Attributes.Add("onfocus", "ElementInFocus=this; this.className='editbox editbox_focus'");
                    edit.Attributes.Add("onblur", "ElementInFocus=null; this.className='editbox'");
                    edit.Attributes.Add("onmouseover", "this.className='editbox editbox_focus'");
                    edit.Attributes.Add("onmouseout", "if (ElementInFocus != this) {this.className='editbox';}");
                    edit.Style.Add("text-align", "right");
                    pager.PagerContentCell.Controls.Add(edit);
                    pager.PagerContentCell.Controls.Add(new System.Web.UI.LiteralControl("\n"));
                    System.Web.UI.WebControls.Button btnGo = new System.Web.UI.WebControls.Button();
                    btnGo.ID = "butGotoPage";
                    btnGo.Text = "Go";
                    btnGo.CssClass = "button";
                    btnGo.Height = 20;
                    btnGo.Attributes.Add("onfocus", "ElementInFocus=this; this.className='button button_highlight'");
                    btnGo.Attributes.Add("onblur", "ElementInFocus=null; this.className='button'");
                    btnGo.Attributes.Add("onmouseover", "this.className='button button_highlight'");
                    btnGo.Attributes.Add("onmouseout", "if (ElementInFocus != this) {this.className='button';}");
                    // The click posts back and bubbles the PageCustom command to ItemCommand on
                    // the grid.
                    btnGo.UseSubmitBehavior = true;
                    btnGo.CommandName = "PageCustom";
                    pager.PagerContentCell.Controls.Add(btnGo);
                }
            }
            catch (Exception se)
            {
                DisplayException(se, "An error occurred while loading page information", "An error occured while creating custom pager in RadRetentionResultsGrid_ItemCreated()", false);
            }
        }

        /// <summary>
        /// Handles two commands: ExpandCollapse toggles a bold blue style on the row, and
        /// PageCustom jumps to the page typed into the pager box.
        /// </summary>
        protected void RadRetentionResultsGrid_ItemCommand(object sender, GridCommandEventArgs e)
        {
            try
            {
                // Turn expanded item bold
                if (e.CommandName == "ExpandCollapse")
                {
                    string expandedStyle = "font-weight:bold; color:#0000ff;";
                    string collapsedStyle = "";

                    // Expanded still holds the state from before the toggle, so a row that is
                    // collapsed now receives the expanded style.
                    if (!e.Item.Expanded)
                    {
                        e.Item.Attributes["style"] = expandedStyle;
                    }
                    else
                    {
                        e.Item.Attributes["style"] = collapsedStyle;
                    }
                }

                if (e.CommandName == "PageCustom")
                {
                    // Custom Page Number navigation
                    TextBox txtPage = e.Item.FindControl("txtPageInput") as TextBox;

                    // Try to parse
                    int pageNum;
                    // Typed page numbers are 1-based. For example, "3" with a PageCount of 5 sets
                    // index 2 and fetches that page, while "0", "9" or "abc" are ignored without
                    // any message.
                    if (txtPage != null && int.TryParse(txtPage.Text, out pageNum))
                    {
                        if (pageNum >= 1 &&
                            pageNum <= RadRetentionResultsGrid.MasterTableView.PageCount)
                        {
                            // Page number is within the valid range
                            // Set grid to new page number
                            RadRetentionResultsGrid.MasterTableView.CurrentPageIndex = pageNum - 1;
                            PopulateImportData(pageNum - 1);
                        }
                    }
                }
            }
            catch (Exception se)
            {
                DisplayException(se, "An error occurred while loading certain data in the grid", "An error occurred in RadRetentionResultsGrid_ItemCommand() command name: \"" + e.CommandName + "\"", false);
            }
        }

        /// <summary>
        /// Makes each row clickable so that it opens the detail view. Every field is Base64-encoded
        /// on its own, the key=value pairs are joined with '|', and the whole string is encoded
        /// again, which leaves a single opaque token after the '?'.
        /// </summary>
        protected void RadRetentionResultsGrid_ItemDataBound(object sender, GridItemEventArgs e)
        {
            try
            {
                if (e.Item.DataItem is Store.Audit.ConfigurationData)
                {
                    ConfigurationData configdata = e.Item.DataItem as ConfigurationData;
                    string strPath = null;
                    string query = null;
                    string baseurl = null;
                    string postback = null;
                    query = @"dateD={0}|dateM={1}|dateY={2}|dateH={3}|dateMN={4}|dateS={5}|user={6}|section={7}|configid={8}";
                    // A day of 7 becomes the string "7", whose UTF-16 bytes 0x37 0x00 encode as
                    // "NwA=". A null UserName makes toBase64 return null, which String.Format
                    // writes as an empty value after "user=".
                    query = string.Format(query, toBase64(configdata.Date.Day.ToString()), toBase64(configdata.Date.Month.ToString()), toBase64(configdata.Date.Year.ToString()),
                                            toBase64(configdata.Date.Hour.ToString()), toBase64(configdata.Date.Minute.ToString()), toBase64(configdata.Date.Second.ToString()),
                                            toBase64(configdata.UserName), toBase64(configdata.Section), toBase64(configdata.ConfigId.ToString()));

                    query = toBase64(query);

                    baseurl = "auditing_configmanagementview.aspx?";
                    strPath = baseurl + query;
                    postback = "openWindow('{0}')";
                    // In print view rows get no click handler, so the printed table contains no
                    // links.
                    if (!blnPrintView)
                        e.Item.Attributes["onclick"] = string.Format(postback, strPath);
                }
            }
            catch (Exception se)
            {
                DisplayException(se, "An error occurred while binding data to the grid", "An error occurred in RadRetentionResultsGrid_ItemDataBound()", false);
            }
        }

        /// <summary>
        /// Base64 of the UTF-16 little-endian bytes, so every character takes two bytes before
        /// encoding. A null input throws inside the try block, and the method returns null.
        /// </summary>
        private string toBase64(string value)
        {
            try
            {
                byte[] baValue = new byte[value.Length];
                baValue = System.Text.Encoding.Unicode.GetBytes(value);
                return Convert.ToBase64String(baValue);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while toBase64(). [ASCX]: " + ex.Message, _cat);
                return null;
            }
        }

        /// <summary>
        /// Wraps the given text in a script element and appends it to the grid's controls, so the
        /// script is emitted where the grid renders. The text is inserted exactly as given.
        /// Failures are only traced.
        /// </summary>
        public void AttachClientScript(string script)
        {
            try
            {
                System.Web.UI.LiteralControl jsscript = new System.Web.UI.LiteralControl(string.Format("<script type='text/javascript'>{0}</script>", script));
                RadRetentionResultsGrid.Controls.Add(jsscript);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occurred in AttachClientScript(). SCRIPT: \"" + script + "\" [ASCX]: " + ex.Message, _cat);
            }
        }

        /// <summary>
        /// Loads page 0 with whatever filters ViewState currently holds. An empty result disables
        /// the sort/filter and print menus because there is nothing to sort or print. It does not
        /// reset CurrentPageIndex.
        /// </summary>
        public void dataBindRetentionDataGrid()
        {
            try
            {
                int total = 0;
                Store.Audit.ConfigurationData[] data = getAllConfigurationData(out total, 0);

                // A null result is treated as empty, so the grid is still bound and the menus are
                // disabled.
                if (data == null)
                    data = new Store.Audit.ConfigurationData[0];

                if (data.Length == 0)
                {
                    disableMenus();
                }

                RadRetentionResultsGrid.DataSource = data;
                RadRetentionResultsGrid.PageSize = intNumberOfItemsPerPage;
                // VirtualItemCount is the store's total, so the pager shows every page even though
                // DataSource holds only one page.
                RadRetentionResultsGrid.VirtualItemCount = total;
                RadRetentionResultsGrid.DataBind();
            }
            catch (Exception se)
            {
                DisplayException(se, "An error occurred while loading and binding data", "An error occurred in dataBindBulkDataGrid()", true);
            }
        }
        #endregion

        #region Helper functions
        #region Disable menus
        /// <summary>
        /// Swaps the animated sort/filter and print icons for their static versions.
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
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occurred while disableMenus()[ASCX]: " + ex.Message, _cat);
            }
        }
        #endregion

        #region Set for printing

        /// <summary>
        /// Switches the control to a print layout: menus and scripts are hidden and paging is
        /// turned off, so the whole result set renders at once. It then seeds the same ViewState
        /// keys that the Apply button writes. The parameters match the indexes and values that
        /// setupQueryString writes into the print-view URL.
        /// </summary>
        public void setForPrintingView(int filterChosen, int filterDateRange, string filterSection, string filterUser, DateTime filterDate, int sortingChosen, int sortingOrder)
        {
            // make changes in order to use for printing
            try
            {
                phFilterSortingMenu.Visible = false;
                phScripts.Visible = false;
                blnPrintView = true;
                RadRetentionResultsGrid.AllowCustomPaging = false;
                RadRetentionResultsGrid.AllowPaging = false;

                ViewState["filterchosen"] = filterChosen;
                ViewState["filterdaterange"] = filterDateRange;
                ViewState["filteruser"] = filterUser;
                ViewState["filterdate"] = filterDate;
                ViewState["filtersection"] = filterSection;
                ViewState["sortingchosen"] = sortingChosen;
                ViewState["sortingorder"] = sortingOrder;
            }
            catch (Exception se)
            {
                DisplayException(se, "An error occured while setting for printing", "An error while setForPrintingView() while putting values to viewstate", false);
            }
        }
        #endregion // printview

        #region Data formatting for grid
        /// <summary>
        /// Formats as a two-digit day, the full month name, a four-digit year and 24-hour time with
        /// seconds. The month name follows the current culture. Any object that is not a
        /// ConfigurationData gives an empty string.
        /// </summary>
        public string GetDateTimeValue(object s)
        {
            try
            {
                ConfigurationData conf = s as ConfigurationData;
                if (conf == null)
                    return "";

                return conf.Date.ToString("dd MMMM yyyy HH:mm:ss");
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while GetDateTimeValue() [ASCX]: " + ex.Message, _cat);
                return String.Empty;
            }
        }

        /// <summary>
        /// HTML-encoded because the user name comes from stored audit data and is written into the
        /// grid markup.
        /// </summary>
        public string GetChangesMadeByUserValue(object s)
        {
            try
            {
                ConfigurationData conf = s as ConfigurationData;
                if (conf == null)
                    return "";

                return HttpUtility.HtmlEncode(conf.UserName);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while GetChangesMadeByUserValue() [ASCX]: " + ex.Message, _cat);
                return String.Empty;
            }
        }

        /// <summary>
        /// The section text passes through getFaceTextForConfigurationSection, which returns it
        /// unchanged, and is then HTML-encoded.
        /// </summary>
        public string GetConfigurationSectionValue(object s)
        {
            try
            {
                ConfigurationData conf = s as ConfigurationData;
                if (conf == null)
                    return "";

                return HttpUtility.HtmlEncode(getFaceTextForConfigurationSection(conf.Section));

            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while GetConfigurationSectionValue() [ASCX]: " + ex.Message, _cat);
                return String.Empty;
            }
        }
        #endregion

        #region Combo boxes sort and filter
        /// <summary>
        /// Fills the sort column and sort order combos, and also the user filter combo from the
        /// audit store. If getAllFilters fails, it reports its own error, a second "Cannot get all
        /// users" error follows here, and fillComboBox leaves the user combo empty.
        /// </summary>
        private void LoadComboSortInformation()
        {
            try
            {
                comboSortBy.DataSource = orderItemsList;
                comboSortBy.DataBind();

                comboOrder.DataSource = oldLateOrderItemList;
                comboOrder.DataBind();

                Dictionary<string, string> dicAllFilters;
                getAllFilters(out dicAllFilters);

                if (dicAllFilters == null)
                    DisplayException(new Exception("Cannot get all users"));

                fillComboBox(dicAllFilters, comboFilterUser, ALLUSERS);
            }
            catch (Exception se)
            {
                DisplayException(se, "An error occured while loading the sorting combo boxes", "An error while LoadComboSortInformation() while loading the sorting data", true);
            }
        }

        /// <summary>
        /// Fills the filter type and date range combos, then the section combo from the CSType enum
        /// names after a leading "All Configuration" item. That item's empty value means no section
        /// filter in both setupQueryString and getAllConfigurationData.
        /// </summary>
        private void LoadComboFilterInformation()
        {
            try
            {
                comboFilterList.DataSource = filterItemList;
                comboFilterList.DataBind();
                comboFilterDateList.DataSource = filterDateItemList;
                comboFilterDateList.DataBind();

                comboFilterConfigSection.Items.Add(new RadComboBoxItem("All Configuration", ""));

                RadComboBoxItem item;
                foreach (string configSec in Enum.GetNames(typeof(CSType)))
                {
                    item = new RadComboBoxItem();
                    item.Value = configSec.ToString();
                    item.Text = getFaceTextForConfigurationSection(configSec.ToString());
                    item.Selected = false;
                    comboFilterConfigSection.Items.Add(item);
                    item = null;
                }
                comboFilterConfigSection.Sort = RadComboBoxSort.Ascending;
            }
            catch (Exception se)
            {
                DisplayException(se, "An error occured while loading the filtering combo boxes", "An error while LoadComboFilterInformation() while loading the filtering data", true);
            }
        }

        /// <summary>
        /// Returns the value unchanged, so enum names are shown as they are.
        /// </summary>
        private string getFaceTextForConfigurationSection(string value)
        {
            return value;
        }

        /// <summary>
        /// Clears the combo and puts the default item, with an empty value, first, then one item
        /// per dictionary entry with the key as value and the value as text, and selects index 0.
        /// If listValues is null, the combo is left empty.
        /// </summary>
        private void fillComboBox(Dictionary<string, string> listValues, RadComboBox combobox, string defaultValue)
        {
            try
            {
                combobox.Items.Clear();

                if (listValues != null)
                {
                    RadComboBoxItem item = new RadComboBoxItem();
                    item.Text = defaultValue;
                    item.Value = "";
                    combobox.Items.Add(item);
                    foreach (KeyValuePair<string, string> pair in listValues)
                    {
                        item = new RadComboBoxItem();
                        item.Text = pair.Value;
                        item.Value = pair.Key;
                        combobox.Items.Add(item);
                    }
                    combobox.SelectedIndex = 0;
                }
                else
                    System.Diagnostics.Trace.WriteLine("Warning: List values = null in function fillComboBox() [ASCX]", _cat);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while fillComboBox() for \"" + defaultValue + "\" [ASCX]: " + ex.Message, _cat);
            }
        }
        #endregion
        #endregion

        #region Query Database
        /// <summary>
        /// Gets the user list for the filter combo inside an AdaCallContext that the using block
        /// disposes. The keys become combo values that getAllConfigurationData later parses with
        /// new Guid, so a key that is not in GUID form fails there. On failure the error is
        /// reported with the menus disabled, and userDetails is null.
        /// </summary>
        private void getAllFilters(out Dictionary<string, string> userDetails)
        {
            try
            {
                using (AdaCallContext _adaCallContext = AdaCallContext.Enter(true))
                {
                    BradaTro.Store.AuditDataRetrieval _auditDataRetrieval = BradaTro.Store.AuditDataRetrieval.CreateInstance();
                    _auditDataRetrieval.GetConfigFilters(out userDetails);
                }
            }
            catch (Exception se)
            {
                DisplayException(se, "An error occured while collecting filtering information", "An exception was thrown in getAllFilters()", true);
                userDetails = null;
            }
        }

        /// <summary>
        /// Turns the ViewState filter and sort choices into store arguments and fetches one window
        /// of rows. With no filter chosen, the user stays Guid.Empty, the section stays null and
        /// the date bounds stay null. With no sort chosen, SortColumn.Date is used, even though the
        /// default order item 0 on the date column gives DateDesc. Any failure is reported without
        /// disabling the menus and returns an empty array with total 0.
        /// </summary>
        private ConfigurationData[] getAllConfigurationData(out int total, int pageNumber)
        {
            ConfigurationData[] data;
            Guid filterUser = new Guid();
            string filterSection = null;
            DateTime? filterDateStart = null;
            DateTime? filterDateEnd = null;
            int intNumberOfItems = intNumberOfItemsPerPage;
            SortColumn sortby = SortColumn.Date;

            try
            {
                #region Filtering case
                if (ViewState["filterchosen"] != null)
                {
                    try
                    {
                        int filterChosen = int.Parse(ViewState["filterchosen"].ToString());

                        switch (filterChosen)
                        {
                            // datetime
                            case 0:
                                // Both the range and the date must be present, otherwise no date
                                // bounds are set. Given a chosen date D: range 1 uses D to D plus
                                // one day, range 2 uses a fixed early start up to D, and range 3
                                // uses the day after D up to DateTime.Now.
                                if (ViewState["filterdaterange"] != null && ViewState["filterdate"] != null)
                                {
                                    int drange = int.Parse(ViewState["filterdaterange"].ToString());
                                    DateTime filterDate = (DateTime)ViewState["filterdate"];
                                    switch (drange)
                                    {
                                        case 0: // anytime
                                            filterDateStart = null;
                                            filterDateEnd = null;
                                            break;

                                        case 1: // exactly on the date
                                            filterDateStart = filterDate;
                                            filterDateEnd = filterDate.AddDays(1);
                                            break;

                                        case 2: // on or before the date
                                            filterDateStart = new DateTime(1950, 1, 1);
                                            filterDateEnd = filterDate;
                                            break;

                                        case 3: // after the date
                                            filterDateStart = filterDate.AddDays(1);
                                            filterDateEnd = DateTime.Now;
                                            break;
                                    }
                                }
                                break;

                            case 1:
                                // An empty value is the "All Users" item and keeps Guid.Empty. Any
                                // other value must parse as a GUID, or the filter step fails.
                                if (ViewState["filteruser"] != null && ViewState["filteruser"].ToString() != string.Empty)
                                filterUser = new Guid(ViewState["filteruser"].ToString());
                                break;

                            case 2:
                                if (ViewState["filtersection"] != null)
                                    filterSection = ViewState["filtersection"].ToString();
                                // A section of only whitespace, such as the empty value of the
                                // "All Configuration" item, counts as no section filter.
                                if (filterSection != null && filterSection.Trim() == "")
                                    filterSection = null;
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine("Warning: An exception occurred while managing filtering in getAllConfigurationData() [ASCX]: " + ex.Message, _cat);
                        throw new Exception("Failed during filtering case statement");
                    }
                }
                #endregion

                #region Sorting case
                if (ViewState["sortingchosen"] != null)
                {
                    try
                    {
                        int sortChosen = int.Parse(ViewState["sortingchosen"].ToString());
                        // sortingorder must be present whenever sortingchosen is. A missing key
                        // throws here and becomes the "Failed during sorting case statement"
                        // error.
                        int sortOrder = int.Parse(ViewState["sortingorder"].ToString());

                        switch (sortChosen)
                        {
                            case 0:
                                if (sortOrder == 0)
                                    sortby = SortColumn.DateDesc;
                                else
                                    sortby = SortColumn.Date;
                                break;

                            case 1:
                                if (sortOrder == 0)
                                    sortby = SortColumn.UserName;
                                else
                                    sortby = SortColumn.UserNameDesc;
                                break;

                            case 2:
                                if (sortOrder == 0)
                                    sortby = SortColumn.Section;
                                else
                                    sortby = SortColumn.SectionDesc;
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine("Warning: An exception occurred while managing sorting in getAllConfigurationData() [ASCX]: " + ex.Message, _cat);
                        throw new Exception("Failed during sorting case statement");
                    }
                }
                #endregion

                #region get date from db
                try
                {
                    using (AdaCallContext _adaCallContext = AdaCallContext.Enter(true))
                    {
                        BradaTro.Store.AuditDataRetrieval _auditDataRetrieval = BradaTro.Store.AuditDataRetrieval.CreateInstance();

                        // In print view, a first call with a count of 0 only learns the total row
                        // count. The window is then widened to that total from row 1. If the total
                        // is 0, the count stays at the per-page size.
                        if (blnPrintView)
                        {
                            data = _auditDataRetrieval.GetConfigData(filterUser, filterSection, filterDateStart, filterDateEnd, sortby, 1, 0, out total);
                            if (total != 0) intNumberOfItems = total;
                            pageNumber = 0;
                        }
                        else
                            intNumberOfItems = intNumberOfItemsPerPage;

                        // The start row is 1-based: pageNumber times the page size plus 1. With 25
                        // per page, page index 2 asks for 25 rows starting at row 51. In print
                        // view pageNumber is 0, so 130 matching rows are fetched as rows 1 to 130.
                        data = _auditDataRetrieval.GetConfigData(filterUser, filterSection, filterDateStart, filterDateEnd, sortby, pageNumber * intNumberOfItemsPerPage + 1, intNumberOfItems, out total);
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Warning: An exception while assigning sorting filtering in getAllConfigurationData() [ASCX]: " + ex.Message, _cat);
                    throw new Exception("Failed while while assigning sorting filtering");
                }
                #endregion
            }
            catch (Exception se)
            {
                data = new ConfigurationData[0];
                total = 0;
                DisplayException(se, "An error occured while collecting data", "An error occurred getAllConfigurationData()", false);
            }
            return data;
        }
        #endregion

        #region Populate Data
        /// <summary>
        /// Binds one page like dataBindRetentionDataGrid but skips that method's null and
        /// empty-result handling, so the menus stay enabled when no rows match.
        /// </summary>
        private void PopulateImportData(int pageIndex)
        {
            try
            {
                int total = 0;
                RadRetentionResultsGrid.DataSource = getAllConfigurationData(out total, pageIndex);
                RadRetentionResultsGrid.PageSize = intNumberOfItemsPerPage;
                RadRetentionResultsGrid.VirtualItemCount = total;
                RadRetentionResultsGrid.DataBind();
            }
            catch (Exception se)
            {
                DisplayException(se, "An error occurred while populating data", "An error occurred while PopulateImportData()", false);
            }
        }
        #endregion

        #region Other handling
        /// <summary>
        /// Raises the Exception event when there are subscribers. With no subscriber the error is
        /// dropped. A handler that throws is traced and replaced by a generic exception.
        /// </summary>
        protected void DisplayException(Exception se)
        {
            try
            {
                if (h != null)
                    h(this, se);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: An exception occured in DisplayException() [ASCX]: " + ex.Message, _cat);
                throw new Exception("An error occured in DisplayException()");
            }
        }

        /// <summary>
        /// Traces the title with the original message but sends subscribers only the user-facing
        /// text, not the original exception. Outside print view it can also disable the menus.
        /// Exceptions raised here, including one from the simple overload, are traced and
        /// swallowed, so callers do not see them.
        /// </summary>
        protected void DisplayException(Exception se, string strMessageToBeDisplayed, string strTitle, bool disableMenu)
        {
            try
            {
                System.Diagnostics.Trace.WriteLine("Error: " + strTitle + " [ASCX]: " + se.Message, _cat);
                DisplayException(new Exception(strMessageToBeDisplayed));

                if (disableMenu && !blnPrintView)
                    disableMenus();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: An exception occured occured while displaying error message [ASCX]: " + ex.Message, _cat);
            }
        }
        #endregion
    }
}
