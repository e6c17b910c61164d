/*
 * Implements a modal dialog for choosing an archive store and a from/to date range. The
 * constructor calls Init, which builds and localizes the controls, clears the detail labels,
 * disables the store combo box and starts a BackgroundWorker that loads the database list through
 * the configuration. When the load completes, the list is bound, the store set through StoreName
 * is selected and its dates are copied into the pickers. Each selection change refreshes the
 * detail labels. Pressing OK sets a flag that FormClosing checks, and the close is cancelled if
 * VerifyDates rejects the range. The caller then reads the result from Database.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using WELBETRA.Base;
using WELBETRA.Configuration;
using WELBETRA.Configurator.Properties;

namespace WELBETRA.Configurator
{
    /// <summary>
    /// Data base selection dialog.
    /// </summary>
    public partial class DlgDatabase : Form
    {
        #region Public properties

        /// <summary>
        /// Returns new archive store intent.
        /// </summary>
        public DatabaseInfo Database
        {
            get
            {
                // Guid, type, name and stats are copied from the selected DatabaseInfo, so a store
                // must be selected; with none, SelectedValue is null and member access throws.
                DatabaseInfo newArchiveStore = new DatabaseInfo(
                    ((DatabaseInfo)cmbStoreName.SelectedValue).StoreGuid,
                    ((DatabaseInfo)cmbStoreName.SelectedValue).StoreType,
                    ((DatabaseInfo)cmbStoreName.SelectedValue).StoreName,
                    string.Empty,
                    string.Empty,
                    ((DatabaseInfo)cmbStoreName.SelectedValue).StoreStats);
                // Location is read back from the label, which holds the ';'-separated location
                // with each ';' turned into a line break by the selection handler.
                newArchiveStore.Location = lblLocation.Text;
                // Dropping the time of day makes the range start at midnight of the chosen day.
                newArchiveStore.FromDate = dtpFrom.Value.Date;
                // The end is pushed to the last millisecond of the chosen day, so the whole day is
                // included: a picker value of 14:20 on some day becomes 23:59:59.999 on that same
                // day.
                newArchiveStore.ToDate = new DateTime(
                    dtpTo.Value.Year,
                    dtpTo.Value.Month,
                    dtpTo.Value.Day,
                    23,
                    59,
                    59,
                    999);

                return newArchiveStore;
            }
        }

        /// <summary>
        /// Sets pre-selected store name.
        /// </summary>
        public string StoreName
        {
            set
            {
                // The value is only stored here and is read when the background load completes, so
                // it must be set before then. An empty string means the first entry is selected.
                storeName = value;
            }
        }

        #endregion

        #region Public constructors

        /// <summary>
        /// Initializes a new instance of the DlgDatabase class.
        /// </summary>
        /// <param name="editMode">True if the dialog is being used in edit mode.</param>
        /// <param name="config">Configuration required for verification purposes.</param>
        /// <param name="culture">Culture object used to set the localization of the dialog.</param>
        public DlgDatabase(bool editMode, Config config, CultureInfo culture)
        {
            // All setup is in Init, which also starts the asynchronous database load.
            Init(editMode, config, culture);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Fill the store combo box with the retrieved databases.
        /// </summary>
        private void PopulateDbList()
        {
            cmbStoreName.Items.Clear();
            // No ValueMember is set, so SelectedValue returns the whole DatabaseInfo item, which
            // every cast elsewhere in the class relies on; the combo box shows only StoreName.
            cmbStoreName.DataSource = dbs;
            cmbStoreName.DisplayMember = "StoreName";
        }

        /// <summary>
        /// Verify from / to values in DateTimePickers.
        /// </summary>
        /// <param name="returnCode">Dialog return code.</param>
        /// <returns>True if values are valid, false if they are not. If false, returnCode is also set.</returns>
        private bool VerifyDates(out int returnCode)
        {
            // Assume OK.
            bool ret = true;
            // The return codes are 0 for valid, 1 when from is after to, and 2 when the range
            // overlaps a different store's range.
            returnCode = 0;

            // Shortcuts
            DateTime from = dtpFrom.Value.Date;
            // Only the date parts are compared, matching how Database truncates FromDate and
            // extends ToDate.
            DateTime to = dtpTo.Value.Date;

            // For example, from on the 10th and to on the 9th gives code 1, and the overlap check
            // is skipped.
            if (from > to)
            {
                // From date is more than to date
                returnCode = 1;
                ret = false;
            }
            else if (configuration.CacheDatabaseList != null && configuration.CacheDatabaseList.Length > 0)
            {
                // We have a list to compare to
                foreach (DatabaseInfo listDb in configuration.CacheDatabaseList)
                {
                    // Verify condition
                    if ((from >= listDb.FromDate.Date && from <= listDb.ToDate.Date) ||
                        (to >= listDb.FromDate.Date && to <= listDb.ToDate.Date) ||
                        (from <= listDb.FromDate.Date && to >= listDb.ToDate.Date))
                    {
                        // This is reached when the ranges overlap: from lies inside listDb's
                        // range, to lies inside it, or the new range encloses it. For example, an
                        // existing range of the 1st to the 10th and a new range of the 5th to the
                        // 20th meet the first test. An overlap with an entry that has the same
                        // StoreGuid is the selected store itself and is ignored; the first
                        // conflict with another store stops the loop.
                        if ((this.cmbStoreName.SelectedValue as DatabaseInfo).StoreGuid
                            .CompareTo(listDb.StoreGuid) != 0)
                        {
                            returnCode = 2;
                            ret = false;
                            break;
                        }
                    }
                }
            }

            return ret;
        }

        #endregion

        #region Event methods

        /// <summary>
        /// Retrieve the list of databases in the background.
        /// </summary>
        private void Event_bwDatabaseList_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // This runs on the worker thread and touches no controls. An exception thrown by
            // GetDatabases reaches RunWorkerCompleted as e.Error.
            dbs = configuration.GetDatabases(editMode, true);
        }

        /// <summary>
        /// Display the retrieved databases and select the pre-selected store.
        /// </summary>
        private void Event_bwDatabaseList_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // Change the cursor back
            this.Cursor = Cursors.Default;

            // Exceptions thrown while filling, selecting or closing are caught and ignored, and
            // the dialog is left as it is.
            try
            {
                if (e.Error == null)
                {
                    PopulateDbList();

                    // Select the right item
                    if (storeName.CompareTo(string.Empty) == 0)
                    {
                        // An empty list has no first entry: it is reported below.
                        if (cmbStoreName.Items.Count > 0)
                        {
                            // With no pre-selected name, the first store is selected whenever the
                            // list has any entries.
                            cmbStoreName.SelectedIndex = 0;
                        }
                    }
                    else
                    {
                        // This is a linear search by StoreName, and the first matching item is
                        // selected.
                        for (int i = 0; i < cmbStoreName.Items.Count; i++)
                        {
                            if (((DatabaseInfo)cmbStoreName.Items[i]).StoreName.CompareTo(storeName) == 0)
                            {
                                cmbStoreName.SelectedIndex = i;

                                // In edit mode the dates come from CacheDatabaseList, and
                                // otherwise from DatabaseList. If no entry has the name, the
                                // pickers keep their current values.
                                if (editMode)
                                {
                                    for (int j = 0; j < configuration.CacheDatabaseList.Length; j++)
                                    {
                                        if (configuration.CacheDatabaseList[j].StoreName.CompareTo(storeName) == 0)
                                        {
                                            this.dtpFrom.Value = configuration.CacheDatabaseList[j].FromDate;
                                            this.dtpTo.Value = configuration.CacheDatabaseList[j].ToDate;
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    for (int j = 0; j < configuration.DatabaseList.Length; j++)
                                    {
                                        if (configuration.DatabaseList[j].StoreName.CompareTo(storeName) == 0)
                                        {
                                            this.dtpFrom.Value = configuration.DatabaseList[j].FromDate;
                                            this.dtpTo.Value = configuration.DatabaseList[j].ToDate;
                                            break;
                                        }
                                    }
                                }

                                break;
                            }
                        }
                    }

                    // An empty list shows an information message and closes the dialog. okClicked
                    // is still false, so FormClosing does not validate.
                    if (cmbStoreName.Items.Count == 0)
                    {
                        LANDETRO.Common.Win.Localization.MessageBox.Show(
                            this,
                            Resources.ErrorNoMoreArchiveStores,
                            Resources.Title,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Information);

                        this.Close();
                    }

                    // In edit mode the combo box stays disabled, so the store being edited cannot
                    // be switched.
                    cmbStoreName.Enabled = !editMode;
                }
                else
                {
                    // Errors other than WELBETRAException leave the dialog open with the combo box
                    // disabled.
                    if (e.Error is WELBETRAException)
                    {
                        // A WELBETRAException message is shown and the dialog closes.
                        LANDETRO.Common.Win.Localization.MessageBox.Show(
                            this,
                            e.Error.Message,
                            Resources.Title,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Warning);

                        this.Close();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// When store name is selected, display corresponding path.
        /// </summary>
        private void Event_cmbStoreName_SelectedIndexChanged(object sender, EventArgs e)
        {
            lblType.Text = ((DatabaseInfo)cmbStoreName.SelectedValue).StoreType;
            // The label shows each ';'-separated part of the location on its own line.
            lblLocation.Text = ((DatabaseInfo)cmbStoreName.SelectedValue).Location.Replace(';', '\n');

            // When FSSize is null or empty, only DBSize is shown. Otherwise both sizes are
            // combined through the MessageArchiveSize format.
            if (((DatabaseInfo)cmbStoreName.SelectedValue).StoreStats.FSSize == null ||
                ((DatabaseInfo)cmbStoreName.SelectedValue).StoreStats.FSSize.CompareTo(string.Empty) == 0)
            {
                lblSize.Text = ((DatabaseInfo)cmbStoreName.SelectedValue).StoreStats.DBSize;
            }
            else
            {
                lblSize.Text = string.Format(
                    Resources.MessageArchiveSize,
                    ((DatabaseInfo)cmbStoreName.SelectedValue).StoreStats.DBSize,
                    ((DatabaseInfo)cmbStoreName.SelectedValue).StoreStats.FSSize);
            }

            // A missing first or last message date is shown as "-". The last date uses a fixed
            // day, month name, year and time pattern, while the first date uses the default
            // format.
            if (((DatabaseInfo)cmbStoreName.SelectedValue).StoreStats.FirstMessageDate != null)
            {
                lblFirstMessage.Text = ((DatabaseInfo)cmbStoreName.SelectedValue).StoreStats.FirstMessageDate.Value.ToString();
            }
            else
            {
                lblFirstMessage.Text = "-";
            }

            if (((DatabaseInfo)cmbStoreName.SelectedValue).StoreStats.LastMessageDate != null)
            {
                lblLastMessage.Text = ((DatabaseInfo)cmbStoreName.SelectedValue).StoreStats.LastMessageDate.Value.ToString("dd MMMM yyyy HH:mm");
            }
            else
            {
                lblLastMessage.Text = "-";
            }

            lblMessageCount.Text = ((DatabaseInfo)cmbStoreName.SelectedValue).StoreStats.MessageCount.ToString();
            lblCreationDate.Text = ((DatabaseInfo)cmbStoreName.SelectedValue).StoreStats.DBDate.ToString();

            // Enable OK button
            btnOK.Enabled = cmbStoreName.SelectedItem != null;
        }

        /// <summary>
        /// If OK is pressed, change the flag.
        /// </summary>
        private void Event_btnOK_Click(object sender, EventArgs e)
        {
            // This flag lets FormClosing tell an OK close apart from Cancel, Escape or the close
            // box, none of which is validated.
            okClicked = true;
        }

        /// <summary>
        /// If OK was pressed, validate the dates before closing.
        /// </summary>
        private void Event_DlgDatabase_FormClosing(object sender, FormClosingEventArgs e)
        {
            int returnCode;

            if (okClicked && !VerifyDates(out returnCode))
            {
                // Cancelling the close keeps the dialog open so the user can correct the dates.
                e.Cancel = true;
                string message = string.Empty;

                switch (returnCode)
                {
                    case 1:
                        message = Resources.MessageToMoreThanFrom;
                        break;
                    case 2:
                        message = Resources.MessageDateOverlap;
                        break;
                }
                
                // This uses the standard WinForms MessageBox, not the localized one used in
                // RunWorkerCompleted.
                MessageBox.Show(this, message, Resources.Title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                // The flag is reset so that a later Cancel or close-box close is not validated
                // again.
                okClicked = false;
            }
        }

        #endregion

        #region Private initialization and Dispose implementation

        /// <summary>
        /// Release any used resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                // The event handlers wired in InitializeComponent are detached before the
                // component container is disposed.
                cmbStoreName.SelectedIndexChanged -= new EventHandler(Event_cmbStoreName_SelectedIndexChanged);
                btnOK.Click -= new EventHandler(Event_btnOK_Click);
                bwDatabaseList.DoWork -= new System.ComponentModel.DoWorkEventHandler(Event_bwDatabaseList_DoWork);
                bwDatabaseList.RunWorkerCompleted -= new System.ComponentModel.RunWorkerCompletedEventHandler(Event_bwDatabaseList_RunWorkerCompleted);
                FormClosing -= new FormClosingEventHandler(Event_DlgDatabase_FormClosing);

                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Initialize the dialog.
        /// </summary>
        /// <param name="editMode">True if the dialog is being used in edit mode.</param>
        /// <param name="config">Configuration required for verification purposes.</param>
        /// <param name="culture">Culture object used to set the localization of the dialog.</param>
        private void Init(bool editMode, Config config, CultureInfo culture)
        {
            // InitializeComponent must run first, because it creates the controls and wires the
            // event handlers used below.
            this.InitializeComponent();

            // Apply localization
            this.localizationProvider.ApplyCulture(culture);

            // Reset controls.
            lblType.Text = string.Empty;
            lblLocation.Text = string.Empty;
            lblFirstMessage.Text = string.Empty;
            lblLastMessage.Text = string.Empty;
            lblMessageCount.Text = string.Empty;
            lblSize.Text = string.Empty;
            lblCreationDate.Text = string.Empty;

            // We cannot press OK at this point
            okClicked = false;

            this.editMode = editMode;
            configuration = config;
            // The combo box stays disabled until the list arrives; RunWorkerCompleted then enables
            // it in add mode only.
            cmbStoreName.Enabled = false;

            if (editMode)
            {
                this.Text = Resources.TitleEditArchiveStore;
            }
            else
            {
                this.Text = Resources.TitleAddArchiveStore;
            }

            this.storeName = string.Empty;
            // An empty array, not null, gives PopulateDbList a valid data source even before the
            // worker finishes.
            this.dbs = new DatabaseInfo[0];

            // Change cursor to hourglass
            this.Cursor = Cursors.WaitCursor;

            // Get the list of storage in another thread
            this.bwDatabaseList.RunWorkerAsync();
        }

        #endregion

        #region Private attributes

        private WELBETRA.Configuration.Config configuration;
        /// <summary>
        /// This field is written on the worker thread and read on the UI thread only after
        /// RunWorkerCompleted.
        /// </summary>
        private DatabaseInfo[] dbs;
        private string storeName;
        private bool editMode;
        /// <summary>
        /// This is true only between an OK click and the FormClosing check that follows it.
        /// </summary>
        private bool okClicked;

        #endregion
    }
}
