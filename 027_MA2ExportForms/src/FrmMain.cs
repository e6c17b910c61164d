/*
 * A five-step wizard that collects a SQL Server, its credentials, a database and a shared folder,
 * checks each choice against the server, and then runs an email export on a worker thread while a
 * timer polls its progress. The five step panels sit at the same spot and only one is shown at a
 * time, so every handler finds the current step by checking which panel is visible; there is no
 * separate step counter. SetTab moves to a step, while SetNavButtons and UpdateButtonState set the
 * Back, Next and Cancel buttons. The Next handler runs the server checks before it advances.
 * Settings are loaded from CConfig in the constructor and written back when the form closes, and
 * closing also stops the export.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Configuration;
using System.Text;
using System.Threading;

using MA2Export.Classes;

using LANDETRO.Common.Win.Localization;

namespace MA2Export.Forms
{
	public class FrmMain : System.Windows.Forms.Form
	{
		//==========================================================================
        //
        // Constants
        //
        //==========================================================================

        // Lock file name
        private const string LOCK           = "stop.lck";

        //==========================================================================
        //
        // Private members
        //
        //==========================================================================

		private System.Windows.Forms.Panel m_pBottom;
		private System.Windows.Forms.Button m_btnCancel;
		private System.Windows.Forms.Button m_btnNext;
		private System.Windows.Forms.Button m_btnBack;
		private System.Windows.Forms.Panel m_pLeft;
		private System.Windows.Forms.Label m_label1;
		private System.Windows.Forms.Label m_label2;
		private System.Windows.Forms.Label m_label3;
		private System.Windows.Forms.Label m_label4;
		private System.Windows.Forms.Label m_label5;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Label m_lMA2Server;
		private System.Windows.Forms.Label m_lMA2Config;
		private System.Windows.Forms.GroupBox m_gbSQLAuthentication;
		private System.Windows.Forms.TextBox m_tbPassword;
		private System.Windows.Forms.TextBox m_tbUserID;
		private System.Windows.Forms.Label m_lPassword;
		private System.Windows.Forms.Label m_lLoginID;
		private System.Windows.Forms.RadioButton m_rbSQLLogin;
		private System.Windows.Forms.RadioButton m_rbWindowsLogin;
		private System.Windows.Forms.ComboBox m_cmbMA2DB;
		private System.Windows.Forms.Label m_lMA2DB;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox m_tbSPF;
		private System.Windows.Forms.Button m_btnBrowse;
		private System.Windows.Forms.ProgressBar m_pbDownload;
		private System.Windows.Forms.Label label16;
		private System.Windows.Forms.Label m_lDownload;
		private System.Windows.Forms.Label label15;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label m_lMA2Database;
		
		/// <summary>
		/// Settings store read once in the constructor and written back in Event_FrmMain_Closing,
		/// so whatever the controls hold at close is what the next run starts with.
		/// </summary>
		private CConfig				        m_config;
        /// <summary>
        /// Shows a failure count or the lock file text on the last step; while it holds any text,
        /// the Next handler ignores pause and resume clicks.
        /// </summary>
        private Label m_lFailed;
        private Label m_lSQLCheck;
        private Label m_lDBCheck;
        /// <summary>
        /// Polls m_download every 300 ms by default, or at the UIUpdate interval from app settings;
        /// it is enabled only by SetTab(5) and disabled when the export reaches Finish.
        /// </summary>
        private System.Windows.Forms.Timer m_timerUpdateUI;
        private ComboBox m_cmbSQLServer;
        private FolderBrowserDialog m_fbdShare;
        private Panel m_panel1;
        private Panel m_panel4;
        private Panel m_panel5;
        private Panel m_panel2;
        private Panel m_panel3;
        /// <summary>
        /// Created once in the constructor. SetTab(5) and Download set its folder and connection
        /// string before Start, the timer reads its State and counters, and the closing handler
        /// calls Stop.
        /// </summary>
        private CEmailDownload m_download;
        private Label label3;
        private Label label4;
        private Label label5;
		/// <summary>
		/// Registered with this form in InitializeComponent; the culture is applied in the
		/// constructor once every control exists.
		/// </summary>
		private LocalizationProvider localizationProvider1;

		#region [WinForm Generated Code]

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// components owns the UI timer and the localization provider, so both are disposed
			// with the form only on an explicit Dispose.
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}


		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmMain));
			this.m_pBottom = new System.Windows.Forms.Panel();
			this.m_btnBack = new System.Windows.Forms.Button();
			this.m_btnNext = new System.Windows.Forms.Button();
			this.m_btnCancel = new System.Windows.Forms.Button();
			this.m_pLeft = new System.Windows.Forms.Panel();
			this.m_label5 = new System.Windows.Forms.Label();
			this.m_label4 = new System.Windows.Forms.Label();
			this.m_label3 = new System.Windows.Forms.Label();
			this.m_label2 = new System.Windows.Forms.Label();
			this.m_label1 = new System.Windows.Forms.Label();
			this.label9 = new System.Windows.Forms.Label();
			this.label8 = new System.Windows.Forms.Label();
			this.m_btnBrowse = new System.Windows.Forms.Button();
			this.m_tbSPF = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.m_cmbSQLServer = new System.Windows.Forms.ComboBox();
			this.m_lSQLCheck = new System.Windows.Forms.Label();
			this.m_lMA2Server = new System.Windows.Forms.Label();
			this.m_lMA2Config = new System.Windows.Forms.Label();
			this.m_gbSQLAuthentication = new System.Windows.Forms.GroupBox();
			this.m_tbPassword = new System.Windows.Forms.TextBox();
			this.m_tbUserID = new System.Windows.Forms.TextBox();
			this.m_lPassword = new System.Windows.Forms.Label();
			this.m_lLoginID = new System.Windows.Forms.Label();
			this.m_rbSQLLogin = new System.Windows.Forms.RadioButton();
			this.m_rbWindowsLogin = new System.Windows.Forms.RadioButton();
			this.m_lDBCheck = new System.Windows.Forms.Label();
			this.m_cmbMA2DB = new System.Windows.Forms.ComboBox();
			this.m_lMA2DB = new System.Windows.Forms.Label();
			this.m_lMA2Database = new System.Windows.Forms.Label();
			this.m_lFailed = new System.Windows.Forms.Label();
			this.m_pbDownload = new System.Windows.Forms.ProgressBar();
			this.label16 = new System.Windows.Forms.Label();
			this.m_lDownload = new System.Windows.Forms.Label();
			this.label15 = new System.Windows.Forms.Label();
			this.m_timerUpdateUI = new System.Windows.Forms.Timer(this.components);
			this.m_fbdShare = new System.Windows.Forms.FolderBrowserDialog();
			this.m_panel1 = new System.Windows.Forms.Panel();
			this.label3 = new System.Windows.Forms.Label();
			this.m_panel4 = new System.Windows.Forms.Panel();
			this.label5 = new System.Windows.Forms.Label();
			this.m_panel5 = new System.Windows.Forms.Panel();
			this.m_panel2 = new System.Windows.Forms.Panel();
			this.m_panel3 = new System.Windows.Forms.Panel();
			this.label4 = new System.Windows.Forms.Label();
			this.localizationProvider1 = new LANDETRO.Common.Win.Localization.LocalizationProvider(this.components);
			this.m_pBottom.SuspendLayout();
			this.m_pLeft.SuspendLayout();
			this.m_gbSQLAuthentication.SuspendLayout();
			this.m_panel1.SuspendLayout();
			this.m_panel4.SuspendLayout();
			this.m_panel5.SuspendLayout();
			this.m_panel2.SuspendLayout();
			this.m_panel3.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_pBottom
			// 
			this.m_pBottom.Controls.Add(this.m_btnBack);
			this.m_pBottom.Controls.Add(this.m_btnNext);
			this.m_pBottom.Controls.Add(this.m_btnCancel);
			resources.ApplyResources(this.m_pBottom, "m_pBottom");
			this.m_pBottom.Name = "m_pBottom";
			// 
			// m_btnBack
			// 
			resources.ApplyResources(this.m_btnBack, "m_btnBack");
			this.m_btnBack.Name = "m_btnBack";
			this.m_btnBack.Click += new System.EventHandler(this.Event_m_btnBack_Click);
			// 
			// m_btnNext
			// 
			resources.ApplyResources(this.m_btnNext, "m_btnNext");
			this.m_btnNext.Name = "m_btnNext";
			this.m_btnNext.Click += new System.EventHandler(this.Event_m_btnNext_Click);
			// 
			// m_btnCancel
			// 
			resources.ApplyResources(this.m_btnCancel, "m_btnCancel");
			this.m_btnCancel.Name = "m_btnCancel";
			this.m_btnCancel.Click += new System.EventHandler(this.Event_m_btnCancel_Click);
			// 
			// m_pLeft
			// 
			resources.ApplyResources(this.m_pLeft, "m_pLeft");
			this.m_pLeft.Controls.Add(this.m_label5);
			this.m_pLeft.Controls.Add(this.m_label4);
			this.m_pLeft.Controls.Add(this.m_label3);
			this.m_pLeft.Controls.Add(this.m_label2);
			this.m_pLeft.Controls.Add(this.m_label1);
			this.m_pLeft.Name = "m_pLeft";
			// 
			// m_label5
			// 
			this.m_label5.BackColor = System.Drawing.Color.Transparent;
			this.m_label5.ForeColor = System.Drawing.Color.White;
			resources.ApplyResources(this.m_label5, "m_label5");
			this.m_label5.Name = "m_label5";
			// 
			// m_label4
			// 
			this.m_label4.BackColor = System.Drawing.Color.Transparent;
			this.m_label4.ForeColor = System.Drawing.Color.White;
			resources.ApplyResources(this.m_label4, "m_label4");
			this.m_label4.Name = "m_label4";
			// 
			// m_label3
			// 
			this.m_label3.BackColor = System.Drawing.Color.Transparent;
			this.m_label3.ForeColor = System.Drawing.Color.White;
			resources.ApplyResources(this.m_label3, "m_label3");
			this.m_label3.Name = "m_label3";
			// 
			// m_label2
			// 
			this.m_label2.BackColor = System.Drawing.Color.Transparent;
			this.m_label2.ForeColor = System.Drawing.Color.White;
			resources.ApplyResources(this.m_label2, "m_label2");
			this.m_label2.Name = "m_label2";
			// 
			// m_label1
			// 
			this.m_label1.BackColor = System.Drawing.Color.Transparent;
			this.m_label1.ForeColor = System.Drawing.Color.White;
			resources.ApplyResources(this.m_label1, "m_label1");
			this.m_label1.Name = "m_label1";
			// 
			// label9
			// 
			this.label9.FlatStyle = System.Windows.Forms.FlatStyle.System;
			resources.ApplyResources(this.label9, "label9");
			this.label9.Name = "label9";
			// 
			// label8
			// 
			this.label8.FlatStyle = System.Windows.Forms.FlatStyle.System;
			resources.ApplyResources(this.label8, "label8");
			this.label8.Name = "label8";
			// 
			// m_btnBrowse
			// 
			resources.ApplyResources(this.m_btnBrowse, "m_btnBrowse");
			this.m_btnBrowse.Name = "m_btnBrowse";
			this.m_btnBrowse.Click += new System.EventHandler(this.Event_m_btnBrowse_Click);
			// 
			// m_tbSPF
			// 
			resources.ApplyResources(this.m_tbSPF, "m_tbSPF");
			this.m_tbSPF.Name = "m_tbSPF";
			this.m_tbSPF.TextChanged += new System.EventHandler(this.Event_m_TextChanged);
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label2.Name = "label2";
			// 
			// label1
			// 
			this.label1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// m_cmbSQLServer
			// 
			resources.ApplyResources(this.m_cmbSQLServer, "m_cmbSQLServer");
			this.m_cmbSQLServer.Name = "m_cmbSQLServer";
			this.m_cmbSQLServer.TextChanged += new System.EventHandler(this.Event_m_cmbSQLServer_SelectedIndexChanged);
			// 
			// m_lSQLCheck
			// 
			this.m_lSQLCheck.FlatStyle = System.Windows.Forms.FlatStyle.System;
			resources.ApplyResources(this.m_lSQLCheck, "m_lSQLCheck");
			this.m_lSQLCheck.Name = "m_lSQLCheck";
			// 
			// m_lMA2Server
			// 
			resources.ApplyResources(this.m_lMA2Server, "m_lMA2Server");
			this.m_lMA2Server.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.m_lMA2Server.Name = "m_lMA2Server";
			// 
			// m_lMA2Config
			// 
			this.m_lMA2Config.FlatStyle = System.Windows.Forms.FlatStyle.System;
			resources.ApplyResources(this.m_lMA2Config, "m_lMA2Config");
			this.m_lMA2Config.Name = "m_lMA2Config";
			// 
			// m_gbSQLAuthentication
			// 
			this.m_gbSQLAuthentication.Controls.Add(this.m_tbPassword);
			this.m_gbSQLAuthentication.Controls.Add(this.m_tbUserID);
			this.m_gbSQLAuthentication.Controls.Add(this.m_lPassword);
			this.m_gbSQLAuthentication.Controls.Add(this.m_lLoginID);
			this.m_gbSQLAuthentication.Controls.Add(this.m_rbSQLLogin);
			this.m_gbSQLAuthentication.Controls.Add(this.m_rbWindowsLogin);
			this.m_gbSQLAuthentication.FlatStyle = System.Windows.Forms.FlatStyle.System;
			resources.ApplyResources(this.m_gbSQLAuthentication, "m_gbSQLAuthentication");
			this.m_gbSQLAuthentication.Name = "m_gbSQLAuthentication";
			this.m_gbSQLAuthentication.TabStop = false;
			// 
			// m_tbPassword
			// 
			resources.ApplyResources(this.m_tbPassword, "m_tbPassword");
			this.m_tbPassword.Name = "m_tbPassword";
			this.m_tbPassword.TextChanged += new System.EventHandler(this.Event_m_TextChanged);
			this.m_tbPassword.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Event_m_tbPassword_KeyDown);
			// 
			// m_tbUserID
			// 
			resources.ApplyResources(this.m_tbUserID, "m_tbUserID");
			this.m_tbUserID.Name = "m_tbUserID";
			this.m_tbUserID.TextChanged += new System.EventHandler(this.Event_m_TextChanged);
			// 
			// m_lPassword
			// 
			resources.ApplyResources(this.m_lPassword, "m_lPassword");
			this.m_lPassword.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.m_lPassword.Name = "m_lPassword";
			// 
			// m_lLoginID
			// 
			resources.ApplyResources(this.m_lLoginID, "m_lLoginID");
			this.m_lLoginID.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.m_lLoginID.Name = "m_lLoginID";
			// 
			// m_rbSQLLogin
			// 
			resources.ApplyResources(this.m_rbSQLLogin, "m_rbSQLLogin");
			this.m_rbSQLLogin.Name = "m_rbSQLLogin";
			this.m_rbSQLLogin.Tag = "1";
			this.m_rbSQLLogin.CheckedChanged += new System.EventHandler(this.Event_m_rbCredentials_CheckedChanged);
			// 
			// m_rbWindowsLogin
			// 
			this.m_rbWindowsLogin.Checked = true;
			resources.ApplyResources(this.m_rbWindowsLogin, "m_rbWindowsLogin");
			this.m_rbWindowsLogin.Name = "m_rbWindowsLogin";
			this.m_rbWindowsLogin.TabStop = true;
			this.m_rbWindowsLogin.Tag = "1";
			this.m_rbWindowsLogin.CheckedChanged += new System.EventHandler(this.Event_m_rbCredentials_CheckedChanged);
			// 
			// m_lDBCheck
			// 
			this.m_lDBCheck.FlatStyle = System.Windows.Forms.FlatStyle.System;
			resources.ApplyResources(this.m_lDBCheck, "m_lDBCheck");
			this.m_lDBCheck.Name = "m_lDBCheck";
			// 
			// m_cmbMA2DB
			// 
			resources.ApplyResources(this.m_cmbMA2DB, "m_cmbMA2DB");
			this.m_cmbMA2DB.Name = "m_cmbMA2DB";
			this.m_cmbMA2DB.Sorted = true;
			this.m_cmbMA2DB.SelectedIndexChanged += new System.EventHandler(this.Event_m_TextChanged);
			this.m_cmbMA2DB.TextChanged += new System.EventHandler(this.Event_m_TextChanged);
			this.m_cmbMA2DB.DropDown += new System.EventHandler(this.Event_m_cmbMA2DB_DropDown);
			// 
			// m_lMA2DB
			// 
			resources.ApplyResources(this.m_lMA2DB, "m_lMA2DB");
			this.m_lMA2DB.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.m_lMA2DB.Name = "m_lMA2DB";
			// 
			// m_lMA2Database
			// 
			this.m_lMA2Database.FlatStyle = System.Windows.Forms.FlatStyle.System;
			resources.ApplyResources(this.m_lMA2Database, "m_lMA2Database");
			this.m_lMA2Database.Name = "m_lMA2Database";
			// 
			// m_lFailed
			// 
			this.m_lFailed.FlatStyle = System.Windows.Forms.FlatStyle.System;
			resources.ApplyResources(this.m_lFailed, "m_lFailed");
			this.m_lFailed.Name = "m_lFailed";
			// 
			// m_pbDownload
			// 
			resources.ApplyResources(this.m_pbDownload, "m_pbDownload");
			this.m_pbDownload.Name = "m_pbDownload";
			this.m_pbDownload.Step = 1;
			// 
			// label16
			// 
			resources.ApplyResources(this.label16, "label16");
			this.label16.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label16.Name = "label16";
			// 
			// m_lDownload
			// 
			resources.ApplyResources(this.m_lDownload, "m_lDownload");
			this.m_lDownload.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.m_lDownload.Name = "m_lDownload";
			// 
			// label15
			// 
			this.label15.FlatStyle = System.Windows.Forms.FlatStyle.System;
			resources.ApplyResources(this.label15, "label15");
			this.label15.Name = "label15";
			// 
			// m_timerUpdateUI
			// 
			this.m_timerUpdateUI.Interval = 300;
			this.m_timerUpdateUI.Tick += new System.EventHandler(this.Event_m_timerUpdateUI_Tick);
			// 
			// m_fbdShare
			// 
			resources.ApplyResources(this.m_fbdShare, "m_fbdShare");
			this.m_fbdShare.ShowNewFolderButton = false;
			// 
			// m_panel1
			// 
			this.m_panel1.Controls.Add(this.label3);
			this.m_panel1.Controls.Add(this.label9);
			this.m_panel1.Controls.Add(this.label8);
			resources.ApplyResources(this.m_panel1, "m_panel1");
			this.m_panel1.Name = "m_panel1";
			// 
			// label3
			// 
			this.label3.FlatStyle = System.Windows.Forms.FlatStyle.System;
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// m_panel4
			// 
			this.m_panel4.Controls.Add(this.label5);
			this.m_panel4.Controls.Add(this.m_btnBrowse);
			this.m_panel4.Controls.Add(this.m_tbSPF);
			this.m_panel4.Controls.Add(this.label2);
			this.m_panel4.Controls.Add(this.label1);
			resources.ApplyResources(this.m_panel4, "m_panel4");
			this.m_panel4.Name = "m_panel4";
			// 
			// label5
			// 
			this.label5.FlatStyle = System.Windows.Forms.FlatStyle.System;
			resources.ApplyResources(this.label5, "label5");
			this.label5.Name = "label5";
			// 
			// m_panel5
			// 
			this.m_panel5.Controls.Add(this.label15);
			this.m_panel5.Controls.Add(this.m_lDownload);
			this.m_panel5.Controls.Add(this.m_pbDownload);
			this.m_panel5.Controls.Add(this.label16);
			this.m_panel5.Controls.Add(this.m_lFailed);
			resources.ApplyResources(this.m_panel5, "m_panel5");
			this.m_panel5.Name = "m_panel5";
			// 
			// m_panel2
			// 
			this.m_panel2.Controls.Add(this.m_cmbSQLServer);
			this.m_panel2.Controls.Add(this.m_lSQLCheck);
			this.m_panel2.Controls.Add(this.m_lMA2Server);
			this.m_panel2.Controls.Add(this.m_lMA2Config);
			this.m_panel2.Controls.Add(this.m_gbSQLAuthentication);
			resources.ApplyResources(this.m_panel2, "m_panel2");
			this.m_panel2.Name = "m_panel2";
			// 
			// m_panel3
			// 
			this.m_panel3.Controls.Add(this.label4);
			this.m_panel3.Controls.Add(this.m_cmbMA2DB);
			this.m_panel3.Controls.Add(this.m_lMA2DB);
			this.m_panel3.Controls.Add(this.m_lDBCheck);
			this.m_panel3.Controls.Add(this.m_lMA2Database);
			resources.ApplyResources(this.m_panel3, "m_panel3");
			this.m_panel3.Name = "m_panel3";
			// 
			// label4
			// 
			this.label4.FlatStyle = System.Windows.Forms.FlatStyle.System;
			resources.ApplyResources(this.label4, "label4");
			this.label4.Name = "label4";
			// 
			// localizationProvider1
			// 
			this.localizationProvider1.AddForm(this);
			// 
			// FrmMain
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.m_panel3);
			this.Controls.Add(this.m_panel2);
			this.Controls.Add(this.m_panel5);
			this.Controls.Add(this.m_panel4);
			this.Controls.Add(this.m_panel1);
			this.Controls.Add(this.m_pLeft);
			this.Controls.Add(this.m_pBottom);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.MaximizeBox = false;
			this.Name = "FrmMain";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.Event_FrmMain_Closing);
			this.m_pBottom.ResumeLayout(false);
			this.m_pLeft.ResumeLayout(false);
			this.m_gbSQLAuthentication.ResumeLayout(false);
			this.m_gbSQLAuthentication.PerformLayout();
			this.m_panel1.ResumeLayout(false);
			this.m_panel4.ResumeLayout(false);
			this.m_panel4.PerformLayout();
			this.m_panel5.ResumeLayout(false);
			this.m_panel5.PerformLayout();
			this.m_panel2.ResumeLayout(false);
			this.m_panel2.PerformLayout();
			this.m_panel3.ResumeLayout(false);
			this.m_panel3.PerformLayout();
			this.ResumeLayout(false);
		}
		#endregion
		#endregion

		/// <summary>
		/// cultureName is tried first, then the registry, when the localized resources are chosen
		/// for the form.
		/// </summary>
		public FrmMain(String cultureName)
		{
			InitializeComponent();
			// Must follow InitializeComponent, because the provider relocalizes controls that the
			// designer code has just created.
			localizationProvider1.ApplyCulture("MAR6", cultureName, LANDETRO.Common.Win.Localization.LocalizationOrder.CultureNameThenRegistry);

            // Logs the UI culture that is in effect after ApplyCulture, so the trace shows which
            // culture was actually chosen.
            CGlobals.Trace("Culture:", Thread.CurrentThread.CurrentUICulture.Name);

            // Get list of sql servers on network
			GetSQLDetails(m_cmbSQLServer);
			// The server list is filled before the saved settings are read, so the saved server
			// name below is set as text even when enumeration found nothing.
			m_config = new CConfig();

			// Get default settings
			m_cmbSQLServer.Text             = m_config.Settings.ma2server;
			// Setting these raises CheckedChanged, which enables or disables the credential fields
			// to match the saved mode; the button state this produces is replaced by SetTab(1) at
			// the end.
			m_rbWindowsLogin.Checked        = !m_config.Settings.ma2sqlCredentials;
			m_rbSQLLogin.Checked            = m_config.Settings.ma2sqlCredentials;
			// Only the user name is restored; the closing handler never saves a password, so it
			// must be typed on each run.
			m_tbUserID.Text                 = m_config.Settings.ma2user;
            
			//--- Path to shared folder where emails are stored.
			//    Check if the path exists

			if( Directory.Exists(m_config.Settings.spf) )
				m_tbSPF.Text        = m_config.Settings.spf;
			else
				m_tbSPF.Text        = string.Empty;

			// MA2 Database
			m_cmbMA2DB.Items.Clear();
			// Only the saved database name is added as an item; the full list is fetched from the
			// server only when the drop-down opens (PopulateDBList).
			if( m_config.Settings.ma2db != string.Empty )
				m_cmbMA2DB.Items.Add(m_config.Settings.ma2db);
			m_cmbMA2DB.Text         = m_config.Settings.ma2db;
			// The saved name is put in Items and Text before the combo becomes a fixed list, so it
			// stays selected; after this the user can pick only listed names.
			m_cmbMA2DB.DropDownStyle = ComboBoxStyle.DropDownList;
			// Placeholder for the download counter until the first timer tick replaces it.
			m_lDownload.Text        = CGlobals.STATISTICS_NA;

			//--- Set to original size
			Size = new System.Drawing.Size(504, 387);

			
			// A single export object serves the whole session; the worker thread started in
			// SetTab(5) uses this instance.
			m_download      = new CEmailDownload();

			// A missing UIUpdate key converts to 0, and setting Interval to 0 throws; a
			// non-numeric value fails to convert. In both cases the empty catch keeps the designer
			// interval of 300 ms.
			try
			{
				m_timerUpdateUI.Interval    = Convert.ToInt32(ConfigurationSettings.AppSettings.Get("UIUpdate"));
			}
			catch
			{}

            // Clears the designer text of the three status labels so that no step begins with a
            // stale message.
            m_lSQLCheck.Text = "";
            m_lDBCheck.Text = "";
            m_lFailed.Text = "";

            // Shows the welcome panel, enables only Next and bolds the first step in the left-hand
            // list.
            SetTab(1);
        }

        //==========================================================================
        //
        // Nested Classes
        //
        //==========================================================================
        enum NavigationButtons {BACK, NEXT, BOTH, NONE, DISABLE, PAUSE, RESUME};

        //==========================================================================
        //
        // Private methods
        //
        //==========================================================================

        // Sets the UI of navigation buttons
        private void SetNavButtons(NavigationButtons buttons)
        {
            // Set the state of the UI buttons
            switch(buttons)
            {
                // Back only. Used when the current step's input is missing or a check has failed,
                // so the user must go back or fix the field.
                case NavigationButtons.BACK:
                    m_btnBack.Enabled           = true;
                    m_btnNext.Enabled           = false;
                    // The leading ampersand makes the following letter an Alt-key mnemonic; every
                    // case rebuilds the text because PAUSE and RESUME reuse this button.
                    m_btnNext.Text              = "&" + CMain.Resource.GetString("Next") + ">";
					m_btnCancel.Text			= "&" + CMain.Resource.GetString("Cancel");
                    break;
               case NavigationButtons.NEXT:
                    m_btnBack.Enabled           = false;
                    m_btnNext.Enabled           = true;
                    m_btnNext.Text              = "&" + CMain.Resource.GetString("Next") + ">";
					m_btnCancel.Text			= "&" + CMain.Resource.GetString("Cancel");
                    break;
                // End state: both navigation buttons are off and Cancel is relabelled Finish, so
                // closing the form is the only action left.
                case NavigationButtons.NONE:
                    m_btnNext.Text              = "&" + CMain.Resource.GetString("Next") + ">";
                    m_btnBack.Enabled           = false;
                    m_btnNext.Enabled           = false;
					m_btnCancel.Text			= "&" + CMain.Resource.GetString("Finish");
                    break;
				// Blocks navigation during a blocking check or while the lock file is present, and
				// keeps Cancel as Cancel.
				case NavigationButtons.DISABLE:
					m_btnNext.Text              = "&" + CMain.Resource.GetString("Next") + ">";
					m_btnBack.Enabled           = false;
					m_btnNext.Enabled           = false;
					m_btnCancel.Text			= "&" + CMain.Resource.GetString("Cancel");
					break;
                // On the last step, Next becomes Pause. The Next handler tells pause from resume
                // by comparing this exact text, so both places must build it the same way.
                case NavigationButtons.PAUSE:
                    m_btnBack.Enabled           = false;
                    m_btnNext.Enabled           = true;
                    m_btnNext.Text              = "&" + CMain.Resource.GetString("Pause");
					m_btnCancel.Text			= "&" + CMain.Resource.GetString("Cancel");
					break;
                case NavigationButtons.RESUME:
                    m_btnBack.Enabled           = false;
                    m_btnNext.Enabled           = true;
                    m_btnNext.Text              = "&" + CMain.Resource.GetString("Resume");
					m_btnCancel.Text			= "&" + CMain.Resource.GetString("Cancel");
                    break;
				// Covers BOTH and any value not listed above.
				default:    //--- BOTH
                    m_btnBack.Enabled           = true;
                    m_btnNext.Enabled           = true;
                    m_btnNext.Text              = "&" + CMain.Resource.GetString("Next") + ">";
					m_btnCancel.Text			= "&" + CMain.Resource.GetString("Cancel");
					break;
            }
        }
        /// <summary>
        /// index runs 1 to 5. ShowPanel must come first, because UpdateButtonState decides the
        /// buttons from whichever panel is visible.
        /// </summary>
        private void SetTab(int index)
        {
            switch (index)
            {
                case 1:    
                    ShowPanel(1);
                    SetNavButtons(NavigationButtons.NEXT);
                    break;

                case 2:    
                    ShowPanel(2);
                    // Clears the result of an earlier server check when the user comes back to
                    // this step.
                    m_lSQLCheck.Text    = "";
                    UpdateButtonState();
                    break;
                    
                case 3: 
                    ShowPanel(3);
                    UpdateButtonState();
                    break;

                case 4:
                    ShowPanel(4);
                    UpdateButtonState();
                    break;

                // Final step: shows the progress panel and starts the export on its own thread, so
                // the UI thread stays free to poll it.
                case 5:
                    ShowPanel(5);
                    SetNavButtons(NavigationButtons.PAUSE);
                    m_download.SPF                  = m_tbSPF.Text.Trim();
                    // The connection string is cleared here; Download builds it from the control
                    // values on the worker thread.
                    m_download.ConnectionString     = "";
                    // The timer starts before the thread, so progress polling begins at once.
                    m_timerUpdateUI.Enabled         = true;
                    this.Cursor                     = Cursors.WaitCursor;

                    //--- Start the download thread.
                    Thread t    = new Thread(new ThreadStart(this.Download));
                    // IsBackground is not set, so this is a foreground thread and the process does
                    // not exit while Download is still running.
                    t.Name      = "Download thread";
                    t.Start();
                    break;
            }

            // Runs after the step switch, so the left-hand list always bolds the step now shown;
            // any index outside 1 to 5 hides the list.
            SetPath(index);

            // Focus goes to the first enabled of Next, Back and Cancel, so Enter always acts on a
            // usable button.
            if (m_btnNext.Enabled)
                m_btnNext.Select();
            else
            {
                if(m_btnBack.Enabled)
                    m_btnBack.Select();
                else
                    m_btnCancel.Select();
            }

        }
            
        // Set the panel to be shown
        private void ShowPanel(int index)
        {
            // All five panels are hidden first, so at most one is visible. The handlers depend on
            // this because they find the current step by visibility; an index outside 1 to 5
            // leaves none visible.
            m_panel1.Visible            = false;
            m_panel2.Visible            = false;
            m_panel3.Visible            = false;
            m_panel4.Visible            = false;
            m_panel5.Visible            = false;

            switch(index)
            {
                // Each case moves its panel to the same location and size, which overrides the
                // designer layout so the panels stack in one place.
                case 1:
                    //--- Welcome panel
                    m_panel1.Location   = new Point(144, 8);
                    m_panel1.Size       = new Size(400, 310);
                    m_panel1.Visible    = true;
                    break;

                case 2:
                    //--- Select SQL server panel
                    m_panel2.Location   = new Point(144, 8);
                    m_panel2.Size       = new Size(400, 310);
                    m_panel2.Visible    = true;
                    break;
 
                case 3:
                    //--- MA2 database panel
                    m_panel3.Location   = new Point(144, 8);
                    m_panel3.Size       = new Size(400, 310);
                    m_panel3.Visible    = true;
                    break;

                case 4:
                    //--- Select migration panel
                    m_panel4.Location   = new Point(144, 8);
                    m_panel4.Size       = new Size(400, 310);
                    m_panel4.Visible    = true;
                    break;
                    
                case 5:
                    //--- Migration progress panel
                    m_panel5.Location   = new Point(144, 8);
                    m_panel5.Size       = new Size(400, 310);
                    m_panel5.Visible    = true;
                    break;
            }
        }

        // Set the migration path
        private void SetPath(int index)
        {
            // The first switch resets all five step labels to regular weight and the second bolds
            // the current one. For index 3, labels 1 to 5 become regular and then label 3 becomes
            // bold.
            switch(index)
            {
                case 1:
                case 2:
                case 3:
                case 4:
                case 5:
                    m_label1.Text       = CMain.Resource.GetString("Welcome");
                    m_label1.Visible    = true;
                    // Each call builds new Font objects for every label.
                    m_label1.Font       = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((Byte)(0)));

                    m_label2.Text       = CMain.Resource.GetString("SpecifyingSQL");
                    m_label2.Visible    = true;
                    m_label2.Font       = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((Byte)(0)));

                    m_label3.Text       = CMain.Resource.GetString("SelectingDB");
                    m_label3.Visible    = true;
                    m_label3.Font       = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((Byte)(0)));

                    m_label4.Text       = CMain.Resource.GetString("SelectingExport");
                    m_label4.Visible    = true;
                    m_label4.Font       = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((Byte)(0)));

                    m_label5.Text       = CMain.Resource.GetString("ExportingEmails");
                    m_label5.Visible    = true;
                    m_label5.Font       = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((Byte)(0)));
                    break;
                
                // Any index outside 1 to 5 hides the whole step list.
                default:
                    m_label1.Visible    = false;
                    m_label2.Visible    = false;
                    m_label3.Visible    = false;
                    m_label4.Visible    = false;
                    m_label5.Visible    = false;
                    break;
            }

            switch(index)
            {
                case 1:
                    //--- Welcome
                    m_label1.Font   = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((Byte)(0)));
                    break;

                case 2:
                    //--- Select SQL server
                    m_label2.Font   = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((Byte)(0)));
                    break;
                
                case 3:
                    //--- MA2 database
                    m_label3.Font   = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((Byte)(0)));
                    break;

                case 4:
                    //--- Select migration
                    m_label4.Font   = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((Byte)(0)));
                    break;

                case 5:
                    //--- Migration progress
                    m_label5.Font   = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((Byte)(0)));
                    break;
            }
        }

		/// <summary>
		/// Fill the combo box with the SQL servers
		/// found on the network
		/// </summary>
		/// <param name="cmbSqlServer">Combo box to fill</param>
		private void GetSQLDetails(ComboBox cmbSqlServer)
		{
			// Lists the SQL Servers found on the network. If enumeration throws, the error is
			// logged and the list stays empty, but a server name can still be typed because this
			// combo is not a fixed list.
			CGlobals.Trace("GetSqlDetails()", "");
			WELBETRA.Utils.SQLInfoEnumerator enuSQLInfo = new WELBETRA.Utils.SQLInfoEnumerator();

			try
			{
				cmbSqlServer.Items.Clear();
				// The combo is cleared before the call, so a failed enumeration leaves no stale
				// entries behind.
				cmbSqlServer.Items.AddRange(enuSQLInfo.EnumerateSQLServers());
				CGlobals.Trace("GetSqlDetails()", String.Format("Servers found: {0}", cmbSqlServer.Items.Count));
			}
			catch (Exception e)
			{
				CGlobals.Trace("GetSqlDetails()", String.Format("Failed to get list of sql servers. {0}", e.Message));
			}
		}

        // Populate the drop-down list
        private void PopulateDBList()
        {
            // Queries the chosen server for its databases each time the drop-down opens, using the
            // credentials entered on step 2.
            this.Cursor     = Cursors.WaitCursor;
            
            // Save existing selection
            string existing         = m_cmbMA2DB.Text;

            // Clear the items
            if (m_cmbSQLServer.Text.Trim() != "")
            {
                // With Windows login the user and password are passed as null; otherwise the
                // trimmed text fields are passed.
                CDBList list            = new CDBList(m_cmbSQLServer.Text, m_rbWindowsLogin.Checked ? null : m_tbUserID.Text.Trim(), m_rbWindowsLogin.Checked ? null : m_tbPassword.Text.Trim());
                // The old items are cleared only after the new list has been fetched, and a null
                // list leaves the combo empty.
                m_cmbMA2DB.Items.Clear();
                if (list.Databases != null) 
                    m_cmbMA2DB.Items.AddRange(list.Databases);
            }
            else
            {
                // With no server name there is nothing to query, so the list is simply emptied.
                m_cmbMA2DB.Items.Clear();
            }

            // Restore selected item
            m_cmbMA2DB.Text         = existing;
            // Called directly with null arguments (the handler ignores them) to refresh the
            // buttons once the list has changed.
            Event_m_TextChanged(null, null);
            
            this.Cursor             = Cursors.Default;
        }

        // Sets the credential fields
        private void SetCredentials()
        {   
            // The login and password fields are usable only in SQL login mode; with Windows login
            // they are greyed out but keep their text.
            m_tbUserID.Enabled      = m_rbSQLLogin.Checked;
            m_tbPassword.Enabled    = m_rbSQLLogin.Checked;
            m_lLoginID.Enabled      = m_rbSQLLogin.Checked;
            m_lPassword.Enabled     = m_rbSQLLogin.Checked;
        }

        // Validate the sql server
        private bool ValidSqlConnection(string server, string user, string password, string db, bool ma2)
        {
            // A new ValidateMA2 is built for every check, so no connection state carries over
            // between steps. Step 2 passes a null database and ma2 false; step 3 passes the chosen
            // database and ma2 true.
            ValidateMA2         validate    = new ValidateMA2(server, user, password, db, ma2);
            return              validate.CheckConnection();
        }

        // Check if database was already migrated once
        private ValidateMA2.ReturnResult MA2AlreadyUpgraded(string server, string user, string password, string db, bool ma2)
        {
            // Returns one of four results (Failed, OK, NoEmails, AlreadyUpgraded), and the step 3
            // handler acts on each.
            ValidateMA2         validate    = new ValidateMA2(server, user, password, db, ma2);
            return              validate.ContainsEmails();
        }

        /// <summary>
        /// Run only after the user agrees to export an already-exported database again; it deletes
        /// the completed index list through ValidateMA2.
        /// </summary>
        private bool MA2Prepare(string server, string user, string password, string db, bool ma2)
        {
            ValidateMA2         validate    = new ValidateMA2(server, user, password, db, ma2);
            return              validate.DeleteCompletedIndexList();
        }

        /// <summary>
        /// Does nothing on the welcome step. Step 2 needs a server name, step 3 a database name and
        /// step 4 a folder path; any non-blank value enables both buttons, and otherwise only Back
        /// is enabled.
        /// </summary>
        private void UpdateButtonState()
        {
            if (!m_panel1.Visible)
            {
                if (m_panel2.Visible && (!m_cmbSQLServer.Text.Trim().Equals("")))
                {
                    // Because && binds tighter than ||, each field is checked only while its own
                    // panel is visible.
                    SetNavButtons(NavigationButtons.BOTH);
                    return;
                }
                else if (m_panel3.Visible && (!m_cmbMA2DB.Text.Trim().Equals("")) ||
                         m_panel4.Visible && (!m_tbSPF.Text.Trim().Equals("")))
                {
                    SetNavButtons(NavigationButtons.BOTH);
                    return;
                }
                // Reached when the visible step's field is blank, and also on the last step, which
                // this method does not treat separately.
                SetNavButtons(NavigationButtons.BACK);
            }
        }

        //==========================================================================
        //
        // Thread(s)
        //
        //==========================================================================
        private void Download()
        {
			// Control values are read on the UI thread, since this method runs on its own thread.
			string db = null, server = null, user = null, password = null, spf = null;
			// Runs on the worker thread, so it must not touch the controls directly.
			bool windowsLogin = false;
			// Invoke blocks until the UI thread has copied the control values into these locals,
			// so all later reads use a consistent snapshot.
			this.Invoke((MethodInvoker)delegate
			{
				db              = m_cmbMA2DB.Text.Trim();
				server          = m_cmbSQLServer.Text.Trim();
				user            = m_tbUserID.Text.Trim();
				password        = m_tbPassword.Text.Trim();
				spf             = m_tbSPF.Text.Trim();
				windowsLogin    = m_rbWindowsLogin.Checked;
			});

			// Logs the database name before the connection string is built, so the trace
			// identifies the export even if a later step fails.
			CGlobals.Trace("Download() >> ", String.Format("Downloading messages from {0}", db));

            // Set again from the snapshot, matching the value SetTab(5) already stored.
            m_download.SPF              = spf;
			string connectionString		= null;

			//--- Windows authentication
			if( windowsLogin )
				connectionString	= new System.Data.SqlClient.SqlConnectionStringBuilder { InitialCatalog = db,
													DataSource = server,
													IntegratedSecurity = true }.ConnectionString;
			else
				connectionString	= new System.Data.SqlClient.SqlConnectionStringBuilder { InitialCatalog = db,
													DataSource = server,
													UserID = user,
													Password = password }.ConnectionString;

            // The builder escapes each value, so a password that contains a semicolon, for
            // example, does not split the connection string.
            m_download.ConnectionString = connectionString;

            // The export starts only if the index table exists and has been cleaned; otherwise an
            // error box is shown on the UI thread and the buttons switch to Finish.
            if (CreateCompletedIndexTable(connectionString))
                m_download.Start();
            else
            {
                // The error box and the button change must run on the UI thread, so they are
                // marshalled with Invoke.
                this.Invoke((MethodInvoker)delegate
                {
                    CGlobals.ErrorMessage(this, "An abnormal error is encounterd.");  
                    SetNavButtons(NavigationButtons.NONE);
                });
            }
		}

        // Creates the CompletedIndexList table.
        private bool CreateCompletedIndexTable(String connectionString)
        {
            // Returns true only if both SQL statements run without a SqlException; other exception
            // types are not caught here.
            bool                    bAdded          = false;
            CGlobals.Trace("CreateCompletedIndexTable()", ">> Creating complete index table...");
            System.Data.SqlClient.SqlConnection     connection      =   new System.Data.SqlClient.SqlConnection(connectionString);
            System.Data.SqlClient.SqlCommand        command         =   new System.Data.SqlClient.SqlCommand();

            command.CommandType     = System.Data.CommandType.Text;
            // Creates the user table CompletedIndexList only if it is missing, with a float
            // primary key and a one-character state that defaults to an empty string, so existing
            // rows survive a rerun.
            string                  commandText = @"-- =============================================
-- Create CompletedIndexList table if it does
-- not exists.
-- =============================================
IF NOT EXISTS(SELECT name
              FROM sysobjects 
              WHERE name = N'CompletedIndexList' 
              AND type = 'U')
     CREATE TABLE CompletedIndexList (
     id float NOT NULL PRIMARY KEY,
     state char(1) DEFAULT '')";
            
            command.CommandText = commandText;
            command.Connection  = connection;

            try
            {
                connection.Open();
                command.ExecuteNonQuery();
                CGlobals.Trace("CreateCompletedIndexTable()", "<< Complete index table created.");

                CGlobals.Trace("CreateCompletedIndexTable()", ">> Delete any empty state ids.");
                // Removes rows whose state was never set, so only ids with a recorded state carry
                // over into this export.
                command.CommandText     = "delete from CompletedIndexList where state = ''";
                command.ExecuteNonQuery();
                CGlobals.Trace("CreateCompletedIndexTable()", "<< Delete any empty state ids.");
                
                CGlobals.Trace("CreateCompletedIndexTable()", ">> Checking remaining email count.");
                // Set only after both statements have succeeded; a SqlException in either one
                // leaves it false.
                bAdded = true;
            }
            catch( System.Data.SqlClient.SqlException e )
            {
                CGlobals.TraceError("CreateCompletedIndexTable()", e.Message);
            }
            finally
            {
                // The finally block closes and disposes the connection and the command on both
                // success and failure.
                connection.Close();
                connection.Dispose();
                command.Dispose();
            }
            
            return bAdded;
        }

        //==========================================================================
        //
        // Event Handler
        //
        //==========================================================================
		private void Event_FrmMain_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Saves the current control values, trimmed, however the form is being closed,
			// including while an export is still running.
			m_config.Settings.ma2db				= m_cmbMA2DB.Text.Trim();
			m_config.Settings.ma2server			= m_cmbSQLServer.Text.Trim();
			m_config.Settings.ma2user			= m_tbUserID.Text.Trim();
			m_config.Settings.ma2sqlCredentials	= m_rbSQLLogin.Checked;
			m_config.Settings.spf				= m_tbSPF.Text.Trim();

			// Writes the settings before the download is stopped.
			m_config.Write();

			// Stops the export on close; this runs even if no export was ever started.
			if( m_download != null )
                m_download.Stop();
		}

        // Move to the next migration step
        private void Event_m_btnNext_Click(object sender, System.EventArgs e)
        {
            // Dispatches on the visible panel, since the form keeps no step index of its own.
            if (m_panel1.Visible) 
            {
                SetTab(2);
            }
            else if (m_panel2.Visible)
            {
                // The server check runs on the UI thread and blocks it, so a wait cursor and
                // disabled buttons cover its duration.
                m_lSQLCheck.Text    = CMain.Resource.GetString("VerifyingSQL");
                
                this.Cursor         = Cursors.WaitCursor;
                SetNavButtons(NavigationButtons.DISABLE);
                // A user name is passed only in SQL login mode, and the password text is always
                // passed. The null database and ma2 false make this a server-only connection
                // check.
                bool bValid         = ValidSqlConnection(m_cmbSQLServer.Text, m_rbSQLLogin.Checked?m_tbUserID.Text:null, m_tbPassword.Text, null, false);
                this.Cursor         = Cursors.Default;

                if (bValid)
                {
                    // After SetTab(3), both buttons are forced on; Next is then turned off again
                    // if the combo has no database items (for example, no saved name and the
                    // drop-down never opened).
                    SetTab(3);
                    m_lSQLCheck.Text    = "";
                    SetNavButtons(NavigationButtons.BOTH);
                    
                    // Check if there are migratable databases within the server
                    CGlobals.Trace("Checking Count " + m_cmbMA2DB.Items.Count, "");
					if(m_cmbMA2DB.Items.Count == 0)
					{
						CGlobals.Trace("Disabling Next Button ",""); 
						m_btnNext.Enabled = false;
					}
                }
                else
                {
                    // On failure the user stays on step 2 with only Back enabled, and a localized
                    // box names the server that could not be reached.
                    m_lSQLCheck.Text                = CMain.Resource.GetString("VerificationFailed");
					LANDETRO.Common.Win.Localization.MessageBox.Show(	this,
															CMain.Resource.GetString("CannotCommunicate") + " '" + m_cmbSQLServer.Text + "'" + CMain.Resource.GetString("TryDiffServer").Replace("\\n", "\n"),
															CGlobals.APPLICATION_NAME,
															MessageBoxButtons.OK,
															MessageBoxIcon.Error);
                    SetNavButtons(NavigationButtons.BACK);
                }
            }
            else if (m_panel3.Visible)
            {
                // Second check: the selected database must be a valid MA2 database before its
                // email contents are examined.
                m_lDBCheck.Text     = CMain.Resource.GetString("VerifyingDB");
                
                this.Cursor         = Cursors.WaitCursor;
                SetNavButtons(NavigationButtons.DISABLE);
                // Same credential rule as step 2, now with the trimmed database name and ma2 true.
                bool bValid         = ValidSqlConnection(m_cmbSQLServer.Text, m_rbSQLLogin.Checked?m_tbUserID.Text:null, m_tbPassword.Text, m_cmbMA2DB.Text.Trim(), true);
                this.Cursor         = Cursors.Default;

                if (bValid)
                {
                    // Status text shown while ContainsEmails runs, which also blocks the UI
                    // thread.
                    m_lDBCheck.Text     = CMain.Resource.GetString("Verifying") + " " + m_cmbMA2DB.Text.Trim() + " " + CMain.Resource.GetString("Upgraded");
                    
                    this.Cursor         = Cursors.WaitCursor;
                    ValidateMA2.ReturnResult    val = MA2AlreadyUpgraded(m_cmbSQLServer.Text, m_rbSQLLogin.Checked?m_tbUserID.Text:null, m_tbPassword.Text, m_cmbMA2DB.Text.Trim(), true);
                    this.Cursor                 = Cursors.Default;

                    // Each ReturnResult leads to a different button state, and only OK or a
                    // successful re-export preparation moves on to step 4.
                    switch(val)
                    {
                        // A failed check ends the wizard: the buttons switch to Finish and only
                        // Cancel is left.
                        case ValidateMA2.ReturnResult.Failed:
                            m_lDBCheck.Text     = CGlobals.VALIDATION_FAILED;
                            SetNavButtons(NavigationButtons.NONE);
                            break;

                        case ValidateMA2.ReturnResult.OK:
                            SetTab(4);
                            m_lDBCheck.Text = "";
                            SetNavButtons(NavigationButtons.BOTH);
                            break;

                        // A database with no emails cannot go forward, so only Back stays enabled.
                        case ValidateMA2.ReturnResult.NoEmails:
                            m_lDBCheck.Text     = CGlobals.NO_EMAILS;
                            SetNavButtons(NavigationButtons.BACK);
                            break;

                        // The database was exported before, so the user is asked whether to export
                        // it again.
                        case ValidateMA2.ReturnResult.AlreadyUpgraded:
                            SetNavButtons(NavigationButtons.BOTH);
							DialogResult    dr              = LANDETRO.Common.Win.Localization.MessageBox.Show(	this,
                                                                                                            "'" + m_cmbMA2DB.Text.Trim() + "' " + CMain.Resource.GetString("AlreadyExported").Replace("\\n", "\n"),
																											CGlobals.APPLICATION_NAME,
																											MessageBoxButtons.YesNo,
																											MessageBoxIcon.Question);
                            // Answering Yes deletes the completed index list through MA2Prepare
                            // and moves to step 4; if that fails, the user stays here with Back
                            // only.
                            if (dr==DialogResult.Yes)
                            {
                                m_lDBCheck.Text     = CMain.Resource.GetString("PrepReExport");
                                if (MA2Prepare(m_cmbSQLServer.Text, m_rbSQLLogin.Checked?m_tbUserID.Text:null, m_tbPassword.Text, m_cmbMA2DB.Text.Trim(), true))
                                {
                                    SetTab(4);
                                    m_lDBCheck.Text = "";
                                }
                                else
                                {
                                    SetNavButtons(NavigationButtons.BACK);
                                    m_lDBCheck.Text = CMain.Resource.GetString("ErrorReExport");
                                }
                            }
                            else
                            {   
                                // Answering No leaves the already-exported notice on the step with
                                // only Back enabled.
                                m_lDBCheck.Text     = "'" + m_cmbMA2DB.Text.Trim() + "' " + CMain.Resource.GetString("AlreadyExported").Replace("\\n", "\n");
                                SetNavButtons(NavigationButtons.BACK);
                            }
                            break;
                    }
                }
                else
                {
                    // An invalid database is reported both in the status label and in a message
                    // box; the user stays on step 3 with Back only.
                    m_lDBCheck.Text                 = "'" + m_cmbMA2DB.Text.Trim() + "' " + CMain.Resource.GetString("NotValidDB");
					LANDETRO.Common.Win.Localization.MessageBox.Show(	this,
															"'" + m_cmbMA2DB.Text + "' " + CMain.Resource.GetString("NotValidDBSelect").Replace("\\n", "\n"),
															CGlobals.APPLICATION_NAME,
															MessageBoxButtons.OK,
															MessageBoxIcon.Error);
                    SetNavButtons(NavigationButtons.BACK);
                }
            }
            else if (m_panel4.Visible)
            {
                // A blank path does nothing here; UpdateButtonState normally keeps Next disabled
                // in that case anyway.
                if (m_tbSPF.Text.Trim().CompareTo(String.Empty)!=0)
                {
                    try
                    {
                        // The try also covers SetTab(5), so an exception while starting the export
                        // is logged and shown instead of escaping the handler.
                        if (Directory.Exists(m_tbSPF.Text.Trim()))
                        {
                            SetTab(5);
                        }
                        else
                        {
                            string  sError  = "'" + m_tbSPF.Text.Trim() + "' " + CMain.Resource.GetString("NotFound");
                            CGlobals.ErrorMessage(this, sError);
                            SetNavButtons(NavigationButtons.BACK);
                        }
                    }
                    catch(Exception exp)
                    {
                        CGlobals.TraceError("SPF", exp.Message);
                        CGlobals.ErrorMessage(this, exp.Message);
                    }
                }
            }
            else if (m_panel5.Visible)
            {
                // Pause and resume are ignored while m_lFailed shows a failure count or lock text.
                if (m_lFailed.Text.Trim()==string.Empty)
                {
                    // The button text decides the action. For example, "&Pause" (in the current
                    // language) pauses the export and flips the button to Resume, and any other
                    // text resumes it.
                    if (m_btnNext.Text.CompareTo("&" + CMain.Resource.GetString("Pause")) == 0)
                    {
                        SetNavButtons(NavigationButtons.RESUME);
                        m_download.Pause();
                        this.Cursor = Cursors.Default;
                    }
                    else
                    {
                        SetNavButtons(NavigationButtons.PAUSE);
                        this.Cursor = Cursors.WaitCursor;
                        m_download.Resume();
                    }
                }
            }
        }

        // Move the previous migration step
        private void Event_m_btnBack_Click(object sender, System.EventArgs e)
        {
            // Moves back one step. The welcome step has no Back, and the last step leaves Back
            // disabled through the PAUSE, RESUME and NONE states.
            if (m_panel2.Visible)
            {
                SetTab(1);
            }
            else if (m_panel3.Visible)
            {
                SetTab(2);
            }
            else if (m_panel4.Visible)
            {
                // SetTab(3) may enable Next when a database name is present, so Next is switched
                // off again when the combo has no items.
                SetTab(3);
                // Check if there are migratable databases within the server
                CGlobals.Trace("Checking Count " + m_cmbMA2DB.Items.Count, "");
                if (m_cmbMA2DB.Items.Count == 0)
                {
	                CGlobals.Trace("Disabling Next Button ",""); 
                    m_btnNext.Enabled = false;
                }
            }
        }

        // Cancel button event
        private void Event_m_btnCancel_Click(object sender, System.EventArgs e)
        {
            // Close raises the Closing event, which saves the settings and stops any running
            // export.
            Close();
        }

        // Populate the database drop-down list
        private void Event_m_cmbMA2DB_DropDown(object sender, System.EventArgs e)
        {
            // Opening the drop-down queries the server again each time, so the list always
            // reflects the current server and credentials.
            PopulateDBList();
        }

        // Change the credentials
        private void Event_m_rbCredentials_CheckedChanged(object sender, System.EventArgs e)
        {
            // The fields are enabled first, then the navigation buttons are recomputed for the
            // visible step.
            SetCredentials();
            UpdateButtonState();
        }

        /// <summary>
        /// A shared handler for the folder, login, password and database controls; it ignores its
        /// arguments, so PopulateDBList calls it with nulls.
        /// </summary>
        private void Event_m_TextChanged(object sender, System.EventArgs e)
        {
            UpdateButtonState();
        }

        // Browse for the shared path
        private void Event_m_btnBrowse_Click(object sender, System.EventArgs e)
        {
            // Opens the folder browser at the typed path when there is one; otherwise the dialog
            // keeps its previous or default folder.
            if (m_tbSPF.Text.Trim().CompareTo(String.Empty)!=0)
            {
                m_fbdShare.SelectedPath = m_tbSPF.Text.Trim();
            }
            // The text box changes only on OK, and that change fires Event_m_TextChanged to update
            // the buttons.
            if (m_fbdShare.ShowDialog(this)==DialogResult.OK)
            {
                m_tbSPF.Text            = m_fbdShare.SelectedPath;
            }
        }

        // Update the UI on each timer tick
        private void Event_m_timerUpdateUI_Tick(object sender, System.EventArgs e)
        {
            // Each tick maps the exporter's State to the buttons, the counter text and the
            // progress bar.
            long    total           = 0;
            int     percentage      = 0;
            
            switch(m_download.State)
            {
                // On Finish, the buttons switch to Finish, the final counts are shown and the
                // timer stops, so this case runs only once.
                case CGlobals.StateEnumeration.Finish:
                    SetNavButtons(NavigationButtons.NONE);
                    // A non-zero failure count is written to m_lFailed, which also turns off pause
                    // and resume in the Next handler.
                    if (m_download.FailedCount > 0)
                        m_lFailed.Text      = System.String.Format(CGlobals.DB_MIGRATE_FINISH_ERROR, m_download.FailedCount);
                    total               = m_download.Total;
                    m_lDownload.Text    = m_download.DownloadCount + CMain.Resource.GetString("EmailsRead") + total;
                    if( total > 0 )
                    {
                        // The value is rounded by Convert.ToInt32. For example, 150 read of 400
                        // gives 0.25 × 150 = 37.5, which becomes 38; any result above 100 is
                        // capped at 100.
                        percentage              = Convert.ToInt32((100.0 / total) * m_download.DownloadCount);
                        m_pbDownload.Value      = (percentage > 100 )?100:percentage;
                    }
                    else
                        m_pbDownload.Value      = 0;
                    // Stopping the timer here keeps later ticks from resetting the Finish buttons.
                    m_timerUpdateUI.Enabled     = false;
                    this.Cursor                 = Cursors.Default;
                    break;

                // The export is running: only the counter and the bar are refreshed, and the
                // buttons are left as the user set them.
                case CGlobals.StateEnumeration.Download:
                    total               = m_download.Total;
                    m_lDownload.Text    = m_download.DownloadCount + CMain.Resource.GetString("EmailsRead") + total;
                    if( total > 0 )
                    {
                        percentage              = Convert.ToInt32((100.0 / total) * m_download.DownloadCount);
                        m_pbDownload.Value      = (percentage > 100 )?100:percentage;
                    }
                    else
                        m_pbDownload.Value      = 0;
                    break;

                // While locked, the text of stop.lck in the shared folder is read on every tick
                // and shown, and navigation is disabled.
                case CGlobals.StateEnumeration.Lock:
                    m_lFailed.Text       = CGlobals.ReadStopLck(Path.Combine(m_download.SPF, LOCK));
                    SetNavButtons(NavigationButtons.DISABLE);
                    total               = m_download.Total;
                    m_lDownload.Text    = m_download.DownloadCount + CMain.Resource.GetString("EmailsRead") + total;
                    if( total > 0 )
                    {
                        percentage              = Convert.ToInt32((100.0 / total) * m_download.DownloadCount);
                        m_pbDownload.Value      = (percentage > 100 )?100:percentage;
                    }
                    else
                        m_pbDownload.Value      = 0;
                    break;

                // State None clears the lock message and sets the button back to Pause on every
                // tick in this state.
                case CGlobals.StateEnumeration.None:
                    m_lFailed.Text       = "";
                    SetNavButtons(NavigationButtons.PAUSE);
                    break;
            }
        }

        //--- Handles the KEYDOWN event in the password field
        private void Event_m_tbPassword_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Pressing Enter in the password box acts like clicking Next, so step 2 can be
            // confirmed straight from the keyboard.
            if (e.KeyCode==Keys.Enter)
            {
                m_btnNext.PerformClick();
            }
        }

        /// <summary>
        /// Wired to TextChanged, so every edit of the server name clears the database list, which
        /// belonged to the previous server.
        /// </summary>
        private void Event_m_cmbSQLServer_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            m_cmbMA2DB.Items.Clear();
            if (m_cmbSQLServer.Text.Trim().CompareTo(string.Empty)==0)
            {
                // A blank server name leaves only Back enabled; any text enables both buttons.
                SetNavButtons(NavigationButtons.BACK);
            }
            else
            {
                SetNavButtons(NavigationButtons.BOTH);
            }
        }
    }
}
