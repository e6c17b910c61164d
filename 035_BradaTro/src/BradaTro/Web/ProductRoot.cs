/*
 * Renders the section landing pages of the web console, chosen by the nid query value: empty for
 * the product root with version and build, 10 for configuration, 11 for conversations, 12 for
 * auditing, 13 for auditing reports and 14 for data-handling reports. Page_Load sets the section's
 * title, description and header image on every request, and Refresh makes the matching placeholder
 * visible. When the master page is a ViewMaster, Refresh waits for that master's Load or Refresh
 * action instead of running from Page_Load. Errors are passed to the master's DisplayException.
 */
#region Using directives.
using System;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using BradaTro.CS;
using BradaTro.Ada.Security;
using Store.Core;
using Store.Management;
using LANDETRO.Common.Web.Localization;
using BradaTro.Web.UserControls;
#endregion

namespace BradaTro.Web
{
	public class ProductRoot : System.Web.UI.Page
    {
	    // Tracing category for this web page
        private const string _cat = "root";

        #region Controls
        /// <summary>
        /// These fields are filled by ASP.NET from controls with the same IDs in the page markup,
        /// so a rename has to happen in both places.
        /// </summary>
        protected System.Web.UI.WebControls.Image imgTop;
        protected Label txtTitle;
        protected Label txtDescription;
        protected PlaceHolder plhRoot;
        protected Label txtProductLabel;
        protected Label txtVersionLabel;
        protected Label txtVersion;
        protected Label txtBuildLabel;
        protected Label txtBuild;
        protected PlaceHolder plhConfiguration;
        protected Label lblConfigInstruction;
        protected Label lblConfigMoreInfo;
        protected Label lblConfigFAQS;
        protected Label lblConfigUserManual;
        protected Label lblConfigForum;
        protected Label lblConfigKnowledgeBase;
        protected PlaceHolder plhConversations;
        protected Label txtConversationsLabel;
        protected Label txtSearchLabel;
        protected PlaceHolder plhAuditing;
        protected Label txtASettingsLabel;
        protected Label txtAReportsLabel;
        protected PlaceHolder plhAuditingReports;
        protected Label txtReportCM;
        protected Label txtReportAC;
        protected Label txtReportDI;
        protected Label txtReportDH;
        protected Label txtReportDLP;
        protected Label txtReportUAT;
        protected PlaceHolder plhAuditingDataHandlingReports;
        protected Label txtReportAE;
        protected Label txtReportBI;
        protected Label txtReportRet;
        protected StringsProvider StringsProvider1;
        #endregion

        // Loading is delayed until the master page raises its Load action
        private bool delayedLoad;

        #region Settings Members
        // CS helper instance
        private CSHelper _settings;
        /// <summary>
        /// Supplies the product version and build shown on the root section; it reads _settings,
        /// which OnInit creates.
        /// </summary>
        private BradaTro.CS.CSOther OtherSettings
        {
            get
            {
                return _settings.Other;
            }
        }
        #endregion

        #region Public members

        /// <summary>
        /// Passes the exception to a ViewMaster master; under any other master, or none, nothing is
        /// displayed.
        /// </summary>
        protected void DisplayException(Exception se)
        {
            ViewMaster vm = this.Master as ViewMaster;
            if (vm != null)
            {
                vm.DisplayException(se);
            }
        }

        #endregion

        #region Overriden methods
        /// <summary>
        /// StringsProvider1 is initialized before base.OnInit so it is ready for the lookups in
        /// Page_Load. Subscribing to the master's Action event here, before load, lets vm_Action
        /// run Refresh when the master raises it, and delayedLoad keeps Page_Load from also calling
        /// Refresh.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            ((ISupportInitialize)StringsProvider1).BeginInit();
            ((ISupportInitialize)StringsProvider1).EndInit();
            base.OnInit(e);
            // Created before any handler reads OtherSettings.
            _settings = new CSHelper(Context); 

            ViewMaster vm = this.Master as ViewMaster;
            if (vm != null)
            {
                // Set only when a ViewMaster master exists; Page_Load checks it to leave Refresh
                // to vm_Action.
                delayedLoad = true;
                vm.Action += new ViewMaster.ActionHandler(vm_Action);
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
        
        }
        #endregion
        #region Events

        /// <summary>
        /// Refresh and Load both rebuild the visible section; any other action is ignored.
        /// </summary>
        private void vm_Action(object sender, ViewMaster.PageAction action)
        {
            switch (action)
            {
                case ViewMaster.PageAction.Refresh:
                    System.Diagnostics.Trace.WriteLine("Full refresh", _cat);
                    this.Refresh();
                    break;
                case ViewMaster.PageAction.Load:
                    System.Diagnostics.Trace.WriteLine("Delayed loading root page", _cat);
                    this.Refresh();
                   
                    break;
            }
        }

        /// <summary>
        /// Title, description and image are set on every request, postbacks included, and before
        /// the delayedLoad check, so they appear whether Refresh runs from here or from vm_Action.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            String Prefix = "";
            String Description = "";


