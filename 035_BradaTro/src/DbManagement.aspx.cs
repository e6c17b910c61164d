/*
 * Edits a prioritised pool of databases and the monthly swap schedule that rotates through them,
 * then writes the result into the master page's settings. The pool helper, the audit configuration
 * and the list of pending audit entries are kept as XML in view state. They are rebuilt on every
 * postback before any control event runs. Add, edit, statistics and audit-confirmation dialogs
 * open in popup windows and receive their input as Base64 UTF-16 XML in hidden fields. A dialog's
 * answer returns through the hidden field named by pbControl and a page postback, which Page_Load
 * hands to pbXml_TextChanged. Saving either commits directly or first opens the auditing dialog
 * when pending audit entries exist.
 */
using System;
using System.IO;
using System.Configuration;
using System.Data;
using System.Drawing;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Xml.Serialization;
using System.Security.Principal;
using BradaTro.Ada.Security;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using BradaTro.CS;
using BradaTro.Web;
using Store.Audit;
using Telerik.WebControls;
using LANDETRO.Common.Web.Localization;

/// <summary>
/// Code-behind whose handlers are wired partly in OnInit and partly by name from the markup
/// (Page_Load, PoolDbsDataSource_ObjectCreating, the up/down buttons, Schedule_Changed and the
/// binding helpers at the end).
/// </summary>
public class Pages_DbManagement : System.Web.UI.Page
{
    /// <summary>
    /// List of database objects updated on client site, containing database information representing changes that needs to be applied in server.
    /// </summary>
    List<AuditData> auditData = new List<AuditData>();

    /// <summary>
    /// Trace category
    /// </summary>
    private const string _cat = "ArchiveStoresManagement";

    /// <summary>
    /// View state variable used as pool recipient
    /// </summary>
    private DbManagementHelper csPoolDatabases;

    /// <summary>
    /// View state variable used as auditing recipient
    /// </summary>
    private AuditHelper csAuditing;

    protected System.Web.UI.WebControls.Image imgTop;
    protected Label txtTitle;
    protected StringsProvider StringsProvider1;
    protected Label txtDescription;
    protected StringsProvider StringsProvider2;
    protected Label lblScheduleSettings;
    protected Label lblScheduleSettingsDescription;
    protected CheckBox cbStatus;
    protected Label lbStartMonth;
    protected RadComboBox startMonth;
    protected RadComboBox startYear;
    protected Label lbRecurrencePattern;
    /// <summary>
    /// SaveSchedule reads the selected value of this combo as an integer month interval.
    /// GetScheduleData selects it from the stored Schedule.Month.
    /// </summary>
    protected RadComboBox ltMonth;
    protected RadComboBoxItem ltMonthItem1;
    protected RadComboBoxItem ltMonthItem2;
    protected RadComboBoxItem ltMonthItem3;
    protected RadComboBoxItem ltMonthItem4;
    protected RadComboBoxItem ltMonthItem5;
    protected RadComboBoxItem ltMonthItem6;
    protected RadComboBoxItem ltMonthItem7;
    protected RadComboBoxItem ltMonthItem8;
    protected RadComboBoxItem ltMonthItem9;
    protected RadComboBoxItem ltMonthItem10;
    protected RadComboBoxItem ltMonthItem11;
    protected Label lbMonth;
    protected Label lbNSD;
    protected Label NSD;
    protected RadGrid gridPoolDbs;
    protected System.Web.UI.WebControls.Button btnAdd;
    protected ObjectDataSource PoolDbsDataSource;
    protected System.Web.UI.WebControls.Button postBackButton;
    protected StringsProvider StringsProvider3;
	
	/// <summary>
	/// Form key of the hidden field that the dialog callback fills. It is registered under this
	/// exact name, and Page_Load tests Request.Form under the same name, so both uses must agree.
	/// </summary>
	private const string pbControl = "ctl00_plhContent_newdbs";
	/// <summary>
	/// String.Format template in which doubled braces produce literal script braces. The four
	/// placeholders are hidden-field names, and each function returns that field's value. If the
	/// field lookup is null, GetConfigXml falls back to '' and the others fall back to -1.
	/// </summary>
	private const string configScript = @"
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
	/// WindowCallback stores the dialog's return value in the field named by {0} and then runs {1},
	/// the page's postback reference. The filled field is what later makes Page_Load call
	/// pbXml_TextChanged. pbNow only posts back.
	/// </summary>
	private const string resultScript = @"
				<script language=JavaScript>
                    function WindowCallback(radWindow, returnValue)
                    {{         
						if(document.getElementsByName('{0}')!=null)
							document.getElementsByName('{0}')[0].value = returnValue;
						{1};
					}}
                    function pbNow()
                    {{                        
                        {1};
                    }}
				</script>";
	/// <summary>
	/// Opens the configure dialog with dblocid set to the row's position in the pool, or -1 for a
	/// new database. The position comes back as the third result part and becomes the priority.
	/// </summary>
	private const string configWindowScript = @"<script language=JavaScript>
					openWindow('{0}?dblocid={1}&type=1&dbType={2}');
				</script>";
	/// <summary>
	/// Opens the page passed in {0}; the statistics dialog gets its input from the hidden fields,
	/// not the URL.
	/// </summary>
	private const string statsWindowScript = @"
				<script language=JavaScript>
					openWindow('{0}');
				</script>";
    private const string auditWindowScript = @"
				<script language=JavaScript>
					openWindow('{0}');
				</script>";

    #region UI Property Getters
    /// <summary>
    /// Tooltip texts for the grid's row buttons, called from the markup and looked up by
    /// StringsProvider1 against the grid control.
    /// </summary>
    protected string GetUpBtnTooltip() { return this.StringsProvider1.GetString(gridPoolDbs, "UpBtnTT"); }
    protected string GetDwnBtnTooltip() { return this.StringsProvider1.GetString(gridPoolDbs, "DwnBtnTT"); }
    protected string GetBrowsingAllowedTooltip() { return this.StringsProvider1.GetString(gridPoolDbs, "BrowsingAllowedTT"); }
    protected string GetViewStatisticsTooltip() { return this.StringsProvider1.GetString(gridPoolDbs, "ViewStatisticsTT"); }
    protected string GetEditStoreTooltip() { return this.StringsProvider1.GetString(gridPoolDbs, "EditStoreTT"); }
    protected string GetRemoveStoreTooltip() { return this.StringsProvider1.GetString(gridPoolDbs, "RemoveStoreTT"); }
    #endregion

    #region Initialisation

