/*
 * Reads filter and sort settings from the query string, hands them to the embedded search results
 * control, binds its data grid and then sets a script string that calls the browser print dialog.
 * An absent parameter keeps its default, but a malformed one aborts loading and shows a localized
 * message in the error placeholder instead. strWindowPrint is set to window.print() only after
 * binding succeeds.
 */
using System;
using System.Web;
using System.Diagnostics;
using System.Security;
using System.Resources;
using System.Data;

using System.Drawing.Printing;

using LANDETRO.Common.Web.Localization;

using BradaTro.Web.UserControls;

namespace BradaTro.Web
{
	/// <summary>
	/// This page is shown to the user when the print button is pressed on
	/// the archived emails page, especially from Audit Archived Mailbox.
	/// 
	/// The filter and sorting parameters are passed thru the query string. 
	/// </summary>
	public partial class auditing_archivedemails_printview : System.Web.UI.Page
	{
        /// <summary>
        /// Category tag passed to every Trace.WriteLine in this page, so its trace output can be
        /// filtered.
        /// </summary>
        private const string _cat = "auditAE";
        private const string _subcat = "PVASPX";

        protected override void OnInit(EventArgs e)
        {

            // Wrapping base.OnInit means an exception during initialisation is traced and
            // swallowed, and the page continues loading.
            try
            {
                ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
                ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
                base.OnInit(e);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: While initialising page, Details: " + ex.Message, _cat);
            }
        }

		/// <summary>
		/// Page_Load is called whenever a page is loaded.
		/// 
		/// On this method, the querystring is parsed and then passed
		/// to the audit_archivedemails_searchresults control which handles
		/// data binding of data thru a datagrid.
        /// 
        /// Javascript function print() is then called from the initialization
        /// function.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void Page_Load(object sender, EventArgs e)
		{

            // Defaults used when a parameter is absent: the current date and time, -1 for each
            // numeric choice, and an empty database name.
            DateTime filterdate = DateTime.Now;
            int filterchosen = -1;
            int filterdaterange = -1;
            string filterdatabase = "";
            int sortingchosen = -1;
            int sortingorder = -1;


            try
            {
                // Any parse failure is traced here and rethrown as a generic exception, which the
                // outer catch turns into the on-page error.
                try
                {
                    //filter date
                    if (Request.QueryString["filterdateY"] != null &&
                        Request.QueryString["filterdateM"] != null &&
                        Request.QueryString["filterdateD"] != null)
                    {
                        // All three parts are required. Int32.Parse throws FormatException on
                        // non-numeric text, and an invalid combination such as month 13 makes the
                        // DateTime constructor throw ArgumentOutOfRangeException.
                        filterdate = new DateTime(Int32.Parse(Request.QueryString["filterdateY"]),
                                Int32.Parse(Request.QueryString["filterdateM"]),
                                Int32.Parse(Request.QueryString["filterdateD"]));
                    }
                    else
                    {
                        // With any date part missing, filterdate keeps DateTime.Now, including its
                        // time of day.
                        System.Diagnostics.Trace.WriteLine("Info: Date is not being passed [PVASPX] ", _cat);
                    }

                    if (Request.QueryString["filterchosen"] != null)
                    {
                        filterchosen = Int32.Parse(Request.QueryString["filterchosen"]);
                    }
                    if (Request.QueryString["filterdaterange"] != null)
                    {
                        filterdaterange = Int32.Parse(Request.QueryString["filterdaterange"]);
                    }
                    if (Request.QueryString["filterdatabase"] != null)
                    {
                        // Taken as raw text, with no parsing or checks.
                        filterdatabase = Request.QueryString["filterdatabase"];
                    }
                    if (Request.QueryString["sortingchosen"] != null)
                    {
                        sortingchosen = Int32.Parse(Request.QueryString["sortingchosen"]);
                    }
                    if (Request.QueryString["sortingorder"] != null)
                    {
                        sortingorder = Int32.Parse(Request.QueryString["sortingorder"]);
                    }

                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Error: an error occurred while generating the querystring in pageload [PVASPX]: " + ex.Message,
                        _cat);
                    // Only the trace keeps the original exception message; the rethrown exception
                    // carries a fixed text.
                    throw new Exception("An error while generating the querystring");
                }

                // The parsed values go to the control before its grid is bound on the next step.
                audit_archivedemails_searchresults.setForPrintingView(
                    filterchosen,
                    filterdaterange,
                    filterdatabase,
                    filterdate,
                    sortingchosen,
                    sortingorder);

                
                
                audit_archivedemails_searchresults.dataBindArchivedEmailsDataGrid();
                System.Diagnostics.Trace.WriteLine("DataGrid bound to data successfully [PVASPX]", _cat);
                
                // Reached only when parsing and binding both succeed; after any exception this
                // field keeps its empty initial value.
                strWindowPrint = "window.print();";
            }
            catch (Exception ex)
            {
                // The user sees the localized string for this key, while the title argument goes
                // only to the trace.
                DisplayException(ex,
  StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingPageInfo"),
                    "During page load an exception was thrown while creating querystring and binding data");
            }
            

		}

        /// <summary>
        /// Holds the Javascript function print() to be called
        /// in the window loading event.
        /// </summary>
        public string strWindowPrint = "";

        #region root exception
        /// <summary>
        /// Traces the title with the exception message, then makes phErrorMsg visible and puts the
        /// given text in lblErrorMsg.
        /// </summary>
        protected void DisplayException(Exception se, string strMessageToBeDisplayed, string strTitle)
        {
            try {
                System.Diagnostics.Trace.WriteLine("Error: " + strTitle + " [PVASPX]: " + se.Message,
    _cat);
                this.phErrorMsg.Visible = true;
                this.lblErrorMsg.Text = strMessageToBeDisplayed;
            }catch(Exception ex){
                // A failure while showing the error is only traced, so it does not propagate out
                // of Page_Load.
                System.Diagnostics.Trace.WriteLine("Error: an error occurred while displaying error message [PVASPX]: " + ex.Message,
                   _cat);
            }
        }
        #endregion
    }

	

}
