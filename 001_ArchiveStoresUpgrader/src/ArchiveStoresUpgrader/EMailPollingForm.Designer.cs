namespace ArchiveStoresUpgrader
{
    partial class EMailPollingForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EMailPollingForm));
            this.btnYes = new System.Windows.Forms.Button();
            this.btnNo = new System.Windows.Forms.Button();
            this.lblMessage = new System.Windows.Forms.Label();
            this.localizationProvider = new LANDETRO.Common.Win.Localization.LocalizationProvider(this.components);
            this.lstServers = new System.Windows.Forms.ListView();
            this.colMailBox = new System.Windows.Forms.ColumnHeader();
            this.colServer = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();
            // 
            // btnYes
            // 
            resources.ApplyResources(this.btnYes, "btnYes");
            this.btnYes.Name = "btnYes";
            this.btnYes.UseVisualStyleBackColor = true;
            this.btnYes.Click += new System.EventHandler(this.btnYes_Click);
            // 
            // btnNo
            // 
            resources.ApplyResources(this.btnNo, "btnNo");
            this.btnNo.Name = "btnNo";
            this.btnNo.UseVisualStyleBackColor = true;
            this.btnNo.Click += new System.EventHandler(this.btnNo_Click);
            // 
            // lblMessage
            // 
            resources.ApplyResources(this.lblMessage, "lblMessage");
            this.lblMessage.Name = "lblMessage";
            // 
            // localizationProvider
            // 
            this.localizationProvider.ApplyRightToLeft = true;
            this.localizationProvider.ApplyRightToLeftLayout = true;
            this.localizationProvider.AddForm(this);
            // 
            // lstServers
            // 
            this.lstServers.CheckBoxes = true;
            this.lstServers.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colMailBox,
            this.colServer});
            this.lstServers.FullRowSelect = true;
            this.lstServers.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            resources.ApplyResources(this.lstServers, "lstServers");
            this.lstServers.MultiSelect = false;
            this.lstServers.Name = "lstServers";
            this.lstServers.UseCompatibleStateImageBehavior = false;
            this.lstServers.View = System.Windows.Forms.View.Details;
            // 
            // colMailBox
            // 
            resources.ApplyResources(this.colMailBox, "colMailBox");
            // 
            // colServer
            // 
            resources.ApplyResources(this.colServer, "colServer");
            // 
            // EMailPollingForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ControlBox = false;
            this.Controls.Add(this.lstServers);
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.btnNo);
            this.Controls.Add(this.btnYes);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "EMailPollingForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.EMailPollingForm_Load);
            this.ResumeLayout(false);

        }
        #endregion

        private System.Windows.Forms.Button btnYes;
        private System.Windows.Forms.Button btnNo;
        private System.Windows.Forms.Label lblMessage;
        private LANDETRO.Common.Win.Localization.LocalizationProvider localizationProvider;
        private System.Windows.Forms.ListView lstServers;
        private System.Windows.Forms.ColumnHeader colMailBox;
        private System.Windows.Forms.ColumnHeader colServer;
    }
}
