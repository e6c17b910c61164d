/*
 * Edits the polling settings held by the master page: the enabled flag, login and password, the
 * MAPI or EWS connection type, and a grid of folder rules. On the first request Page_Load wraps
 * the stored settings (or a new CSUMPolling) in an ExchangeHelper, writes it as XML into
 * ViewState["umpolling"], fills the controls and binds the grid. On each postback the helper is
 * rebuilt from that XML, SetDetails copies the form back into it, and any rule returned by the
 * exchange_configure.aspx popup is applied. The popup gets the rule through hidden fields and
 * script blocks registered here, and returns it through the hidden field named by pbControl.
 * Changes stay in ViewState until the master raises SavePressed, which copies them into
 * vm.settings and writes an audit entry.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Security.Principal;
using System.Threading;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using Telerik.WebControls;

using BradaTro.Web;
using BradaTro.Ada.Security;
using BradaTro.CS;
using BradaTro.UMPolling.Remote;
using Mailbox = BradaTro.CS.Mailbox;
using TestResult = BradaTro.UMPolling.Remote.TestResult;

public partial class Pages_Exchange : System.Web.UI.Page
{
    #region Private Fields

    /// <summary>
    /// Rendered into the password box in place of the real password; SetDetails ignores a posted
    /// value equal to it (case-insensitively), so a box the user left alone keeps the stored
    /// password.
    /// </summary>
    private const string fakePassword = "[fake password]";
    private const string _cat = "UMPolling";

    /// <summary>
    /// {0} receives the popup page URL; it is registered as a startup script, so the call runs
    /// after the page has loaded.
    /// </summary>
    private const string  configWindowScript = @"
				<script language=JavaScript>
					openWindow('{0}');
				</script>";

    /// <summary>
    /// Form name of the hidden field the popup result is posted back in; Page_Load reads
    /// Request.Form under this exact name, so it must match the name registered as a hidden field
    /// and the one written into resultScript.
    /// </summary>
    private const string pbControl = "ctl00_plhContent_newdbs";
    /// <summary>
    /// Exposed through openWindowScript; SetCookie keeps a value for 365 days (365 * 24 * 3600 *
    /// 1000 ms), GetCookie splits document.cookie on "; " and returns the unescaped value for a
    /// name or null, and ProcessClientClick stores the node in a cookie before calling the parent
    /// window's SelectNode.
    /// </summary>
    private string strOpenWinScript = @"
            <script language=""javascript"">
                function SetCookie(sName, sValue)
                {
                    pathname = location.pathname;
                    myDomain = pathname.substring(0,pathname.lastIndexOf('/')) +'/';
                    
                    var largeExpDate = new Date ();
                    largeExpDate.setTime(largeExpDate.getTime() + (365 * 24 * 3600 * 1000));
	                document.cookie = sName + ""="" + escape(sValue) +""; expires="" + largeExpDate.toGMTString()+"";"";
                }

                function GetCookie(sName)
                {              
                    var aCookie = document.cookie.split(""; "");
                    for (var i=0; i < aCookie.length; i++)
                    {
                    var aCrumb = aCookie[i].split(""="");
                    if (sName == aCrumb[0]) 
                      return unescape(aCrumb[1]);
                    }
                    return null;
                }

        
                function ProcessClientClick(node)
                {                
	                
                    SetCookie(""MARClientLastSelection"", node);
	                parent.window.SelectNode(node);
                  
                } 
            </script>";

    /// <summary>
    /// Format template whose doubled braces become single braces after string.Format; {0} and {1}
    /// are the names of the hidden fields holding the base64 rule XML and the rule guid, and
    /// GetConfigId yields -1 when its field is absent.
    /// </summary>
    private const string  configScript = @"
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
				</script>";

    /// <summary>
    /// {0} is pbControl and {1} a postback call; WindowCallback stores the popup's return value in
    /// that hidden field and then posts back, so the next Page_Load finds a non-empty value and
    /// applies it, while pbNow posts back without storing anything.
    /// </summary>
    private const string  resultScript = @"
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
    /// Working copy of the settings for this request; it is built fresh on the first load and from
    /// ViewState XML on postbacks, so any change must be written back with SaveXml to survive into
    /// the next request.
    /// </summary>
    private ExchangeHelper csUMPolling;
    /// <summary>
    /// Set in OnInit on every request and again in Page_Load on the first one; when the master is
    /// not a ConfigurationViewMaster it is null and most handlers only trace.
    /// </summary>
    private ConfigurationViewMaster vm;

    #endregion

    #region Protected Methods

    /// <summary>
    /// Returns the cookie and selection script so the markup can emit it.
    /// </summary>
    public string openWindowScript
    {
        get
        {
            return strOpenWinScript;
        }
    }

    /// <summary>
    /// Both tooltips are looked up with the grid as the string context.
    /// </summary>
    protected string GetConfigureBtnTooltip()
    {
        return StringsProvider1.GetString(RadFolderRuleGrid, "ConfigBtnTT");
    }

    protected string GetDeleteBtnTooltip()
    {
        return StringsProvider1.GetString(RadFolderRuleGrid, "DeleteBtnTT");
    }

    #endregion

    #region Page Events

    /// <summary>
    /// Initialises the three string providers, sets first-request defaults, and wires the master
    /// and control events; subscriptions do not persist between requests, so this runs on postbacks
    /// too.
    /// </summary>
    protected override void OnInit(EventArgs e)
    {
        try
        {
            // Initialise the StringsProvider instance.
            ((System.ComponentModel.ISupportInitialize)StringsProvider1).BeginInit();
            ((System.ComponentModel.ISupportInitialize)StringsProvider1).EndInit();

            // Initialise the StringsProvider instance.
            ((System.ComponentModel.ISupportInitialize)StringsProvider2).BeginInit();
            ((System.ComponentModel.ISupportInitialize)StringsProvider2).EndInit();

            // Initialise the StringsProvider instance.
            ((System.ComponentModel.ISupportInitialize)StringsProvider3).BeginInit();
            ((System.ComponentModel.ISupportInitialize)StringsProvider3).EndInit();

            // The settings kept in ViewState include the service account credentials.
            this.Page.RegisterRequiresViewStateEncryption();

            //  Set default values on the first request.
            if (!this.Page.IsPostBack)
            {
                //  Page tooltips
                cbPollingEnable.ToolTip = StringsProvider1.GetString("/exchange_aspx.cbPollingEnableToolTip");
                
                // Set the help links
                CultureHelper helper = new CultureHelper(Context);
                // The help path is resolved by CultureHelper and then inserted into the localized
                // description text at its own {0}.
                string link = helper.getHelpLink("help/{0}/mar6manual-1-45.html");

                this.lblExchangeServerSyncDesc.Text = string.Format(StringsProvider1.GetString(lblExchangeServerSyncDesc, ""), link);

                CSHelper csHelper = new CSHelper(Context);
                // The note shows only when no data source locations are configured, the same
                // condition under which EnableControls disables the connection controls.
                this.lblNoteConfigure.Visible = csHelper.DataSources.Locations.Length == 0;
            }

            //  Get the ViewMaster.
            vm = Master as ConfigurationViewMaster;
            // The master raises SavePressed and CancelPressed from its own buttons; without these
            // subscriptions saving would never reach this page's settings.
            if (vm != null)
            {
                // Set the save & cancel button delegates.
                vm.SavePressed += new SaveButtonPressedEventHandler(Pages_Exchange_SavePressed);
                vm.CancelPressed += new CancelButtonPressedEventHandler(Pages_Exchange_CancelPressed);

                // Set the apply options changed callback for server controls
                // that support it.
                rbMAPI.Attributes["onclick"] = vm.GetDisplayUnsavedItemsScript();
                // Each edit, keypress or paste in these inputs runs the master's client script
                // that flags unsaved items.
                rbEWS.Attributes["onclick"] = vm.GetDisplayUnsavedItemsScript();
                tbLogin.Attributes["onchange"] = vm.GetDisplayUnsavedItemsScript();
                tbLogin.Attributes["onkeypress"] = vm.GetDisplayUnsavedItemsScript();
                tbLogin.Attributes["onpaste"] = vm.GetDisplayUnsavedItemsScript();
                tbPassword.Attributes["onchange"] = vm.GetDisplayUnsavedItemsScript();
                tbPassword.Attributes["onkeypress"] = vm.GetDisplayUnsavedItemsScript();
                tbPassword.Attributes["onpaste"] = vm.GetDisplayUnsavedItemsScript();
            }
            else
            {
                System.Diagnostics.Trace.WriteLine("Error: this.vm is missing. Init", _cat);
            }

            // The add button and grid commands are wired here so their handlers run on the
            // postback they cause.
            this.btnAdd.Click += new EventHandler(btnAdd_Click);
            // Add event handlers
            this.RadFolderRuleGrid.ItemCommand += new GridCommandEventHandler(RadFolderRuleGrid_ItemCommand);
            // PreRender runs after every event handler, so the placeholder reflects the password
            // as the handlers left it.
            this.PreRender += new EventHandler(Pages_Exchange_PreRender);

            base.OnInit(e);
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine("Error: While initialising page, Details: " + ex.Message, _cat);
        }
    }

    /// <summary>
    /// A password TextBox does not render its text, so a non-empty password is shown as the
    /// placeholder through the value attribute.
    /// </summary>
    void Pages_Exchange_PreRender(object sender, EventArgs e)
    {
        if (!String.IsNullOrEmpty(tbPassword.Text))
        {
            tbPassword.Attributes.Add("value", fakePassword);
        }
        else
        {
            // Clear removes every attribute, including the unsaved-items handlers added in OnInit,
            // so an empty password box renders without them.
            tbPassword.Attributes.Clear();
        }
    }

    /// <summary>
    /// Subscribed so the master has a cancel handler; it changes no state on this page.
    /// </summary>
    void Pages_Exchange_CancelPressed(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Commits the working copy: ViewState is refreshed first, then the previous settings are read
    /// before vm.settings is replaced, so the audit entry receives both the new and the old values.
    /// </summary>
    void Pages_Exchange_SavePressed(object sender, EventArgs e)
    {
         using (AdaCallContext ctx = AdaCallContext.Enter(true))
         {
            if (this.vm != null)
            {
                try
                {
                    this.ViewState["umpolling"] = ExchangeHelper.SaveXml(this.csUMPolling);
                    
                    using (AuditWrapper audit = new AuditWrapper(Context, ViewState))
                    {
                        // Must be read before the next line overwrites it, or the audit would
                        // compare the new settings with themselves.
                        CSUMPolling source = vm.settings.UMPooling;
                        vm.settings.UMPooling = csUMPolling.UMPolling;
                        audit.LogConfigurationAction(csUMPolling.UMPolling, source,  CSType.UMPolling);
                    }
                    // Reached only if the assignment and audit logging did not throw; any
                    // exception goes to the master's error display instead.
                    vm.DisplaySaveSuccess();
                }
                catch (Exception ex)
                {
                    vm.DisplayException(ex);
                }
            }
            else
            {
                System.Diagnostics.Trace.WriteLine("Error: this.vm is missing. Save", _cat);
            }
         }
    }

    /// <summary>
    /// First request loads the stored settings and binds everything; a postback rebuilds the helper
    /// from ViewState, copies the form into it with SetDetails, then applies any popup result, in
    /// that order, so a returned rule lands on top of the form values.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            if (!Page.IsPostBack)
            {
                //  Get the ViewMaster.
                this.vm = Master as ConfigurationViewMaster;
                if (this.vm != null)
                {
                    using (AdaCallContext ctx = AdaCallContext.Enter(false))
                    {
                        // Load the UMPolling settings from the Store.
                        System.Diagnostics.Trace.WriteLine("Info: Getting UMPolling", _cat);
                        
                        // A missing stored setting is replaced by a new, empty CSUMPolling so the
                        // page can still be edited.
                        CSUMPolling umPolling = this.vm.settings.UMPooling != null ? this.vm.settings.UMPooling : new CSUMPolling();

                        System.Diagnostics.Trace.WriteLine("Info: Creating instance of exchange helper", _cat);
                        csUMPolling = new ExchangeHelper(umPolling);
                    }
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine("Error: this.vm is missing. Load", _cat);
                }

                System.Diagnostics.Trace.WriteLine("Info: Saving UMpolling Infor to ViewState", _cat);
                // Stored as XML text so that later postbacks can rebuild the helper with LoadXml.
                this.ViewState["umpolling"] = ExchangeHelper.SaveXml(csUMPolling);

                System.Diagnostics.Trace.WriteLine("Info: Populating Details", _cat);
                PopulateDetails();

                // Bind the dataset to the datagrid
                System.Diagnostics.Trace.WriteLine("Info: Getting FolderRules and assigning them to Folder Rule Grid", _cat);
                // The grid is bound from the helper only here and in StoreAndRebind; other
                // postbacks rely on the grid's own retained state.
                this.RadFolderRuleGrid.DataSource = this.csUMPolling.GetFolderRules();
                this.RadFolderRuleGrid.DataBind();
            
            }
            else
            {

                if (this.ViewState["umpolling"] != null)
                {
                    csUMPolling = ExchangeHelper.LoadXml(this.ViewState["umpolling"].ToString());  
                }

                // SetDetails writes into the object just loaded from ViewState, so it must follow
                // LoadXml.
                this.SetDetails();  
                // The field holds a value only after the client WindowCallback filled it; an empty
                // string means no popup result came back.
                if (Request.Form[pbControl] != null)
                {
                    if (Request.Form[pbControl].Length > 0)
                    {
                        // Write the new folder rule.
                        this.pbXml_TextChanged(null, null);
                    }
                }
                // Restores the box from the stored password so PreRender's non-empty check shows
                // the placeholder whenever a password is held.
                this.tbPassword.Text = csUMPolling.UMPolling.Password;
            }
            // Hidden on every load; a failed test in btnTest_Click, which runs after Page_Load,
            // makes it visible again.
            this.IMG_UserError.Visible = false;
        
        }
        catch (Exception ex)
        {   // Error Handler
            System.Diagnostics.Trace.WriteLine("Error: An error occured on Page load: " + ex.Message, _cat);
            this.vm.DisplayException(ex);
        }

    }

    #endregion  //  Page Events

    #region Object Datasource

    /// <summary>
    /// Hands the page's own helper to the data source instead of letting it construct one, so it
    /// sees the same rule list as the rest of the page.
    /// </summary>
    protected void UMPollingDataSource_ObjectCreating(object sender, ObjectDataSourceEventArgs e)
    {
        e.ObjectInstance = this.csUMPolling;
    }

    #endregion  //  Object Datasource

    #region Detail Table Data Bind

    /// <summary>
    /// Binds a parent row's detail table to a one-item list holding that row's rule; an empty guid
    /// leaves the data source unset, and a guid FindByGuid cannot locate throws
    /// ArgumentOutOfRangeException, which is not caught here.
    /// </summary>
    protected void RadFolderRuleGrid_DetailTableDataBind(object source, GridDetailTableDataBindEventArgs e)
    {
        if (this.vm != null)
        {
            using (AdaCallContext ctx = AdaCallContext.Enter(false))
            {
                // Get the guid of the parent item.
                string parentGuid = (string)((GridEditableItem)e.DetailTableView.ParentItem).GetDataKeyValue("Guid");

                List<FolderRule> folderList = new List<FolderRule>();
                
                if (!string.IsNullOrEmpty(parentGuid))
                {
                    int index = csUMPolling.FindByGuid(parentGuid);
                    if (index < 0)
                    {
                        throw new ArgumentOutOfRangeException();
                    }
                    folderList.Add(csUMPolling.GetFolderRules()[index]);
                    e.DetailTableView.DataSource = folderList;
                }
            }

        }
        else
        {
            System.Diagnostics.Trace.WriteLine("Error: this.vm is missing. Store and bind", _cat);
            
        }
    }

    #endregion  //  Detail Table Data Bind

    #region Connection Tests

    /// <summary>
    /// Tests the connection with the credentials already copied from the form by SetDetails during
    /// Page_Load and the connection type chosen by the radio buttons, then shows the localized
    /// result through the master.
    /// </summary>
    protected void btnTest_Click(object sender, EventArgs e)
    {
        try
        {
            if (this.vm != null)
            {
                UMRemote umRemote = UMRemote.CreateInstance();
                ConnectionType connectionType;

                using (AdaCallContext ctx = AdaCallContext.Enter(false))
                {
                    connectionType = ConnectionType.MAPI;

                    if (rbEWS.Checked)
                    {
                        connectionType = ConnectionType.EWS;
                    }
                    else	//  By default
                    {
                        connectionType = ConnectionType.MAPI;
                    }

                    TestResult result = umRemote.TestUMPolling(csUMPolling.UMPolling.Username, csUMPolling.UMPolling.Password, connectionType);
                    
                    switch (result)
                    {
                        // ExchangeFailed and Unknown share one message, as do ExchangeLoginFailed
                        // and QueryFailed below; every failure case also shows the error image.
                        case TestResult.ExchangeFailed:
                        case TestResult.Unknown:
                            vm.DisplayWarningMessage(StringsProvider1.GetString(this, "ExchangeFailed"));
                            IMG_UserError.Visible = true;
                            break;

                        case TestResult.ExchangeLoginFailed:
                        case TestResult.QueryFailed:
                            vm.DisplayWarningMessage(StringsProvider1.GetString(this, "ExchangeLoginFailed"));
                            IMG_UserError.Visible = true;
                            break;

                        case TestResult.NoMailboxSyncFailed:
                            vm.DisplayWarningMessage(StringsProvider1.GetString(this, "NoMailboxSyncFailed"));
                            IMG_UserError.Visible = true;
                            break;

                        case TestResult.MAPIFailed:
                            vm.DisplayWarningMessage(StringsProvider1.GetString(this, "MAPIFailed"));
                            IMG_UserError.Visible = true;
                            break;
                        
                        case TestResult.DataSourceFailed:
                            vm.DisplayWarningMessage(StringsProvider1.GetString(this, "DataSourceFailed"));
                            IMG_UserError.Visible = true;
                            break;
                            
                        case TestResult.FailAutodiscovery:
                            vm.DisplayWarningMessage(StringsProvider1.GetString(this, "FailedAutodiscovery"));
                            IMG_UserError.Visible = true;
                            break;
                        
                        // OK is the only case shown as success and the only one that leaves the
                        // error image hidden; a value not listed shows no message.
                        case TestResult.OK:
                            vm.DisplaySuccessMessage(StringsProvider1.GetString(this, "ConnectionSuccess"));
                            break;
                    }
                }
            }
            else
            {
                System.Diagnostics.Trace.WriteLine("Error: this.vm is missing. Load", _cat);
            }
            // Runs even when vm is null, and passes false so a test alone never flags unsaved
            // items.
            this.StoreAndRebind(false);
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine("Error: Test Connection " + ex.Message, _cat);
        }
    }
    #endregion  //  Connection Tests

    #region Button Events

    /// <summary>
    /// SetDetails has already copied the checkbox into UMPolling.Enabled during Page_Load, so
    /// EnableControls follows the new state; StoreAndRebind gets the negated checkbox, so only
    /// unchecking flags unsaved items a second time.
    /// </summary>
    protected void Enabled_Changed(object sender, EventArgs e)
    {
        EnableControls(true);
        this.StoreAndRebind(!cbPollingEnable.Checked); 
    }
    #endregion  //  Button Events

    #region Folder Rule Grid functions

    /// <summary>
    /// Configure opens the popup for the clicked rule; Delete finds the rule's guid through the
    /// row's data key, removes it and rebinds with the unsaved flag; any other command name is
    /// ignored.
    /// </summary>
    public void RadFolderRuleGrid_ItemCommand(object source, GridCommandEventArgs e)
    {
        string guid;
        try
        {   
            switch (e.CommandName)
            {   
                case "Configure":
                {
                    this.RadFolderRuleGrid_EditCommand(source, e); 
                    break;
                }
                
                case "Delete":
                {
                    guid = this.RadFolderRuleGrid.MasterTableView.DataKeyValues[e.Item.ItemIndex]["Guid"].ToString();
                
                    this.csUMPolling.DeleteFolderRule(guid);
                    this.StoreAndRebind(true);
                    break;
                }
            }
        }
        catch (Exception ex)
        {
            this.vm.DisplayException(ex);
        }
        
    }

    /// <summary>
    /// Opens the popup for an existing rule: if the guid cannot be read it stays empty and
    /// FindByGuid is tried with it, and a negative index throws into the catch, which shows the
    /// error through the master.
    /// </summary>
    protected void RadFolderRuleGrid_EditCommand(object source, GridCommandEventArgs e)
    {
        string guid = string.Empty;
        FolderRule folderRule = null;
        string newConfigWindow;
        int index;
        try
        {
            // Find the edit folder rule - get the guid.
            try
            {
                guid = this.RadFolderRuleGrid.MasterTableView.DataKeyValues[e.Item.ItemIndex]["Guid"].ToString();
            }
            catch (Exception)
            {
                // New Item being added.
            }

            index = this.csUMPolling.FindByGuid(guid);
            if (index < 0)
            {
                throw new ArgumentOutOfRangeException();
            }

            folderRule = this.csUMPolling.GetFolderRules()[index];

            // Open popup window.
            newConfigWindow = string.Format(configWindowScript, "exchange_configure.aspx");

            // Create js function to grab configuration xml from a hidden control.
            byte[] bytes = Encoding.Unicode.GetBytes(FolderRuleHolder.SaveXml(folderRule));
            // The rule XML is encoded as UTF-16 bytes and then base64, so it can travel in a
            // hidden field and be decoded the same way in pbXml_TextChanged.
            string confXml = Convert.ToBase64String(bytes);

            // Add hidden controls for xml and id of folder rule.
            this.ClientScript.RegisterHiddenField("configXml", confXml);
            // This field is posted with the form, and pbXml_TextChanged reads
            // Request.Form["configId"] as the guid passed to UpdateFolderRule.
            this.ClientScript.RegisterHiddenField("configId", guid);

            // Script to get configxml and configid from hidden controls.
            string confScript = String.Format(configScript, "configXml", "configId");
            // ClientScriptManager keeps only the first block registered with a given type and key,
            // so "configGet" and "configResults" are emitted at most once per response.
            this.ClientScript.RegisterClientScriptBlock(typeof(string), "configGet", confScript);

            // Script to open the popup window.
            this.ClientScript.RegisterStartupScript(typeof(string), "configWindow", newConfigWindow);

            // Create js function to cause postback similar to button control or something.
            this.ClientScript.RegisterHiddenField(pbControl, "");
            // Produces the client call that posts back to this page; it fills {1} in resultScript.
            string pbRef = this.ClientScript.GetPostBackEventReference(this, "");

            string script = string.Format(resultScript, pbControl, pbRef);
            this.ClientScript.RegisterClientScriptBlock(typeof(string), "configResults", script);
        }
        catch (Exception ex)
        {
            this.vm.DisplayException(ex);
        }
    }
    #endregion

    #region Add Button

    /// <summary>
    /// Same popup set-up as the edit command, but with empty XML and id, so the popup starts with
    /// no existing rule.
    /// </summary>
    protected void btnAdd_Click(object sender, EventArgs e)
    {

        string newConfigWindow = string.Format(configWindowScript, "exchange_configure.aspx");

        // Nothing for js function to get back in this case.

        // Add hidden controls for xml and id of folder rule.
        this.ClientScript.RegisterHiddenField("configXml", "");
        this.ClientScript.RegisterHiddenField("configId", "");

        // Script to get configxml and configid from hidden controls.
        string confScript = String.Format(configScript, "configXml", "configId");
        this.ClientScript.RegisterClientScriptBlock(typeof(string), "configGet", confScript);

        // Script to open the popup window.
        this.ClientScript.RegisterStartupScript(typeof(string), "configWindow", newConfigWindow);

        // Create js function to cause postback similar to button control or something.
        this.ClientScript.RegisterHiddenField(pbControl, "");
        string pbRef = this.ClientScript.GetPostBackEventReference(this, "");

        string script = string.Format(resultScript, pbControl, pbRef);
        this.ClientScript.RegisterClientScriptBlock(typeof(string), "configResults", script);
    }
    #endregion

    #region Store & Load Details Helper functions

    /// <summary>
    /// Saves the working copy to ViewState first, so it persists even when vm is null, then rebinds
    /// the grid, optionally flags unsaved items, and refreshes the detail controls, which also
    /// resets their enabled state.
    /// </summary>
    private void StoreAndRebind(bool saveChanges)
    {
        this.ViewState["umpolling"] = ExchangeHelper.SaveXml(csUMPolling);

        if (vm != null)
        {
            using (AdaCallContext ctx = AdaCallContext.Enter(false))
            {
                this.RadFolderRuleGrid.DataSource = this.csUMPolling.GetFolderRules();
                this.RadFolderRuleGrid.DataBind();
                
                if (saveChanges)
                {
                    vm.DisplayUnsavedItems();
                }
            }
        }
        else
        {
            System.Diagnostics.Trace.WriteLine("Error: this.vm is missing. Store and bind", _cat);
        }
        PopulateDetails();           
    }

    /// <summary>
    /// Controls are enabled only when data sources exist, hold at least one location, and polling
    /// is enabled; with zero locations everything stays disabled whatever the checkbox says, while
    /// the checkbox itself is never disabled here.
    /// </summary>
    private void EnableControls(bool displayUnsavedSettings)
    {
        bool exchangeEnabled = vm.settings.DataSources != null && vm.settings.DataSources.Locations.Length > 0 && csUMPolling.UMPolling.Enabled; 
        
        //  Controls
        tbLogin.Enabled = exchangeEnabled;
        tbPassword.Enabled = exchangeEnabled;
        lbLogin.Enabled = exchangeEnabled;
        lbPassword.Enabled = exchangeEnabled;
        rbMAPI.Enabled = exchangeEnabled;
        lblRequiresDownload.Enabled = exchangeEnabled;
        rbEWS.Enabled = exchangeEnabled;
        btnTest.Enabled = exchangeEnabled;
        
        //  Replace href link text.
        if (exchangeEnabled)
        {
            this.lblRequiresDownload.Text = StringsProvider1.GetString(lblRequiresDownload, "");
        }
        else
        {
            // Rewriting "href" to "hrefdisabled" in the localized text leaves the embedded link
            // without a working href attribute while disabled.
            this.lblRequiresDownload.Text = StringsProvider1.GetString(lblRequiresDownload, "").Replace("href", "hrefdisabled");
        }
        
        //  Cosmetic changes
        lblConnectionSettings.CssClass = exchangeEnabled ? "label" : "label_disabled";
        lblConnectingUsing.CssClass = exchangeEnabled ? "label" : "label_disabled";
        lblSupportsMAPI.CssClass = exchangeEnabled ? "normal_text" : "normal_text_disabled";
        lblRequiresDownload.CssClass = exchangeEnabled ? "normal_text" : "normal_text_disabled";
        lblSupportsEWS.CssClass = exchangeEnabled ? "normal_text" : "normal_text_disabled";
        lblLoginHere.CssClass = exchangeEnabled ? "label" : "label_disabled";
        tbLogin.CssClass = exchangeEnabled ? "editbox" : "editbox_disabled";
        tbPassword.CssClass = exchangeEnabled ? "editbox" : "editbox_disabled";
        
        if (displayUnsavedSettings)
        {
            vm.DisplayUnsavedItems();
        }
    }
    #endregion

    #region PostBack Functions
    /// <summary>
    /// Applies the popup result: the posted value is split on commas and its first part, base64
    /// text which contains no comma, is decoded back from UTF-16; an empty rule updates nothing and
    /// rebinds without flagging, and the guid comes from the configId field, not from the second
    /// part.
    /// </summary>
    protected void pbXml_TextChanged(object sender, EventArgs e)
    {
        FolderRule newRule = null;
        try
        {
            // The returned value is given in the form "encodedXML,configId".
            string[] elements = Request.Form[pbControl].Split(',');
            string strRule;

            // Decode
            byte[] bytes = Convert.FromBase64String(elements[0]);
            strRule = System.Text.Encoding.Unicode.GetString(bytes);

            // If string is not empty, save it to our field.
            if (!string.IsNullOrEmpty(strRule))
            {
                newRule = FolderRuleHolder.LoadXml(strRule);
                this.csUMPolling.UpdateFolderRule(newRule, Request.Form["configId"]);
            }
            this.StoreAndRebind(!string.IsNullOrEmpty(strRule));
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine(string.Format("Error: Failed to update settings", ex.Message), _cat);
        }
    }

    /// <summary>
    /// Text over 60 characters becomes its first 40, "..." and its last 20, so 100 characters give
    /// 63; text of exactly 60 is returned unchanged.
    /// </summary>
    private string ShortenText(string txt)
    {
        if (txt.Length > 60)
        {
            return string.Format("{0}...{1}", txt.Substring(0, 40), txt.Substring(txt.Length-20));
        }

        return txt;
    }
#endregion

    #region Details

    /// <summary>
    /// Copies the working copy into the controls; if ConnectionType is neither MAPI nor EWS both
    /// radio buttons end up unchecked, and an empty stored username defaults the login box to the
    /// current thread principal's name.
    /// </summary>
    private void PopulateDetails()
    {
        if (this.vm != null)
        {
            cbPollingEnable.Checked = this.csUMPolling.UMPolling.Enabled;
            rbMAPI.Checked = this.csUMPolling.UMPolling.ConnectionType == ConnectionType.MAPI;
            rbEWS.Checked = this.csUMPolling.UMPolling.ConnectionType == ConnectionType.EWS;
            
            this.EnableControls(false);
            if (String.IsNullOrEmpty(this.csUMPolling.UMPolling.Username))
            {
                this.tbLogin.Text = Thread.CurrentPrincipal.Identity.Name;
            }
            else
            {
                this.tbLogin.Text = this.csUMPolling.UMPolling.Username;
            }
            this.tbPassword.Text = this.csUMPolling.UMPolling.Password;
        }
        else
        {
            System.Diagnostics.Trace.WriteLine("Error: vm is missing. Populate Details", _cat);
        }
    }

    /// <summary>
    /// Copies the form into the working copy; the password is overwritten only by a non-empty value
    /// other than the placeholder, the username is copied even when empty, and any state other than
    /// EWS checked gives MAPI.
    /// </summary>
    private void SetDetails()
    {
        if (csUMPolling.UMPolling != null)
        {
            csUMPolling.UMPolling.Enabled = cbPollingEnable.Checked;

            if (!String.IsNullOrEmpty(tbPassword.Text) 
                && !tbPassword.Text.Equals(fakePassword, StringComparison.InvariantCultureIgnoreCase))
            {
                csUMPolling.UMPolling.Password = tbPassword.Text;
            }

            csUMPolling.UMPolling.Username = tbLogin.Text;
            
            ConnectionType newConnType = ConnectionType.MAPI;

            if (rbEWS.Checked)
            {
                newConnType = ConnectionType.EWS;
            }
            else	//  By default
            {
                newConnType = ConnectionType.MAPI;
            }

            csUMPolling.UMPolling.ConnectionType = newConnType;
        }
    }
    #endregion

    /// <summary>
    /// Joins the rule's folders with localized formats: the first goes through FormatQuote and each
    /// later one is combined with the text so far through FormatOR, so A, B, C give
    /// FormatOR(FormatOR(FormatQuote(A), B), C); an empty list gives an empty string.
    /// </summary>
    public string GetFolders(object s)
    {
        string folders = string.Empty;
        FolderRule item = (FolderRule)s;

        List<string> mons = item.Folders;
        int count = mons.Count;
        for (int n = 0; n < count; n++)
        {
            if (n == 0)
            {
                folders = string.Format(StringsProvider1.GetString("/common_policy..FormatQuote"), mons[n]);
            }
            else
            {
                folders = string.Format(StringsProvider1.GetString("/common_policy..FormatOR"), folders, mons[n]);
            }
        }
        return folders;
    }

    /// <summary>
    /// If any mailbox matches ExchangeHelper.AllUsers, the whole list is shown as the single
    /// localized AllUsers label; otherwise display names are joined the same way as in GetFolders,
    /// with the mailbox type telling DisplayName whether the entry is a user.
    /// </summary>
    public string GetUsers(object s)
    {
        string users = string.Empty;
        FolderRule item = (FolderRule)s;
        List<Mailbox> mons = item.Mailboxes;
        int count = mons.Count;
        if (mons.Exists(ExchangeHelper.AllUsers))
        {
            users = string.Format(StringsProvider1.GetString("/common_policy..FormatQuote"), StringsProvider1.GetString(this, "AllUsers"));
        }
        else
        {
            for (int n = 0; n < count; n++)
            {
                if (n == 0)
                {
                    users = string.Format(StringsProvider1.GetString("/common_policy..FormatQuote"), csUMPolling.DisplayName(mons[n].Data, mons[n].Type == MailboxType.User)); 
                }
                else
                {
                    users = string.Format(StringsProvider1.GetString("/common_policy..FormatOR"), users, csUMPolling.DisplayName(mons[n].Data, mons[n].Type == MailboxType.User)); 
                }
            }
        }
        return users;
    }
}
