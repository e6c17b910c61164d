/*
 * Shows and edits the search indexing settings: the indexing schedule, the default word-breaker
 * language and automatic language detection, plus a grid of indexes with rebuild, pause, resume
 * and statistics commands. OnInit fills the interval combo and hooks the master page's Save and
 * Cancel events. Page_Load copies the master's search settings into csSearch on every request,
 * keeps the archive-store and pool helpers in ViewState across postbacks, and builds the index
 * list and name map that the grid's binding helpers read. On Save, the controls are written back
 * into csSearch, which then replaces the master's search settings and is audited against the
 * previous copy. The grid helpers ask SearchQuery for index state, holding the most recent answer
 * in a one-entry cache.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Diagnostics;
using System.Collections.Generic;
using System.Text;

using BradaTro.Ada;
using BradaTro.Ada.Elements;
using BradaTro.Ada.Security;
using BradaTro.CS;
using ML.NS;
using Search.Query;
using Search.Common;

public class Pages_search_configuration : System.Web.UI.Page
{
	/// <summary>
	/// Rebuilt on every request in Page_Load from csSearch.DBData followed by DbManagement.Indexes;
	/// it is the grid's data source and also supplies root paths for pool databases in
	/// LoadStatisticsInfoForDB.
	/// </summary>
	private List<IndexData> indexData = new List<IndexData>();
    /// <summary>
    /// Maps a database guid to its display name. Pool names are added with Add and store names are
    /// then written by indexer, so a store name replaces a pool name for the same guid; a guid
    /// repeated among pool databases would make Add throw.
    /// </summary>
    private Dictionary<string, string> databaseDetails = new Dictionary<string, string>();

	const string _cat = "SearchIndexManagement";
	/// <summary>
	/// Format string whose placeholders {0} to {3} receive hidden-field names; the braces are
	/// doubled so string.Format emits literal JavaScript braces. Each getter returns the value of
	/// the first element with that name.
	/// </summary>
	private const string configScript = 
		@"
				<script language=JavaScript>
					function GetConfigXml()
					{{  
						if(document.getElementsByName('{0}')!=null)
							return document.getElementsByName('{0}')[0].value
						else
							return '';
					}}
					function GetConfigId()
					{{
						if(document.getElementsByName('{1}')!=null)
							return document.getElementsByName('{1}')[0].value
						else
							return -1;
					}}
					function GetConfigIndex()
					{{
						if(document.getElementsByName('{2}')!=null)
							return document.getElementsByName('{2}')[0].value
						else
							return -1;
					}}
                    function GetConfigAudit()
					{{
						if(document.getElementsByName('{3}')!=null)
							return document.getElementsByName('{3}')[0].value
						else
							return -1;
					}}
				</script>";

	/// <summary>
	/// {0} receives the page URL; registered as a startup script so openWindow runs after the page
	/// and its hidden fields are rendered.
	/// </summary>
	private const string statsWindowScript = 
		@"
				<script language=JavaScript>
					openWindow('{0}');
				</script>";

	protected System.Web.UI.WebControls.Image imgTop;
	protected System.Web.UI.WebControls.Label txtTitle;
	protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;
	protected System.Web.UI.WebControls.Label txtDescription;
	protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider2;
	protected System.Web.UI.WebControls.Label lblIndexingSchedule;
	protected System.Web.UI.WebControls.Label lblIndexingScheduleDesc;
	protected System.Web.UI.WebControls.RadioButton RB_Every;
	protected Telerik.WebControls.RadComboBox DDL_Every;
	protected System.Web.UI.WebControls.RadioButton RB_Daily;
	protected Telerik.WebControls.RadComboBox DDL_Hour;
	protected Telerik.WebControls.RadComboBox DDL_Minute;
	protected System.Web.UI.WebControls.Label lblLangAnalyzer;
	protected System.Web.UI.WebControls.Label lblLangAnalyzerDesc;
	protected System.Web.UI.WebControls.Label lblDefaultLanguage;
	protected Telerik.WebControls.RadComboBox cmbDefaultLanguage;
	protected System.Web.UI.WebControls.Label lblDefaultLanguageNote;
	protected System.Web.UI.WebControls.Label lblAutoLangAnalyzer;
	protected System.Web.UI.WebControls.CheckBox chkAutoLangAnalyzer;
	protected Telerik.WebControls.RadGrid RadDatabaseGrid;
	protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider3;

	/// <summary>
	/// Working copy of the master's search settings, recreated in Page_Load on every request; the
	/// save methods edit it and SavePressed then assigns it to the master.
	/// </summary>
	private BradaTro.CS.CSSearch csSearch;
	/// <summary>
	/// Set only on the first load, or restored from ViewState on postback; LoadStatisticsInfoForDB
	/// reads both helpers.
	/// </summary>
	private ArchiveStoresHelper csDatabases;
	private DbManagementHelper csPoolDatabases;

	protected string GetResumeBtnTooltip()
	{
		return this.StringsProvider1.GetString(this.RadDatabaseGrid, "ResumeBtnTT");
	}

	protected string GetPauseBtnTooltip()
	{
		return this.StringsProvider1.GetString(this.RadDatabaseGrid, "PauseBtnTT");
	}

	protected string GetViewStatisticsTooltip()
	{
		//Tooltip is the same as the one used for statistics when browsing indexes.		
		return this.StringsProvider1.GetString("/dbmanagement_aspx.gridPoolDbs.ViewStatisticsTT");
	}

	#region languge analyzer section
	/// <summary>
	/// Fills the format's {0} with the default-language label text and {1} with an anchor that
	/// opens an article in a new window. Any failure is traced and an empty string is returned so
	/// the page still renders.
	/// </summary>
	protected string GetLangAnalyzerDesc()
	{
		try
		{
			return string.Format(StringsProvider1.GetString(this, "lblLangAnalyzerDescFormat"), StringsProvider1.GetString( "/search_configuration_aspx.lblDefaultLanguage"),
				string.Format("<a href=\"{0}\" target=\"_blank\">{1}</a>", "http://kbase.vendor.example/showarticle.asp?id=KBID003076", "http://kbase.vendor.example/showarticle.asp?id=KBID003076"));
		}
		catch(Exception ex)
		{
			System.Diagnostics.Trace.WriteLine("Error: While GetLangAnalyzerDesc, Details: " + ex.Message, _cat);
			return "";
		}
	}
	#endregion

	#region event handling code

	/// <summary>
	/// Each strings provider goes through BeginInit and EndInit before its strings are used below.
	/// Any exception in this method is traced and swallowed rather than shown.
	/// </summary>
	protected override void OnInit(EventArgs e)
	{
		try
		{
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider3)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider3)).EndInit();

			BradaTro.Web.ConfigurationViewMaster master = Master as BradaTro.Web.ConfigurationViewMaster;
			if (master != null)
			{
				master.SavePressed += new BradaTro.Web.SaveButtonPressedEventHandler(this.Pages_SearchConfig_SavePressed);
				master.CancelPressed += new BradaTro.Web.CancelButtonPressedEventHandler(this.Pages_SearchConfig_CancelPressed);
			}
			else
			{
				System.Diagnostics.Trace.WriteLine("Error: VM is missing. Init", _cat);
			}
            
			// Items are cleared first so that repeated initialisation does not duplicate them.
			// Values are minutes: SaveSearchConfig multiplies them by 60000 and LoadSearchConfig
			// divides by it, so "120" maps to 7,200,000 ms. Item 0 means immediate, and
			// SaveSearchConfig detects it by its index rather than by its value.
			this.DDL_Every.Items.Clear();
			this.DDL_Every.Items.Add(new Telerik.WebControls.RadComboBoxItem(StringsProvider1.GetString(DDL_Every, "Immediately"), "0"));
			this.DDL_Every.Items.Add(new Telerik.WebControls.RadComboBoxItem(StringsProvider1.GetString(DDL_Every, "HalfAnHr"), "30"));
			this.DDL_Every.Items.Add(new Telerik.WebControls.RadComboBoxItem(string.Format(StringsProvider1.GetString(DDL_Every, "FORMAThr"),"1"), "60"));
			
			this.DDL_Every.Items.Add(new Telerik.WebControls.RadComboBoxItem(string.Format(StringsProvider1.GetString(DDL_Every, "FORMAThrs"),"2"), "120"));
			this.DDL_Every.Items.Add(new Telerik.WebControls.RadComboBoxItem(string.Format(StringsProvider1.GetString(DDL_Every, "FORMAThrs"),"4"), "240"));
			this.DDL_Every.Items.Add(new Telerik.WebControls.RadComboBoxItem(string.Format(StringsProvider1.GetString(DDL_Every, "FORMAThrs"),"6"), "360"));
			this.DDL_Every.Items.Add(new Telerik.WebControls.RadComboBoxItem(string.Format(StringsProvider1.GetString(DDL_Every, "FORMAThrs"),"8"), "480"));
			this.DDL_Every.Items.Add(new Telerik.WebControls.RadComboBoxItem(string.Format(StringsProvider1.GetString(DDL_Every, "FORMAThrs"),"10"), "600"));
			this.DDL_Every.Items.Add(new Telerik.WebControls.RadComboBoxItem(string.Format(StringsProvider1.GetString(DDL_Every, "FORMAThrs"),"12"), "720"));
            

			base.OnInit(e);
		}
		catch (Exception ex)
		{
			System.Diagnostics.Trace.WriteLine("Error: While initialising page, Details: " + ex.Message, _cat);
		}
	}


	private void Pages_SearchConfig_CancelPressed(object sender, EventArgs e)
	{
	}


	/// <summary>
	/// Order matters here: the schedule and the language settings are first written into csSearch,
	/// then the old settings are copied and replaced. Failures in either save step land in the
	/// outer catch, so the master is left unchanged and the exception is displayed.
	/// </summary>
	private void Pages_SearchConfig_SavePressed(object sender, EventArgs e)
	{
		BradaTro.Web.ConfigurationViewMaster master = Master as BradaTro.Web.ConfigurationViewMaster;
		try
		{
			SaveSearchConfig();
			SaveWordBreakerConfig();

			using (AdaCallContext.Enter(false))
			{
				if (master != null)
				{
					try
					{
						using (AuditWrapper auditWrapper = new AuditWrapper(Context, this.ViewState))
						{
							// The old settings are captured before the next line replaces them, so
							// the audit record receives both the new and the previous
							// configuration.
							CSSearch oldConfig = new CSSearch(master.settings.Search);
							master.settings.Search = this.csSearch;
							auditWrapper.LogConfigurationAction(this.csSearch, oldConfig, BradaTro.CS.CSType.Search);
						}
						
						// Show save success message
						master.DisplaySaveSuccess();
					}
					catch (Exception ex)
					{
						master.DisplayException(ex);
					}
				}
				else
				{
					System.Diagnostics.Trace.WriteLine("Error: VM is missing. Save", _cat);
				}
			}
		}
		catch (Exception ex)
		{
			if (master != null)
			{
				System.Diagnostics.Trace.WriteLine("Error: Exception on Pages_SearchConfig_SavePressed: " + ex.Message, _cat);
				master.DisplayException(ex);
			}
			else
			{
				System.Diagnostics.Trace.WriteLine("Error: Could not display exception on Pages_SearchConfig_SavePressed: " + ex.Message, _cat);
			}
		}
	}


	/// <summary>
	/// On the first request, the helpers are serialized into ViewState under "pool" and "databases"
	/// so that later postbacks, such as grid commands, can restore them. csSearch, indexData and
	/// databaseDetails are rebuilt on every request because the grid's binding helpers need them
	/// whenever it rebinds. Control values are loaded only on the first request, so selections the
	/// user makes survive postbacks.
	/// </summary>
	protected void Page_Load(Object sender, EventArgs e)
	{
		BradaTro.Web.ConfigurationViewMaster master = Master as BradaTro.Web.ConfigurationViewMaster;
		try
		{
			
			if (!this.Page.IsPostBack)
			{
				if (master != null)
				{
					using (AdaCallContext.Enter(false))
					{
						csDatabases = new ArchiveStoresHelper(master.settings.Store, master.settings.Search);
						csPoolDatabases = new DbManagementHelper(master.settings.DbManagement);						
						//save this scenario instance to preserve data between calls
						ViewState["pool"] = DbManagementHelper.SaveXml(this.csPoolDatabases);
						ViewState["databases"] = ArchiveStoresHelper.SaveXml(this.csDatabases);
                        this.txtDescription.Text = string.Format(StringsProvider1.GetString(this, "txtDescriptionFormat"),
                            string.Format("<a href=\"{0}\" target=\"_blank\">{1}</a>", "http://kbase.vendor.example/showarticle.asp?id=KBID003465", "http://kbase.vendor.example/showarticle.asp?id=KBID003465"));
					}
				}
				else
				{
					System.Diagnostics.Trace.WriteLine("Error: VM is missing. Load", _cat);
				}
			}
			else
			{
				if (this.ViewState["databases"] != null)
					this.csDatabases = ArchiveStoresHelper.LoadXml(this.ViewState["databases"].ToString());
				if (this.ViewState["pool"] != null)
					this.csPoolDatabases = DbManagementHelper.LoadXml(this.ViewState["pool"].ToString());
			}
			
			if (master != null)
			{
				using (AdaCallContext.Enter(false))
				{
					// Read on every request, so a save always starts from the master's current
					// settings plus whatever is in the controls.
					this.csSearch = new CSSearch(master.settings.Search);

				}
			}
			else
			{
				System.Diagnostics.Trace.WriteLine("Error: VM is missing. Load", _cat);
			}

			//Get indexes data
			foreach(IndexData data in csSearch.DBData)
			{
				this.indexData.Add(data);
			}
			
			//must go inside the using due to particularities in Partial Data Management.
			using(AdaCallContext.Enter(true))
			{
				if(master.settings.DbManagement != null)
				{
					//Get indexes data
					foreach(IndexData data in master.settings.DbManagement.Indexes)
					{
						this.indexData.Add(data);
					}

					foreach(PoolDatabase pool in master.settings.DbManagement.Databases)
					{
						this.databaseDetails.Add(pool.Guid, pool.DatabaseName);
					}
				}

				if(master.settings.Store != null)
				{
					//Get database template data above setting for an id substitution 
					//where duplication occurs between Pool and Database Guid from a pre-upgrade installation time.
					foreach(Database database in master.settings.Store.Databases)
					{
						this.databaseDetails[database.Guid] = database.DatabaseName;
					}
				}
			}
			
			//Bind the grid to a populated collection.
			this.RadDatabaseGrid.DataSource = indexData;
			if (!this.Page.IsPostBack)
				this.RadDatabaseGrid.DataBind();


			if( ! this.Page.IsPostBack )
			{
				LoadSearchConfig();
				LoadWordBrekerConfig();
			}
		}
		catch (Exception ex)
		{
			if (master != null)
			{
				System.Diagnostics.Trace.WriteLine("Error: Exception on Pageload: " + ex.Message, _cat);
				master.DisplayException(ex);
			}
			else
			{
				System.Diagnostics.Trace.WriteLine("Error: Could not display exception on Pageload: " + ex.Message, _cat);
			}
		}
	}

	/// <summary>
	/// Adds one item per language from SearchQuery, with the locale as its string value, and
	/// selects the one whose locale equals the saved LocaleID. For example, if the third language
	/// matches, defaultIndex is 2; if none match, index 0 is selected. Items are not cleared, which
	/// is why this runs only on the first load. Errors are traced and rethrown to Page_Load, which
	/// displays them.
	/// </summary>
	private void LoadWordBrekerConfig()
	{
		try
		{
			SearchQuery sq = new SearchQuery();
			List<Language> langs = sq.GetLanguages();
			int cnt = 0;
			int defaultIndex = 0;
			foreach (Language lang in langs)
			{
				if( csSearch.WordBreakerSettings.LocaleID.Equals(lang.Locale))
					defaultIndex = cnt;

				this.cmbDefaultLanguage.Items.Add(new Telerik.WebControls.RadComboBoxItem(lang.LanguageName, lang.Locale.ToString()));
				cnt++;
			}

			cmbDefaultLanguage.SelectedIndex = defaultIndex;
			this.chkAutoLangAnalyzer.Checked = csSearch.WordBreakerSettings.EnableAutoWordBreaker;
		}
		catch (Exception ex)
		{
			System.Diagnostics.Trace.WriteLine("Error: Could not get LoadWordBrekerConfig: " + ex.Message, _cat);
			throw;
		}
	}
	#endregion specific event code

	#region indexing schedule code
	/// <summary>
	/// Both radio handlers apply the same rule, enabling only the combos that belong to the checked
	/// mode, and both flag the page as having unsaved changes.
	/// </summary>
	protected void RB_Every_OnCheckedChanged(Object sender, EventArgs e)
	{
		DisplayUnsavedItems();
		this.DDL_Hour.Enabled = RB_Daily.Checked;
		this.DDL_Minute.Enabled = RB_Daily.Checked;
		this.DDL_Every.Enabled = RB_Every.Checked;

	}
	protected void RB_Daily_OnCheckedChanged(Object sender, EventArgs e)
	{
		DisplayUnsavedItems();
		this.DDL_Hour.Enabled = RB_Daily.Checked;
		this.DDL_Minute.Enabled = RB_Daily.Checked;
		this.DDL_Every.Enabled = RB_Every.Checked;
	}
	/// <summary>
	/// Choosing an interval also checks the interval radio, so the mode follows the value picked.
	/// </summary>
	protected void DDL_Every_SelectedIndexChanged(Object sender, EventArgs e)
	{
		this.RB_Every.Checked = true;
		DisplayUnsavedItems();

	}
	/// <summary>
	/// Choosing a value here also checks the daily radio.
	/// </summary>
	protected void DDL_Daily_SelectedIndexChanged(Object sender, EventArgs e)
	{
		this.RB_Daily.Checked = true;
		DisplayUnsavedItems();

	}

	protected void cmbDefaultLanguage_SelectedIndexChanged(Object sender, EventArgs e)
	{
		DisplayUnsavedItems();
	}

	protected void chkAutoLangAnalyzer_SelectedIndexChanged(Object sender, EventArgs e)
	{
		DisplayUnsavedItems();
	}

	#endregion

	#region status code

	/// <summary>
	/// The row's DatabaseId comes from the grid's data keys at the clicked item's index. Rebuild
	/// calls ResetIndex, Pause calls HoldIndex, Resume calls UnHoldIndex, and Stats registers the
	/// statistics scripts. Exceptions are only traced, with no message shown. The grid is rebound
	/// in every case, so the state text and the button visibility are evaluated again.
	/// </summary>
	protected void RadDatabaseGrid_ItemCommand(object source, Telerik.WebControls.GridCommandEventArgs e)
	{
		BradaTro.Web.ConfigurationViewMaster master = Master as BradaTro.Web.ConfigurationViewMaster;
		//The database ID is saved as DataKey in RadGrid.
		string databaseId = RadDatabaseGrid.MasterTableView.DataKeyValues[e.Item.ItemIndex]["DatabaseId"].ToString();
		
		if (master !=null)
		{
			try
			{
				SearchQuery sq = null;
				//Get the command name and decide witch index command to execute
				switch (e.CommandName)
				{
					case "Rebuild":
						
						if(ResetIndex(databaseId))
							master.DisplaySuccessMessage(StringsProvider1.GetString(this,"Status_Rebuilding_Index"));
						else
							master.DisplayWarningMessage(StringsProvider1.GetString(this,"Status_Rebuilding_Failed"));
		
						break;

					case "Pause":

						sq = new SearchQuery();
						using( BradaTro.Ada.Security.AdaCallContext.Enter(false))
						{
							if (sq.HoldIndex(new Guid(databaseId)))
								master.DisplaySuccessMessage(StringsProvider1.GetString(this,"Status_Indexing_Paused"));
							else
								master.DisplayWarningMessage(StringsProvider1.GetString(this,"Status_Indexing_Paused_Failed"));
						}
						break;

					case "Resume":

						sq = new SearchQuery();
						using( BradaTro.Ada.Security.AdaCallContext.Enter(false))
						{
							if (sq.UnHoldIndex(new Guid(databaseId)))
								master.DisplaySuccessMessage(StringsProvider1.GetString(this,"Status_Inbdexing_Resumed"));
							else
								master.DisplayWarningMessage(StringsProvider1.GetString(this,"Status_Indexing_Resumed_Failed"));
						}
						break;

					case "Stats":
						LoadStatisticsInfoForDB(databaseId); 
						break;

					default:
						break;
				};
				
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Error: Index Rebuild failed " + ex.Message, _cat);
			}

		}
		// Rebind the GridView
		this.RadDatabaseGrid.Rebind();
	}

	/// <summary>
	/// Looks the guid up among archive stores first, then among pool databases. A pool entry is
	/// turned into a Database by copying its fields, and in both branches the loops do not break,
	/// so the last matching index supplies the path. A guid found in neither throws
	/// ArgumentOutOfRangeException, which RadDatabaseGrid_ItemCommand traces.
	/// </summary>
	private void LoadStatisticsInfoForDB(string guid)
	{
		int dbIndex = csDatabases.FindByGuid(guid);
        BradaTro.CS.Database dbConfig;
        string path = string.Empty;
		if (dbIndex <0)
		{
			dbIndex = csPoolDatabases.FindByGuid(guid);
			if(dbIndex<0)
				throw new ArgumentOutOfRangeException();
			dbIndex = this.csPoolDatabases.FindByGuid(guid);
			if (dbIndex < 0)
				throw new ArgumentOutOfRangeException();
			PoolDatabase pool = this.csPoolDatabases.GetPoolDatabases()[dbIndex];
			dbConfig = new Database();
			dbConfig.DatabaseType = pool.DatabaseType;
			dbConfig.DatabaseName = pool.DatabaseName;
            dbConfig.Visible = pool.Visible;
			dbConfig.ConfigArchive = pool.ConfigArchive;
			dbConfig.ConfigBrowse = pool.ConfigBrowse;
			dbConfig.MessageType = pool.MessageType;
			dbConfig.MetaEngine = pool.MetaEngine;

            foreach (IndexData p in this.indexData)
            {
                if (p.DatabaseId.Equals(guid, StringComparison.InvariantCultureIgnoreCase))
                {
                    path = p.RootPath;
                }
            }

		}
		else
		{
            dbConfig = this.csDatabases.GetDatabases()[dbIndex];
            // Retrieve indexes
            foreach (IndexData data in csDatabases.Indexes.DBData)
            {
                if (data.DatabaseId.Equals(guid, StringComparison.InvariantCultureIgnoreCase))
                {
                    path = data.RootPath;
                }
            }
		}

		// The XML is encoded as UTF-16 bytes and then as Base64, so a reader has to reverse both
		// steps using the same encoding.
		string configXml = System.Convert.ToBase64String(System.Text.Encoding.Unicode.GetBytes(Database.SaveXml(dbConfig)));
		string script = string.Format(statsWindowScript, "database_statistics.aspx");
		// These hidden-field names must match the names passed into configScript below.
		// configAudit is empty, so GetConfigAudit returns an empty string.
		ClientScript.RegisterHiddenField("configXml", configXml);
		ClientScript.RegisterHiddenField("configId", guid);
		ClientScript.RegisterHiddenField("configIndex", path);
		ClientScript.RegisterHiddenField("configAudit", string.Empty);

		// The getters are registered as a script block and the opener as a startup script, so the
		// getters already exist when the statistics window is opened.
		string configGetScript = string.Format(configScript, "configXml", "configId", "configIndex", "configAudit");
		//Register our getter script
		ClientScript.RegisterClientScriptBlock(typeof(string), "configGet", configGetScript);
		//Register the window opener Script
		ClientScript.RegisterStartupScript(typeof(string), "statsWindow", script);



	}
	#endregion
	/// <summary>
	/// LocaleID is parsed from the combo's value, which LoadWordBrekerConfig set from the locale. A
	/// parse failure is traced here and again in the outer catch, then rethrown to SavePressed; at
	/// that point the schedule has already been written into csSearch, but the master has not been
	/// updated.
	/// </summary>
	private void SaveWordBreakerConfig()
	{
		// Save Found Configuration
		try
		{
			csSearch.WordBreakerSettings.EnableAutoWordBreaker = chkAutoLangAnalyzer.Checked;
			try
			{
				csSearch.WordBreakerSettings.LocaleID = Int32.Parse(cmbDefaultLanguage.SelectedValue);
			}
			catch (Exception e)
			{
				System.Diagnostics.Trace.WriteLine("Error: While Saving LocaleID " + e.Message, _cat);
				throw;
			}

		}
		catch(Exception ex)
		{
			System.Diagnostics.Trace.WriteLine("Error: While Saving SaveWordBreakerConfig " + ex.Message, _cat);
			throw;
		}
	}

	/// <summary>
	/// The daily time is built by joining the hour and minute values as text before converting, so
	/// "14" and "05" give 1405; the HHMM encoding needs two-digit minute values. If neither radio
	/// is checked, the schedule is left unchanged.
	/// </summary>
	private void SaveSearchConfig()
	{
		if (this.RB_Daily.Checked)
		{
			this.csSearch.SchedulerConfiguration.SetDaily(System.Convert.ToInt32(this.DDL_Hour.SelectedValue + this.DDL_Minute.SelectedValue));
		}
		else if (this.RB_Every.Checked)
		{
			if (this.DDL_Every.SelectedIndex == 0)
			{
				
				this.csSearch.SchedulerConfiguration.SetImmediate();
			}
			else
			{
				this.csSearch.SchedulerConfiguration.SetInterval(System.Convert.ToInt32(this.DDL_Every.SelectedValue) * 60000);
			}
		}
	}



	/// <summary>
	/// Selects the control values that match the stored schedule, then enables only the combos that
	/// belong to the chosen mode. An interval is turned back into minutes, so 7,200,000 ms gives
	/// "120"; if no item has that value, the selection is left as it was. Unknown methods fall back
	/// to the interval radio.
	/// </summary>
	private void LoadSearchConfig()
	{
		// Schedule
		switch (this.csSearch.SchedulerConfiguration.Method)
		{
			case SchedulerConf.SchedulerMethod.Immediate:
				this.RB_Every.Checked = true;
				this.DDL_Every.Items[0].Selected = true;
				break;
			case SchedulerConf.SchedulerMethod.Interval:
				this.RB_Every.Checked = true;
				string val = System.Convert.ToString(this.csSearch.SchedulerConfiguration.IntervalInMs / 60000);
				foreach (Telerik.WebControls.RadComboBoxItem i in this.DDL_Every.Items)
				{
					if (i.Value == val)
					{
						i.Selected = true;
						break;
					}
				}
				break;
			case SchedulerConf.SchedulerMethod.Daily:
            {
                this.RB_Daily.Checked = true;
                string hours = "0";
                string min = "0";
                string val1 = this.csSearch.SchedulerConfiguration.DailyTime.ToString();
                // DailyTime is HHMM stored as an integer and split according to its digit count: 5
                // gives hours "0" and minutes "05", 45 gives "0" and "45", 930 gives "09" and
                // "30", and 1405 gives "14" and "05". The resulting strings must equal item values
                // exactly for a selection to happen.
                switch (val1.Length)
                {
                    case 1:
                        hours = "0";
                        min = "0" + val1;
                        break;
                    case 2:
                        hours = "0";
                        min = val1;
                        break;
                    case 3:
                        hours = "0" + val1.Substring(0, 1);
                        min = val1.Substring(1);
                        break;
                    case 4:
                        hours = val1.Substring(0, 2);
                        min = val1.Substring(2);
                        break;
                }
                foreach (Telerik.WebControls.RadComboBoxItem i in this.DDL_Hour.Items)
                {
                    if (i.Value == hours)
                    {
                        i.Selected = true;
                        break;
                    }
                }
                foreach (Telerik.WebControls.RadComboBoxItem m in this.DDL_Minute.Items)
                {
                    if (m.Value == min)
                    {
                        m.Selected = true;
                        break;
                    }
                }
                break;
            }
			default:
				RB_Every.Checked = true;
				break;
		}
		this.DDL_Hour.Enabled = RB_Daily.Checked;
		this.DDL_Minute.Enabled = RB_Daily.Checked;
		this.DDL_Every.Enabled = RB_Every.Checked;
	}

	#region utility functions

	/// <summary>
	/// Text longer than 80 characters becomes the first 57 characters, then "...", then the last
	/// 20, which is exactly 80 characters. For a 100-character path that is characters 0 to 56 and
	/// 80 to 99.
	/// </summary>
	private string ShortenText(string txt)
	{
		if (txt.Length > 80)
		{
			return string.Format("{0}...{1}", txt.Substring(0, 57), txt.Substring(txt.Length - 20));
		}
		return txt;
	}

	private void DisplayUnsavedItems()
	{
		BradaTro.Web.ConfigurationViewMaster master = Master as BradaTro.Web.ConfigurationViewMaster;
		if (master != null)
		{
			master.DisplayUnsavedItems();
		}
		else
		{
			System.Diagnostics.Trace.WriteLine("Error: VM is missing. Load", _cat);
		}
	}
	/// <summary>
	/// One-entry cache, keyed by currentGuid, holding the last queried state. The visibility
	/// helpers call ReadIndexState up to three times for the same row, and only the first call
	/// queries SearchQuery. The page instance, and with it this cache, is created anew on each
	/// request.
	/// </summary>
	private Search.Common.IndexStateUI currentIndState;
	private System.Guid currentGuid;
	private Search.Common.IndexStateUI ReadIndexState(System.Guid dbGuid)
	{
		if(dbGuid != currentGuid)
		{
			
			SearchQuery qq = new SearchQuery();
			currentIndState = qq.GetIndexState(dbGuid);
			currentGuid = dbGuid;
			return currentIndState;
		}
		else
			return currentIndState;
	}

	/// <summary>
	/// Returns a localized label for every index state, not only the rebuilding states. Unknown
	/// states and query errors give Status_Invalid. A malformed guid throws while being parsed,
	/// outside the try, and GetIndexState catches that and keeps "NA".
	/// </summary>
	private string IsRebuilding(string guid)
	{
		Guid gguid;
        //Everything must be run in this user context. 
        string indState;
        using( BradaTro.Ada.Security.AdaCallContext.Enter(true))
		{
			gguid = new Guid (guid);
			try
			{
				
				switch (ReadIndexState(gguid))
				{
					case Search.Common.IndexStateUI.InitialAndBulkIndexing:
						indState = StringsProvider1.GetString(this,"Status_Rebuilding");
						break;

					case Search.Common.IndexStateUI.InitialAndBulkIndexingOnHold:
						indState = StringsProvider1.GetString(this,"Status_Rebuilding_Paused");
						break;

					case Search.Common.IndexStateUI.Merge:
						indState = StringsProvider1.GetString(this,"Status_Merging");
						break;

					case Search.Common.IndexStateUI.MergeOnHold:
						indState = StringsProvider1.GetString(this,"Status_Merging_Paused");
						break;

					case Search.Common.IndexStateUI.Online:
						indState = StringsProvider1.GetString(this,"Status_Online");
						break;

					case Search.Common.IndexStateUI.OnlineOnHold:
						indState = StringsProvider1.GetString(this,"Status_Indexing_Paused");
						break;

					case Search.Common.IndexStateUI.Pending:
						indState = StringsProvider1.GetString(this,"Status_Pending");
						break;

					case Search.Common.IndexStateUI.Create:
						indState = StringsProvider1.GetString(this,"Status_Initialising");
						break;

					case Search.Common.IndexStateUI.Invalid:
						indState = StringsProvider1.GetString(this,"Status_Invalid");
						break;

					default:
						indState = StringsProvider1.GetString(this,"Status_Invalid");
						break;

				}
			}
			catch (Exception)
			{
				indState = StringsProvider1.GetString(this,"Status_Invalid");
			}
		}
		return indState;
	}

	/// <summary>
	/// Any exception thrown by SearchQuery.ResetIndex becomes false. A malformed guid throws before
	/// the try and propagates to the caller.
	/// </summary>
	public bool ResetIndex(string guid)
	{
		SearchQuery sq = new SearchQuery();
		Guid _guid;
		bool retVal;

		using(AdaCallContext.Enter(true))
		{
			_guid = new Guid(guid);
			try
			{
				retVal = sq.ResetIndex(_guid);
			}
			catch (Exception)
			{
				retVal = false;
			}
		}//Ada calls stop here.
		return retVal;
	}

	#endregion

	#region export grid methods
	/// <summary>
	/// When the guid is not in databaseDetails, TryGetValue sets retVal to null, not to an empty
	/// string. Objects that are not IndexData give an empty string.
	/// </summary>
	public string GetArchiveStoreName(Object s)
	{
		string retVal = string.Empty; 

		if (s is BradaTro.CS.IndexData)
		{
			IndexData dbInfo = (BradaTro.CS.IndexData) s;
			databaseDetails.TryGetValue(dbInfo.DatabaseId, out retVal);
        }
				
		return retVal;
	}

	public string GetFullPath(Object s)
	{
		string retVal = string.Empty;

		if ( s is BradaTro.CS.IndexData)
		{
            IndexData dbInfo = (BradaTro.CS.IndexData)s;
            retVal = ShortenText(dbInfo.RootPath);
		}
		
		return retVal;
	}

	/// <summary>
	/// "NA" is returned for objects that are not IndexData and when the state lookup throws.
	/// Inactive indexes always show Status_Invalid without any query being made.
	/// </summary>
	public string GetIndexState(Object s)
	{
		string retVal = StringsProvider1.GetString(this,"NA");
		
		if (s is BradaTro.CS.IndexData)
		{
			BradaTro.CS.IndexData dbInfo = (BradaTro.CS.IndexData) s;

			if (dbInfo.Active)
			{
				try
				{
					retVal = IsRebuilding(dbInfo.DatabaseId);
				}
				catch (Exception ex)
				{
					System.Diagnostics.Trace.WriteLine("Error: Index Rebuilding check failed " + ex.Message, _cat);
				}
			}
			else
			{
				retVal = StringsProvider1.GetString(this,"Status_Invalid");
			}
		}

		return retVal;
	}


	/// <summary>
	/// True for an active index in any state except the three on-hold states, which includes
	/// Pending, Create and Invalid. Any exception hides the button.
	/// </summary>
	public bool RebuildVisible(object s)
	{
		bool retVal = false;

		try
		{

			if (s is BradaTro.CS.IndexData)
			{
				BradaTro.CS.IndexData dbInfo = (BradaTro.CS.IndexData) s;

				if (dbInfo.Active)
				{
					retVal = ReadIndexState(new System.Guid(dbInfo.DatabaseId)) != Search.Common.IndexStateUI.OnlineOnHold &&
						ReadIndexState(new System.Guid(dbInfo.DatabaseId)) != Search.Common.IndexStateUI.InitialAndBulkIndexingOnHold &&
						!(ReadIndexState(new System.Guid(dbInfo.DatabaseId)) == Search.Common.IndexStateUI.MergeOnHold);
				}
			}		
		}
		catch (Exception)
		{}

		return retVal;
	}

	/// <summary>
	/// True only for an active index in Online, InitialAndBulkIndexing or Merge. Together with
	/// ResumeVisible, an active index shows at most one of Pause and Resume.
	/// </summary>
	public bool HoldVisible(object s)
	{
		bool retVal = false;

		try
		{

			if (s is BradaTro.CS.IndexData)
			{
				BradaTro.CS.IndexData dbInfo = (BradaTro.CS.IndexData) s;

				if (dbInfo.Active)
				{
                    SearchQuery sq = new SearchQuery();
					retVal = ReadIndexState(new System.Guid(dbInfo.DatabaseId)) == Search.Common.IndexStateUI.Online ||
						ReadIndexState(new System.Guid(dbInfo.DatabaseId)) == Search.Common.IndexStateUI.InitialAndBulkIndexing ||
						ReadIndexState(new System.Guid(dbInfo.DatabaseId)) == Search.Common.IndexStateUI.Merge;
				}
			}
		}
		catch (Exception)
		{}

		return retVal;
	}

    /// <summary>
    /// True only for an active index in one of the three on-hold states, which are exactly the
    /// states in which RebuildVisible is false.
    /// </summary>
    public bool ResumeVisible(object s)
		{
		bool retVal = false;

		try
		{

			if (s is BradaTro.CS.IndexData)
			{
				BradaTro.CS.IndexData dbInfo = (BradaTro.CS.IndexData) s;

				if (dbInfo.Active)
				{
                    SearchQuery sq = new SearchQuery();
					retVal = ReadIndexState(new System.Guid(dbInfo.DatabaseId)) == Search.Common.IndexStateUI.OnlineOnHold ||
						ReadIndexState(new System.Guid(dbInfo.DatabaseId)) == Search.Common.IndexStateUI.InitialAndBulkIndexingOnHold ||
						ReadIndexState(new System.Guid(dbInfo.DatabaseId)) == Search.Common.IndexStateUI.MergeOnHold;
				}
			}
		}
		catch (Exception)
		{}

		return retVal;
	}
	#endregion
}
