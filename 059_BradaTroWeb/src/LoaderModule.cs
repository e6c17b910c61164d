using System;
using System.IO;
using System.Web;
using System.Timers;
using System.Xml.Xsl;
using System.Threading;
using System.Web.SessionState;
using System.Diagnostics;
using System.Xml.XPath;
using BradaTro.Ada.Security;
using System.Security.Principal;
using System.Web.Security;
using System.Configuration;
using System.Configuration.Provider;
using MarProvider;
using System.Web.Profile;
using System.Web.Configuration;
using System.Collections.Specialized;
using System.Globalization;
using System.Collections.Generic;

namespace BradaTro.Web
{
	public class LoaderModule : System.Web.IHttpModule, System.Web.SessionState.IRequiresSessionState
	{
		private const String _cat = "WebLoader";
		private string xmlString;
		private string language;
		private string subPath;
		private string loaderPage = "default.htm";
		public LoaderModule()
		{
		}

		public void Init(HttpApplication context)
		{
			context.PostAuthenticateRequest += new EventHandler(context_AuthenticateRequest);
			context.PostAuthorizeRequest += new EventHandler(context_PostAuthorizeRequest);
			context.BeginRequest += new EventHandler(context_BeginRequest);
			context.PreRequestHandlerExecute += new EventHandler(context_PreRequestHandlerExecute);
		}

		private bool isPageInCoreSetBase()
		{
			if (subPath.Equals(loaderPage))
				return true;
			if (subPath.EndsWith(".axd"))
				return true;
			if (subPath.EndsWith("aspnettest.ashx"))
				return true;
			if (subPath.EndsWith("localizedstringsretriever.ashx"))
				return true;
			if (subPath.EndsWith("remotingtest.ashx"))
				return true;
			if (subPath.EndsWith(".gif"))
				return true;
			if (subPath.EndsWith(".js"))
				return true;
			if (subPath.EndsWith(".htm"))
				return true;
			if (subPath.EndsWith(".html"))
				return true;
			return false;
		}
		private bool isPageInCoreSet()
		{
			if (isPageInCoreSetBase() || subPath.EndsWith(".ashx"))
				return true;
			return false;
		}

		//Remoting and Settings
		private void context_BeginRequest(Object sender, EventArgs e)
		{
			HttpApplication app = (HttpApplication) sender;
			// Save the original identity of the first caller
			if ((System.Security.Principal.WindowsIdentity.GetCurrent() != null) && (System.Web.HttpContext.Current != null))
				System.Web.HttpContext.Current.Items.Add("original_identity", System.Security.Principal.WindowsIdentity.GetCurrent());

			if (app.Request.FilePath.EndsWith("/"))
			{
				// Request is for default page, redirect
				string url = "";
				url = String.Format("{0}/{1}", app.Request.ApplicationPath, loaderPage);
				Trace.WriteLine("Redirecting to :: " + url, _cat);
				app.Response.Redirect(url, true);
			}
			// Get the subpath of the request
			subPath = app.Request.FilePath.Remove(0, app.Request.ApplicationPath.TrimEnd('/').Length + 1).ToLower();
			System.Web.HttpContext.Current.Items.Add("original_url", app.Request.RawUrl);

			// Take note if this is a remote call
			bool isAshx = subPath.IndexOf(".ashx") >= 0;
			bool isAsmx = subPath.IndexOf(".asmx") >= 0;
			bool isRcb = (app.Request.QueryString["rcbID"] != null && app.Request.QueryString["rcbID"] != String.Empty);
			if (!this.isPageInCoreSetBase())
			{
				if (!VerifyRemoting(app))
				{
					// Remoting is not available
					// If we're dealing with a page that needs it, then don't load page, return error
					if (app.Request.RequestType.Equals("POST", StringComparison.InvariantCultureIgnoreCase) || isAsmx || isAshx || isRcb)
					{
						// We are most likely in the middle of an AJAX call
						// Try to re-initialize remoting before calling it quit
						RemotingTest test = new RemotingTest(true);
						TestResult testResult = new TestResult("", 0);
						test.ProcessTest(app.Context, ref testResult);
						if (!testResult.responseCode.Equals(200))
						{
							ReInitializeVisible(app, 0); // Do not refresh Web UI session in case we need to return form to call service (session expected)
							return;
						}
					}
					else
					{
						ReInitializeVisible(app, 0); // Do not refresh Web UI session in case we need to return form to call service (session expected)
					}
				}
			}
		}


