namespace BradaTro.Web
{
    #region Using directives
    using LANDETRO.Common.Web.Localization;
    using System;
    using System.IO;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    #endregion

    public partial class Help : System.Web.UI.Page
    {
        private const string _cat = "help";

        /// <summary>
        /// On Init
        /// </summary>
        /// <param name="e"></param>
        protected override void OnInit(EventArgs e)
        {
            StringsProvider1.BeginInit();
            StringsProvider1.EndInit();
            StringsProvider2.BeginInit();
            StringsProvider2.EndInit();
            StringsProvider3.BeginInit();
            StringsProvider3.EndInit();
            base.OnInit(e);
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            System.Diagnostics.Trace.WriteLine("Loading help page", _cat);
            //English is the default language; we have its folder always containing the latest information, so we default to it.
            string currLang = "en";

            //depending if the interface is used as an admin or a user, the help should appear accordingly
            string helpFile = "";
            if (AdaHelper.IsAdministrator)
            {
                // Administrators get the admin help set; {0} is replaced with a language folder
                // name.
                helpFile = @"help/{0}/helpcontents1.htm";
            }
            else
            {
                // Non-administrators get the user help set under the same language folder.
                helpFile = @"help/{0}/user/helpcontents1.htm";
            }

            string pageLang = "";

            // The English path is built first so the frame always has a source, even when the
            // profile has no language or no matching folder.
            string path = String.Format(helpFile, currLang);
            System.Diagnostics.Trace.WriteLine("Default path: " + path, _cat);
            // The profile value can be null for users with no saved language; it is then left
            // empty and English is kept.
            if (Context.Profile.GetPropertyValue("Language") != null)
            {
                pageLang = Context.Profile.GetPropertyValue("Language").ToString();
            }
            System.Diagnostics.Trace.WriteLine("Current language is: " + pageLang, _cat);
            if (!String.IsNullOrEmpty(pageLang))
            {
                //If the interface's language can be read so it's not empty, we check if we have a directory for this language and if so,
                //we use it instead of the English one.
                string newPath = String.Format(helpFile, pageLang);
                System.Diagnostics.Trace.WriteLine("New path: " + newPath, _cat);
                System.Diagnostics.Trace.WriteLine("File path: " + Server.MapPath("~/" + newPath), _cat);
                // The localized file is used only if it exists on disk; otherwise the English path
                // built above stays in use.
                if (File.Exists(Server.MapPath("~/" + newPath)))
                {
                    path = newPath;
                    System.Diagnostics.Trace.WriteLine("Found language path: " + path, _cat);
                }
            }

            //Finally, set the path of the frame src property to the built help file path
            HelpContentFrame.Attributes["src"] = path;
        }

        protected void lnkOpenHelpInNewWin_Click(object sender, EventArgs e)
        {
            string url = HelpContentFrame.Attributes["src"];            
        }
    }
}
