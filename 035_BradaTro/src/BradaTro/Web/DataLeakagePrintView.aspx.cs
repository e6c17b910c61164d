/*
 * Renders a printable view of the data leakage prevention results. Filter, sort and date settings
 * are rebuilt from the query string, passed to the search-results user control in print mode, and
 * the grid is bound once during Page_Load. Only after binding succeeds is strWindowPrint set to a
 * print call. If anything fails, the inline error placeholder shows a localized message instead
 * and the print script stays empty.
 */
namespace BradaTro.Web
{
    using System;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
    using System.Diagnostics;
    using LANDETRO.Common.Web.Localization;
    
    public class auditing_dataleakageprevention_printview : System.Web.UI.Page
    {
        private const string _cat = "auditDLP";
        private const string _subcat = "PVASPX";
        protected HtmlHead Head1;
        protected HtmlForm form1;
        protected PlaceHolder phErrorMsg;
        protected Label lblErrorMsg;
        protected Label lblDataLeakagePrevention;
        protected StringsProvider StringsProvider1;
        protected BradaTro.Web.UserControls.audit_dataleakageprevention_searchresults audit_dataleakageprevention_searchresults;
        /// <summary>
        /// Stays empty unless Page_Load binds the data without error, so the print call is produced
        /// only for a complete result.
        /// </summary>
        public string strWindowPrint = "";

        protected override void OnInit(EventArgs e)
        {
            try
            {
                this.StringsProvider1.BeginInit();
                this.StringsProvider1.EndInit();

                // base.OnInit runs only after both provider calls succeed, because it sits inside
                // the same try block.
                base.OnInit(e);
            }
            catch (Exception se)
            {
                System.Diagnostics.Trace.WriteLine("Error: While initialising page, Details: " + se.Message, _cat);
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            //if the querystrings are not passed then default dates will be passed
            //the mar6.audit.dataleakageprevention_searchresults class will deal with invalid dates
            //it won't display results if date is not provided
            DateTime datDate = DateTime.Now;

            //SearchResults constructor is expecting integers
            //so the querystrings need to be parsed as they are always of type string
            int intFilterChosen = -1;
            int intFilterAction = -1;
            int intFilterDateRange = -1;
            string strFilterUser = "";
            int intSortChosen = -1;
            int intSortOrder = -1;


            try
            {
                //if querystrings are incorrectly passed to this page, WriteLine to the logger
                //then just display a MessageBox on the page

                try
                {
                    // The date is built only when year, month and day are all present. A value
                    // such as filterdateM=13 makes the DateTime constructor throw, and a
                    // non-numeric part makes int.Parse throw. Either error lands in the catch
                    // below.
                    if (Request.QueryString["filterdateY"] != null && Request.QueryString["filterdateM"] != null && Request.QueryString["filterdateD"] != null)
                    {
                        datDate = new DateTime(
                            int.Parse(Request.QueryString["filterdateY"]),
                            int.Parse(Request.QueryString["filterdateM"]),
                            int.Parse(Request.QueryString["filterdateD"]));
                    }
                    else
                    {
                        System.Diagnostics.Trace.WriteLine("Info: Date is not being passed [PVASPX] ", _cat);
                    }

                    // Each of these parameters is optional. When one is absent, the -1 default (or
                    // an empty user) is kept and passed through to the control unchanged.
                    if (Request.QueryString["filterchosen"] != null)
                    {
                        intFilterChosen = int.Parse(Request.QueryString["filterchosen"]);
                    }

                    if (Request.QueryString["filterdaterange"] != null)
                    {
                        intFilterDateRange = int.Parse(Request.QueryString["filterdaterange"]);
                    }

                    if (Request.QueryString["filteruser"] != null)
                    {
                        strFilterUser = Request.QueryString["filteruser"];
                    }

                    if (Request.QueryString["filteraction"] != null)
                    {
                        intFilterAction = int.Parse(Request.QueryString["filteraction"]);
                    }

                    if (Request.QueryString["sortingchosen"] != null)
                    {
                        intSortChosen = int.Parse(Request.QueryString["sortingchosen"]);
                    }

                    if (Request.QueryString["sortingorder"] != null)
                    {
                        intSortOrder = int.Parse(Request.QueryString["sortingorder"]);
                    }
                }
                catch (Exception ee)
                {
                    System.Diagnostics.Trace.WriteLine("Error: an error occured while generating the querystring in pageload [PVASPX]: " + ee.Message, _cat);
                    // Rethrown as a generic exception so the outer catch shows the localized
                    // load-error message and skips the print script.
                    throw new Exception("An error while generating the querystring");
                }

                // The arguments are passed in a different order from the local declarations.
                // Filter action goes last, after the sort values.
                this.audit_dataleakageprevention_searchresults.setForPrintingView(
                    intFilterChosen, intFilterDateRange, strFilterUser, datDate, intSortChosen, intSortOrder, intFilterAction);

                this.audit_dataleakageprevention_searchresults.dataBindDataLeakagePreventionDataGrid();

                System.Diagnostics.Trace.WriteLine("DataGrid bound to data successfully [PVASPX]", _cat);

                strWindowPrint = "window.print();";
            }
            catch (Exception ee)
            {
                this.DisplayException(
                    ee,
                    this.StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingPageInfo"),
                    "During page load an exception was thrown while creating querystring and binding data");
            }
        }


        /// <summary>
        /// The page's own error display: traces the real message and reveals the error placeholder
        /// with the localized text.
        /// </summary>
        protected void DisplayException(Exception se, string strMessageToBeDisplayed, string strTitle)
        {
            try
            {
                System.Diagnostics.Trace.WriteLine("Error: " + strTitle + " [PVASPX]: " + se.Message, _cat);
                this.phErrorMsg.Visible = true;
                lblErrorMsg.Text = strMessageToBeDisplayed;
            }
            catch (Exception ee)
            {
                System.Diagnostics.Trace.WriteLine("Error: an error occured while displaying error message [PVASPX]: " + ee.Message, _cat);
            }
        }
    }
}
