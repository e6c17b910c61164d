/*
 * Master page that defers a page's content to an Ajax round trip and carries shared client-side
 * messaging helpers. On a first, non-postback request it registers a script that immediately calls
 * the RadAjaxManager with the argument 'Load'. AjaxPanel1_AjaxRequest then shows plhContent and
 * raises Action so content pages can load their data. Warning, exception and message helpers build
 * calls to client functions such as DisplayWarning and DisplayMessage. Each call is registered
 * both as a startup script for full-page responses and as the sole Ajax response script.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Telerik.WebControls;

namespace BradaTro.Web
{
    public class ViewMaster : MasterPage
    {
        private const string _cat = "vmaster";
        /// <summary>
        /// The member names are the exact strings AjaxPanel1_AjaxRequest accepts as the Ajax
        /// argument. None is what any argument that cannot be parsed falls back to.
        /// </summary>
        public enum PageAction
        {
            None = 0,
            Load = 1,
            Refresh = 2,
            DefaultButton = 3
        }

        protected HtmlForm form1;
        protected ContentPlaceHolder plhImage;
        protected ContentPlaceHolder plhTitle;
        protected Panel LoadingPanel1;
        protected System.Web.UI.WebControls.Image imgLoading;
        protected ContentPlaceHolder plhDescription;
        protected RadAjaxManager AjaxManager1;
        protected Panel pnlAjax;
        protected ContentPlaceHolder plhContent;
        protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;

        /// <summary>
        /// The StringsProvider is initialised before the base OnInit so localized strings are ready
        /// for the Load handler and the message helpers.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();

            this.Load += new EventHandler(ViewMaster_Load);

            base.OnInit(e);

            // When an earlier stage of the request has put an original_url item into the request
            // context, Ajax requests are posted to that URL rather than to the current one.
            if (Context.Items["original_url"] != null)
                AjaxManager1.AjaxUrl = Context.Items["original_url"].ToString();
        }

        private void ViewMaster_Load(object sender, EventArgs e)
        {
            //resize content div to take up remaining height
            string script = @"ResizeContentDiv();";
            string startupScript = string.Format(script);

            // Startup scripts are keyed by type plus key, so each key here ("resize", "request",
            // "warning", "message") is emitted at most once per page response.
            Page.ClientScript.RegisterStartupScript(typeof(string), "resize", startupScript, true);

            //javascript to immediately invoke ajax load request
            if (!Page.IsPostBack && !Page.ClientQueryString.StartsWith("rcbID", StringComparison.InvariantCultureIgnoreCase))
            {
                // The doubled quotes give window.setTimeout("X.AjaxRequest('Load');", 1); where X
                // is the manager's ClientID. The 1 ms delay starts the request right after the
                // page finishes rendering.
                script = @"window.setTimeout(""{0}.AjaxRequest('Load');"", 1);";
                startupScript = string.Format(script, AjaxManager1.ClientID);

                Page.ClientScript.RegisterStartupScript(typeof(string), "request", startupScript, true);
            }
            else
                plhContent.Visible = true;

            // The loading image's alt text only needs setting on the first request; view state
            // keeps it on postbacks.
            if (!Page.IsPostBack)
                imgLoading.AlternateText = GetLoadingText();
        }

        /// <summary>
        /// Registers a control for use with Ajax (required if controls expects postback)
        /// e.g. ViewMaster.AddAjaxControl(this.myCombo_page);
        /// </summary>
        /// <param name="sourceControl"></param>
        public void AddAjaxControl(Control sourceControl)
        {
            // Postbacks raised by sourceControl become Ajax requests that re-render pnlAjax
            // instead of the whole page.
            AjaxManager1.AjaxSettings.AddAjaxSetting(sourceControl, this.pnlAjax);
        }


        /// <summary>
        /// Adds a client script to be returned by Ajax Response.
        /// </summary>
        /// <param name="script"></param>
        public void AddAjaxScript(string script)
        {
            AjaxManager1.ResponseScripts.Add(script);
        }

        public delegate void ActionHandler(object sender, PageAction action);
        /// <summary>
        /// Content pages subscribe here to find out which PageAction the client requested.
        /// </summary>
        public event ActionHandler Action;

        /// <summary>
        /// The content is made visible before any handler runs, so it renders even when no one is
        /// subscribed to Action.
        /// </summary>
        protected void AjaxPanel1_AjaxRequest(object sender, AjaxRequestEventArgs e)
        {
            plhContent.Visible = true;

            if (Action != null)
            {
                PageAction action = PageAction.None;

                // Enum.Parse is case-sensitive. "Refresh" or "2" gives Refresh, while "refresh" or
                // a null argument throws and leaves None. A number outside the enum, such as "7",
                // parses without error but matches no case below.
                try
                { action = (PageAction)Enum.Parse(typeof(PageAction), e.Argument); }
                catch
                {
                    // ignore argument errors
                }

                // Only the three named actions are forwarded, so None and out-of-range values
                // raise nothing.
                switch (action)
                {
                    case PageAction.Load:
                    case PageAction.Refresh:
                    case PageAction.DefaultButton:
                        Action(this, action);
                        break;
                }
            }
        }

        public void DisplayWarningMessage(string message)
        {
            // The same script is sent two ways because only one applies per response. The startup
            // script covers a full page render, and the response script covers an Ajax request.
            Page.ClientScript.RegisterStartupScript(typeof(string), "warning", GetDisplayWarningScript(message), true);
            // Clearing first means any scripts added earlier in this request, including
            // AddAjaxScript calls or a previous message, are dropped. Only the latest warning
            // reaches the client.
            AjaxManager1.ResponseScripts.Clear();
            AjaxManager1.ResponseScripts.Add(GetDisplayWarningScript(message));
        }

        #region Warnings Table 

        public void FocusControl(Control control)
        {
            AjaxManager1.FocusControl(control);
        }

        private string GetExceptionText(Exception se)
        {
            // obtain the formatted message first
            if (se is LANDETRO.Common.LocalizedException)
            {
                string messageFormatPattern = StringsProvider1.GetString(this, "ErrorFormat");
                // The localized pattern receives the event log id as {0} and the localized message
                // as {1}.
                return string.Format(messageFormatPattern, ((LANDETRO.Common.LocalizedException)se).GetMessageEventLogID(), ((LANDETRO.Common.LocalizedException)se).GetLocalizedMessage());
            }
            else
            {
                // For any other exception the pattern receives only the raw exception message as
                // {0}.
                string messageFormatPattern = StringsProvider1.GetString(this, "ErrorUnknownFormat");
                return string.Format(messageFormatPattern, se.Message);
            }
        }

        public void DisplayException(Exception se)
        {
            DisplayWarningMessage(GetExceptionText(se));
        }

        public string GetDisplayExceptionScript(Exception se)
        {
            return GetDisplayWarningScript(GetExceptionText(se));
        }


        public string GetDisplayWarningScript(string message)
        {
            string script = @"DisplayWarning(""{0}"");";

            // The message is HTML-encoded, then line breaks are turned into markup for display.
            // For example, "Disk full\r\nRetry" becomes DisplayWarning("Disk full<br/>Retry");.
            return string.Format(script, HttpUtility.HtmlEncode(message).Replace('"', '\'').Replace("\n", "<br/>").Replace("\r", ""));
        }

        public string GetHideWarningScript()
        {
            return string.Format("HideWarning()");
        }

        public string GetRequestStartScript()
        {
            return string.Format("AjaxRequestStart()");
        }

        public string GetRequestEndScript()
        {
            return string.Format("AjaxResponseEnd()");
        }

        #endregion

        #region Informational Messages

        public string GetDisplayMessageScript(string message)
        {
            string script = @"DisplayMessage(""{0}"");";

            return string.Format(script, HttpUtility.HtmlEncode(message).Replace('"', '\'').Replace("\n", "<br/>").Replace("\r", ""));
        }

        public void DisplayMessage(string message)
        {
            Page.ClientScript.RegisterStartupScript(typeof(string), "message", GetDisplayMessageScript(message), true);
            // As with warnings, earlier Ajax response scripts are discarded so only this message
            // is returned.
            AjaxManager1.ResponseScripts.Clear();
            AjaxManager1.ResponseScripts.Add(GetDisplayMessageScript(message));
        }

        #endregion

        protected string GetLoadingText()
        {
            return StringsProvider1.GetString("/navigation_aspx..Loading");
        }
    }
}
