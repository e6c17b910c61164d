/*
 * Runs a five-page wizard that collects a SQL Server, a login, a database and a folder, checks
 * each choice, and then runs an export on a background thread while showing its progress. Each
 * page is a panel, and the page in use is whichever panel is Visible. SetTab, ShowPanel,
 * SetNavButtons and SetPath switch pages and keep the buttons and the left-hand step list in step
 * with each other. Settings are loaded from CConfig in the constructor and written back when the
 * form closes. The last page hands its work to a CEmailDownload object started from a worker
 * thread, and a UI timer polls that object's State to update the counts, the progress bar and the
 * buttons.
 */
using System.Collections.Generic;
using LANDETRO.Common.Win.Localization;
using System.IO;
using System.Windows.Forms;
using MEExport.Classes;
using System.Threading;
using System.Diagnostics;
using System.Data.SqlClient;
using System.Text;
using WELBETRA.Utils;
using System;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Drawing;

namespace MEExport.Forms
{
	/// <summary>
	/// Summary description for FrmMain.
	/// </summary>
	public class FrmMain : System.Windows.Forms.Form
	{
        /// <summary>
        /// Bottom strip holding Back, Next and Cancel. Their captions change only in SetNavButtons;
        /// Next's Enabled state is also cleared directly in the Next and Back handlers when no
        /// database is listed.
        /// </summary>
        private System.Windows.Forms.Panel m_pBottom;
        private System.Windows.Forms.Button m_btnCancel;
        private System.Windows.Forms.Button m_btnNext;
        private System.Windows.Forms.Button m_btnBack;
        /// <summary>
        /// Left strip with the five step labels, which SetPath fills and bolds for the page in use.
        /// </summary>
        private System.Windows.Forms.Panel m_pLeft;
        private System.Windows.Forms.Label m_label1;
        private System.Windows.Forms.Label m_label2;
        private System.Windows.Forms.Label m_label3;
        private System.Windows.Forms.Label m_label4;
        private System.Windows.Forms.Label m_label5;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
        private System.ComponentModel.IContainer components;
        private LocalizationProvider localizationProvider1;

        /// <summary>
        /// Persisted settings: read into the controls by the constructor and written back in
        /// Event_FrmMain_Closing.
        /// </summary>
        private CConfig			    m_config;
        /// <summary>
        /// Polls m_download on the UI thread while the export runs. It is enabled on page 5 and
        /// turns itself off when the state reaches Finish.
        /// </summary>
        private System.Windows.Forms.Timer m_timerUpdateUI;

        private System.Windows.Forms.FolderBrowserDialog m_fbdShare;
        /// <summary>
        /// File name looked up inside the export folder when the export reports the Lock state; its
        /// text is shown in m_lFailed.
        /// </summary>
        private const string		LOCK = "stop.lck";
        /// <summary>
        /// The five wizard pages, numbered 1 to 5 in SetTab and ShowPanel. Only one is shown at a
        /// time, and the Next and Back handlers find the current page by testing Visible in panel
        /// order.
        /// </summary>
        private System.Windows.Forms.Panel m_panel1;
        private System.Windows.Forms.Panel m_panel5;
        private System.Windows.Forms.Panel m_panel3;
        private System.Windows.Forms.Panel m_panel2;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.ComboBox m_cmbSqlServer;
        private System.Windows.Forms.Label m_lSQLCheck;
        private System.Windows.Forms.Label m_lMA2Server;
        private System.Windows.Forms.Label m_lMA2Config;
        private System.Windows.Forms.GroupBox m_gbSQLAuthentication;
        private System.Windows.Forms.TextBox m_tbPassword;
        private System.Windows.Forms.TextBox m_tbUserID;
        private System.Windows.Forms.Label m_lPassword;
        private System.Windows.Forms.Label m_lLoginID;
        private System.Windows.Forms.RadioButton m_rbSQLLogin;
        private System.Windows.Forms.RadioButton m_rbWindowsLogin;
        private System.Windows.Forms.Label m_lDBCheck;
        private System.Windows.Forms.ComboBox m_cmbMEDB;
        private System.Windows.Forms.Button m_btnBrowse;
        private System.Windows.Forms.TextBox m_tbSPF;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label m_lFailed;
		private System.Windows.Forms.ProgressBar m_pbDownload;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.Label m_lDownload;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.Panel m_panel4;
        /// <summary>
        /// Export worker shared between threads. Download configures and starts it on the worker
        /// thread; UI handlers pause, resume and stop it; the timer reads its state and counts.
        /// </summary>
        private CEmailDownload m_download;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label10;

		#region Constructors

		/// <summary>
		/// Initializes a new instance of <see cref="FrmMain"/>.
		/// </summary>
        public FrmMain(string cultureName)
		{
			// InitializeComponent runs first so that the controls exist, and so that the form is
			// registered with localizationProvider1 through AddForm before ApplyCulture is called.
			InitializeComponent();

            localizationProvider1.ApplyCulture("MAR6", cultureName);

            Text = CGlobals.APPLICATION_NAME;
            // The server combo is filled by enumeration first; the saved server name assigned
            // below then sits in its text whether or not the enumeration found it.
            GetSQLDetails(m_cmbSqlServer);
            m_config = new CConfig();

            // SQL page
            m_cmbSqlServer.Text = m_config.Settings.meserver;
            // Assigning the server text above raised TextChanged, which cleared m_cmbMEDB's items
            // and set the buttons; that is why the database list is rebuilt below and SetTab(1)
            // comes last. Assigning Checked here raises CheckedChanged whenever it differs from
            // the designer default (Windows login checked), so SetCredentials matches the saved
            // choice.
            m_rbWindowsLogin.Checked = !m_config.Settings.mesqlCredentials;
            m_rbSQLLogin.Checked = m_config.Settings.mesqlCredentials;
            m_tbUserID.Text = m_config.Settings.meuser;

            // SPF
            if ( Directory.Exists( m_config.Settings.spf ) )
                m_tbSPF.Text = m_config.Settings.spf;
            else
                m_tbSPF.Text = string.Empty;

            // Database page
            m_cmbMEDB.Items.Clear();
            // Only the saved database is listed for now; PopulateDBList fetches the full list from
            // the server when the drop-down opens. An empty name adds no item, so Items.Count
            // stays 0 and the page 2 Next handler disables Next on page 3.
            if ( m_config.Settings.medb != string.Empty )
                m_cmbMEDB.Items.Add( m_config.Settings.medb );

            // The text is set while the combo is still editable. Switching to DropDownList
            // afterwards limits the user to names that are in the list.
            m_cmbMEDB.Text = m_config.Settings.medb;
            m_cmbMEDB.DropDownStyle = ComboBoxStyle.DropDownList;
            
            // statistics
            m_lDownload.Text = CGlobals.STATISTICS_NA;

            // Fixed window size in pixels. ShowPanel places each page panel inside it at (144, 8)
            // with a size of 400 x 310.
            this.Size = new Size( 504, 387 );

            // Create backup object
            m_download = new CEmailDownload();

            // A missing UIUpdate key converts to 0, which the Interval setter rejects, and a
            // non-numeric value fails in Convert. In either case the exception is swallowed and
            // the 300 ms set in InitializeComponent stays.
            try
            {
                m_timerUpdateUI.Interval = Convert.ToInt32( ConfigurationSettings.AppSettings.Get( "UIUpdate" ) );
            }
            catch
            {
            }

            // Status labels start empty. The page 5 Next branch only pauses or resumes while
            // m_lFailed is blank.
            m_lSQLCheck.Text	= "";
            m_lDBCheck.Text		= "";
            m_lFailed.Text		= "";

            // set sheet 1
            SetTab( 1 );
        }