    /// <summary>
    /// Runs before Page_Load, so the handlers wired here already exist when postback events fire.
    /// Any exception is traced and not rethrown, so base.OnInit is skipped when an earlier step
    /// throws.
    /// </summary>
    protected override void OnInit(EventArgs e)
    {
        try
        {
            ((System.ComponentModel.ISupportInitialize)this.StringsProvider1).BeginInit();
            ((System.ComponentModel.ISupportInitialize)this.StringsProvider1).EndInit();

            ((System.ComponentModel.ISupportInitialize)this.StringsProvider2).BeginInit();
            ((System.ComponentModel.ISupportInitialize)this.StringsProvider2).EndInit();

            ((System.ComponentModel.ISupportInitialize)this.StringsProvider3).BeginInit();
            ((System.ComponentModel.ISupportInitialize)this.StringsProvider3).EndInit();

            this.cbStatus.ToolTip = this.StringsProvider1.GetString("/dbmanagement_aspx.cbStatusToolTip");

            // Without a ConfigurationViewMaster master page, the save and cancel buttons stay
            // unconnected and only a trace line records it.
            BradaTro.Web.ConfigurationViewMaster vm = Master as BradaTro.Web.ConfigurationViewMaster;
            if (vm != null)
            {
                vm.SavePressed += new BradaTro.Web.SaveButtonPressedEventHandler(this.Pages_DbManagement_SavePressed);
                vm.CancelPressed += new BradaTro.Web.CancelButtonPressedEventHandler(this.Pages_DbManagement_CancelPressed);
            }
            else
            { 
                System.Diagnostics.Trace.WriteLine("Error: VM is missing. Init", _cat); 
            }

            this.gridPoolDbs.ItemCommand += new GridCommandEventHandler(this.gridPoolDbs_ItemCommand);
            this.btnAdd.Click += new EventHandler(this.btnAdd_Click);

            base.OnInit(e);
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine("Error: While initialising page, Details: " + ex.Message, _cat);
        }
    }

    /// <summary>
    /// Drops pending audit entries. With the view state key null, the next Page_Load leaves
    /// auditData empty.
    /// </summary>
    private void Pages_DbManagement_CancelPressed(object sender, EventArgs e)
    {
        // Empty auditing data on cancelled settings
        auditData.Clear();
        ViewState["auditing"] = null;
    }

    /// <summary>
    /// On save, pool databases that share a Guid with any Archive Store database block the save
    /// with a warning. When audit configuration and pending audit entries exist, the auditing
    /// dialog opens instead of saving, and its answer ends in Save(true) through pbXml_TextChanged.
    /// Otherwise Save(false) commits right away.
    /// </summary>
    private void Pages_DbManagement_SavePressed(object sender, EventArgs e)
    {
        bool duplicate = false;

        // Checks if dbmanagement has same database with Archive Store/Search Database Table
        using (AdaCallContext.Enter(false))
        {
            BradaTro.Web.ConfigurationViewMaster vm = Master as BradaTro.Web.ConfigurationViewMaster;
            if (vm != null)
            {
                try
                {
                    // Verify Store databases against PoolDatabases
                    for (int i = 0; i < csPoolDatabases.DbManagement.Databases.Length; ++i)
                    {
                        for (int j = 0; j < vm.settings.Store.Databases.Length; ++j)
                        {
                            // The break leaves only the inner loop, but duplicate stays true once
                            // set, so one match is enough to block the save.
                            if (vm.settings.Store.Databases[j].Guid.Equals(csPoolDatabases.DbManagement.Databases[i].Guid))
                            {
                                duplicate = true;
                                break;
                            }
                        }
                    }

                    if (!duplicate)
                    {
                        // Both checks are needed: pending entries matter only when an audit
                        // configuration exists to receive them.
                        if (csAuditing.Audit != null && auditData != null && auditData.Count > 0)
                        {
                            string auditWindowData = string.Format(auditWindowScript, "database_auditing.aspx");

                            // Each payload is UTF-16 text (Encoding.Unicode) encoded as Base64 so
                            // the XML can sit in a hidden field value. pbXml_TextChanged decodes
                            // with the same encoding.
                            byte[] bConfig = Encoding.Unicode.GetBytes(AuditHelper.SaveXml(csAuditing));
                            string xmlConfig = Convert.ToBase64String(bConfig);
                            this.ClientScript.RegisterHiddenField("configXml", xmlConfig);

                            // For the auditing dialog, the field named configId carries the
                            // Archive Stores XML, not an id. Each dialog gives these four field
                            // names its own meaning.
                            bConfig = Encoding.Unicode.GetBytes(ArchiveStoresHelper.SaveXml(new ArchiveStoresHelper(vm.settings.Store, vm.settings.Search)));
                            xmlConfig = Convert.ToBase64String(bConfig);
                            this.ClientScript.RegisterHiddenField("configId", xmlConfig);

                            bConfig = Encoding.Unicode.GetBytes(DbManagementHelper.SaveXml(csPoolDatabases));
                            xmlConfig = Convert.ToBase64String(bConfig);
                            this.ClientScript.RegisterHiddenField("configIndex", xmlConfig);

                            bConfig = Encoding.Unicode.GetBytes(AuditDataHolder.SaveXml(auditData));
                            xmlConfig = Convert.ToBase64String(bConfig);
                            this.ClientScript.RegisterHiddenField("configAudit", xmlConfig);

                            string configValue = string.Format(configScript, "configXml", "configId", "configIndex", "configAudit");
                            this.ClientScript.RegisterClientScriptBlock(typeof(string), "configGet", configValue);
                            this.ClientScript.RegisterStartupScript(typeof(string), "configWindow", auditWindowData);

                            // The field is registered empty, so a postback that comes without a
                            // dialog answer does not trigger pbXml_TextChanged.
                            this.ClientScript.RegisterHiddenField(pbControl, "");
                            // Returns the client script that posts the page back to itself with an
                            // empty argument. resultScript inserts it into both callback
                            // functions.
                            string postBackRef = this.ClientScript.GetPostBackEventReference(this, "");
                            string postBackScript = string.Format(resultScript, pbControl, postBackRef);
                            this.ClientScript.RegisterClientScriptBlock(typeof(string), "configResults", postBackScript);
                        }
                        else
                        {
                            Save(false);
                        }
                    }
                    else
                    {
                        vm.DisplayWarningMessage(StringsProvider1.GetString(this, "DatabaseExistsWarning"));
                    }
                }
                catch (Exception ex)
                {
                    vm.DisplayException(ex);
                }
            }
            else 
            { 
                System.Diagnostics.Trace.WriteLine("Error: VM is missing. Save", _cat);
            }
        }
    }

