/*
 * Shows the details of one data-integrity audit event, taking every value from an encoded query
 * string instead of plain parameters. Page_Load calls createNewQueryString, which base64-decodes
 * the whole query string and then each field through fromBase64. It then checks that every key is
 * present, parses the date and trace id, and fills the labels with encoded text. Depending on
 * whether a trace id or a sequence number was given, it calls one of the getSQLServerTrace
 * overloads and shows either one text block or rows bound to the grid. Any failure along the way
 * is traced under _cat and turned into a localized message by DisplayException.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Collections.Specialized;
using LANDETRO.Common.Web.Localization;
using BradaTro.Ada.Security;
using BradaTro.Store;

namespace BradaTro.Web {
    public class auditing_dataintegrityview : System.Web.UI.Page {
		private const string _cat = "auditDI";
        private const string _subcat = "VASPX";
		public string strPrevXmlUrl = "";
		public string strNewXmlUrl = "";
		/// <summary>
		/// Both DisplayException overloads lower this from 89 to 79 whenever the error placeholder
		/// is shown.
		/// </summary>
		public int intContentHeight = 89;

		protected HtmlHead Head1;
		protected HtmlForm form1;
		protected PlaceHolder phErrorMsg;
		protected Label lblErrorMsg;
		protected Label lblDetailsHeader;
		protected Label lblDateTime;
		protected Label lblDateTimeValue;
		protected Label lblEventType;
		protected Label lblEventTypeValue;
		protected Label lblServer;
		protected Label lblServerValue;
		protected PlaceHolder phDatabase;
		protected Label lblDatabase;
		protected Label lblDatabaseValue;
		protected PlaceHolder phDatabaseUser;
		protected Label lblDatabaseUser;
		protected Label lblDatabaseUserValue;
		protected PlaceHolder phAction;
		protected Label lblAction;
		protected Label lblActionValue;
		protected PlaceHolder phOriginatingFrom;
		protected Label lblOriginatingFrom;
		protected Label lblOriginatingFromValue;
		protected Label lblTrace;
		protected Telerik.WebControls.RadGrid RadDataIntegrityDataGrid;
		protected Label lblTraceDetail;
		protected StringsProvider StringsProvider1;
		
		/// <summary>
		/// Looks up the localized text from StringsProvider1 on every read; it is public, so it can
		/// be read from outside the class.
		/// </summary>
		public string Title {
            get {
                return StringsProvider1.GetString("/common_auditing.View.Properties");
            }
        }
		
		public string OKButtonText {
            get {
                return StringsProvider1.GetString("/common_auditing.View.OK");
            }
        }

       /// <summary>
       /// StringsProvider1 gets BeginInit and EndInit before base.OnInit, so it is ready for the
       /// lookups in Page_Load. If either call throws, the exception is only traced and base.OnInit
       /// is skipped.
       /// </summary>
       protected override void OnInit(EventArgs e) {
			try {
				((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
				((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
				base.OnInit(e);
			}
			catch (Exception exc) {
				System.Diagnostics.Trace.WriteLine("Error: While initialising page, Details: " + exc.Message, _cat);
			}
		}
		
		protected void Page_Load(object sender, EventArgs e) {
			DateTime dt;
			string strEvent, strServer, strDB, strUsr, strAction, strOrigPro;
			string seqNo = "";
			long traceId = -1;
			bool display_SeqNo = false;
			try{
				// createNewQueryString throws on any malformed input, and the outer catch of this
				// method then shows the generic loading error.
				NameValueCollection LiteNvc = createNewQueryString();

				//check for null values
				if (LiteNvc["dtY"] == null || LiteNvc["dtM"] == null || LiteNvc["dtD"] == null || LiteNvc["dtH"] == null
					||LiteNvc["dtMN"] == null  || LiteNvc["dtS"] == null || LiteNvc["event"] == null || LiteNvc["server"] == null
					|| LiteNvc["db"] == null || LiteNvc["usr"] == null || LiteNvc["action"] == null || LiteNvc["orig"] == null
					|| LiteNvc["traceid"] == null || LiteNvc["seqno"] ==null) {
					// This is reached when any of the fourteen keys is missing, server included;
					// the message is shown and the rest of the load is skipped.
					DisplayException(StringsProvider1.GetString("/common_auditing..ErrorInvalidValuesPassed"), "Invalid values passed. Some value in the querystring is NULL");
					return;
				}

				//check for empty values
				if (LiteNvc["dtY"] == "" || LiteNvc["dtM"] == "" || LiteNvc["dtD"] == "" || LiteNvc["dtH"] == ""
					||LiteNvc["dtMN"] == "" || LiteNvc["dtS"] == "" || LiteNvc["event"] == "" 
					|| LiteNvc["db"] == "" || LiteNvc["usr"] == "" || LiteNvc["action"] == "" || LiteNvc["orig"] == ""
					|| (LiteNvc["traceid"] == "" && LiteNvc["seqno"] == "")) {
					// The empty check leaves out server and fails only when traceid and seqno are
					// both empty. For example, traceid "" with a seqno set passes and selects
					// sequence-number mode below.
					DisplayException(StringsProvider1.GetString("/common_auditing..ErrorInvalidValuesPassed"), "Invalid values passed. Some value in the querystring is empty string");
					return;
				}
				
				// get traceID as long
				try {
					// A traceid made only of spaces counts as absent, so seqno is used instead. A
					// non-numeric traceid makes long.Parse throw, and the error is rethrown as a
					// generic exception.
					if (LiteNvc["traceid"].ToString().Trim() != "") {
						traceId = long.Parse(LiteNvc["traceid"].ToString());
					} else {
						seqNo = LiteNvc["seqno"].ToString();
						display_SeqNo = true;
					}
				}
				catch(Exception ex) {
					System.Diagnostics.Trace.WriteLine("Error: an error occured during page load while parsing trace Id to long or seqNo to GUID [VASPX]: " + ex.Message, _cat);
					throw new Exception("Could not parse Trace id to long");
				}

				// convert date to time
				try {
					// The DateTime constructor rejects out-of-range parts, such as dtM=13 or
					// dtD=31 with dtM=4, and Int32.Parse rejects non-digits; both end in the outer
					// catch.
					dt = new DateTime(Int32.Parse(LiteNvc["dtY"]), Int32.Parse(LiteNvc["dtM"]),
						Int32.Parse(LiteNvc["dtD"]), Int32.Parse(LiteNvc["dtH"]),
						Int32.Parse(LiteNvc["dtMN"]), Int32.Parse(LiteNvc["dtS"]));
				}
				catch(Exception ex)  {
					System.Diagnostics.Trace.WriteLine("Error: an error occured during page load while parsing dateTime for Trace Id: " + traceId + ", SeqNo: "  + seqNo + " [VASPX]: " + ex.Message, _cat);
					throw new Exception("Could not parse datetime");
				}

				// get string values
				try {
				strEvent = LiteNvc["event"];
				strServer = LiteNvc["server"];
				strDB = LiteNvc["db"];
				strUsr = LiteNvc["usr"];
				strAction = LiteNvc["action"];
				strOrigPro = LiteNvc["orig"];
				}
				catch(Exception ex) {
					System.Diagnostics.Trace.WriteLine("Error: an error occured during page load while retreiving string values for Trace Id: " + traceId + " [VASPX]: " + ex.Message, _cat);
					throw new Exception("Could not get string data from querystring");
				}
				
				//gets diplayed text and icon urls from resources
				lblEventTypeValue.Text = string.Format(
					"<img src='img/{0}16.gif' border=0 />&nbsp;&nbsp;{1}",
					HttpUtility.UrlEncode(strEvent),
					HttpUtility.HtmlEncode(StringsProvider1.GetString(String.Format(
							"/audit_dataintegrity_searchresults_ascx..{0}",
							strEvent
						)
					))
				);
				// Label renders Text without encoding, so every query-string value is HTML-encoded
				// before display. The event label above also URL-encodes strEvent in the icon path
				// and encodes the resource text looked up for it.
				lblServerValue.Text = HttpUtility.HtmlEncode(strServer);
				lblDatabaseValue.Text = HttpUtility.HtmlEncode(strDB);
				lblDatabaseUserValue.Text = HttpUtility.HtmlEncode(strUsr);
				lblActionValue.Text = HttpUtility.HtmlEncode(strAction);
				lblOriginatingFromValue.Text = HttpUtility.HtmlEncode(strOrigPro);
				// CultureHelper formats the date using the request context; the true flag is
				// passed as it stands.
				lblDateTimeValue.Text = CultureHelper.GetDateString(this.Context, dt, true);

				//get trace details
				if(display_SeqNo) {
					// In sequence-number mode the rows go to the grid, while the single-text label
					// and the database row are hidden and lblTrace becomes a line break.
					global::Store.Audit.TraceTextData[] res = getSQLServerTrace(strServer, seqNo);
					lblTraceDetail.Visible = false;
					lblTrace.Text = "<br />";
					RadDataIntegrityDataGrid.Visible = true;
					phDatabase.Visible = false;
					RadDataIntegrityDataGrid.DataSource = res;
					RadDataIntegrityDataGrid.DataBind();
				} else {
					// In trace-id mode one string is HTML-encoded into lblTraceDetail and the grid
					// is hidden.
					string res = getSQLServerTrace(strServer, traceId);
					lblTraceDetail.Text = HttpUtility.HtmlEncode(res);
					lblTraceDetail.Visible = true;
					RadDataIntegrityDataGrid.Visible = false;
				}
			}
			catch(Exception ex) {
				// This catches the generic exceptions rethrown above and by the helpers; only
				// their message is traced, and the user sees the localized text.
				DisplayException(ex, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileInitializingAndLoadingData"), "Exception thrown during initialisation and Page load");
			}
		}

		/// <summary>
		/// Casts the item to TraceTextData and returns its DbName HTML-encoded. A wrong type or a
		/// null DbName throws inside the try, is traced as a warning and yields an empty string.
		/// </summary>
		public string GetDatabaseValue(object s) {
			try {
				global::Store.Audit.TraceTextData tt = (global::Store.Audit.TraceTextData) s;
				string result = tt.DbName.ToString();
				if(result == null)
					return "";
				return HttpUtility.HtmlEncode(result);
			} catch(Exception exce) {
				System.Diagnostics.Trace.WriteLine("Warning: An exception occured while GetDatabaseValue() [VASPX]: " + exce.Message, _cat);
				return string.Empty;
			}
		}

		/// <summary>
		/// Uses the same pattern as GetDatabaseValue, but for the TextData of the item.
		/// </summary>
		public string GetSQLTextValue(object s) {
			try {
				global::Store.Audit.TraceTextData tt = (global::Store.Audit.TraceTextData) s;
				string result = tt.TextData.ToString();
				if(result == null)
					return "";
				return HttpUtility.HtmlEncode(result);
			} catch(Exception exce) {
				System.Diagnostics.Trace.WriteLine("Warning: An exception occured while GetDatabaseValue() [VASPX]: " + exce.Message, _cat);
				return string.Empty;
			}
		}

		/// <summary>
		/// Opens an AdaCallContext for the length of the retrieval, and the using block disposes it
		/// even when GetDIData throws. A failure is traced with the trace id and rethrown as a
		/// generic exception, so the outer catch in Page_Load displays the error.
		/// </summary>
		private string getSQLServerTrace(string server, long TraceID) {
			// gets trace data for the trace
			try {
				using( AdaCallContext.Enter( false ) ) {
					AuditDataRetrieval adr = AuditDataRetrieval.CreateInstance();
					string res = adr.GetDIData(server, TraceID);
					return res;
				}
			} catch(Exception exce) {
				System.Diagnostics.Trace.WriteLine("Error: could not get SQLServer Trace details for TraceID: " + TraceID + " [VASPX]: " + exce.Message, _cat);
				throw new Exception("Could not getSQLServerTrace()");

			}
		}

		/// <summary>
		/// Looks up by sequence number and returns rows instead of one string, with the same
		/// context handling and the same error handling.
		/// </summary>
		private global::Store.Audit.TraceTextData[] getSQLServerTrace(string server, string seqNo) {
			// gets trace data for the trace
			try {
				using( AdaCallContext.Enter( false ) ) {
					AuditDataRetrieval adr = AuditDataRetrieval.CreateInstance();
					global::Store.Audit.TraceTextData[] res = adr.GetDIData(server, seqNo);
					return res;
				}
			} catch(Exception exce) {
				System.Diagnostics.Trace.WriteLine("Error: could not get SQLServer Trace details for Seqno: " + seqNo + " [VASPX]: " + exce.Message, _cat);
				throw new Exception("Could not getSQLServerTrace()");
			}
		}

		/// <summary>
		/// Reads the decoded bytes as UTF-16 (Encoding.Unicode), so the text must have been encoded
		/// the same way before base64. Invalid base64 or null input throws, and the error is
		/// rethrown as a generic exception.
		/// </summary>
		private string fromBase64(string value) {
			try {
				byte[] bts = Convert.FromBase64String(value);
				return Encoding.Unicode.GetString(bts);
			} catch(Exception exce) {
				System.Diagnostics.Trace.WriteLine("Error: while converting fromBase64 (Null returned) [VASPX]: " + exce.Message, _cat);
				throw new Exception("Could not convert fromBase64()");
			}
		}

		/// <summary>
		/// Decodes in this order: URL-decode the raw query string, HTML-decode it, base64-decode it
		/// to UTF-16 text, split it on '|', then split each piece at its first '=' into a key and a
		/// base64 value, which is decoded again. The limit of 2 keeps later '=' signs, so
		/// "usr=abc=" gives "usr" and "abc=", which keeps base64 padding intact. A piece with no
		/// '=' has no second element and fails the whole call. For a duplicate key, Add appends,
		/// and the indexer returns the values joined by commas.
		/// </summary>
		private NameValueCollection createNewQueryString() {
			try {
				string strNewHash = HttpUtility.HtmlDecode(HttpUtility.UrlDecode(Request.QueryString.ToString()));
				strNewHash = fromBase64(strNewHash);
				NameValueCollection LiteNvc = new NameValueCollection();
				string[] strHashes = strNewHash.Split('|');
				foreach (string strHash in strHashes) {
					string[] htpmHashes = strHash.Split("=".ToCharArray(), 2);
					LiteNvc.Add(htpmHashes[0], fromBase64(htpmHashes[1]));
				}
				return LiteNvc;
			} catch(Exception exce) {
				System.Diagnostics.Trace.WriteLine("Error: while creating a new querystring [VASPX]: " + exce.Message, _cat);
				throw new Exception("Could not createNewQueryString()");
			}
		}

		/// <summary>
		/// Shows the placeholder with the message and traces the title. A failure while showing it
		/// is only traced, so the page still renders.
		/// </summary>
		protected void DisplayException(string strMessageToBeDisplayed, string strTitle) {
			try{
				System.Diagnostics.Trace.WriteLine("Error: " + strTitle + " [VASPX]", _cat);
				phErrorMsg.Visible = true;
				lblErrorMsg.Text = strMessageToBeDisplayed;
				intContentHeight = 79;
			} catch(Exception ex) {
				System.Diagnostics.Trace.WriteLine("Error: an error occured while displaying error message (WE)[VASPX]: " + ex.Message, _cat);
			}
		}

		/// <summary>
		/// Also traces the message of the caught exception; the user sees only the localized text.
		/// </summary>
		protected void DisplayException(Exception se, string strMessageToBeDisplayed, string strTitle) {
			try {
				System.Diagnostics.Trace.WriteLine("Error: " + strTitle + " [VASPX]: " + se.Message, _cat);
				phErrorMsg.Visible = true;
				lblErrorMsg.Text = strMessageToBeDisplayed;
				intContentHeight = 79;
			}catch(Exception ex) {
				System.Diagnostics.Trace.WriteLine("Error: an error occured while displaying error message [VASPX]: " + ex.Message, _cat);
			}
		}
    }
} //EOF
