/*
 * Shows a printable version of the user audit trail. Filter, sort and grouping values are read
 * from the query string, passed to the embedded search results control and bound into its grid.
 * When all of this succeeds, strWindowPrint holds a window.print() call; any failure shows a
 * localized error and leaves it empty.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;

using BradaTro.Web.UserControls;

namespace BradaTro.Web
{
	public class auditing_useraudittrailprintview : System.Web.UI.Page
	{
		#region Constants
		private const string _subcat = "PVASPX";
		/// <summary>
		/// Trace category used by every message on this page.
		/// </summary>
		private string _cat = "auditUAT";
		#endregion

		#region Variables
		/// <summary>
		/// Stays empty unless Page_Load finishes without an exception; displayErrorMsg clears it
		/// again.
		/// </summary>
		public string strWindowPrint = "";
		#endregion

		#region Controls
		protected System.Web.UI.HtmlControls.HtmlHead Head1;
		protected System.Web.UI.HtmlControls.HtmlForm form1;
		protected System.Web.UI.WebControls.PlaceHolder phErrorMsg;
		protected System.Web.UI.WebControls.Label lblErrorMsg;
		protected System.Web.UI.WebControls.Label lblTitle;
		protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;
		protected audit_useraudittrail_searchresults Audit_useraudittrail_searchresults1;
		#endregion

		#region Page Initialization
		protected override void OnInit(EventArgs e)
		{
			StringsProvider1.BeginInit();
			StringsProvider1.EndInit();

			base.OnInit(e);
		}

		protected void Page_Load(object sender, System.EventArgs e)
		{
			// Defaults when a parameter is missing: the current date, -1 for numeric choices and
			// empty strings for text.
			DateTime filterdate		= DateTime.Now;
			int filterchosen		= -1;
			string filteraction		= "";
			int filterdaterange		= -1;
			string filteruser		= "";
			int sortchosen			= -1;
			int sortorder			= -1;
			string groupby			= "";
			try
			{
				// The date needs all three of Y, M and D; if any is missing, the current date
				// stays and only a trace line is written. A non-numeric part or an impossible day
				// throws and ends in the catch.
				if(Request.QueryString["filterdateY"] != null && Request.QueryString["filterdateM"] != null && Request.QueryString["filterdateD"] != null)
				{
					filterdate = new DateTime(int.Parse(Request.QueryString["filterdateY"]),int.Parse(Request.QueryString["filterdateM"]),int.Parse(Request.QueryString["filterdateD"]));
				}
				else
					System.Diagnostics.Trace.WriteLine("Info: Date is not being passed [PVASPX] ",_cat);
				if(Request.QueryString["filterchosen"] != null)
					filterchosen = int.Parse(Request.QueryString["filterchosen"]);
				if(Request.QueryString["filterdaterange"] != null)
					filterdaterange = int.Parse(Request.QueryString["filterdaterange"]);
				if(Request.QueryString["filteruser"] != null)
					filteruser = Request.QueryString["filteruser"];
				if(Request.QueryString["filteraction"] != null)
				{
					filteraction = Request.QueryString["filteraction"];
				}
				if(Request.QueryString["sortingchosen"] != null)
					sortchosen = int.Parse(Request.QueryString["sortingchosen"]);
				if(Request.QueryString["sortingorder"] != null)
					sortorder = int.Parse(Request.QueryString["sortingorder"]);
				if(Request.QueryString["groupby"] != null)
				{
					groupby = Request.QueryString["groupby"];
				}
				System.Diagnostics.Trace.WriteLine("All variables retreived from querystring",_cat);

				// The filters are set on the control before it binds its grid.
				this.Audit_useraudittrail_searchresults1.setForPrintingView(filterchosen, filterdaterange, filteraction, filteruser, filterdate,sortchosen, sortorder, groupby);
				this.Audit_useraudittrail_searchresults1.dataBindUserAuditTrailDataGrid(false);
				System.Diagnostics.Trace.WriteLine("DataGrid bound to data successfully",_cat);

				this.strWindowPrint = "window.print();";
			}
			catch(Exception err)
			{
				// Any parse, date or binding exception from the block above lands here.
				this.displayErrorMsg(StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileLoadingPageInfo"), err);
			}
		}
		#endregion

		#region Event Handlers
		#endregion

		#region Methods
		/// <summary>
		/// Wraps its own work in try so that a failure while reporting only produces a trace line.
		/// </summary>
		private void displayErrorMsg(string error, Exception ex)
		{
			try
			{
				System.Diagnostics.Trace.WriteLine("Error: exception from User Audit Trail Print Preview: " + ex.Message, _cat);
				phErrorMsg.Visible		= true;
				lblErrorMsg.Text		= error;
				strWindowPrint			= "";
			}
			catch(Exception err)
			{
				System.Diagnostics.Trace.WriteLine("Error: an error occured while displaying error message [PVASPX]: " + err.Message,_cat);
			}
		}
		#endregion
	}
}
