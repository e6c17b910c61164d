/*
 * Lists archive stores from a Config object in a sortable list view and lets the user add,
 * configure and remove them after switching into an edit mode. btnApplySettings.Enabled serves as
 * the edit-mode flag. Change Settings sets it and runs PrepareForUpdates on a background worker,
 * and Apply clears it after Save. UpdateStoreButtons turns that flag plus the current selection
 * into the visibility and enablement of the buttons and menu items. A timer periodically pulls
 * store activity from the configuration into the list, and closing the form saves or reverts any
 * pending edits.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.IO;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Threading;
using System.Windows.Forms;

using WELBETRA.Configuration;
using WELBETRA.Configurator.Properties;
using LANDETRO.Common.Win.Localization;

namespace WELBETRA.Configurator
{
    public partial class FrmMain : Form
    {
        /// <summary>
        /// Shared by every handler and by the background worker; all store edits go through it
        /// before the list view is touched.
        /// </summary>
        private Config configuration;

        /// <summary>
        /// Holds the current sort column and direction, which Event_lvDatabases_ColumnClick
        /// toggles.
        /// </summary>
        private ListViewColumnSorter lvColumnSorter;

        public FrmMain(string culture)
        {
            InitializeComponent();

            // The culture is applied only after InitializeComponent, because the provider needs
            // the controls to exist.
            localizationProvider.ApplyCulture("MAR6", culture, LocalizationOrder.CultureNameThenRegistry);

            int refreshInterval = 5;
            // The setting is in seconds. TryParse writes 0 on failure, so a missing or non-numeric
            // value, like a zero or negative one, ends up at the default: "abc" gives 0, then 5,
            // then 5000 ms, while "12" gives 12000 ms. The result replaces the designer's
            // interval.
            int.TryParse(ConfigurationManager.AppSettings["RefreshInterval"], out refreshInterval);
            if (refreshInterval < 1)
            {
                refreshInterval = 5;
            }
            tmrUIRefresh.Interval = refreshInterval * 1000;

            // Must be created before PopulateListView, which reads its DatabaseList.
            configuration = Config.CreateInstance();

            lvColumnSorter = new ListViewColumnSorter();
            this.lvDatabases.ListViewItemSorter = lvColumnSorter;

            PopulateListView();
            UpdateStoreButtons();

            // Started only after the list is filled, so the first tick has rows to match by guid.
            tmrUIRefresh.Enabled = true;

            UpdateTitleBar(false);
        }

        private void UpdateTitleBar(bool updates)
        {
            // Places the asterisk after the title, marking edits that have not yet been applied.
            Text = string.Format("{1}{0}", (updates ? "*" : string.Empty), Resources.Title);
        }

        private void UpdateStoreButtons()
        {
            // Remove and Configure need both a selected row and edit mode.
            bool storeSelected = ((lvDatabases.SelectedItems.Count > 0) && btnApplySettings.Enabled);

            // In edit mode the four editing buttons are shown and Change Settings is hidden;
            // outside edit mode only Change Settings is shown.
            btnAddDatabase.Visible = btnApplySettings.Enabled;
            btnRemoveDatabase.Visible = btnApplySettings.Enabled;
            btnConfigureDatabase.Visible = btnApplySettings.Enabled;
            btnChangeSettings.Visible = !btnApplySettings.Enabled;
            btnApplySettings.Visible = btnApplySettings.Enabled;

            btnAddDatabase.Enabled = btnApplySettings.Enabled;
            btnRemoveDatabase.Enabled = storeSelected;
            btnConfigureDatabase.Enabled = storeSelected;
            this.miAddStore.Enabled = btnAddDatabase.Enabled;
            this.miRemoveStore.Enabled = storeSelected;
            this.miConfigureStore.Enabled = storeSelected;

            // Returns focus to the list so its Insert, Enter and Delete shortcuts keep working
            // after a button click.
            lvDatabases.Select();
        }

        private void PopulateListView()
        {
            // Rebuilds the list from scratch; a null or empty DatabaseList leaves it empty.
            lvDatabases.Items.Clear();

            DatabaseInfo[] databases = configuration.DatabaseList;
            if (databases != null && databases.Length > 0)
            {
                foreach (DatabaseInfo dbi in databases)
                {
                    AddDatabaseToView(dbi);
                }
            }
        }

        /// <summary>
        /// Syncs the view with the configuration on each timer tick. It does nothing when the
        /// configuration has no stores or the view is empty, and it never adds rows.
        /// </summary>
        private void UpdateListView()
        {
            try
            {
                DatabaseInfo[] databases = configuration.DatabaseList;
                if ((databases != null) && (databases.Length > 0))
                {
                    if (0 < lvDatabases.Items.Count)
                    {
                        // Stale rows are pruned only while there are no local edits, so rows the
                        // user has added or removed are not overwritten.
                        if (!configuration.Updated)
                        {
                            // Starts with every guid in the view and crosses out each one still
                            // present in the configuration. The guids left over are the rows to
                            // delete.
                            List<Guid> removedItems = new List<Guid>();
                            for (int i = 0; i < lvDatabases.Items.Count; i++)
                            {
                                removedItems.Add(new Guid(lvDatabases.Items[i].SubItems["guid"].Text));
                            }
                            foreach (DatabaseInfo dbi in databases)
                            {
                                for (int i = 0; i < lvDatabases.Items.Count; i++)
                                {
                                    if (new Guid(lvDatabases.Items[i].SubItems["guid"].Text).CompareTo(dbi.StoreGuid) == 0)
                                    {
                                        removedItems.Remove(dbi.StoreGuid);
                                        break;
                                    }
                                }
                            }
                            foreach (Guid g in removedItems)
                            {
                                int index = 0;
                                for (index = 0; index < lvDatabases.Items.Count; index++)
                                {
                                    if (new Guid(lvDatabases.Items[index].SubItems["guid"].Text).CompareTo(g) == 0)
                                    {
                                        break;
                                    }
                                }
                                lvDatabases.Items[index].Remove();
                            }
                        }

                        // Refreshes only the activity column of rows whose guid matches a store,
                        // showing the no-activity message when Activity is null.
                        foreach (DatabaseInfo dbi in databases)
                        {
                            for (int i = 0; i < lvDatabases.Items.Count; i++)
                            {
                                if (new Guid(lvDatabases.Items[i].SubItems["guid"].Text).CompareTo(dbi.StoreGuid) == 0)
                                {
                                    lvDatabases.Items[i].SubItems["activity"].Text = dbi.Activity == null ?
                                        Resources.MessageNoActivity : dbi.Activity;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (RemotingException)
            {
                // Losing the connection to the configuration source during a refresh closes the
                // form.
                Close();
            }
            catch (SocketException)
            {
                Close();
            }
            catch (IOException)
            {
                Close();
            }
        }

        private void AddDatabaseToView(DatabaseInfo dbi)
        {
            // The sub-item names set below are the keys that the other methods use to look up the
            // activity and guid cells.
            ListViewItem item = new ListViewItem(dbi.StoreName);
            item.Name = "name";
            // Each semicolon-separated part of the location is shown on its own tooltip line.
            item.ToolTipText = dbi.Location.Replace(';', '\n');
            // The guid is a sixth sub-item with no matching column header, so it is stored in the
            // row but not displayed.
            item.SubItems.AddRange(new string[] { 
                dbi.StoreType, 
                dbi.FromDate.ToShortDateString(), 
                dbi.ToDate.ToShortDateString(), 
                dbi.Activity == null ? Resources.MessageNoActivity : dbi.Activity,
                dbi.StoreGuid.ToString() });
            item.SubItems[1].Name = "type";
            item.SubItems[2].Name = "from";
            item.SubItems[3].Name = "to";
            item.SubItems[4].Name = "activity";
            item.SubItems[5].Name = "guid";
            lvDatabases.Items.Add(item);
        }

        private void Event_btnAddDatabase_Click(object sender, EventArgs e)
        {
            // Passes false here, whereas the configure handler passes true. The dialog is disposed
            // whether or not it returns OK.
            DlgDatabase db = new DlgDatabase(false, configuration, Thread.CurrentThread.CurrentUICulture);
            if (db.ShowDialog() == DialogResult.OK)
            {
                configuration.Add(db.Database);
                AddDatabaseToView(db.Database);
                UpdateTitleBar(true);
            }
            db.Dispose();
            UpdateStoreButtons();
        }

        private void Event_btnApplySettings_Click(object sender, EventArgs e)
        {
            // Leaves edit mode before saving; the button refresh below then hides the editing
            // controls.
            btnApplySettings.Enabled = false;
            btnChangeSettings.Enabled = true;
            configuration.Save();
            UpdateTitleBar(false);
            UpdateStoreButtons();
        }

        private void Event_btnRemoveDatabase_Click(object sender, EventArgs e)
        {
            if (lvDatabases.SelectedItems.Count > 0)
            {
                // The default button is No, so pressing Enter on the prompt keeps the store.
                if (DialogResult.Yes == LANDETRO.Common.Win.Localization.MessageBox.Show(
                    this,
                    String.Format(Resources.MessageRemoveArchiveStore, lvDatabases.SelectedItems[0].Text),
                    Resources.Title,
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question,
                    MessageBoxDefaultButton.Button2))
                {
                    // Removes the store from the configuration by its guid before removing the row
                    // from the view, while the selected item is still available.
                    configuration.Remove(new Guid(
                        lvDatabases.SelectedItems[0].SubItems["guid"].Text));
                    lvDatabases.Items.Remove(lvDatabases.SelectedItems[0]);
                    UpdateTitleBar(true);
                }
            }
            UpdateStoreButtons();
        }
        
        private void Event_btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void Event_lvDatabases_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateStoreButtons();
        }

        private void Event_btnConfigureDatabase_Click(object sender, EventArgs e)
        {
            if (lvDatabases.SelectedItems.Count > 0)
            {
                // The guid is read before the dialog is shown so the original entry can be removed
                // afterwards.
                DlgDatabase db = new DlgDatabase(true, configuration, Thread.CurrentThread.CurrentUICulture);
                Guid g = new Guid(lvDatabases.SelectedItems[0].SubItems["guid"].Text);
                db.StoreName = lvDatabases.SelectedItems[0].Text;
                if (db.ShowDialog() == DialogResult.OK)
                {
                    // A configure is applied as a removal of the old entry plus an addition of the
                    // dialog's result; the new row is appended in the same way.
                    configuration.Remove(g);
                    configuration.Add(db.Database);

                    lvDatabases.Items.Remove(lvDatabases.SelectedItems[0]);
                    AddDatabaseToView(db.Database);
                    UpdateTitleBar(true);
                }
                db.Dispose();
            }
            UpdateStoreButtons();
        }

        private void Event_lvDatabases_DoubleClick(object sender, EventArgs e)
        {
            // PerformClick does nothing when the button is disabled or hidden, so double-click and
            // the keys below respect the edit mode and selection rules.
            btnConfigureDatabase.PerformClick();
        }

        private void Event_lvDatabases_KeyUp(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Insert:
                    btnAddDatabase.PerformClick();
                    break;

                case Keys.Return:
                    btnConfigureDatabase.PerformClick();
                    break;

                case Keys.Delete:
                    btnRemoveDatabase.PerformClick();
                    break;
            }
        }

        private void Event_lvDatabases_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            // Clicking the sorted column again reverses the direction, and clicking a different
            // column sorts it ascending.
            if (e.Column == lvColumnSorter.SortColumn)
            {
                if (lvColumnSorter.Order == SortOrder.Ascending)
                {
                    lvColumnSorter.Order = SortOrder.Descending;
                }
                else
                {
                    lvColumnSorter.Order = SortOrder.Ascending;
                }
            }
            else
            {
                lvColumnSorter.SortColumn = e.Column;
                lvColumnSorter.Order = SortOrder.Ascending;
            }

            lvDatabases.Sort();

        }

        private void Event_tmrUIRefresh_Tick(object sender, EventArgs e)
        {
            UpdateListView();
        }

        private void Event_FrmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                // Stopped first so that no refresh runs while the prompt is open.
                tmrUIRefresh.Enabled = false;

                if (configuration.Updated)
                {
                    switch (LANDETRO.Common.Win.Localization.MessageBox.Show(
                        this,
                        Resources.MessageKeepNewSettings,
                        Resources.Title,
                        MessageBoxButtons.YesNoCancel,
                        MessageBoxIcon.Question,
                        MessageBoxDefaultButton.Button3))
                    {
                        case DialogResult.Yes:
                            // Yes saves through the Apply handler. Cancel keeps the form open and
                            // restarts the timer. No reverts the pending edits.
                            btnApplySettings.PerformClick();
                            break;

                        case DialogResult.Cancel:
                            e.Cancel = true;
                            tmrUIRefresh.Enabled = true;
                            break;

                        default:
                            configuration.Revert();
                            break;
                    }
                }
                else
                {
                    // Reverts even without edits, undoing any preparation made by Change Settings.
                    configuration.Revert();
                }
            }
            catch (RemotingException)
            {
                // A connection failure during closing only shows a warning; the close goes ahead.
                LANDETRO.Common.Win.Localization.MessageBox.Show(
                    null,
                    Resources.ErrorServiceNotStarted,
                    Resources.Title,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }
            catch (IOException)
            {
                LANDETRO.Common.Win.Localization.MessageBox.Show(
                    null,
                    Resources.ErrorServiceNotStarted,
                    Resources.Title,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }
            catch (SocketException)
            {
                LANDETRO.Common.Win.Localization.MessageBox.Show(
                    null,
                    Resources.ErrorServiceNotStarted,
                    Resources.Title,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }
        }

        private void Event_btnChangeSettings_Click(object sender, EventArgs e)
        {
            // Sets the edit-mode flag before the worker runs. Visibility is not changed until the
            // worker completes successfully.
            btnChangeSettings.Enabled = false;
            btnApplySettings.Enabled = true;
            this.Cursor = Cursors.WaitCursor;

            bwChangeSettings.RunWorkerAsync();
        }

        private void Event_bwChangeSettings_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs off the UI thread, so it must not touch any controls.
            configuration.PrepareForUpdates();
        }

        private void Event_bwChangeSettings_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (null == e.Error)
            {
                // On success, the refresh reveals the editing controls. On error, the flags go
                // back to non-edit mode and visibility is left as it was.
                UpdateStoreButtons();
            }
            else
            {
                btnChangeSettings.Enabled = true;
                btnApplySettings.Enabled = false;
            }
            this.Cursor = Cursors.Default;
        }
    }
}
