/*
 * Shows configuration-change audit records in a Telerik RadGrid one page at a time, lets the user
 * filter them by date, user or configuration section and sort them by date, user or section, and
 * builds the client script that opens a print view or a print warning popup. Filter and sort
 * choices live in ViewState under seven fixed keys, which the apply button or setForPrintingView
 * writes and which getAllConfigurationData and setupQueryString read. OnInit fills the combo boxes
 * on the first non-print request. Page_Load hooks client request handlers and AJAX, and grid
 * events fetch pages again through PopulateImportData. Failures are traced, and many are raised
 * through the Exception event as localized messages, often with the menus switched to static
 * images. In print view paging is off and all matching rows are fetched at once.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Resources;
using System.Globalization;
using System.Runtime.Remoting.Lifetime;

using BradaTro.CS;
using BradaTro.Ada.Security;
using BradaTro.Store;
using BradaTro.UMPolling.Remote;
using Store.Audit;
using Telerik.WebControls;
using LANDETRO.Common.Web.Localization;
using LANDETRO.Common;
using System.Linq;

using AdaCallContext = BradaTro.Ada.Security.AdaCallContext;
using Exception = System.Exception;

namespace BradaTro.Web.UserControls {
  /// <summary>
  /// This class provides methods which receive, process and send
  /// data printing configuration history. 
  /// </summary>
  public class audit_configurationmanagement_searchresults : System.Web.UI.UserControl {

    /// <summary>
    /// Trace category passed with the control's Trace.WriteLine calls; _subcat is appended in
    /// brackets to each message.
    /// </summary>
    private const string _cat = "auditCM";
    private const string _subcat = "ASCX";
    public delegate void ExceptionHandler(Object sender, Exception se);
    /// <summary>
    /// Raised by the one-argument DisplayException with an exception whose message is already
    /// localized for display; with no subscriber, errors reach only the trace output.
    /// </summary>
    public event ExceptionHandler Exception;

    #region Local variables

    /// <summary>
    /// Text of the leading "all users" entry of the user filter combo, read from resources in
    /// Page_Load.
    /// </summary>
    private string allUsers = string.Empty;
    private string allConfigSections = string.Empty;

    /// <summary>
    /// Resource keys for the sort-by combo; position matters, since indexes 0, 1 and 2 are the
    /// date, user and section cases in getAllConfigurationData and
    /// comboSortBy_SelectedIndexChanged.
    /// </summary>
    private string[] orderItemsList = new string[] {
            "/common_auditing.FilterSortEnum.DateTime",
            "/common_auditing.FilterSortEnum.User",
            "/common_auditing.FilterSortEnum.ConfigSection"};

    /// <summary>
    /// Direction list shown when sorting by date; index 0 (latest on top) maps to
    /// SortColumn.DateDesc and index 1 to DateAsc.
    /// </summary>
    private string[] oldLateOrderItemList = new string[] {
            "/common_auditing.FilterSortEnum.LatestOnTop",
            "/common_auditing.FilterSortEnum.OldestOnTop"};

    /// <summary>
    /// Direction list for user and section sorting; index 0 (A on top) maps to the ascending
    /// SortColumn and index 1 to the descending one.
    /// </summary>
    private string[] AZOrderItemList = new string[] {
            "/searchresults_ascx.comboOrder.AOnTop",
            "/searchresults_ascx.comboOrder.ZOnTop"};

    private string[] bigSmallOrderItemList = new string[] {
            "/common_auditing.FilterSortEnum.BiggestOnTop",
            "/common_auditing.FilterSortEnum.SmallestOnTop"};

    /// <summary>
    /// Filter-by choices; index 0 is date, 1 user, 2 section, matching the filterchosen switch in
    /// getAllConfigurationData and the visibility switch in comboFilterList_SelectedIndexChanged.
    /// </summary>
    private string[] filterItemList = new string[] {
            "/common_auditing.FilterSortEnum.DateTime",
            "/common_auditing.FilterSortEnum.User",
            "/common_auditing.FilterSortEnum.ConfigSection"
    };

    /// <summary>
    /// Date conditions in the order stored as filterdaterange: 0 any, 1 exactly, 2 before, 3 after;
    /// index 0 also hides the date picker and makes setupQueryString choose the warning popup.
    /// </summary>
    private string[] filterDateItemList = new string[] {
            "/common_auditing.FilterSortEnum.Date_ANY",
            "/common_auditing.FilterSortEnum.Date_ISEXACTLY",
            "/common_auditing.FilterSortEnum.Date_ISBEFORE",
            "/common_auditing.FilterSortEnum.Date_ISAFTER"};


    #endregion

    #region Controls

    protected PlaceHolder phScripts;
    protected PlaceHolder phFilterSortingMenu;
    protected PlaceHolder phAnimatedSortFilter;
    protected Image imgStaticSortFilter;
    protected PlaceHolder phAnimatedPrint;
    protected Image imgStaticPrint;
    protected Label lblFilterBy;
    protected RadComboBox comboFilterList;
    protected RadComboBox comboFilterDateList;
    protected PlaceHolder plhDateCondition;
    protected RadDatePicker txtDate;
    protected HtmlGenericControl imgCalendar;
    protected RadComboBox comboFilterUser;
    protected RadComboBox comboFilterConfigSection;
    protected Label lblSortBy;
    protected RadComboBox comboSortBy;
    protected RadComboBox comboOrder;
    protected Button btnApplySortingFiltering;
    protected RadAjaxPanel RadAjaxPanelFiltering;
    protected RadGrid RadRetentionResultsGrid;
    protected StringsProvider StringsProvider1;

    #endregion

    /// <summary>
    /// Created in OnInit from the request context.
    /// </summary>
    CSHelper _settings;
    /// <summary>
    /// Set only by setForPrintingView; when true, OnInit skips combo loading, Page_Load skips AJAX
    /// and script setup, rows get no click handler, and getAllConfigurationData fetches all
    /// matching rows as one page.
    /// </summary>
    private bool blnPrintView = false;

    /// <summary>
    /// Client script built by setupQueryString that opens either the print view or the print
    /// warning popup; empty until that method runs.
    /// </summary>
    public string strQuerystring = "";

    // The NumberOfItemsPerPage variable informs how many items the system will show per page 
    // within a certain grid control.

    // intNumberOfItemsPerPage is a property that returns the number of items from the public
    // variable NumberOfItemsPerPage; if it's the first time this method is accessed, it
    // will try to get the value from the current context via the UserProfile and if this fails
    // it will use the default value of 25

    private int NumberOfItemsPerPage = -1;

    /// <summary>
    /// Only a negative field value triggers the lookup, so a stored 0 from the profile is kept as
    /// is, while a missing value or one that fails the int cast leaves -1 and falls back to 25. The
    /// result is cached in the field, so the profile is read at most once per control instance.
    /// </summary>
    private int intNumberOfItemsPerPage {
      get {
        if (NumberOfItemsPerPage < 0) {
          try {
            if (Context.Profile.GetPropertyValue("ResultsPP") != null)
              NumberOfItemsPerPage = (int)Context.Profile.GetPropertyValue("ResultsPP");
          } catch { }

          // If the previous method failed, we use the default value
          if (NumberOfItemsPerPage < 0)
            NumberOfItemsPerPage = 25;
        }
        return NumberOfItemsPerPage;
      }
      // Setting a negative value makes the next read consult the profile again.
      set { NumberOfItemsPerPage = value; }
    }


    #region Add consturionally controls to the page

    private ViewMaster _vm;
    /// <summary>
    /// Must be assigned by the hosting page before Page_Load when not in print view; Page_Load
    /// registers the filter and sort controls with it for AJAX updates, and a null value ends in
    /// the generic page-load error.
    /// </summary>
    public ViewMaster vm {
      get { return _vm; }
      set { _vm = value; }
    }
    #endregion

    private string requestStartFunction;

    /// <summary>
    /// Name of a client-side JavaScript handler; when set before Page_Load it is hooked to the
    /// grid's and the AJAX panel's request-start events.
    /// </summary>
    public string RequestStartFunction {
      get { return requestStartFunction; }
      set { requestStartFunction = value; }
    }

    private string requestEndFunction;

    /// <summary>
    /// Client handler hooked to the grid's request-end and the panel's response-end events; left
    /// unattached when null.
    /// </summary>
    public string RequestEndFunction {
      get { return requestEndFunction; }
      set { requestEndFunction = value; }
    }

    protected string GetSortFilterTitle() {
      return this.StringsProvider1.GetString("/common_auditing.SortFilter.Title");
    }

    protected string GetPrintPreviewTitle() {
      return this.StringsProvider1.GetString("/common_auditing.PrintPreview.Title");
    }

    protected override void OnPreRender(EventArgs e) {
      base.OnPreRender(e);
    }

    /// <summary>
    /// Runs on each request after OnInit. Each inner block traces its own step and rethrows, so the
    /// outer catch reports a single localized page-load error through the Exception event.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e) {

      try {
        allUsers = StringsProvider1.GetString("/common_auditing..AllUsers");
        allConfigSections = StringsProvider1.GetString("/common_auditing..AllConfigurationSections");
        btnApplySortingFiltering.Text = ResourceHelper.GetApplySortingFiltering;
        // Set FastNavigation texts
        ResourceHelper.Common.SetRADCalendarFastNavigationText(txtDate.Calendar);
        //Set the Tool Tip Texts
        try {
          imgStaticSortFilter.ToolTip = GetSortFilterTitle();
          imgStaticPrint.ToolTip = GetPrintPreviewTitle();
          // If there is a javascript start function subscribed attach it to the grids and display the prompt panel
          if (requestStartFunction != null) {
            RadRetentionResultsGrid.ClientSettings.ClientEvents.OnRequestStart = requestStartFunction;
            RadAjaxPanelFiltering.ClientEvents.OnRequestStart = requestStartFunction;
          }
          // If there is a javascript end function subscribed then attach it to the grids and wait for
          // the end of the request in order to hide the prompt panel.
          if (requestEndFunction != null) {
            RadRetentionResultsGrid.ClientSettings.ClientEvents.OnRequestEnd = requestEndFunction;
            RadAjaxPanelFiltering.ClientEvents.OnResponseEnd = requestEndFunction;
          }

        } catch (Exception exc) {
          System.Diagnostics.Trace.WriteLine("Warning: An exception from PageLoad, attaching scripts to master file [" + _subcat + "]: " + exc.Message, _cat);
          throw exc; //jump to the outer catch.
        }
        // set visibility for the sort and filter menu and alt
        if (!blnPrintView) {
          //Set Ajax calls
          try {
            // AJAX registration and script setup are skipped in print view, whose filter menu is
            // hidden.
            vm.AddAjaxControl(btnApplySortingFiltering);
            vm.AddAjaxControl(comboFilterConfigSection);
            vm.AddAjaxControl(comboFilterDateList);
            vm.AddAjaxControl(comboFilterList);
            vm.AddAjaxControl(comboFilterUser);
            vm.AddAjaxControl(comboOrder);
            vm.AddAjaxControl(comboSortBy);

          } catch (Exception exc) {
            System.Diagnostics.Trace.WriteLine("Warning: An exception from PageLoad, attaching controls to Ajax [" + _subcat + "]: " + exc.Message, _cat);
            throw exc;
          }

          try {
            // Rebuilt on each postback so strQuerystring reflects the filter values held in
            // ViewState.
            setupQueryString();
          } catch (Exception exc) {
            System.Diagnostics.Trace.WriteLine("Warning: An exception occured, while creating querystring in PageLoad() [" + _subcat + "]: " + exc.Message, _cat);
            throw exc;
          }
          System.Diagnostics.Trace.WriteLine("Info: Pageload, Data loaded to printview [" + _subcat + "]", _cat);
        }
      } catch (Exception exc) { //jump point for the inner catch
        System.Diagnostics.Trace.WriteLine("Warning: An exception from Page Load [" + _subcat + "]: " + exc.Message, _cat);
        DisplayException(new Exception(StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingPage")));
      }
    }


    protected override void OnInit(EventArgs e) {
      try {
        // StringsProvider1 is initialized first because every later step reads localized strings
        // from it. Combo contents and the default date are loaded only on the first non-print
        // request; a failure there is rethrown with a localized message and reported by the outer
        // catch, which also disables the menus.
        StringsProvider1.BeginInit();

        StringsProvider1.EndInit();
        RadRetentionResultsGrid.MasterTableView.PagerStyle.PagerTextFormat = StringsProvider1.GetString("/searchresults_ascx.RadSearchGrid.PagerFormat");
        // Page Initialization Code
        base.OnInit(e);
        _settings = new CSHelper(Context);

        //Init
        if (!Page.IsPostBack && !blnPrintView) {
          try {
            //setup sorting & filtering combobocx information
            LoadComboSortInformation();
            LoadComboFilterInformation();
          } catch (Exception exc) {
            System.Diagnostics.Trace.WriteLine("Warning: An exception occured while loading information to the combo boxes [" + _subcat + "]: " + exc.Message, _cat);
            throw new Exception(StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingInfoToComboBoxes"));
          }
          setupQueryString();
          // Today at midnight, so the "is exactly" range starts at the beginning of the chosen
          // day.
          txtDate.SelectedDate = DateTime.Today;
        }

      } catch (Exception init_ex) {
        DisplayException(init_ex, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileInitialisingPage"), "An error occcured during page initialisation OnInit()", true);
      }
    }

    /// <summary>
    /// Handles the Click event of the btnFilterdateimg control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="System.Web.UI.ImageClickEventArgs"/> instance containing the event data.</param>
    protected void btnFilterdateimg_Click(object sender, ImageClickEventArgs e) {
      try {
        // Shows the date picker panel; the date list handlers hide it again when the condition is
        // "any".
        plhDateCondition.Visible = true;
      } catch (Exception exception) {
        this.DisplayException(exception, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingMenuInfo"), "An error occured while loading the filterDate btnFilterdateimg_Click()", false);
      }
    }

    /// <summary>
    /// Copies the current combo selections into ViewState, the only source of filter and sort
    /// values for getAllConfigurationData, so changing a combo has no effect on the grid until this
    /// button is pressed. It then returns to the first page, reloads the rows and rebuilds the
    /// print script from the new values.
    /// </summary>
    protected void btnApplySortingFiltering_Click(object sender, EventArgs e) {
      try {
        //populate viewstate object
        try {
          ViewState["filterchosen"] = comboFilterList.SelectedIndex;
          ViewState["filterdaterange"] = comboFilterDateList.SelectedIndex;
          ViewState["filteruser"] = comboFilterUser.SelectedValue;
          ViewState["filterdate"] = txtDate.SelectedDate;
          ViewState["filtersection"] = comboFilterConfigSection.SelectedValue;
          ViewState["sortingchosen"] = comboSortBy.SelectedIndex;
          ViewState["sortingorder"] = comboOrder.SelectedIndex;
        } catch (Exception exc) {
          System.Diagnostics.Trace.WriteLine("Warning: An exception occured while filling ViewState. Exception during btnApplySortingFiltering_Click(). [" + _subcat + "]: " + exc.Message, _cat);
          throw exc;
        }
        //get data and bind data grid
        RadRetentionResultsGrid.MasterTableView.CurrentPageIndex = 0;
        PopulateImportData(0);
        //generate new querystring
        setupQueryString();
      } catch (Exception exc) { //jump point for the inner catch
        DisplayException(exc, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileApplyingSortFilter"), "Exception during btnApplySortingFiltering_Click()", true);
      }
    }

    /// <summary>
    /// Builds strQuerystring in two stages: first the URL parameters taken from ViewState, then the
    /// script that wraps them.
    /// </summary>
    private void setupQueryString() {
      try {
        //set up query string
        strQuerystring = "";
        // The parameters are formatted only when the date is present; the apply button and
        // setForPrintingView write all seven keys together. On the first request nothing is
        // stored, so the parameter part stays empty.
        if (ViewState["filterdate"] != null) {
          strQuerystring = "filterdateD={0}&filterdateM={1}&filterdateY={2}&filterchosen={3}&filterdaterange={4}&filteruser={5}&filtersection={6}&sortingchosen={7}&sortingorder={8}";
          // User and section values are URL-encoded because they can hold characters such as & or
          // spaces; the date is split into day, month and year so no culture-specific date format
          // enters the URL.
          strQuerystring = string.Format(strQuerystring, ((DateTime)ViewState["filterdate"]).Day, ((DateTime)ViewState["filterdate"]).Month, ((DateTime)ViewState["filterdate"]).Year,
              ViewState["filterchosen"].ToString(), ViewState["filterdaterange"].ToString(), HttpUtility.UrlEncode(ViewState["filteruser"].ToString()), HttpUtility.UrlEncode(ViewState["filtersection"].ToString()), ViewState["sortingchosen"].ToString(), ViewState["sortingorder"].ToString());
        } else System.Diagnostics.Trace.WriteLine("Info: Filter date was not found in the viewstate to generate the querystring. Invalid condition setupQueryString(). [" + _subcat + "]", _cat);

        if (ViewState["filterchosen"] != null) {
          // Because && binds tighter than ||, this reads as three alternatives: date filter with a
          // condition other than "any", user filter with a user picked, or section filter with a
          // section picked. Only these open the print view directly; otherwise the warning page
          // gets prntPg=3. For example, filterchosen 1 with filteruser "" gives the warning popup.
          if ((int)ViewState["filterchosen"] == 0 && (int)ViewState["filterdaterange"] > 0 ||
              ((int)ViewState["filterchosen"] == 1 && ViewState["filteruser"].ToString() != string.Empty ||
              ((int)ViewState["filterchosen"] == 2) && ViewState["filtersection"].ToString() != string.Empty)) {
            strQuerystring = string.Format("window.open('{0}', '_blank', 'toolbar=no, menubar=yes, status=yes, scrollbars=yes, resizable=yes')", "auditing_configmanagement_printview.aspx?" + strQuerystring);
          } else {
            strQuerystring = string.Format("openPrintPreviewPopupWindow('auditing_printpreview_warning.aspx?prntPg=3&{0}');", strQuerystring);
          }
        } else strQuerystring = string.Format("openPrintPreviewPopupWindow('auditing_printpreview_warning.aspx?prntPg=3&{0}');", strQuerystring);
      } catch (Exception exc) {
        // On failure the print menu shows its static image in place of the animated one, as
        // disableMenus does.
        System.Diagnostics.Trace.WriteLine("Warning: Exception while building the query string for the PrintPreview page. Invalid condition setupQueryString(). [" + _subcat + "]: " + exc.Message, _cat);
        phAnimatedPrint.Visible = false;
        imgStaticPrint.Visible = true;
      }
    }

    /// <summary>
    /// Swaps the direction list to match the sort column: latest/oldest wording for date, A/Z
    /// wording for user and section. The choice reaches the query only when the apply button stores
    /// it.
    /// </summary>
    protected void comboSortBy_SelectedIndexChanged(Object o, RadComboBoxSelectedIndexChangedEventArgs e) {
      try {
        switch (comboSortBy.SelectedIndex) {
          case 0: ResourceHelper.ComboAssignLocalisedStrings(comboOrder, oldLateOrderItemList); break;
          case 1: ResourceHelper.ComboAssignLocalisedStrings(comboOrder, AZOrderItemList); break;
          case 2: ResourceHelper.ComboAssignLocalisedStrings(comboOrder, AZOrderItemList); break;
        }
        try {
          comboOrder.DataBind();
        } catch (Exception exc) {
          System.Diagnostics.Trace.WriteLine("Warning: An exception occurred while loading sorting infomation. An error occured for comboSortBy_SelectedIndexChanged() while comboOrder.DataBind() [" + _subcat + "]: " + exc.Message, _cat);
          // The bind failure is replaced by a fixed message; the outer catch then reports the
          // localized sorting error without disabling menus.
          throw new Exception("An error occurred while while comboOrder.DataBind()");
        }
      } catch (Exception exception) {
        this.DisplayException(exception, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingSortingInfo"), "An error occured for comboSortBy_SelectedIndexChanged()", false);
      }
    }

    /// <summary>
    /// Shows only the input that belongs to the chosen filter: the date list (plus the picker when
    /// the condition is not "any"), the user combo or the section combo. Hidden inputs keep their
    /// selections and the apply button still stores them, but getAllConfigurationData uses only the
    /// one that matches filterchosen.
    /// </summary>
    protected void comboFilterList_SelectedIndexChanged(Object o, RadComboBoxSelectedIndexChangedEventArgs e) {
      try {
        switch (comboFilterList.SelectedIndex) {
          case 0:
            comboFilterDateList.Visible = true;
            comboFilterUser.Visible = false;
            // Cleared first and then set from the date condition below, so switching back to the
            // date filter restores the picker if a condition was already chosen.
            plhDateCondition.Visible = false;
            comboFilterConfigSection.Visible = false;
            if (comboFilterDateList.SelectedIndex == 0)
              plhDateCondition.Visible = false;
            else plhDateCondition.Visible = true;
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
      } catch (Exception exception) {
        this.DisplayException(exception, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingFilteringInfo"), "An error occured while loading the filtering data comboFilterList_SelectedIndexChanged()", false);
      }
    }

    protected void comboFilterDateList_SelectedIndexChanged(Object o, RadComboBoxSelectedIndexChangedEventArgs e) {
      try {
        // Index 0 is "any", which needs no date, so the picker panel is hidden; errors here are
        // only traced.
        if (comboFilterDateList.SelectedIndex == 0)
          plhDateCondition.Visible = false;
        else plhDateCondition.Visible = true;
      } catch (Exception exc) {
        System.Diagnostics.Trace.WriteLine("Warning: An exception occured while comboFilterDateList_SelectedIndexChanged(). [" + _subcat + "]: " + exc.Message, _cat);
      }
    }

    protected void RadBulkImportResultsGrid_PageIndexChanged(object source, GridPageChangedEventArgs e) {
      try {
        // The grid receives one page of rows at a time plus the full count in VirtualItemCount, so
        // each page change must fetch the new page; errors are only traced.
        PopulateImportData(e.NewPageIndex);
      } catch (Exception exc) {
        System.Diagnostics.Trace.WriteLine("Warning: An exception occured while RadBulkImportResultsGrid_PageIndexChanged(). [" + _subcat + "]: " + exc.Message, _cat);
      }
    }

    /// <summary>
    /// Extends the pager with a separator, a label, a page number box and a go button. The button's
    /// CommandName "PageCustom" and the box ID "txtPageInput" are exactly what
    /// RadRetentionResultsGrid_ItemCommand looks for, so the names must stay in step with that
    /// handler.
    /// </summary>
    protected void RadRetentionResultsGrid_ItemCreated(object sender, GridItemEventArgs e) {
      try {
        if (e.Item is GridPagerItem)
        {
          // Only the master table's pager gets these controls; detail tables keep the default
          // pager.
          if (e.Item.OwnerTableView == this.RadRetentionResultsGrid.MasterTableView) {
            GridPagerItem pagerItem = e.Item as GridPagerItem;
            pagerItem.PagerContentCell.Controls.Add(new LiteralControl("<span style='width:10px; height:18px;'></span>\n"));
            pagerItem.PagerContentCell.Controls.Add(new LiteralControl("<span style='width:10px; height:18px;border-left:1px solid #aaaaaa;'></span>\n"));
            Label txtPageLabel = new Label();
            txtPageLabel.ID = "txtPageLabel";
            txtPageLabel.Text = StringsProvider1.GetString("/common_auditing.txtPageLabel");

            pagerItem.PagerContentCell.Controls.Add(txtPageLabel);
            pagerItem.PagerContentCell.Controls.Add(new LiteralControl("\n"));

            TextBox txtPageInput = new TextBox();
            txtPageInput.ID = "txtPageInput";
            txtPageInput.CssClass = "editbox";
            txtPageInput.Width = 30;
            // ElementInFocus is a client-side global; the mouse-out handler checks it so an
            // element with keyboard focus keeps its highlighted class when the pointer leaves.
            txtPageInput.Attributes["onfocus"] = "ElementInFocus=this; this.className='editbox editbox_focus'";
            txtPageInput.Attributes["onblur"] = "ElementInFocus=null; this.className='editbox'";
            txtPageInput.Attributes["onmouseover"] = "this.className='editbox editbox_focus'";
            txtPageInput.Attributes["onmouseout"] = "if (ElementInFocus != this) {this.className='editbox';}";
            txtPageInput.Style["text-align"] = "right";
            pagerItem.PagerContentCell.Controls.Add(txtPageInput);
            pagerItem.PagerContentCell.Controls.Add(new LiteralControl("\n"));

            Button butGotoPage = new Button();
            butGotoPage.ID = "butGotoPage";
            butGotoPage.Text = StringsProvider1.GetString("/common_auditing.butGotoPage");
            butGotoPage.CssClass = "button";
            butGotoPage.Height = 20;
            butGotoPage.Attributes["onfocus"] = "ElementInFocus=this; this.className='button button_highlight'";
            butGotoPage.Attributes["onblur"] = "ElementInFocus=null; this.className='button'";
            butGotoPage.Attributes["onmouseover"] = "this.className='button button_highlight'";
            butGotoPage.Attributes["onmouseout"] = "if (ElementInFocus != this) {this.className='button';}";
            // Submitting posts the form so the grid raises ItemCommand with "PageCustom".
            butGotoPage.UseSubmitBehavior = true;
            butGotoPage.CommandName = "PageCustom";
            pagerItem.PagerContentCell.Controls.Add(butGotoPage);
          }
        }
      } catch (Exception exception) {
        this.DisplayException(exception, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingPageInfo"), "An error occured while creating custom pager in RadRetentionResultsGrid_ItemCreated()", false);
      }
    } //end RadRetentionResultsGrid_ItemCreated

    protected void RadRetentionResultsGrid_ItemCommand(object sender, GridCommandEventArgs e) {
      // ExpandCollapse styles the row from Expanded as it stands when the command arrives: a row
      // that is not expanded gets bold blue, an expanded one gets no style. PageCustom treats the
      // typed number as one-based; for example 3 becomes CurrentPageIndex 2 and a fetch of that
      // page. Text that is not a number, below 1 or above PageCount is ignored without a message.
      try {
        if (e.CommandName == "ExpandCollapse") {
          string esOnStyle = "font-weight:bold; color:#0000ff;";
          string esOffStyle = "";
          if (!e.Item.Expanded)
            e.Item.Attributes["style"] = esOnStyle;
          else e.Item.Attributes["style"] = esOffStyle;
        }

        if (e.CommandName == "PageCustom") {
          TextBox txtPageInput = e.Item.FindControl("txtPageInput") as TextBox;
          int index;

          if (txtPageInput != null && int.TryParse(txtPageInput.Text, out index)
              && index >= 1 && index <= RadRetentionResultsGrid.MasterTableView.PageCount) {
            RadRetentionResultsGrid.MasterTableView.CurrentPageIndex = index - 1;
            PopulateImportData(index - 1);
          }
        }
      } catch (Exception exception) {
        this.DisplayException(exception, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingCertainDataInGrid"), "An error occurred in RadRetentionResultsGrid_ItemCommand() command name: \"" + e.CommandName + "\"", false);
      }
    }//end RadRetentionResultsGrid_ItemCommand

    protected void RadRetentionResultsGrid_ItemDataBound(object sender, GridItemEventArgs e) {
      // Builds a click handler that opens the detail view for each audit row. The query is encoded
      // twice: each value is Base64 of its UTF-16 bytes, the key=value pairs are joined with "|",
      // and the joined string is Base64-encoded again. For example, day 5 becomes "5", bytes 35
      // 00, Base64 "NQA=". In print view rows get no handler.
      try {
        if (e.Item.DataItem is ConfigurationData) {
          string encoded;
          string section;
          string target;
          string csTemp2;
          ConfigurationData configurationData = e.Item.DataItem as ConfigurationData;
          csTemp2 = "dateD={0}|dateM={1}|dateY={2}|dateH={3}|dateMN={4}|dateS={5}|user={6}|section={7}|configid={8}";
          // The section is passed as its localized display text, not the raw section value,
          // matching what GetConfigurationSectionValue shows in the grid.
          csTemp2 = string.Format(csTemp2, toBase64(configurationData.Date.Day.ToString()), toBase64(configurationData.Date.Month.ToString()), toBase64(configurationData.Date.Year.ToString()),
              toBase64(configurationData.Date.Hour.ToString()), toBase64(configurationData.Date.Minute.ToString()), toBase64(configurationData.Date.Second.ToString()),
              toBase64(configurationData.UserName), toBase64(getFaceTextForConfigurationSection(configurationData.Section)), toBase64(configurationData.ConfigId.ToString()));
          csTemp2 = toBase64(csTemp2);
          section = "auditing_configmanagementview.aspx?";
          encoded = section + csTemp2;
          target = "openWindow('{0}')";
          if (!blnPrintView)
            e.Item.Attributes["onclick"] = string.Format(target, encoded);
        }
      } catch (Exception exception) {
        this.DisplayException(exception, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileBindingDataToGrid"), "An error occurred in RadRetentionResultsGrid_ItemDataBound()", false);
      }
    }//end RadRetentionResultsGrid_ItemDataBound

    /// <summary>
    /// Encodes the UTF-16 bytes of a string as Base64
    /// </summary>
    private string toBase64(string value) {
      // Returns null when encoding fails, for example on a null input; string.Format renders a
      // null argument as an empty string, so that pair keeps its key with no value.
      try {
        byte[] bytes = new byte[value.Length];
        bytes = System.Text.Encoding.Unicode.GetBytes(value);
        return Convert.ToBase64String(bytes);
      } catch (Exception exc) {
        System.Diagnostics.Trace.WriteLine("Warning: An exception occured while toBase64(). [" + _subcat + "]: " + exc.Message, _cat);
      }
      return null;
    }

    /// <summary>
    ///  Attaches client script to a DataGird object (i.e. RadRetentionResultsGrid)
    ///  the Script must be inside <script></script> tags
    /// </summary>
    /// <param name="script">object containing the source for the Javascript function</param>
    public void AttachClientScript(string script) {
      try {
        // The text is wrapped in a script element here, so the argument is bare JavaScript; it is
        // added as a literal child of the grid, and failures are only traced.
        LiteralControl l = new LiteralControl(string.Format(@"<script type='text/javascript'>{0}</script>", script));
        RadRetentionResultsGrid.Controls.Add(l);
      } catch (Exception exc) {
        System.Diagnostics.Trace.WriteLine("Warning: An exception occurred in AttachClientScript(). SCRIPT: \"" + script + "\" [" + _subcat + "]: " + exc.Message, _cat);
      }
    }

    /// <summary>
    /// Loads the configuration audit data and binds it to the results grid
    /// </summary>
    public void dataBindRetentionDataGrid() {
      // Binds page 0. An empty result switches the menus to static images, since there is nothing
      // to sort, filter or print. PageSize and VirtualItemCount tell the grid how many pages exist
      // while DataSource holds only the fetched rows. On failure, a LocalizedException supplies
      // its own localized message in place of the generic one.
      int total = 0;
      ConfigurationData[] configurationData = null;

      //apply configuration data to result grid
      try {
        configurationData = getAllConfigurationData(out total, 0);
        if (configurationData == null)
          configurationData = new ConfigurationData[0];
        if (configurationData.Length == 0)
          disableMenus();
        RadRetentionResultsGrid.DataSource = configurationData;
        RadRetentionResultsGrid.PageSize = intNumberOfItemsPerPage;
        RadRetentionResultsGrid.VirtualItemCount = total;
        RadRetentionResultsGrid.DataBind();
      } catch (Exception exc) {
        String genericMessage = StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingBindingData");
        configurationData = new ConfigurationData[0];
        total = 0;
        LocalizedException lexc = exc as LocalizedException;
        if (lexc != null)
          genericMessage = lexc.GetLocalizedMessage();
        this.DisplayException(exc, genericMessage, "An error occurred in dataBindBulkDataGrid()", true);
      }
    }//end dataBindRetentionDataGrid

    private void disableMenus() {
      // Shows the static images in place of the animated sort/filter and print menus; errors are
      // only traced.
      try {
        //set up Filtering & Sorting Menu
        phAnimatedSortFilter.Visible = false;
        imgStaticSortFilter.Visible = true;

        //set up Print Menu
        phAnimatedPrint.Visible = false;
        imgStaticPrint.Visible = true;
      } catch (Exception exc) {
        System.Diagnostics.Trace.WriteLine("Warning: An exception occurred while disableMenus()[" + _subcat + "]: " + exc.Message, _cat);
      }
    }

    public void setForPrintingView(int filterChosen, int filterDateRange, string filterSection, string filterUser, DateTime filterDate, int sortingChosen, int sortingOrder) {
      // Switches the control into print mode. It hides the filter menu and scripts, turns paging
      // off and stores the given values under the same ViewState keys the apply button uses, so
      // getAllConfigurationData builds the same query. It must run before the grid is bound,
      // because blnPrintView decides whether the fetch returns one page or all rows.
      try {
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
      } catch (Exception exc) {
        DisplayException(exc, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileSettingPrinting"), "An error while setForPrintingView() while putting values to viewstate", false);
      }
    }

    #region Getters used for the printpreview

    /// <summary>
    /// This method retrieves the date audit was triggered
    /// </summary>
    /// <param name="s">object</param>
    /// <returns>the date audit function was used</returns>
    public string GetDateTimeValue(object s) {
      // Returns "" for items that are not ConfigurationData and string.Empty if formatting throws;
      // the date is formatted through CultureHelper with the request context.
      try {
        ConfigurationData configurationData = s as ConfigurationData;
        if (configurationData == null)
          return "";
        return CultureHelper.GetDateString(Context, configurationData.Date, true);
      } catch (Exception exc) {
        System.Diagnostics.Trace.WriteLine("Warning: An exception occured while GetDateTimeValue() [" + _subcat + "]: " + exc.Message, _cat);
      }
      return string.Empty;
    }

    /// <summary>
    /// This method retrieves the user that changed the configuration
    /// </summary>
    /// <param name="s">object</param>
    /// <returns>user that changed the configuration</returns>
    public string GetChangesMadeByUserValue(object s) {
      try {
        ConfigurationData configurationData = s as ConfigurationData;
        if (configurationData == null)
          return "";
        // Encoded before it is written into the grid markup.
        return HttpUtility.HtmlEncode(configurationData.UserName);
      } catch (Exception exc) {
        System.Diagnostics.Trace.WriteLine("Warning: An exception occured while GetChangesMadeByUserValue() [" + _subcat + "]: " + exc.Message, _cat);
      }
      return string.Empty;
    }

    /// <summary>
    /// This method retrieves the section the configuration changed
    /// </summary>
    /// <param name="s">object</param>
    /// <returns>section the configuration was changed</returns>
    public string GetConfigurationSectionValue(object s) {
      try {
        ConfigurationData configurationData = s as ConfigurationData;
        if (configurationData == null)
          return "";
        // Shows the localized section name, HTML-encoded like the user name.
        return HttpUtility.HtmlEncode(getFaceTextForConfigurationSection(configurationData.Section));
      } catch (Exception exc) {
        System.Diagnostics.Trace.WriteLine("Warning: An exception occured while GetConfigurationSectionValue() [" + _subcat + "]: " + exc.Message, _cat);
      }
      return string.Empty;
    }
    #endregion

    #region Load data section

    /// <summary>
    /// This method displays the Sorting information in the comboboxes
    /// </summary>
    private void LoadComboSortInformation() {
      // Also fills the user filter combo, because the user list comes from the store here; when it
      // cannot be loaded an error is raised and fillComboBox leaves the combo empty.
      try {
        ResourceHelper.ComboAssignLocalisedStrings(comboSortBy, orderItemsList);
        // Date is the initial sort column, so the order combo starts with the latest/oldest list.
        ResourceHelper.ComboAssignLocalisedStrings(comboOrder, oldLateOrderItemList);

        Dictionary<string, string> userDetails;
        getAllFilters(out userDetails);
        if (userDetails == null)
          this.DisplayException(new Exception(StringsProvider1.GetString("/common_auditing..ErrorCannotGetAllUsers")));
        fillComboBox(userDetails, comboFilterUser, allUsers);
      } catch (Exception exception) {
        this.DisplayException(exception, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingSortingComboBoxes"), "An error while LoadComboSortInformation() while loading the sorting data", true);
      }
    }

    /// <summary>
    /// This method displays the Filtering information in the comboboxes
    /// </summary>
    private void LoadComboFilterInformation() {
      try {
        ResourceHelper.ComboAssignLocalisedStrings(comboFilterList, filterItemList);
        ResourceHelper.ComboAssignLocalisedStrings(comboFilterDateList, filterDateItemList);

        //fill config section in filterconfigsection combo
        comboFilterConfigSection.Items.Add(new RadComboBoxItem(getFaceTextForConfigurationSection("AllConfiguration"), ""));
        RadComboBoxItem rcbiTemp;
        foreach (string cs in Enum.GetNames(typeof(CSType))) {
          rcbiTemp = new RadComboBoxItem();
          rcbiTemp.Value = cs.ToString();
          rcbiTemp.Text = getFaceTextForConfigurationSection(cs.ToString());
          rcbiTemp.Selected = false;
          comboFilterConfigSection.Items.Add(rcbiTemp);
          rcbiTemp = null;
        }
        comboFilterConfigSection.Sort = RadComboBoxSort.Ascending;
      } catch (Exception exc) {
        this.DisplayException(exc, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingFilteringComboBoxes"), "An error while LoadComboFilterInformation() while loading the filtering data", true);
      }
    }

    /// <summary>
    /// Gets the text from resources for configuration sections
    /// </summary>
    /// <param name="value"></param>
    /// <returns>The localized configuration section name or the same value in case the value is not found in resouces</returns>
    private string getFaceTextForConfigurationSection(string value) {
      // Looks up "ConfigEnum_" plus the raw value; for example "AllConfiguration" reads the key
      // ending in ConfigEnum_AllConfiguration. A null result falls back to the raw value, so an
      // untranslated section still shows its enum name.
      string csTemp = StringsProvider1.GetString("/audit_configurationmanagement_searchresults_ascx.ConfigEnum_" + value);
      if (csTemp == null)
        return value;
      return csTemp;
    }

    /// <summary>
    /// This method fills a combobox with data
    /// </summary>
    /// <param name="listValues">values to add, keyed by item value</param>
    private void fillComboBox(Dictionary<string, string> listValues, RadComboBox combobox, string defaultValue) {
      try {
        // Cleared first so repeated calls do not duplicate items. A null list leaves the combo
        // empty and is only traced. Otherwise the default text comes first with an empty value,
        // then one item per pair with the dictionary value as text and the key as value, and the
        // default item is selected.
        combobox.Items.Clear();
        if (listValues != null) {
          RadComboBoxItem rcbiTemp = new RadComboBoxItem();

          rcbiTemp.Text = defaultValue;
          rcbiTemp.Value = "";
          combobox.Items.Add(rcbiTemp);

          foreach (KeyValuePair<string, string> pair in listValues) {
            rcbiTemp = new RadComboBoxItem();
            rcbiTemp.Text = pair.Value;
            rcbiTemp.Value = pair.Key;
            combobox.Items.Add(rcbiTemp);
          }
          combobox.SelectedIndex = 0;
        } else System.Diagnostics.Trace.WriteLine("Warning: List values = null in function fillComboBox() [" + _subcat + "]", _cat);
      } catch (Exception exc) {
        System.Diagnostics.Trace.WriteLine("Warning: An exception occured while fillComboBox() for \"" + defaultValue + "\" [" + _subcat + "]: " + exc.Message, _cat);
      }
    }

    #endregion

    #region GetData

    private void getAllFilters(out Dictionary<string, string> userDetails) {
      // The dictionary keys become the user combo's values, which getAllConfigurationData parses
      // as a Guid, so they must be GUID strings for the user filter to work. The store is called
      // inside AdaCallContext.Enter(true), disposed by the using block. On failure userDetails is
      // null and the menus are disabled.
      try {
        AuditDataRetrieval audit_cls;
        using (AdaCallContext.Enter(true)) {
          audit_cls = AuditDataRetrieval.CreateInstance();

          audit_cls.GetConfigFilters(out userDetails);
        }
      } catch (Exception exc) {
        DisplayException(exc, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileCollectingFilteringInfo"), "An exception was thrown in getAllFilters()", true);
        userDetails = null;
      }
    }

    private ConfigurationData[] getAllConfigurationData(out int total, int pageNumber) {
      // Turns the ViewState choices into store query arguments and returns one page of rows, with
      // the total count passed out. When nothing is stored the defaults apply: Guid.Empty user,
      // null section and dates, newest first. Each stage rethrows a fixed message, and the outer
      // catch returns an empty array with total 0 and reports the localized collecting error.
      Guid fltUserId = Guid.Empty;
      string fltConfigSection = null;
      DateTime? fltDateFrom = null;
      DateTime? fltDateTo = null;
      int pageSize = intNumberOfItemsPerPage;
      ConfigurationData[] allData;
      SortColumn sortByColumn = SortColumn.DateDesc;

      try {
        //Get data for Filter selections
        if (ViewState["filterchosen"] != null) {
          // find which filter option has been chosen.
          try {
            int filterChoice = int.Parse(ViewState["filterchosen"].ToString());
            switch (filterChoice) {
              case 0://Date filter
                if (ViewState["filterdaterange"] != null && ViewState["filterdate"] != null) {
                  int datefilterindex = int.Parse(ViewState["filterdaterange"].ToString());
                  DateTime dt = (DateTime)ViewState["filterdate"];
                  switch (datefilterindex) {
                    case 0: fltDateFrom = null; fltDateTo = null; break; //filter by Any
                    // "Is exactly" covers the chosen day from midnight, the picker's time of day
                    // (set to DateTime.Today on first load), up to 24 hours later.
                    case 1: fltDateFrom = dt; fltDateTo = dt.AddDays(1.0); break; //filter by "is exactly"
                    // With the chosen day D at midnight, "exactly" spans D to D+1, "is before"
                    // spans a fixed early date to D, and "is after" spans D+1 to the current time.
                    case 2: fltDateFrom = new DateTime(1950, 1, 1); fltDateTo = dt; break; //filter by "is before"
                    case 3: fltDateFrom = dt.AddDays(1.0); fltDateTo = DateTime.Now; break;//filter by "is after"
                  }
                }
                break;
              case 1: //User filter
                if (ViewState["filteruser"] != null && ViewState["filteruser"].ToString() != string.Empty)
                  fltUserId = new Guid(ViewState["filteruser"].ToString());
                break;
              case 2: //Config Section filter
                if (ViewState["filtersection"] != null)
                  fltConfigSection = ViewState["filtersection"].ToString();
                // A blank or whitespace-only value, as from the "all sections" entry, means no
                // section filter.
                if (fltConfigSection != null && fltConfigSection.Trim() == "")
                  fltConfigSection = null;
                break;
            }
          } catch (Exception exc) {
            System.Diagnostics.Trace.WriteLine("Warning: An exception occurred while managing filtering in getAllConfigurationData() [" + _subcat + "]: " + exc.Message, _cat);
            throw new Exception("Failed during filtering case statement");
          }
        }

        //Get data for Sortings selections
        if (ViewState["sortingchosen"] != null) {
          int sortingChoice, sortingDirection;
          try {
            sortingChoice = int.Parse(ViewState["sortingchosen"].ToString());
            sortingDirection = int.Parse(ViewState["sortingorder"].ToString());
            switch (sortingChoice) {
              case 0://Date/Time
                // Direction index 0 is the first entry of the order list: for the date, "latest on
                // top".
                if (sortingDirection == 0)
                  sortByColumn = SortColumn.DateDesc; else sortByColumn = SortColumn.DateAsc;
                break;
              // For user and section, direction 0 is "A on top", which is ascending.
              case 1://User
                if (sortingDirection == 0)
                  sortByColumn = SortColumn.UserNameAsc; else sortByColumn = SortColumn.UserNameDesc;
                break;
              case 2://Config Section
                if (sortingDirection == 0)
                  sortByColumn = SortColumn.SectionAsc; else sortByColumn = SortColumn.SectionDesc;
                break;
            }
          } catch (Exception brEx) {
            System.Diagnostics.Trace.WriteLine("Warning: An exception occurred while managing sorting in getAllConfigurationData() [" + _subcat + "]: " + brEx.Message, _cat);
            throw new Exception("Failed during sorting case statement");
          }
        }

        //assign sorting and filtering options and retrieve data
        try {
          // Both store calls run inside AdaCallContext.Enter(true), which is disposed when the
          // block ends.
          using (AdaCallContext.Enter(true)) {
            AuditDataRetrieval audit_cls = AuditDataRetrieval.CreateInstance();

            // Print view makes two calls: the first asks for start row 1 and size 0 only to learn
            // the total, the second fetches every row as one page. For example, a total of 180
            // gives start 1 and size 180; a total of 0 keeps the per-page size.
            if (blnPrintView) { //when print is on find the total record number
              allData = audit_cls.GetConfigData(fltUserId, fltConfigSection, fltDateFrom, fltDateTo, sortByColumn, 1, 0, out total);
              if (total != 0)
                pageSize = total;
              pageNumber = 0;
            } else pageSize = intNumberOfItemsPerPage;
            // The start row is one-based: page index 2 with 25 per page asks for rows from 51. In
            // print view pageNumber was reset to 0, so the start is 1.
            allData = audit_cls.GetConfigData(fltUserId, fltConfigSection, fltDateFrom, fltDateTo, sortByColumn, pageNumber * intNumberOfItemsPerPage + 1, pageSize, out total);
          }
        } catch (Exception asfEx) {
          System.Diagnostics.Trace.WriteLine("Warning: An exception while assigning sorting filtering in getAllConfigurationData() [" + _subcat + "]: " + asfEx.Message, _cat);
          throw new Exception("Failed while while assigning sorting filtering");
        }
      } catch (Exception gad) {
        allData = new ConfigurationData[0];
        total = 0;
        DisplayException(gad, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileCollectingData"), "An error occurred getAllConfigurationData()", false);
      }
      return allData;
    }

    #endregion

    #region Populate Data

    /// <summary>
    /// Populates the grid with data when new filtering or sorting happens.
    /// </summary>
    private void PopulateImportData(int pageIndex) {
      int total;
      try {
        //get data
        RadRetentionResultsGrid.DataSource = getAllConfigurationData(out total, pageIndex);
        RadRetentionResultsGrid.PageSize = intNumberOfItemsPerPage;
        // The full total lets the grid's pager count pages beyond the rows it holds.
        RadRetentionResultsGrid.VirtualItemCount = total;

        //bind them
        RadRetentionResultsGrid.DataBind();
      } catch (Exception exception) {
        DisplayException(exception, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhilePopulatingData"), "An error occurred while PopulateImportData()", false);
      }
    }

    #endregion

    #region Display Exceptions
    protected void DisplayException(Exception se) {
      // Forwards to Exception subscribers; with none, the exception is dropped. A failing
      // subscriber is traced and replaced by a generic exception thrown to the caller, which the
      // four-argument overload catches but Page_Load's outer catch does not.
      try {
        if (Exception != null)
          Exception(this, se);
      } catch (Exception exc) {
        System.Diagnostics.Trace.WriteLine("Error: An exception occured in DisplayException() [" + _subcat + "]: " + exc.Message, _cat);
        throw new Exception("An error occured in DisplayException()");
      }
    }

    protected void DisplayException(Exception se, string strMessageToBeDisplayed, string strTitle, bool disableMenu) {
      // Traces the technical title with the original message, then passes subscribers a new
      // exception that carries only the localized text, so the original exception does not leave
      // the control this way. disableMenu has no effect in print view, and any failure in here is
      // only traced.
      try {
        System.Diagnostics.Trace.WriteLine("Error: " + strTitle + " [" + _subcat + "]: " + se.Message, _cat);
        DisplayException(new Exception(strMessageToBeDisplayed));
        if (disableMenu && !blnPrintView)
          this.disableMenus();
      } catch (Exception exc) {
        System.Diagnostics.Trace.WriteLine("Error: An exception occured occured while displaying error message [" + _subcat + "]: " + exc.Message, _cat);
      }
    }

    #endregion

  }//end audit_configurationmanagement_searchresults
}
