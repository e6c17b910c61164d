/*
 * Shows the messages of one mailbox folder as a paged grid, with combos for sort field, sort order
 * and source database. On first load Page_Load takes the mailbox id and a pipe-separated chain of
 * folder codes from the text after "mailbox.aspx?path=" in the raw URL and keeps both in
 * ViewState. Every data path (DataBind, DataBind2, DataBindCurrent, the combo handlers, the pager
 * events and the go-to-page box) ends in PerformSearch. PerformSearch resolves the folder id from
 * the mailbox XML, maps the sort settings to a SortColumn, fetches one page of messages and binds
 * it. Sort field and order are read from ViewState keys that the setters and handlers keep in step
 * with the combos, while the chosen database is kept in Session. Errors in handlers are traced and
 * reported through the Exception event, and the public Get* methods format single grid cells.
 */
#define TRACE

using System;
using System.IO;
using System.Text;
using System.Data;
using System.Configuration;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using System.Xml;
using System.Xml.Xsl;

using BradaTro;
using Telerik.WebControls;
using LANDETRO.Common;
using System.Diagnostics;
using static ResourceHelper;
using BradaTro.CS;
using BradaTro.Web.Code;
using Store.Audit;
using BradaTro.Ada.Security;
using BradaTro.Ada.Elements;
using Store.Core;
using Store.Dal;

using Search.Query;
using Search.Common;
using MailHelper = BradaTro.Web.Code.MailHelper;
using SortColumn = Store.Dal.SortColumn;

namespace BradaTro.Web.UserControls
{
	/// <summary>
	/// User control for displaying the results
	/// </summary>
	public class mailbox_folder_results : System.Web.UI.UserControl
	{

		/// <summary>
		/// Trace category passed to every Trace.WriteLine in this control, so its output can be
		/// filtered as one group; the TRACE define above keeps those calls compiled in.
		/// </summary>
		private const string _cat = "mailboxfolderresults";
		protected Label txtDatabaseLabel;
		protected Label txtSortLabel;
		protected RadComboBox comboSortBy;
		protected RadComboBox comboOrder;
		protected RadComboBox comboDB;
		/// <summary>
		/// Bound only by PerformSearch and ShowEmptyDB. It uses custom paging: DataSource holds
		/// just the current page, and VirtualItemCount gives the pager the total hit count.
		/// </summary>
		protected RadGrid RadSearchGrid;
		protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;
		private string requestStartFunction;
		private string requestEndFunction;
		/// <summary>
		/// These backing fields cache ViewState values for the current request only; the matching
		/// properties fill them lazily from ViewState after a postback.
		/// </summary>
		private SearchOptions searchParams;
		private List<string> owners;
		private CSHelper _settings = null;
		private SearchOptions_ex searchExOptions;
		/// <summary>
		/// Compiled XSLT for recipient lists, filled on first use by FormatXmlAddresses from the
		/// application Cache, or loaded from disk if the cache has none.
		/// </summary>
		private XslCompiledTransform recepientTrans;
		private string auditingInfo;
		/// <summary>
		/// A value of -1 means the page size is not resolved yet; the HitsPerPage getter replaces
		/// it on the first read in each request.
		/// </summary>
		private int hitsPerPage = -1;

		private BradaTro.CS.CSDatabases StoreSettings {
			get { return _settings.Store;}
		}

		/// <summary>
		/// Page size used both for the grid and for the DAL paging window. It is not stored in
		/// ViewState, so each request resolves it again from the profile unless a caller sets it
		/// first.
		/// </summary>
		public int HitsPerPage
		{
			get
			{
				if (hitsPerPage < 0)
				{
					try
					{
						// Reading the profile property "ResultsPP" can fail or yield another type;
						// the empty catch swallows this so the default below applies.
						if (Context.Profile.GetPropertyValue("ResultsPP") != null)
						{
							//cannot be changed from now on, a new search will override the value
							hitsPerPage = (int)Context.Profile.GetPropertyValue("ResultsPP");
						}
					}
					catch { }

					// Only a negative result triggers the default of 25; a stored profile value of
					// 0 is kept as it is.
					if (hitsPerPage < 0)
						hitsPerPage = 25;

				}
				return hitsPerPage;
			}
			set
			{
				hitsPerPage = value;
			}
		}

		/// <summary>
		/// Search paramaters, stored for potential restoring
		/// </summary>
		public SearchOptions SearchParams
		{
			get
			{
				// Returns null when nothing has been stored yet, for example on a first load
				// before any caller set it.
				if (searchParams == null)
				{
					searchParams = (SearchOptions)ViewState["SearchParams"];
				}
				return searchParams;
			}
			set
			{
				// Written to ViewState first so the value survives postbacks, and cached in the
				// field so later reads in this request skip the cast.
				ViewState["SearchParams"] = value;
				searchParams = value;
			}
		}

		/// <summary>
		/// Search limit owners, backed by the viewstate
		/// </summary>
		public List<string> Owners
		{
			get
			{
				if (owners == null)
				{
					// The getter never returns an empty list, because the setter below stores
					// empty lists as null; callers need only test for null.
					owners = (List<string>)ViewState["Owners"];
				}
				return owners;
			}
			set
			{
				//special handling for empty-space lists, treated as null
				if (value != null && value.Count == 0)
				{
					// An empty list is stored as null, both in ViewState and in the field, so "no
					// owners" has a single representation.
					ViewState["Owners"] = null;
					owners = null;
					return;
				}

				ViewState["Owners"] = value;
				owners = value;
			}
		}

		public SearchOptions_ex SearchExOptions
		{
			get
			{
				if (searchExOptions == null)
				{
					// Same lazy ViewState pattern as SearchParams; returns null until it has been
					// set.
					searchExOptions = (SearchOptions_ex)ViewState["SearchExOptions"];
				}
				return searchExOptions;
			}
			set
			{
				ViewState["SearchExOptions"] = value;
				searchExOptions = value;
			}
		}
	
		// if the result has to be sorted (relevance doesnt sort, but just returns the result) 
		// that's another reason why this setter sets the value to relevance even if another value is set)
		public bool Sort
		{
			// True for every sort field except "Relevance"; the fields added in OnInit are all
			// non-relevance keys.
			get { return comboSortBy.SelectedValue != "Relevance"; }
			set
			{
				// Only Sort = false changes anything; Sort = true leaves the current field
				// selected.
				if (!value)
				{
					comboSortBy.SelectedValue = "Relevance";
					// The ViewState copy is updated together with the combo, so
					// comboSortBy_SelectedIndexChanged sees no difference later and does not start
					// another search.
					ViewState["comboSortBy"] = comboSortBy.SelectedValue;
				}
			}
		}

		// the field by which it is sorted by
		public string SortField
		{
			get { return comboSortBy.SelectedValue; }
			set
			{
				// A null or empty value leaves the selection untouched, but UpdateCombobox still
				// runs, which rebuilds the order combo and resets it to its first entry.
				if (!String.IsNullOrEmpty(value))
				{
					comboSortBy.SelectedValue = value;
					ViewState["comboSortBy"] = comboSortBy.SelectedValue;
				}
				UpdateCombobox();
			}
		}

		// If sorting by ASC or DESC, only if sort exec
		public bool SortAscending
		{
			get {
				return comboOrder.SelectedValue == "ASC";
			}
			set
			{
				// Stores only "ASC" or "DESC"; PerformSearch reads the direction from
				// ViewState["comboOrder"], not from the combo itself.
				if (value) comboOrder.SelectedValue = "ASC";
				else comboOrder.SelectedValue = "DESC";
				ViewState["comboOrder"] = comboOrder.SelectedValue;
			}
		}

		/// <summary>
		/// Client side script to be used on request start
		/// </summary>
		public string RequestStartFunction
		{
			get
			{
				// Applied to the grid's client OnRequestStart in Page_Load, and only when it is
				// non-null, so hosts must set it before that event runs.
				return requestStartFunction;
			}
			set
			{
                        requestStartFunction = value;
			}
		}

