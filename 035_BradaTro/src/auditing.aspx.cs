/*
 * Code-behind for an auditing settings page that lists audit databases in a grid, lets one be
 * chosen as primary, turns auditing on or off and picks the date format for reports. The working
 * settings sit in an AuditHelper that is written to ViewState as XML after each change and read
 * back at the start of every postback. The Configure, Upload and DeleteDb grid commands do not
 * change anything themselves: they put the selected database's XML and Guid into hidden fields,
 * open auditing_configure.aspx in a window, and register a callback that writes the window's
 * result into the pbControl field and posts back. Page_Load sees that field and hands it to
 * pbXml_TextChanged, which updates or deletes the database and rebinds. The master page's Save
 * event copies the working settings into the shared configuration and logs the old and new values.
 */
using System;
using System.Text;
using System.Data;
using System.Configuration;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.ComponentModel;
using System.Web.UI;
using Search.Query;
using Telerik.WebControls;
using BradaTro.Web;
using Store.Audit;
using BradaTro.Ada.Security;
using BradaTro.Store;


public partial class Pages_auditing : System.Web.UI.Page
{

	/// <summary>
	/// Convert.ToBoolean on a missing key gets null and yields false, so by default a change from
	/// the configuration window is only flagged as unsaved instead of being saved at once.
	/// </summary>
	private bool saveSettings = System.Convert.ToBoolean(System.Configuration.ConfigurationManager.AppSettings["SaveAuditSettings"]);

	private const string _cat = "Auditing";

	/// <summary>
	/// Working copy of the auditing settings for this request; a page instance lasts one request,
	/// so it is rebuilt from ViewState["auditing"] on every postback.
	/// </summary>
	private AuditHelper csAuditing = null;
    /// <summary>
    /// Set from the master page in OnInit and again on first load in Page_Load; every settings
    /// read, save and error display goes through it.
    /// </summary>
    private BradaTro.Web.ConfigurationViewMaster vm = null;

	/// <summary>
	/// Name of the hidden form field that carries the configuration window's result back to the
	/// server; a non-empty value on postback is what triggers pbXml_TextChanged.
	/// </summary>
	private const string pbControl = "ctl00_plhContent_newdbs";

	/// <summary>
	/// This and the two getters below read tooltip text keyed by the grid control, for use from the
	/// page markup.
	/// </summary>
	protected string GetUploadBtnTooltip()
	{
		return StringsProvider1.GetString(RadServerGrid, "UploadBtnTT");
	}

	protected string GetConfigureBtnTooltip()
	{
		return StringsProvider1.GetString(RadServerGrid, "ConfigureBtnTT");
	}

	protected string GetDeleteBtnTooltip()
	{
		return StringsProvider1.GetString(RadServerGrid, "DeleteBtnTT");
	}

	/// <summary>
	/// Arguments are the target page, the encoded server and server name, then three booleans for
	/// analyse, edit and delete, which choose the mode of the configuration window.
	/// </summary>
	private const string configWindowScript = @"
                <script language=JavaScript>
					openWindow('{0}?server={1}&serverName={2}&analyse={3}&edit={4}&delete={5}');
				</script>";

	/// <summary>
	/// The braces are doubled because the text goes through string.Format; GetConfigXml and
	/// GetConfigId let the configuration window read the hidden configXml and configId fields.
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
				</script>";


