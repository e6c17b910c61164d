using System;
using System.Windows.Forms;
using LANDETRO.Common.Win.Localization;
using ArchiveStoresUpgrader.Properties;

namespace ArchiveStoresUpgrader
{
    /// <summary>
    /// Asks for the domain account the upgrader works as when the user is not logged on to a
    /// domain. Credentials stays null unless OK was pressed with a non-blank user name.
    /// </summary>
    public class UserCredentialsForm : Form
    {
        /// <summary>
        /// Get the domain credentials entered by the user.
        /// </summary>
        internal Credentials Credentials
        {
            get { return credentials; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public UserCredentialsForm()
        {
            InitializeComponent();
            localizationProvider.ApplyCulture();
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(txtUser.Text.Trim()))
            {
                credentials = new Credentials(txtUser.Text.Trim(), txtPassword.Text);
            }
            else
            {
                LANDETRO.Common.Win.Localization.MessageBox.Show(this, Resources.MessageErrorUserEmpty, Constants.APP_NAME,
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Keeps the dialog open for correction.
                DialogResult = DialogResult.None;
            }
        }

        private void UserCredentialsForm_Shown(object sender, EventArgs e)
        {
            txtUser.Focus();
        }

        /// <summary>
        /// Clean up any resources being occupied.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.lblMessage = new System.Windows.Forms.Label();
            this.lblUser = new System.Windows.Forms.Label();
            this.txtUser = new System.Windows.Forms.TextBox();
            this.lblPassword = new System.Windows.Forms.Label();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.localizationProvider = new LANDETRO.Common.Win.Localization.LocalizationProvider(this.components);
            this.SuspendLayout();
            this.lblMessage.Location = new System.Drawing.Point(12, 9);
            this.lblMessage.Size = new System.Drawing.Size(300, 30);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Text = "Enter the domain account (DOMAIN\\user) to read the MailArchiver configuration with.";
            this.lblUser.Location = new System.Drawing.Point(12, 48);
            this.lblUser.Size = new System.Drawing.Size(80, 20);
            this.lblUser.Name = "lblUser";
            this.lblUser.Text = "&User name:";
            this.txtUser.Location = new System.Drawing.Point(98, 45);
            this.txtUser.Size = new System.Drawing.Size(214, 20);
            this.txtUser.Name = "txtUser";
            this.txtUser.TabIndex = 1;
            this.lblPassword.Location = new System.Drawing.Point(12, 76);
            this.lblPassword.Size = new System.Drawing.Size(80, 20);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Text = "&Password:";
            this.txtPassword.Location = new System.Drawing.Point(98, 73);
            this.txtPassword.Size = new System.Drawing.Size(214, 20);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.TabIndex = 2;
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Location = new System.Drawing.Point(156, 108);
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.Name = "btnOk";
            this.btnOk.Text = "OK";
            this.btnOk.TabIndex = 3;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(237, 108);
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Text = "Cancel";
            this.btnCancel.TabIndex = 4;
            this.localizationProvider.AddForm(this);
            this.AcceptButton = this.btnOk;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(324, 143);
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.lblUser);
            this.Controls.Add(this.txtUser);
            this.Controls.Add(this.lblPassword);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UserCredentialsForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Domain credentials";
            this.Shown += new System.EventHandler(this.UserCredentialsForm_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private Credentials credentials;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label lblMessage;
        private System.Windows.Forms.Label lblUser;
        private System.Windows.Forms.TextBox txtUser;
        private System.Windows.Forms.Label lblPassword;
        private System.Windows.Forms.TextBox txtPassword;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;
        private LocalizationProvider localizationProvider;
    }
}
