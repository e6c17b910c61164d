/*
 * Lets the user enter credentials for each server in an audit configuration and enable server
 * traces, inside a window obtained through GetRadWindow. On the first request it registers four
 * hidden fields and a startup script that copies the window argument's configuration into them and
 * then posts back. On later requests, four lazy properties rebuild their objects from ViewState,
 * or else from Base64 UTF-16 XML in those hidden fields, and Page_Load recreates one server_login
 * control per AuditData entry. btnOK_Click validates each unprocessed server, enables its trace
 * and returns the updated configuration to the opener as Base64. SaveViewState writes whichever
 * objects were loaded back to ViewState on every round trip.
 */
using System;
using System.Data;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Diagnostics;
using BradaTro.Exceptions;
using Store.Management;
using Store.Audit;


public class Pages_database_auditing : System.Web.UI.Page
{
    private const string _cat = "DBAuditing";

	private const string fakePassword = "[fake_password]";
	/// <summary>
	/// Format string: placeholders 0 to 3 receive the form field references for configXml,
	/// configId, configIndex and configAudit, and placeholder 4 receives the postback call that
	/// submits them. The doubled braces become single literal braces after string.Format.
	/// </summary>
	private const string populateScript =
			"\r\n\t\t\t<script language=javascript>\r\n                \r\n            var radWindow = GetRadWindow();\r\n            if(radWindow!=null && radWindow.Argument!=null)\r\n\t\t\t{{\r\n                //alert(radWindow.Argument.GetConfigXml());\r\n\t\t\t\t{0}.value = radWindow.Argument.GetConfigXml();\r\n\t\t\t\t{1}.value = radWindow.Argument.GetConfigId();\r\n                {2}.value = radWindow.Argument.GetConfigIndex();\r\n                {3}.value = radWindow.Argument.GetConfigAudit();\r\n\t\t\t\t{4};\r\n\t\t\t}}\r\n\t\t\t</script>\r\n\t\t";
	private const string cancelScript =
			"\r\n\t\t\t<script language=javascript>\r\n\t\t\tvar radWindow = GetRadWindow();\r\n            if(radWindow!=null && radWindow.Argument!=null)\r\n\t\t\t{{\r\n                radWindow.Close();\r\n\t\t\t}}\r\n\t\t\t</script>\r\n\t\t";
	/// <summary>
	/// The four values are placed inside single quotes. btnOK_Click passes empty strings in slots 0
	/// and 2 and Base64 text in slots 1 and 3, and Base64 contains no quote characters.
	/// </summary>
	private const string okScript =
			"\r\n\t\t\t<script language=javascript>\r\n\t\t\tretvals = new Array\t('{0}','{1}','{2}', '{3}');\r\n            var radWindow = GetRadWindow();\r\n            if(radWindow!=null)\r\n\t\t\t{{\r\n                radWindow.Close(retvals);\r\n\t\t\t}}\r\n\t\t\t</script>\r\n\t\t";

	protected System.Web.UI.HtmlControls.HtmlHead Head1;
	protected System.Web.UI.HtmlControls.HtmlForm form1;
	protected System.Web.UI.WebControls.Label txtDescription;
	protected System.Web.UI.WebControls.PlaceHolder PlaceHolder1;
	protected System.Web.UI.WebControls.Panel ErrorPanel;
	protected System.Web.UI.WebControls.Image imgError;
	protected System.Web.UI.WebControls.Label lbError;
	protected System.Web.UI.WebControls.Button btnOK;
	protected System.Web.UI.WebControls.Button btnCancel;
	protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;

	List<AuditData> auditData = null;
    /// <summary>
    /// The cached list is reused only when it is non-empty. Otherwise the getter tries the XML in
    /// ViewState, then the configAudit form field. An empty list from LoadInitialAuditDataConfig
    /// therefore repeats the lookup on each access.
    /// </summary>
    public List<AuditData> AuditData
    {
		get
		{
			if (this.auditData == null || this.auditData.Count == 0)
			{
				string s = (string)this.ViewState["auditing"];
				if (s != null)
				{
					auditData = AuditDataHolder.LoadXml(s);
					return auditData;
				}

				this.auditData = this.LoadInitialAuditDataConfig();
			}
			return this.auditData;
		}

		// Writing through the setter keeps ViewState in step with the field, so the value survives
		// the next postback even before SaveViewState runs.
		set
		{
			auditData = value;
            this.ViewState["auditing"] = AuditDataHolder.SaveXml(value);
		}
	}
	