		// Authentication
		private void context_AuthenticateRequest(Object sender, EventArgs e)
		{
			HttpApplication app = (HttpApplication) sender;
			if (!this.isPageInCoreSet())
			{

				Trace.WriteLine("AuthenticateRequest: " + app.Request.RawUrl, _cat);

				SecurityTest test = new SecurityTest();
				TestResult testResult = new TestResult("", 0);
				test.ProcessTest(app.Context, ref testResult);

				AdaPrincipal userPrincipal = HttpContext.Current.User as AdaPrincipal ;
				if (userPrincipal != null && testResult.responseCode == 200)
				{
					// Security tests OK, this is an authenticated user
					Trace.WriteLine("Authenticated user: " + userPrincipal.Identity.Name, _cat);
					// Load profile and store language
					LoadProfile(userPrincipal.Identity.Name, app);
					app.Context.Items["authenticated"] = true;
				}
				else if (testResult.responseCode == 401)
				{
					// Windows authentication failed
					Trace.WriteLine("Windows authentication failed, try again the same page", _cat);
					app.Response.StatusCode = 401;
					app.Response.Clear();
					app.Response.End();
				}
				else if ((testResult.responseCode == 420) && subPath.IndexOf(".asmx") >= 0)
				{
					// Special case: request for .ASMX (webservice), and Forms authentication failed
					Trace.WriteLine("Forms authentication failed for a web-service request", _cat);
					app.Response.StatusCode = 420;
					app.Response.Clear();
					app.Response.Write("securitytest.ashx");
					app.Response.End();
				}
				else
				{	// ATTENTION: Special cases MUST be handled above in the above elseif's.
					// This "else" CAN cause infinite redirect loop on .ashx and .asmx pages
					Trace.WriteLine("AuthenticateRequest failed, reset", _cat);
					ReInitializeVisible(app, 1);
				}
			}
			else
			{
				app.Context.Items["authenticated"] = true;
			}
		}