    /*
     * Performs initialization actions for the DB Management user interface.
     */
	protected void Page_Load(object sender, System.EventArgs e)
	{

		// Only the first request builds state from the master's settings. Postbacks rebuild it
		// from view state instead, so edits made earlier survive until Save or Cancel.
		if(!Page.IsPostBack)
		{
			ConfigurationViewMaster vm = this.Master as ConfigurationViewMaster;
			if( vm != null )
			{
                using (AdaCallContext.Enter(false))
                {
                    this.csPoolDatabases = new DbManagementHelper(vm.settings.DbManagement);
                    // A missing audit section becomes an empty CSAuditing, so csAuditing is never
                    // left without a configuration to wrap.
                    CSAuditing cfgAuditing = (vm.settings.Auditing != null) ? vm.settings.Auditing : new CSAuditing();
                    this.csAuditing = new AuditHelper(cfgAuditing);                        
                }
			}
			else
			{
				System.Diagnostics.Trace.WriteLine("Error: VM is missing. Load", _cat);
			}

            // Store Work information
            this.ViewState["pool"] = DbManagementHelper.SaveXml(csPoolDatabases);
            this.ViewState["auditing"] = AuditDataHolder.SaveXml(auditData);
            this.ViewState["csAuditing"] = AuditHelper.SaveXml(csAuditing);

            // Create Month - Month Name Dictionary
            Dictionary<int, string> dmy = new Dictionary<int, string>();

            // Regional Settings of Machine Culture
            System.Globalization.DateTimeFormatInfo dtfi = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat;

            // Retrieve Month Name from DateTimeFormatInfo.MonthNames Property
            string[] str = dtfi.MonthNames;
            // MonthNames has 13 entries, the last being empty in 12-month calendars. Starting at 1
            // and stopping before Length maps keys 1 to 12 onto names 0 to 11, so key 3 gets the
            // third month's name.
            for (int i = 1; i < str.Length; ++i)
            {
                dmy.Add(i, str[(i - 1)]);
            }

            // Use Dictionary as ComboBox's DataSource
            this.startMonth.DataSource = dmy;
            // The dictionary is bound as KeyValuePair items, so the shown text is the month name
            // and the value is the month number. That lets the current month be selected with
            // DateTime.Now.Month.ToString().
            this.startMonth.DataTextField = "Value";
            this.startMonth.DataValueField = "Key";
            this.startMonth.DataBind();
            this.startMonth.SelectedValue = DateTime.Now.Month.ToString();

            // Allow year entries from two years before up to five years after the current year
            this.startYear.Items.Clear();
            // Adds eight years, from two before to five after the current year. A stored start
            // year outside this range cannot be selected by GetScheduleData.
            for(int i = -2; i < 6; ++i)
            {
                string yr = DateTime.Now.AddYears(i).Year.ToString();
                this.startYear.Items.Add(new Telerik.WebControls.RadComboBoxItem(yr, yr));
            }

            // Select Current Year as Default
            this.startYear.SelectedValue = DateTime.Now.Year.ToString();

            // Replaces the defaults just set with the stored schedule, when one exists.
            this.GetScheduleData();      
		}
		else
		{
            // Retrieve works from viewstate
            if (this.ViewState["pool"] != null)
                this.csPoolDatabases = DbManagementHelper.LoadXml(this.ViewState["pool"].ToString());
            // A key set to null (after cancel or an auditing save) is skipped, so auditData stays
            // as the empty list its field initialiser made.
            if (this.ViewState["auditing"] != null)
                this.auditData = AuditDataHolder.LoadXml(this.ViewState["auditing"].ToString());
            if (this.ViewState["csAuditing"] != null)
                this.csAuditing = AuditHelper.LoadXml(this.ViewState["csAuditing"].ToString());

			// A non-empty value means a dialog's WindowCallback wrote its answer before posting
			// back.
			if( Request.Form[ pbControl ] != null && Request.Form[ pbControl ].Length != 0 )
			{
				this.pbXml_TextChanged( null, null );
			}

			// Page_Load runs before postback control events, so the combo selections are copied
			// into the pool's schedule before SavePressed or any grid handler reads or saves it.
			this.SaveSchedule();
		}
	}

	/// <summary>
	/// Gives the data source the page's own helper instance, so the grid shows the in-memory edits
	/// and not a freshly created object.
	/// </summary>
	protected void PoolDbsDataSource_ObjectCreating(object sender, ObjectDataSourceEventArgs e)
	{
		e.ObjectInstance = this.csPoolDatabases;
	}
    #endregion