		/// <summary>
		/// Client side script to be used on request end
		/// </summary>
		public string RequestEndFunction
		{
			get
			{
				// Applied to the grid's client OnRequestEnd in Page_Load under the same rule as
				// RequestStartFunction.
				return requestEndFunction;
			}
			set
			{
                        requestEndFunction = value;
			}
		}
		
		public string AuditingInfo
		{
			get
			{
				//get parameter string
				if (ViewState["AuditingInfo"] != null)
				{
					// Whenever ViewState holds a value, it overrides the cached field on every
					// read.
					auditingInfo = ViewState["AuditingInfo"].ToString();
				}
				return auditingInfo;
			}
			set
			{
				ViewState["AuditingInfo"] = value;
                  auditingInfo = value;
			}
		}

		/// <summary>
		/// Signature of the Exception event, which DisplayException raises with the control as
		/// sender.
		/// </summary>
		public delegate void ExceptionHandler(object sender, System.Exception se);
		/// <summary>
		/// Handlers in this control report errors only through this event; if it has no subscriber,
		/// an error is traced and then goes no further.
		/// </summary>
		public event ExceptionHandler Exception;

		protected delegate SearchEmailResults SearchDelegate(SearchOptions so, SearchOptions_ex sox, List<string> ownerids);

		/// <summary>
		/// Setup resources and binding sources
		/// </summary>
		/// <param name="e"></param>
		protected override void OnInit(EventArgs e)
		{
			// The strings provider is initialised before base.OnInit and before any GetString
			// call, because the pager text and all the sort labels below come from it.
			try
			{
				((System.ComponentModel.ISupportInitialize)StringsProvider1).BeginInit();
				((System.ComponentModel.ISupportInitialize)StringsProvider1).EndInit();
				base.OnInit(e);

                  // init _settings
                  _settings = new CSHelper(this.Context);

				//Strings manager initialization (localized resources & custom strings)
				RadSearchGrid.MasterTableView.PagerStyle.PagerTextFormat = StringsProvider1.GetString(RadSearchGrid, "PagerFormat");

				// The drop-down offsets of both combos are set here and never changed later in
				// this control.
				comboOrder.OffsetX = 2;
				comboOrder.OffsetY = 2;
				comboSortBy.OffsetX = 2;
				comboSortBy.OffsetY = 2;

				// The sort list is rebuilt on every init. Its value keys (sentdate, subject,
				// xmlsender, xmlto, msgsize) must match the switches in UpdateCombobox and
				// PerformSearch, and index 0 (sentdate) is the default that DataBind2 selects.
				comboSortBy.Items.Clear();
				comboSortBy.Items.Add(new RadComboBoxItem(StringsProvider1.GetString(comboSortBy, "SentDate"), "sentdate"));
				comboSortBy.Items.Add(new RadComboBoxItem(StringsProvider1.GetString(comboSortBy, "Subject"), "subject"));
				comboSortBy.Items.Add(new RadComboBoxItem(StringsProvider1.GetString(comboSortBy, "Sender"), "xmlsender"));
				comboSortBy.Items.Add(new RadComboBoxItem(StringsProvider1.GetString(comboSortBy, "Recipient"), "xmlto"));
				comboSortBy.Items.Add(new RadComboBoxItem(StringsProvider1.GetString(comboSortBy, "Size"), "msgsize"));
			}
			catch (Exception oEx)
			{
				// Init errors do not propagate: a DAL exception shows its localized message, and
				// any other exception shows the localized DataLoadFailure text.
				if (oEx is global::Store.Exceptions.DalException)
				{
					System.Diagnostics.Trace.WriteLine("Error(DAL): RadSearchGrid_ItemCreated() while pager data item for grid, Details: " + oEx.Message, _cat);
					DisplayException(new Exception(((global::Store.Exceptions.DalException)oEx).GetLocalizedMessage()));
				}
				else
				{
					System.Diagnostics.Trace.WriteLine("Error: RadSearchGrid_ItemCreated() while pager data item for grid, Details: " + oEx.Message, _cat);
					DisplayException(new Exception(StringsProvider1.GetString("/mailbox_folder_results_ascx..DataLoadFailure")));
				}
			}

		}
		/// <summary>
		/// Page load handler, primarily for setting up visuals and scripts
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void Page_Load(object sender, EventArgs e)
		{
			String pStr = "";
			String pStr2 = "";
			String[] pArr = null;
			try
			{
				try
				{
					// The client hooks are copied only when a host has set them, so the grid's own
					// client events are kept otherwise.
					if (requestStartFunction != null)
						RadSearchGrid.ClientSettings.ClientEvents.OnRequestStart = requestStartFunction;
					if (requestEndFunction != null)
						RadSearchGrid.ClientSettings.ClientEvents.OnRequestEnd = requestEndFunction;
				}
				catch (Exception oEx) 
				{
					System.Diagnostics.Trace.WriteLine("Error on while setting request scripts for grid, Details: " + oEx.Message, _cat);
					throw new Exception("Error while setting grid scripts");
				}

				// should be in the htmlpage_load event, but postbacks aren't launched there, need to find a better solution.
				if (!String.IsNullOrEmpty(Request.Form["__EVENTTARGET"]))
				{
					// __EVENTTARGET carries the UniqueID of the control that posted back, and
					// EndsWith matches it despite naming-container prefixes. The handlers are
					// called directly with null arguments. Because they update ViewState, a later
					// call from the normal event pipeline sees no change and does not search
					// again.
					if (Request.Form["__EVENTTARGET"].EndsWith(comboSortBy.ID))
					{
						comboSortBy_SelectedIndexChanged(null, null);
					}
					if (Request.Form["__EVENTTARGET"].EndsWith(comboOrder.ID))
					{
						comboOrder_SelectedIndexChanged(null, null);
					}
				}

                // Only the first load parses the URL; on postbacks the mailbox id and folder path
                // come back from ViewState.
                if (!Page.IsPostBack)
                {
                    try
                    {
                        pStr2 = "mailbox.aspx?path=";
                       //When the page is NOT a backback, ie, its first load, 
                       //we need to get the GUID of the database where the folder list will be retreived from and also the id of the folder
                        MailHelper m_class = new MailHelper(Context);

                        // The URL is decoded first so that encoded pipe characters become real '|'
                        // separators before the split.
                        pStr = Request.RawUrl;
                        pStr = System.Web.HttpUtility.UrlDecode(pStr);
                        //we make sure we get the mark to know we will be reading folders and not DBs
                        pStr = pStr.Substring(pStr.IndexOf(pStr2) + pStr2.Length);

                        //while there are more than one sub folder, get the GUID + | folder ids to pass into the viewstate
                        pArr = pStr.Split(new Char[] { '|' });
                        // Example: ".../mailbox.aspx?path=M1|F1|F2" leaves pStr as "M1|F1|F2", so
                        // pArr[0] "M1" becomes the mailbox id and the folder path becomes "F1|F2".
                        ViewState["Mailbox.GUID"] = pArr[0];

                        // With no pipe the whole remainder is the mailbox id, and a null folder
                        // path means the mailbox root; PerformSearch then skips the XPath lookup.
                        if (pStr == pArr[0].Trim())
                        {
                            ViewState["Mailbox.PathToFolder"] = null;
                        }
                        else
                        {
                            // Removes the leading id and its separator, leaving the chain of
                            // folder codes that PerformSearch turns into an XPath.
                            ViewState["Mailbox.PathToFolder"] = pStr.Replace(pArr[0] + "|", "");
                        }
                    }
                    catch (Exception oEx) 
                    {
                        System.Diagnostics.Trace.WriteLine("Error while parsing URL, Details: " + oEx.Message, _cat);
                        throw new Exception ("Error while parsing URL to get GUID and parent folders");
                    }

                }
			}
			catch (Exception oEx)
			{
				// Outer catch for the whole load: nothing escapes Page_Load, and every error is
				// shown through DisplayException with a localized message.
				if (oEx is global::Store.Exceptions.DalException)
				{
					System.Diagnostics.Trace.WriteLine("Error(DAL): on Page Load, Details: " + oEx.Message, _cat);
					DisplayException(new Exception(((global::Store.Exceptions.DalException)oEx).GetLocalizedMessage()));
				}
				else
				{
					System.Diagnostics.Trace.WriteLine("Error: on Page Load, Details: " + oEx.Message, _cat);
					DisplayException(new Exception(StringsProvider1.GetString("/mailbox_folder_results_ascx..DataLoadFailure")));
				}
			}
		}