		// Authorization
		private void context_PostAuthorizeRequest(Object sender, EventArgs e)
		{
			HttpApplication app = (HttpApplication) sender;

			if (app.Context.Items["authenticated"] == null) 
				return;


			// SOURCE: http://msdn.microsoft.com/msdnmag/issues/03/11/ASPSecurity/
			if (app.Request.Path.IndexOf('\\') >= 0 || System.IO.Path.GetFullPath(app.Request.PhysicalPath) != app.Request.PhysicalPath) 
			{
				throw new HttpException(404, "not found");
			}

			if (xmlString != null && !isPageInCoreSet())
			{
				// Reminder: subpath is in lower-case
				string file = app.Server.MapPath(app.Request.FilePath);
				string dir = "";
			
				if (!System.IO.File.Exists(file))
				{
					// Step 1: Verify directory structure
					Trace.WriteLine("Indirection requested", _cat);
					dir = Path.GetDirectoryName(file); 
					if (System.Configuration.ConfigurationManager.AppSettings["VerifyDirectories"] == "true")
					{
						Trace.WriteLine("Verifying directory existence: " + dir, _cat);
						if (!Directory.Exists(dir))
						{
							Trace.WriteLine("Error: Indirection failed, cannot locate directory (404)", _cat);
							app.Response.StatusCode = 404;
							app.Response.Clear();
							app.Response.End();
							return;
						}	
					}
				}
				
				// NTFS Permissions
				if (System.Configuration.ConfigurationManager.AppSettings["NTFSPermissions"] == "true")
				{
					Trace.WriteLine("Verifying NTFS permissions", _cat);
					using (AdaCallContext context = AdaCallContext.Enter(false))
					{
						try
						{
							if (String.Compare(dir, String.Empty) != 0)
							{
								Trace.WriteLine("Requesting directory permissions: " + dir, _cat);
								Directory.GetFiles(dir);
							}
							else
							{
								Trace.WriteLine("Requesting file permissions: " + file, _cat);
								System.IO.File.Open(file, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite).Close();
							}
						}
						catch(Exception ex)
						{
							Trace.WriteLine("Error: Permissions failed: " + ex.Message, _cat);
							Trace.WriteLine("Error: Access denied (401)", _cat);
							app.Response.StatusCode = 401;
							app.Response.Clear();
							app.Response.Write("Access denied");
							app.Response.End();
							return;
						}
					} // End authentication context
				}

				if (System.Configuration.ConfigurationManager.AppSettings["NonMappedPaths"] != null)
				{
					string nonMapped = System.Configuration.ConfigurationManager.AppSettings["NonMappedPaths"].ToLower();
					string[] nonMappedPaths = nonMapped.Split(';');
					foreach(string path in nonMappedPaths)
					{
						if (subPath.StartsWith(path))
						{
							Trace.WriteLine("Non-mapped path found. Do not rewrite", _cat);
							return;
						}
					}
				}
				// Streamer is exempted
				if (subPath.EndsWith("streamer.aspx"))
				{
					Trace.WriteLine("Streamer page found. Do not rewrite", _cat);
					app.Context.Items["authorized"] = true;
					return;
				}
					
				if (subPath.EndsWith("help.aspx"))
				{
					Trace.WriteLine("Help page found. Direct rewrite", _cat);
					app.Context.RewritePath("Pages/help.aspx");
					app.Context.Items["authorized"] = true;
					return;
				}

				// All normal cases below - Streamer and help page do not use FEHost

				// Attempt to parse request and determine its new path
				FEHost host = new FEHost(app);
				if (!host.ParseRequest(this.xmlString))
				{
					Trace.WriteLine("Error: Request cannot be parsed (404)", _cat);
					app.Response.Clear();
					app.Response.StatusCode = 404;
					app.Response.Write("MailArchiver UI framework did not find the requested page. Please check the URL and try again.");
					app.Response.End();
					return;
				}
				// Rewrite URL to be the mapped path (based on configuration and target file)
				Trace.WriteLine("New request: " + host.GetNewPath(), _cat);
				app.Context.RewritePath(host.GetNewPath());
				app.Context.Items.Add("FEHost", host);
				Trace.WriteLine("FEHost stored in context", _cat);
				app.Context.Items["authorized"] = true;
			}	
		}

		private void context_PreRequestHandlerExecute(Object sender, EventArgs e)
		{
			HttpApplication app = (HttpApplication) sender;

			if (app.Context.Items["authorized"] == null) 
				return;

			// Do the non-vital tests here if authentication was successful
			VerifyOtherTests(app);
			
			// Wait until session state is setup to setup the local language
			// Try to load user settings
			if (Thread.CurrentPrincipal.IsInRole("Administrator"))
			{
				Trace.WriteLine("User is Administrator", _cat);
			}
			
			// Should work because SettingsTest already verified and successful
			try
			{
				app.Context.Profile.Context.Add("profileStorePath",app.Server.MapPath(System.Configuration.ConfigurationManager.AppSettings["ProfileStorePath"]));
			}
			catch(Exception ex)
			{
				Trace.WriteLine("Warning: Profile initialization failure: " + ex, _cat);
			}
			try
			{
				SetCultureFromBrowser(app.Context);
				if (language == null || language == String.Empty)
				{
					AdaPrincipal userPrincipal = app.Context.User as AdaPrincipal;
					if( userPrincipal != null )
					{
						LoadProfile( userPrincipal.Identity.Name, app );
					}
				
					if (language == null || language == String.Empty)
					{
						language = System.Globalization.CultureInfo.InstalledUICulture.Name;
					}
				}
				Trace.WriteLine("Set language: " + language, _cat);
				Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(language);
				try
				{
					Trace.WriteLine("Setting language for Current Culture",_cat);
					InitializeCulture(app.Context, language);
				}
				catch(Exception ex)
				{
					Trace.WriteLine("Warning: Failed to set UI culture. Initializeculture fail " + ex.Message, _cat);
				}
			}
			catch(Exception ex)
			{
				Trace.WriteLine("Warning: Failed to set UI culture. " + ex.Message, _cat);
			}
		}

