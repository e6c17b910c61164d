/*
 * Shows data-integrity audit trace records in a three-level RadGrid. The master level lists event
 * types or dates depending on ViewState "groupby", the middle level lists the other of the two,
 * and the leaf level lists TraceData rows that open a popup when clicked. The filter and sort
 * combo choices are copied into ViewState when Apply is pressed. getAllDataIntegrityData (master
 * level) and RadDataIntegrityResultsGrid_DetailTableDataBind (lower levels) both turn those keys
 * into arguments for AuditDataRetrieval queries against the server chosen in comboServer.
 * setupQueryString turns the same keys into a print-preview script, and setForPrintingView
 * preloads them and sets blnPrintView so a print page can reuse the control with paging off and
 * rows expanded. Most failures are caught where they happen, traced under category "auditDI", and
 * passed on as localized messages to subscribers of the Exception event.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Text.RegularExpressions;
using Telerik.WebControls;
using System.Collections.Generic;
using Store.Audit;
using LANDETRO.Common;
using LANDETRO.Common.Web.Localization;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Web.SessionState;
using System.Web.Profile;
using BradaTro.Ada.Security;
using BradaTro.Store;
using TraceEventType = Store.Audit.TraceEventType;

namespace BradaTro.Web.UserControls
{
	/// <summary>
	/// State that has to survive postbacks (filters, sort order, grouping, print server) lives in
	/// ViewState under fixed string keys such as "filterchosen" and "groupby". The plain fields
	/// below last for a single request only.
	/// </summary>
	public class audit_dataintegrity_searchresults : System.Web.UI.UserControl
	{
		#region private variables
		/// <summary>
		/// Category passed to the Trace.WriteLine calls in this control, so its diagnostic messages
		/// can be filtered as one group.
		/// </summary>
		private const string _cat = "auditDI";
		private const string _subcat = "ASCX";
		/// <summary>
		/// Backing delegate for the Exception event. DisplayException invokes it and does nothing
		/// when no handler is attached.
		/// </summary>
		private ExceptionHandler v = null;
		#endregion

		#region private constant string for localised strings
		/// <summary>
		/// Localized captions loaded in OnInit and used as the first item of each filter combo.
		/// fillComboBox gives that item an empty value, which the filter switches treat as no
		/// restriction.
		/// </summary>
		private string allUsers = string.Empty;
		private string allEvents = string.Empty;
		private string allDatabases = string.Empty;
		private string allActions = string.Empty;
		private string allHosts = string.Empty;
		/// <summary>
		/// Resource keys for comboSortBy. Their order fixes indexes 0 to 4 (date, database,
		/// database user, action, originating host), which the sorting switches map to SortColumn
		/// values.
		/// </summary>
		private string[] orderItemsList = { "/common_auditing.FilterSortEnum.DateTime", "/common_auditing.FilterSortEnum.Database", "/common_auditing.FilterSortEnum.DatabaseUser", "/common_auditing.FilterSortEnum.Action", "/common_auditing.FilterSortEnum.OriginatingFrom" };
		/// <summary>
		/// Order choices for date sorting: index 0 maps to SortColumn.DateDesc (latest first) and
		/// index 1 to SortColumn.DateAsc.
		/// </summary>
		private string[] oldLateOrderItemList = { "/common_auditing.FilterSortEnum.LatestOnTop", "/common_auditing.FilterSortEnum.OldestOnTop" };
		/// <summary>
		/// Order choices for the text columns: index 0 maps to the matching ...Asc SortColumn and
		/// index 1 to ...Desc.
		/// </summary>
		private string[] AZOrderItemList = { "/searchresults_ascx.comboOrder.AOnTop", "/searchresults_ascx.comboOrder.ZOnTop" };
		private string[] bigSmallOrderItemList = { "/common_auditing.FilterSortEnum.BiggestOnTop", "/common_auditing.FilterSortEnum.SmallestOnTop" };
		/// <summary>
		/// Resource keys for comboFilterList. Index 0 is date, 1 event, 2 database, 3 database
		/// user, 4 action and 5 originating host, the same numbering used by every switch on
		/// ViewState "filterchosen".
		/// </summary>
		private string[] filterItemList = { "/common_auditing.FilterSortEnum.DateTime", "/common_auditing.FilterSortEnum.EventType", "/common_auditing.FilterSortEnum.Database", "/common_auditing.FilterSortEnum.DatabaseUser", "/common_auditing.FilterSortEnum.Action", "/common_auditing.FilterSortEnum.OriginatingFrom" };
		/// <summary>
		/// Date conditions with indexes 0 to 3 (any, exactly, before, after). They decide how the
		/// chosen date becomes the dtStart/dtEnd range passed to the retrieval calls.
		/// </summary>
		private string[] filterDateItemList = { "/common_auditing.FilterSortEnum.Date_ANY", "/common_auditing.FilterSortEnum.Date_ISEXACTLY", "/common_auditing.FilterSortEnum.Date_ISBEFORE", "/common_auditing.FilterSortEnum.Date_ISAFTER" };
		#endregion
		#region Public Variables
		/// <summary>
		/// Set by setupQueryString. Despite the name, it ends up holding a JavaScript call
		/// (window.open or openPrintPreviewPopupWindow) with the parameters embedded, not a bare
		/// query string.
		/// </summary>
		public string strQuerystring = "";
		#endregion
		#region global variables
		private CSHelper _settings;
		private bool comboBoxesLoaded = false;
		/// <summary>
		/// Becomes true only through setForPrintingView. Once set, the server comes from
		/// ViewState["server"] instead of comboServer, paging is bypassed, rows are expanded and
		/// leaf rows get no click handler.
		/// </summary>
		private bool blnPrintView = false;
		private ViewMaster _vm;
		/// <summary>
		/// Client function names assigned by the host. Page_Load hooks them to the grid and the
		/// Ajax panel only when they are not null.
		/// </summary>
		private string requestStartFunction;
		private string requestEndFunction;

		/// <summary>
		/// -1 means "not read yet". intNumberOfItemsPerPage fills this field lazily on first
		/// access.
		/// </summary>
		private int NumberOfItemsPerPage = -1;
		private int NumberOfItemsPerPageDetail = -1;
		#endregion

		#region controls
		protected PlaceHolder phScripts;
		protected PlaceHolder phFilterSortingMenu;
		protected PlaceHolder phAnimatedSortFilter;
		protected System.Web.UI.WebControls.Image imgStaticSortFilter;
		protected PlaceHolder phAnimatedPrint;
		protected System.Web.UI.WebControls.Image imgStaticPrint;
		protected PlaceHolder phAnimatedSQLServer;
		protected System.Web.UI.WebControls.Image imgStaticSQLServer;
		protected ImageButton imgGrpByEvent;
		protected ImageButton imgGrpByDate;
		protected Label lblFilterBy;
		protected RadComboBox comboFilterList;
		protected RadComboBox comboFilterDateList;
		protected PlaceHolder plhDateCondition;
		protected RadDatePicker txtDate;
		protected HtmlGenericControl imgCalendar;
		protected RadComboBox comboFilterEvent;
		protected RadComboBox comboFilterDatabase;
		protected RadComboBox comboFilterDatabaseUser;
		protected RadComboBox comboFilterAction;
		protected RadComboBox comboFilterOriginatingFrom;
		protected Label lblSortBy;
		protected RadComboBox comboSortBy;
		protected RadComboBox comboOrder;
		protected Button btnApplySortingFiltering;
		protected PlaceHolder phServerMenu;
		protected Label lblMsSqlServer;
		protected Label lblViewTraceData;
		/// <summary>
		/// Server selector. Outside print view, its selected text, with "(localhost)" mapped to an
		/// empty string, is the server passed to every retrieval call.
		/// </summary>
		protected RadComboBox comboServer;
		protected RadAjaxPanel RadAjaxPanelFiltering;
		protected RadGrid RadDataIntegrityResultsGrid;
		protected StringsProvider StringsProvider1;
		#endregion

		#region Event Handlers
		#region ExceptionDelegate
		public delegate void ExceptionHandler(object sender, Exception se);
		/// <summary>
		/// The custom accessors carry MethodImplOptions.Synchronized, so adding or removing a
		/// handler locks the instance while v is combined or reduced.
		/// </summary>
		public event ExceptionHandler Exception
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				v = (ExceptionHandler)Delegate.Combine(v, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				v = (ExceptionHandler)Delegate.Remove(v, value);
			}
		}
		#endregion
		#endregion

		#region Properties
		public ViewMaster vm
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
		public string RequestStartFunction
		{
			get
			{
				return this.requestStartFunction;
			}
			set
			{
				this.requestStartFunction = value;
			}
		}
		public string RequestEndFunction
		{
			get
			{
				return this.requestEndFunction;
			}
			set
			{
				this.requestEndFunction = value;
			}
		}
		/// <summary>
		/// On first read it takes the "ResultsPP" profile value and caches it in
		/// NumberOfItemsPerPage. A missing value, an exception or a negative value falls back to
		/// 25, and later reads return the cached number.
		/// </summary>
		private int intNumberOfItemsPerPage
		{
			get
			{
				if (NumberOfItemsPerPage < 0)
				{
					try
					{
						// A profile value of another type makes the cast throw. The empty catch
						// then leaves the field at -1, so the default of 25 applies.
						if (this.Context.Profile.GetPropertyValue("ResultsPP") != null)
						{
							NumberOfItemsPerPage = (int)this.Context.Profile.GetPropertyValue("ResultsPP");
						}
					}
					catch
					{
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
		/// <summary>
		/// Detail tables always use the master page size: the getter copies intNumberOfItemsPerPage
		/// on every read, so a value given to the setter is replaced on the next get.
		/// </summary>
		private int intNumberOfItemsPerPageDetail
		{
			get
			{
				NumberOfItemsPerPageDetail = intNumberOfItemsPerPage;
				return NumberOfItemsPerPageDetail;
			}
			set
			{
				NumberOfItemsPerPageDetail = value;
			}
		}
		#endregion
		#region Public Methods

		#region STRING LOCALIZATION METHODS

		/// <summary>
		/// Gets localized message "No records from selected source."
		/// </summary>
		/// <returns>Localized string "No records from selected source."</returns>
		protected string GetNoRecordsText()
		{
			return StringsProvider1.GetString("/common_results.lblNoRecords");
		}

		/// <summary>
		/// Gets localized string Sort/Filter for tooltip
		/// </summary>
		/// <returns>Localized string "Sort/Filter"</returns>
		protected string GetSortFilterTitle()
		{
			return StringsProvider1.GetString("/common_auditing.SortFilter.Title");
		}

		/// <summary>
		/// Gets localized string Print Preview for tooltip
		/// </summary>
		/// <returns>Localized string "Print Preview"</returns>
		protected string GetPrintPreviewTitle()
		{
			return StringsProvider1.GetString("/common_auditing.PrintPreview.Title");
		}

		/// <summary>
		/// Gets localized string SQL Server for tooltip
		/// </summary>
		/// <returns>Localized string "SQL Server"</returns>
		protected string GetSQLServerTitle()
		{
			return StringsProvider1.GetString("/common_auditing.SQLServer.Title");
		}

		/// <summary>
		/// Gets localized string Group By Event for tooltip
		/// </summary>
		/// <returns>Localized string "Group By Event"</returns>
		protected string GetGrpByEventTitle()
		{
			return StringsProvider1.GetString("/common_auditing.GrpByEvent.Title");
		}

		/// <summary>
		/// Gets localized string Group By Date for tooltip
		/// </summary>
		/// <returns>Localized string "Group By Date"</returns>
		protected string GetGrpByDateTitle()
		{
			return StringsProvider1.GetString("/common_auditing.GrpByDate.Title");
		}

		/// <summary>
		/// Return the localised form of the event type
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		protected string GetLocalizedEventType(string name)
		{
			// Builds the resource key from the raw enum name, so an event named Foo is looked up
			// under "/audit_dataintegrity_searchresults_ascx..Foo". Callers treat a null result as
			// having no text.
			return StringsProvider1.GetString(String.Format("/audit_dataintegrity_searchresults_ascx..{0}", name));
		}

		/// <summary>
		/// Return the localised form of the trace action
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		protected string GetLocalizedActionName(string actionName)
		{
			// Actions share the event key prefix, so an action name and an event name that are
			// equal would resolve to the same resource.
			return StringsProvider1.GetString(String.Format("/audit_dataintegrity_searchresults_ascx..{0}", actionName));
		}

		#endregion

		protected override void OnPreRender(System.EventArgs e)
		{
			base.OnPreRender(e);
		}

		#region PAGE EVENT METHODS
		/// <summary>
		/// Populates sorting and filtering comboboxes.
		/// key elements of DI Seearch Control screen
		/// </summary>
		/// <param name="sender">Object calling this event.</param>
		/// <param name="e">State of the object calling this event.</param>
		protected void Page_Load(object sender, System.EventArgs e)
		{
			// Anything not handled by the inner blocks lands in the final catch. There it is
			// traced and reported through the Exception event with a generic page-load message,
			// and the control still renders.
			try
			{
				#region Set up sorting and filtering menu

				// setup for sorting and filtering and Print preview menu tooltip text
				imgStaticSortFilter.ToolTip = GetSortFilterTitle();
				imgStaticPrint.ToolTip = GetPrintPreviewTitle();
				imgStaticSQLServer.ToolTip = GetSQLServerTitle();
				imgGrpByEvent.ToolTip = GetGrpByEventTitle();
				imgGrpByDate.ToolTip = GetGrpByDateTitle();
				btnApplySortingFiltering.Text = ResourceHelper.GetApplySortingFiltering;

				// set up localised strings
				ResourceHelper.Common.SetRADCalendarFastNavigationText(txtDate.Calendar);
				ResourceHelper.Common.SetGridExpandCollapseTT(RadDataIntegrityResultsGrid);

				// Initialize the helper (to get a connection to AdaEngine) 
				_settings = new CSHelper(this.Context);

				// The combos are filled only on the first GET outside print view. On postbacks
				// they keep their items and selections from view state.
				if (!Page.IsPostBack && !blnPrintView && !comboBoxesLoaded)
				{
					// populate the Sorting and filtering information combo boxes on datagrid
					try
					{
						// If loading throws here, the menus are disabled and the rest of Page_Load
						// is skipped, so no Ajax controls are registered and no print script is
						// built for this request.
						LoadComboSortInformation();
						LoadComboFilterInformation(false);
						comboBoxesLoaded = true;
					}
					catch (Exception ex)
					{
						System.Diagnostics.Trace.WriteLine("Warning: An exception occured from User Audit Trail Control, while loading filtering and sorting combo boxes in PageLoad() [ASCX]: " + ex.Message, _cat);
						disableMenus();
						return;
					}

					// Today is the default for the date filter. It is only used once a date
					// condition other than "any" is applied.
					txtDate.SelectedDate = DateTime.Today;
				}

				// Setup scripts for JavaScript events
				try
				{
					// The grid takes the end function as OnRequestEnd, while the Ajax panel takes
					// it as OnResponseEnd. Each hook is set only when the host supplied a name.
					if (requestStartFunction != null)
					{
						RadDataIntegrityResultsGrid.ClientSettings.ClientEvents.OnRequestStart = requestStartFunction;
						RadAjaxPanelFiltering.ClientEvents.OnRequestStart = requestStartFunction;
					}
					if (requestEndFunction != null)
					{
						RadDataIntegrityResultsGrid.ClientSettings.ClientEvents.OnRequestEnd = requestEndFunction;
						RadAjaxPanelFiltering.ClientEvents.OnResponseEnd = requestEndFunction;
					}
				}
				catch (Exception ex)
				{
					System.Diagnostics.Trace.WriteLine("Warning: An exception occured from User Page Load, attaching scripts to master file in PageLoad() [ASCX]: " + ex.Message, _cat);
					throw ex;
				}

				// For Ajax sorting/filtering capability
				if (!blnPrintView)
				{
					// Passes every control that can start a postback to vm.AddAjaxControl. Print
					// view skips this step because setForPrintingView hides the menus that hold
					// these controls.
					try
					{
						vm.AddAjaxControl(imgGrpByDate);
						vm.AddAjaxControl(imgGrpByEvent);
						vm.AddAjaxControl(btnApplySortingFiltering);
						vm.AddAjaxControl(comboFilterEvent);
						vm.AddAjaxControl(comboFilterDatabaseUser);
						vm.AddAjaxControl(comboFilterDatabase);
						vm.AddAjaxControl(comboFilterAction);
						vm.AddAjaxControl(comboFilterOriginatingFrom);
						vm.AddAjaxControl(comboFilterDateList);
						vm.AddAjaxControl(comboFilterList);
						vm.AddAjaxControl(comboOrder);
						vm.AddAjaxControl(comboSortBy);
						vm.AddAjaxControl(comboServer);
					}
					catch (Exception ex)
					{
						System.Diagnostics.Trace.WriteLine("Warning: An exception occured from Page Load, attaching controls to Ajax in PageLoad() [ASCX]: " + ex.Message, _cat);
						throw ex;
					}

					// Setup the print preview and context menu
					try
					{
						// Rebuilt on every normal-view load, so the print preview script always
						// reflects the ViewState saved by the last Apply or grouping change.
						setupQueryString();
					}
					catch (Exception ex)
					{
						System.Diagnostics.Trace.WriteLine("Warning: An exception occured, while creating querystring in PageLoad() [ASCX]: " + ex.Message, _cat);
						throw ex;
					}

					// DO NOT BIND - data is only bound after the search button is pressed
					System.Diagnostics.Trace.WriteLine("Info: Pageload, Data loaded in PageLoad() [ASCX]", _cat);
				}
				else
				{
					// In print view the grid items are expanded on each load instead of
					// registering Ajax controls and building the print script.
					ExpandAllNested();
				}

				#endregion
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Warning: An exception occured from Page Load [ASCX]: " + ex.Message, _cat);
				DisplayException(new Exception(StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingPage")));
			}
		}

		protected override void OnInit(EventArgs e)
		{
			// Runs before Page_Load, so the "all" captions are ready when
			// LoadComboFilterInformation adds them as the first item of each filter combo.
			try
			{
				((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();

				((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();

				// Base initialization runs only after the strings provider has finished its
				// BeginInit/EndInit pair, so the GetString calls that follow can use it.
				base.OnInit(e);

				allUsers = StringsProvider1.GetString("/common_auditing..AllUsers");
				allEvents = StringsProvider1.GetString("/common_auditing..AllEvents");
				allDatabases = StringsProvider1.GetString("/common_auditing..AllDatabases");
				allActions = StringsProvider1.GetString("/common_auditing..AllActions");
				allHosts = StringsProvider1.GetString("/common_auditing..AllHosts");
			}
			catch (Exception ex)
			{
				// Passing true also disables the menus, unless the control is already in print
				// view.
				DisplayException(ex, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileInitialisingPage"), "An error occcured during page initialisation OnInit()", true);
			}
		}
		#endregion

		#region SORT and FILTER button event functions

		/// <summary>
		/// Filtration visibility opening button
		/// </summary>
		/// <param name="sender">Object calling this event.</param>
		/// <param name="e">State of the object calling this event.</param>
		protected void btnFilterdateimg_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			try
			{
				// Only reveals the date picker area. No filter value is stored until Apply is
				// pressed.
				plhDateCondition.Visible = true;
			}
			catch (Exception ex)
			{
				DisplayException(ex, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingMenuInfo"), "An error occured while loading the filterDate btnFilterdateimg_Click()", false);
			}
		}

		/// <summary>
		/// Click event for button Apply Sorting and Filtering
		/// Populates the data integrity grid with filtering and sorting information
		/// </summary>
		/// <param name="sender">Object calling this event.</param>
		/// <param name="e">State of the object calling this event.</param>
		protected void btnApplySortingFiltering_Click(object sender, System.EventArgs e)
		{
			try
			{
				try
				{
					// Takes a snapshot of every filter and sort control into ViewState. Paging,
					// grouping and detail-table binds read only these keys, so changing a combo
					// has no effect on the data until Apply is pressed again. The server is the
					// exception, because it is read live from comboServer. The indexes are stored
					// as ints, which setupQueryString depends on when it casts them back.
					this.ViewState["filterchosen"] = comboFilterList.SelectedIndex;
					this.ViewState["filterdaterange"] = comboFilterDateList.SelectedIndex;
					this.ViewState["filterdate"] = txtDate.SelectedDate;
					this.ViewState["filterevent"] = comboFilterEvent.SelectedValue;
					this.ViewState["filterdatabase"] = comboFilterDatabase.SelectedValue;
					this.ViewState["filterdatabaseuser"] = comboFilterDatabaseUser.SelectedValue;
					this.ViewState["filteraction"] = comboFilterAction.SelectedValue;
					this.ViewState["filteroriginatingfrom"] = comboFilterOriginatingFrom.SelectedValue;
					this.ViewState["sortingchosen"] = comboSortBy.SelectedIndex;
					this.ViewState["sortingorder"] = comboOrder.SelectedIndex;
				}
				catch (Exception ex)
				{
					System.Diagnostics.Trace.WriteLine("Warning: An exception occured Data Integrity Control, applying sorting and filtering event, saving values to viewstate[ASCX]: " + ex.Message, _cat);
					throw ex;
				}

				try
				{
					// Paging restarts at index 0 because the newly filtered result may have fewer
					// pages than the old current page.
					RadDataIntegrityResultsGrid.MasterTableView.CurrentPageIndex = 0;
					PopulateImportData(0);
				}
				catch (Exception ex)
				{
					System.Diagnostics.Trace.WriteLine("Warning: An exception occured from Data Integrity Control, applying sorting and filtering event, populating data [ASCX]: " + ex.Message, _cat);
					throw ex;
				}

				// Rebuilt after binding so the print script carries the filter that was just
				// applied.
				setupQueryString();
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Warning: An exception occured from data Integrity Control, applying sorting and filtering event[ASCX]: " + ex.Message, _cat);
				DisplayException(new Exception(StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileApplyingSortFilter")));
			}
		}
		#endregion

		#region PRINT PREVIEW METHODS

		/// <summary>
		/// QuerySyring in order to produce the correct Print Preview
		/// </summary>
		private void setupQueryString()
		{
			try
			{
				string server = "";

				// populate the print preview querystring to be called on 
				// either icon print preview stream or on context menu print preview stream

				// Get Server Name
				if (!blnPrintView)
				{
					// Make sure that if nothing is selected, then the querystring is empty
					// as opposed to crashing the page
					if (comboServer.SelectedItem != null)
						server = comboServer.SelectedItem.Text.Equals("(localhost)", StringComparison.InvariantCultureIgnoreCase) ? String.Empty : comboServer.SelectedItem.Text;
					else
						server = string.Empty;
				}
				else
				{
					// Print view has no server combo, so the name comes from ViewState["server"].
					// In both branches, "(localhost)" in any letter case becomes an empty string.
					server = this.ViewState["server"].ToString().Equals("(localhost)", StringComparison.InvariantCultureIgnoreCase) ? String.Empty : this.ViewState["server"].ToString();
				}

				// Defaults grouping to "event" so the groupby parameter below always has a value.
				if (this.ViewState["groupby"] == null)
				{
					this.ViewState["groupby"] = "event";
				}
				// Get filter -- filterchosen > filterDate > filterevent and filteraction
				// Get sorting -- sortby > order
				if (this.ViewState["filterdate"] != null)
				{
					// Full form, used once Apply has stored a date. A filter date on day 5 of
					// month 3 produces filterdateD=5&filterdateM=3, followed by the year, the
					// stored indexes and the filter values, with server and groupby appended last.
					strQuerystring = "filterdateD={0}&filterdateM={1}&filterdateY={2}&filterchosen={3}&filterdaterange={4}&filterevent={5}&filteraction={6}&sortingchosen={7}&sortingorder={8}&filterdatabase={9}&filterdatabaseuser={10}&filteroriginatingfrom={11}&";

					// The combo values can be database, user or host names, so they are
					// URL-encoded. The indexes are plain integers and need no encoding.
					strQuerystring = String.Format(strQuerystring,
					((DateTime)this.ViewState["filterdate"]).Day,
					((DateTime)this.ViewState["filterdate"]).Month,
					((DateTime)this.ViewState["filterdate"]).Year,
					this.ViewState["filterchosen"].ToString(),
					this.ViewState["filterdaterange"].ToString(),
					HttpUtility.UrlEncode(this.ViewState["filterevent"].ToString()),
					HttpUtility.UrlEncode(this.ViewState["filteraction"].ToString()),
					this.ViewState["sortingchosen"].ToString(),
					this.ViewState["sortingorder"].ToString(),
					HttpUtility.UrlEncode(this.ViewState["filterdatabase"].ToString()),
					HttpUtility.UrlEncode(this.ViewState["filterdatabaseuser"].ToString()),
					HttpUtility.UrlEncode(this.ViewState["filteroriginatingfrom"].ToString()));

					// Get server name
					strQuerystring += String.Format("server={0}&groupby={1}",
					HttpUtility.UrlEncode(server),
					this.ViewState["groupby"].ToString());
				}
				else
				{
					// Before any Apply only server and groupby are passed, so the print page falls
					// back to its own defaults for the filters.
					strQuerystring = String.Format("server={0}&groupby={1}",
					HttpUtility.UrlEncode(server),
					this.ViewState["groupby"].ToString());
				}

				// Build JavaScript to call it - after validation check
				if (this.ViewState["filterchosen"] != null)
				{
					// The real print page opens only when the stored filter restricts the data.
					// That means a date condition other than "any" (index 0), or a non-empty value
					// for the chosen filter type, where the action "None" also counts as no
					// filter. Any other case, including no Apply at all, opens the warning page
					// with prntPg=4 and the same parameters.
					if ((((int)this.ViewState["filterchosen"] == 0 && (int)this.ViewState["filterdaterange"] > 0) ||
						((int)this.ViewState["filterchosen"] == 1 && this.ViewState["filterevent"].ToString() != String.Empty) ||
						((int)this.ViewState["filterchosen"] == 2 && this.ViewState["filterdatabase"].ToString() != String.Empty) ||
						((int)this.ViewState["filterchosen"] == 3 && this.ViewState["filterdatabaseuser"].ToString() != String.Empty) ||
						((int)this.ViewState["filterchosen"] == 4 && (this.ViewState["filteraction"].ToString() != String.Empty &&
						((int)this.ViewState["filterchosen"] == 4 && (this.ViewState["filteraction"].ToString().CompareTo("None") != 0)))) ||
						((int)this.ViewState["filterchosen"] == 5 && this.ViewState["filteroriginatingfrom"].ToString() != String.Empty)))
					{
						strQuerystring = String.Format("window.open('{0}', '_blank', 'toolbar=no, menubar=yes, status=yes, scrollbars=yes, resizable=yes')",
							"auditing_dataintegrity_printview.aspx?" + strQuerystring);
					}
					else
					{
						strQuerystring = String.Format("openPrintPreviewPopupWindow('auditing_printpreview_warning.aspx?prntPg=4&{0}');", strQuerystring);
					}
				}
				else
				{
					strQuerystring = String.Format("openPrintPreviewPopupWindow('auditing_printpreview_warning.aspx?prntPg=4&{0}');", strQuerystring);
				}
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Warning: Exception while building the query string for the PrintPreview page. Invalid condition setupQueryString(). [ASCX]: " + ex.Message, _cat);
				// On any failure the print menu falls back to its static icon. strQuerystring
				// keeps whatever was assigned before the failure.
				phAnimatedPrint.Visible = false;
				imgStaticPrint.Visible = true;
			}
		}
		#endregion
 
		#region Group by Options methods

		/// <summary>
		/// Group By DATE or EVENT option have been clicked
		/// </summary>
		/// <param name="sender">Object calling this event.</param>
		/// <param name="e">State of the object calling this event.</param>
		protected void imgGrpByDate_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			try
			{
				// Switching the grouping swaps which level holds dates and which holds events. The
				// master table is therefore rebound from page index 0, without the empty-data
				// check, and the print script is rebuilt so it carries the new groupby.
				this.ViewState["groupby"] = "date";
				dataBindDataIntegrityDataGrid(false);
				setupQueryString();
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Warning: An exception occured from Data Integrity Control, Group by date button event [ASCX]: " + ex.Message, _cat);
				DisplayException(new Exception(StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileGroupingByDate")));
			}
		}
		/// <summary>
		/// Mirror of imgGrpByDate_Click that sets the grouping back to "event".
		/// </summary>
		protected void imgGrpByEvent_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			try
			{
				this.ViewState["groupby"] = "event";
				dataBindDataIntegrityDataGrid(false);
				setupQueryString();
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Warning: An exception occured from Data Integrity Control, Group by userbutton event [ASCX]: " + ex.Message, _cat);
				DisplayException(new Exception(StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileGroupingByUsers")));
			}
		}
		#endregion

		#region COMBO BOX INFORMATION METHODS

		/// <summary>
		/// Invoke this event when one of the sortby combo items has changed
		/// </summary>
		/// <param name="sender">Object calling this event.</param>
		/// <param name="e">State of the object calling this event.</param>
		protected void comboSortBy_SelectedIndexChanged(System.Object o, RadComboBoxSelectedIndexChangedEventArgs e)
		{
			try
			{
				// Loads comboOrder with choices that fit the chosen column: latest/oldest for date
				// and A-Z/Z-A for every text column. Index 0 then means descending for dates but
				// ascending for text, which is exactly how the sorting switches read
				// "sortingorder".
				switch (comboSortBy.SelectedIndex)
				{
					//DATE AND TIME
					case 0:
						ResourceHelper.ComboAssignLocalisedStrings(comboOrder, oldLateOrderItemList);
						break;
					//DATABASE
					case 1:
						ResourceHelper.ComboAssignLocalisedStrings(comboOrder, AZOrderItemList);
						break;
					//DATABASE USER
					case 2:
						ResourceHelper.ComboAssignLocalisedStrings(comboOrder, AZOrderItemList);
						break;
					//ACTION
					case 3:
						ResourceHelper.ComboAssignLocalisedStrings(comboOrder, AZOrderItemList);
						break;
					//ORIGINATING FROM
					case 4:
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
					// The original exception is only traced. The outer catch shows the localized
					// sorting message instead.
					throw new Exception("An error occurred while while comboOrder.DataBind()");
				}
			}
			catch (Exception ex)
			{
				DisplayException(ex, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingSortingInfo"), "An error occured for comboSortBy_SelectedIndexChanged()", false);
			}
		}

		/// <summary>
		/// Invoke this event when one of the comboFilter items has changed
		/// </summary>
		/// <param name="sender">Object calling this event.</param>
		/// <param name="e">State of the object calling this event.</param>
		protected void comboFilterList_SelectedIndexChanged(System.Object o, RadComboBoxSelectedIndexChangedEventArgs e)
		{
			try
			{
				// Shows exactly one filter value control for the chosen filter index and hides the
				// rest. For the date filter, the date picker area appears only when the date
				// condition is not "any". Nothing is written to ViewState here.
				switch (comboFilterList.SelectedIndex)
				{
					//DATE AND TIME
					case 0:
						comboFilterDateList.Visible = true;
						plhDateCondition.Visible = false;
						comboFilterEvent.Visible = false;
						comboFilterDatabase.Visible = false;
						comboFilterDatabaseUser.Visible = false;
						comboFilterAction.Visible = false;
						comboFilterOriginatingFrom.Visible = false;
						if (comboFilterDateList.SelectedIndex == 0)
						{
							plhDateCondition.Visible = false;
						}
						else
						{
							plhDateCondition.Visible = true;
						}
						break;
					//EVENT
					case 1:
						comboFilterDateList.Visible = false;
						plhDateCondition.Visible = false;
						comboFilterEvent.Visible = true;
						comboFilterDatabase.Visible = false;
						comboFilterDatabaseUser.Visible = false;
						comboFilterAction.Visible = false;
						comboFilterOriginatingFrom.Visible = false;
						break;
					//DATABASE
					case 2:
						comboFilterDateList.Visible = false;
						plhDateCondition.Visible = false;
						comboFilterEvent.Visible = false;
						comboFilterDatabase.Visible = true;
						comboFilterDatabaseUser.Visible = false;
						comboFilterAction.Visible = false;
						comboFilterOriginatingFrom.Visible = false;
						break;
					//DATABASE USER
					case 3:
						comboFilterDateList.Visible = false;
						plhDateCondition.Visible = false;
						comboFilterEvent.Visible = false;
						comboFilterDatabase.Visible = false;
						comboFilterDatabaseUser.Visible = true;
						comboFilterAction.Visible = false;
						comboFilterOriginatingFrom.Visible = false;
						break;
					//ACTION
					case 4:
						comboFilterDateList.Visible = false;
						plhDateCondition.Visible = false;
						comboFilterEvent.Visible = false;
						comboFilterDatabase.Visible = false;
						comboFilterDatabaseUser.Visible = false;
						comboFilterAction.Visible = true;
						comboFilterOriginatingFrom.Visible = false;
						break;
					//ORIGINATING FROM
					case 5:
						comboFilterDateList.Visible = false;
						plhDateCondition.Visible = false;
						comboFilterEvent.Visible = false;
						comboFilterDatabase.Visible = false;
						comboFilterDatabaseUser.Visible = false;
						comboFilterAction.Visible = false;
						comboFilterOriginatingFrom.Visible = true;
						break;

				}
			}
			catch (Exception ex)
			{
				DisplayException(ex, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingFilteringInfo"), "An error occured while loading the filtering data comboFilterList_SelectedIndexChanged()", false);
			}
		}
		/// <summary>
		/// Same rule as the date case above: index 0 ("any") hides the date picker area and any
		/// other condition shows it. Errors are only traced.
		/// </summary>
		protected void comboFilterDateList_SelectedIndexChanged(System.Object o, RadComboBoxSelectedIndexChangedEventArgs e)
		{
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
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Warning: An exception occured while comboFilterDateList_SelectedIndexChanged(). [ASCX]: " + ex.Message, _cat);
			}
		}

		/// <summary>
		/// Unlike the other combos, a server change rebinds at once, because the server is read
		/// from comboServer rather than from ViewState. The bind runs with the previously applied
		/// filter values. After that, the event, database, user and host lists are reloaded for the
		/// new server and reset to their "all" item, with true keeping the server list itself.
		/// Last, the print script is rebuilt.
		/// </summary>
		protected void comboServer_SelectedIndexChanged(System.Object o, RadComboBoxSelectedIndexChangedEventArgs e)
		{
			try
			{
				//Rebind grid and recreate querystring
				dataBindDataIntegrityDataGrid(false);
				LoadComboFilterInformation(true);
				setupQueryString();
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Warning: An exception occured while comboFilterDateList_SelectedIndexChanged(). [ASCX]: " + ex.Message, _cat);
			}
		}
		#endregion

		#endregion

		#region RAD GRID METHODS

		#region RAD Paging
		protected void RadDataIntegrityResultsGrid_PageIndexChanged(object source, GridPageChangedEventArgs e)
		{
			try
			{
				// Only the master table is refetched here, with the new page index. Detail tables
				// page through RadDataIntegrityResultsGrid_DetailTableDataBind using their own
				// CurrentPageIndex.
				if (e.Item.OwnerTableView == RadDataIntegrityResultsGrid.MasterTableView)
				{
					// keep the same filtering criteria and get the relevant data based on the current page index
					PopulateImportData(e.NewPageIndex);
				}
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Warning: An exception occured while RadDataIntegrityResultsGrid_PageIndexChanged(). [ASCX]: " + ex.Message, _cat);
			}
		}
		#endregion

		protected void RadDataIntegrityResultsGrid_ItemCreated(object sender, GridItemEventArgs e)
		{
			try
			{
				// Adds a go-to-page box to every pager: a label, a text box with ID "txtPageInput"
				// and a button with CommandName "PageCustom".
				// RadDataIntegrityResultsGrid_ItemCommand looks the text box up by that ID when
				// the button is pressed.
				if (e.Item is GridPagerItem)
				{
					#region Custom pager - text only
					GridPagerItem pager = e.Item as GridPagerItem;
					TableCell pagerContentCell = pager.PagerContentCell;

					// Two empty spans act as spacing and a left-border separator between the
					// grid's own pager links and the custom controls.
					pagerContentCell.Controls.Add(new LiteralControl("<span style='width:10px; height:18px;'></span>\n"));
					pagerContentCell.Controls.Add(new LiteralControl("<span style='width:10px; height:18px;border-left:1px solid #aaaaaa;'></span>\n"));

					Label pageNo = new Label();
					pageNo.ID = "txtPageLabel";
					pageNo.Text = StringsProvider1.GetString("/common_auditing.txtPageLabel");

					pagerContentCell.Controls.Add(pageNo);
					pagerContentCell.Controls.Add(new LiteralControl("\n"));

					TextBox inputPageNo = new TextBox();
					inputPageNo.ID = "txtPageInput";
					inputPageNo.CssClass = "editbox";
					inputPageNo.Width = (Unit)30;
					inputPageNo.Style["text-align"] = "right";

					// The client handlers keep the highlight while the box has focus.
					// ElementInFocus records the focused element, so mouseout does not remove the
					// style from it.
					inputPageNo.Attributes["onfocus"] = "ElementInFocus=this; this.className='editbox editbox_focus'";
					inputPageNo.Attributes["onblur"] = "ElementInFocus=null; this.className='editbox'";
					inputPageNo.Attributes["onmouseover"] = "this.className='editbox editbox_focus'";
					inputPageNo.Attributes["onmouseout"] = "if (ElementInFocus != this) {this.className='editbox';}";

					pagerContentCell.Controls.Add(inputPageNo);
					pagerContentCell.Controls.Add(new LiteralControl("\n"));

					Button goto1 = new Button();
					goto1.ID = "butGotoPage";
					goto1.Text = StringsProvider1.GetString("/common_auditing.butGotoPage");
					goto1.CssClass = "button";
					goto1.Height = (Unit)20;
					// Submit behavior makes pressing the button post back, which raises the grid's
					// ItemCommand with the "PageCustom" command name.
					goto1.UseSubmitBehavior = true;
					goto1.CommandName = "PageCustom";
					goto1.Attributes["onfocus"] = "ElementInFocus=this; this.className='button button_highlight'";
					goto1.Attributes["onblur"] = "ElementInFocus=null; this.className='button'";
					goto1.Attributes["onmouseover"] = "this.className='button button_highlight'";
					goto1.Attributes["onmouseout"] = "if (ElementInFocus != this) {this.className='button';}";

					pagerContentCell.Controls.Add(goto1);
					#endregion
				}
			}
			catch (Exception ex)
			{
				DisplayException(ex, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingPageInfo"), "An error occured while creating custom pager in RadDataIntegrityResultsGrid_ItemCreated()", false);
			}
		}

		/// <summary>
		/// Once one of the item commands are clicked, this function allows to do a respecive action - In our DI Grid this is to
		/// allow customer paging to work
		/// </summary>
		/// <param name="sender">Object calling this event.</param>
		/// <param name="e">State of the object calling this event.</param>
		protected void RadDataIntegrityResultsGrid_ItemCommand(object sender, GridCommandEventArgs e)
		{
			try{
			
			// The style is chosen from the state before the toggle. A row that is not expanded yet
			// gets bold blue text, and an expanded row has its style cleared.
			if (e.CommandName == "ExpandCollapse")
			{
				#region Code to change the colour of master table

				string styleStringExpanded = "font-weight:bold; color:#0000ff;";
				string styleStringCollapsed = "";
				if (e.Item.Expanded == false)
				{
					e.Item.Attributes["style"] = styleStringExpanded;
				}
				else
				{
					e.Item.Attributes["style"] = styleStringCollapsed;
				}

				#endregion
			}

			// The typed number is 1-based. With text "3" and PageCount 5, CurrentPageIndex becomes
			// 2, and for the master table page index 2 is refetched. Non-numeric, zero or
			// out-of-range input is ignored without any message.
			if (e.CommandName == "PageCustom")
			{
					TextBox inputPageNo = e.Item.FindControl("txtPageInput") as TextBox;
					var targetPage = 0;
					if (inputPageNo != null && int.TryParse(inputPageNo.Text,out targetPage) && targetPage >= 1 && targetPage <= e.Item.OwnerTableView.PageCount) {
						e.Item.OwnerTableView.CurrentPageIndex = targetPage - 1;
                    if (e.Item.OwnerTableView == RadDataIntegrityResultsGrid.MasterTableView)
						{
							PopulateImportData(targetPage - 1);
						}
						else
						{
							// Detail tables rebind themselves, which runs
							// RadDataIntegrityResultsGrid_DetailTableDataBind again with the new
							// CurrentPageIndex.
							e.Item.OwnerTableView.Rebind();
						}
					}
			}
			}
			catch(Exception ex){
				DisplayException(ex, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingCertainDataInGrid"), "An error occurred in RadDataIntegrityResultsGrid_ItemCommand() command name: \"" + e.CommandName +"\"", false);
			}
		}

		/// <summary>
		/// Against data grid binding - sets up the row click scripts.
		/// </summary>
		/// <param name="sender">Object calling this event.</param>
		/// <param name="e">State of the object calling this event.</param>
		protected void RadDataIntegrityResultsGrid_ItemDataBound(object sender, GridItemEventArgs e)
		{
			try
			{
				#region MASTER GRID ROW CLICK EXPAND COLLAPSE JAVASCRIPT FUNCTION
				// Master and middle rows carry an event-name string or a DateTime as their data
				// item. A click anywhere on such a row is forwarded, by client ID, to the row's
				// first ExpandCollapse image button.
				if ((e.Item.DataItem is String) || (e.Item.DataItem is DateTime))
				{
					//--------------------DATA INTEGRITY-------------

					String javaScriptToRunOnClick = "document.getElementById('{0}').click()";
					// The search matches only the exact type GridImageButton, so the row's expand
					// button is found even when it is nested inside cells.
					List<System.Web.UI.Control> expandButtonControlList = FindControlsByType(e.Item, typeof(GridImageButton));

					foreach (GridImageButton ctrl in expandButtonControlList)
					{
						if (ctrl.CommandName == "ExpandCollapse")
						{
							((WebControl)e.Item).Attributes["onclick"] = String.Format(javaScriptToRunOnClick, ctrl.ClientID);
							break;
						}
					}
					System.Diagnostics.Trace.WriteLine("Info: Data Integrity datagrid bound set onclick for expand and collapse for  master items [ASCX] ", _cat);

				}
				#endregion

				#region SET UP DI GRID ROW CLICK JAVASCRIPT
				else if (e.Item.DataItem is TraceData)
				{
					// Leaf rows hold one TraceData record. The click builds a popup URL to
					// auditing_dataintegrityview.aspx carrying that record's values.
					var traceData = (TraceData)e.Item.DataItem;

					var traceEvent = String.Empty; ;

					var traceServer = String.Empty;
					if (!blnPrintView)
					{
						traceServer = comboServer.SelectedItem.Text.Equals("(localhost)", StringComparison.InvariantCultureIgnoreCase) ? String.Empty : comboServer.SelectedItem.Text;
					}
					else
					{
						traceServer = this.ViewState["server"].ToString().Equals("(localhost)", StringComparison.InvariantCultureIgnoreCase) ? String.Empty : this.ViewState["server"].ToString();
					}

					var traceDatabase = ResourceHelper.Common.SetNAifNullOrEmpty(traceData.DbName);
					var traceDatabaseUser = ResourceHelper.Common.SetNAifNullOrEmpty(traceData.DbUser);
					var traceTraceAction = ResourceHelper.Common.SetNAifNullOrEmpty(GetTraceAction(traceData));
					var traceOriginatingFrom = ResourceHelper.Common.SetNAifNullOrEmpty(traceData.HostName);
					var traceTraceId = "";
					var traceSeqNo = "";
					var traceDtY = traceData.Date.Year.ToString();
					var traceDtM = traceData.Date.Month.ToString();
					var traceDtD = traceData.Date.Day.ToString();
					var traceDtH = traceData.Date.Hour.ToString();
					var traceDtMN = traceData.Date.Minute.ToString();
					var traceDtS = traceData.Date.Second.ToString();

					if (traceData.SeqNo != null)
						traceSeqNo = traceData.SeqNo.ToString();

					if (traceData.TraceId != null)
						traceTraceId = traceData.TraceId.ToString();

					// The event name comes from the grid hierarchy. Under event grouping it is
					// lblEventDateSplit on the grandparent (master) row; under date grouping it is
					// lblCleanEventName_Date on the parent (middle) row.
					if (this.ViewState["groupby"].ToString() == "event")
					{
						traceEvent = ((Label)e.Item.OwnerTableView.ParentItem.OwnerTableView.ParentItem.FindControl("lblEventDateSplit")).Text;
					}
					else
					{
						traceEvent = ((Label)e.Item.OwnerTableView.ParentItem.FindControl("lblCleanEventName_Date")).Text;
					}

					// Each value is Base64-encoded separately before it goes into the
					// pipe-separated name=value list, and then the whole list is encoded again.
					// Because the Base64 alphabet has no '|', a pipe inside a database, user or
					// host name cannot be mistaken for a separator.
					String strParameter = "dtY={0}|dtM={1}|dtD={2}|dtH={3}|dtMN={4}|dtS={5}|event={6}|server={7}|db={8}|usr={9}|action={10}|orig={11}|traceid={12}|seqno={13}";
					strParameter = String.Format(strParameter, toBase64(traceDtY), toBase64(traceDtM), toBase64(traceDtD), toBase64(traceDtH), toBase64(traceDtMN), toBase64(traceDtS), toBase64(traceEvent), toBase64(traceServer), toBase64(traceDatabase), toBase64(traceDatabaseUser), toBase64(traceTraceAction), toBase64(traceOriginatingFrom), toBase64(traceTraceId), toBase64(traceSeqNo));
					strParameter = toBase64(strParameter);
					String strHRef = "auditing_dataintegrityview.aspx?{0}";
					String strURL = String.Format(strHRef, strParameter);
					String strClickFunction = "openWindow('{0}')";
					// Print view rows get no click handler because the popup is not needed on
					// paper.
					if (!blnPrintView)
					{
						((WebControl)e.Item).Attributes["onclick"] = String.Format(strClickFunction, strURL);
					}
					System.Diagnostics.Trace.WriteLine("Info: Set popup on click [ASCX]", _cat);
				}
				#endregion
			}
			catch (Exception ex)
			{
				DisplayException(ex, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileBindingDataToGrid"), "An error occurred in RadDataIntegrityResultsGrid_ItemDataBound()", false);
			}
		}
		/// <summary>
		/// Convert a string to a base64 string.
		/// </summary>
		/// <param name="value">value</param>
		/// <returns></returns>
		private String toBase64(String value)
		{
			try
			{
				byte[] bytesToEncode = new byte[value.Length];
				// Encoding.Unicode, reached through ASCIIEncoding, gives UTF-16 little-endian
				// bytes, two per character. The string "5" becomes bytes 0x35 0x00, which
				// Base64-encode to "NQA=".
				bytesToEncode = System.Text.ASCIIEncoding.Unicode.GetBytes(value);
				return Convert.ToBase64String(bytesToEncode);
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Warning: An exception occured while toBase64(). [ASCX]: " + ex.Message, _cat);
				// A null or failing input yields null. In String.Format that becomes an empty
				// parameter value.
				return null;
			}
		}

		/// <summary>
		/// Binds the detail tables: dates or events below the master items, and the trace actions below those
		/// </summary>
		/// <param name="sender">Object calling this event.</param>
		/// <param name="e">State of the object calling this event.</param>
		protected void RadDataIntegrityResultsGrid_DetailTableDataBind(object source, GridDetailTableDataBindEventArgs e)
		{
			// The grid calls this whenever a detail table needs data. It rebuilds the same filter,
			// sort and server values that getAllDataIntegrityData uses, then picks one of four
			// cases from groupby and from whether the detail table has its own detail tables
			// (middle level) or not (leaf level).
			int total;

			//Start date
			DateTime? dtStart = null;
			//end date
			DateTime? dtEnd = null;

			// None enums and null strings mean "no restriction" for the retrieval calls. Only the
			// single filter selected by "filterchosen" is ever set.
			TraceEventType filterTableEvent = TraceEventType.None;
			string filterTableDatabase = null;
			string filterTableDatabaseUser = null;
			TraceAction filterTableAction = TraceAction.None;
			string filterTableHostName = null;
			SortColumn filterTable = SortColumn.DateDesc;

			try
			{
				#region Process filtering criteria
				//First set filtering : filterchosen ----->>> filterevent, filterdatabased, filterdatabaselser, filteroriginatingfrom, filteraction
				if (this.ViewState["filterchosen"] != null)
				{
					try
					{
						#region LOAD UP VIEWSTATE VALUES
						int filterchosen = int.Parse(this.ViewState["filterchosen"].ToString());
						switch (filterchosen)
						{
							//DATE AND TIME
							case 0:
								//Get the actual values
								if (this.ViewState["filterdaterange"] != null &&
									this.ViewState["filterdate"] != null)
								{
									// Record the base details
									int filterdateextra = int.Parse(this.ViewState["filterdaterange"].ToString());
									DateTime filterdaterec = (DateTime)this.ViewState["filterdate"];

									// Turns the date condition into a range. Exactly uses the
									// chosen day as both start and end. Before runs from a fixed
									// early start date to the day before the chosen day, so day D
									// gives an end of D-1. After runs from D+1 up to the current
									// time.
									switch (filterdateextra)
									{
										case 0: //ANY
											dtStart = null;
											dtEnd = null;
											break;
										case 1: //EXACTLY
											dtStart = filterdaterec;
											dtEnd = filterdaterec;
											break;
										case 2: //BEFORE - excludes the chosen date
											dtStart = new DateTime(1950, 1, 1);
											dtEnd = filterdaterec.AddDays(-1);
											break;
										case 3: //AFTER - excludes the chosen date
											dtStart = filterdaterec.AddDays(1);
											dtEnd = DateTime.Now;
											break;
									}
								}
								break;

							//Event
							case 1:
								if (this.ViewState["filterevent"] != null &&
									this.ViewState["filterevent"].ToString().Trim() != "")
								{
									// Enum names are parsed case-insensitively. An unknown name
									// throws, is traced and rethrown, and is reported by the outer
									// catch.
									filterTableEvent = (TraceEventType)Enum.Parse(typeof(TraceEventType), this.ViewState["filterevent"].ToString(), true);
								}
								break;

							//Database
							case 2:
								if (this.ViewState["filterdatabase"] != null &&
									this.ViewState["filterdatabase"].ToString().Trim() != "")
								{
									filterTableDatabase = this.ViewState["filterdatabase"].ToString().Trim();
								}
								break;

							//Database User
							case 3:
								if (this.ViewState["filterdatabaseuser"] != null &&
									this.ViewState["filterdatabaseuser"].ToString().Trim() != "")
								{
									filterTableDatabaseUser = this.ViewState["filterdatabaseuser"].ToString().Trim();
								}
								break;

							//Action
							case 4:
								if (this.ViewState["filteraction"] != null &&
									this.ViewState["filteraction"].ToString().Trim() != "")
								{
									// The "all actions" item carries the value "None", which
									// parses to TraceAction.None and so applies no action filter.
									filterTableAction = (TraceAction)Enum.Parse(typeof(TraceAction), this.ViewState["filteraction"].ToString(), true);
								}
								break;

							// Originating from
							case 5:
								if (this.ViewState["filteroriginatingfrom"] != null &&
									this.ViewState["filteroriginatingfrom"].ToString().Trim() != "")
								{
									filterTableHostName = this.ViewState["filteroriginatingfrom"].ToString().Trim();
								}
								break;
						}
						#endregion
					}
					catch (Exception ex)
					{
						System.Diagnostics.Trace.WriteLine("Warning: Data Integrity datagrid binding, failed while setting filtering Error [ASCX]: " + ex.Message, _cat);
						throw ex;
					}
				}
				System.Diagnostics.Trace.WriteLine("Info: Set up filtering setup for user audit trail [ASCX]", _cat);
				#endregion

				#region Process sorting Criteria
				// Same for sorting : sortedchosen ---> filtertable
				if (this.ViewState["sortingchosen"] != null)
				{
					try
					{
						#region LOAD VIEWSTATE VALUES
						// read in the two combobox values
						int sortingorder = int.Parse(this.ViewState["sortingchosen"].ToString());
						// Read together with "sortingchosen"; both keys are always written as a
						// pair by Apply and by setForPrintingView.
						int sortorder = int.Parse(this.ViewState["sortingorder"].ToString());

						switch (sortingorder)
						{
							//Date and Time
							case 0:
								if (sortorder == 0)
								{
									filterTable = SortColumn.DateDesc;
								}
								else
								{
									filterTable = SortColumn.DateAsc;
								}
								break;

							// DB Name
							case 1:
								if (sortorder == 0) // A-Z
								{
									filterTable = SortColumn.DatabaseNameAsc;
								}
								else
								{
									filterTable = SortColumn.DatabaseNameDesc;
								}
								break;

							// DB User
							case 2:
								if (sortorder == 0) // A-Z
								{
									filterTable = SortColumn.UserNameAsc;
								}
								else
								{
									filterTable = SortColumn.UserNameDesc;
								}
								break;

							//Action
							case 3:
								if (sortorder == 0) // A-Z
								{
									filterTable = SortColumn.TraceActionAsc;
								}
								else
								{
									filterTable = SortColumn.TraceActionDesc;
								}
								break;

							// Originating from
							case 4:
								if (sortorder == 0) // A-Z
								{
									filterTable = SortColumn.HostNameAsc;
								}
								else
								{
									filterTable = SortColumn.HostNameDesc;
								}
								break;
						}
						#endregion
					}
					catch (Exception ex)
					{
						System.Diagnostics.Trace.WriteLine("Warning: An exception occured RadDataIntegrityResultsGrid_DetailTableDataBind(), failed while setting sorting [ASCX]: " + ex.Message, _cat);
						throw ex;
					}
				}
				System.Diagnostics.Trace.WriteLine("Info: Set up sorting setup for user audit trail in RadDataIntegrityResultsGrid_DetailTableDataBind() [ASCX] ", _cat);
				#endregion

				#region Get Server
				// If the combo has no selection or ViewState has no server, the exception is
				// swallowed and server stays null, which is passed as is to the retrieval calls.
				string server = null;
				try
				{
					if (!blnPrintView)
					{
						server = comboServer.SelectedItem.Text.Equals("(localhost)", StringComparison.InvariantCultureIgnoreCase) ? String.Empty : comboServer.SelectedItem.Text;
					}
					else
					{
						server = this.ViewState["server"].ToString().Equals("(localhost)", StringComparison.InvariantCultureIgnoreCase) ? String.Empty : this.ViewState["server"].ToString();
					}
				}
				catch
				{
					server = null;
				}
				#endregion

				if (this.ViewState["groupby"].ToString() == "event")
				{
					// A detail table with its own detail tables is the middle level, which lists
					// dates under an event row.
					if (e.DetailTableView.HasDetailTables)
					{
						#region Group by event - dates below an event
						// The master row's hidden label holds the raw enum name (from
						// GetEventDateValueSplit). It is parsed case-sensitively and replaces any
						// event filter with the row's own event.
						string eventName = ((Label)e.DetailTableView.ParentItem.FindControl("lblEventDateSplit")).Text;
						filterTableEvent = (TraceEventType)Enum.Parse(typeof(TraceEventType), eventName);
						List<DateTime> dates = null;
						using (var adaCallContext = AdaCallContext.Enter(true))
						{
							AuditDataRetrieval adr = AuditDataRetrieval.CreateInstance();
							if (!blnPrintView)
							{
								// The start row is 1-based. With 25 rows per page, detail page
								// index 2 asks for 25 rows starting at row 51.
								dates = adr.GetDIDateData(server, filterTableDatabaseUser, filterTableDatabase, filterTableHostName, filterTableEvent, filterTableAction, dtStart, dtEnd, filterTable, e.DetailTableView.CurrentPageIndex * intNumberOfItemsPerPageDetail + 1, intNumberOfItemsPerPageDetail, out total);
								if (dates == null)
								{
									dates = new List<DateTime>(0);
								}
								// The page size is only set when it is non-zero, because a size of
								// zero would leave the grid unable to page.
								if (intNumberOfItemsPerPageDetail != 0)
								{
									e.DetailTableView.PageSize = intNumberOfItemsPerPageDetail;
								}
							}
							else
							{
								// print view: first get the total, then load everything on one page
								dates = adr.GetDIDateData(server, filterTableDatabaseUser, filterTableDatabase, filterTableHostName, filterTableEvent, filterTableAction, dtStart, dtEnd, filterTable, 1, 0, out total);
								// A null list from the count call counts as no data, and total is
								// kept as it was returned. Otherwise the second call fetches every
								// row and refreshes total.
								if (dates == null)
								{
									dates = new List<DateTime>(0);
								}
								else
								{
									dates = adr.GetDIDateData(server, filterTableDatabaseUser, filterTableDatabase, filterTableHostName, filterTableEvent, filterTableAction, dtStart, dtEnd, filterTable, 1, total, out total);
								}
								if (total != 0)
								{
									e.DetailTableView.PageSize = total;
								}
							}
						}
						// VirtualItemCount gives the grid the full count, so its pager shows every
						// page while only one page of rows is bound.
						e.DetailTableView.DataSource = dates;
						e.DetailTableView.VirtualItemCount = total;
						#endregion
					}
					else
					{
						#region Group by event - actions below a date
						try
						{
							// Leaf level under event grouping. The event name comes from the
							// grandparent master row. The date comes from the parent row's label
							// as six ';'-separated integers (year;month;day;hour;minute;second),
							// which are fed to the DateTime constructor and used as both start and
							// end.
							string eventName = ((Label)e.DetailTableView.ParentItem.OwnerTableView.ParentItem.FindControl("lblEventDateSplit")).Text;
							string dateSplit = ((Label)e.DetailTableView.ParentItem.FindControl("lblCleanEventName_Date")).Text;
							string[] dateParts = dateSplit.Split(';');
							DateTime eventDate = new DateTime(int.Parse(dateParts[0]), int.Parse(dateParts[1]), int.Parse(dateParts[2]), int.Parse(dateParts[3]), int.Parse(dateParts[4]), int.Parse(dateParts[5]));
							dtStart = eventDate;
							dtEnd = eventDate;
							filterTableEvent = (TraceEventType)Enum.Parse(typeof(TraceEventType), eventName);
						}
						catch (Exception ex)
						{
							System.Diagnostics.Trace.WriteLine("Warning: An exception occured Event not found in RadDataIntegrityResultsGrid_DetailTableDataBind() [ASCX]: " + ex.Message, _cat);
							// Any parse or lookup failure becomes a generic "Event not found"
							// exception, which the outer catch reports with the binding message.
							throw new Exception("Event not found");
						}
						using (var adaCallContext = AdaCallContext.Enter(true))
						{
							AuditDataRetrieval adr = AuditDataRetrieval.CreateInstance();
							TraceData[] actions = null;
							if (!blnPrintView)
							{
								actions = adr.GetDISeverityActions(server, filterTableDatabaseUser, filterTableDatabase, filterTableHostName, filterTableEvent, filterTableAction, dtStart, dtEnd, filterTable, e.DetailTableView.CurrentPageIndex * intNumberOfItemsPerPageDetail + 1, intNumberOfItemsPerPageDetail, out total);
								if (intNumberOfItemsPerPageDetail != 0)
								{
									e.DetailTableView.PageSize = intNumberOfItemsPerPageDetail;
								}
							}
							else
							{
								// print view: first get the total, then load everything on one page
								actions = adr.GetDISeverityActions(server, filterTableDatabaseUser, filterTableDatabase, filterTableHostName, filterTableEvent, filterTableAction, dtStart, dtEnd, filterTable, 1, 0, out total);
								actions = adr.GetDISeverityActions(server, filterTableDatabaseUser, filterTableDatabase, filterTableHostName, filterTableEvent, filterTableAction, dtStart, dtEnd, filterTable, 1, total, out total);
								if (total != 0)
								{
									e.DetailTableView.PageSize = total;
								}
							}
							// The TraceData rows bound here are the ones that
							// RadDataIntegrityResultsGrid_ItemDataBound turns into clickable popup
							// links.
							e.DetailTableView.DataSource = actions;
							e.DetailTableView.VirtualItemCount = total;
						}
						#endregion
					}
				}
				else if (e.DetailTableView.HasDetailTables)
				{
					#region Group by date - events below a date
					string[] events;
					// Middle level under date grouping. Event names are listed with no query, so
					// every event type (or only the filtered one) appears under each date. The
					// page size equals the count, so this level never pages.
					if (filterTableEvent == TraceEventType.None)
						events = getListOFEventsName();
					else
					{
						events = new string[1];
						events[0] = Enum.GetName(typeof(TraceEventType), filterTableEvent);
					}
					e.DetailTableView.DataSource = events;
					e.DetailTableView.PageSize = events.Length;
					e.DetailTableView.VirtualItemCount = events.Length;
					#endregion
				}
				else
				{
					#region Group by date - actions below an event
					try
					{
						// Leaf level under date grouping. Here the date sits on the master
						// (grandparent) row and the event on the parent row, the reverse of the
						// event grouping; the two layouts share the same label IDs.
						string dateSplit = ((Label)e.DetailTableView.ParentItem.OwnerTableView.ParentItem.FindControl("lblEventDateSplit")).Text;
						string[] dateParts = dateSplit.Split(';');
						DateTime eventDate = new DateTime(int.Parse(dateParts[0]), int.Parse(dateParts[1]), int.Parse(dateParts[2]), int.Parse(dateParts[3]), int.Parse(dateParts[4]), int.Parse(dateParts[5]));
						dtStart = eventDate;
						dtEnd = eventDate;
						string eventName = ((Label)e.DetailTableView.ParentItem.FindControl("lblCleanEventName_Date")).Text;
						filterTableEvent = (TraceEventType)Enum.Parse(typeof(TraceEventType), eventName);
					}
					catch (Exception ex)
					{
						System.Diagnostics.Trace.WriteLine("Warning: An exception occured Event not found in RadDataIntegrityResultsGrid_DetailTableDataBind() [ASCX]: " + ex.Message, _cat);
						throw new Exception("Event not found");
					}
					using (var adaCallContext = AdaCallContext.Enter(true))
					{
						AuditDataRetrieval adr = AuditDataRetrieval.CreateInstance();
						TraceData[] actions = null;
						if (!blnPrintView)
						{
							actions = adr.GetDISeverityActions(server, filterTableDatabaseUser, filterTableDatabase, filterTableHostName, filterTableEvent, filterTableAction, dtStart, dtEnd, filterTable, e.DetailTableView.CurrentPageIndex * intNumberOfItemsPerPageDetail + 1, intNumberOfItemsPerPageDetail, out total);
							if (intNumberOfItemsPerPageDetail != 0)
							{
								e.DetailTableView.PageSize = intNumberOfItemsPerPageDetail;
							}
						}
						else
						{
							// print view: first get the total, then load everything on one page
							actions = adr.GetDISeverityActions(server, filterTableDatabaseUser, filterTableDatabase, filterTableHostName, filterTableEvent, filterTableAction, dtStart, dtEnd, filterTable, 1, 0, out total);
							actions = adr.GetDISeverityActions(server, filterTableDatabaseUser, filterTableDatabase, filterTableHostName, filterTableEvent, filterTableAction, dtStart, dtEnd, filterTable, 1, total, out total);
							if (total != 0)
							{
								e.DetailTableView.PageSize = total;
							}
						}
						e.DetailTableView.DataSource = actions;
						e.DetailTableView.VirtualItemCount = total;
					}
					#endregion
				}
			}
			catch (Exception ex)
			{
				DisplayException(ex, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileBindingDataToGrid"), "An error occurred in RadDataIntegrityResultsGrid_DetailTableDataBind()", false);
			}
		}

		/// <summary>
		/// Finds all the controls of the given type below the root control
		/// </summary>
		/// <param name="root">Control to search in</param>
		/// <param name="type">Exact type of the controls to find</param>
		/// <returns>List of the controls found</returns>
		private List<System.Web.UI.Control> FindControlsByType(System.Web.UI.Control root, Type type)
		{
			try
			{
				// Depth-first search of the whole subtree. If the recursive overload hits an
				// exception it traces it and stops that branch, so a partial list is returned
				// rather than null.
				List<System.Web.UI.Control> foundControls = new List<System.Web.UI.Control>();
				FindControlsByType(root, type, foundControls);
				return foundControls;
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Warning: An exception was found in FindControlsByType(Control root, Type type) [ASCX]: " + ex.Message, _cat);
				return null;
			}
		}

		private void FindControlsByType(System.Web.UI.Control root, Type type, List<System.Web.UI.Control> currentList)
		{
			try
			{
				if (root.HasControls())
				{
					foreach (System.Web.UI.Control child in root.Controls)
					{
						// Exact type comparison, so subclasses of the requested type are not
						// collected.
						if (child.GetType() == type)
						{
							currentList.Add(child);
						}
						FindControlsByType(child, type, currentList);
					}
				}
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Warning: An exception was found in FindControlsByType(Control root, Type type, List<Control> currentList) [ASCX]: " + ex.Message, _cat);
			}
		}

		/// <summary>
		/// Adds a client script block to the grid
		/// </summary>
		/// <param name="script">JavaScript to add</param>
		public void AttachClientScript(string script)
		{
			try
			{
				// The script text is inserted verbatim inside a script element that becomes a
				// child of the grid, so it renders with the grid's markup.
				LiteralControl scriptControl = new LiteralControl(String.Format("<script type='text/javascript'>{0}</script>", script));
				RadDataIntegrityResultsGrid.Controls.Add(scriptControl);
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Warning: An exception was found in AttachClientScript() [ASCX]: " + ex.Message, _cat);
			}
		}

		/// <summary>
		/// Returns the localised column header title depending on the grouping
		/// </summary>
		/// <param name="labelName">Name of the header label</param>
		/// <returns>Localised header title</returns>
		public string getMainHeaderTitle(string labelName)
		{
			try
			{
				// Column headers swap with the grouping. Under event grouping the main column is
				// the event type and the inner column date/time; under date grouping the main
				// column is the date and the inner column the event type. Unknown label names give
				// an empty string, and so does a missing groupby, through the catch.
				if (this.ViewState["groupby"].ToString() == "event")
				{
					if (labelName == "lblEventOrDate")
					{
						return StringsProvider1.GetString("/auditing_dataintegrityview_aspx.lblEventType");
					}
					if (labelName == "lblEvent_DateTime")
					{
						return StringsProvider1.GetString("/common_auditing.FilterSortEnum.DateTime");
					}
				}
				else
				{
					if (labelName == "lblEventOrDate")
					{
						return StringsProvider1.GetString("/auditing_retentionpolicyview_aspx.lblDate");
					}
					if (labelName == "lblEvent_DateTime")
					{
						return StringsProvider1.GetString("/auditing_dataintegrityview_aspx.lblEventType");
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
		#endregion

		#region METHODS FOR DATABINDING

		/// <summary>
		/// Binds the master table of the grid from the first page
		/// </summary>
		/// <param name="disableMenu">Check for available data and disable the menus if there is none or on error</param>
		public void dataBindDataIntegrityDataGrid(bool disableMenu)
		{
			int total = 0;
			object dataSource = null;
			try
			{
				// Always binds page index 0. When disableMenu is true, getAllDataIntegrityData
				// first checks, outside print view under event grouping, whether the server holds
				// any records at all.
				dataSource = getAllDataIntegrityData(out total, 0, disableMenu);
				// No data still binds an empty array, so the grid renders zero rows. When the
				// caller asked for checks, the menus are also disabled.
				if (dataSource == null)
				{
					dataSource = new ImportData[0];
					if (disableMenu)
					{
						disableMenus();
					}
				}
				RadDataIntegrityResultsGrid.DataSource = dataSource;
				RadDataIntegrityResultsGrid.PageSize = intNumberOfItemsPerPage;
				RadDataIntegrityResultsGrid.VirtualItemCount = total;
				RadDataIntegrityResultsGrid.DataBind();
				if (blnPrintView)
				{
					// Print view expands the master rows after DataBind, because they only exist
					// once binding has run.
					ExpandAll();
				}
			}
			catch (Exception ex)
			{
				string message = StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingBindingData");
				// An exception that carries its own localized text replaces the generic message
				// shown to the user.
				LocalizedException localizedException = ex as LocalizedException;
				if (localizedException != null)
				{
					message = localizedException.GetLocalizedMessage();
				}
				DisplayException(ex, message, "An error occurred in dataBindDataIntegrityDataGrid()", true);
			}
		}

		#region RAD Methods to get data
		/// <summary>
		/// Returns the master table data: the event type names when grouped by event,
		/// or the dates when grouped by date.
		/// </summary>
		/// <param name="total"></param>
		/// <param name="pageNumber"></param>
		/// <returns>null if no data was found</returns>
		private Object getAllDataIntegrityData(out int total, int pageNumber, bool checkIfNoDataAvail)
		{
			#region fill filter & sort & variables
			String database = null;
			String databaseUser = null;
			String hostName = null;

			//Start date
			DateTime? dtStart = null;
			//end date
			DateTime? dtEnd = null;

			TraceEventType filterTableEvent = TraceEventType.None;
			TraceAction filterTableAction = TraceAction.None;
			SortColumn filterTable = SortColumn.DateDesc;

			// Return type depends on the grouping: string[] of event names under "event",
			// List<DateTime> of dates under "date", or null when nothing was found.
			List<DateTime> events = null;
			#endregion

			try
			{
				#region Process filtering criteria
				//First set filtering : filterchosen ----->>> filterevent, filterdatabased, filterdatabaselser, filteroriginatingfrom, filteraction
				if (this.ViewState["filterchosen"] != null)
				{
					try
					{
						#region LOAD UP VIEWSTATE VALUES
						// Same filter mapping as in
						// RadDataIntegrityResultsGrid_DetailTableDataBind. The two copies must
						// change together so the master and detail levels filter alike.
						int filterchosen = int.Parse(this.ViewState["filterchosen"].ToString());
						switch (filterchosen)
						{
							//DATE AND TIME
							case 0:
								//Get the actual values
								if (this.ViewState["filterdaterange"] != null &&
									this.ViewState["filterdate"] != null)
								{
									// Record the base details
									int filterdateextra = int.Parse(this.ViewState["filterdaterange"].ToString());
									DateTime filterdaterec = (DateTime)this.ViewState["filterdate"];

									switch (filterdateextra)
									{
										case 0: //ANY
											dtStart = null;
											dtEnd = null;
											break;
										case 1: //EXACTLY
											dtStart = filterdaterec;
											dtEnd = filterdaterec;
											break;
										case 2: //BEFORE - excludes the chosen date
											dtStart = new DateTime(1950, 1, 1);
											dtEnd = filterdaterec.AddDays(-1);
											break;
										case 3: //AFTER - excludes the chosen date
											dtStart = filterdaterec.AddDays(1);
											dtEnd = DateTime.Now;
											break;
									}
								}
								break;

							//Event
							case 1:
								if (this.ViewState["filterevent"] != null &&
									this.ViewState["filterevent"].ToString().Trim() != "")
								{
									filterTableEvent = (TraceEventType)Enum.Parse(typeof(TraceEventType), this.ViewState["filterevent"].ToString(), true);
								}
								break;

							//Database
							case 2:
								if (this.ViewState["filterdatabase"] != null &&
									this.ViewState["filterdatabase"].ToString().Trim() != "")
								{
									database = this.ViewState["filterdatabase"].ToString().Trim();
								}
								break;

							//Database User
							case 3:
								if (this.ViewState["filterdatabaseuser"] != null &&
									this.ViewState["filterdatabaseuser"].ToString().Trim() != "")
								{
									databaseUser = this.ViewState["filterdatabaseuser"].ToString().Trim();
								}
								break;

							//Action
							case 4:
								if (this.ViewState["filteraction"] != null &&
									this.ViewState["filteraction"].ToString().Trim() != "")
								{
									filterTableAction = (TraceAction)Enum.Parse(typeof(TraceAction), this.ViewState["filteraction"].ToString(), true);
								}
								break;

							// Originating from
							case 5:
								if (this.ViewState["filteroriginatingfrom"] != null &&
									this.ViewState["filteroriginatingfrom"].ToString().Trim() != "")
								{
									hostName = this.ViewState["filteroriginatingfrom"].ToString().Trim();
								}
								break;
						}
						#endregion
					}
					catch (Exception ex)
					{
						System.Diagnostics.Trace.WriteLine("Warning: An exception occured while managing filtering in getAllDataIntegrityData() [ASCX]: " + ex.Message, _cat);
						// The generic exception is caught by the outer handler, which reports it
						// and returns an empty collection.
						throw new Exception("Failed during filtering case statement");
					}
				}
				#endregion

				#region Process sorting Criteria
				// Same for sorting : sortedchosen ---> filtertable
				if (this.ViewState["sortingchosen"] != null)
				{
					try
					{
						#region LOAD VIEWSTATE VALUES
						// read in the two combobox values
						int sortingorder = int.Parse(this.ViewState["sortingchosen"].ToString());
						// Same sort mapping as in RadDataIntegrityResultsGrid_DetailTableDataBind,
						// with the default DateDesc kept when nothing was stored.
						int sortorder = int.Parse(this.ViewState["sortingorder"].ToString());

						switch (sortingorder)
						{
							//Date and Time
							case 0:
								if (sortorder == 0)
								{
									filterTable = SortColumn.DateDesc;
								}
								else
								{
									filterTable = SortColumn.DateAsc;
								}
								break;

							// DB Name
							case 1:
								if (sortorder == 0) // A-Z
								{
									filterTable = SortColumn.DatabaseNameAsc;
								}
								else
								{
									filterTable = SortColumn.DatabaseNameDesc;
								}
								break;

							// DB User
							case 2:
								if (sortorder == 0) // A-Z
								{
                            filterTable = SortColumn.UserNameAsc;
								}
								else
								{
                            filterTable = SortColumn.UserNameDesc;
								}
								break;

							//Action
							case 3:
								if (sortorder == 0) // A-Z
								{
									filterTable = SortColumn.TraceActionAsc;
								}
								else
								{
									filterTable = SortColumn.TraceActionDesc;
								}
								break;

							// Originating from
							case 4:
								if (sortorder == 0) // A-Z
								{
									filterTable = SortColumn.HostNameAsc;
								}
								else
								{
                            filterTable = SortColumn.HostNameDesc;
								}
								break;
						}
						#endregion
					}
					catch (Exception ex)
					{
						System.Diagnostics.Trace.WriteLine("Warning: An exception occured while managing sorting in getAllDataIntegrityData() [ASCX]: " + ex.Message, _cat);
						throw new Exception("Failed during sorting case statement");
					}
				}
				#endregion

				#region Get Server
				string server = null;
				try
				{
					if (!blnPrintView)
					{
						server = comboServer.SelectedItem.Text.Equals("(localhost)", StringComparison.InvariantCultureIgnoreCase) ? String.Empty : comboServer.SelectedItem.Text;
					}
					else
					{
						server = this.ViewState["server"].ToString().Equals("(localhost)", StringComparison.InvariantCultureIgnoreCase) ? String.Empty : this.ViewState["server"].ToString();
					}
				}
				catch
				{
					// A missing selection leaves server null, the same fallback used by the detail
					// binding.
					server = null;
				}
				#endregion

				#region GET DATA - fits both print view and browsing
				using (var adaCallContext = AdaCallContext.Enter(true))
				{
					AuditDataRetrieval adr = AuditDataRetrieval.CreateInstance();
					#region Make sure that data is being bound correctly
					// Make sure that if the grouping has never been set, it is set to event
					if (this.ViewState["groupby"] == null)
					{
						this.ViewState["groupby"] = "event";
					}
					else if (String.IsNullOrEmpty(this.ViewState["groupby"].ToString()))
					{
						this.ViewState["groupby"] = "event";
					}
					#endregion

					if (blnPrintView)
					{
						#region Print view - group by event
						// Print view under event grouping returns the event names without a query.
						// The dates and records below each one are loaded per row through the
						// detail binding.
						if (this.ViewState["groupby"].ToString() == "event")
						{
							//Get all the Severity Codes (TraceEventType)
							string[] eventNames;
							if (filterTableEvent == TraceEventType.None)
								eventNames = getListOFEventsName();
							else
							{
								eventNames = new string[1];
								eventNames[0] = Enum.GetName(typeof(TraceEventType), filterTableEvent);
							}
							total = eventNames.Length;
							return eventNames;
						}
						#endregion
						#region Print view - group by date
						else
						{
							// First only the total (no rows), then every row on one page.
							events = adr.GetDIDateData(server, databaseUser, database, hostName, filterTableEvent, filterTableAction, dtStart, dtEnd, filterTable, 1, 0, out total);
							// The page size becomes the total row count, so the single print page
							// holds every date. A total of 0 returns null, which callers turn into
							// an empty data source.
							intNumberOfItemsPerPage = total;
							pageNumber = 0;
							if (total == 0)
							{
								return null;
							}
							events = adr.GetDIDateData(server, databaseUser, database, hostName, filterTableEvent, filterTableAction, dtStart, dtEnd, filterTable, 1, total, out total);
							return events;
						}
						#endregion
					}
					else
					{
						#region Not print view - use paging
						if (this.ViewState["groupby"].ToString() == "event")
						{
							//First we would like to check if there is any data existing at all - otherwise we don't perform any actions at all.
							bool bStop = false;
							// Only when asked, one row is requested with every filter cleared,
							// just to learn whether the server has any data-integrity records at
							// all. A total of 0 or less stops the bind and returns null, so the
							// caller can disable the menus.
							if (checkIfNoDataAvail)
							{
								events = adr.GetDIDateData(server, null, null, null, TraceEventType.None, TraceAction.None, null, null, filterTable, 0, 1, out total);
								if (total <= 0) bStop = true;
							}

							if (bStop)
							{
								events = null;
								total = 0;
							}
							else
							{
								//Get all the Severity Codes (TraceEventType)
								string[] eventsS;
								// Under event grouping the master rows are the event names
								// themselves. Here total is the number of names, not the number of
								// records.
								if (filterTableEvent == TraceEventType.None)
									eventsS = getListOFEventsName();
								else
								{
									eventsS = new string[1];
									eventsS[0] = Enum.GetName(typeof(TraceEventType), filterTableEvent);
								}
								total = eventsS.Length;
								return eventsS;
							}
							return events;
						}
						else
						{
							// Date grouping outside print view is the only master level paged by
							// the server. Page index 1 with 25 per page requests 25 rows starting
							// at row 26, and a total of 0 returns null.
							events = adr.GetDIDateData(server, databaseUser, database, hostName, filterTableEvent, filterTableAction, dtStart, dtEnd, filterTable, pageNumber * intNumberOfItemsPerPage + 1, intNumberOfItemsPerPage, out total);
							if (total == 0)
							{

								return null;
							}
							return events;
						}
						#endregion
					}
				}
				#endregion

			}
			catch (Exception ex)
			{
				// On failure, total is 0 and an empty collection of the type matching the current
				// grouping is returned, so the grid can still bind.
				total = 0;
				DisplayException(ex, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileCollectingData"), "An error occurred getAllDataIntegrityData()", false);
				if (this.ViewState["groupby"] == null)
				{
					return new string[0];
				}
				else if (this.ViewState["groupby"].ToString() == "event")
				{
					return new string[0];
				}
				else
				{
					return new List<DateTime>(0);
				}
			}
		}

		/// <summary>
		/// Use to fetch audit data then bind the masterTable again
		/// </summary>
		/// <param name="pageIndex"></param>
		private void PopulateImportData(int pageIndex)
		{
			try
			{
				int total = 0;
				// Same binding as dataBindDataIntegrityDataGrid but for any page index. It skips
				// the empty-data check and menu disabling and does not expand rows in print view.
				var db = getAllDataIntegrityData(out total, pageIndex, false);
				if (db == null)
					db = new ImportData[0];

				RadDataIntegrityResultsGrid.DataSource = db;
				RadDataIntegrityResultsGrid.PageSize = intNumberOfItemsPerPage;
				RadDataIntegrityResultsGrid.VirtualItemCount = total;
				RadDataIntegrityResultsGrid.DataBind();
			}
			catch (Exception ex)
			{
				DisplayException(ex, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhilePopulatingData"), "An error occurred while PopulateImportData()", false);
			}
		}

		#endregion

		#endregion

		#region LOCAL METHODS
		/// <summary>
		/// Disables the menu for DI user control on search control -- leaves print preview and mainly if something goes wrong!
		/// </summary>
		private void disableMenus()
		{
			try
			{
				// Swaps the animated menu icons for their static images and disables both grouping
				// buttons. The filter combos and the grid are left as they are.
				phAnimatedSortFilter.Visible = false;
				imgStaticSortFilter.Visible = true;
				phAnimatedSQLServer.Visible = false;
				imgStaticSQLServer.Visible = true;
				phAnimatedPrint.Visible = false;
				imgStaticPrint.Visible = true;
				imgGrpByDate.Enabled = false;
				imgGrpByEvent.Enabled = false;
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Warning: An exception occured while disableMenus()[ASCX]: " + ex.Message, _cat);
			}
		}
		/// <summary>
		/// Expands all the datagrid items in the masterTable.
		/// </summary>
		private void ExpandAll()
		{
			try
			{
				// Expands the GridDataItem children of the master table's first child control;
				// other item kinds such as headers and pagers are skipped.
				foreach (GridItem gridItem in RadDataIntegrityResultsGrid.MasterTableView.Controls[0].Controls)
				{
					if (gridItem is GridDataItem)
					{
						gridItem.Expanded = true;
					}
				}
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Warning: An exception was found in ExpandAll() [ASCX]: " + ex.Message, _cat);
			}
		}

		/// <summary>
		/// Expands every item in RadDataIntegrityResultsGrid.Items. Any exception is only traced.
		/// </summary>
		private void ExpandAllNested()
		{
			try
			{
				foreach (GridDataItem gridItem in RadDataIntegrityResultsGrid.Items)
				{
					gridItem.Expanded = true;
				}
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Warning: An exception was found in ExpandAllNested() [ASCX]: " + ex.Message, _cat);
			}
		}

		/// <summary>
		/// This function is called when the datagrid is printed using the print view window.
		/// It sets all the conditions up again for printing and shows that infact it comes from the print view function
		/// </summary>
		public void setForPrintingView(int filterChosen, int filterDateRange,
			string filteraction, string filterevent, string filterdatabase,
			string filterdatabaseuser, DateTime filterDate, string filteroriginatingfrom,
			int sortingChosen, int sortingOrder, string server, string groupby)
		{
			try
			{
				// Has to run before the control binds. It hides the menus and scripts, sets
				// blnPrintView, turns paging off and writes the ViewState keys read by
				// getAllDataIntegrityData, the detail binding and setupQueryString. The indexes go
				// in as ints and the date as a DateTime, the same types
				// btnApplySortingFiltering_Click stores. A null or empty groupby is later
				// defaulted to "event" by getAllDataIntegrityData.
				phFilterSortingMenu.Visible = false;
				phServerMenu.Visible = false;
				phScripts.Visible = false;
				this.blnPrintView = true;
				RadDataIntegrityResultsGrid.AllowCustomPaging = false;
				RadDataIntegrityResultsGrid.AllowPaging = false;
				this.ViewState["filterchosen"] = filterChosen;
				this.ViewState["filterdaterange"] = filterDateRange;
				this.ViewState["filterdate"] = filterDate;
				this.ViewState["filterevent"] = filterevent;
				this.ViewState["filterdatabase"] = filterdatabase;
				this.ViewState["filterdatabaseuser"] = filterdatabaseuser;
				this.ViewState["filteraction"] = filteraction;
				this.ViewState["filteroriginatingfrom"] = filteroriginatingfrom;
				this.ViewState["sortingchosen"] = sortingChosen;
				this.ViewState["sortingorder"] = sortingOrder;
				this.ViewState["server"] = server;
				this.ViewState["groupby"] = groupby;
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Warning: An exception was found in setForPrintingView() [ASCX]: " + ex.Message, _cat);
			}
		}
		#endregion


		#region DATA GRID STRING FORMATTING METHODS

		/// <summary>
		/// Return the formatted versions of the eventType or the date which is to be displayed in the 
		/// master table
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		public string GetEventDateValue(object s)
		{
			try
			{
				// Master row text. Under event grouping it is the localized name after an icon
				// whose path is the raw name plus "16.gif", so event Foo uses img/Foo16.gif. Under
				// date grouping it is the date formatted by CultureHelper. A null localization
				// gives an empty cell.
				if (this.ViewState["groupby"].ToString() == "event")
				{
					string event1 = GetLocalizedEventType(s.ToString());
					if (event1 == null)
						return "";
					else
					{
						event1 = String.Format("<img title=\"{0}\" src=\"img/{1}16.gif\">&nbsp;&nbsp;{0}", event1, s.ToString());
						return event1;
					}
				}
				else
				{
					DateTime date1 = (DateTime)s;
					return CultureHelper.GetDateString(this.Context, date1, false);
				}
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Warning: An exception occured while GetEventDateValue() [ASCX]: " + ex.Message, _cat);
				return string.Empty;
			}
		}

		/// <summary>
		/// Get the event or date from the version which is not seen
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		public string GetEventDateValueSplit(object s)
		{
			try
			{
				// Hidden master value read back by the detail binding and by ItemDataBound: either
				// the raw enum name or the date as six ';'-separated integers without zero
				// padding, so 9:05 gives hour "9" and minute "5".
				if (this.ViewState["groupby"].ToString() == "event")
				{
					String item = s.ToString();
					if (item == null)
						return "";
					else
					{
						return item;
					}
				}
				else
				{
					DateTime date1 = (DateTime)s;
					return String.Format("{0};{1};{2};{3};{4};{5}", date1.Year.ToString(),
								date1.Month.ToString(),
								date1.Day.ToString(),
								date1.Hour.ToString(),
								date1.Minute.ToString(),
								date1.Second.ToString());
				}
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Warning: An exception occured while GetEventDateValueSplit() [ASCX]: " + ex.Message, _cat);
				return string.Empty;
			}
		}
		
		
		/// <summary>
		/// Middle-level counterpart of GetEventDateValue with the roles swapped: under event
		/// grouping the middle rows are dates, and under date grouping they are event names.
		/// withLink true gives the display form; false gives the date as six ';'-separated
		/// integers, or the localized event name without the icon.
		/// </summary>
		public string GetEvent_DateValue(object s, bool withLink)
		{
			try
			{
				// A null data item gives an empty string before groupby is read.
				if (s == null)
					return "";
				if (this.ViewState["groupby"].ToString() == "event")
				{
					DateTime date1 = (DateTime)s;
					if (withLink)
						return CultureHelper.GetDateString(this.Context, date1, false);
					else
						return String.Format("{0};{1};{2};{3};{4};{5}", date1.Year.ToString(), date1.Month.ToString(), date1.Day.ToString(), date1.Hour.ToString(), date1.Minute.ToString(), date1.Second.ToString());
				}
				else
				{
					string event1 = GetLocalizedEventType(s.ToString());
					if (withLink)
						event1 = String.Format("<img border=0 title=\"{0}\" src=\"img/{1}16.gif\">&nbsp;&nbsp;{0}", event1, s.ToString());
					return event1;
				}
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Warning: An exception occured while GetEvent_DateValue() [ASCX]: " + ex.Message, _cat);
				return string.Empty;
			}
		}


		/// <summary>
		/// Returns the time of the trace record as a string.
		/// </summary>
		/// <param name="s">TraceData</param>
		/// <returns>String representing the time.</returns>
		public String GetTraceTime(Object s)
		{
			try
			{
				TraceData td = s as TraceData;
				if (td == null)
					return "";
				// Uses "T", the long time pattern of the current culture, so only the time of the
				// record is shown.
				return td.Date.ToString("T");
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Warning: An exception occured while GetTraceTime() [ASCX]: " + ex.Message, _cat);
				return string.Empty;
			}
		}

		/// <summary>
		/// Returns the database name when the data integrity control is clicked on
		/// </summary>
		/// <param name="s">TraceData</param>
		/// <returns>String Representing database name</returns>
		public String GetTraceDatabase(Object s)
		{
			try
			{
				TraceData td = s as TraceData;
				if (td == null)
					return "";
				// Values from trace data are HTML-encoded because they are bound into page markup.
				return HttpUtility.HtmlEncode(ResourceHelper.Common.SetNAifNullOrEmpty(td.DbName));
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Warning: An exception occured while GetTraceDatabase() [ASCX]: " + ex.Message, _cat);
				return string.Empty;
			}
		}

		/// <summary>
		/// Returns the database user when the data integrity control is clicked on
		/// </summary>
		/// <param name="s">TraceData</param>
		/// <returns>String Representing database user</returns>
		public String GetTraceDatabaseUser(Object s)
		{
			try
			{
				TraceData td = s as TraceData;
				if (td == null)
					return "";
				// Same encoding as the database name, applied to the database user of the record.
				return HttpUtility.HtmlEncode(ResourceHelper.Common.SetNAifNullOrEmpty(td.DbUser));
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Warning: An exception occured while GetTraceDatabaseUser() [ASCX]: " + ex.Message, _cat);
				return string.Empty;
			}
		}

		/// <summary>
		/// Localized action name for a TraceData item. Other objects, or a missing localization,
		/// give an empty string. ItemDataBound also uses it to fill the popup's action parameter.
		/// </summary>
		public String GetTraceAction(Object s)
		{
			String traceAction = "";
			try
			{
				TraceData td = s as TraceData;
				if (td != null)
				{
					traceAction = GetLocalizedActionName(td.TraceAction.ToString());
					if (traceAction == null)
						traceAction = "";
				}
				return traceAction;
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Warning: An exception occured while GetTraceAction() [ASCX]: " + ex.Message, _cat);
				return traceAction;
			}
		}

		/// <summary>
		/// Returns the host name when the data integrity control is clicked on
		/// </summary>
		/// <param name="s">TraceData</param>
		/// <returns>String Representing host name</returns>
		public String GetTraceOriginatingFrom(Object s)
		{
			try
			{
				TraceData td = s as TraceData;
				if (td == null)
					return "";
				// Host names are HTML-encoded for the same reason as the database fields.
				return HttpUtility.HtmlEncode(ResourceHelper.Common.SetNAifNullOrEmpty(td.HostName));
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Warning: An exception occured while GetTraceOriginatingFrom() [ASCX]: " + ex.Message, _cat);
				return string.Empty;
			}
		}

		/// <summary>
		/// Returns the trace id of the trace record
		/// </summary>
		/// <param name="s">TraceData</param>
		/// <returns></returns>
		public String GetTraceId(Object s)
		{
			try
			{
				TraceData td = s as TraceData;
				if (td == null)
					return "";
				return td.TraceId.ToString();
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Warning: An exception occured while GetTraceId() [ASCX]: " + ex.Message, _cat);
				return string.Empty;
			}
		}

		/// <summary>
		/// Returns the sequence number of the trace record
		/// </summary>
		/// <param name="s">TraceData</param>
		/// <returns></returns>
		public String GetSeqNo(Object s)
		{
			try
			{
				TraceData td = s as TraceData;
				if (td == null)
					return "";
				return td.SeqNo.ToString();
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Warning: An exception occured while GetTraceId() [ASCX]: " + ex.Message, _cat);
				return string.Empty;
			}
		}

		#endregion

		#region COMBO BOX METHODS

		/// <summary>
		/// Load the up combo boxes with the comboOrder and comboSortBy information
		/// </summary>
		private void LoadComboSortInformation()
		{
			#region Load up the orderBy comboBox information using localised ResourceManager-> resources/en-GB/auditing_global.resx
			try
			{
				// The initial choice is date, latest first, which matches the SortColumn.DateDesc
				// default used when no sort is stored.
				ResourceHelper.ComboAssignLocalisedStrings(comboSortBy, orderItemsList);
				ResourceHelper.ComboAssignLocalisedStrings(comboOrder, oldLateOrderItemList);
			}
			catch (Exception ex)
			{
				DisplayException(ex, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingSortingComboBoxes"), "An error while LoadComboSortInformation() while loading the sorting data", true);
			}
			#endregion
		}

		/// <summary>
		/// Load up the combo boxes with the ComboFilterlist, ComboFilterDatelist, comboFilterEvent, 
		/// comboFilterDatabase, comboFilterDatabaseUser, comboFilterAction, comboFilterOriginatingFrom information
		/// </summary>
		/// <param name="updateDueToServerChange">Only reload the server dependent combo boxes</param>
		private void LoadComboFilterInformation(bool updateDueToServerChange)
		{
			#region load comboFilter comboFilterDateTime comboFilterEvent comboFilterDatabase comboFilterDatabaseUser comboFilterAction comboFilterOriginatFrom
			try
			{
				// On first load the server list is filled first, because the database, user and
				// host lists depend on the selected server. A server change keeps the server list
				// and the filter-type and date-condition combos.
				if (!updateDueToServerChange)
					fillServerList();
				string server = null;
				// With no servers the menus are disabled and server stays null for getAllFilters.
				if (comboServer.Items.Count == 0)
				{
					disableMenus();
				}
				else
				{
					if (comboServer.SelectedItem != null)
					{
						server = comboServer.SelectedItem.Text.Equals("(localhost)", StringComparison.InvariantCultureIgnoreCase) ? String.Empty : comboServer.SelectedItem.Text;
					}
					else
					{
						server = String.Empty;
					}
				}

				if (!updateDueToServerChange)
				{
					ResourceHelper.ComboAssignLocalisedStrings(comboFilterList, filterItemList);
					ResourceHelper.ComboAssignLocalisedStrings(comboFilterDateList, filterDateItemList);
				}
				// The event combo is rebuilt on every call, with localized names as text and raw
				// enum names as values, then sorted by text.
				fillComboBox(getListOFEventsNameDictionary(), comboFilterEvent, allEvents);
				comboFilterEvent.Sort = RadComboBoxSort.Ascending;

				List<string> databaseDetails;
				List<string> userDetails;
				List<string> hostDetails;

				// If retrieval fails, getAllFilters returns null lists. fillComboBox then stops on
				// the null list and leaves only the "all" item in that combo.
				getAllFilters(server, out databaseDetails, out userDetails, out hostDetails);

				fillComboBox(databaseDetails, comboFilterDatabase, allDatabases);
				fillComboBox(userDetails, comboFilterDatabaseUser, allUsers);
				fillComboBox(hostDetails, comboFilterOriginatingFrom, allHosts);

				// Enumeration section - Action
				if (!updateDueToServerChange)
				{
					// Actions are added only on first load and never cleared, because they do not
					// depend on the server. The list is a fixed set of names, and each one has to
					// parse as a TraceAction name when the filter is applied.
					comboFilterAction.Items.Add(new RadComboBoxItem(allActions, Enum.GetName(typeof(TraceAction), TraceAction.None)));
					string[] actions = { "ServiceState", "Dbcc", "Schema", "DirectAccess", "BackupRestore", "TraceChange", 
					"UpgradeSchema", "UpdateSchema", "CreateArchiveUser", "CreateBrowseUser"};
					foreach(String action in actions)
					{
					RadComboBoxItem rcb_item = new RadComboBoxItem();
					rcb_item.Value = action;
					rcb_item.Text = GetLocalizedActionName(action);
					rcb_item.Selected = false;
					comboFilterAction.Items.Add(rcb_item);
					rcb_item = null;
					}
					comboFilterAction.Sort = RadComboBoxSort.Ascending;
				}
			}
			catch (Exception ex)
			{
				DisplayException(ex, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingFilteringComboBoxes"), "An error while LoadComboFilterInformation() while loading the filtering data", true);
			}
			#endregion
		}

		/// <summary>
		/// Fills up the comboboox with the items specified via the key value pairing in the dictionary and
		/// puts first item as the defaultValue given
		/// </summary>
		/// <param name="listValues"></param>
		/// <param name="combobox"></param>
		/// <param name="defaultValue"></param>
		/// <returns></returns>
		private void fillComboBox(Dictionary<string, string> listValues, RadComboBox combobox, string defaultValue)
		{
			try
			{
				// Clears the combo and puts defaultValue first with an empty value, meaning no
				// filter. Each pair then adds its key as the value and its dictionary value as the
				// text, and the first item is selected. A null dictionary leaves just the default
				// item.
				combobox.Items.Clear();
				RadComboBoxItem comboItem = new RadComboBoxItem();
				comboItem.Text = defaultValue;
				comboItem.Value = "";
				combobox.Items.Add(comboItem);
				if (listValues != null)
				{
					foreach (KeyValuePair<string, string> pair in listValues)
					{
						comboItem = new RadComboBoxItem();
						comboItem.Text = pair.Value;
						comboItem.Value = pair.Key;
						combobox.Items.Add(comboItem);
					}
				}
				combobox.SelectedIndex = 0;
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Warning: An exception occured while fillComboBox(1) for \"" + defaultValue + "\" [ASCX]: " + ex.Message, _cat);
			}
		}

		/// <summary>
		/// Fills up the comboboox with the items specified in the list and
		/// puts first item as the defaultValue given
		/// </summary>
		/// <param name="listValues"></param>
		/// <param name="combobox"></param>
		/// <param name="defaultValue"></param>
		/// <returns></returns>
		private void fillComboBox(List<string> listValues, RadComboBox combobox, string defaultValue)
		{
			try
			{
				// List version: each item uses the same string as text and value, so the selected
				// value is the raw name passed to the retrieval calls.
				combobox.Items.Clear();
				RadComboBoxItem comboItem = new RadComboBoxItem();
				comboItem.Text = defaultValue;
				comboItem.Value = "";
				combobox.Items.Add(comboItem);
				foreach (string item in listValues)
				{
					comboItem = new RadComboBoxItem();
					comboItem.Text = item;
					comboItem.Value = item;
					combobox.Items.Add(comboItem);
				}
				combobox.SelectedIndex = 0;
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Warning: An exception occured while fillComboBox(2) for \"" + defaultValue + "\" [ASCX]: " + ex.Message, _cat);
			}
		}
		#endregion

		#region COMBO - ACCESS STORE.Audit FOR STUFF
		/// <summary>
		/// Gets all filter types for the data integrity user control
		/// </summary>
		/// <param name="databaseDetails">List of DI Databases</param>
		/// <param name="userDetails">List of DI Users</param>
		/// <param name="hostDetails">List of DI Origionating From</param>
		private void getAllFilters(String server,
			out List<String> databaseDetails, out List<String> userDetails,
			out List<String> hostDetails)
		{
			try
			{
				using (var adaCallContext = AdaCallContext.Enter(true))
				{
					AuditDataRetrieval adr = AuditDataRetrieval.CreateInstance();

					#region GetAllFilters from DataAccess
					// Fills all three lists from a single retrieval call for the given server.
					adr.GetDIFilters(server, out databaseDetails, out userDetails, out hostDetails);
					#endregion
				}
			}
			catch (Exception ex)
			{
				// Out parameters have to be assigned on every path, so a failure returns three
				// null lists.
				databaseDetails = null;
				userDetails = null;
				hostDetails = null;
				System.Diagnostics.Trace.WriteLine("Warning: An exception occured while getAllFilters() [ASCX]: " + ex.Message, _cat);
			}
		}

		/// <summary>
		/// Retrieve the eventType Names so that it can be queried back in the database
		/// </summary>
		/// <returns></returns>
		// The "None" event type (enum value 0) is left out
		private string[] getListOFEventsName()
		{
			try
			{
				// Sized for all enum names minus the skipped "None". Names come in the order
				// Enum.GetNames returns them (by underlying value), so names None, A, B give {A,
				// B}.
				string[] retrieve = new string[Enum.GetNames(typeof(TraceEventType)).Length - 1];
				Int32 count = 0;

				foreach (string dbDetails in Enum.GetNames(typeof(TraceEventType)))
				{
					if (dbDetails.ToString().Trim().ToLower() != "none")
					{
						retrieve[count] = dbDetails.ToString();
						count++;
					}
				}
				return retrieve;
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Warning: An exception occured while getListOFEventsName() [ASCX]: " + ex.Message, _cat);
				return new string[0];
			}
		}

		/// <summary>
		/// Retrieve a dictionary of localised names to eventType Names so that it can be queried back in the database
		/// </summary>
		/// <returns></returns>
		// The "None" event type (enum value 0) is left out
		private Dictionary<string, string> getListOFEventsNameDictionary()
		{
			try
			{
				Dictionary<string, string> retrieve =
					new Dictionary<string, string>(Enum.GetNames(typeof(TraceEventType)).Length - 1);
				Int32 count = 0;

				foreach (string dbDetails in Enum.GetNames(typeof(TraceEventType)))
				{
					if (dbDetails.ToString().Trim().ToLower() != "none")
					{
						// The raw enum name is the key, used as the combo value, and the localized
						// text is the dictionary value, used as the combo text.
						retrieve[dbDetails.ToString()] = GetLocalizedEventType(dbDetails.ToString());
						count++;
					}
				}
				return retrieve;
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Warning: An exception occured while getListOFEventsNameDictionary() [ASCX]: " + ex.Message, _cat);
				return null;
			}
		}

		/// <summary>
		/// Populate the server information combobox
		/// </summary>
		private void fillServerList()
		{
			try
			{
				// Builds the server list from the audit configuration. If no primary audit
				// database is set, the combo is disabled and a prompt entry with a null Guid is
				// added first.
				CSHelper csHelper = new CSHelper(this.Context);
				AuditHelper auditHelper = new AuditHelper(csHelper.Auditing);
				List<ServerDetails> list = new List<ServerDetails>();
				using (var adaCallContext = AdaCallContext.Enter(false))
				{
					// The combo is enabled only when auditing itself is enabled. A missing primary
					// database disables it regardless.
					comboServer.Enabled = Convert.ToBoolean(auditHelper.Audit.Enabled);
					if (auditHelper.Audit.PrimaryAuditDatabase == null || String.IsNullOrEmpty(auditHelper.Audit.PrimaryAuditDatabase.DbGuid))
					{
						comboServer.Enabled = false;
						string prompt = StringsProvider1.GetString("/audit_dataintegrity_searchresults_ascx..SpecifyPrimaryServer");
						// ServerName is set explicitly on the prompt entry because the combo shows
						// the ServerName field as its text.
						list.Add(new ServerDetails(prompt, null, null, false, null) { ServerName = prompt });
					}

					foreach (ServerDetails server in auditHelper.GetServers(csHelper.Store))
					{
						// Servers without a Guid are skipped, since the Guid is the combo value
						// used to select the primary database.
						if (!String.IsNullOrEmpty(server.Guid))
							list.Add(server);

					}
					// An empty list disables the menus. When the prompt entry was added, the list
					// is never empty.
					if (list.Count == 0)
					{
						disableMenus();
					}
					comboServer.DataSource = list;
					comboServer.DataTextField = "ServerName";
					comboServer.DataValueField = "Guid";
					comboServer.DataBind();
					// The primary database is preselected by Guid, so servers are matched by Guid
					// and not by name.
					if (auditHelper.Audit.PrimaryAuditDatabase != null && !String.IsNullOrEmpty(auditHelper.Audit.PrimaryAuditDatabase.DbGuid))
						comboServer.SelectedValue = auditHelper.Audit.PrimaryAuditDatabase.DbGuid;
				}
			}
			catch (Exception ex)
			{
				DisplayException(ex, StringsProvider1.GetString("/common_auditing..ErrorCouldNotLoadServerInfo"), "An error occured while loading server information in fillServerList()", true);
			}
		}
		#endregion

		#region EXCEPTION METHODS
		protected void DisplayException(Exception se)
		{
			try
			{
				// Raises the Exception event with the given exception. With no subscribers the
				// error is dropped silently.
				if (v != null)
				{
					v(this, se);
				}
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Error: An error occured in DisplayException() [ASCX]: " + ex.Message, _cat);
				// A handler that throws is turned into a generic exception for the caller, after
				// its message is traced.
				throw new Exception("An error occured in DisplayException()");
			}
		}

		protected void DisplayException(Exception se, string strMessageToBeDisplayed, string strTitle, bool disableMenu)
		{
			try
			{
				// The technical title and the original message go only to the trace. Subscribers
				// receive a new exception holding just the localized message.
				System.Diagnostics.Trace.WriteLine("Error: " + strTitle + " [ASCX]: " + se.Message, _cat);
				DisplayException(new Exception(strMessageToBeDisplayed));
				// Menus are disabled on request, but never in print view, where they are already
				// hidden.
				if (disableMenu && !blnPrintView)
					disableMenus();
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Error: an error occured while displaying error message [ASCX]: " + ex.Message, _cat);
			}
		}
		#endregion

    }
}
