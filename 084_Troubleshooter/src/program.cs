/*
 * Starts a Windows Forms troubleshooting wizard after three setup steps: recreating an empty
 * "support" folder under the current directory, reading two registry key paths from
 * troublecfg.xml, and reading install paths from those keys. Each step sets its own flag and shows
 * a localized error box if it fails, but the later steps still run. The wizard starts only when
 * all three flags are true. One GlobalData object holds the resource manager, the paths and the
 * product key, and it is passed by ref to the question manager and the pages. An optional "lang"
 * command-line switch picks the wizard's culture.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Security.Principal;
using System.Resources;
using System.Xml;
using Microsoft.Win32;

using Wizard.UI;
using LANDETRO.Common.Win.Localization;
using ProductSpecific;
using Troubleshooter;


namespace Troubleshooter
{
    public class program
    {
        /// <summary>
        /// Windows Forms needs a single-threaded apartment on the UI thread, and this attribute
        /// gives that apartment to Main.
        /// </summary>
        [STAThread]

        private static void Main(string[] args)
        {
            // This call only takes effect for controls created after it, so it comes before any
            // form is built.
            Application.EnableVisualStyles();


            // create the GlobalData object to easily retrieve global settings
            GlobalData GlobalObject = new GlobalData();


            GlobalObject.MyAssembly = System.Reflection.Assembly.GetExecutingAssembly();
            // All message and caption text below is looked up by key in the
            // "Troubleshooter.resources" resources of this assembly.
            GlobalObject.MyManager = new ResourceManager("Troubleshooter.resources", GlobalObject.MyAssembly);
            
            // The paths here come from the process's current directory, not the executable's
            // location, so the working directory decides where the support folder and
            // troublecfg.xml are.
            GlobalObject.TroubleShooterPath = Environment.CurrentDirectory;
            
            GlobalObject.SupportFolderPath = GlobalObject.TroubleShooterPath + Path.DirectorySeparatorChar + "support";
        
            bool boolSupportFolder = false;

            try
            {
                if (Directory.Exists(GlobalObject.SupportFolderPath))
                {
                    // remove any attributes that may prevent deleting the folder
                    try
                    {
                        // attrib clears the read-only and hidden flags on every file and subfolder
                        // (/S /D), because a recursive Directory.Delete fails on read-only
                        // entries.
                        Process p = new Process();
                        p.StartInfo.CreateNoWindow = true;
                        p.StartInfo.FileName = "attrib";
                        p.StartInfo.Arguments = "-r -h \"" + GlobalObject.SupportFolderPath + Path.DirectorySeparatorChar + "*.*\" /S /D";
                        p.StartInfo.UseShellExecute = false;
                        p.StartInfo.RedirectStandardOutput = true;
                        p.Start();
                        // Reading the output to its end makes the code wait until attrib has
                        // finished before the folder is deleted.
                        p.StandardOutput.ReadToEnd();
                        p.Close();
                    }
                    catch (Exception) { }
                    
                    // This delete runs even if attrib failed. If it throws, the outer catch
                    // reports that the support folder is not free.
                    Directory.Delete(GlobalObject.SupportFolderPath, true);
                }

                // The folder is recreated empty, so each run starts without files left from an
                // earlier run.
                Directory.CreateDirectory(GlobalObject.SupportFolderPath);

                boolSupportFolder = true;
            }
            catch (Exception)
            {                
                LANDETRO.Common.Win.Localization.MessageBox.Show(null, GlobalObject.MyManager.GetString("Support Folder Not Free"),
                                    GlobalObject.MyManager.GetString("Wizard Heading"), MessageBoxButtons.OK,
                                    MessageBoxIcon.Error);
            }

            bool boolXMLLoaded = false;
            string strProductKey = "";
            string strSuiteKey = "";

            try
            {
                // The relative file name resolves against the current directory, like the support
                // path.
                XmlTextReader textReader = new XmlTextReader("troublecfg.xml");
                // With the resolvers set to null, no external DTDs or resources are fetched while
                // the document loads. Entities are still expanded inline.
                textReader.XmlResolver = null;
                XmlValidatingReader xmlReader = new XmlValidatingReader(textReader);
                xmlReader.XmlResolver = null;
                xmlReader.ValidationType = ValidationType.None;
                xmlReader.EntityHandling = EntityHandling.ExpandEntities;

                XmlDocument xmlConfigDoc = new XmlDocument();
                xmlConfigDoc.XmlResolver = null;
                xmlConfigDoc.Load(xmlReader);
                
                // If the node is missing, SelectSingleNode returns null, and reading InnerText
                // then throws. The catch turns that into the XML load error.
                strProductKey = xmlConfigDoc.SelectSingleNode("//Classes//usekey").InnerText;
                strSuiteKey = xmlConfigDoc.SelectSingleNode("//Classes//suitekey").InnerText;

                // An 8-byte IntPtr means a 64-bit process, where 32-bit programs keep their keys
                // under Wow6432Node. For example, "SOFTWARE\X" becomes "SOFTWARE\Wow6432Node\X",
                // and every occurrence of "SOFTWARE" is replaced.
                if (IntPtr.Size.ToString() == "8")
                {
                    // Running on a 64 bit system
                    strProductKey = strProductKey.Replace("SOFTWARE", @"SOFTWARE\Wow6432Node");
                    strSuiteKey = strSuiteKey.Replace("SOFTWARE", @"SOFTWARE\Wow6432Node");
                }

                boolXMLLoaded = true;
            }
            catch (Exception)
            {
                LANDETRO.Common.Win.Localization.MessageBox.Show(null, GlobalObject.MyManager.GetString("XML Configuration Load Error"),
                                    GlobalObject.MyManager.GetString("Wizard Heading"), MessageBoxButtons.OK,
                                    MessageBoxIcon.Error);
            }

            bool boolProductPath = false;

            try
            {
                // If the key is missing, OpenSubKey returns null, and the next line throws. A
                // missing "path" value also throws, because GetValue returns null. Both cases end
                // in the "Product Not Installed" message.
                RegistryKey regKey = Registry.LocalMachine.OpenSubKey(strProductKey);

                GlobalObject.ProductPath = regKey.GetValue("path").ToString();

                // This adds a trailing separator so file names can be appended directly. For
                // example, "C:\App" becomes "C:\App\".
                if (!GlobalObject.ProductPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    GlobalObject.ProductPath += "\\";
                }

                regKey = Registry.LocalMachine.OpenSubKey(strSuiteKey);

                GlobalObject.SuitePath = regKey.GetValue("path").ToString();

                if (!GlobalObject.SuitePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    GlobalObject.SuitePath += "\\";
                }

                boolProductPath = true;
            }
            catch (Exception)
            {
                LANDETRO.Common.Win.Localization.MessageBox.Show(null, GlobalObject.MyManager.GetString("Product Not Installed"),
                                    GlobalObject.MyManager.GetString("Wizard Heading"), MessageBoxButtons.OK,
                                    MessageBoxIcon.Error);
            }

            // run the wizard
            if (boolSupportFolder && boolXMLLoaded && boolProductPath)
            {
                // add support for localization
                string cultureName = String.Empty;
                // This call runs before WizardSheet is constructed with
                // GlobalObject.ProductRegKey.
                ProductSpecific.QuestionsManager.GetProductKey(ref GlobalObject);

                if (args != null && args.Length > 0)
                {
                    // Each switch loses its leading '/' or '-' characters and is lowercased. The
                    // next argument becomes its value unless that argument is itself a switch. For
                    // example, "/LANG de-DE -v" gives lang="de-DE" and v="".
                    Dictionary<string, string> arguments = new Dictionary<string, string>();
                    string value = string.Empty;
                    for (int count = 0; count < args.Length; count++)
                    {
                        if (args[count].StartsWith("/") || args[count].StartsWith("-"))
                        {
                            string key = args[count].TrimStart(new char[] { '/', '-' }).ToLower();
                            value = string.Empty;
                            if (count + 1 < args.Length)
                            {
                                if (args[count + 1].StartsWith("/") || args[count + 1].StartsWith("-"))
                                {
                                    value = string.Empty;
                                }
                                else
                                {
                                    value = args[count + 1];
                                    count++;
                                }
                            }
                            // Dictionary.Add throws ArgumentException when the same switch appears
                            // twice.
                            arguments.Add(key, value);
                        }
                        else
                        {
                            // This exception is not caught, so a token that is not a switch ends
                            // the program before any window opens.
                            throw new ArgumentException(
                                string.Format("Invalid input parameter '{0}' in command line arguments.",
                                args[count]));
                        }
                    }
                    if (arguments.ContainsKey("lang"))
                    {
                        cultureName = arguments["lang"];
                        // en-US is compared ignoring case and needs no support check. Any other
                        // name is checked with the localization provider.
                        if (String.Compare(cultureName, "en-US", StringComparison.CurrentCultureIgnoreCase) != 0)
                        {
                            // if a culture is not the American English (en-US) we have to check if that culture is supported
                            CultureInfo culture = LocalizationProvider.IsSupportedCultureName(cultureName, ".");
                            if (culture == null)
                            {
                                // if not, display a message to the user
                                LANDETRO.Common.Win.Localization.MessageBox.Show(null, string.Format("Culture '{0}' is not supported.\nThe default locale will be loaded.", cultureName), "L10n");
                                // An empty culture name makes the wizard load its default locale.
                                cultureName = string.Empty;
                            }
                        }
                    }
                }

                // Create the Wizard sheet and add pages to it
                WizardSheet wizardSheet = new WizardSheet(cultureName, GlobalObject.ProductRegKey);

                wizardSheet.Text = GlobalObject.MyManager.GetString("Wizard Heading");
                // The resource object is cast straight to Icon, so the "Application Icon" entry
                // must hold an Icon.
                wizardSheet.Icon = (Icon)GlobalObject.MyManager.GetObject("Application Icon");

                // The pages go on in a fixed order: welcome, then each question page in the order
                // the manager lists them, then system information, then the completion page.
                QuestionsManager QuestionManager = new QuestionsManager(ref GlobalObject);

                wizardSheet.Pages.Add(new WelcomePage(ref GlobalObject));
                foreach (InternalWizardPage QuestionPage in QuestionManager.QuestionPages)
                {
                    wizardSheet.Pages.Add(QuestionPage);
                }
                wizardSheet.Pages.Add(new SystemInformation(ref GlobalObject));
                wizardSheet.Pages.Add(new CompletePage(ref GlobalObject));

                // The button captions are set after the pages are added, from the same resource
                // manager as the title.
                wizardSheet.BackButton.Text = GlobalObject.MyManager.GetString("Back Button");
                wizardSheet.NextButton.Text = GlobalObject.MyManager.GetString("Next Button");
                wizardSheet.FinishButton.Text = GlobalObject.MyManager.GetString("Finish Button");
                wizardSheet.CancelButton.Text = GlobalObject.MyManager.GetString("Cancel Button");

                // Open the Wizard
                Application.Run(wizardSheet);
            }
            
        }
    }   
}
