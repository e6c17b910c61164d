/*
 * Builds a printable view of data integrity search results. Page_Load reads filter and sort values
 * from the query string, hands them to the search results user control, and binds that control's
 * grid. Only after a successful bind does it set strWindowPrint to a script that opens the
 * browser's print dialog. Any failure goes to DisplayException, which traces it and shows a
 * localized message in the error placeholder. OnInit initializes the strings provider before the
 * base init, so localized text is ready by the time Page_Load needs it.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using BradaTro.Web.UserControls;
using BradaTro;

namespace BradaTro.Web
{
    public class auditing_dataintegrity_printview : System.Web.UI.Page
    {
        /// <summary>
        /// Trace category passed to every Trace.WriteLine call on this page; _subcat is embedded in
        /// the message text to tag where the message came from.
        /// </summary>
        private const string _cat = "auditDI";
        private const string _subcat = "PVASPX";
        /// <summary>
        /// Stays empty unless Page_Load gets through the bind, so whatever renders this value only
        /// receives a print call after the grid holds data.
        /// </summary>
        public string strWindowPrint = "";

        protected System.Web.UI.HtmlControls.HtmlHead Head1;
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected System.Web.UI.WebControls.PlaceHolder phErrorMsg;
        protected System.Web.UI.WebControls.Label lblErrorMsg;
        protected System.Web.UI.WebControls.Label lblDataIntegrity;
        protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;
        protected BradaTro.Web.UserControls.audit_dataintegrity_searchresults Audit_dataintegrity_searchresults1;


        protected override void OnInit(EventArgs e)
        {
            // Initialization errors are traced and swallowed; base.OnInit only runs once the
            // provider has initialized without throwing.
            try
            {
                ((System.ComponentModel.ISupportInitialize)this.StringsProvider1).BeginInit();
                ((System.ComponentModel.ISupportInitialize)this.StringsProvider1).EndInit();
                base.OnInit(e);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: While initialising page, Details: " + ex.Message, _cat);
            }
        }

        /// <summary>
        /// Reads the search filter from the query string, binds the data integrity
        /// search results and asks the browser to print them
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            // These are the values passed to the user control when a parameter is absent from the
            // query string: -1 for the numeric filters, empty strings for text, and the current
            // time for the date.
            DateTime dt = DateTime.Now;
            int ichosen = -1;
            string strAction = "";
            int iDateRange = -1;
            int iSortChosen = -1;
            int iOrder = -1;
            string strEvent = "";
            string strDatabase = "";
            string strDatabaseUser = "";
            string strOrigFrom = "";
            string strCurrServer = "";
            string strGroupBy = "";

            try
            {
                // Get the datetime
                if (Request.QueryString["filterdateY"] != null && Request.QueryString["filterdateM"] != null && Request.QueryString["filterdateD"] != null)
                {
                    // The date is used only when all three parts are present; a non-numeric or
                    // out-of-range part throws here, which skips the bind and lands in the outer
                    // catch.
                    dt = new DateTime(int.Parse(Request.QueryString["filterdateY"]), int.Parse(Request.QueryString["filterdateM"]), int.Parse(Request.QueryString["filterdateD"]));
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine("Info: Date is not being passed [" + _subcat + "] ",_cat);
                }

                // Get the individual elements of the querystring as well
                try
                {
                    // A parse failure in any numeric parameter, for example filterchosen=abc, is
                    // traced with its own message below and then rethrown as a generic exception,
                    // so the outer catch shows the localized error and strWindowPrint stays empty.
                    if (Request.QueryString["filterchosen"] != null)
                    {
                        ichosen = int.Parse(Request.QueryString["filterchosen"]);
                    }
                    if (Request.QueryString["filterdaterange"] != null)
                    {
                        iDateRange = int.Parse(Request.QueryString["filterdaterange"]);
                    }
                    if (Request.QueryString["filterevent"] != null)
                    {
                        strEvent = Request.QueryString["filterevent"];
                    }
                    if (Request.QueryString["filterdatabase"] != null)
                    {
                        strDatabase = Request.QueryString["filterdatabase"];
                    }
                    if (Request.QueryString["filterdatabaseuser"] != null)
                    {
                        strDatabaseUser = Request.QueryString["filterdatabaseuser"];
                    }
                    if (Request.QueryString["filteroriginatingfrom"] != null)
                    {
                        strOrigFrom = Request.QueryString["filteroriginatingfrom"];
                    }
                    if (Request.QueryString["filteraction"] != null)
                    {
                        strAction = Request.QueryString["filteraction"];
                    }
                    if (Request.QueryString["sortingchosen"] != null)
                    {
                        iSortChosen = int.Parse(Request.QueryString["sortingchosen"]);
                    }
                    if (Request.QueryString["sortingorder"] != null)
                    {
                        iOrder = int.Parse(Request.QueryString["sortingorder"]);
                    }
                    if (Request.QueryString["server"] != null)
                    {
                        strCurrServer = Request.QueryString["server"].ToString();
                    }
                    if (Request.QueryString["groupby"] != null)
                    {
                        strGroupBy = Request.QueryString["groupby"].ToString();
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Error: an error occured while generating the querystring in pageload [" + _subcat + "]: " + ex.Message, _cat);
                    throw new Exception("An error while generating the querystring");
                }

                // Assign the variables in the constructor of the user control
                Audit_dataintegrity_searchresults1.setForPrintingView(ichosen, iDateRange, strAction, strEvent, strDatabase, strDatabaseUser, dt, strOrigFrom, iSortChosen, iOrder, strCurrServer, strGroupBy);

                // Bind Data
                Audit_dataintegrity_searchresults1.dataBindDataIntegrityDataGrid(false);
                System.Diagnostics.Trace.WriteLine("DataGrid bound to data successfully"  , _cat);

                // after databinding, we need to tell the user print screen to appear
                strWindowPrint = "window.print();";
            }
            catch (Exception ex)
            {
                // Every failure from parsing, binding or the rethrown query string error ends
                // here, so the page still renders and shows an error instead of a print dialog.
                DisplayException(ex, this.StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingPageInfo"), "During page load an exception was thrown while creating querystring and binding data");
            }
        }

        /// <summary>
        /// Method to display exception message to the user
        /// </summary>
        /// <param name="se">Exception object</param>
        /// <param name="strMessageToBeDisplayed">Message to be displayed to the user</param>
        /// <param name="strTitle">Title of the message to be logged and traced</param>
        protected void DisplayException(Exception se, string strMessageToBeDisplayed, string strTitle)
        {
            // Errors raised while reporting an error are traced and swallowed, so this method
            // never throws back into Page_Load's catch block.
            try
            {
                System.Diagnostics.Trace.WriteLine("Error: " + strTitle + " [" + _subcat + "]: " + se.Message, _cat);
                phErrorMsg.Visible = true;
                lblErrorMsg.Text = strMessageToBeDisplayed;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: an error occured while displaying error message [" + _subcat + "]: " + ex.Message, _cat);
            }
        }
    }
}