	/// <summary>
	/// {0} is the hidden field name and {1} a postback reference; WindowCallback stores the
	/// window's return value in that field and then posts back, and pbNow posts back without
	/// storing anything.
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
	/// Runs before Page_Load, so the master's Save and Cancel handlers and the grid command handler
	/// are attached on every request, not just the first one.
	/// </summary>
	protected override void OnInit(EventArgs e)
	{
		try
		{
			// Each strings provider is initialised before its first GetString call below.
			this.StringsProvider1.BeginInit();
			this.StringsProvider1.EndInit();
			this.StringsProvider2.BeginInit();
			this.StringsProvider2.EndInit();
			this.StringsProvider3.BeginInit();
			this.StringsProvider3.EndInit();
			this.cbAuditingEnable.ToolTip = StringsProvider1.GetString("/auditing_aspx.cbAuditingEnableToolTip");

            // If the master page is not a ConfigurationViewMaster, the Save and Cancel handlers
            // are never attached and only a trace line records it.
            vm = this.Master as ConfigurationViewMaster;
            if (vm != null)
            {
                vm.SavePressed += new SaveButtonPressedEventHandler(Pages_Auditing_SavePressed);
                vm.CancelPressed += new CancelButtonPressedEventHandler(Pages_Auditing_CancelPressed);
            }
            else
            {
                System.Diagnostics.Trace.WriteLine("Error: this.vm is missing. Init", _cat);
            }

			this.RadServerGrid.ItemCommand += new GridCommandEventHandler(RadServerGrid_ItemCommand);

			string auditDBImg = @"<img border=0 style='vertical-align:middle; text-align:center' src='Img/database_settings.gif' />";
			string auditUploadImg = @"<img border=0 style='vertical-align:middle; text-align:center' src='Img/uploadtrace16.gif' />";

			// Description texts, date format items and the format sample are only built on the
			// first request; after that the controls keep them through their own state.
			if (!Page.IsPostBack)
			{
				this.lblDescription.Text = string.Format(StringsProvider3.GetString(this, "lblDescriptionFormat"), auditDBImg, auditUploadImg, string.Format("<br /><br /><strong>{0}</strong>", StringsProvider3.GetString(this, "Note")));
				this.lblEndNote.Text = string.Format(StringsProvider3.GetString(this, "lblEndNoteFormat"), string.Format("<br /><br /><strong>{0}</strong>", StringsProvider3.GetString(this, "Note")), auditDBImg);

                this.ddlDateFormat.Items.Clear();
                this.ddlDateFormat.Items.Add(new RadComboBoxItem(StringsProvider1.GetString(this, "Short"), "short"));
                this.ddlDateFormat.Items.Add(new RadComboBoxItem(StringsProvider1.GetString(this, "Long"), "long"));
                // The stored profile value, for example "short", selects the matching item and is
                // also passed to the sample display.
                string valueFormat = this.Context.Profile.GetPropertyValue("AuditingReportDateTimeFormat").ToString();
                this.ddlDateFormat.SelectedValue=valueFormat;
                this.lblLanguageCulture.ToolTip = this.StringsProvider1.GetString(lblLanguageCulture,"Tooltip");
                
                // Passing false for saveChanges shows the sample without flagging the page as
                // having unsaved items.
                this.ShowReportDateTimeFormat(false,false,valueFormat);
            }

			base.OnInit(e);
		}
		catch (Exception ex)
		{
			System.Diagnostics.Trace.WriteLine("Error: While initialising page, Details: " + ex.Message, _cat);
		}
	}

	/// <summary>
	/// Cancel does no work here; nothing on this page reacts to it.
	/// </summary>
	void Pages_Auditing_CancelPressed(object sender, EventArgs e)
	{
	}