		#region Postback Controls

		public Control[] GetPostbackControls() {
			// Returns the three combos whose changes re-run the search, for a host that needs to
			// know which controls in this control post back.
			return new Control[] { comboOrder, comboSortBy, comboDB };
		}		
		#endregion

		/* General Binding function */
		public override void DataBind()
		{
			try
			{
				// base.DataBind is not called; the grid is filled only through PerformSearch.
				// DataBind2(false) resets the sort to its default and goes back to page 0.
				DataBind2(false);
			}
			catch (Exception oEx)
			{
				// DataBind2 already shows DAL errors itself, so this catch mostly sees its non-DAL
				// exceptions and replaces their message with a generic one.
				if (oEx is global::Store.Exceptions.DalException)
				{
					System.Diagnostics.Trace.WriteLine("Error(DAL): on Databind(), Details: " + oEx.Message, _cat);
					throw oEx;
				}
				else
				{
					System.Diagnostics.Trace.WriteLine("Error: on Databind(), Details: " + oEx.Message, _cat);
					throw new Exception("An error occurred while binding data");
				}
			}

		}

		public void DataBind2(bool preserveSort)
		{
			try
			{
				// When preserveSort is false, the sort becomes sentdate (index 0), and
				// UpdateCombobox puts DESC (newest on top) first in the order combo.
				if (!preserveSort)
				{
					//default is sentdate
					comboSortBy.SelectedIndex = 0;
					// ViewState must match before PerformSearch runs, because the search reads the
					// sort field from ViewState and not from the combo.
					ViewState["comboSortBy"] = comboSortBy.SelectedValue;
					UpdateCombobox();
				}

				// Every call to DataBind2 starts from the first page, whatever sort is kept.
				RadSearchGrid.CurrentPageIndex = 0; //restart the counter
				PerformSearch(0);
			}
			catch (Exception oEx)
			{
				// DAL errors are displayed and swallowed here, while other errors are rethrown
				// with the localized DataLoadFailure message.
				if (oEx is global::Store.Exceptions.DalException)
				{
					System.Diagnostics.Trace.WriteLine("Error(DAL): on Databind2, Details: " + oEx.Message, _cat);
					DisplayException(new Exception(((global::Store.Exceptions.DalException)oEx).GetLocalizedMessage()));
				}
				else
				{
					System.Diagnostics.Trace.WriteLine("Error: on Databind2, Details: " + oEx.Message, _cat);
					throw new Exception(StringsProvider1.GetString("/mailbox_folder_results_ascx..DataLoadFailure"));
				}

			}

		}

		public void DataBindCurrent()
		{
			try
			{
				// Re-runs the query for the grid's current page and keeps the sort and database as
				// they are, for example after messages change.
				PerformSearch(RadSearchGrid.CurrentPageIndex);
			}
			catch (Exception oEx)
			{
				if (oEx is global::Store.Exceptions.DalException)
				{
					System.Diagnostics.Trace.WriteLine("Error(DAL): on DataBindCurrent, Details: " + oEx.Message, _cat);
					throw oEx;
				}
				else
				{
					System.Diagnostics.Trace.WriteLine("Error: on DataBindCurrent, Details: " + oEx.Message, _cat);
					throw new Exception("An error occurred while binding data to current page");
				}

			}
		}

		/// <summary>
		/// Load the Databases from the configuration file
		/// </summary>
		/// <param name="mt"></param>
		/// <param name="activeDatabase"></param>
		/// <returns></returns>
		private BradaTro.CS.Database[] LoadDatabases(BradaTro.CS.MessageType mt, out BradaTro.CS.Database activeDatabase)
		{
			// Returns every configured database. The out value is the entry whose Guid matches
			// GetActiveDatabase(mt), compared case-insensitively, or null when none matches.
			BradaTro.CS.Database[] dbs = new BradaTro.CS.Database[0];
			string activeGuid = "";
			try
			{
				System.Diagnostics.Trace.WriteLine("Load databases", _cat);
				activeDatabase = null;
				dbs = this.StoreSettings.Databases;
				// A null id from GetActiveDatabase makes the Equals call below throw, and that
				// ends in the generic exception in the catch.
				activeGuid = this.StoreSettings.GetActiveDatabase(mt);
				for (int i = 0; i < dbs.Length; ++i)
				{
					// The first match wins; the loop stops as soon as the active database is
					// found.
					if (activeGuid.Equals(dbs[i].Guid, StringComparison.InvariantCultureIgnoreCase))
					{
						activeDatabase = dbs[i];
						i = dbs.Length;
						break;
					}
				}
				System.Diagnostics.Trace.WriteLine("Load DB total:" + dbs.Length, _cat);
				return dbs;
			}			
			catch(Exception oEx)
			{
				// DAL exceptions are rethrown unchanged so callers can show their localized
				// message; all others become a generic exception.
				if (oEx is global::Store.Exceptions.DalException)
				{
					System.Diagnostics.Trace.WriteLine("Error(DAL): in LoadDatabases, Details: " + oEx, _cat);
					throw oEx;
				}
				else
				{
					System.Diagnostics.Trace.WriteLine("Error in LoadDatabases, Details: " + oEx, _cat);
					throw new Exception("An error occurred while reading list of active DBS");
				}
			}
		}

		/// <summary>
		/// Binding method for the databases combo
		/// </summary>
		/// <returns>Number of elements added</returns>
        private int ConnectionsListBind()
        {
            BradaTro.CS.Database activeDb = null;
            // The message type value 0 is passed as it stands to LoadDatabases to pick the active
            // database.
            BradaTro.CS.MessageType mailType = (BradaTro.CS.MessageType)0;
            BradaTro.CS.Database[] dbs = LoadDatabases(mailType, out activeDb);
            string activeGuid = string.Empty;
            // index holds the position of the configured active database in the combo,
            // indexSessionDB the position of the session choice, and j counts the items added; -1
            // means not found.
            int index = -1;
            int indexSessionDB = -1;
            int j = 0;
            RadComboBoxItem item = null;

            try
            {
                // Get the active DB Guid
                if (null != activeDb)
                {
                    activeGuid = activeDb.Guid;
                }
                System.Diagnostics.Trace.WriteLine("ActiveDB " + activeGuid, _cat);
                comboDB.Items.Clear();

                // Load the DBs in combo
                foreach (BradaTro.CS.Database db in dbs)
                {
                    // Only visible databases are added, so index and indexSessionDB are combo
                    // positions, not array positions. Example: [A hidden, B visible, C visible and
                    // active] puts C at combo index 1.
                    if (db.Visible)
                    {
                        item = new RadComboBoxItem();
                        item.Text = db.DatabaseName;
                        item.Value = db.Guid;
                        if (db.Guid.Equals(activeGuid, StringComparison.InvariantCultureIgnoreCase))
                        {
                            index = j;
                        }
                        // Session["ActiveMailboxDBGUID"] is written by
                        // comboDB_SelectedIndexChanged, so a choice made earlier in the session is
                        // restored here.
                        if ((null != Session["ActiveMailboxDBGUID"])
                            && db.Guid.Equals(Session["ActiveMailboxDBGUID"].ToString().Trim(), StringComparison.InvariantCultureIgnoreCase))
                        {
                            indexSessionDB = j;
                        }
                        comboDB.Items.Add(item);

                        // Mark off
                        ++j;
                    }
                }

                // Empty db list treatment
                if (0 == j)
                {
                    // The placeholder item has an empty value, which PerformSearch treats as "show
                    // an empty result".
                    item = new RadComboBoxItem();
                    item.Text = StringsProvider1.GetString(comboDB, "NoValidDb");
                    item.Value = "";
                    comboDB.Items.Add(item);

                    // Return empty list
                    return 0;
                }

                // Set the active DB item according to active database in config
                if (index != -1 && index < comboDB.Items.Count)
                {
                    // Order of precedence: the session choice, then the configured active
                    // database, then the first visible item.
                    comboDB.SelectedIndex = index;
                }
                else
                {
                    comboDB.SelectedIndex = 0;
                }

                // If it is a Hyperlink query, set the combobox to where the hit was found
                if (indexSessionDB != -1)
                {
                    comboDB.SelectedIndex = indexSessionDB;
                }

                // Return the number of DBs in the list
                return j;

            }
            catch (Exception oEx)
            {
                if (oEx is global::Store.Exceptions.DalException)
                {
                    System.Diagnostics.Trace.WriteLine("Error(DAL): in ConnectionsListBind, Details: " + oEx.Message, _cat);
                    throw oEx;
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine("Error: in ConnectionsListBind, Details: " + oEx.Message, _cat);
                    throw new Exception("An error occurred while loading the list of databases in the approriate combobox");
                }
            }
        }