	AuditHelper csAuditing = null;
    /// <summary>
    /// Same lazy pattern as AuditData, but the cache is reused whenever it is non-null, even if
    /// empty; the fallback source is the configXml form field.
    /// </summary>
    public AuditHelper CsAuditing
    {
		get
		{
			if (csAuditing == null)
			{
				string s = (string)this.ViewState["csAuditing"];
				if (s!=null)
				{
					csAuditing = AuditHelper.LoadXml(s);
					return csAuditing;
				}

				this.csAuditing = this.LoadInitialAuditingConfig();
			}
			return this.csAuditing;
		}

		set
		{
			csAuditing = value;
			this.ViewState["csAuditing"] = AuditHelper.SaveXml(value);
		}
	}

	ArchiveStoresHelper csDatabases = null;
	/// <summary>
	/// Falls back to the configId form field; LoadInitialDbConfig returns null when that field is
	/// missing or unreadable, so the lookup is retried on the next access.
	/// </summary>
	public ArchiveStoresHelper CsDatabases
	{
		get
		{
			if (this.csDatabases == null)
			{
				string s = (string)this.ViewState["csDatabases"];
				if (s != null)
				{
					this.csDatabases = ArchiveStoresHelper.LoadXml(s);
					return this.csDatabases;
				}

				this.csDatabases = this.LoadInitialDbConfig();
			}
			return this.csDatabases;
		}

		set
		{
			this.csDatabases = value;
			this.ViewState["csDatabases"] = ArchiveStoresHelper.SaveXml(value);
		}
	}

	DbManagementHelper csPoolDatabases = null;
	/// <summary>
	/// Falls back to the configIndex form field, with the same null-and-retry behaviour as
	/// CsDatabases.
	/// </summary>
	public DbManagementHelper CsPoolDatabases
	{
		get
		{
			if (this.csPoolDatabases == null)
			{
				string s = (string)this.ViewState["csPoolDatabases"];
				if (s != null)
				{
					this.csPoolDatabases = DbManagementHelper.LoadXml(s);
					return this.csPoolDatabases;
				}

				this.csPoolDatabases = this.LoadInitialPoolDbConfig();
			}
			return this.csPoolDatabases;
		}

		set
		{
			this.csPoolDatabases = value;
			this.ViewState["csPoolDatabases"] = DbManagementHelper.SaveXml(value);
		}
	}

	protected override void OnInit(EventArgs e)
	{
	   ((System.ComponentModel.ISupportInitialize)this.StringsProvider1).BeginInit();
	   ((System.ComponentModel.ISupportInitialize)this.StringsProvider1).EndInit();
	   // The strings provider is initialized before base.OnInit, so localized strings are
	   // available to Page_Load and the click handlers.
	   base.OnInit(e);
	}

	//Fill in a list of servers based on the databases in xml
	protected void Page_Load(object sender, System.EventArgs e)
    {
		// On the first request the hidden fields are still empty. The registered script fills them
		// from the window argument and calls the postback reference, so the second request is a
		// postback in which the Load* methods can read the fields.
		if (!this.Page.IsPostBack)
        {
			// The field references are built from this client-side form name, for example
			// theForm.configXml for placeholder 0.
			string theForm = "theForm";
			ClientScript.RegisterHiddenField("configXml", "");
			ClientScript.RegisterHiddenField("configId", "");
            ClientScript.RegisterHiddenField("configIndex", "");
            ClientScript.RegisterHiddenField("configAudit", "");
          
            string postEventRef = ClientScript.GetPostBackEventReference(this, "");
            string populateField = string.Format(populateScript,
                                     theForm + ".configXml",
                                     theForm + ".configId",
                                     theForm + ".configIndex",
                                     theForm + ".configAudit",
                                     postEventRef);

			ClientScript.RegisterStartupScript(typeof(string), "populateFields", populateField);
		}
		else
		{
            // Dynamically added controls are not kept between requests, so they are rebuilt on
            // every postback. Doing it in Page_Load, before the click handlers run, lets
            // btnOK_Click find them in PlaceHolder1.
            if (AuditData != null)
            {
				SqlConfiguration DB = null;
                BradaTro.Web.UserControls.server_login sl;
                foreach (AuditData dat1 in AuditData)
				{
					sl = this.LoadControl("../UserControls/server_login.ascx") as BradaTro.Web.UserControls.server_login;
					// The server name is used as the control ID, so each recreated control picks
					// up its own posted values and state on the next postback.
					sl.ID = dat1.Server;
					sl.ServerName = dat1.Server;
					// An entry without stored config leaves the control's credential fields at
					// their defaults for the user to fill in.
					if (!string.IsNullOrEmpty(dat1.Config))
					{
                        DB = Config.LoadXml(dat1.Config).SqlConfiguration;
                        sl.AuthenticationType = DB.AuthenticationType;
						sl.Login = DB.Login;
						sl.Password = DB.Password;
						sl.SqlServer = DB.Server;
					}

					sl.DataBind();
					this.PlaceHolder1.Controls.Add(sl);
				}
			}

			// Error display is cleared on each postback; ValidatePage can turn the panel and a
			// control's error flag back on later in the same request.
			this.HideErrorMessage();
            foreach (Control dat in this.PlaceHolder1.Controls)
            {
                ((BradaTro.Web.UserControls.server_login)dat).ShowUserError = false;
                ((BradaTro.Web.UserControls.server_login)dat).ShowLoginError = false;
            };
		}
	}


