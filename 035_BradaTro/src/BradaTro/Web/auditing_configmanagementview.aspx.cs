/*
 * Shows the details of one configuration change, taken from an encoded query string.
 * createNewQueryString and fromBase64 decode the whole string and then each value. Page_Load
 * requires the date parts, user, section and config id to be present and to parse. It then fills
 * the labels and builds two URLs that fetch the previous and the new configuration XML by config
 * id. Every failure goes through a DisplayException overload, which shows the error placeholder
 * and lowers intContentHeight from 89 to 70 instead of throwing.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.SqlClient;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Text;

namespace BradaTro.Web
{
	/// <summary>
	/// Summary description for configManagementView.
	/// </summary>
	public class auditing_configmanagementview : System.Web.UI.Page
	{
        // Variable to persist the name of the Category which will be sent to Trace.WriteLine
        private const string _cat = "auditCM";

        // Variable to persist the name of the SubCategory which will be sent to Trace.WriteLine
        private const string _subcat = "VASPX";

        protected System.Web.UI.HtmlControls.HtmlHead Head1;
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected System.Web.UI.WebControls.PlaceHolder phErrorMsg;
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
        protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;

		#region Code-Behind Variables/Properties
		/// <summary>
		/// Both URLs stay empty unless Page_Load gets through every validation and parse step.
		/// </summary>
		public string strPrevXmlUrl = "";
		public string strNewXmlUrl = "";
        #region Varibles to store content height

        /// <summary>
        /// The default of 89 applies on success; either DisplayException overload sets it to 70.
        /// </summary>
        public int intContentHeight = 89;

        #endregion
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
		#endregion

		#region Keeping the Window Open
		/// <summary>
		/// The strings provider is initialised before base.OnInit. A failure here is only traced,
		/// and the page carries on loading.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
            try
            {
                ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
                ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
                base.OnInit(e);
            }
            catch(System.Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: While initialising page, Details: " + ex.Message, _cat);
            }
		}

		#endregion

		#region Init
		protected void Page_Load(object sender, EventArgs e)
		{
			try
			{
				// A malformed query string makes this throw, which skips the key checks and lands
				// in the outermost catch with its localized message.
				NameValueCollection queryString = createNewQueryString();

				// Every key must be both present and non-empty. The first missing key shows the
				// invalid-values message and stops loading, so no label or URL is set.
				if(queryString["dateD"] == null ||
					queryString["dateD"] == "" ||
					queryString["dateM"] == null || 
					queryString["dateM"] == "" ||
					queryString["dateY"] == null || 
					queryString["dateY"] == "" ||
					queryString["dateH"] == null || 
					queryString["dateH"] == "" ||
					queryString["dateMN"] == null || 
					queryString["dateMN"] == "" ||
					queryString["dateS"] == null || 
					queryString["dateS"] == "" ||
					queryString["user"] == null || 
					queryString["user"] == "" ||
					queryString["section"] == null || 
					queryString["section"] == "" ||
					queryString["configid"] == null || 
					queryString["configid"] == "")
				{
					DisplayException(this.StringsProvider1.GetString("/common_auditing..ErrorInvalidValuesPassed"), "Invalid values passed. Some value in the querystring is either NULL or empty string");
					return;
				}
				try
				{
					DateTime date;

					try
					{
						// The DateTime constructor also throws for well-formed numbers out of
						// range, such as a month of 13 or a second of 60, so those reach the same
						// catch as non-numeric text.
						date = new DateTime(int.Parse(queryString["dateY"]), int.Parse(queryString["dateM"]), int.Parse(queryString["dateD"]), int.Parse(queryString["dateH"]), int.Parse(queryString["dateMN"]), int.Parse(queryString["dateS"]));
					}
					catch(System.Exception ex)
					{
                        // This lookup passes the page plus a short key, unlike the path-style keys
                        // used elsewhere in this class.
                        DisplayException(ex, StringsProvider1.GetString(this, "ErrorOccuredWhileParsingQueryString"), "Invalid date values passed on Page load. Could not convert from string to integer");
						return;
					}
					string user = queryString["user"];
					string section = queryString["section"];
					long config;
					try
					{
						// Parsing to long means only digits and an optional sign, never raw text,
						// reach the URLs built below.
						config = long.Parse(queryString["configid"]);
					}
					catch(System.Exception ex)
					{
                        DisplayException(ex, StringsProvider1.GetString(this, "ErrorOccuredWhileParsingQueryString"), "Invalid config value passed on Page load. Could not convert from string to long");
						return;
					}

					// CultureHelper formats the parsed date for the current request's context.
					lblDateTimeValue.Text = CultureHelper.GetDateString(Context, date, true);
                    // Label.Text renders as raw HTML, so user and section, which come straight
                    // from the query string, are HTML-encoded first.
                    lblChangesMadeByUserValue.Text = HttpUtility.HtmlEncode(user);
					lblConfigurationSectionValue.Text = HttpUtility.HtmlEncode(section);

					//Create the query string to pass into iFrame for getting the right XML values for the Previous Config.
					strPrevXmlUrl = string.Format("auditing_getConfigXml.aspx?configid={0}&prev={1}&flag=config", config, "true");
					//Create the query string to pass into iFrame for getting the right XML values for the New Config.
					strNewXmlUrl = string.Format("auditing_getConfigXml.aspx?configid={0}&prev={1}&flag=config", config, "false");

					// The two URLs built above differ only in prev=true or prev=false; both carry
					// the same parsed config id.
					System.Diagnostics.Trace.WriteLine("Data successfully loaded and converted from querystring for config:" + config + " [" + _subcat + "]: ", _cat);

				}
				catch(System.Exception ex)
				{
                    // Catches failures in the label and URL steps that the narrower catches above
                    // do not cover.
                    DisplayException(ex, StringsProvider1.GetString(this, "ErrorOccuredWhileLoadingData"), "Exception thrown during Page load");
					return;
				}
			}
			catch(System.Exception ex)
			{
                DisplayException(ex, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileInitializingAndLoadingData"), "Exception thrown during initialisation and Page load");
			}
		}
		#endregion

		#region Create New Querystring
		/// <summary>
		/// The query string is URL-decoded, HTML-decoded and base64-decoded into text like
		/// "user=&lt;b64&gt;|section=&lt;b64&gt;". That text is split on '|', and each pair is
		/// split once on '='. Each value is base64-decoded again. An empty or '='-less segment
		/// leaves parts with one element, so parts[1] throws and the whole call fails.
		/// </summary>
		private NameValueCollection createNewQueryString()
		{
			string data;
			NameValueCollection qscoll;
			try
			{
				// Read the incoming encoded querystring b/c it will be encoded to safely travel through the net.
				data = HttpUtility.HtmlDecode(HttpUtility.UrlDecode(Request.QueryString.ToString()));
				// Decode the base64 encoded querystring
				data = fromBase64(data);

				// Create a new, empty name-value collection
				qscoll = new NameValueCollection();

				// Split into name=value pairs, each value being base64 encoded
				foreach(string nameval in data.Split('|'))
				{
					// The split count of 2 keeps any '=' after the first inside the value, which
					// matters because base64 values can end in '=' padding.
					string[] parts = nameval.Split("=".ToCharArray(), 2);
					// A repeated name does not replace the earlier value; NameValueCollection
					// joins both with a comma when read through the indexer.
					qscoll.Add(parts[0], fromBase64(parts[1]));
				}

				return qscoll;
			}
			catch(System.Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Error: while creating a new querystring [" + _subcat + "]: " + ex.Message, _cat);
				throw new Exception("Could not createNewQueryString()");
			}
		}
		#endregion

		#region To and From Base64
		/// <summary>
		/// The decoded bytes are read as UTF-16 little-endian (Encoding.Unicode), so the sender
		/// must have encoded the text the same way.
		/// </summary>
		private string fromBase64(string value)
		{
			try
			{
				byte[] bytes = Convert.FromBase64String(value);
				return System.Text.Encoding.Unicode.GetString(bytes);
			}
			catch(System.Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Error: while converting fromBase64 (Null returned) [" + _subcat + "]: " + ex.Message, _cat);
				throw new Exception("Could not convert fromBase64()");
			}
		}
		#endregion

		#region Error Displaying
        // Method to handle and display all exceptions caught generally
        // No reference to the Exception object
        protected void DisplayException(string strMessageToBeDisplayed, string strTitle)
        {
            // Used when there is no exception to trace, such as missing query-string values; it
            // otherwise behaves like the overload below.
            try
            {
                System.Diagnostics.Trace.WriteLine("Error: " + strTitle + " [" + _subcat + "]", _cat);
                // Making the placeholder visible is what shows the error on this page; the labels
                // filled by Page_Load stay unset on the failure paths.
                phErrorMsg.Visible = true;
                // Displaying error message
                lblErrorMsg.Text = strMessageToBeDisplayed;
                intContentHeight = 70;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: an error occured while displaying error message (WE)[" + _subcat + "]: " + ex.Message, _cat);

            }
        }

        // Method to handle and display all exceptions caught generally
        // No reference to the exception object for security reasons
        protected void DisplayException(Exception se, string strMessageToBeDisplayed, string strTitle)
        {
            // Only se.Message reaches the trace; the page shows just the supplied display text.
            try
            {
                System.Diagnostics.Trace.WriteLine("Error: " + strTitle + " [" + _subcat + "]: " + se.Message, _cat);
                phErrorMsg.Visible = true;
                // Displaying error message
                lblErrorMsg.Text = strMessageToBeDisplayed;
                intContentHeight = 70;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: an error occured while displaying error message [" + _subcat + "]: " + ex.Message, _cat);

            }
        }
		#endregion
	}
}
