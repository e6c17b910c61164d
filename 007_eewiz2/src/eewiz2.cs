/*
 * Runs a multi-page wizard that reads mail folders from PST files or from mailboxes on a mail
 * server and saves their items into a destination folder. Entering the folder page fills dals with
 * one data-access object per PST file or mailbox and builds a checkable tree from each one's
 * folders. The later pages collect a cutoff date and time, an owner address and a destination.
 * Entering the progress page gathers the checked folders and starts a worker thread. For each DAL,
 * the worker waits while a stop.lck file exists, saves each of that DAL's folders and adds up the
 * counts, reporting to the UI through Invoke. The UI thread and the worker share dals, which is
 * locked in most places where it is enumerated or cleared; closing the form stops, aborts and
 * uninitialises the sources and saves the destination path.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using System.DirectoryServices;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Reflection;
using Gui.Wizard;
using LANDETRO.Common.Win.Localization;
using eewiz2.DAL;
using MessageBox = LANDETRO.Common.Win.Localization.MessageBox;

namespace eewiz2
{
    public partial class EEWiz : Form
    {
        // MAPI Headers
        // http://support.microsoft.com/kb/171716
        private const string _FolderHeader1 = "X-LANDETRO-Folder: =?UTF-8?B?";
        /// <summary>
        /// Together with _FolderHeader1 this wraps the Base64 text from getFolderPathBase64Encoded
        /// as a UTF-8 B-encoded header value, which is passed to SaveEmails for every item of a
        /// folder.
        /// </summary>
        private const string _FolderHeader2 = "?=";

        /// <summary>
        /// Text put into the password box when the current-user box is ticked, so the non-blank
        /// password checks in WPagePstExch_CloseFromNext pass without the user typing anything.
        /// </summary>
        private const string _fixedPass = "%eewiz2";
        
        /// <summary>
        /// Category given with every trace message written by error and debug.
        /// </summary>
        private const string _cat = "eewiz";
        /// <summary>
        /// Starts as a bare file name; the constructor turns it into a full path next to the
        /// executable, and EEWiz_FormClosed writes the destination folder into it.
        /// </summary>
        private readonly string _savePath = "defpath.txt";

        // DAL connections to use for processing Email Migration
        List<EEWizDAL> dals = new List<EEWizDAL>();

        /// <summary>
        /// Totals for one run across all folders and DALs; wizardPage4_ShowFromNext creates a fresh
        /// one, ProcessEmails adds to it, and UpdateProgressComplete shows it.
        /// </summary>
        private eewiz2.DAL.Status status_counter;
        /// <summary>
        /// Cutoff made from the calendar's date and the time picker's hour, minute and second, and
        /// handed to each DAL through SetDateTime.
        /// </summary>
        private DateTime selectionDateTime;
        /// <summary>
        /// Worker that runs ProcessEmails; the closing handlers use it to suspend, resume or abort
        /// processing.
        /// </summary>
        private Thread processThread;
        /// <summary>
        /// Copied from the text box on the UI thread before the worker starts, and then read by the
        /// worker.
        /// </summary>
        private string DestinationFolder;


        /// <summary>
        /// Builds the controls, restores the last destination folder, syncs the source panels with
        /// the radio buttons, then applies the localized texts for cultureName.
        /// </summary>
        public EEWiz(string cultureName)
        {
            InitializeComponent();

            // Resolving the file next to the executable makes the saved path independent of the
            // working directory the program was started in.
            string exePath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            _savePath = Path.Combine(exePath, _savePath);

            // Load the default path
            try
            {
                if (File.Exists(_savePath))
                {
                    StreamReader sr = new StreamReader(_savePath);
                    // Trimming spaces and line ends removes the newline that WriteLine adds when
                    // EEWiz_FormClosed saves the path; a read failure is swallowed and leaves
                    // SelectedPath as it was.
                    folderBrowserDialog.SelectedPath = sr.ReadToEnd().Trim(new char[] { ' ', '\r', '\n' });
                    sr.Close();
                }
            }
            catch
            {
            }
            

            // When no path was saved, the destination defaults to the process's current directory.
            if (String.IsNullOrEmpty(folderBrowserDialog.SelectedPath))
            {
                tBoxDestinationFolder.Text = Environment.CurrentDirectory;
            }else
            {
                tBoxDestinationFolder.Text = folderBrowserDialog.SelectedPath;
            }

            // Called with nulls because the handler ignores its arguments; it shows the PST or
            // server panel and sets Next to match before the form first appears.
            rbProcessX_CheckedChanged(null, null);

            // Localization...
            try
            {
                // Any failure while applying the culture or reading strings is swallowed, so the
                // texts that InitializeComponent applied from resources stay in place.
                localizationProvider1.ApplyCulture("MAR6", cultureName);

                // Header titles and descriptions, the two info-page titles and the four wizard
                // button texts are read by key from the form's resources and set by hand.
                ComponentResourceManager res = new ComponentResourceManager(typeof(EEWiz));

                headerCutoffTime.Title = res.GetString("headerCutoffTime.Title");
                headerCutoffTime.Description = res.GetString("headerCutoffTime.Description");
                headerProcessing.Title = res.GetString("headerProcessing.Title");
                headerProcessing.Description = res.GetString("headerProcessing.Description");
                headerSelectFolders.Title = res.GetString("headerSelectFolders.Title");
                headerSelectFolders.Description = res.GetString("headerSelectFolders.Description");
                headerSelectDestination.Title = res.GetString("headerSelectDestination.Title");
                headerSelectDestination.Description = res.GetString("headerSelectDestination.Description");
                headerSelectOwner.Title = res.GetString("headerSelectOwner.Title");
                headerSelectOwner.Description = res.GetString("headerSelectOwner.Description");
                headerSelectSource.Title = res.GetString("headerSelectSource.Title");
                headerSelectSource.Description = res.GetString("headerSelectSource.Description");
                headerStartProcessing.Title = res.GetString("headerStartProcessing.Title");
                headerStartProcessing.Description = res.GetString("headerStartProcessing.Description");
                infoContainerWelcome.PageTitle = res.GetString("infoContainerWelcome.PageTitle");
                infoContainerFinish.PageTitle = res.GetString("infoContainerFinish.PageTitle");

                wizard1.ButtonNextText = res.GetString("wizard1.ButtonNextText");
                wizard1.ButtonBackText = res.GetString("wizard1.ButtonBackText");
                wizard1.ButtonCancelText = res.GetString("wizard1.ButtonCancelText");
                wizard1.ButtonFinishText = res.GetString("wizard1.ButtonFinishText");
            }
            catch
            {
            }
        }

#region GUI
        // Add PST file event handler
        private void btnAddPST_Click(object sender, EventArgs e)
        {
            // Clearing the name makes the dialog open without the previously chosen file filled
            // in.
            openFDialogPst.FileName = "";
            DialogResult res = openFDialogPst.ShowDialog();
            if (res == DialogResult.OK)
            {
                string filename = openFDialogPst.FileName;
                FileStream fs=null;
                try
                {
                    // Opening for read-write with FileShare.None fails while another process holds
                    // the file, so a PST file that is in use is refused with a message and not
                    // listed.
                    fs = File.Open(filename, FileMode.Open, FileAccess .ReadWrite , FileShare.None);
                    fs.Close();
                    fs.Dispose();
                }
                catch(Exception ex)
                {
                  
                    debug("PST in use: "+ex.Message);
                    MessageBox.Show(this, Properties.Resources.MsgBoxChoosePST, Properties.Resources.Title, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                    return;
                }


                debug("AddPST: " + filename);
                string[] items = { filename };
                ListViewItem lvis = new ListViewItem(items);
                // The full path is kept in Tag, and wizardPage1_ShowFromNext reads it from there
                // to open the file; choosing the same file twice lists it twice.
                lvis.Tag = filename;
                listViewPSTList.Items.Add(lvis);
                // One listed file is enough to let the user move on from the source page.
                wizard1.NextEnabled = true;

                btnRemovePST.Enabled = true;
            }
        }

        // Remove PST file
        private void btnRemovePST_Click(object sender, EventArgs e)
        {
            // Only the first selected item is removed (the list allows single selection), and Next
            // is turned off once the list is empty.
            if (listViewPSTList.SelectedItems == null) return;
            if (listViewPSTList.SelectedItems.Count == 0) return;
            
            ListViewItem lvi = listViewPSTList.SelectedItems[0];
            if (lvi != null)
            {
                lvi.Remove();
            }
            if (listViewPSTList.Items.Count <= 0)
                wizard1.NextEnabled = false;
        }

        /// <summary>
        /// Builds a TreeNode for t recursively, building the child nodes first and passing them to
        /// the parent's constructor. Each node's text is t.ToString(), and its Tag holds the Tree
        /// itself, which GetCheckedTreeNodes and ProcessEmails read back later.
        /// </summary>
        TreeNode BuildTree(Tree t)
        {
            TreeNode tn = null;
            if (t.nodes.Count > 0)
            {
                List<TreeNode> nodes = new List<TreeNode>();
                foreach (Tree sT in t.nodes)
                {
                    TreeNode tnc = BuildTree(sT);
                    nodes.Add(tnc);
                }
                 tn = new TreeNode(t.ToString(), nodes.ToArray());
            }
            else
            {
                tn = new TreeNode(t.ToString());
            }
            tn.Tag = t;
            return tn;
        }

        // Getting email folders/address books from selected PST / Exchange mailbox...
        private void wizardPage1_ShowFromNext(object sender, EventArgs e)
        {
            // Next stays off until a folder with a positive Count is checked; treeView1_AfterCheck
            // turns it back on.
            wizard1.NextEnabled = false;
            treeView1.Nodes.Clear();

            // Each DAL from an earlier visit is uninitialised and dropped, ignoring any error, so
            // going Back and then Next again rebuilds the sources from the current lists.
            lock (dals)
            {
                foreach (EEWizDAL dal in dals)
                {
                    try
                    {
                        dal.UnInit();
                    }
                    catch
                    { }
                }
                dals.Clear();
            }

            try
            {
                this.Cursor = Cursors.WaitCursor;
                // DoEvents lets the wait cursor show before the slow connection work that follows
                // on the UI thread.
                System.Windows.Forms.Application.DoEvents();

                if (rbProcessPST.Checked)
                {
                    debug("PST MODE");
                    foreach (ListViewItem lvi in listViewPSTList.Items)
                    {
                        string PSTPath = lvi.Tag as string;
                        // One DAL per listed file. It is added to dals before GetFolders, so if
                        // reading its folders throws it stays listed and is released later. That
                        // exception goes to the outer catch, which skips the remaining files.
                        EEWizDAL PSTdal = PSTDAL.GetDal();
                        PSTdal.Init(PSTPath);
                        lock (dals)
                        {
                            dals.Add(PSTdal);
                        }

                        Tree root = PSTdal.GetFolders();

                        TreeNode tn = BuildTree(root);
                        treeView1.Nodes.Add(tn);
                    }

                }else if (rbProcessExch.Checked )
                {
                    // Public-folder mode cuts the list to a single entry. If the list is empty, an
                    // entry named "public" is made from the username and server boxes; any entries
                    // after the first are removed.
                    if (cBoxPublicFolder.Checked )
                    {
                         debug("Exchange PUBLIC MODE");
                        // Find the the entry...           
                        if (listViewExchangeServers.Items.Count == 0)
                        {
                            ListViewItem lvi = new ListViewItem("public");
                            lvi.Tag = new ExchangeData(tBoxUsername.Text, tBoxExch.Text, "");
                            listViewExchangeServers.Items.Add(lvi);

                        }
                        while (listViewExchangeServers.Items.Count > 1)
                        {
                            listViewExchangeServers.Items.RemoveAt(1);
                        }
                    }
                    else {
                        debug("Exchange MODE");                      
                    }
                    // Each mailbox connects on its own, so a failure is reported for that mailbox
                    // alone and the loop goes on with the next one.
                    foreach (ListViewItem lvi in listViewExchangeServers.Items)
                    {
                        ExchangeData exData = (ExchangeData)(lvi.Tag);
                        Tree root = null;
                        try
                        {
                            EEWizDAL XdalBase = null;
                            // Current-user mode uses the DAL from ExchDAL with no credentials.
                            // Otherwise a WebDAV DAL gets the typed user, password and a URL.
                            if (cBoxCurrUser.Checked)
                            {                                
                                    XdalBase = ExchDAL.GetDal();
                                    if (cBoxPublicFolder.Checked )
                                    {
                                        XdalBase.SetOption("publicfolders", true);    
                                    }

                                    XdalBase.Init(exData.email + "$" + exData.servername);
                                    XdalBase.SetOption("userguid", exData.userGuid);
                               
                            }
                            else {
                                XdalBase = WebDAVDAL.GetDal();
                                XdalBase.SetOption("user", tBoxUsername.Text);
                                XdalBase.SetOption("pass", tBoxPassword.Text);
                                if (cBoxPublicFolder.Checked )
                                {
                                    XdalBase.SetOption("url", tBoxURL.Text);    
                                }else
                                {
                                    XdalBase.SetOption("url", tBoxURL.Text+  "/" + exData.email  );
                                }
                                
                                if (cBoxPublicFolder.Checked )
                                {
                                    XdalBase.SetOption("publicfolders", true);    
                                }
                                XdalBase.SetOption("userguid", exData.userGuid);
                                try
                                {
                                    XdalBase.Init(exData.email );
                                }catch(Exception ex)
                                {
                                    // When Init with the address in the URL throws, a new DAL is
                                    // built with the mail nickname in the URL instead and Init is
                                    // tried once more; a second failure goes to the catch for this
                                    // mailbox.
                                    debug("Connecting Try2: " + ex.Message);
                                    XdalBase = WebDAVDAL.GetDal();
                                    XdalBase.SetOption("user", tBoxUsername.Text);
                                    XdalBase.SetOption("pass", tBoxPassword.Text);
                                    if (cBoxPublicFolder.Checked)
                                    {
                                        XdalBase.SetOption("url", tBoxURL.Text);
                                    }
                                    else
                                    {
                                        XdalBase.SetOption("url", tBoxURL.Text + "/" + exData.mailNickname);
                                    }
                                    XdalBase.SetOption("userguid", exData.userGuid);                              
                                    XdalBase.Init(exData.email);
                                }
                            }
                            // GetFolders runs before the DAL is added, so a mailbox whose folders
                            // can't be listed is not kept in dals.
                            root = XdalBase.GetFolders();
                            lock (dals)
                            {
                                dals.Add(XdalBase);
                            }

                           
                            

                        }
                        catch (Exception ex)
                        {
                            error(ex.Message);
                            // The cursor is reset before the message box so the dialog does not
                            // show the wait cursor.
                            this.Cursor = Cursors.Default;
                            MessageBox.Show(this, Properties.Resources.MsgBoxAccessMailboxError + " " + exData.email + "\n "+ ex.Message, Properties.Resources.Title, System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        }

                        // root stays null when connecting failed, so that mailbox adds no tree.
                        if (root != null)
                        {
                            treeView1.Nodes.Add(BuildTree(root));
                        }
                    }
                }
            }catch(Exception ex)
            {
                error(ex.Message);
                Console.WriteLine(ex.StackTrace);
                MessageBox.Show(this, ex.Message, Properties.Resources.Title);
            }finally
            {
                this.Cursor = Cursors.Default;
            }

            // Expanding and scrolling to the first root happen only when at least one source
            // produced a tree.
            if (treeView1.Nodes.Count > 0)
            {
                treeView1.ExpandAll();
                treeView1.Nodes[0].EnsureVisible();                
            }

        }

        /// <summary>
        /// Sets Next from the server panel. Current-user mode needs at least one listed mailbox.
        /// Otherwise the URL, username, password and server boxes must all be non-blank after
        /// trimming, and a mailbox is also needed unless public folders are selected.
        /// </summary>
        private void ValidateExchangeForm()
        {
            wizard1.NextEnabled = false;
            if (cBoxCurrUser.Checked)
            {
                if (listViewExchangeServers.Items.Count > 0)
                {
                    wizard1.NextEnabled = true;
                    return;
                }

            }else
            {
                if (!cBoxPublicFolder.Checked)
                {
                    if (tBoxURL.Text.Trim() == "") return;
                    if (tBoxUsername.Text.Trim() == "") return;
                    if (tBoxPassword.Text.Trim() == "") return;
                    if (tBoxExch.Text.Trim() == "") return;
                    if (listViewExchangeServers.Items.Count > 0)
                    {
                        wizard1.NextEnabled = true; 
                    }
                }else
                {
                    if (cBoxPublicFolder.Checked)
                    {
                        if (tBoxURL.Text.Trim() == "") return;
                        if (tBoxUsername.Text.Trim() == "") return;
                        if (tBoxPassword.Text.Trim() == "") return;
                        if (tBoxExch.Text.Trim() == "") return;
                        wizard1.NextEnabled = true; 

                    }
                }
            }
        }

        /// <summary>
        /// Wired to BeforeCheck but does nothing, so every check change goes through.
        /// </summary>
        private void treeView1_BeforeCheck(object sender, TreeViewCancelEventArgs e)
        {
        }

        /// <summary>
        /// Shows the directory object picker and takes the mail address and hex GUID of each picked
        /// user. When several users are picked the last one counts, because each pass overwrites
        /// the text box and its Tag.
        /// </summary>
        private void btnOwner_Click(object sender, EventArgs e)
        {

            try
            {
                debug("Getting Owner...");
                DsObjectPickerWrapper.ObjectPickerWrapper objectPickerWrapper = new DsObjectPickerWrapper.ObjectPickerWrapper();
                DsObjectPickerWrapper.ADObject[] adObjects = objectPickerWrapper.ShowObjectPicker(this.Handle);

                // A null result leaves the owner page unchanged.
                if (adObjects == null) return;
                for (int i = 0; i < (int)adObjects.Length; i++)
                {
                    debug("Result: " + adObjects[i].Mail);
                    string email=null, mailserver=null, mailnickname=null, userGuid=null;
                    DirectoryEntry de = null;

                    GetUserProps(adObjects[i].UPN, out email, out mailserver, out mailnickname, out userGuid, out de);
                    tBoxOwner.Text = email;
                    // The GUID in Tag lets wPageOwner_CloseFromNext skip its directory search, and
                    // ProcessEmails puts it into PST folder paths.
                    tBoxOwner.Tag = userGuid;
                    wizard1.NextEnabled = true;
                }
            }
            catch (Exception ex)
            {
                error("Owner Exception: " + ex.Message);
                MessageBox.Show(this, ex.Message, Properties.Resources.Title, System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        // Select Folder button
        private void btnSelectFolder_Click(object sender, EventArgs e)
        {
            // The browser opens at the typed path when there is one.
            if (tBoxDestinationFolder.Text != "")
            {
                folderBrowserDialog.SelectedPath = tBoxDestinationFolder.Text;
            }

            DialogResult res = folderBrowserDialog.ShowDialog();
            if (res == DialogResult.OK)
            {
                tBoxDestinationFolder.Text = folderBrowserDialog.SelectedPath;
            }
        }

        // Pre Processing. Build list of folder objects associated with the mail DAL3 provider..
        private void wizardPage4_ShowFromNext(object sender, EventArgs e)
        {
            debug("Pre Proccessing....");
            // Back and Next stay off while the worker runs; UpdateProgressComplete turns Next on
            // and moves on by itself.
            wizard1.NextEnabled = false;
            wizard1.BackEnabled = false;
            List<Tree> trees = new List<Tree>();

            foreach (TreeNode tn in this.treeView1.Nodes)
            {
                // Collects the checked folders from every root, each only once.
                GetCheckedTreeNodes(tn, ref trees);
            }
            
            DestinationFolder = tBoxDestinationFolder.Text;
            
            

            // Only the calendar's date and the picker's hour, minute and second are used; the
            // picker's own date and any milliseconds are dropped.
            DateTime calTime =  monthCalendar1.SelectionStart;
            DateTime t = dateTimePicker1.Value;
            selectionDateTime = new DateTime(calTime.Year, calTime.Month, calTime.Day, t.Hour, t.Minute, t.Second);
              
            status_counter=new eewiz2.DAL.Status();
           
            // The overall bar counts folders; UpdateProcessStartFolder moves it one step for each
            // folder started.
            progressBarOverall.Maximum = trees.Count;
            progressBarOverall.Minimum = 0;
            progressBarOverall.Value = 0;
            // Hiding the stop message also sets the wait cursor for the run.
            UpdateProcessStopMessage("");
            // The worker gets the checked trees as its parameter; the destination and cutoff reach
            // it through the fields set just above.
            processThread = new Thread(new ParameterizedThreadStart(ProcessEmails));            
            processThread.Name = "ProcessEmailsThread";
            processThread.Start(trees);
            debug("Proccessing....Thread Started");
        }

        /// <summary>
        /// Runs on the UI thread through Invoke from the worker. Empty text hides both stop labels
        /// and shows the wait cursor. Any other text is shown as the reason processing is on hold,
        /// with the normal cursor.
        /// </summary>
        private void UpdateProcessStopMessage(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                lbProccessStopMsgT.Visible = false;
                lbProcessStopMsg.Visible = false;
                this.Cursor = Cursors.WaitCursor;
            }
            else
            {
                this.Cursor = Cursors.Default;
                lbProccessStopMsgT.Visible = true;
                lbProcessStopMsg.Visible = true;
                lbProcessStopMsg.Text = s;
            }
        }

        private delegate void UpdateProcessStopMessageDelegate(string s);

        // Main Procesing Thread...
        private void ProcessEmails(object o)
        {
            // Worker body. Each DAL in turn gets the destination, the cutoff, the X-Owner line and
            // the flag options, then saves every checked folder it produced, in list order, and is
            // uninitialised.
            debug("Number of DAL items available: " + dals.Count);
            eewiz2.DAL.Status folderStatus = default(eewiz2.DAL.Status);
            try
            {
                List<Tree> trees = (List<Tree>)o;
                debug("Number of selected items: " + trees.Count);
                // Make sure each DAL3 pointing at the destination folder.
                foreach (EEWizDAL dal in dals)
                {
                    dal.SetDestination(DestinationFolder);
                    dal.SetDateTime(selectionDateTime);
                    dal.SetXOwner("X-Owner: " + this.tBoxOwner.Text);
                    // The command-line flags become DAL options: -m sets markitems to false and -p
                    // sets processmarkitems to true.
                    if (Program.EmailFlagNoMark)
                    {
                        dal.SetOption("markitems", false);
                    }
                    if (Program.EmailFlagIgnore )
                    {
                        dal.SetOption("processmarkitems", true);
                    }
                    // While stop.lck exists in the destination folder, the worker waits before
                    // each folder. It polls every 5 seconds and shows the file's second line as
                    // the reason.
                    string EWZ2LockFile = System.IO.Path.Combine(DestinationFolder, "stop.lck");
                    try
                    {
                        
                        foreach (Tree t in trees)
                        {
                            // Trees are matched to DALs by reference, so a folder is saved only by
                            // the DAL that built it.
                            if (System.Object.ReferenceEquals(t.OwnerDAL, dal))
                            {
                                // Once a close is confirmed, each remaining DAL breaks at its
                                // first folder but is still uninitialised, and the run still ends
                                // on the finish page.
                                if (GotoEndProcessing) break;
                                debug("Folder: " + t.Name);

                                while (System.IO.File.Exists(EWZ2LockFile))
                                {
                                    try
                                    {
                                        StreamReader sr = System.IO.File.OpenText(EWZ2LockFile);
                                        string line = sr.ReadLine(); //OriginatedFrom
                                        string status = sr.ReadLine(); //Status
                                        sr.Close();
                                        sr.Dispose();
                                        this.Invoke(new UpdateProcessStopMessageDelegate(this.UpdateProcessStopMessage), status);
                                        System.Threading.Thread.Sleep(5000);
                                    }catch(IOException)
                                    {
                                        error("stoplck file error");
                                    }
                                }
                                        // Cleared before every folder, whether or not a wait
                                        // happened.
                                        this.Invoke(new UpdateProcessStopMessageDelegate(this.UpdateProcessStopMessage), "");


                                string folderData = null;
                                // With the folder structure option on, every item gets a header
                                // naming its folder. For PST sources the "(userguid)" text in
                                // ID_Path is first replaced, in the Tree itself, by the owner's
                                // hex GUID from tBoxOwner.Tag.
                                if (cBoxFolderStructure.Checked)
                                {
                                    if ( (dal is PSTDAL) && (t.ID_Path.Contains("(userguid)") ) )
                                    {

                                      t.ID_Path = t.ID_Path.Replace("(userguid)",(string)this.tBoxOwner.Tag);    
                                    }

                                    folderData = _FolderHeader1 + getFolderPathBase64Encoded(t.fullPath, t.ID_Path) + _FolderHeader2;
                                }


                                // Invoke blocks until the UI thread has reset the folder bar, so
                                // its Maximum is set before SaveEmails starts reporting items.
                                this.Invoke(new UpdateProcessStartFolderDelegate(UpdateProcessStartFolder), t);
                                
                                try
                                {
                                    // folderStatus is set anew (out) for every folder. The totals
                                    // are added only when SaveEmails returns, so a folder that
                                    // throws adds nothing to the counters.
                                    dal.SaveEmails(t.Tag, new EmailUpdateDelegate(UpdateProgressLabel), folderData, out folderStatus);
                                    this.status_counter.Failed += folderStatus.Failed;
                                    this.status_counter.Processed += folderStatus.Processed;
                                    this.status_counter.Skipped += folderStatus.Skipped;
                                    this.status_counter.Total += folderStatus.Total;
                                }catch(ThreadAbortException )
                                {
                                    // Aborts are rethrown at each level so they reach the outer
                                    // handler, which ends the thread without showing the finish
                                    // page.
                                    throw ;
                                }catch(Exception ex)
                                {
                                    // Any other failure skips only this folder; none of its counts
                                    // are added and the next folder starts.
                                    error(ex.Message);
                                }
                            }
                        }
                    }catch(ThreadAbortException )
                    {
                        throw;
                    }catch(Exception ex)
                    {
                        error(ex.Message);
                    }
                    // UnInit is outside the try, so an exception here leaves the DAL loop and goes
                    // to the outer catch, which still shows the finish page.
                    dal.UnInit();
                }

                // Cleared without the lock after a normal run, so the cleanup below finds it
                // empty.
                dals.Clear();
                this.Invoke(new UpdateProgressCompleteDelegate(UpdateProgressComplete));
            }catch(ThreadAbortException )
            {
                //Thread abort as orgainsed by  eEmailWizard.
            }
            catch (Exception ex)
            {
                // Any other failure still moves to the finish page, showing the totals added so
                // far.
                this.Invoke(new UpdateProgressCompleteDelegate(UpdateProgressComplete));
                error("Processing Failed " + ex.Message);
            }

            try
            {

                // After a failure, DALs left in the list are uninitialised here under the lock,
                // ignoring errors.
                lock (dals)
                {
                    foreach (EEWizDAL dal in dals)
                    {
                        try
                        {
                            dal.UnInit();
                        }
                        catch
                        { }
                    }
                    dals.Clear();
                }
            }
            catch (Exception ex)
            {
                debug("ClearDals: " + ex.Message);
            }
            
        }

        /// <summary>
        /// Trims '|', '\' and spaces from both ends of each path and joins the two with a tab, then
        /// Base64-encodes the UTF-8 bytes; e.g. "|Inbox|" and "\x\" give "Inbox" + tab + "x" before
        /// encoding.
        /// </summary>
        private static string getFolderPathBase64Encoded(string path1, string path2)
        {
            string Folder = path1.Trim(new char[] { '|', '\\', ' ' }) + '\t' + path2.Trim(new char[] { '|', '\\', ' ' });

            byte[] encFolder = Encoding.UTF8.GetBytes(Folder);
            string b64encFolder = Convert.ToBase64String(encFolder, 0, encFolder.Length);
            return b64encFolder;
        }

        // Call back functions from Processor Thread to GUI Thread
        private void UpdateProgressLabel(string subject)
        {            
            // Passed to SaveEmails as its per-item callback; it runs on the worker and hands the
            // subject to the UI thread with a blocking Invoke.
            this.Invoke(new UpdateProgressEmailDelegate(UpdateProgressEmail), subject);
        }

        private delegate void UpdateProgressCompleteDelegate();
        
        // End of Process Thread. Move to Finish screen showing processed/skipped items.
        private void UpdateProgressComplete()
        {
            // Writes the four totals to the finish labels, then turns Next on and calls Next()
            // itself, so the wizard reaches the finish page without a click.
            this.Cursor = Cursors.Default;
            lb_Finish_Fail.Text = Properties.Resources.LbFailed +": " + this.status_counter.Failed;
            lb_Finish_proc.Text = Properties.Resources.LbProcessed + ": " + this.status_counter.Processed;
            lb_Finish_skip.Text = Properties.Resources.LbSkipped + ": " + this.status_counter.Skipped;
            lb_Finish_tot.Text = Properties.Resources.LbTotal + ": " + this.status_counter.Total;
            
            wizard1.NextEnabled = true;
            wizard1.Next();
            debug("Processing Finished ");
        }

        private delegate void UpdateProgressEmailDelegate(string subject);
        
        // Updaye progress label for each item processed.
        private void UpdateProgressEmail(string subject)
        {
            lbProccEmail.Text = Properties.Resources.LbEmailSub  + ": " + subject;
            // One step per reported item, measured against the folder's Count that
            // UpdateProcessStartFolder set as Maximum.
            progressBarFolder.Value++;
        }

        private void UpdateProcessStartFolder(Tree folder)
        {
            lbProcFolder.Text = Properties.Resources.LbProccFolder + ": " + folder.Name;
            // Each folder restarts the folder bar from zero with its own Count as the range.
            progressBarFolder.Maximum = folder.Count;
            progressBarFolder.Minimum = 0;
            progressBarFolder.Value = 0;
            progressBarOverall.Value++;
        }

        private delegate void UpdateProcessStartFolderDelegate(Tree folder);

        // Recurse the folder tree to find which items have been checked.
        private void GetCheckedTreeNodes(TreeNode tn, ref List<Tree> tags)
        {
            // Collects the Tree of every checked node at or below tn whose Count is above zero;
            // checked nodes with a zero Count are left out. Children are tested here and again in
            // the recursive call, and the Contains check keeps each Tree only once.
            if (tn == null) return;
            
            if (tn.Checked)
            {
                Tree t = (Tree)tn.Tag;
                if (t.Count > 0)
                {
                    if (!tags.Contains(t))
                    {
                        tags.Add(t);
                    }
                }
            }
            if (tn.Nodes == null) return;
            if (tn.Nodes.Count == 0) return;

            foreach (TreeNode t in tn.Nodes)
            {
                if (t.Checked)
                {
                    Tree t1 = (Tree)t.Tag;
                    if (t1.Count > 0)
                    {
                        if (!tags.Contains(t1))
                        {
                            tags.Add(t1);
                        }
                    }
                }
                GetCheckedTreeNodes(t, ref tags);
            }
        }

#endregion
        /* 
         * 
         * Constructor & GUI Eventhandlers..
         * 
         * */