	/// <summary>
	/// Save indexed data before rendering
	/// </summary>
	protected override object SaveViewState()
	{
        // Only objects that were actually loaded in this request have non-null fields, so lazy
        // properties that were never read are not serialized; changes made directly to a loaded
        // object are still captured here.
        if (auditData != null)
			this.ViewState["auditing"] = AuditDataHolder.SaveXml(auditData);
        if (csAuditing != null)
			this.ViewState["csAuditing"] = AuditHelper.SaveXml(csAuditing);
		if (this.csDatabases != null)
			this.ViewState["csDatabases"] = ArchiveStoresHelper.SaveXml(this.csDatabases);
		if (this.csPoolDatabases != null)
			this.ViewState["csPoolDatabases"] = DbManagementHelper.SaveXml(this.csPoolDatabases);

		return base.SaveViewState();
	}

	protected void btnClose_Click(object sender, System.EventArgs e)
	{
		// Closes the window with no return values, so the opener receives nothing.
		this.ClientScript.RegisterStartupScript(typeof(string), "cancel", cancelScript);
	}

	protected void btnOK_Click(object sender, System.EventArgs e)
	{
		bool flag = false;

		// Controls whose TracesModified is already true are skipped. If OK is pressed again after
		// a failure, only the servers not yet set up are processed.
		foreach (Control ctrl in this.PlaceHolder1.Controls)
		{
			var sl = ctrl as BradaTro.Web.UserControls.server_login;

			if (!sl.TracesModified)
			{
				// Each credential is XML-escaped before being placed in the config text, for
				// example a<b becomes a&lt;b. The DB element is left empty, so the connection is
				// made at server level.
				string connectionString = String.Format(@"<Config xmlns=""http://www.landetro.com/bradatro""><SqlDatabase><Server>{0}</Server><DB>{1}</DB><Login>{2}</Login><Password>{3}</Password><AuthenticationType>{4}</AuthenticationType></SqlDatabase></Config>",
					System.Security.SecurityElement.Escape(sl.SqlServer), string.Empty, System.Security.SecurityElement.Escape(sl.Login), System.Security.SecurityElement.Escape(sl.Password), sl.AuthenticationType.ToString());

				flag = false;

				// The first server that fails validation stops the loop, and flag stays false for
				// it, so no OK script is emitted.
				if (!this.ValidatePage(connectionString,sl))
					break;

				//Set up server trace!
				ArchiveStoresHelper stores = new ArchiveStoresHelper();
				// The configuration is passed by ref because EnableServerTrace may replace or
				// change it. The result is written back through the setter only on success.
				var auditing = CsAuditing;
				if (auditing != null)
				{
					try
					{
						stores.EnableServerTrace(this.Context, this.ViewState, sl.ServerName, connectionString, this.CsDatabases.ArchiveStores, this.CsPoolDatabases.DbManagement, ref auditing);
						sl.TracesModified = true;
						flag = true;
						// The setter updates the backing field and stores its XML in ViewState.
						CsAuditing = auditing;
					}
					catch (Exception ex)
					{
						// A trace failure shows a message naming the server and stops the loop
						// before any later server is attempted.
						ShowErrorMessage(string.Format(this.StringsProvider1.GetString(this, "ErrorFailedUpdateTraceData"), sl.ServerName));
						System.Diagnostics.Trace.WriteLine("Error: Setting up database traces: " + ex.Message, _cat);
						break;
					}
				}
			}
		}

		{
			// flag holds the outcome of the most recently processed server, which is true only if
			// its trace was enabled without an exception.
			if (flag)
			{
				// The XML is encoded as UTF-16 and then Base64, the same encoding the Load*
				// methods undo when these values come back through the hidden fields.
				byte[] tmp = System.Text.Encoding.Unicode.GetBytes(AuditHelper.SaveXml(CsAuditing));
				string csAuditing = System.Convert.ToBase64String(tmp);

				tmp = System.Text.Encoding.Unicode.GetBytes(AuditDataHolder.SaveXml(AuditData));
				string auditData = System.Convert.ToBase64String(tmp);

				string outscript = string.Format(okScript,
									string.Empty,
									csAuditing,
									string.Empty,
									auditData);

				ClientScript.RegisterStartupScript(typeof(string), "ok", outscript);
			}
		}
    }

