/*
 * Runs a wizard that collects connection details for either a SQL Server or a Firebird database,
 * then runs a hash generation pass against that database on a background worker. Page event
 * handlers check input, build the shared connectionString and redirect navigation. The SQL path
 * runs type, server, database list, progress and finish; the Firebird path runs type, file path,
 * progress and finish. Each slow step is queued on one BackgroundWorker tagged with an Operation
 * value, and the completion handler branches on that value to move the wizard on or report an
 * error. The running and finish flags, shared by all page handlers, track whether work is pending
 * and whether generation has completed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Diagnostics;
using Microsoft.Win32;
using System.Globalization;
using System.Collections.Generic;
using System.Data;
using System.Resources;
using Gui.Wizard;
using LANDETRO.Common.Win.Localization;
using BradaTro.UMPolling.ComputeHash;
using HashGenerator.Classes;
using HashGenerator.Properties;
using System.IO;
using System.Threading;

namespace HashGenerator
{
    /// <summary>
    /// Summary description for WizardForm.
    /// </summary>
    public class WizardForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Trace category passed to every trace call made by this form.
        /// </summary>
        private const string _cat = "HashGenerator";
        #region Variables declaration
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.OpenFileDialog openFileDialog;
        private BackgroundWorker backgroundWorker;
        /// <summary>
        /// True from the moment a connection check, version check or generation is queued until the
        /// completion handler runs. Page Show handlers read it to keep Back and Next locked while
        /// work is pending. The server and database list lookups never set it.
        /// </summary>
        private bool running;
        private Wizard wizard1;
        private WizardPage pageWelcome;
        private WizardPage pageFinish;
        private InfoContainer infoContainer2;
        private System.Windows.Forms.Label label25;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label lbFinishPage;
        private WizardPage pageServer;
        private WizardPage pageDbType;
        private WizardPage pageDb;
        private WizardPage pageProgress;
        /// <summary>
        /// Worker reference captured in DoWork so GenerateHash can hand it to the generators for
        /// progress reports and cancellation checks; it is null until the first DoWork runs.
        /// </summary>
        private BackgroundWorker bw;
        private InfoContainer infoStart;
        /// <summary>
        /// Shared by page handlers and the worker. The server page writes a master-catalog string,
        /// the database page rewrites it with the chosen catalog, and the Firebird page writes its
        /// own form. DoWork reads whichever was written last, so page order decides what gets
        /// checked or hashed.
        /// </summary>
        private string connectionString;
        private WizardPage pageFirebird;
        private Header header1;
        private System.Windows.Forms.Label m_lMA2Database;
        private System.Windows.Forms.Label lbDatabase;
        private System.Windows.Forms.ComboBox cmbDatabase;
        private Header header10;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label txtApplyStatus;
        private System.Windows.Forms.ProgressBar tsProgress;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox tbFdbPath;
        private System.Windows.Forms.Button btnBrowse;
        private System.Windows.Forms.Label m_lMA2Config;
        private System.Windows.Forms.Label m_lMA2Server;
        private System.Windows.Forms.ComboBox cmbSQLServer;
        private GroupBox m_gbSQLAuthentication;
        private TextBox tbPassword;
        private TextBox tbUserID;
        private Label lbPassword;
        private Label lbLoginID;
        private RadioButton rbSQLLogin;
        private RadioButton rbWindowsLogin;
        private Label label2;
        private RadioButton rbSql;
        private RadioButton rbFirebird;
        private Header header2;
        private Header header3;
        private Header header4;
        private Label label3;
        private Label label1;
        /// <summary>
        /// Set once a GenerateHash run completes. pageProgress_CloseFromNext starts a run only
        /// while it is false, and the progress and finish Show handlers clear it.
        /// </summary>
        private bool finish;
        private PictureBox picReport;
        /// <summary>
        /// SQL Server generator; rbFirebird decides whether this one or genHashFb is used for
        /// generation, cancellation and the result count.
        /// </summary>
        private CGenerateHash genHash;
        private CGenerateHashFb genHashFb;
        /// <summary>
        /// Rebuilt on each database drop-down from the current server and credentials, and it must
        /// be assigned before the GetDatabases case runs on the worker.
        /// </summary>
        private CDBList dbList;
        private LocalizationProvider localizationProvider;
        #endregion

        #region WizardForm Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public WizardForm(String culture)
        {
            // Every control used below, including localizationProvider and the headers, is created
            // by InitializeComponent, so it must run before the culture and caption code.
            Trace.WriteLine("Constructor called", _cat);

            // Required for Windows Form Designer support
            InitializeComponent();

            // applies localization and RTL where needed
            localizationProvider.ApplyCulture("MAR6", culture, LocalizationOrder.CultureNameThenRegistry);
            // sets Wizard GUI language in automatic search
            wizard1.Culture = System.Threading.Thread.CurrentThread.CurrentUICulture;

            // - page 1
            header4.Title = Properties.Resources.Header1_Title;
            header4.Description = Properties.Resources.Header1_Description;
            // - page 2
            header3.Title = Properties.Resources.Header2_Title;
            header3.Description = Properties.Resources.Header2_Description;
            // - page 3
            header2.Title = Properties.Resources.Header3_Title;
            header2.Description = Properties.Resources.Header3_Description;
            // - page 4
            header1.Title = Properties.Resources.Header4_Title;
            header1.Description = Properties.Resources.Header4_Description;
            // - page 5
            header10.Title = Properties.Resources.Header5_Title;
            header10.Description = Properties.Resources.Header5_Description;

            // Button captions and the welcome title are replaced with resource text after the
            // culture is applied, overriding the designer defaults.
            wizard1.btnBack.Text = Properties.Resources.BtnBack;
            wizard1.btnNext.Text = Properties.Resources.BtnNext;
            wizard1.btnCancel.Text = Properties.Resources.BtnCancel;
            infoStart.PageTitle = Properties.Resources.WelcomeMessage;

            // The culture name is parsed again for the SQL generator; an unknown name makes the
            // CultureInfo constructor throw, and null throws ArgumentNullException.
            genHash = new CGenerateHash(new CultureInfo(culture));
            genHashFb = new CGenerateHashFb();

        }

        #endregion

        #region Form events
        #region Welcome Page
        private void pageWelcome_ShowFromNext(object sender, System.EventArgs e)
        {

        }

        private void pageWelcome_CloseFromNext(object sender, Gui.Wizard.PageEventArgs e)
        {

        }
        #endregion

        #region Database Type
        private void pageDbType_ShowFromNext(object sender, System.EventArgs e)
        {

        }

        private void pageDbType_ShowFromBack(object sender, System.EventArgs e)
        {

        }

        private void pageDbType_CloseFromNext(object sender, Gui.Wizard.PageEventArgs e)
        {
            // Firebird skips the SQL Server page; for SQL the wizard's own next page, the server
            // page, is kept.
            if (this.rbFirebird.Checked)
            {
                e.Page = this.pageFirebird;
            }
        }

        private void pageDbType_CloseFromBack(object sender, Gui.Wizard.PageEventArgs e)
        {

        }
        #endregion

        #region Database

        #region Firebird
        private void pageFirebird_ShowFromNext(object sender, System.EventArgs e)
        {
            // In page order this page follows pageServer, so on the SQL path it forwards straight
            // to pageDb.
            if (!this.rbFirebird.Checked)
            {
                wizard1.NextTo(pageDb);
            }

            // If a version check is still pending, Back and Next stay off until the completion
            // handler re-enables them.
            if (!running)
            {
                this.Cursor = Cursors.Default;
                wizard1.BackEnabled = true;
            }
            else
            {
                wizard1.BackEnabled = false;
                wizard1.NextEnabled = false;
            }
        }

        private void pageFirebird_ShowFromBack(object sender, System.EventArgs e)
        {
            // Going back from pageDb on the SQL path would land here; redirecting skips to
            // pageServer.
            if (!this.rbFirebird.Checked)
            {
                wizard1.BackTo(pageServer);
            }
        }

        private void pageFirebird_CloseFromNext(object sender, Gui.Wizard.PageEventArgs e)
        {
            // An empty path is rejected and the wizard stays on this page.
            if (string.IsNullOrEmpty(tbFdbPath.Text))
            {
                CGlobals.ErrorMessage(this, Resources.ErrorInvalidPath);
                e.Page = pageFirebird;
            }
            else
            {
                // The wizard holds this page while the version check runs. The completion handler
                // moves to pageProgress only when CheckVersion returns true; otherwise it shows an
                // error and re-enables the buttons here.
                e.Page = this.pageFirebird;
                this.Cursor = Cursors.WaitCursor;
                wizard1.NextEnabled = false;
                wizard1.BackEnabled = false;
                wizard1.CancelEnabled = false;

                // get the server type of the db, in connection string' point of view
                connectionString = string.Format("User=SYSDBA;Password=masterkey;Database={0};ServerType=1;", this.tbFdbPath.Text);

                // If the worker is already busy nothing is queued and running is left unchanged.
                if (!backgroundWorker.IsBusy)
                {
                    backgroundWorker.RunWorkerAsync(Operation.CheckVersion);
                    running = true;
                }
            }
        }

        private void pageFirebird_CloseFromBack(object sender, Gui.Wizard.PageEventArgs e)
        {
            // Back returns to the database type page, bypassing the SQL server page.
            e.Page = this.pageDbType;
        }
        #endregion

        #region SQL
        private void pageServer_ShowFromNext(object sender, System.EventArgs e)
        {
            // update user defined login text box
            rbWindowsLogin.Text = string.Format(Resources.WindowsAuthentication, Environment.UserDomainName, Environment.UserName);

            // While a check is pending, both navigation buttons stay disabled.
            if (!running)
            {
                this.Cursor = Cursors.Default;
                wizard1.BackEnabled = true;
            }
            else
            {
                // better to disable NEXT and BACK button if it is running
                wizard1.BackEnabled = false;
                wizard1.NextEnabled = false;

            }

        }

        private void pageServer_ShowFromBack(object sender, System.EventArgs e)
        {
        }

        private void pageServer_CloseFromBack(object sender, Gui.Wizard.PageEventArgs e)
        {

        }

        private void pageServer_CloseFromNext(object sender, Gui.Wizard.PageEventArgs e)
        {
            // SQL login needs both a user ID and a password; Windows login needs neither.
            if (rbSQLLogin.Checked)
            {
                if (string.IsNullOrEmpty(tbUserID.Text) || string.IsNullOrEmpty(tbPassword.Text))
                {
                    CGlobals.ErrorMessage(this, Resources.ErrorCredentialsRequired);
                    e.Page = pageServer;
                    return;
                }
            }
            // Hold the server page. On success the completion handler calls NextTo(pageDb); on
            // failure it shows ErrorConnectionFailed and the user can retry.
            e.Page = pageServer;
            this.Cursor = Cursors.WaitCursor;
            wizard1.NextEnabled = false;
            wizard1.BackEnabled = false;
            wizard1.CancelEnabled = false;

            // The check targets the master catalog because no database is chosen yet. Example:
            // choosing the LocalServer entry gives DataSource "(local)"; typing "SRV1\SQLEXPRESS "
            // gives "SRV1\SQLEXPRESS" after Trim.
            if (rbWindowsLogin.Checked)
            {
                connectionString = new SqlConnectionStringBuilder { InitialCatalog = "master",
                         DataSource = GetServerName().Trim(), IntegratedSecurity = true }.ConnectionString;
            }
            else
            {
                connectionString = new SqlConnectionStringBuilder { InitialCatalog = "master",
                        DataSource = GetServerName().Trim(), UserID = tbUserID.Text.Trim(), Password = tbPassword.Text.Trim() }.ConnectionString;
            }

            if (!backgroundWorker.IsBusy)
            {
                backgroundWorker.RunWorkerAsync(Operation.CheckConnection);
                running = true;
            }
        }
        #endregion
        #endregion

        #region Database List

        private void pageDb_ShowFromNext(object sender, System.EventArgs e)
        {

        }

        private void pageDb_ShowFromBack(object sender, System.EventArgs e)
        {
            // On the Firebird path, going back from pageProgress passes over this page to
            // pageFirebird.
            if (rbFirebird.Checked)
            {
                wizard1.BackTo(pageFirebird);
            }
        }

        private void pageDb_CloseFromNext(object sender, Gui.Wizard.PageEventArgs e)
        {

            // A blank or whitespace-only choice keeps the wizard here.
            if (string.IsNullOrEmpty(this.cmbDatabase.Text.Trim()))
            {
                CGlobals.ErrorMessage(this, Resources.ErrorDatabaseNotSpecified);
                e.Page = this.pageDb;
            }
            else
            {
                // Replaces the master-catalog string from the server page with one naming the
                // chosen database; navigation then continues to pageProgress in page order.
                if (rbWindowsLogin.Checked)
                {
                    connectionString = new SqlConnectionStringBuilder { InitialCatalog = cmbDatabase.Text.Trim(),
                            DataSource = GetServerName().Trim(), IntegratedSecurity = true }.ConnectionString;
                }
                else
                {
                    connectionString = new SqlConnectionStringBuilder { InitialCatalog = cmbDatabase.Text.Trim(),
                            DataSource = GetServerName().Trim(), UserID = tbUserID.Text.Trim(), Password = tbPassword.Text.Trim() }.ConnectionString;
                }
            }
        }

        private void pageDb_CloseFromBack(object sender, Gui.Wizard.PageEventArgs e)
        {
        }
        #endregion

        #region Progress Page
        private void pageProgress_ShowFromNext(object sender, System.EventArgs e)
        {
            // On a fresh arrival, hide the progress widgets and clear finish so the next Next
            // press starts a run.
            if (!running)
            {
                tsProgress.Visible = false;
                this.Cursor = Cursors.Default;
                txtApplyStatus.Visible = false;
                this.wizard1.BackEnabled = true;
                this.finish = false;
            }
            else
            {
                wizard1.BackEnabled = false;
                wizard1.NextEnabled = false;
            }
        }

        private void pageProgress_ShowFromBack(object sender, System.EventArgs e)
        {
            // Returning here hides the previous run's status text and bar.
            txtApplyStatus.Visible = false;
            tsProgress.Visible = false;
        }

        private void pageProgress_CloseFromNext(object sender, Gui.Wizard.PageEventArgs e)
        {
            // The first Next starts generation and holds the page. On success the completion
            // handler itself moves to pageFinish.
            if (!finish)
            {
                butApply_Click(null, null);
                e.Page = this.pageProgress;
            }
        }

        private void pageProgress_CloseFromBack(object sender, Gui.Wizard.PageEventArgs e)
        {

        }
        #endregion

        #region Finish Page
        private void pageFinish_ShowFromNext(object sender, System.EventArgs e)
        {
            // Enter now presses Next to close the wizard, and Cancel is disabled because no work
            // remains.
            this.AcceptButton = wizard1.NextButton;
            wizard1.CancelButton.Enabled = false;
            this.finish = false;
        }

        private void pageFinish_CloseFromBack(object sender, Gui.Wizard.PageEventArgs e)
        {
            // Re-enables the Cancel button that was disabled on arrival. Back skips pageProgress
            // and returns to the page that supplied the database.
            wizard1.CancelButton.Enabled = true;
            if (this.rbFirebird.Checked)
            {
                e.Page = this.pageFirebird;
            }
            else
            {
                e.Page = this.pageDb;
            }
        }
        #endregion

        #region Next button delegate method
        /// <summary>
        /// Called with null arguments from pageProgress_CloseFromNext. When idle it resets the
        /// status widgets and queues generation; when called while running it requests
        /// cancellation, which the worker sees through CancellationPending.
        /// </summary>
        private void butApply_Click(object sender, System.EventArgs e)
        {
            if (!running)
            {
                txtApplyStatus.Visible = true;
                this.txtApplyStatus.Text = "";
                tsProgress.Visible = true;
                this.tsProgress.Value = 0;
                this.Cursor = Cursors.WaitCursor;
                wizard1.NextEnabled = false;
                wizard1.BackEnabled = false;
                // Enter during a run presses Cancel rather than advancing.
                this.AcceptButton = wizard1.CancelButton;

                if (!backgroundWorker.IsBusy)
                {
                    backgroundWorker.RunWorkerAsync(Operation.GenerateHash);
                    running = true;
                }
            }
            else
            {
                //Cancel the asynchronous operation.
                this.backgroundWorker.CancelAsync();
            }
        }
        #endregion
        #endregion

        #region BackgroundWorker methods
        private void backgroundWorker_RunWorkerCompleted(object sender,
                                                         RunWorkerCompletedEventArgs e)
        {
            // Runs on the UI thread after DoWork ends. Cancelled is checked first and Error before
            // Result, because reading e.Result after a cancellation or an exception throws.
            String strMsg = String.Empty;
            this.Cursor = Cursors.Default;
            // DoEvents processes pending messages so the cursor change is drawn before the
            // remaining updates.
            Application.DoEvents();
            running = false;
            // Cancellation goes to the finish page with the warning icon and Back disabled. It
            // also covers a generation that returned false, since DoWork marks that as cancelled.
            if (e.Cancelled)
            {
                wizard1.NextTo(pageFinish);
                picReport.Image = Resources.warning;
                lbFinishPage.Text = CGlobals.PROCESS_CANCELLED;
                wizard1.BackEnabled = false;
                CGlobals.Trace("Cancelling", ">> Successfull", _cat);
                CGlobals.Trace("Cursor after cancel", this.Cursor.ToString(), _cat);
            }
            else
            {
                // Both buttons are re-enabled for every non-cancelled outcome, including errors
                // and the list lookups.
                wizard1.BackEnabled = true;
                wizard1.NextEnabled = true;

                if (e.Error != null)
                {
                    // Only an exception whose message matches NO_EMAILS is shown word for word;
                    // any other error gets the generic finish text.
                    if (e.Error.Message.Equals(CGlobals.NO_EMAILS, StringComparison.InvariantCultureIgnoreCase))
                    {
                        lbFinishPage.Text = e.Error.Message;
                    }
                    else
                    {
                        lbFinishPage.Text = CGlobals.HASH_GENERATOR_FINISH_ERROR;
                    }
                    this.picReport.Image = Resources.warning;
                    wizard1.NextTo(pageFinish);
                }
                else
                {
                    // Each branch casts Data back to the type its DoWork case stored: bool for
                    // generation and the checks, string[] for servers, object[] for databases.
                    switch ((Operation)((Result)e.Result).Operation)
                    {
                        case Operation.GenerateHash:
                            if ((bool)((Result)e.Result).Data)
                            {
                                this.picReport.Image = Resources.information;

                                // Shows the SQL database name, or the Firebird path when no
                                // database was picked, with the count from whichever generator
                                // ran.
                                lbFinishPage.Text =
                                     string.Format(CGlobals.PROCESS_COMPLETED,
                                        // show Firebird database path if "Firebird Database Path is specified
                                        string.IsNullOrEmpty(cmbDatabase.Text) ? this.tbFdbPath.Text : cmbDatabase.Text,
                                        rbFirebird.Checked ? genHashFb.Count : genHash.Count);



                                this.AcceptButton = wizard1.NextButton;
                                wizard1.NextTo(pageFinish);
                            }
                            this.finish = true;
                            break;
                        case Operation.GetSqlServers:
                            // The user's text is saved and restored around AddRange so the list
                            // refresh does not lose it; a null array adds nothing.
                            strMsg = cmbSQLServer.Text;
                            if ((string[])((Result)e.Result).Data != null)
                            {
                                cmbSQLServer.Items.AddRange((string[])((Result)e.Result).Data);
                            }
                            cmbSQLServer.Text = strMsg;
                            this.wizard1.CancelEnabled = true;
                            CGlobals.Trace("GetSqlServers()", ">> Successful", _cat);
                            break;
                        case Operation.GetDatabases:
                            // Same save-and-restore as the server list, for the database combo.
                            strMsg = cmbDatabase.Text;
                            if ((object[])((Result)e.Result).Data != null)
                            {
                                cmbDatabase.Items.AddRange((object[])((Result)e.Result).Data);
                            }
                            cmbDatabase.Text = strMsg;
                            this.wizard1.CancelEnabled = true;
                            CGlobals.Trace("PopulateDbList()", ">> Successful", _cat);
                            break;
                        case Operation.CheckConnection:
                            // Success moves to pageDb; failure leaves the wizard on pageServer
                            // with its buttons re-enabled above.
                            if ((bool)((Result)e.Result).Data)
                            {
                                this.wizard1.NextTo(pageDb);
                            }
                            else
                            {
                                CGlobals.ErrorMessage(this, Resources.ErrorConnectionFailed);
                            }
                            this.wizard1.CancelEnabled = true;
                            break;
                        case Operation.CheckVersion:
                            // Success moves to pageProgress; failure leaves the wizard on
                            // pageFirebird.
                            if ((bool)((Result)e.Result).Data)
                            {
                                this.wizard1.NextTo(pageProgress);
                            }
                            else
                            {
                                CGlobals.ErrorMessage(this, Resources.ErrorOldDatabaseVersion);

                            }
                            this.wizard1.CancelEnabled = true;
                            break;
                    }
                }
            }
        }
        private void backgroundWorker_ProgressChanged(object sender,
                                                      ProgressChangedEventArgs e)
        {
            // Runs on the UI thread for each ReportProgress call; the percentage must lie within
            // tsProgress Minimum..Maximum or the Value setter throws.
            this.txtApplyStatus.Text = (string)e.UserState;
            this.tsProgress.Value = e.ProgressPercentage;
        }
        private void backgroundWorker_DoWork(object sender,
                                             DoWorkEventArgs e)
        {
            // Runs off the UI thread. Result carries the Operation back so the completion handler
            // knows how to read Data.
            bw = sender as BackgroundWorker;
            Result result = new Result();
            result.Operation = (Operation)e.Argument;

            switch ((Operation)e.Argument)
            {
                case Operation.GenerateHash:
                    // Each run starts the bar at 0 with the start message before the generator
                    // reports further progress.
                    bw.ReportProgress(0, Resources.GenerationProgressStart);
                    result.Data = GenerateHash();
                    // A pending cancel or a false result both end the run as cancelled, leaving
                    // e.Result unset.
                    if (bw.CancellationPending || !(bool)result.Data)
                    {
                        e.Cancel = true;
                        return;
                    }
                    e.Result = result;
                    break;
                case Operation.GetSqlServers:
                    // List lookups check for a pending cancel only before they start; once started
                    // they run to completion.
                    if (!bw.CancellationPending)
                    {
                        result.Data = GetServers();
                    }
                    else
                    {
                        e.Cancel = true;
                        return;
                    }
                    e.Result = result;
                    break;
                case Operation.GetDatabases:
                    if (!bw.CancellationPending)
                    {
                        // Uses the CDBList built by the drop-down handler on the UI thread just
                        // before this run was queued.
                        this.dbList.PopulateDatabaseNames();
                        result.Data = this.dbList.Databases;
                    }
                    else
                    {
                        e.Cancel = true;
                        return;
                    }
                    e.Result = result;
                    break;
                case Operation.CheckConnection:
                    // Connection and version checks ignore cancellation and always return a bool.
                    result.Data = genHash.CheckConnection(this.connectionString);
                    e.Result = result;
                    break;
                case Operation.CheckVersion:
                    result.Data = genHashFb.CheckVersion(this.connectionString);
                    e.Result = result;
                    break;
            }
        }
        #endregion

        #region Method section

        /// <summary>
        /// Returns false without calling either generator if cancellation is already pending.
        /// Otherwise rbSql selects the SQL Server generator and anything else the Firebird one;
        /// both receive the shared connection string and the worker.
        /// </summary>
        private bool GenerateHash()
        {
            bool ret = false;
            if (!bw.CancellationPending)
            {
                if (rbSql.Checked)
                {
                    ret = genHash.GenerateHashProcess(connectionString, bw);
                }
                else
                {
                    ret = genHashFb.GenerateHashProcess(connectionString, bw);
                }
            }
            return ret;
        }

        /// <summary>
        /// Compares the trimmed combo text with the localized LocalServer label, ignoring case, and
        /// maps a match to "(local)". Any other text comes back untrimmed, so callers trim it.
        /// </summary>
        private string GetServerName()
        {
            if (String.Compare(this.cmbSQLServer.Text.Trim(), Resources.LocalServer, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                return "(local)";
            }
            else
            {
                return this.cmbSQLServer.Text;
            }
        }

        #endregion

        #region Other Events
        private void m_cmbDatabase_DropDown(object sender, System.EventArgs e)
        {
            // Each drop-down clears the list and queues a fresh lookup; the buttons stay disabled
            // until the completion handler runs. This lookup does not set running.
            CGlobals.Trace("PopulateDbList()", ">>", _cat);
            this.Cursor = Cursors.WaitCursor;
            wizard1.NextEnabled = false;
            wizard1.BackEnabled = false;
            wizard1.CancelEnabled = false;
            this.cmbDatabase.Items.Clear();
            // Windows login passes null user and password to CDBList; SQL login passes the trimmed
            // field values.
            this.dbList = new CDBList(GetServerName(),
                this.rbWindowsLogin.Checked == true ? null : tbUserID.Text.Trim(),
                this.rbWindowsLogin.Checked == true ? null : tbPassword.Text.Trim());
            if (!backgroundWorker.IsBusy)
            {
                backgroundWorker.RunWorkerAsync(Operation.GetDatabases);
            }
        }

        private void rbWindowsLogin_CheckedChanged(object sender, System.EventArgs e)
        {
            // Wired to both login radio buttons; the credential fields and labels are enabled only
            // while SQL login is checked.
            tbPassword.Enabled = rbSQLLogin.Checked;
            tbUserID.Enabled = rbSQLLogin.Checked;
            lbPassword.Enabled = rbSQLLogin.Checked;
            lbLoginID.Enabled = rbSQLLogin.Checked;
        }

        private void btnBrowse_Click(object sender, System.EventArgs e)
        {
            // Only an OK result changes the path; closing the dialog keeps the previous text.
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    tbFdbPath.Text = openFileDialog.FileName;
                }
                catch (Exception ex)
                {
                    CGlobals.ErrorMessage(this, ex.Message);
                    CGlobals.TraceError("File Open ", ex.Message, _cat);
                }
            }
        }

        private void wizard1_CloseFromCancel(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Setting Cancel keeps the wizard open. While work is pending, the Stop flag of the
            // generator matching rbFirebird is set and the Cancel button is disabled so it is not
            // pressed twice; the completion handler handles what follows.
            e.Cancel = true;
            CGlobals.Trace("Cancelling", ">> ", _cat);

            if (running)
            {
                if (rbFirebird.Checked)
                {
                    this.genHashFb.Stop = true;
                }
                else
                {
                    this.genHash.Stop = true;
                }
                this.wizard1.CancelButton.Enabled = false;
            }
            else
            {
                // With nothing running, jump straight to the finish page with the cancelled text
                // and Back disabled.
                wizard1.NextTo(pageFinish);
                lbFinishPage.Text = CGlobals.PROCESS_CANCELLED;
                wizard1.BackButton.Enabled = false;
                CGlobals.Trace("Cancelling", ">> Successfull", _cat);
            }
        }
        #endregion

        #region SQLServer
        private void cmbSQLServer_DropDown(object sender, EventArgs e)
        {
            // Same pattern as the database drop-down: clear, lock the buttons and queue a lookup
            // without setting running.
            CGlobals.Trace("GetSqlServers()", ">>", _cat);
            this.Cursor = Cursors.WaitCursor;
            wizard1.NextEnabled = false;
            wizard1.BackEnabled = false;
            wizard1.CancelEnabled = false;
            cmbSQLServer.Items.Clear();
            if (!backgroundWorker.IsBusy)
            {
                backgroundWorker.RunWorkerAsync(Operation.GetSqlServers);
            }
        }

        /// <summary>
        /// Lists SQL Server instances found by SqlDataSourceEnumerator. A row becomes
        /// "server\instance" when the instance column is non-empty, else just "server":
        /// ("SRV1","SQLEXPRESS") gives "SRV1\SQLEXPRESS", and ("SRV1","") gives "SRV1". A DBNull
        /// instance column also yields the plain server name, since its ToString is empty.
        /// </summary>
        public String[] GetServers()
        {
            DataTable dtSql = null;
            List<String> list = new List<String>();

            CGlobals.Trace("GetServers() (MSSql)", ">>", _cat);
            try
            {
                SqlDataSourceEnumerator instance = SqlDataSourceEnumerator.Instance;
                dtSql = instance.GetDataSources();
                string machineName = System.Environment.MachineName;
                for (int i = 0; i < dtSql.Rows.Count; i++)
                {
                    list.Add(string.Format("{0}{1}",
                                            dtSql.Rows[i].ItemArray[0],
                                            dtSql.Rows[i].ItemArray[1].ToString().CompareTo(string.Empty) != 0 ? "\\" + dtSql.Rows[i].ItemArray[1] : string.Empty));
                    // When a row's server name equals this machine's name, the localized
                    // LocalServer entry is added once, however many local instances appear.
                    if (String.Compare(dtSql.Rows[i].ItemArray[0].ToString(), machineName, StringComparison.InvariantCultureIgnoreCase) == 0
                        // check the displayed server name list to see if local has already been added.
                        && (list.Contains(Resources.LocalServer) == false))
                    {
                        // local server
                        list.Add(Resources.LocalServer);
                    }
                }
                CGlobals.Trace("GetServers() (MSSql)", string.Format(">> [{0}] servers found", list.Count), _cat);
            }
            catch (Exception x)
            {
                CGlobals.TraceError("GetServers() (MSSql). Error execute: ", x.Message, _cat);
            }
            // After an exception the entries gathered so far are returned, possibly none.
            return list.ToArray();
        }
        #endregion
        /// <summary>
        ///  Cleans up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container, and with it the components registered in it, only
            // on an explicit dispose.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WizardForm));
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.backgroundWorker = new System.ComponentModel.BackgroundWorker();
            this.wizard1 = new Gui.Wizard.Wizard();
            this.pageDbType = new Gui.Wizard.WizardPage();
            this.header4 = new Gui.Wizard.Header();
            this.label2 = new System.Windows.Forms.Label();
            this.rbSql = new System.Windows.Forms.RadioButton();
            this.rbFirebird = new System.Windows.Forms.RadioButton();
            this.pageWelcome = new Gui.Wizard.WizardPage();
            this.infoStart = new Gui.Wizard.InfoContainer();
            this.label3 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.pageFinish = new Gui.Wizard.WizardPage();
            this.infoContainer2 = new Gui.Wizard.InfoContainer();
            this.label25 = new System.Windows.Forms.Label();
            this.picReport = new System.Windows.Forms.PictureBox();
            this.lbFinishPage = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.pageProgress = new Gui.Wizard.WizardPage();
            this.header10 = new Gui.Wizard.Header();
            this.label11 = new System.Windows.Forms.Label();
            this.txtApplyStatus = new System.Windows.Forms.Label();
            this.tsProgress = new System.Windows.Forms.ProgressBar();
            this.pageDb = new Gui.Wizard.WizardPage();
            this.header1 = new Gui.Wizard.Header();
            this.m_lMA2Database = new System.Windows.Forms.Label();
            this.lbDatabase = new System.Windows.Forms.Label();
            this.cmbDatabase = new System.Windows.Forms.ComboBox();
            this.pageFirebird = new Gui.Wizard.WizardPage();
            this.header2 = new Gui.Wizard.Header();
            this.label10 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.tbFdbPath = new System.Windows.Forms.TextBox();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.pageServer = new Gui.Wizard.WizardPage();
            this.header3 = new Gui.Wizard.Header();
            this.m_lMA2Config = new System.Windows.Forms.Label();
            this.m_lMA2Server = new System.Windows.Forms.Label();
            this.cmbSQLServer = new System.Windows.Forms.ComboBox();
            this.m_gbSQLAuthentication = new System.Windows.Forms.GroupBox();
            this.tbPassword = new System.Windows.Forms.TextBox();
            this.tbUserID = new System.Windows.Forms.TextBox();
            this.lbPassword = new System.Windows.Forms.Label();
            this.lbLoginID = new System.Windows.Forms.Label();
            this.rbSQLLogin = new System.Windows.Forms.RadioButton();
            this.rbWindowsLogin = new System.Windows.Forms.RadioButton();
            this.localizationProvider = new LANDETRO.Common.Win.Localization.LocalizationProvider(this.components);
            this.wizard1.SuspendLayout();
            this.pageDbType.SuspendLayout();
            this.pageWelcome.SuspendLayout();
            this.infoStart.SuspendLayout();
            this.pageFinish.SuspendLayout();
            this.infoContainer2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picReport)).BeginInit();
            this.pageProgress.SuspendLayout();
            this.pageDb.SuspendLayout();
            this.pageFirebird.SuspendLayout();
            this.pageServer.SuspendLayout();
            this.m_gbSQLAuthentication.SuspendLayout();
            this.SuspendLayout();
            // 
            // openFileDialog
            // 
            this.openFileDialog.DefaultExt = "*.fdb";
            resources.ApplyResources(this.openFileDialog, "openFileDialog");
            this.openFileDialog.RestoreDirectory = true;
            // 
            // backgroundWorker
            // 
            this.backgroundWorker.WorkerReportsProgress = true;
            this.backgroundWorker.WorkerSupportsCancellation = true;
            this.backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker_DoWork);
            this.backgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker_RunWorkerCompleted);
            this.backgroundWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorker_ProgressChanged);
            // 
            // wizard1
            // 
            resources.ApplyResources(this.wizard1, "wizard1");
            this.wizard1.Controls.Add(this.pageDbType);
            this.wizard1.Controls.Add(this.pageWelcome);
            this.wizard1.Controls.Add(this.pageFinish);
            this.wizard1.Controls.Add(this.pageProgress);
            this.wizard1.Controls.Add(this.pageDb);
            this.wizard1.Controls.Add(this.pageFirebird);
            this.wizard1.Controls.Add(this.pageServer);
            this.wizard1.Name = "wizard1";
            this.wizard1.Pages.AddRange(new Gui.Wizard.WizardPage[] {
            this.pageWelcome,
            this.pageDbType,
            this.pageServer,
            this.pageFirebird,
            this.pageDb,
            this.pageProgress,
            this.pageFinish});
            this.wizard1.CloseFromCancel += new System.ComponentModel.CancelEventHandler(this.wizard1_CloseFromCancel);
            // 
            // pageDbType
            // 
            this.pageDbType.Controls.Add(this.header4);
            this.pageDbType.Controls.Add(this.label2);
            this.pageDbType.Controls.Add(this.rbSql);
            this.pageDbType.Controls.Add(this.rbFirebird);
            resources.ApplyResources(this.pageDbType, "pageDbType");
            this.pageDbType.IsFinishPage = false;
            this.pageDbType.Name = "pageDbType";
            this.pageDbType.CloseFromNext += new Gui.Wizard.PageEventHandler(this.pageDbType_CloseFromNext);
            this.pageDbType.CloseFromBack += new Gui.Wizard.PageEventHandler(this.pageDbType_CloseFromBack);
            this.pageDbType.ShowFromBack += new System.EventHandler(this.pageDbType_ShowFromBack);
            this.pageDbType.ShowFromNext += new System.EventHandler(this.pageDbType_ShowFromNext);
            // 
            // header4
            // 
            resources.ApplyResources(this.header4, "header4");
            this.header4.BackColor = System.Drawing.SystemColors.Control;
            this.header4.CausesValidation = false;
            this.header4.Description = "Specify the type of Archive Store to update";
            this.header4.Image = ((System.Drawing.Image)(resources.GetObject("header4.Image")));
            this.header4.Name = "header4";
            this.header4.Title = global::HashGenerator.Properties.Resources.Header1_Title;
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // rbSql
            // 
            resources.ApplyResources(this.rbSql, "rbSql");
            this.rbSql.Checked = true;
            this.rbSql.Name = "rbSql";
            this.rbSql.TabStop = true;
            this.rbSql.UseVisualStyleBackColor = true;
            // 
            // rbFirebird
            // 
            resources.ApplyResources(this.rbFirebird, "rbFirebird");
            this.rbFirebird.Name = "rbFirebird";
            this.rbFirebird.TabStop = true;
            this.rbFirebird.UseVisualStyleBackColor = true;
            // 
            // pageWelcome
            // 
            this.pageWelcome.Controls.Add(this.infoStart);
            resources.ApplyResources(this.pageWelcome, "pageWelcome");
            this.pageWelcome.IsFinishPage = false;
            this.pageWelcome.Name = "pageWelcome";
            this.pageWelcome.CloseFromNext += new Gui.Wizard.PageEventHandler(this.pageWelcome_CloseFromNext);
            this.pageWelcome.ShowFromNext += new System.EventHandler(this.pageWelcome_ShowFromNext);
            // 
            // infoStart
            // 
            resources.ApplyResources(this.infoStart, "infoStart");
            this.infoStart.BackColor = System.Drawing.Color.White;
            this.infoStart.Controls.Add(this.label3);
            this.infoStart.Controls.Add(this.label1);
            this.infoStart.Image = global::HashGenerator.Properties.Resources.wizardsidebar;
            this.infoStart.Name = "infoStart";
            this.infoStart.PageTitle = "Welcome to the LANDETRO MailArchiver Email Hash Generator Wizard";
            // 
            // label3
            // 
            this.label3.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // pageFinish
            // 
            this.pageFinish.Controls.Add(this.infoContainer2);
            this.pageFinish.Controls.Add(this.label5);
            resources.ApplyResources(this.pageFinish, "pageFinish");
            this.pageFinish.IsFinishPage = false;
            this.pageFinish.Name = "pageFinish";
            this.pageFinish.CloseFromBack += new Gui.Wizard.PageEventHandler(this.pageFinish_CloseFromBack);
            this.pageFinish.ShowFromNext += new System.EventHandler(this.pageFinish_ShowFromNext);
            // 
            // infoContainer2
            // 
            resources.ApplyResources(this.infoContainer2, "infoContainer2");
            this.infoContainer2.BackColor = System.Drawing.Color.White;
            this.infoContainer2.Controls.Add(this.label25);
            this.infoContainer2.Controls.Add(this.picReport);
            this.infoContainer2.Controls.Add(this.lbFinishPage);
            this.infoContainer2.Image = global::HashGenerator.Properties.Resources.wizardsidebar;
            this.infoContainer2.Name = "infoContainer2";
            this.infoContainer2.PageTitle = "Thank you for using LANDETRO MailArchiver Email Hash Generator Wizard";
            // 
            // label25
            // 
            resources.ApplyResources(this.label25, "label25");
            this.label25.Name = "label25";
            // 
            // picReport
            // 
            this.picReport.Image = global::HashGenerator.Properties.Resources.warning;
            resources.ApplyResources(this.picReport, "picReport");
            this.picReport.Name = "picReport";
            this.picReport.TabStop = false;
            // 
            // lbFinishPage
            // 
            resources.ApplyResources(this.lbFinishPage, "lbFinishPage");
            this.lbFinishPage.Name = "lbFinishPage";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // pageProgress
            // 
            this.pageProgress.Controls.Add(this.header10);
            this.pageProgress.Controls.Add(this.label11);
            this.pageProgress.Controls.Add(this.txtApplyStatus);
            this.pageProgress.Controls.Add(this.tsProgress);
            resources.ApplyResources(this.pageProgress, "pageProgress");
            this.pageProgress.IsFinishPage = false;
            this.pageProgress.Name = "pageProgress";
            this.pageProgress.CloseFromNext += new Gui.Wizard.PageEventHandler(this.pageProgress_CloseFromNext);
            this.pageProgress.CloseFromBack += new Gui.Wizard.PageEventHandler(this.pageProgress_CloseFromBack);
            this.pageProgress.ShowFromBack += new System.EventHandler(this.pageProgress_ShowFromBack);
            this.pageProgress.ShowFromNext += new System.EventHandler(this.pageProgress_ShowFromNext);
            // 
            // header10
            // 
            resources.ApplyResources(this.header10, "header10");
            this.header10.BackColor = System.Drawing.SystemColors.Control;
            this.header10.CausesValidation = false;
            this.header10.Description = "Email hash generation process.";
            this.header10.Image = ((System.Drawing.Image)(resources.GetObject("header10.Image")));
            this.header10.Name = "header10";
            this.header10.Title = "Generate Email Hash";
            // 
            // label11
            // 
            resources.ApplyResources(this.label11, "label11");
            this.label11.Name = "label11";
            // 
            // txtApplyStatus
            // 
            resources.ApplyResources(this.txtApplyStatus, "txtApplyStatus");
            this.txtApplyStatus.Name = "txtApplyStatus";
            // 
            // tsProgress
            // 
            resources.ApplyResources(this.tsProgress, "tsProgress");
            this.tsProgress.MarqueeAnimationSpeed = 10;
            this.tsProgress.Name = "tsProgress";
            // 
            // pageDb
            // 
            this.pageDb.Controls.Add(this.header1);
            this.pageDb.Controls.Add(this.m_lMA2Database);
            this.pageDb.Controls.Add(this.lbDatabase);
            this.pageDb.Controls.Add(this.cmbDatabase);
            resources.ApplyResources(this.pageDb, "pageDb");
            this.pageDb.IsFinishPage = false;
            this.pageDb.Name = "pageDb";
            this.pageDb.CloseFromNext += new Gui.Wizard.PageEventHandler(this.pageDb_CloseFromNext);
            this.pageDb.CloseFromBack += new Gui.Wizard.PageEventHandler(this.pageDb_CloseFromBack);
            this.pageDb.ShowFromBack += new System.EventHandler(this.pageDb_ShowFromBack);
            this.pageDb.ShowFromNext += new System.EventHandler(this.pageDb_ShowFromNext);
            // 
            // header1
            // 
            resources.ApplyResources(this.header1, "header1");
            this.header1.BackColor = System.Drawing.SystemColors.Control;
            this.header1.CausesValidation = false;
            this.header1.Description = "Select the LANDETRO MailArchiver database to use.";
            this.header1.Image = ((System.Drawing.Image)(resources.GetObject("header1.Image")));
            this.header1.Name = "header1";
            this.header1.Title = "LANDETRO MailArchiver 6 Database";
            // 
            // m_lMA2Database
            // 
            this.m_lMA2Database.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.m_lMA2Database, "m_lMA2Database");
            this.m_lMA2Database.Name = "m_lMA2Database";
            // 
            // lbDatabase
            // 
            resources.ApplyResources(this.lbDatabase, "lbDatabase");
            this.lbDatabase.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.lbDatabase.Name = "lbDatabase";
            // 
            // cmbDatabase
            // 
            this.cmbDatabase.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.cmbDatabase, "cmbDatabase");
            this.cmbDatabase.Name = "cmbDatabase";
            this.cmbDatabase.Sorted = true;
            this.cmbDatabase.DropDown += new System.EventHandler(this.m_cmbDatabase_DropDown);
            // 
            // pageFirebird
            // 
            this.pageFirebird.Controls.Add(this.header2);
            this.pageFirebird.Controls.Add(this.label10);
            this.pageFirebird.Controls.Add(this.label4);
            this.pageFirebird.Controls.Add(this.label6);
            this.pageFirebird.Controls.Add(this.tbFdbPath);
            this.pageFirebird.Controls.Add(this.btnBrowse);
            resources.ApplyResources(this.pageFirebird, "pageFirebird");
            this.pageFirebird.IsFinishPage = false;
            this.pageFirebird.Name = "pageFirebird";
            this.pageFirebird.CloseFromNext += new Gui.Wizard.PageEventHandler(this.pageFirebird_CloseFromNext);
            this.pageFirebird.CloseFromBack += new Gui.Wizard.PageEventHandler(this.pageFirebird_CloseFromBack);
            this.pageFirebird.ShowFromBack += new System.EventHandler(this.pageFirebird_ShowFromBack);
            this.pageFirebird.ShowFromNext += new System.EventHandler(this.pageFirebird_ShowFromNext);
            // 
            // header2
            // 
            resources.ApplyResources(this.header2, "header2");
            this.header2.BackColor = System.Drawing.SystemColors.Control;
            this.header2.CausesValidation = false;
            this.header2.Description = "Select the LANDETRO MailArchiver database to use";
            this.header2.Image = ((System.Drawing.Image)(resources.GetObject("header2.Image")));
            this.header2.Name = "header2";
            this.header2.Title = "LANDETRO MailArchiver 6 Database";
            // 
            // label10
            // 
            this.label10.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.label10, "label10");
            this.label10.Name = "label10";
            // 
            // label4
            // 
            this.label4.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // label6
            // 
            this.label6.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // tbFdbPath
            // 
            resources.ApplyResources(this.tbFdbPath, "tbFdbPath");
            this.tbFdbPath.Name = "tbFdbPath";
            // 
            // btnBrowse
            // 
            resources.ApplyResources(this.btnBrowse, "btnBrowse");
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
            // 
            // pageServer
            // 
            this.pageServer.Controls.Add(this.header3);
            this.pageServer.Controls.Add(this.m_lMA2Config);
            this.pageServer.Controls.Add(this.m_lMA2Server);
            this.pageServer.Controls.Add(this.cmbSQLServer);
            this.pageServer.Controls.Add(this.m_gbSQLAuthentication);
            resources.ApplyResources(this.pageServer, "pageServer");
            this.pageServer.IsFinishPage = false;
            this.pageServer.Name = "pageServer";
            this.pageServer.CloseFromNext += new Gui.Wizard.PageEventHandler(this.pageServer_CloseFromNext);
            this.pageServer.CloseFromBack += new Gui.Wizard.PageEventHandler(this.pageServer_CloseFromBack);
            this.pageServer.ShowFromBack += new System.EventHandler(this.pageServer_ShowFromBack);
            this.pageServer.ShowFromNext += new System.EventHandler(this.pageServer_ShowFromNext);
            // 
            // header3
            // 
            resources.ApplyResources(this.header3, "header3");
            this.header3.BackColor = System.Drawing.SystemColors.Control;
            this.header3.CausesValidation = false;
            this.header3.Description = "Connect to the Microsoft SQL Server hosting the Archive Store.";
            this.header3.Image = ((System.Drawing.Image)(resources.GetObject("header3.Image")));
            this.header3.Name = "header3";
            this.header3.Title = "Microsoft SQL Server";
            // 
            // m_lMA2Config
            // 
            this.m_lMA2Config.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.m_lMA2Config, "m_lMA2Config");
            this.m_lMA2Config.Name = "m_lMA2Config";
            // 
            // m_lMA2Server
            // 
            resources.ApplyResources(this.m_lMA2Server, "m_lMA2Server");
            this.m_lMA2Server.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.m_lMA2Server.Name = "m_lMA2Server";
            // 
            // cmbSQLServer
            // 
            resources.ApplyResources(this.cmbSQLServer, "cmbSQLServer");
            this.cmbSQLServer.Name = "cmbSQLServer";
            this.cmbSQLServer.DropDown += new System.EventHandler(this.cmbSQLServer_DropDown);
            // 
            // m_gbSQLAuthentication
            // 
            this.m_gbSQLAuthentication.Controls.Add(this.tbPassword);
            this.m_gbSQLAuthentication.Controls.Add(this.tbUserID);
            this.m_gbSQLAuthentication.Controls.Add(this.lbPassword);
            this.m_gbSQLAuthentication.Controls.Add(this.lbLoginID);
            this.m_gbSQLAuthentication.Controls.Add(this.rbSQLLogin);
            this.m_gbSQLAuthentication.Controls.Add(this.rbWindowsLogin);
            this.m_gbSQLAuthentication.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.m_gbSQLAuthentication, "m_gbSQLAuthentication");
            this.m_gbSQLAuthentication.Name = "m_gbSQLAuthentication";
            this.m_gbSQLAuthentication.TabStop = false;
            // 
            // tbPassword
            // 
            resources.ApplyResources(this.tbPassword, "tbPassword");
            this.tbPassword.Name = "tbPassword";
            // 
            // tbUserID
            // 
            resources.ApplyResources(this.tbUserID, "tbUserID");
            this.tbUserID.Name = "tbUserID";
            // 
            // lbPassword
            // 
            resources.ApplyResources(this.lbPassword, "lbPassword");
            this.lbPassword.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.lbPassword.Name = "lbPassword";
            // 
            // lbLoginID
            // 
            resources.ApplyResources(this.lbLoginID, "lbLoginID");
            this.lbLoginID.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.lbLoginID.Name = "lbLoginID";
            // 
            // rbSQLLogin
            // 
            resources.ApplyResources(this.rbSQLLogin, "rbSQLLogin");
            this.rbSQLLogin.Name = "rbSQLLogin";
            this.rbSQLLogin.TabStop = true;
            this.rbSQLLogin.Tag = "1";
            this.rbSQLLogin.CheckedChanged += new System.EventHandler(this.rbWindowsLogin_CheckedChanged);
            // 
            // rbWindowsLogin
            // 
            this.rbWindowsLogin.Checked = true;
            resources.ApplyResources(this.rbWindowsLogin, "rbWindowsLogin");
            this.rbWindowsLogin.Name = "rbWindowsLogin";
            this.rbWindowsLogin.TabStop = true;
            this.rbWindowsLogin.Tag = "1";
            this.rbWindowsLogin.CheckedChanged += new System.EventHandler(this.rbWindowsLogin_CheckedChanged);
            // 
            // localizationProvider
            // 
            this.localizationProvider.ApplyRightToLeft = true;
            this.localizationProvider.ApplyRightToLeftLayout = true;
            // 
            // WizardForm
            // 
            this.localizationProvider.AddForm(this);
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.wizard1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "WizardForm";
            this.wizard1.ResumeLayout(false);
            this.pageDbType.ResumeLayout(false);
            this.pageDbType.PerformLayout();
            this.pageWelcome.ResumeLayout(false);
            this.infoStart.ResumeLayout(false);
            this.pageFinish.ResumeLayout(false);
            this.pageFinish.PerformLayout();
            this.infoContainer2.ResumeLayout(false);
            this.infoContainer2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picReport)).EndInit();
            this.pageProgress.ResumeLayout(false);
            this.pageDb.ResumeLayout(false);
            this.pageDb.PerformLayout();
            this.pageFirebird.ResumeLayout(false);
            this.pageFirebird.PerformLayout();
            this.pageServer.ResumeLayout(false);
            this.pageServer.PerformLayout();
            this.m_gbSQLAuthentication.ResumeLayout(false);
            this.m_gbSQLAuthentication.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
