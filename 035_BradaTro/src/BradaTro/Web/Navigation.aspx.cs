/*
 * Builds the navigation tree for the current user and handles its expansion. On first load, or on
 * an AJAX Refresh, LoadPageContents reads the user's tree XML from the profile or from a file and
 * runs it through an XSL transform into RadTreeView1. It then walks the mailbox root nodes: it
 * rewrites the ownmailbox placeholder to the user's own mailbox and decides per node whether it
 * may expand. RadTreeView1_NodeExpand later fills an expanded mailbox node with folder nodes built
 * by SetSubFolders from that mailbox's XML. OnInit also picks which client script to register from
 * registry and licence checks, and both script variants call Load() on window load.
 */
using System;
using System.Xml;
using System.IO;
using System.Data;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Resources;
using System.Threading;
using System.Diagnostics;
using Telerik.WebControls;
using BradaTro.Web.Code;
using BradaTro.CS;


namespace BradaTro.Web
{
    /// <summary>
    /// Code-Behind for the navigation bar
    /// </summary>
    public partial class Navigation : System.Web.UI.Page
    {
        #region Enumerators
        /// <summary>
        /// Action being requested from AJAXPanel
        /// </summary>
        public enum PageAction
        {
            /// <summary>
            /// No action being requested
            /// </summary>
            None,
            /// <summary>
            /// Loading data
            /// </summary>
            Load,
            /// <summary>
            /// Refreshing contents
            /// </summary>
            Refresh,
            /// <summary>
            /// Default action
            /// </summary>
            DefaultButton
        }
        #endregion

        #region variables
        /// <summary>
        /// Action being requested from AJAXPanel
        /// </summary>
        private PageAction action = PageAction.None;
        /// <summary>
        /// Trace category passed with every Trace.WriteLine in this class, so all of this page's
        /// output can be filtered under one name.
        /// </summary>
        private const string _cat = "Navigation";
        #endregion

        #region Init
        /// <summary>
        /// Initializes the page
        /// </summary>
        /// <param name="e"></param>
        protected override void OnInit(EventArgs e)
        {
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();

            // StringsProvider1 is initialised before base.OnInit, so the string lookups just below
            // (GetLoadingText) can already use it.
            base.OnInit(e);

            RadTreeView1.LoadingMessage = GetLoadingText();

            System.Diagnostics.Trace.WriteLine("Loading Nagware script", _cat);

            // The script text comes from LoadNGW, which runs the registry and licence checks on
            // every init. The type/key pair registers the script once per page, and the final true
            // makes ASP.NET wrap it in script tags.
            ClientScript.RegisterStartupScript(Type.GetType("System.String"), "ngwscript", this.LoadNGW(), true);
        }

