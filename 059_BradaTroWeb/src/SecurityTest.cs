/*
 * An HTTP handler that checks whether the caller is authenticated and returns the outcome as an
 * XML test result. The AuthenticationMode app setting picks the path: "Forms" reads the user name
 * and password from the forms ticket's user data, and any other value uses the server's logged-on
 * user and the request's Windows identity. Both paths end in AuthenticateUser, which reuses a
 * cached principal keyed by user name and session id or else authenticates afresh and caches the
 * principal for three minutes. Each cached principal depends on one global reset entry, so
 * ResetSecurity evicts all of them at once. ProcessRequest can first authenticate posted
 * credentials and reissue the forms cookie, then runs ProcessTest.
 */
using System;
using System.Security.Principal;
using System.Runtime.Remoting;
using System.Web;
using System.Diagnostics;
using System.Configuration;
using System.Threading;
using LANDETRO.Common;
using LANDETRO.Common.Web.Localization;
using System.ComponentModel;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.Caching;
using BradaTro.Ada.Security;
using BradaTro.Exceptions;
using BradaTro.CS;

namespace BradaTro.Web {
	/// <summary>
	/// IRequiresSessionState makes ASP.NET load session state, so GetSessionId can normally read
	/// context.Session.
	/// </summary>
	public class SecurityTest : IHttpHandler, IRequiresSessionState {
		private const string _cat = "WebLoader";
		/// <summary>
		/// Marks the split between user name and password inside the ticket's user data; it is
		/// three characters long, so the password starts three characters past the match.
		/// </summary>
		public const string cookieSeparator = @"\|/";
		/// <summary>
		/// Script sent back to the client; {0} receives the user name, or an empty string when none
		/// is known.
		/// </summary>
		private string loginPopupFormat = "DisplayLoginPopup('{0}');";
		/// <summary>
		/// Each LOC_ field holds a resource path until the constructor replaces it with translated
		/// text.
		/// </summary>
		private string LOC_AUTH_OK = "/default_htm.resultmsg.AuthenticationOK";
		private string LOC_ERR_AUTH = "/default_htm.resultmsg.ErrorAuthenticationCredNotSupplied";
		private string LOC_ERR_AUTH_PROC = "/default_htm.resultmsg.ErrorAuthenticationUsingProvidedCredFailed";
		private string LOC_ERR_BAD_AUTH = "/default_htm.resultmsg.ErrorBadAuthenticationTicket";
		private string LOC_ERR_FORMAT = "/default_htm.resultmsg.ErrorFormat";
		private string LOC_ERR_NOT_AUTH = "/default_htm.resultmsg.ErrorNotAuthenticated";
		private string LOC_USR_AUTH_FORMAT = "/default_htm.resultmsg.UserAuthenticatedFormat";

		public SecurityTest() {
			System.Diagnostics.Trace.WriteLine("Translating Loader Strings: " + System.Globalization.CultureInfo.InstalledUICulture.Name, _cat);
			
			LANDETRO.Common.Web.Localization.StringsProvider tmpSP = new LANDETRO.Common.Web.Localization.StringsProvider();
			((System.ComponentModel.ISupportInitialize)(tmpSP)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(tmpSP)).EndInit();

			LOC_AUTH_OK = tmpSP.GetString(LOC_AUTH_OK);
			LOC_ERR_AUTH = tmpSP.GetString(LOC_ERR_AUTH);
			LOC_ERR_AUTH_PROC = tmpSP.GetString(LOC_ERR_AUTH_PROC);
			LOC_ERR_BAD_AUTH = tmpSP.GetString(LOC_ERR_BAD_AUTH);
			LOC_ERR_FORMAT = tmpSP.GetString(LOC_ERR_FORMAT);
			LOC_ERR_NOT_AUTH = tmpSP.GetString(LOC_ERR_NOT_AUTH);
			LOC_USR_AUTH_FORMAT = tmpSP.GetString(LOC_USR_AUTH_FORMAT);

			System.Diagnostics.Trace.WriteLine("Result Strings translated, Translating default.htm strings", _cat);
			tmpSP = null;
		}

