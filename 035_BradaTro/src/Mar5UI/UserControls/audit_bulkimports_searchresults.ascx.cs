using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Diagnostics;

using Telerik.WebControls;
using Mar5UI.Classes;
using BradaTro.CS;
using BradaTro.Web;
using BradaTro.Ada.Security;
using BradaTro.Ada;
using BradaTro.Store;
using Store.Management;
using Store.Audit;
using BradaTro.UI.Auditing;

namespace Mar5UI.UserControls
{
    public class audit_bulkimports_searchresults : System.Web.UI.UserControl
    {
        public delegate void ExceptionHandler(object sender, Exception se);
        public event ExceptionHandler Exception;
        
        const string _cat = "auditBI";
        const string _subcat = "ASCX";

        protected PlaceHolder phScripts;
        protected PlaceHolder phFilterSortingMenu;
        protected PlaceHolder phAnimatedSortFilter;
        protected Image imgStaticSortFilter;
        protected PlaceHolder phAnimatedPrint;
        protected Image imgStaticPrint;
        protected RadComboBox comboFilterList;
        protected RadComboBox comboFilterDateList;
        protected PlaceHolder plhDateCondition;
        protected RadDatePicker txtDate;
        protected HtmlGenericControl imgCalendar;
        protected RadComboBox comboFilterDB;
        protected RadComboBox comboSortBy;
        protected RadComboBox comboOrder;
        protected Button btnApplySortingFiltering;
        protected RadAjaxPanel RadAjaxPanelFiltering;
        protected RadGrid RadBulkImportResultsGrid;

        string[] orderItemsList = new string[] { "Import Date", "Archive Store", "Amount Imported" };
        string[] oldLateOrderItemList = new string[] { "Latest on top", "Oldest on top" };
        string[] AZOrderItemList = new string[] { "A on top", "Z on top" };
        string[] bigSmallOrderItemList = new string[] { "Biggest on top", "Smallest on top" };

        string[] filterItemList = new string[] { "Import Date", "Archive Store" };
        string[] filterDateItemList = new string[] { "ANY", "IS EXACTLY", "IS BEFORE", "IS AFTER" };

        // string values used to hold the query to be used in the printable page
        public string strQuerystring = "";

        // integer to hold the ammount of results to be shown per PAGE. -1 equals not defined
        int NumberOfItemsPerPage = -1;
        
        // Database "All Databases" constant
        const string ALLDATABASES = "All Databases";

        CSHelper _settings;

        /// <summary>
        /// The page size is read from the user's profile once and cached in NumberOfItemsPerPage.
        /// Any profile error, or a missing value, falls back to 25. A negative profile value also
        /// falls back to 25, but a value of 0 is kept.
        /// </summary>
        int intNumberOfItemsPerPage {
            get 
            {
                if (NumberOfItemsPerPage < 0)
                {
                    try
                    {
                        if (this.Context.Profile.GetPropertyValue("ResultsPP") != null)
                        {

                            // The cast assumes the profile property "ResultsPP" holds a boxed int.
                            // Any other type throws, and the empty catch leaves the default to be
                            // applied.
                            NumberOfItemsPerPage = (int)this.Context.Profile.GetPropertyValue("ResultsPP");
                        }
                    }
                    catch { }
                    // if the profile did not provide a value then fall back to the default
                    if (NumberOfItemsPerPage < 0) { NumberOfItemsPerPage = 25; }
                }
                return NumberOfItemsPerPage;
            }
            set { NumberOfItemsPerPage = value; }
        }

        #region viewmaster vm
        private BradaTro.Web.ViewMaster _vm;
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
        #endregion vm viewmaster vm

        /// <summary>
        /// To handle and pass a scripted response on clicking a button while the posting back is taking place
        /// </summary>
        private String requestStartFunction;
        public string RequestStartFunction
        {
            get { return requestStartFunction; }
            set { requestStartFunction = value; }
        }

        /// <summary>
        /// To handle and pass a scripted response at the end of clicking a button after post back has finished
        /// </summary>
        private String requestEndFunction;
        public string RequestEndFunction
        {
            get { return requestEndFunction; }
            set { requestEndFunction = value; }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
        }

        /// <summary>
        /// On page load, this method is performed
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                #region GET JAVASCRIPT FUNCTIONS
                try
                {
                    // pass the Start and End scripts function to the grid
                    // if we have start AND end requests, we must attach them to both the grid and the ajax panel
                    if (requestStartFunction != null)
                    {
                        RadBulkImportResultsGrid.ClientSettings.ClientEvents.OnRequestStart = requestStartFunction;
                        RadAjaxPanelFiltering.ClientEvents.OnRequestStart = requestStartFunction;
                    }

                    if (requestEndFunction != null)
                    {
                        RadBulkImportResultsGrid.ClientSettings.ClientEvents.OnRequestEnd = requestEndFunction;
                        RadAjaxPanelFiltering.ClientEvents.OnResponseEnd = requestEndFunction;
                    }
                }
                catch (Exception exs)
                {
                    Trace.WriteLine("Warning: An exception from Page Load, attaching scripts to master file [" + _subcat + "]: " + exs.Message, _cat);
                    // Rethrowing sends every setup failure to the outer catch, which shows one
                    // generic load error.
                    throw exs; // intentionally throwing
                }
                #endregion GET JAVASCRIPT FUNCTIONS