		public static void SetCultureFromBrowser(HttpContext context)
		{
			// This needs to be done separately from message language
			try
			{
				if (context.Request.UserLanguages != null && context.Request.UserLanguages.Length > 0)
					Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture(context.Request.UserLanguages[0]);
			}
			catch(Exception ex)
			{
				Trace.WriteLine("Warning: Failed to set culture from browser. " + ex.Message, _cat);
			}
		}

		public void LoadProfile(string userName, HttpApplication app)
		{
			BradaTroProfileProvider profileProv = new BradaTroProfileProvider();
			NameValueCollection configObject = new NameValueCollection();
			string profileStorePath = "";
			
			if (System.Configuration.ConfigurationManager.AppSettings["profileStorePath"] != null)
			{
				profileStorePath = app.Server.MapPath(System.Configuration.ConfigurationManager.AppSettings["profileStorePath"]);
			}

			configObject.Add("profileStorePath", profileStorePath);
			profileProv.Initialize(userName, configObject);

			// construct parameters to pass into profile provider
			SettingsContext context = new SettingsContext();
			context.Add("UserName", userName);

			SettingsPropertyCollection props = new SettingsPropertyCollection();
				
			SettingsProperty prop = new SettingsProperty("xmlString");
			prop.SerializeAs = SettingsSerializeAs.ProviderSpecific;
			prop.PropertyType = profileStorePath.GetType();
			props.Add( prop );

			SettingsProperty prop1 = new SettingsProperty("Language");
			prop1.SerializeAs = SettingsSerializeAs.ProviderSpecific;
			prop1.PropertyType = profileStorePath.GetType();
			props.Add( prop1 );

			SettingsPropertyValueCollection propVals = profileProv.GetPropertyValues(context, props);
			if (propVals["xmlString"] != null && propVals["xmlString"].PropertyValue != null)
			{
				this.xmlString = propVals["xmlString"].PropertyValue.ToString();
			}
			else
			{
				this.xmlString = "";
			}
			if (propVals["Language"] != null && propVals["Language"].PropertyValue != null)
			{
				this.language = propVals["Language"].PropertyValue.ToString();
			}
			else
			{
				this.language = "";
			}
		}

		public void Dispose()
		{
		}
		
		private void VerifyOtherTests(HttpApplication app)
		{
			if (System.Configuration.ConfigurationManager.AppSettings["VerifyAllTests"] == "true")
			{
				bool isAshx = subPath.IndexOf(".ashx") >= 0;
				bool isAsmx = subPath.IndexOf(".asmx") >= 0;
				bool isAxd = subPath.IndexOf(".axd") >= 0;
				bool isPost = app.Request.RequestType.Equals("POST", StringComparison.InvariantCultureIgnoreCase);
				bool isRcb = (app.Request.QueryString["rcbID"] != null && app.Request.QueryString["rcbID"] != String.Empty);
				bool isSilent = (app.Request.QueryString["silent"] != null && app.Request.QueryString["silent"] != String.Empty);
				if (!VerifyConfiguration(app) ||
					!VerifyDal(app)	||
					!VerifyCache(app) ||
					!VerifySearch(app)
					)
				{
					Trace.WriteLine("One of the secondary tests failed", _cat);
					if (isAshx || isAxd || isAsmx || isPost || isRcb || isSilent)
					{
						// We are most likely in the middle of a ASMX or ASHX call, preload failure is not a critical failure
						// Try to re-initialize silently before calling it quit
						if (!ReInitializeSilent(app))
						{
							ReInitializeVisible(app, 1);
							return;
						}
						else // Silent reinit ok
						{
							Trace.WriteLine("Reinit ok, continue", _cat);
						}
					}
					else
					{
						ReInitializeVisible(app, 1);
					}
				}
			}
		}