		/// <summary>
		/// Starts from the success message and 200, then copies the response code from ProcessTest.
		/// Because the error check runs last, an error message replaces a success message if both
		/// are set.
		/// </summary>
		public void ProcessTest(HttpContext context, ref TestResult tr) {
			tr = new TestResult(LOC_AUTH_OK, 200);
			TestResultHolder tr2 = ProcessTest(context);
      
			HttpResponse response = context.Response;

			tr.responseCode = tr2.ResponseCode;

			if(tr2.Success != null){
				tr.message = tr2.Success.Message;
			}

			if(tr2.Error != null){
				tr.message = String.Format(LOC_ERR_FORMAT, tr2.Error.ErrorCode, tr2.Error.Details);
			}
		}

		/// <summary>
		/// Gets the ASP.NET session id of the request
		/// </summary>
		/// <param name="context"></param>
		/// <returns></returns>
		static private string GetSessionId(HttpContext context) {
			// With no session and no session cookie the id falls back to "000", so every such
			// caller gets the same key suffix.
			if(context.Session != null){
				return context.Session.SessionID;
			}

			string sessionId = "000";
			if(context.Request.Cookies["ASP.NET_SessionId"] != null){
				sessionId = context.Request.Cookies["ASP.NET_SessionId"].Value;
			}

			return sessionId;
		}

		/// <summary>
		/// Creates a login user cache name for security
		/// </summary>
		/// <param name="userName"></param>
		/// <returns></returns>
		static public string GetCacheName(HttpContext context, string userName) {
			string asp_sid = GetSessionId(context);

			// For example, user "user1" with session id "abc" gives "U_user1_abc".
			return "U_"+userName+"_"+asp_sid;
		}

		/// <summary>
		/// Creates a login user cache name for security
		/// </summary>
		/// <param name="adap"></param>
		/// <returns></returns>
		static public string GetCacheName(HttpContext context, AdaPrincipal adap) {
			string asp_sid = GetSessionId(context);

			return "U_"+adap.Identity.Name+"_"+asp_sid;
		}

		static public string GetCacheName(HttpContext context, WindowsIdentity wi) {
			string asp_sid = GetSessionId(context);

			// The lookup in the Windows AuthenticateUser uses this key, but the store uses the
			// principal's name, so a cache hit needs both names to match.
			return "U_"+wi.Name+"_"+asp_sid;
		}

		/// <summary>
		/// Authenticates Forms based users
		/// </summary>
		/// <param name="context"></param>
		/// <param name="userName"></param>
		/// <param name="password"></param>
		/// <returns></returns>
		static public bool AuthenticateUser(HttpContext context, string userName, string password)	{
			AdaPrincipal principal;
			AdaFormsIdentity formsId;
			AdaAuthentication authentication;

			try{
				// Ensure the coreauth is authenticated
				principal = context.Cache[GetCacheName(context, userName)] as AdaPrincipal;
				if (principal != null && !principal.IsInRole("Guest")) {
					Thread.CurrentPrincipal = principal;
					context.User = principal;
					return true;
				} else {
					formsId = new AdaFormsIdentity(userName, password);

					// The credentials are active only inside this call context, and the using
					// block ends it even when Authenticate throws.
					using(AdaCallContext adaCxt = formsId.EnterCallContext(false)){
						authentication = AdaAuthentication.CreateInstance();
            
						principal = authentication.Authenticate();

						if (principal != null && !principal.IsInRole("Guest")) {
							// set the cache entry with standard dependency
							InitializeSecurity(context.Cache);

							// Cache.Add does not overwrite an existing entry, so any old one is
							// removed first.
							context.Cache.Remove(GetCacheName(context, principal));
							// Fixed three-minute expiry with no sliding. NotRemovable keeps memory
							// pressure from evicting the entry, but a change to the reset entry
							// still removes it.
							context.Cache.Add(GetCacheName(context, principal),
								principal, GetResetDependency(), DateTime.Now.AddMinutes(3), Cache.NoSlidingExpiration, CacheItemPriority.NotRemovable, null);
						
							Thread.CurrentPrincipal = principal;
							context.User = principal;
						} else {
							return false;
						}
					}
					return true;
				}
			}catch(Exception ex){
				Trace.WriteLine("Error: AuthenticateFormsUser "+ex.Message, _cat);
				throw;
			}
		}

