using System;
using System.ComponentModel;

using BradaTro.CS;

using ADA = BradaTro.Ada;
using LANDETRO.Common.Web.Localization;

namespace BradaTro.Web
{
    /// <summary>
    /// Provides view of Version and Build settings from Config
    /// </summary>
    /// <remarks>
    /// Class actively performs the initialisation required to display and action controls on form.
    /// </remarks>
    public partial class Version : System.Web.UI.Page
    {
        /// <summary>
        /// Default trace category
        /// </summary>
        private const string _cat = "version";

        /// <summary>
        /// Wrapper for access to application settings
        /// </summary>
        private CSHelper _settings;

        /// <summary>
        /// Wrapper for Other section of application settings
        /// </summary>
        private CSOther OtherSettings
        {
            // Read without an ADA call context, so it works without user information.
            get
            {

                // This is the direct link that should remain accessible when license expiry n/a

                return this._settings.Other;

            }
        }

        #region Page fields

        /// <summary>
        /// Populate error handling user control with exceptions.
        /// </summary>
        /// <param name="se">Exception to be displayed on form.</param>
        /// <remarks>
        /// Static method calls.
        /// Error Handling user control should exist on Page, but can not be populated if exception occurs in Master.aspx.cs or ViewMaster.cs.
        /// </remarks>
        protected void DisplayException(Exception se)
        {
            // Errors can only be shown when the master page is a ViewMaster; otherwise they are
            // silently dropped.
            ViewMaster viewMaster = this.Master as ViewMaster;

            if (viewMaster != null)
            {
                viewMaster.DisplayException(se);
            }

        }

        /// <summary>
        /// Invokes action to be performed when control initialised.
        /// </summary>
        /// <param name="e">The contents of which are not used, but added to avoid a file change in Visual Studio.</param>
        /// <example>Initialises wrapper for application settings and attaches event processor for any event form action.</example>
        protected override void OnInit(EventArgs e)
        {

            try
            {
                ((ISupportInitialize)StringsProvider1).BeginInit();
                ((ISupportInitialize)StringsProvider1).EndInit();
                ((ISupportInitialize)StringsProvider3).BeginInit();
                ((ISupportInitialize)StringsProvider3).EndInit();

                // The base OnInit runs after the string providers are initialised, so they are
                // ready when child controls initialise.
                base.OnInit(e);

                // NB. Not called through ada (avoid userinfo requirements
                this._settings = new CSHelper(this.Context);

                ViewMaster viewMaster = this.Master as ViewMaster;
                
                if (viewMaster != null)
                {
                    viewMaster.Action += new ViewMaster.ActionHandler(this.vm_Action);
                }

            }
            catch (Exception se)
            {
                // Initialisation errors are only traced. _settings may then be null, and Refresh
                // would throw.
                System.Diagnostics.Trace.WriteLine("Error: While initialising page, Details: " + se.Message, _cat);
            }

        }

        #endregion Page events

        /// <summary>
        /// Event triggered following action is performed on form.
        /// </summary>
        /// <param name="sender">The object which sends the action.</param>
        /// <param name="action">The event.</param>
        /// <example>When page first loads the version details are refreshed. This also occurs after page is refreshed.</example>
        private void vm_Action(object sender, ViewMaster.PageAction action)
        {

            // Refresh and Load both reload the version and build; other actions are ignored.
            switch (action)
            {

                case ViewMaster.PageAction.Refresh:
                    
                    System.Diagnostics.Trace.WriteLine("Full refresh", _cat);
                    this.Refresh();
                    break;
                
                case ViewMaster.PageAction.Load:

                    System.Diagnostics.Trace.WriteLine("Delayed loading page", _cat);
                    this.Refresh();
                    break;

            }

        }

        #region Page events

        /// <summary>
        /// Event triggered when page loaded.
        /// </summary>
        /// <param name="sender">The object which sends the event.</param>
        /// <param name="e">The arguments of the event</param>
        /// <remarks>
        /// Static method calls. 
        /// IsPostBack property is true when fields are changed.
        /// ClientQueryString is a value for tree expansion.
        /// </remarks>
        protected void Page_Load(object sender, EventArgs e)
        {

            System.Diagnostics.Trace.WriteLine("Loading page", _cat);

            // Requests whose query string starts with "rcbID" are skipped, so combo callbacks do
            // not trigger a refresh.
            if (!this.Page.IsPostBack && !this.Page.ClientQueryString.StartsWith("rcbID", StringComparison.InvariantCultureIgnoreCase))
            {
                this.Refresh();
            }

        }

        #endregion Page events

        #region Helper methods

        protected void Refresh()
        {

            this.plhRoot.Visible = true;

            // Reading settings inside the caller's ADA context.
            using (ADA.Security.AdaCallContext.Enter(false))
            {

                System.Diagnostics.Trace.WriteLine("Refresh", _cat);
                
                txtVersion.Text = OtherSettings.ProductVersion;
                txtBuild.Text = OtherSettings.ProductBuild;

            }

        }

        #endregion Helper methods
    }
}
