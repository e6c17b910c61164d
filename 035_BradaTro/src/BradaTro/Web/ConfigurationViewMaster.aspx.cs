/*
 * Master page for the configuration screens. It owns the Save and Cancel buttons, the string
 * provider and a settings object that is built on first use. Save and Cancel clicks become
 * SavePressed and CancelPressed events, which content pages subscribe to. Content pages reach the
 * master through Master and call its helpers to show warnings, messages and exceptions. Each
 * Display method registers startup script on the page, and the matching Get*Script method returns
 * the same script text for callers to place themselves. Before a message is wrapped in a quoted
 * JavaScript call, it is HTML-encoded and its double quotes become single quotes.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using BradaTro.Web;

namespace BradaTro.Web
{
	/// <summary>
	///		Summary description for ConfigurationViewMaster.
	/// </summary>
	public class ConfigurationViewMaster : System.Web.UI.MasterPage
	{
		protected System.Web.UI.HtmlControls.HtmlForm form1;
		protected System.Web.UI.WebControls.ContentPlaceHolder plhImage;
		protected System.Web.UI.WebControls.ContentPlaceHolder plhTitle;
		protected System.Web.UI.WebControls.Button butSave;
		protected System.Web.UI.WebControls.Button butCancel;
		protected System.Web.UI.WebControls.ContentPlaceHolder plhDescription;
		protected System.Web.UI.WebControls.ContentPlaceHolder plhContent;
		protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;

		// Will be fired when the user wants to save.
		public event SaveButtonPressedEventHandler SavePressed;

		// Will be fired when the user wants to cancel.
		public event CancelButtonPressedEventHandler CancelPressed;

		/// <summary>
		/// Called when the save button is clicked.
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnSavePressed(System.EventArgs e)
		{
			// Nothing is raised when no content page has subscribed, and the sender passed on is
			// the master, not the button.
			if (SavePressed != null)
				SavePressed(this, e);
		}

		/// <summary>
		/// Save button event handler.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void butSave_Click(object sender, System.EventArgs e)
		{
			OnSavePressed(e);
		}

		/// <summary>
		/// Called when the cancel button is pressed.
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnCancelPressed(System.EventArgs e)
		{
			if (CancelPressed != null)
				CancelPressed(this, e);
		}

		/// <summary>
		/// Cancel button evenHandler
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void butCancel_Click(object sender, System.EventArgs e)
		{
			OnCancelPressed(e);
		}

		/// <summary>
		/// Initialize
		/// </summary>
		/// <param name="e"></param>
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			this.Load += new System.EventHandler(this.ConfigurationViewMaster_Load);
			// Hook up the locally defined handlers.
			butCancel.Attributes.Add("onclick","window.location = window.location;return false;");

			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
			
			// The Load handler and the cancel button's client script are set up before base
			// initialisation. The cancel script reloads the current URL in the browser and returns
			// false, so the click does not submit the form.
			base.OnInit(e);
		}

		/// <summary>
		/// Backing field for settings. It stays null until the property is first read, so a page
		/// that never touches settings builds no helper.
		/// </summary>
		private global::CSHelper _localSettings = null;

		/// <summary>
		/// Settings object used to share settings between every page in the config tool.
		/// </summary>
		public global::CSHelper settings
		{
			get
			{
				// The object is created on first read from the current request context and then
				// reused for the rest of this master instance, so calls within one request share
				// it.
				if (_localSettings == null)
				{
					_localSettings = new global::CSHelper(this.Context);
				}

				return _localSettings;
			}
		}

#region buttonsHandlers
		private void ConfigurationViewMaster_Load(object sender, System.EventArgs e)
		{
			string resizeJavaScript = "ResizeContentDiv();";
			string s = string.Format(resizeJavaScript);
			// Asks the browser to run ResizeContentDiv once the page has loaded. With a fixed type
			// and key, repeated registration in one request emits the script only once.
			this.Page.ClientScript.RegisterStartupScript(typeof(string),"resize" ,s,true);
		}

#endregion

#region messageHandlers
		public void DisplayWarningMessage(string message)
		{
			// The script is registered under the key "warning", so only the first warning
			// registered during a request is emitted. ClientScriptManager ignores later calls with
			// the same type and key.
			this.Page.ClientScript.RegisterStartupScript(typeof(string),"warning" ,GetDisplayWarningScript(message),true);
		}

		private string GetExceptionText(Exception se)
		{
			LANDETRO.Common.LocalizedException le = se as LANDETRO.Common.LocalizedException;
			string messagetodisplay = "";

			// Check for a localised exception.
			if (le != null)
			{
				// Return the formatted message.
				string format = StringsProvider1.GetString(this, "ErrorFormat");
				// A localised exception uses the ErrorFormat string, with {0} as the event log ID
				// and {1} as the localised text. Any other exception falls back to
				// ErrorUnknownFormat, with its Message as {0}.
				messagetodisplay = string.Format(format, le.GetMessageEventLogID(), le.GetLocalizedMessage());		
			}
			else
			{
				string format = StringsProvider1.GetString(this, "ErrorUnknownFormat");
				messagetodisplay = string.Format(format, se.Message); 
			}
			return messagetodisplay;

		}

		public void DisplayException(Exception se)
		{
			DisplayWarningMessage(GetExceptionText(se));
		}

		public string GetDisplayExceptionScript( Exception se )
		{
			// Returns the script text without registering it, for callers that emit it themselves.
			return GetDisplayWarningScript( GetExceptionText( se ) );
		}

		public string GetDisplayWarningScript(string message)
		{
			string warning = "DisplayWarning(\"{0}\");";
			// Encoding runs first, then line breaks become <br/> and carriage returns are dropped.
			// For example, "Bad\r\nport" becomes DisplayWarning("Bad<br/>port");.
			return string.Format(warning,System.Web.HttpUtility.HtmlEncode(message).Replace('"','\'').Replace("\n", "<br/>").Replace("\r",""));
		}

		public string GetHideWarningScript()
		{
			return string.Format("HideWarning();");
		}

		public string GetDisplayMessageScript(string message)
		{
			string warning = "DisplayMessage(\"{0}\");";
			return string.Format(warning,System.Web.HttpUtility.HtmlEncode(message).Replace('"','\''));
		}

		public string GetDisplayMessageScript(string message, string note)
		{
			string warning = "DisplayMessage(\"{0}<br/>{1}\");";
			// Message and note are encoded separately and then joined by a literal <br/>, which is
			// not itself encoded.
			return string.Format(warning,System.Web.HttpUtility.HtmlEncode(message).Replace('"','\''), System.Web.HttpUtility.HtmlEncode(note).Replace('"','\''));
		}
		
		public string GetDisplaySuccessMessageScript(string message)
		{
			string warning = "DisplaySuccessMessage(\"{0}\");";
			return string.Format(warning,System.Web.HttpUtility.HtmlEncode(message).Replace('"','\''));
		}

		public void DisplayMessage(string message)
		{
			// DisplayMessage and DisplaySuccessMessage share the key "message", so whichever
			// registers first in a request is the one shown.
			this.Page.ClientScript.RegisterStartupScript(typeof(string),"message" ,GetDisplayMessageScript(message),true);
		}


		public void DisplaySuccessMessage(string message)
		{
			this.Page.ClientScript.RegisterStartupScript(typeof(string),"message" ,GetDisplaySuccessMessageScript(message),true);
		}

		public void DisplaySaveSuccess()
		{
			string sSuccess = StringsProvider1.GetString(this, "SaveSuccess");
			DisplaySuccessMessage(sSuccess);
		}

		public void DisplayUnsavedItems()
		{
			string sUnsaved = StringsProvider1.GetString(this, "UnsavedItems");
			DisplayMessage(sUnsaved);
		}

		/// <summary>
		/// Displays there are unsaved items along with some extra text
		/// </summary>
		/// <param name="extraString"></param>
		public void DisplayUnsavedItems(string extraString)
		{
			string sUnsaved = StringsProvider1.GetString(this, "UnsavedItems");
			DisplayMessage(sUnsaved + "<br/>" + extraString);
		}

		public string GetDisplayUnsavedItemsScript()
		{
			string sUnsaved = StringsProvider1.GetString(this, "UnsavedItems");
			return GetDisplayMessageScript(sUnsaved);
		}

		public string GetDisplayUnsavedItemsScript( string extraString )
		{
			string sUnsaved = StringsProvider1.GetString(this, "UnsavedItems");
			return GetDisplayMessageScript(sUnsaved, extraString);
		}

		public string GetHideMessageScript()
		{
			return string.Format("HideMessage()");
		}

		public bool validateEmailAddress(string emailAddress)
		{
			try {
				System.Net.Mail.MailAddress emailParser = new System.Net.Mail.MailAddress(emailAddress);
				// Only a bare address is accepted, because the parsed Address must equal the input
				// ignoring case. Input with a display name parses but fails the comparison, and
				// null, empty or malformed input throws and yields false.
				return (emailAddress.Equals(emailParser.Address,StringComparison.InvariantCultureIgnoreCase));
				}
			catch(System.Exception) 
			{
				return false;
			}
			}

		public bool validateInteger(string intString)
		{
			int parsedInt;
			// Parses with the current culture. "465" passes, while "", "4.5" or a value beyond the
			// Int32 range fails.
			return (int.TryParse(intString, out parsedInt));
		}
#endregion
	}
}