		/// <summary>
		/// Authenticates WindowsUser based users
		/// </summary>
		/// <param name="context"></param>
		/// <param name="wi"></param>
		/// <returns></returns>
		static public bool AuthenticateUser(HttpContext context, WindowsIdentity wi) {
			AdaPrincipal principal;
			AdaWindowsIdentity adaWin;
			AdaAuthentication authentication;
			
			try {
				// Ensure the coreauth is authenticated
				principal = context.Cache[GetCacheName(context, wi)] as AdaPrincipal;
				if (principal != null && !principal.IsInRole("Guest")) {
					Thread.CurrentPrincipal = principal;
					context.User = principal;
					return true;
				} else {
					adaWin = new AdaWindowsIdentity(wi);

					using(AdaCallContext adaCxt = adaWin.EnterCallContext(false)){
						authentication = AdaAuthentication.CreateInstance();
            
						principal = authentication.Authenticate();
						// A fresh Windows login must be in the User role, while a cache hit above
						// only has to avoid Guest.
						if (principal != null && principal.IsInRole("User")) {
							// set the cache entry with standard dependency
							InitializeSecurity(context.Cache);
            
							context.Cache.Remove(GetCacheName(context, principal));
							context.Cache.Add(GetCacheName(context, principal),
								principal, GetResetDependency(), DateTime.Now.AddMinutes(3), Cache.NoSlidingExpiration, CacheItemPriority.NotRemovable, null);
						
							Thread.CurrentPrincipal = principal;
							context.User = principal;
						} else {
							return false;
						}
					}
					return true;
				}
			} catch(Exception ex){
				Trace.WriteLine("Error: AuthenticateWindowsUser "+ex.Message, _cat);
				throw;
			}
		}

		/// <summary>
		/// Verify remoting is loaded and that communications work 100%
		/// </summary>
		/// <returns></returns>
		private bool VerifyRemoting(HttpApplication app){
			// A missing flag counts as not loaded; only a stored true passes.
			if(app.Application["remotingLoaded"] == null || !(bool) app.Application["remotingLoaded"]){
				Trace.WriteLine("Remoting not initialized", _cat);
				return false;
			}
      
			return true;
		}

