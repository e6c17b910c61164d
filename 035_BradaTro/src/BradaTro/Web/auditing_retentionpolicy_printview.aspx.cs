/*
 * Builds a printable view of retention policy audit results from query-string parameters and asks
 * the browser to print it. Page_Load reads the date, filter, database, rule, sorting and order
 * values, hands them to the search results control, binds its grid, and then sets strWindowPrint
 * to the print script. Any failure along the way is traced and shown through DisplayException in
 * the error placeholder instead of the results.
 */
using System;
using System.Web.UI;

namespace BradaTro.Web
{
	/// <summary>
	/// Print view page
	/// </summary>
	public class auditing_retentionpolicy_printview : Page
	{
		private const string _cat = "auditRP";
		private const string _subcat = "PVASPX";

		protected System.Web.UI.HtmlControls.HtmlHead Head1;
		protected System.Web.UI.HtmlControls.HtmlForm form1;
		protected System.Web.UI.WebControls.PlaceHolder phErrorMsg;
		protected System.Web.UI.WebControls.Label lblErrorMsg;
		protected System.Web.UI.WebControls.Label lblTitle;
		protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;
		protected BradaTro.Web.UserControls.audit_retentionpolicy_searchresults audit_retentionpolicy_searchresults;

		/// <summary>
		/// Holds "window.print();" only after the grid has bound successfully; on any failure it
		/// stays empty.
		/// </summary>
		public string strWindowPrint = "";

		/// <summary>
		/// LoadPage
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void Page_Load(object sender, EventArgs e)
		{
			// These are the defaults passed on when a parameter is absent: the current date and
			// time, -1 for the numeric choices, and empty strings for database and rule.
			System.DateTime dt = DateTime.Now;
			int intChosenFilter = -1;
			int intChosenDateFilter = -1;
			string strChosenDatabase = "";
			string strChosenRule = "";
			int intChosenSorting = -1;
			int intChosenOrder = -1;

			try
			{
				try
				{
					// gettign the querystring from the url
				
					if (Request.QueryString["filterdateY"] != null
						&& Request.QueryString["filterdateM"] != null
						&& Request.QueryString["filterdateD"] != null
						)
					{
						dt = new System.DateTime(int.Parse(Request.QueryString["filterdateY"]), int.Parse(Request.QueryString["filterdateM"]), int.Parse(Request.QueryString["filterdateD"]));
					}
					else 
					{
						System.Diagnostics.Trace.WriteLine("Info: Date is not being passed [" + _subcat + "] ", _cat);
					}

					if (Request.QueryString["filterchosen"] != null)
					{
						intChosenFilter = int.Parse(Request.QueryString["filterchosen"]);
					}

					if (Request.QueryString["filterdaterange"] != null)
					{
						intChosenDateFilter = int.Parse(Request.QueryString["filterdaterange"]);
					}

					if (Request.QueryString["filterdatabase"] != null)
					{
						strChosenDatabase = Request.QueryString["filterdatabase"];
					}

					if (Request.QueryString["filterrule"] != null)
					{
						strChosenRule = Request.QueryString["filterrule"];
					}

					if (Request.QueryString["sortingchosen"] != null)
					{
						intChosenSorting = int.Parse(Request.QueryString["sortingchosen"]);
					}

					if (Request.QueryString["sortingorder"] != null)
					{
						intChosenOrder = int.Parse(Request.QueryString["sortingorder"]);
					}
				}
				catch (Exception ex)
				{
					// Any parse failure is traced with its message and replaced by a generic
					// exception, which the outer catch turns into the on-page error.
					System.Diagnostics.Trace.WriteLine("Error: an error occured while generating the querystring in pageload [" + _subcat + "]: " + ex.Message, _cat);
					throw new Exception("An error while generating the querystring");
				}

				// passing to the ascx the filterchosen
				this.audit_retentionpolicy_searchresults.setForPrintingView(intChosenFilter, 
					intChosenDateFilter, 
					strChosenDatabase,
					strChosenRule,
					dt, 
					intChosenSorting, 
					intChosenOrder);
				// binding the data to the datagrid
				this.audit_retentionpolicy_searchresults.dataBindRetentionDataGrid();

				System.Diagnostics.Trace.WriteLine("DataGrid bound to data successfully [" + _subcat + "]", _cat);

				//AUTOPRINT
				// Add Script to print page from this window
				strWindowPrint = "window.print();";
			}
			catch (Exception ex)
			{
				// The user sees only the fixed message; the original exception text goes to the
				// trace.
				this.DisplayException(ex, "An error occured while loading the page information", "During page load an exception was thrown while creating querystring and binding data");
			}
		}

		/// <summary>
		/// Method to create Exceptions while hiding the error message label
		/// </summary>
		/// <param name="se">The exception that was throw</param>
		/// <param name="strMessageToBeDisplayed">The message to be displayed</param>
		/// <param name="strTitle">The title of what happened</param>
		protected void DisplayException(Exception se, string strMessageToBeDisplayed, string strTitle)
		{
			try
			{
				System.Diagnostics.Trace.WriteLine("Error: " + strTitle + " [" + _subcat + "]: " + se.Message, _cat);
				// Failures while showing the error are traced and swallowed, so a broken display
				// does not escalate further.
				this.phErrorMsg.Visible = true;
				this.lblErrorMsg.Text = strMessageToBeDisplayed;
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Error: an error occured while displaying error message [" + _subcat + "]: " + ex.Message, _cat);
			}
		}

        protected override void OnInit(EventArgs e)
        {
            // The strings provider is initialized before base.OnInit runs.
            this.StringsProvider1.BeginInit();
            this.StringsProvider1.EndInit();
            base.OnInit(e);
        }

	}
}