#region GUI2
        


        private void WPagePstExch_Show(object sender, EventArgs e)
        {
            // PST mode allows Next only when files are listed. In server mode ValidateExchangeForm
            // decides last, overriding the count check above it.
            if (rbProcessPST.Checked)
            {
                if (listViewPSTList.Items.Count <= 0)
                {
                    wizard1.NextEnabled = false;
                    return;
                }
                wizard1.NextEnabled = true;
                return;
            }

            if (listViewExchangeServers.Items.Count <= 0)
            {
                wizard1.NextEnabled = false;
            }
            else
            {
                wizard1.NextEnabled = true;
            }
            ValidateExchangeForm();


        }

        /// <summary>
        /// Both radio buttons share this handler, so a switch calls it once for each button, and
        /// both calls end in the same state.
        /// </summary>
        private void rbProcessX_CheckedChanged(object sender, EventArgs e)
        {
            if (rbProcessExch.Checked)
            {
                panelPST.Visible = false;
                panelExch.Visible = true;
                ValidateExchangeForm();
            }
            else if (rbProcessPST.Checked)
            {

                panelPST.Visible = true;
                panelExch.Visible = false;
                if (listViewPSTList.Items.Count > 0)
                {
                    wizard1.NextEnabled = true;
                }
                else
                {
                    wizard1.NextEnabled = false;
                }

            }
        }

        /// <summary>
        /// Each picked user is looked up in the directory and listed with nickname, display name,
        /// mail and server; the ExchangeData in Tag carries what the folder page needs to connect.
        /// </summary>
        private void btnAddMailbox_Click(object sender, EventArgs e)
        {
            try
            {
                debug("ShowObjectPicker");
                DsObjectPickerWrapper.ObjectPickerWrapper objectPickerWrapper = new DsObjectPickerWrapper.ObjectPickerWrapper();
                DsObjectPickerWrapper.ADObject[] adObjects = objectPickerWrapper.ShowObjectPicker(this.Handle);

                if (adObjects == null) return;
                debug("ShowObjectPicker...OK");
                for (int i = 0; i < (int)adObjects.Length; i++)
                {
                    string email = null, mailserver = null, mailnickanme = null, userGuid = null;
                    DirectoryEntry de;
                    GetUserProps(adObjects[i].UPN, out email, out mailserver, out mailnickanme, out userGuid, out de);

                    string[] items = { mailnickanme, adObjects[i].Name, email, mailserver };
                    ExchangeData exData = new ExchangeData(email, mailserver, adObjects[i].UPN);
                    exData.deObject = de;
                    exData.userDN = adObjects[i].Mail;
                    exData.mailNickname = mailnickanme;
                    exData.userGuid = userGuid;

                    // A user without a mail address stops the loop with a message. Users picked
                    // after it are not added, the ones before it stay listed, and the validation
                    // at the end is skipped.
                    if (string.IsNullOrEmpty(email))
                    {
                        MessageBox.Show(this, Properties.Resources.MsgBoxNoUserMailbox, Properties.Resources.Title, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                        return;
                    }

                    ListViewItem lvi = new ListViewItem(items);
                    lvi.Tag = exData;

                    listViewExchangeServers.Items.Add(lvi);
                    btnRemoveMailbox.Enabled = true;
                }
                
            }
            catch (Exception ex)
            {
                error(ex.Message);
                MessageBox.Show(this, ex.Message);
            }
            // Run again after the picker so Next matches the new list.
            ValidateExchangeForm();
        }

        private void btnRemoveMailbox_Click(object sender, EventArgs e)
        {
            // Only the first selected mailbox is removed; an empty list turns off both Next and
            // the remove button.
            if (listViewExchangeServers.SelectedItems == null) return;
            if (listViewExchangeServers.SelectedItems.Count == 0) return;
            ListViewItem lvi = listViewExchangeServers.SelectedItems[0];
            if (lvi != null)
            {
                lvi.Remove();
            }
            if (listViewExchangeServers.Items.Count <= 0)
            {
                wizard1.NextEnabled = false;
                btnRemoveMailbox.Enabled = false;
            }
            ValidateExchangeForm();
        }

        /// <summary>
        /// Reads mail, mailnickname and msExchHomeServerName from the entry at ADPath, plus its
        /// objectGUID as lowercase hex. It returns true every time, and any failure comes out as an
        /// exception.
        /// </summary>
        private static bool GetUserProps(string ADPath, out string email, out string mailserver, out string mailnickname, out string userGuid, out DirectoryEntry deObject)
        {
            email = null;
            mailserver = null;
            mailnickname = null;
            deObject = null;
            DirectoryEntry deUser = new DirectoryEntry(ADPath);
            email = (string)deUser.Properties["mail"].Value;
            mailnickname = (string)deUser.Properties["mailnickname"].Value;
            mailserver = (string)deUser.Properties["msExchHomeServerName"].Value;
            if (mailserver != null)
            {
                mailserver = mailserver.ToLowerInvariant();
                // Keeps the text after the last "/cn=", e.g. ".../cn=servers/cn=mx01" gives
                // "mx01". Without "/cn=" the index is -1, so the first three characters are
                // dropped.
                mailserver = mailserver.Substring(mailserver.LastIndexOf("/cn=") + 4);
            }
            else
            {
                mailserver = "";
            } 
            
            byte[] sid = ObjectGuid(deUser);            
            userGuid = ConvertHexToString(sid) ;
            userGuid = userGuid.ToLowerInvariant();          
            
            deObject = deUser;
            debug("GetUserProps... " + email + " " + mailserver);
            return true;
        }
        /// <summary>
        /// The entry's objectGuid bytes. Mono's DirectoryEntry hands every attribute back as UTF-8
        /// text, so they are read through the LDAP library it runs on.
        /// </summary>
        private static byte[] ObjectGuid(DirectoryEntry entry)
        {
            // The entry's path is parsed as an LDAP URL to get host, port and DN; no bind is made
            // before the read.
            Novell.Directory.Ldap.LdapUrl url = new Novell.Directory.Ldap.LdapUrl(entry.Path);
            Novell.Directory.Ldap.LdapConnection conn = new Novell.Directory.Ldap.LdapConnection();
            try
            {
                conn.Connect(url.Host, url.Port);
                return SupportClass.ToByteArray(conn.Read(url.getDN(), new string[] { "objectGUID" }).getAttribute("objectGUID").ByteValue);
            }
            finally
            {
                // The connection is closed in finally, even if the read or the attribute lookup
                // throws.
                conn.Disconnect();
            }
        }
        /// <summary>
        /// Writes each byte as two lowercase hex digits in array order, e.g. bytes 0x0A and 0xFF
        /// give "0aff", so a 16-byte GUID gives 32 characters with no dashes or byte reordering.
        /// </summary>
        internal static string ConvertHexToString(Array hexArray)
        {
            System.Text.StringBuilder sbConvert = new StringBuilder(hexArray.Length);

            foreach (byte hexChar in hexArray)
            {
                sbConvert.AppendFormat("{0:x2}", hexChar);
            }
            return sbConvert.ToString();
        }

        /// <summary>
        /// Escapes backslash, asterisk, parentheses and NUL as a backslash plus two hex digits, so
        /// a typed address can't change the structure of an LDAP filter; e.g. "a*b" becomes
        /// "a\2ab".
        /// </summary>
        private static string EscapeLdapValue(string value)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in value)
            {
                switch (c)
                {
                    case '\\': sb.Append("\\5c"); break;
                    case '*': sb.Append("\\2a"); break;
                    case '(': sb.Append("\\28"); break;
                    case ')': sb.Append("\\29"); break;
                    case '\0': sb.Append("\\00"); break;
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Swaps "exchange" and "public" in the URL's path only. Without the current-user box,
        /// public mode clears and disables the mailbox list and leaving it enables the list again;
        /// the Next values set here are then overridden by ValidateExchangeForm.
        /// </summary>
        private void cBoxPublicFolder_CheckedChanged(object sender, EventArgs e)
        {
            if (cBoxPublicFolder.Checked )
            {
                tBoxURL.Text = ReplaceInUrlPath(tBoxURL.Text, "exchange", "public");
            }else
            {
                tBoxURL.Text = ReplaceInUrlPath(tBoxURL.Text, "public", "exchange");  
            }

            if (!cBoxCurrUser.Checked)
            {
                listViewExchangeServers.Items.Clear();
                listViewExchangeServers.Enabled = false;
                wizard1.NextEnabled = true;
            }
            
            if (!cBoxPublicFolder.Checked)
            {
                listViewExchangeServers.Enabled = true;
                wizard1.NextEnabled = false;
                                
            }
            ValidateExchangeForm();
        }

        private static string ReplaceInUrlPath(string url, string oldValue, string newValue)
        {
            int start = url.IndexOf("://");
            start = start < 0 ? 0 : start + 3;
            int pathStart = url.IndexOf('/', start);
            if (pathStart < 0) return url;
            return url.Substring(0, pathStart) + url.Substring(pathStart).Replace(oldValue, newValue);
        }

        private void wPageOwner_Show(object sender, EventArgs e)
        {
            // Tag is cleared on each visit, so leaving the page resolves the address again unless
            // the picker is used during this visit.
            tBoxOwner.Tag = null;
            tBoxOwner_TextChanged(sender, e);
        }

        private void tBoxOwner_TextChanged(object sender, EventArgs e)
        {
            if (tBoxOwner.Text.Trim() == "")
            {
                wizard1.NextEnabled = false;
            }else
            {
                wizard1.NextEnabled = true;
            }

        }

        private void wizardPgFolders_CloseFromNext(object sender, PageEventArgs e)
        {
            List<Tree> trees = new List<Tree>();

            foreach (TreeNode tn in this.treeView1.Nodes)
            {
                GetCheckedTreeNodes(tn, ref trees);
            }
            // Setting e.Page to this page keeps the wizard here while no checked folder has a
            // positive Count.
            if (trees.Count <= 0)
            {
                MessageBox.Show(this, Properties.Resources.MsgBoxCheckFolder, Properties.Resources.Title, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                e.Page = wizardPgFolders;
                return;
            }
        }

        private void WPagePstExch_CloseFromNext(object sender, PageEventArgs e)
        {
            // Server mode needs a non-blank username and password to leave the page; current-user
            // mode fills in both in cBoxCurrUser_CheckedChanged.
            if (rbProcessExch.Checked)
            {
                bool error = false;
                if (tBoxUsername.Text.Trim() == "")
                {
                    error = true;
                }
                if (tBoxPassword.Text.Trim() == "")
                {
                    error = true;
                }
                if (error)
                {
                    e.Page = WPagePstExch;
                }
            }

        }
        private void tBoxUsernamePassword_TextChanged(object sender, EventArgs e)
        {
            ValidateExchangeForm();
        }

        /// <summary>
        /// Initialises the data layers once the form is visible. A false result from the PST
        /// initialiser turns off PST mode, a false result from the server initialiser turns off
        /// current-user mode, and either one triggers the message below.
        /// </summary>
        private void EEWiz_Shown(object sender, EventArgs e)
        {
            string errorDesc = "";
            debug("EEWiz2 Initialise");
            bool errorOccured = false;
            bool errorOccuredMandantory = false;
            this.Cursor = Cursors.WaitCursor;
            try
            {
                // The WebDAV result is not checked. An exception from any initialiser is logged
                // into errorDesc and skips the rest, but on its own it doesn't show the message
                // box.
                WebDAVDAL.Initialise();
                System.Windows.Forms.Application.DoEvents();
                errorOccured = PSTDAL.Inititialise();
                if (!errorOccured)
                {
                    rbProcessPST.Enabled = false;
                    rbProcessExch.Checked = true;
                    errorOccuredMandantory = true;
                }
                errorOccured = ExchDAL.Inititialise();
                if (!errorOccured)
                {
                    cBoxCurrUser.Enabled = false;
                    errorOccuredMandantory = true;
                }
            }
            catch (Exception ex)
            {
                error("EEWiz2 Initialise " + ex.Message);
                errorOccured = true;
                errorDesc = ex.Message;
            }
            finally
            {
                this.Cursor = Cursors.Default;
                System.Windows.Forms.Application.DoEvents();
            }
            if (errorOccuredMandantory)
            {

                error("Failed to Initialise");
                MessageBox.Show(this, Properties.Resources.MsgBoxInitError + "\n" + errorDesc, Properties.Resources.Title, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                // Running the radio handler again brings the panels and Next in line with whatever
                // mode is still available.
                rbProcessX_CheckedChanged(sender, e);

            }
            // When IsOutlookInstalled finds no registry key, PST mode is turned off and server
            // mode is selected, whatever the initialisers reported.
            if (!IsOutlookInstalled())
            {
                debug("Outlook Not Found - PST Export UnAvailable");
                rbProcessPST.Enabled = false;
                rbProcessExch.Checked = true;
                rbProcessX_CheckedChanged(sender, e);
                wizard1.NextEnabled = true;
            }
        }

        /// <summary>
        /// Sets check on tn and every node below it. Each assignment raises AfterCheck again, but
        /// as a non-mouse action, so the handler does not cascade a second time.
        /// </summary>
        private void CheckNodes(TreeNode tn, bool check)
        {
            tn.Checked = check;
            if (tn.Nodes == null) return;
            for (int i = 0; i < tn.Nodes.Count; i++)
            {
                CheckNodes(tn.Nodes[i], check);
            }
        }
        private void treeView1_AfterCheck(object sender, TreeViewEventArgs e)
        {
            // Ctrl+click carries the node's new state down its whole subtree; Control has to be
            // the only modifier key held.
            if (e.Action == TreeViewAction.ByMouse)
            {
                Keys ctrlKeyPressed = ModifierKeys;
                if (ctrlKeyPressed == Keys.Control)
                {
                    TreeNode node = e.Node;
                    bool check = node.Checked;

                    CheckNodes(node, check);
                }
            }

            // Next is on whenever at least one checked node has a positive Count.
            List<Tree> trees = new List<Tree>();

            foreach (TreeNode tn in this.treeView1.Nodes)
            {
                GetCheckedTreeNodes(tn, ref trees);
            }
            if (trees.Count > 0)
            {
                wizard1.NextEnabled = true;
            }
            else
            {
                wizard1.NextEnabled = false;
            }
     
        }

        private void wPageDestinationFolder_CloseFromNext(object sender, PageEventArgs e)
        {
            // Tests that the folder is writable by creating a new uniquely named temp file,
            // writing 1 KB and deleting it. IO, permission and security errors keep the wizard on
            // this page; other exception types are not caught here.
            bool hasError = false;
            try
            {
                string testFilename = Path.Combine(tBoxDestinationFolder.Text, Guid.NewGuid().ToString() + ".tmp");

                FileStream fs = new FileStream(testFilename, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.None);
                byte[] b = new byte[1024];
                fs.Write(b, 0, b.Length);
                fs.Close();
                fs.Dispose();
                File.Delete(testFilename);
            }
            catch (IOException ex)
            {
                error("IOE Exception: " + ex.Message);
                MessageBox.Show(this, Properties.Resources.MsgBoxWriteDest1, Properties.Resources.Title, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                hasError = true;
            }
            catch (UnauthorizedAccessException ex)
            {
                error("UAE Exception: " + ex.Message);
                MessageBox.Show(this, Properties.Resources.MsgBoxWriteDest1, Properties.Resources.Title, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                hasError = true;
            }
            catch (System.Security.SecurityException ex)
            {
                error("SE Exception: " + ex.Message);
                MessageBox.Show(this, Properties.Resources.MsgBoxWriteDest1, Properties.Resources.Title, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                hasError = true;
            }

            if (hasError)
            {
                e.Page = wPageDestinationFolder;
            }
        }

        private void cBoxCurrUser_CheckedChanged(object sender, EventArgs e)
        {
            if (cBoxCurrUser.Checked)
            {
                tBoxUsername.Text = Environment.UserDomainName + "\\" + Environment.UserName;
                tBoxPassword.Text = _fixedPass;
                tBoxPassword.Enabled = false;
                tBoxUsername.Enabled = false;
                tBoxExch.Enabled = false;
                tBoxURL.Enabled = false;
                cBoxSSL.Enabled = false;
                cBoxSSL.Checked = false;
                tBoxExch.Text = "";
                tBoxURL.Text = "";
                listViewExchangeServers.Enabled = true;

            }else
            {
                tBoxPassword.Enabled = true;
                tBoxUsername.Enabled = true;
                tBoxExch.Enabled = true;
                tBoxURL.Enabled = true;
                tBoxPassword.Text = "";
                cBoxSSL.Enabled = true;

            }
            ValidateExchangeForm();
        }

        private void wizardPage5_ShowFromNext(object sender, EventArgs e)
        {
            // The finish page has no way back.
            wizard1.BackEnabled = false;
        }

        private void wPageOwner_CloseFromNext(object sender, PageEventArgs e)
        {
            string owner = tBoxOwner.Text;

            // The address must have exactly one '@', and it can't be first or last: "a@b" passes,
            // while "@b", "a@" and "a@b@c" fail. errorFlag stays true only for a valid address.
            int i1 = owner.IndexOf('@');
            int i2 = owner.LastIndexOf('@');

            bool errorFlag = true;
            if (i1 <= 0)
            {
                errorFlag = false;
            }
            else if (i1 != i2)
            {
                errorFlag = false;
            }
            else if (owner.EndsWith("@"))
            {
                errorFlag = false;
            }
            else if (owner.StartsWith("@"))
            {
                errorFlag = false;
            }

            if (!errorFlag)
            {
                debug("Invalid email " + owner);
                MessageBox.Show(this, Properties.Resources.MsgBoxValidEmail , Properties.Resources.Title, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                e.Page = wPageOwner;
                return;
            }

            // Without a GUID from the picker, the default directory is searched by mail attribute
            // with an escaped value, and the objectGUID of the first hit becomes the hex Tag.
            if (tBoxOwner.Tag == null)
            {
                // resolve the email...
                try
                {
                    debug("Resolving EmailAddress: "+ tBoxOwner.Text);
                    // resolve the email address;
                    System.DirectoryServices.DirectorySearcher ds = new System.DirectoryServices.DirectorySearcher(new System.DirectoryServices.DirectoryEntry(), "(mail=" + EscapeLdapValue(tBoxOwner.Text) + ")");
                    System.DirectoryServices.SearchResult sr = ds.FindOne();

                    System.DirectoryServices.DirectoryEntry dsE = sr.GetDirectoryEntry();
                    byte[] sid = ObjectGuid(dsE);
                    string userGuid = ConvertHexToString(sid);
                    userGuid = userGuid.ToLowerInvariant();     
                    debug("Resolving EmailAddress: " + userGuid);
                    tBoxOwner.Tag = userGuid;

                }catch(Exception ex)
                {
                    // Any failure, including no match (FindOne then returns null), clears the box
                    // and keeps the wizard on this page without a message.
                    error("Failed to Resolve Address : "+ex.Message);
                    e.Page = wPageOwner;
                    tBoxOwner.Tag = null;
                    tBoxOwner.Text = "";
                    
                }
            }
        }
#endregion

        private void EEWiz_FormClosing(object sender, FormClosingEventArgs e)
        {
            // While the worker runs, it is suspended during the question. No resumes it and
            // cancels the close. Yes also cancels the close, but sets GotoEndProcessing so the
            // worker winds down and reaches the finish page.
            if (processThread != null)
            {
                if (processThread.IsAlive)
                {
                    debug("Cancel Pressed");
                    processThread.Suspend();
                    DialogResult res = MessageBox.Show(this, Properties.Resources.MsgBoxClose, Properties.Resources.Title, MessageBoxButtons.YesNo ,  MessageBoxIcon.Question);
                    if (res == DialogResult.No)
                    {
                        debug("Cancelling but No");
                        processThread.Resume();
                        e.Cancel = true;
                        return;
                    }
                    else
                    {
                        e.Cancel = true;
                        this.GotoEndProcessing = true;
                        processThread.Resume();                        
                        debug("Force Proccessing Stopping");
                    }
                }
            }
            // Stop current operation...
            lock (dals)
            {
                // Reached after Yes or when no worker is running; No returns before this.
                foreach (EEWizDAL dal in dals)
                {
                    dal.StopProcessing();
                }
            }
        }
        /// <summary>
        /// Written by the UI thread and read by the worker between folders; volatile makes each
        /// read see the latest write.
        /// </summary>
        private volatile bool GotoEndProcessing;

        private void EEWiz_FormClosed(object sender, FormClosedEventArgs e)
        {
            try
            {
                // A worker still alive at this point is aborted, and any error doing so is
                // ignored.
                if (processThread != null)
                {
                    if (processThread.IsAlive)
                    {
                        debug("Stopping Processing Thread");
                        processThread.Abort();
                    }
                }
            }
            catch
            {
            }
            debug("EEWiz2 Closed");
            // DALs still listed are uninitialised under the lock, ignoring errors.
            lock (dals)
            {
                foreach (EEWizDAL dal in dals)
                {
                    try
                    {
                        dal.UnInit();
                    }
                    catch
                    { }
                }
                dals.Clear();
            }
            // Save the destination path....
            {
                try
                {
                    if (File.Exists(_savePath))
                    {
                        File.Delete(_savePath);
                    }
                    // The destination text is saved with a trailing newline, which the constructor
                    // trims when it reads the file back.
                    StreamWriter sw = new StreamWriter(_savePath, false);
                    sw.WriteLine(tBoxDestinationFolder.Text);
                    sw.Close();
                }
                catch
                {
                }
                GC.Collect();
            }
        }



  


        private void wizardPgDateTime_CloseFromNext(object sender, PageEventArgs e)
        {
            // Unless -owner was given, a mailbox-server source that isn't using public folders
            // goes past the owner page straight to the destination page; PST and public-folder
            // runs show the owner page.
            if (Program.ShowOwnerPanel )
            {
                return;
            }

            if (rbProcessExch.Checked)
            {
                if (!cBoxPublicFolder.Checked)
                {
                    e.Page = wPageDestinationFolder;
                }
            }
        }

        private void wPageDestinationFolder_CloseFromBack(object sender, PageEventArgs e)
        {
            // Matches the forward jump in wizardPgDateTime_CloseFromNext, so Back goes to the date
            // page under the same conditions.
            if (Program.ShowOwnerPanel)
            {
                return;
            }
            if (rbProcessExch.Checked)
            {
                if (!cBoxPublicFolder.Checked)
                {
                    e.Page = wizardPgDateTime;
                }
            }
        }

        private void tBoxExch_TextChanged(object sender, EventArgs e)
        {
            string exch_prefix = cBoxSSL.Checked ? "https://" : "http://";
            string exch_append = cBoxPublicFolder.Checked ? "/public" : "/exchange";
            tBoxURL.Text = exch_prefix + tBoxExch.Text + exch_append;
            

        }

        private void cBoxSSL_CheckedChanged(object sender, EventArgs e)
        {

            if (!cBoxCurrUser.Checked)
            {
                if (tBoxURL.Text == "")
                {
                    tBoxURL.Text = cBoxCurrUser.Checked ? "https" : "http";
                }
                if (cBoxSSL.Checked == true)
                {
                    tBoxURL.Text = tBoxURL.Text.Replace("http", "https");
                }
                else
                {
                    tBoxURL.Text = tBoxURL.Text.Replace("https", "http");
                }
            }
        }

#region Utilities
        /// <summary>
        /// Both helpers write to the trace listeners under the eewiz category; error adds an
        /// "error:" prefix.
        /// </summary>
        private static void error(string s)
        {
            Trace.WriteLine("error:" + s, _cat);
        }

        private static void debug(string s)
        {
            Trace.WriteLine(s, _cat);
        }

#endregion

        private void infoContainerWelcome_Load(object sender, EventArgs e)
        {

        }
        public static bool IsOutlookInstalled()
        {
            try
            {
                // Only tests whether the key exists under LocalMachine; any exception, such as
                // denied read access, counts as not installed.
                Microsoft.Win32.RegistryKey rkCurrentUser = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Office\Outlook");
                if (rkCurrentUser == null)
                    return false;
                rkCurrentUser.Close();
                return true;
            }
            catch
            {
                return false;
            }
        }

        private void wizard1_Load(object sender, EventArgs e)
        {
            // Tells the user which command-line flags are active when the wizard control loads;
            // these message boxes have no owner window.
            if (Program.EmailFlagIgnore)
            {
                MessageBox.Show(null, Properties.Resources.MsgBoxIEPF, Properties.Resources.Title, System.Windows.Forms.MessageBoxButtons.OK , MessageBoxIcon.Asterisk);
            }
            if (Program.EmailFlagNoMark)
            {
                MessageBox.Show(null, Properties.Resources.MsgBoxDNMPE, Properties.Resources.Title , System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }
    }
}