		/// <summary>
		/// Update the order combo with localized values
		/// </summary>
		private void UpdateCombobox()
		{
			try
			{
				// The order list depends on the sort field, and its first entry is the default:
				// newest first for dates, A first for text fields, smallest first for size.
				comboOrder.Items.Clear();
	
				switch (comboSortBy.SelectedValue)
				{
					case "sentdate":
						comboOrder.Items.Add(new RadComboBoxItem(StringsProvider1.GetString(comboOrder, "NewestOnTop"), "DESC"));
						comboOrder.Items.Add(new RadComboBoxItem(StringsProvider1.GetString(comboOrder, "OldestOnTop"), "ASC"));
						break;
					case "subject":
					case "xmlsender":
					case "xmlto":
						comboOrder.Items.Add(new RadComboBoxItem(StringsProvider1.GetString(comboOrder, "AOnTop"), "ASC"));
						comboOrder.Items.Add(new RadComboBoxItem(StringsProvider1.GetString(comboOrder, "ZOnTop"), "DESC"));
						break;
					case "msgsize":
						comboOrder.Items.Add(new RadComboBoxItem(StringsProvider1.GetString(comboOrder, "SmallestOnTop"), "ASC"));
						comboOrder.Items.Add(new RadComboBoxItem(StringsProvider1.GetString(comboOrder, "LargestOnTop"), "DESC"));
						break;
					// Any other value, such as "Relevance", gets a single descending "most
					// relevant" entry.
					default:
						comboOrder.Items.Add(new RadComboBoxItem(StringsProvider1.GetString(comboOrder, "MostRelevantOnTop"), "DESC"));
						break;
				}
				// Selecting index 0 and saving it to ViewState means the order handler will not
				// see this reset as a user change.
				comboOrder.SelectedIndex = 0;
				ViewState["comboOrder"] = comboOrder.SelectedValue;
			}
			catch (Exception oEx)
			{
				if (oEx is global::Store.Exceptions.DalException)
				{
					System.Diagnostics.Trace.WriteLine("Error(DAL): in LoadDatabases, Details: " + oEx.Message, _cat);
					throw oEx;
				}
				else
				{
					System.Diagnostics.Trace.WriteLine("Error in LoadDatabases, Details: " + oEx.Message, _cat);
					throw new Exception("An error occurred while reading list of active DBS");
				}
			}
		}

		/// <summary>
		/// When the 'Sort By' combo changed, redo search after having selected the right options in 'Order' combo
		/// </summary>
		/// <param name="o"></param>
		/// <param name="e"></param>
		protected void comboSortBy_SelectedIndexChanged(Object o, RadComboBoxSelectedIndexChangedEventArgs e)
		{
			// changed logic so that the results will be updated if the sort by has changed.
			try
			{
				// ViewState holds the last value searched with, so the search is re-run only on a
				// real change. Example: ViewState "sentdate" and selection "subject" rebuild the
				// order list (ASC first) and search page 0.
				if ((string)ViewState["comboSortBy"] != comboSortBy.SelectedValue)
				{
					ViewState["comboSortBy"] = comboSortBy.SelectedValue;
					UpdateCombobox();
					// PerformSearch reads the sort from ViewState, which is why ViewState is
					// updated above before this call.
					PerformSearch(0);
				}

				ViewState["comboSortBy"] = comboSortBy.SelectedValue;
			}
			catch (Exception oEx)
			{
				if (oEx is global::Store.Exceptions.DalException)
				{
					System.Diagnostics.Trace.WriteLine("Error(DAL): on change of SortBy combobox, Details: " + oEx.Message, _cat);
					DisplayException(new Exception(((global::Store.Exceptions.DalException)oEx).GetLocalizedMessage()));
				}
				else
				{
					System.Diagnostics.Trace.WriteLine("Error: on change of SortBy combobox, Details: " + oEx.Message, _cat);
					DisplayException(new Exception(StringsProvider1.GetString("/mailbox_folder_results_ascx..DataLoadFailure")));
				}
			}
		}

		/// <summary>
		/// When 'Order' combo changed, redo the search with the right orderby options
		/// </summary>
		/// <param name="o"></param>
		/// <param name="e"></param>
		protected void comboOrder_SelectedIndexChanged(Object o, RadComboBoxSelectedIndexChangedEventArgs e)
		{
			// changed logic so that the results will be updated if the order has changed.
			try
			{
				// Same change test as the sort handler; the order list is not rebuilt here, only
				// the search re-runs from page 0.
				if ((string)ViewState["comboOrder"] != comboOrder.SelectedValue)
				{
					ViewState["comboOrder"] = comboOrder.SelectedValue;
					PerformSearch(0);
				}
				ViewState["comboOrder"] = comboOrder.SelectedValue;
			}
			catch (Exception oEx)
			{
				if (oEx is global::Store.Exceptions.DalException)
				{
					System.Diagnostics.Trace.WriteLine("Error(DAL): on change of OrderBy combobox, Details: " + oEx.Message, _cat);
					DisplayException(new Exception(((global::Store.Exceptions.DalException)oEx).GetLocalizedMessage()));
				}
				else
				{
					System.Diagnostics.Trace.WriteLine("Error: on change of OrderBy combobox, Details: " + oEx.Message, _cat);
					DisplayException(new Exception(StringsProvider1.GetString("/mailbox_folder_results_ascx..DataLoadFailure")));
				}
			}
		}

		/// <summary>
		/// When DB combo changes, redo search within this database
		/// </summary>
		/// <param name="o"></param>
		/// <param name="e"></param>
		protected void comboDB_SelectedIndexChanged(Object o, RadComboBoxSelectedIndexChangedEventArgs e)
		{
			try
			{
				// The choice is kept in Session rather than ViewState, so ConnectionsListBind
				// restores it on later pages of the same session.
				if ( (string)Session["ActiveMailboxDBGUID"] !=comboDB.SelectedValue )
				{
					Session["ActiveMailboxDBGUID"] = comboDB.SelectedValue;
					// PerformSearch takes comboDB.SelectedValue as the database unless
					// ViewState["comboDB"] holds a value.
					PerformSearch(0);
				}
				Session["ActiveMailboxDBGUID"] = comboDB.SelectedValue;
			}
			catch (Exception oEx)
			{
				if (oEx is global::Store.Exceptions.DalException)
				{
					System.Diagnostics.Trace.WriteLine("Error(DAL): on change of DB combobox, Details: " + oEx.Message, _cat);
					DisplayException(new Exception(((global::Store.Exceptions.DalException)oEx).GetLocalizedMessage()));
				}
				else
				{
					System.Diagnostics.Trace.WriteLine("Error: on change of DB combobox, Details: " + oEx.Message, _cat);
					DisplayException(new Exception(StringsProvider1.GetString("/mailbox_folder_results_ascx..DataLoadFailure")));
				}
			}
		}

