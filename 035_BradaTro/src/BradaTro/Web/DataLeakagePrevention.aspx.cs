/*
 * Shows the data leakage prevention audit page, which hosts a search-results user control inside a
 * ViewMaster master page. Page_Load does nothing. OnInit wires two events: the control's Exception
 * event and the master's Action event. When the master raises Load or Refresh, vm_Action asks the
 * control to rebind its grid. Errors are traced under the "auditDLP" category. Through
 * DisplayException the user sees only a localized message, while the control's own exceptions
 * reach the master unchanged.
 */
namespace BradaTro.Web
{
    using System;
    using System.Diagnostics;
    using System.Web.UI.WebControls;
    using BradaTro.CS;
	using BradaTro.Ada.Security;
    using LANDETRO.Common.Web.Localization;
    
    public class auditing_dataleakageprevention : System.Web.UI.Page
    {
        private const string _cat = "auditDLP";
        private const string _subcat = "ASPX";
        protected Image imgTop;
        protected Label lblTitle;
        protected StringsProvider StringsProvider1;
        protected Label lblDescription;
        protected StringsProvider StringsProvider2;
        protected BradaTro.Web.UserControls.audit_dataleakageprevention_searchresults audit_dataleakageprevention_searchresults;
		
        /// <summary>
        /// Like the two helpers below, this forwards to the master page's script snippet and
        /// returns an empty string when the master is not a ViewMaster, so callers always receive a
        /// string.
        /// </summary>
        protected string GetHideWarningScript()
        {
            ViewMaster pageMaster = Master as ViewMaster;
            if (pageMaster != null)
            {
                return pageMaster.GetHideWarningScript();
            }
            return "";
        }

        protected string GetRequestStartScript()
        {
            ViewMaster pageMaster = Master as ViewMaster;
            if (pageMaster != null)
            {
                return pageMaster.GetRequestStartScript();
            }
            return "";
        }

        protected string GetRequestEndScript()
        {
            ViewMaster pageMaster = Master as ViewMaster;
            if (pageMaster != null)
            {
                return pageMaster.GetRequestEndScript();
            }
            return "";
        }

        protected void Page_Load(object sender, System.EventArgs e)
        {
        }

        protected override void OnInit(EventArgs e)
        {
            // The string providers are initialised before any event wiring, because the outer
            // catch below calls StringsProvider1.GetString to build its error message.
            base.OnInit(e);
            try
            {
                this.StringsProvider1.BeginInit();
                this.StringsProvider1.EndInit();

                this.StringsProvider2.BeginInit();
                this.StringsProvider2.EndInit();

                /*re-sign up the exception handler*/
                try
                {
                    // A page instance exists for one request only, so this subscription has to be
                    // made again on every initialisation.
                    this.audit_dataleakageprevention_searchresults.Exception += new BradaTro.Web.UserControls.audit_dataleakageprevention_searchresults.ExceptionHandler(this.dataleakageprevention_SearchResults1_Exception);
                }
                catch (Exception ee)
                {
                    System.Diagnostics.Trace.WriteLine("Error: an error occured while associating accesscontrol_searchresults excpection handler [ASPX]: " + ee.Message, _cat);
                    // This generic exception is caught by the outer catch, which shows the
                    // localized initialisation message. The original message is kept only in the
                    // trace written just above.
                    throw new Exception("Error occured while associating accesscontrol_searchresults excpection handler");
                }

                ViewMaster masterpage = Master as ViewMaster;
                // The control receives the master reference even when the cast failed and the
                // value is null.
                this.audit_dataleakageprevention_searchresults.vm = masterpage;
                /*sign on to action event*/
                try
                {
                    if (masterpage != null)
                    {
                        // Binding happens only in vm_Action, so without this subscription the grid
                        // is never filled.
                        masterpage.Action += new ViewMaster.ActionHandler(this.vm_Action);
                    }
                }
                catch (Exception ee)
                {
                    System.Diagnostics.Trace.WriteLine("Error: an error occured while associating action handler [ASPX]: " + ee.Message, _cat);
                    throw new Exception("Error occured while associating action handler");
                }
            }
            catch (Exception ee)
            {
                this.DisplayException(ee,
                    StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileInitialisingPage"),
                    "an error occured in initialization");
            }
        }

        private void vm_Action(object sender, BradaTro.Web.ViewMaster.PageAction action)
        {
            try
            {
                // Load and Refresh both rebind the grid. Every other action is ignored.
                switch (action)
                {
                    case BradaTro.Web.ViewMaster.PageAction.Load:
                        this.audit_dataleakageprevention_searchresults.dataBindDataLeakagePreventionDataGrid();
                        System.Diagnostics.Trace.WriteLine("Page Load: Data successfully retrieved from ASPX and bound to datagrid [ASPX]", _cat);
                        break;
                    case BradaTro.Web.ViewMaster.PageAction.Refresh:
                        this.audit_dataleakageprevention_searchresults.dataBindDataLeakagePreventionDataGrid();
                        System.Diagnostics.Trace.WriteLine("Page Refresh: Data successfully retrieved from ASPX and bound to datagrid [ASPX]", _cat);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ee)
            {
                /*user friendly message for end-user, log the real one below*/
                DisplayException(ee,
                    StringsProvider1.GetString("/common_auditing..ErrorOccuredDuringDataBinding"),
                    "an error occured while binding data to datagrid");
            }
        }

        /**********Create event handlers for exceptions, just pass them to the main page - where is the logger*****************/

        private void dataleakageprevention_SearchResults1_Exception(object sender, System.Exception se)
        {
            // Handles exceptions raised by the user control. The original exception is shown
            // through the master, and the master's display script is also attached to the control.
            // Failures while handling are only traced, so an error inside error display does not
            // propagate.
            try
            {
                System.Diagnostics.Trace.WriteLine("Error: In the user control [ASPX]: " + se.Message, _cat);
                ViewMaster pageMaster = Master as ViewMaster;
                if (pageMaster != null)
                {
                    string strClientScript = pageMaster.GetDisplayExceptionScript(se);
                    audit_dataleakageprevention_searchresults.AttachClientScript(strClientScript);
                    pageMaster.DisplayException(se);
                }
            }
            catch (Exception ee)
            {
                System.Diagnostics.Trace.WriteLine("Error: an error occured while handling an exception [ASPX]: " + ee.Message, _cat);
            }
        }

        /// <summary>
        /// Writes the real exception message to the trace, but passes the master only a new
        /// exception carrying the localized text. With no ViewMaster, nothing is shown and only the
        /// trace entry remains.
        /// </summary>
        protected void DisplayException(Exception se, string strMessageToBeDisplayed, string strTitle)
        {
            try
            {
                System.Diagnostics.Trace.WriteLine("Error: " + strTitle + " [ASPX]: " + se.Message, _cat);
                ViewMaster pageMaster = Master as ViewMaster;
                if (pageMaster != null)
                {
                    pageMaster.DisplayException(new Exception(strMessageToBeDisplayed));
                }
            }
            catch (Exception ee)
            {
                System.Diagnostics.Trace.WriteLine("Error: an error occured while displaying error message [ASPX]: " + ee.Message, _cat);
            }
        }
    }
}
