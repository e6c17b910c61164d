#define TRACE
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Schema;
using System.Xml.Serialization;

using BradaTro.CS;
using BradaTro.Ada.Configuration;
using BradaTro.Web;
using BradaTro.Ada.Services;
using Store.Audit;
using BradaTro.Ada.Security;

using Telerik.WebControls;


/// <summary>
/// Archive Stores configuration page.
/// </summary>
public partial class Pages_databases : System.Web.UI.Page
{
	private const  string _cat  = "ArchiveStores";

    /// <summary>
    /// Rendered client ID of the hidden return field; it must match the page's control tree and the
    /// Request.Form key read in Page_Load.
    /// </summary>
    private const string pbControl = "ctl00_plhContent_newdbs";

    private const string configWindowScript = @"
                <script language=JavaScript>
					openWindow('{0}?dblocid={1}&dbType={2}&active={3}');
				</script>";

    /// <summary>
    /// Doubled braces are escapes for string.Format; the four placeholders are the hidden field
    /// names that the popups read.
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
    /// The first placeholder is the hidden return field and the second is the postback call, which
    /// both functions run.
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

    private const string statsWindowScript = @"
				<script language=JavaScript>
					openWindow('{0}');
				</script>";

    private const string auditWindowScript = @"
				<script language=JavaScript>
					openWindow('{0}');
				</script>";
    

    #region Local declaration variables

    private MessageType msgType;
    
	private ArchiveStoresHelper csDatabases;

    private ConfigurationViewMaster vm;

    List<AuditData> auditData = new List<AuditData>();

    private AuditHelper csAuditing;

    #region Misc members

    /// <summary>
    /// Gets the string for the remove store button tooltip.
    /// </summary>
    /// <returns>A string.</returns>
    protected string GetRemoveStoreTooltip()
    {
        return StringsProvider1.GetString(this.RadDatabaseGrid, "RemoveStoreTT");
    }

    /// <summary>
    /// Gets the string for the edit store button tooltip.
    /// </summary>
    /// <returns>A string.</returns>
    protected string GetEditStoreTooltip()
    {
        return StringsProvider1.GetString(this.RadDatabaseGrid, "EditStoreTT");
    }

    /// <summary>
    /// Gets the string for the Browsing Allowed tooltip on the gri.
    /// </summary>
    /// <returns>A string.</returns>
    protected string GetBrowsingAllowedTooltip()
    {
        return StringsProvider1.GetString(this.RadDatabaseGrid, "BrowsingAllowedTT");
    }

    /// <summary>
    /// Gets the string for the Archiving Allowed tooltip on the gri.
    /// </summary>
    /// <returns>A string.</returns>
    protected string GetArchivingAllowedTooltip()
    {
        return StringsProvider1.GetString(this.RadDatabaseGrid, "ArchivingAllowedTT");
    }

    /// <summary>
    /// Gets the string for the View Statistics tooltip on the grid.
    /// </summary>
    /// <returns>A string.</returns>
    protected string GetViewStatisticsTooltip()
    {
        return StringsProvider1.GetString(this.RadDatabaseGrid, "ViewStatisticsTT");
    }

    #endregion

#endregion

    #region Events
    #region Initialization & Initialisation-associated events
    /// <summary>
    /// Initializes the string providers and wires up the master page and grid events.
    /// </summary>
    protected override void OnInit(EventArgs e)
    {
        this.StringsProvider1.BeginInit();
        this.StringsProvider1.EndInit();
        this.StringsProvider2.BeginInit();
        this.StringsProvider2.EndInit();
        this.StringsProvider3.BeginInit();
        this.StringsProvider3.EndInit();

        this.vm = this.Master as ConfigurationViewMaster;

        if (this.vm != null)
        {
            this.vm.SavePressed += new SaveButtonPressedEventHandler(this.Pages_Databases_SavePressed);
            this.vm.CancelPressed += new CancelButtonPressedEventHandler(this.Pages_Databases_CancelPressed);
        }
        else
            System.Diagnostics.Trace.WriteLine("Error: this.vm is missing. Init", _cat);

        this.RadDatabaseGrid.ItemCommand += new GridCommandEventHandler(RadDatabaseGrid_ItemCommand);

         base.OnInit(e);
    }

    /// <summary>
    /// Cancelling drops queued audit entries both here and in ViewState, so a later save is not
    /// held back for audit confirmation.
    /// </summary>
    private void Pages_Databases_CancelPressed(object sender, EventArgs e)
    {
        this.auditData.Clear();
        this.ViewState["auditing"] = null;
    }

