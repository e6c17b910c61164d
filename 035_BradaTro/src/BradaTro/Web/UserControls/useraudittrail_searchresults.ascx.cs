using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Diagnostics;
using System.Data;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Text;
using System.Runtime.InteropServices;
using System.Text;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Security.Principal;
using System.Security.Cryptography;

using Telerik.WebControls;
using LANDETRO.Common.Web.Localization;
using LocalizedException = LANDETRO.Common.LocalizedException;
using BradaTro.Ada.Services;
using AuditDataRetrieval = BradaTro.Store.AuditDataRetrieval;
using Store.Audit;

namespace BradaTro.Web.UserControls
{
	public class audit_useraudittrail_searchresults : System.Web.UI.UserControl
	{
		private const string _cat = "auditUAT";
		private const string _subcat = "ASCX";

        // Main page
		private string allUsers = string.Empty;
		private string allConfigSections = string.Empty;

        private string[] orderItemsList = new string[]
		{ 
            "/common_auditing.FilterSortEnum.DateTime",
            "/common_auditing.FilterSortEnum.User",
            "/common_auditing.FilterSortEnum.Action"
        };

        private string[] oldLateOrderItemList = new string[]
		{ 
            "/common_auditing.FilterSortEnum.LatestOnTop",
            "/common_auditing.FilterSortEnum.OldestOnTop"
        };

        private string[] AZOrderItemList = new string[]
		{
            "/searchresults_ascx.comboOrder.AOnTop",
            "/searchresults_ascx.comboOrder.ZOnTop"
        };

        private string[] bigSmallOrderItemList = new string[]
		{
            "/common_auditing.FilterSortEnum.BiggestOnTop", 
            "/common_auditing.FilterSortEnum.SmallestOnTop"         
        };
        
        private string[] filterItemList = new string[]
		{
            "/common_auditing.FilterSortEnum.DateTime",
            "/common_auditing.FilterSortEnum.User",
            "/common_auditing.FilterSortEnum.Action"
        };

		private string[] filterDateItemList = new string[]
		{
            "/common_auditing.FilterSortEnum.Date_ANY",
			"/common_auditing.FilterSortEnum.Date_ISEXACTLY",
            "/common_auditing.FilterSortEnum.Date_ISBEFORE",
            "/common_auditing.FilterSortEnum.Date_ISAFTER"          
        };

        // printing querystring
		public string strQuerystring = "";

		// Fields containing web control settings
		private CSHelper _settings;
		private int NumberOfItemsPerPage = -1;
		private int NumberOfItemsPerPageDetail = -1;
		
		// Internal Variables
		private bool blnPrintView = false;
		private ViewMaster _vm;
		private string requestStartFunction;
		private string requestEndFunction;

		// Web controls
		protected System.Web.UI.WebControls.PlaceHolder phScripts;
		protected System.Web.UI.WebControls.PlaceHolder phFilterSortingMenu;
		protected System.Web.UI.WebControls.PlaceHolder phAnimatedSortFilter;
		protected System.Web.UI.WebControls.Image imgStaticSortFilter;
		protected System.Web.UI.WebControls.PlaceHolder phAnimatedPrint;
		protected System.Web.UI.WebControls.Image imgStaticPrint;
		protected System.Web.UI.WebControls.ImageButton imgGrpByUser;
		protected System.Web.UI.WebControls.ImageButton imgGrpByDate;
		protected System.Web.UI.WebControls.Label lblFilterBy;
		protected RadComboBox comboFilterList;
		protected RadComboBox comboFilterDateList;
		protected System.Web.UI.WebControls.PlaceHolder plhDateCondition;
		protected RadDatePicker txtDate;
		protected System.Web.UI.HtmlControls.HtmlGenericControl imgCalendar;
		protected RadComboBox comboFilterUser;
		protected RadComboBox comboFilterConfigSection;
		protected System.Web.UI.WebControls.Label lblSortBy;
		protected RadComboBox comboSortBy;
		protected RadComboBox comboOrder;
		protected System.Web.UI.WebControls.Button btnApplySortingFiltering;
		protected RadAjaxPanel RadAjaxPanelFiltering;
		protected RadGrid RadUserAuditTrailResultsGrid;
		protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;

		// Declare exception delegate
		public event ExceptionHandler Exception
		{
			// Subscribers receive the user-facing exception built by DisplayException. With no
			// subscriber, errors are only traced.
			add { u += value; }
			remove { u -= value; }
		}
        public delegate void ExceptionHandler(object sender, Exception se);
        // Declare Events
        private ExceptionHandler u = null;