		/// <summary>
		/// Execute search call and fill in grid
		/// </summary>
		/// <param name="pageIndex"></param>
		private void PerformSearch(int pageIndex)
		{
			// Order of steps: load the mailbox XML, build the folder XPath, fill the database
			// combo if it is empty, choose the database, resolve the folder id, map the sort,
			// fetch one page, bind. An early return shows an empty grid.
			XmlNodeList nodelist = null;
			XmlDocument doc = null;
            EmailMessageRetrieval oDal = null;
            global::Store.Dal.Elements.Email.SimpleMessage[] oEmails = null;
			MailHelper m_class = null;

			// The XPath starts at the root element Mailbox and gains one Folder step for each
			// folder code.
			String XPATH = "Mailbox";
			String[] pathSplit = null;

			string folderID = null;
			string sel = "";

			string selectedOrderField = "";
			string selectedOrderDirection = "";

			// default
			SortColumn selectedOrder = SortColumn.ReceivedDateDesc;

			int nNumOfHits = 0;
			try
			{
                    /* The DAL object */
                    oDal = EmailMessageRetrieval.CreateInstance();
				/* Get the header folder structure of mailbox xml */
				m_class = new MailHelper(Context);

				// The mailbox id comes from Page_Load on first load; if ViewState lacks it,
				// ToString throws and a generic error results.
				try 
				{
					// We get an XMAL DOC to 
					doc = m_class.getMailboxXMLValue(ViewState["Mailbox.GUID"].ToString());
				}
				catch (Exception oEx) 
				{
					if (oEx is global::Store.Exceptions.DalException)
					{
						System.Diagnostics.Trace.WriteLine("Error(DAL): while reading XML of mailbox structure in PerformSearch(). Details: " + oEx.Message, _cat);
						throw oEx;
					}
					else
					{
						System.Diagnostics.Trace.WriteLine("Error: while reading XML of mailbox structure in PerformSearch(). Details: " + oEx.Message, _cat);
						throw new Exception("Error while reading XML of mailbox structure");
					}
				}

				/* Create the XPATH for a search of a subfolder if there is one.*/
				try 
				{
					// Example: the path "F1|F2" yields
					// Mailbox/Folder[@Code="F1"]/Folder[@Code="F2"], with each code inserted
					// between double quotes as it stands.
					if (ViewState["Mailbox.PathToFolder"] != null)
					{
						//we split the different subfolders
						pathSplit = ViewState["Mailbox.PathToFolder"].ToString().Split(new Char[] { '|' });
						foreach (String pNStr in pathSplit)
						{
							XPATH = XPATH + "/Folder[@Code=\"" + pNStr + "\"]";
						}
					}
				}
				catch (Exception oEx)
				{
					System.Diagnostics.Trace.WriteLine("Error: while reading the folder structure and creating XPATH PerformSearch(). Details: " + oEx.Message, _cat);
					throw new Exception("Exception While reading the folder structure and creating XPATH");
				}

                    m_class = null;

				/* Check for DB list size and fill it if = 0*/
				try
				{
					// The database combo is filled only when it is empty; once its items exist,
					// they are reused and not rebuilt.
					if (comboDB.Items.Count == 0)
					{
						ConnectionsListBind();
					}
				}
                catch (Exception oEx)
                {
                    if (oEx is global::Store.Exceptions.DalException)
                    {
                        System.Diagnostics.Trace.WriteLine("Error(DAL): While binding databases to combobox. PerformSearch(). Details: " + oEx.Message, _cat);
                        throw oEx;
                    }
                    else
                    {
                        System.Diagnostics.Trace.WriteLine("Error: While binding databases to combobox. PerformSearch(). Details: " + oEx.Message, _cat);
                        throw new Exception("Exception While binding databases to combobox");
                    }
                }

				// The database id is taken from ViewState["comboDB"] when that key is set, and
				// otherwise from the combo's current selection.
				if (ViewState["comboDB"] != null)
				{
					sel = (string)ViewState["comboDB"];
				}
				else
				{
					sel = comboDB.SelectedValue;
				}

                
                /* Get the FolderID value from the xpath provided */
				System.Diagnostics.Trace.WriteLine("Info: Check if the database chosen has a the tag selected. PerformSearch()", _cat);
				System.Diagnostics.Trace.WriteLine("Info: Looking in XML for the following folder XPATH: " + XPATH + " PerformSearch()", _cat);

				try
				{
				// The folder id is resolved only when there is a folder path; at the mailbox root
				// folderID stays null and is passed as null to GetFolderMessages.
				if (ViewState["Mailbox.PathToFolder"] != null)
				{
					System.Diagnostics.Trace.WriteLine("Find nodes using XPath", _cat);
					nodelist = doc.SelectNodes(XPATH);
					// If XML node list could not be selected with the XPATH
					if (nodelist == null)
					{
						// When the folder is not in the XML, the grid is emptied and a startup
						// script asks the parent window to run AjaxAction('Refresh'); returning
						// here skips the DAL call.
						System.Diagnostics.Trace.WriteLine("Folder could not be found in folder list (NULL). Showing empty folder and reloading page.", _cat);
						ShowEmptyDB(); //dispkay 'empty' result
						// this is a dirty hack to reload the data in the mailbox properly
						Page.ClientScript.RegisterStartupScript(typeof(String), "populateFields", "<script>parent.window.AjaxAction('Refresh');</script>");
						return; //Cancel processing
					}
                        // An XPath that matches nothing gives an empty list rather than null, so
                        // this branch handles the usual missing-folder case in the same way.
                        if (nodelist.Count == 0)
                        {
                            System.Diagnostics.Trace.WriteLine("Folder could not be found in folder list (0). Showing empty folder and reloading page.", _cat);
                            ShowEmptyDB(); //dispkay 'empty' result
                            // this is a dirty hack to reload the data in the mailbox properly
                            Page.ClientScript.RegisterStartupScript(typeof(String), "populateFields", "<script>parent.window.AjaxAction('Refresh');</script>");
                            return; //Cancel processing
                        }

                        // The first matching node is used; a missing FolderId attribute throws and
                        // ends in the generic error. After this, the Mailbox control six parents
                        // up refreshes its tree, and that cast depends on the exact control
                        // nesting.
                        folderID = nodelist[0].Attributes["FolderId"].Value.ToString();
                        System.Diagnostics.Trace.WriteLine("Retreiving Folder ID from node Attribute" + folderID, _cat);
				    ((Mailbox)this.Parent.Parent.Parent.Parent.Parent.Parent).UpdateTree();
                        
				}
				}
				catch (Exception oEx)
				{
					if (oEx is global::Store.Exceptions.DalException)
					{
						System.Diagnostics.Trace.WriteLine("Error(DAL): While collecting list of nodes through XPATH PerformSearch(). Details: " + oEx.Message, _cat);
						throw oEx;
					}
					else
					{
						System.Diagnostics.Trace.WriteLine("Error: While collecting list of nodes through XPATH PerformSearch(). Details: " + oEx.Message, _cat);
						throw new Exception("Exception While collecting list of nodes through");
					}
				}

                // A null database id stops the search only at the mailbox root; with a folder
                // path, execution goes on below.
                if (sel == null)
				{
					if (ViewState["Mailbox.PathToFolder"] == null)
					{
						System.Diagnostics.Trace.WriteLine("Info: No Databases defined in XML for folder XPATH: \"" + XPATH + "\" nodelist = null", _cat);
						ShowEmptyDB(); //dispkay 'empty' result
						return;
					}
				}
				else if (sel.Trim() == "")
				{
					// A blank id comes from the "NoValidDb" placeholder, so an empty grid is shown
					// instead of a query.
					ShowEmptyDB(); //dispkay 'empty' result
					return;
				}
                /* Start the search logic */
				selectedOrderField = (string)ViewState["comboSortBy"];
				// Sort settings come from ViewState, which the setters and the combo handlers keep
				// in step with the combos.
				selectedOrderDirection = (string)ViewState["comboOrder"];
				selectedOrder = SortColumn.ReceivedDateDesc;

				// Example: "subject" with "ASC" gives SubjectAsc. Any direction other than "DESC",
				// including null, gives the ascending column, and an unknown field falls back to
				// ReceivedDateDesc.
				switch (selectedOrderField)
				{
					case "sentdate":
						if (selectedOrderDirection == "DESC")
							selectedOrder = SortColumn.SentDateDesc;
						else
							selectedOrder = SortColumn.SentDateAsc;
						break;

					case "subject":
						if (selectedOrderDirection == "DESC")
							selectedOrder = SortColumn.SubjectDesc;
						else
							selectedOrder = SortColumn.SubjectAsc;
						break;

					case "xmlsender":
						if (selectedOrderDirection == "DESC")
							selectedOrder = SortColumn.SenderDesc;
						else
							selectedOrder = SortColumn.SenderAsc;
						break;

					case "xmlto":
						if (selectedOrderDirection == "DESC")
							selectedOrder = SortColumn.RecipientDesc;
						else
							selectedOrder = SortColumn.RecipientAsc;
						break;

					case "msgsize":
						if (selectedOrderDirection == "DESC")
							selectedOrder = SortColumn.SizeDesc;
						else
							selectedOrder = SortColumn.SizeAsc;
						break;

					default:
						selectedOrder = SortColumn.ReceivedDateDesc;
						break;
				}

                /* Search subroutine that will search through all DBs passed into the functions */
				try
				{

				// The DAL call runs inside the scope returned by AdaCallContext.Enter(false),
				// which is disposed as soon as the call returns.
				using (AdaCallContext.Enter(false))
				{
				// The start row is 1-based: pageIndex 2 with 25 hits per page asks for rows 51 to
				// 75. nNumOfHits receives the total number of messages in the folder.
				oEmails = oDal.GetFolderMessages(new System.Guid(sel), ViewState["Mailbox.GUID"].ToString(), folderID, selectedOrder, (pageIndex * HitsPerPage) + 1, HitsPerPage, out nNumOfHits);
				}
				}
				catch (Exception oEx) 
				{
					if (oEx is global::Store.Exceptions.DalException)
					{
						System.Diagnostics.Trace.WriteLine("Error(DAL): While getting folder messages. PerformSearch(). Details: " + oEx.Message, _cat);
						throw oEx;
					}
					else
					{
						System.Diagnostics.Trace.WriteLine("Error: While getting folder messages. PerformSearch(). Details: " + oEx.Message, _cat);
						throw new Exception("Exception While getting folder messages");
					}
				}

                oDal = null;

                /* Show the results */
				try {
			        // PageSize and VirtualItemCount let the grid compute its page count from the
			        // total even though it holds one page. Example: 60 hits at 25 per page gives 3
			        // pages.
			        RadSearchGrid.PageSize = HitsPerPage;
				    RadSearchGrid.VirtualItemCount = nNumOfHits;
				    // Page 0 is forced explicitly; for other pages the grid's own CurrentPageIndex
				    // is kept, which the pager or RadSearchGrid_ItemCommand has already set.
				    if (pageIndex <= 0) 
				    {
						RadSearchGrid.CurrentPageIndex = 0;
				    }
				    RadSearchGrid.DataSource = oEmails;
				    RadSearchGrid.DataBind();
				
				}
				catch (Exception oEx)
				{
					if (oEx is global::Store.Exceptions.DalException)
					{
						System.Diagnostics.Trace.WriteLine("Error(DAL): While configuring and binding database to emails. PerformSearch(). Details: " + oEx.Message, _cat);
						throw oEx;
					}
					else
					{
						System.Diagnostics.Trace.WriteLine("Error: While configuring and binding database to emails. PerformSearch(). Details: " + oEx.Message, _cat);
						throw new Exception("Exception While configuring and binding database to emails");
					}
				}
			} catch (Exception oEx) {
				// DAL exceptions pass through unchanged; any other exception is replaced by a
				// generic message, so callers see only the outermost text.
				if (oEx is global::Store.Exceptions.DalException)
				{
					System.Diagnostics.Trace.WriteLine("Error(DAL): During PerformSearch(" + pageIndex.ToString() + "). Details: " + oEx.Message, _cat);
					throw oEx;
				}
				else
				{
					System.Diagnostics.Trace.WriteLine("Error: During PerformSearch(" + pageIndex.ToString() + "). Details: " + oEx.Message, _cat);
					throw new Exception("An error occurred while looking for emails for folder");
				}

			}
		}