		private bool VerifyRemoting(HttpApplication app)
		{
			if (app.Application["remotingLoaded"] == null || (bool) app.Application["remotingLoaded"] == false)
			{
				Trace.WriteLine("Remoting not initialized", _cat);
				return false;
			}
			return true;
		}

		private bool VerifyConfiguration(HttpApplication app)
		{
			if (!SettingsTest.TestPassed(app.Context))
			{
				Trace.WriteLine("Configuration not loaded", _cat);
				return false;
			}
			return true;
		}

		private bool VerifyDal(HttpApplication app)
		{
			if (!DalTest.TestPassed(app.Context))
			{
				Trace.WriteLine("Store not loaded", _cat);
				return false;
			}
			return true;
		}

		private bool VerifySearch(HttpApplication app)
		{
			if (!SearchTest.TestPassed(app.Context))
			{
				Trace.WriteLine("Search not loaded", _cat);
				return false;
			}
			return true;
		}

		private bool VerifyCache(HttpApplication app)
		{
			if (!CacheTest.TestPassed(app.Context))
			{
				Trace.WriteLine("Cache not loaded", _cat);
				return false;
			}
			return true;
		}

		// Session is not initialized on webservice calls, hence, the redirect fails if previously the query was not on a page
		// SESSION ERRORS NORMAL
		private void ReInitializeVisible(HttpApplication app, int stage)
		{
			Trace.WriteLine("Reinitialize visibly", _cat);
			if ( subPath.IndexOf(".asmx") >= 0 || subPath.IndexOf(".axd") >= 0 || app.Request.Headers["BulkExport"] == "NoRedirect")
			{
				Trace.WriteLine("Warning: cannot reinitialize visibly this type of request. Return error", _cat);
				app.Response.StatusCode = 500;
				app.Response.Clear();
				app.Response.Write("Failed to initialize");
				app.Response.End();
			}

			string url = "";
			url = String.Format("{0}/{1}?{2}", app.Request.ApplicationPath, loaderPage, app.Request.RawUrl);
			Trace.WriteLine("Redirecting to :: " + url, _cat);
			app.Response.Redirect(url, true);
		}

