/*
 * Wizard step that asks how to reach the SQL Server holding the audit database: Windows
 * impersonation of the current user, or a SQL Server login and password. InitPage must run first,
 * since the other wizard members read the IAuditHostPage it stores. DisplayPage sets the texts and
 * field state, and PersistData copies the choice into the host's SqlConfigDbo. ValidatePage builds
 * its connection string from that stored configuration, then checks that the server answers, that
 * the login holds the server role and, in normal mode, reads the database list into session. The
 * password box echoes a fixed constant, which PersistData ignores so the saved password stays.
 */
#region Using directives

using System;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using System.Threading;
using Store.Core;
using Store.Management;
using BradaTro.Exceptions;
using BradaTro.CS;
using BradaTro.Ada.Security;
using Store.Audit;
using LANDETRO.Common.Web.Localization;

#endregion

/// <summary>
/// Server selection and authentication step of the audit database wizard
/// </summary>
public class Pages_audit_serverselect : System.Web.UI.UserControl, IAuditWizardPage
{
    /// <summary>
    /// Written into the password box's value attribute whenever it holds text; PersistData compares
    /// against it, ignoring case, so an untouched box keeps the saved password.
    /// </summary>
    private const string fakePassword = "[fake_password]";

    #region Controls
    protected Panel pnText;
    protected Label lblTitle;
    protected Label lbSpacer1;
    protected Label lblDescription;
    protected Label lbSpacer;
    protected Label lblSelectAuthentication;
    protected Label lbServer;
    protected Label lblNote;
    protected RadioButton RB_Windows;
    protected System.Web.UI.WebControls.Image IMG_LoginError;
    protected RadioButton RB_SQLServer;
    protected Label LBL_Login;
    protected TextBox TXB_Login;
    protected Label LBL_Password;
    protected TextBox TXB_Password;
    protected System.Web.UI.WebControls.Image IMG_UserError;
    protected StringsProvider StringsProvider1;
    #endregion

    /// <summary>
    /// host
    /// </summary>
    private IAuditHostPage hostPage;

    #region Database Configuration instance

    /// <summary>
    /// Gets the configuration that was persisted
    /// </summary>
    public SqlConfiguration DbConfig
    {
        // Reads through hostPage, so it is usable only after InitPage.
        get
        {
            return this.hostPage.SqlConfigDbo.SqlConfiguration;
        }
    }

    /// <summary>
    /// Gets the server name for the server where the store database is deployed
    /// </summary>
    public string ServerName
    {
        get
        {
            // Falls back to the literal text (localhost) when serverName is missing or empty.
            if (!String.IsNullOrEmpty(Request.QueryString["serverName"]))
            {
                return Request.QueryString["serverName"];
            }
            else
            {
                return "(localhost)";
            }
        }
    }

    #endregion


    #region Control events

    /// <summary>
    /// Registers the pre-render handler
    /// </summary>
    /// <param name="e"></param>
    protected override void OnInit(EventArgs e)
    {
        ((ISupportInitialize)StringsProvider1).BeginInit();
        ((ISupportInitialize)StringsProvider1).EndInit();
        // Handler runs at PreRender, after postback data and event handlers, so it sees this
        // request's final password text.
        this.PreRender += new EventHandler(database_configure_serverselect_PreRender);
        base.OnInit(e);
    }

    /// <summary>
    /// A non-empty box renders the constant as its value; an empty box has all its attributes
    /// cleared, not just the value.
    /// </summary>
    protected void database_configure_serverselect_PreRender(object sender, EventArgs e)
    {
        if (!String.IsNullOrEmpty(TXB_Password.Text))
        {
            TXB_Password.Attributes.Add("value", fakePassword);
        }
        else
        {
            TXB_Password.Attributes.Clear();
        }
    }

    /// <summary>
    /// Hides the error indicators
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void Page_Load(object sender, EventArgs e)
    {
        // Both error icons start hidden on each request; a failed ValidatePage shows one again.
        this.IMG_UserError.Visible = false;
        this.IMG_LoginError.Visible = false;
    }

    /// <summary>
    /// Update controls to the new state
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void RB_SQLServer_CheckedChanged(object sender, EventArgs e)
    {
        // Switching authentication type updates the login fields and removes any error message
        // shown by the host.
        this.EnableControls();
        this.hostPage.HideErrorMessage();
    }

