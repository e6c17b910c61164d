/*
 * Prints a filtered user audit trail. Page_Load reads the date, filter, user, action, sorting and
 * grouping values from the plain query string and hands them to the search-results control, which
 * then binds its grid. strWindowPrint is set only at the end, and displayErrorMsg clears it on
 * failure, so a failed load leaves no print script.
 */
using System;
using System.Data.SqlClient;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Diagnostics;
using Mar5UI.UserControls;
using BradaTro.ConfigurationServices;
using BradaTro.Ada.Services;
using BradaTro.Ada.Security;

namespace Mar5UI.Pages
{
    public class auditing_useraudittrailprintview : System.Web.UI.Page
    {
        private string _cat = "auditUAT";
        private const string _subcat = "PVASPX";

        protected HtmlHead Head1;
        protected HtmlForm form1;
        protected PlaceHolder phErrorMsg;
        protected Label lblErrorMsg;
        protected audit_useraudittrail_searchresults Audit_useraudittrail_searchresults1;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Defaults for absent parameters: the current date, empty strings for action, user and
            // grouping, and -1 for every numeric choice.
            DateTime UATdate = DateTime.Now;
            int filterChosen = -1;
            string UAT_action = "";
            int filterDateRange = -1;
            string UAT_user = "";
            int sortingChosen = -1, sortingOrder = -1;
            string strGroupBy = "";

            try
            {
                #region Get Parameters

                // The date is used only when all three parts are present; otherwise the current
                // date stays and an info line is traced.
                if (Request.QueryString["filterdateY"] != null && Request.QueryString["filterdateM"] != null && Request.QueryString["filterdateD"] != null)
                    UATdate = new DateTime(int.Parse(Request.QueryString["filterdateY"]), int.Parse(Request.QueryString["filterdateM"]), int.Parse(Request.QueryString["filterdateD"]));
                else
                    System.Diagnostics.Trace.WriteLine("Info: Date is not being passed [PVASPX] ", _cat);
                // These reads have no inner try, so a non-integer value throws straight to the
                // outer catch and appears as the generic load error.
                if (Request.QueryString["filterchosen"] != null)
                    filterChosen = int.Parse(Request.QueryString["filterchosen"]);
                if (Request.QueryString["filterdaterange"] != null)
                    filterDateRange = int.Parse(Request.QueryString["filterdaterange"]);
                if (Request.QueryString["filteruser"] != null)
                    UAT_user = Request.QueryString["filteruser"];
                if (Request.QueryString["filteraction"] != null)
                    UAT_action = Request.QueryString["filteraction"];
                if (Request.QueryString["sortingchosen"] != null)
                    sortingChosen = int.Parse(Request.QueryString["sortingchosen"]);
                if (Request.QueryString["sortingorder"] != null)
                    sortingOrder = int.Parse(Request.QueryString["sortingorder"]);
                if (Request.QueryString["groupby"] != null)
                    strGroupBy = Request.QueryString["groupby"];
                #endregion

                System.Diagnostics.Trace.WriteLine("All variables retreived from querystring", _cat);

                //Now bind the data
                Audit_useraudittrail_searchresults1.setForPrintingView(filterChosen, filterDateRange, UAT_action, UAT_user, UATdate, sortingChosen, sortingOrder, strGroupBy);
                // Binding follows setForPrintingView, which receives the filters positionally with
                // action before user; the false argument is passed through as is.
                Audit_useraudittrail_searchresults1.dataBindUserAuditTrailDataGrid(false);
                System.Diagnostics.Trace.WriteLine("DataGrid bound to data successfully", _cat);
                // Reached only after binding completes, so the print call is set only for a full
                // result.
                strWindowPrint = "window.print();";
            }
            catch (Exception se)
            {
                displayErrorMsg("An error occured while loading the page information", se);
            }
        }
        /// <summary>
        /// Traces the exception under auditUAT, shows the error placeholder with the given text and
        /// clears the print script; its own failures are swallowed.
        /// </summary>
        private void displayErrorMsg(string error, Exception ex)
        {
            try
            {
                System.Diagnostics.Trace.WriteLine("Error: exception from User Audit Trail Print Preview: " + ex.Message, _cat);
                phErrorMsg.Visible = true;
                lblErrorMsg.Text = error; 
                // Clearing here keeps the print call empty whatever point of Page_Load failed.
                strWindowPrint = "";
            }
            catch (Exception sec)
            {
                System.Diagnostics.Trace.WriteLine("Error: an error occured while displaying error message [PVASPX]: " + sec.Message, _cat);
            }
        }
        /// <summary>
        /// Empty unless Page_Load finishes binding.
        /// </summary>
        public string strWindowPrint = "";
    }
}
