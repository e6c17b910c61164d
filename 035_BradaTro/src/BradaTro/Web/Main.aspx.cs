/*
 * The framing entry page. Page_Load normally points the NavigationFrame at the navigation page,
 * forwarding the decoded query string. Pages listed in the NonFramedFiles setting are redirected
 * to directly instead. A logoff request takes a separate path: HandleLogoff hides the frames,
 * shows the logoff panel and signs the user out. When the logoff link returns with a user
 * parameter, HandleLoginChange decides whether the browser must reauthenticate or has already
 * switched to another account. HandleLogoff must run first, because it is the only place that
 * loads the authentication mode.
 */
namespace BradaTro.Web
{
    using System;
	using System.Web;
    using System.Diagnostics;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using LANDETRO.Common.Web.Localization;
    using System.Configuration;
	using BradaTro.Ada.Security;

    /// <summary>
    /// Main page class.
    /// </summary>
    /// <remarks>Single page which owns the frames and performs header and
    /// footer updates on each page.</remarks>
    public class Main : System.Web.UI.Page
    {
        protected PlaceHolder plhFrameScript;
        protected PlaceHolder plhFrames;
        protected HtmlGenericControl NavigationFrame;
        protected PlaceHolder plhLogoffBody;
        protected HtmlForm Form1;
        protected PlaceHolder plhLogoff;
        protected Label txtUserNote;
        protected Label txtLogoffNote;
        protected HyperLink hlLoginChange;
        protected PlaceHolder plhChangeFailed;
        protected Label txtChangeFailed;
        protected PlaceHolder plhChangeOk;
        protected Label txtChanged;
        protected StringsProvider StringsProvider1;

        private string navigationPage = "navigation.aspx";

        /// <summary>
        /// Read from configuration only in HandleLogoff. HandleLoginChange relies on it having been
        /// set there earlier in the same request.
        /// </summary>
        private string AuthenticationMode = "";

        private const string _cat = "UIMain";

        /// <summary>
        /// Create child controls and set default values.
        /// </summary>
        /// <param name="e"></param>
        override protected void OnInit(EventArgs e)
        {
            this.StringsProvider1.BeginInit();
            this.StringsProvider1.EndInit();
            base.OnInit(e);
        }//OnInit

        /// <summary>
        /// Check which frames are required and attach client script to 
        /// load each child page into its corresponding frame.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            System.Diagnostics.Trace.WriteLine("Initial request: " + Request.RawUrl + " user: " + Context.User.Identity.Name, _cat);

            // Any non-empty logoff value diverts the request, and the frame source is never set.
            if (!String.IsNullOrEmpty(Request.QueryString["logoff"]))
            {
                System.Diagnostics.Trace.WriteLine("Logoff requested", _cat);
                HandleLogoff();
                return;
            }

            string path;
            if (String.IsNullOrEmpty(Page.ClientQueryString.TrimStart('?')))
            {
                // With no query string, the frame source is just the navigation page.
                path = "{0}";
            }
            else
            {
                // Example: with ApplicationPath "/app", the query "%2fapp%2freports.aspx%3fid%3d5"
                // decodes to "/app/reports.aspx?id=5". It is cut at '?' to "/app/reports.aspx",
                // then stripped of "/app/" to give "reports.aspx" for the NonFramedFiles
                // comparison. For a root application, appPath becomes "/".
                string decodedQueryString = Server.UrlDecode(Page.ClientQueryString.TrimStart('?'));
                decodedQueryString = decodedQueryString.Split('?')[0];
                string appPath = Request.ApplicationPath.TrimEnd('/') + "/";
                if (decodedQueryString.StartsWith(appPath, StringComparison.InvariantCultureIgnoreCase))
                {// some times Context.Request.ApplicationPath.Length + 1 is out by one!!! In live HTTP for example
                    decodedQueryString = decodedQueryString.Remove(0, appPath.Length).ToLower();
                }
                if (!String.IsNullOrEmpty(ConfigurationManager.AppSettings["NonFramedFiles"]))
                {
					// A semicolon-separated list of application-relative file names, compared to
					// the stripped path without regard to case.
					string[] files = ConfigurationManager.AppSettings["NonFramedFiles"].Split(';');
                    foreach (string file in files)
                    {
                        if (file.Equals(decodedQueryString, StringComparison.InvariantCultureIgnoreCase))
                        {
                            System.Diagnostics.Trace.WriteLine("NonFramed page, redirect: " + decodedQueryString, _cat);
                            Response.Clear();
                            // Redirects to the full decoded query string, including its own query
                            // part, and ends the response.
                            Response.Redirect(Server.UrlDecode(Page.ClientQueryString.TrimStart('?')), true);
                            return;
                        }
                    }
                }
                path = "{0}?{1}";
            }
            // In the example above, this yields "navigation.aspx?/app/reports.aspx?id=5".
            string src = String.Format(path, navigationPage, Server.UrlDecode(Page.ClientQueryString.TrimStart('?')));
            System.Diagnostics.Trace.WriteLine("Navigate to: " + src, _cat);
            NavigationFrame.Attributes["src"] = src;
        }

