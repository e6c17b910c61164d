/*
 * Runs an audit page that lists access-control records through a search-results user control
 * hosted inside a ViewMaster master page. OnInit hooks the control's Exception event, gives the
 * control the master (which may be null), and subscribes to the master's Action event. The master
 * then drives data binding: a Load or Refresh action rebinds the grid. Failures are traced under
 * the "auditAC" category and shown through the master. Page-level errors show a localized message,
 * while errors raised by the control pass the original exception on. The script getters let the
 * markup embed master-supplied client script.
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
using BradaTro.Web.UserControls;
using System.ComponentModel;

namespace BradaTro.Web
{
	/// <summary>
	/// Summary description for AccessControl.
	/// </summary>
	public class auditing_accesscontrol : System.Web.UI.Page
	{
        // Variable to persist the name of the Category which will be sent to Trace.WriteLine
        private const string _cat = "auditAC";

        // Variable to persist the name of the SubCategory which will be sent to Trace.WriteLine
        private const string _subcat = "ASPX";

        protected System.Web.UI.WebControls.Image imgTop;
        protected System.Web.UI.WebControls.Label lblTitle;
        protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;
        protected System.Web.UI.WebControls.Label lblDescription;
        protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider2;
        protected BradaTro.Web.UserControls.audit_accesscontrol_searchresults audit_accesscontrol_searchresults;

        /// <summary>
        /// This and the next two getters return the master's client script, or an empty string when
        /// Master is not a ViewMaster, so the markup then emits nothing.
        /// </summary>
        protected string GetHideWarningScript()
        {
            ViewMaster vm = Master as ViewMaster;
            if (vm != null)
                return vm.GetHideWarningScript();
            return "";
        }

        protected string GetRequestStartScript()
        {
            ViewMaster vm = Master as ViewMaster;
            if (vm != null)
                return vm.GetRequestStartScript();
            return "";
        }

        protected string GetRequestEndScript()
        {
            ViewMaster vm = Master as ViewMaster;
            if (vm != null)
                return vm.GetRequestEndScript();
            return "";
        }

		/// <summary>
		/// Left empty on purpose: grid binding happens in vm_Action when the master raises Load or
		/// Refresh, not here.
		/// </summary>
		protected void Page_Load(object sender, EventArgs e)
		{		
		}

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			// Each inner catch traces the specific failure and rethrows a generic exception. The
			// outer catch then shows one localized message, so a failure at one step skips every
			// wiring step after it.
			try
			{
				((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
				((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
				((System.ComponentModel.ISupportInitialize)(this.StringsProvider2)).BeginInit();
				((System.ComponentModel.ISupportInitialize)(this.StringsProvider2)).EndInit();

                // This hook must exist before the control binds data, or errors raised by the
                // control during binding would reach no handler on this page.
                try
                {
                    // Creating handler for the User Control's (Searchresults) Exception Event
                    audit_accesscontrol_searchresults.Exception += new BradaTro.Web.UserControls.audit_accesscontrol_searchresults.ExceptionHandler(this.audit_accesscontrol_SearchResults1_Exception);
                }
                catch (System.Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Error: an error occurred while associating accesscontrol_searchresults excpection handler [" + _subcat + "]: " + ex.Message, _cat);
                    throw new Exception("Error occurred while associating accesscontrol_searchresults excpection handler");
                }

                // Attaching Master page
			    ViewMaster vm = Master as ViewMaster;

                // Attaching view master in the user control
                audit_accesscontrol_searchresults.vm = vm;
                // The control receives vm even when it is null. With no ViewMaster there is no
                // Action subscription, so this page never binds the grid.
                try
                {
                    if (vm != null)
                    {
                        vm.Action += new ViewMaster.ActionHandler(this.vm_Action);
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Error: an error occurred while associating action handler [" + _subcat + "]: " + ex.Message, _cat);
                    throw new Exception("Error occurred while associating action handler");
                }
			}
			catch(Exception ex)
			{
                // The exception text goes only to the trace; the user sees the localized
                // initialisation message.
                DisplayException(ex, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileInitialisingPage"), "an error occurred in initialization");
			}
		}

        /// <summary>
        /// Load and Refresh both rebind the whole grid the same way; any other PageAction value
        /// falls through the switch and does nothing.
        /// </summary>
        private void vm_Action(object sender, ViewMaster.PageAction action)
        {
            try
            {
                switch (action)
                {
                    case (ViewMaster.PageAction.Load):
                        {
                            this.audit_accesscontrol_searchresults.dataBindAccessControlGrid();
                            System.Diagnostics.Trace.WriteLine("Page load: Data successfully retrieved from " + _subcat + " and bound to datagrid [" + _subcat + "]", _cat);
                            break;
                        }
                    case (ViewMaster.PageAction.Refresh):
                        {
                            this.audit_accesscontrol_searchresults.dataBindAccessControlGrid();
                            System.Diagnostics.Trace.WriteLine("Page Refresh: Data successfully retrieved from " + _subcat + " and bound to datagrid [" + _subcat + "]", _cat);
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                // Any binding failure, including one thrown inside the control, ends up here and
                // shows a localized message instead of the raw exception.
                DisplayException(ex, this.StringsProvider1.GetString("/common_auditing..ErrorOccuredDuringDataBinding"), "an error occurred while binding data to datagrid");
            }
        }

        /// <summary>
        /// Unlike DisplayException, this forwards the control's own exception to the master. It
        /// also hands the master's display script to the control so the control can emit it.
        /// </summary>
        private void audit_accesscontrol_SearchResults1_Exception(object sender, System.Exception se)
        {
            try
            {
                System.Diagnostics.Trace.WriteLine("Error: In the user control [" + _subcat + "]: " + se.Message, _cat);
                ViewMaster vm = Master as ViewMaster;
                if (vm != null)
                {
                    // The script is built by the master from the same exception and attached to
                    // the control before the master displays the error.
                    string script = vm.GetDisplayExceptionScript(se);
                    audit_accesscontrol_searchresults.AttachClientScript(script);
                    vm.DisplayException(se);
                }
            }
            catch (Exception ex)
            {
                // Failures while reporting an error are traced and swallowed, so error handling
                // never throws back into the control's event.
                System.Diagnostics.Trace.WriteLine("Error: an error occurred while handling an exception [" + _subcat + "]: " + ex.Message, _cat);
            }
        }

        // Method to handle and display all exceptions caught generally
        // No reference to the exception object for security reasons
        protected void DisplayException(Exception se, string strMessageToBeDisplayed, string strTitle)
        {
            // When Master is not a ViewMaster, the error is only traced and nothing is shown to
            // the user.
            try
            {
                System.Diagnostics.Trace.WriteLine("Error: " + strTitle + " [" + _subcat + "]: " + se.Message, _cat);
                ViewMaster vm = Master as ViewMaster;
                if (vm != null)
                {
                    // A new exception carries only the localized text, so the original message
                    // never leaves the trace output.
                    vm.DisplayException(new Exception(strMessageToBeDisplayed));
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: an error occurred while displaying error message [" + _subcat + "]: " + ex.Message, _cat);

            }
        }
	}
}
