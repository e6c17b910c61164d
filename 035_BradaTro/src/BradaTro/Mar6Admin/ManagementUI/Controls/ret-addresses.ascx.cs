namespace BradaTro.Mar6Admin.ManagementUI.Controls
{
	using System;
	using System.Data;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using Telerik.WebControls;  
	using System.Web.UI;
    using System.Text;
    using System.Collections;
    using System.Collections.Generic;
    using Microsoft.Win32;
	using global::Store.Management;
	using System.Runtime.InteropServices;
	
	/// <summary>
	///		Summary description for ret_addresses.
	/// </summary>
	public class ret_addresses : System.Web.UI.UserControl, IRetentionWizardPage
	{
		#region Controls

		protected System.Web.UI.WebControls.Label lblTitle;
		protected System.Web.UI.WebControls.Label lblDescription;
		protected RadComboBox ddlSender;
		protected System.Web.UI.WebControls.TextBox txtSender;
		protected RadComboBox comboSenders;
		protected System.Web.UI.WebControls.Button btnAdd;
		protected System.Web.UI.WebControls.Panel Panel2;
		protected RadGrid lstAddresses;
		protected System.Web.UI.WebControls.Label lblApplyRetentionPolicyIf;
		protected System.Web.UI.WebControls.Panel Panel1;
		protected System.Web.UI.WebControls.Label lbSubject;
		protected System.Web.UI.WebControls.Label lbSubjectSummary;
		protected System.Web.UI.WebControls.Label lbAnd;
		protected System.Web.UI.WebControls.Label lbBody;
		protected System.Web.UI.WebControls.Label lbBodySummary;
		protected System.Web.UI.WebControls.Label lbBodyAnd;
		protected System.Web.UI.WebControls.Label lbSender;
		protected System.Web.UI.WebControls.Label lbSenderSummary;
		protected System.Web.UI.WebControls.Label lbSenderAnd;
		protected System.Web.UI.WebControls.Label lbRecipient;
		protected System.Web.UI.WebControls.Label lbRecipientSummary;
		protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;

		#endregion

		#region Private Fields

		private IRetentionHostPage hostPage;
		private List<BradaTro.CS.SimpleCondition> listSender = new List<BradaTro.CS.SimpleCondition>();
		#endregion

		#region IRetentionHostPage interface implementation

		public string Guid
		{
			get
			{
				return hostPage.RuleConfig.Guid;
			}
		}

		protected override void OnInit(EventArgs e)
		{
			this.btnAdd.Click += this.btnAdd_Click;
			((System.ComponentModel.ISupportInitialize)this.StringsProvider1).BeginInit();
			((System.ComponentModel.ISupportInitialize)this.StringsProvider1).EndInit();
			base.OnInit(e);
		}

		protected void Page_Load(object sender, System.EventArgs e)
		{
			if (!Page.IsPostBack)
			{
				// set all the static strings
				string andText = StringsProvider1.GetString("/common_policy..AND");
				lbAnd.Text = andText;
				lbBodyAnd.Text = andText;
				lbSenderAnd.Text = andText;
				lbSubject.Text = StringsProvider1.GetString("/common_policy..SubjectContains");
				lbBody.Text = StringsProvider1.GetString("/common_policy..BodyContains");
				btnAdd.Text = StringsProvider1.GetString("/common_policy..AddButton");
				lblApplyRetentionPolicyIf.Text = StringsProvider1.GetString("/common_policy..ApplyRetentionPolicyIf");
				ddlSender.Items.Clear();
				ddlSender.Items.Add(new RadComboBoxItem(StringsProvider1.GetString("/common_policy..Email"), "email"));
				ddlSender.Items.Add(new RadComboBoxItem(StringsProvider1.GetString("/common_policy..User"), "user"));
				comboSenders.LoadingMessage = StringsProvider1.GetString("/common_policy..LoadingUsers");
				txtSender.ToolTip = StringsProvider1.GetString("/common_policy..EmailTooltip");
			}
		}

		/// <summary>
		/// Adds the chosen sender to the grid. Directory users are stored as their combobox value
		/// wrapped in braces, and plain addresses are stored as typed. GetImage relies on the
		/// braces to pick the icon.
		/// </summary>
		protected void btnAdd_Click(object sender, System.EventArgs e)
		{
			// Despite its name, true means the input is usable. It is set to false on a blank or
			// invalid entry, or on a duplicate, and any of these shows the same error.
			bool emptySender = true;
			string val = string.Empty;

			if (ddlSender.SelectedValue == "user")
			{
				// find the user from the combobox
				if (!string.IsNullOrEmpty(comboSenders.Value))
				{
					// The braces mark the value as a user reference rather than an email address.
					// For example, a combobox value of abc is stored as "{abc}".
					val = "{" + comboSenders.Value + "}";
				}
				else
				{
					emptySender = false;
				}
			}
			else
			{
				// An address must be non-empty and pass the host page's email check. Otherwise it
				// is rejected like a blank user.
				if ((!string.IsNullOrEmpty(txtSender.Text)) && (hostPage.IsValidEmail(txtSender.Text)))
				{
					val = txtSender.Text;
				}
				else
				{
					emptySender = false;
				}
			}

			// check to make sure this address is not already in the list
			if (emptySender)
			{
				// check to make sure this address is not already in the list
				GridItemCollection items = lstAddresses.Items;
				foreach (GridItem item in items)
				{
					if (((Hashtable)lstAddresses.MasterTableView.DataKeyValues[item.ItemIndex])["Value"].ToString().Equals(val, StringComparison.InvariantCultureIgnoreCase))
					{
						emptySender = false;
						break;
					}
				}
			}
            

			if (!emptySender)
			{                
                hostPage.ShowErrorMessage(StringsProvider1.GetString("/common_policy..ErrorInvalidSender"));
				return;
			}

			// add the external
			listSender.Add(new BradaTro.CS.SimpleCondition(BradaTro.CS.PropertyType.Sender, BradaTro.CS.OperatorType.LIKE, val));
			listSender.Sort(new ValueComparer());
			lstAddresses.DataSource = listSender;
			lstAddresses.DataBind();

			// populate the summary text
			PopulateSummary();
			// Inputs are cleared only after a successful add, so a rejected entry stays in place
			// for the user to correct.
			comboSenders.Value = "";
			comboSenders.Text = "";
			txtSender.Text = "";
			hostPage.HideErrorMessage();
		}

		/// <summary>
		/// Row indexes match listSender positions because the grid is always bound to that list.
		/// The bounds check skips an index the list no longer holds.
		/// </summary>
		protected void lstAddresses_DeleteCommand(object source, GridCommandEventArgs e)
		{
			int index = e.Item.ItemIndex;

			// make sure the removal is being allowed
			if (index < listSender.Count)
			{
				// delete the user
				listSender.RemoveAt(index);
				lstAddresses.DataSource = listSender;
				lstAddresses.DataBind();

				// populate the summary text
				PopulateSummary();
			}
		}

		protected void ddlSender_SelectedIndexChanged(object o, RadComboBoxSelectedIndexChangedEventArgs e)
		{
			hostPage.HideErrorMessage();
		}
		#endregion

		#region IRetentionWizard interface implementation

		/// <summary>
		/// Called after the wizard has successfully created an instance of the page
		/// to allow the wizard to store a reference to a base host class
		/// </summary>
		/// <param name="host"></param>
		public void InitPage(IRetentionHostPage host)
		{
			hostPage = host;
		}

		/// <summary>
		/// Called when the wizard needs to display the page.  This method
		/// allows a page to perform any initial display steps, such as
		/// retrieving data, setting data bindings, etc.
		/// </summary>
		public void DisplayPage()
		{
			// The sender list is reloaded from the rule each time the page is shown. The grid is
			// rebound only when it is empty, so rows already in the grid survive later displays.
			listSender = hostPage.RetentionHelper.GetConditions(BradaTro.CS.PropertyType.Sender,hostPage.RuleConfig);

			// Only one input is visible at a time: the user picker for "user", and the address box
			// for any other choice.
			if (ddlSender.SelectedValue == "user")
			{
				txtSender.Visible = false;
				this.comboSenders.Visible = true;
			}
			else
			{
				txtSender.Visible = true;
				this.comboSenders.Visible = false;
			}

			// load the senders
			if (lstAddresses.Items.Count == 0)
			{
				// Load the list of addresses
				lstAddresses.DataSource = listSender;
				lstAddresses.DataBind();
			}

			// populate the summary text
			PopulateSummary();
		}

		/// <summary>
		/// Called when the wizard needs to determine if the page is complete and
		/// that the user may advance.  To disallow advancement, return false.
		/// When returning false, it is the page's responsibility to display
		/// an error message describing why the user cannot advance.
		/// </summary>
		/// <returns>True if the wizard can advance, otherwise, False</returns>
		public bool ValidatePage()
		{
			return true;
		}

		/// <summary>
		/// Called after DestroyPage, this method is intended for saving page data before
		/// being destroyed.
		/// </summary>
		public void PersistData()
		{
			// Existing FROM conditions are cleared first, then rebuilt from the grid rows. Senders
			// deleted in the grid are therefore dropped from the rule, and an empty grid leaves no
			// sender condition.
			BradaTro.CS.Rule r = hostPage.RuleConfig;
			hostPage.RetentionHelper.ClearConditions(BradaTro.CS.PropertyType.Sender, ref r);
			//loop thru
			GridItemCollection items = lstAddresses.Items;
			foreach (GridItem item in items)
			{
				hostPage.RetentionHelper.AddCondition(BradaTro.CS.PropertyType.Sender, BradaTro.CS.OperatorType.LIKE, ((Hashtable)lstAddresses.MasterTableView.DataKeyValues[item.ItemIndex])["Value"].ToString(), ref r);
			}
			// The updated rule is written back to the host page so later wizard steps see the
			// change.
			hostPage.RuleConfig = r;
		}

		#endregion
		
		// <summary>
		// A helper function which retrieves all conditions from the rule and 
		// fills the summary labels
		// </summary>
		private void PopulateSummary()
		{
			//	get all the Subject Conditions
			List<BradaTro.CS.SimpleCondition> subConds = hostPage.RetentionHelper.GetConditions(BradaTro.CS.PropertyType.Subject,hostPage.RuleConfig);
			// get the body conditions            
			List<BradaTro.CS.SimpleCondition> bodConds = hostPage.RetentionHelper.GetConditions(BradaTro.CS.PropertyType.Body,hostPage.RuleConfig);
			// get all the recipient conditions
			List<BradaTro.CS.SimpleCondition> sndConds = hostPage.RetentionHelper.GetConditions(BradaTro.CS.PropertyType.Recipient,hostPage.RuleConfig);

            // summaryFormat wraps a single keyword. orFormat takes the text built so far as {0}
            // and the next keyword as {1}. For conditions a, b and c, the result is
            // orFormat(orFormat(summaryFormat(a), b), c).
            string summaryFormat = StringsProvider1.GetString("/common_policy..FormatQuote");
            string orFormat = StringsProvider1.GetString("/common_policy..FormatOR");

			int k;
			if (subConds.Count == 0)
			{
				lbSubject.Visible = false;
				lbSubjectSummary.Visible = false;
			}
			else
			{
				// loop thru and get all of the subject conditions
				k = 0;
				while (k < subConds.Count)
				{
					if (k == 0)
					{
						lbSubject.Visible = true;
                        lbSubjectSummary.Text = string.Format(summaryFormat, hostPage.RetentionHelper.DisplayKeyword(subConds[k].Value));
					}
					else
					{
						lbSubjectSummary.Text = string.Format(orFormat, lbSubjectSummary.Text, hostPage.RetentionHelper.DisplayKeyword(subConds[k].Value));                        
					}
					k++;
				}
				lbSubjectSummary.Visible = true;
			}
			// This AND sits between the subject and body lines, so it is shown only when both are
			// present.
			lbAnd.Visible = (bodConds.Count > 0 && subConds.Count > 0);

			if (bodConds.Count == 0)
			{
				lbBody.Visible = false;
				lbBodySummary.Visible = false;
			}
			else
			{
				// loop thru and get all of the body conditions
				k = 0;
				while (k < bodConds.Count)
				{
					if (k == 0)
					{
						lbBody.Visible = true;
                        lbBodySummary.Text = string.Format(summaryFormat, hostPage.RetentionHelper.DisplayKeyword(bodConds[k].Value));
					}
					else
					{
                        lbBodySummary.Text = string.Format(orFormat, lbBodySummary.Text, hostPage.RetentionHelper.DisplayKeyword(bodConds[k].Value));
					}
					k++;
				}
				lbBodySummary.Visible = true;
			}
			// This AND goes before the sender line. It is shown when there are senders and at
			// least one subject or body condition before them.
			lbBodyAnd.Visible = ((listSender.Count > 0 && bodConds.Count > 0) || (subConds.Count > 0 && listSender.Count > 0));


			// Senders come from listSender, not from the rule, so additions that are not yet
			// persisted appear in the summary.
			if (listSender.Count == 0)
			{
				lbSender.Visible = false;
				lbSenderSummary.Visible = false;
			}
			else
			{
				// loop thru and get all of the sender conditions
				k = 0;
				while (k < listSender.Count)
				{
					if (k == 0)
					{
						lbSender.Text = StringsProvider1.GetString("/common_policy..SenderIs");
						lbSender.Visible = true;
                        lbSenderSummary.Text = string.Format(summaryFormat, hostPage.RetentionHelper.DisplayName(listSender[k].Value));
					}
					else
					{
						// With two or more senders, the label switches to its "either" wording.
						lbSender.Text = StringsProvider1.GetString("/common_policy..SenderIsEither");
                        lbSenderSummary.Text = string.Format(orFormat, lbSenderSummary.Text, hostPage.RetentionHelper.DisplayName(listSender[k].Value));
					}
					k++;
				}
				lbSenderSummary.Visible = true;
			}
			// This AND goes before the recipient line. It is shown when there are recipient
			// conditions and any earlier section is present.
			lbSenderAnd.Visible = (((listSender.Count > 0) && (sndConds.Count > 0)) || ((bodConds.Count > 0) && (sndConds.Count > 0)) || ((subConds.Count > 0) && (sndConds.Count > 0)));

			if (sndConds.Count == 0)
			{
				lbRecipientSummary.Visible = false;
				lbRecipient.Visible = false;
			}
			else
			{
				// loop thru and get all of the recipient conditions                
				for (int i = 0; i < sndConds.Count; i++)
				{
					if (i == 0)
					{
						lbRecipient.Text = StringsProvider1.GetString("/common_policy..RecipientIs");
						lbRecipient.Visible = true;
                        lbRecipientSummary.Text = string.Format(summaryFormat, hostPage.RetentionHelper.DisplayName(sndConds[i].Value));
					}
					else
					{
                        lbRecipient.Text = StringsProvider1.GetString("/common_policy..RecipientIsEither");
                        lbRecipientSummary.Text = string.Format(orFormat, lbRecipientSummary.Text, hostPage.RetentionHelper.DisplayName(sndConds[i].Value));
					}
				}
				lbRecipientSummary.Visible = true;
			}
			return;
		}

		/// <summary>
		/// Returns the image for a user or an email address sender
		/// </summary>
		/// <param name="s"></param>
		public string GetImage(object s)
		{
			// Values wrapped in braces are directory users. Any other value is shown with the
			// email-address icon.
			BradaTro.CS.SimpleCondition email = (BradaTro.CS.SimpleCondition)s;
			if (email.Value.StartsWith("{") && email.Value.EndsWith("}"))
			{
				return "~/Img/aduser.gif";
			}

			return "~/Img/emailaddress.gif";
		}

		/// <summary>
		/// Resolves the guid (if any) to an appropriate value
		/// </summary>
		/// <param name="s"></param>
		public string ResolveSender(object s)
		{
			BradaTro.CS.SimpleCondition email = (BradaTro.CS.SimpleCondition)s;
			// DisplayName turns a stored value, whether a braced user reference or an address,
			// into the text shown in the grid.
			return hostPage.RetentionHelper.DisplayName(email.Value);
		}

		/// <summary>
		/// returns a string with no senders found.  This is just a helper for data binding
		/// script rendering
		/// </summary>
		protected string GetNoSendersFound()
		{
            return StringsProvider1.GetString("/common_policy..NoSendersFound");
		}
	}
}
