/*
 * An HTTP handler that answers a loader probe with an XML document reporting the runtime and
 * operating system versions, along with a fixed set of translated interface strings. The
 * constructor translates everything once per instance: the version message format, then every key
 * under a common path, stored as key/translation pairs. ProcessRequest formats the version message
 * from the current environment, passes it with the stored pairs to a result holder, and writes the
 * serialized holder with status 200. TranslatedStringsResult and LocalizedStrings only carry data;
 * LocalizedStrings is marked serializable and also has a parameterless constructor.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Diagnostics;
using LANDETRO.Common;
using LANDETRO.Common.Web.Localization;
using System.ComponentModel;

namespace BradaTro.Web
{
	public class AspNetTest : IHttpHandler {
		/// <summary>
		/// One pair per entry of the constructor's key list, in the same order, built once and
		/// returned unchanged by every request this instance serves.
		/// </summary>
		private LocalizedStrings[] arrayLocalizedStr;
		private const string _cat = "WebLoader";
		/// <summary>
		/// Starts as a resource path and is replaced in the constructor by the translated text,
		/// which ProcessRequest then uses as a format string with two arguments.
		/// </summary>
		private string LOC_ASPNET_VER = "/default_htm.resultmsg.ASPNETFormat";
		
		public AspNetTest() {
			System.Diagnostics.Trace.WriteLine("Translating Loader Strings: " + System.Globalization.CultureInfo.InstalledUICulture.Name, _cat);
			
			string[] arrayKeys = {
									 "Details",
									 "EnterUserNamePassword",
									 "ErrorCode",
									 "ErrorFetchingData",
									 "ErrorResponsCannotBeParsed",
									 "FailAuthentication",
									 "FailConnectingCore2Store",
									 "FailConnectingSearch",
									 "FailInitializingCache",
									 "FailLoadingASPNET",
									 "FailLoadingConfiguration",
									 "FailStartingRemoting",
									 "LANDETROMailArchiverLoadError",
									 "LANDETROMailArchiverUserAuthentication",
									 "LoadingLANDETROMailArchiver",
									 "Password",
									 "TestAuthentication",
									 "TestConnectingCore2Store",
									 "TestConnectingSearch",
									 "TestInitializingCache",
									 "TestLoadingASPNET",
									 "TestLoadingConfiguration",
									 "TestStartingRemoting",
									 "Username",
									 "ViewDetails",
									 "PleaseWait"
								 };
			
			// Sized from the key list so the loop below fills every slot exactly once.
			arrayLocalizedStr = new LocalizedStrings[arrayKeys.Length];
			
			// The BeginInit/EndInit pair runs the provider's initialization before any GetString
			// call.
			LANDETRO.Common.Web.Localization.StringsProvider tmpSP = new LANDETRO.Common.Web.Localization.StringsProvider();
			((System.ComponentModel.ISupportInitialize)(tmpSP)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(tmpSP)).EndInit();

			LOC_ASPNET_VER = tmpSP.GetString(LOC_ASPNET_VER);

			System.Diagnostics.Trace.WriteLine("Result Strings translated, Translating default.htm strings", _cat);
			
			for(int i=0; i < arrayKeys.Length; i++){
				// The path is built with a double dot, so the key "Details" is looked up as
				// "/default_htm..Details"; the untranslated key is kept alongside the translation.
				arrayLocalizedStr[i] = new LocalizedStrings(arrayKeys[i], tmpSP.GetString(String.Format("/default_htm..{0}", arrayKeys[i])));
			}
			
			tmpSP = null;
		}

		/// <summary>
		/// Process incoming requests. see ASPX site for details.
		/// </summary>
		public void ProcessRequest(HttpContext context) {
			System.Diagnostics.Trace.WriteLine("Starting required translations for default.htm language to be used is: " + System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName, _cat);

			TranslatedStringsResultHolder resultHolder = new TranslatedStringsResultHolder();

			HttpResponse response = context.Response;

			// Discards any output already buffered, so the body is only the XML written below.
			response.Clear();
      
			//ASPX test
			string msg =  String.Format(LOC_ASPNET_VER, Environment.Version, Environment.OSVersion);

			resultHolder.SetSuccess(msg, arrayLocalizedStr);

			resultHolder.ResponseCode = 200;
      
			response.Write(TranslatedStringsResultHolder.SaveXml(resultHolder));

			response.ContentType = "text/xml";
			response.StatusCode = resultHolder.ResponseCode;
			response.CacheControl = "Private";			
			
			System.Diagnostics.Trace.WriteLine("AspNetTest: OK - "+msg, _cat);
		}

		/// <summary>
		/// Returning true lets ASP.NET reuse one instance for many requests, so every request gets
		/// the strings translated when that instance was built.
		/// </summary>
		public bool IsReusable {
			get {
				return true;
			}
		}
	}

	public class TranslatedStringsResult {
		public string message;
		public LocalizedStrings[] localizedStrings;
		public int responseCode;

		public TranslatedStringsResult(string message, LocalizedStrings[] localizedStrings, int responseCode) {
			this.message = message;
			this.localizedStrings = localizedStrings;

			this.responseCode = responseCode;
		}
	}

	[Serializable()]
	public class LocalizedStrings {
		private String _key;
		private String _translation;

		public String key {
			get {
				return _key;
			}
			set {
				_key = value;
			}
		}

		public String translation {
			get {
				return _translation;
			}
			set {
				_translation = value;
			}
		}

		public LocalizedStrings(string key, string translation) {
			this.key = key;
			this.translation = translation;
		}

		public LocalizedStrings() {

		}
	}
}
