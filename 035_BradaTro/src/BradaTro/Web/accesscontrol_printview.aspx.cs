/*
 * Prints a filtered access control audit grid. Page_Load reads the filter and sort values from the
 * query string, passes them to the search results control with setForPrintingView, and then calls
 * dataBindAccessControlGrid. When both succeed, strWindowPrint is set to the print script. On any
 * failure it stays empty and the error placeholder shows a localized message instead.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Security.Permissions;
using LANDETRO.Common.Web.Localization;
using System.Diagnostics;

using BradaTro.Store;

namespace BradaTro.Web
{
    public class auditing_accesscontrol_printview : Page
    {
        private const string _cat = "auditAC";
        private const string _subcat = "PVASPX";

        protected HtmlHead Head1;
        protected HtmlForm form1;
        protected PlaceHolder phErrorMsg;
        protected Label lblErrorMsg;
        protected Label lblAccessControl;
        protected StringsProvider StringsProvider1;
        protected BradaTro.Web.UserControls.audit_accesscontrol_searchresults audit_accesscontrol_searchresults;

        /// <summary>
        /// Holds "window.print();" only after the grid was bound; it stays empty when loading
        /// failed.
        /// </summary>
        public string strWindowPrint = "";

        #region Methods

        /// <summary>
        /// StringsProvider1 is initialised before base.OnInit; an exception here is only traced,
        /// and base.OnInit is then skipped.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            try
            {
                ((System.ComponentModel.ISupportInitialize)StringsProvider1).BeginInit();
                ((System.ComponentModel.ISupportInitialize)StringsProvider1).EndInit();
                base.OnInit(e);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: While initialising page, Details: " + ex.Message , _cat );
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Defaults for absent parameters: today's date, -1 for the numeric filters and sort
            // choices, and empty strings for the user names.
            DateTime filterDate = DateTime.Now;
            int filterChosen = -1;
            int filterDateRange = -1;
            int filterPermission = -1;
            string filterAffectedUser = "";
            string filterConfigUser = "";
            int sortingChosen = -1;
            int sortingOrder = -1;

            try
            {
                try
                {
                    // The date replaces today's only when year, month and day are all present; a
                    // partial date is ignored and traced.
                    if (Request.QueryString["filterdateY"] != null && Request.QueryString["filterdateM"] != null && Request.QueryString["filterdateD"] != null)
                    {
                        // A non-numeric part or an impossible date, such as month 13, throws, and
                        // the catch below turns that into a generic exception.
                        filterDate = new DateTime(int.Parse(Request.QueryString["filterdateY"]), int.Parse(Request.QueryString["filterdateM"]), int.Parse(Request.QueryString["filterdateD"]));
                    }
                    else
                    {
                        System.Diagnostics.Trace.WriteLine("Info: Date is not being passed [" + _subcat + "] ", _cat);
                    }
                    if (Request.QueryString["filterchosen"] != null)
                    {
                        filterChosen = int.Parse(Request.QueryString["filterchosen"]);
                    }
                    if (Request.QueryString["filterpermission"] != null)
                    {
                        filterPermission = int.Parse(Request.QueryString["filterpermission"]);
                    }
                    if (Request.QueryString["filterdaterange"] != null)
                    {
                        filterDateRange = int.Parse(Request.QueryString["filterdaterange"]);
                    }
                    if (Request.QueryString["filteraffecteduser"] != null)
                    {
                        // User name filters are passed on as given, without parsing.
                        filterAffectedUser = Request.QueryString["filteraffecteduser"];
                    }
                    if (Request.QueryString["filterconfiguser"] != null)
                    {
                        filterConfigUser = Request.QueryString["filterconfiguser"];
                    }
                    if (Request.QueryString["sortingchosen"] != null)
                    {
                        sortingChosen = int.Parse(Request.QueryString["sortingchosen"]);
                    }
                    if (Request.QueryString["sortingorder"] != null)
                    {
                        sortingOrder = int.Parse(Request.QueryString["sortingorder"]);
                    }
                }
                catch (Exception generateEx)
                {
                    System.Diagnostics.Trace.WriteLine("Error: an error occurred while generating the querystring in pageload [" + _subcat + "]: " + generateEx.Message, _cat);
                    // The parse error is traced here; the rethrown exception reaches the outer
                    // catch, which shows the page loading error text.
                    throw new Exception("An error while generating the querystring");
                }

                audit_accesscontrol_searchresults.setForPrintingView(filterChosen, filterDateRange, filterConfigUser, filterAffectedUser, filterPermission, filterDate, sortingChosen, sortingOrder);

                audit_accesscontrol_searchresults.dataBindAccessControlGrid();

                System.Diagnostics.Trace.WriteLine("DataGrid bound to data successfully [" + _subcat + "]" , _cat);

                strWindowPrint = @"window.print();";
            }
            catch (Exception pageLoadEx)
            {
                DisplayException(pageLoadEx, StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingPageInfo"), "During page load an exception was thrown while creating querystring and binding data");
            }
        }

        #endregion

        /// <summary>
        /// Traces the title and the exception message and reveals phErrorMsg with the given text; a
        /// failure while doing so is only traced.
        /// </summary>
        protected void DisplayException(Exception se, string strMessageToBeDisplayed, string strTitle)
        {
            try
            {
                System.Diagnostics.Trace.WriteLine("Error: " + strTitle + " [" + _subcat + "]: " + se.Message , _cat );

                phErrorMsg.Visible = true;
                lblErrorMsg.Text = strMessageToBeDisplayed;
            }
            catch (Exception exceptionThrown)
            {
                System.Diagnostics.Trace.WriteLine("Error: an error occurred while displaying error message [" + _subcat + "]: " + exceptionThrown.Message , _cat );
            }
        }
    }
}
