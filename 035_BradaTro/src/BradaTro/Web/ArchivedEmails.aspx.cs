/*
 * Hosts the archived-email audit view inside a ViewMaster master page and passes events between
 * that master and a search-results user control. During OnInit it wires the control's Exception
 * event and the master's Action event to handlers here, and hands the master to the control
 * through its vm field. Load and Refresh actions from the master make the control rebind its data
 * grid. Failures are traced under category auditAE and shown to the user through the master. When
 * the master is not a ViewMaster, the script getters return empty strings and error display does
 * nothing.
 */
using System;
using System.Diagnostics;
using LANDETRO.Common.Web.Localization;
using BradaTro.Web.UserControls;

namespace BradaTro.Web
{
    public class auditing_archivedemails : System.Web.UI.Page
    {
        /// <summary>
        /// Trace category and subcategory: every trace line written here is tagged with _cat, and
        /// _subcat appears inside the message text.
        /// </summary>
        private const string _cat = "auditAE";
        private const string _subcat = "ASPX";

        protected System.Web.UI.WebControls.Image imgTop;
        protected System.Web.UI.WebControls.Label lblTitle;
        protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;
        protected System.Web.UI.WebControls.Label lblDescription;
        protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider2;
        protected BradaTro.Web.UserControls.audit_archivedemails_searchresults audit_archivedemails_searchresults;
        
        /// <summary>
        /// Delegates to the master's script and returns an empty string, not null, when the page is
        /// not hosted in a ViewMaster; GetRequestStartScript and GetRequestEndScript below follow
        /// the same pattern.
        /// </summary>
        protected string GetHideWarningScript()
        {
            ViewMaster leftFrame = this.Master as ViewMaster;            
            if (leftFrame != null)
            {
                return leftFrame.GetHideWarningScript();
            }
            return "";
        }
        protected string GetRequestStartScript()
        {
            ViewMaster vm = this.Master as ViewMaster;
            if (vm != null)
            {
                return vm.GetRequestStartScript();
            }
            return "";
        }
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
            //Page init code (reset calls) is moved to OnInit, reason it is impossible to call 
            //hide wizard from a server side event
        }

        /// <summary>
        /// base.OnInit runs first so the page's own initialisation comes before the wiring below;
        /// the string providers are initialised before anything else that could fail, since the
        /// catch block reads its message from StringsProvider1.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            try
            {
                //Init Localization
                this.StringsProvider1.BeginInit();
                this.StringsProvider1.EndInit();
                this.StringsProvider2.BeginInit();
                this.StringsProvider2.EndInit();

                //Init search result control
                this.audit_archivedemails_searchresults.Exception += new BradaTro.Web.UserControls.audit_archivedemails_searchresults.ExceptionHandler(ArchivedEmails_SearchResults_Exception);

                //Init base master (ViewMaster) control
                ViewMaster viewMaster = this.Master as ViewMaster;
                // The master is passed to the control even when the cast yields null; only the
                // Action subscription is guarded.
                this.audit_archivedemails_searchresults.vm = viewMaster;  
                if (viewMaster != null)
                {
                    viewMaster.Action += new BradaTro.Web.ViewMaster.ActionHandler(vm_Action);
                }                
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: an error occurred while allocating event handlers in method OnInit [" + _subcat + "]: " + ex.Message, _cat);
                // The caught exception's text goes only to the trace; the user sees a localized
                // generic message instead.
                DisplayException(new System.Exception(StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileInitialisingPage")));                
            }
        }

        /// <summary>
        /// Errors raised while showing the error are traced and swallowed, so this method does not
        /// rethrow to its caller.
        /// </summary>
        protected void DisplayException(System.Exception se)
        {
            try
            {
                ViewMaster viewMaster = this.Master as ViewMaster;
                if (viewMaster != null)
                {
                    viewMaster.DisplayException(se);
                }                
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: an error occurred in DisplayException [" + _subcat + "]: " + ex.Message, _cat);
            }
        }

        /// <summary>
        /// Load and Refresh take the same path, rebinding the search-results grid; any other action
        /// value is ignored. A binding failure is traced with its message and replaced by a
        /// localized message shown through the master.
        /// </summary>
        private void vm_Action(Object sender, ViewMaster.PageAction action)
        {
            try
            {
                switch (action)
                {
                    case ViewMaster.PageAction.Load:
                        {
                            this.audit_archivedemails_searchresults.dataBindArchivedEmailsDataGrid();
                            System.Diagnostics.Trace.WriteLine("Page Load: Data successfully retrieved from " + _subcat + " and bound to datagrid [" + _cat + "]", _cat);                            
                            break;
                        }                        
                    case ViewMaster.PageAction.Refresh:
                        {
                            this.audit_archivedemails_searchresults.dataBindArchivedEmailsDataGrid();
                            System.Diagnostics.Trace.WriteLine("Page Refresh: Data successfully retrieved from " + _subcat + " and bound to datagrid [" + _cat + "]", _cat);
                            break;
                        }
                }
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: an error occurred while handling event in method vm_Action [" + _subcat + "]: " + ex.Message, _cat);
                DisplayException(new System.Exception(StringsProvider1.GetString("/common_auditing..ErrorOccuredDuringPageEventHandling")));
            }            
        }

        /// <summary>
        /// Handles errors reported by the search-results control: the master builds a client script
        /// for the exception, the control attaches it to its output, and the master also displays
        /// the exception. Without a ViewMaster only the trace warning is written.
        /// </summary>
        private void ArchivedEmails_SearchResults_Exception(object sender, System.Exception se)
        {
            try
            {
                System.Diagnostics.Trace.WriteLine("Warning: exception from Conversations list: " + se.Message, _cat);

                ViewMaster viewMaster = this.Master as ViewMaster;
                if (viewMaster != null)
                {
                    string script = viewMaster.GetDisplayExceptionScript(se);
                    this.audit_archivedemails_searchresults.AttachClientScript(script);
                    viewMaster.DisplayException(se);
                }                
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: an error occurred in ArchivedEmails_SearchResults1_Exception [" + _subcat + "]: " + ex.Message, _cat);
            }
        }
    }
}