    #region Grid
    protected void gridPoolDbs_ItemCommand(object source, GridCommandEventArgs e)
	{
		string guid = String.Empty;
		int i;
		PoolDatabase pdb;

        // Each case first turns the grid row into a pool position through the row's Guid data key.
        // A Guid missing from the pool throws.
        switch (e.CommandName)
        {
            case "Delete":
                {
                    // Refreshes the session's database names and audit cache, because the audit
                    // lookup below reads Session["auditDetails"].
                    this.SetSessionDetails();

                    AuditDetails ad = null;
                    string sAuditableConfig = string.Empty;
                    SqlConfiguration sqlconfig = null;

                    // The command acts on the row whose button raised it.
                    guid = gridPoolDbs.MasterTableView.DataKeyValues[e.Item.ItemIndex]["Guid"].ToString();
                    i = this.csPoolDatabases.FindByGuid(guid);

                    if (i < 0)
                        throw new ArgumentOutOfRangeException();

                    pdb = this.csPoolDatabases.GetPoolDatabases()[i];

                    // Removes both the pool entry and its search index entry with the same Guid,
                    // keeping the two lists paired.
                    this.csPoolDatabases.DeletePoolDatabase(guid);
                    this.csPoolDatabases.DeleteIndex(guid);

                    using (AdaCallContext.Enter(false))
                    {
                        Dictionary<string, AuditDetails> audits = (Dictionary<string, AuditDetails>)Session["auditDetails"];

                        // Check if database is a SQL database
                        if (pdb.MetaEngine == BradaTro.CS.MetaDbEngine.MsSql && audits != null)
                        {
                            Config dbconfig = Config.LoadXml(pdb.ConfigArchive.OuterXml);
                            sqlconfig = dbconfig.SqlConfiguration;

                            // Uses the same "(localhost)" key as SetSessionDetails for an empty
                            // server name. Without that match, local servers would never be found.
                            if (audits.TryGetValue(string.IsNullOrEmpty(sqlconfig.ServerName) ? "(localhost)" : sqlconfig.ServerName, out ad))
                            {
                                // Builds a connection config for the server's audit database, with
                                // empty login and password and Windows impersonation. The audit
                                // database name comes from the cached details, not from the
                                // deleted store.
                                sAuditableConfig = string.Format("<Config xmlns=\"http://www.landetro.com/bradatro\">" +
                                                                     "<SqlDatabase>" +
                                                                     "<Server>{0}</Server>" +
                                                                         "<DB>{1}</DB>" +
                                                                         "<Login>{2}</Login>" +
                                                                         "<Password>{3}</Password>" +
                                                                         "<AuthenticationType>{4}</AuthenticationType>" +
                                                                     "</SqlDatabase>" +
                                                                  "</Config>",
                                                                   sqlconfig.Server, ad.Database, string.Empty, string.Empty, SqlAuthentication.WindowsImpersonation.ToString()
                                                                   );

                                if (ad.Enabled)
                                {
                                    AuditData audit = new AuditData(sqlconfig.ServerName, sAuditableConfig);

                                    // The entry is added when BinarySearch with ServerComparer
                                    // returns a negative result, meaning it found no matching
                                    // entry.
                                    if (auditData.BinarySearch(audit, new ServerComparer()) < 0)
                                    {
                                        auditData.Add(audit);
                                    }
                                }
                            }
                        }
                    }

                    // Persists the shortened pool and any new audit entry to view state and
                    // redraws the grid.
                    this.StoreAndRebind();

                    break;
                }
            case "Configure":
                {
                    gridPoolDbs_EditCommand(source, e);
                    break;
                }
            // Opens the statistics dialog with a partial copy of the store (no Guid, Description,
            // ReadOnly or Retention). configId holds the Guid, configIndex holds the index root
            // path and configAudit is empty. No callback field is registered, so this dialog
            // returns nothing to the page.
            case "Stats":
                {
                    guid = gridPoolDbs.MasterTableView.DataKeyValues[e.Item.ItemIndex]["Guid"].ToString();
                    i = this.csPoolDatabases.FindByGuid(guid);

                    if (i < 0)
                        throw new ArgumentOutOfRangeException();

                    pdb = this.csPoolDatabases.GetPoolDatabases()[i];

                    // Make Database as PoolDatabase for Archive Stores / Db Management
                    Database db = new Database();
                    db.DatabaseType = pdb.DatabaseType;
                    db.DatabaseName = pdb.DatabaseName;
                    db.Visible = pdb.Visible;
                    db.ConfigArchive = pdb.ConfigArchive;
                    db.ConfigBrowse = pdb.ConfigBrowse;
                    db.MessageType = pdb.MessageType;
                    db.MetaEngine = pdb.MetaEngine;

                    // Convert Database to XML
                    byte[] b = Encoding.Unicode.GetBytes(Database.SaveXml(db));
                    string xml = Convert.ToBase64String(b);
                    string windowData = string.Format(statsWindowScript, "database_statistics.aspx");

                    // Register Variables
                    this.ClientScript.RegisterHiddenField("configXml", xml);
                    this.ClientScript.RegisterHiddenField("configId", guid);
                    this.ClientScript.RegisterHiddenField("configIndex", GetIndexPathByGuid(guid));
                    this.ClientScript.RegisterHiddenField("configAudit", string.Empty);
                    string configValue = string.Format(configScript, "configXml", "configId", "configIndex", "configAudit");
                    this.ClientScript.RegisterClientScriptBlock(typeof(string), "configGet", configValue);


                    this.ClientScript.RegisterStartupScript(typeof(string), "statsWindow", windowData);
                    break;
                }
            default:
                break;
        }
	}

	/// <summary>
	/// Opens the configure dialog for an existing store. It sends a full copy of the pool entry as
	/// a Database, the pending audit list and the entry's search index. The dialog answer later
	/// goes through pbXml_TextChanged.
	/// </summary>
	protected void gridPoolDbs_EditCommand(object source, GridCommandEventArgs e)
	{
        this.SetSessionDetails();

        string guid = gridPoolDbs.MasterTableView.DataKeyValues[e.Item.ItemIndex]["Guid"].ToString();
        int i = this.csPoolDatabases.FindByGuid(guid);

        if (i < 0)
            throw new ArgumentOutOfRangeException();

        PoolDatabase pdb = this.csPoolDatabases.GetPoolDatabases()[i];

        // Make Database as PoolDatabase for Archive Stores / Db Management
        Database db = new Database();
        db.ConfigArchive = pdb.ConfigArchive;
        db.ConfigBrowse = pdb.ConfigBrowse;
        db.DatabaseName = pdb.DatabaseName;
        db.DatabaseType = pdb.DatabaseType;
        db.Description = pdb.Description;
        db.Guid = pdb.Guid;
        db.MessageType = pdb.MessageType;
        db.MetaEngine = pdb.MetaEngine;
        db.ReadOnly = pdb.ReadOnly;
        db.Retention = pdb.Retention;
        db.Visible = pdb.Visible;

        // Convert Database to XML
        byte[] b = Encoding.Unicode.GetBytes(Database.SaveXml(db));
        string xml = Convert.ToBase64String(b);
        // i is the entry's position in the pool list. On return it arrives as the id and becomes
        // priority i + 1, so the third row (i = 2) keeps priority 3.
        string windowData = string.Format(configWindowScript, "databases_configure.aspx", i, db.DatabaseType.ToString());

        // Register Hidden Fields as Variables for Callback
        this.ClientScript.RegisterHiddenField("configXml", xml);
        this.ClientScript.RegisterHiddenField("configId", guid);

        // Register Audit Data
        b = Encoding.Unicode.GetBytes(AuditDataHolder.SaveXml(auditData));
        xml = Convert.ToBase64String(b);
        this.ClientScript.RegisterHiddenField("configAudit", xml);

        // Save Index Information
        i = this.csPoolDatabases.FindIndexByGuid(guid);
        IndexData index = this.csPoolDatabases.GetIndexes()[i];
        b = Encoding.Unicode.GetBytes(SearchIndexHolder.SaveXml(index));
        xml = Convert.ToBase64String(b);
        this.ClientScript.RegisterHiddenField("configIndex", xml);

        // Register Start up scripts
        string configValue = string.Format(configScript, "configXml", "configId", "configIndex", "configAudit");
        this.ClientScript.RegisterClientScriptBlock(typeof(string), "configGet", configValue);
        this.ClientScript.RegisterStartupScript(typeof(string), "configWindow", windowData);

        // Register Page Post Back and Reference for getting callback data
        this.ClientScript.RegisterHiddenField(pbControl, "");
        string postBackRef = this.ClientScript.GetPostBackEventReference(this, "");
        string postBackScript = string.Format(resultScript, pbControl, postBackRef);
        this.ClientScript.RegisterClientScriptBlock(typeof(string), "configResults", postBackScript);
	}

