/*
 * Settings page for the administrator email address and the outgoing mail server: server, port,
 * SSL, and an optional user name and password. OnInit finds the ConfigurationViewMaster and
 * subscribes SaveData to its Save event, so it must run before Page_Load. Page_Load uses the
 * master to attach unsaved-change scripts and, on the first request only, fills the fields from
 * the shared settings. SaveData validates every field, builds a new settings object, swaps it in
 * and logs the change for audit. The stored password is never sent to the page: a placeholder
 * takes its place and is recognised on save, and the test button saves first and then sends a test
 * message to the admin address.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.Security;

using BradaTro.Web;
using BradaTro.Ada.Security;
using ML.NS;
using BradaTro.CS;

namespace BradaTro.Web
{
	/// <summary>
	///		Summary description for GeneralInfo.
	///	</summary>
	public class GeneralInfo : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Image imgTop;
		protected System.Web.UI.WebControls.Label txtTitle;


		protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;


		protected System.Web.UI.WebControls.Label txtDescription;
		protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider2;

		protected System.Web.UI.WebControls.Label lblAdministratorEmailAddress;
		protected System.Web.UI.WebControls.Label lblAdministratorEmailAddressDesc;
		protected System.Web.UI.WebControls.Label lblAdminEmail;
		protected System.Web.UI.WebControls.TextBox adminEmailValue;
		protected System.Web.UI.WebControls.Label adminEmailWarning;
		protected System.Web.UI.WebControls.Label lblSMTPServerTitle;
		protected System.Web.UI.WebControls.Label lblSMTPServerDesc;
		protected System.Web.UI.WebControls.Label lblSMTPServer;
		protected System.Web.UI.WebControls.TextBox smtpServerValue;
		protected System.Web.UI.WebControls.Label smtpServerWarning;
		protected System.Web.UI.WebControls.Label lblPortNumber;
		protected System.Web.UI.WebControls.TextBox portValue;
		protected System.Web.UI.WebControls.Label portWarning;
		protected System.Web.UI.WebControls.CheckBox chkSsl;
		protected System.Web.UI.WebControls.CheckBox chkAuthentication;
		protected System.Web.UI.WebControls.Panel pnlAuthentication;
		protected System.Web.UI.WebControls.TextBox smtpUserNameValue;
		protected System.Web.UI.WebControls.TextBox smtpPasswordValue;
		protected System.Web.UI.WebControls.Button butTestSmtp;
		protected System.Web.UI.WebControls.Label sentLabel;

		protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider3;
		/// <summary>
		/// Set in OnInit. Every later handler goes through it for settings, validation and message
		/// display.
		/// </summary>
		private ConfigurationViewMaster vm;
		private string _cat = "general";

		/// <summary>
		/// HTML for a field warning. The &lt;*message*&gt; token is replaced with the localised
		/// text.
		/// </summary>
		private string warningLabelText = "<span class=\"WarningLabel\"><img src=\"img/exclamation.gif\">&nbsp;<*message*></span>";

		/// <summary>
		/// Shown in the password box in place of the stored password. When a save finds exactly
		/// this text, the stored password is kept.
		/// </summary>
		private const string fakePassword = @"[fake_password]";

		protected override void OnInit(System.EventArgs e)
		{
			try
			{
				((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
				((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
				((System.ComponentModel.ISupportInitialize)(this.StringsProvider2)).BeginInit();
				((System.ComponentModel.ISupportInitialize)(this.StringsProvider2)).EndInit();
				((System.ComponentModel.ISupportInitialize)(this.StringsProvider3)).BeginInit();
				((System.ComponentModel.ISupportInitialize)(this.StringsProvider3)).EndInit();


				this.vm = this.Master as ConfigurationViewMaster;
				if (this.vm == null)
					System.Diagnostics.Trace.WriteLine("Error: VM is missing. Init", this._cat);

				// This subscription ties the master's Save button to SaveData, and PreRender is
				// hooked to restore the password box just before rendering.
				this.vm.SavePressed += new SaveButtonPressedEventHandler(this.SaveData);
				this.PreRender += new EventHandler(this.GeneralInfo_PreRender);
				
				base.OnInit(e);
			}
			catch (System.Exception se)
			{
				// A failure during initialisation is only traced. The page then continues with
				// whatever was wired before the error.
				System.Diagnostics.Trace.WriteLine("Error: While initialising page, Details: " + se.Message, this._cat);
			}
		}

		/// <summary>
		/// Writes the box's text into its value attribute, so the password field keeps its content
		/// (placeholder or retyped text) across postbacks.
		/// </summary>
		private void GeneralInfo_PreRender(object sender, EventArgs e)
		{
			//"mask" the password textbox
			if (!string.IsNullOrEmpty(smtpPasswordValue.Text))
			{
				//a stored password is shown as the placeholder, a retyped one is kept until it is saved.
				this.smtpPasswordValue.Attributes["value"] = smtpPasswordValue.Text;
			}
			else
			{
				// With nothing typed, any value attribute left from an earlier render is removed,
				// so the box renders empty.
				this.smtpPasswordValue.Attributes.Remove("value");
			}

		}

		/// <summary>
		/// eventhandler
		/// </summary>
		public void SaveData(object sender, EventArgs e)
		{
			//ignore result, just return void
			this.SaveData();
		}


		/// <summary>
		/// Saves the current settings, returns true if succesfull, false if not.
		/// </summary>
		public bool SaveData()
		{
			try
			{
				using (AdaCallContext facile = AdaCallContext.Enter(false))
				{
					if (this.vm.settings != null)
					{
						// All three checks below run even after one fails, so every bad field gets
						// its own warning in a single save and a passing field has its old warning
						// cleared.
						bool allvalid = true;
						string message = "";


						if (this.vm.validateEmailAddress(adminEmailValue.Text.Trim()) == false)
						{
							allvalid = false;
							message = StringsProvider1.GetString(this, "AdministratorEmailNotValid");
							adminEmailWarning.Text = warningLabelText.Replace("<*message*>", message);
						}
						else
						{
							adminEmailWarning.Text = "";
						}



						if (smtpServerValue.Text.Trim().Length == 0)
						{
							allvalid = false;
							message = StringsProvider1.GetString(this, "SMTPServerNameEmpty");
							smtpServerWarning.Text = warningLabelText.Replace("<*message*>", message);

						}
						else
						{
							smtpServerWarning.Text = "";
						}


						// Empty and non-numeric ports get different messages. For example, ""
						// gives PortNumberEmpty, "abc" gives PortNumberInvalid, and "587" clears
						// the warning.
						if (portValue.Text.Trim().Length == 0)
						{
							//Port number empty
							allvalid = false;
							message = StringsProvider1.GetString(this, "PortNumberEmpty");
							portWarning.Text = warningLabelText.Replace("<*message*>", message);
						}
						else if (this.vm.validateInteger(portValue.Text.Trim()) == false)
						{
							allvalid = false;
							message = StringsProvider1.GetString(this, "PortNumberInvalid");
							portWarning.Text = warningLabelText.Replace("<*message*>", message);
						}
						else
						{
							portWarning.Text = "";
						}

						if (allvalid)
						{
							// Changes go onto a new object built from the current settings. That
							// object is then swapped in whole, so the old value is still available
							// for the audit record.
							CSOther others = new CSOther(this.vm.settings.Other as CSOther);

							others.AdminEmail = this.adminEmailValue.Text.Trim();
							// Parse cannot throw here, because the same trimmed text already
							// passed validateInteger.
							others.SmtpPort = int.Parse(this.portValue.Text.Trim());
							others.SmtpServer = this.smtpServerValue.Text.Trim();
							others.UseSSL = this.chkSsl.Checked;

							if (this.chkAuthentication.Checked)
							{
								others.SmtpUser = smtpUserNameValue.Text;
								// The placeholder means the user did not retype the password, so
								// the stored one is carried over.
								if (smtpPasswordValue.Text == fakePassword)
								{
									others.SmtpPassword = this.vm.settings.Other.SmtpPassword;
								}
								else
								{
									others.SmtpPassword = smtpPasswordValue.Text;
								}
							}
							else
							{
								// With authentication off, both user and password are cleared
								// rather than left at their old values.
								others.SmtpUser = "";
								others.SmtpPassword = "";
							}

							using (AuditWrapper auditHelper = new AuditWrapper(this.Context, this.ViewState))
							{
								BradaTro.CS.CSOther oldVal = this.vm.settings.Other;
								// Assigning Other is what applies the change. The audit entry then
								// records both the new and the old values.
								this.vm.settings.Other = others;

								auditHelper.LogConfigurationAction(others, oldVal, BradaTro.CS.CSType.Other);
							}

							if (!string.IsNullOrEmpty(others.SmtpPassword))
							{
								// After a save, the box shows the placeholder and never the
								// password itself.
								this.smtpPasswordValue.Text = fakePassword;
							}

							this.vm.DisplaySaveSuccess();
							return true;
						}

						// Reached only when a check failed. The field warnings are already set,
						// and a general warning is added on top.
						string errorMessage = StringsProvider1.GetString(this, "ErrorCannotSaveSettings");
						this.vm.DisplayWarningMessage(errorMessage);
					}
				}
			}
			catch(Exception se)
			{
				System.Diagnostics.Trace.WriteLine("Error: Save - " + se.Message, this._cat);
				// Errors from settings or auditing are traced and shown through the master, and
				// the method then returns false.
				this.vm.DisplayException( se );
			}

			return false;
		}


		/// <summary>
		/// eventhandler
		/// </summary>
		public void CancelConfig(object sender, EventArgs e)
		{ }

		private void AddOnChangeScript(WebControl ctrl)
		{
			// Typing, pasting or changing the field shows the unsaved-items notice in the browser
			// without a postback.
			ctrl.Attributes["onchange"] = vm.GetDisplayUnsavedItemsScript();
			ctrl.Attributes["onkeypress"] = vm.GetDisplayUnsavedItemsScript();
			ctrl.Attributes["onpaste"] = vm.GetDisplayUnsavedItemsScript();
		}


		protected void Page_Load(object sender, System.EventArgs e)
		{
			AddOnChangeScript(this.adminEmailValue);
			AddOnChangeScript(this.smtpServerValue);
			AddOnChangeScript(this.portValue);
			AddOnChangeScript(this.smtpUserNameValue);
			AddOnChangeScript(this.smtpPasswordValue);

			this.chkSsl.Attributes["onclick"] = this.vm.GetDisplayUnsavedItemsScript();
			this.chkAuthentication.Attributes["onclick"] = this.vm.GetDisplayUnsavedItemsScript();

			string button_message = "javascript:return confirm('{0}')";
			// The test button first asks for confirmation, because its handler saves the current
			// settings before testing. Cancelling the dialog stops the postback.
			this.butTestSmtp.Attributes["onclick"] = string.Format(button_message, StringsProvider1.GetString(this, "CurrentConfigChangesWillBeSaved"));

			try
			{
				using (AdaCallContext facile = AdaCallContext.Enter(false))
				{
					// Fields are filled from the stored settings only on the first request. On
					// postbacks they keep what the user entered.
					if (!this.Page.IsPostBack)
					{
						//load in CSOther
						
						if (this.vm.settings != null)
						{
							CSOther others = this.vm.settings.Other as CSOther;
						
							//set adminemail address
							if (others.AdminEmail != null)
								this.adminEmailValue.Text = others.AdminEmail;

							if (others.SmtpServer != null)
								this.smtpServerValue.Text = others.SmtpServer;

							this.portValue.Text = others.SmtpPort.ToString();
							this.chkSsl.Checked = others.UseSSL;

							// A stored user name switches on authentication and shows its panel.
							// An empty one leaves both at their markup defaults.
							if (others.SmtpUser != null && others.SmtpUser.Length != 0)
							{
								//set authentication
								this.chkAuthentication.Checked = true;
								this.pnlAuthentication.Visible = true;
							}

							if (!string.IsNullOrEmpty(others.SmtpUser))
							{
								this.smtpUserNameValue.Text = others.SmtpUser;
							}

							if (!string.IsNullOrEmpty(others.SmtpPassword))
							{
								// Only the placeholder is put in the box, so the stored password
								// is not written to the page.
								this.smtpPasswordValue.Text = fakePassword;
							}

							if (others.SmtpServer != null)
								this.smtpServerValue.Text = others.SmtpServer;
						}
					}
				}
			}
			catch(System.Exception se)
			{
				this.vm.DisplayException(se);
			}
		}

		protected void chkAuthentication_CheckedChanged(object sender, EventArgs e)
		{
			// The panel is shown or hidden to match the checkbox on each change.
			this.pnlAuthentication.Visible = this.chkAuthentication.Checked;
			vm.DisplayUnsavedItems();
		}


		/// <summary>
		/// Test mail sender
		/// </summary>
		protected void butTestSmtp_Click(object sender, EventArgs e)
		{
			// The test runs only after the current form values have saved successfully. The
			// message is sent both to and from the admin address just saved.
			if (SaveData())
			{
				System.Diagnostics.Trace.WriteLine("Send test from: " + this.adminEmailValue.Text, this._cat);

				System.Threading.Thread.Sleep(TimeSpan.FromSeconds(10));

				Hashtable parameters = new Hashtable();
				// The [ADDRESS] token in the template is filled with the admin address.
				parameters.Add("[ADDRESS]", this.adminEmailValue.Text);

				using (NotificationObject not = new NotificationObject("http://templates.landetro.com/mailarchiver/testsuccessful"))
				{

					MessageEnvelope env = new MessageEnvelope();
					env.Sender = this.adminEmailValue.Text;
					env.AddRecipient(this.adminEmailValue.Text);

					System.Diagnostics.Trace.WriteLine("Resolving template", this._cat);
					not.ResolveTemplates(parameters);

					System.Diagnostics.Trace.WriteLine("Sending", this._cat);
					not.Submit(env);

					System.Diagnostics.Trace.WriteLine("Done", this._cat);
				}

				string format = StringsProvider1.GetString(this, "TestEmailSentToPleaseCheckMailboxFormat");
				// The confirmation label is shown only after Submit has returned.
				this.sentLabel.Text = string.Format(format, this.adminEmailValue.Text);
				this.sentLabel.Visible = true;
			}
		}


		protected void chkSsl_CheckedChanged(object sender, EventArgs e)
		{
			int port;


			// Only the default ports are switched: checking SSL turns 25 into 465, and unchecking
			// turns 465 into 25. Any other number, such as 587, or non-numeric text is left alone.
			if (this.chkSsl.Checked)
			{
				//change from 25
				if (int.TryParse(this.portValue.Text, out port))
				{
					if (port == 25)
					{
						this.portValue.Text = "465";
					}
				}
			}
			else
			{
				//change to 25
				if (int.TryParse(this.portValue.Text, out port))
				{
					if (port == 465)
					{
						this.portValue.Text = "25";
					}
				}
			}

			// The unsaved notice is shown either way, since the port may have changed and nothing
			// has been saved yet.
			this.vm.DisplayUnsavedItems();
		}

		protected string getLoginText()
		{
			return StringsProvider1.GetString(this, "Login");
		}

		protected string getPasswordText()
		{
			return StringsProvider1.GetString(this, "Password");
		}
	}
}
