/*
 * Renders a printable copy of the bulk-import audit grid. Page_Load reads the filter date, filter
 * choice, date range, database name and sort settings from the query string. It hands them to the
 * shared search-results user control through setForPrintingView, then binds that control's grid.
 * Only then does it fill strWindowPrint with the print call. Any failure on that path goes to
 * DisplayException, which shows a localized message in the error placeholder instead. OnInit
 * initialises the strings provider that both methods later read from.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using System.Diagnostics;
using Store.Management;
using Telerik.WebControls;
using BradaTro.Ada.Security;
using Trace = System.Diagnostics.Trace;
using System.Data.SqlClient;
using Store.Dal;
using EventLog = System.Diagnostics.EventLog;
using BradaTro.Web.Code;
using BradaTro.Web.UserControls;
using System.Text;
using Store.Audit;


namespace BradaTro.Web
{
    public class auditing_bulkimport_printview : System.Web.UI.Page
    {



        #region Variables
        private const string _cat = "auditBI";
        private const string _subcat = "PVASPX";
        /// <summary>
        /// Holds the print script text; it stays empty unless Page_Load reaches the end of its try
        /// block, so a failed load carries no print call.
        /// </summary>
        public string strWindowPrint = "";
        #endregion

        protected System.Web.UI.HtmlControls.HtmlHead Head1;
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected System.Web.UI.WebControls.PlaceHolder phErrorMsg;
        protected System.Web.UI.WebControls.Label lblErrorMsg;
        protected System.Web.UI.WebControls.Label lblBulkImport;
        protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;
        protected BradaTro.Web.UserControls.audit_bulkimports_searchresults audit_bulkimports_searchresults;


        /// <summary>
        /// If anything here throws, the error is only traced, and base.OnInit is skipped because it
        /// sits inside the same try.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            try
            {
                ///Initialize StringProvider
                StringsProvider1.BeginInit();
                StringsProvider1.EndInit();
                

                base.OnInit(e);
            }
            catch (Exception se)
            {
                System.Diagnostics.Trace.WriteLine("Error: While initialising page, Details: " + se.Message, _cat);
            }
        }


        /// <summary>
        /// Get Querstring 
        /// Bind User Control Grid
        /// Construct javascript to window.print()
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Page_Load(object sender, System.EventArgs e)
        {

            // Defaults used when a parameter is absent: the current date and time for the filter
            // date, -1 for each numeric choice and an empty database name; the control receives
            // them as they stand.
            DateTime dateTB = DateTime.Now;
            int intFilterChosen = -1;
            int intFilterDateRange = -1;
            string strFilterDatabase = "";
            int intSortingChosen = -1;
            int intSortingOrder = -1;

            try
            {
                try
                {
                    // The date is built only when all three parts are present, otherwise
                    // DateTime.Now stays; an out-of-range part such as month 13 makes the DateTime
                    // constructor throw into the inner catch.
                    if (Request.QueryString["filterdateY"] != null && Request.QueryString["filterdateM"] != null && Request.QueryString["filterdateD"] != null)
                    {
                        dateTB = new DateTime(int.Parse(Request.QueryString["filterdateY"]), int.Parse(Request.QueryString["filterdateM"]), int.Parse(Request.QueryString["filterdateD"]));
                    }
                    else
                    {
                        System.Diagnostics.Trace.WriteLine("Info: Date is not being passed [PVASPX] ", _cat);
                    }
                    if (Request.QueryString["filterchosen"] != null)
                    {
                        // int.Parse throws on text that is not a whole number, e.g.
                        // filterchosen=abc, so a bad value fails the page instead of falling back
                        // to -1.
                        intFilterChosen = int.Parse(Request.QueryString["filterchosen"]);
                    }
                    if (Request.QueryString["filterdaterange"] != null)
                    {
                        intFilterDateRange = int.Parse(Request.QueryString["filterdaterange"]);
                    }
                    if (Request.QueryString["filterdatabase"] != null)
                    {
                        // Taken verbatim as a string, so no parse can fail here; a key given with
                        // no value yields an empty string.
                        strFilterDatabase = Request.QueryString["filterdatabase"];
                    }
                    if (Request.QueryString["sortingchosen"] != null)
                    {
                        intSortingChosen = int.Parse(Request.QueryString["sortingchosen"]);
                    }
                    if (Request.QueryString["sortingorder"] != null)
                    {
                        intSortingOrder = int.Parse(Request.QueryString["sortingorder"]);
                    }

                }
                catch (Exception se)
                {
                    System.Diagnostics.Trace.WriteLine("Error: an error occurred while generating the querystring in pageload [PVASPX]: " + se.Message, _cat);
                    // The replacement exception drops the original message, so the trace line
                    // above is the only record of what failed to parse.
                    throw new Exception("An error while generating the querystring");    //Don't catch this exception, because attempting to populate the list with default values after this error would result in the caching of inaccurate values querystring.
                }


                // The control receives the filter and sort values before it is asked to bind its
                // grid.
                audit_bulkimports_searchresults.setForPrintingView(intFilterChosen, intFilterDateRange, strFilterDatabase, dateTB, intSortingChosen, intSortingOrder);
                audit_bulkimports_searchresults.dataBindBulkDataGrid();

                System.Diagnostics.Trace.WriteLine("DataGrid bound to data successfully [PVASPX]",_cat);

                // Reached only after binding succeeded; any earlier exception skips this line.
                strWindowPrint = "window.print();";

            }
            catch (Exception se)
            {
                // Catches both the rethrown query-string error and binding failures; the user sees
                // only the localized message, while the third argument goes to the trace.
                this.DisplayException(se,
                    StringsProvider1.GetString( "/common_auditing..ErrorOccuredWhileLoadingPageInfo"),
                    "During page load an exception was thrown while creating querystring and binding data");
                return;
            }
        }


        /// <summary>
        /// This method is used to display the user friendly message in the warning box - recommended to use base method for more consistent GUI
        /// </summary>
        /// <param name="se"></param>
        protected void DisplayException(System.Exception se, string strMessageToBeDisplayed, string strTitle)
        {
            try
            {
                // Only the trace line carries the title and the exception text; the page shows
                // just the friendly message.
                System.Diagnostics.Trace.WriteLine("Error: " + strTitle + " [PVASPX]: " + se.Message, _cat);

                // Reveals the error placeholder and fills its label with the localized text
                // supplied by the caller.
                phErrorMsg.Visible = true;
                lblErrorMsg.Text = strMessageToBeDisplayed;
            }
            catch (Exception se1)
            {
                // Errors while showing the message are swallowed after tracing, so the page still
                // renders.
                System.Diagnostics.Trace.WriteLine("Error: an error occurred while displaying error message [PVASPX]: " + se1.Message, _cat);
            }
        }
    }
}
