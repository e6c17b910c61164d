/*
 * Lets the user choose Windows or SQL Server authentication for a server connection and passes
 * that choice to the hosting page. Page_Load and the SQL radio button's change handler both call
 * EnableControls, which reads the radio button and the two text boxes on every request and refills
 * AuthenticationType, Login and Password. Only ServerName, SqlServer and TracesModified are kept
 * across postbacks through ViewState. A PreRender handler writes the typed password back into the
 * password box before it renders.
 */
namespace BradaTro.Web.UserControls {
	using System;
	using System.ComponentModel;
	using System.Data;
	using System.Drawing;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Threading;


	using LANDETRO.Common.Web.Localization;

    

	public class server_login : System.Web.UI.UserControl {
		protected override void OnInit(EventArgs e) {
			((ISupportInitialize)StringsProvider1).BeginInit();
			((ISupportInitialize)StringsProvider1).EndInit();
			this.PreRender += new EventHandler(Pages_server_login_PreRender);
			base.OnInit(e);
		}

		public bool TracesModified {
			get {
				// When ViewState holds a value it wins over the field, so the field's false
				// default only shows before the first assignment.
				if (ViewState["TracesModified"] != null) {
					tracesModified = (bool)ViewState["TracesModified"];
				}

				return tracesModified;
			}
			set {
				ViewState["TracesModified"] = value;
				tracesModified = value;
			}
		}

		private const string _cat = "serverLogin";

		private string serverName = null;
		private string server = null;
		private string login = null;
		private string password = null;
		private SqlAuthentication authenticationType;
		private bool tracesModified = false;

		private string database = null;

		protected Label lblSelectAuthentication;
		protected Label lbServerName;
		protected RadioButton RB_Windows;
		protected System.Web.UI.WebControls.Image IMG_LoginError;
		protected RadioButton RB_SQLServer;
		protected Label LBL_Login;
		protected TextBox TXB_Login;
		protected Label LBL_Password;
		protected TextBox TXB_Password;
		protected System.Web.UI.WebControls.Image IMG_UserError;
		protected StringsProvider StringsProvider1;

		public string ServerName {
			get {
				// The field is checked first, so once it is set in this request ViewState is not
				// read again; a null field falls back to ViewState, which keeps the value across
				// postbacks.
				if (serverName == null) {
					serverName = (string)ViewState["ServerName"];
				}

				return serverName;
			}
			set {
				ViewState["ServerName"] = value;
				serverName = value;
			}
		}

		public string SqlServer {
			get {
				if (server == null) {
					server = (string)ViewState["Server"];
				}

				return server;
			}
			set {
				ViewState["Server"] = value;
				server = value;
			}
		}

		/// <summary>
		/// Login, Password and AuthenticationType live only in fields, so they are empty after each
		/// postback until EnableControls or TXB_Login_TextChanged fills them from the controls.
		/// </summary>
		public string Login {
			get {
				return login;
			}
			set {
				login = value;
			}
		}

		public string Password {
			get {
				return password;
			}
			set {
				password = value;
			}
		}

		public SqlAuthentication AuthenticationType {
			get {
				return authenticationType;
			}
			set {
				authenticationType = value;
			}
		}

		/// <summary>
		/// Write-only switch for the user error image; ShowLoginError does the same for the login
		/// error image.
		/// </summary>
		public bool ShowUserError {
			set {
				IMG_UserError.Visible = value;
			}
		}
		
		public bool ShowLoginError {
			set {
				IMG_LoginError.Visible = value;
			}
		}

		public bool SqlChecked {
			get {
				return RB_SQLServer.Checked;
			}
		}

		/// <summary>
		/// Copies the typed text into the box's value attribute so it is rendered back to the
		/// browser; with no text, every attribute is cleared, not only value.
		/// </summary>
		private void Pages_server_login_PreRender(object sender, EventArgs e) {
			if (!string.IsNullOrEmpty(TXB_Password.Text)) {
			    TXB_Password.Attributes.Add("value", TXB_Password.Text);
			} else {
                TXB_Password.Attributes.Clear();
			}
		}


		protected void RB_SQLServer_CheckedChanged(object sender, EventArgs e) {
			EnableControls();
		}

		protected void TXB_Login_TextChanged(object sender, EventArgs e) {
			Login = TXB_Login.Text;
			Password = TXB_Password.Text;
		}

		protected void Page_Load(object sender, EventArgs e) {
			// The localized Windows label is a format string whose placeholder receives the
			// current thread principal's name.
			RB_Windows.Text = string.Format(StringsProvider1.GetString("/server_login_ascx..Windows"), Thread.CurrentPrincipal.Identity.Name);
			
			EnableControls();
		}

		/// <summary>
		/// With SQL Server checked, the boxes are styled as editable and their text becomes Login
		/// and Password; otherwise both are set to empty strings and the labels and boxes are
		/// disabled, so Windows mode never carries credentials.
		/// </summary>
		private void EnableControls() {
			if (RB_SQLServer.Checked) {
				TXB_Login.CssClass = "editbox";
				TXB_Password.CssClass = "editbox";
				AuthenticationType = SqlAuthentication.SqlServer;
				Login = TXB_Login.Text;
				Password = TXB_Password.Text;
			} else {
				TXB_Login.CssClass = "editbox editbox_disabled";
				TXB_Password.CssClass = "editbox editbox_disabled";
				AuthenticationType = SqlAuthentication.WindowsImpersonation;
				Password = string.Empty;
				Login = string.Empty;
			}

			LBL_Login.Enabled = RB_SQLServer.Checked;
			TXB_Login.Enabled = RB_SQLServer.Checked;

			LBL_Password.Enabled = RB_SQLServer.Checked;
			TXB_Password.Enabled = RB_SQLServer.Checked;
		}
	}
}