            System.Diagnostics.Trace.WriteLine("Loading root page: " + Request.QueryString.Get("nid"), _cat);
            
            // A nid value not listed matches no case and leaves the markup's own texts and image;
            // Refresh shows no section for it either.
            switch (Request.QueryString.Get("nid"))
            {
                case null:
                // The root page uses a fixed title and hides the header image.
                case "":
                    {
                        txtTitle.Text = "LANDETRO MailArchiver";
                        imgTop.Visible = false;
                        break;
                    }
                case "10":
                    {
                        // Each localized string is a format pattern whose placeholders receive the
                        // help targets passed alongside it.
                        lblConfigFAQS.Text = String.Format(StringsProvider1.GetString(this, "ConfigFAQS"), "http://support.vendor.example/support.asp?pii=66&lcode=en", "http://www.vendor.example/mar/6/quickstarts/");
                        lblConfigUserManual.Text = String.Format(StringsProvider1.GetString(this, "ConfigUserManual"),"help.aspx", "javascript:ProcessClientClick();", "http://www.vendor.example/mar/6/server/");
                        lblConfigForum.Text = String.Format(StringsProvider1.GetString(this, "ConfigForum"), "http://forums.vendor.example/MailArchiver_for_Exchange/forumid_13/tt.htm");
                        lblConfigKnowledgeBase.Text = String.Format(StringsProvider1.GetString(this, "ConfigKnowledgeBase"), "http://kbase.vendor.example");

                        // Title and description use the same resource key but are looked up
                        // against different controls, so each control gets its own text.
                        Prefix = StringsProvider1.GetString(txtTitle, "Configuration");
                        txtTitle.Text = Prefix;
                        Description = StringsProvider1.GetString(txtDescription, "Configuration");
                        txtDescription.Text = Description;
                        imgTop.ImageUrl = "Img/configuration32.gif";
                        break;
                    }
                case "11":
                    {
                        Prefix = StringsProvider1.GetString(txtTitle, "User");
                        txtTitle.Text = Prefix;
                        Description = StringsProvider1.GetString(txtDescription, "User");
                        txtDescription.Text = Description;
                        imgTop.ImageUrl = "Img/conversation.gif";
                        break;
                    }
                case "12":
                    {
                        Prefix = StringsProvider1.GetString(txtTitle, "Auditing");
                        txtTitle.Text = Prefix;
                        Description = StringsProvider1.GetString(txtDescription, "Auditing");
                        txtDescription.Text = Description;
                        imgTop.ImageUrl = "Img/auditing32.gif";
                        break;
                    }
				case "13":
					{
						Prefix = StringsProvider1.GetString(txtTitle, "AuditingReports");
						txtTitle.Text = Prefix;
						Description = StringsProvider1.GetString(txtDescription, "AuditingReports");
						txtDescription.Text = Description;
						imgTop.ImageUrl = "Img/auditingreports32.gif";
						break;
					}
				case "14":
					{
						Prefix = StringsProvider1.GetString(txtTitle, "DataHandlingReports");
						txtTitle.Text = Prefix;
						Description = StringsProvider1.GetString(txtDescription, "DataHandlingReports");
						txtDescription.Text = Description;
						// Section 14 reuses the auditing reports image.
						imgTop.ImageUrl = "Img/auditingreports32.gif";
						break;
					}
            }

            // Under a ViewMaster master, Refresh is left to vm_Action.
            if (this.delayedLoad)
                return;

            // Without such a master, Refresh runs only on the first request, not on postbacks.
            if (!Page.IsPostBack)
            {
                // A query string starting with rcbID, compared ignoring case, also skips Refresh.
                if (!Page.ClientQueryString.StartsWith("rcbID", StringComparison.InvariantCultureIgnoreCase))
                {
                    this.Refresh();
                }
            }
        }

        #endregion
        #region Public Methods
        /// <summary>
        /// Sets Visible to true on the one placeholder matching nid and changes no other
        /// placeholder; the root case also fills in version and build.
        /// </summary>
        protected void Refresh()
        {
            // Settings are read inside this call-context scope, which is disposed when Refresh
            // ends.
            using (AdaCallContext.Enter(false))
            {

                System.Diagnostics.Trace.WriteLine("Refresh", _cat);
                switch (Request.QueryString.Get("nid"))
                {
                    case null:
                    case "":
                        {
                            plhRoot.Visible = true;
                            // Version and build come from the CS helper's other settings created
                            // in OnInit.
                            txtVersion.Text = OtherSettings.ProductVersion;
                            txtBuild.Text = OtherSettings.ProductBuild;
                            break;
                        }
                    case "10":
                        {
                            plhConfiguration.Visible = true;
                            break;
                        }
                    case "11":
                        {
                            plhConversations.Visible = true;
                            break;
                        }
                    case "12":
                        {
                            plhAuditing.Visible = true;
                            break;
                        }
					case "13":
						{
							plhAuditingReports.Visible = true;
							break;
						}
					case "14":
						{
							plhAuditingDataHandlingReports.Visible = true;
							break;
						}
                }
            }
        }
        #endregion
    }
}
