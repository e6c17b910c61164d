using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Diagnostics;
using BradaTro.Web.UserControls;
using BradaTro.Web.Code;
using System.Text;
using Store.Dal;

using BradaTro.Ada.Security;

namespace BradaTro.Web
{
    /// <summary>
    /// Interactive bulk import audit page. Loading and refreshing are driven by the master page's
    /// action events, not by Page_Load.
    /// </summary>
    public class auditing_bulkimport : System.Web.UI.Page
    {
        private const string _cat = "auditBI";
        private const string _subcat = "ASPX";

        protected System.Web.UI.WebControls.Image imgTop;
        protected System.Web.UI.WebControls.Label lblTitle;
        protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;
        protected System.Web.UI.WebControls.Label lblDescription;
        protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider2;
        protected BradaTro.Web.UserControls.audit_bulkimports_searchresults audit_bulkimports_searchresults;

        /// <summary>
        /// The three script getters return an empty string when the page is not hosted in a
        /// ViewMaster, so the markup still renders.
        /// </summary>
        protected string GetHideWarningScript()
        {
            ViewMaster vm = this.Master as ViewMaster;
            if (vm != null)
            {
                return vm.GetHideWarningScript();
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


        protected void Page_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Initialize StringsPrivider and event handlers
        /// </summary>
        /// <param name="e"></param>
        protected override void OnInit(EventArgs e)
        {
            // Unlike the other pages, base.OnInit is never called here.
            try
            {
                StringsProvider1.BeginInit();
                StringsProvider1.EndInit();
                StringsProvider2.BeginInit();
                StringsProvider2.EndInit();


                //
                //This will allow us to handle exceptions nicely
                audit_bulkimports_searchresults.Exception += new BradaTro.Web.UserControls.audit_bulkimports_searchresults.ExceptionHandler(this.BulkImports_SearchResults1_Exception);

                ViewMaster vm = this.Master as ViewMaster;
                // The control gets the master reference even when it is null, so it must cope with
                // having no master.
                audit_bulkimports_searchresults.vm = vm;
                if (vm != null)
                {
                    vm.Action += new ViewMaster.ActionHandler(vm_Action);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: an error occurred while allocating event handlers in method OnInit [ASPX]: " + ex.Message, _cat);
                this.DisplayException(new Exception(StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileInitialisingPage")));
            }
        }

        /// <summary>
        /// Event Handler for view master Event - a view master event was fired (e.g. Load / Refresh / New)
        /// This method will then manage (allocate functionality) accordingly
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void vm_Action(object sender, ViewMaster.PageAction action)
        {
            try
            {
                // Only Load and Refresh rebind the grid. Any other master action is ignored.
                switch (action)
                {
                    case ViewMaster.PageAction.Load:
                        this.audit_bulkimports_searchresults.dataBindBulkDataGrid();
                        System.Diagnostics.Trace.WriteLine("Page Load: Data successfully retrieved from ASPX and bound to datagrid [" + _cat + "]", _cat);
                        break;
                    case ViewMaster.PageAction.Refresh:
                        this.audit_bulkimports_searchresults.dataBindBulkDataGrid();
                        System.Diagnostics.Trace.WriteLine("Page Refresh: Data successfully retrieved from ASPX and bound to datagrid [" + _cat + "]", _cat);
                        break;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: an error occurred while handling event in method vm_Action [ASPX]: " + ex.Message, _cat);
                this.DisplayException(new Exception(StringsProvider1.GetString("/common_auditing..ErrorOccuredDuringPageEventHandling")));
            }
        }

        /// <summary>
        /// Event Handler for exception generated in user control bulk import search results
        /// This method will forward the request to the base method
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="se"></param>
        private void BulkImports_SearchResults1_Exception(object sender, Exception se)
        {
            try
            {
                System.Diagnostics.Trace.WriteLine("Warning: exception from Conversations list: " + se.Message, _cat);

                //
                // We get the view master and allow it to generate the script that allows us to recover gracefully from an exception, we pass this to the search results
                ViewMaster vm = this.Master as ViewMaster;
                if (vm != null)
                {
                    string script = vm.GetDisplayExceptionScript(se);
                    this.audit_bulkimports_searchresults.AttachClientScript(script);
                    vm.DisplayException(se);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: an error occurred in BulkImports_SearchResults1_Exception [ASPX]: " + ex.Message, _cat);
            }
        }

        /// <summary>
        /// This method is used to display the user friendly message in the warning box - recommended to use base method for more consistent GUI
        /// </summary>
        /// <param name="se"></param>
        protected void DisplayException(Exception se)
        {
            try
            {
                ///Display of exceptions is done in the master file, through the VM.
                ViewMaster vm = this.Master as ViewMaster;
                if (vm != null)
                    vm.DisplayException(se);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: an error occurred in DisplayException [ASPX]: " + ex.Message, _cat);
            }
            
        }

    }
}
