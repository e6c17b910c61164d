/*
 * Shows the details of one retention policy run, read from an encoded query string.
 * createNewQueryString turns the whole query string into name/value pairs by decoding Base64 at
 * two levels. Page_Load then checks that the six expected keys are present, parses the date and
 * the deleted email count, fills the labels and asks getRuleDetails for the rule summary. Every
 * error ends in one of the two DisplayException overloads, which show a localized message and
 * lower intContentHeight from 89 to 70.
 */
using System;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Diagnostics;

using BradaTro.Store;
using LANDETRO.Common.Web.Localization;

using BradaTro.Ada.Security;

namespace BradaTro.Web
{
    public class auditing_retentionpolicyview : Page
    {
        private const string _cat = "auditRP";
        private const string _subcat = "VASPX";

        protected HtmlHead Head1;
        protected HtmlForm form1;
        protected PlaceHolder phErrorMsg;
        protected Label lblErrorMsg;
        protected Label lblDetailsHeader;
        protected Label lblDate;
        protected Label lblDateValue;
        protected Label lblArchiveStore;
        protected Label lblArchiveStoreValue;
        protected Label lblRetentionPolicy;
        protected Label lblRetentionPolicyValue;
        protected Label lblDeletedEmails;
        protected Label lblDeletedEmailsValue;
        protected Label lblRetentionPolicyHeader;
        protected Label lblRetentionPolicyDetail;
        protected StringsProvider StringsProvider1;

        /// <summary>
        /// Localized page title and OK button text, read from StringsProvider1 on each access.
        /// </summary>
        public string Title
        {
            get {return StringsProvider1.GetString("/common_auditing.View.Properties"); }
        }

        public string OKButtonText
        {
            get {return StringsProvider1.GetString("/common_auditing.View.OK"); }
        }

        /// <summary>
        /// Content height: 89 normally, set to 70 by either DisplayException overload once an error
        /// is shown.
        /// </summary>
        public int intContentHeight = 89;

        #region Methods

        /// <summary>
        /// StringsProvider1 is initialised before base.OnInit; an exception is only traced, and
        /// base.OnInit is then skipped.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            try
            {
                ((System.ComponentModel.ISupportInitialize)StringsProvider1).BeginInit();
                ((System.ComponentModel.ISupportInitialize)StringsProvider1).EndInit();
                base.OnInit(e);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: While initialising page, Details: " + ex.Message, _cat);
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // If decoding fails, createNewQueryString throws and the outer catch shows the
                // general loading error.
                NameValueCollection NVCParameters = createNewQueryString();

                // dateD, dateM, dateY, store, rule and delemails must all be present and
                // non-empty; a missing one shows the invalid-values message without any exception.
                if ((null == NVCParameters["dateD"] || "" == NVCParameters["dateD"]) || (null == NVCParameters["dateM"] || "" == NVCParameters["dateM"]) || (null == NVCParameters["dateY"] || "" == NVCParameters["dateY"]) || (null == NVCParameters["store"] || "" == NVCParameters["store"]) || (null == NVCParameters["rule"] || "" == NVCParameters["rule"]) || (null == NVCParameters["delemails"] || "" == NVCParameters["delemails"]))
                {
                    DisplayException(StringsProvider1.GetString("/common_auditing..ErrorInvalidValuesPassed"), "Invalid values passed. Some value in the querystring is either NULL or empty string");
                    return;
                }

                DateTime dateToday = DateTime.Now;

                try
                {
                    // A non-numeric part or an impossible date, such as day 31 of month 2, shows
                    // the parse error and stops.
                    dateToday = new DateTime(int.Parse(NVCParameters["dateY"]), int.Parse(NVCParameters["dateM"]), int.Parse(NVCParameters["dateD"]));
                }
                catch (Exception dateException)
                {
                    DisplayException(dateException, StringsProvider1.GetString("/auditing_configmanagementview_aspx..ErrorOccuredWhileParsingQueryString"), "Invalid date values passed on Page load. Could not convert from string to integer");
                    return;
                }

                string strDatabaseName = NVCParameters["store"];
                string strPolicyName = NVCParameters["rule"];
                int intExactDeletedEmails = -1;

                try
                {
                    // delemails must parse as an Int32; the -1 default is never displayed, because
                    // a failure returns first.
                    intExactDeletedEmails = int.Parse(NVCParameters["delemails"]);
                }
                catch (Exception deleteEmailException)
                {
                    DisplayException(deleteEmailException, StringsProvider1.GetString("/auditing_configmanagementview_aspx..ErrorOccuredWhileParsingQueryString"), "Invalid Deleted Emails value passed on Page load. Could not convert from string to int");
                    return;
                }

                lblDateValue.Text = CultureHelper.GetDateString(Context, dateToday, false);
                // The store and rule names come from the request, so they are HTML-encoded before
                // going into the labels.
                lblArchiveStoreValue.Text = HttpUtility.HtmlEncode(strDatabaseName);
                lblRetentionPolicyValue.Text = HttpUtility.HtmlEncode(strPolicyName);
                lblDeletedEmailsValue.Text = intExactDeletedEmails.ToString();                        //loading up the rule details

                try
                {
                    // A failure here is traced, then rethrown with the archive name, and ends in
                    // the outer catch's general message.
                    lblRetentionPolicyDetail.Text = getRuleDetails(strDatabaseName, strPolicyName, dateToday);
                }
                catch (Exception ex2)
                {
                    System.Diagnostics.Trace.WriteLine("Error: could not get rule details for archive [" + _subcat + "]: " + ex2.Message, _cat);
                    throw new Exception("Could not get rule details for archive: " + strDatabaseName);
                }

                System.Diagnostics.Trace.WriteLine("Data successfully loaded and converted from querystring for Archive:" + strDatabaseName +" ["  + _subcat + "] ", _cat);
            }
            catch (Exception generalException)
            {
                DisplayException(generalException, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileInitializingAndLoadingData"), "Exception thrown during initialisation and Page load");
            }
        }

