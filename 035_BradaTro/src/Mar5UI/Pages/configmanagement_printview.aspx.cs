/*
 * Builds a printable list of configuration-change audit entries from plain query-string filters.
 * Page_Load reads the date, filter, user, section and sorting values and hands them to the
 * search-results control, which then binds its grid. Only after that succeeds does it set
 * strWindowPrint to the print call. Any failure goes to DisplayException, which shows the error
 * placeholder and leaves strWindowPrint empty.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Mar5UI.UserControls;
using System.Diagnostics;
using BradaTro.ConfigurationServices;
using BradaTro.Ada.Security;

namespace Mar5UI.Pages
{
    public class auditing_configmanagement_printview : System.Web.UI.Page
    {
        private const string _cat = "auditCM";
        private const string _subcat = "PVASPX";

        protected HtmlHead Head1;
        protected HtmlForm form1;
        protected PlaceHolder phErrorMsg;
        protected Label lblErrorMsg;
        protected audit_configurationmanagement_searchresults Audit_configmanagement_searchresults1;
        
        protected void Page_Load(object sender, EventArgs e)
        {
            // Defaults for absent parameters: the current date, empty user and section, and -1 for
            // every numeric choice, so the control always receives a value.
            DateTime configDate = DateTime.Now;
            string configUser = "", configSection = "";
            int filterChosen = -1, configDateRange = -1, sortingChosen = -1, sortingOrder = -1;

            try
            {
                try
                {
                    // The date is used only when all three parts are present; if one is missing,
                    // the date stays at DateTime.Now and only an info line is traced. A part that
                    // is not an integer, or an impossible date such as month 13, throws here.
                    if (Request.QueryString["filterdateY"] != null && Request.QueryString["filterdateM"] != null && Request.QueryString["filterdateD"] != null)
                        configDate = new DateTime(int.Parse(Request.QueryString["filterdateY"]), int.Parse(Request.QueryString["filterdateM"]), int.Parse(Request.QueryString["filterdateD"]));
                    else
                        System.Diagnostics.Trace.WriteLine("Info: Date is not being passed [PVASPX] ", _cat);
                    if (Request.QueryString["filterchosen"] != null)
                        filterChosen = int.Parse(Request.QueryString["filterchosen"]);
                    if (Request.QueryString["filterdaterange"] != null)
                        configDateRange = int.Parse(Request.QueryString["filterdaterange"]);
                    if (Request.QueryString["filteruser"] != null)
                        configUser = Request.QueryString["filteruser"];
                    if (Request.QueryString["filtersection"] != null)
                        configSection = Request.QueryString["filtersection"];
                    if (Request.QueryString["sortingchosen"] != null)
                        sortingChosen = int.Parse(Request.QueryString["sortingchosen"]);
                    if (Request.QueryString["sortingorder"] != null)
                        sortingOrder = int.Parse(Request.QueryString["sortingorder"]);
                }
                catch (Exception se)
                {
                    // The parse error is traced with its message and replaced by a generic
                    // exception, which the outer catch turns into the on-page error.
                    System.Diagnostics.Trace.WriteLine("Error: an error occured while generating the querystring in pageload [PVASPX]: " + se.Message, _cat);
                    throw new Exception("An error while generating the querystring");
                }

                // Arguments are positional, so their order must match setForPrintingView; the
                // filters are handed over before the grid is asked to bind.
                Audit_configmanagement_searchresults1.setForPrintingView(filterChosen, configDateRange, configSection, configUser, configDate, sortingChosen, sortingOrder);
                Audit_configmanagement_searchresults1.dataBindRetentionDataGrid();
                System.Diagnostics.Trace.WriteLine("DataGrid bound to data successfully [PVASPX]", _cat);
                // Reached only when binding succeeded, so the print script is set only for a
                // complete result.
                strWindowPrint = "window.print();";
            }
            catch (Exception se)
            {
                DisplayException(se, "An error occured while loading the page information", "During page load an exception was thrown while creating querystring and binding data");
            }
        }

        /// <summary>
        /// Traces the title and exception message under the auditCM category, then shows phErrorMsg
        /// with the user-facing text. Its own failures are traced and swallowed, so it never throws
        /// back into Page_Load.
        /// </summary>
        protected void DisplayException(Exception se, string strMessageToBeDisplayed, string strTitle)
        {
            try
            {
                System.Diagnostics.Trace.WriteLine("Error: " + strTitle + " [PVASPX]: " + se.Message, _cat);
                phErrorMsg.Visible = true;
                lblErrorMsg.Text = strMessageToBeDisplayed;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: an error occured while displaying error message [PVASPX]: " + ex.Message, _cat);
            }
        }
        /// <summary>
        /// Stays empty unless Page_Load finishes binding.
        /// </summary>
        public string strWindowPrint = "";
    }
}
