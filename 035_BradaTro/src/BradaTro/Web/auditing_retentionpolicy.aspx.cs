/*
 * Hosts the retention policy search results control inside a ViewMaster master page and decides
 * when that control binds its grid. OnInit initialises the two string providers, subscribes to the
 * control's Exception event, hands the master to the control and subscribes to the master's Action
 * event. Later Load and Refresh actions from the master rebind the grid. Errors are traced under
 * the _cat category and shown to the user through the master, with a localized message when they
 * come from this page.
 */
namespace BradaTro.Web
{
	using System;
	using System.ComponentModel;
	using System.Data;
	using System.Drawing;
	using System.Web;
	using System.Web.SessionState;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	public class auditing_retentionpolicy : System.Web.UI.Page
	{
		/// <summary>
		/// Trace category passed to every Trace.WriteLine call in this page.
		/// </summary>
		const string _cat="auditRP";
		const string _subcat="ASPX";

		protected System.Web.UI.WebControls.Image imgTop;
		protected System.Web.UI.WebControls.Label lblTitle;
		protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;
		protected System.Web.UI.WebControls.Label lblDescription;
		protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider2;
		protected BradaTro.Web.UserControls.audit_retentionpolicy_searchresults audit_retentionpolicy_searchresults;

		#region UI methods

		/// <summary>
		/// Delegates to the master page and returns an empty string when Master is not a
		/// ViewMaster. The request start and end script methods below follow the same pattern.
		/// </summary>
		protected string GetHideWarningScript()
		{
			ViewMaster vm = this.Master as ViewMaster;
			if (vm != null)
			{
				return vm.GetHideWarningScript();
			}

			return "";
		}

		protected string GetRequestStartScript()
		{
			ViewMaster vm = this.Master as ViewMaster;
			if (vm != null)
			{
				return vm.GetRequestStartScript();
			}

			return "";
		}

		protected string GetRequestEndScript()
		{
			ViewMaster vm = this.Master as ViewMaster;
			if (vm != null)
			{
				return vm.GetRequestEndScript();
			}

			return "";
		}

		#endregion

		/// <summary>
		/// Data binding does not happen here. It is driven by the master's Action event, which
		/// vm_Action handles.
		/// </summary>
		protected void Page_Load(object sender, EventArgs e)
		{
		}

		#region Web Form Designer generated code

		/// <summary>
		/// The inner catches trace the cause and throw a new exception. The outer catch turns that,
		/// or any other wiring failure, into a localized error message. base.OnInit sits outside
		/// the try, so it runs whether or not wiring succeeded.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			try
			{
				((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
				((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
				((System.ComponentModel.ISupportInitialize)(this.StringsProvider2)).BeginInit();
				((System.ComponentModel.ISupportInitialize)(this.StringsProvider2)).EndInit();
				try
				{
					// Routes exceptions raised by the control to
					// retentionpolicy_searchresults_Exception.
					this.audit_retentionpolicy_searchresults.Exception += new BradaTro.Web.UserControls.audit_retentionpolicy_searchresults.ExceptionHandler(retentionpolicy_searchresults_Exception);
				}
				catch (Exception exceptionAssociatingHandler)
				{
					System.Diagnostics.Trace.WriteLine("Error: an error occured while associating accesscontrol_searchresults excpection handler [ASPX]: " + exceptionAssociatingHandler.Message, _cat);
					throw new Exception("Error occured while associating accesscontrol_searchresults excpection handler");
				}
				
				//This event happends when the page loads, the user clicks the refresh button or clicks on the DataGrid to another page
				ViewMaster vm = this.Master as ViewMaster;
				// The control receives the master even when the cast gave null; only the Action
				// subscription checks for null.
				this.audit_retentionpolicy_searchresults.vm = vm;
				try
				{
					if (vm != null)
					{
						vm.Action += new ViewMaster.ActionHandler(vm_Action);
					}
				}
				catch (Exception exceptionAssigningHandler)
				{
					System.Diagnostics.Trace.WriteLine("Error: an error occured while associating action handler [ASPX]: " + exceptionAssigningHandler.Message, _cat);
					throw new Exception("Error occured while associating action handler");
					
				}

			}
			catch (Exception firstException)
			{
				// StringsProvider1 supplies the user-facing text. The technical message reaches
				// only the trace, through DisplayException.
				this.DisplayException(firstException, this.StringsProvider1.GetString("/common_auditing..ErrorOccuredWhileInitialisingPage"), "an error occured in initialization");
			}
			base.OnInit(e);
		}

		#endregion

		#region Event handling methods

		/// <summary>
		/// Load and Refresh are handled the same way, by rebinding the control's grid. Any other
		/// action value is ignored. Binding failures are shown to the user instead of leaving the
		/// event handler.
		/// </summary>
		private void vm_Action(object sender, ViewMaster.PageAction action)
		{
			try
			{
				//depending on the action requested by the user or by the normal flow of the application (page load for instance) we'll do something here:
				switch (action)
				{
					case ViewMaster.PageAction.Load:
						//handle first load
						this.audit_retentionpolicy_searchresults.dataBindRetentionDataGrid();
						System.Diagnostics.Trace.WriteLine("Page Load: Data successfully retrieved from ASPX and bound to datagrid [ASPX]", _cat);
						break;
					case ViewMaster.PageAction.Refresh:
						//handle page refresh
						//get the data from the handlers and fill in the results:
						this.audit_retentionpolicy_searchresults.dataBindRetentionDataGrid();
						System.Diagnostics.Trace.WriteLine("Page Refresh: Data successfully retrieved from ASPX and bound to datagrid [ASPX]", _cat);
						break;
				}
			}
			catch(Exception e)
			{
				this.DisplayException(e, this.StringsProvider1.GetString("/common_auditing..ErrorOccuredDuringDataBinding"), "an error occured while binding data to datagrid");
			}
		}
		
		/// <summary>
		/// Unlike DisplayException, this passes the control's original exception to the master. The
		/// master's script for it is attached to the control, and the master also displays it.
		/// Without a ViewMaster master the exception is only traced. Failures while handling are
		/// traced and swallowed, so nothing escapes the handler.
		/// </summary>
		private void retentionpolicy_searchresults_Exception(object sender, Exception se)
		{
			//This event happens when the user control raises an Exception
			try
			{
				System.Diagnostics.Trace.WriteLine("Error: In the user control [ASPX]: " + se.Message, _cat);
				ViewMaster aMasterPage = this.Master as ViewMaster;
				if (aMasterPage != null)
				{
					string exceptionMessage = aMasterPage.GetDisplayExceptionScript(se);
					this.audit_retentionpolicy_searchresults.AttachClientScript(exceptionMessage);
					aMasterPage.DisplayException(se);
				}
			}
			catch (Exception exceptionDisplayingHandling)
			{
				System.Diagnostics.Trace.WriteLine("Error: an error occured while handling an exception [ASPX]: " + exceptionDisplayingHandling.Message, _cat);
			}
		}

		#endregion

		#region Utils

		///<summary>
		///This method displays any exceptions handled.
		///</summary>
		/// <param name="se">The System.Exception that will be written in the error log</param>
		/// <param name="strMessageToBeDisplayed">Message of what went wrong.</param>
		/// <param name="strTitle">Title used for displaying the error in the error log</param>
		protected void DisplayException(Exception se, string strMessageToBeDisplayed, string strTitle)
		{
			// The user sees only strMessageToBeDisplayed, wrapped in a new exception. The message
			// of se goes to the trace alone. Failures here are traced and swallowed.
			try
			{
				System.Diagnostics.Trace.WriteLine("Error: "+strTitle+" [ASPX]: " + se.Message, _cat);
				ViewMaster aMasterPage = this.Master as ViewMaster;
				if (aMasterPage != null)
				{
					aMasterPage.DisplayException(new Exception(strMessageToBeDisplayed));
				}
			}
			catch (Exception exceptionDisplayingHandling)
			{
				System.Diagnostics.Trace.WriteLine("Error: an error occured while displaying error message [ASPX]: " + exceptionDisplayingHandling.Message, _cat);
			}
		}

		#endregion
	}
}
