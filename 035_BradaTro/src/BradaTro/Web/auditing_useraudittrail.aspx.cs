/*
 * Runs an audit page that lists user audit-trail records through a search-results user control
 * inside a ViewMaster master page. OnInit hooks the control's Exception event, passes it the
 * master (possibly null), and subscribes to the master's Action event. When the master raises Load
 * or Refresh, the control rebinds its grid with a true argument. Errors are traced under the
 * "auditUAT" category and reported through the master: page-level failures show a localized
 * message, and control failures pass the original exception on.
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
    /// Summary description for UsersAuditTrail.
    /// </summary>
    public class auditing_useraudittrail : System.Web.UI.Page
    {
        // Variable to persist the name of the Category which will be sent to Trace.WriteLine
        private const string _cat = "auditUAT";

        // Variable to persist the name of the SubCategory which will be sent to Trace.WriteLine
        private const string _subcat = "ASPX";

        protected System.Web.UI.WebControls.Image imgTop;
        protected System.Web.UI.WebControls.Label lblTitle;
        protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;
        protected System.Web.UI.WebControls.Label lblDescription;
        protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider2;
        protected BradaTro.Web.UserControls.audit_useraudittrail_searchresults Audit_useraudittrail_searchresults1;

        /// <summary>
        /// This and the next two getters pass through the master's client script and return an
        /// empty string when Master is not a ViewMaster.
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
        /// Empty because binding is driven by the master's Action event in vm_Action.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // The inner try blocks trace a specific failure and rethrow a generic one. The outer
            // catch turns it into a localized message, so any failed step skips the wiring after
            // it.
            try
            {
                this.StringsProvider1.BeginInit();
                this.StringsProvider1.EndInit();
                this.StringsProvider2.BeginInit();
                this.StringsProvider2.EndInit();
                // The Exception hook is attached before any binding can happen, so errors from the
                // control's first bind already reach this page.
                try
                {
                    // Creating handler for the User Control's (Searchresults) Exception Event
                    Audit_useraudittrail_searchresults1.Exception += new audit_useraudittrail_searchresults.ExceptionHandler(this.Audit_useraudittrail_searchresults1_Exception);
                }
                catch (System.Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Error: an error occured while associating accesscontrol_searchresults excpection handler [" + _subcat + "]: " + ex.Message, _cat);
                    throw new Exception("Error occured while associating accesscontrol_searchresults excpection handler");
                }

                // Attaching Master page
                ViewMaster vm = Master as ViewMaster;

                // Attaching view master in the user control
                Audit_useraudittrail_searchresults1.vm = vm;
                // With no ViewMaster, vm is null, the control receives null, and the grid is never
                // bound by this page.
                try
                {
                    if (vm != null)
                    {
                        vm.Action += new ViewMaster.ActionHandler(this.vm_Action);
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Error: an error occured while associating action handler [" + _subcat + "]: " + ex.Message, _cat);
                    throw new Exception("Error occured while associating action handler");
                }
            }
            catch (Exception ex)
            {
                // The user sees only the localized initialisation message; the exception text goes
                // to the trace.
                DisplayException(ex, this.StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileInitialisingPage"), "an error occured in initialization");
            }
        }

        // Method to handle page load and refresh actions in the Master page.
        private void vm_Action(object sender, ViewMaster.PageAction action)
        {
            try
            {
                // Load and Refresh rebind identically, with the same true argument; any other
                // action is ignored.
                switch (action)
                {
                    case (ViewMaster.PageAction.Load):
                        {
                            this.Audit_useraudittrail_searchresults1.dataBindUserAuditTrailDataGrid(true);
                            System.Diagnostics.Trace.WriteLine("Page Load: Data successfully retrieved from " + _subcat + " and bound to datagrid [" + _subcat + "]", _cat);
                            break;
                        }
                    case (ViewMaster.PageAction.Refresh):
                        {
                            this.Audit_useraudittrail_searchresults1.dataBindUserAuditTrailDataGrid(true);
                            System.Diagnostics.Trace.WriteLine("Page Refresh: Data successfully retrieved from " + _subcat + " and bound to datagrid [" + _subcat + "]", _cat);
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                // Binding errors thrown by the control land here and show a localized message
                // rather than the exception itself.
                DisplayException(ex, this.StringsProvider1.GetString("/common_auditing..ErrorOccuredDuringDataBinding"), "an error occured while binding data to datagrid");
            }
        }

        /// <summary>
        /// Unlike DisplayException, this passes the control's original exception to the master for
        /// display.
        /// </summary>
        private void Audit_useraudittrail_searchresults1_Exception(object sender, System.Exception se)
        {
            try
            {
                System.Diagnostics.Trace.WriteLine("Error: In the user control [" + _subcat + "]: " + se.Message, _cat);
                ViewMaster vm = Master as ViewMaster;
                if (vm != null)
                {
                    vm.GetDisplayExceptionScript(se);
                    vm.DisplayException(se);
                }
            }
            catch (Exception ex)
            {
                // Errors raised while reporting an error are traced and swallowed, so this handler
                // never throws back into the control.
                System.Diagnostics.Trace.WriteLine("Error: an error occured while handling an exception [" + _subcat + "]: " + ex.Message, _cat);
            }
        }

        // Method to handle and display all exceptions caught generally
        // No reference to the exception object for security reasons
        protected void DisplayException(Exception se, string strMessageToBeDisplayed, string strTitle)
        {
            // If Master is not a ViewMaster, the failure is only written to the trace.
            try
            {
                System.Diagnostics.Trace.WriteLine("Error: " + strTitle + " [" + _subcat + "]: " + se.Message, _cat);
                ViewMaster vm = Master as ViewMaster;
                if (vm != null)
                {
                    // The master receives a fresh exception holding only the localized text, so
                    // the original message stays in the trace.
                    vm.DisplayException(new Exception(strMessageToBeDisplayed));
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: an error occured while displaying error message [" + _subcat + "]: " + ex.Message, _cat);

            }
        }

    }
}