		private bool ReInitializeSilent(HttpApplication app)
		{
			TestResult testResult = new TestResult("", 0);
			Trace.WriteLine("Silent Init :", _cat);

			SettingsTest sTest = new SettingsTest();
			DalTest dTest = new DalTest();
			CacheTest cTest = new CacheTest();
			SearchTest searchTest = new SearchTest();
			DSTest dsTest = new DSTest();

			// Perform all tests in sequence
			Trace.WriteLine("Performing configuration test....", _cat);
			sTest.ProcessTest(app.Context, ref testResult);
			if (testResult.responseCode == 200)
			{
				Trace.WriteLine("Performing configuration test OK", _cat);
				
				Trace.WriteLine("Performing DS test....", _cat);
				dsTest.ProcessTest(app.Context, ref testResult);
				if (testResult.responseCode == 200)
				{
					Trace.WriteLine("Performing DS test OK", _cat);

					Trace.WriteLine("Performing DAL test....", _cat);
					dTest.ProcessTest(app.Context, ref testResult);
					if (testResult.responseCode == 200)
					{
						Trace.WriteLine("Performing DAL test OK", _cat);

						Trace.WriteLine("Performing Cache test test....", _cat);
						cTest.ProcessTest(app.Context, ref testResult);
						if (testResult.responseCode == 200)
						{
							Trace.WriteLine("Performing Cache test OK", _cat);
							Trace.WriteLine("Performing Search test....", _cat);
							searchTest.ProcessTest(app.Context, ref testResult);
							if (testResult.responseCode == 200)
							{
								Trace.WriteLine("Performing Search test OK", _cat);
								Trace.WriteLine("Silent re-init ok, returning true..", _cat);
								return true;
							}
							else
							{
								Trace.WriteLine("Performing Search test Failed", _cat);
							}
						}
						else
						{
							Trace.WriteLine("Performing Cache test Failed", _cat);
						}
					}
					else
					{
						Trace.WriteLine("Performing DAL test Failed", _cat);
					}
				}
				else
				{
					Trace.WriteLine("Performing DS test Failed", _cat);
				}
			}
			else
			{
				Trace.WriteLine("Performing Configuration test Failed", _cat);
			}
			Trace.WriteLine("Stopping Silent re-init, returning false..", _cat);
			return false;
		}
		#region Culture Initialization
		/// <summary>
		/// Validate if culture is supported. 
		/// Check mail archiver's language.
		/// Check Browser's language.
		/// Check the language given in the request.
		/// Note: LCID's locale value will be added for backward compatibility.
		/// </summary>
		/// <param name="context">The current Http request</param>
		/// <param name="maLanguage">The mail archiver's language value</param>
		protected void InitializeCulture(HttpContext context, string maLanguage)
		{
			string osLang = string.Empty;
			string browserLang = string.Empty;
			CultureInfo ci = GetCultureIfExist(maLanguage);

			if (ci != null)
			{
				if (ci.IsNeutralCulture)
				{
					// Get matching language in Browser's language list
					osLang = GetBrowserCultureMatchingMaLanguage(maLanguage, context);
					if (osLang == string.Empty)
					{
						// Get requested language and check if it matches Mail Archiver's language
						browserLang = context.Request.QueryString["lang"];
						browserLang = CheckIfOSLanguageMatchesMaLanguage(browserLang, maLanguage);
						SetThreadCulture(GetCultureIfExist(browserLang), maLanguage);
					}
					else
					{
						SetThreadCulture(GetCultureIfExist(osLang), maLanguage);
					}
				}
				else
				{
					SetThreadCulture(ci, maLanguage);
				}
			}
			else
			{
				//defaulting the System culture to US English;
				string msg = string.Format("The Mail Archiver language '{0}' is not supported by the .NET framework. CurrentCulture will default to 'en-US'.", maLanguage);
				Trace.WriteLine(msg,_cat);
				SetThreadCulture(null, "en");
			}
		}
		/// <summary>
		/// Validate if culture exists
		/// </summary>
		/// <param name="name">Culture or locale value to check</param>
		/// <returns>Culture value or null</returns>
		protected CultureInfo GetCultureIfExist(string name)
		{
			CultureInfo culture = null;
			Trace.WriteLine(string.Format("Check if '{0}' culture exists", name), _cat);
			if (!string.IsNullOrEmpty(name))
			{
				// Check if Language exists in MSDN cultures
				try
				{
					culture = new CultureInfo(name);
					Trace.WriteLine("Culture exist",_cat);
				}
				catch (ArgumentException ex)
				{
					Trace.WriteLine("Error : " + ex.Message, _cat);
				}
			}
			else
			{
				Trace.WriteLine("Culture cannot be empty!", _cat);
			}
			return culture;
		}
		/// <summary>
		/// Check if a language matches the mail archiver's language
		/// </summary>
		/// <param name="osLanguage">Language value to check</param>
		/// <param name="maLanguage">Mail archiver's language</param>
		/// <returns>Matching language or empty string</returns>
		protected string CheckIfOSLanguageMatchesMaLanguage(string osLanguage, string maLanguage)
		{
			string browserLang = string.Empty;
			try
			{
				Trace.WriteLine("Get OS Language", _cat);
				if (maLanguage.Length > 2)
					maLanguage = maLanguage.Substring(0, 2);
				if (!string.IsNullOrEmpty(osLanguage))
				{
					if (osLanguage.Substring(0, 2).Equals(maLanguage, StringComparison.InvariantCultureIgnoreCase))
						browserLang = osLanguage;
				}
				Trace.WriteLine(string.Format("OS language matching mail archiver language: '{0}'", browserLang), _cat);
				return browserLang;
			}
			catch (Exception ex)
			{
				Trace.WriteLine("Error : " + ex.Message, _cat);
				throw;
			}

		}

