/*
 * Shows the details of one data-integrity audit entry together with its SQL Server trace.
 * Parameters arrive as a base64-encoded query string, unpacked by createNewQueryString and
 * fromBase64. Page_Load requires fourteen keys and picks either a numeric trace id or a sequence
 * number. It fills the detail labels, then shows the trace text for an id, or binds a grid of
 * TraceTextData rows for a sequence number. Both getSQLServerTrace overloads fetch through
 * AuditDataRetrieval inside an AdaCallContext scope. GetDatabaseValue and GetSQLTextValue format
 * grid rows. Errors end in DisplayException, which sets intContentHeight to 79.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using BradaTro.Ada.Services.SQL;
using BradaTro.Ada.DataAccess;
using System.Text;
using BradaTro.Ada.Security;
using BradaTro.Ada.DataAccess.DataSettings;
using System.Diagnostics;
using System.Collections.Specialized;
using BradaTro.Ada.Services;
using Store.Audit;
using BradaTro.Store;

namespace Mar5UI.Pages
{
    public class auditing_dataintegrityview : System.Web.UI.Page
    {
        private const string _cat = "auditDI";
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
        protected System.Web.UI.WebControls.Label lblEventType;
        protected System.Web.UI.WebControls.Label lblEventTypeValue;
        protected System.Web.UI.WebControls.Label lblServer;
        protected System.Web.UI.WebControls.Label lblServerValue;
        /// <summary>
        /// Hidden in the sequence-number view, where each grid row supplies its own database
        /// through GetDatabaseValue.
        /// </summary>
        protected PlaceHolder phDatabase;
        protected System.Web.UI.WebControls.Label lblDatabase;
        protected System.Web.UI.WebControls.Label lblDatabaseValue;
        protected PlaceHolder phDatabaseUser;
        protected System.Web.UI.WebControls.Label lblDatabaseUser;
        protected System.Web.UI.WebControls.Label lblDatabaseUserValue;
        protected PlaceHolder phAction;
        protected System.Web.UI.WebControls.Label lblAction;
        protected System.Web.UI.WebControls.Label lblActionValue;
        protected PlaceHolder phOriginatingFrom;
        protected System.Web.UI.WebControls.Label lblOriginatingFrom;
        protected System.Web.UI.WebControls.Label lblOriginatingFromValue;
        protected System.Web.UI.WebControls.Label lblTrace;
        /// <summary>
        /// Shown only in the sequence-number view, bound to the TraceTextData array.
        /// </summary>
        protected Telerik.WebControls.RadGrid RadDataIntegrityDataGrid;
        /// <summary>
        /// Holds the HTML-encoded trace text in the trace-id view and is hidden otherwise.
        /// </summary>
        protected System.Web.UI.WebControls.Label lblTraceDetail;

        public string strPrevXmlUrl = "";
        public string strNewXmlUrl = "";
        /// <summary>
        /// Default height; both DisplayException overloads change it to 79 when an error is shown.
        /// </summary>
        public int intContentHeight = 89;

        protected void Page_Load(object sender, EventArgs e)
        {
            DateTime dt;
            // strSeqNo starts empty and intTraceID at -1 because the date-parse trace line prints
            // both, whichever path was taken.
            string strEvent, strServer, strDatabase, strDatabaseUser, strAction, strOriginatingFrom, strSeqNo = "";
            long intTraceID = -1;
            bool useSeqNo = false;
            try
            {
                #region GetQueryStringValues
                // A malformed query string throws here and is handled by the outer catch, before
                // any key is checked.
                NameValueCollection newQueryStrings = createNewQueryString();
                // All fourteen keys must exist, including both traceid and seqno, even though only
                // one of them is used later.
                if (newQueryStrings["dtY"] == null || newQueryStrings["dtM"] == null || newQueryStrings["dtD"] == null
                        || newQueryStrings["dtH"] == null || newQueryStrings["dtMN"] == null || newQueryStrings["dtS"] == null || newQueryStrings["event"] == null
                        || newQueryStrings["server"] == null || newQueryStrings["db"] == null || newQueryStrings["usr"] == null || newQueryStrings["action"] == null
                        || newQueryStrings["orig"] == null || newQueryStrings["traceid"] == null || newQueryStrings["seqno"] == null)
                {
                    DisplayException("Error invalid values passed.", "Invalid values passed. Some value in the querystring is NULL");
                    return;
                }
                else if (newQueryStrings["dtY"] == "" || newQueryStrings["dtM"] == "" || newQueryStrings["dtD"] == "" || newQueryStrings["dtH"] == "" || newQueryStrings["dtMN"] == "" || newQueryStrings["dtS"] == ""
                        || newQueryStrings["event"] == "" || newQueryStrings["db"] == "" || newQueryStrings["usr"] == "" || newQueryStrings["action"] == ""
                        || newQueryStrings["orig"] == "" || (newQueryStrings["traceid"] == "" && newQueryStrings["seqno"] == ""))
                {
                    DisplayException("Error invalid values passed.", "Invalid values passed. Some value in the querystring is empty string");
                    return;
                }
                else
                {
                    try
                    {
                        // The trace id is used whenever it has non-blank text. A traceid made only
                        // of spaces counts as absent, and seqno is then taken as is, even if
                        // empty.
                        if (newQueryStrings["traceid"].ToString().Trim() != "")
                            intTraceID = long.Parse(newQueryStrings["traceid"].ToString());
                        else
                        {
                            strSeqNo = newQueryStrings["seqno"].ToString();
                            useSeqNo = true;
                        }
                    }
                    catch (Exception se)
                    {
                        System.Diagnostics.Trace.WriteLine("Error: an error occured during page load while parsing trace Id to long or seqNo to GUID [VASPX]: " + se.Message, _cat);
                        throw new Exception("Could not parse Trace id to long");
                    }
                    try
                    {
                        // All six parts are parsed separately; a non-numeric part or an impossible
                        // date or time throws and is reported through the outer catch.
                        dt = new DateTime(int.Parse(newQueryStrings["dtY"]), int.Parse(newQueryStrings["dtM"]), int.Parse(newQueryStrings["dtD"]),
                            int.Parse(newQueryStrings["dtH"]), int.Parse(newQueryStrings["dtMN"]), int.Parse(newQueryStrings["dtS"]));
                    }
                    catch (Exception se)
                    {
                        System.Diagnostics.Trace.WriteLine("Error: an error occured during page load while parsing dateTime for Trace Id: " + intTraceID + ", SeqNo: " + strSeqNo + " [VASPX]: " + se.Message, _cat);
                        throw new Exception("Could not parse datetime");
                    }
                    try
                    {
                        // These are plain reads of keys already checked for null, so the catch
                        // here only guards the lookups themselves.
                        strEvent = newQueryStrings["event"];
                        strServer = newQueryStrings["server"];
                        strDatabase = newQueryStrings["db"];
                        strDatabaseUser = newQueryStrings["usr"];
                        strAction = newQueryStrings["action"];
                        strOriginatingFrom = newQueryStrings["orig"];
                    }
                    catch (Exception se)
                    {
                        System.Diagnostics.Trace.WriteLine("Error: an error occured during page load while retreiving string values for Trace Id: " + intTraceID + " [VASPX]: " + se.Message, _cat);
                        throw new Exception("Could not get string data from querystring");
                    }

                    // The encoded event name is used twice, in the icon file name and as the
                    // visible text. An event X therefore shows img/X16.gif followed by X.
                    lblEventTypeValue.Text = string.Format("<img src=\"img/{0}16.gif\" border=0 />&nbsp;&nbsp;{0}", Server.HtmlEncode(strEvent));
                    // Values from the request are HTML-encoded so they display as text in the
                    // labels.
                    lblServerValue.Text = Server.HtmlEncode(strServer);
                    lblDatabaseValue.Text = Server.HtmlEncode(strDatabase);
                    lblDatabaseUserValue.Text = Server.HtmlEncode(strDatabaseUser);
                    lblActionValue.Text = Server.HtmlEncode(strAction);
                    lblOriginatingFromValue.Text = Server.HtmlEncode(strOriginatingFrom);
                    // Day, full month name, four-digit year and 24-hour time, using the server's
                    // current culture.
                    lblDateTimeValue.Text = dt.ToString("dd MMMM yyyy HH:mm:ss");

                    // The sequence path swaps the single trace label for the grid; the trace-id
                    // path does the reverse. Exactly one of the two is visible.
                    if (useSeqNo)
                    {
                        TraceTextData[] trace = getSQLServerTrace(strServer, strSeqNo);
                        lblTraceDetail.Visible = false;
                        // A line break stands in for the trace heading above the grid.
                        lblTrace.Text = "<br />";
                        RadDataIntegrityDataGrid.Visible = true;
                        phDatabase.Visible = false;
                        RadDataIntegrityDataGrid.DataSource = trace;
                        RadDataIntegrityDataGrid.DataBind();
                    }
                    else
                    {

                        // The trace text is HTML-encoded because it is arbitrary SQL text placed
                        // into label markup.
                        lblTraceDetail.Text = Server.HtmlEncode(getSQLServerTrace(strServer, intTraceID));
                        lblTraceDetail.Visible = true;
                        lblTrace.Text = "Microsoft SQL Server Trace";
                        RadDataIntegrityDataGrid.Visible = false;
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
        /// Get the Database Value for the currently bound data grid object.
        /// </summary>
        /// <param name="s">the bound trace data item</param>
        /// <returns>the HTML encoded database name, or an empty string</returns>
        public string GetDatabaseValue(object s)
        {
            // The bound item must be a TraceTextData. A different item makes the cast throw, and
            // any error while reading or encoding DbName is traced as a warning and yields an
            // empty string.
            try
            {
                TraceTextData o = (TraceTextData)s;
                string strServer = o.DbName.ToString();
                if (strServer == null)
                    return "";
                else
                    return Server.HtmlEncode(strServer);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while GetDatabaseValue() [VASPX]: " + ex.Message, _cat);
                return string.Empty;
            }        
        }

        /// <summary>
        /// Get the SQl Text Value for the currently bound data grid object.
        /// </summary>
        /// <param name="s">the bound trace data item</param>
        /// <returns>the HTML encoded SQL text, or an empty string</returns>
        public string GetSQLTextValue(object s)
        {
            // Same pattern as GetDatabaseValue, but for TextData: the cast and read run inside the
            // try, and any failure returns an empty string instead of breaking the grid binding.
            try
            {
                TraceTextData o = (TraceTextData)s;
                string strSQL = o.TextData.ToString();
                if (strSQL == null)
                    return "";
                else
                    return Server.HtmlEncode(strSQL);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while GetDatabaseValue() [VASPX]: " + ex.Message, _cat);
                return string.Empty;
            }        
        }

        /// <summary>
        /// Used to get the SQL Server Trace text from the database
        /// </summary>
        /// <param name="server">the server the trace was originated from</param>
        /// <param name="TraceID">the Trace ID to get the trace for</param>
        /// <returns></returns>
        private string getSQLServerTrace(string server, long TraceID)
        {
            // The fetch runs inside the scope opened by AdaCallContext.Enter(false), and the using
            // block disposes that scope even when GetDIData throws.
            try
            {
                using (AdaCallContext.Enter(false))
                {
                    // A new retrieval instance is created for each call; the long argument selects
                    // the GetDIData overload that returns a single string.
                    AuditDataRetrieval s = AuditDataRetrieval.CreateInstance();
                    string strReturn = s.GetDIData(server, TraceID);
                    return strReturn;
                }
            }
            catch (Exception sec)
            {
                // The trace id is logged with the cause, and a generic exception is rethrown,
                // which Page_Load's outer catch displays.
                System.Diagnostics.Trace.WriteLine("Error: could not get SQLServer Trace details for TraceID: " + TraceID + " [VASPX]: " + sec.Message, _cat);
                throw new Exception("Could not getSQLServerTrace()");
            }
        }

        /// <summary>
        /// Used to get the SQL Server Trace entries from the database
        /// </summary>
        /// <param name="server">the server the trace was originated from</param>
        /// <param name="seqNo">the Seq No to get the trace for</param>
        /// <returns></returns>
        private TraceTextData[] getSQLServerTrace(string server, string seqNo)
        {
            // Same scope handling as the trace-id overload. Here the string argument selects the
            // GetDIData overload that returns an array of TraceTextData.
            try
            {
                using (AdaCallContext.Enter(false))
                {
                    AuditDataRetrieval s = AuditDataRetrieval.CreateInstance();
                    TraceTextData[] strReturn = s.GetDIData(server, seqNo);
                    return strReturn;
                }

            }
            catch (Exception sec)
            {
                // The sequence number is logged, and the failure is rethrown as a generic
                // exception for Page_Load to display.
                System.Diagnostics.Trace.WriteLine("Error: could not get SQLServer Trace details for Seqno: " + seqNo + " [VASPX]: " + sec.Message, _cat);
                throw new Exception("Could not getSQLServerTrace()");
            }
        }

        /// <summary>
        /// Converts a stirng back from base64 to nomral unicode string
        /// </summary>
        /// <param name="value">string to convert from base 64</param>
        /// <returns>the converted string</returns>
        private string fromBase64(string value)
        {
            // Convert.FromBase64String throws on null or invalid base64. The bytes are read as
            // UTF-16 little-endian, so they must have been written with that encoding.
            try
            {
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

        /// <summary>
        /// Converts the current querystrings to a new name value collection readable querystring
        /// </summary>
        /// <returns>name value collection of the querystring</returns>
        private NameValueCollection createNewQueryString()
        {
            // The raw query string is URL-decoded and HTML-decoded; the result must be base64 text
            // of a UTF-16 string of pipe-separated key=value pairs.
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
                // which Page_Load's outer catch displays.
                System.Diagnostics.Trace.WriteLine("Error: while creating a new querystring [VASPX]: " + ex.Message, _cat);
                throw new Exception("Could not createNewQueryString()");
            }
            
        }

        #region Support Methods
        /// <summary>
        /// Used for validation failures without an exception; it traces the title, shows the
        /// message and changes the content height to 79.
        /// </summary>
        protected void DisplayException(string strMessageToBeDisplayed, string strTitle)
        {
            try
            {
                System.Diagnostics.Trace.WriteLine("Error: " + strTitle + " [VASPX]", _cat);
                phErrorMsg.Visible = true;
                lblErrorMsg.Text = strMessageToBeDisplayed;
                intContentHeight = 79;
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
                intContentHeight = 79;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: an error occured while displaying error message [VASPX]: " + ex.Message, _cat);
            }
        }
        #endregion
    }
}
