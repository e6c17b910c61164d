/*
 * Wizard page user control that chooses a SQL server and an authentication mode, then confirms
 * that the server hosts usable databases. The host page is supplied through InitPage and holds the
 * shared state: SqlConfigDbo, SchemaDetails, StoreManagement and AuditData. DisplayPage sets
 * defaults and resets the host's finish flag and schema details. PersistData writes the server,
 * login and password into the host's SqlConfiguration. ValidatePage builds its connection string
 * from that stored configuration rather than from the text boxes. When validation succeeds it
 * stores the database list in Session["DatabaseDetails"] and, if auditing is on for the server,
 * records a configuration entry in the host's AuditData.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Web;
using System.Web.UI;
using BradaTro.Exceptions;
using Store.Audit;
using Store.Management;
using LANDETRO.Common.Web.Localization;
using BradaTro.CS;
using ADA = BradaTro.Ada;

public partial class Pages_db_serverselect : UserControl, IDatabaseWizardPage
{
    /// <summary>
    /// Rendered into the password box when a password is present, so the real password is not
    /// written back to the page. PersistData ignores a posted value equal to this.
    /// </summary>
    private const string fakePassword = "[fake_password]";
    public SqlConfiguration DbConfig
    {
        get { return hostPage.SqlConfigDbo.SqlConfiguration; }
    }

    #region IWizardPage Members

    /// <summary>
    /// Assigned by InitPage; each other member dereferences it, so InitPage has to be called first.
    /// </summary>
    private IDatabaseHostPage hostPage;

    protected override void OnInit(EventArgs e)
    {
        ((ISupportInitialize)this.StringsProvider1).BeginInit();
        ((ISupportInitialize)this.StringsProvider1).EndInit();
        // Masking is hooked to PreRender so it reflects the password box's text after this
        // request's events have run.
        this.PreRender += new EventHandler(database_configure_serverselect_PreRender);
        base.OnInit(e);
    }

    protected void database_configure_serverselect_PreRender(object sender, EventArgs e)
    {
        // Password-mode text boxes do not render their text, so the masking value is written as
        // the value attribute instead. Clear removes every attribute, not only value.
        if (!string.IsNullOrEmpty(this.TXB_Password.Text))
        {
            this.TXB_Password.Attributes.Add("value", Pages_db_serverselect.fakePassword);
            return;
        }
        this.TXB_Password.Attributes.Clear();
    }
    protected void Page_Load(object sender, EventArgs e)
    {
        // All three error icons are reset on each request; ValidatePage turns the relevant one
        // back on.
        this.IMG_UserError.Visible = false;
        this.IMG_ServerError.Visible = false;
        this.IMG_LoginError.Visible = false;
        if (!Page.IsPostBack)
        {
            // The loading message for the server list is set only on the first request.
            this.RDDL_Servers.LoadingMessage = this.StringsProvider1.GetString("/navigation_aspx..Loading");
        }
    }

    protected void RB_SQLServer_CheckedChanged(object sender, EventArgs e)
    {
        EnableControls();
        hostPage.HideErrorMessage();
    }

    public void InitPage(IDatabaseHostPage host)
    {
        this.hostPage = host;
    }

    public void DisplayPage()
    {
        DataBind();
        if (Request.QueryString["dbType"].Equals("bradatro3", StringComparison.InvariantCultureIgnoreCase))
        {
            this.lblSelectServer.Text = this.StringsProvider1.GetString("/db_serverselect_ascx..SelectBradaTro3DB");
        }
        if (string.IsNullOrEmpty(this.RDDL_Servers.Text))
        {
            // "(localhost)" is the default display text; PersistData treats exactly this text as
            // "leave the stored server unchanged".
            this.RDDL_Servers.Text = "(localhost)";
        }
        this.lbNote.Text = this.StringsProvider1.GetString("/db_serverselect_ascx..Note");
        // The Windows option's label shows the identity name of the current thread principal.
        this.RB_Windows.Text = string.Format("{0}<span style='font-weight:normal;'>&nbsp;({1})</span>", this.StringsProvider1.GetString("/db_serverselect_ascx..WindowsAuthentication"), Thread.CurrentPrincipal.Identity.Name);
        // Each display clears the host's schema details, so the CheckConnection and GetDatabases
        // calls below receive null until something sets them again.
        this.hostPage.FinishEnabled = false;
        this.hostPage.SchemaDetails = null;
        EnableControls();
    }

    public bool ValidatePage()
    {
        //Initializea Error Message
        string msgErrorServerSelection = this.StringsProvider1.GetString("/db_serverselect_ascx..ErrorNoApplicableDBFound");
        // Stays null unless the meta engine is MsSql, Session["auditDetails"] exists and it holds
        // an entry for the resolved server name.
        AuditDetails auditDetails = null;

        string userIdentity = string.Empty;
        bool result = true;
        bool IsSqlType = false;

        // Initialize other variables used in validation process
        string serverName = null;

        try
        {
            // The connection string comes from the host's stored SqlConfiguration, so values typed
            // here reach it only after PersistData has run. The string is HTML-decoded before use.
            var configXml = HttpUtility.HtmlDecode(this.hostPage.GetConnectionString(this.hostPage.SqlConfigDbo.SqlConfiguration.AuthenticationType, this.hostPage.SqlConfigDbo.SqlConfiguration.Login, this.hostPage.SqlConfigDbo.SqlConfiguration.Password, true));

            //Adjust Error Message for DBType as BradaTro3
            if (Request.QueryString["dbType"].Equals("BradaTro3", StringComparison.InvariantCultureIgnoreCase))
            {
                msgErrorServerSelection = this.StringsProvider1.GetString("/db_serverselect_ascx..ErrorServerDoesNotHostBradaTro3DB");
            }

            using (ADA.Security.AdaCallContext.Enter(false))
            {
                if (RB_SQLServer.Checked)
                {
                    // The login is HTML-encoded the same way PersistData stores it. IsSqlType
                    // later decides which error icon is shown.
                    userIdentity = HttpUtility.HtmlEncode(this.TXB_Login.Text);
                    IsSqlType = true;
                }
                else
                {
                    userIdentity = Thread.CurrentPrincipal.Identity.Name;
                }
                var tmpAuditData = (Dictionary<string, AuditDetails>)Session["auditDetails"];
                // When the check fails, result becomes false but execution goes on; the audit
                // block below is then skipped because auditDetails is still null.
                if (hostPage.StoreManagement.CheckConnection(configXml, this.hostPage.SchemaDetails))
                {
                    // Only get server Audit info when configuring outdated meta db
                    if (hostPage.DatabaseConfig.MetaEngine == MetaDbEngine.MsSql && tmpAuditData != null)
                    {
                        serverName = hostPage.StoreManagement.GetServerName(configXml, hostPage.SchemaDetails);
                        // TryGetValue leaves auditDetails null when the server name has no entry.
                        tmpAuditData.TryGetValue(serverName, out auditDetails);
                    }

                    DatabaseDetails[] dbDetails;

                    if (auditDetails != null)
                    {
                        // When audit details exist, the database listing runs inside an audit
                        // context built from them.
                        using (AuditCallContext.SetAuditData(Guid.NewGuid(), auditDetails.Database, serverName, auditDetails.Enabled, auditDetails.AuditType))
                        {
                            dbDetails = this.hostPage.StoreManagement.GetDatabases(configXml, this.hostPage.SchemaDetails);
                        }
                    }
                    else
                    {
                        dbDetails = this.hostPage.StoreManagement.GetDatabases(configXml, this.hostPage.SchemaDetails); ;
                    }

                    // An empty list fails at once with the server icon, without reaching the icon
                    // selection at the end.
                    if (dbDetails.Length == 0)
                    {
                        hostPage.ShowErrorMessage(msgErrorServerSelection);
                        this.IMG_ServerError.Visible = true;
                        return false;
                    }

                    Session["DatabaseDetails"] = dbDetails;
                }
                else
                {
                    hostPage.ShowErrorMessage(this.StringsProvider1.GetString("/db_serverselect_ascx..ErrorCouldNotConnectToServer"));
                    result = false;
                }

                //When Audit is enabled
                if (auditDetails != null && auditDetails.Enabled)
                {
                    // The role check and the AuditData update run only when auditing is enabled
                    // for this server.
                    using (AuditCallContext.SetAuditData(Guid.NewGuid(), auditDetails.Database, serverName, auditDetails.Enabled, auditDetails.AuditType))
                    {
                        //Status
                        var found = false;

                        //Configuration
                        string newConfigXml = null;

                        //Check for impersonation identity
                        if (!this.hostPage.StoreManagement.CheckServerRoleMemeber(configXml, userIdentity, this.hostPage.SchemaDetails, true))
                        {
                            // When the user is not a server role member, the audit entry gets a
                            // Windows-impersonation configuration for the same server, with empty
                            // DB, login and password.
                            newConfigXml = string.Format(@"<Config xmlns=""http://www.vendor.example/bradatro""><SqlDatabase><Server>{0}</Server><DB>{1}</DB><Login>{2}</Login><Password>{3}</Password><AuthenticationType>{4}</AuthenticationType></SqlDatabase></Config>", this.hostPage.SqlConfigDbo.SqlConfiguration.Server, string.Empty, string.Empty, string.Empty, SqlAuthentication.WindowsImpersonation);
                        }

                        // Entries are matched by server name case-insensitively, and the first
                        // match is updated. Only when none matches is a new entry added, so this
                        // method does not add a second entry for a server already listed.
                        foreach (var data in this.hostPage.AuditData)
                        {
                            if (data.Server.Equals(serverName, StringComparison.InvariantCultureIgnoreCase))
                            {
                                data.Config = string.IsNullOrEmpty(newConfigXml) ? configXml : newConfigXml;

                                found = true;
                                break;
                            }
                        }

                        if (!found)
                        {
                            this.hostPage.AuditData.Add(new AuditData(serverName, string.IsNullOrEmpty(newConfigXml) ? configXml : newConfigXml));
                        }
                    }
                }
            }
        }
        catch (ManagementException mException)
        {
            // The management error is recognised by comparing its message to the InvalidSqlUser
            // enum name; any other message is reported as a connection failure.
            if (mException.Message.CompareTo(ManagementError.InvalidSqlUser.ToString()) == 0)
            {
                hostPage.ShowErrorMessage(this.StringsProvider1.GetString("/db_serverselect_ascx..ErrorCheckLoginPassword"));
            }
            else
            {
                hostPage.ShowErrorMessage(this.StringsProvider1.GetString("/db_serverselect_ascx..ErrorCouldNotConnectToServer"));
            }

            result = false;
        }
        catch (Exception exception)
        {
            // General errors show a message and fail validation.
            hostPage.ShowErrorMessage(this.StringsProvider1.GetString("/db_serverselect_ascx..ErrorOccured") + exception.Message);
            // Any other error shows the generic message with the exception text appended.
            result = false;
        }

        if (!result)
        {
            // SQL authentication failures mark the user icon; Windows authentication failures mark
            // the login icon.
            if (IsSqlType == true)
            {
                this.IMG_UserError.Visible = true;
            }
            else
            {
                this.IMG_LoginError.Visible = true;
            }
        }
        return result;
    }

    public void PersistData()
    {
        Config configDbo = hostPage.SqlConfigDbo;

        if (!this.RDDL_Servers.Text.Equals("(localhost)", StringComparison.InvariantCultureIgnoreCase))
        {
            // Undoes display escaping from the combo text: "\ " becomes "\" and &rsquo; becomes an
            // apostrophe. For example "SRV\ SQL" becomes "SRV\SQL".
            configDbo.SqlConfiguration.Server = this.RDDL_Servers.Text.Replace("\\ ", "\\").Replace("&rsquo;", "\'").Trim();
        }

        if (RB_SQLServer.Checked)
        {
            configDbo.SqlConfiguration.AuthenticationType = SqlAuthentication.SqlServer;
            configDbo.SqlConfiguration.Login = HttpUtility.HtmlEncode(this.TXB_Login.Text);
            // The password is replaced only when the box is enabled and the posted text is not the
            // masking value (compared ignoring case), so re-posting the mask keeps the stored
            // password.
            if (!this.TXB_Password.Text.Equals(fakePassword, StringComparison.InvariantCultureIgnoreCase) && this.TXB_Password.Enabled)
            {
                configDbo.SqlConfiguration.Password = this.TXB_Password.Text;
            }
        }
        else
        {
            // Windows impersonation stores no credentials, so login and password are emptied.
            configDbo.SqlConfiguration.AuthenticationType = SqlAuthentication.WindowsImpersonation;
            configDbo.SqlConfiguration.Login = string.Empty;
            configDbo.SqlConfiguration.Password = string.Empty;
        }

        hostPage.SqlConfigDbo = configDbo;
    }

    #endregion

    #region Private Functions

    /// <summary>
    /// The login and password fields' CSS class and enabled state follow the SQL Server radio
    /// button; the other option disables them.
    /// </summary>
    private void EnableControls()
    {
        if (RB_SQLServer.Checked)
        {
            TXB_Login.CssClass = "editbox";
            TXB_Password.CssClass = "editbox";
        }
        else
        {
            TXB_Login.CssClass = "editbox editbox_disabled";
            TXB_Password.CssClass = "editbox editbox_disabled";
        }

        this.LBL_Login.Enabled = RB_SQLServer.Checked;
        this.TXB_Login.Enabled = RB_SQLServer.Checked;

        this.LBL_Password.Enabled = RB_SQLServer.Checked;
        this.TXB_Password.Enabled = RB_SQLServer.Checked;
    }

    #endregion
}
