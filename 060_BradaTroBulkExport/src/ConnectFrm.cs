using System;
using System.Drawing;
using System.Windows.Forms;

namespace BradaTroBulkExport
{
    /// <summary>
    /// Asks for the MailArchiver web application to connect to and the account to use: the
    /// logged-on user, or a user name (DOMAIN\user) and password.
    /// </summary>
    public class ConnectFrm : Form
    {
        private Label lblUrl;
        private TextBox txtUrl;
        private CheckBox chkCurrentUser;
        private Label lblUser;
        private TextBox txtUser;
        private Label lblPassword;
        private TextBox txtPassword;
        private Button btnOk;
        private Button btnCancel;

        public ConnectFrm()
        {
            InitializeComponent();
        }

        public string Url
        {
            get { return txtUrl.Text.Trim().TrimEnd('/'); }
            set { txtUrl.Text = value; }
        }

        public bool CurrentUser
        {
            get { return chkCurrentUser.Checked; }
        }

        public string UserName
        {
            get { return CurrentUser ? Environment.UserName : txtUser.Text.Trim(); }
        }

        public string Password
        {
            get { return CurrentUser ? string.Empty : txtPassword.Text; }
        }

        private void chkCurrentUser_CheckedChanged(object sender, EventArgs e)
        {
            txtUser.Enabled = !chkCurrentUser.Checked;
            txtPassword.Enabled = !chkCurrentUser.Checked;
            lblUser.Enabled = !chkCurrentUser.Checked;
            lblPassword.Enabled = !chkCurrentUser.Checked;
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            Uri uri;
            if (!Uri.TryCreate(Url, UriKind.Absolute, out uri) || (!CurrentUser && UserName.Length == 0))
            {
                DialogResult = DialogResult.None;
                (Url.Length == 0 || uri == null ? (Control)txtUrl : txtUser).Focus();
            }
        }

        private void InitializeComponent()
        {
            this.lblUrl = new Label();
            this.txtUrl = new TextBox();
            this.chkCurrentUser = new CheckBox();
            this.lblUser = new Label();
            this.txtUser = new TextBox();
            this.lblPassword = new Label();
            this.txtPassword = new TextBox();
            this.btnOk = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            this.lblUrl.Location = new Point(12, 15);
            this.lblUrl.Size = new Size(90, 20);
            this.lblUrl.Text = "Web address:";
            this.txtUrl.Location = new Point(108, 12);
            this.txtUrl.Size = new Size(300, 20);
            this.txtUrl.Name = "txtUrl";
            this.txtUrl.Text = "http://localhost/MailArchiver";
            this.chkCurrentUser.Location = new Point(108, 40);
            this.chkCurrentUser.Size = new Size(300, 20);
            this.chkCurrentUser.Name = "chkCurrentUser";
            this.chkCurrentUser.Text = "Connect as the logged-on user";
            this.chkCurrentUser.CheckedChanged += new EventHandler(this.chkCurrentUser_CheckedChanged);
            this.lblUser.Location = new Point(12, 71);
            this.lblUser.Size = new Size(90, 20);
            this.lblUser.Text = "User name:";
            this.txtUser.Location = new Point(108, 68);
            this.txtUser.Size = new Size(300, 20);
            this.txtUser.Name = "txtUser";
            this.lblPassword.Location = new Point(12, 99);
            this.lblPassword.Size = new Size(90, 20);
            this.lblPassword.Text = "Password:";
            this.txtPassword.Location = new Point(108, 96);
            this.txtPassword.Size = new Size(300, 20);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.btnOk.DialogResult = DialogResult.OK;
            this.btnOk.Location = new Point(252, 132);
            this.btnOk.Size = new Size(75, 23);
            this.btnOk.Name = "btnOk";
            this.btnOk.Text = "OK";
            this.btnOk.Click += new EventHandler(this.btnOk_Click);
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(333, 132);
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Text = "Cancel";
            this.AcceptButton = this.btnOk;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(420, 167);
            this.Controls.Add(this.lblUrl);
            this.Controls.Add(this.txtUrl);
            this.Controls.Add(this.chkCurrentUser);
            this.Controls.Add(this.lblUser);
            this.Controls.Add(this.txtUser);
            this.Controls.Add(this.lblPassword);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Name = "ConnectFrm";
            this.Text = "Connect";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