	/// <summary>
	/// Decodes configAudit as Base64 UTF-16 XML. A missing field or bad Base64 gives an empty list,
	/// while an exception from parsing is traced and leaves the result null.
	/// </summary>
	List<AuditData> LoadInitialAuditDataConfig()
    {
        string xml = "";
        List<AuditData> data = null;

        try
        {
            if (Request.Form["configAudit"] != null &&
                Request.Form["configAudit"].Length > 0)
            {
                try
                {
                    byte[] encData = Convert.FromBase64String(Request.Form["configAudit"]);
                    xml = System.Text.Encoding.Unicode.GetString(encData);
                }
                catch 
                {
                    xml = "";
                }
            }

            if (xml.Length > 0)
                data = AuditDataHolder.LoadXml(xml);
            else
                data = new List<AuditData>();

			// Reading each property forces its lazy load now, so all three objects are populated
			// in this request and written back by SaveViewState.
			this.csAuditing = this.CsAuditing;
			this.csDatabases = this.CsDatabases;
			this.csPoolDatabases = this.CsPoolDatabases;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine("Error: LoadInitialAuditConfig: " + ex.Message, _cat);;
        }

        // return the list
        return data;
    }

	/// <summary>
	/// Attempt to load the configuration data from the Form collection
	/// </summary>
	/// <returns></returns>
	ArchiveStoresHelper LoadInitialDbConfig()
	{
		string xml = "";
		ArchiveStoresHelper dbs = null;

		try
		{
            if (Request.Form["configId"] != null &&
                Request.Form["configId"].Length > 0)
            {
                try
                {
                    byte[] encData = Convert.FromBase64String(Request.Form["configId"]);
                    xml = System.Text.Encoding.Unicode.GetString(encData);
                }
                catch 
                {
                    xml = "";
                }
            }

			if (xml.Length > 0)
				dbs = ArchiveStoresHelper.LoadXml(xml);
		}
		catch (Exception ex)
		{
			System.Diagnostics.Trace.WriteLine("Error: LoadInitialDbConfig: " + ex.Message, _cat);;
		}

		// return the list
		return dbs;
	}

	/// <summary>
	/// Attempt to load the configuration data from the Form collection
	/// </summary>
	/// <returns></returns>
	DbManagementHelper LoadInitialPoolDbConfig()
	{
		string xml = "";
		DbManagementHelper dbs = null;

		try
		{
            if (Request.Form["configIndex"] != null &&
                Request.Form["configIndex"].Length > 0)
            {
                try
                {
                    byte[] encData = Convert.FromBase64String(Request.Form["configIndex"]);
                    xml = System.Text.Encoding.Unicode.GetString(encData);
                }
                catch 
                {
                    xml = "";
                }
            }

			if (xml.Length > 0)
				dbs = DbManagementHelper.LoadXml(xml);
		}
		catch (Exception ex)
		{
			System.Diagnostics.Trace.WriteLine("Error: LoadInitialPoolDbConfig: " + ex.Message, _cat);;
		}

		// return the list
		return dbs;
	}

	/// <summary>
	/// Attempt to load the auditing data from the Form collection
	/// </summary>
	/// <returns></returns>
	AuditHelper LoadInitialAuditingConfig()
	{
		string xml = "";
		AuditHelper auditing = null;

		try
		{
            if (Request.Form["configXml"] != null &&
                Request.Form["configXml"].Length > 0)
            {
                try
                {
                    byte[] encData = Convert.FromBase64String(Request.Form["configXml"]);
                    xml = System.Text.Encoding.Unicode.GetString(encData);
                }
                catch 
                {
                    xml = "";
                }
            }

            if (xml.Length > 0)
            {
                auditing = AuditHelper.LoadXml(xml);
            }
		}
		catch (Exception ex)
		{
			System.Diagnostics.Trace.WriteLine("Error: LoadInitialAuditingConfig: " + ex.Message, _cat);;
		}

		// return the list
		return auditing;
	}

