/*
 * Database wizard page for the folder where binary data is stored, and the optional Windows
 * credentials used to reach it. InitPage supplies the host page, whose SqlConfigDbo holds the
 * file-system settings this page reads and writes. PersistData writes the path and credentials
 * into that configuration. ValidatePage runs checks in a fixed order, stopping at the first
 * failure, and ends with store-management calls that verify access and look for a reused binary
 * folder. Error images are hidden on every load and turned on again only by failed validation.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Security.Principal;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using LANDETRO.Common.Web.Localization;
using BradaTro.Ada.Security;
using BradaTro.CS;
using BradaTro.Exceptions;
using Store.Management;
using DatabaseType = BradaTro.CS.DatabaseType;

public class Pages_db_binarypath : System.Web.UI.UserControl, IDatabaseWizardPage
{
	private const string BINDIR = "Binary";

	/// <summary>
	/// Text written into the password box's value attribute in place of the real password.
	/// PersistData recognises it to mean the password was left unchanged.
	/// </summary>
	private const string fakePassword = "[fake password]";

	protected Label lblNoteSpecifyFullPath;

	protected Label lblNoteFullPath;

	protected TextBox tbBinaryPath;

	protected System.Web.UI.WebControls.Image imgPathError;

	protected Label lblNoteSpecifyUNCPath;

	protected CheckBox cbUncCredentials;

	protected Label lbLogin;

	protected TextBox tbLogin;

	protected Label lbPassword;

	protected TextBox tbPassword;

	protected System.Web.UI.WebControls.Image imgCredError;

	protected Label lblNote;

	protected StringsProvider StringsProvider1;

	private IDatabaseHostPage hostPage;

	public string BinPath
	{
		get
		{
			string text = this.hostPage.SqlConfigDbo.FileSystem.BinaryPath;
			// With no stored path, a default is built as root folder + "Databases" + separator +
			// database name + separator + "binary". For example, root "C:\Store\" and database
			// "Sales" give "C:\Store\Databases\Sales\binary". No separator is added after the root
			// folder itself.
			if (string.IsNullOrEmpty(text))
			{
				using (AdaCallContext.Enter(false))
				{
					text = this.hostPage.StoreManagement.GetRootFolder() + "Databases" + Path.DirectorySeparatorChar + this.hostPage.DatabaseConfig.DatabaseName + Path.DirectorySeparatorChar + "binary";
				}
			}
			return text;
		}
	}

	public FSConfiguration FSConfig
	{
		get
		{
			return this.hostPage.SqlConfigDbo.FileSystem;
		}
	}

	protected override void OnInit(EventArgs e)
	{
		((ISupportInitialize)this.StringsProvider1).BeginInit();
		((ISupportInitialize)this.StringsProvider1).EndInit();
		// PreRender is needed because the password attribute must be set after all postback
		// handling, just before rendering.
		base.PreRender += new EventHandler(this.Pages_database_configure_binarypath_PreRender);
		base.OnInit(e);
	}

	protected void Page_Load(object sender, EventArgs e)
	{
		this.imgPathError.Visible = false;
		this.imgCredError.Visible = false;
	}

	private void Pages_database_configure_binarypath_PreRender(object sender, EventArgs e)
	{
		// A non-empty password box is rendered showing the marker text instead of the typed value.
		// An empty box has all its attributes removed.
		if (!string.IsNullOrEmpty(this.tbPassword.Text))
		{
			this.tbPassword.Attributes.Add("value", "[fake password]");
		}
		else
		{
			this.tbPassword.Attributes.Clear();
		}
	}

	/// <summary>
	/// The login and password fields follow the checkbox's enabled state and styling. Any error
	/// shown for the previous state is hidden.
	/// </summary>
	protected void cbUncCredentials_CheckedChanged(object sender, EventArgs e)
	{
		this.lbLogin.Enabled = this.cbUncCredentials.Checked;
		this.lbPassword.Enabled = this.cbUncCredentials.Checked;
		this.tbLogin.Enabled = this.cbUncCredentials.Checked;
		this.tbPassword.Enabled = this.cbUncCredentials.Checked;
		if (this.cbUncCredentials.Checked)
		{
			this.tbLogin.CssClass = "editbox";
			this.tbPassword.CssClass = "editbox";
		}
		else
		{
			this.tbLogin.CssClass = "editbox editbox_disabled";
			this.tbPassword.CssClass = "editbox editbox_disabled";
		}
		this.hostPage.HideErrorMessage();
	}

	public void DisplayPage()
	{
		base.DataBind();
		// Field styling follows the saved authentication type. Explicit credentials leave the
		// fields with the normal edit style.
		if (this.FSConfig.AuthenticationType == FSAuthentication.WindowsCredentials)
		{
			this.tbLogin.CssClass = "editbox";
			this.tbPassword.CssClass = "editbox";
			return;
		}
		this.tbLogin.CssClass = "editbox editbox_disabled";
		this.tbPassword.CssClass = "editbox editbox_disabled";
	}

	public void InitPage(IDatabaseHostPage host)
	{
		this.hostPage = host;
	}

	public void PersistData()
	{
		string text = null;
		Config sqlConfigDbo = this.hostPage.SqlConfigDbo;
		// With the checkbox cleared, stored credentials are wiped and the process identity is used
		// instead.
		if (!this.cbUncCredentials.Checked)
		{
			sqlConfigDbo.FileSystem.Login = null;
			sqlConfigDbo.FileSystem.Password = null;
			sqlConfigDbo.FileSystem.AuthenticationType = FSAuthentication.WindowsProcess;
		}
		else
		{
			sqlConfigDbo.FileSystem.AuthenticationType = FSAuthentication.WindowsCredentials;
			sqlConfigDbo.FileSystem.Login = this.tbLogin.Text;
			// The password is stored only when the box holds something other than the marker text
			// (compared ignoring case). Otherwise the saved password is kept.
			if (!this.tbPassword.Text.Equals("[fake password]", StringComparison.InvariantCultureIgnoreCase))
			{
				sqlConfigDbo.FileSystem.Password = this.tbPassword.Text;
			}
		}
		// A path already ending in "Binary", ignoring case and trailing separators, is stored
		// exactly as typed. For example, "D:\Data\binary\" is kept, while "D:\Data" becomes
		// "D:\Data\Binary".
		if (this.tbBinaryPath.Text.TrimEnd(new char[] { Path.DirectorySeparatorChar }).EndsWith("Binary", StringComparison.InvariantCultureIgnoreCase))
		{
			text = this.tbBinaryPath.Text;
		}
		else
		{
			text = Path.Combine(this.tbBinaryPath.Text, "Binary");
		}
		sqlConfigDbo.FileSystem.BinaryPath = text;
		this.hostPage.SqlConfigDbo = sqlConfigDbo;
		// For Firebird, the archive and browse configurations are pointed at the same Config
		// object as the main one.
		if (this.hostPage.DatabaseConfig.MetaEngine == MetaDbEngine.FireBird || this.hostPage.DbType == DatabaseType.FireBird)
		{
			this.hostPage.SqlConfigArchive = sqlConfigDbo;
			this.hostPage.SqlConfigBrowse = sqlConfigDbo;
		}
	}

	public bool ValidatePage()
	{
		bool flag = true;
		// Checks run in order and stop at the first failure: invalid path characters or '*', a
		// missing login when credentials are required, a path over 150 characters, and then the
		// server-side checks.
		if (HttpUtility.HtmlDecode(this.tbBinaryPath.Text).Trim().IndexOfAny(Path.GetInvalidPathChars()) > -1 || this.tbBinaryPath.Text.IndexOf("*") > -1)
		{
			this.hostPage.ShowErrorMessage(this.StringsProvider1.GetString("/db_binarypath_ascx..ErrorPathContainsInvalidCharacters"));
			this.imgPathError.Visible = true;
			flag = false;
		}
		else if (this.cbUncCredentials.Checked && this.tbLogin.Text.CompareTo(string.Empty) == 0)
		{
			this.hostPage.ShowErrorMessage(this.StringsProvider1.GetString("/db_binarypath_ascx..ErrorSpecifyLoginName"));
			this.imgCredError.Visible = true;
			flag = false;
		}
		else if (this.tbBinaryPath.Text.Length > 150)
		{
			this.hostPage.ShowErrorMessage(this.StringsProvider1.GetString("/db_binarypath_ascx..ErrorPathNotSpecified"));
			this.imgPathError.Visible = true;
			flag = false;
		}
		else
		{
			try
			{
				using (AdaCallContext.Enter(false))
				{
					// The server check uses the path and credentials already stored in
					// SqlConfigDbo rather than the textbox contents. It therefore sees what
					// PersistData last wrote.
					if (!this.hostPage.StoreManagement.VerifyBinPath(this.hostPage.SqlConfigDbo.FileSystem.BinaryPath, this.hostPage.SqlConfigDbo.FileSystem.Login, this.hostPage.SqlConfigDbo.FileSystem.Password, this.cbUncCredentials.Checked, this.hostPage.DatabaseConfig.Guid))
					{
						this.hostPage.ShowErrorMessage(this.StringsProvider1.GetString("/db_binarypath_ascx..ErrorAccessToPathDenied"));
						this.imgPathError.Visible = true;
						flag = false;
					}
					else
					{
						string text = string.Empty;
						// The name to match is the database file for Firebird and the database
						// name for MS SQL. Any other engine leaves it empty.
						if (this.hostPage.DatabaseConfig.MetaEngine == MetaDbEngine.FireBird)
						{
							text = this.hostPage.SqlConfigDbo.SqlConfiguration.File;
						}
						else if (this.hostPage.DatabaseConfig.MetaEngine == MetaDbEngine.MsSql)
						{
							text = this.hostPage.SqlConfigDbo.SqlConfiguration.Database;
						}
						DatabaseDetails[] databases = this.hostPage.StoreManagement.GetDatabases(this.hostPage.GetConnectionString(this.hostPage.SqlConfigDbo.SqlConfiguration.AuthenticationType, this.hostPage.SqlConfigDbo.SqlConfiguration.Login, this.hostPage.SqlConfigDbo.SqlConfiguration.Password, false), this.hostPage.SchemaDetails);
						for (int i = 0; i < databases.Length; i++)
						{
							DatabaseDetails databaseDetails = databases[i];
							// A target database that is new but whose binary folder already holds
							// dbGuid.txt is rejected.
							if (databaseDetails.DbName.Equals(text, StringComparison.InvariantCultureIgnoreCase) && databaseDetails.NewDb && File.Exists(Path.Combine(this.hostPage.SqlConfigDbo.FileSystem.BinaryPath, "dbGuid.txt")))
							{
								this.hostPage.ShowErrorMessage(this.StringsProvider1.GetString("/db_binarypath_ascx..ErrorBinaryPathIncorrect"));
								this.imgPathError.Visible = true;
								flag = false;
								break;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Exceptions are mapped by message text: exactly the name of
				// ManagementError.AccessDenied gives the access-denied error, and anything else
				// gives the generic path error.
				if (ex.Message.CompareTo(ManagementError.AccessDenied.ToString()) == 0)
				{
					this.hostPage.ShowErrorMessage(this.StringsProvider1.GetString("/db_binarypath_ascx..ErrorAccessToPathDenied"));
				}
				else
				{
					this.hostPage.ShowErrorMessage(this.StringsProvider1.GetString("/db_binarypath_ascx..ErrorPathNotSpecified"));
				}
				this.imgPathError.Visible = true;
				flag = false;
			}
		}
		return flag;
	}
}