    /// <summary>
    /// Runs when the master's Save button is pressed, and also directly from StoreAndRebind and
    /// ShowReportDateTimeFormat when auto-save is on.
    /// </summary>
    void Pages_Auditing_SavePressed(object sender, EventArgs e)
    {
        using (AdaCallContext context = AdaCallContext.Enter(true))
        {
            if (this.vm != null)
            {
                try
                {
                    using (AuditWrapper wrapper = new AuditWrapper(Context, ViewState))
                    {
                        // The current settings are captured before being replaced, so that
                        // LogConfigurationAction can record both the new and the previous auditing
                        // settings.
                        BradaTro.CS.CSAuditing oldCsAuditing = vm.settings.Auditing;
                        vm.settings.Auditing = csAuditing.Audit;
                        wrapper.LogConfigurationAction(csAuditing.Audit, oldCsAuditing, BradaTro.CS.CSType.Auditing);
                        // The date format is stored in the user profile only here, so a format
                        // change takes effect only when settings are saved.
                        this.Context.Profile.SetPropertyValue("AuditingReportDateTimeFormat", this.ddlDateFormat.SelectedValue);
                    }
                    
                    // Success is reported only after the wrapper is disposed without an exception;
                    // any failure goes to DisplayException instead.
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
	/// Page_Load loads the working settings from configuration on the first request, or from
	/// ViewState on a postback, before any control event handler uses csAuditing.
	/// </summary>
	protected void Page_Load(object sender, EventArgs e)
	{
		try
		{
			if (!Page.IsPostBack)
			{
                vm = this.Master as ConfigurationViewMaster;
                if (vm != null)
                {
                    BradaTro.CS.CSAuditing csAudit;
                    using (AdaCallContext context = AdaCallContext.Enter(false))
                    {
                        // With no auditing settings in the configuration, an empty CSAuditing is
                        // used so the page can still list and add databases.
                        csAudit = (vm.settings.Auditing != null) ? vm.settings.Auditing : new BradaTro.CS.CSAuditing();
                        csAuditing = new AuditHelper(csAudit);
                    }
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine("Error: this.vm is missing. Load", _cat);
                }

				// The serialised settings are the only state that carries csAuditing into later
				// postbacks.
				this.ViewState["auditing"] = AuditHelper.SaveXml(csAuditing);
				PopulateServerList();

				this.RadServerGrid.DataSource = csAuditing.GetServers(vm.settings.Store);
				this.RadServerGrid.DataBind();
			}
			else
			{
				if (this.ViewState["auditing"] != null)
				{
					// This has to come before the pbControl check and SetPrimaryServer, because
					// both use csAuditing.
					this.csAuditing = AuditHelper.LoadXml(this.ViewState["auditing"].ToString());
				}

				//Check if we got a postback from auditing_analyse.aspx
				if (Request.Form[pbControl] != null && Request.Form[pbControl].Length > 0)
				{
					// The configuration window has returned a result through the hidden field; it
					// is processed here, before control change events run.
					pbXml_TextChanged(null, null);
				}

				// The primary server selection and the enable checkbox are copied into the
				// settings on every postback, so Save and the change handlers that run later in
				// the request see the current choices.
				this.SetPrimaryServer();
			}
		}
		catch (Exception ex)
		{
			vm.DisplayException(ex);
		}
	}

	/// <summary>
	/// Gives the ObjectDataSource the page's working settings as its object, instead of letting it
	/// create a new instance.
	/// </summary>
	protected void AuditDataSource_ObjectCreating(object sender, ObjectDataSourceEventArgs e)
	{
		e.ObjectInstance = csAuditing;
	}

	/// <summary>
	/// Changing the primary database only marks the page as unsaved; autoSave is always false here.
	/// </summary>
	protected void ServerList_SelectedIndexChanged(object sender, EventArgs e)
	{
		this.StoreAndRebind(true, false);
	}


    /// <summary>
    /// Event of ddlDateFormat which in charge of being fired when a date and time format is 
    /// selected.
    /// </summary>
    /// <param name="sender">
    /// Represents who is raising the event
    /// </param>
    /// <param name="e">
    /// Event arguments
    /// </param>
    protected void ddlDateFormat_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Only the sample labels change and the page is marked unsaved; the chosen format reaches
        // the profile in the Save handler.
        this.ShowReportDateTimeFormat(true, false, this.ddlDateFormat.SelectedValue);
    }

	/// <summary>
	/// Fills the detail table of an expanded grid row with that database's archive stores; a row
	/// with no Guid gets an empty list.
	/// </summary>
	protected void RadServerGrid_DetailTableDataBind(object source, GridDetailTableDataBindEventArgs e)
	{
        if (this.vm != null)
        {
            using (AdaCallContext context = AdaCallContext.Enter(false))
            {
                // The parent row's Guid data key identifies the audit database, and the row's
                // lbServerName label supplies the server name.
                string id = (string)((GridEditableItem)e.DetailTableView.ParentItem).GetDataKeyValue("Guid");

                GridDataItem item = e.DetailTableView.ParentItem;
                Label ServerNameLabel = (Label)(item.FindControl("lbServerName"));
                string serverName = ServerNameLabel.Text;

                List<Store.Audit.ArchiveStore> archiveStores = new List<Store.Audit.ArchiveStore>();

                if (!string.IsNullOrEmpty(id))
                {
                    int i = csAuditing.FindByGuid(id);
                    // A Guid not found among the databases raises ArgumentOutOfRangeException,
                    // which this handler does not catch.
                    if (i < 0) throw new ArgumentOutOfRangeException();
                    BradaTro.CS.AuditDatabase selectedServer = csAuditing.GetAuditDatabases()[i];

                    archiveStores = csAuditing.GetArchiveStores(selectedServer.ConfigArchive.OuterXml, serverName, this.vm.settings.Store, this.vm.settings.DbManagement, selectedServer.Enabled);
                    // The archive store list is also kept in Session under "AuditStores".
                    Session["AuditStores"] = archiveStores;
                }

                e.DetailTableView.DataSource = archiveStores;
            }
        }
        else
        {
            System.Diagnostics.Trace.WriteLine("Error: this.vm is missing. Store and bind", _cat);
        }
    }

	/// <summary>
	/// Toggling the enable checkbox flags the change as unsaved and rebinds the list and grid.
	/// </summary>
	protected void Enabled_Changed(object sender, EventArgs e)
	{
		StoreAndRebind(true, false);
	}

	/// <summary>
	/// Dispatches grid commands by name; a command name not listed here does nothing, and
	/// exceptions are shown through the master page.
	/// </summary>
	public void RadServerGrid_ItemCommand(object source, GridCommandEventArgs e)
	{
		try
		{
			switch (e.CommandName)
			{
				case "Configure":
					RadServerGrid_EditCommand(source, e);
					break;

				// Upload opens the configuration window in analyse mode (analyse true, edit and
				// delete false) for an existing database.
				case "Upload":
					try
					{
                        // The row's Guid comes from the grid's data keys at the command item's
                        // index.
                        string id = RadServerGrid.MasterTableView.DataKeyValues[e.Item.ItemIndex]["Guid"].ToString();
						int i = csAuditing.FindByGuid(id);
						if (i < 0) throw new ArgumentOutOfRangeException();
						BradaTro.CS.AuditDatabase selectedServer = csAuditing.GetAuditDatabases()[i];
						GridDataItem item = e.Item as GridDataItem;
						Label ServerNameLabel = (Label)(item.FindControl("lbServerName"));
						Label ServerLabel = (Label)(item.FindControl("lbServer"));

						// register java script for window management
						string script = string.Format(configWindowScript, "auditing_configure.aspx", HttpUtility.UrlEncode(ServerLabel.Text), HttpUtility.UrlEncode(ServerNameLabel.Text), true, false, false);

						// register java script for handling configuration write and read
						byte[] xmlBytes = Encoding.Unicode.GetBytes(BradaTro.CS.AuditDatabase.SaveXml(selectedServer));
						// The XML is turned into UTF-16 bytes and then Base64, and
						// pbXml_TextChanged reverses this with the same encoding, so the two must
						// stay in step.
						string xmlstring = Convert.ToBase64String(xmlBytes);
						// configXml and configId are the fields that the configScript functions
						// read from the window.
						Page.ClientScript.RegisterHiddenField("configXml", xmlstring);
						Page.ClientScript.RegisterHiddenField("configId", id);
						// The configScript functions are formatted with the names of those two
						// hidden fields.
						string geteConfigScript = string.Format(configScript, "configXml", "configId");
						Page.ClientScript.RegisterClientScriptBlock(typeof(string), "configGet", geteConfigScript);

						// register java script that lauches conifuration dialog
						Page.ClientScript.RegisterStartupScript(typeof(string), "configWindow", script);

						// The result field starts empty; only the window's callback fills it, so a
						// normal postback does not trigger pbXml_TextChanged.
						Page.ClientScript.RegisterHiddenField(pbControl, "");
						// The postback reference targets the page with an empty argument; the
						// result itself travels in the hidden field, not in the event argument.
						string resultPostbackScript = Page.ClientScript.GetPostBackEventReference(this, "");
						string resultScript = string.Format(Pages_auditing.resultScript, pbControl, resultPostbackScript);
						Page.ClientScript.RegisterClientScriptBlock(typeof(string), "configResults", resultScript);
					}
					catch (Exception ex)
					{
						vm.DisplayException(ex);
					}
					break;

				case "DeleteDb":
					DeleteDatabase(e);
					break;
			}
		}
		catch (Exception ex)
		{
			vm.DisplayException(ex);
		}
	}

	/// <summary>
	/// EditCommand opens the configuration window either in edit mode for an existing database or
	/// with all flags false for a new one, depending on whether the row has a Guid.
	/// </summary>
	protected void RadServerGrid_EditCommand(object source, GridCommandEventArgs e)
	{
		string id = string.Empty;
		string script;
		BradaTro.CS.AuditDatabase auditDb = null;

		try
		{
			// If the row's data key cannot be read, the exception is ignored and id stays empty,
			// which leads to the new-database branch.
			id = this.RadServerGrid.MasterTableView.DataKeyValues[e.Item.ItemIndex]["Guid"].ToString();
		}
		catch (Exception)
		{
            //when adding new Database this error happens
		}

		try
		{
			GridDataItem item = e.Item as GridDataItem;
			Label ServerNameLabel = (Label)(item.FindControl("lbServerName"));
			Label ServerLabel = (Label)(item.FindControl("lbServer"));

			// An existing database sends edit true and fills configXml and configId; a new one
			// sends empty hidden fields.
			if (!String.IsNullOrEmpty(id))
			{
				int i = csAuditing.FindByGuid(id);
				if (i < 0) throw new ArgumentOutOfRangeException();
				auditDb = csAuditing.GetAuditDatabases()[i];

				// register java script for window management
				script = string.Format(configWindowScript, "auditing_configure.aspx", HttpUtility.UrlEncode(ServerLabel.Text), HttpUtility.UrlEncode(ServerNameLabel.Text), false, true, false);

				// register java script for handling configuration write and read
				byte[] xmlBytes = Encoding.Unicode.GetBytes(BradaTro.CS.AuditDatabase.SaveXml(auditDb));
				string xmlstring = Convert.ToBase64String(xmlBytes);
				Page.ClientScript.RegisterHiddenField("configXml", xmlstring);
				Page.ClientScript.RegisterHiddenField("configId", id);
			}
			else
			{
				// register java script for window management
				script = string.Format(configWindowScript, "auditing_configure.aspx", HttpUtility.UrlEncode(ServerLabel.Text), HttpUtility.UrlEncode(ServerNameLabel.Text), false, false, false);

				// register java script for handling configuration write and read
				Page.ClientScript.RegisterHiddenField("configXml", "");
				// Empty configXml and configId tell the window that there is no existing database
				// to load.
				Page.ClientScript.RegisterHiddenField("configId", "");
			}

			string scriptRegisterConfigXml = string.Format(configScript, "configXml", "configId");
			Page.ClientScript.RegisterClientScriptBlock(typeof(string), "configGet", scriptRegisterConfigXml);

			// register java script that lauches conifuration dialog
			Page.ClientScript.RegisterStartupScript(typeof(string), "configWindow", script);

			Page.ClientScript.RegisterHiddenField(pbControl, "");
			string resultPostbackScript = Page.ClientScript.GetPostBackEventReference(this, "");
			string resultScript = string.Format(Pages_auditing.resultScript, pbControl, resultPostbackScript);
			Page.ClientScript.RegisterClientScriptBlock(typeof(string), "configResults", resultScript);

			//Database stores
			List<Store.Audit.ArchiveStore> archiveStores = this.csAuditing.GetArchiveStores(auditDb == null ? null : auditDb.ConfigArchive.OuterXml, ServerNameLabel.Text, this.vm.settings.Store, this.vm.settings.DbManagement, auditDb == null ? false : auditDb.Enabled);

			// The archive stores are computed with a null archive XML and disabled state when no
			// database was found, and are kept in Session["AuditStores"].
			Session["AuditStores"] = archiveStores;
		}
		catch (Exception ex)
		{
			vm.DisplayException(ex);
		}
	}

	/// <summary>
	/// Deleting also goes through the configuration window, opened with the delete flag; the
	/// database is only removed in pbXml_TextChanged when the returned action is "Delete".
	/// </summary>
	private void DeleteDatabase(GridCommandEventArgs e)
	{
		string id = RadServerGrid.MasterTableView.DataKeyValues[e.Item.ItemIndex]["Guid"].ToString();
		int i = csAuditing.FindByGuid(id);
		if (i < 0) throw new ArgumentOutOfRangeException();
		BradaTro.CS.AuditDatabase selectedServer = csAuditing.GetAuditDatabases()[i];
		GridDataItem item = e.Item as GridDataItem;
		Label ServerNameLabel = (Label)(item.FindControl("lbServerName"));
		Label ServerLabel = (Label)(item.FindControl("lbServer"));

		// register java script for window management
		string script = string.Format(configWindowScript, "auditing_configure.aspx", HttpUtility.UrlEncode(ServerLabel.Text), HttpUtility.UrlEncode(ServerNameLabel.Text), false, false, true);

		// register java script for handling configuration write and read
		byte[] xmlBytes = Encoding.Unicode.GetBytes(BradaTro.CS.AuditDatabase.SaveXml(selectedServer));
		string xmlstring = Convert.ToBase64String(xmlBytes);
		Page.ClientScript.RegisterHiddenField("configXml", xmlstring);
		Page.ClientScript.RegisterHiddenField("configId", id);
		string geteConfigScript = string.Format(configScript, "configXml", "configId");
		Page.ClientScript.RegisterClientScriptBlock(typeof(string), "configGet", geteConfigScript);

		// register java script that lauches conifuration dialog
		Page.ClientScript.RegisterStartupScript(typeof(string), "configWindow", script);

		Page.ClientScript.RegisterHiddenField(pbControl, "");
		string resultPostbackScript = Page.ClientScript.GetPostBackEventReference(this, "");
		string resultScript = string.Format(Pages_auditing.resultScript, pbControl, resultPostbackScript);
		Page.ClientScript.RegisterClientScriptBlock(typeof(string), "configResults", resultScript);
	}

	/// <summary>
	/// StoreAndRebind serialises the working settings into ViewState first, so the change survives
	/// even if the master page is missing, then refills the primary list and the grid.
	/// </summary>
	private void StoreAndRebind(bool saveChanges, bool autoSave)
	{
		// The settings are written to ViewState here every time, which is how an edit reaches the
		// next postback.
		this.ViewState["auditing"] = AuditHelper.SaveXml(csAuditing);
        if (vm != null)
        {
            using (AdaCallContext context = AdaCallContext.Enter(false))
            {
                PopulateServerList();
                this.RadServerGrid.DataSource = csAuditing.GetServers(vm.settings.Store);
                this.RadServerGrid.DataBind();

                // saveChanges false only rebinds; true either saves at once (autoSave) or flags
                // unsaved items on the master page.
                if (saveChanges)
                {
                    if (autoSave)
                    {
                        Pages_Auditing_SavePressed(null, null);
                    }
                    else
                    {
                        vm.DisplayUnsavedItems();
                    }
                }
            }
        }
        else
        {
            System.Diagnostics.Trace.WriteLine("Error: this.vm is missing. Store and bind", _cat);
        }
	}


    /// <summary>
    /// Method which will show the sample for the report date and time format according
    /// to a specified date format (note: the selected date and time format in the combobox
    /// depends on it). 
    /// </summary>
    /// <param name="saveChanges">
    /// Save all changes if it is true, otherwise do not save
    /// </param>
    /// <param name="autoSave">
    /// Automatically saves all changes, otherwise will not display 
    /// information about saving all changes
    /// </param>
    /// <param name="valueFormat">
    /// Value format
    /// </param>
    private void ShowReportDateTimeFormat(bool saveChanges, bool autoSave, string valueFormat)
    {
        // On the first request vm has already been set in OnInit, so the sample is shown whenever
        // the master page is of the expected type.
        if (vm != null)
        {
            System.Diagnostics.Trace.WriteLine("User is trying to change date time format", _cat);
            using (AdaCallContext context = AdaCallContext.Enter(false))
            {
                // Only "short" (any letter case) gives the short patterns "d" and "f"; "long" and
                // any other value give "D" and "F".
                if (valueFormat.Equals("short",StringComparison.InvariantCultureIgnoreCase))
                {
                    this.lblReportShowDate.Text = String.Format(this.StringsProvider1.GetString(this, "Date"), DateTime.Now.ToString("d"));
                    this.lblReportShowDateTime.Text = String.Format(this.StringsProvider1.GetString(this,"DateTime"),DateTime.Now.ToString("f"));
                }
                else
                {
                    this.lblReportShowDate.Text = String.Format(this.StringsProvider1.GetString(this,"Date"), DateTime.Now.ToString("D"));
                    this.lblReportShowDateTime.Text = String.Format(this.StringsProvider1.GetString(this,"DateTime"),DateTime.Now.ToString("F"));
                }
                // The samples use the current thread culture, and this label names that culture so
                // the user can see why the dates look the way they do.
                this.lblLanguageCulture.Text = string.Format(this.StringsProvider1.GetString(this,"LanguageCulture"),Thread.CurrentThread.CurrentCulture.DisplayName);

                if (saveChanges)
                {
                    if (autoSave)
                    {
                        Pages_Auditing_SavePressed(null, null);
                    }
                    else
                    {
                        vm.DisplayUnsavedItems();
                    }
                }
            }
        }
        else
        {
            System.Diagnostics.Trace.WriteLine("Error: this.vm is missing. Store and bind", _cat);
        }
    } //method ShowReportDateTimeFormat

	/// <summary>
	/// The hidden field is expected to hold "base64,action": the first part is the edited database
	/// XML, the second is compared with "Delete".
	/// </summary>
	protected void pbXml_TextChanged(object sender, EventArgs e)
	{
		BradaTro.CS.AuditDatabase db = null;
		try
		{
			// A value without a comma makes formInput[1] throw, and the catch below only writes a
			// trace line.
			string[] formInput = Request.Form[pbControl].Split(',');
			string xml;
			byte[] base64EncodedBytes = Convert.FromBase64String(formInput[0]);
			// The bytes are decoded as UTF-16 to match the encoding used when the XML was sent to
			// the window.
			xml = Encoding.Unicode.GetString(base64EncodedBytes);

			// get data from db edit form
			if (!string.IsNullOrEmpty(xml))
			{
				db = BradaTro.CS.AuditDatabase.LoadXml(xml);
				// The database from the window is stored under the Guid from the configId field,
				// which is empty when a new database was added.
				csAuditing.UpdateAuditDatabase(db, Request.Form["configId"]);

				//check wheter the auditing is enabled manually for first db
				if (csAuditing.Audit.Databases.Length == 1 && !cbAuditingEnable.Checked)
				{
					// When this leaves exactly one database and the checkbox is unchecked,
					// auditing is switched on for that first database.
					csAuditing.Audit.Enabled = true;
				}
			}

			//delete db
			if (formInput[1].ToString().Equals("Delete", StringComparison.InvariantCultureIgnoreCase))
			{
				// The configId field decides which database is deleted; an unknown Guid raises
				// ArgumentOutOfRangeException, which ends in the catch below.
				int i = csAuditing.FindByGuid(Request.Form["configId"]);
				if (i < 0) throw new ArgumentOutOfRangeException();
				db = csAuditing.GetAuditDatabases()[i];

				//check if deleted db is the primary one
				if (csAuditing.Audit.PrimaryAuditDatabase != null &&
					!String.IsNullOrEmpty(csAuditing.Audit.PrimaryAuditDatabase.DbGuid) &&
					csAuditing.Audit.PrimaryAuditDatabase.DbGuid.Equals(db.Guid, StringComparison.InvariantCultureIgnoreCase))
				{
					// Deleting the primary database clears the primary Guid and disables auditing,
					// because no primary would be left.
					csAuditing.Audit.PrimaryAuditDatabase.DbGuid = null;
					csAuditing.Audit.Enabled = false;
				}

				csAuditing.DeleteDatabase(Request.Form["configId"]);
				// A delete always counts as a change; whether it is saved at once depends on the
				// SaveAuditSettings setting.
				StoreAndRebind(true, this.saveSettings);
			}
			else
			{
				// An empty XML part means the window returned nothing to apply, so the list is
				// rebound without flagging unsaved items.
				StoreAndRebind(!String.IsNullOrEmpty(xml), this.saveSettings);
			}
		}
		catch (Exception ex)
		{
			// Failures here are only traced, not shown to the user.
			System.Diagnostics.Trace.WriteLine(string.Format("Error: Failed to update settings, Details: {0}", ex.Message), _cat);
		}
	}

	/// <summary>
	/// Texts over 60 characters keep the first 40 and last 20 with "..." between, so a
	/// 100-character path becomes 63 characters; 60 or fewer are returned unchanged.
	/// </summary>
	private string ShortenText(string txt)
	{
		if (txt.Length > 60)
			return string.Format("{0}...{1}", txt.Substring(0, 40), txt.Substring(txt.Length - 20));
		else
			return txt;
	}

	/// <summary>
	///     <para>
	///			Populates the primary databases lists left column.
	///	    </para>
	/// </summary>
	private void PopulateServerList()
	{
		// The primary database dropdown is rebuilt from the servers that already have a Guid.
		List<ServerDetails> dbs = new List<ServerDetails>();

        if (vm != null)
        {
            using (AdaCallContext context = AdaCallContext.Enter(false))
            {
                this.cbAuditingEnable.Checked = Convert.ToBoolean(csAuditing.Audit.Enabled);
                // The enable checkbox can only be used once at least one audit database exists.
                this.cbAuditingEnable.Enabled = (csAuditing.Audit.Databases.Length == 0) ? false : true;

                // The primary list and its label are enabled only while auditing is enabled.
                this.ServerList.Enabled = Convert.ToBoolean(csAuditing.Audit.Enabled);
                this.LBL_ActiveDb.Enabled = Convert.ToBoolean(csAuditing.Audit.Enabled);

                foreach (ServerDetails sd in csAuditing.GetServers(vm.settings.Store))
                {
                    // Entries without a Guid are skipped, so the dropdown lists only configured
                    // databases.
                    if (!string.IsNullOrEmpty(sd.Guid))
                    {
                        dbs.Add(sd);
                    }
                }

                ServerList.DataSource = dbs;
                ServerList.DataTextField = "ServerName";
                ServerList.DataValueField = "Guid";
                ServerList.DataBind();

                // The stored primary Guid is selected when there is one; otherwise the first entry
                // is selected.
                if (csAuditing.Audit.PrimaryAuditDatabase != null && !String.IsNullOrEmpty(csAuditing.Audit.PrimaryAuditDatabase.DbGuid))
                {
                    ServerList.SelectedValue = csAuditing.Audit.PrimaryAuditDatabase.DbGuid;
                }
                else
                {
                    ServerList.SelectedIndex = 0;
                }
            }
        }
        else
        {
            System.Diagnostics.Trace.WriteLine("Error: vm is missing. Store and bind", _cat);
        }
	}

	/// <summary>
	/// SetPrimaryServer copies the selected Guid from ServerList and the checkbox state into the
	/// settings; called from Page_Load on each postback.
	/// </summary>
	private void SetPrimaryServer()
	{
		BradaTro.CS.PrimaryAuditDatabase prim = new BradaTro.CS.PrimaryAuditDatabase(ServerList.SelectedValue);
		if (csAuditing.Audit != null)
		{
			csAuditing.Audit.PrimaryAuditDatabase = prim;
			csAuditing.Audit.Enabled = cbAuditingEnable.Checked;
		}
	}

	/// <summary>
	/// Called from the grid markup: true when the row's Guid matches the primary database Guid,
	/// ignoring case; any failure yields false.
	/// </summary>
	public bool GetPrimaryServer(object s)
	{
		try
		{
			ServerDetails serverDetails = (ServerDetails)s;
			if (!string.IsNullOrEmpty(serverDetails.Guid) && serverDetails.Guid.Equals(csAuditing.Audit.PrimaryAuditDatabase.DbGuid, StringComparison.InvariantCultureIgnoreCase))
			{
				return true;
			}
			return false;
		}
		catch (Exception)
		{
			return false;
		}
	}

	/// <summary>
	/// The upload button is shown only when the database's archive has at least one trace of type
	/// MsSql; any exception while counting leaves the count at zero and hides the button.
	/// </summary>
	public bool ShowUploadBtn(object s)
	{
		ServerDetails serverDetails = (ServerDetails)s;
		int numRecords = 0;
		try
		{
			AuditDataRetrieval retr = AuditDataRetrieval.CreateInstance();

			if (!string.IsNullOrEmpty(serverDetails.Guid))
			{
				int i = csAuditing.FindByGuid(serverDetails.Guid);
				BradaTro.CS.AuditDatabase currentDb = csAuditing.GetAuditDatabases()[i];
				using (AdaCallContext context = AdaCallContext.Enter(false))
				{
					// The count is read from the database's archive configuration XML.
					numRecords = retr.GetNumTraces(currentDb.ConfigArchive.OuterXml, Store.Audit.AuditType.MsSql);
				}
			}
		}
		catch (Exception)
		{
		}

		if (numRecords == 0)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// The shortened trace path is shown only for enabled servers; other rows, or a failed cast,
	/// give an empty string.
	/// </summary>
	public string GetTracePath(object s)
	{
		try
		{
			ServerDetails serverDetails = (ServerDetails)s;
			if (serverDetails.Enabled)
			{
				return ShortenText(serverDetails.TracePath);
			}
		}
		catch (Exception)
		{
		}
		return String.Empty;
	}

	/// <summary>
	/// Delete is shown for a row with a Guid that is not the primary database, or for any such row
	/// while auditing is disabled.
	/// </summary>
	public bool GetDeleteVisible(object s)
	{
		try
		{
			ServerDetails serverDetails = (ServerDetails)s;
			// If there is no primary database record, reading its Guid throws, and the catch
			// leaves the button hidden.
			if (!string.IsNullOrEmpty(serverDetails.Guid))
			{
				if (!serverDetails.Guid.Equals(csAuditing.Audit.PrimaryAuditDatabase.DbGuid, StringComparison.InvariantCultureIgnoreCase) ||
					!csAuditing.Audit.Enabled)
				{
					return true;
				}
			}
		}
		catch (Exception)
		{
		}
		return false;
	}
}