	/// <summary>
	/// Checks that the server is reachable, sets an audit context for the first enabled audited
	/// database on that server, and checks that the user is in the sysadmin server role. On any
	/// failure it shows a message and marks the control's user or login error, then returns false.
	/// </summary>
	bool ValidatePage(string connectionString, BradaTro.Web.UserControls.server_login sl)
	{
        bool ok = true;
		bool setUser = false;


		try
		{
			BradaTro.Store.Management mgt = BradaTro.Store.Management.CreateInstance();

            Store.Management.SchemaDetails scm = new Store.Management.SchemaDetails(Store.Management.MessageType.Audit, Store.Management.DatabaseType.None, Store.Management.DatabaseType.MsSql);

            // Set call as it is set for the current ticket
            using (BradaTro.Ada.Security.AdaCallContext call = BradaTro.Ada.Security.AdaCallContext.Enter(false))
            {
                string user = string.Empty;

                // With SQL authentication the entered login is checked; otherwise the name of the
                // current thread principal is used.
                if (sl.SqlChecked)
                {
                    user = sl.Login;
                    setUser = true;
                }
                else
                {
                    //Windows Auth(C Principal is the identity of the user logged on.)
                    user = Thread.CurrentPrincipal.Identity.Name;
                }

                if (mgt.CheckConnection(connectionString, scm))
                {
                    // Set the audit context
                    String databaseName = String.Empty;
                    AuditType auditType = AuditType.MsSql;
                    // The first enabled database whose server name matches, ignoring case, decides
                    // the context. If none matches, databaseName stays empty and auditType keeps
                    // its MsSql default; BradaTro3 also maps to MsSql.
                    foreach (BradaTro.CS.AuditDatabase ad in CsAuditing.Audit.Databases)
                    {
                        SqlConfiguration DB = Config.LoadXml(ad.ConfigArchive.OuterXml).SqlConfiguration;
                        if (ad.Enabled && DB.ServerName.Equals(sl.ServerName, StringComparison.InvariantCultureIgnoreCase))
                        {

                            databaseName = DB.Database;                        
                            switch (ad.DatabaseType)
                            {
                                case BradaTro.CS.DatabaseType.MsSql:
                                    auditType = AuditType.MsSql;
                                    break;
                                case BradaTro.CS.DatabaseType.BradaTro3:
                                    auditType = AuditType.MsSql;
                                    break;
                                case BradaTro.CS.DatabaseType.None:
                                default:
                                    auditType = AuditType.None;
                                    break;
                            }
                            break;
                        }
                    }


                    // The audit context applies only to the role check inside this using block and
                    // is released when the block ends.
                    using(AuditCallContext.SetAuditData(Guid.NewGuid(), databaseName, sl.ServerName, true, auditType))
                    {
                        // is user in 'sysadmin'?
                        if (!mgt.CheckServerRoleMemeber(connectionString, user, scm, true))
                        {
                            this.ShowErrorMessage(this.StringsProvider1.GetString(this, "ErrorLoginSpecifiedNotSysAdminRole"));
                            ok = false;
                        }
                    }
                }
                else
                {
                    this.ShowErrorMessage(this.StringsProvider1.GetString(this, "ErrorCouldNotConnectToServer"));
                    ok = false;
                }
            }
		}
		catch (ManagementException exc)
		{
			// Only ManagementException is handled here. Its message is compared with the name of
			// InvalidSqlUser to choose between a credentials message and a general connection
			// message.
			if (exc.Message.CompareTo(ManagementError.InvalidSqlUser.ToString()) == 0)
			{
				this.ShowErrorMessage(this.StringsProvider1.GetString(this, "ErrorCouldNotConnectCheckLoginPassword"));
			}
			else
			{
				this.ShowErrorMessage(this.StringsProvider1.GetString(this, "ErrorCouldNotConnectToServer"));
			}
			ok = false;
		}

		if (!ok)
		{
            // setUser is true only when SQL authentication was chosen, so the error flag lands on
            // the field the user can correct.
            if(setUser)
                sl.ShowUserError = true;
            else
                sl.ShowLoginError = true;
        }

		return(ok);
	}

	private void ShowErrorMessage(string msg)
	{
		this.lbError.Text = msg;
		this.ErrorPanel.Visible = true;
	}

	private void HideErrorMessage()
	{
		this.ErrorPanel.Visible = false;
	}

    /// <summary>
    /// protected method is called from the page to output the 
    /// page title to the site
    /// </summary>
    /// <returns>The title of the site as it should appear in the browser title bar</returns>
    protected string GetPageTitle()
    {
        // Looks up the Title string for this page from the strings provider.
        return(StringsProvider1.GetString(this, "Title"));
    }
}