	protected void btnAdd_Click(object sender, System.EventArgs e)
	{
        this.SetSessionDetails();

        // dblocid -1 marks a new store. pbXml_TextChanged then gives it a priority one past the
        // current count. configXml is empty because there is nothing to edit yet.
        string windowData = string.Format(configWindowScript, "databases_configure.aspx", "-1", "");

        // Register Hidden Fields as Variables for Callback
        this.ClientScript.RegisterHiddenField("configXml", "");
        this.ClientScript.RegisterHiddenField("configId", "");
        this.ClientScript.RegisterHiddenField("configIndex", "");
        byte[] b = Encoding.Unicode.GetBytes(AuditDataHolder.SaveXml(auditData));
        string xml = Convert.ToBase64String(b);
        this.ClientScript.RegisterHiddenField("configAudit", xml);

        // Register Start up scripts
        string configValue = string.Format(configScript, "configXml", "configId", "configIndex", "configAudit");
        this.ClientScript.RegisterClientScriptBlock(typeof(string), "configGet", configValue);
        this.ClientScript.RegisterStartupScript(typeof(string), "configWindow", windowData);

        // Register Page Post Back and Reference for getting callback data
        this.ClientScript.RegisterHiddenField(pbControl, "");
        string postBackRef = this.ClientScript.GetPostBackEventReference(this, "");
        string postBackScript = string.Format(resultScript, pbControl, postBackRef);
        this.ClientScript.RegisterClientScriptBlock(typeof(string), "configResults", postBackScript);
    }

	/// <summary>
	/// Moves the first selected row up one place. Row 0 is left alone. After the rebind, the row's
	/// new position (index - 1) is selected again so the selection follows the moved item.
	/// </summary>
	protected void btnUp_Click(object sender, ImageClickEventArgs e)
	{
        if (gridPoolDbs.SelectedItems != null && gridPoolDbs.SelectedItems.Count != 0)
        {
            int index = gridPoolDbs.SelectedItems[0].ItemIndex;
            if (gridPoolDbs.MasterTableView.DataKeyValues[gridPoolDbs.SelectedItems[0].ItemIndex]["Guid"] != null
                && index > 0)
            {
                this.csPoolDatabases.MoveDbUp
                    (gridPoolDbs.MasterTableView.DataKeyValues[gridPoolDbs.SelectedItems[0].ItemIndex]["Guid"].ToString());
                this.StoreAndRebind();
                if ((index - 1) >= 0)
                {
                    gridPoolDbs.Items[(index - 1)].Selected = true;
                }
            }
        }
	}

	/// <summary>
	/// Mirror of btnUp_Click. The last row cannot move down, and after the move the selection is
	/// set to index + 1.
	/// </summary>
	protected void btnDown_Click(object sender, System.Web.UI.ImageClickEventArgs e)
	{
        if (gridPoolDbs.SelectedItems != null && gridPoolDbs.SelectedItems.Count != 0)
        {
            int index = gridPoolDbs.SelectedItems[0].ItemIndex;
            if (gridPoolDbs.MasterTableView.DataKeyValues[gridPoolDbs.SelectedItems[0].ItemIndex]["Guid"] != null
                && index < (gridPoolDbs.Items.Count - 1))
            {
                this.csPoolDatabases.MoveDbDown
                    (gridPoolDbs.MasterTableView.DataKeyValues[gridPoolDbs.SelectedItems[0].ItemIndex]["Guid"].ToString());
                this.StoreAndRebind();
                if ((index + 1) < gridPoolDbs.Items.Count)
                {
                    gridPoolDbs.Items[(index + 1)].Selected = true;
                }
            }
        }
	}
    #endregion

    #region Event Handlers
	/// <summary>
	/// Applies a dialog's answer taken from the pbControl form field. A non-empty store XML comes
	/// from the configure dialog and updates the pool and its index. An empty store XML comes from
	/// the auditing dialog and leads to Save(true).
	/// </summary>
	protected void pbXml_TextChanged(object sender, System.EventArgs e)
	{
        PoolDatabase pdb = null;
        Database db = null;
        IndexData index = null;

		try
		{
			// Base64 text contains no commas, so the separator cannot occur inside a part.
			string[] result = Request.Form[pbControl].Split(new char[]{','});
            string xmlData;

            // The posted value is a comma-separated list read by position: [0] the store XML, [1]
            // the index or auditing XML, [2] the grid id, [3] the audit data. Each part is Base64
            // of UTF-16 text, matching the Encoding.Unicode used when the page sends data out. A
            // value with fewer than four parts throws here, and the catch below traces and
            // displays the error.
            byte[] b = Convert.FromBase64String(result[3]);
            xmlData = Encoding.Unicode.GetString(b);

            // Audit data is read before the branch, so both dialog paths replace the pending list
            // with the dialog's version.
            auditData = AuditDataHolder.LoadXml(xmlData); 

			// Decode Base64 to XML String
            b = Convert.FromBase64String(result[0]);
			xmlData = Encoding.Unicode.GetString(b);
            // Empty store XML tells the auditing dialog's answer apart from the configure
            // dialog's.
            if (!String.IsNullOrEmpty(xmlData))
            {
                db = Database.LoadXml(xmlData);

                // Convert Database to Pool Database
                pdb = new PoolDatabase();
                pdb.ConfigArchive = db.ConfigArchive;
                pdb.ConfigBrowse = db.ConfigBrowse;
                pdb.DatabaseName = db.DatabaseName;
                pdb.DatabaseType = db.DatabaseType;
                pdb.Description = db.Description;
                pdb.Guid = db.Guid;
                pdb.MessageType = db.MessageType;
                pdb.MetaEngine = db.MetaEngine;
                pdb.ReadOnly = db.ReadOnly;
                pdb.Retention = db.Retention;
                pdb.Visible = db.Visible;

                // If the id passed back is -1, then that means we're
                // Adding a new datasource, so set the priority to be 1 greater than the number
                // of defined datasources.
                int id = Convert.ToInt32(result[2]);
                if (id == -1)
                {
                    pdb.Priority = csPoolDatabases.DbManagement.Databases.Length + 1;
                }
                else
                {
                   pdb.Priority = id + 1;
                }
                this.csPoolDatabases.UpdatePoolDatabase(pdb);

                // Decode Base64 to XML String
                b = Convert.FromBase64String(result[1]);
                xmlData = Encoding.Unicode.GetString(b);
                index = SearchIndexHolder.LoadXml(xmlData);
                // Every index coming back from the dialog is stored as inactive, whatever the
                // dialog set.
                index.Active = false;

                // The index is keyed by the Guid of the store returned from the dialog.
                this.csPoolDatabases.UpdateIndex(index, pdb.Guid);
                this.StoreAndRebind();
            }
            else
            {
                using (AdaCallContext.Enter(false))
                {
                    // Decode Base64 to XML String
                    b = Convert.FromBase64String(result[1]);
                    xmlData = Encoding.Unicode.GetString(b);
                    // Here the second part is the audit configuration XML. Save(true) writes it
                    // and the pool into the master's settings.
                    this.csAuditing = AuditHelper.LoadXml(xmlData);

                    Save(true);
                }
            }

		}
		catch(Exception ex)
		{
			System.Diagnostics.Trace.WriteLine(string.Format("Error: Failed to update settings: {0}",ex.Message), _cat);
			BradaTro.Web.ConfigurationViewMaster vm = this.Master as BradaTro.Web.ConfigurationViewMaster;
			if (vm != null)
				vm.DisplayException(ex);
		}
	}