		/// <summary>
		/// Called by the PerformSearch function when a stipulated DB has no search rights set
		/// </summary>
		private void ShowEmptyDB()
		{
			// Binds an empty array with a total of 0, so the grid shows its no-records state and
			// the pager goes back to page 1.
			RadSearchGrid.PageSize = HitsPerPage;
			RadSearchGrid.VirtualItemCount = 0;
			RadSearchGrid.CurrentPageIndex = 0;
            RadSearchGrid.DataSource = new global::Store.Dal.Elements.Email.SimpleMessage[0];
			RadSearchGrid.DataBind();
		}

		/// <summary>
		/// Attach a javascript function to the control for use in other hosts
		/// </summary>
		/// <param name="script"></param>
		public void AttachClientScript(string script)
		{
			try
			{
				// The script text is placed unchanged inside a script element added to the grid's
				// controls, so it renders together with the grid.
				LiteralControl scriptLt = new LiteralControl(string.Format("<script type='text/javascript'>{0}</script>", script));
				RadSearchGrid.Controls.Add(scriptLt);
			}
			catch (Exception oEx) 
			{
				System.Diagnostics.Trace.WriteLine("Error: During AttachClientScript. Details: " + oEx.Message, _cat);
				throw new Exception("An error occurred while attaching client script");
			}
		}

		/// <summary>
		/// Paged up/down event
		/// </summary>
		/// <param name="source"></param>
		/// <param name="e"></param>
		protected void RadSearchGrid_PageIndexChanged(Object source, GridPageChangedEventArgs e)
		{
			try
			{
				System.Diagnostics.Trace.WriteLine("Info: RadSearchGrid_PageIndexChanged(" + e.NewPageIndex + ")", _cat);
				// NewPageIndex is zero-based, matching the pageIndex that PerformSearch expects.
				PerformSearch(e.NewPageIndex);

			}
			catch (Exception oEx) 
			{
				if (oEx is global::Store.Exceptions.DalException)
				{
					System.Diagnostics.Trace.WriteLine("Error(DAL): RadSearchGrid_PageIndexChanged(), Details: " + oEx.Message, _cat);
					DisplayException(new Exception(((global::Store.Exceptions.DalException)oEx).GetLocalizedMessage()));
				}
				else
				{
					System.Diagnostics.Trace.WriteLine("Error: RadSearchGrid_PageIndexChanged(), Details: " + oEx.Message, _cat);
					DisplayException(new Exception(StringsProvider1.GetString("/mailbox_folder_results_ascx..DataLoadFailure")));
				}
			}

		}

