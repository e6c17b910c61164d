/*
 * Wizard page where the SQL Server login for reaching the audit archive database is entered,
 * together with a choice about creating logins. The wizard must call InitPage first, because every
 * other member reads the host it stores. DisplayPage binds, ValidatePage checks the text boxes,
 * and PersistData writes them into the host's archive Config. PreRender puts a placeholder into
 * the password box's value attribute, and PersistData treats that placeholder as no change.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using LANDETRO.Common.Web.Localization;


/// <summary>
/// User Control to configure which user will be used to access the audit database.
/// </summary>
public class Pages_audit_users : System.Web.UI.UserControl, IAuditWizardPage
{
	#region Constants

	/// <summary>
	/// Placeholder written into the password box when it holds text. PersistData compares the box
	/// against it, ignoring case, and keeps the stored password on a match.
	/// </summary>
	private const string fakePassword = "[fake password]";

	#endregion

	#region Controls

	protected System.Web.UI.WebControls.Label lblTitle;
	protected System.Web.UI.WebControls.Panel pnArchive;
	protected System.Web.UI.WebControls.Label lblAuditingRole;
	protected System.Web.UI.WebControls.Label lbLogin;
	protected System.Web.UI.WebControls.TextBox TXB_ArchivingUser;
	protected System.Web.UI.WebControls.Label lbPassword;
	protected System.Web.UI.WebControls.TextBox TXB_ArchivingPassword;
	protected System.Web.UI.WebControls.Image IMG_ArchiveError;
	protected System.Web.UI.WebControls.CheckBox chkCreateUsers;
	protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;

	#endregion

	/// <summary>
	/// Set only by InitPage; before that, members that use it throw NullReferenceException.
	/// </summary>
	private IAuditHostPage hostPage;

	#region Properties

	/// <summary>
	/// Provides access to the Data Configuration object managed by the wizard.
	/// </summary>
	public SqlConfiguration ConfigArchive { get { return hostPage.SqlConfigArchive.SqlConfiguration; } }

	#endregion

	#region Handlers

	protected override void OnInit(EventArgs e)
	{
		this.StringsProvider1.BeginInit();
		this.StringsProvider1.EndInit();
		this.PreRender += new EventHandler(Pages_database_configure_users_PreRender);
		base.OnInit(e);
	}

	/// <summary>
	/// When the box is empty, all of its attributes are cleared, not only value, so no placeholder
	/// is shown.
	/// </summary>
	private void Pages_database_configure_users_PreRender(object sender, EventArgs e)
	{
		// override the Sql Security Password field with a 'fakepassword' string.
		if(string.IsNullOrEmpty(this.TXB_ArchivingPassword.Text) == false)
		{
			this.TXB_ArchivingPassword.Attributes.Add("value", fakePassword);
		}
		else
		{
			this.TXB_ArchivingPassword.Attributes.Clear();
		}
	}

	/// <summary>
	/// The error icon is hidden on every load and shown again only by a failing ValidatePage.
	/// </summary>
	protected void Page_Load(object sender, EventArgs e)
	{
		IMG_ArchiveError.Visible = false;
	}

	#endregion

	#region IAuditWizardPage implementation

	/// <summary>
	/// Invoked by the Wizard Container when the page is loaded.
	/// </summary>
	/// <param name="host"></param>
	public void InitPage(IAuditHostPage host)
	{
		hostPage = host;
	}

	/// <summary>
	/// Invoked by the Wizard Container when the user can see this page.
	/// </summary>
	public void DisplayPage()
	{
		// Update data bindings and refresh the page.
		DataBind();
	}

	/// <summary>
	/// Invoked by the Wizard Container when the user attempts to navigate to a different page.
	/// This invokation will display an error if some settings are invalid. You must not attempt
	/// to change pages when a false is returned.
	/// </summary>
	/// <returns>returns true if validation succeeded.</returns>
	public bool ValidatePage()
	{
		// No escape tags.
		if(TXB_ArchivingUser.Text.IndexOfAny(new char[] { '<', '>' }) != -1
			|| TXB_ArchivingPassword.Text.IndexOfAny(new char[] { '<', '>' }) != -1)
		{
			// A < or > in either field fails here, before the empty-login check, so a login of
			// sa<x gets the invalid username or password message.
			hostPage.ShowErrorMessage(this.StringsProvider1.GetString("/audit_users_ascx..ErrorInvalidUsernamePassword"));
			IMG_ArchiveError.Visible = true;
			return false;
		}
			// Only the login is required; an empty password passes validation.
			if (string.IsNullOrEmpty(TXB_ArchivingUser.Text) == true)
			{
				hostPage.ShowErrorMessage(this.StringsProvider1.GetString("/audit_users_ascx..ErrorSpecifyLoginNamePassword"));
				IMG_ArchiveError.Visible = true;
				return false;
			}

		return true;
	}

	/// <summary>
	/// Invoked by the Wizard Container to save the page's form data to the Settings Manager.
	/// </summary>
	public void PersistData()
	{
		Config objConfig = hostPage.SqlConfigArchive;
		Config objConfigDbo = hostPage.SqlConfigDbo;

		// Server, server name and database always come from the dbo configuration, so the archive
		// connection points at the same database with a different login.
		objConfig.SqlConfiguration.Server = objConfigDbo.SqlConfiguration.Server;
		objConfig.SqlConfiguration.ServerName = objConfigDbo.SqlConfiguration.ServerName;
		objConfig.SqlConfiguration.Database = objConfigDbo.SqlConfiguration.Database;

		// For the 'archiving database' it doesn't matter which authentication type we choose...
		// We will always use SQL server authentication because the user will have to specify a username
		// and a password. If anybody specifies that the connection is using NT authentication, it will
		// be because it's picking up our own fake NT 'archiving' account, so no point in confusing him.
		//
		// The 'NT ACCOUNT' authentication type represents the identity of the application itself,
		// not an alternative identity to use to access the Audit Database per se.
		objConfig.SqlConfiguration.Login = TXB_ArchivingUser.Text;
		objConfig.SqlConfiguration.AuthenticationType = SqlAuthentication.SqlServer;

		// Only save the password if the user typed something different from the fake password.
		if(TXB_ArchivingPassword.Text.Equals(fakePassword, StringComparison.InvariantCultureIgnoreCase) == false
			&& TXB_ArchivingPassword.Enabled == true)
		{
			// The stored password is kept when the box still holds the placeholder in any casing,
			// or when the box is disabled. Otherwise the typed text replaces it, even when that
			// text is empty.
			objConfig.SqlConfiguration.Password = TXB_ArchivingPassword.Text;
		}

		hostPage.SqlConfigArchive = objConfig;

		// CreateLogins is passed to the host as a bool in ExtraInfo.
		hostPage.ExtraInfo["CreateLogins"] = this.chkCreateUsers.Checked;
	}

	#endregion
}
