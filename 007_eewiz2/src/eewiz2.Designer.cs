namespace eewiz2
{
    partial class EEWiz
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EEWiz));
            this.openFDialogPst = new System.Windows.Forms.OpenFileDialog();
            this.folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.wizard1 = new Gui.Wizard.Wizard();
            this.WPagePstExch = new Gui.Wizard.WizardPage();
            this.panelExch = new System.Windows.Forms.Panel();
            this.cBoxSSL = new System.Windows.Forms.CheckBox();
            this.tBoxURL = new System.Windows.Forms.TextBox();
            this.label18 = new System.Windows.Forms.Label();
            this.tBoxExch = new System.Windows.Forms.TextBox();
            this.cBoxCurrUser = new System.Windows.Forms.CheckBox();
            this.cBoxPublicFolder = new System.Windows.Forms.CheckBox();
            this.label20 = new System.Windows.Forms.Label();
            this.label19 = new System.Windows.Forms.Label();
            this.btnRemoveMailbox = new System.Windows.Forms.Button();
            this.btnAddMailbox = new System.Windows.Forms.Button();
            this.listViewExchangeServers = new System.Windows.Forms.ListView();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
            this.tBoxPassword = new System.Windows.Forms.TextBox();
            this.tBoxUsername = new System.Windows.Forms.TextBox();
            this.panelPST = new System.Windows.Forms.Panel();
            this.btnRemovePST = new System.Windows.Forms.Button();
            this.btnAddPST = new System.Windows.Forms.Button();
            this.listViewPSTList = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.rbProcessExch = new System.Windows.Forms.RadioButton();
            this.rbProcessPST = new System.Windows.Forms.RadioButton();
            this.headerSelectSource = new Gui.Wizard.Header();
            this.WPageWelcome = new Gui.Wizard.WizardPage();
            this.infoContainerWelcome = new Gui.Wizard.InfoContainer();
            this.label5 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.wizardPage5 = new Gui.Wizard.WizardPage();
            this.infoContainerFinish = new Gui.Wizard.InfoContainer();
            this.lb_Finish_Fail = new System.Windows.Forms.Label();
            this.lb_Finish_skip = new System.Windows.Forms.Label();
            this.lb_Finish_proc = new System.Windows.Forms.Label();
            this.label21 = new System.Windows.Forms.Label();
            this.lb_Finish_tot = new System.Windows.Forms.Label();
            this.wPageProgress = new Gui.Wizard.WizardPage();
            this.lbProcessStopMsg = new System.Windows.Forms.Label();
            this.lbProccessStopMsgT = new System.Windows.Forms.Label();
            this.progressBarFolder = new System.Windows.Forms.ProgressBar();
            this.progressBarOverall = new System.Windows.Forms.ProgressBar();
            this.lbProccEmail = new System.Windows.Forms.Label();
            this.lbProcFolder = new System.Windows.Forms.Label();
            this.label17 = new System.Windows.Forms.Label();
            this.label16 = new System.Windows.Forms.Label();
            this.headerProcessing = new Gui.Wizard.Header();
            this.wPagePreProcess = new Gui.Wizard.WizardPage();
            this.cBoxFolderStructure = new System.Windows.Forms.CheckBox();
            this.label15 = new System.Windows.Forms.Label();
            this.label14 = new System.Windows.Forms.Label();
            this.headerStartProcessing = new Gui.Wizard.Header();
            this.wPageDestinationFolder = new Gui.Wizard.WizardPage();
            this.btnSelectFolder = new System.Windows.Forms.Button();
            this.tBoxDestinationFolder = new System.Windows.Forms.TextBox();
            this.label13 = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.headerSelectDestination = new Gui.Wizard.Header();
            this.wPageOwner = new Gui.Wizard.WizardPage();
            this.btnOwner = new System.Windows.Forms.Button();
            this.tBoxOwner = new System.Windows.Forms.TextBox();
            this.label10 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.headerSelectOwner = new Gui.Wizard.Header();
            this.wizardPgDateTime = new Gui.Wizard.WizardPage();
            this.label8 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.dateTimePicker1 = new System.Windows.Forms.DateTimePicker();
            this.monthCalendar1 = new System.Windows.Forms.MonthCalendar();
            this.label6 = new System.Windows.Forms.Label();
            this.headerCutoffTime = new Gui.Wizard.Header();
            this.wizardPgFolders = new Gui.Wizard.WizardPage();
            this.headerSelectFolders = new Gui.Wizard.Header();
            this.treeView1 = new System.Windows.Forms.TreeView();
            this.label1 = new System.Windows.Forms.Label();
            this.localizationProvider1 = new LANDETRO.Common.Win.Localization.LocalizationProvider(this.components);
            this.wizard1.SuspendLayout();
            this.WPagePstExch.SuspendLayout();
            this.panelExch.SuspendLayout();
            this.panelPST.SuspendLayout();
            this.WPageWelcome.SuspendLayout();
            this.infoContainerWelcome.SuspendLayout();
            this.wizardPage5.SuspendLayout();
            this.infoContainerFinish.SuspendLayout();
            this.wPageProgress.SuspendLayout();
            this.wPagePreProcess.SuspendLayout();
            this.wPageDestinationFolder.SuspendLayout();
            this.wPageOwner.SuspendLayout();
            this.wizardPgDateTime.SuspendLayout();
            this.wizardPgFolders.SuspendLayout();
            this.SuspendLayout();
            // 
            // openFDialogPst
            // 
            resources.ApplyResources(this.openFDialogPst, "openFDialogPst");
            // 
            // wizard1
            // 
            resources.ApplyResources(this.wizard1, "wizard1");
            this.wizard1.Controls.Add(this.WPagePstExch);
            this.wizard1.Controls.Add(this.WPageWelcome);
            this.wizard1.Controls.Add(this.wizardPage5);
            this.wizard1.Controls.Add(this.wPageProgress);
            this.wizard1.Controls.Add(this.wPagePreProcess);
            this.wizard1.Controls.Add(this.wPageDestinationFolder);
            this.wizard1.Controls.Add(this.wPageOwner);
            this.wizard1.Controls.Add(this.wizardPgDateTime);
            this.wizard1.Controls.Add(this.wizardPgFolders);
            this.wizard1.Name = "wizard1";
            this.wizard1.Pages.AddRange(new Gui.Wizard.WizardPage[] {
            this.WPageWelcome,
            this.WPagePstExch,
            this.wizardPgFolders,
            this.wizardPgDateTime,
            this.wPageOwner,
            this.wPageDestinationFolder,
            this.wPagePreProcess,
            this.wPageProgress,
            this.wizardPage5});
            this.wizard1.Load += new System.EventHandler(this.wizard1_Load);
            // 
            // WPagePstExch
            // 
            this.WPagePstExch.Controls.Add(this.panelExch);
            this.WPagePstExch.Controls.Add(this.rbProcessExch);
            this.WPagePstExch.Controls.Add(this.rbProcessPST);
            this.WPagePstExch.Controls.Add(this.headerSelectSource);
            this.WPagePstExch.Controls.Add(this.panelPST);
            resources.ApplyResources(this.WPagePstExch, "WPagePstExch");
            this.WPagePstExch.IsFinishPage = false;
            this.WPagePstExch.Name = "WPagePstExch";
            this.WPagePstExch.CloseFromNext += new Gui.Wizard.PageEventHandler(this.WPagePstExch_CloseFromNext);
            this.WPagePstExch.ShowFromBack += new System.EventHandler(this.WPagePstExch_Show);
            this.WPagePstExch.ShowFromNext += new System.EventHandler(this.WPagePstExch_Show);
            // 
            // panelExch
            // 
            this.panelExch.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelExch.Controls.Add(this.cBoxSSL);
            this.panelExch.Controls.Add(this.tBoxURL);
            this.panelExch.Controls.Add(this.label18);
            this.panelExch.Controls.Add(this.tBoxExch);
            this.panelExch.Controls.Add(this.cBoxCurrUser);
            this.panelExch.Controls.Add(this.cBoxPublicFolder);
            this.panelExch.Controls.Add(this.label20);
            this.panelExch.Controls.Add(this.label19);
            this.panelExch.Controls.Add(this.btnRemoveMailbox);
            this.panelExch.Controls.Add(this.btnAddMailbox);
            this.panelExch.Controls.Add(this.listViewExchangeServers);
            this.panelExch.Controls.Add(this.tBoxPassword);
            this.panelExch.Controls.Add(this.tBoxUsername);
            resources.ApplyResources(this.panelExch, "panelExch");
            this.panelExch.Name = "panelExch";
            // 
            // cBoxSSL
            // 
            resources.ApplyResources(this.cBoxSSL, "cBoxSSL");
            this.cBoxSSL.Name = "cBoxSSL";
            this.cBoxSSL.UseVisualStyleBackColor = true;
            this.cBoxSSL.CheckedChanged += new System.EventHandler(this.cBoxSSL_CheckedChanged);
            // 
            // tBoxURL
            // 
            resources.ApplyResources(this.tBoxURL, "tBoxURL");
            this.tBoxURL.Name = "tBoxURL";
            this.tBoxURL.TabStop = false;
            // 
            // label18
            // 
            resources.ApplyResources(this.label18, "label18");
            this.label18.Name = "label18";
            // 
            // tBoxExch
            // 
            resources.ApplyResources(this.tBoxExch, "tBoxExch");
            this.tBoxExch.Name = "tBoxExch";
            this.tBoxExch.TextChanged += new System.EventHandler(this.tBoxExch_TextChanged);
            // 
            // cBoxCurrUser
            // 
            resources.ApplyResources(this.cBoxCurrUser, "cBoxCurrUser");
            this.cBoxCurrUser.Name = "cBoxCurrUser";
            this.cBoxCurrUser.UseVisualStyleBackColor = true;
            this.cBoxCurrUser.CheckedChanged += new System.EventHandler(this.cBoxCurrUser_CheckedChanged);
            // 
            // cBoxPublicFolder
            // 
            resources.ApplyResources(this.cBoxPublicFolder, "cBoxPublicFolder");
            this.cBoxPublicFolder.Name = "cBoxPublicFolder";
            this.cBoxPublicFolder.UseVisualStyleBackColor = true;
            this.cBoxPublicFolder.CheckedChanged += new System.EventHandler(this.cBoxPublicFolder_CheckedChanged);
            // 
            // label20
            // 
            resources.ApplyResources(this.label20, "label20");
            this.label20.Name = "label20";
            // 
            // label19
            // 
            resources.ApplyResources(this.label19, "label19");
            this.label19.Name = "label19";
            // 
            // btnRemoveMailbox
            // 
            resources.ApplyResources(this.btnRemoveMailbox, "btnRemoveMailbox");
            this.btnRemoveMailbox.Name = "btnRemoveMailbox";
            this.btnRemoveMailbox.UseVisualStyleBackColor = true;
            this.btnRemoveMailbox.Click += new System.EventHandler(this.btnRemoveMailbox_Click);
            // 
            // btnAddMailbox
            // 
            resources.ApplyResources(this.btnAddMailbox, "btnAddMailbox");
            this.btnAddMailbox.Name = "btnAddMailbox";
            this.btnAddMailbox.UseVisualStyleBackColor = true;
            this.btnAddMailbox.Click += new System.EventHandler(this.btnAddMailbox_Click);
            // 
            // listViewExchangeServers
            // 
            this.listViewExchangeServers.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader2,
            this.columnHeader3,
            this.columnHeader4,
            this.columnHeader5});
            this.listViewExchangeServers.FullRowSelect = true;
            resources.ApplyResources(this.listViewExchangeServers, "listViewExchangeServers");
            this.listViewExchangeServers.Name = "listViewExchangeServers";
            this.listViewExchangeServers.UseCompatibleStateImageBehavior = false;
            this.listViewExchangeServers.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader2
            // 
            resources.ApplyResources(this.columnHeader2, "columnHeader2");
            // 
            // columnHeader3
            // 
            resources.ApplyResources(this.columnHeader3, "columnHeader3");
            // 
            // columnHeader4
            // 
            resources.ApplyResources(this.columnHeader4, "columnHeader4");
            // 
            // columnHeader5
            // 
            resources.ApplyResources(this.columnHeader5, "columnHeader5");
            // 
            // tBoxPassword
            // 
            resources.ApplyResources(this.tBoxPassword, "tBoxPassword");
            this.tBoxPassword.Name = "tBoxPassword";
            this.tBoxPassword.TextChanged += new System.EventHandler(this.tBoxUsernamePassword_TextChanged);
            // 
            // tBoxUsername
            // 
            resources.ApplyResources(this.tBoxUsername, "tBoxUsername");
            this.tBoxUsername.Name = "tBoxUsername";
            this.tBoxUsername.TextChanged += new System.EventHandler(this.tBoxUsernamePassword_TextChanged);
            // 
            // panelPST
            // 
            this.panelPST.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelPST.Controls.Add(this.btnRemovePST);
            this.panelPST.Controls.Add(this.btnAddPST);
            this.panelPST.Controls.Add(this.listViewPSTList);
            resources.ApplyResources(this.panelPST, "panelPST");
            this.panelPST.Name = "panelPST";
            // 
            // btnRemovePST
            // 
            resources.ApplyResources(this.btnRemovePST, "btnRemovePST");
            this.btnRemovePST.Name = "btnRemovePST";
            this.btnRemovePST.UseVisualStyleBackColor = true;
            this.btnRemovePST.Click += new System.EventHandler(this.btnRemovePST_Click);
            // 
            // btnAddPST
            // 
            resources.ApplyResources(this.btnAddPST, "btnAddPST");
            this.btnAddPST.Name = "btnAddPST";
            this.btnAddPST.UseVisualStyleBackColor = true;
            this.btnAddPST.Click += new System.EventHandler(this.btnAddPST_Click);
            // 
            // listViewPSTList
            // 
            this.listViewPSTList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            this.listViewPSTList.FullRowSelect = true;
            this.listViewPSTList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            resources.ApplyResources(this.listViewPSTList, "listViewPSTList");
            this.listViewPSTList.MultiSelect = false;
            this.listViewPSTList.Name = "listViewPSTList";
            this.listViewPSTList.UseCompatibleStateImageBehavior = false;
            this.listViewPSTList.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            resources.ApplyResources(this.columnHeader1, "columnHeader1");
            // 
            // rbProcessExch
            // 
            resources.ApplyResources(this.rbProcessExch, "rbProcessExch");
            this.rbProcessExch.Name = "rbProcessExch";
            this.rbProcessExch.UseVisualStyleBackColor = true;
            this.rbProcessExch.CheckedChanged += new System.EventHandler(this.rbProcessX_CheckedChanged);
            // 
            // rbProcessPST
            // 
            resources.ApplyResources(this.rbProcessPST, "rbProcessPST");
            this.rbProcessPST.Checked = true;
            this.rbProcessPST.Name = "rbProcessPST";
            this.rbProcessPST.TabStop = true;
            this.rbProcessPST.UseVisualStyleBackColor = true;
            this.rbProcessPST.CheckedChanged += new System.EventHandler(this.rbProcessX_CheckedChanged);
            // 
            // headerSelectSource
            // 
            this.headerSelectSource.BackColor = System.Drawing.SystemColors.Control;
            this.headerSelectSource.CausesValidation = false;
            resources.ApplyResources(this.headerSelectSource, "headerSelectSource");
            this.headerSelectSource.Image = global::eewiz2.Properties.Resources.header;
            this.headerSelectSource.Name = "headerSelectSource";
            // 
            // WPageWelcome
            // 
            this.WPageWelcome.Controls.Add(this.infoContainerWelcome);
            resources.ApplyResources(this.WPageWelcome, "WPageWelcome");
            this.WPageWelcome.IsFinishPage = false;
            this.WPageWelcome.Name = "WPageWelcome";
            // 
            // infoContainerWelcome
            // 
            this.infoContainerWelcome.BackColor = System.Drawing.Color.White;
            this.infoContainerWelcome.Controls.Add(this.label5);
            this.infoContainerWelcome.Controls.Add(this.label2);
            resources.ApplyResources(this.infoContainerWelcome, "infoContainerWelcome");
            this.infoContainerWelcome.Image = global::eewiz2.Properties.Resources.watermrk;
            this.infoContainerWelcome.Name = "infoContainerWelcome";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // wizardPage5
            // 
            this.wizardPage5.Controls.Add(this.infoContainerFinish);
            resources.ApplyResources(this.wizardPage5, "wizardPage5");
            this.wizardPage5.IsFinishPage = false;
            this.wizardPage5.Name = "wizardPage5";
            this.wizardPage5.ShowFromNext += new System.EventHandler(this.wizardPage5_ShowFromNext);
            // 
            // infoContainerFinish
            // 
            this.infoContainerFinish.BackColor = System.Drawing.Color.White;
            this.infoContainerFinish.Controls.Add(this.lb_Finish_Fail);
            this.infoContainerFinish.Controls.Add(this.lb_Finish_skip);
            this.infoContainerFinish.Controls.Add(this.lb_Finish_proc);
            this.infoContainerFinish.Controls.Add(this.label21);
            this.infoContainerFinish.Controls.Add(this.lb_Finish_tot);
            resources.ApplyResources(this.infoContainerFinish, "infoContainerFinish");
            this.infoContainerFinish.Image = global::eewiz2.Properties.Resources.watermrk;
            this.infoContainerFinish.Name = "infoContainerFinish";
            // 
            // lb_Finish_Fail
            // 
            resources.ApplyResources(this.lb_Finish_Fail, "lb_Finish_Fail");
            this.lb_Finish_Fail.Name = "lb_Finish_Fail";
            // 
            // lb_Finish_skip
            // 
            resources.ApplyResources(this.lb_Finish_skip, "lb_Finish_skip");
            this.lb_Finish_skip.Name = "lb_Finish_skip";
            // 
            // lb_Finish_proc
            // 
            resources.ApplyResources(this.lb_Finish_proc, "lb_Finish_proc");
            this.lb_Finish_proc.Name = "lb_Finish_proc";
            // 
            // label21
            // 
            resources.ApplyResources(this.label21, "label21");
            this.label21.Name = "label21";
            // 
            // lb_Finish_tot
            // 
            resources.ApplyResources(this.lb_Finish_tot, "lb_Finish_tot");
            this.lb_Finish_tot.Name = "lb_Finish_tot";
            // 
            // wPageProgress
            // 
            this.wPageProgress.Controls.Add(this.lbProcessStopMsg);
            this.wPageProgress.Controls.Add(this.lbProccessStopMsgT);
            this.wPageProgress.Controls.Add(this.progressBarFolder);
            this.wPageProgress.Controls.Add(this.progressBarOverall);
            this.wPageProgress.Controls.Add(this.lbProccEmail);
            this.wPageProgress.Controls.Add(this.lbProcFolder);
            this.wPageProgress.Controls.Add(this.label17);
            this.wPageProgress.Controls.Add(this.label16);
            this.wPageProgress.Controls.Add(this.headerProcessing);
            resources.ApplyResources(this.wPageProgress, "wPageProgress");
            this.wPageProgress.IsFinishPage = false;
            this.wPageProgress.Name = "wPageProgress";
            this.wPageProgress.ShowFromNext += new System.EventHandler(this.wizardPage4_ShowFromNext);
            // 
            // lbProcessStopMsg
            // 
            resources.ApplyResources(this.lbProcessStopMsg, "lbProcessStopMsg");
            this.lbProcessStopMsg.Name = "lbProcessStopMsg";
            // 
            // lbProccessStopMsgT
            // 
            resources.ApplyResources(this.lbProccessStopMsgT, "lbProccessStopMsgT");
            this.lbProccessStopMsgT.Name = "lbProccessStopMsgT";
            // 
            // progressBarFolder
            // 
            resources.ApplyResources(this.progressBarFolder, "progressBarFolder");
            this.progressBarFolder.Name = "progressBarFolder";
            // 
            // progressBarOverall
            // 
            resources.ApplyResources(this.progressBarOverall, "progressBarOverall");
            this.progressBarOverall.Name = "progressBarOverall";
            // 
            // lbProccEmail
            // 
            resources.ApplyResources(this.lbProccEmail, "lbProccEmail");
            this.lbProccEmail.Name = "lbProccEmail";
            // 
            // lbProcFolder
            // 
            resources.ApplyResources(this.lbProcFolder, "lbProcFolder");
            this.lbProcFolder.Name = "lbProcFolder";
            // 
            // label17
            // 
            resources.ApplyResources(this.label17, "label17");
            this.label17.Name = "label17";
            // 
            // label16
            // 
            resources.ApplyResources(this.label16, "label16");
            this.label16.Name = "label16";
            // 
            // headerProcessing
            // 
            this.headerProcessing.BackColor = System.Drawing.SystemColors.Control;
            this.headerProcessing.CausesValidation = false;
            resources.ApplyResources(this.headerProcessing, "headerProcessing");
            this.headerProcessing.Image = global::eewiz2.Properties.Resources.header;
            this.headerProcessing.Name = "headerProcessing";
            // 
            // wPagePreProcess
            // 
            this.wPagePreProcess.Controls.Add(this.cBoxFolderStructure);
            this.wPagePreProcess.Controls.Add(this.label15);
            this.wPagePreProcess.Controls.Add(this.label14);
            this.wPagePreProcess.Controls.Add(this.headerStartProcessing);
            resources.ApplyResources(this.wPagePreProcess, "wPagePreProcess");
            this.wPagePreProcess.IsFinishPage = false;
            this.wPagePreProcess.Name = "wPagePreProcess";
            // 
            // cBoxFolderStructure
            // 
            resources.ApplyResources(this.cBoxFolderStructure, "cBoxFolderStructure");
            this.cBoxFolderStructure.Checked = true;
            this.cBoxFolderStructure.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cBoxFolderStructure.Name = "cBoxFolderStructure";
            this.cBoxFolderStructure.UseVisualStyleBackColor = true;
            // 
            // label15
            // 
            resources.ApplyResources(this.label15, "label15");
            this.label15.Name = "label15";
            // 
            // label14
            // 
            resources.ApplyResources(this.label14, "label14");
            this.label14.Name = "label14";
            // 
            // headerStartProcessing
            // 
            this.headerStartProcessing.BackColor = System.Drawing.SystemColors.Control;
            this.headerStartProcessing.CausesValidation = false;
            resources.ApplyResources(this.headerStartProcessing, "headerStartProcessing");
            this.headerStartProcessing.Image = global::eewiz2.Properties.Resources.header;
            this.headerStartProcessing.Name = "headerStartProcessing";
            // 
            // wPageDestinationFolder
            // 
            this.wPageDestinationFolder.Controls.Add(this.btnSelectFolder);
            this.wPageDestinationFolder.Controls.Add(this.tBoxDestinationFolder);
            this.wPageDestinationFolder.Controls.Add(this.label13);
            this.wPageDestinationFolder.Controls.Add(this.label12);
            this.wPageDestinationFolder.Controls.Add(this.label11);
            this.wPageDestinationFolder.Controls.Add(this.headerSelectDestination);
            resources.ApplyResources(this.wPageDestinationFolder, "wPageDestinationFolder");
            this.wPageDestinationFolder.IsFinishPage = false;
            this.wPageDestinationFolder.Name = "wPageDestinationFolder";
            this.wPageDestinationFolder.CloseFromNext += new Gui.Wizard.PageEventHandler(this.wPageDestinationFolder_CloseFromNext);
            this.wPageDestinationFolder.CloseFromBack += new Gui.Wizard.PageEventHandler(this.wPageDestinationFolder_CloseFromBack);
            // 
            // btnSelectFolder
            // 
            resources.ApplyResources(this.btnSelectFolder, "btnSelectFolder");
            this.btnSelectFolder.Name = "btnSelectFolder";
            this.btnSelectFolder.UseVisualStyleBackColor = true;
            this.btnSelectFolder.Click += new System.EventHandler(this.btnSelectFolder_Click);
            // 
            // tBoxDestinationFolder
            // 
            this.tBoxDestinationFolder.BackColor = System.Drawing.SystemColors.Window;
            resources.ApplyResources(this.tBoxDestinationFolder, "tBoxDestinationFolder");
            this.tBoxDestinationFolder.Name = "tBoxDestinationFolder";
            // 
            // label13
            // 
            resources.ApplyResources(this.label13, "label13");
            this.label13.Name = "label13";
            // 
            // label12
            // 
            resources.ApplyResources(this.label12, "label12");
            this.label12.Name = "label12";
            // 
            // label11
            // 
            resources.ApplyResources(this.label11, "label11");
            this.label11.Name = "label11";
            // 
            // headerSelectDestination
            // 
            this.headerSelectDestination.BackColor = System.Drawing.SystemColors.Control;
            this.headerSelectDestination.CausesValidation = false;
            resources.ApplyResources(this.headerSelectDestination, "headerSelectDestination");
            this.headerSelectDestination.Image = global::eewiz2.Properties.Resources.header;
            this.headerSelectDestination.Name = "headerSelectDestination";
            // 
            // wPageOwner
            // 
            this.wPageOwner.Controls.Add(this.btnOwner);
            this.wPageOwner.Controls.Add(this.tBoxOwner);
            this.wPageOwner.Controls.Add(this.label10);
            this.wPageOwner.Controls.Add(this.label9);
            this.wPageOwner.Controls.Add(this.headerSelectOwner);
            resources.ApplyResources(this.wPageOwner, "wPageOwner");
            this.wPageOwner.IsFinishPage = false;
            this.wPageOwner.Name = "wPageOwner";
            this.wPageOwner.CloseFromNext += new Gui.Wizard.PageEventHandler(this.wPageOwner_CloseFromNext);
            this.wPageOwner.ShowFromBack += new System.EventHandler(this.wPageOwner_Show);
            this.wPageOwner.ShowFromNext += new System.EventHandler(this.wPageOwner_Show);
            // 
            // btnOwner
            // 
            resources.ApplyResources(this.btnOwner, "btnOwner");
            this.btnOwner.Name = "btnOwner";
            this.btnOwner.UseVisualStyleBackColor = true;
            this.btnOwner.Click += new System.EventHandler(this.btnOwner_Click);
            // 
            // tBoxOwner
            // 
            this.tBoxOwner.BackColor = System.Drawing.SystemColors.Window;
            resources.ApplyResources(this.tBoxOwner, "tBoxOwner");
            this.tBoxOwner.Name = "tBoxOwner";
            this.tBoxOwner.TextChanged += new System.EventHandler(this.tBoxOwner_TextChanged);
            // 
            // label10
            // 
            resources.ApplyResources(this.label10, "label10");
            this.label10.Name = "label10";
            // 
            // label9
            // 
            resources.ApplyResources(this.label9, "label9");
            this.label9.Name = "label9";
            // 
            // headerSelectOwner
            // 
            this.headerSelectOwner.BackColor = System.Drawing.SystemColors.Control;
            this.headerSelectOwner.CausesValidation = false;
            resources.ApplyResources(this.headerSelectOwner, "headerSelectOwner");
            this.headerSelectOwner.Image = global::eewiz2.Properties.Resources.header;
            this.headerSelectOwner.Name = "headerSelectOwner";
            // 
            // wizardPgDateTime
            // 
            this.wizardPgDateTime.Controls.Add(this.label8);
            this.wizardPgDateTime.Controls.Add(this.label7);
            this.wizardPgDateTime.Controls.Add(this.dateTimePicker1);
            this.wizardPgDateTime.Controls.Add(this.monthCalendar1);
            this.wizardPgDateTime.Controls.Add(this.label6);
            this.wizardPgDateTime.Controls.Add(this.headerCutoffTime);
            resources.ApplyResources(this.wizardPgDateTime, "wizardPgDateTime");
            this.wizardPgDateTime.IsFinishPage = false;
            this.wizardPgDateTime.Name = "wizardPgDateTime";
            this.wizardPgDateTime.CloseFromNext += new Gui.Wizard.PageEventHandler(this.wizardPgDateTime_CloseFromNext);
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.label8.Name = "label8";
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // dateTimePicker1
            // 
            this.dateTimePicker1.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            resources.ApplyResources(this.dateTimePicker1, "dateTimePicker1");
            this.dateTimePicker1.Name = "dateTimePicker1";
            this.dateTimePicker1.ShowUpDown = true;
            // 
            // monthCalendar1
            // 
            resources.ApplyResources(this.monthCalendar1, "monthCalendar1");
            this.monthCalendar1.MaxDate = new System.DateTime(2100, 12, 31, 0, 0, 0, 0);
            this.monthCalendar1.MaxSelectionCount = 1;
            this.monthCalendar1.MinDate = new System.DateTime(1950, 1, 1, 0, 0, 0, 0);
            this.monthCalendar1.Name = "monthCalendar1";
            this.monthCalendar1.ShowToday = false;
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // headerCutoffTime
            // 
            this.headerCutoffTime.BackColor = System.Drawing.SystemColors.Control;
            this.headerCutoffTime.CausesValidation = false;
            resources.ApplyResources(this.headerCutoffTime, "headerCutoffTime");
            this.headerCutoffTime.Image = global::eewiz2.Properties.Resources.header;
            this.headerCutoffTime.Name = "headerCutoffTime";
            // 
            // wizardPgFolders
            // 
            this.wizardPgFolders.Controls.Add(this.headerSelectFolders);
            this.wizardPgFolders.Controls.Add(this.treeView1);
            this.wizardPgFolders.Controls.Add(this.label1);
            resources.ApplyResources(this.wizardPgFolders, "wizardPgFolders");
            this.wizardPgFolders.IsFinishPage = false;
            this.wizardPgFolders.Name = "wizardPgFolders";
            this.wizardPgFolders.CloseFromNext += new Gui.Wizard.PageEventHandler(this.wizardPgFolders_CloseFromNext);
            this.wizardPgFolders.ShowFromNext += new System.EventHandler(this.wizardPage1_ShowFromNext);
            // 
            // headerSelectFolders
            // 
            this.headerSelectFolders.BackColor = System.Drawing.SystemColors.Control;
            this.headerSelectFolders.CausesValidation = false;
            resources.ApplyResources(this.headerSelectFolders, "headerSelectFolders");
            this.headerSelectFolders.Image = global::eewiz2.Properties.Resources.header;
            this.headerSelectFolders.Name = "headerSelectFolders";
            // 
            // treeView1
            // 
            this.treeView1.CheckBoxes = true;
            resources.ApplyResources(this.treeView1, "treeView1");
            this.treeView1.Name = "treeView1";
            this.treeView1.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.treeView1_AfterCheck);
            this.treeView1.BeforeCheck += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeView1_BeforeCheck);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // localizationProvider1
            // 
            this.localizationProvider1.AddForm(this);
            // 
            // EEWiz
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.wizard1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EEWiz";
            this.Shown += new System.EventHandler(this.EEWiz_Shown);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.EEWiz_FormClosed);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.EEWiz_FormClosing);
            this.wizard1.ResumeLayout(false);
            this.WPagePstExch.ResumeLayout(false);
            this.WPagePstExch.PerformLayout();
            this.panelExch.ResumeLayout(false);
            this.panelExch.PerformLayout();
            this.panelPST.ResumeLayout(false);
            this.WPageWelcome.ResumeLayout(false);
            this.infoContainerWelcome.ResumeLayout(false);
            this.infoContainerWelcome.PerformLayout();
            this.wizardPage5.ResumeLayout(false);
            this.infoContainerFinish.ResumeLayout(false);
            this.infoContainerFinish.PerformLayout();
            this.wPageProgress.ResumeLayout(false);
            this.wPageProgress.PerformLayout();
            this.wPagePreProcess.ResumeLayout(false);
            this.wPagePreProcess.PerformLayout();
            this.wPageDestinationFolder.ResumeLayout(false);
            this.wPageDestinationFolder.PerformLayout();
            this.wPageOwner.ResumeLayout(false);
            this.wPageOwner.PerformLayout();
            this.wizardPgDateTime.ResumeLayout(false);
            this.wizardPgDateTime.PerformLayout();
            this.wizardPgFolders.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private Gui.Wizard.Wizard wizard1;
        private Gui.Wizard.WizardPage WPageWelcome;
        private Gui.Wizard.WizardPage WPagePstExch;
        private System.Windows.Forms.RadioButton rbProcessExch;
        private System.Windows.Forms.RadioButton rbProcessPST;
        private Gui.Wizard.Header headerSelectSource;
        private Gui.Wizard.InfoContainer infoContainerWelcome;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Panel panelPST;
        private System.Windows.Forms.ListView listViewPSTList;
        private System.Windows.Forms.Button btnRemovePST;
        private System.Windows.Forms.Button btnAddPST;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.OpenFileDialog openFDialogPst;
        private Gui.Wizard.WizardPage wizardPgFolders;
        private System.Windows.Forms.TreeView treeView1;
        private System.Windows.Forms.Label label1;
        private Gui.Wizard.Header headerSelectFolders;
        private Gui.Wizard.WizardPage wizardPgDateTime;
        private System.Windows.Forms.Label label6;
        private Gui.Wizard.Header headerCutoffTime;
        private System.Windows.Forms.DateTimePicker dateTimePicker1;
        private System.Windows.Forms.MonthCalendar monthCalendar1;
        private Gui.Wizard.WizardPage wPageOwner;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Button btnOwner;
        private System.Windows.Forms.TextBox tBoxOwner;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Label label9;
        private Gui.Wizard.Header headerSelectOwner;
        private Gui.Wizard.WizardPage wPageDestinationFolder;
        private System.Windows.Forms.Label label11;
        private Gui.Wizard.Header headerSelectDestination;
        private System.Windows.Forms.Button btnSelectFolder;
        private System.Windows.Forms.TextBox tBoxDestinationFolder;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog;
        private Gui.Wizard.WizardPage wPagePreProcess;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.Label label14;
        private Gui.Wizard.Header headerStartProcessing;
        private Gui.Wizard.WizardPage wPageProgress;
        private Gui.Wizard.Header headerProcessing;
        private Gui.Wizard.WizardPage wizardPage5;
        private System.Windows.Forms.ProgressBar progressBarFolder;
        private System.Windows.Forms.ProgressBar progressBarOverall;
        private System.Windows.Forms.Label lbProccEmail;
        private System.Windows.Forms.Label lbProcFolder;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.Label label16;
        private Gui.Wizard.InfoContainer infoContainerFinish;
        private System.Windows.Forms.Label lb_Finish_Fail;
        private System.Windows.Forms.Label lb_Finish_skip;
        private System.Windows.Forms.Label lb_Finish_proc;
        private System.Windows.Forms.Label label21;
        private System.Windows.Forms.Label lb_Finish_tot;
        private System.Windows.Forms.Panel panelExch;
        private System.Windows.Forms.CheckBox cBoxCurrUser;
        private System.Windows.Forms.CheckBox cBoxPublicFolder;
        private System.Windows.Forms.Label label20;
        private System.Windows.Forms.Label label19;
        private System.Windows.Forms.Button btnRemoveMailbox;
        private System.Windows.Forms.Button btnAddMailbox;
        private System.Windows.Forms.ListView listViewExchangeServers;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.ColumnHeader columnHeader3;
        private System.Windows.Forms.ColumnHeader columnHeader4;
        private System.Windows.Forms.ColumnHeader columnHeader5;
        private System.Windows.Forms.TextBox tBoxPassword;
        private System.Windows.Forms.TextBox tBoxUsername;
        private System.Windows.Forms.Label label18;
        private System.Windows.Forms.TextBox tBoxExch;
        private System.Windows.Forms.TextBox tBoxURL;
        private System.Windows.Forms.CheckBox cBoxSSL;
        private System.Windows.Forms.Label lbProcessStopMsg;
        private System.Windows.Forms.Label lbProccessStopMsgT;
        private System.Windows.Forms.CheckBox cBoxFolderStructure;
        private LANDETRO.Common.Win.Localization.LocalizationProvider localizationProvider1;
    }
}