		/// <summary>
		/// Search for the best supported language in the Http Request.
		/// </summary>
		/// <param name="maLanguage">the language defined on the archiver</param>
		/// <param name="context">the Http context it will contain the headers information</param>
		/// <returns>Matching browser language or empty string</returns>
		protected string GetBrowserCultureMatchingMaLanguage(string maLanguage, HttpContext context)
		{
			string firstCharWorks = string.Empty;
			string lang = string.Empty;
			if (maLanguage.Length > 2)
				maLanguage = maLanguage.Substring(0, 2);
			try
			{
				Trace.WriteLine("Get Browswer Culture matching Mail Archiver Langauge", _cat);
				if (context.Request.UserLanguages != null)
				{
					foreach (string cul in context.Request.UserLanguages)
					{
						lang = cul.Substring(0, cul.IndexOf(";") >= 0 ? cul.IndexOf(";") : cul.Length);
						if (lang.Length >= 2 && lang.Substring(0, 2).Equals(maLanguage, StringComparison.InvariantCultureIgnoreCase))
						{
							firstCharWorks = lang;
							break;
						}
					}
				}
				Trace.WriteLine(string.Format("Browser language matching mail archiver language: '{0}'", firstCharWorks), _cat);
				return firstCharWorks;
			}
			catch (Exception ex)
			{
				Trace.WriteLine("Error : " + ex.Message, _cat);
				throw;
			}

		}
		/// <summary>
		/// Set thread culture based on supported language
		/// </summary>
		/// <param name="ci">Culture information</param>
		/// <param name="maLanguage">Mail archiver's language</param>
		protected void SetThreadCulture(CultureInfo ci, string maLanguage)
		{
			try
			{
                //The definition of culture that follows the IETF RFC 3066 standard and primary-secondary (innermost) format hasn't changed. 
                //However, .NET Framework 4.0 does add support for two Windows operating system changes: the use of script subtags, and of custom cultures. 
                //The two are related: the need for script subtags was one factor that led to support for custom cultures.
                //Starting with Windows Vista, the cultures that ship as part of the .NET Framework and the operating system, regardless of framework version, 
                //include script subtags. The continued addition of new cultures to the .NET Framework and Windows has led to the introduction of script subtags. For more information on formal language tags, see the "Language Tag" section in RFC 3066, one of the two standards which define IETF language tags.
                ////1.	zh - CHS <--> zh - CN - <-- This should be used
                ////2.    zh - CHT <--> zh - TW - <-- Should be replaced with zh - HK

                System.Diagnostics.Trace.WriteLine("Setting culture info.", _cat);
                if (string.IsNullOrEmpty(maLanguage))
                {
                    throw (new Exception("Mail Archiver language not specified."));
                }
                else
                {
                    string language;

                    if (ci == null)
                    {
                        System.Diagnostics.Trace.WriteLine("Defaulting to default Mail Archiver Language.", _cat);
                        language = maLanguage;
                    }
                    else
                    {
                        language = ci.Name;
                    }

                    if (language.Equals("zh-CHT", StringComparison.InvariantCultureIgnoreCase) || language.Equals("zh-HANT", StringComparison.InvariantCultureIgnoreCase))
                    {
                        language = "zh-HK";
                    }
                    else if (language.Equals("zh-CHS", StringComparison.InvariantCultureIgnoreCase) || language.Equals("zh-HANS", StringComparison.InvariantCultureIgnoreCase))
                    {
                        language = "zh-CN";
                    }

                    System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.CreateSpecificCulture(language);
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo(maLanguage);
                    System.Diagnostics.Trace.WriteLine(string.Format("Culture set to '{0}'", System.Threading.Thread.CurrentThread.CurrentCulture.Name), _cat);
                }
            }
			catch(Exception ex)
			{ 
				System.Diagnostics.Trace.WriteLine("Error: " + ex.Message, _cat);
				System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo("en");
            }
            finally
			{ 
				System.Diagnostics.Trace.WriteLine("Setting Gregorian Calendar", _cat);
				//better to use Gregorian Calendar all the time
				System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.Calendar = new System.Globalization.GregorianCalendar();	 
			}
		}
		#endregion
	}
}
