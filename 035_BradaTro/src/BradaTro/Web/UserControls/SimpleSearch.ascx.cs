/*
 * Runs the simple, single-box search panel of the search page. It turns the typed text into search
 * options for the parent page, which it reaches only through events. A typed text of the form
 * "type name:GUID+number" also yields a unique-message request. OnInit creates the settings helper
 * and fills the date-limit list; the search button then builds the options and raises
 * ExecuteSearch. The save buttons serialize the search into an SFHolder and store it as a node in
 * the user's saved tree. DataBind(SFHolder) loads a saved folder back in and records its id and
 * name in ViewState, which the save-only button later reads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

using Search.Common;
using Search.Query;

using BradaTro.Ada;
using BradaTro.Ada.Security;
using BradaTro.CS;

using System.Text;
using LANDETRO.Common.Web.Localization;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using BradaTro.Web;
using System.Text.RegularExpressions;
using System.Web;
using MessageType = Search.Query.MessageType;

namespace BradaTro.Web.UserControls
{
    ///<summary>
    /// Simple search user control
    ///</summary>
    public class SimpleSearch : System.Web.UI.UserControl
    {
        /// <summary>
        /// Trace category used for every diagnostic line this control writes.
        /// </summary>
        private const string _cat = "simplesearch";
        /// <summary>
        /// Matches a bare 36-character GUID in 8-4-4-4-12 hex groups, upper or lower case. Braces
        /// around it are optional. It is shared by all instances and compiled once.
        /// </summary>
        private static Regex isGuid = new Regex("^(\\{){0,1}[0-9a-fA-F]{8}\\-[0-9a-fA-F]{4}\\-[0-9a-fA-F]{4}\\-[0-9a-fA-F]{4}\\-[0-9a-fA-F]{12}(\\}){0,1}$", RegexOptions.Compiled);

        // Persistent variable(s)
        SearchOptions searchParams;

        #region Controls
        /// <summary>
        /// Server controls bound by ID from the control's markup. They must exist before OnInit
        /// touches lbDateLimit and plhMyEmails.
        /// </summary>
        protected PlaceHolder plhMyEmails;
        protected CheckBox chkMyEmails;
        protected Label txtSimpleInputLabel;
        protected TextBox txtSimpleInput;
        protected Label txtDateLimitLabel;
        protected HtmlSelect lbDateLimit;
        protected Button butSearchSimple;
        protected Button butSaveOnly;
        protected HtmlInputButton butShowSaveSearch;
        protected LinkButton lnkSwitchMode;
        protected Label txtSearchNameLabel;
        protected HtmlInputText txtSearchName;
        protected Button butSaveSearch;
        protected StringsProvider StringsProvider1;
        #endregion

        #region Events
        /// <summary>
        /// <c>ExceptionHandler</c> specifies the exception handling delegate signature.
        /// </summary>
        public delegate void ExceptionHandler(object sender, Exception se);
        public delegate void MessageHandler(object sender, string text);
        /// <summary>
        /// Gets the built options, the selected date-limit value, the owner GUID list and the
        /// parsed unique-message request. The last one is null when the query held none.
        /// </summary>
        public delegate void ExecuteSearchHandler(SearchOptions searchParams, string flexiDate, List<string> owners, UniqueMessage uniqueMsg);
        public delegate void PublishScriptHandler(object sender, string script);
        /// <summary>
        /// The parent fills in whether to sort, the field and the direction. SaveFolder copies
        /// these into the saved query.
        /// </summary>
        public delegate void SortParamsHandler(out bool sort, out string sortField, out bool sortAscending);

        /// <summary>
        /// Triggered when an exception should be displayed, if the parent won't handle it.
        /// </summary>
        public event ExceptionHandler Exception;
        /// <summary>
        /// Used when the basic text search should be performed
        /// </summary>
        public event ExecuteSearchHandler ExecuteSearch;
        /// <summary>
        /// Switch mode in the main search panel
        /// </summary>
        public event EventHandler SwitchOptionsMode;
        /// <summary>
        /// Publish the javascirpt
        /// </summary>
        public event PublishScriptHandler PublishStartupScript;
        /// <summary>
        /// Display info message in the parent if needed
        /// </summary>
        public event MessageHandler Message;
        /// <summary>
        /// Display warning in the parent page if needed
        /// </summary>
        public event MessageHandler Warning;
        /// <summary>
        /// Retrieve the sort settings from the Document Explorer
        /// </summary>
        public event SortParamsHandler NeedSortParams;
        
        #endregion
#region Property '_settings'
        /// <summary>
        /// Assigned in OnInit, so StoreSettings dereferences null if it is read before
        /// initialization.
        /// </summary>
        CSHelper _settings;
#endregion
        #region Store Settings property
        private CSDatabases StoreSettings
        {
            get { return _settings.Store; }
        }
        #endregion
        #region Initialization
        /// <summary>
        /// Starts and ends the strings provider's initialization before any localized text is read
        /// from it. It then runs the base init and builds the settings helper from the current HTTP
        /// context.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            ((ISupportInitialize)(StringsProvider1)).BeginInit();
            ((ISupportInitialize)(StringsProvider1)).EndInit();
            base.OnInit(e);

            _settings = new CSHelper(this.Context);

            // Init Date Limit combobox
            if (lbDateLimit.Items.Count == 0)
            {
                lbDateLimit.Items.Add(new ListItem(StringsProvider1.GetString(lbDateLimit, "Any"), "any"));
                lbDateLimit.Items.Add(new ListItem(StringsProvider1.GetString(lbDateLimit,"Day"), "day"));
                lbDateLimit.Items.Add(new ListItem(StringsProvider1.GetString(lbDateLimit, "Week"), "week"));
                lbDateLimit.Items.Add(new ListItem(StringsProvider1.GetString(lbDateLimit, "Month"), "month"));
                lbDateLimit.Items.Add(new ListItem(StringsProvider1.GetString(lbDateLimit, "3Months"), "3months"));
                lbDateLimit.Items.Add(new ListItem(StringsProvider1.GetString(lbDateLimit, "6Months"), "6months"));
                lbDateLimit.Items.Add(new ListItem(StringsProvider1.GetString(lbDateLimit, "Year"), "year"));

                lbDateLimit.SelectedIndex = 0;
            }

            // The "My Emails" filter is only made visible to users with full access or with at
            // least one subordinate. Otherwise the placeholder keeps the visibility set in markup.
            if (AdaHelper.IsFullAccess || AdaHelper.CurrentUser.GetSubordinates().Length > 0)
            {
                this.plhMyEmails.Visible = true;
            }
        }

        #endregion

        #region GetOwners
        /// <summary>
        /// Never returns null. It returns a one-item list with the current user's identity GUID
        /// when the box is checked, and an empty list otherwise.
        /// </summary>
        public List<string> GetOwners()
        {
            //if "My Emails" advanced checkbox is checked
            //add current user's soid to the owner list
            if (this.chkMyEmails.Checked)
            {
                AdaIdentity userInt = AdaHelper.CurrentUser.Identity as AdaIdentity;
                return new List<string>(new string[] { userInt.Guid });
            }

            return new List<string>();
        }
        #endregion
        
        
        #region Search Params
        ///<summary>
        /// Query options to be used after search has been specified on the screen.
        ///</summary>
        public SearchOptions SearchParams
        {
            // Read lazily, so after a postback the options come back from ViewState without
            // rebuilding them. The value is null if nothing was ever stored.
            get
            {
                if (searchParams == null)
                    searchParams = (SearchOptions)ViewState["SearchParams"];
                return searchParams;
            }
            set
            {
                // Writing ViewState as well as the field makes the options survive the next
                // postback.
                ViewState["SearchParams"] = value;
                searchParams = value;
            }
        }
        #endregion
        #region Control methods

        /// <summary>
        /// Gets the names of the different controls that can cause a postback.
        /// </summary>
        /// <returns>An array of control references that need a postback.</returns>
        public Control[] GetPostbackControls()
        {
            // Lets the hosting page register exactly these four controls as postback sources.
            return new Control[] { butSearchSimple, lnkSwitchMode, butSaveSearch, this.butSaveOnly };
        }

        /// <summary>
        /// Gets the name of the default input control on this page, if the user presses [Enter]
        /// 
        /// </summary>
        /// <returns>The ID of the default input control.</returns>
        public Control GetDefaultFocusControl()
        {
            return txtSimpleInput;
        }

        /// <summary>
        /// Invokes the default submit button of this control, if the user presses [Enter]
        /// </summary>
        public void InvokeDefaultButton()
        {
            // Passes null sender and args, which the click handler never reads.
            butSearchSimple_Click(null, null);
        }

        /// <summary>
        /// Raises the specified exception.
        /// </summary>
        /// <param name="se">String message that should be displayed to the user.</param>
        protected void DisplayException(Exception se)
        {
            if (Exception != null)
                Exception(this, se);
        }

        #endregion


        #region Event Handlers
        protected void Page_Load(object sender, EventArgs e)
        {
        }

        public override void DataBind()
        {
            base.DataBind();
        }

        /// <summary>
        /// Puts a saved search folder back into edit mode. The first field's query goes into the
        /// text box, and the saved date limit is applied only when non-empty.
        /// </summary>
        public void DataBind(SFHolder holder)
        {
            System.Diagnostics.Trace.WriteLine("Modification mode", _cat);
            base.DataBind();
            if (holder.Query.Fields.Count > 0)
                txtSimpleInput.Text = holder.Query.Fields[0].query;
            if (!string.IsNullOrEmpty(holder.FlexiDate))
                lbDateLimit.Value = holder.FlexiDate;
            // Folder id and name are kept here so that butSaveOnly_Click can overwrite the same
            // folder on a later postback.
            ViewState["folderId"] = holder.FolderId;
            ViewState["folderName"] = holder.FolderName;

            // Any saved owner at all checks the box; the individual owner GUIDs are not restored.
            if (holder.Owners != null && holder.Owners.Count > 0)
            {
                chkMyEmails.Checked = true;
            }
            else
            {
                chkMyEmails.Checked = false;
            }
            // In edit mode only "save" is offered, and switching to the advanced panel is hidden.
            butSaveOnly.Visible = true;
            lnkSwitchMode.Visible = false;
        }

        //So we can search for unique ids
        private bool IsGuid(string candidate)
        {
            bool isValid = false;

            if (candidate != null)
            {
                if (isGuid.IsMatch(candidate))
                {
                    isValid = true;
                }
            }

            return isValid;
        }
              
        /// <summary>
        /// Builds a fresh options object instead of using the SearchParams field. It always
        /// searches the "body" field with AND. On an empty trimmed query it warns the parent and
        /// returns null.
        /// </summary>
        protected SearchOptions GetSearchOptions(out UniqueMessage uniqueMsg)
        {
            SearchOptions searchParams = new SearchOptions();
            uniqueMsg = null;

            // A single "*" entry in the database id list.
            searchParams.DBIds.Add("*");
            string query = this.txtSimpleInput.Text.Trim();
            if (query.Length == 0)
            {
                string message = StringsProvider1.GetString(this, "InvalidSearchConditions");
                Warning(this, message);
                PublishStartupScript(this, "HideMessage();");
                return null;
            }
            FieldOpt field = new FieldOpt("body", query, booleanflag_t.AND);
            searchParams.Fields.Add(field);
            try
            {
                //Get the message id to search on if Unique ID is being used
                if (query.Length > (38)) //lowest size request is with MessageType enum to be 5 characters
                {
                    string testGuidStr = "";
                    string msgTypeStr = "";
                    string messageId = "";
                    int msgId;
                    bool resMsgId = false; //is message ID integer

                    // Tries each MessageType name, with underscores shown as spaces, as a
                    // case-insensitive prefix followed by a colon.
                    foreach (int val in Enum.GetValues(typeof(MessageType)))
                    {
                        msgTypeStr = Enum.GetName(typeof(MessageType), val).Replace("_", " ");//replacing _ with spaces in archive. request and reply constants
                        if(string.Equals(msgTypeStr + ":", query.Substring(0, msgTypeStr.Length + 1), StringComparison.InvariantCultureIgnoreCase))
                        {
                            // For a name of 5 letters, the 6-character prefix and the 36-character
                            // GUID fill positions 0–41. Without at least one more character there
                            // is no message number, so the loop stops.
                            if (query.Length <= (36 + msgTypeStr.Length + 1))
                                break;
                            
                            // Takes exactly 36 characters after the colon, so a braced GUID cannot
                            // match here.
                            testGuidStr = query.Substring(msgTypeStr.Length + 1, 36);
                            if (IsGuid(testGuidStr))
                            {
                                // Everything after the GUID is the message number. For a 5-letter
                                // name this starts at index 42 and runs to the end of the query.
                                messageId = query.Substring((36 + msgTypeStr.Length + 1), query.Length - (36 + msgTypeStr.Length) - 1);
                                // A non-numeric tail leaves uniqueMsg null, so the search runs as
                                // plain text.
                                resMsgId = int.TryParse(messageId, out msgId);
                                if (resMsgId)
                                {
                                    MessageType selectedMsgType = (MessageType)Enum.GetValues(typeof(MessageType)).GetValue(val);
                                    uniqueMsg = new UniqueMessage();
                                    uniqueMsg.MessageType = selectedMsgType;
                                    uniqueMsg.MessageId = msgId;
                                    uniqueMsg.DBid = testGuidStr;
                                }
                                else
                                {
                                    System.Diagnostics.Trace.WriteLine("INFO: While parsing Unique ID in simple search msgID (" + messageId + ") not found to be a valid integer", _cat);
                                }
                            }

                            // Only the first matching prefix is tried, even when its GUID or
                            // number did not parse.
                            break; //end the loop as the message type prefix has been matched
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception while reading the prefix falls back to the plain body search that
                // was already built.
                System.Diagnostics.Trace.WriteLine("ERROR: An exception occured while trying to read the Unique ID in Search. Assumming invalid Unique ID and normal search performed. Search: " + query + "Details: " + e.Message, _cat);
            }//could not parse message id so run normal search

            return searchParams;
        }

        /// <summary>
        /// The returned options are stored through SearchParams, so a null result also clears what
        /// ViewState held. The date limit and owners are read fresh from the controls on each
        /// click.
        /// </summary>
        protected void butSearchSimple_Click(object sender, EventArgs e)
        {
            string query = this.txtSimpleInput.Text.Trim();
            System.Diagnostics.Trace.WriteLine("Execute simple search for: " + query, _cat);
            UniqueMessage uniqueMsg;
            SearchParams = GetSearchOptions(out uniqueMsg);
            if (SearchParams == null)
            {
                string message = StringsProvider1.GetString(this, "InvalidSearchConditions");
                Warning(this, message);
                PublishStartupScript(this, "HideMessage();");
                return;
            }

            // With no subscriber the click only stores the options; nothing is searched.
            if (ExecuteSearch != null)
                ExecuteSearch(SearchParams, lbDateLimit.Value, GetOwners(),uniqueMsg);
            System.Diagnostics.Trace.WriteLine("Execute simple done", _cat);
        }

        /// <summary>
        /// Raised with null event args; the parent decides what switching mode means.
        /// </summary>
        protected void lnkSwitchMode_Click(object sender, EventArgs e)
        {
            if (SwitchOptionsMode != null)
                SwitchOptionsMode(this, null);
        }

        /// <summary>
        /// Saves the current search as a folder node in the user's tree. When existing is false, it
        /// stops if another folder already has the same name. The node is stored under the URL
        /// "searchfolder.aspx?folderid=" plus the lowercase id, and the parent is then told to
        /// refresh and open it.
        /// </summary>
        protected void SaveFolder(string folderId, string folderName, bool existing)
        {
            System.Diagnostics.Trace.WriteLine("Add search folder: " + folderName, _cat);
            try
            {
                UniqueMessage uniqueMsg = null;
                SearchOptions searchParams = GetSearchOptions(out uniqueMsg);
                if (searchParams == null)
                {
                    string message = StringsProvider1.GetString(this, "InvalidSearchConditions");
                    Warning(this, message);
                    PublishStartupScript(this, "HideMessage();");
                    return;
                }
                SFHolder holder = new SFHolder(folderId, folderName, searchParams, lbDateLimit.Value, GetOwners(), uniqueMsg);
                // Sort settings are saved only when the parent answers NeedSortParams; otherwise
                // the holder keeps its defaults.
                if (NeedSortParams != null)
                {
                    bool sort;
                    string sortField;
                    bool sortAscending;
                    NeedSortParams(out sort, out sortField, out sortAscending);
                    holder.Query.Sort = sort;
                    holder.Query.SortField = sortField;
                    holder.Query.Ascending = sortAscending;
                }

                XmlSerializer ser = new XmlSerializer(typeof(SFHolder));
                StringWriter writer = new StringWriter();
                ser.Serialize(writer, holder);
                // The serialized holder is parsed again so that only its root element's outer XML
                // is stored in the tree node.
                XmlDocument xml = new XmlDocument();
                xml.LoadXml(writer.ToString());
                writer.Flush();
                GeneralHelper _generalHelper = new GeneralHelper(this.Context);

                XmlDocument n = new XmlDocument();
                // Loading the profile string does not resolve any external resources.
                n.XmlResolver = null;
                string xmlString = (string)Context.Profile.GetPropertyValue("xmlString");
                // A user with no tree saved in the profile yet has no folders: the tree the loader read stands in.
                if (string.IsNullOrEmpty(xmlString))
                    n = _generalHelper.Host.GetTree();
                else
                    n.LoadXml(xmlString);

                //NON survival critical validation
                //check for folders with the same name, if exists send a warning to the user
                //and return. Search will not be saved.
                XmlNodeList nodesSearchFolder = n.DocumentElement.SelectNodes("//SFHolder");
                // Names are compared case-sensitively and as stored. New names arrive
                // HTML-encoded, so the check runs on the encoded form.
                foreach (XmlNode node in nodesSearchFolder)
                {
                    //if createnew/update existing uses the same name for the folder
                    if (!existing && node.Attributes["FolderName"] != null && !String.IsNullOrEmpty(node.Attributes["FolderName"].Value))
                        if (node.Attributes["FolderName"].Value.Equals(folderName))
                        {
                            System.Diagnostics.Trace.WriteLine("Warning: folder already exists", _cat);
                            if (Warning != null)
                            {
                                string message = StringsProvider1.GetString(this, "FolderExists");
                                Warning(this, message);
                            PublishStartupScript(this, "HideMessage();");
                            }
                            return;
                        }
                }
                // Removing any node at the same URL first makes the save replace an existing
                // folder rather than duplicate it. For a new GUID nothing matches and nothing is
                // removed.
                _generalHelper.Host.RemoveUserNode("searchfolder.aspx?folderid=" + folderId.ToLower(), "folders.aspx");
                _generalHelper.Host.AddUserNode("folders.aspx", true, "search_folder32.gif", "Saved search folder", "search_folder16.gif", "searchfolder.aspx?folderid=" + folderId.ToLower(), folderName, "", xml.DocumentElement.OuterXml, "");
                // Nothing is persisted until this call, so a failure before it leaves the stored
                // tree unchanged.
                _generalHelper.Host.SaveConfigFile();

                if (Message != null)
                {
                    string message = StringsProvider1.GetString(this, "FolderCreated");
                    Message(this, message);
                }

                // Client script that makes the parent window reload the tree and open the saved
                // folder's URL.
                string script = "window.parent.RefreshAndOpenDirect('{0}')";
                if (PublishStartupScript != null)
                    PublishStartupScript(this, string.Format(script, "searchfolder.aspx?folderid=" + folderId.ToLower()));
            }
            catch (Exception ex)
            {
                // Any failure while saving is traced and passed to the parent through the
                // Exception event. Nothing is rethrown.
                System.Diagnostics.Trace.WriteLine("Error: Failed to create search folder: " + ex.Message, _cat);
                if (Exception != null)
                    Exception(this, ex);
            }
        }

        protected void butSaveSearch_Click(object sender, EventArgs e)
        {
            // Each new saved search gets a new GUID as its folder id.
            string folderId = Guid.NewGuid().ToString();

            // Strip any potentially harmful characters that will break HTML code
            string folderName = txtSearchName.Value.Trim().Replace("/", "").Replace("\\", "");
            // A name that is empty after trimming and removing slashes is rejected before anything
            // is saved.
            if (folderName.Length == 0)
            {
                string message=StringsProvider1.GetString(this, "InvalidSearchConditions");
                Warning(this, message);
                PublishStartupScript(this, "HideMessage();");
                return;
            }
            // Encoding happens after the emptiness check, so the encoded name is what gets stored
            // and compared for duplicates.
            folderName = HttpUtility.HtmlEncode(folderName);
            SaveFolder(folderId, folderName, false);
        }

        /// <summary>
        /// Relies on the id and name that DataBind(SFHolder) put in ViewState. Without them the
        /// click only warns.
        /// </summary>
        protected void butSaveOnly_Click(object sender, EventArgs e)
        {
            string folderId = (string)ViewState["folderId"];
            string folderName = (string)ViewState["folderName"];
            if (string.IsNullOrEmpty(folderName) || string.IsNullOrEmpty(folderId))
            {
                string message = StringsProvider1.GetString(this, "InvalidSearchConditions");
                Warning(this, message);
                PublishStartupScript(this, "HideMessage();");
                return;
            }
            // Passing true skips the duplicate-name check, because this folder is expected to keep
            // its own name.
            SaveFolder(folderId, folderName, true);
        }

        #endregion


    }
}