    private void Pages_Databases_SavePressed(object sender, EventArgs e)
    {
        using (AdaCallContext ctx = AdaCallContext.Enter(true))
        {
            // Update all there data on the page to the config and store it in the ViewState
            if (vm != null)
            {
                try
                {
                    // Make sure at least one store is selected to be viewed in search results.
                    bool isStoreSelected = false;
                    // Save is refused unless at least one store has Visible set; with no stores at
                    // all the warning is shown too.
                    for (int i = 0; i < this.csDatabases.ArchiveStores.Databases.Length; i++)
                    {
                        if (this.csDatabases.ArchiveStores.Databases[i].Visible == true)
                        {
                            isStoreSelected = true;
                            break;
                        }
                    }

                    if (isStoreSelected)
                    {
                        // When deletions queued audit entries, the save is deferred: the audit
                        // popup receives all settings and posts them back, and pbXml_TextChanged
                        // then calls Save(true).
                        if (this.csAuditing.Audit != null && this.auditData != null && this.auditData.Count > 0)
                        {
                            //if we have audit data, then we need to pop up the audit page so the user can enter a password
                            string _openAuditWindow = string.Format(auditWindowScript, "database_auditing.aspx");

                            // serialize the auditing data, to be read by the popup
                            byte[] buffer = System.Text.Encoding.Unicode.GetBytes(AuditHelper.SaveXml(this.csAuditing));
                            string configAuditString = System.Convert.ToBase64String(buffer);
                            // The four hidden fields use the names read by GetConfigXml,
                            // GetConfigId, GetConfigIndex and GetConfigAudit in configScript;
                            // renaming one needs the matching argument changed.
                            this.Page.ClientScript.RegisterHiddenField("configXml", configAuditString);

                            // serialize the database list, to be read by the popup
                            buffer = System.Text.Encoding.Unicode.GetBytes(ArchiveStoresHelper.SaveXml(this.csDatabases));
                            configAuditString = System.Convert.ToBase64String(buffer);
                            this.Page.ClientScript.RegisterHiddenField("configId", configAuditString);

                            // serialize the index data (stores + searches), to be read by the popup
                            buffer = System.Text.Encoding.Unicode.GetBytes(DbManagementHelper.SaveXml(new DbManagementHelper(vm.settings.DbManagement)));
                            configAuditString = System.Convert.ToBase64String(buffer);
                            this.Page.ClientScript.RegisterHiddenField("configIndex", configAuditString);

                            // serialize the auditing data, to be read by the popup
                            buffer = System.Text.Encoding.Unicode.GetBytes(AuditDataHolder.SaveXml(this.auditData));
                            configAuditString = System.Convert.ToBase64String(buffer);
                            this.Page.ClientScript.RegisterHiddenField("configAudit", configAuditString);

                            // client script function to be called by auditing form, to retrive settings data
                            string _configGetterScript = string.Format(configScript, "configXml", "configId", "configIndex", "configAudit");
                            ClientScript.RegisterClientScriptBlock(typeof(string), "configGet", _configGetterScript);

                            // Within a PostBack all popups will be shown.
                            ClientScript.RegisterStartupScript(typeof(string), "configWindow", _openAuditWindow);

                            // client script function used to return settings data to postback
                            this.Page.ClientScript.RegisterHiddenField(pbControl, "");
                            // The postback reference targets this page with an empty argument;
                            // Page_Load recognises the return by the filled hidden field rather
                            // than by the argument.
                            string pbRef = this.Page.ClientScript.GetPostBackEventReference(this, "");
                            string _configResultScript = string.Format(resultScript, pbControl, pbRef);
                            ClientScript.RegisterClientScriptBlock(typeof(string), "configResults", _configResultScript);
                        }
                        else
                            this.Save(false);
                    }
                    else
                        this.vm.DisplayWarningMessage(this.StringsProvider1.GetString(this, "NoArchiveStoreWarning"));
                }
                catch (Exception ex)
                {
                    this.vm.DisplayException(ex);
                }
            }
            else
                System.Diagnostics.Trace.WriteLine("Error: this.vm is missing. Save", _cat);
        }
    }