	/// <summary>
	/// SaveSchedule already copied the new selections during Page_Load, so rebinding shows the
	/// recalculated swap dates in the header and grid.
	/// </summary>
	protected void Schedule_Changed(object sender, System.EventArgs e)
	{
		this.StoreAndRebind();
	}
	#endregion

    #region Helper Functions
    /*
     * Saves view state information and rebind page information.
     */
	private void StoreAndRebind()
	{
		// The pool and audit list are written back to view state here. Any handler that changes
		// them calls this method so the next postback does not lose the change.
		this.ViewState["pool"] = DbManagementHelper.SaveXml(this.csPoolDatabases);
        // Save Audit Data
        ViewState["auditing"] = AuditDataHolder.SaveXml(auditData);
		
		this.gridPoolDbs.Rebind();
		BradaTro.Web.ConfigurationViewMaster vm = this.Master as BradaTro.Web.ConfigurationViewMaster;

		if( vm != null )
        {
            using (AdaCallContext.Enter(false))
            {
                // With pending audit entries, the message warns that saving will involve the
                // auditing step. Otherwise the master only marks unsaved items.
                if (csAuditing.Audit != null && auditData != null && auditData.Count > 0)
                {
                    vm.DisplayMessage(StringsProvider1.GetString(this, "UnsavedSettingsWarning"));
                }
                else
                {
                    vm.DisplayUnsavedItems();
                }
            }
        }
		else
		{
			System.Diagnostics.Trace.WriteLine("Error: VM is missing. Store and bind", _cat);
		}

		this.GetScheduleData();
    }
    #endregion

    #region Scheduling setting and retrieving
    /// <summary>
	/// Summary:
	/// Calculates the next swap date of the db management
	/// and displays the result in NSD.Text
	/// </summary>
	private void GetScheduleData()
	{
        // Get NextSwapDate
        if (csPoolDatabases.DbManagement.NextSwapDate != "" && csPoolDatabases.DbManagement.NextSwapDate != null 
            && Convert.ToBoolean(csPoolDatabases.DbManagement.Enabled))
        {
            // The "D" format gives the current culture's long date pattern.
            this.NSD.Text = Convert.ToDateTime(csPoolDatabases.DbManagement.NextSwapDate).ToString("D");
        }
        else
        {
            this.NSD.Text = this.StringsProvider1.GetString(this, "ItemNotSet");
        }
        

        // Get Enable/Disable setting
		this.cbStatus.Checked = Convert.ToBoolean(csPoolDatabases.DbManagement.Enabled);

        // A stored interval of 0 is treated as no schedule, leaving the current-month defaults
        // from Page_Load in place.
        if (csPoolDatabases.DbManagement.Schedule.Month != 0)
		{
            this.startMonth.SelectedValue = Convert.ToDateTime(csPoolDatabases.DbManagement.Schedule.StartDate).Month.ToString();
            this.ltMonth.SelectedValue = csPoolDatabases.DbManagement.Schedule.Month.ToString();				
		}

        // Get settings depend on start date
        if (csPoolDatabases.DbManagement.Schedule.StartDate != null && csPoolDatabases.DbManagement.Schedule.StartDate != "")
        {
            this.startYear.SelectedValue = Convert.ToDateTime(csPoolDatabases.DbManagement.Schedule.StartDate).Year.ToString();
        }

        // Start up enable/disable database grid with/without database
        this.startMonth.Enabled = Convert.ToBoolean(csPoolDatabases.DbManagement.Enabled);
        this.startYear.Enabled = Convert.ToBoolean(csPoolDatabases.DbManagement.Enabled);
        this.ltMonth.Enabled = Convert.ToBoolean(csPoolDatabases.DbManagement.Enabled);
        this.NSD.Enabled = Convert.ToBoolean(csPoolDatabases.DbManagement.Enabled);
        this.lbStartMonth.Enabled = Convert.ToBoolean(csPoolDatabases.DbManagement.Enabled);
        this.lbRecurrencePattern.Enabled = Convert.ToBoolean(csPoolDatabases.DbManagement.Enabled);
        this.lbMonth.Enabled = Convert.ToBoolean(csPoolDatabases.DbManagement.Enabled);
        this.lbNSD.Enabled = Convert.ToBoolean(csPoolDatabases.DbManagement.Enabled);


        // An empty pool overrides the settings above. The checkbox itself is disabled and
        // unchecked, and the date shows "ItemNotSet", because there is nothing to swap.
        if (csPoolDatabases.DbManagement.Databases.Length == 0)
        {
            this.cbStatus.Enabled = false;

            this.startMonth.Enabled = false;
            this.startYear.Enabled = false;
            this.ltMonth.Enabled = false;
            this.cbStatus.Checked = false;
            this.NSD.Enabled = false;
            this.NSD.Text = this.StringsProvider1.GetString(this, "ItemNotSet");
            this.lbStartMonth.Enabled = false;
            this.lbRecurrencePattern.Enabled = false;
            this.lbMonth.Enabled = false;
            this.lbNSD.Enabled = false;
        }
        else
        {
            this.cbStatus.Enabled = true;
        }
   }