    #endregion


    #region IAuditWizardPage Members

    /// <summary>
    /// Stores the host page
    /// </summary>
    public void InitPage(IAuditHostPage host)
    {
        // Every other wizard member depends on this reference.
        this.hostPage = host;
    }

    /// <summary>
    /// Overrides the display method to add our data to the fields
    /// </summary>
    public void DisplayPage()
    {
        // analyse=true shows the intro panel with the markup's texts, and delete=true first swaps
        // in the delete-wizard title and description. A missing value reads as false, but text
        // that is neither true nor false, such as yes, makes Convert.ToBoolean throw
        // FormatException.
        if (Convert.ToBoolean(Request.QueryString["analyse"]))
        {
            this.pnText.Visible = true;
        }
        else if (Convert.ToBoolean(Request.QueryString["delete"]))
        {
            this.lblTitle.Text = StringsProvider1.GetString("/audit_serverselect_ascx..TitleWelcomeAuditDbDeleteWizard");
            this.lblDescription.Text = StringsProvider1.GetString("/audit_serverselect_ascx..DescriptionAuditDbDeleteWizard");
            this.pnText.Visible = true;
        }
        this.DataBind();
        // The Windows option is labelled with the current thread identity's name, which is also
        // the login ValidatePage checks when that option is chosen.
        this.RB_Windows.Text = String.Format("{0}<span style='font-weight:normal;'>&nbsp;({1})</span>", StringsProvider1.GetString("/audit_serverselect_ascx..WindowsAuthentication"), Thread.CurrentPrincipal.Identity.Name);
        this.hostPage.SchemaDetails = null;
        this.EnableControls();
    }

    /// <summary>
    /// Validation logic
    /// </summary>
    /// <returns></returns>
    public bool ValidatePage()
    {
        Boolean result = true;
        Boolean sqlAuthentication = false;
        try
        {
            // The connection string comes from the host's stored authentication type, login and
            // password, not from the text boxes. The login checked for the server role, however,
            // is read from TXB_Login or from the thread identity.
            String connectionString = this.hostPage.GetConnectionString(
                this.hostPage.SqlConfigDbo.SqlConfiguration.AuthenticationType,
                this.hostPage.SqlConfigDbo.SqlConfiguration.Login,
                this.hostPage.SqlConfigDbo.SqlConfiguration.Password,
                true);
            string serverRoleLogin;
            using (AdaCallContext.Enter(false))
            {
                
                if (RB_SQLServer.Checked)
                {
                    serverRoleLogin = this.TXB_Login.Text;
                    sqlAuthentication = true;
                }
                else
                {
                    serverRoleLogin = Thread.CurrentPrincipal.Identity.Name;
                }
                
                // Checks run in order, server reachable, then login in the server role, then the
                // database list; the first failure shows a message and sets result to false.
                if (this.hostPage.StoreManagement.CheckConnection(connectionString, this.hostPage.SchemaDetails))
                {
                    // Each check runs under its own audit context with a new GUID, the configured
                    // database name, the host's enabled flag and audit type.
                    using (AuditCallContext.SetAuditData(Guid.NewGuid(), this.hostPage.SqlConfigDbo.SqlConfiguration.Database, null, this.hostPage.DatabaseConfig.Enabled, this.hostPage.AuditType)) 
                    {
                        
                        // Check the login credentials
                        if (this.hostPage.StoreManagement.CheckServerRoleMemeber(connectionString, serverRoleLogin, this.hostPage.SchemaDetails, true))
                        {

                            // In analyse or delete mode the database list is not read, so
                            // validation ends after the role check.
                            if ((!Convert.ToBoolean(Request.QueryString["analyse"]))
                                    && (!Convert.ToBoolean(Request.QueryString["delete"])))
                            {
                                using (AuditCallContext.SetAuditData(Guid.NewGuid(), this.hostPage.SqlConfigDbo.SqlConfiguration.Database, null, this.hostPage.DatabaseConfig.Enabled, this.hostPage.AuditType))
                                {
                                    DatabaseDetails[] dbDetails = this.hostPage.StoreManagement.GetDatabases(connectionString, this.hostPage.SchemaDetails);
                                    // An empty list records a NewDb entry in the host's ExtraInfo;
                                    // the list itself, even when empty, is stored in session under
                                    // DatabaseDetails.
                                    if (dbDetails.Length == 0)
                                    {
                                        this.hostPage.ExtraInfo["NewDb"] = string.Empty;
                                    }
                                    Session["DatabaseDetails"] = dbDetails;
                                }
                            }
                        }
                        else
                        {
                            string msg = this.StringsProvider1.GetString("/audit_serverselect_ascx..ErrorLoginSpecifiedNotPartSysadmin");
                            this.hostPage.ShowErrorMessage(msg);
                            result = false;
                        }
                    }
                }
                else
                {
                    string msg = this.StringsProvider1.GetString("/audit_serverselect_ascx..ErrorCouldNotConnectToServer");
                    this.hostPage.ShowErrorMessage(msg);
                    result = false;
                }
            }
        }
        catch (ManagementException ex)
        {
            // A message equal to the InvalidSqlUser name gets the check-login-and-password text,
            // and any other gets the generic cannot-connect text; exceptions of other types are
            // not caught here.
            if (ex.Message.CompareTo(ManagementError.InvalidSqlUser.ToString()) == 0)
            {
                string msg = this.StringsProvider1.GetString("/audit_serverselect_ascx..ErrorCannotConnectCheckLoginPassword");
                this.hostPage.ShowErrorMessage(msg);
            }
            else
            {
                string msg = this.StringsProvider1.GetString("/audit_serverselect_ascx..ErrorCannotConnectToServer");
                this.hostPage.ShowErrorMessage(msg);
            }
            result = false;
        }
        // The icon beside the SQL login fields marks failures with SQL authentication chosen;
        // otherwise the Windows icon is shown.
        if (!result)
        {
            if (sqlAuthentication)
            {
                IMG_UserError.Visible = true;
            }
            else
            {
                IMG_LoginError.Visible = true;
            }
        }
        return result;
    }