		/// <summary>
		/// Forms failures return 420, Windows failures 401, exceptions 500, success 200, and some
		/// failures also carry a login script.
		/// </summary>
		public TestResultHolder ProcessTest(HttpContext context) {
			TestResultHolder tr = new TestResultHolder();

			Trace.WriteLine("SecurityTest", _cat);
			
			string authMod, userName, password;
			HttpCookie authCookie;
			FormsAuthenticationTicket ticket;

			try {
				//ASPX test
				authMod = "";

				// Without the setting, authMod stays empty and the Windows branch runs. The
				// comparison with "Forms" is case-sensitive.
				if(ConfigurationManager.AppSettings["AuthenticationMode"] != null) {
					authMod = ConfigurationManager.AppSettings["AuthenticationMode"];
				}

				if(authMod.Equals("Forms")) {					
					userName = "";
					password = "";
					
					try {
						if(context.Request.Cookies.Get(FormsAuthentication.FormsCookieName) != null) {
							authCookie = context.Request.Cookies.Get(FormsAuthentication.FormsCookieName);
												
							// Decrypt throws on a malformed value; the inner catch then reports a
							// bad ticket without a login script.
							ticket = FormsAuthentication.Decrypt(authCookie.Value);
							// Separate 'userName' and 'userData'.
							if(!string.IsNullOrEmpty(ticket.UserData)) {
								// Example: user data "user1\|/pw" gives pos 5, userName "user1",
								// and since 8 < 10 the password "pw". If the separator is missing
								// or opens the data, the name stays empty.
								int pos = ticket.UserData.IndexOf(cookieSeparator);
								
								if(pos > 0) {
									userName = ticket.UserData.Substring(0, pos);									

									if(pos + cookieSeparator.Length < ticket.UserData.Length) {
										password = ticket.UserData.Substring(pos + cookieSeparator.Length);
									}

								}
							}

							// An empty name here covers empty user data, a missing separator and
							// an empty name part; all return 420 with the login popup.
							if(userName.Length == 0) {
								Trace.WriteLine("Warning: ticket decryption failed", _cat);
								tr.SetResponseCode(420);
								tr.SetError(420, LOC_ERR_NOT_AUTH);
								tr.SetExecute(string.Format(loginPopupFormat, ""));
								return tr;
							}
						} else {
							Trace.WriteLine("Authentication failed, no cookie", _cat);
							tr.SetResponseCode(420);
							tr.SetError(420, LOC_ERR_NOT_AUTH);
							tr.SetExecute(string.Format(loginPopupFormat, ""));
							return tr;
						}
					} catch(Exception ex) {
						Trace.WriteLine("Warning: ticket decryption failed: "+ex.Message, _cat);
						tr.SetResponseCode(420);
						tr.SetError(420, LOC_ERR_BAD_AUTH);
						return tr;
					}

					Trace.WriteLine("Authenticating user: "+userName, _cat);
					if(!AuthenticateUser(context, userName, password)) {
						Trace.WriteLine("Authentication failed", _cat);
						tr.SetResponseCode(420);
						tr.SetError(420, LOC_ERR_AUTH_PROC);
						tr.SetExecute(string.Format(loginPopupFormat, userName));
						return tr;
					}

					Trace.WriteLine("Authentication OK", _cat);
					tr.SetResponseCode(200);
					tr.SetSuccess(string.Format(LOC_USR_AUTH_FORMAT, userName));

					return tr;
				} else {
					userName = "";
					// The name is empty when the server supplied no logged-on user, which leads to
					// the 401 below.
					if(context.Request.ServerVariables["LOGON_USER"] != null) {
						userName = context.Request.ServerVariables["LOGON_USER"];
					}

					if(userName.Length > 0) {
						if(!AuthenticateUser(context, context.Request.LogonUserIdentity)) {
							System.Diagnostics.Trace.WriteLine("Authentication failed, try again the same page", _cat);
							tr.SetResponseCode(401);
							tr.SetError(401, LOC_ERR_AUTH_PROC);
							return tr;
						}
					} else {
						System.Diagnostics.Trace.WriteLine("No authentication info, try again the same page", _cat);
						tr.SetResponseCode(401);
						tr.SetError(401, LOC_ERR_AUTH);
						return tr;
					}

					Trace.WriteLine(LOC_AUTH_OK, _cat);
					tr.SetResponseCode(200);
					tr.SetSuccess(string.Format(LOC_USR_AUTH_FORMAT, userName));
					return tr;
				}
			} catch (AdaException ax) {
				string msg = ax.Message;			//already localized Message
				int msgId = ax.GetMessageEventLogID();

				Trace.WriteLine("Error: " + msg, _cat);					
				tr.SetResponseCode(500);
				tr.SetError(msgId, msg);

				return tr;
			} catch (LocalizedException lx) {
				string msg = lx.GetLocalizedMessage();	//already localized Message
				int msgId = lx.GetMessageEventLogID();

				Trace.WriteLine("Error: " + msg, _cat);					
				tr.SetResponseCode(500);
				tr.SetError(msgId, msg);

				return tr;
			} catch (Exception ex) {
				string msg = ex.ToString();
				int msgId = 4000;

				Trace.WriteLine("Error: " + msg, _cat);					
				tr.SetResponseCode(500);
				tr.SetError(msgId, msg);

				return tr;
			}
		}