	/// <summary>
	/// Summary: 
	/// Updates the database of the next swap date
	/// and the enabling of the database management
	/// </summary>
	private void SaveSchedule()
	{
        // The interval and start date come from the combos on every postback. StartDate has no
        // zero padding because the month value is the integer key, for example month 3 gives
        // "-3-01".
        this.csPoolDatabases.DbManagement.Schedule.Month = Convert.ToInt32(ltMonth.SelectedValue);
        this.csPoolDatabases.DbManagement.Schedule.StartDate = 
            string.Format("{0}-{1}-01", this.startYear.SelectedValue, this.startMonth.SelectedValue);

        string date = string.Format("{0}-{1}-01 {2}", this.startYear.SelectedValue, this.startMonth.SelectedValue, this.csPoolDatabases.DbManagement.Schedule.StartTime);
        // The day argument is fixed at 1, so swaps fall on the first of a month. The escaped colon
        // in the format is a literal ':' and not the culture's time separator.
        this.csPoolDatabases.DbManagement.NextSwapDate = 
            this.GenerateNextSwapDate(Convert.ToDateTime(date), 1, Convert.ToInt32(ltMonth.SelectedValue)).
                    ToString("yyyy-MM-dd HH\\:mm");
        // Stored as the text of the checkbox state, "True" or "False", which GetScheduleData and
        // GetNextSwapDate parse back.
        this.csPoolDatabases.DbManagement.Enabled = this.cbStatus.Checked.ToString();
	}