        /// <summary>
        /// Method to generate a new Querystring
        /// </summary>
        /// <returns>newly generated Querystring in the form of a NameValueCollection</returns>
        private NameValueCollection createNewQueryString()
        {
            try
            {
                String[] stringArrayTemp;

                // The raw query string is URL-decoded and then HTML-decoded. It is then
                // Base64-decoded as UTF-16 into a '|'-separated list of name=value entries.
                String strNewQueryString = HttpUtility.HtmlDecode(HttpUtility.UrlDecode(Request.QueryString.ToString()));

                strNewQueryString = fromBase64(strNewQueryString);

                NameValueCollection NVCTemp = new NameValueCollection();

                foreach (String strNewString in strNewQueryString.Split('|'))
                {
                    // The split happens only at the first '=', so any '=' padding stays with the
                    // Base64 value. An entry such as rule=V gives the key rule with the UTF-16
                    // text encoded in V, while an entry without '=' has no second part and throws.
                    stringArrayTemp = strNewString.Split("=".ToCharArray(), 2);

                    // Add keeps repeated names, and the indexer then returns their values joined
                    // by commas.
                    NVCTemp.Add(stringArrayTemp[0], fromBase64(stringArrayTemp[1]));
                }

                return NVCTemp;
            }
            catch (Exception ex)
            {
                // Every decoding error is traced and replaced by a generic exception, which
                // Page_Load's outer catch turns into the general error message.
                System.Diagnostics.Trace.WriteLine("Error: while creating a new querystring [" + _subcat + "]: " + ex.Message , _cat );
                throw new Exception("Could not createNewQueryString()");
            }
        }

        /// <summary>
        /// method to convert from Base64 to a specific string
        /// </summary>
        /// <param name="value"> the string to be converted</param>
        /// <returns> the converted formated string</returns>
        private String fromBase64(String value)
        {
            try
            {
                // The value must be valid Base64 of UTF-16 text, two bytes per character; invalid
                // input, null included, is traced and rethrown as a generic exception.
                Byte[] buffer = Convert.FromBase64String(value);
                return Encoding.Unicode.GetString(buffer);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: while converting fromBase64 (Null returned) [" + _subcat + "]: " + ex.Message , _cat );
                throw new Exception("Could not convert fromBase64()");
            }
        }

        /// <summary>
        /// method to get the details of a rule
        /// </summary>
        /// <param name="dbName">name of the exact database</param>
        /// <param name="ruleName">name of the exact rule</param>
        /// <param name="date">the date that the rule was performed on</param>
        /// <returns>the rule details</returns>
        private String getRuleDetails(String dbName, String ruleName, DateTime date)
        {
            try
            {
                // Inside the AdaCallContext scope, GetRetentionRule loads the stored rule for the
                // store, rule name and date. LoadRuleXml parses it, and PopulateSummary produces
                // the returned text.
                using (AdaCallContext ctx = AdaCallContext.Enter(false))
                {
                    RetentionBL retBL = new RetentionBL();
                    AuditDataRetrieval retrieval = AuditDataRetrieval.CreateInstance();

                    return (retBL.PopulateSummary(retBL.LoadRuleXml(retrieval.GetRetentionRule(dbName, ruleName, date))));
                }
            }
            catch (Exception ex)
            {
                // Any failure is traced with the rule name and rethrown as a generic exception for
                // Page_Load to handle.
                System.Diagnostics.Trace.WriteLine("Error: while getting riule details for rule: " + ruleName + " [" + _subcat + "]: " + ex.Message, _cat);
                throw new Exception("Could not getRuleDetails()");
            }
        }

        /// <summary>
        /// Overload for validation failures with no exception: it traces only the title, shows the
        /// message and sets the height to 70.
        /// </summary>
        protected void DisplayException(String strMessageToBeDisplayed, String strTitle)
        {
            try
            {
                System.Diagnostics.Trace.WriteLine("Error: " + strTitle + " [" + _subcat + "]", _cat);

                phErrorMsg.Visible = true;
                lblErrorMsg.Text = strMessageToBeDisplayed;

                intContentHeight = 70;
            }
            catch (Exception exceptionThrown)
            {
                System.Diagnostics.Trace.WriteLine("Error: an error occured while displaying error message (WE)[" + _subcat + "]: " + exceptionThrown.Message, _cat);
            }
        }

        /// <summary>
        /// Like the overload without an exception, except the trace also carries the exception's
        /// message; errors while showing the message are only traced.
        /// </summary>
        protected void DisplayException(Exception se, string strMessageToBeDisplayed, string strTitle)
        {
            try
            {
                System.Diagnostics.Trace.WriteLine("Error: " + strTitle + " [" + _subcat + "]: " + se.Message, _cat);

                phErrorMsg.Visible = true;
                lblErrorMsg.Text = strMessageToBeDisplayed;

                intContentHeight = 70;
            }
            catch (Exception exceptionThrown)
            {
                System.Diagnostics.Trace.WriteLine("Error: an error occured while displaying error message [" + _subcat + "]: " + exceptionThrown.Message, _cat);
            }
        }
        #endregion
    }
}
