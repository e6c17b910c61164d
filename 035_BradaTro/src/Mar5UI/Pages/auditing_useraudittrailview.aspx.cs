/*
 * Builds a read-only detail view of one audited user action. Page_Load decodes an encoded query
 * string into name/value pairs and fetches the action record by its numeric id. It then parses the
 * record's semicolon-separated "key:value" metadata into a two-column array that getValue
 * searches. It shows or hides placeholders and fills labels according to the action name. The
 * public layout fields are set along the way, and every failure is funnelled into one generic
 * error message through DisplayException.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using BradaTro.Ada.Services;
using BradaTro.CS;
using BradaTro.Store;
using BradaTro.Ada.Security;
using BradaTro.Web.Code;
using System.Collections.Specialized;

namespace Mar5UI.Pages
{
    /// <summary>
    /// Code-behind page whose state lives in the declared controls and the public layout fields;
    /// all work happens in one pass of Page_Load, with the private helpers each reading one field
    /// of the action record or one metadata key.
    /// </summary>
    public class auditing_useraudittrailview : System.Web.UI.Page
    {
        #region Caching Category
        /// <summary>
        /// Trace category passed as the second argument of every Trace.WriteLine in this class, so
        /// all of the page's log lines can be filtered together.
        /// </summary>
        const string _cat = "auditUAT";
        #endregion

        #region Constants
        private const string _subcat = "VASPX";
        public const string Title = "Properties"; //localizeable string
        public const string OKButtonText = "OK"; //localizable string
        /// <summary>
        /// FullDetails is used when the record has no filter query, because the filter-query
        /// placeholder is hidden; ShortDetails is used when it is shown. Most action cases later
        /// override both with 310.
        /// </summary>
        private const int FullDetails = 228;
        private const int ShortDetails = 108;
        /// <summary>
        /// CONTENT_HEIGHT is the starting content height; the display methods switch it to
        /// CONTENT_HEIGHT_ERR whenever an error or notification is shown.
        /// </summary>
        private const int CONTENT_HEIGHT_ERR = 79;
        private const int CONTENT_HEIGHT = 89;
        /// <summary>
        /// DETAILS_TBL_FULL_WIDTH goes with FullDetails and a zero border; DETAILS_TBL_WIDTH goes
        /// with ShortDetails and a one-unit border.
        /// </summary>
        private const int DETAILS_TBL_FULL_WIDTH = 100;
        private const int DETAILS_TBL_WIDTH = 97;
        #endregion

        #region Controls
        protected System.Web.UI.HtmlControls.HtmlHead Head1;
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        /// <summary>
        /// Each ph* placeholder wraps one caption/value label pair. Page_Load sets Visible on each
        /// placeholder per action name; the default branch of the switch sets none of them.
        /// </summary>
        protected PlaceHolder phErrorMsg;
        protected Label lblErrorMsg;
        protected PlaceHolder phNotificationMsg;
        protected Label lblNotificationMsg;
        protected Label lblDetailsHeader;
        protected Label lblDateTime;
        protected Label lblDateTimeValue;
        protected Label lblUser;
        protected Label lbluserValue;
        protected Label lblAction;
        protected Label lblActionValue;
        protected PlaceHolder phForwardedTo;
        protected Label lblForwardedTo;
        protected Label lblForwardedToValue;
        protected PlaceHolder phMessageId;
        protected Label lblMessageId;
        protected Label lblMessageIdValue;
        protected PlaceHolder phLinkToEmail;
        protected Label lbllinkToEmail;
        protected Label lblLinkToEmailValue;
        protected PlaceHolder phPageNo;
        protected Label lblPageNumber;
        protected Label lblPageNumberValue;
        protected PlaceHolder phUserSearchedFor;
        protected Label lblUserSearchedFor;
        protected Label lblUserSearchedForValue;
        protected PlaceHolder phNoOfAccRet;
        protected Label lblNoOfAccRet;
        protected Label lblNoOfAccRetValue;
        protected PlaceHolder phAttachementName;
        protected Label lblAttachmentName;
        protected Label lblAttachementNameValue;
        protected PlaceHolder phLabel;
        protected Label lblLabel;
        protected Label lblLabelValue;
        protected PlaceHolder phArchiveStore;
        protected Label lblArchiveStore;
        protected Label lblArchiveStoreValue;
        protected PlaceHolder phReturenedEmails;
        protected Label lblReturnedEmails;
        protected Label lblReturnedEmailsValue;
        protected PlaceHolder phFilterQry;
        protected Label lblFilter_Query_AttachmentsHeader;
        #endregion

        #region Variables

        /// <summary>
        /// Layout values computed during Page_Load. Their starting values match the "filter query
        /// shown" layout until the search-query check replaces them.
        /// </summary>
        public int intContentHeight = CONTENT_HEIGHT;
        public int intDetailsHeight = ShortDetails;
        public int intDetailsTableWidth = 97;
        public int intDetailDivBorderPx = 1;
        /// <summary>
        /// Stays empty unless the action record has a non-blank search query, in which case it
        /// points at auditing_getConfigXml.aspx for this action id.
        /// </summary>
        public string strXmlUrl = "";
        #endregion

        //this method is called when the page is loaded.
        protected void Page_Load(object sender, EventArgs e)
        {
            // Starts at -1, but every message that includes actionID comes after the parse
            // succeeds, so -1 never reaches a message.
            long actionID = -1;
            try
            {
                //load querystring and get data from it

                NameValueCollection qsCollection = createNewQueryString();

                // All four keys must be present; a missing key shows the error and returns before
                // any data access.
                if (qsCollection["actionid"] == null || qsCollection["userguid"] == null || qsCollection["uname"] == null || qsCollection["actionname"] == null)
                {
                    DisplayException("Error invalid values passed.", "Invalid values passed. Some value in the querystring is NULL");
                    return;
                }
                // A present but empty value is rejected separately so the trace title tells the
                // two cases apart; whitespace-only values pass this check.
                if (qsCollection["actionid"] == "" || qsCollection["userguid"] == "" || qsCollection["uname"] == "" || qsCollection["actionname"] == "")
                {
                    DisplayException("Error invalid values passed.", "Invalid values passed. Some value in the querystring is empty string");
                    return;
                }

                try
                {
                    // Non-numeric or out-of-range text (for example twenty digits) throws Format
                    // or Overflow exceptions. They are traced here and replaced with a generic
                    // exception that the outer catch shows as the standard error message.
                    actionID = Int64.Parse(qsCollection["actionid"].ToString());
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Error: an error occured during page load while parsing Action Id to long [VASPX]: " + ex.Message, _cat);
                    throw new Exception("Could not parse action id to long");
                }
                string strActionName = qsCollection["actionname"];
                string strUserName = qsCollection["uname"];

                //get additional data using actionID, which is unique and can be used to 
                //retreive a specific useraction instance

                Store.Audit.UserActionData objActionData;
                try
                {
                    // A null result is not checked here. Reading AuditDate below would then throw,
                    // and that catch turns it into the date error message.
                    objActionData = getActionDetails(actionID);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Error: an error occured while getting action data instance [VASPX]: " + ex.Message, _cat);
                    throw new Exception("Could not get action data instance actionID: " + actionID);
                }
                DateTime dtActionTime;
                try
                {
                    dtActionTime = objActionData.AuditDate;
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Error: an error occured during page load while retreiveing date from objActionData [VASPX]: " + ex.Message, _cat);
                    throw new Exception("Could not retreive date from objActionData actionID: " + actionID);
                }
                
                try
                {
                    // A null or whitespace-only query hides the filter-query placeholder and
                    // widens the details area to full width with no border. Any other query keeps
                    // the narrower bordered layout and sets strXmlUrl.
                    if (objActionData.SearchQuery == null)
                    {
                        phFilterQry.Visible = false;
                        intDetailsHeight = FullDetails;
                        intDetailsTableWidth = DETAILS_TBL_FULL_WIDTH;
                        intDetailDivBorderPx = 0;
                    }
                    else if (objActionData.SearchQuery.Trim() == "")
                    {
                        phFilterQry.Visible = false;
                        intDetailsHeight = FullDetails;
                        intDetailsTableWidth = DETAILS_TBL_FULL_WIDTH;
                        intDetailDivBorderPx = 0;
                    }
                    else
                    {
                        // Only actionID is used by the format string; strXmlUrl is read nowhere
                        // else in this class.
                        strXmlUrl = String.Format("auditing_getConfigXml.aspx?actionid={0}&flag=action", actionID, false);
                        phFilterQry.Visible = true;
                        intDetailsHeight = ShortDetails;
                        intDetailsTableWidth = DETAILS_TBL_WIDTH;
                        intDetailDivBorderPx = 1;
                    }
                    
                }
                catch (Exception ex)
                {
                    //localisation not needed, the exception is being rethrown and it is caught and 
                    //displayed. This will reduce the number of strings to be localized

                    System.Diagnostics.Trace.WriteLine("Error: an error occured while could not get search Query from action data instance [VASPX]: " + ex.Message, _cat);
                    throw new Exception("Could not locate search Query for actionID: " + actionID);
                }

                // A null MetaData would throw on Replace. That happens outside any inner try, so
                // it reaches the outer catch directly.
                string strMetaData = objActionData.MetaData;
                //handle '\'character
                strMetaData = strMetaData.Replace(@"\\", @"\");
                
                //split metaData string, split token ';' and form an array of data
                string[] arrMetaData;
                MailHelper mh;

                //key and value pair
                string[,] arr2DKeyValueMetaData;

                try
                {
                    // The raw split gives one entry per ';'. The array returned by
                    // cleanArrayFromEscapeCharacters is what the rest of the method uses, and its
                    // length fixes the row count of the key/value array.
                    arrMetaData = strMetaData.Split(new Char[] { ';' });

                    mh = new MailHelper();
                    arrMetaData = mh.cleanArrayFromEscapeCharacters(arrMetaData, ';');
                    mh = null;

                    // One row per metadata entry, column 0 the key and column 1 the value; rows
                    // for entries without ':' stay null.
                    arr2DKeyValueMetaData = new string[arrMetaData.Length, 2];
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Error: could not split data to array for meta data array generation [VASPX]: " + ex.Message, _cat);
                    throw new Exception("Could not split data to generate meta data array for user actionID: " + actionID);
                }


                try
                {
                    // Each entry containing ':' is split on ':' and passed through the same
                    // cleaning helper, and only tokens 0 and 1 are kept, trimmed. For example,
                    // cleaned tokens "page" and " 2" give the row {"page", "2"}. If cleaning
                    // leaves fewer than two tokens, the index throws and the catch reports a
                    // generic metadata error.
                    for (int i = 0; i < arrMetaData.Length; i++)
                    {
                        if (arrMetaData[i].Contains(":"))
                        {
                            string[] arrToken = arrMetaData[i].Split(new Char[] { ':' });

                            mh = new MailHelper();
                            arrToken = mh.cleanArrayFromEscapeCharacters(arrToken, ':');
                            mh = null;

                            arr2DKeyValueMetaData[i,0] = arrToken[0].Trim();
                            arr2DKeyValueMetaData[i, 1] = arrToken[1].Trim();
                        }
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Error: an error occured while generating meta data array for user action [VASPX]: " + ex.Message, _cat);
                    throw new Exception("Could not generate meta data array user for user action actionID: " + actionID);
                }

                //validate archive store

                string strGUId = getDBGUIdValue(objActionData);

                // The archive-store lookup uses the store and search objects taken from a CSHelper
                // built on the current HTTP context; the helper is constructed inside an
                // AdaCallContext scope.
                ArchiveStoresHelper h;
                CSHelper c = new CSHelper(Context);

                using (AdaCallContext.Enter(false))
                {
                    h = new ArchiveStoresHelper(c.Store,c.Search);
                }

                bool blnArchiveStoreExists = false;
                // The record's database id is matched against every configured archive database,
                // trimmed and lowercased on both sides so case and stray spaces do not matter. The
                // first match stops the scan.
                foreach (Database db in h.ArchiveStores.Databases)
                {
                    if (db.Guid.ToLower().Trim() == strGUId.ToLower().Trim())
                    {
                        blnArchiveStoreExists = true;
                        break;
                    }
                }

                // A missing store is not fatal: a notification is shown, the page continues, and
                // every email or attachment link below falls back to plain text or "N/A".
                if (!blnArchiveStoreExists)
                {
                    DisplayNotification("Email has been either archived or the database is not available", "Cannot view mail details");
                }
                // The action name is trimmed and lowercased before matching, so " Forward "
                // selects the forward case. Any helper that throws inside a case aborts the rest
                // of Page_Load, including the common labels set after the switch.
                switch (strActionName.Trim().ToLower())
                {
                    case "browse":
                        phForwardedTo.Visible = false;
                        phMessageId.Visible = false;
                        phLinkToEmail.Visible = false; //this wont be handled in this iteration (server cost)
                        phArchiveStore.Visible = true;
                        // getArchiveStoreValue throws on a null or blank DbName, which turns the
                        // whole page into the error message.
                        lblArchiveStoreValue.Text = getArchiveStoreValue(objActionData);

                        phReturenedEmails.Visible = true;
                        lblReturnedEmailsValue.Text = getValue(arr2DKeyValueMetaData, "total");

                        phPageNo.Visible = true;
                        lblPageNumberValue.Text = getValue(arr2DKeyValueMetaData, "page");

                        phUserSearchedFor.Visible = true;
                        // The "filter" metadata value is resolved to a display name (or "All
                        // Users"/"All Subordinates") and HTML-encoded before display.
                        lblUserSearchedForValue.Text = HttpUtility.HtmlEncode(getUserName(getValue(arr2DKeyValueMetaData, "filter")));

                        phNoOfAccRet.Visible = false;
                        phLabel.Visible = false;
                        phAttachementName.Visible = false;
                        // 310 replaces whichever details height the search-query check chose; the
                        // search case leaves that earlier value in place.
                        intDetailsHeight = 310;

                        break;

                    // The search view shows only the returned-email total and page number; it sets
                    // no archive store, link or details height.
                    case "search":
                        phForwardedTo.Visible = false;
                        phMessageId.Visible = false;
                        phLinkToEmail.Visible = false; //this wont be handled in this iteration (server cost)
                        phArchiveStore.Visible = false;
                        phReturenedEmails.Visible = true;
                        lblReturnedEmailsValue.Text = getValue(arr2DKeyValueMetaData, "total");

                        phPageNo.Visible = true;
                        lblPageNumberValue.Text = getValue(arr2DKeyValueMetaData, "page");


                        phUserSearchedFor.Visible = false;
                        phNoOfAccRet.Visible = false;
                        phLabel.Visible = false;
                        phAttachementName.Visible = false;

                        break;
                    // The account-list view reuses the "total" metadata key as the number of
                    // accounts returned rather than returned emails.
                    case "accountlist":
                        phForwardedTo.Visible = false;
                        phMessageId.Visible = false;
                        phLinkToEmail.Visible = false; //this wont be handled in this iteration (server cost)
                        phArchiveStore.Visible = true;
                        lblArchiveStoreValue.Text = getArchiveStoreValue(objActionData);

                        phReturenedEmails.Visible = false;
                        phPageNo.Visible = false;
                        phUserSearchedFor.Visible = false;

                        phNoOfAccRet.Visible = true;
                        lblNoOfAccRetValue.Text = getValue(arr2DKeyValueMetaData, "total");

                        phLabel.Visible = false;
                        phAttachementName.Visible = false;
                        intDetailsHeight = 310;
                        break;

                    // Forward is the only case that reads the record's Email field, and a blank
                    // value there aborts the page through getFrowardedToValue.
                    case "forward":
                        phForwardedTo.Visible = true;
                        lblForwardedToValue.Text = getFrowardedToValue(objActionData);
                        phMessageId.Visible = true;
                        lblMessageIdValue.Text = getInetMsgIdValue(objActionData);
                        phLinkToEmail.Visible = true;
                        // The message id from metadata is URL-encoded and any apostrophe becomes
                        // %27, so the value cannot close the single-quoted script argument it is
                        // placed in. The database id is used as the connectionId parameter.
                        string strURI = String.Format("{0}/mailview.aspx?id={1}&connectionId={2}", Context.Request.ApplicationPath, HttpUtility.UrlEncode(getValue(arr2DKeyValueMetaData, "id")).Replace("'", "%27"), getDBGUIdValue(objActionData));
                        // The link markup is only emitted when the archive store was found;
                        // otherwise the link label reads "N/A".
                        if (blnArchiveStoreExists)
                            lblLinkToEmailValue.Text = String.Format("<a href='javascrtipt:void(0)' onmousedown=\"javascript:openFullWindow('{0}')\" target='_blank'>Click to view Email</a>", strURI);
                        else
                            lblLinkToEmailValue.Text = "N/A";

                        phArchiveStore.Visible = true;
                        lblArchiveStoreValue.Text = getArchiveStoreValue(objActionData);
                        phReturenedEmails.Visible = false;
                        phPageNo.Visible = false;
                        phUserSearchedFor.Visible = false;
                        phNoOfAccRet.Visible = false;
                        phLabel.Visible = false;
                        phAttachementName.Visible = false;
                        intDetailsHeight = 310;
                        break;

                    // View, print, addlabel, removelabel and labels all show the Internet message
                    // id, the email link and the archive store; the label cases also show the
                    // HTML-encoded "label" metadata value.
                    case "view":
                        phForwardedTo.Visible = false;
                        phMessageId.Visible = true;
                        lblMessageIdValue.Text = getInetMsgIdValue(objActionData);
                        phLinkToEmail.Visible = true;
                        string strURI_0 = String.Format("{0}/mailview.aspx?id={1}&connectionId={2}", Context.Request.ApplicationPath, HttpUtility.UrlEncode(getValue(arr2DKeyValueMetaData, "id")).Replace("'", "%27"), getDBGUIdValue(objActionData));
                        if (blnArchiveStoreExists)
                            lblLinkToEmailValue.Text = String.Format("<a href='javascrtipt:void(0)' onmousedown=\"javascript:openFullWindow('{0}')\" target='_blank'>Click to view Email</a>", strURI_0);
                        else
                            lblLinkToEmailValue.Text = "N/A";

                        phArchiveStore.Visible = true;
                        lblArchiveStoreValue.Text = getArchiveStoreValue(objActionData);
                        phReturenedEmails.Visible = false;
                        phPageNo.Visible = false;
                        phUserSearchedFor.Visible = false;
                        phNoOfAccRet.Visible = false;
                        phLabel.Visible = false;
                        phAttachementName.Visible = false;
                        intDetailsHeight = 310;
                        break;

                    case "print":
                        phForwardedTo.Visible = false;
                        phMessageId.Visible = true;
                        lblMessageIdValue.Text = getInetMsgIdValue(objActionData);
                        phLinkToEmail.Visible = true;
                        string strURI_1 = String.Format("{0}/mailview.aspx?id={1}&connectionId={2}", Context.Request.ApplicationPath, HttpUtility.UrlEncode(getValue(arr2DKeyValueMetaData, "id")).Replace("'", "%27"), getDBGUIdValue(objActionData));
                        if (blnArchiveStoreExists)
                            lblLinkToEmailValue.Text = String.Format("<a href='javascrtipt:void(0)' onmousedown=\"javascript:openFullWindow('{0}')\" target='_blank'>Click to view Email</a>", strURI_1);
                        else
                            lblLinkToEmailValue.Text = "N/A";

                        phArchiveStore.Visible = true;
                        lblArchiveStoreValue.Text = getArchiveStoreValue(objActionData);
                        phReturenedEmails.Visible = false;
                        phPageNo.Visible = false;
                        phUserSearchedFor.Visible = false;
                        phNoOfAccRet.Visible = false;
                        phLabel.Visible = false;
                        phAttachementName.Visible = false;
                        intDetailsHeight = 310;
                        break;

                    // Download shows the email link and archive store but not the message id.
                    case "download":
                        phForwardedTo.Visible = false;
                        phMessageId.Visible = false;
                        phLinkToEmail.Visible = true;
                        string strURI_2 = String.Format("{0}/mailview.aspx?id={1}&connectionId={2}", Context.Request.ApplicationPath, HttpUtility.UrlEncode(getValue(arr2DKeyValueMetaData, "id")).Replace("'", "%27"), getDBGUIdValue(objActionData));
                        if (blnArchiveStoreExists)
                            lblLinkToEmailValue.Text = String.Format("<a href='javascrtipt:void(0)' onmousedown=\"javascript:openFullWindow('{0}')\" target='_blank'>Click to view Email</a>", strURI_2);
                        else
                            lblLinkToEmailValue.Text = "N/A";

                        phArchiveStore.Visible = true;
                        lblArchiveStoreValue.Text = getArchiveStoreValue(objActionData);
                        phReturenedEmails.Visible = false;
                        phPageNo.Visible = false;
                        phUserSearchedFor.Visible = false;
                        phNoOfAccRet.Visible = false;
                        phLabel.Visible = false;
                        phAttachementName.Visible = false;
                        intDetailsHeight = 310;
                        break;


                    // Both spellings of the action name lead to the same attachment view.
                    case "openattachement":
                    case "openattachment":
                        phForwardedTo.Visible = false;
                        phMessageId.Visible = false;
                        phLinkToEmail.Visible = false;
                        phArchiveStore.Visible = true;
                        lblArchiveStoreValue.Text = getArchiveStoreValue(objActionData);
                        phLinkToEmail.Visible = true;
                        string strURI_3 = String.Format("{0}/mailview.aspx?id={1}&connectionId={2}", Context.Request.ApplicationPath, HttpUtility.UrlEncode(getValue(arr2DKeyValueMetaData, "id")).Replace("'", "%27"), getDBGUIdValue(objActionData));
                        if (blnArchiveStoreExists)
                            lblLinkToEmailValue.Text = String.Format("<a href='javascrtipt:void(0)' onmousedown=\"javascript:openFullWindow('{0}')\" target='_blank'>Click to view Email</a>", strURI_3);
                        else
                            lblLinkToEmailValue.Text = "N/A";

                        phReturenedEmails.Visible = false;
                        phPageNo.Visible = false;
                        phUserSearchedFor.Visible = false;
                        phNoOfAccRet.Visible = false;
                        phLabel.Visible = false;
                        phAttachementName.Visible = true;

                        // The "size" metadata value must parse as a long. A missing key yields "",
                        // and long.Parse then throws, ending in the page-level error message.
                        long lngFileSize = long.Parse(getValue(arr2DKeyValueMetaData, "size"));
                        // The attachment link carries the message id, the database id and the
                        // attachment id ("aid"); both metadata ids are URL-encoded with
                        // apostrophes turned into %27.
                        string strAttachemntViewURI = String.Format("{0}/attachment.aspx?id={1}&connectionId={2}&aid={3}", Context.Request.ApplicationPath, HttpUtility.UrlEncode(getValue(arr2DKeyValueMetaData, "id")).Replace("'", "%27"), getDBGUIdValue(objActionData), HttpUtility.UrlEncode(getValue(arr2DKeyValueMetaData, "aid")).Replace("'", "%27"));
                        // With the store present, the file name becomes a link opened in the top
                        // frame; without it, only the encoded name and readable size are shown.
                        // Both forms append the size, for example "report.pdf (2 KB)".
                        if (blnArchiveStoreExists)
                            lblAttachementNameValue.Text = String.Format("<a href='{0}' target='_top'>{1} ({2})</a>", strAttachemntViewURI, HttpUtility.HtmlEncode(getValue(arr2DKeyValueMetaData, "fname")), getReadableFileSize(lngFileSize));
                        else
                            lblAttachementNameValue.Text = HttpUtility.HtmlEncode(getValue(arr2DKeyValueMetaData, "fname")) + " (" + getReadableFileSize(lngFileSize) + ")"; ;
         
                        intDetailsHeight = 310;
                        break;


                    case "addlabel":
                        phForwardedTo.Visible = false;
                        phMessageId.Visible = true;
                        lblMessageIdValue.Text = getInetMsgIdValue(objActionData);
                        phLinkToEmail.Visible = true;
                        string strURI_4 = String.Format("{0}/mailview.aspx?id={1}&connectionId={2}", Context.Request.ApplicationPath, HttpUtility.UrlEncode(getValue(arr2DKeyValueMetaData, "id")).Replace("'", "%27"), getDBGUIdValue(objActionData));

                        if (blnArchiveStoreExists)
                            lblLinkToEmailValue.Text = String.Format("<a href='javascrtipt:void(0)' onmousedown=\"javascript:openFullWindow('{0}')\" target='_blank'>Click to view Email</a>", strURI_4);
                        else
                            lblLinkToEmailValue.Text = "N/A";

                        phArchiveStore.Visible = true;
                        lblArchiveStoreValue.Text = getArchiveStoreValue(objActionData);
                        phReturenedEmails.Visible = false;
                        phPageNo.Visible = false;
                        phUserSearchedFor.Visible = false;
                        phNoOfAccRet.Visible = false;
                        phLabel.Visible = true;
                        string strLabelValue_0 = getValue(arr2DKeyValueMetaData, "label");
                        lblLabelValue.Text = HttpUtility.HtmlEncode(strLabelValue_0);
                        phAttachementName.Visible = false;
                        intDetailsHeight = 310;

                        break;


                    case "removelabel":
                        phForwardedTo.Visible = false;
                        phMessageId.Visible = true;
                        lblMessageIdValue.Text = getInetMsgIdValue(objActionData);
                        phLinkToEmail.Visible = true;
                        string strURI_5 = String.Format("{0}/mailview.aspx?id={1}&connectionId={2}", Context.Request.ApplicationPath, HttpUtility.UrlEncode(getValue(arr2DKeyValueMetaData, "id")).Replace("'", "%27"), getDBGUIdValue(objActionData));
                        if (blnArchiveStoreExists)
                            lblLinkToEmailValue.Text = String.Format("<a href='javascrtipt:void(0)' onmousedown=\"javascript:openFullWindow('{0}')\" target='_blank'>Click to view Email</a>", strURI_5);
                        else
                            lblLinkToEmailValue.Text = "N/A";

                        phArchiveStore.Visible = true;
                        lblArchiveStoreValue.Text = getArchiveStoreValue(objActionData);
                        phReturenedEmails.Visible = false;
                        phPageNo.Visible = false;
                        phUserSearchedFor.Visible = false;
                        phNoOfAccRet.Visible = false;
                        phLabel.Visible = true;
                        string strLabelValue_1 = getValue(arr2DKeyValueMetaData, "label");
                        lblLabelValue.Text = HttpUtility.HtmlEncode(strLabelValue_1);
                        phAttachementName.Visible = false;
                        intDetailsHeight = 310;
                        break;

                    case "labels":
                        phForwardedTo.Visible = false;
                        phMessageId.Visible = true;
                        lblMessageIdValue.Text = getInetMsgIdValue(objActionData);
                        phLinkToEmail.Visible = true;
                        string strURI_6 = String.Format("{0}/mailview.aspx?id={1}&connectionId={2}", Context.Request.ApplicationPath, HttpUtility.UrlEncode(getValue(arr2DKeyValueMetaData, "id")).Replace("'", "%27"), getDBGUIdValue(objActionData));
                        if (blnArchiveStoreExists)
                            lblLinkToEmailValue.Text = String.Format("<a href='javascrtipt:void(0)' onmousedown=\"javascript:openFullWindow('{0}')\" target='_blank'>Click to view Email</a>", strURI_6);
                        else
                            lblLinkToEmailValue.Text = "N/A";

                        phArchiveStore.Visible = true;
                        lblArchiveStoreValue.Text = getArchiveStoreValue(objActionData);
                        phReturenedEmails.Visible = false;
                        phPageNo.Visible = false;
                        phUserSearchedFor.Visible = false;
                        phNoOfAccRet.Visible = false;
                        phLabel.Visible = true;
                        string strLabelValue_2 = getValue(arr2DKeyValueMetaData, "label");
                        lblLabelValue.Text = HttpUtility.HtmlEncode(strLabelValue_2);
                        phAttachementName.Visible = false;
                        intDetailsHeight = 310;
                        break;
                        

                    // An unknown action name is only traced: no placeholder is changed, and the
                    // common labels below are still filled.
                    default:
                        //the desired action was not found
                        System.Diagnostics.Trace.WriteLine("Error: action name specified (" + strActionName + ") not found [VASPX]: ", _cat);

                        break;
                }

                // These common labels are set only when the switch completes without an exception.
                // The date uses the current culture's month name.
                lblActionValue.Text = HttpUtility.HtmlEncode(strActionName);
                lbluserValue.Text = HttpUtility.HtmlEncode(strUserName);
                lblDateTimeValue.Text = dtActionTime.ToString("dd MMMM yyyy HH:mm:ss");

                System.Diagnostics.Trace.WriteLine("Data successfully loaded and converted from querystring for Action:" + actionID + " [VASPX]: ", _cat);
            }
            catch (Exception ex)
            {
                // Every exception from the steps above, including the rethrown generic ones, ends
                // here; the user sees one fixed message and the detail goes only to trace.
                DisplayException(ex, "An error occured while initialising and loading the data", "Exception thrown during initialisation and Page load");
            }
        }

        /**
         * Returns a readable string from the filesize in BYTES given
         * */
        private string getReadableFileSize(long fileSizeBytes)
        {
            // Sizes above 1022976 bytes (999 × 1024) print in MB with N formatting, for example
            // 2000000 → about 1.91 MB. Sizes from 1000 bytes up print whole KB rounded away from
            // zero, for example 1500 → 1.46 → "1 KB" and 1022976 → "999 KB". Smaller sizes print
            // as bytes.
            try
            {
                string size;
                if (fileSizeBytes > 1022976)
                {
                    size = String.Format("{0:N} MB", fileSizeBytes / 1024.0 / 1024.0);
                }
                else if (fileSizeBytes > 999)
                {
                    //round to whole number and type cast to INT
                    size = String.Format("{0} KB",(int)(Math.Round(fileSizeBytes / 1024.0, MidpointRounding.AwayFromZero)));
                }
                else
                {
                    size = String.Format("{0} b", fileSizeBytes);
                }

                return size;
            }
            catch (Exception ex)
            {
                // On failure the caller gets an empty string rather than an exception, so the
                // attachment label still renders without a size.
                System.Diagnostics.Trace.WriteLine("Error: an error occured while getReadableFileSize() long size value given is null [VASPX]: " + ex.Message, _cat);
                return "";
            }


        }

        /// <summary>
        /// Returns the HTML-encoded DbName for display. A null or whitespace-only name is traced
        /// and thrown, and the catch replaces every failure with one generic exception.
        /// </summary>
        private string getArchiveStoreValue(Store.Audit.UserActionData objActionData)
        {
            try
            {
                if (objActionData.DbName == null)
                {
                    System.Diagnostics.Trace.WriteLine("Error: Archive store name was found as null [VASPX]: ", _cat);
                    throw new Exception("Could not get Archive Store Name. Null Value");
                }


                if (objActionData.DbName.Trim() == "")
                {
                    System.Diagnostics.Trace.WriteLine("Error: Archive store name was found as empty string [VASPX]: ", _cat);
                    throw new Exception("Could not get Archive Store Name. Empty Value");
                }

                return (HttpUtility.HtmlEncode(objActionData.DbName));
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: an error occured while getArchiveStoreValue() [VASPX]: " + ex.Message, _cat);
                throw new Exception("Error in getArchiveStoreValue()");
            }


        }

        /// <summary>
        /// Unlike the archive-store and forwarded-to helpers, a null or blank InetMsgId is only
        /// traced and shown as "N/A"; only unexpected failures throw.
        /// </summary>
        private string getInetMsgIdValue(Store.Audit.UserActionData objActionData)
        {
            try
            {
                if (objActionData.InetMsgId == null)
                {
                    System.Diagnostics.Trace.WriteLine("Warning: InetMsgId was found as null [VASPX]: ", _cat);
                    return "N/A";
                }


                if (objActionData.InetMsgId.Trim() == "")
                {
                    System.Diagnostics.Trace.WriteLine("Warning: InetMsgId was found as empty string [VASPX]: ", _cat);
                    return "N/A";
                }

                return (HttpUtility.HtmlEncode(objActionData.InetMsgId));
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: an error occured while getArchiveStoreValue() [VASPX]: " + ex.Message, _cat);
                throw new Exception("Error in getArchiveStoreValue()");
            }


        }

        /// <summary>
        /// Used only by the forward case; a null or blank Email throws, so a forward record without
        /// a recipient shows the page-level error.
        /// </summary>
        private string getFrowardedToValue(Store.Audit.UserActionData objActionData)
        {
            try
            {
                if (objActionData.Email == null)
                {
                    System.Diagnostics.Trace.WriteLine("Error: Forwarded to was found as null [VASPX]: ", _cat);
                    throw new Exception("Could not get Forwarded to. Null Value");
                }



                if (objActionData.Email.Trim() == "")
                {
                    System.Diagnostics.Trace.WriteLine("Error: Forwarded to was found as empty string [VASPX]: ", _cat);
                    throw new Exception("Could not get Forwarded to. Empty Value");
                }

                return (HttpUtility.HtmlEncode(objActionData.Email));
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: an error occured while getFrowardedToValue() [VASPX]: " + ex.Message, _cat);
                throw new Exception("Error in getFrowardedToValue()");
            }


        }

        /// <summary>
        /// The database id as text, HTML-encoded. The same string is compared against the archive
        /// stores and embedded as connectionId in the email and attachment links.
        /// </summary>
        private string getDBGUIdValue(Store.Audit.UserActionData objActionData)
        {
            try
            {
                if (objActionData.DbGuid.ToString().Trim() == "")
                {
                    System.Diagnostics.Trace.WriteLine("Error: Message Id was found as empty string [VASPX]: ", _cat);
                    throw new Exception("Could not get DBGUId. Empty Value");
                }

                return (HttpUtility.HtmlEncode(objActionData.DbGuid.ToString()));
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: an error occured while getDBGUIdValue() [VASPX]: " + ex.Message, _cat);
                throw new Exception("Error in getDBGUIdValue()");
            }


        }

        //NOTE: doesnt need to be localised as it is not dependent on current locale
        /**
         * * creates a new querystring out of a existing querystring
         * * generates a new NameValuecollection from all the querystring (excludes "?" character). 
         * * Returns a NameValueCollection
         * */
        private NameValueCollection createNewQueryString()
        {
            // The raw query string is URL-decoded, then HTML-decoded, then Base64-decoded as
            // UTF-16 text. The resulting text holds '|'-separated "name=value" items whose values
            // are themselves Base64 UTF-16, for example "actionid=<b64>|uname=<b64>".
            try
            {
                string unEncryptedQueryString = HttpUtility.HtmlDecode(HttpUtility.UrlDecode(Request.QueryString.ToString()));
                unEncryptedQueryString = fromBase64(unEncryptedQueryString);

                NameValueCollection vals = new NameValueCollection();

                foreach (string item in unEncryptedQueryString.Split("|".ToCharArray()))
                {
                    // The split is limited to two parts, so '=' inside an encoded value (such as
                    // Base64 padding) stays in the value. An item with no '=' has no tokens[1] and
                    // throws, which the catch turns into a generic exception.
                    string[] tokens = item.Split("=".ToCharArray(), 2);
                    // NameValueCollection.Add keeps duplicate names, and its indexer then returns
                    // the values joined by commas. A repeated actionid would therefore fail the
                    // later Int64.Parse.
                    vals.Add(tokens[0], fromBase64(tokens[1]));
                }
                return vals;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: while creating a new querystring [VASPX]: " + ex.Message, _cat);
                throw new Exception("Could not createNewQueryString()");
            }

        }

        private string fromBase64(string value)
        {
            try
            {
                // Invalid Base64 or a null input throws and is rethrown as a generic exception.
                // The decoded bytes are read as UTF-16 little-endian, which must match how the
                // values were encoded.
                byte[] bytes = Convert.FromBase64String(value);
                return System.Text.Encoding.Unicode.GetString(bytes);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: while converting fromBase64 (Null returned) [VASPX]: " + ex.Message, _cat);
                throw new Exception("Could not convert fromBase64()");
            }

        }

        /**
         * * used to search through a key-value string array and get a particular value base dupon the key
         * * */
        private string getValue(string[,] arrValues, string keyword)
        {
            try
            {
                // Length of a [n,2] array is 2n, so halving it gives the row count. Matching is
                // exact and case-sensitive on the trimmed key, and the first matching row wins.
                // Null rows from entries without ':' never match. For example, rows
                // {total,25},{page,2} give "2" for "page" and "" for "Page".
                for (int i = 0; i < (arrValues.Length) / 2; i++)
                {
                    if (arrValues[i, 0] == keyword)
                        return arrValues[i, 1];
                }
                // A missing key gives an empty string rather than null, so callers can encode or
                // concatenate it directly; only long.Parse on "size" fails on it.
                return "";
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: while getting value for keyword: " + keyword + " for values: " + arrValues.ToString() + " [VASPX]: " + ex.Message, _cat);
                throw new Exception("Could not getValue()");
            }
        }

        /**
         * * Takes in an GUID as a string and gets corresponding Display name and UserLogin
         * * Returns a string which is formatted as follows:
         **     Display Name(UserLogin)
         *      if there is an error with getting the username, the strings "N/A" is returned
         * * */
        private string getUserName(string userGUID)
        {
            try
            {

                // "*" and "%" are handled as wildcards before any directory lookup. Every other
                // value has its hyphens removed before GetUserByID and is formatted as
                // "DisplayName(Name)" with no space.
                if (userGUID.Trim() == "*")
                    return "All Users";
                else if (userGUID.Trim() == "%")
                    return "All Subordinates";
                else
                {
                    AdaInformation objAda = new AdaInformation();
                    string username;
                    using (AdaCallContext.Enter(false))
                    {
                        AdaIdentity objAdaId = objAda.GetUserByID((userGUID.Replace("-", "")).ToString());
                        username = String.Format("{0}({1})", objAdaId.DisplayName, objAdaId.Name);
                    }
                    return username;

                }

            }
            catch (Exception ex)
            {
                // Any lookup failure, including a null identity result, is traced and shown as
                // "N/A" instead of failing the page.
                System.Diagnostics.Trace.WriteLine("Error: while getting getting user information for user GUID: " + userGUID + " [VASPX]: " + ex.Message, _cat);
                return "N/A";
            }
        }

        private Store.Audit.UserActionData getActionDetails(long actionId)
        {
            try
            {
                // The audit record is fetched inside an AdaCallContext scope through a fresh
                // AuditDataRetrieval instance; any failure becomes a generic exception that
                // Page_Load traces again with the action id.
                using (AdaCallContext.Enter(false))
                {
                    AuditDataRetrieval objAuditretrieve = AuditDataRetrieval.CreateInstance();
                    return objAuditretrieve.GetUserActionData(actionId);

                }

            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: could not get action details for actionID: " + actionId + " [VASPX]: " + ex.Message, _cat);
                throw new Exception("Could not getActionDetails()");
            }
        }


        #region Methods
        /// <summary>
        /// Shows the given text in the error placeholder and switches to the error content height.
        /// Unlike the exception overload, it leaves any visible notification in place.
        /// </summary>
        protected void DisplayException(string strMessageToBeDisplayed, string strTitle)
        {
            try
            {
                System.Diagnostics.Trace.WriteLine("Error: " + strTitle + " [VASPX]", _cat);
                phErrorMsg.Visible = true;
                lblErrorMsg.Text = strMessageToBeDisplayed;

                intContentHeight = CONTENT_HEIGHT_ERR;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: an error occured while displaying error message (WE)[VASPX]: " + ex.Message, _cat);
                return;
            }


        }
        /// <summary>
        /// Shows an informational message and uses the same reduced content height as errors; a
        /// later DisplayException(Exception, ...) hides it again.
        /// </summary>
        protected void DisplayNotification(string strMessageToBeDisplayed, string strTitle)
        {
            try
            {
                System.Diagnostics.Trace.WriteLine("Info: " + strTitle + " [VASPX]", _cat);
                phNotificationMsg.Visible = true;
                lblNotificationMsg.Text = strMessageToBeDisplayed;

                intContentHeight = CONTENT_HEIGHT_ERR;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: an error occured while displaying error message (WE)[VASPX]: " + ex.Message, _cat);
                return;
            }


        }

        /// <summary>
        /// Used by the outer catch in Page_Load. Only the exception's message is traced, and the
        /// notification placeholder is hidden so the error is the only message shown.
        /// </summary>
        protected void DisplayException(Exception se, string strMessageToBeDisplayed, string strTitle)
        {
            try
            {
                System.Diagnostics.Trace.WriteLine("Error: " + strTitle + " [VASPX]: " + se.Message, _cat);
                phErrorMsg.Visible = true;
                phNotificationMsg.Visible = false;
                lblErrorMsg.Text = strMessageToBeDisplayed;

                intContentHeight = CONTENT_HEIGHT_ERR;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: an error occured while displaying error message [VASPX]: " + ex.Message, _cat);
                return;

            }


        }

        #endregion
    }
}