                // The print view has no menu controls to register with ajax and no print link to
                // build, so this whole block is skipped there.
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
                    catch (Exception exa)
                    {
                        Trace.WriteLine("Warning: An exception from Page Load, attaching controls to Ajax [" + _subcat + "]: " + exa.Message, _cat);
                        throw exa; // intentionally throwing
                    }

                    try
                    {
                        // setup the querystring to send over to search results          
                        setupQueryString();
                    }
                    catch (Exception exa)
                    {
                        Trace.WriteLine("Warning: An exception occured, while creating querystring in PageLoad() [" + _subcat + "]: " + exa.Message, _cat);
                        throw exa; // intentionally throwing
                    }

                    Trace.WriteLine("Info: Pageload, Data loaded to printview [" + _subcat + "]", _cat);
                } // if (!blnPrintView)
            }

            #region EXCEPTION HANDLING ... PROPERTIES
            catch (Exception ex)
            {
                Trace.WriteLine("Warning: An exception from Page Load [" + _subcat + "]: " + ex.Message, _cat);
                DisplayException(new Exception("An error occurred while loading the page"));
            }
            #endregion EXCEPTION HANDLING ... PROPERTIES
        }

        /// <summary>
        /// On initialising the control, load information into the combo boxes
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            try
            {
                // Context must be available before CSHelper is built, so base.OnInit runs first.
                base.OnInit(e);
                _settings = new CSHelper(Context);

                // The combos are filled only on the first request, since ViewState restores their
                // items on postbacks. The print view skips them because its menu is hidden.
                if (!Page.IsPostBack && !blnPrintView)
                {
                    try
                    {
                        // put information in the combo boxes
                        LoadComboSortInformation();
                        LoadComboFilterInformation();
                    }

                    #region EXCEPTION HANDLING ... INIT
                    catch (Exception exa)
                    {
                        Trace.WriteLine("Warning: An exception occured while loading information to the combo boxes [" + _subcat + "]: " + exa.Message, _cat);
                        throw new Exception("An error occured while loading information to the combo boxes");
                    }
                    #endregion EXCEPTION HANDLING ... INIT

                    setupQueryString();

                    // set today's date to the datepicker
                    txtDate.SelectedDate = DateTime.Now;
                } // if (!Page.isPostBack && !blnPrintView)
            }
            #region EXCEPTION HANDLING ... INIT I
            catch (Exception ex)
            {
                DisplayException(ex, "An error occured while initailising the page",
                        "An error occcured during page initialisation OnInit()", true);
            }
            #endregion EXCEPTION HANDLING ... INIT I
        }

        /// <summary>
        /// Action during the click of the filter date image. Functionality: To show combo boxes for the filterin dates if the image is clicked
        /// </summary>
        protected void btnFilterdateimg_Click(Object sender, ImageClickEventArgs e)
        {
            try
            {
                plhDateCondition.Visible = true;
            }

            #region EXCEPTION HANDLING ... FILTERING 2
            catch (Exception ex)
            {
                DisplayException(ex, "An error occured while loading menu information",
                        "An error occured while loading the filterDate btnFilterdateimg_Click()", false);
            }
            #endregion EXCEPTION HANDLING ... FILTERING 2
        }

        /// <summary>
        /// Action during the click of the button. Functionality: Carries out sorting and filtering based on the selected options in the combo boxes
        /// </summary>
        protected void btnApplySortingFiltering_Click(Object sender, EventArgs e)
        {
            try
            {
                #region PUTTING IN THE STATES
                try
                {
                    // Indexes are stored for the combos whose items come from fixed arrays. The
                    // store combo stores its value (a key) instead, because its items come from
                    // the database list.
                    this.ViewState["filterchosen"] = comboFilterList.SelectedIndex;
                    this.ViewState["filterdaterange"] = comboFilterDateList.SelectedIndex;
                    this.ViewState["filterdatabase"] = comboFilterDB.SelectedValue;
                    this.ViewState["filterdate"] = txtDate.SelectedDate;

                    this.ViewState["sortingchosen"] = comboSortBy.SelectedIndex;
                    this.ViewState["sortingorder"] = comboOrder.SelectedIndex;
                }
                #region EXCEPTION HANDLING ... PUTTING IN THE STATES
                catch (Exception exs)
                {
                    Trace.WriteLine("Warning: An exception occured while filling ViewState. Exception during btnApplySortingFiltering_Click(). [" + _subcat + "]: ", _cat);
                    throw exs; // intentionally throwing
                }
                #endregion EXCEPTION HANDLING ... PUTTING IN THE STATES
                #endregion PUTTING IN THE STATES

                // A new filter or sort always starts again at the first page.
                RadBulkImportResultsGrid.MasterTableView.CurrentPageIndex = 0;
                PopulateImportData(0);

                // reinitialize the querystring
                setupQueryString();
            }

            #region EXCEPTION HANDLING ... FILTERING 4
            catch (Exception ex)
            {
                DisplayException(ex, "An error occurred while while applying sorting/filtering",
                        "Exception during btnApplySortingFiltering_Click()", true);
            }
            #endregion EXCEPTION HANDLING ... FILTERING 4
        }

        /// <summary>
        /// To set up the querystring (if possible) to be used in the print preview
        /// </summary>
        private void setupQueryString()
        {
            try 
            {
                // first do filterdate as it is needed for other checkings
                // which is occuring in the if statement next
                if (this.ViewState["filterdate"] != null)
                {
                    // setup date parameters
                    strQuerystring = "filterdateD={0}&filterdateM={1}&filterdateY={2}&filterchosen={3}&filterdaterange={4}&filterdatabase={5}&sortingchosen={6}&sortingorder={7}";
                    // The date is split into day, month and year so the print page can rebuild it
                    // without depending on a date format. For example, 7 March 2010 becomes
                    // filterdateD=7&filterdateM=3&filterdateY=2010. The store value is URL-encoded
                    // because it goes into the query string.
                    strQuerystring = string.Format(strQuerystring, ((DateTime)this.ViewState["filterdate"]).Day, ((DateTime)this.ViewState["filterdate"]).Month,
                            ((DateTime)this.ViewState["filterdate"]).Year, this.ViewState["filterchosen"].ToString(), this.ViewState["filterdaterange"].ToString(),
                            HttpUtility.UrlEncode(this.ViewState["filterdatabase"].ToString()), this.ViewState["sortingchosen"].ToString(), this.ViewState["sortingorder"].ToString());
                }
                else
                {
                    strQuerystring = "";
                    Trace.WriteLine("Info: Filter date was not found in the viewstate to generate the querystring. Invalid condition setupQueryString(). [" + _subcat + "]: ", _cat);
                }

                // check to see if the criteria are valid before sending the query to the print page
                if (this.ViewState["filterchosen"] != null)
                {
                    // A print link opens only when a real filter is set. That means the date
                    // filter with a range other than "ANY", or the store filter with a store other
                    // than "All Databases" (value ""). Everything else goes to the warning page.
                    if ((((int)this.ViewState["filterchosen"] == 0) && ((int)this.ViewState["filterdaterange"] > 0)) ||
                            (((int)this.ViewState["filterchosen"] == 1) && (this.ViewState["filterdatabase"].ToString() != string.Empty)))
                    {
                        // some filtering are chosen to put them into the querystring and hence send which criterias
                        // to the print out page
                        strQuerystring = string.Format("window.open('{0}', '_blank', 'toolbar=no, menubar=yes, status=yes, scrollbars=yes, resizable=yes')", "auditing_bulkimport_printview.aspx?" + strQuerystring);
                    }
                    else
                    {
                        // no valid filter(s) were selected. The print preview generated will return to search results within
                        // the warning page after few seconds
                        strQuerystring = string.Format("openPrintPreviewPopupWindow('auditing_printpreview_warning.aspx?prntPg=2&{0}');", strQuerystring);
                    } // end if else ((((int)this.ViewState["filterchosen"] == 0) && ((int)this.ViewState["filterdaterange"] > 0)) || (((int)this.ViewState["filterchosen"] == 1) && (this.ViewState["filterdatabase"].ToString() != string.Empty)))
                }
                else
                {
                    // no valid filter(s) were selected. The print preview generated will return to search results within
                    // the warning page after few seconds
                    strQuerystring = string.Format("openPrintPreviewPopupWindow('auditing_printpreview_warning.aspx?prntPg=2&{0}');", strQuerystring);
                }
            }

            #region EXCEPTION HANDLING ... MANAGING QUERY STRING
            catch (Exception exs)
            {
                Trace.WriteLine("Warning: Exception while building the query string for the PrintPreview page. Invalid condition setupQueryString(). [" + _subcat + "]: " + exs.Message, _cat);
                phAnimatedPrint.Visible = false;
                imgStaticPrint.Visible = true;
            }
            #endregion EXCEPTION HANDLING ... MANAGING QUERY STRING
        }

        /// <summary>
        /// Action during the click of the sorting combo box. Functionality: To apply sorting change based on the selection.
        /// </summary>
        protected void comboSortBy_SelectedIndexChanged(Object o, RadComboBoxSelectedIndexChangedEventArgs e)
        {
            try
            {
                switch (comboSortBy.SelectedIndex)
                {
                    // The indexes follow orderItemsList: 0 is date, 1 is store, 2 is amount. The
                    // order list is swapped so its wording fits the chosen column, while the
                    // stored order index keeps the meaning 0 = first entry.
                    case (0):
                        comboOrder.DataSource = oldLateOrderItemList;
                        break;
                    case (1):
                        comboOrder.DataSource = AZOrderItemList;
                        break;
                    case (2):
                        comboOrder.DataSource = bigSmallOrderItemList;
                        break;
                    default:
                        Trace.WriteLine("Warning: The order chosen is invalid at comboSortBy_SelectedIndexChanged(). comboSortBy.SelectedIndex is invalid: \""
                            + comboSortBy.SelectedIndex + "\" . [" + _subcat + "]: ", _cat);
                        break;
                } // swtich (comboSortBy.SelectedIndex)
                
                #region EXCEPTION HANDLING ... SORTING 3
                try
                {
                    // bind the data to the combo box
                    comboOrder.DataBind();
                }
                catch (Exception exa)
                {
                    Trace.WriteLine("Warning: An exception occurred while loading sorting infomation. An error occured for comboSortBy_SelectedIndexChanged() while comboOrder.DataBind() [" + _subcat + "]: " + exa.Message, _cat);
                    throw new Exception("An error occurred while while comboOrder.DataBind()");
                }
                #endregion EXCEPTION HANDLING ... SORTING 3
            } // try
            #region EXCEPTION HANDLING ... SORTING 2
            catch (Exception ex)
            {
                DisplayException(ex, "An error occurred while loading sorting infomation", 
                        "An error occured for comboSortBy_SelectedIndexChanged()", false);
            }
            #endregion EXCEPTION HANDLING ... SORTING 2
        }

        /// <summary>
        /// Filtering list item changed. Functionality is to change the filtering data based on the filtering option
        /// </summary>
        protected void comboFilterList_SelectedIndexChanged(Object o, RadComboBoxSelectedIndexChangedEventArgs e)
        {
            try
            {
                // The indexes follow filterItemList: 0 is date, 1 is store. Only the matching
                // criteria controls stay visible.
                switch (comboFilterList.SelectedIndex)
                {
                    case 0:
                        comboFilterDateList.Visible = true;
                        comboFilterDB.Visible = false;
                        plhDateCondition.Visible = false;

                        // The date-condition picker is shown only when a range other than "ANY" is
                        // chosen.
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
                        Trace.WriteLine("Warning: The filter chosen is invalid at comboFilterList_SelectedIndexChanged(). comboFilterList.SelectedIndex is invalid: \"" 
                            + comboFilterList.SelectedIndex + "\" . [" + _subcat + "]: ", _cat);
                        break;
                } // swtich (comboFilterList.SelectedIndex)
            }

            #region EXCEPTION HANDLING ... FILTERING 3
            catch (Exception ex)
            {
                DisplayException(ex, "An error occurred while loading filtering infomation", 
                        "An error occured while loading the filtering data comboFilterList_SelectedIndexChanged()", false); 
            }
            #endregion EXCEPTION HANDLING ... FILTERING 3
        }

        /// <summary>
        /// Sorrounding logic of filter date dropdown. Functionality to change the showing of comboboxes based on time control selected
        /// </summary>
        protected void comboFilterDateList_SelectedIndexChanged(Object o, RadComboBoxSelectedIndexChangedEventArgs e)
        {
            // sorrounding logic for select index change event for the date combo boxes.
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
            catch (Exception exa)
            {
                Trace.WriteLine("Warning: An exception occured while comboFilterDateList_SelectedIndexChanged(). [" + _subcat + "]: " + exa.Message, _cat);
            }
        }

        /// <summary>
        /// Behavior after a pager button is being clicked within PrintView and populate the new data
        /// </summary>
        protected void RadBulkImportResultsGrid_PageIndexChanged(Object source, GridPageChangedEventArgs e)
        {
            try
            {
                PopulateImportData(e.NewPageIndex);
            }
            catch (Exception exa)
            {
                Trace.WriteLine("Warning: An exception occured while RadBulkImportResultsGrid_PageIndexChanged(). [" + _subcat + "]: " + exa.Message, _cat);
            }
        }

        /// <summary>
        /// Behavior after a grid item has been created: adds custom controls to the pager
        /// </summary>
        protected void RadBulkImportResultsGrid_ItemCreated(Object sender, GridItemEventArgs e)
        {
            try
            {
                // Add the following controls to the Pager...
                if (e.Item is GridPagerItem && e.Item.OwnerTableView == RadBulkImportResultsGrid.MasterTableView)
                {
                    // pager.
                    GridPagerItem gridPagerItem = e.Item as GridPagerItem;
                    // Add a space.
                    gridPagerItem.PagerContentCell.Controls.Add(new LiteralControl("<span style='width:10px; height:18px;'></span>\n"));
                    // Add a vertical divider.
                    gridPagerItem.PagerContentCell.Controls.Add(new LiteralControl("<span style='width:10px; height:18px;border-left:1px solid #aaaaaa;'></span>\n"));

                    // Add a label for the TextBox that we will add next.
                    Label label = new Label();
                    // The fixed IDs let ItemCommand find the text box with
                    // FindControl("txtPageInput").
                    label.ID = "txtPageLabel";
                    label.Text = "View page";

                    gridPagerItem.PagerContentCell.Controls.Add(label);
                    gridPagerItem.PagerContentCell.Controls.Add(new LiteralControl("\n"));

                    // Add a TextBox for the user to enter an arbitrary page number (i.e. one not on a Pager button).
                    TextBox textBox = new TextBox();
                    textBox.ID = "txtPageInput";
                    textBox.CssClass = "editbox";
                    textBox.Width = Unit.Pixel(30);
                    textBox.Attributes["onfocus"] = "ElementInFocus=this; this.className='editbox editbox_focus'";
                    textBox.Attributes["onblur"] = "ElementInFocus=null; this.className='editbox'";
                    textBox.Attributes["onmouseover"] = "this.className='editbox editbox_focus'";
                    textBox.Attributes["onmouseout"] = "if (ElementInFocus != this) {this.className='editbox';}";
                    textBox.Style["text-align"] = "right";

                    gridPagerItem.PagerContentCell.Controls.Add(textBox);
                    gridPagerItem.PagerContentCell.Controls.Add(new LiteralControl("\n"));


                    // Add a Button to navigate to the number entered in the above TextBox.
                    Button button = new Button();
                    button.ID = "butGotoPage";
                    button.Text = "Go";
                    button.CssClass = "button";
                    button.Height = Unit.Pixel(20);
                    button.Attributes["onfocus"] = "ElementInFocus=this; this.className='button button_highlight'";
                    button.Attributes["onblur"] = "ElementInFocus=null; this.className='button'";
                    button.Attributes["onmouseover"] = "this.className='button button_highlight'";
                    button.Attributes["onmouseout"] = "if (ElementInFocus != this) {this.className='button';}";
                    button.UseSubmitBehavior = true;
                    // Give it a command name so it is siginalled in RadBulkImportResultsGrid_ItemCommand().
                    button.CommandName = "PageCustom";

                    gridPagerItem.PagerContentCell.Controls.Add(button);
                } // if (e.Item is GridPagerItem && e.Item.OwnerTableView == RadBulkImportResultsGrid.MasterTableView)
            }

            #region EXCEPTION HANDLING ... PAGING/PRINT 3
            catch (Exception ex)
            {
                DisplayException(ex, "An error occurred while loading page information", 
                        "An error occured while creating custom pager in RadBulkImportResultsGrid_ItemCreated()", false);
            }
            #endregion EXCEPTION HANDLING ... PAGING/PRINT 3
        }

        /// <summary>
        /// During and post clicking any of the elements in the grid. Functionality: to check which item has been clicked 
        /// and what is the best behaviour of doing it
        /// </summary>
        protected void RadBulkImportResultsGrid_ItemCommand(Object sender, GridCommandEventArgs e)
        {
            try
            {
                if (e.CommandName == "ExpandCollapse")
                {
                    string styleExpanded = "font-weight:bold; color:#0000ff;";
                    string styleCollapsed = "";

                    // Expanded still holds the state from before the toggle, so a collapsed row is
                    // highlighted as it expands.
                    if (!e.Item.Expanded)
                    {
                        e.Item.Attributes["style"] = styleExpanded;
                    }
                    else
                    {
                        e.Item.Attributes["style"] = styleCollapsed;
                    }
                } // if (e.CommandName == "ExpandCollapse")

                if (e.CommandName == "PageCustom")
                {
                    // Get the TextBox in the PagerItem template.
                    TextBox textBox = e.Item.FindControl("txtPageInput") as TextBox;

                    // Parse the user input, attempting to convert to an Integer.
                    Int32 userInput;
                    // Input is 1-based and must lie within the current page count. Anything else,
                    // such as "0", text or a number past the end, is ignored and the page stays
                    // unchanged.
                    if (textBox != null && Int32.TryParse(textBox.Text, out userInput) && userInput >= 1 && userInput <= RadBulkImportResultsGrid.MasterTableView.PageCount)
                    {
                        // If is a valid number, change to the new page number and issue a new query command to show the indicated page.
                        RadBulkImportResultsGrid.MasterTableView.CurrentPageIndex = userInput - 1;

                        // as the current page index is changed the data has to repopulated
                        PopulateImportData(userInput - 1);
                    } // if (textBox != null && Int32.TryParse(textBox.Text, out userInput) && userInput >= 1 && userInput <= RadBulkImportResultsGrid.MasterTableView.PageCount)
                } // end if (e.CommandName == "PageCustom")
            }

            #region EXCEPTION HANDLING ... GRID
            catch (Exception ex)
            {
                DisplayException(ex, "An error occurred while loading certain data in the grid",
                        "An error occurred in RadBulkImportResultsGrid_ItemCommand() command name: \"" + e.CommandName + "\"", false);
            }
            #endregion EXCEPTION HANDLING ... GRID
        }

        /// <summary>
        /// To attach the script passed to the grid
        /// </summary>
        public void AttachClientScript(String script)
        {
            try
            {
                // Each call adds a separate script block to the grid's controls. The script is
                // inserted as given, without encoding.
                LiteralControl element = new LiteralControl(String.Format("<script type='text/javascript'>{0}</script>", script));
                //dynamically add the control to the grid in order to enable client side scripting.
                RadBulkImportResultsGrid.Controls.Add(element);
            }
            // trace here, as this is called for many times, it will be used for trouble shooting.
            catch (Exception ex) 
            { 
                Trace.WriteLine("Warning: An exception occurred in AttachClientScript(). SCRIPT: \"" + script + "\" [" + _subcat + "]: " + ex.Message, _cat);
            }
        }

        /// <summary>
        /// Functionality is to databind to the grid
        /// </summary>
        public void dataBindBulkDataGrid()
        {
            try
            {
                int total = 0;

                // This binding always starts at the first page.
                ImportData[] results = getAllBulkImports(out total, 0);

                // A null result is treated like an empty one, and the grid is still bound so it
                // shows an empty state.
                if (results == null)
                {
                    results = new ImportData[] { };
                    disableMenus();
                    Trace.WriteLine("Info: Data requested but was found empty. Menu disabled[" + _subcat + "]: ", _cat);
                }
                if (results.Length == 0)
                {
                    disableMenus();
                    Trace.WriteLine("Info: Data requested but was found empty. Menu disabled[" + _subcat + "]: ", _cat);
                }

                RadBulkImportResultsGrid.DataSource = results;
                RadBulkImportResultsGrid.PageSize = intNumberOfItemsPerPage;
                // VirtualItemCount carries the full total so the pager can show all pages while
                // only one page of rows is bound.
                RadBulkImportResultsGrid.VirtualItemCount = total;

                RadBulkImportResultsGrid.DataBind();
            }

            #region EXCEPTION HANDLING ... GRID II
            catch (Exception ex)
            {
                DisplayException(ex, "An error occurred while loading and binding data", 
                        "An error occurred in dataBindBulkDataGrid()", true);
            }
            #endregion EXCEPTION HANDLING ... GRID II
        }

        /// <summary>
        /// To disable the menus
        /// </summary>
        private void disableMenus()
        {
            try
            {
                if (!blnPrintView)
                {
                    // disable the menus
                    phAnimatedSortFilter.Visible = false;
                    imgStaticSortFilter.Visible = true;

                    phAnimatedPrint.Visible = false;
                    imgStaticPrint.Visible = true;
                } 
            }
            catch (Exception exs)
            {
                Trace.WriteLine("Warning: An exception occurred while disableMenus()[" + _subcat + "]: " + exs.Message, _cat);
            }
        }

        #region PRINTING
        /// <summary>
        /// This is set only by setForPrintingView, which must run before Page_Load so that setup
        /// and menu handling are skipped.
        /// </summary>
        bool blnPrintView = false;

        public void setForPrintingView(int filterChosen, int filterDateRange, string filterDatabase, DateTime filterDate,
                    int sortingChosen, int sortingOrder)
        {
            try
            {
                phFilterSortingMenu.Visible = false;
                phScripts.Visible = false;
                
                blnPrintView = true;

                // should show all results 
                RadBulkImportResultsGrid.AllowCustomPaging = false;
                RadBulkImportResultsGrid.AllowPaging = false;

                // These ViewState entries use the same keys and meanings as the ones written by
                // btnApplySortingFiltering_Click, because getAllBulkImports reads them.
                this.ViewState["filterchosen"] = filterChosen;
                this.ViewState["filterdaterange"] = filterDateRange;
                this.ViewState["filterdatabase"] = filterDatabase;
                this.ViewState["filterdate"] = filterDate;

                this.ViewState["sortingchosen"] = sortingChosen;
                this.ViewState["sortingorder"] = sortingOrder;
            }
            catch (Exception ex)
            {
                DisplayException(ex, "An error occured while setting for printing",
                        "An error while setForPrintingView() while putting values to viewstate", false); 
            }
        }
        #endregion PRINTING

        /// <summary>
        /// To get the imported value converted to a displayable string value
        /// </summary>
        public string GetImportedOnValue(object s)
        {
            try
            {
                ImportData ib = s as ImportData;
                if (ib == null) { return ""; }
                // Imports are shown as the day, full month name and year, for example "07 March
                // 2010".
                return ib.Date.ToString("dd MMMM yyyy");
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Warning: An ecxeption occured while GetImportedOnValue() [" + _subcat + "]: " + ex.Message, _cat);
                return String.Empty;
            }
        }

        /// <summary>
        /// To get the database value converted to a displayable string value
        /// </summary>
        public string GetImportedIntoArchiveStoreValue(object s)
        {
            try
            {
                ImportData ib = s as ImportData;
                if (ib == null) { return ""; }
                // Store names are HTML-encoded before they are written into the grid markup.
                return HttpUtility.HtmlEncode(ib.DbName);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Warning: An ecxeption occured while GetImportedIntoArchiveStoreValue() [" + _subcat + "]: " + ex.Message, _cat);
                return String.Empty;
            }
        }

        /// <summary>
        /// To get the total messages value converted to a displayable string value
        /// </summary>
        public string GetNumberOfImportedValuesValue(object s)
        {
            try
            {
                ImportData ib = s as ImportData;
                if (ib == null) { return ""; }
                return ib.TotalMessages.ToString();
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Warning: An ecxeption occured while GetNumberOfImportedValuesValue() [" + _subcat + "]: " + ex.Message, _cat);
                return String.Empty;
            }
        }

        /// <summary>
        /// Loads sorting details
        /// </summary>
        private void LoadComboSortInformation()
        {
            try
            {
                comboSortBy.DataSource = orderItemsList;
                comboSortBy.DataBind();

                comboOrder.DataSource = oldLateOrderItemList;
                comboOrder.DataBind();

                DatabaseComboBind();
            }
            #region EXCEPTION HANDLING ... INIT II
            catch (Exception ex)
            {
                DisplayException(ex, "An error occured while loading the sorting combo boxes",
                        "An error while LoadComboSortInformation() while loading array items", true);        
            }
            #endregion EXCEPTION HANDLING ... INIT II
        }

        /// <summary>
        /// Loads filter details
        /// </summary>
        private void LoadComboFilterInformation()
        {
            try
            {
                comboFilterList.DataSource = filterItemList;
                comboFilterList.DataBind();

                comboFilterDateList.DataSource = filterDateItemList;
                comboFilterDateList.DataBind();
            }
            #region EXCEPTION HANDLING ... FILTERING 1
            catch (Exception ex)
            {
                DisplayException(ex, "An error occured while loading the filtering combo boxes",
                        "An error while LoadComboFilterInformation() while loading the filtering data", true);  
            }
            #endregion EXCEPTION HANDLING ... FILTERING 1
        }

        /// <summary>
        /// Loads all the databases into the filtering list
        /// </summary>
        private int DatabaseComboBind()
        {
            try
            {
                Dictionary<string, string> mydatabases = getAllDatabases();
                int noOfCombos = 0;

                // The list is cleared first so rebinding never duplicates entries.
                comboFilterDB.Items.Clear();

                if (mydatabases != null)
                {
                    // add to combo
                    RadComboBoxItem item = new RadComboBoxItem();
                    item.Text = ALLDATABASES;
                    item.Value = "";
                    // add to combo
                    comboFilterDB.Items.Add(item);

                    foreach (KeyValuePair<string, string> entry in mydatabases)
                    {
                        // add to combo
                        item = new RadComboBoxItem();
                        item.Text = entry.Value;
                        item.Value = entry.Key;
                        // add to combo
                        comboFilterDB.Items.Add(item);

                        // keep counting
                        noOfCombos++;
                    } // foreach (KeyValuePair<string, string> entry in mydatabases)

                    // finally select the first entry
                    comboFilterDB.SelectedIndex = 0;
                }
                else
                {
                    Trace.WriteLine("Warning: The list of databases returned is null in function DatabaseComboBind() [" + _subcat + "]", _cat);
                }
                // The count excludes the "All Databases" entry, and 0 is returned when the list is
                // null. -1 means an exception occurred.
                return noOfCombos;
            }
            #region EXCEPTION HANDLING ... FILTERING 1 II
            catch (Exception ex)
            {
                DisplayException(ex, "An error occured while collecting the list of databases",
                        "An error occured while adding the list of databases to comboFilterDB in function DatabaseComboBind()", true);
                return -1;
            }
            #endregion EXCEPTION HANDLING ... FILTERING 1 II
        }

        /// <summary>
        /// Returns all the databases in a dictionary
        /// </summary>
        private Dictionary<string, string> getAllDatabases()
        {
            try
            {
                Dictionary<string, string> mydatabases = null;

                try
                {
                    // The retrieval runs inside an AdaCallContext that is disposed when the using
                    // block ends, as does the same retrieval in getAllBulkImports.
                    using (BradaTro.Ada.Security.AdaCallContext context = BradaTro.Ada.Security.AdaCallContext.Enter(true))
                    {
                        AuditDataRetrieval rtv = AuditDataRetrieval.CreateInstance();
                        mydatabases = rtv.GetImportFilters();
                    }
                }
                catch (Exception ex)
                {
                    // The error is reported to the page but swallowed here, so the caller sees
                    // null and the store combo stays empty.
                    DisplayException(ex);
                }

                return mydatabases;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Warning: An exception thrown in function getAllDatabases() [" + _subcat + "]: " + ex.Message, _cat);
                return null;
            }
        }

        /// <summary>
        /// Returns all the bulk imports taking in consideration the filtering and sorting
        /// </summary>
        private ImportData[] getAllBulkImports(out int total, int pageNumber)
        {
            // These defaults apply when no filter or sort has been chosen: no store, no date
            // bounds, ascending by date.
            Guid dbGUID = new Guid();
            DateTime? lowerBoundDT = null;
            DateTime? upperBoundDT = null;
            int rows = this.intNumberOfItemsPerPage;
            SortColumn sort = SortColumn.Date;
            ImportData[] resultsArray;

            try
            {
                #region FILTERING CASE
                // first do the filters
                if (this.ViewState["filterchosen"] != null)
                {
                    try
                    {
                        int filterChosen = int.Parse(this.ViewState["filterchosen"].ToString());

                        switch (filterChosen)
                        {
                            case 0: // date chosen
                                if ((this.ViewState["filterdaterange"] != null) && (this.ViewState["filterdate"] != null))
                                {
                                    int filterDateRange = int.Parse(this.ViewState["filterdaterange"].ToString());
                                    DateTime filterSelectedDate = (DateTime)this.ViewState["filterdate"];

                                    switch (filterDateRange)
                                    {
                                        // "ANY": no date bounds, so every import date matches.
                                        case 0:
                                            // leave DateTime? empty
                                            upperBoundDT = null;
                                            lowerBoundDT = null;
                                            break;
                                        case 1: // "IS EXACTLY":
                                            // select where filterSelectedDate is exact date
                                            upperBoundDT = filterSelectedDate;
                                            lowerBoundDT = filterSelectedDate;
                                            break;
                                        case 2: // "IS BEFORE":
                                            // select where filterSelectedDate is before date
                                            upperBoundDT = filterSelectedDate.AddDays(-1);
                                            lowerBoundDT = new DateTime(1950, 01, 01);
                                            break;
                                        case 3: // "IS AFTER":
                                            // select where filterSelectedDate is after date
                                            upperBoundDT = DateTime.Now;
                                            lowerBoundDT = filterSelectedDate.AddDays(1);
                                            break;
                                    } // end switch
                                } // end if
                                break;

                            case 1: // Database selected
                                if ((this.ViewState["filterdatabase"] != null) 
                                        && (this.ViewState["filterdatabase"].ToString() != string.Empty))
                                {
                                    // just give back the GUID and do not go further down
                                    dbGUID = new Guid(this.ViewState["filterdatabase"].ToString());
                                }
                                break;
                        } // end switch

                    }
                    catch (Exception exs)
                    {
                        // if you are here, then something must be wrong with case statement above
                        Trace.WriteLine("Warning: Failed while managing filtering in getAllBulkImports() [" + _subcat + "]: " + exs.Message, _cat);
                        throw new Exception("Failed during filtering case statement");
                    }
                }
                #endregion FILTERING CASE

                #region SORTING CASE
                // then sorting
                if (this.ViewState["sortingchosen"] != null)
                {
                    try
                    {
                        int sortingchosen = int.Parse(this.ViewState["sortingchosen"].ToString());
                        // sortingorder is read without a null check. It is assumed to be stored
                        // together with sortingchosen, which both the apply handler and
                        // setForPrintingView do.
                        int sortingorder = int.Parse(this.ViewState["sortingorder"].ToString());

                        switch (sortingchosen)
                        {
                            case 0: // date and place
                                // Order index 0 is the first entry of the order list shown for
                                // this sort column, and any other index means descending. This
                                // matches the order lists loaded in
                                // comboSortBy_SelectedIndexChanged.
                                if (sortingorder == 0)
                                {
                                    sort = SortColumn.Date;
                                }
                                else
                                {
                                    sort = SortColumn.DateDescend;
                                }
                                break;
                            case 1: // Database
                                if (sortingorder == 0)
                                {
                                    sort = SortColumn.Database;
                                }
                                else
                                {
                                    sort = SortColumn.DatabaseDescend;
                                }
                                break;
                            case 2: // Total Messages
                                if (sortingorder == 0)
                                {
                                    sort = SortColumn.TotalMessages;
                                }
                                else
                                {
                                    sort = SortColumn.TotalMessagesDescend;
                                }
                                break;
                        }
                    }
                    catch (Exception exs1)
                    {
                        Trace.WriteLine("Warning: Failed while managing sorting in getAllBulkImports() [" + _subcat + "]: " + exs1.Message, _cat);
                        throw new Exception("Failed during sorting case statement");
                    }
                } // if (this.ViewState["sortingchosen"] != null)
                #endregion SORTING CASE

                #region ASSIGN FILTERING AND SORTING
                try
                {
                    using (BradaTro.Ada.Security.AdaCallContext context = BradaTro.Ada.Security.AdaCallContext.Enter(true))
                    {
                        AuditDataRetrieval rtv = AuditDataRetrieval.CreateInstance();

                        // bind the whole data scheme to the grid if it is a print view
                        if (blnPrintView)
                        {
                            // the printable page does not want any items per page
                            // get the total amount of records with the specified sorting or filtering
                            resultsArray = rtv.GetImportData(dbGUID, lowerBoundDT, upperBoundDT, sort, 1, 0, out total);

                            // inialise row in order to get the whole data
                            if (total != 0) { rows = total; }

                            // the printable page does not need to use paging
                            pageNumber = 0;
                        }
                        else
                        {
                            rows = this.intNumberOfItemsPerPage;
                        } // if else (blnPrintView)

                        // read the data
                        resultsArray = rtv.GetImportData(dbGUID, lowerBoundDT, upperBoundDT, sort, 
                                (pageNumber * intNumberOfItemsPerPage) + 1, rows, out total);
                    } // using (BradaTro.Ada.Security.AdaCallContext context = BradaTro.Ada.Security.AdaCallContext.Enter(true))
                }
                catch (Exception exs)
                {
                    Trace.WriteLine("Warning: Failed while while assigning sorting filtering in getAllBulkImports() [" + _subcat + "]: " + exs.Message, _cat);
                    throw new Exception("Failed while while assigning sorting filtering");
                }
                #endregion ASSIGN FILTERING AND SORTING

            } // try
            #region EXCEPTION HANDLING ... GETTING DATA
            catch (Exception ex)
            {
                // On any failure the grid gets an empty page and a total of 0 instead of an
                // exception, and the user gets a generic message through the Exception event.
                resultsArray = new ImportData[] { };
                total = 0;
                DisplayException(ex, "An error occured while collecting data", 
                        "An error occurred getAllBulkImports()", false); 
            }
            #endregion EXCEPTION HANDLING ... GETTING DATA

            return resultsArray;
        }

        /// <summary>
        /// Populates the grid with new data if paging is changed
        /// </summary>
        private void PopulateImportData(int pageIndex)
        {
            try
            {
                int total;
                RadBulkImportResultsGrid.DataSource = getAllBulkImports(out total, pageIndex);
                RadBulkImportResultsGrid.PageSize = intNumberOfItemsPerPage;
                RadBulkImportResultsGrid.VirtualItemCount = total;

                RadBulkImportResultsGrid.DataBind();
            }
            #region EXCEPTION HANDLING ... PAGING/PRINT 5
            catch (Exception ex)
            {
                DisplayException(ex, "An error occurred while populating data", 
                        "An error occurred while PopulateImportData()", false);
            }
            #endregion EXCEPTION HANDLING ... PAGING/PRINT 5
        }

        #region EXCEPTION HANDLING

        #region EXCEPTION HANDLING ... PROPERTIES
        /// <summary>
        /// Displays an exception from the exceptions being thrown
        /// </summary>
        protected void DisplayException(Exception se)
        {
            try
            {
                // Errors reach the host page only through this event. With no subscriber they are
                // dropped silently.
                if (Exception != null) { Exception(this, se); }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error: An error occured in DisplayException() [" + _subcat + "]: " + ex.Message, _cat);
                throw new Exception("An error occured in DisplayException()");
            }
        }

        /// <summary>
        /// Displays an exception from the exceptions being thrown
        /// </summary>
        protected void DisplayException(Exception se, String strMessageToBeDisplayed, String strTitle, bool disableMenu)
        {
            try
            {
                Trace.WriteLine("Error: " + strTitle + " [" + _subcat + "]: " + se.Message, _cat);
                // Only the friendly message reaches the event. The full exception message goes to
                // the trace.
                DisplayException(new Exception(strMessageToBeDisplayed));

                // The print view has none of the menu controls, so menus are disabled only in the
                // normal view.
                if (disableMenu && !blnPrintView) { disableMenus(); }
            }
            catch (Exception exa)
            {
                Trace.WriteLine("Error: an error occured while displaying error message [" + _subcat + "]: " + exa.Message, _cat);
            }
        }
        #endregion EXCEPTION HANDLING ... PROPERTIES

        #endregion EXCEPTION HANDLING
    }
}