    /// <summary>
    /// Persists control data
    /// </summary>
    public void PersistData()
    {
        // Changes this configuration object and then assigns it back through the host's
        // SqlConfigDbo setter.
        Config sqlCfgDbo = this.hostPage.SqlConfigDbo;

        if (RB_SQLServer.Checked)
        {
            sqlCfgDbo.SqlConfiguration.AuthenticationType = SqlAuthentication.SqlServer;
            sqlCfgDbo.SqlConfiguration.Login = this.TXB_Login.Text;
            // The password is replaced only when the box is enabled and does not hold the
            // constant. An untouched box echoing the constant keeps the saved password, a newly
            // typed one replaces it, and an empty box, not being the constant, stores an empty
            // password.
            if (!(this.TXB_Password.Text.Equals(fakePassword, StringComparison.InvariantCultureIgnoreCase))
                    && (this.TXB_Password.Enabled))
            {
                sqlCfgDbo.SqlConfiguration.Password = this.TXB_Password.Text;
            }
        }
        else
        {
            // Windows impersonation keeps no login or password, so both are cleared.
            sqlCfgDbo.SqlConfiguration.AuthenticationType = SqlAuthentication.WindowsImpersonation;
            sqlCfgDbo.SqlConfiguration.Login = string.Empty;
            sqlCfgDbo.SqlConfiguration.Password = string.Empty;            
        }

        this.hostPage.SqlConfigDbo = sqlCfgDbo;
    }

    #endregion


    #region Private methods

    /// <summary>
    /// Enables/Disables controls based on selection state
    /// </summary>
    private void EnableControls()
    {
        // The CSS class and Enabled state of both fields and their labels follow the SQL Server
        // option; choosing Windows greys out and disables them.
        if (this.RB_SQLServer.Checked)
        {
            this.TXB_Login.CssClass = "editbox";
            this.TXB_Password.CssClass = "editbox";
        }
        else
        {
            this.TXB_Login.CssClass = "editbox editbox_disabled";
            this.TXB_Password.CssClass = "editbox editbox_disabled";
        }

        this.LBL_Login.Enabled = this.RB_SQLServer.Checked;
        this.TXB_Login.Enabled = this.RB_SQLServer.Checked;
        this.LBL_Password.Enabled = this.RB_SQLServer.Checked;
        this.TXB_Password.Enabled = this.RB_SQLServer.Checked;
    }

    #endregion
}