    /// <summary>
    /// Summary: 
    /// Calculates next swap date.
    /// </summary>
    private DateTime GenerateNextSwapDate(DateTime Date, int Day, int Month)
    {
        DateTime dt = DateTime.Now;
        // Comparing against now formatted to minutes drops seconds, so a date equal to the current
        // minute counts as not in the future for this test but is accepted by the final check.
        if (Date.CompareTo(Convert.ToDateTime(dt.ToString("yyyy-MM-dd HH:mm"))) <= 0
            && (Day <= Date.Day || Day > DateTime.DaysInMonth(Date.Year, Date.Month)))
        {
            Date = Date.AddMonths(Month);
        }
        else
        {
            // If the Day inputted is Greater than the day of Date
            // If the Day inputted is Lesser than the day of Date                
            if (Day > Date.Day)
            {
                Date = Date.AddMonths(Month - 1);
            }
            else if (Day < Date.Day)
            {
                Date = Date.AddMonths(Month);
            }
        }

        // The Day inputted does not exceed the last day of the month
        if (DateTime.DaysInMonth(Date.Year, Date.Month) < Day)
        {
            Date = new DateTime(Date.Year, Date.Month, DateTime.DaysInMonth(Date.Year, Date.Month), Date.Hour, Date.Minute, Date.Second);
        }
        else
        {
            Date = new DateTime(Date.Year, Date.Month, Day, Date.Hour, Date.Minute, Date.Second);
        }

        if (Date.CompareTo(Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd HH:mm"))) >= 0)
        {
            return Date;
        }
        else
        {
            return GenerateNextSwapDate(Date, Day, Month);
        }
    }
    #endregion

    #region UI Helper Functions
    /// <summary>
    /// Texts over 60 characters become the first 35, "..." and the last 20, so a 100-character path
    /// shows as 58 characters, keeping both its start and its file name.
    /// </summary>
    private string ShortenText(string txt)
    {
        if (txt.Length > 60)
        {
            return string.Format("{0}...{1}", txt.Substring(0, 35), txt.Substring(txt.Length - 20));
        }
        return txt;
    }
    #endregion

    #region Configuration Saving and Auditing
    /// <summary>
    /// Copies the pool, and when updateAuditing is true also the audit configuration, into the
    /// master page's settings. Each old value is captured before it is replaced, so
    /// LogConfigurationAction receives the new and the previous setting.
    /// </summary>
    private void Save(bool updateAuditing)
    {
        // Compile the settings and save
        BradaTro.Web.ConfigurationViewMaster vm = this.Master as BradaTro.Web.ConfigurationViewMaster;
        if (vm != null)
        {
            using (AuditWrapper audit = new AuditWrapper(Context, ViewState))
            {
                CSDbPool dbSettings = vm.settings.DbManagement;
                vm.settings.DbManagement = this.csPoolDatabases.DbManagement;

                audit.LogConfigurationAction(csPoolDatabases.DbManagement, dbSettings, CSType.Pool);

                // saves auditing properties
                if (updateAuditing)                    
                {
                    CSAuditing auditSettings = vm.settings.Auditing;
                    vm.settings.Auditing = this.csAuditing.Audit;

                    audit.LogConfigurationAction(csAuditing.Audit, auditSettings, CSType.Auditing);
                    // Empty auditing data once the settings are saved
                    auditData.Clear();
                    // Clearing the key stops the next Page_Load from reloading entries that are
                    // now saved.
                    ViewState["auditing"] = null;
                }
            }

            vm.DisplaySaveSuccess();
        }
        else
        {
            System.Diagnostics.Trace.WriteLine("Error: VM is missing. Save", _cat);
        }
    }

    /// <summary>
    /// Puts two lookups into session for the dialogs and the delete handler: Guid to database name
    /// for pool and Archive Store databases, and audit details keyed by server name. Dictionary.Add
    /// throws ArgumentException when a Guid appears in both lists, or when two audit databases
    /// share a server key.
    /// </summary>
    private void SetSessionDetails()
    {
        BradaTro.Web.ConfigurationViewMaster vm = this.Master as BradaTro.Web.ConfigurationViewMaster;
        if (vm != null)
        {
            List<PoolDatabase> poolDatabases = this.csPoolDatabases.GetPoolDatabases();
            Dictionary<string, string> databases = new Dictionary<string, string>();
            foreach (PoolDatabase pd in poolDatabases)
            {
                databases.Add(pd.Guid, pd.DatabaseName);
            }
            foreach (BradaTro.CS.Database db in vm.settings.Store.Databases)
            {
                databases.Add(db.Guid, db.DatabaseName);
            }

            Session["databases"] = databases;

            if (vm.settings.Auditing != null)
            {
                // Caching of Auditing configuration of Database Server/s
                Dictionary<string, AuditDetails> audits = new Dictionary<string, AuditDetails>();
                SqlConfiguration sql = null;
                AuditType auditType = AuditType.MsSql;

                // Each audit database is keyed by its server name, or "(localhost)" when that is
                // empty, matching the lookup in the grid's Delete case.
                if (vm.settings.Auditing.Databases.Length > 0)
                {
                    foreach (AuditDatabase audit in vm.settings.Auditing.Databases)
                    {
                        switch (audit.DatabaseType)
                        {
                            case DatabaseType.MsSql:
                                auditType = AuditType.MsSql;
                                break;
                            case DatabaseType.FireBird:
                                auditType = AuditType.FireBird;
                                break;
                            default:
                                auditType = AuditType.None;
                                break;
                        }

                        sql = Config.LoadXml(audit.ConfigArchive.OuterXml).SqlConfiguration;
                        audits.Add(
                            string.IsNullOrEmpty(sql.ServerName) ? "(localhost)" : sql.ServerName,
                            new AuditDetails(audit.Enabled, sql.Database, auditType)
                            );
                    }
                }

                Session["auditDetails"] = audits;
            }
            else
            {
                // A null cache makes the Delete case skip audit collection.
                Session["auditDetails"] = null;
            }
        }
        else
        {
            System.Diagnostics.Trace.WriteLine("Error: this.vm is missing. Store and bind", _cat);
        }
    }

    /// <summary>
    /// Returns the root path of the first index whose DatabaseId matches the Guid, ignoring case,
    /// or "" when none matches. It reads the pool's Indexes directly.
    /// </summary>
    private string GetIndexPathByGuid(string guid)
    {
        foreach (IndexData id in csPoolDatabases.DbManagement.Indexes)
        {
            if (id.DatabaseId.Equals(guid, StringComparison.InvariantCultureIgnoreCase))
                return id.RootPath;
        }
        return "";
    }
    #endregion

    #region Methods called from .aspx
    /// <summary>
    /// Grid binding helper that describes where a pool database's data lives. ConfigArchive is
    /// deserialised as Config and the parts present are joined through localised format strings:
    /// server ("(localhost)" when empty), database, file and file-system binary path. Objects that
    /// are not PoolDatabase give "".
    /// </summary>
    public string GetDatabaseLocationColumn(object s)
    {
        if (s is PoolDatabase)
        {
            PoolDatabase pdb = ((PoolDatabase)s);
            StringBuilder sb = new StringBuilder();
            XmlSerializer serializer = new XmlSerializer(typeof(Config));
            StringReader sr = new StringReader(pdb.ConfigArchive.OuterXml);

            Config c = (Config)serializer.Deserialize(sr);

            if (c.SqlConfiguration != null)
            {
                SqlConfiguration s1 = c.SqlConfiguration;
                if (s1.Server != null)
                {
                    sb.AppendFormat(this.StringsProvider1.GetString(this, "Server"), ((s1.Server == "") ? "(localhost)" : s1.Server));
                }
                if (s1.Database != null)
                {
                    sb.AppendFormat(this.StringsProvider1.GetString(this, "Database"), s1.Database);
                }
                // A file-based database uses the same "Database" label, with its path shortened by
                // ShortenText.
                if (s1.File != null && s1.File != "")
                {
                    sb.AppendFormat(this.StringsProvider1.GetString(this, "Database"), ShortenText(s1.File));
                }
            }

            if (c.FileSystem != null)
            {
                FSConfiguration fs = c.FileSystem;
                sb.AppendFormat(this.StringsProvider1.GetString(this, "BinaryPath"), ShortenText(fs.BinaryPath));
            }

            return sb.ToString();
        }
        return "";
    }

    /// <summary>
    /// Grid binding helper giving a row's swap date: the pool's NextSwapDate plus Schedule.Month ×
    /// (Priority − 1) months. With a 3-month interval, priority 1 swaps on the stored date and
    /// priority 3 swaps six months later. The tooltip uses the long "D" pattern and the cell uses
    /// the short "d" pattern.
    /// </summary>
    public string GetNextSwapDate(object s, bool isToolTip)
    {
        if (s is PoolDatabase)
        {
            PoolDatabase pdb = ((PoolDatabase)s);
            string nextSwapDate = string.Empty;

            // An empty string and null both count as no date. Either one, or a disabled schedule,
            // shows "ItemNotSet".
            string ns = (this.csPoolDatabases.DbManagement.NextSwapDate == "") 
                            ? null : this.csPoolDatabases.DbManagement.NextSwapDate;

            if ((Convert.ToBoolean(this.csPoolDatabases.DbManagement.Enabled) && ns != null))
            {
                if (isToolTip)
                {
                    DateTime startDate = Convert.ToDateTime(this.csPoolDatabases.DbManagement.NextSwapDate);
                    DateTime subDate = startDate.AddMonths((this.csPoolDatabases.DbManagement.Schedule.Month * (pdb.Priority - 1)));
                    nextSwapDate = subDate.ToString("D");
                }
                else
                {
                    DateTime startDate = Convert.ToDateTime(this.csPoolDatabases.DbManagement.NextSwapDate);
                    nextSwapDate = startDate.AddMonths((this.csPoolDatabases.DbManagement.Schedule.Month * (pdb.Priority - 1))).ToString("d");
                }
            }
            else
            {
                nextSwapDate = this.StringsProvider1.GetString(this, "ItemNotSet");
            }

            return nextSwapDate;
        }
        return string.Empty;
    }

    /// <summary>
    /// Hides the up button on the first pool entry. Every other row, and any object that is not a
    /// PoolDatabase, shows it.
    /// </summary>
    public bool ShowUpButton(object s)
    {
        bool flag = true;
        if (s is PoolDatabase)
        {
            PoolDatabase db = (PoolDatabase)s;
            int index = this.csPoolDatabases.FindByGuid(db.Guid);
            List<BradaTro.CS.PoolDatabase> poolDatabases = this.csPoolDatabases.GetPoolDatabases();
            if (index == 0)
            {
                flag = false;
            }
        }
        return flag;
    }

    /// <summary>
    /// Hides the down button on the last pool entry, comparing the Guid's position with the pool
    /// count minus one.
    /// </summary>
    public bool ShowDownButton(object s)
    {
        bool flag = true;
        if (s is PoolDatabase)
        {
            PoolDatabase db = (PoolDatabase)s;
            int index = csPoolDatabases.FindByGuid(db.Guid);
            List<PoolDatabase> poolDatabases = this.csPoolDatabases.GetPoolDatabases();
            if (index == (poolDatabases.Count - 1))
            {
                flag = false;
            }
        }
        return flag;
    }

    #endregion
}
