/*
 * Modal dialog that shows a database name and collects a user name and password for it. The
 * Credentials property stays null until OK is pressed with a non-blank user name, and Cancel
 * closes the form leaving it null. A closeMe flag, checked in FormClosing, keeps the form open
 * except when one of these two buttons asks it to close.
 */
using System;
using System.Windows.Forms;
using LANDETRO.Common.Win.Localization;
using ArchiveStoresUpgrader.Properties;

namespace ArchiveStoresUpgrader
{
    public class CredentialsForm : Form
    {
        /// <summary>
        /// Get the credentials specified by the user.
        /// </summary>
        internal Credentials Credentials
        {
            get { return credentials; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public CredentialsForm(string databaseName)
        {
            InitializeComponent();
            // Runs after InitializeComponent, which creates the controls and registers the form
            // with the provider.
            localizationProvider.ApplyCulture();
            lblDatabaseName.Text = databaseName;
        }
        /// <summary>
        /// The button cancel has been pressed.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            closeMe = true;
            Close();
        }

        /// <summary>
        /// The button OK has been pressed.
        /// </summary>
        private void btnOk_Click(object sender, EventArgs e)
        {
            // The user name is trimmed and must not be blank; the password is kept exactly as
            // typed.
            if (!string.IsNullOrEmpty(txtUser.Text.Trim()))
            {
                credentials = new Credentials(txtUser.Text.Trim(), txtPassword.Text);
                closeMe = true;
                Close();
            }
            else
            {
                LANDETRO.Common.Win.Localization.MessageBox.Show(this, Resources.MessageErrorUserEmpty, "Example MailArchiver Bulk Schema Upgrader",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                // OK has a DialogResult, so the click still starts a close; leaving closeMe false
                // makes FormClosing cancel it, and the form stays open behind the error message.
                closeMe = false;
            }
        }

        /// <summary>
        /// Set the focus to the first edit box of the form.
        /// </summary>
        private void CredentialsForm_Shown(object sender, EventArgs e)
        {
            txtUser.Focus();
        }

        /// <summary>
        /// Prevent the form from closing unless one of its buttons was pressed.
        /// </summary>
        private void CredentialsForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Refuses every close that a button handler did not allow by setting closeMe first.
            if (!closeMe)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Clean up any resources being occupied.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                btnCancel.Click -= btnCancel_Click;
                btnOk.Click -= btnOk_Click;
                Shown -= CredentialsForm_Shown;
                FormClosing -= CredentialsForm_FormClosing;

                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CredentialsForm));
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.lblUser = new System.Windows.Forms.Label();
            this.lblPassword = new System.Windows.Forms.Label();
            this.txtUser = new System.Windows.Forms.TextBox();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.localizationProvider = new LANDETRO.Common.Win.Localization.LocalizationProvider(this.components);
            this.lblDatabase = new System.Windows.Forms.Label();
            this.lblDatabaseName = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // btnOk
            // 
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            resources.ApplyResources(this.btnOk, "btnOk");
            this.btnOk.Name = "btnOk";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // lblUser
            // 
            resources.ApplyResources(this.lblUser, "lblUser");
            this.lblUser.Name = "lblUser";
            // 
            // lblPassword
            // 
            resources.ApplyResources(this.lblPassword, "lblPassword");
            this.lblPassword.Name = "lblPassword";
            // 
            // txtUser
            // 
            resources.ApplyResources(this.txtUser, "txtUser");
            this.txtUser.Name = "txtUser";
            // 
            // txtPassword
            // 
            resources.ApplyResources(this.txtPassword, "txtPassword");
            this.txtPassword.Name = "txtPassword";
            // 
            // localizationProvider
            // 
            this.localizationProvider.ApplyRightToLeft = true;
            this.localizationProvider.ApplyRightToLeftLayout = true;
            this.localizationProvider.AddForm(this);
            // 
            // lblDatabase
            // 
            resources.ApplyResources(this.lblDatabase, "lblDatabase");
            this.lblDatabase.Name = "lblDatabase";
            // 
            // lblDatabaseName
            // 
            resources.ApplyResources(this.lblDatabaseName, "lblDatabaseName");
            this.lblDatabaseName.Name = "lblDatabaseName";
            // 
            // CredentialsForm
            // 
            this.AcceptButton = this.btnOk;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ControlBox = false;
            this.Controls.Add(this.lblDatabaseName);
            this.Controls.Add(this.lblDatabase);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.txtUser);
            this.Controls.Add(this.lblPassword);
            this.Controls.Add(this.lblUser);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Name = "CredentialsForm";
            this.ShowInTaskbar = false;
            this.Shown += new System.EventHandler(this.CredentialsForm_Shown);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.CredentialsForm_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private Credentials credentials;
        /// <summary>
        /// Set by the button handlers just before Close; FormClosing refuses to close while it is
        /// false.
        /// </summary>
        private bool closeMe;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Label lblUser;
        private System.Windows.Forms.Label lblPassword;
        private System.Windows.Forms.TextBox txtUser;
        private System.Windows.Forms.TextBox txtPassword;
        private LocalizationProvider localizationProvider;
        private Label lblDatabase;
        private Label lblDatabaseName;
    }
}
