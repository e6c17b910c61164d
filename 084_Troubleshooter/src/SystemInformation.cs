/*
 * Collects diagnostic data into a report file as one page of a wizard. When the page is shown, it
 * lists the classes from troublecfg.xml in a checklist, sizes the progress bar to their item count
 * and rewrites troubleshooter.txt in the support folder with a header and the earlier pages'
 * output. The first Next starts a background thread that reads the same XML, runs one collector
 * per class chosen by its Heading text, and appends each section, reporting progress through
 * Invoke. When the thread finishes, the page re-enables the buttons and clicks Next itself; that
 * second Next appends the user's free text.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.DirectoryServices;
using System.Drawing;
using System.IO;
using System.Management;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using Wizard.Controls;
using Wizard.UI;
using LANDETRO.Common.Win.Localization;

namespace Troubleshooter
{
	/// <summary>
	/// Each Collect method owns one of the string fields below. It resets that field, fills it
	/// while walking its Class node's item children, then writes it to the report stream it is
	/// given. The UI is only touched from the worker through Control.Invoke.
	/// </summary>
	public class SystemInformation : Wizard.UI.InternalWizardPage
	{

		/// <summary>
		/// Section text for the collector whose name ends in the same letters, for example EI for
		/// CollectEI. Each field is reset at the start of that collector, so it holds only the
		/// latest run's text.
		/// </summary>
		private string EI;
		private string OSI;
		private string RPI;
		private string SI;
		private string NI;
		private string CF;
		private string CRS;
		private string CEL;
		private string COI;
		private string PLI;
		private string IIS;
		private string DNFI;
		private string FLRLA;
		private string PSI;


		/// <summary>
		/// These delegate types exist so the worker thread can pass UI work to Control.Invoke.
		/// Invoke blocks until the UI thread has run the call.
		/// </summary>
		private delegate void CheckStateChangeDelegate(int Count);
		private delegate void ScrollListboxDelegate(int count);
		private delegate void SetWizardButtonsDelegate();
		private delegate void myperformstepdelegate();

		/// <summary>
		/// Values returned by WhatOS. CollectSI compares an item's platform text with a member's
		/// ToString() name, so renaming a member changes which msinfo32 items run.
		/// </summary>
		private enum WinOSES
		{
			Win31 = 0,
			Win95 = 1,
			Win98 = 2,
			WinME = 3,
			WinNT351 = 4,
			WinNT40 = 5,
			Win2K = 6,
			WinXP = 7,
			Win2K3 = 8,
			WinCE = 9,
			Unknown = 10
		}

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

        private System.Windows.Forms.CheckedListBox DataCollectionList;
        private System.Windows.Forms.Label lblInformationToCollect;
        private System.Windows.Forms.Label lblMoreInformation;
        private System.Windows.Forms.TextBox txtMoreInformation;
        private System.Windows.Forms.ProgressBar progressBar1;
        /// <summary>
        /// Shared wizard state passed in by ref. It supplies the resource manager for localized
        /// text, the support folder that receives all output, and the product and suite paths used
        /// for placeholder replacement.
        /// </summary>
        private GlobalData LocalWizardGlobalData;
        /// <summary>
        /// Set true by SetButtons once the worker is done. WizardNext reads it to choose between
        /// starting a collection and finishing the page, and QueryCancel reads it to decide whether
        /// the worker must be told to stop.
        /// </summary>
        private bool WorkerThreadFinished;
        /// <summary>
        /// Set by QueryCancel when the user confirms quitting during a collection. Only CollectSI
        /// reads it, to kill msinfo32 and skip its remaining items.
        /// </summary>
        private bool TroubleShooterQuiting;
        /// <summary>
        /// True for the whole time CollectSI runs. QueryCancel blocks the UI thread until it drops
        /// back to false.
        /// </summary>
        private bool CollectingMSInfo;

		/// <summary>
		/// The banner and label texts are looked up by resource key in the shared resource manager.
		/// The flags start cleared, and SetActive clears them again each time the page is shown.
		/// </summary>
		public SystemInformation(ref GlobalData WizardGlobalData)
		{
			InitializeComponent();

            this.LocalWizardGlobalData = WizardGlobalData;

            // GetObject returns an object, so the cast to Image throws if the resource under this
            // key is not an image.
            this.wizardBanner1.LogoGraphic = (Image) LocalWizardGlobalData.MyManager.GetObject("Logo Graphic");
            this.wizardBanner1.Title = LocalWizardGlobalData.MyManager.GetString("System Information Title");
            this.wizardBanner1.Subtitle = LocalWizardGlobalData.MyManager.GetString("System Information Subtitle");

            lblInformationToCollect.Text = LocalWizardGlobalData.MyManager.GetString("Information To Collect Note");
            lblMoreInformation.Text = LocalWizardGlobalData.MyManager.GetString("More Information");

            WorkerThreadFinished = false;
            TroubleShooterQuiting = false;
            CollectingMSInfo = false;
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.DataCollectionList = new System.Windows.Forms.CheckedListBox();
            this.lblInformationToCollect = new System.Windows.Forms.Label();
            this.lblMoreInformation = new System.Windows.Forms.Label();
            this.txtMoreInformation = new System.Windows.Forms.TextBox();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // wizardBanner1
            // 
            this.wizardBanner1.Name = "wizardBanner1";
            // 
            // DataCollectionList
            // 
            this.DataCollectionList.Location = new System.Drawing.Point(24, 88);
            this.DataCollectionList.Name = "DataCollectionList";
            this.DataCollectionList.SelectionMode = System.Windows.Forms.SelectionMode.None;
            this.DataCollectionList.Size = new System.Drawing.Size(448, 79);
            this.DataCollectionList.TabIndex = 2;
            this.DataCollectionList.TabStop = false;
            // 
            // lblInformationToCollect
            // 
            this.lblInformationToCollect.BackColor = System.Drawing.SystemColors.Control;
            this.lblInformationToCollect.Location = new System.Drawing.Point(24, 72);
            this.lblInformationToCollect.Name = "lblInformationToCollect";
            this.lblInformationToCollect.Size = new System.Drawing.Size(448, 16);
            this.lblInformationToCollect.TabIndex = 3;
            this.lblInformationToCollect.Text = "information collected";
            // 
            // lblMoreInformation
            // 
            this.lblMoreInformation.BackColor = System.Drawing.SystemColors.Control;
            this.lblMoreInformation.Location = new System.Drawing.Point(24, 200);
            this.lblMoreInformation.Name = "lblMoreInformation";
            this.lblMoreInformation.Size = new System.Drawing.Size(448, 32);
            this.lblMoreInformation.TabIndex = 4;
            this.lblMoreInformation.Text = "more configuration information";
            // 
            // txtMoreInformation
            // 
            this.txtMoreInformation.AcceptsReturn = true;
            this.txtMoreInformation.Location = new System.Drawing.Point(24, 232);
            this.txtMoreInformation.Multiline = true;
            this.txtMoreInformation.Name = "txtMoreInformation";
            this.txtMoreInformation.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtMoreInformation.Size = new System.Drawing.Size(448, 72);
            this.txtMoreInformation.TabIndex = 5;
            this.txtMoreInformation.Text = "";
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(24, 176);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(448, 12);
            this.progressBar1.TabIndex = 6;
            this.progressBar1.Value = 50;
            // 
            // SystemInformation
            // 
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.txtMoreInformation);
            this.Controls.Add(this.lblInformationToCollect);
            this.Controls.Add(this.DataCollectionList);
            this.Controls.Add(this.lblMoreInformation);
            this.Name = "SystemInformation";
            this.WizardNext += new Wizard.UI.WizardPageEventHandler(this.SystemInformation_WizardNext);
            this.SetActive += new System.ComponentModel.CancelEventHandler(this.SystemInformation_SetActive);
            this.QueryCancel += new System.ComponentModel.CancelEventHandler(this.SystemInformation_QueryCancel);
            this.Controls.SetChildIndex(this.wizardBanner1, 0);
            this.Controls.SetChildIndex(this.lblMoreInformation, 0);
            this.Controls.SetChildIndex(this.DataCollectionList, 0);
            this.Controls.SetChildIndex(this.lblInformationToCollect, 0);
            this.Controls.SetChildIndex(this.txtMoreInformation, 0);
            this.Controls.SetChildIndex(this.progressBar1, 0);
            this.ResumeLayout(false);

        }
		#endregion

        #region Delegate functions

		/// <summary>
		/// Runs on the UI thread through Invoke. It advances the bar by Step, which SetActive sets
		/// to 1, so every call counts one configured item.
		/// </summary>
		private void progressbar1_performstep()
        {
            progressBar1.PerformStep();
        }

        /// <summary>
        /// Count is the zero-based index of the class just collected. It equals the list index
        /// because SetActive added the items in the same XPath order from the same file.
        /// </summary>
        private void CheckStateChange(int Count)
        {
            DataCollectionList.SetItemCheckState(Count, CheckState.Checked);
        }

        /// <summary>
        /// Keeps the item being checked near the bottom of the four-row view. The worker calls this
        /// only when Count is above 3; for example, Count 5 gives TopIndex 2, showing items 2 to 5.
        /// </summary>
        private void ScrollListBox(int Count)
        {
            DataCollectionList.TopIndex = Count - 3;
        }

        /// <summary>
        /// Invoked by the worker as its last step, so it runs on the UI thread. It restores the
        /// buttons and cursor, then drives the wizard forward without the user pressing Next.
        /// </summary>
        private void SetButtons()
        {
            SetWizardButtons(WizardButtons.Back | WizardButtons.Next | WizardButtons.Cancel);

            ParentForm.Cursor = Cursors.Arrow;
            
            // This must be set before the click below. Otherwise WizardNext would see an
            // unfinished run and start a second worker thread.
            WorkerThreadFinished = true;

            WizardSheet ws = (WizardSheet)(ParentForm);
            // SetButtons already runs on the UI thread, so this Invoke executes ClickTheNextButton
            // at once, before SetButtons returns.
            ws.NextButton.Invoke(new MethodInvoker(ClickTheNextButton));
        }

        #endregion

        #region Wizard events

        /// <summary>
        /// Asks the user to confirm quitting. On Yes during a collection, it raises
        /// TroubleShooterQuiting. If the msinfo32 stage is active, it also holds the UI thread
        /// until CollectSI has killed the process. Other collectors are not stopped; the worker is
        /// a background thread, so it does not keep the process alive once the wizard closes.
        /// </summary>
        private void SystemInformation_QueryCancel(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (System.Windows.Forms.DialogResult.Yes == LANDETRO.Common.Win.Localization.MessageBox.Show(null,LocalWizardGlobalData.MyManager.GetString("Want To Quit"),
                LocalWizardGlobalData.MyManager.GetString("Wizard Heading"), MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk))
            {
                if (!WorkerThreadFinished)
                {
                    TroubleShooterQuiting = true;

                    if (CollectingMSInfo)
                    {
                        do
                        {
                            // CollectSI polls the quit flag only every 5 seconds, so this loop can
                            // wait that long before CollectingMSInfo clears.
                            Thread.Sleep(1000);
                        }
                        while(CollectingMSInfo);
                    }
                }

                // Leaving Cancel false lets the wizard close.
                e.Cancel = false;
            }
            else
            {
                // A No answer keeps the wizard open and lets the worker, if any, carry on.
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Runs each time the page becomes active, including after Back, so everything is rebuilt
        /// from scratch. It fills the checklist with one entry per Class and counts every item node
        /// into Maximum. It then recreates the report file, discarding any earlier run, and writes
        /// the header and the earlier pages' text.
        /// </summary>
        private void SystemInformation_SetActive(object sender, System.ComponentModel.CancelEventArgs e)
        {
            SetWizardButtons(WizardButtons.Back | WizardButtons.Next | WizardButtons.Cancel);

            // The bar stays hidden until WizardNext starts the worker.
            progressBar1.Visible = false;
            progressBar1.Value = 0;
            progressBar1.Step = 1;
            progressBar1.Minimum = 0;
            // Maximum starts at 0 and is raised once per item below. For example, three classes
            // with 2, 4 and 1 items give 7 steps.
            progressBar1.Maximum = 0;

            WorkerThreadFinished = false;
            TroubleShooterQuiting = false;
            CollectingMSInfo = false;

            // Cleared so that coming back to the page does not append a second set of entries.
            DataCollectionList.Items.Clear();

            // The file name is relative, so it is resolved against the current working directory.
            XmlDocument xmlDoc = ReadXmlFile("troublecfg.xml");

            foreach (XmlNode MyNode in xmlDoc.SelectNodes("//Classes//Class"))
            {
                // The Heading text is used as a resource key for the display string. The same raw
                // text later selects the collector in GatherSystemInformation.
                DataCollectionList.Items.Add(LocalWizardGlobalData.MyManager.GetString(MyNode.SelectSingleNode("Heading").InnerText), CheckState.Unchecked);

                foreach (XmlNode SubNode in MyNode.SelectNodes("item"))
                {
                    progressBar1.Maximum += 1;
                }
            }

            // Emptied before the report is rebuilt, so this page contributes no text of its own to
            // the header part.
            OutputInformation = "";

            // File.CreateText overwrites any existing report. The support folder must already
            // exist, or this throws inside the event handler.
            using (StreamWriter sw = File.CreateText(LocalWizardGlobalData.SupportFolderPath + "\\troubleshooter.txt"))
            {
                string s = string.Format("{0} - {1} {2}\r\n\r\n", LocalWizardGlobalData.MyManager.GetString("Wizard Heading"), DateTime.Now.ToLongDateString(), DateTime.Now.ToShortTimeString());
                
                sw.Write(s);

                // Page 0 and the last page are skipped. For example, with 6 pages this writes the
                // OutputInformation of pages 1 to 4, in wizard order.
                for (int Count = 1; Count < ((WizardSheet)(ParentForm)).Pages.Count - 1; Count++)
                {
                    // Every page in that range must derive from InternalWizardPage, or this cast
                    // throws InvalidCastException.
                    sw.Write(((InternalWizardPage)((WizardSheet)(ParentForm)).Pages[Count]).OutputInformation);
                }

                sw.Flush();
                sw.Close();
            }
        }

        /// <summary>
        /// The first press starts the worker and cancels the navigation, so the page stays on
        /// screen. The press that arrives with WorkerThreadFinished true, normally the programmatic
        /// one from SetButtons, appends the user's text and lets the wizard move on.
        /// </summary>
        private void SystemInformation_WizardNext(object sender, Wizard.UI.WizardPageEventArgs e)
        {			
            if (!WorkerThreadFinished)
            {
                ParentForm.Cursor = Cursors.WaitCursor;

                // Only Cancel stays enabled, so Back or Next cannot start a second run while the
                // worker is busy.
                SetWizardButtons(WizardButtons.Cancel);
                progressBar1.Visible = true;

                System.Threading.Thread trd = new System.Threading.Thread(new System.Threading.ThreadStart(GatherSystemInformation));
                // A background thread does not keep the process alive, so closing the wizard
                // mid-collection ends it.
                trd.IsBackground = true;
                trd.Start();

                // Cancelling the event keeps the wizard on this page until the worker finishes.
                e.Cancel = true;
            }
            else
            {
                // The text box is read only here, so anything typed while the collection ran is
                // included.
                FillTheOutputString();
            }
        }

        #endregion

        #region Functions gathering system information

        /// <summary>
        /// Runs on the worker thread. It re-reads the XML and appends to the report that SetActive
        /// just created, through one stream shared by all collectors. After each class it marks the
        /// matching list entry through Invoke. An exception escaping a collector is unhandled on
        /// this thread and never reaches SetButtons.
        /// </summary>
        private void GatherSystemInformation()
        {
            // Explicitly marks the run as unfinished for the whole time this thread is collecting.
            WorkerThreadFinished = false;

            // Reading the same file gives the same class order as SetActive, which the checklist
            // indexes depend on.
            XmlDocument xmlDoc = ReadXmlFile("troublecfg.xml");

            // Each collector flushes its own section, so sections already written remain in the
            // file if a later one throws.
            using (StreamWriter sw = File.AppendText(LocalWizardGlobalData.SupportFolderPath + "\\troubleshooter.txt"))
            {
                sw.Write("\r\n");
                sw.Flush();

                // The zero-based index of the current class, which is also its checklist index.
                int Count = 0;

                foreach (XmlNode MyNode in xmlDoc.SelectNodes("//Classes//Class"))
                {

                    string Heading = MyNode.SelectSingleNode("Heading").InnerText;

                    // Matching is exact and case-sensitive. A Heading that matches no case writes
                    // nothing, but its list entry is still checked below.
                    switch (Heading)
                    {
                        case "EI":
                            CollectEI(MyNode, sw);
                            break;

                        case "OSI":
                            CollectOSI(MyNode, sw);
                            break;

                        case "RPI":
                            CollectRPI(MyNode, sw);
                            break;

                        case "SI":
                            CollectSI(MyNode, sw);
                            break;

                        case "NI":
                            CollectNI(MyNode, sw);
                            break;

                        case "CF":
                            CollectCF(MyNode, sw);
                            break;

                        case "CRS":
                            CollectCRS(MyNode, sw);
                            break;

                        case "CEL":
                            CollectCEL(MyNode, sw);
                            break;

                        case "COI":
                            CollectCOI(MyNode, sw);
                            break;

                        case "PLI":
                            CollectPLI(MyNode, sw);
                            break;

                        case "IIS":
                            CollectIIS(MyNode, sw);
                            break;

                        case "DNFI":
                            CollectDNFI(MyNode, sw);
                            break;

                        case "FLRLA":
                            CollectFLRLA(MyNode, sw);
                            break;

                        case "PSI":
                            CollectPSI(MyNode, sw);
                            break;
                    }

                    // Scrolling starts with the fifth class (Count 4, TopIndex 1), once the first
                    // four rows are filled.
                    if (Count > 3)
                    {
                        ScrollListboxDelegate MyScrollDelegate = new ScrollListboxDelegate(ScrollListBox);
                        object[] MyObjects = new Object[1];
                        MyObjects[0] = Count;
                        this.Invoke(MyScrollDelegate, MyObjects);
                    }
                    CheckStateChangeDelegate MyRadioDelegate = new CheckStateChangeDelegate(CheckStateChange);
                    object[] MyObjectsTwo = new Object[1];
                    MyObjectsTwo[0] = Count;
                    // The entry is checked only after its collector has returned.
                    this.Invoke(MyRadioDelegate, MyObjectsTwo);
                    Count++;
                }

                sw.Flush();
                sw.Close();
            }

            // Hands control back to the UI thread, which then presses Next.
            this.Invoke(new SetWizardButtonsDelegate(SetButtons));
        }

        /// <summary>
        /// For each item, every key child with checked set to 1 names an environment variable whose
        /// value is listed. Each key must carry a checked attribute holding a base-10 integer; a
        /// missing attribute or a non-numeric value throws outside the try.
        /// </summary>
        private void CollectEI(XmlNode ClassSubElement, StreamWriter sw)
        {
            EI = "";
            EI += "\r\n";
            EI += "==============================================================================\r\n";
            EI += "Environment Information\r\n";
            EI += "==============================================================================\r\n";
            EI += "\r\n";

            foreach (XmlNode SubNode in ClassSubElement.SelectNodes("item"))
            {
                foreach (XmlNode Node in SubNode.SelectNodes("key"))
                {
                    string RegKey = Node.InnerText;
                    int Checked = Convert.ToInt32(Node.Attributes["checked"].Value, 10);

                    if (Checked == 1)
                    {
                        try
                        {
                            // GetEnvironmentVariable returns null for an unset variable, and
                            // ToString on null throws. The catch then writes the lookup-failed
                            // line instead.
                            string RetVal = Environment.GetEnvironmentVariable(RegKey).ToString();
                            // The name is left-aligned in 26 characters and is not cut when
                            // longer. For example, PATH becomes "[PATH" followed by 22 spaces and
                            // "]".
                            EI += String.Format("[{0,-26}] :: [{1}]\r\n", RegKey, RetVal);
                        }
                        catch (Exception)
                        {
                            EI += String.Format("[{0,-26}] :: [Environment information lookup failed]\r\n", RegKey);
                        }
                    }
                }

                // One step per item, whatever the number of keys or their checked flags, matching
                // the per-item count in SetActive.
                this.Invoke(new myperformstepdelegate(this.progressbar1_performstep));
            }

            EI += "\r\n";
            EI += "\r\n";

            sw.Write(EI);
            sw.Flush();
        }

        /// <summary>
        /// For each item it reads five required child nodes: displaylabel, namespace, key (a WQL
        /// query), checked and numRows. A missing node or a non-numeric number throws outside any
        /// try. A checked item runs the query in the given namespace and writes each listed
        /// property of each result row as name and value, with a blank line between rows and a
        /// ruler after the item.
        /// </summary>
        private void CollectOSI(XmlNode ClassSubElement, StreamWriter sw)
        {
            OSI = "";
            OSI += "\r\n";
            OSI += "==============================================================================\r\n";
            OSI += "Operating System Information\r\n";
            OSI += "==============================================================================\r\n";
            OSI += "\r\n";

            foreach (XmlNode SubNode in ClassSubElement.SelectNodes("item"))
            {
                string DisplayLabel = SubNode.SelectSingleNode("displaylabel").InnerText.ToString();
                string NamespaceQuery = SubNode.SelectSingleNode("namespace").InnerText.ToString();
                string RegKey = SubNode.SelectSingleNode("key").InnerText.ToString();
                int Checked = int.Parse(SubNode.SelectSingleNode("checked").InnerText.ToString());
                int NumRows = int.Parse(SubNode.SelectSingleNode("numRows").InnerText.ToString());
                
                // The label is written even for unchecked items, so the section still shows which
                // queries were skipped.
                OSI += DisplayLabel + "\r\n\r\n";
                if (Checked == 1)
                {
                    try
                    {
                        ManagementScope wNamespace = new ManagementScope();
                        wNamespace.Path = new ManagementPath(NamespaceQuery);
                        ObjectQuery wQuery = new ObjectQuery(RegKey);
                        ManagementObjectSearcher wSearcher = new ManagementObjectSearcher(wNamespace, wQuery);

                        // Results are fetched as the loop enumerates them rather than all being
                        // gathered before Get returns.
                        wSearcher.Options.ReturnImmediately = true;
                        ManagementObjectCollection wResults = wSearcher.Get();
                        int Count = 0;

                        foreach (ManagementObject manObj in wResults)
                        {
                            Count++;
                            // A numRows of 0 or less means no limit. With numRows 2, the third
                            // result makes Count 3 and breaks the loop, so two rows are written.
                            if (NumRows > 0)
                            {
                                if (Count > NumRows)
                                {
                                    break;
                                }
                            }
                            try
                            {
                                foreach (XmlNode PropertyNode in SubNode.SelectNodes("property"))
                                {
                                    OSI += string.Format("[{0,-26}] :: ", PropertyNode.InnerText);
                                    try
                                    {
                                        // A property name that the class lacks throws, and the
                                        // inner catch writes [n/a] for that property alone.
                                        object RetVal = manObj[PropertyNode.InnerText];

                                        if (RetVal != null)
                                        {
                                            // Only its type is used, to test whether the WMI value
                                            // is a DateTime.
                                            DateTime testit = new DateTime(4545);

                                            if (RetVal.GetType() == testit.GetType())
                                            {
                                                OSI += String.Format("[{0:F}]\r\n", RetVal.ToString());
                                            }
                                            else
                                            {
                                                OSI += String.Format("[{0}]\r\n", RetVal.ToString());
                                            }
                                        }
                                        else
                                        {
                                            // A property that exists but has no value is shown as
                                            // [Null value], unlike a missing property, which is
                                            // shown as [n/a].
                                            OSI += String.Format("[Null value]\r\n");
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        OSI += String.Format("[n/a]\r\n");
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                OSI += String.Format("[n/a]\r\n");
                            }
                            OSI += String.Format("\r\n");
                        }
                    }
                    catch (Exception)
                    {
                        // Any failure building or running the query replaces all of the item's
                        // rows with this message.
                        OSI += String.Format("WMI Query failed.");
                    }
                }
                // One step per item, checked or not.
                this.Invoke(new myperformstepdelegate(this.progressbar1_performstep));
                
                OSI += "==============================================================================\r\n\r\n";
            }

            OSI += "\r\n";
            OSI += "\r\n";

            
            sw.Write(OSI);
            sw.Flush();
        }

        /// <summary>
        /// Builds a table per checked item from a WQL query in the default scope of the local
        /// machine. The first row holds the property names; then comes one line of values per
        /// result, each right-aligned in 19 characters. CommandLine and ExecutablePath are kept out
        /// of the table because of their length. They are listed afterwards as name :: value lines
        /// for all rows, in row order. The numRows limit works as in CollectOSI.
        /// </summary>
        private void CollectRPI(XmlNode ClassSubElement, StreamWriter sw)
        {
            RPI = "";
            RPI += "\r\n";
            RPI += "==============================================================================\r\n";
            RPI += "Running Processes Information\r\n";
            RPI += "==============================================================================\r\n";
            RPI += "\r\n";

            foreach (XmlNode SubNode in ClassSubElement.SelectNodes("item"))
            {
                string DisplayLabel = SubNode.SelectSingleNode("displaylabel").InnerText.ToString();
                string RegKey = SubNode.SelectSingleNode("key").InnerText.ToString();
                int Checked = int.Parse(SubNode.SelectSingleNode("checked").InnerText.ToString());
                int NumRows = int.Parse(SubNode.SelectSingleNode("numRows").InnerText.ToString());

                if (Checked == 1)
                {
                    try
                    {
                        ManagementScope wNamespace = new ManagementScope();
                        ObjectQuery wQuery = new ObjectQuery(RegKey);
                        ManagementObjectSearcher wSearcher = new ManagementObjectSearcher(wNamespace, wQuery);

                        wSearcher.Options.ReturnImmediately = true;
                        ManagementObjectCollection wResults = wSearcher.Get();
                        int Count = 0;

                        // FullFirstLine is the column header, FullLine the value grid, and
                        // ExFullLine the extended name and value lines.
                        string FullFirstLine = "";
                        string FullLine = "";
                        string ExFullLine = "";

                        foreach (ManagementObject manObj in wResults)
                        {
                            Count++;
                            if (NumRows > 0)
                            {
                                if (Count > NumRows)
                                {
                                    break;
                                }
                            }
                            try
                            {
                                foreach (XmlNode PropertyNode in SubNode.SelectNodes("property"))
                                {
                                    // Extended marks the two long properties that get their own
                                    // lines instead of a column.
                                    bool Extended = false;

                                    if (PropertyNode.InnerText == "CommandLine" || PropertyNode.InnerText == "ExecutablePath")
                                    {
                                        Extended = true;
                                    }

                                    // Headers are taken from the first result only. If the query
                                    // returns nothing, the header line is empty.
                                    if ((Count == 1) && (!Extended))
                                        FullFirstLine += String.Format("{0,19}", PropertyNode.InnerText);
                                    try
                                    {
                                        object RetVal = manObj[PropertyNode.InnerText];

                                        if (RetVal != null)
                                        {
                                            DateTime testit = new DateTime(4545);

                                            if (RetVal.GetType() == testit.GetType())
                                            {
                                                if (Extended)
                                                {
                                                    ExFullLine += String.Format("{0,-21} :: {1:F}\r\n", PropertyNode.InnerText, RetVal.ToString());
                                                }
                                                else
                                                {
                                                    FullLine += String.Format("{0,19:F}", RetVal.ToString());
                                                }
                                            }
                                            else
                                            {
                                                if (Extended)
                                                {
                                                    ExFullLine += String.Format("{0,-21} :: {1}\r\n", PropertyNode.InnerText, RetVal.ToString());
                                                }
                                                else
                                                {
                                                    // The value is right-aligned in 19 characters; a
                                                    // longer value is not cut and pushes the later
                                                    // columns to the right. For example, a 11-character
                                                    // name gets 8 leading spaces.
                                                    FullLine += String.Format("{0,19}", RetVal.ToString());
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (Extended)
                                            {
                                                ExFullLine += String.Format("{0,-21} :: Null value\r\n", PropertyNode.InnerText); 
                                            }
                                            else
                                            {
                                                FullLine += String.Format("{0,19}", "Null value");
                                            }
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        if (Extended)
                                        {
                                            ExFullLine += String.Format("{0,-21} :: n/a\r\n", PropertyNode.InnerText);
                                        }
                                        else
                                        {
                                            FullLine += String.Format("{0,19}", "n/a");
                                        }
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                RPI += String.Format("[n/a]\r\n");
                            }
                            // Ends the grid line for this result, so each process occupies one
                            // line of the table.
                            FullLine += "\r\n";
                        }
                        // The table and the extended lines are appended only after all results are
                        // read, so an enumeration failure mid-way loses the rows already built for
                        // this item.
                        RPI += FullFirstLine + "\r\n";
                        RPI += FullLine + "\r\n";
                        RPI += ExFullLine + "\r\n";
                    }
                    catch (Exception)
                    {
                        RPI += "WMI Query failed.";
                    }
                }
                this.Invoke(new myperformstepdelegate(this.progressbar1_performstep));
            }

            RPI += "\r\n";
            RPI += "\r\n";

            
            sw.Write(RPI);
            sw.Flush();
        }

        /// <summary>
        /// Maps Environment.OSVersion to a WinOSES value. For example, Win32NT 5.1 gives WinXP, and
        /// Win32Windows with minor 10 gives Win98. Win32NT 6 or later hits the default and gives
        /// Unknown. Version 5.3 breaks out of both switches and reaches the final return, which
        /// also gives Unknown.
        /// </summary>
        private WinOSES WhatOS()
        {
            switch (Environment.OSVersion.Platform)
            {
                case (PlatformID.Win32S):
                    return(WinOSES.Win31);

                case (PlatformID.Win32Windows):
                    int RetVal = Environment.OSVersion.Version.Minor;

                    switch(RetVal)
                    {
                        case (0):
                            return(WinOSES.Win95);

                        case (10):
                            return(WinOSES.Win98);

                        case (90):
                            return(WinOSES.WinME);

                        default:
                            return(WinOSES.Unknown);
                    }
 
                case (PlatformID.Win32NT):
                    int WinNT = Environment.OSVersion.Version.Major;

                    switch(WinNT)
                    {
                        case(3):
                            return (WinOSES.WinNT351);

                        case(4):
                            return (WinOSES.WinNT40);

                        case (5):
                            switch (Environment.OSVersion.Version.Minor)
                            {
                                case (0):
                                    return(WinOSES.Win2K);

                                case (1):
                                    return (WinOSES.WinXP);

                                case (2):
                                    return (WinOSES.Win2K3);
                            }
                            break;

                        default:
                            return (WinOSES.Unknown);
                    }
                    break;

                case (PlatformID.WinCE):
                    return (WinOSES.WinCE);

                default:
                    return (WinOSES.Unknown);
            }

            return(WinOSES.Unknown);
        }

        /// <summary>
        /// For each item it runs msinfo32 with the item's params in the support folder and waits
        /// for the named output file to appear. It polls every 5 seconds and gives up after the
        /// 49th poll, about 245 seconds. An item whose platform text differs from WhatOS() is
        /// skipped. The section records only which commands ran, not their output.
        /// </summary>
        private void CollectSI(XmlNode ClassSubElement, StreamWriter sw)
        {
            SI = "";
            SI += "\r\n";
            SI += "==============================================================================\r\n";
            SI += "Microsoft System Information\r\n";
            SI += "==============================================================================\r\n";
            SI += "\r\n";

            // Raised before the first item so that a cancel during any part of this stage waits
            // for it.
            CollectingMSInfo = true;

            foreach (XmlNode SubNode in ClassSubElement.SelectNodes("item"))
            {
                string OutputFile = SubNode.SelectSingleNode("output").InnerText.ToString();
                string CommandString = SubNode.SelectSingleNode("params").InnerText.ToString();
                bool OSValid = true;

                try
                {
                    // An item without a platform node throws here, and the empty catch leaves
                    // OSValid true, so such an item runs on every system.
                    string DesiredOS = SubNode.SelectSingleNode("platform").InnerText.ToString();

                    // The text must equal the enum member name exactly, for example WinXP;
                    // CompareTo is case-sensitive.
                    if (DesiredOS.CompareTo(WhatOS().ToString()) != 0)
                    {
                        OSValid = false;
                    }
                }
                catch (Exception)
                {
                }

                bool TaskSuccessful = true;

                if (OSValid)
                {
                    try
                    {
                        // The program is started by full path under the Common Program Files
                        // folder, not looked up on the search path.
                        string App = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles) + @"\Microsoft Shared\MSInfo\msinfo32";
                        Process proc = new Process();
                        proc.StartInfo.CreateNoWindow = true;
                        proc.StartInfo.WorkingDirectory = LocalWizardGlobalData.SupportFolderPath;
                        proc.StartInfo.FileName = App;
                        proc.StartInfo.Arguments = CommandString;
                        proc.Start();

                        bool Terminate = false;
                        // The output node only names the file to watch for. The params text must
                        // make msinfo32 write that same file into the support folder, which is the
                        // working directory.
                        string DataFile = LocalWizardGlobalData.SupportFolderPath + "\\" + OutputFile;
                        int WatchCount = 0;

                        while (!Terminate)
                        {
                            WatchCount += 1;

                            Thread.Sleep(5000);
                            FileInfo fi = new FileInfo(DataFile);

                            // The stage ends as soon as the file is non-empty. The process itself
                            // is not waited for.
                            if (fi.Exists && fi.Length > 0)
                            {
                                Terminate = true;
                            }
                
                            // WatchCount reaches 49 after 49 sleeps of 5 seconds, so the wait ends
                            // after roughly 245 seconds, even when no file has appeared.
                            if (WatchCount > 48)
                            {
                                Terminate = true;
                            }

                            // Killing the process and clearing CollectingMSInfo here releases the
                            // UI thread waiting in QueryCancel.
                            if (TroubleShooterQuiting)
                            {
                                proc.Kill();
                                Terminate = true;
                                CollectingMSInfo = false;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // TaskSuccessful turns false only on an exception, for example when the
                        // program cannot be started. A timed-out wait still counts as successful.
                        TaskSuccessful = false;
                    }

                    // Skips the remaining items and their progress steps; the section text built
                    // so far is still written below.
                    if (TroubleShooterQuiting)
                    {
                        break;
                    }

                    if (TaskSuccessful)
                    {
                        SI += String.Format("\r\nSuccessfully executed [{0}]\r\nOutput file [{1}]\r\n", CommandString, OutputFile);
                    }
                    else
                    {
                        SI += String.Format("\r\nFailed to execute [{0}]\r\nOutput file [{1}]\r\n", CommandString, OutputFile);
                    }
                }
                this.Invoke(new myperformstepdelegate(this.progressbar1_performstep));
            }

            // Cleared again for paths that never reached the kill above.
            CollectingMSInfo = false;
            SI += "\r\n";
            SI += "\r\n";

            
            sw.Write(SI);
            sw.Flush();
        }

        /// <summary>
        /// Every item is run; no checked flag is read. The app and params nodes are required.
        /// CallCommandLine returns the program's standard output, or a failure message, which is
        /// appended verbatim.
        /// </summary>
        private void CollectNI(XmlNode ClassSubElement, StreamWriter sw)
        {
            NI = "";
            NI += "\r\n";
            NI += "==============================================================================\r\n";
            NI += "Network Information\r\n";
            NI += "==============================================================================\r\n";
            NI += "\r\n";

            foreach (XmlNode SubNode in ClassSubElement.SelectNodes("item"))
            {
                string App = SubNode.SelectSingleNode("app").InnerText.ToString();
                string CommandString = SubNode.SelectSingleNode("params").InnerText.ToString();

                NI += CallCommandLine(App, CommandString);

                this.Invoke(new myperformstepdelegate(this.progressbar1_performstep));
            }

            NI += "\r\n";
            NI += "\r\n";

            
            sw.Write(NI);
            sw.Flush();
        }


        /// <summary>
        /// Copies product files into folders under the support folder. Each item's path node
        /// carries checked, filename, wildcard and destination attributes, and its text is the
        /// source. An empty filename copies every file in the source folder that matches the
        /// wildcard. Otherwise the source is a single file, copied under the given name, and
        /// existing copies are overwritten.
        /// </summary>
        private void CollectCF(XmlNode ClassSubElement, StreamWriter sw)
        {
            CF = "";
            CF += "\r\n";
            CF += "==============================================================================\r\n";
            CF += "Important Product Files Copied\r\n";
            CF += "==============================================================================\r\n";
            CF += "\r\n";

            foreach (XmlNode SubNode in ClassSubElement.SelectNodes("item"))
            {
                XmlNode PathNode = SubNode.SelectSingleNode("path");

                if (PathNode.Attributes["checked"].InnerText == "1")
                {
                    string FileName = PathNode.Attributes["filename"].InnerText;
                    string Wildcard = PathNode.Attributes["wildcard"].InnerText;
                    string Destination = PathNode.Attributes["destination"].InnerText;
                    string DestinationPath = LocalWizardGlobalData.SupportFolderPath + "\\" + Destination;
                    string Source = PathNode.InnerText;

					// Only these two placeholders are replaced; any other text in the source path
					// is used as written.
					Source = Source.Replace("[$prodRoot$]", LocalWizardGlobalData.ProductPath);                            
					Source = Source.Replace("[$suiteRoot$]", LocalWizardGlobalData.SuitePath);                            

					// create the local directory for store of the file if it doesn't exist
                    if (!Directory.Exists(DestinationPath))
                    {
                        // This runs outside the try, so a destination that cannot be created
                        // throws out of the collector.
                        Directory.CreateDirectory(DestinationPath);
                    }

                    // copy the files
                    try
                    {
                        // With filename empty, wildcard *.log and source C:\App\Logs, every .log
                        // file directly in that folder is copied. GetFiles with a pattern does not
                        // descend into subfolders.
                        if (FileName.Length == 0)
                        {
                            CF += (String.Format("Copying from {0} all {1} files to {2} folder.\r\n\r\n", Source, Wildcard, Destination));
                            string[] MachineFiles = System.IO.Directory.GetFiles(Source,Wildcard);
                            for (int Count = 0; Count < MachineFiles.Length; Count++)
                            {
                                // Pos is the index of the last backslash (or of the platform's own
                                // directory separator, after a backslash in the configured path), so FinalFile keeps that
                                // backslash; for C:\a\b.log, FinalFile is \b.log.
                                int Pos = MachineFiles[Count].LastIndexOfAny(new char[] { '\\', Path.DirectorySeparatorChar });
                                string FinalFile = MachineFiles[Count].Substring(Pos, (MachineFiles[Count].Length - Pos));
                                 // FileCopy catches its own errors, so one failed file is reported
                                 // in the text and the loop carries on with the next.
                                 CF += FileCopy(MachineFiles[Count], DestinationPath + "\\" + FinalFile, true);
                            }
                            CF += "\r\n";
                        }
                        else
                        {
                            CF += (String.Format("Copying {0} file from {1} to {2} folder.\r\n\r\n", FileName, Source, Destination));
                            CF += FileCopy(Source, DestinationPath + "\\" + FileName, true);
                            CF += "\r\n";
                        }
                    }
                    catch (Exception e)
                    {
                        // Reached mainly when GetFiles fails, for example on a missing source
                        // folder or an invalid pattern.
                        CF += String.Format("File copying failed\r\nException [{0}]\r\n", e.ToString());
                    }
                }

                this.Invoke(new myperformstepdelegate(this.progressbar1_performstep));
            }

            CF += "\r\n";
            CF += "\r\n";

            
            sw.Write(CF);
            sw.Flush();
        }


        /// <summary>
        /// Lists registry keys named by the checked subKey items. The product and suite root keys
        /// come from the usekey and suitekey nodes beside the Class node. Each item picks a hive
        /// through its rootKey attribute and may be listed recursively.
        /// </summary>
        private void CollectCRS(XmlNode ClassSubElement, StreamWriter sw)
        {
            CRS = "";
            CRS += "\r\n";
            CRS += "==============================================================================\r\n";
            CRS += "Registry Settings\r\n";
            CRS += "==============================================================================\r\n";
            CRS += "\r\n";

            string prodRootPath;
            string suiteRootPath;

            prodRootPath = ClassSubElement.ParentNode.SelectSingleNode("usekey").InnerText;
            suiteRootPath = ClassSubElement.ParentNode.SelectSingleNode("suitekey").InnerText;

            // IntPtr.Size is 8 only in a 64-bit process. There every SOFTWARE in the two roots
            // gets Wow6432Node inserted after it, for example SOFTWARE\Vendor\App becoming
            // SOFTWARE\Wow6432Node\Vendor\App. The listing therefore reads the 32-bit registry
            // view.
            if (IntPtr.Size.ToString() == "8")
            {
                // Replace is case-sensitive and affects every occurrence, so a root written as
                // Software is left unchanged.
                prodRootPath = prodRootPath.Replace("SOFTWARE", @"SOFTWARE\Wow6432Node");
                suiteRootPath = suiteRootPath.Replace("SOFTWARE", @"SOFTWARE\Wow6432Node");
            }



            foreach (XmlNode SubNode in ClassSubElement.SelectNodes("item"))
            {
                XmlNode PathNode = SubNode.SelectSingleNode("subKey");

                if (PathNode.Attributes["checked"].InnerText == "1")
                {
                    bool Recursively = false;

                    if (PathNode.Attributes["recursive"].InnerText == "1")
                    {
                        Recursively = true;
                    }

                    string Source = PathNode.InnerText;

                    Source = Source.Replace("[$prodRoot$]", prodRootPath);       
                    Source = Source.Replace("[$suiteRoot$]", suiteRootPath);  

                    CRS += (String.Format("Listing registry entries for [{0}] Recursively [{1}]\r\n\r\n", Source, Recursively));

                    try
                    {
                        RegistryKey rk = null;

                        // A rootKey other than these five names, or a key that does not exist
                        // (OpenSubKey returns null), leaves rk null. getKeyListing then throws on
                        // rk.Name, and the catch records Failed to enumerate.
                        switch (PathNode.Attributes["rootKey"].InnerText)
                        {
                            case ("HKEY_LOCAL_MACHINE"):
                                rk = Registry.LocalMachine.OpenSubKey(Source);
                                break;

                            case ("HKEY_CLASSES_ROOT"):
                                rk = Registry.ClassesRoot.OpenSubKey(Source);
                                break;

                            case ("HKEY_CURRENT_USER"):
                                rk = Registry.CurrentUser.OpenSubKey(Source);
                                break;

                            case ("HKEY_USERS"):
                                rk = Registry.Users.OpenSubKey(Source);
                                break;

                            case ("HKEY_CURRENT_CONFIG"):
                                rk = Registry.CurrentConfig.OpenSubKey(Source);
                                break;
                        }

                        CRS += getKeyListing(rk, Recursively);
                        CRS += String.Format("\r\n");
                    }
                    catch (Exception e)
                    {
                        CRS += String.Format("Failed to enumerate.\r\n{0}\r\n", e.ToString());
                    }
                }

                this.Invoke(new myperformstepdelegate(this.progressbar1_performstep));
            }

            CRS += "\r\n";
            CRS += "\r\n";

            
            sw.Write(CRS);
            sw.Flush();
        }

        /// <summary>
        /// Lists event log records returned by each checked item's WQL query, limited by numRows as
        /// in CollectOSI. Non-Message properties form 16-character left-aligned columns under a
        /// header taken from the first record. Each Message value follows on a new line, so it is
        /// not squeezed into a column.
        /// </summary>
        private void CollectCEL(XmlNode ClassSubElement, StreamWriter sw)
        {
            CEL = "";
            CEL += "\r\n";
            CEL += "==============================================================================\r\n";
            CEL += "Event Log Information\r\n";
            CEL += "==============================================================================\r\n";
            CEL += "\r\n";

            foreach (XmlNode SubNode in ClassSubElement.SelectNodes("item"))
            {
                string DisplayLabel = SubNode.SelectSingleNode("displaylabel").InnerText;
                string RegKey = SubNode.SelectSingleNode("key").InnerText;
                int NumRows = Int32.Parse(SubNode.SelectSingleNode("numRows").InnerText);

                CEL += DisplayLabel + "\r\n";
                CEL += "------------------------------------------------------------------------------\r\n\r\n";
                if (SubNode.SelectSingleNode("checked").InnerText == "1")
                {
                    try
                    {
                        ManagementScope wNamespace = new ManagementScope();
                        ObjectQuery wQuery = new ObjectQuery(RegKey);
                        ManagementObjectSearcher wSearcher = new ManagementObjectSearcher(wNamespace, wQuery);

                        wSearcher.Options.ReturnImmediately = true;
                        ManagementObjectCollection wResults = wSearcher.Get();
                        int Count = 0;

                        string FullFirstLine = "";
                        string FullLine = "";

                        foreach (ManagementObject manObj in wResults)
                        {
                            Count++;
                            if (NumRows > 0)
                            {
                                if (Count > NumRows)
                                {
                                    break;
                                }
                            }
                            try
                            {
                                foreach (XmlNode PropertyNode in SubNode.SelectNodes("property"))
                                {
                                    // Message is left out of the header because its value is not
                                    // printed as a column.
                                    if ((Count == 1) && (PropertyNode.InnerText != "Message"))
                                        FullFirstLine += String.Format("{0,-16}", PropertyNode.InnerText);
                                    try
                                    {
                                        object RetVal = manObj[PropertyNode.InnerText];

                                        if (RetVal != null)
                                        {
                                            if (PropertyNode.InnerText == "Message")
                                            {
                                                FullLine += String.Format("\r\n{0}", RetVal.ToString());
                                            }
                                            else
                                            {
                                                string SingleLineLog = RetVal.ToString();
                                                // Text is cut at the first dot only when that dot is
                                                // past index 1. For example, abc.def becomes abc,
                                                // while a.b stays as it is.
                                                int Pos = SingleLineLog.IndexOf(".");
                                                if (Pos > 1)
                                                {
                                                    // This drops the fraction and offset from dotted
                                                    // values such as WMI timestamps, keeping the column
                                                    // narrow.
                                                    SingleLineLog = SingleLineLog.Remove(Pos,(SingleLineLog.Length - Pos));
                                                }

                                                FullLine += String.Format("{0,-16}", SingleLineLog);
                                            }
                                        }
                                        else
                                        {
                                            FullLine += String.Format("{0,-16}", "[Null value]");
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        FullLine += String.Format("[n/a]");
                                    }
                                }
                                // Ends one record's line after all of its properties and its
                                // message have been added.
                                FullLine += "\r\n";
                            }
                            catch (Exception)
                            {
                                CEL += String.Format("[n/a]\r\n");
                            }
                        }
                        CEL += FullFirstLine + "\r\n\r\n";
                        CEL += FullLine + "\r\n";
                    }
                    catch (Exception)
                    {
                        CEL += String.Format("WMI Query failed.");
                    }
                }
                this.Invoke(new myperformstepdelegate(this.progressbar1_performstep));
            }

            CEL += "\r\n";
            CEL += "\r\n";
            
            sw.Write(CEL);
            sw.Flush();
        }

        /// <summary>
        /// Runs each checked item's WQL query, with product and suite paths substituted, and prints
        /// every listed property of every result in a fixed-width table. InprocServer32 gets 64
        /// columns and every other property 40. There is no row limit here, so all results are
        /// listed.
        /// </summary>
        private void CollectCOI(XmlNode ClassSubElement, StreamWriter sw)
        {
            COI = "";
            COI += "\r\n";
            COI += "==============================================================================\r\n";
            COI += "COM Object Information\r\n";
            COI += "==============================================================================\r\n";
            COI += "\r\n";

            foreach (XmlNode SubNode in ClassSubElement.SelectNodes("item"))
            {
                string Query = SubNode.SelectSingleNode("query").InnerText;

                Query = Query.Replace("[$prodRoot$]", LocalWizardGlobalData.ProductPath);                            
                Query = Query.Replace("[$suiteRoot$]", LocalWizardGlobalData.SuitePath);
   				// Backslashes are doubled after the paths are inserted, because WQL string
   				// literals need escaped backslashes. For example, C:\Prod becomes C:\\Prod.
   				// Backslashes written in the configured query are doubled too, so it must use
   				// single ones.
   				Query = Query.Replace("\\", @"\\");

                if (SubNode.SelectSingleNode("checked").InnerText == "1")
                {
                    try
                    {
                        ManagementScope wNamespace = new ManagementScope();
                        ObjectQuery wQuery = new ObjectQuery(Query);
                        ManagementObjectSearcher wSearcher = new ManagementObjectSearcher(wNamespace, wQuery);

                        wSearcher.Options.ReturnImmediately = true;
                        ManagementObjectCollection wResults = wSearcher.Get();
                        int Count = 0;

                        string FullFirstLine = "";
                        string FullLine = "";

                        foreach (ManagementObject manObj in wResults)
                        {
                            Count++;
                            string PropertyLineLength = "";

                            try
                            {
                                foreach (XmlNode PropertyNode in SubNode.SelectNodes("property"))
                                {
                                    // The format string is chosen per property and reused for both
                                    // the header cell and the value cell, so the two stay aligned.
                                    if (PropertyNode.InnerText == "InprocServer32")
                                    {
                                        PropertyLineLength = "{0,-64}";
                                    }
                                    else
                                    {
                                        PropertyLineLength = "{0,-40}";
                                    }

                                    // As in the other tables, headers come from the first result
                                    // only.
                                    if (Count == 1)
                                        FullFirstLine += String.Format(PropertyLineLength, PropertyNode.InnerText);
                                    try
                                    {
                                        object RetVal = manObj[PropertyNode.InnerText];

                                        if (RetVal != null)
                                        {
                                            string SingleLineLog = RetVal.ToString();
                                            // The same dot rule as CollectCEL applies, so a path
                                            // value such as C:\App\x.dll is shown as C:\App\x.
                                            int Pos = SingleLineLog.IndexOf(".");
                                            if (Pos > 1)
                                            {
                                                SingleLineLog = SingleLineLog.Remove(Pos,(SingleLineLog.Length - Pos));
                                            }

                                            FullLine += String.Format(PropertyLineLength, SingleLineLog);
                                        }
                                        else
                                        {
                                            FullLine += String.Format(PropertyLineLength, "[Null value]");
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        FullLine += String.Format("[n/a]");
                                    }
                                }
                                FullLine += "\r\n";
                            }
                            catch (Exception)
                            {
                                COI += String.Format("[n/a]\r\n");
                            }
                        }
                        COI += FullFirstLine + "\r\n\r\n";
                        COI += FullLine + "\r\n";
                    }
                    catch (Exception)
                    {
                        COI += String.Format("WMI Query failed.");
                    }
                }
                this.Invoke(new myperformstepdelegate(this.progressbar1_performstep));
            }

            COI += "\r\n";
            COI += "\r\n";
            
            sw.Write(COI);
            sw.Flush();
        }

        /// <summary>
        /// For each checked path item, the product, suite and common-files placeholders are
        /// replaced. The folder is then listed, optionally recursively, by RecursiveFileListing,
        /// which appends straight into PLI through the ref parameter.
        /// </summary>
        private void CollectPLI(XmlNode ClassSubElement, StreamWriter sw)
        {
            PLI = "";
            PLI += "\r\n";
            PLI += "==============================================================================\r\n";
            PLI += "Product listing information\r\n";
            PLI += "==============================================================================\r\n";
            PLI += "\r\n";

            foreach (XmlNode SubNode in ClassSubElement.SelectNodes("item"))
            {
                XmlNode PathNode = SubNode.SelectSingleNode("path");

                if (PathNode.Attributes["checked"].InnerText == "1")
                {
                    bool Recursively = false;

                    if (PathNode.Attributes["recursive"].InnerText == "1")
                    {
                        Recursively = true;
                    }

                    string Source = PathNode.InnerText;

                    Source = Source.Replace("[$prodRoot$]", LocalWizardGlobalData.ProductPath);                            
                    Source = Source.Replace("[$suiteRoot$]", LocalWizardGlobalData.SuitePath);

                    // A 64-bit process reads CommonProgramFiles(x86) from the environment so that
                    // [$LANDETROCommon$] points at the 32-bit Common Files folder. A 32-bit
                    // process uses the special folder directly.
                    if (IntPtr.Size.ToString() == "8")
                    {
                        // The replacement ends in a backslash, so the configured path should
                        // follow the placeholder without one.
                        Source = Source.Replace("[$LANDETROCommon$]", Environment.GetEnvironmentVariable("CommonProgramFiles(x86)") + @"\");    
                    }
                    else
                    {
                        Source = Source.Replace("[$LANDETROCommon$]", Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles) + @"\");
                    }
                    // RecursiveFileListing catches its own failures, so a bad path adds a failure
                    // line instead of ending the section.
                    RecursiveFileListing(Source, Recursively, ref PLI);
                }

                this.Invoke(new myperformstepdelegate(this.progressbar1_performstep));
            }

            PLI += "\r\n";
            PLI += "\r\n";

            
            sw.Write(PLI);
            sw.Flush();
        }

        /// <summary>
        /// Dumps IIS metabase entries through ADSI for each checked path item. The path text can
        /// hold [$WebsiteNum$] and [$VirtualDir$], which are replaced with registry values under
        /// HKEY_LOCAL_MACHINE. Those registry locations can use the product and suite root keys and
        /// get the Wow6432Node rewrite in a 64-bit process.
        /// </summary>
        private void CollectIIS(XmlNode ClassSubElement, StreamWriter sw)
        {
            IIS = "";
            IIS += "\r\n";
            IIS += "==============================================================================\r\n";
            IIS += "IIS Information\r\n";
            IIS += "==============================================================================\r\n";
            IIS += "\r\n";

            foreach (XmlNode SubNode in ClassSubElement.SelectNodes("item"))
            {
                XmlNode PathNode = SubNode.SelectSingleNode("path");

                if (PathNode.Attributes["checked"].InnerText == "1")
                {
                    string DisplayLabel = PathNode.Attributes["displaylabel"].InnerText;

                    bool Recursively = false;

                    if (PathNode.Attributes["recursive"].InnerText == "1")
                    {
                        Recursively = true;
                    }

                    string Source = PathNode.InnerText;

                    #region Retrieve the Website Number
                    // The registry read below happens only when the path holds the placeholder.
                    // The WebsiteNum child node is required then; a missing node throws outside
                    // any catch and stops the worker. A missing key or value leaves the
                    // placeholder in the path, and the lookup below reports the error.
                    if (Source.IndexOf("[$WebsiteNum$]") > -1)
                    {
                        XmlNode NumNode = SubNode.SelectSingleNode("WebsiteNum");

                        string Location = NumNode.Attributes["location"].InnerText;
                        string Value = NumNode.Attributes["value"].InnerText;

                        // These placeholders are replaced in the registry location, not in the
                        // ADSI path.
                        Location = Location.Replace("[$prodRoot$]", ClassSubElement.ParentNode.SelectSingleNode("usekey").InnerText);                            
                        Location = Location.Replace("[$suiteRoot$]", ClassSubElement.ParentNode.SelectSingleNode("suitekey").InnerText);  

                        if (IntPtr.Size.ToString() == "8")
                        {
                            Location = Location.Replace("SOFTWARE", @"SOFTWARE\Wow6432Node");
                        }                          
                      
                        RegistryKey rk = null;
                        rk = Registry.LocalMachine.OpenSubKey(Location);

                        if (rk != null)
                        {
                            // For example, if the value holds 1, [$WebsiteNum$] in the path
                            // becomes 1.
                            Source = Source.Replace("[$WebsiteNum$]", rk.GetValue(Value, "[$WebsiteNum$]").ToString());

                            rk.Close();
                        }
                    }
                    #endregion

                    #region Retrieve the Virtual Dir Name
                    // Same lookup as the website number, driven by the VirtualDir child node,
                    // which must exist whenever the path holds this placeholder.
                    if (Source.IndexOf("[$VirtualDir$]") > -1)
                    {
                        XmlNode VDNode = SubNode.SelectSingleNode("VirtualDir");

                        string Location = VDNode.Attributes["location"].InnerText;
                        string Value = VDNode.Attributes["value"].InnerText;  
      
                        Location = Location.Replace("[$prodRoot$]", ClassSubElement.ParentNode.SelectSingleNode("usekey").InnerText);                            
                        Location = Location.Replace("[$suiteRoot$]", ClassSubElement.ParentNode.SelectSingleNode("suitekey").InnerText);  

                        if (IntPtr.Size.ToString() == "8")
                        {
                            Location = Location.Replace("SOFTWARE", @"SOFTWARE\Wow6432Node");
                        }

                        RegistryKey rk = null;
                        rk = Registry.LocalMachine.OpenSubKey(Location);

                        if (rk != null)
                        {
                            Source = Source.Replace("[$VirtualDir$]", rk.GetValue(Value, "[$VirtualDir$]").ToString());

                            rk.Close();
                        }
                    }   
                    #endregion

                    // The label and the final path are written before the dump, so a failed lookup
                    // still shows which path was tried.
                    IIS += DisplayLabel + " [" + Source + "] \r\n\r\n";

                    try
                    {
                        // DirectoryEntry does not bind until it is first used. A bad path
                        // therefore fails inside DumpADSIData, when it reads Name outside its own
                        // try, and lands in the catch below.
                        DirectoryEntry entry = new DirectoryEntry(Source);
   
                        DumpADSIData(entry, ref IIS, 0, Recursively);
                    }
                    catch (Exception)
                    {
                        IIS += "Error: n/a";
                    }

                    IIS += "\r\n";
                }

                this.Invoke(new myperformstepdelegate(this.progressbar1_performstep));
            }

            IIS += "\r\n";
            IIS += "\r\n";

            
            sw.Write(IIS);
            sw.Flush();
        }

        /// <summary>
        /// Reads the .NET install root, then looks for policy subkeys whose names start with v. For
        /// each one, it builds a version folder name from the subkey and its first value name, and
        /// copies that version's machine.config into the same relative folder under the support
        /// folder. The item node's content is never read, so every item repeats the same work.
        /// </summary>
        private void CollectDNFI(XmlNode ClassSubElement, StreamWriter sw)
        {
            DNFI = "";
            DNFI += "\r\n";
            DNFI += "==============================================================================\r\n";
            DNFI += ".NET Framework Information\r\n";
            DNFI += "==============================================================================\r\n";
            DNFI += "\r\n";

            foreach (XmlNode SubNode in ClassSubElement.SelectNodes("item"))
            {
                try
                {
                    RegistryKey rk = null;
                    rk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\.NETFramework");
                    // A missing key makes rk null, and the resulting exception is caught below,
                    // ending this item.
                    string InstallRoot = rk.GetValue("InstallRoot").ToString();
                    DNFI += String.Format("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\.NETFramework - InstallRoot [{0}]\r\n", InstallRoot);

                    rk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\.NETFramework\policy");
                    string[] SubKeys = rk.GetSubKeyNames();
                    for (int SubKeyCount = 0; SubKeyCount < SubKeys.Length; SubKeyCount++)
                    {
                        if (SubKeys[SubKeyCount].StartsWith ("v"))
                        {
                            rk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\.NETFramework\policy\" + SubKeys[SubKeyCount]);
                            // A policy key with no values makes ValueNames[0] throw, which ends
                            // the loop and is caught by the outer catch.
                            string[] ValueNames = rk.GetValueNames();
                            // For example, subkey v2.0 with first value name 1234 gives
                            // InstallRoot\v2.0.1234\config\machine.config and a destination of
                            // v2.0.1234\config under the support folder.
                            string VersionInformation = InstallRoot + "\\" + SubKeys[SubKeyCount] + "." + ValueNames[0] + "\\config\\machine.config";
                            string DestinationDirectory = LocalWizardGlobalData.SupportFolderPath + "\\" + SubKeys[SubKeyCount] + "." + ValueNames[0] + "\\config";

                            // create the local directory for store of the file if it doesn't exist
                            if (!Directory.Exists(DestinationDirectory))
                            {
                                Directory.CreateDirectory(DestinationDirectory);
                            }

                            // copy the files
                            try
                            {
                                DNFI += String.Format("Copying {0} to {1}.\r\n", VersionInformation, DestinationDirectory);
                                // Overwrites any copy left by an earlier run. FileCopy reports a
                                // missing source as text instead of throwing.
                                DNFI += FileCopy(VersionInformation, DestinationDirectory + "\\machine.config", true);
                                DNFI += "\r\n";
                            }
                            catch (Exception e)
                            {
                                CF += String.Format("File copying failed\r\nException [{0}]\r\n", e.ToString());
                            }
                        }
                    }
              
                    DNFI += String.Format("\r\n");
                }
                catch (Exception e)
                {
                    DNFI += String.Format("Failed to enumerate.\r\n{0}\r\n", e.ToString());
                }

                this.Invoke(new myperformstepdelegate(this.progressbar1_performstep));
            }

            DNFI += "\r\n";
            DNFI += "\r\n";

            
            sw.Write(DNFI);
            sw.Flush();
        }

        /// <summary>
        /// For each item, it reads the filename node's rootkey and pathkey attributes and opens
        /// that registry key. It then reads the folder from the key's Path value and appends the
        /// file name, a tab and the product and file versions. Any failure, including an unknown
        /// root name that leaves rk null, appends a fixed error text and moves on to the next item.
        /// </summary>
        private void CollectFLRLA(XmlNode ClassSubElement, StreamWriter sw)
        {
            string FileName = "";
            
            FLRLA = "";
            FLRLA += "\r\n";
            FLRLA += "==============================================================================\r\n";
            FLRLA += "File Versions\r\n";
            FLRLA += "==============================================================================\r\n";
            FLRLA += "\r\n";
            
            foreach (XmlNode SubNode in ClassSubElement.SelectNodes("item"))
            {
                try
                {
                    FileName = SubNode.SelectSingleNode("filename").InnerText;;
                    string FilePathKey = SubNode.SelectSingleNode("filename").Attributes["pathkey"].Value;
                    RegistryKey rk = null;

                    switch(SubNode.SelectSingleNode("filename").Attributes["rootkey"].Value)
                    {
                        case ("HKEY_LOCAL_MACHINE"):
                            rk = Registry.LocalMachine.OpenSubKey(FilePathKey);
                            break;

                        case ("HKEY_CLASSES_ROOT"):
                            rk = Registry.ClassesRoot.OpenSubKey(FilePathKey);
                            break;

                        case ("HKEY_CURRENT_USER"):
                            rk = Registry.CurrentUser.OpenSubKey(FilePathKey);
                            break;

                        case ("HKEY_USERS"):
                            rk = Registry.Users.OpenSubKey(FilePathKey);
                            break;

                        case ("HKEY_CURRENT_CONFIG"):
                            rk = Registry.CurrentConfig.OpenSubKey(FilePathKey);
                            break;
                    }

                    // The key must hold a value named Path; if it does not, GetValue returns null
                    // and ToString throws into the catch.
                    string FilePath = rk.GetValue("Path").ToString();
                    
                    FLRLA += FileName + "\t";
                    FLRLA += getVersionInformation(FilePath + "\\" + FileName);

                    this.Invoke(new myperformstepdelegate(this.progressbar1_performstep));
                }
                catch
                {
                    FLRLA += "An Error occured when trying to obtain the version of file";
                }
            }

            FLRLA += "\r\n";
            FLRLA += "\r\n";

            
            sw.Write(FLRLA);
            sw.Flush();
        }
   
        /// <summary>
        /// For each item, it writes the appName text, then runs every cmdlet child in a runspace
        /// that has the snap-in named below loaded. It lists each result object's members whose
        /// names do not begin with get, set, tostring or equals, ignoring case, and whose value is
        /// not null. Each listed member is written as a name padded to 46 characters and its value.
        /// </summary>
        private void CollectPSI(XmlNode ClassSubElement, StreamWriter sw)
        {
            PSI = "";
            PSI += "\r\n";
            PSI += "==============================================================================\r\n";
            PSI += "Application Information\r\n";
            PSI += "==============================================================================\r\n";
            PSI += "\r\n";

            foreach (XmlNode SubNode in ClassSubElement.SelectNodes("item"))
            {
                try
                {
                    PSI += "\r\n";
                    PSI += SubNode.SelectSingleNode("appName").InnerText;
                    PSI += "\r\n\r\n";
                    foreach (XmlNode CmdletNode in SubNode.SelectNodes("cmdlet"))
                    {
                        RunspaceConfiguration rc = RunspaceConfiguration.Create();
                        PSSnapInException warning;
                        // If adding the snap-in throws, the outer catch records one error and
                        // skips the rest of this item's cmdlets. A returned warning instead skips
                        // only this cmdlet, and silently.
                        rc.AddPSSnapIn("Microsoft.Exchange.Management.PowerShell.Admin", out warning);
                        if (warning == null)
                        {
                            RunspaceInvoke space = new RunspaceInvoke(rc);
                            try
                            {
                                Collection<PSObject> myCollection;
                                IList errors;
                                // Non-terminating errors land in the errors list, which is not
                                // written out; only the returned objects are listed.
                                myCollection = space.Invoke(CmdletNode.InnerText, null, out errors);
                                foreach (PSObject result in myCollection)
                                {
                                    // A second enumerator over the same Members is advanced in
                                    // step with the foreach, so psInfo is always the same member
                                    // as info.
                                    System.Collections.IEnumerator enumerator = result.Members.GetEnumerator();
                                    foreach (PSMemberInfo info in result.Members)
                                    {
                                        enumerator.MoveNext();
                                        PSMemberInfo psInfo = (PSMemberInfo)enumerator.Current;

                                        // The prefix test also drops properties whose names merely
                                        // begin with those letters. For example, a property named
                                        // Settings starts with set and is not listed.
                                        if (!(psInfo.Name.ToString().StartsWith("get", StringComparison.InvariantCultureIgnoreCase) ||
                                              psInfo.Name.ToString().StartsWith("set", StringComparison.InvariantCultureIgnoreCase) ||
                                              psInfo.Name.ToString().StartsWith("tostring", StringComparison.InvariantCultureIgnoreCase) ||
                                              psInfo.Name.ToString().StartsWith("equals", StringComparison.InvariantCultureIgnoreCase)) &&
                                            (psInfo.Name != null && psInfo.Value != null))
                                        {
                                            StringBuilder psInfoValue = new StringBuilder();
                                            //Check if the psInfo value is a type of collection so we can loop to all possible items
                                            //for example the identity parameter give as result collection with ExchangeTenant.Name and cn parameters
                                            if (psInfo.Value is IEnumerable)
                                            {
                                                // A string is itself IEnumerable, so it is walked
                                                // character by character and rebuilt unchanged, for
                                                // example a, b, c giving abc. Other collections have
                                                // their items joined with no separator.
                                                IEnumerable innerResults = psInfo.Value as IEnumerable;
                                                foreach (object obj in innerResults)
                                                {
                                                    psInfoValue.Append(obj.ToString());
                                                }
                                            }
                                            else
                                                psInfoValue.Append(psInfo.Value.ToString());

                                            PSI += String.Format("[{0,-46}] :: [{1}]\r\n", psInfo.Name, psInfoValue.ToString());
                                        }
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                PSI += "An Error Occured when trying to execute Powershell command \r\n"; 
                            }
                        }
                    }
                }
                catch
                {
                    PSI += "An Error Occured when trying to execute Powershell command";
                }

                // One step per item, even when its cmdlets failed.
                this.Invoke(new myperformstepdelegate(this.progressbar1_performstep));
            }
            PSI += "\r\n";
            PSI += "\r\n";
                
            
            sw.Write(PSI);
            sw.Flush();
            
         }
        
        #endregion

        #region Utility functions

        // recursive function for an ADSI object and it's descendants
        private void DumpADSIData(DirectoryEntry direntry, ref string OutputInformation, int TabLevel, bool Recursive)
        {
            // Builds a pad of TabLevel spaces as a composite format. For example, TabLevel 5 gives
            // {0,-5}, which pads the empty argument to five spaces. TabLevel 0 gives {0,-0}, which
            // adds nothing.
            string TabLevelFormat = String.Format("{{0,-{0}}}", TabLevel);

            // Reading Name binds the entry. A binding error is thrown here, outside the try, so it
            // reaches the caller.
            OutputInformation += String.Format(TabLevelFormat + "[{1}]\r\n", "", direntry.Name); ;

            try
            {
                foreach (string key in direntry.Properties.PropertyNames)
                {
                    // Each property name is padded to 32 characters and followed by its values in
                    // turn, each preceded by a dash, all on one line.
                    OutputInformation += String.Format(TabLevelFormat + "     {1,-32}", "", key);
                    foreach (object val in direntry.Properties[key])
                    {
                        OutputInformation += String.Format(" - {0}", val.ToString());
                    }
                    OutputInformation += String.Format("\r\n");
                }
            }
            catch (Exception)
            {
                // A failure while reading properties ends the property list for this entry only;
                // children are still visited below.
                OutputInformation += String.Format(TabLevelFormat + "     [n/a]\r\n");
            }

            if (Recursive)
            {
                foreach (DirectoryEntry childEntry in direntry.Children)
                {
                    OutputInformation += "\r\n";
                    // Each child level is indented five more spaces, and TabLevel is restored
                    // after each child so that all siblings share the same indent.
                    TabLevel += 5;
                    DumpADSIData(childEntry, ref OutputInformation, TabLevel, Recursive);
                    TabLevel -= 5;
                }
            }
        }

        // recursive function for listing the contents of a directory
        private void RecursiveFileListing(string SourcePath, bool Recursive, ref string OutputInformation)
        { 
            try
            {
                OutputInformation += String.Format("{0}\r\n\r\n", SourcePath);

                DirectoryInfo Folder = new DirectoryInfo(SourcePath);

                DirectoryInfo[] DirList = Folder.GetDirectories();
                FileInfo[] FileList = Folder.GetFiles();

                foreach (DirectoryInfo Dir in DirList)
                {
					// Counts only the immediate children of each subfolder. An access error here
					// ends the whole folder's listing through the outer catch.
					OutputInformation += String.Format("\t{0,-48} - {1,6} dirs {2,6} files - ", Dir.Name, Dir.GetDirectories().Length, Dir.GetFiles().Length);

                    if ((Dir.Attributes & FileAttributes.Archive) == FileAttributes.Archive)
                    {
                        OutputInformation += "A";
                    }
                    else
                    {
                        OutputInformation += " ";
                    }

                    if ((Dir.Attributes & FileAttributes.Compressed) == FileAttributes.Compressed)
                    {
                        OutputInformation += "C";
                    }
                    else
                    {
                        OutputInformation += " ";
                    }

                    if ((Dir.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
                    {
                        OutputInformation += "D";
                    }
                    else
                    {
                        OutputInformation += " ";
                    }

                    if ((Dir.Attributes & FileAttributes.Encrypted) == FileAttributes.Encrypted)
                    {
                        OutputInformation += "E";
                    }
                    else
                    {
                        OutputInformation += " ";
                    }

                    if ((Dir.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden)
                    {
                        OutputInformation += "H";
                    }
                    else
                    {
                        OutputInformation += " ";
                    }

                    if ((Dir.Attributes & FileAttributes.Normal) == FileAttributes.Normal)
                    {
                        OutputInformation += "N";
                    }
                    else
                    {
                        OutputInformation += " ";
                    }

                    if ((Dir.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                    {
                        OutputInformation += "R";
                    }
                    else
                    {
                        OutputInformation += " ";
                    }

                    if ((Dir.Attributes & FileAttributes.System) == FileAttributes.System)
                    {
                        OutputInformation += "S";
                    }
                    else
                    {
                        OutputInformation += " ";
                    }

                    if ((Dir.Attributes & FileAttributes.Temporary) == FileAttributes.Temporary)
                    {
                        OutputInformation += "T";
                    }
                    else
                    {
                        OutputInformation += " ";
                    }

					string PassStr = "";
					// The path is quoted so that names with spaces reach cacls as one argument.
					string CMDStr = this.CallCommandLine("cacls", "\"" + Dir.FullName + "\"");
					CMDStr = CMDStr.ToLower();
					// Both the output and the path are lowercased first, so the replacement
					// matches regardless of case. The path on the first line becomes 15 spaces of
					// indent.
					CMDStr = CMDStr.Replace(Dir.FullName.ToLower(),"               ");
		            
					if (CMDStr.Length > 0)
					{
						PassStr = CMDStr;
						// Translates cacls permission letters into words. The ")x" forms are
						// handled before the inheritance markers are expanded: for (oi)(ci)f, ")f"
						// gives "(oi)(ci) [Full Control] " and the markers are expanded
						// afterwards. In the reverse order, the f would no longer follow a ")" and
						// would stay a bare letter.
						PassStr = PassStr.Replace(":n"," [None] ");
						PassStr = PassStr.Replace(":r"," [Read] ");
						PassStr = PassStr.Replace(":w"," [Write] ");
						PassStr = PassStr.Replace(":c"," [Change] ");
						PassStr = PassStr.Replace(":f"," [Full Control] ");
						PassStr = PassStr.Replace(")n",") [None] ");
						PassStr = PassStr.Replace(")r",") [Read] ");
						PassStr = PassStr.Replace(")w",") [Write] ");
						PassStr = PassStr.Replace(")c",") [Change] ");
						PassStr = PassStr.Replace(")f",") [Full Control] ");
						PassStr = PassStr.Replace("(oi)"," (Object Inherit) ");
						PassStr = PassStr.Replace("(ci)"," (Container Inherit) ");
						PassStr = PassStr.Replace("(io)"," (Inherit Only) ");

						// A run of spaces as wide as the full path, matching the indent the
						// existing loop below shortens.
						string nullStr = "";
						for(int i = 0; i < Dir.FullName.Length; i++)
						{
							nullStr = nullStr + " ";
						}

						int TestA;
						// Each continuation indent, as wide as the full path, is cut down by path
						// length minus 15, leaving 15 spaces to match the first line; for a
						// 40-character path, 25 spaces are removed each time.
						// Only a path longer than 15 characters is cut: for a shorter one Remove would take
						// nothing (and loop forever) or a negative count.
						while (nullStr.Length > 15 && (TestA = PassStr.IndexOf(nullStr)) > -1) 
						{
							PassStr = PassStr.Remove(TestA,(nullStr.Length - 15));
						}

						OutputInformation += "\r\n";
						OutputInformation += PassStr;
					}
					else
					{
						OutputInformation += "\r\n";
					}
				}
				// A blank line separates the folder block from the file block only when there are
				// folders.
				if (DirList.Length > 0)
				{
					OutputInformation += "\r\n";
				}

				foreach (FileInfo File in FileList)
                {
					// Sizes are right-aligned in 18 characters, wide enough for any file length
					// without shifting the columns.
					OutputInformation += String.Format("\t{0,-48} - {1,18} bytes - ", File.Name, File.Length);

                    if ((File.Attributes & FileAttributes.Archive) == FileAttributes.Archive)
                    {
                        OutputInformation += "A";
                    }
                    else
                    {
                        OutputInformation += " ";
                    }

                    if ((File.Attributes & FileAttributes.Compressed) == FileAttributes.Compressed)
                    {
                        OutputInformation += "C";
                    }
                    else
                    {
                        OutputInformation += " ";
                    }

                    if ((File.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
                    {
                        OutputInformation += "D";
                    }
                    else
                    {
                        OutputInformation += " ";
                    }

                    if ((File.Attributes & FileAttributes.Encrypted) == FileAttributes.Encrypted)
                    {
                        OutputInformation += "E";
                    }
                    else
                    {
                        OutputInformation += " ";
                    }

                    if ((File.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden)
                    {
                        OutputInformation += "H";
                    }
                    else
                    {
                        OutputInformation += " ";
                    }

                    if ((File.Attributes & FileAttributes.Normal) == FileAttributes.Normal)
                    {
                        OutputInformation += "N";
                    }
                    else
                    {
                        OutputInformation += " ";
                    }

                    if ((File.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                    {
                        OutputInformation += "R";
                    }
                    else
                    {
                        OutputInformation += " ";
                    }

                    if ((File.Attributes & FileAttributes.System) == FileAttributes.System)
                    {
                        OutputInformation += "S";
                    }
                    else
                    {
                        OutputInformation += " ";
                    }

                    if ((File.Attributes & FileAttributes.Temporary) == FileAttributes.Temporary)
                    {
                        OutputInformation += "T";
                    }
                    else
                    {
                        OutputInformation += " ";
                    }
					// The short date and time use the current culture's formats.
					OutputInformation += String.Format(" - {0} {1}", File.LastWriteTime.ToShortDateString(), File.LastWriteTime.ToShortTimeString());

					OutputInformation += " - " + getVersionInformation(File.FullName);

					string PassStr = "";
					string CMDStr = this.CallCommandLine("cacls", "\"" + File.FullName + "\"");
					CMDStr = CMDStr.ToLower();
					CMDStr = CMDStr.Replace(File.FullName.ToLower(),"               ");
		            
					if (CMDStr.Length > 0)
					{
						PassStr = CMDStr;
						PassStr = PassStr.Replace(":n"," [None] ");
						PassStr = PassStr.Replace(":r"," [Read] ");
						PassStr = PassStr.Replace(":w"," [Write] ");
						PassStr = PassStr.Replace(":c"," [Change] ");
						PassStr = PassStr.Replace(":f"," [Full Control] ");
						PassStr = PassStr.Replace(")n",") [None] ");
						PassStr = PassStr.Replace(")r",") [Read] ");
						PassStr = PassStr.Replace(")w",") [Write] ");
						PassStr = PassStr.Replace(")c",") [Change] ");
						PassStr = PassStr.Replace(")f",") [Full Control] ");
						PassStr = PassStr.Replace("(oi)"," (Object Inherit) ");
						PassStr = PassStr.Replace("(ci)"," (Container Inherit) ");
						PassStr = PassStr.Replace("(io)"," (Inherit Only) ");

						string nullStr = "";
						for(int i = 0; i < File.FullName.Length; i++)
						{
							nullStr = nullStr + " ";
						}

						int TestA;
						// Only a path longer than 15 characters is cut: for a shorter one Remove would take
						// nothing (and loop forever) or a negative count.
						while (nullStr.Length > 15 && (TestA = PassStr.IndexOf(nullStr)) > -1) 
						{
							PassStr = PassStr.Remove(TestA,(nullStr.Length - 15));
						}

						OutputInformation += "\r\n";
						OutputInformation += PassStr;
					}
					else
					{
						OutputInformation += "\r\n";
					}
				}
				if (FileList.Length > 0)
                {
					OutputInformation += "\r\n";
				}

                // Only subfolders holding at least one file or folder are descended into; empty
                // ones appear in the listing but produce no block of their own.
                if (Recursive)
                {
                    foreach (DirectoryInfo Dir in DirList)
                    {
                        if ((Dir.GetFiles().Length > 0) || (Dir.GetDirectories().Length > 0))
                        {
                            RecursiveFileListing(Dir.FullName, Recursive, ref OutputInformation);
                        }
                    }
                }
            }
            catch (Exception)
            {
                OutputInformation += String.Format("Failed to get file listing.\r\n");
            }
        }

        /// <summary>
        /// Returns the product and file versions, each left-aligned in 22 characters with a dash
        /// between, 48 characters in all. A file without version data gives empty fields padded to
        /// the same width. On any exception, such as a missing file, a fixed string padded to 48
        /// characters is returned instead, so the columns after it stay aligned.
        /// </summary>
        public string getVersionInformation(string FilePath)
        {
            try
            {
                FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(FilePath);
                return (string.Format("{0,-22} - {1,-22} ", fvi.ProductVersion, fvi.FileVersion));
            }
            catch (Exception)
            {
                return (string.Format("{0,-48}", "6"));
            }
        }

        /// <summary>
        /// rk must not be null, since reading rk.Name throws otherwise. Each value is written as a
        /// name padded to 32 characters and its ToString() text; a byte array value, for example,
        /// shows its type name. A null value shows No Value. With Recursively set, subkeys are
        /// listed depth-first. A subkey that cannot be opened throws out of the whole call, so the
        /// caller gets no partial listing.
        /// </summary>
        public string getKeyListing(RegistryKey rk, bool Recursively)
        {
            string OutputInformation = "";

            OutputInformation += String.Format("[{0}]\r\n\r\n", rk.Name);

            int LoopCount = 0;
            string[] ValueNames = rk.GetValueNames();
            for (LoopCount = 0; LoopCount < ValueNames.Length; LoopCount++)
            {
                string Value = "No Value";
                if (rk.GetValue(ValueNames[LoopCount]) != null)
                {
                    Value = rk.GetValue(ValueNames[LoopCount]).ToString();
                }
                OutputInformation += String.Format("{0,-32} :: {1}\r\n", ValueNames[LoopCount],Value);
            }

            OutputInformation += "\r\n";

            if (Recursively)
            {
                string[] SubKeys = rk.GetSubKeyNames();
                for (LoopCount = 0; LoopCount < SubKeys.Length; LoopCount++)
                {
                    // OpenSubKey opens the subkey read-only; a subkey that is missing or denied
                    // makes the recursive call throw.
                    OutputInformation += getKeyListing(rk.OpenSubKey(SubKeys[LoopCount]), Recursively);
                }
            }

            return (OutputInformation);
        }

        // File copy function
        public string FileCopy(string s, string d, bool over)
        {
            string RetVal = "";
            try
            {
                System.IO.File.Copy(s, d, over);
                RetVal = String.Format("{0} copied.\r\n", s);
            }
            catch (Exception e)
            {
                RetVal = String.Format("{0} failed. {1}\r\n", s, e);
            }
            return RetVal;
        }

        /// <summary>
        /// PerformClick raises WizardNext again; by now WorkerThreadFinished is true, so that
        /// handler appends the user text and lets the wizard advance.
        /// </summary>
        private void ClickTheNextButton() 
        {
            WizardSheet ws = (WizardSheet)(ParentForm);
            ws.NextButton.PerformClick();
        }

        /// <summary>
        /// Validation is off, but entity references declared in the file's DTD are expanded, so the
        /// configuration can use entities in its values.
        /// </summary>
        private XmlDocument ReadXmlFile(string Filename)
        {
            XmlValidatingReader xtr = new XmlValidatingReader(new XmlTextReader(Filename));
            xtr.ValidationType = ValidationType.None;
            xtr.EntityHandling = EntityHandling.ExpandEntities;

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(xtr);  
            return (xmlDoc);
        }

        /// <summary>
        /// Runs the program without the shell and returns everything it writes to standard output.
        /// ReadToEnd blocks until the program closes its output. Standard error is not captured. If
        /// the program cannot be started, a message naming the command and its arguments is
        /// returned instead, so callers always get text.
        /// </summary>
        private string CallCommandLine(string Command, string Arguments)
        {
            string fResults = "";

            try
            {
                Process qProcess = new Process();

                qProcess.StartInfo.CreateNoWindow = true;
                qProcess.StartInfo.FileName = Command;
                qProcess.StartInfo.Arguments = Arguments;
                // Output redirection requires UseShellExecute to be false, so the command is found
                // as the process API finds it, not through file associations.
                qProcess.StartInfo.UseShellExecute = false;
                qProcess.StartInfo.RedirectStandardOutput = true;
                qProcess.Start();

                fResults = qProcess.StandardOutput.ReadToEnd();
                qProcess.Close();
            }
            catch (Exception)
            {
                fResults = "Command line failed to execute:" + Environment.NewLine;
                fResults += "Command: " + Command + Environment.NewLine;
                fResults += "Arguments: " + Arguments + Environment.NewLine;
                fResults += Environment.NewLine;
            }

            return (fResults);
        }

        /// <summary>
        /// Runs on the UI thread from WizardNext once collection is done. It appends the user's
        /// free text as the last section of the report, after all collector sections.
        /// </summary>
        private void FillTheOutputString()
        {
            using (System.IO.StreamWriter sw = System.IO.File.AppendText(LocalWizardGlobalData.SupportFolderPath + "\\troubleshooter.txt"))
            {
                string Output = "";

                Output += "\r\n";
				Output += "==============================================================================\r\n";
				Output += "User Provided Information\r\n";
				Output += "==============================================================================\r\n";
				Output += "\r\n";
                Output += txtMoreInformation.Text;
				Output += "\r\n";

				sw.Write(Output);
                sw.Flush();
                sw.Close();
            }            
        }
        #endregion
    }
}
