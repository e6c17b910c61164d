/*
 * Shows the stored details of one audited user action. Page_Load rebuilds the request's parameters
 * through createNewQueryString and fromBase64, loads the action record by its id, and splits the
 * record's metadata text into key/value rows that getValue searches. It then checks the action's
 * database GUID against the configured archive stores, and switches on the action name to choose
 * which detail rows are visible and what each label shows. The public integer fields and strXmlUrl
 * hold layout values chosen during the load. Every failing step logs a trace line and throws; the
 * outer catch in Page_Load turns any such exception into the localized error panel.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Diagnostics;

using BradaTro.Store;
using Store.Audit;
using BradaTro.Ada.Services;
using BradaTro.Ada.Security;
using BradaTro.CS;
using BradaTro.Web.Code;
using LANDETRO.Common.Web.Localization;

namespace BradaTro.Web
{
    /// <summary>
    /// Summary description for useraudittrailview.
    /// </summary>
    public class auditing_useraudittrailview : System.Web.UI.Page
    {
        //constants
        //category for writing trace messsages
        private const string _cat = "auditUAT";
        private const string _subcat = "VASPX";
        //page height constant - full details in message header
        public int intContentHeight = CONTENT_HEIGHT;
        /// <summary>
        /// Height used when the action has no search query and the filter section is hidden; it
        /// goes with DETAILS_TBL_FULL_WIDTH and a zero border. ShortDetails, DETAILS_TBL_WIDTH and
        /// a 1px border are the set used when the filter section is shown.
        /// </summary>
        const int FullDetails = 228;
        //page height constant - short details in message header
        const int ShortDetails = 108;
        //page height constant - err msg
        const int CONTENT_HEIGHT_ERR = 79;
        //content height
        const int CONTENT_HEIGHT = 89;

        //details table width - for full details
        const int DETAILS_TBL_FULL_WIDTH = 100;
        //retails table width - for short details
        const int DETAILS_TBL_WIDTH = 97;
        //default value for retails table width - full details is set as default value
        public int intDetailsTableWidth = DETAILS_TBL_WIDTH;
        //default value for details height - full detail is shown as default
        public int intDetailsHeight = ShortDetails;
        //default value for mail details container div border pixels
        public int intDetailDivBorderPx = 1;
        //xml URL to be passed
        public string strXmlUrl = "";

        //page controls
        protected HtmlHead Head1;
        protected HtmlForm form1;
        /// <summary>
        /// Error and notification panels are made visible only by DisplayException and
        /// DisplayNotification; both also switch intContentHeight to CONTENT_HEIGHT_ERR.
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
        /// <summary>
        /// Every localized text on the page, including the Title and OKButtonText properties, comes
        /// from this provider, which OnInit initialises.
        /// </summary>
        protected StringsProvider StringsProvider1;

        /// <summary>
        /// Looked up again on each read; nothing is cached.
        /// </summary>
        public string Title
        {
            get
            {
                return StringsProvider1.GetString("/common_auditing.View.Properties");
            }
        }

        public string OKButtonText
        {
            get
            {
                return StringsProvider1.GetString("/common_auditing.View.OK");
            }
        }

        /// <summary>
        /// BeginInit and EndInit run before base.OnInit, so the provider has finished initialising
        /// before later page events such as Page_Load ask it for strings.
        /// </summary>
        protected override void OnInit( EventArgs e )
        {
            StringsProvider1.BeginInit();
            StringsProvider1.EndInit();

            base.OnInit( e );
        }

        protected void Page_Load(object sender, System.EventArgs e)
        {
            // Stays -1 only until parsing succeeds; error messages after that point include the
            // parsed id.
            Int64 actionId = -1;
            // Inner catch blocks rethrow with a shorter message; this outer try catches them all,
            // so a failure at any step ends the load and shows one generic error.
            try
            {

                //create new querystring
                NameValueCollection QueryString = createNewQueryString();

                //Check for null in querystring values
                if (QueryString["actionid"] == null
                    || QueryString["userguid"] == null
                    || QueryString["uname"] == null
                    || QueryString["actionname"] == null)
                {
                    //show Error message
                    DisplayException(StringsProvider1.GetString("/common_auditing..ErrorInvalidValuesPassed"), "Invalid values passed. Some value in the querystring is NULL");
                    // Returning leaves every detail placeholder and layout field at its starting
                    // value, with only the error panel added.
                    return;
                }

                //Check for empty string input in querystring values
                if (QueryString["actionid"] == "" 
                    || QueryString["userguid"] == ""
                    || QueryString["uname"] == ""
                    || QueryString["actionname"] == "")
                {
                    //show Error message
                    DisplayException(StringsProvider1.GetString("/common_auditing..ErrorInvalidValuesPassed"), "Invalid values passed. Some value in the querystring is empty string");
                    // Only exactly empty values are rejected here; a value made only of spaces
                    // passes and fails later, when it is parsed or looked up.
                    return;
                }
                else
                {
                    // Int64.Parse throws on text such as "12a" or on values beyond the Int64
                    // range; the original message goes to the trace and a new exception goes to
                    // the outer catch.
                    try
                    {
                        //get actionid
                        actionId = Int64.Parse(QueryString["actionid"].ToString());
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine("Error: an error occured during page load while parsing Action Id to long [VASPX]: " + ex.Message, _cat);
                        throw new Exception("Could not parse action id to long");
                    }
                }

                //get action name
                string strActionName = QueryString["actionname"];
                //get user name
                string strUserName = QueryString["uname"];

                //--------------------- get details action
                UserActionData objActionData;
                try
                {
                    // A record that cannot be fetched ends the load here; the action name and user
                    // name have already been read but nothing is shown yet.
                    objActionData = getActionDetails(actionId);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Error: an error occured while getting action data instance [VASPX]: "+ ex.Message, _cat);
                    throw new Exception("Could not get action data instance actionID: "+actionId);
                }

                //get date time of this action
                DateTime dtDateTime;
                try
                {
                    // Reading from the record here also catches a null record, which would throw a
                    // NullReferenceException at this point.
                    dtDateTime = objActionData.AuditDate;
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Error: an error occured during page load while retreiveing date from objActionData [VASPX]: " + ex.Message, _cat);
                    throw new Exception("Could not retreive date from objActionData actionID: " + actionId);
                }


                //check for filter
                try
                {
                    // A null query and a blank query get the same layout: filter section hidden,
                    // taller details area, full-width table, no border.
                    if (objActionData.SearchQuery == null)
                    {
                        phFilterQry.Visible = false;
                        intDetailsHeight = FullDetails;
                        intDetailsTableWidth = DETAILS_TBL_FULL_WIDTH;
                        intDetailDivBorderPx = 0;
                    }
                    else
                    {
                        // Trim makes a query of only spaces count as blank.
                        if (objActionData.SearchQuery.Trim() == "")
                        {
                            //filter query
                            phFilterQry.Visible = false;
                            intDetailsHeight = FullDetails;
                            intDetailsTableWidth = DETAILS_TBL_FULL_WIDTH;
                            intDetailDivBorderPx = 0;
                        }
                        else
                        {
                            //xml URL
                            strXmlUrl = string.Format("auditing_getConfigXml.aspx?actionid={0}&flag=action", actionId, "false");
                            // For actionId 42 this gives
                            // "auditing_getConfigXml.aspx?actionid=42&flag=action"; the format
                            // string has only the {0} placeholder.
                            phFilterQry.Visible = true;
                            intDetailsHeight = ShortDetails;
                            intDetailsTableWidth = DETAILS_TBL_WIDTH;
                            intDetailDivBorderPx = 1;
                        }
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Error: an error occured while could not get search Query from action data instance [VASPX]: " + ex.Message, _cat);
                    throw new Exception("Could not locate search Query for actionID: " + actionId);
                }

                //remove the  escape charaters from metadata
                String strMetaData = objActionData.MetaData;
                // Each doubled backslash becomes one, so stored text such as C:\\dir reads as
                // C:\dir before splitting.
                strMetaData = strMetaData.Replace("\\\\", "\\");

                string[] arrMetaTmp;
                MailHelper objMailHlp;
                //clean array from escape characters

                //split metadata
                try
                {
                    // The metadata is a list of "key:value" pairs separated by ';'. The pieces and
                    // the separator go to MailHelper.cleanArrayFromEscapeCharacters, and the
                    // result replaces the raw split.
                    arrMetaTmp = strMetaData.Split(new char[] { ';' });
                    objMailHlp = new MailHelper();
                    arrMetaTmp = objMailHlp.cleanArrayFromEscapeCharacters(arrMetaTmp, ';');
                    objMailHlp = null;
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Error: could not split data to array for meta data array generation [VASPX]: " + ex.Message, _cat);
                    throw new Exception("Could not split data to generate meta data array for user actionID: " + actionId);
                }

                //generate multi-dimentional-string array from splitted meta data
                string[,] arrMeta;
                string[] arrMetaTmp2;
                MailHelper objMailHlp2;
                try
                {
                    // One row per piece. A piece with no ':' leaves both columns of its row null,
                    // so getValue never matches it. For "total:5;page:2" the rows are {total,5}
                    // and {page,2}.
                    arrMeta = new String[arrMetaTmp.Length, 2];
                    //----------------- Activities based on Activity Name
                    //activity-depended details for action instance
                    for (int i = 0; i <= arrMetaTmp.Length - 1; i++)
                    {
                        if (arrMetaTmp[i].Contains(":"))
                        {
                            // The second pass splits each piece on ':' and runs it through the
                            // same cleaning helper. Only the first two parts are kept and trimmed.
                            // If the cleaned array has fewer than two entries, the index throws
                            // and the load fails here.
                            arrMetaTmp2 = arrMetaTmp[i].Split(new char[] { ':' });
                            objMailHlp2 = new MailHelper();
                            arrMetaTmp2 = objMailHlp2.cleanArrayFromEscapeCharacters(arrMetaTmp2, ':');
                            objMailHlp2 = null;

                            arrMeta[i, 0] = arrMetaTmp2[0].Trim();
                            arrMeta[i, 1] = arrMetaTmp2[1].Trim();
                        }
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Error: an error occured while generating meta data array for user action [VASPX]: " + ex.Message, _cat);
                    throw new Exception("Could not generate meta data array user for user action actionID: " + actionId);
                }

                //get guid from activity data
                string strDBGuid = getDBGUIdValue(objActionData);

                //check for guid-environment-availability
                ArchiveStoresHelper objAsh;
                // The helper is built inside an AdaCallContext scope that ends as soon as
                // construction finishes; the loop over its stores runs after the scope is
                // disposed.
                CSHelper csHelper = new CSHelper(Context);
                using (AdaCallContext.Enter(false))
                {
                    objAsh = new ArchiveStoresHelper(csHelper.Store, csHelper.Search);
                }
                bool foundAStore = false;
                foreach (Database db in objAsh.ArchiveStores.Databases)
                {
                    // Both GUID strings are lower-cased and trimmed before the comparison, so case
                    // and surrounding spaces do not prevent a match.
                    if (db.Guid.ToLower().Trim() == strDBGuid.ToLower().Trim())
                    {
                        foundAStore = true;
                        break;
                    }
                }
                // A missing store does not stop the page. It shows a notification, and the cases
                // below put the "NA" text where the mail link would be.
                if (foundAStore == false) 
                {
                    DisplayNotification(StringsProvider1.GetString(this, "ErrorEmailArchivedOrDbNotAvailable"), "Cannot view mail details");
                }

                //get values based on the action type
                switch (strActionName.Trim().ToLower())
                {
                    // The trimmed, lower-cased action name picks a case. Each named case sets the
                    // visibility of the ten detail placeholders; the default case leaves them
                    // untouched. Most cases also set intDetailsHeight to 310, replacing the height
                    // chosen by the filter check. The search case keeps 228 or 108.
                    case "browse":
                        phForwardedTo.Visible = false;
                        phMessageId.Visible = false;
                        phLinkToEmail.Visible = false;
                        phArchiveStore.Visible = true;
                        lblArchiveStoreValue.Text = getArchiveStoreValue(objActionData);
                        phReturenedEmails.Visible = true;
                        //returned emails
                        lblReturnedEmailsValue.Text = HttpUtility.HtmlEncode(getValue(arrMeta, "total"));
                        phPageNo.Visible = true;
                        //get page number value
                        lblPageNumberValue.Text = HttpUtility.HtmlEncode(getValue(arrMeta, "page"));
                        phUserSearchedFor.Visible = true;
                        //get User Searched For Value
                        lblUserSearchedForValue.Text = HttpUtility.HtmlEncode(getUserName(getValue(arrMeta, "filter")));
                        phNoOfAccRet.Visible = false;
                        phLabel.Visible = false;
                        phAttachementName.Visible = false;
                        intDetailsHeight = 310;
                        break;
                    // Search shows only the returned-email count and the page number, with no
                    // archive store row.
                    case "search":
                        phForwardedTo.Visible = false;
                        phMessageId.Visible = false;
                        phLinkToEmail.Visible = false;
                        phArchiveStore.Visible = false;
                        phReturenedEmails.Visible = true;
                        //returned emails
                        lblReturnedEmailsValue.Text = HttpUtility.HtmlEncode(getValue(arrMeta, "total"));
                        phPageNo.Visible = true;
                        //get page number value
                        lblPageNumberValue.Text = HttpUtility.HtmlEncode(getValue(arrMeta, "page"));
                        phUserSearchedFor.Visible = false;
                        phNoOfAccRet.Visible = false;
                        phLabel.Visible = false;             
                        phAttachementName.Visible = false;
                        break;
                    // Here the metadata key "total" holds the number of accounts returned, not
                    // emails.
                    case "accountlist":
                        phForwardedTo.Visible = false;
                        phMessageId.Visible = false;
                        phLinkToEmail.Visible = false;
                        phArchiveStore.Visible = true;
                        lblArchiveStoreValue.Text = getArchiveStoreValue(objActionData);
                        phReturenedEmails.Visible = false;
                        phPageNo.Visible = false;
                        phUserSearchedFor.Visible = false;
                        phNoOfAccRet.Visible = true;
                        //get total accounts retrieved
                        lblNoOfAccRetValue.Text = HttpUtility.HtmlEncode(getValue(arrMeta, "total"));
                        phLabel.Visible = false;
                        phAttachementName.Visible = false;
                        intDetailsHeight = 310;
                        break;
                    // getFrowardedToValue throws when the record has no e-mail address, so a
                    // forward record without one ends in the error panel rather than an empty row.
                    case "forward":
                        phForwardedTo.Visible = true;
                        lblForwardedToValue.Text = getFrowardedToValue(objActionData);
                        phMessageId.Visible = true;
                        lblMessageIdValue.Text = getInetMsgIdValue(objActionData);
                        phLinkToEmail.Visible = true;
                        // The id is URL-encoded, and apostrophes are then replaced with %27
                        // because the URL is placed inside a single-quoted JavaScript argument.
                        // For example, the id a'b becomes a%27b.
                        string url = string.Format("{0}/mailview.aspx?id={1}&connectionId={2}", this.Context.Request.ApplicationPath, HttpUtility.UrlEncode(getValue(arrMeta, "id")).Replace("'", "%27"), getDBGUIdValue(objActionData));
                        // The clickable link is produced only when the record's database is one of
                        // the archive stores; otherwise the row shows the localized "NA" text.
                        if (foundAStore)
                        {
                            // The label's text is written out as raw HTML, so the anchor renders
                            // as a link whose onmousedown handler opens the URL through
                            // openFullWindow.
                            lblLinkToEmailValue.Text = string.Format("<a href='javascrtipt:void(0)' onmousedown=\"javascript:openFullWindow('{0}')\" target='_blank'>{1}</a>", url, StringsProvider1.GetString(this, "ClickToViewEmail"));
                        }
                        else
                            lblLinkToEmailValue.Text = StringsProvider1.GetString(this, "NA");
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

                    // View, print and the three label actions fill the same rows as forward, minus
                    // the forwarded-to row: message id, mail link and archive store.
                    case "view":
                        phForwardedTo.Visible = false;
                        phMessageId.Visible = true;
                        lblMessageIdValue.Text = getInetMsgIdValue(objActionData);
                        phLinkToEmail.Visible = true;
                        url = string.Format("{0}/mailview.aspx?id={1}&connectionId={2}",this.Context.Request.ApplicationPath,HttpUtility.UrlEncode(getValue(arrMeta,"id")).Replace("'", "%27"),getDBGUIdValue(objActionData));
                        if (foundAStore)
                            lblLinkToEmailValue.Text = string.Format("<a href='javascrtipt:void(0)' onmousedown=\"javascript:openFullWindow('{0}')\" target='_blank'>{1}</a>",url,StringsProvider1.GetString(this, "ClickToViewEmail"));
                        else
                            lblLinkToEmailValue.Text = StringsProvider1.GetString(this, "NA");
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

                    // Print is handled identically to view.
                    case "print":
                        phForwardedTo.Visible = false;
                        phMessageId.Visible = true;
                        lblMessageIdValue.Text = getInetMsgIdValue(objActionData);
                        phLinkToEmail.Visible = true;
                        url = string.Format("{0}/mailview.aspx?id={1}&connectionId={2}", this.Context.Request.ApplicationPath, HttpUtility.UrlEncode(getValue(arrMeta, "id")).Replace("'", "%27"), getDBGUIdValue(objActionData));
                        if (foundAStore)
                            lblLinkToEmailValue.Text = string.Format("<a href='javascrtipt:void(0)' onmousedown=\"javascript:openFullWindow('{0}')\" target='_blank'>{1}</a>", url, StringsProvider1.GetString(this, "ClickToViewEmail"));
                        else
                            lblLinkToEmailValue.Text = StringsProvider1.GetString(this, "NA");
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

                    // Download shows the mail link and archive store but no message id.
                    case "download":
                        phForwardedTo.Visible = false;
                        phMessageId.Visible = false;
                        phLinkToEmail.Visible = true;
                        url = string.Format("{0}/mailview.aspx?id={1}&connectionId={2}", this.Context.Request.ApplicationPath, HttpUtility.UrlEncode(getValue(arrMeta, "id")).Replace("'", "%27"), getDBGUIdValue(objActionData));
                        if (foundAStore)
                            lblLinkToEmailValue.Text = string.Format("<a href='javascrtipt:void(0)' onmousedown=\"javascript:openFullWindow('{0}')\" target='_blank'>{1}</a>", url, StringsProvider1.GetString(this, "ClickToViewEmail"));
                        else
                            lblLinkToEmailValue.Text = StringsProvider1.GetString(this, "NA");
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

                    // Both spellings of the action name are handled by the same branch.
                    case "openattachment":
                    case "openattachement":
                        phForwardedTo.Visible = false;
                        phMessageId.Visible = false;
                        phLinkToEmail.Visible = false;
                        phArchiveStore.Visible = true;
                        lblArchiveStoreValue.Text = getArchiveStoreValue(objActionData);
                        // The link row is set visible again here, after the false above, so the
                        // mail link row is shown for attachments.
                        phLinkToEmail.Visible = true;
                        url = string.Format("{0}/mailview.aspx?id={1}&connectionId={2}", this.Context.Request.ApplicationPath, HttpUtility.UrlEncode(getValue(arrMeta, "id")).Replace("'", "%27"), getDBGUIdValue(objActionData));
                        if (foundAStore)
                            lblLinkToEmailValue.Text = string.Format("<a href='javascrtipt:void(0)' onmousedown=\"javascript:openFullWindow('{0}')\" target='_blank'>{1}</a>", url, StringsProvider1.GetString(this, "ClickToViewEmail"));
                        else
                            lblLinkToEmailValue.Text = StringsProvider1.GetString(this, "NA");
                        phReturenedEmails.Visible = false;
                        phPageNo.Visible = false;
                        phUserSearchedFor.Visible = false;
                        phNoOfAccRet.Visible = false;
                        phLabel.Visible = false;
                        // The next line parses the metadata "size" with Int64.Parse. A missing
                        // size makes getValue return "", which throws and sends the whole page to
                        // the error panel.
                        phAttachementName.Visible = true;
                        //open attachment.aspx without requesting the authentication and store and message part
                        long size = Int64.Parse(getValue(arrMeta, "size"));
                        // The attachment URL encodes both id and aid. Unlike the mail links it
                        // opens directly with target '_top', so the URL is HTML-attribute-encoded
                        // rather than placed in JavaScript.
                        url = String.Format("{0}/attachment.aspx?id={1}&connectionId={2}&aid={3}", Context.Request.ApplicationPath, HttpUtility.UrlEncode(getValue(arrMeta, "id")), getDBGUIdValue(objActionData), HttpUtility.UrlEncode(getValue(arrMeta, "aid")));
                        if (foundAStore)
                        {
                            // The link text is the file name plus a readable size, for example
                            // "report.pdf (3 KB)"; both parts are HTML-encoded.
                            lblAttachementNameValue.Text = string.Format("<a href='{0}' target='_top'>{1} ({2})</a>", HttpUtility.HtmlAttributeEncode(url), HttpUtility.HtmlEncode(getValue(arrMeta, "fname")), HttpUtility.HtmlEncode(getReadableFileSize(size)));
                        }
                        else
                        {
                            // Without a matching store, the same name and size are shown as
                            // encoded plain text.
                            lblAttachementNameValue.Text = HttpUtility.HtmlEncode(getValue(arrMeta, "fname") + " (" + getReadableFileSize(size) + ")");
                        }
                        intDetailsHeight = 310;
                        break;

                    // The three label actions differ from view only by also showing the metadata
                    // "label" value, HTML-encoded.
                    case "addlabel":
                        phForwardedTo.Visible = false;
                        phMessageId.Visible = true;
                        lblMessageIdValue.Text = getInetMsgIdValue(objActionData);
                        phLinkToEmail.Visible = true;
                        url = string.Format("{0}/mailview.aspx?id={1}&connectionId={2}", this.Context.Request.ApplicationPath, HttpUtility.UrlEncode(getValue(arrMeta, "id")).Replace("'", "%27"), getDBGUIdValue(objActionData));
                        if (foundAStore)
                            lblLinkToEmailValue.Text = string.Format("<a href='javascrtipt:void(0)' onmousedown=\"javascript:openFullWindow('{0}')\" target='_blank'>{1}</a>", url, StringsProvider1.GetString(this, "ClickToViewEmail"));                            
                        else
                            lblLinkToEmailValue.Text = StringsProvider1.GetString(this, "NA");
                        phArchiveStore.Visible = true;
                        lblArchiveStoreValue.Text = getArchiveStoreValue(objActionData);
                        phReturenedEmails.Visible = false;
                        phPageNo.Visible = false;
                        phUserSearchedFor.Visible = false;
                        phNoOfAccRet.Visible = false;
                        phLabel.Visible = true;
                        string strLabelValue = getValue(arrMeta, "label");
                        lblLabelValue.Text = HttpUtility.HtmlEncode(strLabelValue);
                        phAttachementName.Visible = false;
                        intDetailsHeight = 310;
                        break;

                    // Handled exactly like addlabel.
                    case "removelabel":
                        phForwardedTo.Visible = false;
                        phMessageId.Visible = true;
                        lblMessageIdValue.Text = getInetMsgIdValue(objActionData);
                        phLinkToEmail.Visible = true;
                        url = string.Format("{0}/mailview.aspx?id={1}&connectionId={2}", this.Context.Request.ApplicationPath, HttpUtility.UrlEncode(getValue(arrMeta, "id")).Replace("'", "%27"), getDBGUIdValue(objActionData));
                        if (foundAStore)
                            lblLinkToEmailValue.Text = string.Format("<a href='javascrtipt:void(0)' onmousedown=\"javascript:openFullWindow('{0}')\" target='_blank'>{1}</a>", url, StringsProvider1.GetString(this, "ClickToViewEmail"));
                        else
                            lblLinkToEmailValue.Text = StringsProvider1.GetString(this, "NA");
                        phArchiveStore.Visible = true;
                        lblArchiveStoreValue.Text = getArchiveStoreValue(objActionData);
                        phReturenedEmails.Visible = false;
                        phPageNo.Visible = false;
                        phUserSearchedFor.Visible = false;
                        phNoOfAccRet.Visible = false;
                        phLabel.Visible = true;
                        strLabelValue = getValue(arrMeta, "label");
                        lblLabelValue.Text = HttpUtility.HtmlEncode(strLabelValue);
                        phAttachementName.Visible = false;
                        intDetailsHeight = 310;
                        break;

                    // Handled exactly like addlabel.
                    case "labels":
                        phForwardedTo.Visible = false;
                        phMessageId.Visible = true;
                        lblMessageIdValue.Text = getInetMsgIdValue(objActionData);
                        phLinkToEmail.Visible = true;
                        url = string.Format("{0}/mailview.aspx?id={1}&connectionId={2}", this.Context.Request.ApplicationPath, HttpUtility.UrlEncode(getValue(arrMeta, "id")).Replace("'", "%27"), getDBGUIdValue(objActionData));
                        if (foundAStore)
                            lblLinkToEmailValue.Text = string.Format("<a href='javascrtipt:void(0)' onmousedown=\"javascript:openFullWindow('{0}')\" target='_blank'>{1}</a>", url, StringsProvider1.GetString(this, "ClickToViewEmail"));
                        else
                            lblLinkToEmailValue.Text = StringsProvider1.GetString(this, "NA");
                        phArchiveStore.Visible = true;
                        lblArchiveStoreValue.Text = getArchiveStoreValue(objActionData);
                        phReturenedEmails.Visible = false;
                        phPageNo.Visible = false;
                        phUserSearchedFor.Visible = false;
                        phNoOfAccRet.Visible = false;
                        phLabel.Visible = true;
                        strLabelValue = getValue(arrMeta, "label");
                        lblLabelValue.Text = HttpUtility.HtmlEncode(strLabelValue);
                        phAttachementName.Visible = false;
                        intDetailsHeight = 310;
                        break;
                    // An unknown action name is only traced. The action, user and date labels
                    // below are still filled in, so the page shows those three rows with whatever
                    // placeholders were left visible.
                    default:
                        //error message
                        System.Diagnostics.Trace.WriteLine("Error: action name specified (" + strActionName + ") not found [VASPX]: ", _cat);
                        break;
                }

                //set label text box - Activity
                lblActionValue.Text = StringsProvider1.GetString("/common_auditing.FilterSortEnum." + strActionName);

                //set label text box - user
                lbluserValue.Text = HttpUtility.HtmlEncode(strUserName);

                //set labe text box - DateTime
                lblDateTimeValue.Text = CultureHelper.GetDateString(this.Context, dtDateTime, true);

                // Reached only when no step threw. By this point the action label has been looked
                // up under a resource key built from the raw action name, and the user name has
                // been HTML-encoded.
                System.Diagnostics.Trace.WriteLine("Data successfully loaded and converted from querystring for Action:" + actionId + " [VASPX]: ", _cat);
            }
            catch (Exception ex)
            {
                // Only the localized generic message reaches the page; the exception's own message
                // goes to the trace alone.
                DisplayException(ex, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileInitializingAndLoadingData"), "Exception thrown during initialisation and Page load");
            }
        }

        //get the file size in readable format by pumping bytes int KB(1024) & MB(1024 * 1024)
        private string getReadableFileSize(long fileSizeBytes)
        {
            // Picks a unit from two thresholds and formats the number with a localized format
            // string.
            try
            {
                string strValue;
                // 1024*999 = 1,022,976 bytes. Above that the value is shown in MB as a double:
                // 2,000,000 bytes gives 1.907… through MBFormat. At exactly 1,022,976 the KB
                // branch gives 999 KB.
                if (fileSizeBytes > (1024 * 999))
                {
                    strValue = string.Format(StringsProvider1.GetString(this, "MBFormat"),(double)(fileSizeBytes / 1024.0 / 1024.0));
                }
                else if (fileSizeBytes > (999))
                {
                    // Between 1,000 and 1,022,976 bytes, KB is rounded half away from zero. For
                    // example, 1,000 bytes is 0.98 KB and shows as 1, and 1,536 bytes is 1.5 KB
                    // and shows as 2.
                    strValue = string.Format(StringsProvider1.GetString(this, "KBFormat"),(int)Math.Round((fileSizeBytes / 1024.0), MidpointRounding.AwayFromZero));
                }
                else
                {
                    // 999 bytes or fewer, including zero or negative values, are shown as plain
                    // bytes.
                    strValue = string.Format(StringsProvider1.GetString(this, "bFormat"), (long)fileSizeBytes);
                }
                return strValue;
            }
            catch (Exception ex)
            {
                // A malformed resource format string ends up here, and the size text becomes an
                // empty string instead of stopping the page.
                System.Diagnostics.Trace.WriteLine("Error: an error occured while getReadableFileSize() long size value given is null [VASPX]: " + ex.Message, _cat);
                return "";
            }
        }

        //get archive store value
        private string getArchiveStoreValue(UserActionData objActionData)
        {
            // A null or blank store name is treated as an error. Callers do not catch it, so any
            // action that shows the archive store row fails the whole page when the name is
            // missing.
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
                
                // The return value is already HTML-encoded; callers assign it to label text
                // without encoding it again.
                return HttpUtility.HtmlEncode(objActionData.DbName);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: an error occured while getArchiveStoreValue() [VASPX]: " + ex.Message, _cat);
                throw new Exception("Error in getArchiveStoreValue()");
            }
        }

        //get message id value
        private string getInetMsgIdValue(UserActionData objActionData)
        {
            // Unlike the archive store and forwarded-to lookups, a missing message id is not an
            // error: the row shows the localized "NA" text.
            try
            {
                if (objActionData.InetMsgId == null)
                {
                    System.Diagnostics.Trace.WriteLine("Warning: InetMsgId was found as null [VASPX]: ", _cat);
                    return StringsProvider1.GetString(this, "NA");
                }
                if (objActionData.InetMsgId.Trim() == "")
                {
                    System.Diagnostics.Trace.WriteLine("Warning: InetMsgId was found as empty string [VASPX]: ", _cat);
                    return StringsProvider1.GetString(this, "NA");
                }

                // Already HTML-encoded for direct assignment to a label.
                return HttpUtility.HtmlEncode(objActionData.InetMsgId);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: an error occured while getArchiveStoreValue() [VASPX]: " + ex.Message, _cat);
                throw new Exception("Error in getArchiveStoreValue()");
            }
        }

        //get frowarded to value
        private string getFrowardedToValue(UserActionData objActionData)
        {
            // Null or blank e-mail addresses throw, which ends the forward case and the whole load
            // in the error panel.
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

                return HttpUtility.HtmlEncode(objActionData.Email);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: an error occured while getFrowardedToValue() [VASPX]: " + ex.Message, _cat);
                throw new Exception("Error in getFrowardedToValue()");
            }
        }

        //get DB GUID value
        private string getDBGUIdValue(UserActionData objActionData)
        {
            // DbGuid is a Guid value, whose default string form is 32 hex digits with dashes. HTML
            // encoding leaves that form as it is, so the result can be compared with store GUIDs
            // and put into URLs.
            try
            {
                Guid gDbGUID = objActionData.DbGuid;
                if (objActionData.DbGuid.ToString().Trim() == "")
                {
                    System.Diagnostics.Trace.WriteLine("Error: Message Id was found as empty string [VASPX]: ", _cat);
                    throw new Exception("Could not get DBGUId. Empty Value");
                }

                return HttpUtility.HtmlEncode(objActionData.DbGuid.ToString());
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: an error occured while getDBGUIdValue() [VASPX]: " + ex.Message, _cat);
                throw new Exception("Error in getDBGUIdValue()");
            }
        }

        /// <summary>
        /// Rebuilds the parameters from an encoded request. The whole raw query string is
        /// URL-decoded, then HTML-decoded, then base64-decoded into text shaped like
        /// "actionid=&lt;b64&gt;|uname=&lt;b64&gt;|…". Each value after its first '=' is
        /// base64-decoded again.
        /// </summary>
        private NameValueCollection createNewQueryString()
        {
            try
            {
                string value = HttpUtility.HtmlDecode(HttpUtility.UrlDecode(Request.QueryString.ToString()));
                value = fromBase64(value);
                NameValueCollection values = new NameValueCollection();

                // Pairs are separated by '|'. Any failure, including a pair with no '=' that
                // leaves param[1] missing, becomes one "Could not createNewQueryString()"
                // exception.
                string[] parametersArray = value.Split("|".ToCharArray());
                foreach (String parameters in parametersArray)
                {
                    // The split limit of 2 keeps base64 '=' padding inside the value, so
                    // "uname=abc=" yields name "uname" and value "abc=".
                    string[] param = parameters.Split("=".ToCharArray(), 2);
                    // NameValueCollection.Add keeps repeated names. The indexer then returns their
                    // values joined with commas, which is what Page_Load would read.
                    values.Add(param[0], fromBase64(param[1]));
                }
                return values;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: while creating a new querystring [VASPX]: " + ex.Message, _cat);
                throw new Exception("Could not createNewQueryString()");
            }
        }

        /// <summary>
        /// The decoded bytes are read as UTF-16 little-endian (Encoding.Unicode), so whatever
        /// produced the parameters must have encoded UTF-16 text. Invalid base64 throws and is
        /// rethrown with a generic message.
        /// </summary>
        private string fromBase64(string value)
        {
            try
            {
                byte[] newvalue = Convert.FromBase64String(value);
                return System.Text.Encoding.Unicode.GetString(newvalue);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: while converting fromBase64 (Null returned) [VASPX]: " + ex.Message, _cat);
                throw new Exception("Could not convert fromBase64()");
            }

        }

        /// <summary>
        /// Length of a [n,2] array is 2n, so the loop visits n rows. It returns the value of the
        /// first row whose key matches exactly, case included. For rows {total,5},{page,2} and
        /// keyword "page" it returns "2"; a missing key returns "".
        /// </summary>
        private string getValue(string[,] arrValues, string keyword)
        {
            try
            {
                for (int i = 0; i < (arrValues.Length / 2); i++)
                {
                    if (arrValues[i, 0] == keyword)
                    {
                        return arrValues[i, 1];
                    }
                }
                return "";
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: while getting value for keyword: " + keyword + " for values: " + arrValues.ToString() + " [VASPX]: " + ex.Message, _cat);
                throw new Exception("Could not getValue()");
            }

        }

        //to get the user all/subordinate/resolved username
        private string getUserName(string userGUID)
        {
            // Two markers are recognised: "*" means all users and "%" means all subordinates, each
            // mapped to a localized label. Any other text is treated as a user GUID.
            try
            {
                if (userGUID.Trim() == "*")
                {
                    //all users
                    return StringsProvider1.GetString(this, "AllUsers");
                }
                else if (userGUID.Trim() == "%")
                {
                    //all subordinates
                    return StringsProvider1.GetString(this, "AllSubordinates");

                }
                else
                {
                    //resolve the displayname and user id for the user GUID
                    AdaInformation dsServices = new AdaInformation();
                    using (AdaCallContext context = AdaCallContext.Enter(false))
                    {
                        // Dashes are removed before the lookup, so "1234-abcd" is looked up as
                        // "1234abcd". The result reads DisplayName(Name), for example "Jo(jo1)".
                        AdaIdentity adaID = dsServices.GetUserByID(userGUID.Replace("-", ""));
                        return string.Format("{0}({1})", adaID.DisplayName, adaID.Name);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a null input or a failed directory lookup, falls back to
                // the "NA" text instead of stopping the page.
                System.Diagnostics.Trace.WriteLine("Error: while getting getting user information for user GUID: " + userGUID + " [VASPX]: " + ex.Message, _cat);
                return StringsProvider1.GetString(this, "NA");
            }
        }

        //get action details based on the actionid
        private UserActionData getActionDetails(Int64 actionId)
        {
            // Retrieval runs inside an AdaCallContext scope that is disposed once
            // GetUserActionData returns. Errors are traced with the id and rethrown with a generic
            // message.
            try
            {
                AuditDataRetrieval objDataRetrieval;
                using (AdaCallContext context = AdaCallContext.Enter(false))
                {
                    objDataRetrieval = AuditDataRetrieval.CreateInstance();
                    return objDataRetrieval.GetUserActionData(actionId);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: could not get action details for actionID: " + actionId + " [VASPX]: " + ex.Message, _cat);
                throw new Exception("Could not getActionDetails()");
            }
        }

        //display error message -- with trace message
        protected void DisplayException(string strMessageToBeDisplayed, string strTitle)
        {
            // Used for parameter errors before any data is loaded. Unlike the overload that takes
            // an exception, it leaves any notification panel as it was.
            try
            {
                System.Diagnostics.Trace.WriteLine("Error: " + strTitle + " [VASPX]", _cat);
                phErrorMsg.Visible = true;
                lblErrorMsg.Text = strMessageToBeDisplayed;
                // CONTENT_HEIGHT_ERR (79) replaces the default content height of 89 whenever a
                // message panel is shown.
                this.intContentHeight = CONTENT_HEIGHT_ERR;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: an error occured while displaying error message (WE)[VASPX]: " + ex.Message, _cat);
            }
        }

        //display notification message -- with trace message
        protected void DisplayNotification(string strMessageToBeDisplayed, string strTitle)
        {
            // Shown when the action's database is not among the archive stores. The page keeps
            // loading afterwards, and the same reduced content height is applied.
            try
            {
                System.Diagnostics.Trace.WriteLine("Info: " + strTitle + " [VASPX]", _cat);
                phNotificationMsg.Visible = true;
                lblNotificationMsg.Text = strMessageToBeDisplayed;
                this.intContentHeight = CONTENT_HEIGHT_ERR;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: an error occured while displaying error message (WE)[VASPX]: " + ex.Message, _cat);
            }
        }

        //display error message - with exception and trace
        protected void DisplayException(System.Exception se, string strMessageToBeDisplayed, string strTitle)
        {
            // Called from Page_Load's outer catch. It hides the notification panel so only the
            // error is shown, and traces the exception's message. Failures while displaying are
            // only traced.
            try
            {
                System.Diagnostics.Trace.WriteLine("Error: " + strTitle + " [VASPX]: " + se.Message, _cat);
                phErrorMsg.Visible = true;
                phNotificationMsg.Visible = false;
                lblErrorMsg.Text = strMessageToBeDisplayed;
                this.intContentHeight = CONTENT_HEIGHT_ERR;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: an error occured while displaying error message [VASPX]: " + ex.Message, _cat);
            }
        }
    }
}
