/*
 * Hosts a search-results user control for the configuration-management audit view and ties it to
 * the page's ViewMaster master page. OnInit initializes the two string providers, subscribes to
 * the control's Exception event, hands the master to the control, and subscribes to the master's
 * Action event. Load and Refresh actions from the master rebind the control's grid. Errors from
 * the control are shown through the master with a client script attached to the control. Other
 * failures are traced and shown as a localized message. The three script getters pass the master's
 * scripts through to the markup.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Diagnostics;
using System.Drawing.Printing;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace BradaTro.Web
{
	/// <summary>
	///		Summary description for auditing_configmanagement.
	/// </summary>
    public class auditing_configmanagement : System.Web.UI.Page
	{
	    #region Page Declarations
        /// <summary>
        /// Trace category passed with every Trace.WriteLine on this page.
        /// </summary>
        private const String _cat       = "auditCM";
        private const String _subcat    = "ASPX";    

        protected System.Web.UI.WebControls.Image imgTop;
        protected System.Web.UI.WebControls.Label lblTitle;
        protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;
        protected System.Web.UI.WebControls.Label lblDescription;
        protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider2;
        protected BradaTro.Web.UserControls.audit_configurationmanagement_searchresults Audit_configmanagement_searchresults1;

        #region Page Properties
        /// <summary>
        /// Falls back to an empty string when the page is not under a ViewMaster, so markup can
        /// embed the result without a null check; the two getters below follow the same rule.
        /// </summary>
        protected string GetHideWarningScript()
        {
            ViewMaster ctlViewMaster = Master as ViewMaster;
            if (ctlViewMaster != null) return ctlViewMaster.GetHideWarningScript();
            return "";
        }

        protected string GetRequestStartScript()
        {
            ViewMaster ctlViewMaster = Master as ViewMaster;
            if (ctlViewMaster != null) return ctlViewMaster.GetRequestStartScript();
            return "";
        }

        protected string GetRequestEndScript()
        {
            ViewMaster ctlViewMaster = Master as ViewMaster;
            if (ctlViewMaster != null) return ctlViewMaster.GetRequestEndScript();
            return "";
        }
        #endregion
	    #endregion Page Declarations
        
        #region Page EventHandlers

        protected void Page_Load(object sender, System.EventArgs e)
        {    
        }   
                
        /// <summary>
        /// base.OnInit runs first, then the string providers, because the outer catch needs
        /// StringsProvider1 to look up the ErrorInitializing text. The inner catches replace the
        /// original error with a generic one, so its message reaches only the trace, and the outer
        /// catch then shows the localized text.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            try
            {   
                ((ISupportInitialize)StringsProvider1).BeginInit();
                ((ISupportInitialize)StringsProvider1).EndInit();
                ((ISupportInitialize)StringsProvider2).BeginInit();
                ((ISupportInitialize)StringsProvider2).EndInit();
                
                try
                {
                    Audit_configmanagement_searchresults1.Exception +=new BradaTro.Web.UserControls.audit_configurationmanagement_searchresults.ExceptionHandler(Audit_configmanagement_searchresults1_Exception);
                    
                }
                catch (Exception ex) 
				{
					System.Diagnostics.Trace.WriteLine("Error: an error occurred while associating accesscontrol_searchresults excpection handler [ASPX]: " + ex.Message, _cat);
                    throw new Exception("Error occurred while associating accesscontrol_searchresults excpection handler");
				}
                    

                ViewMaster vmMaster = Master as ViewMaster;
                // The control receives the master even when it is null, that is, when the page is
                // not under a ViewMaster.
                Audit_configmanagement_searchresults1.vm = vmMaster;
                 
                try
                {
                    // Without a ViewMaster no Action events arrive, so this page never binds the
                    // grid.
                    if (vmMaster != null) vmMaster.Action += new ViewMaster.ActionHandler(vm_Action);
                }
                catch (Exception ex) 
                {
                    System.Diagnostics.Trace.WriteLine("Error: an error occurred while associating action handler [ASPX]: " + ex.Message, _cat);
                    throw new Exception("Error occurred while associating action handler");
                }
            }
            catch (System.Exception se)
            {
                DisplayException(se, StringsProvider1.GetString(this, "ErrorInitializing"), "an error occurred in initialization");
            }
		}

        /// <summary>
        /// Load and Refresh both rebind the same grid; any other action is ignored.
        /// </summary>
        private void vm_Action(object sender, ViewMaster.PageAction action)
        {
            try
            {
                switch (action)
                {
                    case ViewMaster.PageAction.Load:
                        Audit_configmanagement_searchresults1.dataBindRetentionDataGrid();
                        System.Diagnostics.Trace.WriteLine("Page Load: Data successfully retrieved from ASPX and bound to datagrid [ASPX]", _cat);
                        break;
                    case ViewMaster.PageAction.Refresh:
                        Audit_configmanagement_searchresults1.dataBindRetentionDataGrid();
                        System.Diagnostics.Trace.WriteLine("Page Refresh: Data successfully retrieved from ASPX and bound to datagrid [ASPX]", _cat);
                        break;
                }
            }
            catch (System.Exception se)
            {
                DisplayException(se, StringsProvider1.GetString(this, "ErrorDataBinding"), "An error occurred while binding data to datagrid");
            }
        }

        /// <summary>
        /// The control's error is traced, then the master's display script is attached to the
        /// control before the master shows the error. Failures here are only traced, so the handler
        /// never throws back into the control.
        /// </summary>
        private void Audit_configmanagement_searchresults1_Exception(object sender, System.Exception se)
        {
            try
            {
                System.Diagnostics.Trace.WriteLine("Error: In the user control [ASPX]: " + se.Message, _cat);
                
                ViewMaster vmMaster = Master as ViewMaster;
                if (vmMaster != null)
                {
                    
                    string strScript = vmMaster.GetDisplayExceptionScript(se);
                    Audit_configmanagement_searchresults1.AttachClientScript(strScript);
                    vmMaster.DisplayException(se);
                }
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: an error occurred while handling an exception [ASPX]: " + ex.Message, _cat);
            }
        }
        #endregion

        #region Helper Methods

        /// <summary>
        /// The user sees strMessageToBeDisplayed wrapped in a new exception, not se's message,
        /// which goes only to the trace. Errors while displaying are swallowed.
        /// </summary>
        protected void DisplayException(System.Exception se, String strMessageToBeDisplayed, String strTitle)
        {
            try
            {
                System.Diagnostics.Trace.WriteLine("Error: " + strTitle + " [ASPX]: " + se.Message, _cat);
                ViewMaster vmMaster = Master as ViewMaster;
                if (vmMaster != null)
                {
                    vmMaster.DisplayException(new Exception(strMessageToBeDisplayed));
                }
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: an error occured while displaying error message [ASPX]: " + ex.Message, _cat);
            }


        }

        #endregion
    }
}
