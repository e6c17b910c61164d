/*
 * Wizard page control that collects the SQL logins for archiving and for browsing and writes them
 * into the host page's configurations. InitPage supplies the host and must run before DisplayPage,
 * ValidatePage, PersistData or the properties, since all of them go through it. ValidatePage
 * reports problems through the host and flags the failing section. PersistData copies the input
 * into the host's archive and browse configurations. Password boxes are rendered with a
 * placeholder, so an untouched box leaves the stored password alone.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using BradaTro.CS;
using LANDETRO.Common.Web.Localization;
public class Pages_db_users : UserControl, IDatabaseWizardPage
{
	#region Constants
	#endregion

	#region Controls
	protected Label lbText;
	protected Panel pnArchive;
	protected Label lblArchivingRole;
	protected Label lbLogin;
	protected TextBox TXB_ArchivingUser;
	protected Label lbPassword;
	protected TextBox TXB_ArchivingPassword;
	protected Image IMG_ArchiveError;
	protected Label lblSearchBrowsing;
	protected CheckBox chkSameCredentials;
	protected Label lbBrowseUser;
	protected TextBox TXB_BrowsingUser;
	protected Label lbBrowsePassword;
	protected TextBox TXB_BrowsingPassword;
	protected Image IMG_BrowseError;
	protected CheckBox chkCreateUsers;
	protected StringsProvider StringsProvider1;
	#endregion

	#region Properties
	/// <summary>
	/// Written into non-empty password boxes at render time. PersistData treats a submitted value
	/// equal to it, ignoring case, as unchanged.
	/// </summary>
	private const string fakePassword = "[fake password]";

	private IDatabaseHostPage hostPage;

	/// <summary>
	/// False only for the BradaTro3 database type.
	/// </summary>
	public bool ShowArchive
	{
		get
		{
			return hostPage.DbType != DatabaseType.BradaTro3;
		}
	}

	public SqlConfiguration ConfigArchive
	{
		get { return hostPage.SqlConfigArchive.SqlConfiguration; }
	}

	public SqlConfiguration ConfigBrowse
	{
		get { return hostPage.SqlConfigBrowse.SqlConfiguration; }
	}
	#endregion

	#region Page implementation
	protected override void OnInit(EventArgs e)
	{
		// CODEGEN: This call is required by the ASP.NET Web Form Designer.
		// do not remove.
		((System.ComponentModel.ISupportInitialize)(StringsProvider1)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(StringsProvider1)).EndInit();

		// Attached before base.OnInit, so it is in place for this request's PreRender.
		this.PreRender += new EventHandler(Pages_database_configure_users_PreRender);
		base.OnInit(e);
	}

	/// <summary>
	/// On an empty box, Attributes.Clear removes every custom attribute, not only value, so the box
	/// renders with no value.
	/// </summary>
	void Pages_database_configure_users_PreRender(object sender, EventArgs e)
	{
		//restore "fake" default passwords
		if (!string.IsNullOrEmpty(TXB_ArchivingPassword.Text))
			TXB_ArchivingPassword.Attributes.Add("value", fakePassword);
		else
			TXB_ArchivingPassword.Attributes.Clear();

		if (!string.IsNullOrEmpty(TXB_BrowsingPassword.Text))
			TXB_BrowsingPassword.Attributes.Add("value", fakePassword);
		else
			TXB_BrowsingPassword.Attributes.Clear();
	}

	protected void Page_Load(object sender, EventArgs e)
	{
		// Both error images are hidden at the start of each request, so an image shows only if
		// ValidatePage sets it later in the same request.
		IMG_ArchiveError.Visible = false;
		IMG_BrowseError.Visible = false;
		if (!Page.IsPostBack)
		{
			// The labels are set only on first load, and the browse labels reuse the archive
			// texts.
			lbLogin.Text = StringsProvider1.GetString("/db_users_ascx..Login");
			lbPassword.Text = StringsProvider1.GetString("/db_users_ascx..Password");

			lbBrowseUser.Text = lbLogin.Text;
			lbBrowsePassword.Text = lbPassword.Text;
		}
	}
	#endregion

	#region Event Handlers
	/// <summary>
	/// Greys out and disables the browse login fields while the archive credentials are reused,
	/// then hides any error the host is showing.
	/// </summary>
	protected void CHK_UseArchiveForBrowse_CheckedChanged(object sender, EventArgs e)
	{
		if (chkSameCredentials.Checked)
		{
			TXB_BrowsingPassword.CssClass = "editbox editbox_disabled";
			TXB_BrowsingUser.CssClass = "editbox editbox_disabled";
		}
		else
		{
			TXB_BrowsingPassword.CssClass = "editbox";
			TXB_BrowsingUser.CssClass = "editbox";
		}

		TXB_BrowsingUser.Enabled = !chkSameCredentials.Checked;
		TXB_BrowsingPassword.Enabled = !chkSameCredentials.Checked;

		lbBrowseUser.Enabled = !chkSameCredentials.Checked;
		lbBrowsePassword.Enabled = !chkSameCredentials.Checked;

		hostPage.HideErrorMessage();
	}
	#endregion

	#region Methods
	public void InitPage(IDatabaseHostPage host)
	{
		hostPage = host;
	}

	public void DisplayPage()
	{
		DataBind();

		// Picks the intro resource string by the host's database type: one for BradaTro3 and the
		// other for all other types.
		if (hostPage.DbType != DatabaseType.BradaTro3)
			lbText.Text = StringsProvider1.GetString("/db_users_ascx..CreatedTwoDBRoles");
		else
			lbText.Text = StringsProvider1.GetString("/db_users_ascx..CreatedaDBRole");
	}

	/// <summary>
	/// Rejects '&lt;' and '&gt;' in logins and passwords, checks browse fields only when separate
	/// credentials are chosen, and allows an empty archive login only for the BradaTro3 database type.
	/// </summary>
	public bool ValidatePage()
	{
		//check for input of invalid character
		if (TXB_ArchivingUser.Text.IndexOfAny(new char[] { '<', '>' }) != -1 || TXB_ArchivingPassword.Text.IndexOfAny(new char[] { '<', '>' }) != -1)
		{
			hostPage.ShowErrorMessage(StringsProvider1.GetString("/db_users_ascx..InvalidUserNamePassword"));
			IMG_ArchiveError.Visible = true;
			return false;
		}
		// Character checks run for both sections before any empty-login check, so a '<' in the
		// browse login is reported even when the archive login is empty.
		if (!chkSameCredentials.Checked)
		{
			if (TXB_BrowsingUser.Text.IndexOfAny(new char[] { '<', '>' }) != -1 || TXB_BrowsingPassword.Text.IndexOfAny(new char[] { '<', '>' }) != -1)
			{
				hostPage.ShowErrorMessage(StringsProvider1.GetString("/db_users_ascx..InvalidUserNamePassword"));
				IMG_BrowseError.Visible = true;
				return false;
			}
		}

		//validate data
		if (string.IsNullOrEmpty(TXB_ArchivingUser.Text) && !Request.QueryString["dbType"].Equals("BradaTro3", StringComparison.InvariantCultureIgnoreCase))
		{
			hostPage.ShowErrorMessage(StringsProvider1.GetString("/db_users_ascx..SpecifyLoginNameAndPassword"));
			IMG_ArchiveError.Visible = true;
			return false;
		}
		// The BradaTro3 exemption above comes from the dbType query-string value, not from the
		// host's DbType. An empty browse login is never allowed when separate credentials are
		// chosen.
		if (!chkSameCredentials.Checked
			&& string.IsNullOrEmpty(TXB_BrowsingUser.Text))
		{
			hostPage.ShowErrorMessage(StringsProvider1.GetString("/db_users_ascx..SpecifyLoginNameAndPassword"));
			IMG_BrowseError.Visible = true;
			return false;
		}
		return true;
	}

	/// <summary>
	/// Copies server, server name and database from the dbo configuration into the archive
	/// configuration, along with the archive login.
	/// </summary>
	public void PersistData()
	{
		//save data to hostPage
		Config cfg = hostPage.SqlConfigArchive;
		Config cfgBrowse = hostPage.SqlConfigBrowse;
		Config cfgDbo = hostPage.SqlConfigDbo;

		cfg.SqlConfiguration.Server = cfgDbo.SqlConfiguration.Server;
		cfg.SqlConfiguration.ServerName = cfgDbo.SqlConfiguration.ServerName;
		cfg.SqlConfiguration.Database = cfgDbo.SqlConfiguration.Database;

		cfg.SqlConfiguration.Login = TXB_ArchivingUser.Text;
		//always sql server authentication for MAD and MAD2
		cfg.SqlConfiguration.AuthenticationType = SqlAuthentication.SqlServer;

		// Example: a box that rendered the placeholder and was left alone posts back "[fake
		// password]", so the stored password is kept. A disabled box is skipped the same way.
		if (!TXB_ArchivingPassword.Text.Equals(fakePassword, StringComparison.InvariantCultureIgnoreCase)
			&& TXB_ArchivingPassword.Enabled == true)
			cfg.SqlConfiguration.Password = TXB_ArchivingPassword.Text;

		#region ArchiveDirectory
		// File-system settings are copied from dbo to both the archive and browse configurations
		// only for the FireBird meta engine.
		if (hostPage.DatabaseConfig.MetaEngine == MetaDbEngine.FireBird)
		{
			cfg.FileSystem = hostPage.SqlConfigDbo.FileSystem;
			cfgBrowse.FileSystem = cfg.FileSystem;
		}
		#endregion

		hostPage.SqlConfigArchive = cfg;

		// The ExtraInfo flags pass the two check box choices on to the host.
		hostPage.ExtraInfo["SameCredentials"] = chkSameCredentials.Checked;
		hostPage.ExtraInfo["CreateLogins"] = chkCreateUsers.Checked;

		// With shared credentials, the browse configuration copies the archive one as updated
		// above, including a password kept from before when the box was left unchanged.
		if (chkSameCredentials.Checked)
		{
			cfgBrowse.SqlConfiguration.Server = cfg.SqlConfiguration.Server;
			cfgBrowse.SqlConfiguration.ServerName = cfg.SqlConfiguration.ServerName;
			cfgBrowse.SqlConfiguration.Database = cfg.SqlConfiguration.Database;
			cfgBrowse.SqlConfiguration.Login = cfg.SqlConfiguration.Login;
			cfgBrowse.SqlConfiguration.Password = cfg.SqlConfiguration.Password;
			cfgBrowse.SqlConfiguration.AuthenticationType = SqlAuthentication.SqlServer;
		}
		else
			{
			cfgBrowse.SqlConfiguration.Server = cfgDbo.SqlConfiguration.Server;
			cfgBrowse.SqlConfiguration.ServerName = cfgDbo.SqlConfiguration.ServerName;
			cfgBrowse.SqlConfiguration.Database = cfgDbo.SqlConfiguration.Database;

			cfgBrowse.SqlConfiguration.Login = TXB_BrowsingUser.Text;
			//always sql server authentication for MAD and MAD2
			cfgBrowse.SqlConfiguration.AuthenticationType = SqlAuthentication.SqlServer;

			if (!TXB_BrowsingPassword.Text.Equals(fakePassword, StringComparison.InvariantCultureIgnoreCase)
				&& TXB_BrowsingPassword.Enabled == true)
				cfgBrowse.SqlConfiguration.Password = TXB_BrowsingPassword.Text;
		}

		// Assigned back to the host, as the archive configuration was above.
		hostPage.SqlConfigBrowse = cfgBrowse;
	}
	#endregion
}