		protected void RadSearchGrid_ItemDataBound(Object sender, GridItemEventArgs e) {
			string folderUrl="";
			string js="";
			string jsarg = "";
			try 
			{
                // Header, footer and pager items have no message as DataItem, so only message rows
                // get a click handler.
                if (e.Item.DataItem is global::Store.Dal.Elements.Email.SimpleMessage)
                {
                    global::Store.Dal.Elements.Email.SimpleMessage m_elem = (global::Store.Dal.Elements.Email.SimpleMessage)e.Item.DataItem;
                    //when in a case it can on all databases, no seqguid is used, user profile may set a time limit anyway.
                    if (ViewState["seqGuid"] != null)
                    {
                        // When ViewState holds a seqGuid, it is added to the URL; otherwise only
                        // the message id and database id are passed.
                        folderUrl = "mailview.aspx?id={0}&connectionId={1}&seqGuid={2}";
                        js = string.Format(folderUrl, m_elem.MessageId, m_elem.DatabaseId, (System.Guid)ViewState["seqGuid"]);
                    }
                    else
                    {
                        folderUrl = "mailview.aspx?id={0}&connectionId={1}";
                        js = string.Format(folderUrl, m_elem.MessageId, m_elem.DatabaseId);
                    }
                    jsarg = "openWindow('{0}')";
                    // Example: message id 42 in database D gives
                    // onclick="openWindow('mailview.aspx?id=42&connectionId=D')".
                    e.Item.Attributes["onclick"] = string.Format(jsarg, js);
                }
			}
            catch (Exception oEx)
            {
                if (oEx is global::Store.Exceptions.DalException)
                {
                    System.Diagnostics.Trace.WriteLine("Error(DAL): RadSearchGrid_ItemDataBound() while binding data for grid, Details: " + oEx.Message, _cat);
                    DisplayException(new Exception(((global::Store.Exceptions.DalException)oEx).GetLocalizedMessage()));
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine("Error: RadSearchGrid_ItemDataBound() while binding data for grid, Details: " + oEx.Message, _cat);
                    DisplayException(new Exception(StringsProvider1.GetString("/mailbox_folder_results_ascx..DataLoadFailure")));
                }
            }
		}

		/// <summary>
		/// When the users is paging through the resuls
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void RadSearchGrid_ItemCreated(object sender, GridItemEventArgs e)
		{
			GridPagerItem gpItem = null;
			Label lblPage = null;
			Button btnGoTo = null;
			TextBox txtPage = null;

			try
			{
				// Only the master table's pager is extended. ItemCreated also runs on postbacks,
				// so these controls are recreated every time, and their fixed IDs let posted
				// values bind back to them.
				if (e.Item is GridPagerItem && e.Item.OwnerTableView == RadSearchGrid.MasterTableView)
				{
					gpItem = e.Item as GridPagerItem;

					//Generate missing pager item when using customer template
					gpItem.PagerContentCell.Controls.Add(new LiteralControl("<span style='width:10px; height:18px;'></span>\n"));

					gpItem.PagerContentCell.Controls.Add(new LiteralControl("<span style='width:10px; height:18px;border-left:1px solid #aaaaaa;'></span>\n"));
					lblPage = new Label();
					// The fixed ID keeps the control tree the same between requests, so restored
					// state lands on the same label.
					lblPage.ID = "txtPageLabel"; //id must be the same when navigating back
					gpItem.PagerContentCell.Controls.Add(lblPage);
					gpItem.PagerContentCell.Controls.Add(new LiteralControl("\n"));

					txtPage = new TextBox();
					// RadSearchGrid_ItemCommand finds this box by the ID "txtPageInput", so the
					// two must stay the same.
					txtPage.ID = "txtPageInput";
					txtPage.CssClass = "editbox";
					// The client variable ElementInFocus keeps the highlight on while the box has
					// focus, even after the mouse leaves it.
					txtPage.Attributes["onfocus"] = "ElementInFocus=this; this.className='editbox editbox_focus'";
					txtPage.Attributes["onblur"] = "ElementInFocus=null; this.className='editbox'";
					txtPage.Attributes["onmouseover"] = "this.className='editbox editbox_focus'";
					txtPage.Attributes["onmouseout"] = "if (ElementInFocus != this) {this.className='editbox';}";

					txtPage.Width = 30;
					txtPage.Style["text-align"] = "right";

					gpItem.PagerContentCell.Controls.Add(txtPage);
					gpItem.PagerContentCell.Controls.Add(new LiteralControl("\n"));

					btnGoTo = new Button();
					btnGoTo.ID = "butGotoPage";
					btnGoTo.CssClass = "button";
					btnGoTo.Attributes["onfocus"] = "ElementInFocus=this; this.className='button button_highlight'";
					btnGoTo.Attributes["onblur"] = "ElementInFocus=null; this.className='button'";
					btnGoTo.Attributes["onmouseover"] = "this.className='button button_highlight'";
					btnGoTo.Attributes["onmouseout"] = "if (ElementInFocus != this) {this.className='button';}";
					btnGoTo.UseSubmitBehavior = true;

					btnGoTo.Height = 20;
					// The command is raised as an ItemCommand and handled in
					// RadSearchGrid_ItemCommand.
					btnGoTo.CommandName = "PageCustom"; //CUSTOM EVENT pls don't touch the "Page" prefix/keyword

					gpItem.PagerContentCell.Controls.Add(btnGoTo);

				} //END (if IsPagerItem)

			}
			catch(Exception oEx) 
			{
				if (oEx is global::Store.Exceptions.DalException)
				{
					System.Diagnostics.Trace.WriteLine("Error(DAL): RadSearchGrid_ItemCreated() while pager data item for grid, Details: " + oEx.Message, _cat);
					DisplayException(new Exception(((global::Store.Exceptions.DalException)oEx).GetLocalizedMessage()));
				}
				else
				{
					System.Diagnostics.Trace.WriteLine("Error: RadSearchGrid_ItemCreated() while pager data item for grid, Details: " + oEx.Message, _cat);
					DisplayException(new Exception(StringsProvider1.GetString("/mailbox_folder_results_ascx..DataLoadFailure")));
				}
			}
		}

		protected void RadSearchGrid_ItemCommand(object sender, GridCommandEventArgs e)
		{
			TextBox txtPage=null;
			int pIndex = -1;
			try
			{
				if (e.CommandName == "PageCustom") //button is clicked by the user
				{
					txtPage = e.Item.FindControl("txtPageInput") as TextBox;

					//do some basic validation on the input
					if (txtPage != null)
					{
						// The user enters a 1-based page number. Example: "3" with 5 pages sets
						// index 2 and fetches rows 51 to 75 at 25 per page. Text that is not a
						// number, a value of 0, or a page past PageCount is ignored silently.
						if (Int32.TryParse(txtPage.Text, out pIndex) && pIndex >= 1 && pIndex <= RadSearchGrid.MasterTableView.PageCount)
						{
							// The grid index is set before the search, because PerformSearch keeps
							// the current index for any page other than 0.
							RadSearchGrid.MasterTableView.CurrentPageIndex = pIndex - 1;
							PerformSearch(pIndex - 1);
						}
					}
				}
			}
			catch(Exception oEx) 
			{
				if (oEx is global::Store.Exceptions.DalException)
				{
					System.Diagnostics.Trace.WriteLine("Error(DAL): RadSearchGrid_ItemCommand() while changing to different page through Goto Button, Details: " + oEx.Message, _cat);
					DisplayException(new Exception(((global::Store.Exceptions.DalException)oEx).GetLocalizedMessage()));
				}
				else
				{
					System.Diagnostics.Trace.WriteLine("Error: RadSearchGrid_ItemCommand() while changing to different page through Goto Button, Details: " + oEx.Message, _cat);
					DisplayException(new Exception(StringsProvider1.GetString("/mailbox_folder_results_ascx..DataLoadFailure")));
				}
			}
		}

		/// <summary>
		/// Long strings cutting and formatting
		/// </summary>
		/// <param name="s"></param>
		/// <param name="l"></param>
		/// <returns></returns>
		private string StringCut(string s, int l)
		{
			try
			{
				// Null or empty input returns Common.Empty rather than the input itself.
				if (String.IsNullOrEmpty(s))
					return Common.Empty; //empty string

				// Only strings shorter than l are kept whole; a string of exactly l characters
				// still gets the ellipsis. Example: "abc" with l = 3 gives "abc...".
				if (s.Length < l)
				{
					return s;
				}
				else
				{
					string result = s.Substring(0, l) + "...";
					return result;
				}
			}
			catch (Exception oEx)
			{
				System.Diagnostics.Trace.WriteLine("Error: grid binding function StringCut(). Details: " + oEx.Message, _cat);
				return "";
			}
		}

