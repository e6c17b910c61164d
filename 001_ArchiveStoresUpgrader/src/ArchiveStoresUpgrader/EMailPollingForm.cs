using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Diagnostics;

using BradaTro.CS;
using BradaTro.Ada.Security;

namespace ArchiveStoresUpgrader
{
    /// <summary>
    /// This form is displayed in cases when no active email polling sources are detected
    /// It allows the user to select one or more sources for the bulk schema upgrade operation
    /// </summary>
    public partial class EMailPollingForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Instantiates a new instance of EmailPollingForm
        /// </summary>
        /// <param name="serverDetails">a list of activeservers</param>
        /// <param name="userDomainCreds">the credentials of the domain user launching this tool</param>
        public EMailPollingForm(Dictionary<int, ServerDetails> serverDetails, Credentials userDomainCreds)
        {
            // The same dictionary and ServerDetails objects are kept, so Active flags set on
            // confirmation are also seen by the caller.
            serverDetailsDict = serverDetails;
            domainCredentials = userDomainCreds;
            InitializeComponent();
            // Runs after InitializeComponent, because the provider and the controls it localizes
            // must exist first.
            localizationProvider.ApplyCulture();
        }

        /// <summary>
        /// loads the configuration
        /// </summary>
        /// <param name="sender">the sender</param>
        /// <param name="e">the event data</param>
        private void EMailPollingForm_Load(object sender, EventArgs e)
        {
            PopulateList();
        }

        /// <summary>
        /// Adds the servers to the list for the user to select/deselect them
        /// </summary>
        private void PopulateList()
        {
            try
            {
                string mailbox;
                System.Windows.Forms.ListViewItem item;

                foreach (KeyValuePair<int, ServerDetails> kvpServerDetails in serverDetailsDict)
                {
                    // Reset for each entry so no value carries over from the previous source.
                    mailbox = string.Empty;

                    if (kvpServerDetails.Value.Type == LocationType.ExOleDb)
                    {
                        mailbox = kvpServerDetails.Value.MailBox;
                    }
                    else
                    {
                        // For non-Exchange sources the shown name is the data source name up to
                        // its last '-', for example "abc-def-1" becomes "abc-def". A name with no
                        // '-' makes Remove throw, and that ends the whole population loop.
                        mailbox = kvpServerDetails.Value.DataSourceName.Remove(kvpServerDetails.Value.DataSourceName.LastIndexOf('-'));
                    }

                    item = new System.Windows.Forms.ListViewItem(mailbox);
                    // Every source starts ticked, so confirming without changes activates all of
                    // them.
                    item.Checked = true;
                    // The dictionary key is kept in Tag so a checked row can be mapped back to its
                    // entry on confirmation.
                    item.Tag = kvpServerDetails.Key;

                    item.SubItems.Add(kvpServerDetails.Value.ServerName);

                    lstServers.Items.Add(item);
                }
            }
            catch (Exception ex)
            {
                // Rows added before the failure stay in the list. Later entries are not shown.
                LANDETRO.Common.Win.Localization.MessageBox.Show(this,
                    Properties.Resources.MessageErrorPopulatingServerList,
                    "Archive Store Bulk Schema Upgrader",
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Error);

                Trace.WriteLine(string.Format("Error - PopulateList: {0}", ex.Message), "Archive Store Bulk Schema Upgrader");
            }   
        }

        /// <summary>
        /// captures the user selection of data sources to upgrade
        /// Displays the server upgrader form after the sources are selected
        /// </summary>
        /// <param name="sender">the sender</param>
        /// <param name="e">the event data</param>
        private void btnYes_Click(object sender, EventArgs e)
        {
            try
            {
                //Is there any server list?
                if (lstServers.CheckedItems.Count != 0)
                {
                    //go through the selected items and set their state
                    for (int i = 0; i <= lstServers.CheckedItems.Count - 1; i++)
                    {
                        int key = (int)lstServers.CheckedItems[i].Tag;
                        // Only sets Active to true. Unchecked entries keep whatever Active value
                        // they already had.
                        serverDetailsDict[key].Active = true;
                    }
                }

                //Save active state in the datasources.configurationdetails
                this.SaveActive(serverDetailsDict);
            }
            catch (Exception ex)
            {
                // Only traced here. SaveActive shows its own error message.
                Trace.WriteLine(string.Format("Error - btnYes_Click: {0}", ex.Message), "Archive Store Bulk Schema Upgrader");
            }
            finally
            {
                // The form closes whether or not the save succeeded.
                Close();
            }

        }

