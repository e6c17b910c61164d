/*
 * Prints a filtered list of data-integrity audit entries. Page_Load reads up to twelve filter,
 * sorting, server and grouping values from the plain query string. Missing values default to -1,
 * an empty string or the current date. The values go to the search-results control, which binds
 * its grid, and only then is strWindowPrint set to the print call. Any exception ends in
 * DisplayException, which shows the error placeholder and leaves the print call unset.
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
    public class auditing_dataintegrity_printview : System.Web.UI.Page
    {
        private const string _cat = "auditDI";
        private const string _subcat = "PVASPX";

        protected HtmlHead Head1;
        protected HtmlForm form1;
        protected PlaceHolder phErrorMsg;
        protected Label lblErrorMsg;
        protected audit_dataintegrity_searchresults Audit_dataintegrity_searchresults1;
        
        protected void Page_Load(object sender, EventArgs e)
        {
            // Unlike the other parameters, the date defaults to the current moment, not to a
            // sentinel.
            DateTime trcdate = DateTime.Now;
            int filterChosen = -1;
            string trcevent = "";
            int filterDateRange = -1;
            int sortingChosen = -1, sortingOrder = -1;
            string strserver = "", strdatabase = "", strdatabaseuser = "", strorigin = "";
            string strAction = "", strGroupBy = "";

            try
            {
                #region Get Parameters
                // The date is parsed outside the inner try below. A bad date part therefore skips
                // the querystring trace line and goes straight to the outer catch.
                if (Request.QueryString["filterdateY"] != null && Request.QueryString["filterdateM"] != null && Request.QueryString["filterdateD"] != null)
                    trcdate = new DateTime(int.Parse(Request.QueryString["filterdateY"]), int.Parse(Request.QueryString["filterdateM"]), int.Parse(Request.QueryString["filterdateD"]));
                else
                    System.Diagnostics.Trace.WriteLine("Info: Date is not being passed [PVASPX] ", _cat);

                try
                {
                    // Each value is optional; only the integer ones can fail, when their text is
                    // not a valid int.
                    if (Request.QueryString["filterchosen"] != null)
                        filterChosen = int.Parse(Request.QueryString["filterchosen"]);
                    if (Request.QueryString["filterdaterange"] != null)
                        filterDateRange = int.Parse(Request.QueryString["filterdaterange"]);
                    if (Request.QueryString["filterevent"] != null)
                        trcevent = Request.QueryString["filterevent"];
                    if (Request.QueryString["filterdatabase"] != null)
                        strdatabase = Request.QueryString["filterdatabase"];
                    if (Request.QueryString["filterdatabaseuser"] != null)
                        strdatabaseuser = Request.QueryString["filterdatabaseuser"];
                    if (Request.QueryString["filteroriginatingfrom"] != null)
                        strorigin = Request.QueryString["filteroriginatingfrom"];
                    if (Request.QueryString["filteraction"] != null)
                        strAction = Request.QueryString["filteraction"];
                    if (Request.QueryString["sortingchosen"] != null)
                        sortingChosen = int.Parse(Request.QueryString["sortingchosen"]);
                    if (Request.QueryString["sortingorder"] != null)
                        sortingOrder = int.Parse(Request.QueryString["sortingorder"]);
                    // For a string value, ToString returns it unchanged, so server and groupby are
                    // read the same way as the other strings.
                    if (Request.QueryString["server"] != null)
                        strserver = Request.QueryString["server"].ToString();
                    if (Request.QueryString["groupby"] != null)
                        strGroupBy = Request.QueryString["groupby"].ToString();
                }
                catch (Exception se)
                {
                    // The cause is traced here, and a generic exception is rethrown for the outer
                    // catch to display.
                    System.Diagnostics.Trace.WriteLine("Error: an error occured while generating the querystring in pageload [PVASPX]: " + se.Message, _cat);
                    throw new Exception("An error while generating the querystring");
                }
                #endregion

                // Twelve positional arguments whose order differs from the order they were read;
                // for example, strAction comes before trcevent. The call must follow
                // setForPrintingView's parameter list exactly.
                Audit_dataintegrity_searchresults1.setForPrintingView(filterChosen, filterDateRange, strAction, trcevent, strdatabase, strdatabaseuser, trcdate, strorigin, sortingChosen, sortingOrder, strserver, strGroupBy);
                // Binding is requested only after the filters are set; the false argument is
                // passed through as is.
                Audit_dataintegrity_searchresults1.dataBindDataIntegrityDataGrid(false);
                System.Diagnostics.Trace.WriteLine("DataGrid bound to data successfully", _cat);
                // Set last, so it holds the print call only when binding completed without an
                // exception.
                strWindowPrint = "window.print();";
            }
            catch (Exception se)
            {
                DisplayException(se, "An error occured while loading the page information", "During page load an exception was thrown while creating querystring and binding data");
            }
        }

        /// <summary>
        /// Traces title and message under auditDI, shows the error placeholder and label, and
        /// swallows any failure of its own.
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
        /// Empty unless Page_Load finishes binding.
        /// </summary>
        public string strWindowPrint = "";
    }
}