		/// <summary>
		/// Get the subject for a result (substitite empty for null), formatted for the grid logic
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		public string GetSubject(object s)
		{
			try
			{
                // An object that is not a message makes this cast throw, and the catch returns an
                // empty string. Null passes the cast and returns "" on the next line.
                global::Store.Dal.Elements.Email.SimpleMessage m_Mes = (global::Store.Dal.Elements.Email.SimpleMessage)s;
				if (s == null) return ""; //empty string
				// The subject is cut to 100 characters before it is HTML-encoded, so the limit
				// counts raw characters and not entities.
				return HttpUtility.HtmlEncode(StringCut(m_Mes.Subject, 100));
			}
			catch (Exception oEx)
			{
				System.Diagnostics.Trace.WriteLine("Cannot get subject: " + oEx.Message, _cat);
				return "";
			}
		}

		/// <summary>
		/// Get the sender (substitite empty for null), formatted for the grid logic
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		public string GetSender(object s)
		{
			try
			{
                global::Store.Dal.Elements.Email.SimpleMessage m_Mes = (global::Store.Dal.Elements.Email.SimpleMessage)s;
				if (s == null) return ""; //empty string

				// A non-blank display name is shown with the address encoded in the span's
				// "titlese" attribute; otherwise only the encoded address is shown.
				if (m_Mes.SenderName != null)
				{
					if (m_Mes.SenderName.Trim() != "")
						return String.Format("<span titlese=\"{0}\">{1}</span>", HttpUtility.HtmlEncode(m_Mes.Sender), HttpUtility.HtmlEncode(m_Mes.SenderName));
					else
						return HttpUtility.HtmlEncode(m_Mes.Sender);
				} else {
					return HttpUtility.HtmlEncode(m_Mes.Sender);
				}
			}
			catch (Exception oEx)
			{
				System.Diagnostics.Trace.WriteLine("Cannot get sender: " + oEx.Message, _cat);
				return "";
			}
		}

		/// <summary>
		/// Get the recepients (substitite empty for null), formatted for the grid logic
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		public string GetRecepients(object s)
		{
			try
			{
                global::Store.Dal.Elements.Email.SimpleMessage m_Mes = (global::Store.Dal.Elements.Email.SimpleMessage)s;
				if (s == null) return ""; //empty string

				// Recipients are rendered through the XSLT in FormatXmlAddresses and not
				// HTML-encoded here.
				return FormatXmlAddresses(m_Mes.Recipients);
			}
			catch (Exception oEx)
			{
				System.Diagnostics.Trace.WriteLine("Cannot get recepients: " + oEx.Message, _cat);
				return "";
			}
		}

		/// <summary>
		/// Converts the stored recipient string to XML with FormatProperXml and renders it through
		/// the recipients XSLT. On any failure it falls back to the HTML-encoded source text.
		/// </summary>
		protected string FormatXmlAddresses(string source)
		{
			XmlElement xadr = null;
			string transFilename = null;
			StringWriter stw=null;
			XmlTextWriter xtw=null;

			try
			{
				if (string.IsNullOrEmpty(source))
					return ""; //empty string

				xadr = global::Store.Dal.Elements.Email.EmailAddressCollection.FormatProperXml(source);

				// load formatting transform
				if (recepientTrans == null)
				{
					// The compiled transform is shared through the application Cache under
					// "recepients.xsl" with NotRemovable priority, so it is normally loaded once
					// per application.
					recepientTrans = Cache["recepients.xsl"] as XslCompiledTransform;
					
					if (recepientTrans == null)
					{
						// "try to load report transformation document";
						System.Diagnostics.Trace.WriteLine("Loading and compiling recepients transform", _cat);									
						recepientTrans = new XslCompiledTransform();
						// The file path comes from the appSettings key XSLRecepientsPath and is
						// mapped to a physical path; if the key or file is missing, Load throws
						// and the fallback is used.
						transFilename = Request.MapPath(ConfigurationManager.AppSettings["XSLRecepientsPath"]);
						recepientTrans.Load(transFilename);
						System.Diagnostics.Trace.WriteLine("Loading ok", _cat);
						Cache.Insert("recepients.xsl", recepientTrans, null, System.Web.Caching.Cache.NoAbsoluteExpiration, System.Web.Caching.Cache.NoSlidingExpiration, System.Web.Caching.CacheItemPriority.NotRemovable, null);
					}
				}

				stw = new StringWriter();
				xtw = new XmlTextWriter(stw);
				// The transform writes through the XmlTextWriter into the StringWriter, whose text
				// is returned as the cell markup.
				recepientTrans.Transform(xadr, xtw);

				return stw.ToString();
			}
			catch (Exception oEx)
			{
				System.Diagnostics.Trace.WriteLine("Cannot transform addresses: " + oEx.Message, _cat);
				return HttpUtility.HtmlEncode(source);
			}
		}

		/// <summary>
		/// Get the message Date (substitite empty for null), formatted for the grid logic
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		public string GetMessageDate(object s)
		{
			try
			{
                global::Store.Dal.Elements.Email.SimpleMessage m_Mes = (global::Store.Dal.Elements.Email.SimpleMessage)s;
				if (s == null) return ""; //empty string
				// The "g" format gives the short date and short time in the current culture.
				return m_Mes.SentDate.ToString("g");
			}
			catch (Exception oEx)
			{
				System.Diagnostics.Trace.WriteLine("Cannot transform message Date: " + oEx.Message, _cat);
				return "";
			}
		}

		/// <summary>
		/// Get the message size (substitite empty for null), formatted for the grid logic
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		public string GetMessageSize(object s)
		{
            global::Store.Dal.Elements.Email.SimpleMessage m_Mes = null;
			int nSize = -1;
			try
			{
				// Thresholds: 1022976 is 999 × 1024, so sizes above 999 KB are shown in MB. Above
				// 999 bytes, KB is rounded away from zero. Examples: 1000 gives 1 KB, 1500 gives 1
				// KB, 1048576 gives 1 MB.
				if (s is global::Store.Dal.Elements.Email.SimpleMessage)
				{
					m_Mes = (global::Store.Dal.Elements.Email.SimpleMessage)s;
					nSize = m_Mes.Size;
					// size shown in MB ?
					if (nSize > 1022976)
						return string.Format(Common.MBFormat, nSize / 1048576.00);

					// size shown in KB ?
					if (nSize > 999)
						return string.Format(Common.KBFormat, (int)Math.Round(nSize / 1024.00, MidpointRounding.AwayFromZero));

					// its smaller..
					return string.Format(Common.bytesFormat, nSize);
				}
				else
					return string.Format(Common.KBFormat, 0);
			}
			catch (Exception oEx)
			{
				System.Diagnostics.Trace.WriteLine("Cannot get message size: " + oEx.Message,_cat);
				return "";
			}
		}

		/// <summary>
		/// Get the message image (substitite the simple icon for null), formatted for the grid logic
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		public string GetMessageImage(object s)
		{
			string simpleIcon = "";
			string attachIcon = "";
            global::Store.Dal.Elements.Email.SimpleMessage m_Mes = null;
			try
			{
				// Both icon paths are built from the application path so they resolve from any
				// page depth.
				simpleIcon = Request.ApplicationPath + "/Img/envelope.gif";
				attachIcon = Request.ApplicationPath + "/Img/envelope_attach.gif";
				m_Mes = (global::Store.Dal.Elements.Email.SimpleMessage)s;

				// Null gets the plain icon; an object that is not a message fails the cast above
				// and returns an empty string.
				if (s == null) 
				{
					return simpleIcon;
				} else {
					if (m_Mes.HasAttachments)
					{
						return attachIcon;
					}
					else
					{
						return simpleIcon;
					}
				}
			}
			catch (Exception oEx)
			{
				System.Diagnostics.Trace.WriteLine("Cannot message image: " + oEx.Message, _cat);
				return "";
			}
		}

		/// <summary>
		/// Raises the Exception event with this control as sender; it does nothing when no handler
		/// is attached.
		/// </summary>
		protected void DisplayException(Exception se)
		{
			if (Exception != null)
				Exception(this, se);
		}
	}
}
