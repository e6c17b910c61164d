/*
 * Shows the details of one configuration change whose parameters arrive as a base64-encoded query
 * string whose values are base64-encoded again. createNewQueryString decodes the whole string,
 * splits it into key/value pairs and decodes each value through fromBase64. Page_Load then
 * requires nine keys, parses a six-part timestamp and a long config id, fills the labels, and
 * builds two URLs for the previous and new settings. Each failure stops the load through a
 * DisplayException overload, which also lowers intContentHeight from 89 to 70.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using BradaTro.Ada.Services;
using BradaTro.Ada.Services.SQL;
using BradaTro.Ada.DataAccess;
using System.Text;
using BradaTro.Ada.Security;
using System.Diagnostics;
using System.Collections.Specialized;
using BradaTro.Ada.DataAccess.DataSettings;
using Store.Audit;
using BradaTro.Store;

namespace Mar5UI.Pages
{
    public class auditing_configmanagementview : System.Web.UI.Page
    {
        private const string _cat = "auditCM";
        private const string _subcat = "VASPX";
        public const string Title = "Properties";
        public const string OKButtonText = "OK";

        protected HtmlHead Head1;
        protected HtmlForm form1;
        protected PlaceHolder phErrorMsg;
        protected System.Web.UI.WebControls.Label lblErrorMsg;
        protected System.Web.UI.WebControls.Label lblDetailsHeader;
        protected System.Web.UI.WebControls.Label lblDateTime;
        protected System.Web.UI.WebControls.Label lblDateTimeValue;
        protected System.Web.UI.WebControls.Label lblChangesMadeByUser;
        protected System.Web.UI.WebControls.Label lblChangesMadeByUserValue;
        protected System.Web.UI.WebControls.Label lblConfigurationSection;
        protected System.Web.UI.WebControls.Label lblConfigurationSectionValue;
        protected System.Web.UI.WebControls.Label lblOldSettingsHeader;
        protected System.Web.UI.WebControls.Label lblNewSettingsHeader;
        
        /// <summary>
        /// Both stay empty unless Page_Load gets past every parameter check.
        /// </summary>
        public string strPrevXmlUrl = "";
        public string strNewXmlUrl = "";
        /// <summary>
        /// Default height; both DisplayException overloads change it to 70 when an error is shown.
        /// </summary>
        public int intContentHeight = 89;

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                DateTime se;
                string strUser, strSection;
                long configId;

                // A malformed query string throws here, before any key is checked, and is handled
                // by the outer catch.
                NameValueCollection newQueryStrings = createNewQueryString();

                #region Get Paramaters from querystring
                // All nine keys must be present and non-empty. A single missing or empty key shows
                // the generic invalid-values message and ends the load before anything is parsed.
                if (newQueryStrings["dateD"] == null || newQueryStrings["dateD"] == "" || newQueryStrings["dateM"] == null || newQueryStrings["dateM"] == "" || newQueryStrings["dateY"] == null || newQueryStrings["dateY"] == ""
                        || newQueryStrings["dateH"] == null || newQueryStrings["dateH"] == "" || newQueryStrings["dateMN"] == null || newQueryStrings["dateMN"] == "" || newQueryStrings["dateS"] == null || newQueryStrings["dateS"] == ""
                        || newQueryStrings["user"] == null || newQueryStrings["user"] == "" || newQueryStrings["section"] == null || newQueryStrings["section"] == "" || newQueryStrings["configid"] == null || newQueryStrings["configid"] == "")
                {
                    DisplayException("Error invalid values passed", "Invalid values passed. Some value in the querystring is either NULL or empty string");
                    return;
                }
                else
                {
                    try
                    {
                        try
                        {
                            // Each part is parsed separately, so a non-numeric part or an
                            // impossible combination, such as hour 24 or day 31 of a 30-day month,
                            // lands in the catch below.
                            se = new DateTime(int.Parse(newQueryStrings["dateY"]), int.Parse(newQueryStrings["dateM"]), int.Parse(newQueryStrings["dateD"]),
                                int.Parse(newQueryStrings["dateH"]), int.Parse(newQueryStrings["dateMN"]), int.Parse(newQueryStrings["dateS"]));
                        }
                        catch (Exception ex1)
                        {
                            DisplayException(ex1, "An error occured while parsing querystring", "Invalid date values passed on Page load. Could not convert from string to integer");
                            return;
                        }
                        strUser = newQueryStrings["user"];
                        strSection = newQueryStrings["section"];
                        
                        try
                        {
                            // long.Parse rejects non-numeric text and values beyond the long
                            // range; either case shows the parse error and ends the load.
                            configId = long.Parse(newQueryStrings["configid"]);
                        }
                        catch (Exception ex3)
                        {
                            DisplayException(ex3, "An error occured while parsing querystring", "Invalid config value passed on Page load. Could not convert from string to long");
                            return;
                        }

                        // Shows the day, full month name, four-digit year and 24-hour time, using
                        // the server's current culture.
                        lblDateTimeValue.Text = se.ToString("dd MMMM yyyy HH:mm:ss");
                        // User and section come straight from the request, so they are
                        // HTML-encoded to show as text. The date needs no encoding because it is
                        // built from parsed integers.
                        lblChangesMadeByUserValue.Text = Server.HtmlEncode(strUser);
                        lblConfigurationSectionValue.Text = Server.HtmlEncode(strSection);
                        // The two URLs differ only in prev: true asks for the settings before the
                        // change, false for the settings after it.
                        strPrevXmlUrl = (string.Format("auditing_getConfigXml.aspx?configid={0}&prev={1}&flag=config", configId, "true"));

                        strNewXmlUrl = (string.Format("auditing_getConfigXml.aspx?configid={0}&prev={1}&flag=config", configId, "false"));

                        System.Diagnostics.Trace.WriteLine("Data successfully loaded and converted from querystring for config:" + configId + " [VASPX]: ", _cat);

                    }
                    catch (Exception bg)
                    {
                        // Catches anything else thrown inside the parsing block, such as a failing
                        // label update, and ends the load.
                        DisplayException(bg, "An error occured while loading the data", "Exception thrown during Page load");
                        return;
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                DisplayException(ex, "An error occured while initialising and loading the data", "Exception thrown during initialisation and Page load");
            }
        }

        /// <summary>
        /// Converts the current querystrings to a new name value collection readable querystring
        /// </summary>
        /// <returns>name value collection of the querystring</returns>
        private NameValueCollection createNewQueryString()
        {
            // The raw query string is URL-decoded, then HTML-decoded. The result must itself be
            // base64 text of a UTF-16 string made of pipe-separated key=value pairs.
            string strQuerystring;
            
            try
            {
                strQuerystring = HttpUtility.HtmlDecode(HttpUtility.UrlDecode(Request.QueryString.ToString()));
                strQuerystring = fromBase64(strQuerystring);
                NameValueCollection newQueryStrings = new NameValueCollection();
                // Keys are plain text and values are base64. Splitting on the first '=' only keeps
                // any '=' padding at the end of the value with the value.
                foreach (string s in strQuerystring.Split('|'))
                {
                    string[] keyvalue = s.Split("=".ToCharArray(), 2);
                    // A segment with no '=' has no second element and throws. Duplicate keys are
                    // both kept, and the indexer then returns their values joined by a comma.
                    newQueryStrings.Add(keyvalue[0], fromBase64(keyvalue[1]));
                }

                return newQueryStrings;
            }
            catch (Exception ex)
            {
                // Any decoding or splitting error is traced and replaced by a generic exception,
                // so the caller sees only this message.
                System.Diagnostics.Trace.WriteLine("Error: while creating a new querystring [VASPX]: " + ex.Message, _cat);
                throw new Exception("Could not createNewQueryString()");
            }
            
        }

        /// <summary>
        /// Converts a stirng back from base64 to nomral unicode string
        /// </summary>
        /// <param name="value">string to convert from base 64</param>
        /// <returns>the converted string</returns>
        private string fromBase64(string value)
        {
            try
            {
                // Convert.FromBase64String throws on null or on text that is not valid base64. The
                // bytes are read as UTF-16 little-endian, so they must have been written with that
                // encoding.
                byte[] toBytes = Convert.FromBase64String(value);
                return System.Text.Encoding.Unicode.GetString(toBytes);
            }
            catch (Exception se)
            {
                // Every failure is rethrown as a generic exception, so callers never receive a
                // null result.
                System.Diagnostics.Trace.WriteLine("Error: while converting fromBase64 (Null returned) [VASPX]: " + se.Message, _cat);
                throw new Exception("Could not convert fromBase64()");
            }
        }

        #region Support Methods
        /// <summary>
        /// Used for validation failures that carry no exception; it traces only the title, shows
        /// the message and shrinks the content height.
        /// </summary>
        protected void DisplayException(string strMessageToBeDisplayed, string strTitle)
        {
            try
            {
                System.Diagnostics.Trace.WriteLine("Error: " + strTitle + " [VASPX]", _cat);
                phErrorMsg.Visible = true;
                lblErrorMsg.Text = strMessageToBeDisplayed;
                intContentHeight = 70;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: an error occured while displaying error message (WE)[VASPX]: " + ex.Message, _cat);
            }
        }
        /// <summary>
        /// Like the overload above, but the exception message is traced as well; errors while
        /// displaying are swallowed.
        /// </summary>
        protected void DisplayException(Exception se, string strMessageToBeDisplayed, string strTitle)
        {
            try
            {
                System.Diagnostics.Trace.WriteLine("Error: " + strTitle + " [VASPX]: " + se.Message, _cat);
                phErrorMsg.Visible = true;
                lblErrorMsg.Text = strMessageToBeDisplayed;
                intContentHeight = 70;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: an error occured while displaying error message [VASPX]: " + ex.Message, _cat);
            }
        }
        #endregion
    }
}
