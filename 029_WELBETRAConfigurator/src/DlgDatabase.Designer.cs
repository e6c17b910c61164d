namespace WELBETRA.Configurator
{
    partial class DlgDatabase
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DlgDatabase));
            this.gbStore = new System.Windows.Forms.GroupBox();
            this.lblCreationDate = new System.Windows.Forms.Label();
            this.lblStoreCreationDate = new System.Windows.Forms.Label();
            this.lblMessageCount = new System.Windows.Forms.Label();
            this.lblStoreMessageCount = new System.Windows.Forms.Label();
            this.lblLastMessage = new System.Windows.Forms.Label();
            this.lblStoreLatestMessageDate = new System.Windows.Forms.Label();
            this.lblFirstMessage = new System.Windows.Forms.Label();
            this.lblStoreFirstMessageDate = new System.Windows.Forms.Label();
            this.lblSize = new System.Windows.Forms.Label();
            this.lblStoreSize = new System.Windows.Forms.Label();
            this.lblLocation = new System.Windows.Forms.Label();
            this.lblType = new System.Windows.Forms.Label();
            this.lblStoreLocation = new System.Windows.Forms.Label();
            this.lblStoreType = new System.Windows.Forms.Label();
            this.cmbStoreName = new System.Windows.Forms.ComboBox();
            this.lblStoreName = new System.Windows.Forms.Label();
            this.gbDate = new System.Windows.Forms.GroupBox();
            this.dtpTo = new System.Windows.Forms.DateTimePicker();
            this.dtpFrom = new System.Windows.Forms.DateTimePicker();
            this.lblTo = new System.Windows.Forms.Label();
            this.lblFrom = new System.Windows.Forms.Label();
            this.lblDate = new System.Windows.Forms.Label();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.bwDatabaseList = new System.ComponentModel.BackgroundWorker();
            this.localizationProvider = new LANDETRO.Common.Win.Localization.LocalizationProvider(this.components);
            this.gbStore.SuspendLayout();
            this.gbDate.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbStore
            // 
            this.gbStore.Controls.Add(this.lblCreationDate);
            this.gbStore.Controls.Add(this.lblStoreCreationDate);
            this.gbStore.Controls.Add(this.lblMessageCount);
            this.gbStore.Controls.Add(this.lblStoreMessageCount);
            this.gbStore.Controls.Add(this.lblLastMessage);
            this.gbStore.Controls.Add(this.lblStoreLatestMessageDate);
            this.gbStore.Controls.Add(this.lblFirstMessage);
            this.gbStore.Controls.Add(this.lblStoreFirstMessageDate);
            this.gbStore.Controls.Add(this.lblSize);
            this.gbStore.Controls.Add(this.lblStoreSize);
            this.gbStore.Controls.Add(this.lblLocation);
            this.gbStore.Controls.Add(this.lblType);
            this.gbStore.Controls.Add(this.lblStoreLocation);
            this.gbStore.Controls.Add(this.lblStoreType);
            this.gbStore.Controls.Add(this.cmbStoreName);
            this.gbStore.Controls.Add(this.lblStoreName);
            resources.ApplyResources(this.gbStore, "gbStore");
            this.gbStore.Name = "gbStore";
            this.gbStore.TabStop = false;
            // 
            // lblCreationDate
            // 
            resources.ApplyResources(this.lblCreationDate, "lblCreationDate");
            this.lblCreationDate.Name = "lblCreationDate";
            // 
            // lblStoreCreationDate
            // 
            resources.ApplyResources(this.lblStoreCreationDate, "lblStoreCreationDate");
            this.lblStoreCreationDate.Name = "lblStoreCreationDate";
            // 
            // lblMessageCount
            // 
            resources.ApplyResources(this.lblMessageCount, "lblMessageCount");
            this.lblMessageCount.Name = "lblMessageCount";
            // 
            // lblStoreMessageCount
            // 
            resources.ApplyResources(this.lblStoreMessageCount, "lblStoreMessageCount");
            this.lblStoreMessageCount.Name = "lblStoreMessageCount";
            // 
            // lblLastMessage
            // 
            resources.ApplyResources(this.lblLastMessage, "lblLastMessage");
            this.lblLastMessage.Name = "lblLastMessage";
            // 
            // lblStoreLatestMessageDate
            // 
            resources.ApplyResources(this.lblStoreLatestMessageDate, "lblStoreLatestMessageDate");
            this.lblStoreLatestMessageDate.Name = "lblStoreLatestMessageDate";
            // 
            // lblFirstMessage
            // 
            resources.ApplyResources(this.lblFirstMessage, "lblFirstMessage");
            this.lblFirstMessage.Name = "lblFirstMessage";
            // 
            // lblStoreFirstMessageDate
            // 
            resources.ApplyResources(this.lblStoreFirstMessageDate, "lblStoreFirstMessageDate");
            this.lblStoreFirstMessageDate.Name = "lblStoreFirstMessageDate";
            // 
            // lblSize
            // 
            resources.ApplyResources(this.lblSize, "lblSize");
            this.lblSize.Name = "lblSize";
            // 
            // lblStoreSize
            // 
            resources.ApplyResources(this.lblStoreSize, "lblStoreSize");
            this.lblStoreSize.Name = "lblStoreSize";
            // 
            // lblLocation
            // 
            resources.ApplyResources(this.lblLocation, "lblLocation");
            this.lblLocation.Name = "lblLocation";
            // 
            // lblType
            // 
            resources.ApplyResources(this.lblType, "lblType");
            this.lblType.Name = "lblType";
            // 
            // lblStoreLocation
            // 
            resources.ApplyResources(this.lblStoreLocation, "lblStoreLocation");
            this.lblStoreLocation.Name = "lblStoreLocation";
            // 
            // lblStoreType
            // 
            resources.ApplyResources(this.lblStoreType, "lblStoreType");
            this.lblStoreType.Name = "lblStoreType";
            // 
            // cmbStoreName
            // 
            this.cmbStoreName.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbStoreName.FormattingEnabled = true;
            resources.ApplyResources(this.cmbStoreName, "cmbStoreName");
            this.cmbStoreName.Name = "cmbStoreName";
            this.cmbStoreName.SelectedIndexChanged += new System.EventHandler(this.Event_cmbStoreName_SelectedIndexChanged);
            // 
            // lblStoreName
            // 
            resources.ApplyResources(this.lblStoreName, "lblStoreName");
            this.lblStoreName.Name = "lblStoreName";
            // 
            // gbDate
            // 
            this.gbDate.Controls.Add(this.dtpTo);
            this.gbDate.Controls.Add(this.dtpFrom);
            this.gbDate.Controls.Add(this.lblTo);
            this.gbDate.Controls.Add(this.lblFrom);
            this.gbDate.Controls.Add(this.lblDate);
            resources.ApplyResources(this.gbDate, "gbDate");
            this.gbDate.Name = "gbDate";
            this.gbDate.TabStop = false;
            // 
            // dtpTo
            // 
            resources.ApplyResources(this.dtpTo, "dtpTo");
            this.dtpTo.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpTo.Name = "dtpTo";
            // 
            // dtpFrom
            // 
            resources.ApplyResources(this.dtpFrom, "dtpFrom");
            this.dtpFrom.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpFrom.Name = "dtpFrom";
            // 
            // lblTo
            // 
            resources.ApplyResources(this.lblTo, "lblTo");
            this.lblTo.Name = "lblTo";
            // 
            // lblFrom
            // 
            resources.ApplyResources(this.lblFrom, "lblFrom");
            this.lblFrom.Name = "lblFrom";
            // 
            // lblDate
            // 
            resources.ApplyResources(this.lblDate, "lblDate");
            this.lblDate.Name = "lblDate";
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.Name = "btnOK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.Event_btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // bwDatabaseList
            // 
            this.bwDatabaseList.DoWork += new System.ComponentModel.DoWorkEventHandler(this.Event_bwDatabaseList_DoWork);
            this.bwDatabaseList.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.Event_bwDatabaseList_RunWorkerCompleted);
            // 
            // localizationProvider
            // 
            this.localizationProvider.ApplyRightToLeft = true;
            this.localizationProvider.ApplyRightToLeftLayout = true;
            this.localizationProvider.AddForm(this);
            // 
            // DlgDatabase
            // 
            this.AcceptButton = this.btnOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.gbDate);
            this.Controls.Add(this.gbStore);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DlgDatabase";
            this.ShowInTaskbar = false;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Event_DlgDatabase_FormClosing);
            this.gbStore.ResumeLayout(false);
            this.gbStore.PerformLayout();
            this.gbDate.ResumeLayout(false);
            this.gbDate.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.GroupBox gbStore;
        private System.Windows.Forms.Label lblStoreName;
        private System.Windows.Forms.GroupBox gbDate;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.ComboBox cmbStoreName;
        private System.Windows.Forms.Label lblType;
        private System.Windows.Forms.Label lblStoreLocation;
        private System.Windows.Forms.Label lblStoreType;
        private System.Windows.Forms.Label lblLocation;
        private System.Windows.Forms.Label lblDate;
        private System.Windows.Forms.DateTimePicker dtpTo;
        private System.Windows.Forms.DateTimePicker dtpFrom;
        private System.Windows.Forms.Label lblTo;
        private System.Windows.Forms.Label lblFrom;
        private System.ComponentModel.BackgroundWorker bwDatabaseList;
        private System.Windows.Forms.Label lblFirstMessage;
        private System.Windows.Forms.Label lblStoreFirstMessageDate;
        private System.Windows.Forms.Label lblSize;
        private System.Windows.Forms.Label lblStoreSize;
        private System.Windows.Forms.Label lblMessageCount;
        private System.Windows.Forms.Label lblStoreMessageCount;
        private System.Windows.Forms.Label lblLastMessage;
        private System.Windows.Forms.Label lblStoreLatestMessageDate;
        private System.Windows.Forms.Label lblCreationDate;
        private System.Windows.Forms.Label lblStoreCreationDate;
        private LANDETRO.Common.Win.Localization.LocalizationProvider localizationProvider;
    }
}
