/*
 * Audit data-integrity page that hosts a search results user control inside a ViewMaster. OnInit
 * wires the control's Exception event to this page, hands the master to the control and subscribes
 * to the master's Action event. A Load or Refresh action then rebinds the control's grid. Errors
 * are traced under the "auditDI" category and shown through the master, and each script getter
 * returns an empty string when the master is not a ViewMaster, so markup using them still renders.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.Security;
using BradaTro.Web.UserControls;

using BradaTro.Ada.Security;

namespace BradaTro.Web
{
    /// <summary>
    ///		Summary description for auditing_dataintegrity.
    /// </summary>
    public class auditing_dataintegrity : System.Web.UI.Page
    {
        //global cat
        private const string _cat = "auditDI";
        private const string _subcat = "ASPX";

        protected System.Web.UI.WebControls.Image imgTop;
        protected System.Web.UI.WebControls.Label lblTitle;
        protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;
        protected System.Web.UI.WebControls.Label lblDescription;
        protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider2;
        protected BradaTro.Web.UserControls.audit_dataintegrity_searchresults Audit_dataintegrity_searchresults1;

        /// <summary>
        /// Return the script to hide the warning message.
        /// </summary>
        /// <returns></returns>
        protected string GetHideWarningScript()
        {
            // A master that is not a ViewMaster gives null here, and the method returns an empty
            // script.
            ViewMaster vm = this.Master as ViewMaster;

            if (vm != null)
            {
                return vm.GetHideWarningScript();
            }

            return "";
        }

        /// <summary>
        /// Return the script to show the start of a request.
        /// </summary>
        /// <returns></returns>
        protected string GetRequestStartScript()
        {
            ViewMaster vm = this.Master as ViewMaster;

            if (vm != null)
            {
                return vm.GetRequestStartScript();
            }

            return "";
        }

        /// <summary>
        /// Returns the script to hide the end of a request.
        /// </summary>
        /// <returns></returns>
        protected string GetRequestEndScript()
        {
            ViewMaster vm = this.Master as ViewMaster;

            if (vm != null)
            {
                return vm.GetRequestEndScript();
            }

            return "";
        }

        protected void Page_Load(object sender, System.EventArgs e)
        {
        }

        override protected void OnInit(System.EventArgs e)
        {
            try
            {
                ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
                ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
                ((System.ComponentModel.ISupportInitialize)(this.StringsProvider2)).BeginInit();
                ((System.ComponentModel.ISupportInitialize)(this.StringsProvider2)).EndInit();

                //hook up exception handler
                try
                {
                    // If wiring the handler fails, the cause is traced and a generic exception is
                    // thrown. The outer catch turns that into the localised initialisation
                    // message.
                    this.Audit_dataintegrity_searchresults1.Exception += new BradaTro.Web.UserControls.audit_dataintegrity_searchresults.ExceptionHandler(this.Audit_dataintegrity_searchresults1_Exception);
                }
                catch (Exception se)
                {
                    System.Diagnostics.Trace.WriteLine("Error: an error occured while associating accesscontrol_searchresults excpection handler [ASPX]: " + se.Message, _cat);
                    throw new Exception("Error occured while associating accesscontrol_searchresults excpection handler");
                }

                ViewMaster vm = this.Master as ViewMaster;
                // The control receives the master even when it is null, since this assignment is
                // not guarded the way the Action subscription below is.
                this.Audit_dataintegrity_searchresults1.vm = vm;

                //hook up action handler
                try
                {
                    if (vm != null)
                    {
                        // Without this subscription the grid is never bound, because binding
                        // happens only in vm_Action.
                        vm.Action += new ViewMaster.ActionHandler(this.vm_Action);
                    }
                }
                catch (Exception se)
                {
                    System.Diagnostics.Trace.WriteLine("Error: an error occured while associating action handler [ASPX]: " + se.Message, _cat);
                    throw new Exception("Error occured while associating action handler");
                }
            }
            catch (Exception se)
            {
                // Shows the localised initialisation error. The underlying exception text goes
                // only to the trace.
                this.DisplayException(se,
                    StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileInitialisingPage"),
                    "an error occured in initialization");
            }
        }

        private void vm_Action(object sender, ViewMaster. PageAction action)
        {
            try
            {
                // Load new search results if the page loads or refreshes.
                switch( action )
                {
                    // Load and Refresh both rebind the grid with the same argument, and any other
                    // action is ignored.
                    case ViewMaster.PageAction.Load:
                        this.Audit_dataintegrity_searchresults1.dataBindDataIntegrityDataGrid(true);
                        System.Diagnostics.Trace.WriteLine("Page Load: Data successfully retrieved from ASPX and bound to datagrid [ASPX]", _cat);
                        break;
                
                    case ViewMaster.PageAction.Refresh:
                        this.Audit_dataintegrity_searchresults1.dataBindDataIntegrityDataGrid(true);
                        System.Diagnostics.Trace.WriteLine("Page Refresh: Data successfully retrieved from ASPX and bound to datagrid [ASPX]", _cat);
                        break;
                }
            }
            catch (Exception se)
            {
                // Binding failures are caught here so the page still renders, showing the
                // localised data-binding error instead of the grid data.
                this.DisplayException(se,
                    StringsProvider1.GetString("/common_auditing..ErrorOccuredDuringDataBinding"),
                    "an error occured while binding data to datagrid");
            }
        }


        private void Audit_dataintegrity_searchresults1_Exception(object sender, System.Exception se)
        {
            try
            {
                // Errors raised by the user control arrive here. They are traced and, when the
                // master is a ViewMaster, shown through it.
                System.Diagnostics.Trace.WriteLine("Error: In the user control [ASPX]: " + se.Message, _cat);

                ViewMaster vm = this.Master as ViewMaster;

                if ( vm != null )
                {
                    // The returned script is discarded. DisplayException on the next line is what
                    // registers the message.
                    vm.GetDisplayExceptionScript( se );	//opera fix
                    vm.DisplayException( se );
                }
            }
            catch (Exception se2)
            {
                // A failure while reporting an error is only traced, so it cannot escape the event
                // handler.
                System.Diagnostics.Trace.WriteLine("Error: an error occured while handling an exception [ASPX]: " + se2.Message, _cat);
            }
        }

        protected void DisplayException(Exception se, string strMessageToBeDisplayed, string strTitle)
        {
            try
            {
                // The trace gets the title and the original message, while the user sees only
                // strMessageToBeDisplayed.
                System.Diagnostics.Trace.WriteLine("Error: " + strTitle + " [ASPX]: " + se.Message, _cat);

                ViewMaster vm = this.Master as ViewMaster;
                if (vm != null)
                {
                    // Wrapping the text in a plain Exception sends the localised message, not the
                    // original exception, through the master's exception display.
                    vm.DisplayException(new Exception(strMessageToBeDisplayed));
                }
            }
            catch (Exception se2)
            {
                // Errors raised while displaying the message are traced and swallowed, so
                // DisplayException itself does not throw.
                System.Diagnostics.Trace.WriteLine("Error: an error occured while displaying error message [ASPX]: " + se2.Message, _cat);
            }
        }
    }
}