    /// <summary>
    /// Load initial data when page is loaded for 1st time.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            // The master settings are read only on the first request; after that the page works
            // from its ViewState copy until Save writes it back.
            if (!this.Page.IsPostBack)
            {
                this.vm = Master as ConfigurationViewMaster;
                if (this.vm != null)
                {
                    using (AdaCallContext ctx = AdaCallContext.Enter(false))
                    {
                        csDatabases = new ArchiveStoresHelper(vm.settings.Store, vm.settings.Search);
                        CSAuditing auditing = (vm.settings.Auditing != null) ? vm.settings.Auditing : new CSAuditing();
                        csAuditing = new AuditHelper(auditing);
                    }
                }
                else
                    System.Diagnostics.Trace.WriteLine("Error: this.vm is missing. Load", _cat);

                // If the master page is missing, csDatabases and csAuditing are still null here
                // and are saved to ViewState as such.
                this.ViewState["databases"] = ArchiveStoresHelper.SaveXml(csDatabases);
                this.ViewState["auditing"] = AuditDataHolder.SaveXml(this.auditData);
                this.ViewState["csAuditing"] = AuditHelper.SaveXml(csAuditing);

                this.PopulateActiveDatabaseList();
            }
            else
            {
                // Helper state lives only in ViewState between requests; each postback rebuilds it
                // here before any event handler runs, and each missing key leaves its field as
                // initialised.
                if (this.ViewState["databases"] != null)
                    this.csDatabases = ArchiveStoresHelper.LoadXml(this.ViewState["databases"].ToString());
                if (this.ViewState["auditing"] != null)
                    this.auditData = AuditDataHolder.LoadXml(this.ViewState["auditing"].ToString());
                if (this.ViewState["csAuditing"] != null)
                    this.csAuditing = AuditHelper.LoadXml(this.ViewState["csAuditing"].ToString());

                // The hidden field is filled only by WindowCallback before it triggers this
                // postback; an empty value means an ordinary postback with nothing to merge.
                if (Request.Form[pbControl] != null && Request.Form[pbControl].Length != 0)
                    pbXml_TextChanged(null, null);
                // Runs on every postback and copies the combo's current selection into the
                // active-store entry, so the choice is kept even when no other event fires.
                this.SetActiveDatabase(this.msgType);
            }
        }
        catch (Exception ex)
        {
            this.vm.DisplayException(ex);
        }
    }

    #endregion

    /// <summary>
    /// Set the Business Object
    /// </summary>
    protected void DbsDataSource_ObjectCreating(object sender, ObjectDataSourceEventArgs e)
    {
        e.ObjectInstance = this.csDatabases;
    }

    /// <summary>
    /// Set the Active Database to the selected database
    /// </summary>
    protected void ActiveDatabaseList_SelectedIndexChanged(object sender, EventArgs e)
    {
        this.StoreAndRebind();
    }

    /// <summary>
    /// Handles the 'Click' event of the Button BTN_Add control.
    /// Get the details of the new store from the database configuration dialogue.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
    public void BTN_Add_Click(object sender, EventArgs e)
    {
        try
        {
            this.SetSessionDetails();

            // An item index of -1 and an active flag of 0 tell the configure window that it is
            // adding a new store rather than editing one.
            string _openDbWindow = string.Format(configWindowScript, "databases_configure.aspx", "-1", "", "0");

            this.Page.ClientScript.RegisterHiddenField("configXml", "");
            this.Page.ClientScript.RegisterHiddenField("configId", "");
            this.Page.ClientScript.RegisterHiddenField("configIndex", "");
            byte[] buffer = System.Text.Encoding.Unicode.GetBytes(AuditDataHolder.SaveXml(this.auditData));
            string configAuditString = System.Convert.ToBase64String(buffer);
            this.Page.ClientScript.RegisterHiddenField("configAudit", configAuditString);
            // client script function to be called by subform, to retrive settings data
            string _configGetterScript = string.Format(configScript, "configXml", "configId", "configIndex", "configAudit");
            ClientScript.RegisterClientScriptBlock(typeof(string), "configGet", _configGetterScript);

            // Within a PostBack all popups will be shown.
            ClientScript.RegisterStartupScript(typeof(string), "configWindow", _openDbWindow);

            // client script function used to return settings data to postback
            this.Page.ClientScript.RegisterHiddenField(pbControl, "");
            string pbRef = this.Page.ClientScript.GetPostBackEventReference(this, "");
            string _configResultScript = string.Format(resultScript, pbControl, pbRef);
            ClientScript.RegisterClientScriptBlock(typeof(string), "configResults", _configResultScript);
        }
        catch (Exception ex)
        {
            this.vm.DisplayException(ex);
        }
    }

    public void BTN_AddBradatro3_Click(object sender, EventArgs e)
    {
        try
        {
            this.SetSessionDetails();

            // Same as BTN_Add_Click, except the store type passed to the configure window is
            // "bradatro3".
            string _openDbWindow = string.Format(configWindowScript, "databases_configure.aspx", "-1", "bradatro3", "0");

            this.Page.ClientScript.RegisterHiddenField("configXml", "");
            this.Page.ClientScript.RegisterHiddenField("configId", "");
            this.Page.ClientScript.RegisterHiddenField("configIndex", "");
            byte[] buffer = System.Text.Encoding.Unicode.GetBytes(AuditDataHolder.SaveXml(this.auditData));
            string configAuditString = System.Convert.ToBase64String(buffer);
            this.Page.ClientScript.RegisterHiddenField("configAudit", configAuditString);
            // client script function to be called by subform, to retrive settings data
            string _configGetterScript = string.Format(configScript, "configXml", "configId", "configIndex", "configAudit");
            ClientScript.RegisterClientScriptBlock(typeof(string), "configGet", _configGetterScript);

            // Within a PostBack all popups will be shown.
            ClientScript.RegisterStartupScript(typeof(string), "configWindow", _openDbWindow);

            // client script function used to return settings data to postback
            this.Page.ClientScript.RegisterHiddenField(pbControl, "");
            string pbRef = this.Page.ClientScript.GetPostBackEventReference(this, "");
            string _configResultScript = string.Format(resultScript, pbControl, pbRef);
            ClientScript.RegisterClientScriptBlock(typeof(string), "configResults", _configResultScript);
        }
        catch (Exception ex)
        {
            this.vm.DisplayException(ex);
        }
    }

    /// <summary>
    /// Gererates a command for when an Item commands. This is for the Delete button and the 
    /// Configuration button in the grid.
    /// </summary>
    /// <param name="source">The source of the event.</param>
    /// <param name="e">The <see cref="Telerik.WebControls.GridCommandEventArgs"/> instance containing the event data.</param>
    public void RadDatabaseGrid_ItemCommand(object source, GridCommandEventArgs e)
    {
        string guid = string.Empty;

        try
        {
            switch (e.CommandName)
            {
                case "Configure":
                    this.RadDatabaseGrid_EditCommand(source, e);
                    break;

                case "Delete":
                    this.SetSessionDetails();

                    AuditDetails details = null;
                    string xml = string.Empty;
                    SqlConfiguration sqlConfig = null;
                    // The row's Guid comes from the grid's data keys, so the grid must declare
                    // Guid in DataKeyNames.
                    guid = ((System.Collections.Hashtable)(this.RadDatabaseGrid.MasterTableView.DataKeyValues[e.Item.ItemIndex]))["Guid"].ToString();
                    int indexOfDbToDelete = this.csDatabases.FindByGuid(guid);

                    // A Guid that is no longer in the list, such as after a stale postback, ends
                    // up in DisplayException.
                    if (indexOfDbToDelete < 0)
                        throw new ArgumentOutOfRangeException();

                    // The store object is taken before deletion because its SQL configuration is
                    // still needed below to queue an audit entry.
                    BradaTro.CS.Database deleteDb = this.csDatabases.GetDatabases()[indexOfDbToDelete];
                    this.csDatabases.DeleteDatabase(guid);
                    this.csDatabases.DeleteIndex(guid);

                    // make sure the index is removed from the search cache too.
                    try
                    {
                        Search.Query.SearchQuery sq = new Search.Query.SearchQuery();
                        sq.DropIndex(new Guid(guid));
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine("Error: Removing index from cache: " + ex.Message, _cat);
                    }

                    using (AdaCallContext ctx = AdaCallContext.Enter(false))
                    {
                        // Filled by SetSessionDetails, which ran at the start of this case; it is
                        // null when no auditing settings exist, and then no audit entry is queued.
                        Dictionary<string, AuditDetails> sqlDb = (Dictionary<string, AuditDetails>)Session["auditDetails"];
                        if (deleteDb.MetaEngine == MetaDbEngine.MsSql && sqlDb != null)
                        {
                            sqlConfig = Config.LoadXml(deleteDb.ConfigBrowse.OuterXml).SqlConfiguration;
                            // Keyed by server name, with an empty name stored as "(localhost)", so
                            // the lookup matches only servers present in the auditing settings.
                            if (sqlDb.TryGetValue((string.IsNullOrEmpty(sqlConfig.ServerName) ? "(localhost)" : sqlConfig.ServerName), out details))
                            {
                                xml = "<Config xmlns=\"http://www.landetro.com/bradatro\">" +
                                    "<SqlDatabase>" +
                                    "<Server>" + sqlConfig.Server + "</Server>" +
                                    "<DB>" + details.Database + "</DB>" +
                                    "<Login>" + string.Empty + "</Login>" +
                                    "<Password>" + string.Empty + "</Password>" +
                                    "<AuthenticationType>" + SqlAuthentication.WindowsImpersonation.ToString() + "</AuthenticationType>" +
                                    "</SqlDatabase></Config>";

                                if (details.Enabled)
                                {
                                    AuditData data = new AuditData(sqlConfig.ServerName, xml);
                                    // BinarySearch with ServerComparer expects auditData sorted by
                                    // that comparer, while Add appends to the end; a negative
                                    // result means no entry for this server was found.
                                    if (this.auditData.BinarySearch(data, new ServerComparer()) < 0)
                                        this.auditData.Add(data);
                                    
                                }

                            }
                        }
                    }

                    // Also persists auditData, so the queued audit entry survives until Save or
                    // Cancel.
                    this.StoreAndRebind();
                    break;

                case "Stats":
                    // Retrieve the Guid
                    guid = ((System.Collections.Hashtable)(this.RadDatabaseGrid.MasterTableView.DataKeyValues[e.Item.ItemIndex]))["Guid"].ToString();
                    int indexOfDb = this.csDatabases.FindByGuid(guid);

                    if (indexOfDb >= 0)
                    {
                        // Retrive the database object representing this Guid
                        BradaTro.CS.Database db = this.csDatabases.GetDatabases()[indexOfDb];
                        byte[] buffer = System.Text.Encoding.Unicode.GetBytes(BradaTro.CS.Database.SaveXml(db));
                        string configString = System.Convert.ToBase64String(buffer);

                        // Open the window and register hidden fields
                        string _openDbWindow = string.Format(statsWindowScript, "database_statistics.aspx");
                        this.Page.ClientScript.RegisterHiddenField("configXml", configString);
                        this.Page.ClientScript.RegisterHiddenField("configId", guid);
                        this.Page.ClientScript.RegisterHiddenField("configIndex", GetIndexPathByGuid(guid));
                        this.Page.ClientScript.RegisterHiddenField("configAudit", string.Empty);

                        // register the client script function that gets the client-side value from the server-side hidden field
                        string _configGetterScript = string.Format(configScript, "configXml", "configId", "configIndex", "configAudit");
                        ClientScript.RegisterClientScriptBlock(typeof(string), "configGet", _configGetterScript);

                        // Register startup script to populate the data on the window
                        ClientScript.RegisterStartupScript(typeof(string), "statsWindow", _openDbWindow);
                    }
                    else
                        throw new ArgumentOutOfRangeException();
                    
                    break;
                
            }
        }
        catch (Exception ex)
        {
            this.vm.DisplayException(ex);
        }
    }

    /// <summary>
    /// Handles the 'Click' event of the BTN_Edit control.
    /// </summary>
    /// <param name="source">Source of the event.</param>
    /// <param name="e">The <see cref="Telerik.WebControls.GridCommandEventArgs"/> instance containing the event data.</param>
    protected void RadDatabaseGrid_EditCommand(object source, GridCommandEventArgs e)
    {
        string guid = string.Empty;

        try
        {
            this.SetSessionDetails();

            // Retrieve the Guid
            guid = ((System.Collections.Hashtable)(this.RadDatabaseGrid.MasterTableView.DataKeyValues[e.Item.ItemIndex]))["Guid"].ToString();
            int indexOfDb = this.csDatabases.FindByGuid(guid);

            if (indexOfDb < 0)
                throw new ArgumentOutOfRangeException();
            
            // Retrive the database object representing this Guid
            BradaTro.CS.Database db = this.csDatabases.GetDatabases()[indexOfDb];

            string databaseType = db.DatabaseType.ToString();
            int isActive = 0;

            // The configure window is told whether this store is active for its message type,
            // matched ignoring case.
            if (db.Guid.Equals(csDatabases.ArchiveStores.GetActiveDatabase(db.MessageType), StringComparison.InvariantCultureIgnoreCase))
                isActive = 1;

            // For edits the grid row index is passed as dblocid, while the Guid travels separately
            // in configId.
            string _openDbWindow = string.Format(configWindowScript, "databases_configure.aspx", e.Item.ItemIndex.ToString(), databaseType, isActive);
            byte[] buffer = System.Text.Encoding.Unicode.GetBytes(BradaTro.CS.Database.SaveXml(db));
            string configString = System.Convert.ToBase64String(buffer);
            this.Page.ClientScript.RegisterHiddenField("configXml", configString);
            this.Page.ClientScript.RegisterHiddenField("configId", guid);

            // serialize the config for the subform to read
            buffer = System.Text.Encoding.Unicode.GetBytes(AuditDataHolder.SaveXml(this.auditData));
            configString = System.Convert.ToBase64String(buffer);
            this.Page.ClientScript.RegisterHiddenField("configAudit", configString);

            // Retrieve the index if it exists or create one.
            indexOfDb = this.csDatabases.FindIndexByGuid(guid);
            BradaTro.CS.IndexData indexesOfDb = null;
            // A store with no index gets a new empty IndexData so the subform always receives
            // something to deserialise.
            if (indexOfDb != -1)
                indexesOfDb = this.csDatabases.GetIndexes()[indexOfDb];
            else
                indexesOfDb = new BradaTro.CS.IndexData();

            // serialize the index for the subform page to read
            buffer = System.Text.Encoding.Unicode.GetBytes(SearchIndexHolder.SaveXml(indexesOfDb));
            configString = System.Convert.ToBase64String(buffer);
            this.Page.ClientScript.RegisterHiddenField("configIndex", configString);

            // register script to get settings data from server
            string _configGetterScript = string.Format(configScript, "configXml", "configId", "configIndex", "configAudit");
            ClientScript.RegisterClientScriptBlock(typeof(string), "configGet", _configGetterScript);
            // opens the config page as a Window - registers as a StartupScript so it will only open on postBack
            ClientScript.RegisterStartupScript(typeof(string), "configWindow", _openDbWindow);

            // register script to return the settings data to the server as a comma-separated string.
            this.Page.ClientScript.RegisterHiddenField(pbControl, "");
            string pbRef = this.Page.ClientScript.GetPostBackEventReference(this, "");
            string _configResultScript = string.Format(resultScript, pbControl, pbRef);
            ClientScript.RegisterClientScriptBlock(typeof(string), "configResults", _configResultScript);

        }
        
        catch (Exception ex)
        {
            this.vm.DisplayException(ex);
        }
    }

    /// <summary>
    /// Store the state in the viewState and redisplay the databases
    /// </summary>
    private void StoreAndRebind()
    {
        // Store in viewstate
        this.ViewState["databases"] = ArchiveStoresHelper.SaveXml(this.csDatabases);
        this.ViewState["auditing"] = AuditDataHolder.SaveXml(this.auditData);

        // Rebind
        this.RadDatabaseGrid.Rebind();
        if (vm != null)
        {
            using (BradaTro.Ada.Security.AdaCallContext ctx = BradaTro.Ada.Security.AdaCallContext.Enter(false))
            {
                if (this.csAuditing.Audit != null && this.auditData != null && this.auditData.Count > 0)
                    this.vm.DisplayMessage(this.StringsProvider1.GetString(this, "UnsavedSettingWarning"));
                else
                    vm.DisplayUnsavedItems();
            }
        }
        else
            System.Diagnostics.Trace.WriteLine("Error: this.vm is missing. Store and bind", _cat);

        this.PopulateActiveDatabaseList();
    }

    protected void pbXml_TextChanged(object sender, System.EventArgs e)
    {
        BradaTro.CS.Database newOrChangedDb = null;
        BradaTro.CS.IndexData newOrChangedInd = null;
         try
        {
            // what is sent back to us is a hidden field which contains a comma-separated string.
            // first parse out the string value
            string[] pbParts = Request.Form[pbControl].Split(new char[] { ',' });


            // Load in the AuditData
            byte[] buffer = System.Convert.FromBase64String(pbParts[3]);
            string serialized = System.Text.Encoding.Unicode.GetString(buffer);
            this.auditData = AuditDataHolder.LoadXml(serialized);

            // Load in the databaseToAddOrChange (if any)
            buffer = System.Convert.FromBase64String(pbParts[0]);
            serialized = System.Text.Encoding.Unicode.GetString(buffer);
            // An empty first part means the popup was the audit window rather than the store
            // editor: part 1 then holds the auditing settings and the save is committed with
            // auditing updated. A non-empty part is a store definition to add or replace, with
            // part 1 holding its index.
            if (!string.IsNullOrEmpty(serialized))
            {
                newOrChangedDb = BradaTro.CS.Database.LoadXml(serialized);
                this.csDatabases.UpdateDatabase(newOrChangedDb, Request.Form["configId"]);

                // Load in the indexToAddOrChange
                buffer = System.Convert.FromBase64String(pbParts[1]);
                serialized = System.Text.Encoding.Unicode.GetString(buffer);
                newOrChangedInd = SearchIndexHolder.LoadXml(serialized);
                // Any index that comes back from the editor is forced active, whatever the popup
                // sent.
                newOrChangedInd.Active = true; // mark the index as active
        
                this.csDatabases.UpdateIndex(newOrChangedInd, Request.Form["configId"]);
                
                this.StoreAndRebind();
            }
            else
            {
                using (BradaTro.Ada.Security.AdaCallContext ctx = BradaTro.Ada.Security.AdaCallContext.Enter(false))
                {
                    buffer = System.Convert.FromBase64String(pbParts[1]);
                    serialized = System.Text.Encoding.Unicode.GetString(buffer);
                    this.csAuditing = AuditHelper.LoadXml(serialized);
                    this.Save(true);
                }
                
            }
        }
        catch (System.Exception exc)
        {
            // Failures here are only traced, not shown to the user, so a malformed return value
            // leaves the page state as loaded from ViewState.
            System.Diagnostics.Trace.WriteLine(string.Format("Error: Failed to update settings: {0}", exc.Message), _cat);
        } 


    }

    /// <summary>
    /// Swaps the page copies into the master settings and logs each change against the old value.
    /// Auditing settings are replaced only when the audit popup supplied them, and only then is the
    /// queued audit data cleared.
    /// </summary>
    private void Save(bool updateAuditing)
    {

        using (AuditWrapper audit = new AuditWrapper(this.Context, this.ViewState))
        {
            // store archive store and log all changes which need auditing
            CSDatabases oldSettings = this.vm.settings.Store;
            this.vm.settings.Store = this.csDatabases.ArchiveStores;
            audit.LogConfigurationAction(this.csDatabases.ArchiveStores, oldSettings, CSType.Store);

            // store search data and log all changes which need auditing
            CSSearch oldIndexes = this.vm.settings.Search;
            this.vm.settings.Search = this.csDatabases.Indexes;
            audit.LogConfigurationAction(this.csDatabases.Indexes, oldIndexes, CSType.Store);

            // store auditing and log all changes which need auditing
            if (updateAuditing)
            {
                CSAuditing oldAuditing = this.vm.settings.Auditing;
                this.vm.settings.Auditing = this.csAuditing.Audit;
                audit.LogConfigurationAction(this.csAuditing.Audit, oldAuditing, CSType.Auditing);
                this.auditData.Clear();
                this.ViewState["auditing"] = null;
            }
        }
        // Reached only if no exception escaped the AuditWrapper block.
        this.vm.DisplaySaveSuccess();

    }

    #region Supplimental functions

    /// <summary>
    /// Publishes the store names by Guid and the audit details by server for popups to read from
    /// Session. Guids must be unique across stores and pool databases, or Dictionary.Add throws.
    /// </summary>
    private void SetSessionDetails()
    {
        List<BradaTro.CS.Database> databases = this.csDatabases.GetDatabases();
        string databaseName = string.Empty;
        Dictionary<string, string> dbnames = new Dictionary<string, string>();
        foreach (BradaTro.CS.Database db in databases)
        {
            // A trailing "_____" is removed for display; Replace removes every occurrence, not
            // only the suffix.
            if (db.DatabaseName.EndsWith("_____"))
                databaseName = db.DatabaseName.Replace("_____", "");
            else
                databaseName = db.DatabaseName;
            dbnames.Add(db.Guid, databaseName);
        }
        foreach (BradaTro.CS.PoolDatabase poolDb in this.vm.settings.DbManagement.Databases)
        {
            dbnames.Add(poolDb.Guid, poolDb.DatabaseName);
        }

        this.Session["databases"] = dbnames;

        if (this.vm != null)
        {
            if (this.vm.settings.Auditing != null)
            {
                Dictionary<string, AuditDetails> auditDetails = new Dictionary<string, AuditDetails>();

                SqlConfiguration sqlConfig = null;
                // Sql files and databases map to Sql auditing and Medialib databases to Media;
                // other types map to None.
                Store.Audit.AuditType aType = Store.Audit.AuditType.None;

                if (this.vm.settings.Auditing.Databases.Length > 0)
                {
                    foreach (BradaTro.CS.AuditDatabase ad in this.vm.settings.Auditing.Databases)
                    {
                        switch (ad.DatabaseType)
                        {
                            case DatabaseType.MsSql:
                                aType = Store.Audit.AuditType.MsSql;
                                break;
                            case DatabaseType.FireBird:
                                aType = Store.Audit.AuditType.FireBird;
                                break;
                            default:
                                aType = Store.Audit.AuditType.None;
                                break;
                        }

                        sqlConfig = Config.LoadXml(ad.ConfigArchive.OuterXml).SqlConfiguration;

                        // An empty server name is stored as "(localhost)"; two audit databases on
                        // the same server make Add throw.
                        auditDetails.Add((string.IsNullOrEmpty(sqlConfig.ServerName) ? "(localhost)" : sqlConfig.ServerName),
                            new AuditDetails(ad.Enabled, sqlConfig.Database, aType));
                    }

                }

                this.Session["auditDetails"] = auditDetails;
            }
            else
                this.Session["auditDetails"] = null;
        }
        else
            System.Diagnostics.Trace.WriteLine("Error: this.vm is missing. Store and bind", _cat);
    }

    private string ShortenText(string txt)
    {
        // Texts longer than 60 characters keep the first 40 and last 19 around "...". For example,
        // 100 characters become 40 + 3 + 19 = 62.
        if (txt.Length > 60)
            return string.Format("{0}...{1}", txt.Substring(0, 40), txt.Substring(txt.Length - 19));

        return txt;
    }


    /// <summary>
    /// Populates the active database list dropdown
    /// </summary>
    private void PopulateActiveDatabaseList()
    {
        List<BradaTro.CS.Database> dbs = new List<BradaTro.CS.Database>();
        // Creates a list of writable databases; the combo shows their names with the guids as the values.

        bool displaysBradatro3 = false;
        // Read-only stores are left out of the active-store choices, and the note label appears
        // when any are present.
        foreach (BradaTro.CS.Database db in this.csDatabases.ArchiveStores.Databases)
        {
            if (!db.ReadOnly)
                dbs.Add(db);
            else
                displaysBradatro3 = true;
        }
        this.lblReadOnlyNote.Visible = displaysBradatro3;
        this.ActiveDatabaseList.DataSource = dbs;
        this.ActiveDatabaseList.DataTextField = "DatabaseName";
        this.ActiveDatabaseList.DataValueField = "Guid";
        this.ActiveDatabaseList.DataBind();

        // Selects the active store for msgType, which is never assigned on this page, so it holds
        // the enum default.
        this.ActiveDatabaseList.SelectedValue = this.csDatabases.ArchiveStores.GetActiveDatabase(this.msgType);
    }

    /// <summary>
    /// Returns the root path of the index whose DatabaseId matches, ignoring case, or an empty
    /// string when there is none.
    /// </summary>
    private string GetIndexPathByGuid(string guid)
    {
        foreach (IndexData indData in csDatabases.Indexes.DBData)
        {
            if (indData.DatabaseId.Equals(guid, StringComparison.InvariantCultureIgnoreCase))
                return indData.RootPath;
        }
        
        return "";
    }


    /// <summary>
    /// Sets the active database
    /// </summary>
    /// <param name="msgType">Type of the msg.</param>
    private void SetActiveDatabase(MessageType msgType)
    {
        // Every active-store entry that matches the current active Guid, ignoring case, is
        // repointed to the combo selection.
        string activeDatabase = csDatabases.ArchiveStores.GetActiveDatabase(msgType);
        for (int i = 0; i < csDatabases.ArchiveStores.ActiveDatabases.Length; i++)
        {
            if (csDatabases.ArchiveStores.ActiveDatabases[i].DatabaseGuid.Equals(activeDatabase, StringComparison.InvariantCultureIgnoreCase))
            {
                csDatabases.ArchiveStores.ActiveDatabases[i].DatabaseGuid = this.ActiveDatabaseList.SelectedValue;
            }
        }
    }

    /// <summary>
    /// Called when the data is bound to get the databaseName to be shown in the grid in a suitable format
    /// </summary>
    public string GetDatabaseNameColumn(object s)
    {
        string databaseName = string.Empty;
        if (s is BradaTro.CS.Database)
        {
            BradaTro.CS.Database db = (BradaTro.CS.Database)s;
            if (db.DatabaseName.EndsWith("_____"))
                databaseName = db.DatabaseName.Replace("_____", "");
            else
                databaseName = db.DatabaseName;
        }
        else
            databaseName = StringsProvider1.GetString(this, "NoName");

        return databaseName;
    }


    /// <summary>
    /// Called when the data is bound to display the visible checkbox in a wanted format respected to
    /// Readonly field.
    /// </summary>
    public bool GetReadOnly(object s)
    {
        // Returns true for writable stores; this binding expects only Database rows.
        BradaTro.CS.Database db = (BradaTro.CS.Database)s;
        return !db.ReadOnly;
    }

    /// <summary>
    /// Called when the data is bound to get the displayname to be shown in the dropdown 
    /// in a suitable format
    /// </summary>
    public string GetDatabaseLocationColumn(object j)
    {
        BradaTro.CS.Database db = (BradaTro.CS.Database)j;

        // The configuration service withholds the archive XML from a caller who is not an administrator
        if (db != null && db.ConfigArchive != null)
        {
            StringBuilder sb = new StringBuilder();
            // The archive XML is deserialised into a Config for every row bound. A server of "" is
            // shown as "(localhost)", and a non-empty File reuses the Database format string.
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(Config));

            StringReader stringReader = new StringReader(db.ConfigArchive.OuterXml);
            Config config = (Config)xmlSerializer.Deserialize(stringReader);

            if (config.SqlConfiguration != null)
            {
                SqlConfiguration sql = config.SqlConfiguration;

                if (sql.Server != null)
                    sb.AppendFormat(this.StringsProvider1.GetString(this, "Server"), (sql.Server == "") ? "(localhost)" : sql.Server);
                if (sql.Database != null)
                    sb.AppendFormat(this.StringsProvider1.GetString(this, "Database"), sql.Database);
                if (sql.File != null && sql.File != "")
                    sb.AppendFormat(this.StringsProvider1.GetString(this, "Database"), ShortenText(sql.File));
            }
            if (config.FileSystem != null)
            {
                FSConfiguration fs = config.FileSystem;
                sb.AppendFormat(this.StringsProvider1.GetString(this, "BinaryPath"), ShortenText(fs.BinaryPath));
            }

            return sb.ToString();
        }
        else
            return "";
    }

    /// <summary>
    /// Called when the data is bound to display the delete button in a wanted format respected to
    /// if the database is the one active.
    /// </summary>
    public bool GetDeleteVisible(object s)
    {
        // The active store of its message type cannot be deleted; objects that are not Database
        // keep the button visible.
        bool canDelete = true;
        if (s is BradaTro.CS.Database)
        {
            BradaTro.CS.Database db = (BradaTro.CS.Database)s;
            if (db.Guid.Equals(csDatabases.ArchiveStores.GetActiveDatabase(db.MessageType), StringComparison.InvariantCultureIgnoreCase))
            {
                canDelete = false;
            }
        }

        return canDelete;
    }

    #endregion
    #endregion
}