        /// <summary>
        /// Closes the form
        /// </summary>
        /// <param name="sender">the sender</param>
        /// <param name="e">the event data</param>
        private void btnNo_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Save active state in the datasources.configurationdetails
        /// </summary>
        /// <param name="serverDetails">a list of servers to persist the new active state on</param>
        private void SaveActive(Dictionary<int, ServerDetails> serverDetails)
        {
            // Stays null when no impersonation happened, so the finally block knows whether to
            // revert.
            WindowsImpersonationContext cleanupBackOut = null;
            try
            {
                // Without credentials the save runs as the process identity.
                if (domainCredentials != null)
                {
                    //use the credentials for the currently logged in user to impersonate the user
                    AdaFormsIdentity userIdentity = new AdaFormsIdentity(domainCredentials.User, domainCredentials.Password);
                    cleanupBackOut = userIdentity.ImpersonateUser();
                }

                // Taken after impersonation, so the call context carries the impersonated user
                // rather than the process user.
                AdaIdentity identityContext = new AdaWindowsIdentity(WindowsIdentity.GetCurrent());

                // The call context is disposed before the finally block reverts impersonation.
                using (AdaCallContext callContext = identityContext.EnterCallContext(true))
                {
                    CSLocalCache localCache = new CSLocalCache();
                    CSDataSources csDataSources = localCache.DataSources;
                    try
                    {                                                                        
                        String mailBoxSource = string.Empty;
                        String serverSource = string.Empty;

                        //iterate through remembered locations to see if any should be deactivated
                        for (int i = 0; i < csDataSources.Locations.Length; i++)
                        {

                            //load reference to the current location information based on its type
                            if (localCache.DataSources.Locations[i].Type == LocationType.ExOleDb)
                            {
                                // Exchange MAPI locations are parsed as ExOleDbLocation. Every
                                // other type is parsed as an IMAP location.
                                ExOleDbLocation exoleDbLocation = ExOleDbLocation.LoadXml(csDataSources.Locations[i].Config.OuterXml);

                                mailBoxSource = exoleDbLocation.Mailbox;
                                serverSource = exoleDbLocation.ServerName;
                            }
                            else
                            {
                                ImapLocation imapLocation = ImapLocation.LoadXml(csDataSources.Locations[i].Config.OuterXml);

                                mailBoxSource = imapLocation.Mailbox;
                                serverSource = imapLocation.Server;

                            }

                            ServerDetails locationDetails = new ServerDetails(mailBoxSource, serverSource,
                                csDataSources.Locations[i].Active, csDataSources.Locations[i].DatasourceName, csDataSources.Locations[i].Type);

                            //enumerate the active servers to see if the current config location needs to be updated                            
                            foreach (KeyValuePair<int, ServerDetails> tempKVP in serverDetailsDict)
                            {
                                // Matches on both server name and mailbox with exact string
                                // comparison. The first match wins. Locations with no match keep
                                // their stored Active value.
                                if (tempKVP.Value.ServerName == locationDetails.ServerName
                                    && tempKVP.Value.MailBox == locationDetails.MailBox)
                                {
                                    csDataSources.Locations[i].Active = tempKVP.Value.Active;
                                    break;
                                }                             
                            }
                        }

                        // Assigning a new CSDataSources back to the cache is what saves the edits.
                        // An exception before this line saves nothing.
                        localCache.DataSources = new CSDataSources(csDataSources);

                    }
                    catch (BradaTro.Exceptions.ConfigurationException ex)
                    {
                        // Configuration errors are only traced. Any other exception reaches the
                        // outer handler and is shown to the user.
                        Trace.WriteLine(string.Format("Error - SaveActive: {0}", ex.Message), "Archive Store Bulk Schema Upgrader");
                    }
                }//using callContext
            }
            catch (Exception ex)
            {
                LANDETRO.Common.Win.Localization.MessageBox.Show(this,
                    Properties.Resources.MessageErrorSavingConfiguration,
                    "Archive Store Bulk Schema Upgrader",
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Error);

                Trace.WriteLine(string.Format("Error - SaveActive: {0}", ex.Message), "Archive Store Bulk Schema Upgrader");
            }
            finally
            {

                if (cleanupBackOut != null) //exit impersonation
                {
                    // The impersonation is undone first, then disposed. This runs even when saving
                    // failed.
                    cleanupBackOut.Undo();
                    cleanupBackOut.Dispose();
                }
            }
        }

        #region Data
        /// <summary>
        /// credentials of the domain user (needed to access config-related functions)
        /// </summary>
        private Credentials domainCredentials;
        /// <summary>
        /// dictionary object holding all enabled data sources and their details
        /// </summary>
        private Dictionary<int, ServerDetails> serverDetailsDict = new Dictionary<int, ServerDetails>();
        #endregion Data
    }
}