        /// <summary>
        /// a dataset to load from a file containing the items that will be placed in the mail menu
        /// </summary>
        private void LoadPageContents()
        {
            //load the XSL
            XslCompiledTransform myXslTrans = new XslCompiledTransform();
            // The XSL is found through the appSettings key XSLTreePath and mapped to a physical
            // path. A missing key or file throws here, and Page_Load's catch only logs it.
            string strMapXSLPath = Request.MapPath(System.Configuration.ConfigurationManager.AppSettings["XSLTreePath"]);
            myXslTrans.Load(strMapXSLPath);

            // Load the XML...
            XmlDocument xmlDoc = new XmlDocument();
            string strMapXMLPath = Request.MapPath(System.Configuration.ConfigurationManager.AppSettings["XMLPath"]);

            // The profile property xmlString holds a per-user copy of the tree XML. Only when it
            // is null or empty is the shared file at the XMLPath setting read instead.
            string xmlString = (string)Context.Profile.GetPropertyValue("xmlString");
            if (string.IsNullOrEmpty(xmlString))
            {
                System.Diagnostics.Trace.WriteLine("Loading user profile from file.", _cat);
                xmlDoc.Load(strMapXMLPath);
            }
            else
            {
                System.Diagnostics.Trace.WriteLine("Loading user profile from cache.", _cat);
                xmlDoc.LoadXml(xmlString);
            }

            // The document is passed by ref so processTreeStrings works on it before the XSL sees
            // it.
            MarResources.ResourceHelper.processTreeStrings(ref xmlDoc);

            // The in-memory document is read through a node reader, and the transform output is
            // collected as a string because LoadXmlString takes markup text, not a document.
            XmlReader rdr = new XmlNodeReader(xmlDoc);
            StringWriter sw = new StringWriter();
            XmlTextWriter tw = new XmlTextWriter(sw);

            //transform the XML using the XSL
            myXslTrans.Transform(rdr, null, tw);

            // display the results on the internal tree structure
            RadTreeView1.LoadXmlString(sw.ToString());

            // -- SET DYNAMIC MAILBOX GUIDs
            MailHelper m = new MailHelper(Context);
            // The current user's identity supplies the Guid, Name and DisplayName used to
            // recognise and rename the user's own mailbox below.
            BradaTro.Ada.Security.AdaIdentity id = (BradaTro.Ada.Security.AdaIdentity)global::AdaHelper.CurrentUser.Identity;
            string strObjectGUIDSet = "";
            System.Diagnostics.Trace.WriteLine("Looping through profile tree nodes.", _cat);

            // The Outlook connector node is hidden only for non-administrators whose DisplayOCNode
            // setting exists and is false. Administrators, and users with no setting, keep it.
            bool hideOutlookConnector = false;
            if (!global::AdaHelper.IsAdministrator)
            {
                using (global::CSHelper cs = new CSHelper(Context))
                {
                    if (cs.Other.DisplayOCNode.HasValue)
                    {
                        hideOutlookConnector = !cs.Other.DisplayOCNode.Value;
                    }
                }
            }
            // The value written under the label "Allow Admin" is the hide flag computed just
            // above.
            System.Diagnostics.Trace.WriteLine("Allow Admin: " + hideOutlookConnector, _cat);

            // Each node gets two separate checks: the connector-hiding test, then the mailbox-root
            // handling. A node can match both.
            foreach (RadTreeNode node in RadTreeView1.GetAllNodes())
            {
                if (hideOutlookConnector && node.Value.IndexOf("outlookconnector.aspx") >= 0)
                {
                    System.Diagnostics.Trace.WriteLine("Hide Outlook Connector Node", _cat);
                    node.Visible = false;
                }

                if (node.Value.IndexOf("mailboxroot.aspx") >= 0)
                {
                    // The mailbox GUID is the NavigateUrl with its prefix stripped. For example,
                    // "mailboxroot.aspx?path=ab12" gives "ab12", and the placeholder gives
                    // "ownmailbox".
                    strObjectGUIDSet = node.NavigateUrl.Replace("mailboxroot.aspx?path=", "");
                    m.setMailboxXMLValue(strObjectGUIDSet, null);

                    if (node.Text.IndexOf("(Deleted)", StringComparison.InvariantCultureIgnoreCase) < 0)
                    {
                        System.Diagnostics.Trace.WriteLine("Mailbox name does not contain (Deleted). Looking in ADA for mailbox GUID: " + strObjectGUIDSet, _cat);
                    }

                    // The placeholder node is replaced by the signed-in user's mailbox. The
                    // placeholder entry is removed and the user's entry added in the XML file at
                    // strMapXMLPath. The node is then renamed to "DisplayName (Name)", and its URL
                    // and Value are pointed at the user's GUID so later expansion resolves that
                    // GUID.
                    if (node.NavigateUrl.ToLower().Trim() == "mailboxroot.aspx?path=ownmailbox")
                    {
                        System.Diagnostics.Trace.WriteLine("Converting mailbox node to appropriate user mailbox.", _cat);

                        m.setMailboxXMLValue(id.Guid, null);
                        m.RemoveUserMailBox("ownmailbox", "ownmailbox", strMapXMLPath);
                        m.AddUserMailBox(id.DisplayName + " (" + id.Name + ")", id.Guid, strMapXMLPath);
                        node.Text = id.DisplayName + " (" + id.Name + ")";
                        node.NavigateUrl = "mailboxroot.aspx?path=" + id.Guid;
                        node.Value = "mailboxroot.aspx?path=" + id.Guid;
                        // ServerSideCallBack makes the tree raise RadTreeView1_NodeExpand on the
                        // server when this node is opened. Nodes left without it are not filled
                        // with folders.
                        node.ExpandMode = Telerik.WebControls.ExpandMode.ServerSideCallBack;
                    }
                    else if (id.Guid.Equals(strObjectGUIDSet, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // The GUID match is case-insensitive, so a mailbox node that already
                        // carries the user's own GUID is granted expansion without any further
                        // check.
                        System.Diagnostics.Trace.WriteLine("User mailbox found.", _cat);
                        // user has access set
                        node.ExpandMode = Telerik.WebControls.ExpandMode.ServerSideCallBack;
                    }
                    else
                    {
                        // For any other mailbox, expansion is granted only to full-access users or
                        // to managers whose subordinate list contains the mailbox GUID. A denied
                        // node keeps its default expand mode and only gets the invalid-folder
                        // icon.
                        using (BradaTro.Ada.Security.AdaCallContext.Enter(false))
                        {
                            if (global::AdaHelper.IsFullAccess)
                            {
                                System.Diagnostics.Trace.WriteLine("User is an admin, full access. Access on mailbox granted.", _cat);
                                node.ExpandMode = Telerik.WebControls.ExpandMode.ServerSideCallBack;
                            }
                            else
                            {
                                // GetSubordinates is called on the current thread principal cast
                                // with "as". A null list and an empty list both end in the same
                                // denial branch.
                                BradaTro.Ada.Security.AdaIdentity[] subordinates = (System.Threading.Thread.CurrentPrincipal as BradaTro.Ada.Security.AdaPrincipal).GetSubordinates();
                                if (subordinates != null)
                                {
                                    if (subordinates.Length > 0)
                                    {
                                        bool hasAccessAgainstUserMailbox = false;
                                        foreach (BradaTro.Ada.Security.AdaIdentity userIdentity in subordinates)
                                        {
                                            if (userIdentity.Guid.Equals(strObjectGUIDSet, StringComparison.InvariantCultureIgnoreCase))
                                            {
                                                System.Diagnostics.Trace.WriteLine("User is a manager on the user's mailbox. Access on mailbox granted.", _cat);
                                                node.ExpandMode = Telerik.WebControls.ExpandMode.ServerSideCallBack;
                                                hasAccessAgainstUserMailbox = true;
                                                // Stops at the first subordinate whose GUID matches,
                                                // because one match is enough to grant access.
                                                break;
                                            }
                                        }
                                        if (!hasAccessAgainstUserMailbox)
                                        {
                                            System.Diagnostics.Trace.WriteLine("User has subordinates but user is not one. Access on mailbox NOT granted.", _cat);
                                            node.ImageUrl = "mailbox_folder_invalid16.gif";
                                        }
                                    }
                                    else
                                    {
                                        System.Diagnostics.Trace.WriteLine("User has no subordinates. Access on mailbox NOT granted.", _cat);
                                        node.ImageUrl = "mailbox_folder_invalid16.gif";
                                    }
                                }
                                else
                                {
                                    System.Diagnostics.Trace.WriteLine("User has no subordinates. Access on mailbox NOT granted.", _cat);
                                    node.ImageUrl = "mailbox_folder_invalid16.gif";
                                }
                            }
                        }
                    }

                    using (BradaTro.Ada.Security.AdaCallContext.Enter(false))
                    {
                        if (Context.Profile.GetPropertyValue("MailboxUserNameStyle") != null)
                        {
                            System.Diagnostics.Trace.WriteLine("Mailbox username style: " + Context.Profile.GetPropertyValue("MailboxUserNameStyle").ToString() + ".", _cat);
                            //is the mailbox style for partial? if yes, trim of the " (dom\name)" portion of the name
                            if (Context.Profile.GetPropertyValue("MailboxUserNameStyle").ToString() == "partial")
                            {
                                node.Text = node.Text.Substring(0, node.Text.LastIndexOf(" (")).Trim();
                            }
                        }
                        else
                        {
                            System.Diagnostics.Trace.WriteLine("Mailbox username style: NULL. Taken as default i.e: full", _cat);
                        }
                    }
                }
            }

            // MailHelper is no longer needed after the loop. The welcome labels below use only the
            // thread principal.
            m = null;

            // -- SET WELCOME TEXT TO USERNAME              
            System.Diagnostics.Trace.WriteLine("Generating username for top label", _cat);
            if (System.Threading.Thread.CurrentPrincipal.Identity.Name.Length > 0)
            {
                // The FORMAT string of txtWelcomeUser is used as a format pattern with the user
                // name as {0}. Both labels get the same text.
                string welcomeTextProperty = StringsProvider1.GetString(txtWelcomeUser, "FORMAT");
                txtWelcomeUser.Text = string.Format(welcomeTextProperty, System.Threading.Thread.CurrentPrincipal.Identity.Name);
                txtWelcomeUser2.Text = string.Format(welcomeTextProperty, System.Threading.Thread.CurrentPrincipal.Identity.Name);
            }
            else
            {
                System.Diagnostics.Trace.WriteLine("User's name was not found in Thread identity. Disabling username label", _cat);
                // An empty thread identity name hides both welcome labels instead of showing a
                // format with a blank name.
                txtWelcomeUser.Visible = false;
                txtWelcomeUser2.Visible = false;
            }
        }
        #endregion

        /// <summary>
        /// Loads the default view into the framework
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Event Arguments</param>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                System.Diagnostics.Trace.WriteLine("Loading default framework.", _cat);
                System.Diagnostics.Trace.WriteLine("User: " + System.Threading.Thread.CurrentPrincipal.Identity.Name, _cat);

                // The tree is built on a first request without an rtvID query value, or when
                // AjaxPanel1_AjaxRequest has set Refresh. A plain postback, or a request carrying
                // rtvID, leaves the existing tree as it is.
                if ((this.Page.IsPostBack == false && string.IsNullOrEmpty(Request.QueryString["rtvID"]) == true) || (action == PageAction.Refresh))
                {
                    LoadPageContents();
                }
            }
            catch (Exception ex)
            {
                // Any failure while building the tree is only traced, so the page still renders,
                // possibly with an empty or partly built tree.
                System.Diagnostics.Trace.WriteLine("Error: On PageLoad() of Navigation.aspx. Details: " + ex.Message, _cat);
            }
        }
        /// <summary>
        /// dynamically change the navigation bar. clears the entire navigation bar and
        /// re-builds it into a dynamic markup
        /// </summary>
        protected void AjaxPanel1_AjaxRequest(object sender, Telerik.WebControls.AjaxRequestEventArgs e)
        {
            //determine which action is being requested
            action = PageAction.None;
            // Arguments are matched exactly and case-sensitively, and any other argument leaves
            // None. Of the mapped values, only Refresh changes the outcome of the condition in
            // Page_Load.
            switch (e.Argument)
            {
                case "Load":
                    action = PageAction.Load;
                    break;
                case "Refresh":
                    action = PageAction.Refresh;
                    break;
                case "DefaultButton":
                    action = PageAction.DefaultButton;
                    break;
            }

            //repeat page_load code
            Page_Load(sender, e);
        }