        /// <summary>
        /// Perform logoff processing.
        /// </summary>
        protected void HandleLogoff()
        {
            plhFrames.Visible = false;

            plhLogoffBody.Visible = true;

            if (ConfigurationManager.AppSettings["AuthenticationMode"] != null)
                AuthenticationMode = ConfigurationManager.AppSettings["AuthenticationMode"];
			// The principal is taken before sign-out, so its name is still available for the note
			// and the relogin link.
			AdaPrincipal currentUser = AdaHelper.CurrentUser;

            System.Diagnostics.Trace.WriteLine("Logout - current user: " + currentUser.Identity.Name + ", logoff: " + Request.QueryString["user"], _cat);

            // A user parameter means the logoff link was followed back to this page, so
            // login-change processing replaces the normal sign-out. '|' is turned back into the
            // backslash that the link encoded.
            if (!String.IsNullOrEmpty(Request.QueryString["user"]))
            {
                HandleLoginChange(currentUser, 
                    HttpUtility.HtmlDecode(Request.QueryString["user"].Replace("|", "\\")));
                return;
            }

            string logoffText = this.StringsProvider1.GetString(this.txtUserNote, "FORMATLoggedOff");
            string note = string.Format(logoffText, currentUser.Identity.Name);
            txtUserNote.Text = note;

            // The cached security entry for this user is dropped before sign-out.
            Context.Cache.Remove(SecurityTest.GetCacheName(Context, currentUser));
            
            System.Web.Security.FormsAuthentication.SignOut();

            string login;

            if (AuthenticationMode.Equals("Forms", StringComparison.InvariantCultureIgnoreCase))
            {
                // Forms mode returns to the static start page and clears the audit id from the
                // session.
                login = "location.replace('default.htm');";
                Context.Session["auditId"] = null;
            }
            else
            {
                login = "location.replace('main.aspx?&logoff=true&user={0}');";
            }
            string onclick = string.Format(login, currentUser.Identity.Name.Replace('\\', '|').Replace("'", "\\'"));

            this.hlLoginChange.Attributes["onclick"] = onclick;
        }

        /// <summary>
        /// Perform login change processing.
        /// </summary>
        /// <param name="currentUser">The currrent security principal.</param>
        /// <param name="logoffUser">The logged off user.</param>
        protected void HandleLoginChange(AdaPrincipal currentUser, string logoffUser)
        {
            // The cached entry is removed under the name carried in the link.
            Context.Cache.Remove(SecurityTest.GetCacheName(Context, logoffUser));

            // The same identity still arriving means the browser has not switched accounts.
            if (currentUser.Identity.Name.Equals(logoffUser, StringComparison.InvariantCultureIgnoreCase))
            {
                System.Diagnostics.Trace.WriteLine("Force reauthenticate", _cat);
                if (AuthenticationMode.Equals("Windows", StringComparison.InvariantCultureIgnoreCase))
                {
                    System.Diagnostics.Trace.WriteLine("Authentication: Windows", _cat);
                    this.plhLogoff.Visible = false;
                    this.plhChangeFailed.Visible = true;
                    // In Windows mode, a 401 status makes the browser ask for credentials again.
                    // In Forms mode, the same-user case does nothing further.
                    Response.StatusCode = 401;
                    return;
                }//else forms
            }
            else
            {
                System.Diagnostics.Trace.WriteLine("Reauthenticate OK", _cat);
                // A different identity arrived, so the account change succeeded. The audit id is
                // reset and the page reloads main.aspx after 2000 ms.
                this.plhChangeOk.Visible = true;
                this.plhLogoff.Visible = false;
                CacheTest.ResetAuditId(Context);
                string note;
                string redirecting = this.StringsProvider1.GetString(this.txtUserNote, "FORMATRedirecting");
                note = string.Format(redirecting, currentUser.Identity.Name);
                //page refresh
                this.txtChanged.Text = note;

                const string newPage = @"window.setTimeout(""location.replace('main.aspx')"", 2000)";
                Page.ClientScript.RegisterStartupScript(typeof(string), "redirect", newPage, true);
            }
        }
    }
}