		/// <summary>
		/// Posted credentials are tried first, and success stores a new forms cookie. Failure or an
		/// exception waits three seconds but does not stop the request, so ProcessTest still runs
		/// and reports the outcome.
		/// </summary>
		public void ProcessRequest(HttpContext context) {
			try{
				//ASPX test
				string authMod = "";

				if(ConfigurationManager.AppSettings["AuthenticationMode"] != null) {
					authMod = ConfigurationManager.AppSettings["AuthenticationMode"];
				}

				if(authMod.Equals("Forms") && !String.IsNullOrEmpty(context.Request.Form["username"])) {
					Trace.WriteLine("Forms authentication info passed directly", _cat);

					string userName, password;
					userName = context.Request.Form["username"].Trim();
					password = context.Request.Form["password"].Trim();

					if(AuthenticateUser(context, userName, password)){
						Trace.WriteLine("User authenticated directly", _cat);

						// The cookie gets the name of the authenticated principal, not the posted
						// text.
						string userNameNow = Thread.CurrentPrincipal.Identity.Name;
						string cookieValueCopy = userNameNow + SecurityTest.cookieSeparator + password;

						HttpCookie authCookie = FormsAuthentication.GetAuthCookie(FormsAuthentication.FormsCookieName, false);
						FormsAuthenticationTicket ticket = FormsAuthentication.Decrypt(authCookie.Value);
  
						// The new ticket copies the generated ticket's fields and changes only the
						// user data, which now holds the name, the separator and the password.
						FormsAuthenticationTicket newTicket = new FormsAuthenticationTicket(
							ticket.Version,
							ticket.Name,
							ticket.IssueDate,
							ticket.Expiration,
							ticket.IsPersistent,
							cookieValueCopy,
							ticket.CookiePath);
  
						string hash = FormsAuthentication.Encrypt(newTicket);
						authCookie.Value = hash;
  
						context.Response.Cookies.Add(authCookie);
						// Adding the cookie to the request as well lets ProcessTest, later in this
						// same request, decrypt the new ticket.
						context.Request.Cookies.Add(authCookie);
					}else{
						Trace.WriteLine("Direct authentication failed", _cat);
						System.Threading.Thread.Sleep(TimeSpan.FromSeconds(3));
					}
				}
			} catch (Exception ex) {
				Trace.WriteLine("Warning authentication failed: "+ex, _cat);
				System.Threading.Thread.Sleep(TimeSpan.FromSeconds(3));
			}
			
			HttpResponse response = context.Response;

			response.Clear();
			
			TestResultHolder tr = ProcessTest(context);
      
			response.Write(TestResultHolder.SaveXml(tr));

			response.ContentType = "text/xml";
			response.StatusCode = tr.ResponseCode;
			response.CacheControl = "Private";
		}

		public bool IsReusable {
			get {
				return true;
			}
		}
		/// <summary>
		/// Key of the entry that every cached principal depends on; the same string is also the
		/// lock object below.
		/// </summary>
		static private string globalSecurityReset = "RESET_SECURITY";

		static public bool InitializeSecurity(Cache cache){
			string key = globalSecurityReset;
			// Checked again inside the lock so that only one thread inserts the entry; the method
			// always returns true.
			if (cache[key] == null) {
				lock (globalSecurityReset) {
					if (cache[key] == null) {
						cache.Insert(key, DateTime.Now, null, Cache.NoAbsoluteExpiration, Cache.NoSlidingExpiration, CacheItemPriority.NotRemovable, null);

						Trace.WriteLine("Global security initialized", _cat);
					}
				}
			}
      
			return true;
		}

		static public void ResetSecurity(Cache cache) {
			Trace.WriteLine("Reset global security", _cat);

			string key = globalSecurityReset;
			// Removing and reinserting changes the entry, which removes every item added with
			// GetResetDependency and forces a fresh login on the next request.
			cache.Remove(key);
			cache.Insert(key, DateTime.Now, null, Cache.NoAbsoluteExpiration, Cache.NoSlidingExpiration, CacheItemPriority.NotRemovable, null);     
		}

		static public CacheDependency GetResetDependency() {
			// The "{0}" format returns the key unchanged.
			string resetKey = String.Format("{0}", globalSecurityReset);
			return new CacheDependency(null, new string[]{resetKey});
		}

		static private void csl_SettingsChanged(object sender, SettingsEventArgs e) {
			// Only a change to the Security section resets the cached logins, reached through
			// HttpContext.Current's cache.
			if (e.SectionChanged.Equals(CS.CSType.Security)) {
				ResetSecurity(HttpContext.Current.Cache);
			}
		}
	}
}