        /// <summary>
        /// Gets the node's XML URI
        /// </summary>
        /// <returns></returns>
        protected String GetDefaultNode()
        {
            // The query value depends only on whether the current user is an administrator.
            return "productroot.aspx?nid=" + (global::AdaHelper.IsAdministrator ? "10" : "11");
        }

        #region Helper Methods

        protected string GetLoadingText()
        {
            // Looks up the "Loading" string for this page from StringsProvider1. OnInit uses it as
            // the tree's loading message.
            return StringsProvider1.GetString(this, "Loading");
        }


        #endregion

        #region Nagware
        public string LoadNGW()
        {
            // Both return values are constant scripts. They differ only in whether the popup and
            // cookie logic runs before Load().
            if (IsNagwareEnabled())
            {
                System.Diagnostics.Trace.WriteLine("Nagware enabled", _cat);
                return nagwareScript;
            }
            else
            {
                System.Diagnostics.Trace.WriteLine("Nagware NOT enabled", _cat);
                return nagwareFreeScript;
            }
        }

        private bool IsNagwareEnabled()
        {
            // These locals exist to receive GetRegistryData's out values. HKeyLocalMachine is
            // passed in as false, and of the results only UMPollingEnabled is read afterwards.
            bool HKeyLocalMachine = false,
                DefaultPolicySignExists = false,
                DefaultPolicyServerExists = false;
            string DefaultPolicySign = "",
                DefaultPolicyServer = "";
            int PasswordLength = 32;
            bool ManagementEnabled = false,
            UMPollingEnabled = false;

            EcomHelper ecomHelper = new EcomHelper();
            System.Diagnostics.Trace.WriteLine("Get registry data", _cat);
            ecomHelper.GetRegistryData(HKeyLocalMachine,
                out DefaultPolicySign,
                out DefaultPolicyServer,
                out PasswordLength,
                out ManagementEnabled,
                out UMPollingEnabled);

            // Only when polling is enabled does the licence decide the result. Otherwise the
            // result is false, which selects the script without the popup.
            if (UMPollingEnabled == true)
            {
                System.Diagnostics.Trace.WriteLine("Status Notification enabled", _cat);
                return CheckLicense();
            }
            else
            {
                // General Status Notification is not enabled, so we do not display the window.
                System.Diagnostics.Trace.WriteLine("Status Notification not enabled", _cat);
                return UMPollingEnabled;
            }
        }

