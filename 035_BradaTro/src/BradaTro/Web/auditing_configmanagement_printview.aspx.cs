namespace BradaTro.Web
{
    using System;
    using System.Data;
    using System.Security.Principal;
    using System.Web;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    using System.Text;
    using System.Diagnostics;

    using LANDETRO.Common.Web.Localization;

    using BradaTro.Web.UserControls;
    using BradaTro.Ada.Security;
    using BradaTro.CS;

    /// <summary>
    /// This class represents the print view file of the configMan audits. It inherits
    /// from the page class. This class is responsible for handling the data 
    /// bound to this print view.
    /// </summary>
    public partial class auditing_configmanagement_printview : System.Web.UI.Page
    {
        #region Private Fields

        private const string _cat = "auditCM";
        private const string _subcat = "PVASPX";
        
        #endregion
        
        #region Public Fields
        
        //print command
        public string strWindowPrint = "";
        
        #endregion
        
        #region Page Events

        /// <summary>
        /// This is a page Init method and it initializes the global strings provider
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            try
            {
                // Initialise the StringsProvider instance.
                ((System.ComponentModel.ISupportInitialize)StringsProvider1).BeginInit();
                ((System.ComponentModel.ISupportInitialize)StringsProvider1).EndInit();

                base.OnInit(e);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: While initialising page, Details: " + ex.Message, _cat);
            }
        }

        /// <summary>
        /// This is a page load method; It gets the data from the querystring parameters
        /// and binds them to the control that is used to display the data retention re-
        /// ports data grids
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            //initialise the sorting query string 
            DateTime filterdate = DateTime.Now;
            string filteruser = "";
            string filtersection = "";
            // A value of -1 means the parameter was not given.
            int filterchosen = -1;
            int filterdaterange = -1;
            int sortingchosen = -1;
            int sortingorder = -1;
            try
            {
                try
                {
                    // All three date parts are required. Otherwise the filter date stays as now.
                    if ((Request.QueryString["filterdateY"] != null && Request.QueryString["filterdateM"] != null && Request.QueryString["filterdateD"] != null))
                    {
                        // Values that do not parse, or that make an impossible date such as month
                        // 13, throw. The inner catch turns this into one generic error.
                        filterdate = new DateTime(Int32.Parse(Request.QueryString["filterdateY"]), Int32.Parse(Request.QueryString["filterdateM"]), Int32.Parse(Request.QueryString["filterdateD"]));
                    }
                    else
                    {
                        System.Diagnostics.Trace.WriteLine("Info: Date is not being passed [PVASPX] ", _cat);
                    }

                    if (Request.QueryString["filterchosen"] != null)
                    { filterchosen = int.Parse(Request.QueryString["filterchosen"]); }
                    
                    if (Request.QueryString["filterdaterange"] != null)
                    { filterdaterange = int.Parse(Request.QueryString["filterdaterange"]); }
                    
                    if (Request.QueryString["filteruser"] != null)
                    { filteruser = Request.QueryString["filteruser"]; }
                    
                    if (Request.QueryString["filtersection"] != null)
                    { filtersection = Request.QueryString["filtersection"]; }
                    
                    if (Request.QueryString["sortingchosen"] != null)
                    { sortingchosen = int.Parse(Request.QueryString["sortingchosen"]); }
                    
                    if (Request.QueryString["sortingorder"] != null)
                    { sortingorder = int.Parse(Request.QueryString["sortingorder"]); }

                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Error: an error occured while generating the querystring in pageload [PVASPX]: " + ex.Message, _cat);
                    // The original exception is not kept. Only its message was written to the
                    // trace above.
                    throw new Exception("An error while generating the querystring");
                }


                // The filters have to be set before the grid is bound.
                Audit_configmanagement_searchresults1.setForPrintingView(filterchosen, filterdaterange, filtersection, filteruser, filterdate, sortingchosen, sortingorder);

                Audit_configmanagement_searchresults1.dataBindRetentionDataGrid();
                
                System.Diagnostics.Trace.WriteLine("DataGrid bound to data successfully [PVASPX]", _cat);
                
                // Set only after a successful bind, so the browser opens the print dialog only
                // when data loaded.
                strWindowPrint = "window.print();";
            }
            catch (Exception ex)
            {
                // Shows a localized message in the page. Technical details go only to the trace.
                DisplayException(ex, this.StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingPageInfo"), "During page load an exception was thrown while creating querystring and binding data");

            }


        }

        /// <summary>
        /// A method that displays an exception in the form of label control in the html page.
        /// this label is invisible by default.
        /// </summary>
        protected void DisplayException(Exception se, string strMessageToBeDisplayed, string strTitle)
        {
            try
            {
                System.Diagnostics.Trace.WriteLine("Error: " + strTitle + " [PVASPX]: " + se.Message, _cat);

                // The error area starts hidden and is revealed only here.
                phErrorMsg.Visible = true;
                lblErrorMsg.Text = strMessageToBeDisplayed;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: an error occured while displaying error message [PVASPX]: " + ex.Message, _cat);
            }
        }


        #endregion //  Page Events
    }
}
