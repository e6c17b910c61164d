namespace WELBETRA.Configurator
{
    partial class FrmMain
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmMain));
            this.lWelcome = new System.Windows.Forms.Label();
            this.lvDatabases = new System.Windows.Forms.ListView();
            this.chStoreName = new System.Windows.Forms.ColumnHeader();
            this.chStoreType = new System.Windows.Forms.ColumnHeader();
            this.chFrom = new System.Windows.Forms.ColumnHeader();
            this.chTo = new System.Windows.Forms.ColumnHeader();
            this.chActivity = new System.Windows.Forms.ColumnHeader();
            this.cmsStore = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miAddStore = new System.Windows.Forms.ToolStripMenuItem();
            this.miRemoveStore = new System.Windows.Forms.ToolStripMenuItem();
            this.miConfigureStore = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.miCancel = new System.Windows.Forms.ToolStripMenuItem();
            this.btnAddDatabase = new System.Windows.Forms.Button();
            this.btnRemoveDatabase = new System.Windows.Forms.Button();
            this.btnConfigureDatabase = new System.Windows.Forms.Button();
            this.btnApplySettings = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
            this.tmrUIRefresh = new System.Windows.Forms.Timer(this.components);
            this.btnChangeSettings = new System.Windows.Forms.Button();
            this.bwChangeSettings = new System.ComponentModel.BackgroundWorker();
            this.localizationProvider = new LANDETRO.Common.Win.Localization.LocalizationProvider(this.components);
            this.cmsStore.SuspendLayout();
            this.SuspendLayout();
            // 
            // lWelcome
            // 
            resources.ApplyResources(this.lWelcome, "lWelcome");
            this.lWelcome.Name = "lWelcome";
            // 
            // lvDatabases
            // 
            this.lvDatabases.AllowColumnReorder = true;
            resources.ApplyResources(this.lvDatabases, "lvDatabases");
            this.lvDatabases.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                this.chStoreName,
                this.chStoreType,
                this.chFrom,
                this.chTo,
                this.chActivity});
            this.lvDatabases.ContextMenuStrip = this.cmsStore;
            this.lvDatabases.FullRowSelect = true;
            this.lvDatabases.GridLines = true;
            this.lvDatabases.MultiSelect = false;
            this.lvDatabases.Name = "lvDatabases";
            this.lvDatabases.ShowItemToolTips = true;
            this.lvDatabases.UseCompatibleStateImageBehavior = false;
            this.lvDatabases.View = System.Windows.Forms.View.Details;
            this.lvDatabases.SelectedIndexChanged += new System.EventHandler(this.Event_lvDatabases_SelectedIndexChanged);
            this.lvDatabases.DoubleClick += new System.EventHandler(this.Event_lvDatabases_DoubleClick);
            this.lvDatabases.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.Event_lvDatabases_ColumnClick);
            this.lvDatabases.KeyUp += new System.Windows.Forms.KeyEventHandler(this.Event_lvDatabases_KeyUp);
            // 
            // chStoreName
            // 
            resources.ApplyResources(this.chStoreName, "chStoreName");
            // 
            // chStoreType
            // 
            resources.ApplyResources(this.chStoreType, "chStoreType");
            // 
            // chFrom
            // 
            resources.ApplyResources(this.chFrom, "chFrom");
            // 
            // chTo
            // 
            resources.ApplyResources(this.chTo, "chTo");
            // 
            // chActivity
            // 
            resources.ApplyResources(this.chActivity, "chActivity");
            // 
            // cmsStore
            // 
            this.cmsStore.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.miAddStore,
                this.miRemoveStore,
                this.miConfigureStore,
                this.toolStripMenuItem1,
                this.miCancel});
            this.cmsStore.Name = "cmsStore";
            resources.ApplyResources(this.cmsStore, "cmsStore");
            // 
            // miAddStore
            // 
            this.miAddStore.Name = "miAddStore";
            resources.ApplyResources(this.miAddStore, "miAddStore");
            this.miAddStore.Click += new System.EventHandler(this.Event_btnAddDatabase_Click);
            // 
            // miRemoveStore
            // 
            this.miRemoveStore.Name = "miRemoveStore";
            resources.ApplyResources(this.miRemoveStore, "miRemoveStore");
            this.miRemoveStore.Click += new System.EventHandler(this.Event_btnRemoveDatabase_Click);
            // 
            // miConfigureStore
            // 
            this.miConfigureStore.Name = "miConfigureStore";
            resources.ApplyResources(this.miConfigureStore, "miConfigureStore");
            this.miConfigureStore.Click += new System.EventHandler(this.Event_btnConfigureDatabase_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            resources.ApplyResources(this.toolStripMenuItem1, "toolStripMenuItem1");
            // 
            // miCancel
            // 
            this.miCancel.Name = "miCancel";
            resources.ApplyResources(this.miCancel, "miCancel");
            // 
            // btnAddDatabase
            // 
            resources.ApplyResources(this.btnAddDatabase, "btnAddDatabase");
            this.btnAddDatabase.Name = "btnAddDatabase";
            this.btnAddDatabase.UseVisualStyleBackColor = true;
            this.btnAddDatabase.Click += new System.EventHandler(this.Event_btnAddDatabase_Click);
            // 
            // btnRemoveDatabase
            // 
            resources.ApplyResources(this.btnRemoveDatabase, "btnRemoveDatabase");
            this.btnRemoveDatabase.Name = "btnRemoveDatabase";
            this.btnRemoveDatabase.UseVisualStyleBackColor = true;
            this.btnRemoveDatabase.Click += new System.EventHandler(this.Event_btnRemoveDatabase_Click);
            // 
            // btnConfigureDatabase
            // 
            resources.ApplyResources(this.btnConfigureDatabase, "btnConfigureDatabase");
            this.btnConfigureDatabase.Name = "btnConfigureDatabase";
            this.btnConfigureDatabase.UseVisualStyleBackColor = true;
            this.btnConfigureDatabase.Click += new System.EventHandler(this.Event_btnConfigureDatabase_Click);
            // 
            // btnApplySettings
            // 
            resources.ApplyResources(this.btnApplySettings, "btnApplySettings");
            this.btnApplySettings.Name = "btnApplySettings";
            this.btnApplySettings.UseVisualStyleBackColor = true;
            this.btnApplySettings.Click += new System.EventHandler(this.Event_btnApplySettings_Click);
            // 
            // btnClose
            // 
            resources.ApplyResources(this.btnClose, "btnClose");
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnClose.Name = "btnClose";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.Event_btnClose_Click);
            // 
            // tmrUIRefresh
            // 
            this.tmrUIRefresh.Interval = 10000;
            this.tmrUIRefresh.Tick += new System.EventHandler(this.Event_tmrUIRefresh_Tick);
            // 
            // btnChangeSettings
            // 
            resources.ApplyResources(this.btnChangeSettings, "btnChangeSettings");
            this.btnChangeSettings.Name = "btnChangeSettings";
            this.btnChangeSettings.UseVisualStyleBackColor = true;
            this.btnChangeSettings.Click += new System.EventHandler(this.Event_btnChangeSettings_Click);
            // 
            // bwChangeSettings
            // 
            this.bwChangeSettings.DoWork += new System.ComponentModel.DoWorkEventHandler(this.Event_bwChangeSettings_DoWork);
            this.bwChangeSettings.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.Event_bwChangeSettings_RunWorkerCompleted);
            // 
            // localizationProvider
            // 
            this.localizationProvider.ApplyRightToLeft = true;
            this.localizationProvider.ApplyRightToLeftLayout = true;
            this.localizationProvider.AddForm(this);
            // 
            // FrmMain
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.btnChangeSettings);
            this.Controls.Add(this.lvDatabases);
            this.Controls.Add(this.btnApplySettings);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnAddDatabase);
            this.Controls.Add(this.btnConfigureDatabase);
            this.Controls.Add(this.btnRemoveDatabase);
            this.Controls.Add(this.lWelcome);
            this.Name = "FrmMain";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Event_FrmMain_FormClosing);
            this.cmsStore.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Label lWelcome;
        private System.Windows.Forms.ListView lvDatabases;
        private System.Windows.Forms.Button btnAddDatabase;
        private System.Windows.Forms.Button btnRemoveDatabase;
        private System.Windows.Forms.Button btnConfigureDatabase;
        private System.Windows.Forms.ColumnHeader chStoreName;
        private System.Windows.Forms.ColumnHeader chStoreType;
        private System.Windows.Forms.ColumnHeader chFrom;
        private System.Windows.Forms.ColumnHeader chTo;
        private System.Windows.Forms.ColumnHeader chActivity;
        private System.Windows.Forms.Button btnApplySettings;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.Timer tmrUIRefresh;
        private System.Windows.Forms.ContextMenuStrip cmsStore;
        private System.Windows.Forms.ToolStripMenuItem miAddStore;
        private System.Windows.Forms.ToolStripMenuItem miRemoveStore;
        private System.Windows.Forms.ToolStripMenuItem miConfigureStore;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem miCancel;
        private System.Windows.Forms.Button btnChangeSettings;
        private System.ComponentModel.BackgroundWorker bwChangeSettings;
        private LANDETRO.Common.Win.Localization.LocalizationProvider localizationProvider;
    }
}
