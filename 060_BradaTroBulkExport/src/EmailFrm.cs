/*
 * Searches archived email through a service connection, shows one page of hits at a time in a
 * grid, and hands the whole result set to a download, PST export or restore worker. Loading and
 * searching run on a BackgroundWorker whose integer argument (1 loads the database list, 2 runs a
 * query) is echoed back, so the completion handler on the UI thread knows what to bind. Search
 * criteria come from a list of SearchControl rows plus the database, label and user selections,
 * and are rebuilt into SearchOptions for every page, sort or job. The closeFrm flag blocks closing
 * while work runs, and public methods such as UpdateProgressBar and DownEmailBtn_EndClick are the
 * entry points for reporting progress and ending a job.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using UserControls;
using System.Data;
using BradaTroBulkExport.BradatroSearchSvc;
using System.Xml;
using System.Xml.XPath;
using System.Threading;
using System.Reflection;
using System.Security.Principal;
using BradaTroBulkExport.BradaTroStoreSvc;
using System.Collections.Generic;
using PSTCreate;
using LANDETRO.Common.Win.Localization;

namespace BradaTroBulkExport
{
	/// <summary>
	/// State is shared between UI handlers and background work through fields: conn holds the last
	/// result table and total, searchOption holds the query for the page on screen, and errorFrm
	/// carries an error from a background step to the UI thread, where it is shown.
	/// </summary>
	public class EmailFrm : Form
	{
		#region Class Members

		/// <summary>
		/// Category passed to every Trace.WriteLine call in this form, so its trace output can be
		/// filtered.
		/// </summary>
		private const string CATEGORY = "BradaTroBulkExport";

        /// <summary>
        /// While false, EmailFrm_FormClosing cancels any close request. Operations set it to false
        /// when they start, and their completion paths set it back to true.
        /// </summary>
        bool closeFrm = true;
        /// <summary>
        /// Hits requested per page. Page n starts at offset (n - 1) * 100, so page 3 asks for hits
        /// 200 to 299. PopulatePages uses the same 100 as a literal.
        /// </summary>
        private const int PAGESIZE = 100;

        // Variable used to store the column that needs to be sorted latest
        int columnNumber = 5;
        /// <summary>
        /// Maps a grid column index to the sort field sent to the service; the first two entries
        /// stand for columns that are not sorted by name. With the default columnNumber of 5, the
        /// sort field is "sentdate".
        /// </summary>
        string[] columnNames = { "Null", "Null", "subject", "xmlsender", "xmlto", "sentdate", "msgsize" };
        
        // Variable to store the download path for checking between downloads
        private string downloadPath = "";

        /// <summary>
        /// Sort direction per grid column, sent as SearchOptions.Ascending. All entries start
        /// false, so the first search sorts descending. Each header click flips only the clicked
        /// column, so the first click on column 2 sorts by subject ascending.
        /// </summary>
        private bool[] columnHits = new bool[7];
        /// <summary>
        /// Reads the "SearchControls" app setting and uses it as the initial capacity of
        /// alSearchControl. A missing setting converts to 0 and gives 5. A non-numeric value throws
        /// while the form is being constructed.
        /// </summary>
        int sControls = Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["SearchControls"]) == 0 ? 5 : Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["SearchControls"]);

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TextBox textBox2;
        private System.Windows.Forms.ComboBox comboBox5;
        private System.Windows.Forms.ComboBox comboBox4;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.ComboBox comboBox3;
        private System.Windows.Forms.ComboBox comboBox2;
        private System.Windows.Forms.ComboBox comboBox1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.Button newBtn;
        private System.Windows.Forms.Button stopBtn;
        private System.Windows.Forms.Button findBtn;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Splitter splitter1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel7;
        private System.Windows.Forms.Label noResultslbl;
        private System.Windows.Forms.Button downEmailBtn;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.DataGridView dataGrid1;
        private System.Windows.Forms.ListBox dbListBox;
        private System.ComponentModel.BackgroundWorker workerThread;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage searchPage;
        private System.Windows.Forms.TabPage downloadPage;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TextBox emailAddress;
        private System.Windows.Forms.RadioButton restoreEmailBtn;
        private System.Windows.Forms.Panel panel9;
        private System.Windows.Forms.RadioButton originalBtn;
        private System.Windows.Forms.RadioButton attachmentBtn;
        private System.Windows.Forms.Button browseBtn;
        private System.Windows.Forms.TextBox path;
        private System.Windows.Forms.RadioButton downloadBtn;
        private System.Windows.Forms.Panel panel5;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Panel conditionpanel;
        private System.Windows.Forms.Panel filterPanel;
        private System.Windows.Forms.ListBox labelListBox;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Panel panel6;
        private UserControls.PageNavigator pageNavigator1;
        private System.Windows.Forms.Panel panel8;
        private System.Windows.Forms.Panel panel10;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel status;
        private System.Windows.Forms.ToolStripProgressBar progress;
        private System.Windows.Forms.ToolStripStatusLabel userDetails;
        private System.Windows.Forms.ToolStripStatusLabel executionTime;
        private System.Windows.Forms.ToolStripStatusLabel items;
        private System.Windows.Forms.Panel panel11;
        private System.Windows.Forms.RadioButton rbMsg;
        private System.Windows.Forms.RadioButton rbEml;
        private System.Windows.Forms.Button PSTbrowseButton;
        private System.Windows.Forms.TextBox PSTPath;
        private System.Windows.Forms.RadioButton downloadPSTButton;
        private System.Windows.Forms.ComboBox usersComboBox;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.CheckBox retainFolderStructure;
        private System.Windows.Forms.Label lblPSTFolder;
        private LANDETRO.Common.Win.Localization.LocalizationProvider localizationProvider1;
        private System.Windows.Forms.CheckBox restrictionCheckBox;
        private System.Windows.Forms.CheckBox allEmailsChkBox;
        private System.Windows.Forms.ErrorProvider errorProvider1;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Panel btnpanel;
        private System.Windows.Forms.Button addBtn;
        private System.Windows.Forms.Button removeBtn;
        private System.Windows.Forms.Panel panel12;
        private System.Windows.Forms.Panel searchPanel;

        /// <summary>
        /// Ordered list of the SearchControl rows inside searchPanel. Once AddSearchControl has run
        /// it holds at least one row. The last entry gets focus after operations, and new rows are
        /// placed under it.
        /// </summary>
        private ArrayList alSearchControl;
        private string userName;
        private string password;
        private string domain;
        private string url;
        private bool currentUser;
        /// <summary>
        /// Service connection, also passed to the search rows and the job workers. Its Messages
        /// table and Total count are what the grid, the paging and the jobs read.
        /// </summary>
        private Connection conn;
        private TimeSpan elapsedTime;
        /// <summary>
        /// Current result page, starting at 1. Every query offset is derived from it.
        /// </summary>
        private int pageNo;
        /// <summary>
        /// When true, moving the mouse off the Stop button restores the wait cursor.
        /// </summary>
        private bool showCursor;
        /// <summary>
        /// Start time as a tick count, stored by StartTimer. timer1_Tick subtracts it from the
        /// current time.
        /// </summary>
        private TimeSpan oldDate;
        private System.Threading.Thread downloadThread;
        private DownloadEmails downEmls;
        private ExportToPST export;
        /// <summary>
        /// Last percentage computed by UpdateProgressBar; the cancel status text shows it.
        /// </summary>
        private int completed;
        /// <summary>
        /// True while a re-sort from a column header runs. ResetStatus then keeps the current page
        /// instead of returning to page 1.
        /// </summary>
        private bool mouseDown;
        private RestoreEmails restoreEmls;
        private BradaTroStoreSvc.ConnectionName[] connectionList;
        /// <summary>
        /// Error from the last step that failed, shown later on the UI thread. Most steps set it to
        /// null first, so a non-null value means the most recent step failed.
        /// </summary>
        private ErrorFrm errorFrm;
        private SearchControl sc;
        private SearchOptions searchOption;
        /// <summary>
        /// Identifier written by each query call. Double-clicking a row sends it along with the
        /// message id to the message view.
        /// </summary>
        private Guid seqGuid;
        /// <summary>
        /// Set by GetSearchOptions when a body clause starts with "eml:". Only findBtn_Click resets
        /// it. It is passed to the query and to every job worker.
        /// </summary>
        private bool eidSearch;
        public string cultureName;

        #endregion

        /// <summary>
        /// Label list indices in the order the user selected them, maintained by
        /// TrackSelectionChange.
        /// </summary>
        private List<int> listBox1_selection = new List<int>();
        /// <summary>
        /// Parameterless constructor. The user name falls back to the Windows user, no URL or
        /// connection is stored, and the creating thread's UI culture drives localization.
        /// </summary>
        public EmailFrm()
		{
            string WorkingDir = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            // The default download folder is an "Email" folder next to the executing assembly.
            // LoadEmailFrmContents and path_Leave put it into the path box.
            downloadPath = System.IO.Path.Combine(WorkingDir, "Email");
            cultureName = Thread.CurrentThread.CurrentUICulture.ToString();     

			InitializeComponent();
			errorFrm = new ErrorFrm();
			sc = new SearchControl();
			Initialize(null, null, true, null, null);
            // localizationProvider1 is created inside InitializeComponent, so this call has to
            // come after it.
            localizationProvider1.ApplyCulture("MAR6", cultureName);

			errorFrm = null;
            sc = null;

            // When Outlook is not found, the PST choice and its path, browse and folder-structure
            // controls are disabled, and the warning label is shown instead.
            if (!PSTCreate.PSTFile.IsOutlookInstalled())
            {
                downloadPSTButton.Enabled = false;

                lblPSTFolder.Text = Properties.Resources.MSOutlookWarning;
                lblPSTFolder.Visible = true;

                retainFolderStructure.Enabled = false;
                PSTbrowseButton.Enabled = false;
                PSTPath.Enabled = false;                
            }

            this.pageNavigator1.PageText = Properties.Resources.pageText;
        }

        /// <summary>
        /// Constructor used with an existing service connection. The given culture is stored in
        /// cultureName and applied to the form here.
        /// </summary>
        public EmailFrm(string UserName, string Password, bool CurrentUser, string URL, Connection serviceConnection, string cultureName)
		{
			InitializeComponent();
            string WorkingDir = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            downloadPath = System.IO.Path.Combine(WorkingDir, "Email");

			errorFrm = new ErrorFrm();
			sc = new SearchControl();
			Initialize(UserName, Password, CurrentUser, URL, serviceConnection);
			this.cultureName = cultureName;
 			localizationProvider1.ApplyCulture("MAR6", cultureName);
            
			errorFrm = null;
            sc = null;

            //Checks if Outlook is installed
            if (!PSTCreate.PSTFile.IsOutlookInstalled())
            {
                downloadPSTButton.Enabled = false;

                lblPSTFolder.Text = Properties.Resources.MSOutlookWarning;
                lblPSTFolder.Visible = true;

                retainFolderStructure.Enabled = false;
                PSTbrowseButton.Enabled = false;
                PSTPath.Enabled = false;
            }

            this.pageNavigator1.PageText = Properties.Resources.pageText;
		}

        #region Properties

        /// <summary>
        /// Returns the text of the path box, not the downloadPath default field.
        /// </summary>
        public string DownloadPath
		{
			get
			{
				return path.Text;
			}
		}

		/// <summary>
		/// True when MSG is chosen as the file format; otherwise EML is chosen.
		/// </summary>
		public bool DownloadMsg
		{
			get
			{
				return rbMsg.Checked; 
			}
		}

		/// <summary>
		/// True when the restore should send each message as an attachment rather than as the
		/// original.
		/// </summary>
		public bool SendMsgAs
		{
			get
			{
				return attachmentBtn.Checked;
			}
		}

		/// <summary>
		/// Lets other code allow or block closing of the form through closeFrm.
		/// </summary>
		public bool CloseFrm
		{
			get
			{
				return closeFrm;
			}
			set
			{
				closeFrm = value;
			}
		}

		/// <summary>
		/// Returns the version of the webservice. 
		/// </summary>
		public string Version
		{
			get
			{
				return conn.Version;
			}
		}        
        #endregion

        #region Event Handlers

        /// <summary>
        /// Loads the user list synchronously on the UI thread and binds it to usersComboBox. With
        /// more than one user, an extra first entry with UserId "All Users" is placed in front, so
        /// index 0 is that entry. findBtn_Click tests for that value, and GetMessages treats index
        /// 0 as a search without a user.
        /// </summary>
        private void GetUsers()
        {
            BradatroSearchSvc.User[] users;

            users = this.conn.GetUsers();
            BradatroSearchSvc.User[] sortedUsers = users;

            if (users.Length > 1)
            {
                sortedUsers = new BradatroSearchSvc.User[users.Length + 1];

                BradatroSearchSvc.User newUser = new BradatroSearchSvc.User();
                newUser.DisplayName = Properties.Resources.allUsers;
                newUser.UserId = "All Users";

                sortedUsers[0] = newUser;
                // The original users start at index 1, so three users give a four-entry list.
                users.CopyTo(sortedUsers, 1);
            }
            
            for (int i = 0; i < users.Length; i++)
            {
                this.usersComboBox.DataSource = sortedUsers;
                this.usersComboBox.DisplayMember = "DisplayName";
                this.usersComboBox.ValueMember = "UserId";
                usersComboBox.SelectedIndex = 0;
            }
        }        

		/// <summary>
		/// Load order: fill the status bar and path, load users synchronously, then start worker
		/// job 1. Its completion runs PopulateDBs, which loads the labels and creates the first
		/// search row.
		/// </summary>
		private void EmailFrm_Load(object sender, EventArgs e)
		{
			this.Cursor = Cursors.WaitCursor;
			LoadEmailFrmContents();
			status.Text = Properties.Resources.loadingStatus;
			status.ToolTipText = "";
			// closeFrm stays false until job 1 completes, so the form cannot be closed while the
			// database list loads.
			closeFrm = false; // Reset closeFrm in case of error
            GetUsers();
            
			// RunWorkerAsync throws when the worker is already busy, so every start is guarded. A
			// request made while it is busy is not run.
			if (!workerThread.IsBusy)
			{  
				//Run the workerThread to Initialize the Object
				workerThread.RunWorkerAsync(1);
			}
		}

        /// <summary>
        /// When the upper panel leaves less than the splitter's minimum size below it, it returns
        /// to 316 pixels. The centred label and page navigator are then repositioned.
        /// </summary>
        private void EmailFrm_Resize(object sender, EventArgs e)
		{
			if (panel2.Height >= this.Height - splitter1.MinSize)
			{
				panel2.Height = 316;
			}
            this.MoveComponents();
		}

        /// <summary>
        /// Keeps the tab control 60 pixels shorter than its panel, and as wide as the panel minus
        /// the button column and 18 pixels.
        /// </summary>
        private void panel2_Resize(object sender, EventArgs e)
        {
            tabControl1.Height = panel2.Height - 60;
            tabControl1.Width = panel2.Width - panel4.Width - 18;

        }

        /// <summary>
        /// Fixed offsets keep the address box, path box and Browse button aligned to the right edge
        /// of the group box as it resizes.
        /// </summary>
        private void downloadPage_Resize(object sender, EventArgs e)
        {
            groupBox1.Width = downloadPage.Width;
            emailAddress.Width = groupBox1.Width - 226;
            path.Width = groupBox1.Width - 207;
            browseBtn.Location = new Point(groupBox1.Width - 73, browseBtn.Location.Y);
        }

        /// <summary>
        /// Every search row gets the panel width minus 21, the same width that AddSearchControl and
        /// addBtn_Click give new rows.
        /// </summary>
        private void searchPage_Resize(object sender, EventArgs e)
        {
            panel12.Width = searchPage.Width - 9;
            foreach (SearchControl info in alSearchControl)
            {
                info.Width = searchPanel.Width - 21;
            }

        }

		/// <summary>
		/// Cancels the close while an operation has closeFrm set to false.
		/// </summary>
		private void EmailFrm_FormClosing(object sender, FormClosingEventArgs e)
		{
			e.Cancel = !closeFrm;
		}

		private void EmailFrm_FormClosed(object sender, FormClosedEventArgs e)
		{
			// While the MDI window itself closes, its children have no parent form any more.
			if (this.MdiParent != null)
				((MainFrm)this.MdiParent).decrementCounter();
		}

		/// <summary>
		/// Starts a fresh search. mouseDown is cleared before ResetStatus, so paging returns to
		/// page 1 and the query starts at offset 0. A missing database selection only marks the
		/// list box with an error icon; the search still goes ahead.
		/// </summary>
		private void findBtn_Click(object sender, EventArgs e)
		{
            if (this.dbListBox.SelectedItems.Count == 0)
                this.errorProvider1.SetError(dbListBox,Properties.Resources.SelectDB);
            else
                this.errorProvider1.SetError(dbListBox,"");

            this.Cursor = Cursors.WaitCursor;
			eidSearch = false;
			tabControl1.SelectedTab = searchPage;
			mouseDown = false;
			ResetStatus(true);
			StartTimer();
			panel1.BringToFront();
			EnableControls(false);
			stopBtn.Enabled = false;
			pictureBox1.Enabled = true;
			closeFrm = false;
            showCursor = true;
            if (!mouseDown)
            {
                status.Text = Properties.Resources.searchingStatus;
            }
            else
            {
                status.Text = Properties.Resources.resortingStatus;
            }
            status.ToolTipText = "";
            noResultslbl.Visible = false;
            downEmailBtn.Enabled = false;
            int count = 0;
            // The current UI culture is copied, and GetMessages applies it on the worker thread.
            cultureName = Thread.CurrentThread.CurrentUICulture.ToString();

            // With "all emails" checked, the search rows are ignored and a fixed query is sent.
            if (allEmailsChkBox.Checked == true)
            {
                //Populate searchoptions with parameters
                searchOption = GetSearchOptionsAllEmails(PAGESIZE, (pageNo - 1) * PAGESIZE);
                //Run the workerThread to Initialize the Object
                if (!workerThread.IsBusy)
                {
                    workerThread.RunWorkerAsync(2);
                }
            }
            else
            {
                // Counts the rows that carry a folder clause, stopping at 2, because only none,
                // one or more than one matters below.
                for (int i = 0; i < alSearchControl.Count; i++)
                {
                    if (((SearchControl)alSearchControl[i]).FolderField != null)
                    {
                        count = count + 1;
                        if (count > 1)
                            break;
                    }
                }
                // A folder clause cannot be combined with "All Users", and more than one folder
                // clause is refused. In both cases the error goes into errorFrm, and
                // PopulateDataGrid shows it and binds the empty table that ResetStatus just
                // created.
                if (count > 0 && usersComboBox.SelectedValue.ToString().CompareTo("All Users") == 0)
                {
                    errorFrm = new ErrorFrm(this.Text);
                    errorFrm.Description = Properties.Resources.descriptionQueryFailed;
                    errorFrm.Details = Properties.Resources.detailsQueryFailedAllUsersFolders;
                    PopulateDataGrid();
                    this.Cursor = Cursors.Default;
                }
                else
                {
                    // Zero or one folder clause: build the options for the current page and run
                    // query job 2.
                    if (count <= 1)
                    {
                        //Populate searchoptions with parameters
                        searchOption = GetSearchOptions(PAGESIZE, (pageNo - 1) * PAGESIZE);
                        //Run the workerThread to Initialize the Object
                        if (!workerThread.IsBusy)
                        {
                            workerThread.RunWorkerAsync(2);
                        }
                    }
                    else
                    {
                        errorFrm = new ErrorFrm(this.Text);
                        errorFrm.Description = Properties.Resources.descriptionQueryFailed;
                        errorFrm.Details = Properties.Resources.detailsQueryFailed;
                        PopulateDataGrid();
                        this.Cursor = Cursors.Default;
                    }
                }
            }
		}

		/// <summary>
		/// After confirmation, every search row but the first is removed and disposed, and the
		/// first is reset to its defaults, so one row always remains.
		/// </summary>
		private void newBtn_Click(object sender, EventArgs e)
		{
			SearchControl sc = null;
			errorFrm = new ErrorFrm(this.Text);
			errorFrm.Description = Properties.Resources.clearSearchDescription;
			errorFrm.Details = null;
			errorFrm.Cancel = true;
			DialogResult result = errorFrm.ShowDialog(this);
			// Yes was pressed
			if (result == DialogResult.OK)
			{
				noResultslbl.Visible = false;
				downEmailBtn.Enabled = false;
				addBtn.Enabled = true;
				removeBtn.Enabled = false;
				mouseDown = false;
				pageNavigator1.Enabled = false;
				panel2.Height = 316;
				ResetStatus(true);
                status.Text = Properties.Resources.readyStatus;
				status.ToolTipText = "";

				// Counts down to index 1, so each removal leaves the indices still to be visited
				// unchanged and row 0 is kept.
				int Count = alSearchControl.Count - 1;
				for (int i = Count; i > 0; i--)
				{
					sc = (SearchControl) alSearchControl [i];
					alSearchControl.RemoveAt(i);
					sc.Dispose();
				}
				((SearchControl) alSearchControl [0]).SetDefaults(true);
			}
		}

        /// <summary>
        /// The worker to stop is chosen by the same radio-button test that DownEmailBtn_Click used
        /// to create it. Stop runs on a new thread, so the UI thread stays free while the job winds
        /// down.
        /// </summary>
        private void stopBtn_Click(object sender, EventArgs e)
        {
            timer1.Enabled = false;
            if (downloadBtn.Checked)
            {
                Thread sThread = new Thread(downEmls.Stop);
                sThread.Start();
            }
            else if (downloadPSTButton.Checked)
            {
                Thread sThread = new Thread(export.Stop);
                sThread.Start();
            }
            else
            {
                Thread sThread = new Thread(restoreEmls.Stop);
                sThread.Start();
            }
        }

		/// <summary>
		/// Shows the arrow cursor over Stop. MouseLeave restores the wait cursor while showCursor
		/// is true.
		/// </summary>
		private void stopBtn_MouseEnter(object sender, EventArgs e)
		{
			this.Cursor = Cursors.Default;
		}

		private void stopBtn_MouseLeave(object sender, EventArgs e)
		{
			if (showCursor)
			{
				this.Cursor = Cursors.WaitCursor;
			}
		}

		/// <summary>
		/// Starts one of three jobs for the whole result set: a file download, a PST export or a
		/// restore to a mailbox. Options are rebuilt with conn.Total hits from offset 0, so the job
		/// covers every hit, not just the page on screen. Each job's PopulateQueue runs on
		/// downloadThread.
		/// </summary>
		private void DownEmailBtn_Click(object sender, EventArgs e)
		{
			DialogResult result = DialogResult.None;
			errorFrm = null;
            // download
			if (downloadBtn.Checked)
            {
				// More than 500 hits asks for confirmation. result stays None when no dialog was
				// shown, and None counts as consent, so 500 hits or fewer start at once.
				if (conn.Total > 500)
				{
					errorFrm = new ErrorFrm(this.Text);
					errorFrm.Description = Properties.Resources.downloadAmountDescription;
					errorFrm.Details = null;
					errorFrm.Cancel = true;
					result = errorFrm.ShowDialog(this);
				}
				if (result == DialogResult.OK || result == DialogResult.None)
				{
                    status.Text = Properties.Resources.downloadingStatus;
                    ProcessDownload();
                    if (allEmailsChkBox.Checked == true)
                        downEmls = new DownloadEmails(this, userName, password, currentUser, GetSearchOptionsAllEmails(conn.Total, 0), url, conn, eidSearch, usersComboBox.SelectedValue.ToString(), restrictionCheckBox.Checked);
                    else
					    downEmls = new DownloadEmails(this, userName, password, currentUser, GetSearchOptions(conn.Total, 0), url, conn, eidSearch, usersComboBox.SelectedValue.ToString(), restrictionCheckBox.Checked);
					downloadThread = new Thread(downEmls.PopulateQueue);
					downloadThread.Start();
				}
			}
			else if (downloadPSTButton.Checked)
			{
                //Check if download path is empty
                if (PSTPath.Text.Length < 1)
                {
                    // Reached when the PST path box is empty. Nothing has been disabled yet, so
                    // returning leaves the form as it was.
                    LANDETRO.Common.Win.Localization.MessageBox.Show(this, Properties.Resources.choosePSTPath, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                
                //Check if the amount is more than 500
				if (conn.Total > 500)
				{
					errorFrm = new ErrorFrm(this.Text);
					errorFrm.Description = Properties.Resources.downloadAmountDescription;
					errorFrm.Details = null;
					errorFrm.Cancel = true;
					result = errorFrm.ShowDialog(this);
				}
				if (result == DialogResult.OK || result == DialogResult.None)
				{
					status.Text = Properties.Resources.pstStatus;
                    ProcessDownload();
					// searchOption here is the query for the page last shown, not the options
					// handed to the export.
					Trace.WriteLine("Search Option Length : " + searchOption.Fields.Length, CATEGORY);
                    // The PST path is split into a folder and a file name for ExportToPST;
                    // C:\out\mail.pst gives C:\out and mail.pst.
                    if (allEmailsChkBox.Checked == true)
                        export = new ExportToPST(this, GetSearchOptionsAllEmails(conn.Total, 0), Path.GetDirectoryName(PSTPath.Text),
					        conn, url, userName, password, currentUser, Path.GetFileName(PSTPath.Text), retainFolderStructure.Checked, usersComboBox.SelectedValue.ToString(), eidSearch, restrictionCheckBox.Checked);
                    else
                        export = new ExportToPST(this, GetSearchOptions(conn.Total, 0), Path.GetDirectoryName(PSTPath.Text),
					        conn, url, userName, password, currentUser, Path.GetFileName(PSTPath.Text), retainFolderStructure.Checked, usersComboBox.SelectedValue.ToString(), eidSearch, restrictionCheckBox.Checked);
					downloadThread = new Thread (export.PopulateQueue);
					downloadThread.Start();
				}
			}
            else
            {
                // A restore needs a valid target address. When it is not valid, the download tab
                // is brought forward and the address is selected for editing, before any control
                // has been disabled.
                if (!IsValidEmail(emailAddress.Text))
                {
                    errorFrm = new ErrorFrm(this.Text);
                    errorFrm.Description = Properties.Resources.validEmailDescription;
                    errorFrm.Details = null;
                    errorFrm.ShowDialog(this);
                    tabControl1.SelectedTab = downloadPage;
                    emailAddress.Focus();
                    emailAddress.Select(0, emailAddress.Text.Length);
                    return;
                }
                status.Text = String.Format("{0}...", Properties.Resources.restoringStatus);
                ProcessDownload();
                if (allEmailsChkBox.Checked == true)
                    restoreEmls = new RestoreEmails(this, GetSearchOptionsAllEmails(conn.Total, 0), emailAddress.Text,
                        conn, eidSearch, usersComboBox.SelectedValue.ToString(), restrictionCheckBox.Checked);
                else
                    restoreEmls = new RestoreEmails(this, GetSearchOptions(conn.Total, 0), emailAddress.Text,
                        conn, eidSearch, usersComboBox.SelectedValue.ToString(), restrictionCheckBox.Checked);
                downloadThread = new Thread(restoreEmls.PopulateQueue);
                downloadThread.Start();
			}
		}

		/// <summary>
		/// Adds a search row 35 pixels below the last one and fills in its clause types. The
		/// buttons disabled here, and closeFrm, are restored by addBtn_clickEnd.
		/// </summary>
		private void addBtn_Click(object sender, EventArgs e)
		{
			this.Cursor = Cursors.WaitCursor;
            status.Text = Properties.Resources.loadingStatus;
            status.ToolTipText = "";
            // ClauseChanged disables the page navigator and the download button, since the shown
            // results no longer match the edited criteria.
            ClauseChanged();
            addBtn.Enabled = false;
            removeBtn.Enabled = false;
            findBtn.Enabled = false;
            newBtn.Enabled = false;
            downEmailBtn.Enabled = false;
            dbListBox.Enabled = false;
            int location = 0;
            SearchControl sc = null;
            sc = ((SearchControl)alSearchControl[alSearchControl.Count - 1]);
			location = sc.Location.Y + 35;
			SearchControl newSC = new SearchControl();
			newSC.Search += new SearchControl.SearchEventHandler(this.sc_Search);
            newSC.Location = new Point(4, location);
            newSC.Width = searchPanel.Width - 21;
            // set the connection object
            newSC.ServiceConn = this.conn;
            // set the parent form object
            newSC.EmailFrmParent = this;
            alSearchControl.Add(newSC);
            searchPanel.Controls.Add(newSC);
            // Change the close flag to check for server connection errors 
            closeFrm = false;
			// populate the clauseTypes
			populateSearchControl popCtrl = new populateSearchControl(((SearchControl)alSearchControl[alSearchControl.Count-1]).PopulateClauseTypes);
			((SearchControl)alSearchControl[alSearchControl.Count-1]).Invoke(popCtrl);
		}

		/// <summary>
		/// Removes the last row. Remove is disabled once one row is left, so this button never
		/// empties the list.
		/// </summary>
		private void removeBtn_Click(object sender, EventArgs e)
		{
			ClauseChanged();
			SearchControl sc = null;
			// sets sc to the last search control
			sc = (SearchControl)alSearchControl[alSearchControl.Count - 1];
			alSearchControl.Remove(sc);
            searchPanel.Controls.Remove(sc);
            sc.Dispose();
			if (alSearchControl.Count == 1)
			{
				removeBtn.Enabled = false;
			}
			((SearchControl)alSearchControl[alSearchControl.Count-1]).SetFocus();
		}

		private void browseBtn_Click(object sender, EventArgs e)
		{
			// The chosen folder replaces the path box text only when the dialog returns OK.
			folderBrowserDialog1.Description = Properties.Resources.browserDialogDescription;
			//Displays the FolderBrowse
			DialogResult result = folderBrowserDialog1.ShowDialog();
			// result is OK - sets path.Text to the selected path 
			if (result == DialogResult.OK)
			{
				path.Text = folderBrowserDialog1.SelectedPath;
			}
		}

		/// <summary>
		/// This function sets the path to Email folder of BradatroBulkExport application.
		/// This function is called if no path is specified in the textbox.
		/// </summary>
		private void path_Leave(object sender, EventArgs e)
		{
			// An empty path box falls back to the default Email folder when focus leaves it.
			if (path.Text == "")
			{
				path.Text = downloadPath;
			}
		}

        /// <summary>
        /// Function for Download (EML/MSG) PST Button click
        /// </summary>
        /// <param name="sender">The control that triggers the this event</param>
        /// <param name="e">Has the event arguments</param>
        private void downloadBtn_Click(object sender, EventArgs e)
		{
            // Download mode: the PST and restore inputs are turned off, and the format choice,
            // path box and Browse button are turned on.
            retainFolderStructure.Enabled = false;
            PSTbrowseButton.Enabled = false;
            PSTPath.Enabled = false;

            downEmailBtn.Text = Properties.Resources.download;
            panel9.Enabled = false;
            panel11.Enabled = true;
			emailAddress.Enabled = false;
            path.Enabled = true;
            browseBtn.Enabled = true;
            path.Focus();
		}

        /// <summary>
        /// Function for "Restore to Email Account" button click
        /// </summary>
        /// <param name="sender">The control that triggers the this event</param>
        /// <param name="e">Has the event arguments</param>
        private void restoreEmailBtn_Click(object sender, EventArgs e)
		{
            // Restore mode: only the address box and the original/attachment choice stay active.
            retainFolderStructure.Enabled = false;
            PSTbrowseButton.Enabled = false;
            PSTPath.Enabled = false;

            downEmailBtn.Text = Properties.Resources.restore;
            panel9.Enabled = true;
            panel11.Enabled = false;
            emailAddress.Enabled = true;
            emailAddress.Focus();
            path.Enabled = false;
            browseBtn.Enabled = false;
		}

		/// <summary>
		/// Checks if the cell that has been double clicked is within a valid area and if so shows the message in a browser.
		/// </summary>
		private void dataGrid1_CellContentDoubleClick(object sender, DataGridViewCellEventArgs e)
		{
			// RowIndex -1 is the header row, which opens nothing.
			if (e.RowIndex > -1)
			{
				// The first two selected cells supply the id and connectionId query values, and
				// seqGuid ties the view to the last query. The connection's cookie is handed to
				// MessageFrm along with the URL.
				string locationUrl = string.Format("{0}/mailview.aspx?id={1}&connectionId={2}&seqGuid={3}", url, dataGrid1.SelectedCells[0].Value, dataGrid1.SelectedCells[1].Value, seqGuid);
				Trace.WriteLine("Source url: " + locationUrl, CATEGORY);
				MessageFrm msgFrm = new MessageFrm();
				msgFrm.LocationUrl = new Uri(locationUrl);
				msgFrm.Cookie = conn.Cookie;
				msgFrm.SeqGuid = seqGuid;
				msgFrm.ShowDialog(this);
			}
		}

		private void dataGrid1_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
		{
            // Re-sorts on the server, not in the grid, and only when there are rows and the search
            // tab is showing. Setting mouseDown keeps the current page through ResetStatus, so
            // re-sorting while on page 2 requests page 2 of the re-sorted result.
            if (dataGrid1.RowCount > 0 && tabControl1.SelectedTab != downloadPage)
            {  
                mouseDown = true;
                ResetStatus(true);
                StartTimer();
                EnableControls(false);
                stopBtn.Enabled = false;
                closeFrm = false;
                showCursor = true;
                pictureBox1.Enabled = true;
                status.Text = Properties.Resources.resortingStatus;
                status.ToolTipText = "";
                // Sets label to be invisible
                noResultslbl.Visible = false;
                downEmailBtn.Enabled = false;
                // records the column pressed
                columnNumber = e.ColumnIndex;
                // toggles the sort direction of the column
                columnHits[columnNumber] = !columnHits[columnNumber];
                // Populate with new searchoptions
                if (allEmailsChkBox.Checked == true)
                    searchOption = GetSearchOptionsAllEmails(PAGESIZE, (pageNo - 1) * PAGESIZE);
                else
                    searchOption = GetSearchOptions(PAGESIZE, (pageNo - 1) * PAGESIZE);
                //Run the workerThread to Initialize the Object
                if (!workerThread.IsBusy)
                {
                    workerThread.RunWorkerAsync(2);
                }
            }
		}

		private void labelListBox_KeyPress(object sender, KeyPressEventArgs e)
		{
			// Pressing Enter in the label list runs the search, just as Find does.
			if (e.KeyChar == (char) Keys.Enter)
			{
				findBtn.PerformClick();
			}
		}

        /// <summary>
        /// Page change: pageNo comes from the navigator, and the query is rebuilt with offset
        /// (pageNo - 1) * 100. ResetStatus is not called, so the navigator keeps its pages.
        /// </summary>
        private void pageNavigator1_PageFlipped(object sender, UserControls.PageNavigationArgs e)
        {
            this.Cursor = Cursors.WaitCursor;
            status.Text = Properties.Resources.searchingStatus;
            status.ToolTipText = "";
            executionTime.Text = new DateTime(0).ToString("HH:mm:ss");
            executionTime.ToolTipText = string.Format("{0}: {1}", Properties.Resources.executionTimeStatus, executionTime.Text);
            StartTimer();
            EnableControls(false);
            stopBtn.Enabled = false;
            mouseDown = false;
            closeFrm = false;
            pictureBox1.Enabled = true;
            pageNo = e.CurrentPage;
            noResultslbl.Visible = false;
            downEmailBtn.Enabled = false;
            if (allEmailsChkBox.Checked == true)
                searchOption = GetSearchOptionsAllEmails(PAGESIZE, (pageNo - 1) * PAGESIZE);
            else
                searchOption = GetSearchOptions(PAGESIZE, (pageNo - 1) * PAGESIZE);
            //Run the workerThread to Initialize the Object
            if (!workerThread.IsBusy)
            {
                workerThread.RunWorkerAsync(2);
            }
        }

        private void splitter1_SplitterMoved(object sender, SplitterEventArgs e)
        {
            tabControl1.Height = panel2.Height - 60;
        }

		/// <summary>
		/// Runs every 200 ms while an operation is being timed. Shows the time since StartTimer as
		/// zero-padded hours, minutes and seconds, for example 00:01:07.
		/// </summary>
		private void timer1_Tick(object sender, EventArgs e)
		{
			TimeSpan newDate = new TimeSpan(System.DateTime.Now.Ticks);
			elapsedTime = newDate.Subtract(oldDate);
			executionTime.Text = string.Format("{0}:{1}:{2}", elapsedTime.Hours.ToString().PadLeft(2, '0'), elapsedTime.Minutes.ToString().PadLeft(2, '0'), elapsedTime.Seconds.ToString().PadLeft(2, '0'));
			executionTime.ToolTipText = string.Format("{0}: {1}", Properties.Resources.executionTimeStatus, executionTime.Text);
		}
        #endregion

        #region functions

        private void GetDbList()
        {
            // Runs on the worker thread for job 1. A failure is stored in errorFrm rather than
            // shown, and PopulateDBs shows it on the UI thread.
            errorFrm = null;
            
            try
            {
                conn.GetConnections();
                connectionList = conn.Connections;
            }
            catch (Exception ex)
            {
                errorFrm = new ErrorFrm(this.Text);
                errorFrm.Description = Properties.Resources.listDBError;
                errorFrm.Details = ex.Message;
            }
        }

        /// <summary> 
        /// Retrieves the message headers from the search web service.
        /// </summary>
        private void GetMessages()
        {
            // Runs on the worker thread for job 2. The saved culture is applied to this thread
            // first, so the service call runs under the form's UI culture.
            Trace.WriteLine("setting culture " + this.cultureName, CATEGORY);
            if (!String.IsNullOrEmpty(cultureName))
                Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(cultureName);
            
            errorFrm = null;
            try
            {
                // pageNavigator1 belongs to the UI thread, so it is disabled through Invoke.
                enablePageNavDelegate enPageNav = new enablePageNavDelegate(EnablePageNavigator);
                pageNavigator1.Invoke(enPageNav, false);
                int index = this.usersComboBox.SelectedIndex;

                // The restriction checkbox is read at query time, so it also applies to options
                // built earlier.
                this.searchOption.RestrictSearch = restrictionCheckBox.Checked;

                Trace.WriteLine("Calling GetMessges from EmailFrm "+ Thread.CurrentThread.CurrentUICulture, CATEGORY);
                // Index 0 sends no user id; that is the "All Users" entry whenever GetUsers added
                // one. Any other index sends the selected UserId. Either call writes seqGuid.
                if (index == 0) //Search without User
                    this.conn.GetMessages(this.searchOption, out this.seqGuid, this.eidSearch);
                else
                {
                    this.conn.GetMessages(this.searchOption, out this.seqGuid, this.usersComboBox.SelectedValue.ToString(), this.eidSearch);
                }
			}
			catch (Exception ex)
			{
				errorFrm = new ErrorFrm(this.Text);
				errorFrm.Description = Properties.Resources.descriptionQueryFailed;
				errorFrm.Details = ex.Message;
			}
		}

        /// <summary>
        /// Populates the SearchOptions class from SearchControl dynamic controls.
        /// </summary>
        /// <param name="hitsPerPage">The amount of hits per page.</param>
        /// <param name="hitOffset">The offset of hits.</param>
        /// <returns></returns>
        private SearchOptions GetSearchOptions(int hitsPerPage, int hitOffset)
        {
            // Builds the query from the search rows. Each row may add a field clause, a range
            // clause and a folder clause. Sort field and direction come from columnNumber and
            // columnHits, and databases and labels from the two list boxes. On failure errorFrm is
            // set, and the options built so far, or null, are returned.
            ArrayList fields = new ArrayList();
            ArrayList rfField = new ArrayList();
            List<FolderOpt> folderIds = new List<FolderOpt>();
            List<string> dbIds = new List<string>();
            List<BradatroSearchSvc.Tag> tags = new List<BradatroSearchSvc.Tag>();
            SearchOptions sOptions = null;
            errorFrm = null;

            try
            {
                //Search Clauses
                for (int i = 0; i < alSearchControl.Count; i++)
                {
                    if (((SearchControl)alSearchControl[i]).Field != null)
                    {
                        fields.Add(((SearchControl)alSearchControl[i]).Field);
                    }
                    if (((SearchControl)alSearchControl[i]).RangeField != null)
                    {
                        rfField.Add(((SearchControl)alSearchControl[i]).RangeField);
                    }
                    if (((SearchControl)alSearchControl[i]).FolderField != null)
                    {
                        folderIds.Add(((SearchControl)alSearchControl[i]).FolderField);
                    }
                }
                //Converts the ArrayList to a FieldOpt array
                FieldOpt[] fOpt = new FieldOpt[fields.Count];
                string[] folders = null;
                RangeFieldOpt[] rfOpt = null;
                fields.CopyTo(fOpt);
                sOptions = new SearchOptions();
                sOptions.Fields = fOpt;

                // A body clause whose query starts with "eml:" replaces all field clauses with
                // itself and switches on id search. If several rows match, the last one found
                // wins.
                for (int i = 0; i < fOpt.Length; i++)
                {
                    if (fOpt[i].fieldname.CompareTo("body") == 0)
                    {
                        if (fOpt[i].query.StartsWith("eml:"))
                        {
                            Trace.WriteLine("Eid search >>", CATEGORY);

                            sOptions.Fields = new FieldOpt[] { fOpt[i] };

                            eidSearch = true;
                        }
                    }
                }

                // Folder ids are resolved only when exactly one folder clause exists, which
                // matches what findBtn_Click allows.
                if (folderIds != null && folderIds.Count  == 1)
                {
                    folders = conn.GetFolderIds(folderIds.ToArray());
                }

                if (rfField != null)
                {
                    // Range clauses on the same field are intersected: start takes the larger
                    // value and end the smaller. Two date ranges [10, 50] and [30, 80] become [30,
                    // 50].
                    Dictionary<string, RangeFieldOpt> rfields = new Dictionary<string, RangeFieldOpt>();
                    foreach (RangeFieldOpt field in rfField)
                    {
                        if (rfields.ContainsKey(field.fieldname))
                        {
                            RangeFieldOpt fieldExisting = rfields[field.fieldname];
                            fieldExisting.start = Math.Max(fieldExisting.start, field.start);
                            fieldExisting.end = Math.Min(fieldExisting.end, field.end);
                        }
                        else 
                            rfields.Add(field.fieldname, field);
                    }
                    rfOpt = new RangeFieldOpt[rfields.Values.Count];
                    rfields.Values.CopyTo(rfOpt, 0);
                }

                sOptions.RangeFields = rfOpt;

                sOptions.HitOffset = hitOffset;
                sOptions.HitsPerPage = hitsPerPage;
                // Sorting is always on. The field and direction come from the last clicked column,
                // or from sentdate descending before any click.
                sOptions.Sort = true;
                sOptions.SortField = columnNames[columnNumber];
                sOptions.Ascending = columnHits[columnNumber];

                //Databases
                for (int i = 0; i < dbListBox.SelectedItems.Count; i++)
                {
                    dbIds.Add(((ConnectionName)dbListBox.SelectedItems[i]).DatabaseId);
                }
                sOptions.DBIds = new string[dbIds.Count];
                dbIds.CopyTo(sOptions.DBIds);

                //Labels
                for (int i = 0; i < labelListBox.SelectedItems.Count; i++)
                {
                    // Store-service labels are copied into search-service Tag objects. The type is
                    // converted through its numeric enum value, so the two TagType enums have to
                    // keep matching values.
                    BradatroSearchSvc.Tag _tag = new BradatroSearchSvc.Tag();
                    _tag.Name = ((BradaTroStoreSvc.Tag)labelListBox.SelectedItems[i]).Name;
                    _tag.Type = (BradatroSearchSvc.TagType) ((BradaTroStoreSvc.Tag)labelListBox.SelectedItems[i]).Type; ;
                    _tag.Value = ((BradaTroStoreSvc.Tag)labelListBox.SelectedItems[i]).Value;

                    tags.Add(_tag);
                }
                {
                    // Clauses are joined with Or. Folders stay null unless exactly one folder
                    // clause was given.
                    SearchQuery sQuery = new SearchQuery();
                    sQuery.Or = true;
                    sQuery.Folders = folders;
                    sQuery.Tags = new BradatroSearchSvc.Tag[tags.Count];
                    tags.CopyTo(sQuery.Tags);

                    sOptions.SearchQuery = sQuery;
                }
            }
            catch (Exception ex)
            {
                errorFrm = new ErrorFrm(this.Text);
                errorFrm.Description = Properties.Resources.descriptionQueryFailed;
                errorFrm.Details = ex.Message;
            }
            return sOptions;
        }

        /// <summary>
        /// Populates the SearchOptions class from SearchControl dynamic controls for all emails.
        /// </summary>
        /// <param name="hitsPerPage"></param>
        /// <param name="hitOffset"></param>
        /// <returns></returns>
        private SearchOptions GetSearchOptionsAllEmails(int hitsPerPage, int hitOffset)
        {            
            // Same shape as GetSearchOptions, but one fixed body query replaces the search rows,
            // and no range or folder filter is sent.
            ArrayList fields = new ArrayList();
            List<string> dbIds = new List<string>();
            List<BradatroSearchSvc.Tag> tags = new List<BradatroSearchSvc.Tag>();
            SearchOptions sOptions = null;
            errorFrm = null;

            try
            {
                BradatroSearchSvc.FieldOpt fieldOpt = new BradatroSearchSvc.FieldOpt();
                fieldOpt.fieldname = "body";
                fieldOpt.query = "xfirstword";

                sOptions = new SearchOptions();
                sOptions.Fields = new BradatroSearchSvc.FieldOpt[] { fieldOpt };
                sOptions.HitOffset = hitOffset;
                sOptions.HitsPerPage = hitsPerPage;
                sOptions.Sort = true;
                sOptions.SortField = columnNames[columnNumber];
                sOptions.Ascending = columnHits[columnNumber];

                //Databases
                for (int i = 0; i < dbListBox.SelectedItems.Count; i++)
                {
                    dbIds.Add(((BradaTroStoreSvc.ConnectionName)dbListBox.SelectedItems[i]).DatabaseId);
                }
                sOptions.DBIds = new string[dbIds.Count];
                dbIds.CopyTo(sOptions.DBIds);

                //Labels
                for (int i = 0; i < labelListBox.SelectedItems.Count; i++)
                {
                    BradatroSearchSvc.Tag _tag = new BradatroSearchSvc.Tag();
                    _tag.Name = ((BradaTroStoreSvc.Tag)labelListBox.SelectedItems[i]).Name;
                    _tag.Type = (BradatroSearchSvc.TagType)((BradaTroStoreSvc.Tag)labelListBox.SelectedItems[i]).Type; ;
                    _tag.Value = ((BradaTroStoreSvc.Tag)labelListBox.SelectedItems[i]).Value;

                    tags.Add(_tag);
                }
                {
                    SearchQuery sQuery = new SearchQuery();
                    sQuery.Or = true;
                    sQuery.Tags = new BradatroSearchSvc.Tag[tags.Count];
                    tags.CopyTo(sQuery.Tags);

                    sOptions.SearchQuery = sQuery;
                }
            }
            catch (Exception ex)
            {
                errorFrm = new ErrorFrm(this.Text);
                errorFrm.Description = Properties.Resources.descriptionQueryFailed;
                errorFrm.Details = ex.Message;
            }
            return sOptions;
        }

        /// <summary>
        /// Populates the database and labels lists and the searchControl.
        /// </summary>
        private void PopulateDBs()
        {
			// only populates controls if there were no errors
			if (errorFrm == null)
			{
                // Runs on the UI thread after job 1. It binds the databases and preselects the
                // first active one; SelectedItem is cleared first so only that one starts
                // selected, and with no active database nothing is selected.
                dbListBox.Items.Clear();
                dbListBox.DataSource = connectionList;
                dbListBox.DisplayMember = "DatabaseName";
                dbListBox.ValueMember = "DatabaseId";
                dbListBox.SelectedItem = null;
                for (int i = 0; i < connectionList.Length; i++)
                {
                    if (connectionList[i].IsActive == true)
                    {
                        dbListBox.SelectedValue = connectionList[i].DatabaseId;
                        break;
                    }
                }
                // PopulateTags can set errorFrm. On a label failure, OK on the dialog closes the
                // form; otherwise the first search row is created.
                PopulateTags();

                if (errorFrm != null) // there was an error
				{
					DialogResult result = errorFrm.ShowDialog(this);
					// Ok was pressed - close application
					if (result == DialogResult.OK)
					{
						// closeFrm has to be true before Close, or EmailFrm_FormClosing cancels
						// the close.
						closeFrm = true;
						Close();
						Dispose();
					}
				}
                else
                {
                    AddSearchControl();
                }
			}
			else // error occured
			{
				// The database list failed in GetDbList. OK closes and disposes the form in the
				// same way.
				DialogResult result = errorFrm.ShowDialog(this);
				// Ok was pressed - close application
				if (result == DialogResult.OK)
				{
					closeFrm = true;
					Close();
					Dispose();
				}
			}
        }

        /// <summary>
        /// Populates the label list
        /// </summary>
        private void PopulateTags()
        {
            labelListBox.Items.Clear();
            try
            {
                // A failure is kept in errorFrm, and PopulateDBs shows it.
                BradaTroStoreSvc.Tag[] tags = conn.GetTags();
                List<BradaTroStoreSvc.Tag> tagsList = new List<BradaTroStoreSvc.Tag>();
                foreach (BradaTroStoreSvc.Tag tag in tags)
                {
                    // Remove SPAM system label
                    if (tag.Name == "SPAM" && tag.Type == BradaTroStoreSvc.TagType.System)
                        continue;
                    tagsList.Add(tag);
                }
                // The SPAM system label is left out above. ValueMember is empty, so SelectedItems
                // holds BradaTroStoreSvc.Tag objects, which GetSearchOptions casts.
                labelListBox.DataSource = tagsList;
                labelListBox.DisplayMember = "Value";
                labelListBox.ValueMember = "";
                labelListBox.SelectedItem = null;
            }
            catch (Exception ex)
            {
                errorFrm = new ErrorFrm(this.Text);
                errorFrm.Description = Properties.Resources.listTagsError;
                errorFrm.Details = ex.Message;
            }
        }

        /// <summary>
        /// Sets the correct count of pages retrieved to the pageflipper.
        /// </summary>
        /// <param name="noPages">The number of pages</param>
        private void PopulatePages(int noPages)
        {
            // Turns total hits into pages of 100, with at least one page: 250 hits give 3 pages, 0
            // hits give 1.
            int pages = Convert.ToInt32(Math.Ceiling(noPages / 100.0));
            pages = (pages == 0) ? 1 : pages;
            pageNavigator1.Pages = pages;
        }
        
        /// <summary>
        /// Sets the dataSource of the datagrid.
        /// </summary>
        private void PopulateDataGrid()
        {
            // Runs on the UI thread after job 2, or when findBtn_Click refuses a query. Shows any
            // pending error, rewrites the Sender and Recipients cells, updates status and paging,
            // and re-enables controls, which ends the operation started by the search.
            UserDetails userDetails = null;
            MoveComponents();
            DataTable msgDetails = conn.Messages;
            this.dataGrid1.DataSource = msgDetails;
            if (errorFrm != null)
            {
                errorFrm.ShowDialog(this);
            }
            // If no message are found. Display that no records were found...
            if (msgDetails.Rows.Count == 0)
            {
                noResultslbl.Visible = true;
                ResetStatus(true);
                status.Text = Properties.Resources.readyStatus;
                status.ToolTipText = "";
            }
            else
            {
                // Clears the selection of the current cell, so no row starts highlighted.
                dataGrid1.CurrentCell.Selected = false;
                for (int i = 0; i < dataGrid1.Rows.Count; i++)
                {
                    // Sender and recipient cells arrive as XML. Each is replaced by display names,
                    // and the addresses go into the cell tooltip.
                    userDetails = GetDisplayName(dataGrid1.Rows[i].Cells[Properties.Resources.Sender].Value.ToString());
                    dataGrid1.Rows[i].Cells[Properties.Resources.Sender].Value = userDetails.DisplayName;
                    dataGrid1.Rows[i].Cells[Properties.Resources.Sender].ToolTipText = userDetails.AltText;
                    userDetails = GetDisplayName(dataGrid1.Rows[i].Cells[Properties.Resources.Recipients].Value.ToString());
                    dataGrid1.Rows[i].Cells[Properties.Resources.Recipients].Value = userDetails.DisplayName;
                    dataGrid1.Rows[i].Cells[Properties.Resources.Recipients].ToolTipText = userDetails.AltText;
                    
                }
                downEmailBtn.Enabled = true;
                // The status names the column in columnNumber, which is the column the results are
                // sorted by.
                status.Text = String.Format("{0} {1}", Properties.Resources.readySortedStatus, this.dataGrid1.Columns[columnNumber].Name);
                status.ToolTipText = "";
                items.Text = Convert.ToString(conn.Total) + " " + Properties.Resources.items;
                items.ToolTipText = string.Format("{0} {1}", Properties.Resources.numberItems, items.Text);
            }

            // The page count comes from conn.Total. The navigator is enabled only with more than
            // one page; otherwise focus goes to the last search row.
            populatePagesDelegate popPages = new populatePagesDelegate(PopulatePages);
            pageNavigator1.Invoke(popPages, conn.Total);
            EnableControls(true);
            if (pageNavigator1.Pages > 1)
            {
                enablePageNavDelegate enPageNav = new enablePageNavDelegate(EnablePageNavigator);
                pageNavigator1.Invoke(enPageNav, true);
            }
            else
            {
                // enable the search control
                enableSearchControlDelegate enSearchCtrl = new enableSearchControlDelegate(EnableSearchControl);
                ((SearchControl)alSearchControl[alSearchControl.Count - 1]).Invoke(enSearchCtrl);
            }

            // Ends the operation: closing is allowed again, the clock stops and the busy picture
            // stops.
            closeFrm = true;
            showCursor = false;
            this.timer1.Enabled = false;
            pictureBox1.Enabled = false;
        }

        /// <summary>
        /// Formats the string to the display name.
        /// </summary>
        /// <param name="xmlName">string in format &lt;e1&gt;&lt;e l="0" a="name@mail.com" d="Name" /&gt;&lt;/e1&gt;</param>
        /// <returns></returns>
        public UserDetails GetDisplayName(string xmlName)
        {
            // Wraps the input in an e1 element so several sibling elements parse as one document,
            // then walks every descendant element and joins the d attributes into DisplayName and
            // the a attributes into AltText, separated by ", ". Elements with d values "A" and "B"
            // give "A, B". Malformed XML, or an element missing one of the attributes, shows an
            // error dialog and returns the names gathered so far.
            XmlDocument xmlDoc = null;
            XPathNavigator nav = null;
            UserDetails ud = new UserDetails();
            try
            {
                xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(String.Format("<e1>{0}</e1>",xmlName));
                nav = xmlDoc.CreateNavigator();
                nav.MoveToFirstChild();
                XPathNodeIterator it = nav.SelectDescendants(XPathNodeType.Element, false);
                while (it.MoveNext())
                {
                    ud.DisplayName = (ud.DisplayName.CompareTo(String.Empty) == 0) ? it.Current.SelectSingleNode("@d").Value :
                        String.Format("{0}, {1}", ud.DisplayName, it.Current.SelectSingleNode("@d").Value);
                    ud.AltText = (ud.AltText.CompareTo(String.Empty) == 0) ? it.Current.SelectSingleNode("@a").Value :
                        String.Format("{0}, {1}", ud.AltText, it.Current.SelectSingleNode("@a").Value);   
                }                
            }
            catch (Exception ex)
            {
                errorFrm = new ErrorFrm(this.Text);
                errorFrm.Description = Properties.Resources.listSenderError;
                errorFrm.Details = ex.Message;
                errorFrm.ShowDialog(this);                
            }
            
            return ud;
        }

        /// <summary>
        /// Sets the delegate for the populateSearchControl and adds the search control to the EmailFrm
        /// </summary>
        private void AddSearchControl()
        {
            // Leaves exactly one search row. The first call creates it at the top of the panel;
            // later calls dispose every row after the first. The row is then bound to the
            // connection and this form, reset, and given its clause types.
            ResetStatus(true);
            EnablePageNavigator(false);
            EnableControls(false);
            stopBtn.Enabled = false;
            downEmailBtn.Enabled = false;
            noResultslbl.Visible = false;
            closeFrm = false;
                       
            int Count = 0;          
            if (alSearchControl.Count == 0)
            {
                sc = new SearchControl();
                sc.Search += new SearchControl.SearchEventHandler(this.sc_Search);
                sc.Location = new Point(4, -3);
                sc.Width = searchPanel.Width - 21;
                searchPanel.Controls.Add(sc);
                alSearchControl.Add(sc);
            }
            else 
            {
                Count = alSearchControl.Count - 1;
                //remove all the old dynamic SearchControls.
                for (int i = Count; i > 0; i--)
                {
                    sc = (SearchControl)alSearchControl[i];
                    alSearchControl.RemoveAt(i);
                    sc.Dispose();
                }
            }
            sc = (SearchControl)alSearchControl[0];
            sc.ServiceConn = this.conn;
            sc.EmailFrmParent = this;
            sc.SetDefaults(false);
            populateSearchControl popCtrl = new populateSearchControl(sc.PopulateClauseTypes);
            ((SearchControl)alSearchControl[alSearchControl.Count - 1]).Invoke(popCtrl);
        }

        /// <summary>
        /// Enables or disables controls: TabControl, databaseListbox,
        /// find button and new button; the stop button gets the opposite state.
        /// </summary>
        /// <param name="enabled">true (enable controls) or false (disable controls)</param>
        private void EnableControls(bool enabled)
        {
            // Called with false when a long operation starts and with true when it ends. Stop is
            // the only button enabled while work runs.
            tabControl1.Enabled = enabled;
            dbListBox.Enabled = enabled;
            findBtn.Enabled = enabled;
            newBtn.Enabled = enabled;
            stopBtn.Enabled = !enabled;
        }

        /// <summary>
        /// Positions the cursor in the last clause in the search control
        /// </summary>
        private void EnableSearchControl()
        {
            ((SearchControl)alSearchControl[alSearchControl.Count - 1]).SetFocus();
        }

        /// <summary>
        /// Enables or disables the page navigator.
        /// </summary>
        /// <param name="enabled">true (enable) or false (disable)</param>
        private void EnablePageNavigator(bool enabled)
        {
            // Focus moves into the navigator only when it is enabled.
            pageNavigator1.Enabled = enabled;
            if (enabled)
            {
                pageNavigator1.setFocus();
            }
        }

        /// <summary>
        /// Moves the components that are on the page to the middle of the panel.
        /// </summary>
        private void MoveComponents()
        {
            // Centres horizontally. With a panel 600 pixels wide and a label 200 pixels wide, the
            // label's Left is 200.
            noResultslbl.Left = Convert.ToInt32(Math.Round((panel7.Width - noResultslbl.Width) / 2d));
            pageNavigator1.Left = Convert.ToInt32(Math.Round((panel6.Width - pageNavigator1.Width) / 2d));
        }

        /// <summary>
        /// This function resets the status bar and time.
        /// </summary>
        ///<param name="clearResults">
        ///If true removes all records from the result grid.
        ///</param>
        private void ResetStatus(bool clearResults)
        {
			// The clock text is zeroed only when the timer is not running, so a running operation
			// keeps its time.
			if (!timer1.Enabled)
			{
				executionTime.Text = new DateTime(0).ToString("HH:mm:ss");
                executionTime.ToolTipText = string.Format("{0}: {1}", Properties.Resources.executionTimeStatus, executionTime.Text);
			}

			if (clearResults)
			{
				// Create a new empty result grid - basically removing the old records.
				conn.CreateMsgTable();
				// The grid is rebound to the fresh table from conn. The id columns are hidden, and
				// the date column uses the current culture's short date pattern followed by its
				// long time pattern.
				this.dataGrid1.DataSource = conn.Messages;
				this.dataGrid1.Columns["MessageID"].Visible = false;
                this.dataGrid1.Columns["DatabaseID"].Visible = false;
                this.dataGrid1.Columns[Properties.Resources.DateTime].DefaultCellStyle.Format = string.Format("{0} {1}", CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern, CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern);
			}
			// Paging returns to page 1, except during a header re-sort.
			if (!mouseDown)
			{
				pageNavigator1.SetStartPage();
				pageNavigator1.Pages = 1;
				pageNo = 1;
			}
			status.ToolTipText = "";
            items.Text = "0 " + Properties.Resources.items;
            items.ToolTipText = string.Format("{0} :{1}",Properties.Resources.numberItems , items.Text);
        }

        /// <summary>
        /// Loads contents of the EmailFrm.
        /// Sets the path variable to the BradatroBuilk\Email folder
        /// Sets the statusbar with the username.
        /// </summary>
        private void LoadEmailFrmContents()
        {
            // Runs from the Load handler before any background work: shows the form and fills the
            // path box and status bar with the user name, a zero clock and zero items.
            this.Visible = true;
            this.BringToFront();

			path.Text = downloadPath;
            userDetails.Text = userName;
            userDetails.ToolTipText = string.Format("{0} {1}", userDetails.ToolTipText, userDetails.Text);
            executionTime.Text = new DateTime(0).ToString("HH:mm:ss");
            executionTime.ToolTipText = string.Format("{0}: {1}",Properties.Resources.executionTimeStatus, executionTime.Text);

            items.Text = "0 " + Properties.Resources.items;
            items.ToolTipText = string.Format("{0} :{1}", Properties.Resources.numberItems,items.Text);
        }

        /// <summary>
        /// Stores the connection settings and prepares the search control list and progress bar.
        /// </summary>
        /// <param name="UserName">the user name; the current Windows user is used when none is given</param>
        /// <param name="Password">the password</param>
        /// <param name="CurrentUser">true if the current Windows user is used</param>
        /// <param name="URL">the web application url</param>
        /// <param name="serviceConnection">the webservice reference</param>
        private void Initialize(string UserName, string Password, bool CurrentUser, string URL, Connection serviceConnection)
        {
            // alSearchControl is created here, before anything adds rows to it.
            alSearchControl = new ArrayList(sControls);
			if (!string.IsNullOrEmpty(UserName))
			{
				userName = UserName;
			}
			else
			{
                // Without a user name, the Windows user name shown in the status bar is used.
                userName = System.Environment.UserName;
			}
            // Holds the full Windows identity name of the current process.
            domain = WindowsIdentity.GetCurrent().Name;
            password = Password;
            url = URL;
			currentUser = CurrentUser;
			conn = serviceConnection;
            progress.ProgressBar.Minimum = 0;
            // The progress bar stays hidden until ProcessDownload shows it.
            progress.ProgressBar.Hide();
        }

		/// <summary>
		/// Sets up  the timer - grabs the current time and diplays in textbox.
		/// </summary>
		private void StartTimer()
		{
			// Records the start tick and starts the 200 ms clock.
			oldDate = new TimeSpan(System.DateTime.Now.Ticks);
			timer1.Enabled = true;
		}

		/// <summary>
		/// Contains the code to execute before processing the download.
		/// </summary>
		private void ProcessDownload()
		{
            // Puts the form into job mode before a worker thread starts: the clock restarts, the
            // progress bar gets conn.Total as its maximum, everything but Stop is disabled, and
            // the search tab is shown. DownEmailBtn_EndClick and stopBtn_clickEnd undo these
            // steps.
            Trace.WriteLine(">> Process Download ", CATEGORY);

			status.ToolTipText = "";
            executionTime.Text = new DateTime(0).ToString("HH:mm:ss");
            executionTime.ToolTipText = string.Format("{0}: {1}", Properties.Resources.executionTimeStatus, executionTime.Text);

			StartTimer();
			this.Cursor = Cursors.WaitCursor;
			tabControl1.SelectedTab = searchPage;
			completed = 0;
			progress.Width = PAGESIZE;	// changes back to default width
			progress.ProgressBar.Maximum = conn.Total;
			progress.ProgressBar.Show();
            status.BorderSides = ToolStripStatusLabelBorderSides.Right;
			closeFrm = false;
            showCursor = true;
            EnableControls(false);
            dataGrid1.Enabled = false;
            EnablePageNavigator(false);
			stopBtn.Focus();
			stopBtn.Select();
			downEmailBtn.Enabled = false;

            Trace.WriteLine("<< Process Download ", CATEGORY);
        }

		/// <summary>
		/// Checks if an email address is in a valid format.
		/// </summary>
		/// <param name="emailAddress">The email address to check</param>
		/// <returns>true or false</returns>
        private bool IsValidEmail(string emailAddress)
        {
            try
            {
                System.Net.Mail.MailAddress m = new System.Net.Mail.MailAddress(emailAddress);
                return emailAddress.Equals(m.Address, StringComparison.InvariantCultureIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }
		/// <summary>
		/// Timers the stop button click end.
		/// </summary>
		public void stopBtn_clickEnd(ErrorFrm errorFrm)
		{
			// Restores the form after a job was stopped. The errorFrm parameter hides the field,
			// so only the error passed in is shown.
			showCursor = false;
            timer1.Enabled = false;
            
			if (errorFrm != null)
			{
				errorFrm.ShowDialog(this);
			}
            EnableControls(true);
            dataGrid1.Enabled = true;
            if (pageNavigator1.Pages > 1)
            {
                EnablePageNavigator(true);
            }
            downEmailBtn.Enabled = true;
            ((SearchControl)alSearchControl[alSearchControl.Count - 1]).SetFocus();
            progress.ProgressBar.Value = 0;
            progress.ProgressBar.Hide();
            status.BorderSides = ToolStripStatusLabelBorderSides.None;
			// The status names the job by the same radio-button test used to start it. For a
			// download it includes the last percentage and the worker's download path.
			if (downloadBtn.Checked)
			{
				status.Text = string.Format("{0}{1}% {2} {3}", Properties.Resources.downloadCancelledStatus, completed, Properties.Resources.completedStatus, downEmls.DownloadPath);
			}
			else if (downloadPSTButton.Checked)
			{
				status.Text = Properties.Resources.exportCancelledStatus;
			}
			else
			{
				status.Text = string.Format("{0} ({1}) {2}...{3}% {4}. '{5}'", Properties.Resources.restore, attachmentBtn.Checked ? Properties.Resources.attachments : Properties.Resources.originals, Properties.Resources.cancelledStatus, completed, Properties.Resources.completedStatus, emailAddress.Text);
			}
            status.ToolTipText = status.Text;
			closeFrm = true;
            this.Cursor = Cursors.Default;
		}

		/// <summary>
		/// Contains code that needs to be executed when the add button click thread is finished.
		/// </summary>
		public void addBtn_clickEnd()
		{
			// Re-enables what addBtn_Click disabled. Remove becomes available only with two or
			// more rows, and Download only when results are present.
			addBtn.Enabled = true;
			if (alSearchControl.Count >= 2)
			{
				removeBtn.Enabled = true;
			}
			status.Text = Properties.Resources.readyStatus;
			status.ToolTipText = "";
			EnableControls(true);
			if (conn.Messages.Rows.Count > 0)
			{
				downEmailBtn.Enabled = true;
			}
			closeFrm = true;
			((SearchControl)alSearchControl[alSearchControl.Count-1]).SetFocus();
            this.Cursor = Cursors.Default;
        }

		/// <summary>
		/// Contains the code to execute when the Download thread ends.
		/// </summary>
		public void DownEmailBtn_EndClick()
		{
			// Restores the form after a job completed and reports its result in the status bar,
			// including the download path or the target address where there is one.
			timer1.Enabled = false;
			EnableControls(true);
            dataGrid1.Enabled = true;
			if (pageNavigator1.Pages > 1)
			{
                EnablePageNavigator(true);
			}
			downEmailBtn.Enabled = true;
			((SearchControl)alSearchControl[alSearchControl.Count - 1]).SetFocus();
			if (downloadBtn.Checked)
			{
				status.Text = string.Format("{0}. {1}", Properties.Resources.downloadCompleteStatus, downEmls.DownloadPath);
			}
			else if (downloadPSTButton.Checked)
			{
				status.Text = Properties.Resources.exportCompleteStatus;
			}
			else
			{
				status.Text = string.Format("{0} ({1}) {2}. '{3}'", Properties.Resources.restore, attachmentBtn.Checked ? Properties.Resources.attachments : Properties.Resources.originals, Properties.Resources.complete, emailAddress.Text);
			}
            status.ToolTipText = status.Text;
            progress.ProgressBar.Value = 0;
            progress.ProgressBar.Hide();
            status.BorderSides = ToolStripStatusLabelBorderSides.None;
			closeFrm = true;
			showCursor = false;
			this.Cursor = Cursors.Default;
		}

		/// <summary>
		/// Contains code its executed when a clause in the cross clause is added, removed or applied.
		/// </summary>
		public void ClauseChanged()
		{
			// ResetStatus(false) keeps the grid rows but resets the counters. Paging goes back to
			// page 1 unless a re-sort is running.
			ResetStatus(false);
			EnablePageNavigator(false);
			downEmailBtn.Enabled = false;
		}

		/// <summary>
		/// Updates the progress bar.
		/// </summary>
		/// <param name="i">The value to update the progress bar</param>
		public void UpdateProgressBar(int i)
		{
			// Raises the maximum when a worker reports more than expected, then computes the
			// percentage rounded up from conn.Total. 37 of 120 gives 30.83, shown as 31.
			if (i > progress.ProgressBar.Maximum)
			{
				progress.ProgressBar.Maximum = i;
			}
			progress.ProgressBar.Value = i;
			completed = Convert.ToInt32(Math.Ceiling((double)(((float)i) / ((float)conn.Total) * 100)));
			if (downloadBtn.Checked)
			{
				status.Text = string.Format("{0}{1}% {2}", Properties.Resources.downloadingStatus, completed, Properties.Resources.completedStatus);
			}
			else if (downloadPSTButton.Checked)
			{
				status.Text = string.Format("{0}...{1}% {2}", Properties.Resources.exportingToPSTstatus, completed, Properties.Resources.completedStatus);
			}
			else
			{
				status.Text = string.Format("{0} ({1})...{2}% {3}", Properties.Resources.restoringStatus, attachmentBtn.Checked ? Properties.Resources.attachments : Properties.Resources.originals, completed, Properties.Resources.completedStatus);
			}
		}

		private void sc_Search(object sender, EventArgs e)
		{
			// A search row's Search event runs the same path as the Find button.
			findBtn.PerformClick();
		}

		private void workerThread_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
		{
			// Runs on the background thread. The argument selects the job, and e.Result echoes it
			// so the completion handler can tell the jobs apart.
			switch ((int)e.Argument)
			{
				case 1:
					GetDbList();
					break;
				case 2:
					GetMessages();
					break;
			}
			e.Result = e.Argument;
		}

		private void workerThread_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
		{
			// Only exceptions not caught in DoWork arrive here. GetDbList and GetMessages catch
			// their own, so their errors arrive through errorFrm instead.
			if (e.Error != null)
			{
				LANDETRO.Common.Win.Localization.MessageBox.Show(this, e.Error.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			else
			{
				switch ((int)e.Result)
				{
					case 1:
						PopulateDBs();
                        status.Text = Properties.Resources.readyStatus;
						break;
					case 2:
						PopulateDataGrid();
						break;
				}
			}
            // The cursor is reset after every job, including failed ones.
            this.Cursor = Cursors.Default;
		}

		private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
		{
            // The grid and the navigator are disabled while the download tab is showing; the
            // navigator also needs more than one page.
            this.dataGrid1.Enabled = (tabControl1.SelectedTab != this.downloadPage);
            this.EnablePageNavigator((pageNavigator1.Pages > 1) && (tabControl1.SelectedTab != this.downloadPage));
		}

        /// <summary>
        /// This function is used by PSSTbrowsebutton to open a save File Dialog
        /// </summary>
        /// <param name="sender">The control that triggers the this event</param>
        /// <param name="e">Has the event arguments</param>
        private void PSTbrowseButton_Click(object sender, EventArgs e)
        {
            // Only .pst files are offered, and the first chosen name becomes the PST path.
            SaveFileDialog saveDialog = new SaveFileDialog();
            saveDialog.Filter = "pst files (*.pst)|*.pst";

            DialogResult result = saveDialog.ShowDialog();
            if (result == DialogResult.OK)
            {
                PSTPath.Text = saveDialog.FileNames[0];
            }
        }

        /// <summary>
        /// Function for Download (PST) button click
        /// </summary>
        /// <param name="sender">The control that triggers the this event</param>
        /// <param name="e">Has the event arguments</param>
        private void downloadPSTButton_Click(object sender, EventArgs e)
        {
            // PST mode: the download and restore inputs are turned off, and the PST path and its
            // browse button are turned on.
            downEmailBtn.Text = Properties.Resources.download;
            panel9.Enabled = false;
            panel11.Enabled = false;
            emailAddress.Enabled = false;
            path.Enabled = false;
            browseBtn.Enabled = false;

            if (usersComboBox.SelectedIndex != 0)
                retainFolderStructure.Enabled = true;
            PSTbrowseButton.Enabled = true; PSTPath.Enabled = true;
            retainFolderStructure.Enabled = true;            
            PSTPath.Focus();

        }

        /// <summary>
        /// Function for retainFolderStructure checkbox value changed
        /// </summary>
        /// <param name="sender">The control that triggers the this event</param>
        /// <param name="e">Has the event arguments</param>
        private void retainFolderStructure_CheckedChanged(object sender, EventArgs e)
        {
            // Checking folder retention while "All Users" is selected shows the lblPSTFolder
            // label.
            if (retainFolderStructure.Checked == true)
            {
                Trace.WriteLine("Selected : " + usersComboBox.SelectedValue, CATEGORY);
                if (usersComboBox.SelectedIndex == 0)
                lblPSTFolder.Visible = true;
            }
            else
            {
                lblPSTFolder.Visible = false;
            }
        }

        /// <summary>
        /// Function for selected index change event for Users combo box
        /// </summary>
        /// <param name="sender">The control that triggers the this event</param>
        /// <param name="e">Has the event arguments</param>
        private void usersComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            //If current mode is PST,then check if PST is selected for "All Users"
            if (downloadPSTButton.Enabled == true)
            {
                // downloadPSTButton is enabled only when Outlook was found. Selecting "All Users"
                // clears and disables folder retention, and selecting a single user allows it
                // again.
                if (usersComboBox.SelectedIndex == 0)
                {
                    retainFolderStructure.Checked = false;
                    retainFolderStructure.Enabled = false;
                }
                else
                {
                    retainFolderStructure.Enabled = true;
                    lblPSTFolder.Visible = false;
                }
            }
        }

        /// <summary>
        /// Draws an item of the label list box; the global user label is drawn in red.
        /// </summary>
        private void labelListBox_DrawItem(object sender, DrawItemEventArgs e)
        {
            // Index is -1 when the list box has no items, and nothing is drawn then.
            if (e.Index > -1)
            {
                BradaTroBulkExport.BradaTroStoreSvc.Tag _tag = (BradaTroBulkExport.BradaTroStoreSvc.Tag)((ListBox)sender).Items[e.Index];

                // The user label named LABEL_GLOBAL is drawn in red; every other label is drawn in
                // black.
                if (_tag.Type == BradaTroBulkExport.BradaTroStoreSvc.TagType.User && _tag.Name == "LABEL_GLOBAL")
                {
                    using (Brush b = new SolidBrush(Color.Red))
                    {
                        e.DrawBackground();
                        e.DrawFocusRectangle();
                        e.Graphics.DrawString(_tag.Value, e.Font, b, e.Bounds);
                    }
                }
                else
                {
                    using (Brush b = new SolidBrush(Color.Black))
                    {
                        e.DrawBackground();
                        e.DrawFocusRectangle();
                        e.Graphics.DrawString(_tag.Value, e.Font, b, e.Bounds);
                    }
                }
            }
        }

        private void allEmailsChkBox_CheckedChanged(object sender, EventArgs e)
        {
            // With all emails chosen, the search rows and the add and remove buttons are disabled.
            // Unchecking enables them again, with Remove only when more than one row exists.
            if (this.allEmailsChkBox.Checked == true)
            {
                this.searchPanel.Enabled = false;
                this.addBtn.Enabled = false;
                this.removeBtn.Enabled = false;
            }
            else
            {
                this.searchPanel.Enabled = true;
                this.addBtn.Enabled = true;

                if (alSearchControl.Count > 1)
                {
                    this.removeBtn.Enabled = true;
                }
            }
        }

        private void dbListBox_Click(object sender, EventArgs e)
        {
            // Wired to SelectedValueChanged. An error icon marks the list while no database is
            // selected.
            if (this.dbListBox.SelectedItems.Count == 0)
                this.errorProvider1.SetError(dbListBox, Properties.Resources.SelectDB);
            else
                this.errorProvider1.SetError(dbListBox,"");
        }

        private void labelListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {               
                // Keeps only the most recently chosen label. With index 2 selected, clicking index
                // 5 leaves the order [2, 5], so item 5 stays selected and item 2 is deselected.
                // Errors are only traced.
                TrackSelectionChange((ListBox)sender, listBox1_selection);                  
                if (listBox1_selection.Count > 0)
                {
                    object itembeingedited = labelListBox.Items[listBox1_selection[listBox1_selection.Count - 1]];

                    for (int i = 0; i < labelListBox.SelectedItems.Count; i++)
                    {
                        if (itembeingedited != labelListBox.SelectedItems[i])
                        {
                            labelListBox.SelectedItems.Remove(labelListBox.SelectedItems[i]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error in label list box : " + ex.Message, CATEGORY);
            }
        }

        #region MultiListBoxSelection

        private void TrackSelectionChange(ListBox lb, List<int> selection)
        {
            // Appends newly selected indices at the end and drops any that are no longer selected,
            // so the last entry is always the newest selection.
            ListBox.SelectedIndexCollection col = lb.SelectedIndices;
            foreach (int idx in col)
            {
                if (!selection.Contains(idx))
                    selection.Add(idx);
            }


            // Iterates over a copy, because entries are removed from the list inside the loop.
            foreach (int id in new List<int>(selection))
            {
                if (!col.Contains(id))
                {
                    selection.Remove(id);
                }
            }

        }

        #endregion

        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Disposes the components container, which holds the timer, localization provider and
        /// error provider, then the form itself.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout. Captions, positions and sizes come from the form's resources through
        /// ApplyResources, and the event handlers are wired here. localizationProvider1 is created
        /// and registers the form here, which is why the constructors call ApplyCulture afterwards.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EmailFrm));
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            this.textBox2 = new System.Windows.Forms.TextBox();
            this.comboBox5 = new System.Windows.Forms.ComboBox();
            this.comboBox4 = new System.Windows.Forms.ComboBox();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.comboBox3 = new System.Windows.Forms.ComboBox();
            this.comboBox2 = new System.Windows.Forms.ComboBox();
            this.comboBox1 = new System.Windows.Forms.ComboBox();
            this.panel2 = new System.Windows.Forms.Panel();
            this.dbListBox = new System.Windows.Forms.ListBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.panel4 = new System.Windows.Forms.Panel();
            this.downEmailBtn = new System.Windows.Forms.Button();
            this.newBtn = new System.Windows.Forms.Button();
            this.stopBtn = new System.Windows.Forms.Button();
            this.findBtn = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.searchPage = new System.Windows.Forms.TabPage();
            this.panel5 = new System.Windows.Forms.Panel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.conditionpanel = new System.Windows.Forms.Panel();
            this.allEmailsChkBox = new System.Windows.Forms.CheckBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.searchPanel = new System.Windows.Forms.Panel();
            this.btnpanel = new System.Windows.Forms.Panel();
            this.addBtn = new System.Windows.Forms.Button();
            this.removeBtn = new System.Windows.Forms.Button();
            this.panel12 = new System.Windows.Forms.Panel();
            this.filterPanel = new System.Windows.Forms.Panel();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.usersComboBox = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.labelListBox = new System.Windows.Forms.ListBox();
            this.restrictionCheckBox = new System.Windows.Forms.CheckBox();
            this.downloadPage = new System.Windows.Forms.TabPage();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.lblPSTFolder = new System.Windows.Forms.Label();
            this.retainFolderStructure = new System.Windows.Forms.CheckBox();
            this.PSTbrowseButton = new System.Windows.Forms.Button();
            this.PSTPath = new System.Windows.Forms.TextBox();
            this.downloadPSTButton = new System.Windows.Forms.RadioButton();
            this.emailAddress = new System.Windows.Forms.TextBox();
            this.restoreEmailBtn = new System.Windows.Forms.RadioButton();
            this.panel9 = new System.Windows.Forms.Panel();
            this.originalBtn = new System.Windows.Forms.RadioButton();
            this.attachmentBtn = new System.Windows.Forms.RadioButton();
            this.browseBtn = new System.Windows.Forms.Button();
            this.path = new System.Windows.Forms.TextBox();
            this.downloadBtn = new System.Windows.Forms.RadioButton();
            this.panel11 = new System.Windows.Forms.Panel();
            this.rbMsg = new System.Windows.Forms.RadioButton();
            this.rbEml = new System.Windows.Forms.RadioButton();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel7 = new System.Windows.Forms.Panel();
            this.noResultslbl = new System.Windows.Forms.Label();
            this.dataGrid1 = new System.Windows.Forms.DataGridView();
            this.panel6 = new System.Windows.Forms.Panel();
            this.pageNavigator1 = new UserControls.PageNavigator();
            this.panel8 = new System.Windows.Forms.Panel();
            this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.workerThread = new System.ComponentModel.BackgroundWorker();
            this.panel10 = new System.Windows.Forms.Panel();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.status = new System.Windows.Forms.ToolStripStatusLabel();
            this.progress = new System.Windows.Forms.ToolStripProgressBar();
            this.userDetails = new System.Windows.Forms.ToolStripStatusLabel();
            this.executionTime = new System.Windows.Forms.ToolStripStatusLabel();
            this.items = new System.Windows.Forms.ToolStripStatusLabel();
            this.localizationProvider1 = new LANDETRO.Common.Win.Localization.LocalizationProvider(this.components);
            this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.panel4.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.searchPage.SuspendLayout();
            this.panel5.SuspendLayout();
            this.panel3.SuspendLayout();
            this.conditionpanel.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.btnpanel.SuspendLayout();
            this.filterPanel.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.downloadPage.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.panel9.SuspendLayout();
            this.panel11.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panel7.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGrid1)).BeginInit();
            this.panel6.SuspendLayout();
            this.panel10.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
            this.SuspendLayout();
            // 
            // textBox2
            // 
            resources.ApplyResources(this.textBox2, "textBox2");
            this.textBox2.Name = "textBox2";
            // 
            // comboBox5
            // 
            resources.ApplyResources(this.comboBox5, "comboBox5");
            this.comboBox5.Name = "comboBox5";
            // 
            // comboBox4
            // 
            resources.ApplyResources(this.comboBox4, "comboBox4");
            this.comboBox4.Name = "comboBox4";
            // 
            // textBox1
            // 
            resources.ApplyResources(this.textBox1, "textBox1");
            this.textBox1.Name = "textBox1";
            // 
            // comboBox3
            // 
            resources.ApplyResources(this.comboBox3, "comboBox3");
            this.comboBox3.Name = "comboBox3";
            // 
            // comboBox2
            // 
            resources.ApplyResources(this.comboBox2, "comboBox2");
            this.comboBox2.Name = "comboBox2";
            // 
            // comboBox1
            // 
            resources.ApplyResources(this.comboBox1, "comboBox1");
            this.comboBox1.Name = "comboBox1";
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.dbListBox);
            this.panel2.Controls.Add(this.pictureBox1);
            this.panel2.Controls.Add(this.panel4);
            this.panel2.Controls.Add(this.label1);
            this.panel2.Controls.Add(this.tabControl1);
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.MinimumSize = new System.Drawing.Size(646, 386);
            this.panel2.Name = "panel2";
            this.panel2.Resize += new System.EventHandler(this.panel2_Resize);
            // 
            // dbListBox
            // 
            resources.ApplyResources(this.dbListBox, "dbListBox");
            this.dbListBox.Name = "dbListBox";
            this.dbListBox.SelectionMode = System.Windows.Forms.SelectionMode.MultiSimple;
            this.dbListBox.SelectedValueChanged += new System.EventHandler(this.dbListBox_Click);
            // 
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // panel4
            // 
            resources.ApplyResources(this.panel4, "panel4");
            this.panel4.Controls.Add(this.downEmailBtn);
            this.panel4.Controls.Add(this.newBtn);
            this.panel4.Controls.Add(this.stopBtn);
            this.panel4.Controls.Add(this.findBtn);
            this.panel4.Name = "panel4";
            // 
            // downEmailBtn
            // 
            resources.ApplyResources(this.downEmailBtn, "downEmailBtn");
            this.downEmailBtn.Name = "downEmailBtn";
            this.downEmailBtn.Click += new System.EventHandler(this.DownEmailBtn_Click);
            // 
            // newBtn
            // 
            resources.ApplyResources(this.newBtn, "newBtn");
            this.newBtn.Name = "newBtn";
            this.newBtn.Click += new System.EventHandler(this.newBtn_Click);
            // 
            // stopBtn
            // 
            resources.ApplyResources(this.stopBtn, "stopBtn");
            this.stopBtn.Name = "stopBtn";
            this.stopBtn.MouseLeave += new System.EventHandler(this.stopBtn_MouseLeave);
            this.stopBtn.Click += new System.EventHandler(this.stopBtn_Click);
            this.stopBtn.MouseEnter += new System.EventHandler(this.stopBtn_MouseEnter);
            // 
            // findBtn
            // 
            resources.ApplyResources(this.findBtn, "findBtn");
            this.findBtn.Name = "findBtn";
            this.findBtn.Click += new System.EventHandler(this.findBtn_Click);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.label1.Name = "label1";
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.searchPage);
            this.tabControl1.Controls.Add(this.downloadPage);
            resources.ApplyResources(this.tabControl1, "tabControl1");
            this.tabControl1.HotTrack = true;
            this.tabControl1.MinimumSize = new System.Drawing.Size(506, 297);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.SelectedIndexChanged += new System.EventHandler(this.tabControl1_SelectedIndexChanged);
            // 
            // searchPage
            // 
            this.searchPage.BackColor = System.Drawing.SystemColors.Window;
            this.searchPage.Controls.Add(this.panel5);
            this.searchPage.Controls.Add(this.filterPanel);
            this.searchPage.ForeColor = System.Drawing.SystemColors.ControlText;
            resources.ApplyResources(this.searchPage, "searchPage");
            this.searchPage.Name = "searchPage";
            this.searchPage.Resize += new System.EventHandler(this.searchPage_Resize);
            // 
            // panel5
            // 
            this.panel5.Controls.Add(this.panel3);
            resources.ApplyResources(this.panel5, "panel5");
            this.panel5.Name = "panel5";
            // 
            // panel3
            // 
            this.panel3.BackColor = System.Drawing.Color.WhiteSmoke;
            this.panel3.Controls.Add(this.conditionpanel);
            resources.ApplyResources(this.panel3, "panel3");
            this.panel3.Name = "panel3";
            // 
            // conditionpanel
            // 
            this.conditionpanel.Controls.Add(this.allEmailsChkBox);
            this.conditionpanel.Controls.Add(this.groupBox3);
            resources.ApplyResources(this.conditionpanel, "conditionpanel");
            this.conditionpanel.Name = "conditionpanel";
            // 
            // allEmailsChkBox
            // 
            resources.ApplyResources(this.allEmailsChkBox, "allEmailsChkBox");
            this.allEmailsChkBox.Name = "allEmailsChkBox";
            this.allEmailsChkBox.UseVisualStyleBackColor = true;
            this.allEmailsChkBox.CheckedChanged += new System.EventHandler(this.allEmailsChkBox_CheckedChanged);
            // 
            // groupBox3
            // 
            resources.ApplyResources(this.groupBox3, "groupBox3");
            this.groupBox3.Controls.Add(this.searchPanel);
            this.groupBox3.Controls.Add(this.btnpanel);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.TabStop = false;
            // 
            // searchPanel
            // 
            resources.ApplyResources(this.searchPanel, "searchPanel");
            this.searchPanel.Name = "searchPanel";
            this.searchPanel.TabStop = true;
            // 
            // btnpanel
            // 
            this.btnpanel.Controls.Add(this.addBtn);
            this.btnpanel.Controls.Add(this.removeBtn);
            this.btnpanel.Controls.Add(this.panel12);
            resources.ApplyResources(this.btnpanel, "btnpanel");
            this.btnpanel.Name = "btnpanel";
            // 
            // addBtn
            // 
            resources.ApplyResources(this.addBtn, "addBtn");
            this.addBtn.Name = "addBtn";
            this.addBtn.Click += new System.EventHandler(this.addBtn_Click);
            // 
            // removeBtn
            // 
            resources.ApplyResources(this.removeBtn, "removeBtn");
            this.removeBtn.Name = "removeBtn";
            this.removeBtn.Click += new System.EventHandler(this.removeBtn_Click);
            // 
            // panel12
            // 
            this.panel12.BackColor = System.Drawing.SystemColors.ControlDark;
            this.panel12.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            resources.ApplyResources(this.panel12, "panel12");
            this.panel12.Name = "panel12";
            // 
            // filterPanel
            // 
            this.filterPanel.Controls.Add(this.groupBox2);
            resources.ApplyResources(this.filterPanel, "filterPanel");
            this.filterPanel.Name = "filterPanel";
            // 
            // groupBox2
            // 
            this.groupBox2.BackColor = System.Drawing.SystemColors.Window;
            this.groupBox2.Controls.Add(this.usersComboBox);
            this.groupBox2.Controls.Add(this.label2);
            this.groupBox2.Controls.Add(this.labelListBox);
            this.groupBox2.Controls.Add(this.restrictionCheckBox);
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // usersComboBox
            // 
            this.usersComboBox.DisplayMember = "UserId";
            this.usersComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.usersComboBox, "usersComboBox");
            this.usersComboBox.Name = "usersComboBox";
            this.usersComboBox.ValueMember = "UserId";
            this.usersComboBox.SelectedIndexChanged += new System.EventHandler(this.usersComboBox_SelectedIndexChanged);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // labelListBox
            // 
            this.labelListBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            resources.ApplyResources(this.labelListBox, "labelListBox");
            this.labelListBox.Name = "labelListBox";
            this.labelListBox.SelectionMode = System.Windows.Forms.SelectionMode.MultiSimple;
            this.labelListBox.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.labelListBox_DrawItem);
            this.labelListBox.SelectedIndexChanged += new System.EventHandler(this.labelListBox_SelectedIndexChanged);
            this.labelListBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.labelListBox_KeyPress);
            // 
            // restrictionCheckBox
            // 
            resources.ApplyResources(this.restrictionCheckBox, "restrictionCheckBox");
            this.restrictionCheckBox.Checked = true;
            this.restrictionCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.restrictionCheckBox.Name = "restrictionCheckBox";
            this.restrictionCheckBox.UseVisualStyleBackColor = true;
            // 
            // downloadPage
            // 
            this.downloadPage.BackColor = System.Drawing.SystemColors.Window;
            this.downloadPage.Controls.Add(this.groupBox1);
            resources.ApplyResources(this.downloadPage, "downloadPage");
            this.downloadPage.Name = "downloadPage";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.lblPSTFolder);
            this.groupBox1.Controls.Add(this.retainFolderStructure);
            this.groupBox1.Controls.Add(this.PSTbrowseButton);
            this.groupBox1.Controls.Add(this.PSTPath);
            this.groupBox1.Controls.Add(this.downloadPSTButton);
            this.groupBox1.Controls.Add(this.emailAddress);
            this.groupBox1.Controls.Add(this.restoreEmailBtn);
            this.groupBox1.Controls.Add(this.panel9);
            this.groupBox1.Controls.Add(this.browseBtn);
            this.groupBox1.Controls.Add(this.path);
            this.groupBox1.Controls.Add(this.downloadBtn);
            this.groupBox1.Controls.Add(this.panel11);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // lblPSTFolder
            // 
            resources.ApplyResources(this.lblPSTFolder, "lblPSTFolder");
            this.lblPSTFolder.Name = "lblPSTFolder";
            // 
            // retainFolderStructure
            // 
            resources.ApplyResources(this.retainFolderStructure, "retainFolderStructure");
            this.retainFolderStructure.Name = "retainFolderStructure";
            this.retainFolderStructure.UseVisualStyleBackColor = true;
            this.retainFolderStructure.CheckedChanged += new System.EventHandler(this.retainFolderStructure_CheckedChanged);
            // 
            // PSTbrowseButton
            // 
            resources.ApplyResources(this.PSTbrowseButton, "PSTbrowseButton");
            this.PSTbrowseButton.Name = "PSTbrowseButton";
            this.PSTbrowseButton.Click += new System.EventHandler(this.PSTbrowseButton_Click);
            // 
            // PSTPath
            // 
            resources.ApplyResources(this.PSTPath, "PSTPath");
            this.PSTPath.Name = "PSTPath";
            // 
            // downloadPSTButton
            // 
            this.downloadPSTButton.Checked = true;
            resources.ApplyResources(this.downloadPSTButton, "downloadPSTButton");
            this.downloadPSTButton.Name = "downloadPSTButton";
            this.downloadPSTButton.TabStop = true;
            this.downloadPSTButton.Click += new System.EventHandler(this.downloadPSTButton_Click);
            // 
            // emailAddress
            // 
            resources.ApplyResources(this.emailAddress, "emailAddress");
            this.emailAddress.Name = "emailAddress";
            // 
            // restoreEmailBtn
            // 
            resources.ApplyResources(this.restoreEmailBtn, "restoreEmailBtn");
            this.restoreEmailBtn.Name = "restoreEmailBtn";
            this.restoreEmailBtn.Click += new System.EventHandler(this.restoreEmailBtn_Click);
            // 
            // panel9
            // 
            this.panel9.Controls.Add(this.originalBtn);
            this.panel9.Controls.Add(this.attachmentBtn);
            resources.ApplyResources(this.panel9, "panel9");
            this.panel9.Name = "panel9";
            // 
            // originalBtn
            // 
            resources.ApplyResources(this.originalBtn, "originalBtn");
            this.originalBtn.Name = "originalBtn";
            this.originalBtn.TabStop = true;
            // 
            // attachmentBtn
            // 
            this.attachmentBtn.Checked = true;
            resources.ApplyResources(this.attachmentBtn, "attachmentBtn");
            this.attachmentBtn.Name = "attachmentBtn";
            this.attachmentBtn.TabStop = true;
            // 
            // browseBtn
            // 
            resources.ApplyResources(this.browseBtn, "browseBtn");
            this.browseBtn.Name = "browseBtn";
            this.browseBtn.Click += new System.EventHandler(this.browseBtn_Click);
            // 
            // path
            // 
            resources.ApplyResources(this.path, "path");
            this.path.Name = "path";
            this.path.Leave += new System.EventHandler(this.path_Leave);
            // 
            // downloadBtn
            // 
            this.downloadBtn.Checked = true;
            resources.ApplyResources(this.downloadBtn, "downloadBtn");
            this.downloadBtn.Name = "downloadBtn";
            this.downloadBtn.TabStop = true;
            this.downloadBtn.Click += new System.EventHandler(this.downloadBtn_Click);
            // 
            // panel11
            // 
            this.panel11.Controls.Add(this.rbMsg);
            this.panel11.Controls.Add(this.rbEml);
            resources.ApplyResources(this.panel11, "panel11");
            this.panel11.Name = "panel11";
            // 
            // rbMsg
            // 
            resources.ApplyResources(this.rbMsg, "rbMsg");
            this.rbMsg.Name = "rbMsg";
            this.rbMsg.TabStop = true;
            // 
            // rbEml
            // 
            this.rbEml.Checked = true;
            resources.ApplyResources(this.rbEml, "rbEml");
            this.rbEml.Name = "rbEml";
            this.rbEml.TabStop = true;
            // 
            // splitter1
            // 
            this.splitter1.BackColor = System.Drawing.SystemColors.InactiveCaptionText;
            resources.ApplyResources(this.splitter1, "splitter1");
            this.splitter1.Name = "splitter1";
            this.splitter1.TabStop = false;
            this.splitter1.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.splitter1_SplitterMoved);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.panel7);
            this.panel1.Controls.Add(this.panel6);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // panel7
            // 
            this.panel7.Controls.Add(this.noResultslbl);
            this.panel7.Controls.Add(this.dataGrid1);
            resources.ApplyResources(this.panel7, "panel7");
            this.panel7.Name = "panel7";
            // 
            // noResultslbl
            // 
            resources.ApplyResources(this.noResultslbl, "noResultslbl");
            this.noResultslbl.BackColor = System.Drawing.SystemColors.Window;
            this.noResultslbl.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.noResultslbl.Name = "noResultslbl";
            // 
            // dataGrid1
            // 
            this.dataGrid1.AllowUserToAddRows = false;
            this.dataGrid1.AllowUserToDeleteRows = false;
            this.dataGrid1.AllowUserToOrderColumns = true;
            this.dataGrid1.AllowUserToResizeRows = false;
            dataGridViewCellStyle1.BackColor = System.Drawing.Color.WhiteSmoke;
            this.dataGrid1.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle1;
            this.dataGrid1.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dataGrid1.BackgroundColor = System.Drawing.SystemColors.Window;
            this.dataGrid1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dataGrid1.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
            this.dataGrid1.ClipboardCopyMode = System.Windows.Forms.DataGridViewClipboardCopyMode.Disable;
            this.dataGrid1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            resources.ApplyResources(this.dataGrid1, "dataGrid1");
            this.dataGrid1.MultiSelect = false;
            this.dataGrid1.Name = "dataGrid1";
            this.dataGrid1.ReadOnly = true;
            this.dataGrid1.RowHeadersVisible = false;
            this.dataGrid1.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGrid1.ShowCellErrors = false;
            this.dataGrid1.ShowEditingIcon = false;
            this.dataGrid1.ShowRowErrors = false;
            this.dataGrid1.ColumnHeaderMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dataGrid1_ColumnHeaderMouseClick);
            this.dataGrid1.CellContentDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGrid1_CellContentDoubleClick);
            // 
            // panel6
            // 
            this.panel6.Controls.Add(this.pageNavigator1);
            this.panel6.Controls.Add(this.panel8);
            resources.ApplyResources(this.panel6, "panel6");
            this.panel6.Name = "panel6";
            // 
            // pageNavigator1
            // 
            resources.ApplyResources(this.pageNavigator1, "pageNavigator1");
            this.pageNavigator1.Justification = UserControls.PageNavigator.JustificationEnum.Left;
            this.pageNavigator1.Name = "pageNavigator1";
            this.pageNavigator1.Pages = 1;
            this.pageNavigator1.PageFlipped += new UserControls.PageNavigator.PageFlippedEventHandler(this.pageNavigator1_PageFlipped);
            // 
            // panel8
            // 
            this.panel8.BackColor = System.Drawing.SystemColors.ControlDark;
            resources.ApplyResources(this.panel8, "panel8");
            this.panel8.Name = "panel8";
            // 
            // timer1
            // 
            this.timer1.Interval = 200;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // workerThread
            // 
            this.workerThread.WorkerReportsProgress = true;
            this.workerThread.WorkerSupportsCancellation = true;
            this.workerThread.DoWork += new System.ComponentModel.DoWorkEventHandler(this.workerThread_DoWork);
            this.workerThread.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.workerThread_RunWorkerCompleted);
            // 
            // panel10
            // 
            resources.ApplyResources(this.panel10, "panel10");
            this.panel10.Controls.Add(this.statusStrip1);
            this.panel10.Name = "panel10";
            // 
            // statusStrip1
            // 
            this.statusStrip1.GripMargin = new System.Windows.Forms.Padding(4);
            this.statusStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Visible;
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.status,
            this.progress,
            this.userDetails,
            this.executionTime,
            this.items});
            resources.ApplyResources(this.statusStrip1, "statusStrip1");
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.ShowItemToolTips = true;
            this.statusStrip1.Stretch = false;
            // 
            // status
            // 
            this.status.BorderStyle = System.Windows.Forms.Border3DStyle.Etched;
            this.status.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.status.Margin = new System.Windows.Forms.Padding(0, 3, 3, 2);
            this.status.Name = "status";
            this.status.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            resources.ApplyResources(this.status, "status");
            this.status.Spring = true;
            // 
            // progress
            // 
            this.progress.Margin = new System.Windows.Forms.Padding(0, 3, 2, 3);
            this.progress.Name = "progress";
            this.progress.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            this.progress.Padding = new System.Windows.Forms.Padding(1, 0, 1, 0);
            resources.ApplyResources(this.progress, "progress");
            // 
            // userDetails
            // 
            this.userDetails.BorderSides = ((System.Windows.Forms.ToolStripStatusLabelBorderSides)((System.Windows.Forms.ToolStripStatusLabelBorderSides.Left | System.Windows.Forms.ToolStripStatusLabelBorderSides.Right)));
            this.userDetails.BorderStyle = System.Windows.Forms.Border3DStyle.Etched;
            this.userDetails.Name = "userDetails";
            resources.ApplyResources(this.userDetails, "userDetails");
            // 
            // executionTime
            // 
            this.executionTime.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Right;
            this.executionTime.BorderStyle = System.Windows.Forms.Border3DStyle.Etched;
            this.executionTime.Name = "executionTime";
            resources.ApplyResources(this.executionTime, "executionTime");
            // 
            // items
            // 
            this.items.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Right;
            this.items.BorderStyle = System.Windows.Forms.Border3DStyle.Etched;
            this.items.Name = "items";
            resources.ApplyResources(this.items, "items");
            // 
            // localizationProvider1
            // 
            this.localizationProvider1.AddForm(this);
            // 
            // errorProvider1
            // 
            this.errorProvider1.ContainerControl = this;
            // 
            // EmailFrm
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.panel10);
            this.Controls.Add(this.splitter1);
            this.Controls.Add(this.panel2);
            this.Name = "EmailFrm";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.EmailFrm_FormClosed);
            this.Resize += new System.EventHandler(this.EmailFrm_Resize);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.EmailFrm_FormClosing);
            this.Load += new System.EventHandler(this.EmailFrm_Load);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.panel4.ResumeLayout(false);
            this.tabControl1.ResumeLayout(false);
            this.searchPage.ResumeLayout(false);
            this.panel5.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.conditionpanel.ResumeLayout(false);
            this.conditionpanel.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.btnpanel.ResumeLayout(false);
            this.filterPanel.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.downloadPage.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.panel9.ResumeLayout(false);
            this.panel11.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel7.ResumeLayout(false);
            this.panel7.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGrid1)).EndInit();
            this.panel6.ResumeLayout(false);
            this.panel10.ResumeLayout(false);
            this.panel10.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        #region Delegates

        /// <summary>
        /// Delegate for the methode: EnablePageNavigator - Makes tab controls through thread safe.
        /// </summary>
        private delegate void enablePageNavDelegate(bool enabled);

        /// <summary>
        /// Delegate for EnableSearchControl
        /// </summary>
        private delegate void enableSearchControlDelegate();

        /// <summary>
        /// Delegate for the methode: PopulateDBs - Makes tab controls through thread safe.
        /// </summary>
        private delegate void populateDbDelegate(ConnectionName[] connectionList);

        /// <summary>
        /// Delegate for the methode: PopulateDataGrid - Makes tab controls through thread safe.
        /// </summary>
        private delegate void populateDataGridDelegate(DataTable messages);

        /// <summary>
        /// Delegate for the methode: PopulatePages - Makes tab controls through thread safe.
        /// </summary>
        private delegate void populatePagesDelegate(int noPages);

        /// <summary>
        /// Delegate for: SearchControl.PopulateClauseTypes
        /// </summary>
        private delegate void populateSearchControl();

        #endregion
    }
}