		#endregion // Constructors

		#region Methods

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only managed disposal frees components, the container that owns the timer and the
			// localization provider. base.Dispose then disposes the form and its controls.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

        /// <summary>
        /// Designer-generated code that creates the controls, applies layout and text from the
        /// form's resources and wires every event handler. Layout is suspended while the controls
        /// are added and resumed at the end. m_cmbSqlServer's TextChanged, rather than
        /// SelectedIndexChanged, is wired to Event_m_cmbSqlServer_SelectedIndexChanged, so that
        /// handler runs on each edit of the server text.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(
                typeof(FrmMain));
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
            this.m_timerUpdateUI = new System.Windows.Forms.Timer(this.components);
            this.m_fbdShare = new System.Windows.Forms.FolderBrowserDialog();
            this.m_panel1 = new System.Windows.Forms.Panel();
            this.label6 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.m_panel5 = new System.Windows.Forms.Panel();
            this.m_lFailed = new System.Windows.Forms.Label();
            this.m_pbDownload = new System.Windows.Forms.ProgressBar();
            this.label16 = new System.Windows.Forms.Label();
            this.m_lDownload = new System.Windows.Forms.Label();
            this.label15 = new System.Windows.Forms.Label();
            this.m_panel4 = new System.Windows.Forms.Panel();
            this.label3 = new System.Windows.Forms.Label();
            this.m_btnBrowse = new System.Windows.Forms.Button();
            this.m_tbSPF = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.m_panel3 = new System.Windows.Forms.Panel();
            this.label5 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.m_lDBCheck = new System.Windows.Forms.Label();
            this.m_cmbMEDB = new System.Windows.Forms.ComboBox();
            this.m_cmbSqlServer = new System.Windows.Forms.ComboBox();
            this.m_panel2 = new System.Windows.Forms.Panel();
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
            this.localizationProvider1 = new LANDETRO.Common.Win.Localization.LocalizationProvider(this.components);
            this.m_pBottom.SuspendLayout();
            this.m_pLeft.SuspendLayout();
            this.m_panel1.SuspendLayout();
            this.m_panel5.SuspendLayout();
            this.m_panel4.SuspendLayout();
            this.m_panel3.SuspendLayout();
            this.m_panel2.SuspendLayout();
            this.m_gbSQLAuthentication.SuspendLayout();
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
            this.m_panel1.Controls.Add(this.label6);
            this.m_panel1.Controls.Add(this.label4);
            this.m_panel1.Controls.Add(this.label9);
            this.m_panel1.Controls.Add(this.label8);
            resources.ApplyResources(this.m_panel1, "m_panel1");
            this.m_panel1.Name = "m_panel1";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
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
            // m_panel5
            // 
            this.m_panel5.Controls.Add(this.m_lFailed);
            this.m_panel5.Controls.Add(this.m_pbDownload);
            this.m_panel5.Controls.Add(this.label16);
            this.m_panel5.Controls.Add(this.m_lDownload);
            this.m_panel5.Controls.Add(this.label15);
            resources.ApplyResources(this.m_panel5, "m_panel5");
            this.m_panel5.Name = "m_panel5";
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
            // m_panel4
            // 
            this.m_panel4.Controls.Add(this.label3);
            this.m_panel4.Controls.Add(this.m_btnBrowse);
            this.m_panel4.Controls.Add(this.m_tbSPF);
            this.m_panel4.Controls.Add(this.label2);
            this.m_panel4.Controls.Add(this.label1);
            resources.ApplyResources(this.m_panel4, "m_panel4");
            this.m_panel4.Name = "m_panel4";
            // 
            // label3
            // 
            this.label3.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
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
            // m_panel3
            // 
            this.m_panel3.Controls.Add(this.label5);
            this.m_panel3.Controls.Add(this.label7);
            this.m_panel3.Controls.Add(this.label10);
            this.m_panel3.Controls.Add(this.m_lDBCheck);
            this.m_panel3.Controls.Add(this.m_cmbMEDB);
            resources.ApplyResources(this.m_panel3, "m_panel3");
            this.m_panel3.Name = "m_panel3";
            // 
            // label5
            // 
            this.label5.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.label7.Name = "label7";
            // 
            // label10
            // 
            this.label10.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.label10, "label10");
            this.label10.Name = "label10";
            // 
            // m_lDBCheck
            // 
            this.m_lDBCheck.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.m_lDBCheck, "m_lDBCheck");
            this.m_lDBCheck.Name = "m_lDBCheck";
            // 
            // m_cmbMEDB
            // 
            resources.ApplyResources(this.m_cmbMEDB, "m_cmbMEDB");
            this.m_cmbMEDB.Name = "m_cmbMEDB";
            this.m_cmbMEDB.Sorted = true;
            this.m_cmbMEDB.SelectedIndexChanged += new System.EventHandler(this.Event_m_TextChanged);
            this.m_cmbMEDB.TextChanged += new System.EventHandler(this.Event_m_TextChanged);
            this.m_cmbMEDB.DropDown += new System.EventHandler(this.Event_m_cmbMEDB_DropDown);
            // 
            // m_cmbSqlServer
            // 
            resources.ApplyResources(this.m_cmbSqlServer, "m_cmbSqlServer");
            this.m_cmbSqlServer.Name = "m_cmbSqlServer";
            this.m_cmbSqlServer.TextChanged += new System.EventHandler(this.Event_m_cmbSqlServer_SelectedIndexChanged);
            // 
            // m_panel2
            // 
            this.m_panel2.Controls.Add(this.m_cmbSqlServer);
            this.m_panel2.Controls.Add(this.m_lSQLCheck);
            this.m_panel2.Controls.Add(this.m_lMA2Server);
            this.m_panel2.Controls.Add(this.m_lMA2Config);
            this.m_panel2.Controls.Add(this.m_gbSQLAuthentication);
            resources.ApplyResources(this.m_panel2, "m_panel2");
            this.m_panel2.Name = "m_panel2";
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
            // localizationProvider1
            // 
            this.localizationProvider1.AddForm(this);
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.m_panel5);
            this.Controls.Add(this.m_panel4);
            this.Controls.Add(this.m_panel3);
            this.Controls.Add(this.m_panel2);
            this.Controls.Add(this.m_panel1);
            this.Controls.Add(this.m_pLeft);
            this.Controls.Add(this.m_pBottom);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.MaximizeBox = false;
            this.Name = "FrmMain";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.Event_FrmMain_Closing);
            this.m_pBottom.ResumeLayout(false);
            this.m_pLeft.ResumeLayout(false);
            this.m_panel1.ResumeLayout(false);
            this.m_panel5.ResumeLayout(false);
            this.m_panel5.PerformLayout();
            this.m_panel4.ResumeLayout(false);
            this.m_panel4.PerformLayout();
            this.m_panel3.ResumeLayout(false);
            this.m_panel3.PerformLayout();
            this.m_panel2.ResumeLayout(false);
            this.m_panel2.PerformLayout();
            this.m_gbSQLAuthentication.ResumeLayout(false);
            this.m_gbSQLAuthentication.PerformLayout();
            this.ResumeLayout(false);

		}

		#region Miscellaneous

        /// <summary>
        /// Button layouts for SetNavButtons. BOTH has no case there and falls to the default, which
        /// enables Back and Next. PAUSE and RESUME relabel Next instead of moving between pages.
        /// </summary>
        private enum NavigationButtons
        {
            BACK = 0,
            NEXT,
            BOTH,
            NONE,
            DISABLE,
            PAUSE,
            RESUME
        }

        /// <summary>
        /// Sets whether Back and Next are enabled and sets the Next and Cancel captions for one
        /// layout. Captions carry a leading &amp; as the access-key marker. The page 5 Next branch
        /// compares Next's text with "&amp;" plus the Pause string to choose between pausing and
        /// resuming, so the caption doubles as state.
        /// </summary>
        private void SetNavButtons( NavigationButtons buttons )
        {
            switch ( buttons )
            {
                case NavigationButtons.BACK:

                    m_btnBack.Enabled = true;
                    m_btnNext.Enabled = false;
                    m_btnNext.Text	= "&" + CMain.Resource.GetString( "Next" ) + ">";
                    m_btnCancel.Text	= "&" + CMain.Resource.GetString( "Cancel" );
                    break;

                case NavigationButtons.NEXT:
                    
                    m_btnBack.Enabled = false;
                    m_btnNext.Enabled = true;
                    m_btnNext.Text	= "&" + CMain.Resource.GetString( "Next" ) + ">";
                    m_btnCancel.Text	= "&" + CMain.Resource.GetString( "Cancel" );
                    break;

                case NavigationButtons.NONE:

                    m_btnNext.Text	= "&" + CMain.Resource.GetString( "Next" ) + ">";
                    m_btnBack.Enabled = false;
                    m_btnNext.Enabled = false;
                    // NONE is the end state: both navigation buttons are off and Cancel is
                    // relabelled Finish, so the only way on is to close the form.
                    m_btnCancel.Text	= "&" + CMain.Resource.GetString( "Finish" );
                    break;

                // DISABLE matches NONE except that Cancel keeps its Cancel caption. It is used
                // while a blocking check runs and when the export reports Lock.
                case NavigationButtons.DISABLE:
                    
                    m_btnNext.Text	= "&" + CMain.Resource.GetString( "Next" ) + ">";
                    m_btnBack.Enabled = false;
                    m_btnNext.Enabled = false;
                    m_btnCancel.Text	= "&" + CMain.Resource.GetString( "Cancel" );
                    break;

                case NavigationButtons.PAUSE:
                    
                    m_btnBack.Enabled	= false;
                    m_btnNext.Enabled	= true;
                    m_btnNext.Text		= "&" + CMain.Resource.GetString( "Pause" );
                    m_btnCancel.Text	= "&" + CMain.Resource.GetString( "Cancel" );
                    break;

                case NavigationButtons.RESUME:
                    
                    m_btnBack.Enabled	= false;
                    m_btnNext.Enabled	= true;
                    m_btnNext.Text		= "&" + CMain.Resource.GetString( "Resume" );
                    m_btnCancel.Text	= "&" + CMain.Resource.GetString( "Cancel" );
                    break;

                // Reached by BOTH, the only member without its own case.
                default:    
                    
                    m_btnBack.Enabled	= true;
                    m_btnNext.Enabled	= true;
                    m_btnNext.Text		= "&" + CMain.Resource.GetString( "Next" ) + ">";
                    m_btnCancel.Text	= "&" + CMain.Resource.GetString( "Cancel" );
                    break;
            }
		}

        /// <summary>
        /// Hides all five panels first, then places and shows the one asked for. An index outside 1
        /// to 5 leaves every page hidden, and the Next and Back handlers then do nothing because
        /// they act only on a visible panel.
        /// </summary>
        private void ShowPanel( int index )
        {
            m_panel1.Visible = false;
            m_panel2.Visible = false;
            m_panel3.Visible = false;
            m_panel4.Visible = false;
            m_panel5.Visible = false;
            switch ( index )
            {
                case 1:
                    m_panel1.Location = new Point( 144, 8 );
                    m_panel1.Size = new Size( 400, 310 );
                    m_panel1.Visible = true;
                    break;

                case 2:
                    m_panel2.Location = new Point( 144, 8 );
                    m_panel2.Size = new Size( 400, 310 );
                    m_panel2.Visible = true;
                    break;

                case 3:
                    m_panel3.Location = new Point( 144, 8 );
                    m_panel3.Size = new Size( 400, 310 );
                    m_panel3.Visible = true;
                    break;

                case 4:
                    m_panel4.Location = new Point( 144, 8 );
                    m_panel4.Size = new Size( 400, 310 );
                    m_panel4.Visible = true;
                    break;

                case 5:
                    m_panel5.Location = new Point( 144, 8 );
                    m_panel5.Size = new Size( 400, 310 );
                    m_panel5.Visible = true;
                    break;
            }
        }

        /// <summary>
        /// Moves the wizard to page index: shows the panel, sets the buttons, updates the step list
        /// and gives focus to a button. Pages 2 to 4 let UpdateButtonState decide Next from the
        /// page's field; callers on the Next path then override this with SetNavButtons(BOTH).
        /// </summary>
        private void SetTab(int index)
        {
            switch ( index )
            {
                case 1: //Welcome
                    ShowPanel( 1 );

                    SetNavButtons( NavigationButtons.NEXT );
                    break;

                case 2: //SQL Server
                    ShowPanel( 2 );

                    // Clears the result of any earlier server check when the page is shown again.
                    m_lSQLCheck.Text = "";

                    UpdateButtonState();
                    break;

                case 3: // Database page
                    ShowPanel( 3 );

                    UpdateButtonState();
                    break;

                case 4: // Export page
                    ShowPanel( 4 );

                    UpdateButtonState();
                    break;

                case 5: // Download
                    ShowPanel( 5 );

                    SetNavButtons( NavigationButtons.PAUSE );

                    // Download later sets SPF again from the same control, and it replaces the
                    // empty ConnectionString with the built one before calling Start.
                    m_download.SPF              = m_tbSPF.Text.Trim();
                    m_download.ConnectionString = "";

                    // The timer is enabled before the worker thread starts, so polling of
                    // m_download.State can begin before Start has been called.
                    m_timerUpdateUI.Enabled     = true;
                    Cursor                      = System.Windows.Forms.Cursors.WaitCursor;

                    // The export runs on its own thread so the wizard keeps responding. Download
                    // reads the server, login, database and folder from the controls on the UI thread.
                    // PAUSE, RESUME, DISABLE and NONE all disable Back, so those pages are not
                    // reopened while it runs.
                    Thread thread               = new Thread( new ThreadStart( Download ) );
                    thread.Name                 = "Download thread";
                    thread.Start();
                    break;
            }

            // The step list is refreshed before focus is chosen. Focus goes to the first enabled
            // button of Next, Back and Cancel, so the keyboard default matches what the page
            // allows.
            SetPath( index );

            // make sure 1 btn is selected
            if ( m_btnNext.Enabled )
                m_btnNext.Select();
            else if ( m_btnBack.Enabled )
                m_btnBack.Select();
            else
                m_btnCancel.Select();
		}

        /// <summary>
        /// Updates the left-hand step list. For pages 1 to 5, all five labels get their localized
        /// text in regular weight, and then the current page's label is made bold; for example,
        /// index 3 leaves steps 1, 2, 4 and 5 regular and makes SelectingDB bold. Any other index
        /// hides the list.
        /// </summary>
        private void SetPath( int index )
        {
            // set defaults
            switch ( index )
            {
                case 1:
                case 2:
                case 3:
                case 4:
                case 5:
                    m_label1.Text = CMain.Resource.GetString( "Welcome" );
                    m_label1.Visible = true;
                    m_label1.Font = new Font( "Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ( (Byte)( 0 ) ) );
                    m_label2.Text = CMain.Resource.GetString( "SpecifyingSQLServer" );
                    m_label2.Visible = true;
                    m_label2.Font = new Font( "Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ( (Byte)( 0 ) ) );
                    m_label3.Text = CMain.Resource.GetString( "SelectingDB" );
                    m_label3.Visible = true;
                    m_label3.Font = new Font( "Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ( (Byte)( 0 ) ) );
                    m_label4.Text = CMain.Resource.GetString( "SelectingExport" );
                    m_label4.Visible = true;
                    m_label4.Font = new Font( "Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ( (Byte)( 0 ) ) );
                    m_label5.Text = CMain.Resource.GetString( "Exporting" );
                    m_label5.Visible = true;
                    m_label5.Font = new Font( "Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ( (Byte)( 0 ) ) );

                    break;

                default:
                    
                    m_label1.Visible = false;
                    m_label2.Visible = false;
                    m_label3.Visible = false;
                    m_label4.Visible = false;
                    m_label5.Visible = false;
                    break;
            }

            // set bold
            switch ( index )
            {
                case 1:
                    m_label1.Font = new Font( "Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ( (Byte)( 0 ) ) );
                    break;
                case 2:
                    m_label2.Font = new Font( "Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ( (Byte)( 0 ) ) );
                    break;
                case 3:
                    m_label3.Font = new Font( "Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ( (Byte)( 0 ) ) );
                    break;
                case 4:
                    m_label4.Font = new Font( "Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ( (Byte)( 0 ) ) );
                    break;
                case 5:
                    m_label5.Font = new Font( "Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ( (Byte)( 0 ) ) );
                    break;
            }
        }

        /// <summary>
        /// Add all MA2 sql servers to the combo box
        /// </summary>
        /// <param name="cmbSqlServer"></param>
        private void GetSQLDetails( ComboBox cmbSqlServer )
        {
            CGlobals.Trace( "GetSqlDetails()", "" );

            SQLInfoEnumerator enumerator = new SQLInfoEnumerator();
            try
            {
                // Clearing happens inside the try, so a failed enumeration leaves the list empty
                // and only a trace line records why. The constructor carries on in either case.
                cmbSqlServer.Items.Clear();
                cmbSqlServer.Items.AddRange( enumerator.EnumerateSQLServers() );

                CGlobals.Trace( "GetSqlDetails()", string.Format( "Servers found: {0}",
                    cmbSqlServer.Items.Count ) );
            }
            catch ( Exception ex )
            {
                CGlobals.Trace( "GetSqlDetails()", string.Format( "Failed to get list of sql servers. {0}", ex.Message ) );
            }
        }

        /// <summary>
        /// Rebuilds the database list from the server named on page 2 each time the drop-down
        /// opens. For Windows login, CDBList gets null for both user and password; an empty server
        /// name just empties the list. The current name is saved first and put back afterwards,
        /// because clearing Items also clears the combo's selection.
        /// </summary>
        private void PopulateDBList()
        {
            Cursor = System.Windows.Forms.Cursors.WaitCursor;

            string mdbName = m_cmbMEDB.Text;

            // step 1
            if ( m_cmbSqlServer.Text.Trim() != "" )
            {
                CDBList dbList = new CDBList(
                    m_cmbSqlServer.Text,
                    m_rbWindowsLogin.Checked ? null : m_tbUserID.Text.Trim(),
                    m_rbWindowsLogin.Checked ? null : m_tbPassword.Text.Trim() );

                // Replaces the items. A null Databases result leaves the list empty.
                m_cmbMEDB.Items.Clear();

                // add all databases
                if ( dbList.Databases != null )
                    m_cmbMEDB.Items.AddRange( dbList.Databases );
            }
            else
            {
                m_cmbMEDB.Items.Clear();
            }

            m_cmbMEDB.Text = mdbName;

            // Called with a null sender and null args to re-run UpdateButtonState after the list
            // and the text have changed.
            Event_m_TextChanged( null, null );

            Cursor = System.Windows.Forms.Cursors.Default;
        }

        /// <summary>
        /// The login ID and password fields, and their labels, are enabled only while SQL login is
        /// chosen.
        /// </summary>
        private void SetCredentials()
        {
            m_tbUserID.Enabled = m_rbSQLLogin.Checked;
            m_tbPassword.Enabled = m_rbSQLLogin.Checked;
            m_lLoginID.Enabled = m_rbSQLLogin.Checked;
            m_lPassword.Enabled = m_rbSQLLogin.Checked;
        }

        /// <summary>
        /// Each of these three helpers builds a fresh ValidateME from the same five arguments and
        /// returns the result of one call. The Next handler passes a null database with me false on
        /// page 2, and the chosen database with me true on page 3.
        /// </summary>
        private bool ValidSqlConnection( string server, string user, string password, string db, bool me )
        {
            ValidateME validate = new ValidateME( server, user, password, db, me );

            return validate.CheckConnection();
        }

        /// <summary>
        /// Returns ContainsEmails' result, which the page 3 handler maps to Failed, OK, NoEmails or
        /// AlreadyUpgraded.
        /// </summary>
        private ValidateME.ReturnResult MEAlreadyUpgraded( string server, string user, string password, string db, bool me )
        {
            ValidateME validate = new ValidateME( server, user, password, db, me );

            return validate.ContainsEmails();
        }

        /// <summary>
        /// Returns DeleteCompletedIndexList's result. It is called only after the user agrees to go
        /// on with an AlreadyUpgraded database.
        /// </summary>
        private bool MEPrepare( string server, string user, string password, string db, bool me )
        {
            ValidateME validate = new ValidateME( server, user, password, db, me );

            return validate.DeleteCompletedIndexList();
        }

        /// <summary>
        /// Decides Next for pages 2 to 4: BOTH when the visible page's own field has non-blank
        /// text, otherwise BACK. Because &amp;&amp; binds tighter than ||, each line pairs a panel
        /// with its field; on page 3, for example, a blank server name does not matter, only the
        /// database name. The welcome page is skipped because SetTab(1) sets NEXT itself.
        /// </summary>
        private void UpdateButtonState()
        {
            // allow user to click next
            if ( !m_panel1.Visible )
            {
                // check textboxe
                if ( m_panel2.Visible && m_cmbSqlServer.Text.Trim() != "" ||
                    m_panel3.Visible && m_cmbMEDB.Text.Trim() != "" ||
                    m_panel4.Visible && m_tbSPF.Text.Trim() != "" )
                    SetNavButtons( NavigationButtons.BOTH );
                else
                    SetNavButtons( NavigationButtons.BACK );
            }
        }

        /// <summary>
        /// Download messages
        /// </summary>
        private void Download()
        {
            // Runs on the worker thread started by SetTab(5). Control values are read through
            // Invoke, which runs the delegate on the UI thread and waits for it, so these locals
            // are filled before they are used below.
            string db = null, server = null, user = null, password = null, spf = null;
            bool windowsLogin = false;
            Invoke( (MethodInvoker)delegate
            {
                db = m_cmbMEDB.Text.Trim();
                server = m_cmbSqlServer.Text.Trim();
                user = m_tbUserID.Text.Trim();
                password = m_tbPassword.Text.Trim();
                spf = m_tbSPF.Text.Trim();
                windowsLogin = m_rbWindowsLogin.Checked;
            } );

            CGlobals.Trace( "Download() >> ", string.Format( "Downloading messages from {0}",
                db ) );

            // set export details
            m_download.SPF = spf;

            // setup connection string
            string connectionString = null;

            // SqlConnectionStringBuilder quotes each value, so names or passwords containing ';'
            // or '=' still form one valid string. Windows login sets Integrated Security=True and
            // leaves out user and password; SQL login sets User ID and Password instead.
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder.InitialCatalog = db;
            builder.DataSource = server;

            if ( windowsLogin )
            {
                builder.IntegratedSecurity = true;
            }
            else
            {
                builder.UserID = user;
                builder.Password = password;
            }

            connectionString = builder.ConnectionString;

            m_download.ConnectionString = connectionString;

            // The completed-index tables must exist before the export starts. If creating them
            // fails, the export is never started and an error is shown instead.
            if ( CreateCompletedIndexTable( connectionString ) )
            {
                // begin download
                m_download.Start();
            }
            else
            {
                // BeginInvoke posts the message and the button change to the UI thread without
                // waiting, and the worker thread then ends. NONE leaves only the Finish button
                // active.
                BeginInvoke( (MethodInvoker)delegate
                {
                    CGlobals.ErrorMessage( this, "An abnormal error is encounterd." );
                    SetNavButtons( NavigationButtons.NONE );
                } );
            }
        }

        /// <summary>
        /// Create new completed table.
        /// </summary>
        /// <returns></returns>
        private bool CreateCompletedIndexTable( string connectionString )
        {
            // Returns true only when both SQL batches run without a SqlException; such an
            // exception is traced and gives false. The connection and the command are closed and
            // disposed in finally whichever way the try ends.
            bool ret = false;

            CGlobals.Trace( "CreateCompletedIndexTable()", ">> Creating complete index tables..." );

            SqlConnection myConnection         = new SqlConnection( connectionString );
            SqlCommand myCommand               = new SqlCommand();

            // Create table if it does not exists.
            myCommand.CommandType              = CommandType.Text;
            // Creates CompletedIndexListIn and CompletedIndexListOut only when no user table
            // (sysobjects type 'U') of that name exists, so repeated runs keep the existing rows.
            // Both tables hold a float id as primary key and a one-character state defaulting to
            // ''.
            myCommand.CommandText              = @"-- =============================================
-- Create CompletedIndexList table if it does
-- not exists.
-- =============================================
IF NOT EXISTS(SELECT name
              FROM sysobjects 
              WHERE name = N'CompletedIndexListIn' 
              AND type = 'U')
     CREATE TABLE CompletedIndexListIn (
     id float NOT NULL PRIMARY KEY,
     state char(1) DEFAULT '');"
                                                         +
                                                         @" IF NOT EXISTS(SELECT name
              FROM sysobjects 
              WHERE name = N'CompletedIndexListOut' 
              AND type = 'U')
     CREATE TABLE CompletedIndexListOut (
     id float NOT NULL PRIMARY KEY,
     state char(1) DEFAULT '')";
            myCommand.Connection               = myConnection;

            try
            {
                myConnection.Open();

                myCommand.ExecuteNonQuery();

                CGlobals.Trace( "CreateCompletedIndexTable()", "<< Complete index table created." );

                CGlobals.Trace( "CreateCompletedIndexTable()", ">> Delete any empty state ids." );

                // Removes rows whose state is blank. For char(1), SQL Server pads the default ''
                // to one space and ignores trailing spaces when comparing, so rows left with the
                // default match state = '' and are deleted; rows with any other state character
                // stay.
                myCommand.CommandText = "delete from CompletedIndexListIn where state = ''; delete from CompletedIndexListOut where state = ''";
                myCommand.ExecuteNonQuery();

                CGlobals.Trace( "CreateCompletedIndexTable()", "<< Delete any empty state ids." );

                CGlobals.Trace( "CreateCompletedIndexTable()", ">> Checking remaining email count." );

                ret = true;
            }
            catch ( SqlException ex )
            {
                CGlobals.TraceError( "CreateCompletedIndexTable()", ex.Message );
            }
            finally
            {
                myConnection.Close();
                myConnection.Dispose();
                myCommand.Dispose();
            }

            return ret;
        }

		#endregion

		#region Events

        /// <summary>
        /// Saves the server, user, login type, database and folder to the config, then stops the
        /// export; the password box is not saved. Stop is called on every close, whatever page is
        /// showing.
        /// </summary>
        private void Event_FrmMain_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            m_config.Settings.medb            = m_cmbMEDB.Text.Trim();
            m_config.Settings.meserver        = m_cmbSqlServer.Text.Trim();
            m_config.Settings.meuser          = m_tbUserID.Text.Trim();
            m_config.Settings.mesqlCredentials = m_rbSQLLogin.Checked;
            m_config.Settings.spf             = m_tbSPF.Text.Trim();
            
            m_config.Write();

            // Stop the thread
            if ( m_download != null )
                m_download.Stop();
        }

        /// <summary>
        /// Acts on whichever page is visible, tested in order 1 to 5. The checks on pages 2 and 3
        /// run synchronously on the UI thread, so the buttons are set to DISABLE and the wait
        /// cursor is shown while they run. On page 5, while m_lFailed is blank, a Next caption of
        /// "&amp;" plus the Pause string means the export is running and is paused; any other
        /// caption resumes it.
        /// </summary>
        private void Event_m_btnNext_Click(object sender, System.EventArgs e)
        {
            if ( m_panel1.Visible )
            {
                SetTab( 2 );
            }
            else if ( m_panel2.Visible )
            {
                // sql server
                m_lSQLCheck.Text = CMain.Resource.GetString( "VerifyingSQL" );

                Cursor = System.Windows.Forms.Cursors.WaitCursor;
                SetNavButtons( NavigationButtons.DISABLE );
                // Page 2 checks only the server and the login. For SQL login the user ID is
                // passed; for Windows login null is passed.
                bool valid = ValidSqlConnection( m_cmbSqlServer.Text,
                    m_rbSQLLogin.Checked ? m_tbUserID.Text : null,
                    m_tbPassword.Text, null, false );
                Cursor = System.Windows.Forms.Cursors.Default;
                if ( valid )
                {
                    // SetTab(3) lets UpdateButtonState choose from the database text, and then
                    // BOTH overrides it. Next is switched off again when the list is empty. At
                    // this point the list holds at most the saved name, and any edit of the server
                    // text clears it, so after a server change the user must open the drop-down
                    // before going on.
                    SetTab( 3 );
                    m_lSQLCheck.Text = "";
                    SetNavButtons( NavigationButtons.BOTH );

                    CGlobals.Trace( "Checking Count " + m_cmbMEDB.Items.Count.ToString(), "" );

                    // disable next if now db's have been found
                    if ( m_cmbMEDB.Items.Count == 0 )
                    {
                        CGlobals.Trace( "Disabling Next Button ", "" );
                        m_btnNext.Enabled = false;
                    }
                }
                else
                {
                    m_lSQLCheck.Text = CMain.Resource.GetString( "VerificationFailed" );
                    LANDETRO.Common.Win.Localization.MessageBox.Show(
                        this,
                        CMain.Resource.GetString( "CannotCommunicate" ) + "'" + m_cmbSqlServer.Text + "'.\n" +
                        CMain.Resource.GetString( "TryDifferent" ),
                        CGlobals.APPLICATION_NAME,
                        MessageBoxButtons.OK, MessageBoxIcon.Error );
                    // Back only. Next comes back when the server text changes, because that
                    // handler sets BOTH for non-blank text.
                    SetNavButtons( NavigationButtons.BACK );
                }
            }
            else if ( m_panel3.Visible )
            {
                // ma2 database
                m_lDBCheck.Text = CMain.Resource.GetString( "VerifyingLANDETRO" );

                Cursor = System.Windows.Forms.Cursors.WaitCursor;
                SetNavButtons( NavigationButtons.DISABLE );
                // Page 3 repeats the connection check, this time with the chosen database and me
                // set to true, before asking ContainsEmails for its result.
                bool valid = ValidSqlConnection( m_cmbSqlServer.Text,
                    m_rbSQLLogin.Checked ? m_tbUserID.Text : null,
                    m_tbPassword.Text, m_cmbMEDB.Text.Trim(), true );
                Cursor = System.Windows.Forms.Cursors.Default;
                if ( valid )
                {
                    // verify wether the db has been upgraded before
                    m_lDBCheck.Text = CMain.Resource.GetString( "VerifyingIf" ) + m_cmbMEDB.Text.Trim() + " " + CMain.Resource.GetString( "HasUpgraded" );
                    Cursor = System.Windows.Forms.Cursors.WaitCursor;
                    ValidateME.ReturnResult retResult = MEAlreadyUpgraded( m_cmbSqlServer.Text,
                        m_rbSQLLogin.Checked ? m_tbUserID.Text : null,
                        m_tbPassword.Text, m_cmbMEDB.Text.Trim(), true );
                    Cursor = System.Windows.Forms.Cursors.Default;
                    switch ( retResult )
                    {
                        // Failed ends the wizard: NONE disables Back and Next and turns Cancel
                        // into Finish.
                        case ValidateME.ReturnResult.Failed:

                            m_lDBCheck.Text = CGlobals.VALIDATION_FAILED;

                            SetNavButtons( NavigationButtons.NONE );
                            break;

                        case ValidateME.ReturnResult.OK:

                            SetTab( 4 );
                            m_lDBCheck.Text = "";

                            SetNavButtons( NavigationButtons.BOTH );
                            break;

                        // NoEmails keeps the user on page 3 with only Back enabled. Editing the
                        // database text re-enables Next through UpdateButtonState.
                        case ValidateME.ReturnResult.NoEmails:

                            m_lDBCheck.Text = CGlobals.NO_EMAILS;

                            SetNavButtons( NavigationButtons.BACK );
                            break;

                        // AlreadyUpgraded asks before going on; the resource text's backslash-n
                        // pairs are turned into real line breaks for the message box. Yes calls
                        // MEPrepare and moves to page 4 only if it returns true. No, or a false
                        // result, leaves the user on page 3 with Back only.
                        case ValidateME.ReturnResult.AlreadyUpgraded:

                            // ask user wether they wish to continue
                            string warning = "'" + m_cmbMEDB.Text.Trim() + "' " + CMain.Resource.GetString( "ExportMessage" ).Replace( "\\n", "\n" );

                            if ( LANDETRO.Common.Win.Localization.MessageBox.Show(
                                this,
                                warning,
                                CGlobals.APPLICATION_NAME,
                                MessageBoxButtons.YesNo, MessageBoxIcon.Question ) == DialogResult.Yes )
                            {
                                m_lDBCheck.Text = CMain.Resource.GetString( "PreparingReExport" );

                                if ( MEPrepare( m_cmbSqlServer.Text,
                                    m_rbSQLLogin.Checked ? m_tbUserID.Text : null,
                                    m_tbPassword.Text, m_cmbMEDB.Text.Trim(), true ) )
                                {
                                    SetTab( 4 );
                                    m_lDBCheck.Text = "";

                                    SetNavButtons( NavigationButtons.BOTH );
                                }
                                else
                                {
                                    SetNavButtons( NavigationButtons.BACK );

                                    m_lDBCheck.Text = CMain.Resource.GetString( "ReExportError" );
                                }
                            }
                            else
                            {
                                m_lDBCheck.Text = "'" + m_cmbMEDB.Text.Trim() + "'" + CMain.Resource.GetString( "AlreadyExported" );
                                SetNavButtons( NavigationButtons.BACK );
                            }
                            break;
                    }
                }
                else
                {
                    m_lDBCheck.Text = string.Format( "'{0}' {1}",
                        m_cmbMEDB.Text.Trim(), CMain.Resource.GetString( "NotValidDB" ) );

                    LANDETRO.Common.Win.Localization.MessageBox.Show(
                        this,
                        string.Format( "'{0}' {1}", m_cmbMEDB.Text,
                        CMain.Resource.GetString( "NotValidSelectDB" ).Replace( "\\n", "\n" ) ),
                        CGlobals.APPLICATION_NAME,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error );

                    SetNavButtons( NavigationButtons.BACK );
                }

            }
            else if ( m_panel4.Visible )
            {
                // if txtSPF field is not empty
                if ( m_tbSPF.Text.Trim().CompareTo( String.Empty ) != 0 )
                {
                    // check directory
                    try
                    {
                        // Page 4 moves on only to a folder that exists. A blank box skips this
                        // block, and UpdateButtonState keeps Next disabled for a blank box anyway.
                        if ( Directory.Exists( m_tbSPF.Text.Trim() ) )
                        {
                            SetTab( 5 );
                        }
                        else
                        {
                            string str = string.Format( "'{0}' {1}", m_tbSPF.Text.Trim(), CMain.Resource.GetString( "CannotBeFound" ) );
                            CGlobals.ErrorMessage( this, str );
                            SetNavButtons( NavigationButtons.BACK );
                        }
                    }
                    catch ( Exception ex )
                    {
                        // Any exception from the folder check is traced and shown, and the wizard
                        // stays on page 4.
                        CGlobals.TraceError( "SPF", ex.Message );
                        CGlobals.ErrorMessage( this, ex.Message );
                    }
                }
            }
            else if ( m_panel5.Visible && m_lFailed.Text.Trim() == string.Empty )
            {

                // resume/pause/finish
                if ( m_btnNext.Text.CompareTo( "&" + CMain.Resource.GetString( "Pause" ) ) == 0 )
                {
                    // set button to resume
                    SetNavButtons( NavigationButtons.RESUME );

                    // pause download
                    m_download.Pause();
                    // The default cursor is shown while paused. The wait cursor returns on resume
                    // and stays until the timer sees Finish.
                    Cursor = System.Windows.Forms.Cursors.Default;
                }
                else
                {
                    // set button to pause
                    SetNavButtons( NavigationButtons.PAUSE );

                    // resume download
                    Cursor = System.Windows.Forms.Cursors.WaitCursor;
                    m_download.Resume();
                }
            }
        }

        /// <summary>
        /// Back moves one page down for pages 2 to 4; page 1 and page 5 have no branch.
        /// </summary>
        private void Event_m_btnBack_Click(object sender, System.EventArgs e)
        {
            if ( m_panel2.Visible )
            {
                SetTab( 1 );
            }
            else if ( m_panel3.Visible )
            {
                SetTab( 2 );
            }
            else if ( m_panel4.Visible )
            {
                // Returning to page 3 repeats the empty-list rule from the Next handler: with no
                // database items, Next stays off until the drop-down is opened.
                SetTab( 3 );

                CGlobals.Trace( "Checking Count " + m_cmbMEDB.Items.Count.ToString(), "" );

                // disable next if now db's have been found
                if ( m_cmbMEDB.Items.Count == 0 )
                {
                    CGlobals.Trace( "Disabling Next Button ", "" );
                    m_btnNext.Enabled = false;
                }
            }
        }

        private void Event_m_btnCancel_Click(object sender, System.EventArgs e)
        {
            // Close raises Closing, where the settings are saved and the export is stopped.
            Close();
        }

        private void Event_m_cmbMEDB_DropDown(object sender, System.EventArgs e)
        {
            // Opening the drop-down queries the server every time, so the list follows the current
            // server and login.
            PopulateDBList();
        }

        /// <summary>
        /// Both radio buttons share this handler, so a single switch of login type runs it twice:
        /// once for the button losing the check and once for the button gaining it.
        /// </summary>
        private void Event_m_rbCredentials_CheckedChanged(object sender, System.EventArgs e)
        {
            SetCredentials();
            UpdateButtonState();
        }

        /// <summary>
        /// Shared handler for TextChanged on the login fields, the folder box and the database
        /// combo, and for the combo's SelectedIndexChanged. PopulateDBList calls it directly with
        /// nulls.
        /// </summary>
        private void Event_m_TextChanged(object sender, System.EventArgs e)
        {
            UpdateButtonState();
        }

		private void Event_m_btnBrowse_Click(object sender, System.EventArgs e)
		{
			// A non-blank folder is used as the dialog's starting selection. Choosing OK writes
			// the new path back, and the box's TextChanged then re-evaluates Next.
			if( m_tbSPF.Text.Trim().CompareTo( String.Empty ) != 0 )
			{
				m_fbdShare.SelectedPath	= m_tbSPF.Text.Trim();
			}

			if( m_fbdShare.ShowDialog( this ) == DialogResult.OK )
			{
				m_tbSPF.Text			= m_fbdShare.SelectedPath;
			}
		}

        /// <summary>
        /// Runs every Interval ms on the UI thread while the export is active and shows
        /// m_download's state. Progress is DownloadCount as a percentage of Total, capped at 100.
        /// For example, 130 of 400 gives 100.0 / 400 * 130 = 32.5, which Convert.ToInt32 rounds to
        /// even, giving 32. A Total of 0 skips the division and shows 0.
        /// </summary>
        private void Event_m_timerUpdateUI_Tick(object sender, System.EventArgs e)
        {
            long total       = 0;
            int percentage	 = 0;

            switch ( m_download.State )
            {
                // Finish is final: the buttons go to NONE, any failure count is shown in
                // m_lFailed, the last counts are drawn, and the timer stops itself so that no
                // later tick runs.
                case CGlobals.StateEnumeration.Finish :

                    SetNavButtons( NavigationButtons.NONE );

                    // log if any messages have failed
                    if ( m_download.FailedCount > 0 )
                        m_lFailed.Text = string.Format( CGlobals.DB_EXPORT_FINISH_ERROR,
                            m_download.FailedCount );

                    total						= m_download.Total;
                    m_lDownload.Text			= m_download.DownloadCount.ToString() + " " + 
                        CMain.Resource.GetString( "EmailsRead" ) + " " + total.ToString();

                    if( total > 0 )
                    {
                        percentage          = Convert.ToInt32( ( ( 100.0 / total ) * m_download.DownloadCount ) );
                        m_pbDownload.Value	= percentage>100?100:percentage;
                    }
                    else
                    {
                        m_pbDownload.Value = 0;
                    }
                    m_timerUpdateUI.Enabled = false;
                    Cursor = System.Windows.Forms.Cursors.Default;
                    break;

                // Download only refreshes the counts and the bar. The buttons keep whichever pause
                // or resume layout the user set.
                case CGlobals.StateEnumeration.Download :

                    total						= m_download.Total;
                    m_lDownload.Text			= m_download.DownloadCount.ToString() + " " +
                        CMain.Resource.GetString( "EmailsRead" ) + " " + total.ToString();

                    if ( total > 0 )
                    {
                        percentage          = Convert.ToInt32( ( ( 100.0 / total ) * m_download.DownloadCount ) );
                        m_pbDownload.Value	= percentage>100?100:percentage;
                    }
                    else
                    {
                        m_pbDownload.Value = 0;
                    }
                    break;

                // Lock shows the text of stop.lck from the export folder in m_lFailed and disables
                // Back and Next. A non-blank m_lFailed also blocks the page 5 pause and resume
                // branch. The timer keeps running, so the file is read again on each tick.
                case CGlobals.StateEnumeration.Lock :

                    m_lFailed.Text            = CGlobals.ReadStopLck( Path.Combine( m_download.SPF, LOCK ) );

                    SetNavButtons( NavigationButtons.DISABLE );

                    total                   = m_download.Total;
                    m_lDownload.Text        = m_download.DownloadCount.ToString() + " " +
                        CMain.Resource.GetString( "EmailsRead" ) + " " + total.ToString();

                    if ( total > 0 )
                    {
                        percentage          = Convert.ToInt32( ( ( 100.0 / total ) * m_download.DownloadCount ) );
                        m_pbDownload.Value	= percentage>100?100:percentage;
                    }
                    else
                    {
                        m_pbDownload.Value = 0;
                    }
                    break;

                // None clears the lock text and restores the PAUSE layout, which re-enables Next.
                case CGlobals.StateEnumeration.None :
                    m_lFailed.Text				= "";

                    SetNavButtons( NavigationButtons.PAUSE );
                    break;

                default                              : 
                    break;

            }
        }

        /// <summary>
        /// Pressing Enter in the password box acts as Next. PerformClick does nothing while Next is
        /// disabled.
        /// </summary>
        private void Event_m_tbPassword_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if ( e.KeyCode == Keys.Return )
            {
                m_btnNext.PerformClick();
            }
        }

        /// <summary>
        /// Wired to the server box's TextChanged. Any edit clears the database list, so page 3
        /// cannot offer names from another server, and Next is enabled only while the server text
        /// is non-blank.
        /// </summary>
        private void Event_m_cmbSqlServer_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            m_cmbMEDB.Items.Clear();
            if ( m_cmbSqlServer.Text.Trim().CompareTo( String.Empty ) == 0 )
            {
                SetNavButtons( NavigationButtons.BACK );
            }
            else
            {
                SetNavButtons( NavigationButtons.BOTH );
            }
        }

		#endregion

		#endregion // Methods
    }
}