        private bool CheckLicense()
        {
            string m_License = "";
            bool isEval = false,
                isAboveLimit = false;

            using (BradaTro.Ada.Security.AdaCallContext.Enter(false))
            {
                // When CSHelper reports safe mode, the method returns false before the licence key
                // is ever validated. The using block still disposes the call context on that early
                // return.
                CSHelper csHelper = new CSHelper(Context);
                CSLicensing lcs = new CSLicensing(csHelper.Licensing);
                m_License = lcs.Key;

                System.Diagnostics.Trace.WriteLine("Safe mode:" + csHelper.IsSafeMode, _cat);

                if (csHelper.IsSafeMode)
                {
                    // We didn't get the key information so just return false.
                    return false;
                }
            }

            try
            {
                BradaTro.Licensing.RCInformation rc = new BradaTro.Licensing.RCInformation();
                // The licensing object is built from the key read above and is disposed by the
                // using block on every return path.
                using (BradaTro.Licensing.RCInformation rcInfo = rc.CreateCustomInstance(m_License))
                {
                    int configID = 0;
                    int paramsValidity = 0;

                    // SetParams is called before any validity property is read. Its ref argument
                    // is not examined afterwards.
                    rcInfo.SetParams(configID, ref paramsValidity);
                    // An invalid key pauses the request thread for three seconds and then returns
                    // false.
                    if (rcInfo.IsLicKeyValid == false)
                    {
                        System.Diagnostics.Trace.WriteLine("LicenseKey not valid", _cat);
                        System.Threading.Thread.Sleep(TimeSpan.FromSeconds(3.0));
                        return false;
                    }
                    else
                    {
                        // Result table: an invalid key gives false, an evaluation key gives true,
                        // and a full key gives true only when it is above its user limit.
                        if (rcInfo.IsEvaluation == true)
                        {
                            System.Diagnostics.Trace.WriteLine("Is Evaluation", _cat);
                            isEval = true;
                        }
                        else
                        {
                            System.Diagnostics.Trace.WriteLine("Is NOT Evaluation", _cat);
                            isEval = false;
                            isAboveLimit = rcInfo.IsAboveUserLimit;
                        }
                    }

                    if (isEval == true)
                    {
                        return true; // we don't care about the limit for an eval key.
                    }
                    else
                    {
                        System.Diagnostics.Trace.WriteLine("Is above Limit = " + isAboveLimit, _cat);
                        return isAboveLimit;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from the licensing calls yields false, so a licensing failure
                // selects the script without the popup.
                System.Diagnostics.Trace.WriteLine("Error: Licensing error - " + ex.Message, _cat);
                return false;
            }
        }

        /// <summary>
        /// The popup opens only while the WebLoaderNG cookie is absent or not equal to 'loaded'.
        /// Afterwards the cookie is set so later loads skip the popup until the cookie expires.
        /// Load() runs in every case.
        /// </summary>
        private const string nagwareScript = @"
                    
                    window.onload = function()
                    {                        
				        if(readCookie('WebLoaderNG') == null)
                        {                            
                            openNGWin();                            
					        createCookie('WebLoaderNG', 'loaded', 0.3);
				        }
                        else
                        {                            
                            if(readCookie('WebLoaderNG') != 'loaded')
                            {
                                openNGWin();
                                createCookie('WebLoaderNG', 'loaded', 0.3);
					        }
                        }

                        Load();
                    }                    
                ";

        /// <summary>
        /// Replaces window.onload just like the nagware script, so Load() still runs on every page
        /// load.
        /// </summary>
        private const string nagwareFreeScript = @"
                    
                    window.onload = function()
                    {   
                        Load();
                    }                    
                ";
        #endregion
        
        #region Method to update store node server connection
        /// <summary>
        /// Handles the expansion of a node
        /// </summary>
        /// <param name="o">Event of sender</param>
        /// <param name="e">Event Arguments</param>
        protected void RadTreeView1_NodeExpand(object o, Telerik.WebControls.RadTreeNodeEventArgs e)
        {
            RadTreeNode nNodeClicked = e.NodeClicked;
            string[] arrGuidAndChildrenStructure = null;
            string strUserGUID = "";
            XmlDocument xmlMailboxStructureDoc;
            // The expansion first resolves the node's Value into a mailbox GUID and folder path.
            // It then fetches that mailbox's folder XML and adds one child per folder at that
            // level, sorted.
            MailHelper m = new MailHelper(Context);
            int i = 0;

            try
            {
                // if the node has any children, remove them all
                nNodeClicked.Nodes.Clear();

                System.Diagnostics.Trace.WriteLine("Info: GetMailboxGUIDFromURL() for node: " + nNodeClicked.Text, _cat);
                // The out array is the chain of folder Codes that SetSubFolders follows from the
                // mailbox root down to the clicked folder.
                strUserGUID = m.GetMailboxGUIDFromURL(nNodeClicked.Value, out arrGuidAndChildrenStructure);
                System.Diagnostics.Trace.WriteLine("Info: GetXMLDocumentForMailBoxFolders() for GUID: " + strUserGUID, _cat);

                try
                {
                    xmlMailboxStructureDoc = this.GetXMLDocumentForMailBoxFolders(strUserGUID);
                }
                catch (Exception ex)
                {
                    // Mailbox Metadata could not be retrieved
                    RadTreeNode rtnInbox = new RadTreeNode();
                    // If the folder XML can't be fetched, disabled Inbox and Sent Items nodes
                    // stand in for the real folders.
                    rtnInbox.Text = m.getLocalizedTreeValueDynamically("MailboxesInbox");
                    rtnInbox.ImageUrl = "mailbox_inbox_folder16.gif";
                    rtnInbox.Enabled = false;
                    nNodeClicked.Nodes.Add(rtnInbox);

                    RadTreeNode rtnSent = new RadTreeNode();
                    rtnSent.Text = m.getLocalizedTreeValueDynamically("MailbooxesSentItems");
                    rtnSent.ImageUrl = "mailbox_sent_folder16.gif";
                    rtnSent.Enabled = false;
                    nNodeClicked.Nodes.Add(rtnSent);

                    System.Diagnostics.Trace.WriteLine("Error: An error occurred while getting XML Document for Expanding Node \"" + nNodeClicked.Value + "\", Showing Disabled Inbox and Sent Items. Details: " + ex.Message, _cat);
                    // Throwing skips SetSubFolders and the sort. The outer catch only logs, so the
                    // placeholders stay as the node's children.
                    throw new Exception("An error occurred while getting GetXMLDocumentForMailBoxFolders()");
                }

                // add child nodes
                i = this.SetSubFolders(strUserGUID, xmlMailboxStructureDoc, nNodeClicked, arrGuidAndChildrenStructure);
                System.Diagnostics.Trace.WriteLine("Info: Nodes added: " + i, _cat);

                // Children are sorted after all of them are added, so the order in the XML doesn't
                // decide the display order.
                m.SortCollection(nNodeClicked.Nodes);
                
                m = null;
            }
            catch (Exception ex)
            {
                // Every failure during expansion ends here and is only traced. The node is left
                // with whatever children were added before the failure.
                System.Diagnostics.Trace.WriteLine("Error: An error occurred while Expanding Node \"" + nNodeClicked.Value + "\" Details: " + ex.Message, _cat);
            }
        }

        /// <summary>
        /// Sets sub folders inside a given user mailbox folder node
        /// </summary>
        /// <param name="strUserGUID"></param>
        /// <param name="xmlMailboxStructureDoc"></param>
        /// <param name="currentNode"></param>
        /// <param name="arrParentFolderStructure"></param>
        /// <returns></returns>
        private int SetSubFolders(string strUserGUID, XmlDocument xmlMailboxStructureDoc, RadTreeNode currentNode, string[] arrParentFolderStructure)
        {
            // With no parent path, the query selects the mailbox's top-level folders.
            string strXPath = "Mailbox/Folder";
            string strRelativeUrl = "";
            MailHelper m = null;
            
            if ((arrParentFolderStructure != null) && (arrParentFolderStructure.Length > 0))
            {
                strXPath = "Mailbox";
                
                foreach (string strEachNodeToTraverse in arrParentFolderStructure)
                {
                    // The URL path escapes "|" as "\|" before URL-encoding, because "|" separates
                    // path segments. For example, parents ["Inbox", "A|B"] give "Inbox|A%5c%7cB|".
                    strRelativeUrl += HttpUtility.UrlEncode(strEachNodeToTraverse.Replace("|", "\\|").Trim()) + "|";
                    // Each level narrows by the Code attribute. For example, ["Inbox", "Sub"]
                    // gives Mailbox/Folder[@Code="Inbox"]/Folder[@Code="Sub"]/Folder.
                    strXPath += "/Folder[@Code=" + ToXPathLiteral(strEachNodeToTraverse.Trim()) + "]";
                }

                strXPath += "/Folder";
            }

            System.Diagnostics.Trace.WriteLine("Info: SetSubFolders() for XPath: " + strXPath, _cat);
            // An empty result leaves the node without children and returns 0.
            XmlNodeList xmlUserMailboxChildNodes = xmlMailboxStructureDoc.SelectNodes(strXPath);
            System.Diagnostics.Trace.WriteLine("Info: Nodes found: " + xmlUserMailboxChildNodes.Count, _cat);

            int i = 0;
            // loop through all xmlnodes, add to an RadTreeNode foreach node,
            // generate a unique URI string for each node too...
            foreach (XmlNode xmlEachFolder in xmlUserMailboxChildNodes)
            {
                // initialize the new child node
                RadTreeNode rtNews = new RadTreeNode();
                rtNews.Text = xmlEachFolder.Attributes["Name"].Value;

                // specify the navigation page
                rtNews.NavigateUrl = "mailbox.aspx?path=" + strUserGUID + "|" + strRelativeUrl + HttpUtility.UrlEncode(xmlEachFolder.Attributes["Code"].Value.Replace("|", "\\|").Trim());
                rtNews.Target = "ContentFrame";
                // Value mirrors NavigateUrl, so expanding this child later hands
                // GetMailboxGUIDFromURL the full path. For example, GUID g, parents ["Inbox"] and
                // Code "Sub" give "mailbox.aspx?path=g|Inbox|Sub".
                rtNews.Value = rtNews.NavigateUrl;
                rtNews.ImageUrl = "mailbox_sub_folder16.gif";

                // check for type. only to rename default boxes
                if (arrParentFolderStructure.Length == 0)
                {
                    // Only top-level folders are renamed, and only when their FolderType is inbox,
                    // sent or deleted. Those get localized names and their own icons, while other
                    // folders keep their Name attribute.
                    m = new MailHelper(Context);
                    
                    if (xmlEachFolder.Attributes["FolderType"].Value == "inbox")
                    {
                        rtNews.Text = m.getLocalizedTreeValueDynamically("MailboxesInbox");
                        rtNews.ImageUrl = "mailbox_inbox_folder16.gif";
                    }
                    else if (xmlEachFolder.Attributes["FolderType"].Value == "sent")
                    {
                        rtNews.Text = m.getLocalizedTreeValueDynamically("MailbooxesSentItems");
                        rtNews.ImageUrl = "mailbox_sent_folder16.gif";
                    }
                    else if (xmlEachFolder.Attributes["FolderType"].Value == "deleted")
                    {
                        rtNews.Text = m.getLocalizedTreeValueDynamically("MailbooxesDeletedItems");
                        rtNews.ImageUrl = "mailbox_del_folder16.gif";
                    }

                    m = null;
                }

                // A child becomes expandable only if its XML contains at least one nested Folder
                // element.
                if (xmlEachFolder.SelectSingleNode("Folder") != null)
                {
                    // specify that this node can be expanded
                    rtNews.ExpandMode = Telerik.WebControls.ExpandMode.ServerSideCallBack;
                }

                i++;
                // append to the global Node object
                currentNode.Nodes.Add(rtNews);
            }
            
            // The count returned is the number of child nodes added, which NodeExpand only traces.
            return i;
        }

        /// <summary>
        /// Quotes a value for use as a literal inside an XPath expression
        /// </summary>
        /// <param name="value">Value to quote</param>
        /// <returns>XPath literal</returns>
        private static string ToXPathLiteral(string value)
        {
            // Double quotes are used when the value has none, and single quotes when it has double
            // quotes but no single ones.
            if (value.IndexOf('"') < 0)
                return "\"" + value + "\"";
            if (value.IndexOf('\'') < 0)
                return "'" + value + "'";
            // A value with both quote kinds is split at each double quote into a concat call. For
            // example, a"b'c becomes concat("a", '"', "b'c").
            return "concat(\"" + value.Replace("\"", "\", '\"', \"") + "\")";
        }

        /// <summary>
        /// returns an XML doc of the mailbox folders
        /// </summary>
        /// <param name="strUserMailboxGUID">the user's guid or the mailbox GUID</param>
        /// <returns>an XML doc of the mailbox folders</returns>
        private XmlDocument GetXMLDocumentForMailBoxFolders(string strUserMailboxGUID)
        {
            XmlDocument doc = null;
            MailHelper m = new MailHelper(Context);
            // The folder XML is whatever MailHelper returns for this GUID. A failure here is what
            // triggers the placeholder nodes in NodeExpand.
            doc = m.getMailboxXMLValue(strUserMailboxGUID);
            m = null;

            return doc;
        }
        #endregion

        /// <summary>
        /// Handles the event when the panel has finished loading its contents
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Event Arguments</param>
        protected void UpdatePanel1_Load(object sender, EventArgs e)
        {
            try
            {
                // Unlike Page_Load, this rebuilds the tree on every load of the panel, with no
                // postback or action check.
                LoadPageContents();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: On UpdatePanel1_Load() of Navigation.aspx. Details: " + ex.Message, _cat);
            }
        }
    }            
}
