/*
 * Lists the EML archive, SQL Server audit and pool databases found in CSLocalCache, lets the user
 * tick the ones to bring up to date, and runs the schema work on background threads. Once the form
 * is shown, PopulateDatabaseList fills the database and data-source dictionaries, and PopulateList
 * builds the ticked list from them. The Upgrade button, or a one-shot timer in auto-start mode,
 * calls InitialiseStart, which copies the ticked GUIDs into dbList and starts StartProcess on a
 * parent thread. StartProcess runs four Process workers, which claim list positions through the
 * shared index counter and call UpgradeDatabase for each one, reporting progress by invoking
 * UpdateStatus on the UI thread. Every store call impersonates the entered domain account when one
 * was typed in, and closing the form signals, waits for and finally aborts the workers.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using System.IO;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Threading;
using System.Security.Principal;

using BradaTro;
using BradaTro.CS;
using BradaTro.Store;
using BradaTro.Ada.Security;
using BradaTro.Exceptions;

using LANDETRO.Common.Win.Localization;
using MessageBox = LANDETRO.Common.Win.Localization.MessageBox;

namespace ArchiveStoresUpgrader
{
    public partial class MainForm : Form
    {
        #region Enumerations

        /// <summary>
        /// States a database moves through during a run. A worker passes one of them, with the
        /// database GUID, to UpdateStatus, which shows the matching localized text in the third
        /// list column.
        /// </summary>
        private enum UpdateDBStatus
        {
            StatusCheckingVersion,
            StatusDBNotSupported,
            StatusFailed,
            StatusLatestSchema,
            StatusSchemaCorrupt,
            StatusUpdateFailed,
            StatusUpdateSuccessful,
            StatusUpdateTokensFailed,
            StatusUpdatingSchema,
            StatusUpdatingTokens,
            StatusUpgradeFailed,
            StatusUpgradeSuccessful,
            StatusUpgradingDB,
            StatusVerificationFailed,
            StatusVerifyingSchema
        }

        #endregion

        #region Private memebers

        /// <summary>
        /// Schema management object shared by all four workers. InitialiseStart creates a new one
        /// at the start of each run, so it is null until the first run begins.
        /// </summary>
        private BradaTro.Store.Management storeManagement;
        /// <summary>
        /// Every database found by PopulateDatabaseList, keyed by GUID. It is filled on the UI
        /// thread before any worker starts and is only read afterwards, by PopulateList and
        /// UpgradeDatabase. A repeated GUID makes Add throw, which abandons the rest of the scan.
        /// </summary>
        private Dictionary<Guid, DBDetails> dbDetailsDict = new Dictionary<Guid, DBDetails>();
        /// <summary>
        /// Mail data sources keyed by their position in the cache's location list (0, 1, 2, ...).
        /// The whole dictionary is handed to the polling dialog on close.
        /// </summary>
        private Dictionary<int, ServerDetails> serverDetailsDict = new Dictionary<int, ServerDetails>();
        /// <summary>
        /// Builds one connection string per database. It is created once and used by every worker
        /// through UpgradeDatabase.
        /// </summary>
        private ConnectionStringBuilder cnxBldr;
        /// <summary>
        /// GUIDs that were ticked when the current run began. Workers read it by position and do
        /// not change it during the run.
        /// </summary>
        private List<Database> dbList = new List<Database>();
        private Thread parentThread;
        /// <summary>
        /// The four workers of the latest run. It stays null until StartProcess runs, and
        /// FormClosing uses that to tell whether there is anything to wait for.
        /// </summary>
        private Thread[] threadPool;
        /// <summary>
        /// Stop signal for the workers. It is set only in FormClosing and never reset, so once it
        /// is set no worker takes another database.
        /// </summary>
        private ManualResetEvent mre;
        /// <summary>
        /// Last list position claimed by any worker. StartProcess sets it to -1, and every claim is
        /// made with Interlocked.Increment, so two workers never get the same position.
        /// </summary>
        private int index = 0;

        /// <summary>
        /// Worker threads must not touch controls, so status and button changes go through these
        /// delegates and Control.Invoke. Invoke runs the delegate on the UI thread and blocks the
        /// calling worker until it finishes.
        /// </summary>
        private delegate void UpdateStatusDelegate(Guid databaseGuid, UpdateDBStatus status);
        private UpdateStatusDelegate updateStatusDelegate;
        private delegate void UpdateButtonStatusDelegate(bool enabled);
        private UpdateButtonStatusDelegate updateButtonStatusDelegate;

        /// <summary>
        /// Compares list items by its SortColumn and Order. ColumnClick and PopulateList change
        /// those two values and then call Sort.
        /// </summary>
        private ListViewColumnSorter lvwColumnSorter;

        /// <summary>
        /// Result of the most recent credentials dialog, read back through WasDialogCancelled.
        /// </summary>
        private bool dialogCancelled = false;
        /// <summary>
        /// Set at the start of FormClosing. After that, StartProcess starts no further workers and
        /// shows no error box.
        /// </summary>
        private bool mainFormClosing = false;
        /// <summary>
        /// Passed to the constructor. When true, the list shows a loading status and the run starts
        /// by itself about two seconds after the form is shown.
        /// </summary>
        private bool autoStartUpgrade = false;

        /// <summary>
        /// DNS domain of the logged-in user, read in MainForm_Load. Null or empty means the user is
        /// not a domain user and must type in credentials.
        /// </summary>
        private string domain = string.Empty;

        /// <summary>
        /// Domain account typed in by a user who is not logged on to a domain, and null otherwise.
        /// When it is set, every scan and store call impersonates this account.
        /// </summary>
        private Credentials domainCredentials;
        /// <summary>
        /// Number of databases found by PopulateDatabaseList, whether or not they are ticked for a
        /// run.
        /// </summary>
        private int totalDBCount = 0;
        /// <summary>
        /// Databases counted as done in the current run. Workers raise it with
        /// Interlocked.Increment, and StartProcess clears it after the run.
        /// </summary>
        private int upgradedDBCount = 0;

        #endregion

        #region Control event handlers

        private void btnExit_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Starts a run over the ticked databases. StartProcess disables this button until the run
        /// ends, and enables it again only in the case described there.
        /// </summary>
        private void btnUpgrade_Click(object sender, EventArgs e)
        {
            this.InitialiseStart();
        }

        #endregion

        #region Menu Event Handlers

        /// <summary>
        /// Ticks every row, so the next run includes every listed database.
        /// </summary>
        private void mnuSelectAll_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < lstMain.Items.Count; i++)
            {
                this.lstMain.Items[i].Checked = true;
            }
        }

        /// <summary>
        /// Unticks every row. A run started with nothing ticked gives the workers an empty dbList:
        /// the first claim returns 0, which fails the bounds check, and every worker then stops.
        /// </summary>
        private void mnuUnselectAll_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < this.lstMain.Items.Count; i++)
            {
                this.lstMain.Items[i].Checked = false;
            }
        }

        #endregion

        #region Form Event Handlers

        /// <summary>
        /// Reads the user's DNS domain, which MainForm_Shown uses to decide whether to ask for
        /// credentials. Also picks the description text for manual or automatic start.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            Trace.WriteLine("Info - >>MainForm_Load", "Fabrikam MailArchiver Bulk Schema Upgrader");

            this.Text = "Fabrikam MailArchiver Bulk Schema Upgrader";

            // GetEnvironmentVariable returns null when the variable is not set. MainForm_Shown
            // tests the value with IsNullOrEmpty, so null and empty both mean the user is not on a
            // domain.
            this.domain = System.Environment.GetEnvironmentVariable("USERDNSDOMAIN");

            if (this.autoStartUpgrade)
            {
                lblDescription.Text = ArchiveStoresUpgrader.Properties.Resources.MainDescriptionAutoStart;
            }
            else
            {
                lblDescription.Text = ArchiveStoresUpgrader.Properties.Resources.MainDescription;
            }
            
            Trace.WriteLine("Info - <<MainForm_Load", "Fabrikam MailArchiver Bulk Schema Upgrader");
        }

        /// <summary>
        /// Runs after the form is first displayed, so the credentials dialog and any error box
        /// raised while loading appear over a visible main window.
        /// </summary>
        private void MainForm_Shown(object sender, EventArgs e)
        {
            Trace.WriteLine("Info - >>MainForm_Shown", "Fabrikam MailArchiver Bulk Schema Upgrader");

            // A domain user works under their own logon. Anyone else must first supply domain
            // credentials, and if that dialog is cancelled the list stays empty and auto-start
            // never fires.
            if (!string.IsNullOrEmpty(this.domain))
            {
                Trace.WriteLine("Info - User logged in as domain user.", "Fabrikam MailArchiver Bulk Schema Upgrader");

                this.PopulateDatabaseList();
                this.PopulateList();

                if (this.autoStartUpgrade)
                {
                    Trace.WriteLine("Info - Starting upgrade automatically.", "Fabrikam MailArchiver Bulk Schema Upgrader");
                    // The button is disabled at once, so no second run can be started during the
                    // timer's delay. tmrMain's interval is 2000 ms, so the run begins about 2 s
                    // later.
                    btnUpgrade.Enabled = false;
                    this.tmrMain.Start();
                }
            }
            else
            {
                Trace.WriteLine("Info - User NOT logged in as domain user.", "Fabrikam MailArchiver Bulk Schema Upgrader");

                // The dialog is modal, so loading waits until it is closed.
                using (UserCredentialsForm form = new UserCredentialsForm())
                {
                    if (form.ShowDialog() == DialogResult.OK)
                    {
                        // Only an OK result keeps the credentials. A cancelled dialog leaves
                        // domainCredentials null, which skips loading below.
                        this.domainCredentials = form.Credentials;
                    }
                }

                if (this.domainCredentials != null)
                {
                    // Same loading path as for a domain user, except that the scan and every later
                    // store call impersonate the entered account.
                    this.PopulateDatabaseList();
                    this.PopulateList();

                    if (this.autoStartUpgrade)
                    {
                        Trace.WriteLine("Info - Starting upgrade automatically.", "Fabrikam MailArchiver Bulk Schema Upgrader");
                        btnUpgrade.Enabled = false;
                        this.tmrMain.Start();
                    }
                }
            }
            
            Trace.WriteLine("Info - <<MainForm_Shown", "Fabrikam MailArchiver Bulk Schema Upgrader");
        }

        /// <summary>
        /// Offers the polling dialog when data sources exist and none of them is active, then stops
        /// the workers. The flag blocks new workers, the event stops further claims, and each
        /// started worker is waited for and aborted if it runs too long.
        /// </summary>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // AllServersInactive returns true for an empty dictionary, so the count check keeps
            // the dialog from appearing when there are no data sources at all.
            if (this.serverDetailsDict.Count > 0 && this.AllServersInactive())
            {
                Trace.WriteLine("Info - Display email polling form.", "Fabrikam MailArchiver Bulk Schema Upgrader");
                using (EMailPollingForm form = new EMailPollingForm(this.serverDetailsDict, this.domainCredentials))
                {
                    form.ShowDialog();
                }
            }
            
            // Set before the wait, so a StartProcess that is still creating workers starts no more
            // of them.
            this.mainFormClosing = true;

            if (threadPool != null)
            {
                // Workers test this event before each claim. A database already being processed
                // still runs to the end unless the wait below runs out.
                this.mre.Set();

                for (int i = 0; i < threadPool.Length; i++)
                {
                    // An unstarted thread cannot be joined, so it is passed over.
                    if (threadPool[i].ThreadState != System.Threading.ThreadState.Unstarted)
                    {
                        // Each worker gets up to 3000 ms to finish. With four workers, closing can
                        // wait about 4 × 3000 ms = 12 s before the last abort. Messages are pumped
                        // during the wait so the workers' Invoke calls can complete.
                        Stopwatch waitTimer = Stopwatch.StartNew();
                        while (!threadPool[i].Join(50) && waitTimer.ElapsedMilliseconds < 3000)
                        {
                            Application.DoEvents();
                        }

                        // Join(0) checks, without waiting, whether the worker ended during the
                        // loop above.
                        if (!threadPool[i].Join(0))
                        {
                            Trace.WriteLine(
                                string.Format(
                                    "Info - MainForm_FormClosing: Aborting thread {0} (Name: {1})",
                                    i.ToString(), threadPool[i].Name),
                                "Fabrikam MailArchiver Bulk Schema Upgrader");

                            threadPool[i].Abort();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clicking the column that is already sorted flips its direction, and clicking any other
        /// column sorts it ascending. For example, two clicks on the Name column sort ascending and
        /// then descending.
        /// </summary>
        private void lstMain_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            try
            {
                Trace.WriteLine("Info - >>lstMain_ColumnClick", "Fabrikam MailArchiver Bulk Schema Upgrader");

                // Determine if clicked column is already the column that is 
                // being sorted.

                if (e.Column == this.lvwColumnSorter.SortColumn)
                {
                    // Reverse the current sort direction for this column.

                    if (this.lvwColumnSorter.Order == SortOrder.Ascending)
                    {
                        this.lvwColumnSorter.Order = SortOrder.Descending;
                    }
                    else
                    {
                        this.lvwColumnSorter.Order = SortOrder.Ascending;
                    }
                }
                else
                {
                    // Set the column number that is to be sorted; default to
                    // ascending.

                    this.lvwColumnSorter.SortColumn = e.Column;
                    this.lvwColumnSorter.Order = SortOrder.Ascending;
                }

                // Perform the sort with these new sort options.

                this.lstMain.Sort();
            }
            catch (Exception ex)
            {
                // A sort failure is traced and otherwise ignored, and the list keeps its current
                // order.
                Trace.WriteLine(
                    string.Format("Error - lstMain_ColumnClick: {0}", ex.Message),
                    "Fabrikam MailArchiver Bulk Schema Upgrader");
            }
            finally
            {
                Trace.WriteLine("Info - <<lstMain_ColumnClick", "Fabrikam MailArchiver Bulk Schema Upgrader");
            }
            
        }

        /// <summary>
        /// One-shot timer for auto-start. Stopping it first makes InitialiseStart run once rather
        /// than every 2000 ms.
        /// </summary>
        private void tmrMain_Tick(object sender, EventArgs e)
        {
            Trace.WriteLine("Info - >>tmrMain_Tick: Stopping timer...", "Fabrikam MailArchiver Bulk Schema Upgrader");

            tmrMain.Stop();
            // InitialiseStart reads the ticks at this moment, so changes made during the
            // two-second delay are honoured.
            InitialiseStart();

            Trace.WriteLine("Info - <<tmrMain_Tick", "Fabrikam MailArchiver Bulk Schema Upgrader");
        }

        #endregion

        #region Consructor

        /// <summary>
        /// autoStart selects automatic start. cultureName goes to the localization provider, which
        /// tries it before the registry setting.
        /// </summary>
        public MainForm(bool autoStart, String cultureName)
        {
            // Loads the remoting settings from the application configuration file before any
            // remote object is used.
            System.Runtime.Remoting.RemotingConfiguration.Configure(
                AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, true);

            // The controls must exist before ApplyCulture and the sorter assignment below reach
            // them.
            InitializeComponent();

            this.localizationProvider.ApplyCulture(
                "MAR6",
                cultureName,
                LocalizationOrder.CultureNameThenRegistry);

            this.autoStartUpgrade = autoStart;           

            cnxBldr = new ConnectionStringBuilder(this);
            updateStatusDelegate = new UpdateStatusDelegate(UpdateStatus);
            updateButtonStatusDelegate = new UpdateButtonStatusDelegate(UpdateStatusButton);
            // Created unsignalled. FormClosing is the only place that sets it.
            mre = new ManualResetEvent(false);

            // From here on the list sorts through this comparer. PopulateList and ColumnClick only
            // change its column and order before calling Sort.
            lvwColumnSorter = new ListViewColumnSorter();
            this.lstMain.ListViewItemSorter = this.lvwColumnSorter;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Main initialise method: 
        ///     Initialise BradaTro.Store
        ///     Add selected DBs to DB list
        ///     Start parent thread
        /// </summary>
        private void InitialiseStart()
        {
            try
            {   
                Trace.WriteLine("Info - >>InitialiseStart", "Fabrikam MailArchiver Bulk Schema Upgrader");
                
                // A new management object is created for each run, and all four workers share it.
                this.storeManagement = BradaTro.Store.Management.CreateInstance();
                // The work list is rebuilt from the current ticks on each run, so unticked rows
                // are never processed.
                this.dbList.Clear();

                foreach (ListViewItem item in this.lstMain.Items)
                {
                    if (item.Checked)
                    {
                        Guid dbGuid = (Guid)item.Tag;
                        // Only the GUID is kept. The worker looks the details up again in
                        // dbDetailsDict.
                        this.dbList.Add(new Database(dbGuid));
                    }
                }

                // Waiting for the workers happens on this thread, not on the UI thread. The form
                // therefore keeps pumping messages, and the workers' Invoke calls can run.
                parentThread = new Thread(new ThreadStart(StartProcess));
                parentThread.Start();

                Trace.WriteLine("Info - InitialiseStart: Parent thread started...", "Fabrikam MailArchiver Bulk Schema Upgrader");
            }
            catch (Exception ex)
            {
                Trace.WriteLine(
                    string.Format("Error - InitialiseStart: {0}", ex.Message),
                    "Fabrikam MailArchiver Bulk Schema Upgrader");
            }
            finally
            {
                Trace.WriteLine("Info - <<InitialiseStart", "Fabrikam MailArchiver Bulk Schema Upgrader");
            }
        }

        /// <summary>
        /// List all DB's from core
        /// </summary>
        private void PopulateDatabaseList()
        {
            // When domain credentials were entered, impersonation stays active for the whole scan.
            // DisposeContext ends it on every exit path.
            WindowsImpersonationContext context = null;

            try
            {
                Trace.WriteLine("Info - >>PopulateDatabaseList", "Fabrikam MailArchiver Bulk Schema Upgrader");

                // A non-domain user reads the configuration as the account they typed in. A domain
                // user runs as themselves.
                if (this.domainCredentials != null)
                {
                    AdaFormsIdentity identity = new AdaFormsIdentity(this.domainCredentials.User, this.domainCredentials.Password);
                    context = identity.ImpersonateUser();
                }

                // When impersonation started above, WindowsIdentity.GetCurrent returns the
                // impersonated account, so the call context is entered as that account.
                AdaIdentity identityCore = new AdaWindowsIdentity(WindowsIdentity.GetCurrent());
                using (AdaCallContext adaCallContext = identityCore.EnterCallContext(true))
                {
                    CSLocalCache csCache = null;

                    try
                    {
                        // Creating the cache may throw ConfigurationException, which is reported
                        // below with the error text for connecting to the core.
                        csCache = new CSLocalCache();

                        //Archive...
                        for (int i = 0; i < csCache.Store.Databases.Length; i++)
                        {
                            // Only EML archive databases are listed. Entries in the store with
                            // other message types are passed over.
                            if (csCache.Store.Databases[i].MessageType == MessageType.Eml)
                            {
                                Guid databaseGuid = new Guid(csCache.Store.Databases[i].Guid);
                                DBDetails dbDetails = new DBDetails(csCache.Store.Databases[i].DatabaseName, databaseGuid,
                                            csCache.Store.Databases[i].DatabaseType, csCache.Store.Databases[i].MetaEngine,
                                            csCache.Store.Databases[i].ConfigBrowse.OuterXml, csCache.Store.Databases[i].MessageType);

                                // Add throws on a repeated GUID. The exception lands in the outer
                                // catch and ends the scan, keeping the databases found so far.
                                this.dbDetailsDict.Add(databaseGuid, dbDetails);
                                totalDBCount++;
                            }
                        }
                        
                        //Auditing...
                        for (int i = 0; i < csCache.Auditing.Databases.Length; i++)
                        {
                            // Only Auditing entries on SQL Server are taken from the auditing list (a Firebird
                            // audit database is made and kept by the Store).
                            if (csCache.Auditing.Databases[i].MessageType == MessageType.Audit
                                && csCache.Auditing.Databases[i].DatabaseType == BradaTro.CS.DatabaseType.MsSql)
                            {
                                Guid databaseGuid = new Guid(csCache.Auditing.Databases[i].Guid);
                                // The name shown for an audit database is the Database value of
                                // its parsed SQL configuration, not a name taken from the entry
                                // itself.
                                Store.Dal.SqlConfiguration sqlConfig = ParseConfiguration(csCache.Auditing.Databases[i].ConfigArchive.OuterXml);
                                // Audit databases pass the default engine value. PopulateList
                                // looks at the engine only for file-system databases.
                                DBDetails dbDetails = new DBDetails(sqlConfig.Database,
                                                databaseGuid,
                                                csCache.Auditing.Databases[i].DatabaseType,
                                                default(MetaDbEngine),
                                                csCache.Auditing.Databases[i].ConfigArchive.OuterXml,
                                                csCache.Auditing.Databases[i].MessageType);
 
                                this.dbDetailsDict.Add(databaseGuid, dbDetails);
                                totalDBCount++;
                            }
                        }

                        //Pool...
                        for (int i = 0; i < csCache.PoolConnections.Databases.Length; i++)
                        {
                            // Pool connections use the same EML filter and the same fields as
                            // archive databases.
                            if (csCache.PoolConnections.Databases[i].MessageType == MessageType.Eml)
                            {
                                Guid databaseGuid = new Guid(csCache.PoolConnections.Databases[i].Guid);
                                DBDetails dbDetails = new DBDetails(csCache.PoolConnections.Databases[i].DatabaseName,
                                                        databaseGuid,
                                                        csCache.PoolConnections.Databases[i].DatabaseType,
                                                        csCache.PoolConnections.Databases[i].MetaEngine,
                                                        csCache.PoolConnections.Databases[i].ConfigBrowse.OuterXml,
                                                        csCache.PoolConnections.Databases[i].MessageType);

                                this.dbDetailsDict.Add(databaseGuid, dbDetails);
                                totalDBCount++;
                            }
                        }

                        // Every data source is recorded, active or not, so the inactive check on
                        // close can see all of them.
                        for (int i = 0; i < csCache.DataSources.Locations.Length; i++)
                        {
                            ServerDetails serverDetails = null;

                            // ExOleDb locations and all other location types are parsed by
                            // different loaders and give the server name under different property
                            // names. Any type other than ExOleDb is read as an IMAP location.
                            if (csCache.DataSources.Locations[i].Type == LocationType.ExOleDb)
                            {
                                ExOleDbLocation exloc = ExOleDbLocation.LoadXml(csCache.DataSources.Locations[i].Config.OuterXml);

                                serverDetails = new ServerDetails(
                                    exloc.Mailbox,
                                    exloc.ServerName,
                                    csCache.DataSources.Locations[i].Active,
                                    csCache.DataSources.Locations[i].DatasourceName,
                                    csCache.DataSources.Locations[i].Type);
                            }
                            else
                            {
                                ImapLocation imaploc = ImapLocation.LoadXml(csCache.DataSources.Locations[i].Config.OuterXml);

                                serverDetails = new ServerDetails(
                                    imaploc.Mailbox,
                                    imaploc.Server,
                                    csCache.DataSources.Locations[i].Active,
                                    csCache.DataSources.Locations[i].DatasourceName,
                                    csCache.DataSources.Locations[i].Type);
                            }

                            // Keyed by loop position, so the keys run from 0 to count-1 and cannot
                            // repeat.
                            this.serverDetailsDict.Add(i, serverDetails);
                        }
                    }
                    catch (ConfigurationException ex)
                    {
                        // Impersonation ends before the message box is shown. The finally block
                        // then finds context null and does nothing more.
                        this.DisposeContext(ref context);

                        MessageBox.Show(this, 
                            ArchiveStoresUpgrader.Properties.Resources.MessageErrorConnectingToCore, 
                            "Fabrikam MailArchiver Bulk Schema Upgrader", MessageBoxButtons.OK, 
                            MessageBoxIcon.Error);

                        Trace.WriteLine(
                            string.Format("Error - PopulateDatabaseList: ConfigurationException: {0}", ex.Message),
                            "Fabrikam MailArchiver Bulk Schema Upgrader");
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches any other failure, including a repeated GUID. Entries already added to
                // the dictionaries stay there and are still shown.
                this.DisposeContext(ref context);

                MessageBox.Show(this, 
                    ArchiveStoresUpgrader.Properties.Resources.MessageErrorRetrievingDBs, 
                    "Fabrikam MailArchiver Bulk Schema Upgrader", MessageBoxButtons.OK, 
                    MessageBoxIcon.Error);

                Trace.WriteLine(
                    string.Format("Error - PopulateDatabaseList: {0}", ex.Message),
                    "Fabrikam MailArchiver Bulk Schema Upgrader");

                // After the short message, the full exception is traced, including its stack
                // trace.
                Trace.WriteLine(ex, "Fabrikam MailArchiver Bulk Schema Upgrader");
            }
            finally
            {
                this.DisposeContext(ref context);

                Trace.WriteLine("Info - <<PopulateDatabaseList", "Fabrikam MailArchiver Bulk Schema Upgrader");
            }
        }
        
        /// <summary>
        /// Deserializes an XML configuration into the store's Config type and returns its SQL
        /// settings.
        /// </summary>
        private Store.Dal.SqlConfiguration ParseConfiguration(string configuration)
        {
            Store.Dal.Config config = null;
            StringReader reader = null;

            try
            {
                Trace.WriteLine("Info - >>ParseConfiguration", "Fabrikam MailArchiver Bulk Schema Upgrader");

                XmlSerializer xmlSerialiser = new XmlSerializer(typeof(Store.Dal.Config));
                reader = new StringReader(configuration);
                config = (Store.Dal.Config)xmlSerialiser.Deserialize(reader);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(
                    string.Format("Error - ParseConfiguration: {0}", ex.Message),
                    "Fabrikam MailArchiver Bulk Schema Upgrader");
            }
            finally
            {
                if (reader != null)
                {
                    // Closing the reader in finally releases it whether or not deserialization
                    // succeeded.
                    reader.Close();
                }

                Trace.WriteLine("Info - <<ParseConfiguration", "Fabrikam MailArchiver Bulk Schema Upgrader");
            }

            return config.SqlConfiguration;
        }

        /// <summary>
        /// Populates the list view with DB info
        /// </summary>
        private void PopulateList()
        {
            try
            {
                Trace.WriteLine("Info - >>PopulateList", "Fabrikam MailArchiver Bulk Schema Upgrader");

                // When no databases were found, the list and its columns keep their designer state
                // and nothing is sorted.
                if (this.dbDetailsDict.Count > 0)
                {
                    // Clear removes columns as well as rows, so the three columns are added again
                    // each time. UpdateStatus relies on the status column being the third one
                    // (index 2).
                    this.lstMain.Clear();
                    lstMain.Columns.Add(ArchiveStoresUpgrader.Properties.Resources.ColumnName, 200, HorizontalAlignment.Left);
                    lstMain.Columns.Add(ArchiveStoresUpgrader.Properties.Resources.ColumnType, 100, HorizontalAlignment.Left);
                    lstMain.Columns.Add(ArchiveStoresUpgrader.Properties.Resources.ColumnStatus, 250, HorizontalAlignment.Left);
                    int imagePos = 0;

                    foreach (KeyValuePair<Guid, DBDetails> database in this.dbDetailsDict)
                    {
                        // imagePos only counts rows, and its value is passed as each row's image
                        // index.
                        ListViewItem item = new ListViewItem(database.Value.DatabaseName, imagePos);
                        // Every database starts ticked, so a list nobody has touched upgrades
                        // everything.
                        item.Checked = true;
                        item.Tag = database.Value.DatabaseGUID;

                        string dbType = string.Empty;

                        switch (database.Value.DatabaseType)
                        {
                            case DatabaseType.Access:
                                dbType = ArchiveStoresUpgrader.Properties.Resources.DBTypeAccess;
                                break;

                            case DatabaseType.FireBird:
                                dbType = ArchiveStoresUpgrader.Properties.Resources.DBTypeFireBird;
                                break;

                            // File-system stores are labelled by their metadata engine. An engine
                            // other than Firebird or SQL Server leaves the type column blank.
                            case DatabaseType.FS:
                                if (database.Value.MetaDBEngine == MetaDbEngine.FireBird)
                                {
                                    dbType = ArchiveStoresUpgrader.Properties.Resources.DBTypeFSFireBird;
                                }
                                else if (database.Value.MetaDBEngine == MetaDbEngine.MsSql)
                                {
                                    dbType = ArchiveStoresUpgrader.Properties.Resources.DBTypeFSMsSql;
                                }
                                break;

                            case DatabaseType.BradaTro3:
                                dbType = ArchiveStoresUpgrader.Properties.Resources.DBTypeBradaTro3;
                                break;

                            case DatabaseType.MsSql:
                                dbType = ArchiveStoresUpgrader.Properties.Resources.DBTypeMsSql;
                                break;

                            case DatabaseType.MySql:
                                dbType = ArchiveStoresUpgrader.Properties.Resources.DBTypeMySql;
                                break;

                            case DatabaseType.None:
                                dbType = ArchiveStoresUpgrader.Properties.Resources.DBTypeNone;
                                break;
                        }

                        item.SubItems.Add(dbType);

                        // In auto-start mode, the status column shows a loading text until the
                        // first update from a worker replaces it.
                        if (this.autoStartUpgrade)
                        {
                            item.SubItems.Add(ArchiveStoresUpgrader.Properties.Resources.StatusLoading);
                        }
                        else
                        {
                            item.SubItems.Add("");
                        }

                        lstMain.Items.Add(item);
                        imagePos++;
                    }

                    // Sorts ascending by name after filling and records that in the sorter, so the
                    // next click on Name flips the order to descending.
                    lvwColumnSorter.SortColumn = 0;
                    lvwColumnSorter.Order = SortOrder.Ascending;

                    this.lstMain.Sort();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, 
                    ArchiveStoresUpgrader.Properties.Resources.MessageErrorPopulatingList, 
                    "Fabrikam MailArchiver Bulk Schema Upgrader", MessageBoxButtons.OK, 
                    MessageBoxIcon.Error);

                Trace.WriteLine(
                    string.Format("Error - PopulateList: {0}", ex.Message),
                    "Fabrikam MailArchiver Bulk Schema Upgrader");
            }
            finally
            {
                Trace.WriteLine("Info - <<PopulateList", "Fabrikam MailArchiver Bulk Schema Upgrader");
            }
        }

        /// <summary>
        /// Launch credentials dialog
        /// </summary>
        internal Credentials AskForCredentials(string databaseName)
        {
            // Shows the credentials dialog for one database and records whether it was cancelled.
            // Returns null on cancel. If showing the dialog throws, it also returns null, and
            // dialogCancelled keeps its previous value.
            Credentials credentials = null;

            try
            {
                Trace.WriteLine("Info - >>AskForCredentials", "Fabrikam MailArchiver Bulk Schema Upgrader");

                Trace.WriteLine("Info - Display Credentials Form...", "Fabrikam MailArchiver Bulk Schema Upgrader");
                using (CredentialsForm frm = new CredentialsForm(databaseName))
                {
                    if (frm.ShowDialog() == DialogResult.OK)
                    {
                        // The credentials are returned to the caller and are not stored on the
                        // form.
                        credentials = frm.Credentials;
                        this.dialogCancelled = false;
                    }
                    else
                    {
                        this.dialogCancelled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(
                    string.Format("Error - AskForCredentials: {0}", ex.Message),
                    "Fabrikam MailArchiver Bulk Schema Upgrader");
            }
            finally
            {
                Trace.WriteLine("Info - <<AskForCredentials", "Fabrikam MailArchiver Bulk Schema Upgrader");
            }

            return credentials;
        }

        /// <summary>
        /// Displays incorrect credentials dialog
        /// </summary>
        internal void DisplayIncorrectCredentialsMessage()
        {
            MessageBox.Show(this, 
                ArchiveStoresUpgrader.Properties.Resources.MessageErrorIncorrectCredentials,
                "Fabrikam MailArchiver Bulk Schema Upgrader", MessageBoxButtons.OK, 
                MessageBoxIcon.Error);
        }

        /// <summary>
        /// Return if the user cancelled a dialog
        /// </summary>
        internal bool WasDialogCancelled()
        {
            // Reflects only the most recent AskForCredentials call, because a single field is
            // shared by every caller.
            return this.dialogCancelled;
        }

        /// <summary>
        /// Called by threads to process DBs
        /// </summary>
        private void Process()
        {
            try
            {
                int pos = 0;

                Trace.WriteLine("Info - >>Process", "Fabrikam MailArchiver Bulk Schema Upgrader");

                // Stops when the close event is set or when claims have run past the end of
                // dbList. With three databases, for example, the claims return 0, 1 and 2 in some
                // order across the workers. The next claim returns 3, which is skipped, and index
                // 3 then ends every loop.
                while ((!mre.WaitOne(0, false)) && (index < this.dbList.Count))
                {
                    // Interlocked.Increment returns the new value, so each worker gets a distinct
                    // position even when several pass the loop test together.
                    pos = Interlocked.Increment(ref index);

                    // Several workers can pass the loop test at the same time and push index past
                    // the end, so the claimed position is checked again before it is used.
                    if (pos < this.dbList.Count)
                    {
                        Trace.WriteLine(string.Format("Info - Calling UpgradeDatabase {0}", this.dbList[pos].DatabaseGuid), "Fabrikam MailArchiver Bulk Schema Upgrader");

                        // A failure on one database is caught inside UpgradeDatabase, so the
                        // worker goes on to its next claim.
                        UpgradeDatabase(this.dbList[pos].DatabaseGuid);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(
                    string.Format("Error - Process: {0}", ex.Message),
                    "Fabrikam MailArchiver Bulk Schema Upgrader");
            }
            finally
            {
                Trace.WriteLine("Info - <<Process", "Fabrikam MailArchiver Bulk Schema Upgrader");
            }
        }

        /// <summary>
        /// Starts DB processing
        /// </summary>
        private void StartProcess()
        {
            MethodInvoker mi = null;

            try
            {
                Trace.WriteLine("Info - >>StartProcess", "Fabrikam MailArchiver Bulk Schema Upgrader");

                // Disables the Upgrade button for the run. Invoke returns only after the UI thread
                // has done it.
                this.Invoke(updateButtonStatusDelegate, (object)false);

                // Set to -1 so that the first Interlocked.Increment in Process yields position 0.
                this.index = -1;
                // At most four databases are processed in parallel, whatever the number of ticked
                // databases.
                this.threadPool = new Thread[4];
                
                for (int i = 0; i < threadPool.Length; i++)
                {
                    if (!this.mainFormClosing)
                    {
                        this.threadPool[i] = new Thread(new ThreadStart(Process));
                        // The names 0 to 3 appear in the abort trace written on close.
                        this.threadPool[i].Name = i.ToString();
                        this.threadPool[i].Start();

                        Trace.WriteLine(
                            string.Format("Info - StartProcess: Worker thread {0} started...", i.ToString()),
                            "Fabrikam MailArchiver Bulk Schema Upgrader");
                    }
                }

                for (int i = 0; i < threadPool.Length; i++)
                {
                    // Joins the workers in order, so this loop ends only after every worker has
                    // finished.
                    this.threadPool[i].Join();

                    Trace.WriteLine(
                        string.Format("Info - StartProcess: Worker thread {0} finished.", i.ToString()),
                        "Fabrikam MailArchiver Bulk Schema Upgrader");
                }

                // Compares against every database found, not only the ticked ones. For example,
                // five found, three ticked and all three done gives 3 against 5, so the button is
                // enabled again. With all five ticked and done, it stays disabled.
                if (this.upgradedDBCount != this.totalDBCount)
                {
                    this.Invoke(updateButtonStatusDelegate, (object)true);
                }

                // Cleared so that a later run counts from zero.
                this.upgradedDBCount = 0;
            }
            catch (Exception ex)
            {
                // Reporting the failure goes through Invoke on the form. Any exception raised
                // while doing so is swallowed, so nothing escapes this background thread.
                try
                {
                    Trace.WriteLine(
                        string.Format("Error - StartProcess: {0}", ex.Message),
                        "Fabrikam MailArchiver Bulk Schema Upgrader");

                    // No error box is shown once closing has begun.
                    if (!this.mainFormClosing)
                    {
                        if (mi == null)
                        {
                            mi = delegate()
                            {
                                MessageBox.Show(this,
                                    ArchiveStoresUpgrader.Properties.Resources.MessageErrorStartingUpgrade,
                                    "Fabrikam MailArchiver Bulk Schema Upgrader", MessageBoxButtons.OK,
                                    MessageBoxIcon.Error);
                            };
                        }

                        this.Invoke(mi);
                    }
                }
                catch{}
            }
            finally
            {
                Trace.WriteLine("Info - <<StartProcess", "Fabrikam MailArchiver Bulk Schema Upgrader");
            }
        }

        /// <summary>
        /// Main schema upgrade method
        /// </summary>
        /// <param name="databaseGuid">Database to upgrade</param>
        private void UpgradeDatabase(Guid databaseGuid)
        {
            DBDetails databaseDetails;
            string connectionString;
            MethodInvoker mi = null;

            try
            {
                Trace.WriteLine("Info - >>UpgradeDatabase", "Fabrikam MailArchiver Bulk Schema Upgrader");

                // The indexer throws for a GUID that is not in the dictionary. That ends in the
                // catch below with only a trace.
                databaseDetails = dbDetailsDict[databaseGuid];
                if (databaseDetails != null)
                {
                    // Uses the typed-in domain credentials, if any. An empty result means no
                    // working credentials were obtained.
                    connectionString = this.cnxBldr.GetConnectionString(databaseDetails, this.domainCredentials);
                    if (string.IsNullOrEmpty(connectionString))
                    {
                        // The row shows the failure before the message box appears. Both run on
                        // the UI thread, and the worker waits until the box is closed.
                        this.Invoke(updateStatusDelegate, databaseGuid, UpdateDBStatus.StatusFailed);
                        Trace.WriteLine("Info - UpgradeDatabase: No correct credentials supplied!", "Fabrikam MailArchiver Bulk Schema Upgrader");

                        if (mi == null)
                        {
                            mi = delegate()
                            {
                                MessageBox.Show(this,
                                    ArchiveStoresUpgrader.Properties.Resources.MessageErrorNoCredentials,
                                    "Fabrikam MailArchiver Bulk Schema Upgrader", MessageBoxButtons.OK,
                                    MessageBoxIcon.Error);
                            };
                        }

                        // Returns after reporting, so no schema work is tried without a connection
                        // string.
                        this.Invoke(mi);
                        return;
                    }

                    // The schema state stored with the database details chooses the path: verify
                    // only, update then verify, upgrade then verify, or just report. Besides the
                    // success paths, only NotSupported and ReadOnly raise upgradedDBCount.
                    switch (databaseDetails.DatabaseSchemaDetails.SchemaType)
                    {
                        case Store.Management.SchemaTypes.Current:

                            // database is already in the latest schema, do verification
                            if (VerifySchema(connectionString, databaseDetails))
                            {
                                // Indexing databases skip the token update and count as done after
                                // verification alone.
                                if (databaseDetails.DatabaseSchemaDetails.MsgType != Store.Management.MessageType.Indexing)
                                {
                                    if (UpdateTokens(connectionString, databaseDetails))
                                    {
                                        Trace.WriteLine(
                                            string.Format("Info - UpgradeDatabase: Update Tokens completed successfully for db {0}({1})!",
                                            databaseDetails.DatabaseName, databaseGuid),
                                            "Fabrikam MailArchiver Bulk Schema Upgrader");

                                        // Counted as done only when both verification and the
                                        // token update succeed.
                                        this.Invoke(updateStatusDelegate, databaseGuid, UpdateDBStatus.StatusLatestSchema);

                                        Interlocked.Increment(ref this.upgradedDBCount);
                                    }
                                    else
                                    {
                                        Trace.WriteLine(
                                            string.Format("Warning - UpgradeDatabase: Update Tokens Failed for db {0}({1})!",
                                            databaseDetails.DatabaseName, databaseGuid),
                                            "Fabrikam MailArchiver Bulk Schema Upgrader");

                                        this.Invoke(updateStatusDelegate, databaseGuid, UpdateDBStatus.StatusUpdateTokensFailed);
                                    }
                                }
                                else
                                {
                                    
                                    Trace.WriteLine(
                                        string.Format("Info - UpgradeDatabase: Schema Verification completed successfully for db {0}({1})!",
                                        databaseDetails.DatabaseName, databaseGuid),
                                        "Fabrikam MailArchiver Bulk Schema Upgrader");

                                    this.Invoke(updateStatusDelegate, databaseGuid, UpdateDBStatus.StatusLatestSchema);

                                    Interlocked.Increment(ref this.upgradedDBCount);
                                }
                            }
                            else
                            {
                                Trace.WriteLine(
                                    string.Format("Warning - UpgradeDatabase: Schema Verification Failed for db {0}({1})!",
                                    databaseDetails.DatabaseName, databaseGuid),
                                    "Fabrikam MailArchiver Bulk Schema Upgrader");

                                this.Invoke(updateStatusDelegate, databaseGuid, UpdateDBStatus.StatusVerificationFailed);
                            }

                            break;

                        // Verification only. No token update follows on this path.
                        case Store.Management.SchemaTypes.VerificationRequired:

                            // do verification
                            if (VerifySchema(connectionString, databaseDetails))
                            {
                                Trace.WriteLine(
                                    string.Format("Info - UpgradeDatabase: Schema Verification completed successfully for db {0}({1})!",
                                    databaseDetails.DatabaseName, databaseGuid),
                                    "Fabrikam MailArchiver Bulk Schema Upgrader");

                                this.Invoke(updateStatusDelegate, databaseGuid, UpdateDBStatus.StatusLatestSchema);

                                Interlocked.Increment(ref this.upgradedDBCount);
                            }
                            else
                            {
                                Trace.WriteLine(
                                    string.Format("Warning - UpgradeDatabase: Schema Verification Failed for db {0}({1})!",
                                    databaseDetails.DatabaseName, databaseGuid),
                                    "Fabrikam MailArchiver Bulk Schema Upgrader");

                                this.Invoke(updateStatusDelegate, databaseGuid, UpdateDBStatus.StatusVerificationFailed);
                            }

                            break;

                        // Update, then verify, then update tokens, whatever the message type.
                        case Store.Management.SchemaTypes.UpdateRequired:

                            // do update
                            if (UpdateSchema(connectionString, databaseDetails))
                            {
                                Trace.WriteLine(
                                    string.Format("Info - UpgradeDatabase: Update completed successfully for db {0}({1})!",
                                    databaseDetails.DatabaseName, databaseGuid),
                                    "Fabrikam MailArchiver Bulk Schema Upgrader");

                                // The row shows success after the update alone. It is overwritten
                                // if verification or the token update fails afterwards.
                                this.Invoke(updateStatusDelegate, databaseGuid, UpdateDBStatus.StatusUpdateSuccessful);

                                // do verification
                                if (VerifySchema(connectionString, databaseDetails))
                                {
                                    if (UpdateTokens(connectionString, databaseDetails))
                                    {
                                        Trace.WriteLine(
                                            string.Format("Info - UpgradeDatabase: Update Tokens completed successfully for db {0}({1})!",
                                            databaseDetails.DatabaseName, databaseGuid),
                                            "Fabrikam MailArchiver Bulk Schema Upgrader");

                                        this.Invoke(updateStatusDelegate, databaseGuid, UpdateDBStatus.StatusUpdateSuccessful);

                                        Interlocked.Increment(ref this.upgradedDBCount);
                                    }
                                    else
                                    {
                                        Trace.WriteLine(
                                            string.Format("Warning - UpgradeDatabase: Update Tokens Failed for db {0}({1})!",
                                            databaseDetails.DatabaseName, databaseGuid),
                                            "Fabrikam MailArchiver Bulk Schema Upgrader");

                                        this.Invoke(updateStatusDelegate, databaseGuid, UpdateDBStatus.StatusUpdateTokensFailed);
                                    }
                                }
                                else
                                {
                                    Trace.WriteLine(
                                        string.Format("Warning - UpgradeDatabase: Schema Verification Failed for db {0}({1})!",
                                        databaseDetails.DatabaseName, databaseGuid),
                                        "Fabrikam MailArchiver Bulk Schema Upgrader");

                                    this.Invoke(updateStatusDelegate, databaseGuid, UpdateDBStatus.StatusVerificationFailed);
                                }
                            }
                            else
                            {
                                Trace.WriteLine(
                                    string.Format("Warning - UpgradeDatabase: Update Failed for db {0}({1})!",
                                    databaseDetails.DatabaseName, databaseGuid),
                                    "Fabrikam MailArchiver Bulk Schema Upgrader");

                                this.Invoke(updateStatusDelegate, databaseGuid, UpdateDBStatus.StatusUpdateFailed);
                            }

                            break;

                        // An unsupported database is left unchanged but still counts as done, so
                        // on its own it does not leave the Upgrade button enabled.
                        case Store.Management.SchemaTypes.NotSupported:

                            // database is not supported
                            Trace.WriteLine(
                                 string.Format("Warning - UpgradeDatabase: Database {0}({1}) cannot be used as it is not supported!",
                                 databaseDetails.DatabaseName, databaseGuid),
                                 "Fabrikam MailArchiver Bulk Schema Upgrader");

                            this.Invoke(updateStatusDelegate, databaseGuid, UpdateDBStatus.StatusDBNotSupported);

                            Interlocked.Increment(ref this.upgradedDBCount);

                            break;

                        // A read-only database counts as done with no status change, so its row
                        // keeps whatever it showed before.
                        case Store.Management.SchemaTypes.ReadOnly:

                            Interlocked.Increment(ref this.upgradedDBCount);

                            break;

                        // A corrupt database is not counted, so any run that includes one ends
                        // with the Upgrade button enabled.
                        case Store.Management.SchemaTypes.Corrupted:

                            // database is corrupt, should no longer attempt to upgrade
                            Trace.WriteLine(
                                string.Format("Warning - UpgradeDatabase: Upgrade Failed for db {0}({1}) because it is corrupt!",
                                databaseDetails.DatabaseName, databaseGuid),
                                "Fabrikam MailArchiver Bulk Schema Upgrader");

                            this.Invoke(updateStatusDelegate, databaseGuid, UpdateDBStatus.StatusSchemaCorrupt);

                            break;

                        // A true result from CheckSchemaVersion is treated as already current.
                        // False leads to Upgrade, then verification, then the token update for
                        // databases that are not indexing databases.
                        case Store.Management.SchemaTypes.Upgradable:

                            // upgrade needed
                            if (!CheckSchemaVersion(connectionString, databaseDetails))
                            {
                                if (Upgrade(connectionString, databaseDetails))
                                {
                                    Trace.WriteLine(
                                        string.Format("Info - UpgradeDatabase: Upgrade completed successfully for db {0}({1})!",
                                        databaseDetails.DatabaseName, databaseGuid),
                                        "Fabrikam MailArchiver Bulk Schema Upgrader");

                                    // do verification
                                    if (VerifySchema(connectionString, databaseDetails))
                                    {
                                        if (databaseDetails.DatabaseSchemaDetails.MsgType != Store.Management.MessageType.Indexing)
                                        {
                                            if (UpdateTokens(connectionString, databaseDetails))
                                            {
                                                Trace.WriteLine(
                                                    string.Format("Info - UpgradeDatabase: Update Token completed successfully for db {0}({1})!",
                                                    databaseDetails.DatabaseName, databaseGuid),
                                                    "Fabrikam MailArchiver Bulk Schema Upgrader");

                                                this.Invoke(updateStatusDelegate, databaseGuid, UpdateDBStatus.StatusUpgradeSuccessful);

                                                Interlocked.Increment(ref this.upgradedDBCount);
                                            }
                                            else
                                            {
                                                Trace.WriteLine(
                                                    string.Format("Warning - UpgradeDatabase: Update Tokens Failed for db {0}({1})!",
                                                    databaseDetails.DatabaseName, databaseGuid),
                                                    "Fabrikam MailArchiver Bulk Schema Upgrader");

                                                this.Invoke(updateStatusDelegate, databaseGuid, UpdateDBStatus.StatusUpdateTokensFailed);
                                            }
                                        }
                                        else
                                        {
                                            Trace.WriteLine(
                                                string.Format("Info - UpgradeDatabase: Schema Verification completed successfully for db {0}({1})!",
                                                databaseDetails.DatabaseName, databaseGuid),
                                                "Fabrikam MailArchiver Bulk Schema Upgrader");

                                            this.Invoke(updateStatusDelegate, databaseGuid, UpdateDBStatus.StatusUpgradeSuccessful);

                                            Interlocked.Increment(ref this.upgradedDBCount);
                                        }
                                    }
                                    else
                                    {
                                        Trace.WriteLine(
                                            string.Format("Warning - UpgradeDatabase: Schema Verification Failed for db {0}({1})!",
                                            databaseDetails.DatabaseName, databaseGuid),
                                            "Fabrikam MailArchiver Bulk Schema Upgrader");

                                        this.Invoke(updateStatusDelegate, databaseGuid, UpdateDBStatus.StatusVerificationFailed);
                                    }
                                }
                                else
                                {
                                    Trace.WriteLine(
                                        string.Format("Warning - UpgradeDatabase: Upgrade Failed for db {0}({1})!",
                                        databaseDetails.DatabaseName, databaseGuid),
                                        "Fabrikam MailArchiver Bulk Schema Upgrader");

                                    this.Invoke(updateStatusDelegate, databaseGuid, UpdateDBStatus.StatusUpgradeFailed);
                                }
                            }
                            else
                            {
                                Trace.WriteLine(
                                    "Info - UpgradeDatabase: Schema is the latest!",
                                    "Fabrikam MailArchiver Bulk Schema Upgrader");

                                // Reported as the latest schema with no verification or token
                                // update.
                                this.Invoke(updateStatusDelegate, databaseGuid, UpdateDBStatus.StatusLatestSchema);

                                Interlocked.Increment(ref this.upgradedDBCount);
                            }

                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(
                    string.Format("Error - UpgradeDatabase: {0}", ex.Message),
                    "Fabrikam MailArchiver Bulk Schema Upgrader");
            }
            finally
            {
                Trace.WriteLine("Info - <<UpgradeDatabase", "Fabrikam MailArchiver Bulk Schema Upgrader");
            }

        }

        /// <summary>
        /// Updates schema
        /// </summary>
        private bool UpdateSchema(string connectionString, DBDetails databaseDetails)
        {
            WindowsImpersonationContext context = null;
            // status starts false, so an exception at any step reports failure to UpgradeDatabase.
            bool status = false;

            try
            {
                Trace.WriteLine("Info - >>UpdateSchema", "Fabrikam MailArchiver Bulk Schema Upgrader");

                // The status is shown before impersonation starts, so the row updates even if
                // impersonation then fails.
                this.Invoke(this.updateStatusDelegate, databaseDetails.DatabaseGUID, UpdateDBStatus.StatusUpdatingSchema);

                if (this.domainCredentials != null)
                {
                    AdaFormsIdentity identity = new AdaFormsIdentity(this.domainCredentials.User, this.domainCredentials.Password);
                    context = identity.ImpersonateUser();
                }


                // Any exception from the store leaves status false, so the caller sees a failure
                // instead of an exception.
                status = this.storeManagement.UpdateSchema(connectionString, databaseDetails.DatabaseSchemaDetails);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(
                    string.Format("Error - UpdateSchema: {0}", ex.Message),
                    "Fabrikam MailArchiver Bulk Schema Upgrader");
            }
            finally
            {
                // Impersonation ends here on both success and failure, before the worker's next
                // step.
                this.DisposeContext(ref context);

                Trace.WriteLine("Info - <<UpdateSchema", "Fabrikam MailArchiver Bulk Schema Upgrader");
            }

            return status;
        }
       
        /// <summary>
        /// Updates tokens
        /// </summary>
        private bool UpdateTokens(string connectionString, DBDetails databaseDetails)
        {
            WindowsImpersonationContext context = null;
            bool status = false;

            try
            {
                Trace.WriteLine("Info - >>UpdateTokens", "Fabrikam MailArchiver Bulk Schema Upgrader");

                this.Invoke(this.updateStatusDelegate, databaseDetails.DatabaseGUID, UpdateDBStatus.StatusUpdatingTokens);

                if (this.domainCredentials != null)
                {
                    AdaFormsIdentity identity = new AdaFormsIdentity(this.domainCredentials.User, this.domainCredentials.Password);
                    context = identity.ImpersonateUser();
                }

                // A thrown exception reports false to UpgradeDatabase, which then marks the row as
                // a failed token update.
                status = this.storeManagement.UpdateTokens(connectionString, databaseDetails.DatabaseSchemaDetails);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(
                    string.Format("Error - UpdateTokens: {0}", ex.Message),
                    "Fabrikam MailArchiver Bulk Schema Upgrader");
            }
            finally
            {
                this.DisposeContext(ref context);

                Trace.WriteLine("Info - <<UpdateTokens", "Fabrikam MailArchiver Bulk Schema Upgrader");
            }

            return status;
        }

        /// <summary>
        /// Verifies the schema of a database
        /// </summary>
        private bool VerifySchema(string connectionString, DBDetails databaseDetails)
        {
            WindowsImpersonationContext context = null;
            bool status = false;

            try
            {
                Trace.WriteLine("Info - >>VerifySchema", "Fabrikam MailArchiver Bulk Schema Upgrader");

                // Shows the verifying state first. The same row may move to a final state right
                // after.
                this.Invoke(this.updateStatusDelegate, databaseDetails.DatabaseGUID, UpdateDBStatus.StatusVerifyingSchema);

                if (this.domainCredentials != null)
                {
                    AdaFormsIdentity identity = new AdaFormsIdentity(this.domainCredentials.User, this.domainCredentials.Password);
                    context = identity.ImpersonateUser();
                }

                // VerifySchema takes the details by ref. Any new value it assigns through that ref
                // stays in this local and is not stored back into databaseDetails.
                Store.Management.SchemaDetails schemaDetails = databaseDetails.DatabaseSchemaDetails;
                status = this.storeManagement.VerifySchema(connectionString, ref schemaDetails, false);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(
                    string.Format("Error - VerifySchema: {0}", ex.Message),
                    "Fabrikam MailArchiver Bulk Schema Upgrader");
            }
            finally
            {
                this.DisposeContext(ref context);

                Trace.WriteLine("Info - <<VerifySchema", "Fabrikam MailArchiver Bulk Schema Upgrader");
            }

            return status;
        }

        /// <summary>
        /// Checks schema version of the database
        /// </summary>
        private bool CheckSchemaVersion(string connectionString, DBDetails databaseDetails)
        {
            WindowsImpersonationContext context = null;
            bool status = false;

            try
            {
                Trace.WriteLine("Info - >>CheckSchemaVersion", "Fabrikam MailArchiver Bulk Schema Upgrader");

                this.Invoke(this.updateStatusDelegate, databaseDetails.DatabaseGUID, UpdateDBStatus.StatusCheckingVersion);

                if (this.domainCredentials != null)
                {
                    AdaFormsIdentity identity = new AdaFormsIdentity(this.domainCredentials.User, this.domainCredentials.Password);
                    context = identity.ImpersonateUser();
                }

                // A true result makes UpgradeDatabase skip Upgrade and report the latest schema.
                // An exception here gives false, which leads to an upgrade attempt.
                status = this.storeManagement.CheckVersion(connectionString, databaseDetails.DatabaseSchemaDetails);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(
                    string.Format("Error - CheckSchemaVersion: {0}", ex.Message),
                    "Fabrikam MailArchiver Bulk Schema Upgrader");
            }
            finally
            {
                DisposeContext(ref context);

                Trace.WriteLine("Info - <<CheckSchemaVersion", "Fabrikam MailArchiver Bulk Schema Upgrader");
            }

            return status;
        }

        /// <summary>
        /// Upgrades the database schema
        /// </summary>
        private bool Upgrade(string connectionString, DBDetails databaseDetails)
        {
            WindowsImpersonationContext context = null;
            bool status = false;

            try
            {
                Trace.WriteLine("Info - >>Upgrade", "Fabrikam MailArchiver Bulk Schema Upgrader");

                this.Invoke(this.updateStatusDelegate, databaseDetails.DatabaseGUID, UpdateDBStatus.StatusUpgradingDB);

                if (this.domainCredentials != null)
                {
                    AdaFormsIdentity identity = new AdaFormsIdentity(this.domainCredentials.User, this.domainCredentials.Password);
                    context = identity.ImpersonateUser();
                }

                // False, or an exception, sends the row to the upgrade-failed state.
                status = this.storeManagement.UpgradeSchema(connectionString, databaseDetails.DatabaseSchemaDetails);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(
                    string.Format("Error - Upgrade: {0}", ex.Message),
                    "Fabrikam MailArchiver Bulk Schema Upgrader");
            }
            finally
            {
                DisposeContext(ref context);

                Trace.WriteLine("Info - <<Upgrade", "Fabrikam MailArchiver Bulk Schema Upgrader");
            }

            return status;
        }

        /// <summary>
        /// Updates the list of DBs with status
        /// </summary>
        private void UpdateStatus(Guid databaseGuid, UpdateDBStatus status)
        {
            try
            {
                Trace.WriteLine("Info - >>UpdateStatus", "Fabrikam MailArchiver Bulk Schema Upgrader");

                string statusString = string.Empty;

                // Runs on the UI thread through Invoke and maps each state to its localized text.
                // A value outside the enum shows a fixed English error text.
                switch (status)
                {
                    case UpdateDBStatus.StatusCheckingVersion:
                        statusString = ArchiveStoresUpgrader.Properties.Resources.StatusCheckingVersion;
                        break;
                    case UpdateDBStatus.StatusDBNotSupported:
                        statusString = ArchiveStoresUpgrader.Properties.Resources.StatusDBNotSupported;
                        break;
                    case UpdateDBStatus.StatusFailed:
                        statusString = ArchiveStoresUpgrader.Properties.Resources.StatusFailed;
                        break;
                    case UpdateDBStatus.StatusLatestSchema:
                        statusString = ArchiveStoresUpgrader.Properties.Resources.StatusLatestSchema;
                        break;
                    case UpdateDBStatus.StatusSchemaCorrupt:
                        statusString = ArchiveStoresUpgrader.Properties.Resources.StatusSchemaCorrupt;
                        break;
                    case UpdateDBStatus.StatusUpdateFailed:
                        statusString = ArchiveStoresUpgrader.Properties.Resources.StatusUpdateFailed;
                        break;
                    case UpdateDBStatus.StatusUpdateSuccessful:
                        statusString = ArchiveStoresUpgrader.Properties.Resources.StatusUpdateSuccessful;
                        break;
                    case UpdateDBStatus.StatusUpdateTokensFailed:
                        statusString = ArchiveStoresUpgrader.Properties.Resources.StatusUpdateTokensFailed;
                        break;
                    case UpdateDBStatus.StatusUpdatingSchema:
                        statusString = ArchiveStoresUpgrader.Properties.Resources.StatusUpdatingSchema;
                        break;
                    case UpdateDBStatus.StatusUpdatingTokens:
                        statusString = ArchiveStoresUpgrader.Properties.Resources.StatusUpdatingTokens;
                        break;
                    case UpdateDBStatus.StatusUpgradeFailed:
                        statusString = ArchiveStoresUpgrader.Properties.Resources.StatusUpgradeFailed;
                        break;
                    case UpdateDBStatus.StatusUpgradeSuccessful:
                        statusString = ArchiveStoresUpgrader.Properties.Resources.StatusUpgradeSuccessful;
                        break;
                    case UpdateDBStatus.StatusUpgradingDB:
                        statusString = ArchiveStoresUpgrader.Properties.Resources.StatusUpgradingDB;
                        break;
                    case UpdateDBStatus.StatusVerificationFailed:
                        statusString = ArchiveStoresUpgrader.Properties.Resources.StatusVerificationFailed;
                        break;
                    case UpdateDBStatus.StatusVerifyingSchema:
                        statusString = ArchiveStoresUpgrader.Properties.Resources.StatusVerifyingSchema;
                        break;
                    default:
                        statusString = "Error reading status!";
                        break;
                }

                // Rows are found by the GUID in Tag, not by position, so sorting the list during a
                // run does not misplace updates. Every row carrying that GUID is updated.
                for (int i = 0; i < this.lstMain.Items.Count; i++)
                {
                    if ((Guid)this.lstMain.Items[i].Tag == databaseGuid)
                    {
                        // SubItems[2] is the status column, added third in PopulateList.
                        lstMain.Items[i].SubItems[2].Text = statusString;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(
                    string.Format("Error - UpdateStatus: {0}", ex.Message),
                    "Fabrikam MailArchiver Bulk Schema Upgrader");
            }
            finally
            {
                Trace.WriteLine("Info - <<UpdateStatus", "Fabrikam MailArchiver Bulk Schema Upgrader");
            }
        }

        /// <summary>
        /// Change status button status
        /// </summary>
        private void UpdateStatusButton(bool status)
        {
            try
            {
                // StartProcess calls this through Invoke, so it runs on the UI thread.
                btnUpgrade.Enabled = status;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(
                    string.Format("Error - UpdateStatusButton: {0}", ex.Message),
                    "Fabrikam MailArchiver Bulk Schema Upgrader");
            }
        }

        /// <summary>
        /// Returns if all servers were inactive or not
        /// </summary>
        private bool AllServersInactive()
        {
            // Starts true, so an empty dictionary counts as all inactive. The first active source
            // ends the loop.
            bool isInactive = true;

            foreach (KeyValuePair<int, ServerDetails> kvp in this.serverDetailsDict)
            {
                if (kvp.Value.Active == true)
                {
                    isInactive = false;
                    break;
                }
            }

            return isInactive;
        }

        /// <summary>
        /// Disposes context
        /// </summary>
        private void DisposeContext(ref WindowsImpersonationContext context)
        {
            // Undo returns the thread to its own identity before the context is disposed. Setting
            // the caller's variable to null makes any later call with it do nothing.
            if (context != null)
            {
                context.Undo();
                context.Dispose();
                context = null;
            }
        }

        #endregion
    }
}