		#region Properties
		public ViewMaster vm
		{
			get { return _vm; }
			set { _vm = value; }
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
		/// Number of items to be shown per page in the results grid
		/// Get function looks for the private var. NumberOfItemsPerPage.
		/// If is set to -1. Then, Get looks for the Profile value of ResultsPP
		/// If Profile value = -1. Then define NumberOfItemsPerPage = 25
		/// </summary>
		/// <value>NumberOfItemsPerPage</value>
		private int intNumberOfItemsPerPage
		{
			get
			{
				// -1 means "not loaded yet". The profile value is read once per request. Any
				// failure to read or cast it is ignored, and the page size falls back to 25. A
				// stored 0 is kept as it is, because only negative values fall back.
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
					{ }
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

		/// <summary>
		/// Number of items to be shown per page in the detail tables of the results grid
		/// Get function takes the value of intNumberOfItemsPerPage.
		/// </summary>
		private int intNumberOfItemsPerPageDetail
		{
			get
			{
				// The detail page size is recomputed from the master page size on every read, so a
				// value set through the setter is overwritten by the next get.
				NumberOfItemsPerPageDetail = intNumberOfItemsPerPage;
				return NumberOfItemsPerPageDetail;
			}
            set
            {
                NumberOfItemsPerPageDetail = value;
            }
		}

		#endregion Properties

        /// <summary>
        /// Gets the no records text.
        /// </summary>
        /// <returns></returns>
        protected string GetNoRecordsText()
        {
            return this.StringsProvider1.GetString("/common_results.lblNoRecords");
        }

		#region Event Handlers
		#region OnInit|Onload|OnPreRender stuff

		/// <summary>
		/// OnPreRender
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
		}

		protected void Page_Load(object sender, EventArgs e)
		{
			try
			{
				#region Localized Strings

				imgStaticSortFilter.ToolTip = ResourceHelper.GetSortFilterTitle;
				imgStaticPrint.ToolTip = ResourceHelper.GetPrintPreviewTitle;
				btnApplySortingFiltering.Text = ResourceHelper.GetApplySortingFiltering;

				imgGrpByUser.ToolTip = StringsProvider1.GetString("/common_auditing.GrpByUser.Title");
				imgGrpByDate.ToolTip = StringsProvider1.GetString("/common_auditing.GrpByDate.Title");
				
				allUsers = StringsProvider1.GetString("/common_auditing..AllUsers");
				allConfigSections = StringsProvider1.GetString("/common_auditing..AllConfigurationSections");

				ResourceHelper.Common.SetRADCalendarFastNavigationText(txtDate.Calendar);

				ResourceHelper.Common.SetGridExpandCollapseTT(RadUserAuditTrailResultsGrid);

				#endregion Localized Strings

				#region Script Attachments
				// Add the client scripts from the events attached by the parent.
				try
				{
					// The client handlers are attached only when the host page supplied them.
					// Otherwise the grid and the panel keep their own.
					if (requestStartFunction != null)
					{
						RadUserAuditTrailResultsGrid.ClientSettings.ClientEvents.OnRequestStart = requestStartFunction;
						RadAjaxPanelFiltering.ClientEvents.OnRequestStart = requestStartFunction;
					}
					if (requestEndFunction != null)
					{
						RadUserAuditTrailResultsGrid.ClientSettings.ClientEvents.OnRequestEnd = requestEndFunction;
						RadAjaxPanelFiltering.ClientEvents.OnResponseEnd = requestEndFunction;
					}
				}
				catch (Exception innerSearchEx)
				{
					System.Diagnostics.Trace.WriteLine("Warning: An exception occured from User Page Load, attaching scripts to master file [ASCX]: " +
						innerSearchEx.Message, _cat);

					throw innerSearchEx;
				}
				#endregion

				#region setup print view and sorting and querystring and populate grid

				if (!blnPrintView) // Not a print view
				{
					try
					{
						// Sorting and filtering
						vm.AddAjaxControl(imgGrpByDate);
						vm.AddAjaxControl(imgGrpByUser);
						vm.AddAjaxControl(btnApplySortingFiltering);

						vm.AddAjaxControl(comboFilterConfigSection);
						vm.AddAjaxControl(comboFilterDateList);
						vm.AddAjaxControl(comboFilterList);
						vm.AddAjaxControl(comboFilterUser);
						vm.AddAjaxControl(comboOrder);
						vm.AddAjaxControl(comboSortBy);

						// Prepare querystrings for opening print view in a popup
						try
						{	
							// The query string is rebuilt on every non-print load, so the print
							// link reflects the ViewState of the current request.
							setupQueryString();
						}
						catch (Exception innerPrereportEx)
						{
							System.Diagnostics.Trace.WriteLine("Warning: An exception occured from User Audit Trail Control, while creating querystring [ASCX]: " +
								innerPrereportEx.Message, _cat);

							throw innerPrereportEx;
						}
					}
					catch (Exception innerSectionEx)
					{
						System.Diagnostics.Trace.WriteLine("Warning: An exception occured from Page Load, attaching controls to Ajax [ASCX]: " +
							innerSectionEx.Message, _cat);

						throw innerSectionEx;
					}
					System.Diagnostics.Trace.WriteLine("Info: Pageload, Data loaded to printview [ASCX]", _cat);
				}

				#endregion setup print view and sorting and querystring and populate grid
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Warning: An exception occured from Page Load: " + ex.Message, _cat);
				// Every failure during load is replaced by one localized message. The detailed
				// text goes only to the trace.
				DisplayException(new Exception(this.StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingPage")));
			}
		}

		/// <summary>
		/// Raises the init event. Loads the sorting and filtering information
		/// </summary>
		/// <param name="e">An <see cref="System.EventArgs"/> object that contains the event data.</param>
		protected override void OnInit(EventArgs e)
		{
			try
			{
				((ISupportInitialize)this.StringsProvider1).BeginInit();
				((ISupportInitialize)this.StringsProvider1).EndInit();
				base.OnInit(e);

				_settings = new CSHelper(this.Context);
                // The combos, query string and calendar date are filled only on the first request.
                // After that their state comes from ViewState, and in the print view the combos
                // are never filled.
                if (!Page.IsPostBack && !blnPrintView)
                {
                    // Sorting information in comboFilterList
                    try
                    {
                        LoadComboSortInformation();
                        LoadComboFilterInformation();
                    }
                    catch (Exception innerSortEx)
                    {
                        System.Diagnostics.Trace.WriteLine("Warning: An exception occured from User Audit Trail Control, while loading filtering and sorting combo boxes: " +
                            innerSortEx.Message, _cat);

                        throw innerSortEx;
                    }

                    // Prepare querystring
                    try
                    {
                        setupQueryString();
                    }
                    catch (Exception innerPrereportEx)
                    {
                        System.Diagnostics.Trace.WriteLine("Warning: An exception occured from User Audit Trail Control, while creating querystring: " +
                            innerPrereportEx.Message, _cat);

                        throw innerPrereportEx;
                    }

                    // Setting the date on the inbuilt calendar
                    txtDate.SelectedDate = DateTime.Today;
                }
			}
			catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured from User Audit Trail Control init: " + ex.Message, _cat);
                DisplayException(new Exception(this.StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileInitialisingPage")));
			}
		}

		/// <summary>
		/// setupQueryString
		/// </summary>
		private void setupQueryString()
		{
            try
            {
                // Prepare querystrings for opening print view in a popup
                if (this.ViewState["filterdate"] != null)
                {
                    // Every filter key is written into the print URL. The user and action values
                    // are URL-encoded because they are free text, while the indexes and date parts
                    // are plain integers. The Day, Month and Year parts are sent separately, so
                    // the date crosses the query string without any culture formatting.
                    strQuerystring = "filterdateD={0}&filterdateM={1}&filterdateY={2}&filterchosen={3}&filterdaterange={4}&filteruser={5}&filteraction={6}&sortingchosen={7}&sortingorder={8}&";
                    strQuerystring = string.Format(strQuerystring,
                        ((DateTime)this.ViewState["filterdate"]).Day,
                        ((DateTime)this.ViewState["filterdate"]).Month,
                        ((DateTime)this.ViewState["filterdate"]).Year,
                        this.ViewState["filterchosen"].ToString(),
                        this.ViewState["filterdaterange"].ToString(),
                        HttpUtility.UrlEncode(this.ViewState["filteruser"].ToString()),
                        HttpUtility.UrlEncode(this.ViewState["filteraction"].ToString()),
                        this.ViewState["sortingchosen"].ToString(),
                        this.ViewState["sortingorder"].ToString());

                    // When grouping has never been chosen, it is set to "date" here and stored in
                    // ViewState. Later reads of ViewState["groupby"].ToString() rely on this.
                    if (this.ViewState["groupby"] == null)
                    {
                        // default is by date
                        this.ViewState["groupby"] = "date";
                    }
                    // The format string above ends with '&', so groupby is appended as the last
                    // pair without adding a separator.
                    strQuerystring += string.Format("groupby={0}", this.ViewState["groupby"].ToString());
                }
                else
                {
                    if (this.ViewState["groupby"] == null)
                    {
                        // default is by date
                        this.ViewState["groupby"] = "date";
                    }
                    strQuerystring = string.Format("groupby={0}", this.ViewState["groupby"].ToString());
                }

                #region Compose URL for printview
                // only go to print view if one of the filters is chosen
                if (this.ViewState["filterchosen"] != null)
                {
                    // The && operators bind tighter than ||. The final "None" test therefore
                    // belongs only to the third alternative, where filterchosen is 2. A date
                    // filter needs a range index above 0 (not "Any"), and a user filter needs a
                    // non-empty user value.
                    if ((((int)this.ViewState["filterchosen"] == 0) && ((int)this.ViewState["filterdaterange"] > 0)) ||
                        (((int)this.ViewState["filterchosen"] == 1) && this.ViewState["filteruser"].ToString() != string.Empty) ||
                        (((int)this.ViewState["filterchosen"] == 2) && this.ViewState["filteraction"].ToString() != string.Empty) &&
                            (int)this.ViewState["filterchosen"] == 2 && this.ViewState["filteraction"].ToString().CompareTo("None") != 0)
                    {
                        // Once a real filter is set, the print view opens directly in a new
                        // window. Otherwise the warning page is shown first, receiving the same
                        // query string after prntPg=7.
                        strQuerystring = string.Format("window.open('{0}', '_blank', 'toolbar=no, menubar=yes, status=yes, scrollbars=yes, resizable=yes')",
                            "auditing_useraudittrailprintview.aspx?" + strQuerystring);
                    }
                    else
                    {
                        strQuerystring = string.Format("openPrintPreviewPopupWindow('auditing_printpreview_warning.aspx?prntPg=7&{0}');", strQuerystring);
                    }
                }
                else
                {
                    strQuerystring = string.Format("openPrintPreviewPopupWindow('auditing_printpreview_warning.aspx?prntPg=7&{0}');", strQuerystring);
                }
                #endregion Compose URL for printview
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while, applying sorting and filtering event, generating querystring: " + ex.Message, _cat);
                throw ex;
            }
		}
		#endregion

		#region Menu Handlers

		/// <summary>
		/// Event handler for when the filter date button is clicked. Shows the date condition box.
		/// </summary>
		/// <param name="sender">An standard .NET sender object.</param>
		/// <param name="e">An <see cref="System.Web.UI.ImageClickEventArgs"/> object that contains the event data.</param>
		protected void btnFilterdateimg_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			// Display filter create date information
			try
			{
				plhDateCondition.Visible = true;
			}
			catch (Exception ex)
			{
				DisplayException(ex, this.StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingMenuInfo"), "An error occured while loading the filterDate btnFilterdateimg_Click()", false);
			}
		}

		/// <summary>
		/// When filtering and sorting is applied, the information variables
		/// are saved in the ViewState so that it can be picked up
		/// by the imported data function
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void btnApplySortingFiltering_Click(object sender, EventArgs e)
		{
			try
			{
				try
				{
                    // filter
                    this.ViewState["filterchosen"] = comboFilterList.SelectedIndex;
                    this.ViewState["filterdaterange"] = comboFilterDateList.SelectedIndex;
                    this.ViewState["filteruser"] = comboFilterUser.SelectedValue;
                    this.ViewState["filterdate"] = txtDate.SelectedDate;
                    this.ViewState["filteraction"] = comboFilterConfigSection.SelectedValue;

                    // sorting
                    this.ViewState["sortingchosen"] = comboSortBy.SelectedIndex;
                    this.ViewState["sortingorder"] = comboOrder.SelectedIndex;
				}
				catch(Exception innerViewStateEx)
				{
					System.Diagnostics.Trace.WriteLine("Warning: An exception occured while from UAT Control, applying sorting and filtering event, saving values to viewstate: " +
						innerViewStateEx.Message, _cat);

					throw innerViewStateEx;
				}
				try
				{
					RadUserAuditTrailResultsGrid.MasterTableView.CurrentPageIndex = 0;
					PopulateImportData(0);
				}
				catch (Exception innerBindEx)
				{
					System.Diagnostics.Trace.WriteLine("Warning: An exception occured while from UAT Control, applying sorting and filtering event, populating data: " +
						innerBindEx.Message, _cat);

					throw innerBindEx;
				}
				try
				{
					setupQueryString();
				}
				catch (Exception innerSqrStrEx)
				{
					System.Diagnostics.Trace.WriteLine("Warning: An exception occured while getting data from UAT Control, applying sorting and filtering event, generating querystring: " +
						innerSqrStrEx.Message, _cat);

					throw innerSqrStrEx;
				}
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Warning: An exception occured while getting data from User Audit Trail Control, applying sorting and filtering event: " + ex.Message, _cat);
                DisplayException(new Exception(this.StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileApplyingSortFilter")));
			}
		}

		/// <summary>
		/// Group by date button event. Set the sorting box to sort by date and order by latest on top
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void imgGrpByDate_Click(object sender, ImageClickEventArgs e)
		{
			try
			{
				// groupby
				this.ViewState["groupby"] = "date";
				// The first column of the detail table is shown only when grouping by date. When
				// grouping by user it is hidden.
				RadUserAuditTrailResultsGrid.MasterTableView.DetailTables[0].Columns[0].Visible = true;

				// populate the sorting to latest on top
				this.ViewState["sortingchosen"] = 0;
				this.ViewState["sortingorder"] = 0;
				comboSortBy.SelectedIndex = 0;
				// The order combo is refilled to match the sort field, because the A-Z and
				// latest/oldest labels share index 0 and 1.
				ResourceHelper.ComboAssignLocalisedStrings(comboOrder, oldLateOrderItemList);

                comboOrder.SelectedIndex = 0;
                // databind data
                dataBindUserAuditTrailDataGrid(false);
                // create querystring
                setupQueryString();
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Warning: An exception occured while getting data from User Audit Trail Control, Group by date button event: " + ex.Message, _cat);
				DisplayException(new Exception(this.StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileGroupingByDate")));
			}
		}

		/// <summary>
		/// Group by user button event. Set the sorting box to sort by user and order A on top
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void imgGrpByUser_Click(object sender, ImageClickEventArgs e)
		{
			try
			{
				// groupby
				this.ViewState["groupby"] = "user";
				RadUserAuditTrailResultsGrid.MasterTableView.DetailTables[0].Columns[0].Visible = false;
				// populate the sorting by user
				this.ViewState["sortingchosen"] = 1;
				this.ViewState["sortingorder"] = 0;
				comboSortBy.SelectedIndex = 1;
				ResourceHelper.ComboAssignLocalisedStrings(comboOrder, AZOrderItemList);
                comboOrder.SelectedIndex = 0;
                // databind data
                dataBindUserAuditTrailDataGrid(false);
                // create querystring
                setupQueryString();
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Warning: An exception occured while getting data from User Audit Trail Control, Group by user button event: " + ex.Message, _cat);
				DisplayException(new Exception(this.StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileGroupingByUsers")));
			}
		}

        /// <summary>
        /// Event fires when [sort by combo selected index changed]. This function will populate the
        /// order combo box with information from the matching string array.
        /// </summary>
        /// <param name="o">The object.</param>
        /// <param name="e">The <see cref="Telerik.WebControls.RadComboBoxSelectedIndexChangedEventArgs"/> instance containing the event data.</param>
        protected void comboSortBy_SelectedIndexChanged(object o, RadComboBoxSelectedIndexChangedEventArgs e)
        {
            try
            {
                // Index 2 (action) uses the same A-Z order labels as index 1 (user).
                // bigSmallOrderItemList is not used here.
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
                }

                try
                {
                    comboOrder.DataBind();
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Warning: An exception occured while loading sorting infomation. An error occured for comboSortBy_SelectedIndexChanged() while comboOrder.DataBind() [ASCX]: " + ex.Message, _cat);
                    throw new Exception("An error occurred while while comboOrder.DataBind()");
                }
            }
            catch (Exception ex)
            {
                DisplayException(ex, this.StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingSortingInfo"), "An error occured for comboSortBy_SelectedIndexChanged()", false);
            }
        }

		/// <summary>
		/// Event fires when [Filter by combo selected index changed].
		/// Enables / disables date condition box
		/// </summary>
		/// <param name="o">The object.</param>
		/// <param name="e">The <see cref="Telerik.WebControls.RadComboBoxSelectedIndexChangedEventArgs"/> instance containing the event data.</param>
		protected void comboFilterList_SelectedIndexChanged(object o, RadComboBoxSelectedIndexChangedEventArgs e)
		{
			try
			{
				#region Setup the filter criteria

				switch (comboFilterList.SelectedIndex)
				{
					case 0:
                        comboFilterDateList.Visible = true;
                        comboFilterUser.Visible = false;
						plhDateCondition.Visible = false;
                        comboFilterConfigSection.Visible = false;

						// Index 0 of the date list is "Any", which needs no date, so the date
						// picker is hidden for it.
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
						plhDateCondition.Visible = false;
                        comboFilterConfigSection.Visible = false;
                        comboFilterUser.Visible = true;
						break;
					case 2:
                        comboFilterDateList.Visible = false;
						plhDateCondition.Visible = false;
                        comboFilterUser.Visible = false;
                        comboFilterConfigSection.Visible = true;
						break;
				}
				#endregion Setup the filter criteria
			}
			catch (Exception ex)
			{
				DisplayException(ex, this.StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingFilteringInfo"), "An error occured while loading the filtering data comboFilterList_SelectedIndexChanged()", false);
			}
		}

		/// <summary>
		/// Event fires when [Filter by date combo selected index changed].
		/// Enables / disables date condition box
		/// </summary>
		/// <param name="o">The object.</param>
		/// <param name="e">The <see cref="Telerik.WebControls.RadComboBoxSelectedIndexChangedEventArgs"/> instance containing the event data.</param>
		protected void comboFilterDateList_SelectedIndexChanged(object o, RadComboBoxSelectedIndexChangedEventArgs e)
		{
			try
			{
				#region Setup the filter criteria
				if (comboFilterDateList.SelectedIndex == 0)
				{
					plhDateCondition.Visible = false;
				}
				else
				{
					plhDateCondition.Visible = true;
				}

				#endregion Setup the filter criteria
			}
			catch (Exception ex)
			{
				DisplayException(ex, this.StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileSettingFilteringInfo"), string.Format("Exception while setting phlDateCondition visibility for comboFilterDateList.SelectedIndex:{0} comboFilterDateList_SelectedIndexChanged()", comboFilterDateList.SelectedIndex), false);
			}
		}
		#endregion Menu Handlers
		#endregion

		#region Grid Handling
		/// <summary>
		/// Runs every time that the page changes. Data can be picked out from the
		/// e.Item
		/// </summary>
		/// <param name="source">The source.</param>
		/// <param name="e">The <see cref="Telerik.WebControls.GridPageChangedEventArgs"/> instance containing the event data.</param>
		protected void RadUserAuditTrailResultsGrid_PageIndexChanged(object source, GridPageChangedEventArgs e)
		{
			try
			{				
				// Page changes inside detail tables are left to the grid, which raises
				// DetailTableDataBind for them.
				if (e.Item.OwnerTableView == RadUserAuditTrailResultsGrid.MasterTableView)
				{
					// populate the grid data when is the master table only
					PopulateImportData(e.NewPageIndex);
				}
			}
			catch (Exception ex)
			{
				DisplayException(ex, this.StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileRetreivingDataForNewPage"), string.Format("Exception while changing page index to:{0} RadUserAuditTrailResultsGrid_PageIndexChanged()", e.NewPageIndex), false);
			}
		}

		/// <summary>
		/// Fires when a new item is created. The function checks the item type:
		/// If it is a pager item, we attach a goto page label, textbox and button
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="Telerik.WebControls.GridItemEventArgs"/> instance containing the event data.</param>
		protected void RadUserAuditTrailResultsGrid_ItemCreated(object sender, GridItemEventArgs e)
		{
			try
            {
                // The goto-page controls are added to every pager, including those of detail
                // tables. ItemCommand tells the two cases apart through OwnerTableView.
                if (e.Item is GridPagerItem)
				{
					#region Configure Goto pager element in the bottom
					GridPagerItem pagerItem = e.Item as GridPagerItem;

					// Add pad section
					pagerItem.PagerContentCell.Controls.Add(new LiteralControl("<span style='width:10px; height:18px;'></span>\n"));
					// Add separator
					pagerItem.PagerContentCell.Controls.Add(new LiteralControl("<span style='width:10px; height:18px;border-left:1px solid #aaaaaa;'></span>\n"));
					// add page label
					Label labelPageName = new Label();
					// Fixed IDs let ItemCommand find the textbox again inside the same pager item.
					labelPageName.ID = "txtPageLabel";
					labelPageName.Text = this.StringsProvider1.GetString("/common_auditing.txtPageLabel");
					pagerItem.PagerContentCell.Controls.Add(labelPageName);
					pagerItem.PagerContentCell.Controls.Add(new LiteralControl("\n"));

					// add standard textbox
					TextBox textBoxPageNo = new TextBox();
					textBoxPageNo.ID = "txtPageInput";
					textBoxPageNo.CssClass = "editbox";
					textBoxPageNo.Width = 30;
                    textBoxPageNo.Attributes["onfocus"] = "ElementInFocus=this; this.className='editbox editbox_focus'";
                    textBoxPageNo.Attributes["onblur"] = "ElementInFocus=null; this.className='editbox'";
                    textBoxPageNo.Attributes["onmouseover"] = "this.className='editbox editbox_focus'";
                    textBoxPageNo.Attributes["onmouseout"] = "if (ElementInFocus != this) {this.className='editbox';}";
                    textBoxPageNo.Style["text-align"] = "right";
					pagerItem.PagerContentCell.Controls.Add(textBoxPageNo);
					pagerItem.PagerContentCell.Controls.Add(new LiteralControl("\n"));

					// add the goto button
					Button butGotoPage = new Button();
					butGotoPage.ID = "butGotoPage";
					butGotoPage.Text = this.StringsProvider1.GetString("/common_auditing.butGotoPage");
					butGotoPage.CssClass = "button";        
                    butGotoPage.Height = 20;
                    butGotoPage.Attributes["onfocus"] = "ElementInFocus=this; this.className='button button_highlight'";
                    butGotoPage.Attributes["onblur"] = "ElementInFocus=null; this.className='button'";
                    butGotoPage.Attributes["onmouseover"] = "this.className='button button_highlight'";
                    butGotoPage.Attributes["onmouseout"] = "if (ElementInFocus != this) {this.className='button';}";
					butGotoPage.UseSubmitBehavior = true;
					// ItemCommand recognises this command name.
					butGotoPage.CommandName = "PageCustom";
					pagerItem.PagerContentCell.Controls.Add(butGotoPage);
					#endregion Configure Goto pager element
				}
			}
			catch (Exception ex)
			{
				DisplayException(ex, this.StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileAttachingDataToGrid"), "Exception while RadUserAuditTrailResultsGrid_ItemCreated()", false);
			}
		}

		/// <summary>
		/// Raises when [command for item]. This controls the item expanding and collapse events
		/// which changes the colour of the row accordingly
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="Telerik.WebControls.GridCommandEventArgs"/> instance containing the event data.</param>
		protected void RadUserAuditTrailResultsGrid_ItemCommand(object sender, GridCommandEventArgs e)
		{
			try
			{
                if (e.CommandName == "ExpandCollapse")
				{					
                    // set the attribute for colour
					string beenOpenedColour = "font-weight:bold; color:#0000ff;";
                    string closedColour = "";

					// Expanded still holds the state from before this command is handled. A row
					// that is collapsed now is about to open, so it gets the highlighted style.
					if (e.Item.Expanded == false)
					{
						e.Item.Attributes["style"] = beenOpenedColour;
					}
					else
					{
						e.Item.Attributes["style"] = closedColour;						
					}
				}

				// Catch event for itemcommand named "PageCustom" and check for int input
				if (e.CommandName == "PageCustom")
				{
					// The textbox is found by the fixed ID "txtPageInput" given in ItemCreated.
					// Input that is not a number, or outside 1..PageCount, is ignored without a
					// message.
					TextBox Pagetextbox = e.Item.FindControl("txtPageInput") as TextBox;
					int intTextValue;
					if (Pagetextbox != null && int.TryParse(Pagetextbox.Text, out intTextValue))
					{
						if (intTextValue >= 1 && intTextValue <= e.Item.OwnerTableView.PageCount)
						{
							// The user types a 1-based page number, while the grid index is
							// 0-based. Page 3 becomes index 2.
							e.Item.OwnerTableView.CurrentPageIndex = intTextValue - 1;
							if (e.Item.OwnerTableView == RadUserAuditTrailResultsGrid.MasterTableView)
							{
								// The master table uses custom paging and is bound by hand. A
								// detail table rebinds itself through DetailTableDataBind.
								PopulateImportData(intTextValue - 1);
							}
							else
							{
								e.Item.OwnerTableView.Rebind();
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				DisplayException(ex, this.StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileAttachingDataToGrid"), "Exception while RadUserAuditTrailResultsGrid_ItemCommand()", false);
			}
		}

		/// <summary>
		/// Handles the ItemDataBound event of the results grid. For master items it finds the
		/// expand and collapse button and makes a click on the row trigger it. For detail items
		/// it attaches a js popup call that opens the details of the action
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="Telerik.WebControls.GridItemEventArgs"/> instance containing the event data.</param>
		protected void RadRetentionResultsGrid_ItemDataBound(object sender, GridItemEventArgs e)
		{
			try
            {
                // Set the action URL for each action
                string strRedirectActionURL = "";


				#region Set onclick for master grid collapse and expand
                // If it is the masterview set the onclick for the expand and collapse box
                if (e.Item.DataItem is KeyValuePair<Guid, string> || e.Item.DataItem is DateTime)
				{
					string newSyncScript = "document.getElementById('{0}').click()";
					// from the client id of the contained expand and collapse image button
					// assign onClick clientsidescript
					List<Control> clientIDs = FindControlsByType(e.Item, typeof(GridImageButton));
					// FindControlsByType returns null if its search failed. The foreach would then
					// throw, and the outer catch reports the binding error.
					foreach (GridImageButton imgButton in clientIDs)
					{
						if (imgButton.CommandName == "ExpandCollapse")
						{
							// Clicking anywhere on the master row triggers the client-side click
							// of the grid's own expand/collapse button. The first matching button
							// is used.
							e.Item.Attributes["onclick"] = string.Format(newSyncScript, imgButton.ClientID);
							break;
						}
					}
					System.Diagnostics.Trace.WriteLine("Info: User Audit Trail datagrid bound set onclick for expand and collapse for master items", _cat);
				}
				#endregion
				#region Set the object get for the Detail View Grids
				// both user date and user use the same sql statement. The only difference is that they brake
				// at different points. The sorting and filtering also dont change since both user date and user
                // use the same fields returned from the sql statement.
                else if (e.Item.DataItem is DataRowView)
				{
					#region Set the variables

					#region Setup the querystring to be passed to the user audit trail view page
					string strActionStringId = "";				// action string id from user action or user date action
					string strID = "";						// Id for the user setting, used for routing
					string strDisplayName = "";				// Display name needed for the scripting function in the web window
					string strFullQueryString = "";			// full query string

					string strEncodedUsername = "";			// user name
					string strEncodedTableCaller = "";		// user display name
					string strEncodedAction = "";			// action name

					#endregion Setup the querystring to be passed to the user audit trail view page
					#endregion Set the variables
					// Date grouping binds UserDateActionsRow and user grouping binds
					// UserActionsRow. The name and Guid fields come from the row in one case and
					// from the parent label in the other.
					if (((DataRowView)e.Item.DataItem).Row is global::Store.Audit.UserActionsDataSet.UserDateActionsRow)
					{
						global::Store.Audit.UserActionsDataSet.UserDateActionsRow dataDateRow = ((DataRowView)e.Item.DataItem).Row as global::Store.Audit.UserActionsDataSet.UserDateActionsRow;

						// Data Cell UserActionId bound string
						
						strActionStringId = dataDateRow.UserActionId.ToString();
						
						// Data Cell Action
						strEncodedAction = dataDateRow.Action;

						// Data Cell UserDisplayName
						if (dataDateRow.IsUserDisplayNameNull())
						{
							strEncodedTableCaller = null;
						}
						else
						{
							strEncodedTableCaller = dataDateRow.UserDisplayName;
						}

						// Data Cell UserName bound string
						if (dataDateRow.IsUserNameNull())
						{
							strEncodedUsername = null;
						}
						else
						{
							strEncodedUsername = dataDateRow.UserName;
						}
						
						// Format the UserName(DisplayName)
						strDisplayName = FormatUserName(strEncodedTableCaller, strEncodedUsername);
						// extract the UserGuid from the row
						strID = dataDateRow.UserGuid;

						// get the parent row hidden label and split the date data apart
						string strGrpType = ((Label)e.Item.OwnerTableView.ParentItem.FindControl("lblUserDateSplit")).Text;

						string[] dateDataSplit = strGrpType.Split(';');
					}
					else if (((DataRowView)e.Item.DataItem).Row is global::Store.Audit.UserActionsDataSet.UserActionsRow)
					{
						global::Store.Audit.UserActionsDataSet.UserActionsRow dataUserRow = ((DataRowView)e.Item.DataItem).Row as global::Store.Audit.UserActionsDataSet.UserActionsRow;

						// Data Cell UserActionId bound string
						strActionStringId = dataUserRow.UserActionId.ToString();
						// Data Cell Action
						strEncodedAction = dataUserRow.Action;
						// Display name from the parent row
						strDisplayName = ((Label)e.Item.OwnerTableView.ParentItem.FindControl("lblUserDate")).Text;
						// Data Cell CallerId
						strID = dataUserRow.CallerId;
					}
					// format the final querystring
					strFullQueryString = "uname={0}|actionid={1}|actionname={2}|userguid={3}";
					// Each value is Base64 encoded on its own, then the whole "key=value|..." text
					// is encoded again. Neither '|' nor '=' from the values can then break the
					// outer format. Only Base64 characters reach the URL.
					strFullQueryString = string.Format(strFullQueryString, toBase64(strDisplayName), toBase64(strActionStringId), toBase64(strEncodedAction), toBase64(strID));
					strFullQueryString = toBase64(strFullQueryString);
					// link the result ID to the details page using the querystring with the encoded base 64 querystring
                    strRedirectActionURL = "auditing_useraudittrailview.aspx?";
                    string strRedirectActionURLwithQUERYSTRING = strRedirectActionURL + strFullQueryString;
					
					string jsRedirectFunction = "openWindow('{0}')";
					// attach the popup window call when not printing
					if (!blnPrintView)
					{
						// In the print view no popup is attached, so printed rows are not
						// clickable.
						e.Item.Attributes["onclick"] = string.Format(jsRedirectFunction, strRedirectActionURLwithQUERYSTRING);
					}
					System.Diagnostics.Trace.WriteLine("Info: Set popup on click url for action: " + strActionStringId, _cat);
				}
				#endregion
			}
			catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while getting data from User Audit Trail Control, RadRetentionResultsGrid_ItemDataBound event: " + ex.Message, _cat);
				DisplayException(new Exception(this.StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileBindingDataToGrid")));
			}
		}

        /// <summary>
        /// Converts a string into a base 64 encoded string
        /// </summary>
        /// <param name="value">value to be converted to base 64 encoded word</param>
        /// <returns></returns>
        private string toBase64(string value)
        {
            // base 64 encode querystring
            byte[] strBytes = new byte[value.Length];
            // Encoding.Unicode is UTF-16, two bytes per character. "ab" gives 4 bytes and encodes
            // to 8 Base64 characters. A null value throws here, before any encoding happens.
            strBytes = System.Text.Encoding.Unicode.GetBytes(value);
            return Convert.ToBase64String(strBytes);
        }

		/// <summary>
		/// Event fires when we are data binding the detail view grid, detailView.
		/// The event will check the filtering and sorting values in the viewstate
		/// and setup a filter and a sorting query for the stored procedure.
		/// </summary>
		/// <param name="source">The sender.</param>
		/// <param name="e">The <see cref="Telerik.WebControls.GridDetailTableDataBindEventArgs"/> instance containing the event data.</param>
		protected void RadUserAuditTrailResultsGrid_DetailTableDataBind(object source, GridDetailTableDataBindEventArgs e)
		{
			try
            {
				#region Setup the needed variables
				// We need 4 values for the stored procedure
				// 1) AuditAction
                global::Store.Audit.AuditAction selectedAction = AuditAction.None;

				// 2) User, Null or Guid string value is valid
				Guid selectedUser = new Guid();

				// 3) DateCondition, Valid values are Null, Any, Exact, Before and After
                DateTime? dtRangeStart = null;
                DateTime? dtRangeEnd = null;

                // 4) Sort Column
                global::Store.Audit.SortColumn sortChosenCol = SortColumn.DateDesc;

				// In case we are printing, contest the total number of items and return those
				int intNumberOfItemsPerPageToBeReturned = this.intNumberOfItemsPerPage;

				#endregion Setup the needed variables

				#region Get the variables from the viewstate. Null values are not accepted
				if (this.ViewState["filterchosen"] != null)
				{
					try
					{
                        // The ViewState value is read back through ToString and int.Parse. It was
                        // stored as a combo SelectedIndex, so 0 = date, 1 = user, 2 = action,
                        // matching the order of filterItemList.
                        switch (int.Parse(this.ViewState["filterchosen"].ToString()))
                        {
                            case 0:             // Sort on this action
                                #region case 0
                                if (this.ViewState["filterdaterange"] != null &&
                                    this.ViewState["filterdate"] != null)
                                {
                                    int filterdaterange = int.Parse(this.ViewState["filterdaterange"].ToString());
                                    DateTime filterdate = (DateTime)this.ViewState["filterdate"];

                                    // The date bounds differ by grouping mode. Grouping by user
                                    // uses a one-day window for "On", from the date to the next
                                    // day. Grouping by date passes the same date as both bounds.
                                    if (this.ViewState["groupby"].ToString() == "user")
                                    {
                                        // grouped by user, the date on the date of the created table only
                                        switch (filterdaterange)
                                        {
                                            case 0: // Any
                                                dtRangeStart = null;
                                                dtRangeEnd = null;
                                                break;
                                            case 1: // On
                                                // For a filter date at midnight, "On" asks for the
                                                // range from that midnight up to the following
                                                // midnight.
                                                dtRangeStart = filterdate;
                                                dtRangeEnd = filterdate.AddDays(1);
                                                break;
                                            case 2: // ON or before
                                                // Before and after are expressed as ranges: a fixed
                                                // early lower bound for "before", and the current
                                                // time as the upper bound for "after".
                                                dtRangeStart = new DateTime(1950, 1, 1);                                                
                                                dtRangeEnd = filterdate;
                                                break;
                                            case 3: // ON or after
                                                // "On or after" starts at the day after the filter
                                                // date, so the filter date itself falls outside the
                                                // range.
                                                dtRangeStart = filterdate.AddDays(1);
                                                dtRangeEnd = DateTime.Now;
                                                break;
                                        }
                                    }
                                    else
                                    {
                                        // grouped by date, and later by user
                                        switch (filterdaterange)
                                        {
                                            case 0: // Any
                                                dtRangeStart = null;
                                                dtRangeEnd = null;
                                                break;
                                            case 1: // On
                                                // Both bounds are equal here. What the date-grouped
                                                // procedure makes of an equal start and end is
                                                // decided on its side.
                                                dtRangeStart = filterdate;
                                                dtRangeEnd = filterdate;
                                                break;
                                            case 2: // ON or before
                                                dtRangeStart = new DateTime(1950, 1, 1);
                                                // "On or before" ends one day before the filter date
                                                // when grouping by date, and at the filter date
                                                // itself when grouping by user.
                                                dtRangeEnd = filterdate.AddDays(-1);
                                                break;
                                            case 3: // ON or after
                                                dtRangeStart = filterdate.AddDays(1);
                                                dtRangeEnd = DateTime.Now;
                                                break;
                                        }
                                    }
                                }
                                #endregion case 0
                                break;
                            case 1:             // Use this user
                                #region case 1
                                if (this.ViewState["filteruser"] != null &&
                                    this.ViewState["filteruser"].ToString() != string.Empty)
                                {
				                    // we have vector 1 and a user value supplied, we require the guid
				                    // of the selected user and convert it to a guid
                                    selectedUser = new Guid(this.ViewState["filteruser"].ToString());
                                }
                                #endregion case 1
                                break;
                            case 2:             // Search for this action
                                #region case 2
                                if (this.ViewState["filteraction"] != null)
                                {
                                    // convert string to enum
                                    selectedAction = (global::Store.Audit.AuditAction)Enum.Parse(typeof(global::Store.Audit.AuditAction), this.ViewState["filteraction"].ToString(), true);
                                }
                                #endregion case 2
                                break;
                        }
					}
					catch (Exception innerEx)
					{
						System.Diagnostics.Trace.WriteLine("Warning: User Audit Trail datagridinding, failed while setting filtering", _cat);
						throw innerEx;
					}
				}
				System.Diagnostics.Trace.WriteLine("Info: Set up filtering setup for user audit trail", _cat);
				// SORTING
				if (this.ViewState["sortingchosen"] != null)
				{
					// 5) Sorting		
					// there are 3 possibilities: date/time, user and action
					try
					{
						// The sort field index follows orderItemsList (0 = date/time, 1 = user, 2
						// = action). Order index 0 maps to the Desc column and 1 to the Asc
						// column.
						int intSortingchosen = int.Parse(this.ViewState["sortingchosen"].ToString());
						// sortingorder is read whenever sortingchosen is present. The two values
						// are always written together in this control.
						int intSortingOrder = int.Parse(this.ViewState["sortingorder"].ToString());
                        switch (intSortingchosen)
						{
							case 0:
                                if (intSortingOrder == 0)
                                    sortChosenCol = SortColumn.DateDesc;
								else
                                    sortChosenCol = SortColumn.DateAsc;
								break;
							case 1:
                                if (intSortingOrder == 0)
                                    sortChosenCol = SortColumn.UserNameDesc;
								else
                                    sortChosenCol = SortColumn.UserNameAsc;
								break;
							case 2:
                                if (intSortingOrder == 0)
                                    sortChosenCol = SortColumn.AuditActionDesc;
								else
                                    sortChosenCol = SortColumn.AuditActionAsc;
								break;
						}
					}
					catch (Exception innerEx)
					{
						System.Diagnostics.Trace.WriteLine("Warning: User Audit Trail datagridinding, failed while setting sorting", _cat);
						throw innerEx;
					}
				}
				System.Diagnostics.Trace.WriteLine("Info: Set up sorting setup for user audit trail", _cat);

				#endregion Get the variables from the viewstate. Null values are not accepted

				#region Call stored procedure
				DataSet rawData = null;
				string DataTableName = "";

				// depending on grouping selection
                int intTotalRowCount;
                // The grouping mode decides both the stored procedure and the table name read from
                // the returned DataSet. "user" reads "UserActions"; any other value reads
                // "UserDateActions".
                if (this.ViewState["groupby"].ToString() == "user")
				{
					#region PAS Sql Data Accessor
					// The parent row's hidden label holds the user's Guid when grouping by user.
					// It replaces any Guid chosen through the user filter, so each expanded user
					// sees only their own actions.
					string userDataKeyAsString = ((Label)e.DetailTableView.ParentItem.FindControl("lblUserDateSplit")).Text;
					selectedUser = new Guid(userDataKeyAsString);
					
					DataTableName = "UserActions";

                    using (BradaTro.Ada.Security.AdaCallContext.Enter(true))
                    {
                        AuditDataRetrieval auNamesSource = AuditDataRetrieval.CreateInstance();

                        if (!this.blnPrintView)
                        {
                            // non printview
                            rawData = auNamesSource.GetUserActions(selectedUser, selectedAction, dtRangeStart, dtRangeEnd, sortChosenCol, ((e.DetailTableView.CurrentPageIndex)) * this.intNumberOfItemsPerPageDetail + 1, this.intNumberOfItemsPerPageDetail, out intTotalRowCount);
                            intNumberOfItemsPerPageToBeReturned = this.intNumberOfItemsPerPageDetail;
                            System.Diagnostics.Trace.WriteLine("Info: Retereived data for Users Grouping in printview", _cat);
                        }
						else
                        {
                            // A page size of 0 is used here only to learn the total row count. The
                            // second call then asks for that many rows, so the print view gets
                            // every action in one page.
                            rawData = auNamesSource.GetUserActions(selectedUser, selectedAction, dtRangeStart, dtRangeEnd, sortChosenCol, 1, 0, out intTotalRowCount);
							// printview
                            intNumberOfItemsPerPageToBeReturned = intTotalRowCount;
                            // The current page index of a detail table is normally 0 in the print
                            // view, so the start row is 1.
                            rawData = auNamesSource.GetUserActions(selectedUser, selectedAction, dtRangeStart, dtRangeEnd, sortChosenCol, ((e.DetailTableView.CurrentPageIndex)) * this.intNumberOfItemsPerPageDetail + 1, intNumberOfItemsPerPageToBeReturned, out intTotalRowCount);
							System.Diagnostics.Trace.WriteLine("Info: Retereived data for Users Grouping NON printview", _cat);
						}
                    }
					#endregion PAS Sql Data Accessor
				}
				else
				{
					#region PAS Sql Data Accessor
					// When grouping by date, the parent label holds "year;month;day" as written by
					// GetUserDateValueSplit, without zero padding. The three parts are parsed back
					// into a midnight DateTime.
					string[] dateType = ((Label)e.DetailTableView.ParentItem.FindControl("lblUserDateSplit")).Text.Split(';');
					int year = int.Parse(dateType[0]);
					int month = int.Parse(dateType[1]);
					int day = int.Parse(dateType[2]);
					DateTime currentTime = new DateTime(year, month, day);

					// The detail query covers exactly one calendar day, from midnight to the next
					// midnight. This overwrites any date range built from the filter above.
					dtRangeStart = currentTime;
					dtRangeEnd = currentTime.AddDays(1);

					DataTableName = "UserDateActions";

                    using (BradaTro.Ada.Security.AdaCallContext.Enter(true))
                    {
                        AuditDataRetrieval auNamesSource = AuditDataRetrieval.CreateInstance();

                        if (!this.blnPrintView)
					    {
						    // non printview
                            rawData = auNamesSource.GetUserDateActions(selectedUser, selectedAction, dtRangeStart, dtRangeEnd, sortChosenCol, ((e.DetailTableView.CurrentPageIndex)) * this.intNumberOfItemsPerPageDetail + 1, this.intNumberOfItemsPerPageDetail, out intTotalRowCount);
                            intNumberOfItemsPerPageToBeReturned = this.intNumberOfItemsPerPageDetail;
						    System.Diagnostics.Trace.WriteLine("Info: Retereived data for Date Grouping in printview", _cat);
					    }
					    else
					    {
						    // printview
                            rawData = auNamesSource.GetUserDateActions(selectedUser, selectedAction, dtRangeStart, dtRangeEnd, sortChosenCol, 1, 0, out intTotalRowCount);
						    intNumberOfItemsPerPageToBeReturned = intTotalRowCount;
                            rawData = auNamesSource.GetUserDateActions(selectedUser, selectedAction, dtRangeStart, dtRangeEnd, sortChosenCol, ((e.DetailTableView.CurrentPageIndex)) * this.intNumberOfItemsPerPageDetail + 1, intNumberOfItemsPerPageToBeReturned, out intTotalRowCount);
						    System.Diagnostics.Trace.WriteLine("Info: Retereived data for Date Grouping NON printview", _cat);
					    }
                    }
					#endregion PAS Sql Data Accessor
				}

				#endregion Call stored procedure

				#region Databind the results to the data grid
				e.DetailTableView.DataSource = rawData.Tables[DataTableName];

				// A total of 0 would give a page size of 0, so the page size keeps its previous
				// value in that case.
				if (intNumberOfItemsPerPageToBeReturned != 0)
				{
					e.DetailTableView.PageSize = intNumberOfItemsPerPageToBeReturned;
				}
				// The grid uses custom paging. VirtualItemCount tells it how many rows exist in
				// total, although the data source holds only the current page.
				e.DetailTableView.VirtualItemCount = intTotalRowCount;
				#endregion Databind the results to the data grid
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Warning: An exception occured while getting data from User Audit Trail Control, RadUserAuditTrailResultsGrid_DetailTableDataBind event: " + ex.Message, _cat);
				DisplayException(new Exception(this.StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileBindingDetailDataToGrid")));
			}
		}

		/// <summary>
		/// Function for finding the controls in the DataGrid of a specific type.
		/// This function is needed in order to set up the onclick() js function for expanding and collapsing of items
		/// </summary>
		/// <param name="root">Root Control element</param>
		/// <param name="type">Type of Control to look for</param>
		/// <returns>List of controls, returns null if an exception occured</returns>
		private List<Control> FindControlsByType(Control root, Type type)
		{
            try
            {
                List<Control> controlList = new List<Control>();
                FindControlsByType(root, type, controlList);
                return controlList;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception was found in FindControlsByType(Control root, Type type) [ASCX]: " + ex.Message, _cat);
                return null;
            }			
		}

		/// <summary>
		/// Function for finding the controls in the DataGrid of a specific type.
		/// Iterates throug all controls in an attemp to find the right One.
		/// </summary>
		/// <param name="root">Root element of the Controls</param>
		/// <param name="type">Type of Control to be returned</param>
		/// <param name="currentList">Controls found</param>
		private void FindControlsByType(Control root, Type type, List<Control> currentList)
		{
            try
            {
                if (root.HasControls())
                {
                    foreach (Control item in root.Controls)
                    {
                        // Only the exact type matches; subclasses of the given type are not
                        // collected. The search goes depth-first through all descendants.
                        if (item.GetType() == type)
                        {
                            currentList.Add(item);
                        }
                        FindControlsByType(item, type, currentList);
                    }
                }
                System.Diagnostics.Trace.WriteLine("Info: Find control by type [ASCX]", _cat);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception was found in FindControlsByType(Control root, Type type, List<Control> currentList) [ASCX]: " + ex.Message, _cat);
            }
		}

		/// <summary>
		/// Formats the display name + user name in a more readable format
		/// </summary>
		/// <param name="strDisplayName">string, display name</param>
		/// <param name="strUname">string, user name</param>
		/// <returns></returns>
		private string FormatUserName(string strDisplayName, string strUname)
		{
			// null name and user name give the localized N/A. A display name alone gives the
			// display name. A user name alone gives the user name. Both give "Display(user)". A
			// blank display name with no user name returns null.
			if (strDisplayName == null)
			{
				if (strUname == null)
				{
					System.Diagnostics.Trace.WriteLine("Warning: In FormatUserName() Display name and user name set to null", _cat);
					return this.StringsProvider1.GetString("/audit_useraudittrail_searchresults_ascx..NA");
				}
				else
				{
					if (strUname.Trim() == "")
					{
						System.Diagnostics.Trace.WriteLine("Warning: In FormatUserName() Display name set to null and user name set to empty string", _cat);
						return this.StringsProvider1.GetString("/audit_useraudittrail_searchresults_ascx..NA");
					}
					else
					{
						return strUname;
					}
				}
			}
			else
			{
				// displayname is not null continue with the name
				if (strDisplayName.Trim() == "")
				{
					// display name is a blank string, check uname
					if (strUname == null)
					{
						System.Diagnostics.Trace.WriteLine("Warning: In FormatUserName() Display name set to empty string and user name set to null", _cat);
						return null;
					}
					else
					{
						if (strUname.Trim() == "")
						{
							System.Diagnostics.Trace.WriteLine("Warning: In FormatUserName() Display name set to empty string and user name set to empty string", _cat);
							return null;
						}
						else
						{
							return strUname;
						}
					}
				}
				else
				{
					// display name is not empty or null
					if(strUname == null)
					{
						// return the display name only
						return strDisplayName;
					}
					else
					{
						if(strUname.Trim() == "")
						{
							// return the display name only
							return strDisplayName;
						}
						else
						{
							return string.Format("{0}({1})", strDisplayName, strUname);
						}
					}
				}
			}
		}
        #endregion

        /// <summary>
        /// Attaches the client script.
        /// </summary>
        /// <param name="script">The script.</param>
		public void AttachClientScript(string script)
		{
			try
			{
				LiteralControl ltlScriptControl =
					new LiteralControl(string.Format("<script type='text/javascript'>{0}</script>", script));
				// The script is added inside the grid's controls, so it is rendered wherever the
				// grid renders and only when it does.
				this.RadUserAuditTrailResultsGrid.Controls.Add(ltlScriptControl);
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Warning: An exception was found in AttachClientScript() [ASCX]: " + ex.Message, _cat);
			}
		}
		/// <summary>
		/// Gets the main header title.
		/// </summary>
		/// <param name="labelName">Name of the header label, which relates back to what the user is grouping by</param>
		/// <returns></returns>
		public string getMainHeaderTitle(string labelName)
		{
			try
			{
				// When grouping by user, the header says "User" and the inner column says
				// "DateTime". When grouping by date, the headers are swapped to "Date" and "User".
				// Unknown label names get an empty string.
				if (this.ViewState["groupby"].ToString() == "user")
				{
					// grouping by user
					if(labelName == "lblUserOrDate")
					{
						return this.StringsProvider1.GetString("/audit_useraudittrail_searchresults_ascx..User");
					}
					else if (labelName == "lblUser_DateTime")
					{
						return this.StringsProvider1.GetString("/audit_useraudittrail_searchresults_ascx..DateTime");
					}
				}
				else
				{
					// grouping by date
					if(labelName == "lblUserOrDate")
					{
						return this.StringsProvider1.GetString("/audit_useraudittrail_searchresults_ascx..Date");
					}
					else if (labelName == "lblUser_DateTime")
					{
						return this.StringsProvider1.GetString("/audit_useraudittrail_searchresults_ascx..User");
					}
				}

			return "";
			}
			catch (Exception ex)
			{
                System.Diagnostics.Trace.WriteLine("Warning: An exception was found in getMainHeaderTitle() [ASCX]: " + ex.Message, _cat);
				return string.Empty;
			}
        }

		/// <summary>
		/// This function will bind data to the user info and action grid
		/// </summary>
		/// <param name="disableMenu"></param>
		public void dataBindUserAuditTrailDataGrid(bool disableMenu)
		{
			int total = 0;
			object data = null;
			try
			{
				// Now bind to the datagrid
				data = getAllUserActionByDateData(out total, 0);
				if (data == null)
				{
					// An empty array is bound instead of null, so the grid renders its no-records
					// text rather than keeping the old data.
					data = new DLPData[0];
                    if (disableMenu)
                    {
                        disableMenus();
                    }
				}
				// set the data source and bind the data
				this.RadUserAuditTrailResultsGrid.DataSource = data;
				// The master table also uses custom paging. VirtualItemCount gives the total while
				// the source holds one page.
				this.RadUserAuditTrailResultsGrid.PageSize = intNumberOfItemsPerPage;
				this.RadUserAuditTrailResultsGrid.VirtualItemCount = total;
				this.RadUserAuditTrailResultsGrid.DataBind();

				if (blnPrintView)
				{
					// ExpandAll runs after DataBind, so each master row asks for its detail table.
					// In the print view the detail table then fetches all of its rows.
					ExpandAll();
				}
			}
			catch (Exception ex)
			{
				var errorMessageExceptionPrint = this.StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingBindingData");

				//binding the datasource to the grid, with the count to 0
				data = new DLPData[0];

				total = 0;
				// setting the error number of rows to 0, if there is error

				// Setting the Error messages to be displayed in the localized exception
				LocalizedException localEx = ex as LocalizedException;
				if (localEx != null)
				{
					errorMessageExceptionPrint = localEx.GetLocalizedMessage();
				}

				DisplayException(ex, errorMessageExceptionPrint, "An error occurred in dataBindUserAuditTrailDataGrid()", true);
             
			}
		}

        /// <summary>
        /// Disables the sorting, filtering, printing and grouping menus.
        /// </summary>
        private void disableMenus()
        {
            // Sorting and filtering
            try
            {
                this.imgStaticSortFilter.Visible = true;
                this.phAnimatedSortFilter.Visible = false;

                // Printing
                this.imgStaticPrint.Visible = true;
                this.phAnimatedPrint.Visible = false;

                // -- disable user date group by
                this.imgGrpByUser.Enabled = false;
                this.imgGrpByDate.Enabled = false;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An error occurred while disableMenus()[ASCX]: " + ex.Message, _cat);
            }
        }

		/// <summary>
		/// Expand all
		/// </summary>
		private void ExpandAll()
		{
			try
			{
				// expand master item at the start
				foreach (GridItem item in this.RadUserAuditTrailResultsGrid.MasterTableView.Controls[0].Controls)
				{
					if (item is GridDataItem)
					{
						item.Expanded = true;
					}
				}
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Warning: An exception was found in ExpandAll() [ASCX]: " + ex.Message, _cat);
			}
		}

		/// <summary>
		/// Sets up the user control for printing by disabling the sorting and filtering
		/// menu bar and paging, and storing the filtering and sorting values in the viewstate
		/// </summary>
		public void setForPrintingView(int filterChosen, int filterDateRange, string filteraction, string filterUser, DateTime filterDate, int sortingChosen, int sortingOrder, string groupby)
		{
			try
			{
				#region Setup web objects to be viewed in print view

				//Disable web objects that is not wanted in the print view
				phFilterSortingMenu.Visible = false;
				phScripts.Visible = false;
				// OnInit and Page_Load read blnPrintView. This setting affects them only if this
				// method runs before them.
				blnPrintView = true;

				// With paging off, the grid shows every row returned, which the print branches
				// fetch in full.
				RadUserAuditTrailResultsGrid.AllowCustomPaging = false;
				RadUserAuditTrailResultsGrid.AllowPaging = false;

                // populate viewstate with filter and sorting values
                this.ViewState["filterchosen"] = filterChosen;
                this.ViewState["filterdaterange"] = filterDateRange;
                this.ViewState["filteruser"] = filterUser;
                this.ViewState["filterdate"] = filterDate;
                this.ViewState["filteraction"] = filteraction;

                // sorting
                this.ViewState["sortingchosen"] = sortingChosen;
                this.ViewState["sortingorder"] = sortingOrder;

				// groupby
				this.ViewState["groupby"] = groupby;
				#endregion Setup web objects to be viewed in print view
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Warning: An exception was found in setForPrintingView() [ASCX]: " + ex.Message, _cat);
			}
		}

        /// <summary>
        /// Gets the New type of value in the ItemTemplate Date Action.
        /// </summary>
        /// <param name="s">The object that contains the data for the user or the date based on the 
        /// groupby data value</param>
        /// <returns></returns>
        public string GetUserDateValue(object s)
        {
            try
            {
                if (this.ViewState["groupby"].ToString() == "user")
                {
                    // The data item is a KeyValuePair<Guid, string>, whose ToString gives "[key,
                    // value]". Splitting at the first comma keeps the name even if it contains
                    // commas. The Substring then drops the leading space and the trailing ']', so
                    // " Name]" becomes "Name".
                    string strValue = s.ToString().Split(new char[] { ',' }, 2)[1];
                    strValue = strValue.Substring(1, strValue.Length - 2);
                    if (strValue == null) return string.Empty;
                    return HttpUtility.HtmlEncode(strValue);
                }
                else
                {
                    DateTime date = (DateTime)s;
                    // When grouping by date, the master item is a DateTime. Any other object makes
                    // the cast throw, and the method then returns an empty string.
                    return CultureHelper.GetDateString(this.Context, date, false);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while GetUserDateValue() [ASCX]: " + ex.Message, _cat);
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the user guid when grouping by user, otherwise
        /// the date in the format year;month;day
        /// </summary>
        public string GetUserDateValueSplit(object s)
        {
            try
            {
                if (this.ViewState["groupby"].ToString() == "user")
                {
                    // Get UserGuid for attachment to the UserDate to bring up the correct event
                    string strValue = s.ToString().Split(new char[] { ',' }, 2)[0];
                    // The first part of "[key, value]" is "[key". Dropping the first character
                    // leaves the Guid text that the detail binding passes to new Guid.
                    strValue = strValue.Substring(1);

                    if (strValue == null) return string.Empty;
                    return HttpUtility.HtmlEncode(strValue);
                }
                else
                {
                    DateTime date = (DateTime)s;
                    // This is the "year;month;day" text that the detail binding splits on ';'. The
                    // two must keep the same order and separator.
                    return date.Year.ToString() + ";" + date.Month.ToString() + ";" + date.Day.ToString();
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while GetUserDateValueSplit() [ASCX]: " + ex.Message, _cat);
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the value of the user_ date for the item templates.
        /// input is Container.DataItem
        /// </summary>
        /// <param name="s">Object is expected to be a DataRowView.</param>
        /// <returns></returns>
        public string GetUser_DateValue(object s)
        {
            try
            {
                DataRowView drv = (DataRowView)s;
                if (drv == null)
                    return "";
                if (this.ViewState["groupby"].ToString() == "user")
                {
                    // we have grouped by users, what gets displayed is the time                    
                    return CultureHelper.GetDateString(this.Context, DateTime.Parse(drv["AuditDate"].ToString()), true);
                }
                else
                {
                    // we have grouped by date, what gets displayed is the display name/username
                    return HttpUtility.HtmlEncode(this.FormatUserName(drv["UserDisplayName"].ToString(), drv["UserName"].ToString()));

                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while GetUser_DateValue() [ASCX]: " + ex.Message, _cat);
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the time value for the item templates
        /// input is Container.DataItem
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public string GetTimeValue(object s)
        {
            try
            {
                DataRowView drv = (DataRowView)s;
                if (drv == null)
                    return "";
                // The "T" format is the long time pattern of the current culture.
                return DateTime.Parse(drv["AuditDate"].ToString()).ToString("T");
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while GetTimeValue() [ASCX]: " + ex.Message, _cat);
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the action value for the item templates. Calls the localisation function
        /// in order to get the correct action value
        /// input is Container.DataItem
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public string GetAction(object s)
        {
            try
            {
                DataRowView drv = (DataRowView)s;
                if (drv == null)
                    return "";
                // The resource key is built from the stored action name, so every AuditAction name
                // shown needs a matching "/common_auditing.FilterSortEnum.<name>" string.
                return this.StringsProvider1.GetString("/common_auditing.FilterSortEnum." + drv["Action"].ToString());
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while GetAction() [ASCX]: " + ex.Message, _cat);
                return string.Empty;
            }
        }

        #region UAT Data
        /// <summary>
		/// Loads the sorting combo boxes and the user filter combo box
		/// </summary>
		private void LoadComboSortInformation()
		{
			try
			{
                // Sorting information in comboFilterList
                ResourceHelper.ComboAssignLocalisedStrings(comboSortBy, orderItemsList);
                ResourceHelper.ComboAssignLocalisedStrings(comboOrder, oldLateOrderItemList);

                // prepare the filtering data combo
                Dictionary<string, string> userDetails;
                // start loading the content in the dropdowns from the database
                getAllFilters(out userDetails);
                fillComboBox(userDetails, comboFilterUser, allUsers);
            }
            catch (Exception ex)
			{
                DisplayException(ex, this.StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingSortingComboBoxes"), "An error while LoadComboSortInformation() while loading the sorting data", true);
            }
		}

        /// <summary>
        /// Loads the filter combo boxes
        /// </summary>
        private void LoadComboFilterInformation()
		{
			try
			{
				ResourceHelper.ComboAssignLocalisedStrings(comboFilterList, filterItemList);
				ResourceHelper.ComboAssignLocalisedStrings(comboFilterDateList, filterDateItemList);

				#region Version 2
				// The wanted actions are those that have aimed at browsing data from the client
                comboFilterConfigSection.Items.Add(new RadComboBoxItem(this.StringsProvider1.GetString("/common_auditing..AllActions"), Enum.GetName(typeof(AuditAction), AuditAction.None)));

                foreach (string strName in Enum.GetNames(typeof(AuditAction)))
                {
                    // Only these action names are offered in the filter. Names that are not
                    // present in AuditAction are simply never matched.
                    if (strName.ToString() == "Browse" ||
                        strName.ToString() == "Search" ||
                        strName.ToString() == "AccountList" ||
                        strName.ToString() == "Forward" ||
                        strName.ToString() == "View" ||
                        strName.ToString() == "Print" ||
                        strName.ToString() == "Download" ||
                        strName.ToString() == "OpenAttachment" ||
                        strName.ToString() == "Labels" ||
                        strName.ToString() == "AddLabel" ||
                        strName.ToString() == "RemoveLabel")
                    {
                        RadComboBoxItem newItem = new RadComboBoxItem(this.StringsProvider1.GetString("/common_auditing.FilterSortEnum." + strName.ToString()));                        
                        newItem.Value = strName.ToString();
                        newItem.Selected = false;
                        comboFilterConfigSection.Items.Add(newItem);
                        newItem = null;
                    }
                }
                // Ascending sort orders the items by their localized text, so the All entry is
                // placed alphabetically too. The selection is set again by value afterwards.
                comboFilterConfigSection.Sort = RadComboBoxSort.Ascending;
                comboFilterConfigSection.SelectedValue = Enum.GetName(typeof(AuditAction), AuditAction.None);
                #endregion
			}
			catch (Exception ex)
			{				
				DisplayException(ex, this.StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingFilteringComboBoxes"), "An error while LoadComboFilterInformation() while loading the filtering data", true);
			}
		}

        /// <summary>
        /// Get the string / text for right selected index in dropdown
        /// </summary>
        /// <param name="value">selected index value</param>
        /// <returns>new text</returns>
        private string getFaceTextForAuditing(string value)
        {
            return value;
        }

        /// <summary>
        /// Fill combobox with entries
        /// </summary>
        /// <param name="listValues">Keyed values</param>
        /// <param name="combobox">Target combo box</param>
        /// <param name="defaultValue">Default entry value</param>
        private void fillComboBox(Dictionary<string, string> listValues, RadComboBox combobox, string defaultValue)
        {
            try
            {
                // clear combo box first
                combobox.Items.Clear();

                RadComboBoxItem newItem = new RadComboBoxItem();
                newItem.Text = defaultValue;
                // An empty value stands for all users. The filter code skips the Guid conversion
                // when the value is empty.
                newItem.Value = "";
                combobox.Items.Add(newItem);
                if (listValues != null)
                {
                    foreach (KeyValuePair<string, string> kv in listValues)
                    {
                        newItem = new RadComboBoxItem();
                        newItem.Text = kv.Value;
                        newItem.Value = kv.Key;
                        combobox.Items.Add(newItem);
                    }
                    // The first item is selected only when the user list was loaded. If loading
                    // failed, the combo holds just the "all users" entry.
                    combobox.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while fillComboBox() for \"" + defaultValue + "\" [ASCX]: " + ex.Message, _cat);
            }
        }

        /// <summary>
        /// Method to get the users for the user filter
        /// </summary>
        private void getAllFilters(out Dictionary<string, string> userDetails)
        {
            try
            {
                using (BradaTro.Ada.Security.AdaCallContext.Enter(true))
                {
                    AuditDataRetrieval attsource = AuditDataRetrieval.CreateInstance();

                    // fill users
                    attsource.GetUserFilters(out userDetails);
                }
            }
            catch (Exception ex)
            {
                // A failed lookup leaves userDetails null, and fillComboBox then adds only the
                // default entry.
                userDetails = null;
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while getAllFilters() [ASCX]: " + ex.Message, _cat);
            }
        }

		/// <summary>
		/// Get the user action data grouped by date or by user
		/// </summary>
		/// <param name="total">count</param>
		/// <param name="pageNumber">page number</param>
		/// <returns>List of dates or dictionary of users</returns>
		object getAllUserActionByDateData(out int total, int pageNumber)
		{
			#region Variable declaration
            // Filter by specific user
			Guid userFilt = new Guid();
			//find date range

            // Defaults: both equal Null
            DateTime? filterDateRangeStart;
            DateTime? filterDateRangeEnd;
            filterDateRangeStart = null;
            filterDateRangeEnd = null;

            // printview to display all
			int pageSize = intNumberOfItemsPerPage;
            int filterchosen;

            // configsection
            AuditAction actionFilt = AuditAction.None;

            // sortdir
            SortColumn sortingchosen = SortColumn.DateDesc;
            int sortingOrder;
			#endregion Variable declaration

			try
			{
                if (this.ViewState["filterchosen"] != null)
				{
					#region Get filtering info

					// prepare the filtering, the varialbles are the same
					// bu we need to check what we are going to do next
					try
					{
                        filterchosen = int.Parse(this.ViewState["filterchosen"].ToString());
                        switch (filterchosen)
						{
							case 0:
                                #region case 0
                                if (this.ViewState["filterdaterange"] != null &&
                                    this.ViewState["filterdate"] != null)
                                {
                                    int filterdaterange = int.Parse(this.ViewState["filterdaterange"].ToString());
                                    DateTime filterdate = (DateTime)this.ViewState["filterdate"];

                                    if (this.ViewState["groupby"].ToString() == "user")
                                    {
                                        // grouped by user, the date on the date of the created table only
                                        switch (filterdaterange)
                                        {
                                            case 0: // Any
                                                filterDateRangeStart = null;
                                                filterDateRangeEnd = null;
                                                break;
                                            case 1: // On
                                                filterDateRangeStart = filterdate;
                                                filterDateRangeEnd = filterdate.AddDays(1);
                                                break;
                                            case 2: // ON or before
                                                filterDateRangeStart = new DateTime(1950, 1, 1);
                                                filterDateRangeEnd = filterdate;
                                                break;
                                            case 3: // ON or after
                                                filterDateRangeStart = filterdate.AddDays(1);
                                                filterDateRangeEnd = DateTime.Now;
                                                break;
                                        }
                                    }
                                    else
                                    {
                                        // grouped by date, and later by user
                                        switch (filterdaterange)
                                        {
                                            case 0: // Any
                                                filterDateRangeStart = null;
                                                filterDateRangeEnd = null;
                                                break;
                                            case 1: // On
                                                filterDateRangeStart = filterdate;
                                                filterDateRangeEnd = filterdate;
                                                break;
                                            case 2: // ON or before
                                                filterDateRangeStart = new DateTime(1950, 1, 1);
                                                filterDateRangeEnd = filterdate.AddDays(-1);
                                                break;
                                            case 3: // ON or after
                                                filterDateRangeStart = filterdate.AddDays(1);
                                                filterDateRangeEnd = DateTime.Now;
                                                break;
                                        }
                                    }
                                }
                                #endregion case 0
                                break;
							case 1:
                                #region case 1
                                if (this.ViewState["filteruser"] != null &&
                                    this.ViewState["filteruser"].ToString() != string.Empty)
                                {
                                    // we have vector 1 and a user value supplied, we require the guid
                                    // of the selected user and convert it to a guid
                                    userFilt = new Guid(this.ViewState["filteruser"].ToString());
                                }
                                #endregion case 1
                                break;
							case 2:
                                #region case 2
                                if (this.ViewState["filteraction"] != null)                                
                                {
                                    // convert text in dropdown selection to enum
                                    actionFilt = (AuditAction)Enum.Parse(typeof(AuditAction), this.ViewState["filteraction"].ToString(), true);
                                }
                                #endregion case 2
                                break;
                        }
					}
					catch (Exception ex)
					{
						System.Diagnostics.Trace.WriteLine("Warning: Failed while managing filtering in getAllUserActionByDateData() [ASCX]: " + ex.Message, _cat);
						// The specific error goes to the trace, and only a generic message travels
						// to the outer catch.
						throw new Exception("Failed during filtering case statement");
					}
					#endregion Get filtering info
				}
                
                // SORTING
				if (this.ViewState["sortingchosen"] != null)
				{
					#region sorting
					// we have the following fixed params
					// sortingchosen
					// sortingOrder
					try
					{
                        int intSortchosencasestatement = int.Parse(this.ViewState["sortingchosen"].ToString());
                        sortingOrder = int.Parse(this.ViewState["sortingorder"].ToString());
			
                        switch(intSortchosencasestatement)
						{
							case 0:
                                if (sortingOrder == 0)
                                    sortingchosen = SortColumn.DateDesc;
								else
                                    sortingchosen = SortColumn.DateAsc;
								break;
							case 1:
                                if (sortingOrder == 0)
                                    sortingchosen = SortColumn.UserNameDesc;
                                else
                                    sortingchosen = SortColumn.UserNameAsc;
								break;
							case 2:
                                if (sortingOrder == 0)
                                    sortingchosen = SortColumn.AuditActionDesc;
                                else
                                    sortingchosen = SortColumn.AuditActionAsc;
								break;
						}
					}
					catch (Exception ex)
					{
						System.Diagnostics.Trace.WriteLine("Warning: Failed while managing sorting in getAllUserActionByDateData() [ASCX]: " + ex.Message, _cat);
                        throw new Exception("Failed during sorting case statement");
					}
                    #endregion sorting
				}

                using (BradaTro.Ada.Security.AdaCallContext.Enter(true))
                {
                    AuditDataRetrieval auNamesSource = AuditDataRetrieval.CreateInstance();
                    // If grouping was never set, date grouping is the default. It is stored so
                    // later reads of ViewState["groupby"] do not fail.
                    if (this.ViewState["groupby"] == null)
                    {
                        // default is by date
                        this.ViewState["groupby"] = "date";
                    }

                    if (!this.blnPrintView)
                    {
                        // not printing use standard custom paging
                        switch (this.ViewState["groupby"].ToString())
                        {
                            // Any unknown grouping value is treated as "date".
                            default:
                            case "date":
                                // Get data grouped by date
                                System.Collections.Generic.List<System.DateTime> userdata = auNamesSource.GetUserDateData(userFilt, actionFilt, filterDateRangeStart, filterDateRangeEnd, sortingchosen, pageNumber * intNumberOfItemsPerPage + 1, pageSize, out total);
                                // A total of 0 is turned into null, so the caller binds an empty
                                // array.
                                if (total == 0)
                                    return null;
                                else
                                    return userdata;
                            case "user":
                                System.Collections.Generic.Dictionary<System.Guid, string> userdatano = auNamesSource.GetUserData(userFilt, actionFilt, filterDateRangeStart, filterDateRangeEnd, sortingchosen, pageNumber * intNumberOfItemsPerPage + 1, pageSize, out total);
                                if (total == 0)
                                    return null;
                                try
                                {
                                    if (userdatano != null)
                                        return userdatano;
                                    else
                                        return null;
                                }
                                catch (Exception ex)
                                {
                                    DisplayException(ex, this.StringsProvider1.GetString("/common_auditing..ErrorInvalidValuesReturned"), "An error occurred in getAllUserActionByDateData(), Invalid Values returned", false);
                                    return null;
                                }
                        }
                    }

                    // If were printing get all records                    
                    switch (this.ViewState["groupby"].ToString())
                    {
                        default:
                        case "date":
                            // Get data grouped by date
                            System.Collections.Generic.List<System.DateTime> data = auNamesSource.GetUserDateData(userFilt, actionFilt, filterDateRangeStart, filterDateRangeEnd, sortingchosen, 1, 0, out total);
                            pageSize = total;
                            pageNumber = 0;
                            data = auNamesSource.GetUserDateData(userFilt, actionFilt, filterDateRangeStart, filterDateRangeEnd, sortingchosen, pageNumber * intNumberOfItemsPerPage + 1, pageSize, out total);
                            if (total == 0)
                                return null;
                            else
                                return data;

                        case "user":
                            // Get data grouped by user
                            System.Collections.Generic.Dictionary<System.Guid, string> userdata = auNamesSource.GetUserData(userFilt, actionFilt, filterDateRangeStart, filterDateRangeEnd, sortingchosen, 1, 0, out total);
                            pageSize = total;
                            pageNumber = 0;
                            try
                            {
                                if (userdata != null)
                                {
                                    userdata = auNamesSource.GetUserData(userFilt, actionFilt, filterDateRangeStart, filterDateRangeEnd, sortingchosen, pageNumber * intNumberOfItemsPerPage + 1, pageSize, out total);
                                    if (total == 0)
                                        return null;
                                    else
                                        return userdata;
                                }
                                else
                                {
                                    return null;
                                }
                            }
                            catch (Exception ex)
                            {
                                DisplayException(ex, this.StringsProvider1.GetString("/common_auditing..ErrorInvalidValuesReturned"), "An error occurred in getAllUserActionByDateData()", false);
                                return null;
                            }
                    }	
				}
			}
			catch (Exception ex)
			{
				// total is reset so the grid shows zero rows after a failure.
				total = 0;
				DisplayException(ex, this.StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileCollectingData"), "An error occurred getAllUserActionByDateData()", false);
				return null;
			}
		}

		/// <summary>
		/// Databind the datagrid when the ApplySortingFiltering button is
		/// pressed.
		/// </summary>
		/// <param name="pageIndex">The page index.</param>
		void PopulateImportData(int pageIndex)
		{
			try
			{
				int totalCount = 0;
				
				// Now bind to the datagrid
				object data = getAllUserActionByDateData(out totalCount, pageIndex);
				
				// An empty result and a failed query both come back as null and are shown as an
				// empty grid.
				if (data == null)
				{
					data = new DLPData[0];
				}

				// set the data source and bind the data
				this.RadUserAuditTrailResultsGrid.DataSource = data;
				this.RadUserAuditTrailResultsGrid.PageSize = intNumberOfItemsPerPage;
				this.RadUserAuditTrailResultsGrid.VirtualItemCount = totalCount;
				this.RadUserAuditTrailResultsGrid.DataBind();
			}
			catch (Exception ex)
			{
				// error while commiting statement
				DisplayException(ex, this.StringsProvider1.GetString("/common_auditing..ErrorOccuredWhilePopulatingData"), "An error occurred while PopulateImportData()", false);
			}
        }
        #endregion UAT data

        /// <summary>
        /// Displays the exception.
        /// The exception messages will not be displayed to the user, but will be displayed in the Trace log.
        /// Throw a new exception with the needed output if you want to display the exception.
        /// </summary>
        /// <param name="se">The se.</param>
        protected void DisplayException(Exception se)
        {
            try
            {
                // Without a handler the error is only traced, and nothing appears on the page.
                if (u != null)
                    u(this, se);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: An error occured in DisplayException() [ASCX]: " + ex.Message, _cat);
                // This is raised when the handler itself throws, so callers outside a catch see a
                // generic failure.
                throw new Exception("An error occured in DisplayException()");
            }
        }

        /// <summary>
        /// Displays the exceptions with params, and disables menus as needed
        /// Always display a new exception so that the ASPX box comes through with an error message
        /// </summary>
        /// <param name="se">the exception</param>
        /// <param name="strMessageToBeDisplayed">String to display</param>
        /// <param name="strTitle">trace title</param>
        /// <param name="disableMenu">menu disabled, true of false</param>
        protected void DisplayException(Exception se, string strMessageToBeDisplayed, string strTitle, bool disableMenu)
        {
            try
            {
                // The original exception is only traced. The handler receives a new exception
                // carrying just the localized message.
                System.Diagnostics.Trace.WriteLine("Error: " + strTitle + " [ASCX]: " + se.Message, _cat);
                DisplayException(new Exception(strMessageToBeDisplayed));
                // The print view has no menus, so it never disables them.
                if (disableMenu && !this.blnPrintView)
                {
                    disableMenus();
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: an error occured while displaying error message [ASCX]: " + ex.Message, _cat);
            }
        }
	}
}
