/*
 * Wizard step that collects the recipient conditions of a category rule and summarises every
 * condition already set on the host page. Entries are kept in listRecipient and bound to the
 * lstAddresses grid. btnAdd_Click validates and appends an entry, and the delete command removes
 * one by row index; each change rebinds the grid and reruns PopulateSummary. PersistData then
 * replaces the host's recipient conditions with the values in the grid's data keys. InitPage must
 * be called before the other members, since they all reach the host through hostPage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using BradaTro.Ada.Elements;
using BradaTro.Ada.Services;
using BradaTro.CS;
using BradaTro.Utilities;

public class Pages_cat_recipient : System.Web.UI.UserControl, ICategoryWizardPage {

    #region Variable Declaration

    private ICategoryHostPage hostPage;
	/// <summary>
	/// Starts empty. DisplayPage replaces it with the host's recipient conditions, and the add and
	/// delete handlers edit it and rebind the grid from it, so grid row order follows this list.
	/// </summary>
	private List<SimpleCondition> listRecipient=new List<SimpleCondition>();
	protected System.Web.UI.WebControls.Label lblTitle;
	protected System.Web.UI.WebControls.Label lblDescription;
	protected Telerik.WebControls.RadComboBox ddlRecipient;
	protected System.Web.UI.WebControls.TextBox txtRecipient;
	protected Telerik.WebControls.RadComboBox comboRecipients;
	protected System.Web.UI.WebControls.Button btnAdd;
	protected System.Web.UI.WebControls.Panel Panel2;
	protected Telerik.WebControls.RadGrid lstAddresses;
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

	#region Page Events

	protected override void OnInit(EventArgs e)
	{
		this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
		((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();

		base.OnInit(e);
	}

    protected void Page_Load(object sender, EventArgs e) {
        if (!Page.IsPostBack) {
			string txtAnd = this.StringsProvider1.GetString("/common_policy..AND");
			this.lbAnd.Text = txtAnd;
			this.lbBodyAnd.Text = txtAnd;
			this.lbSenderAnd.Text = txtAnd;
			this.lbSubject.Text = this.StringsProvider1.GetString("/common_policy..SubjectContains");
			this.lbBody.Text = this.StringsProvider1.GetString("/common_policy..BodyContains");
			this.btnAdd.Text=this.StringsProvider1.GetString("/common_policy..AddButton");
			this.lblApplyRetentionPolicyIf.Text = this.StringsProvider1.GetString("/common_policy..ApplyRetentionPolicyIf");

			this.ddlRecipient.Items.Clear();
			// The item values "email" and "user" are what btnAdd_Click and DisplayPage compare
			// SelectedValue against. Any value other than "user" is handled as a typed email
			// address.
			this.ddlRecipient.Items.Add(new Telerik.WebControls.RadComboBoxItem(this.StringsProvider1.GetString("/common_policy..Email"), "email"));
			this.ddlRecipient.Items.Add(new Telerik.WebControls.RadComboBoxItem(this.StringsProvider1.GetString("/common_policy..User"), "user"));

			this.comboRecipients.LoadingMessage = this.StringsProvider1.GetString("/common_policy..LoadingUsers");
			this.txtRecipient.ToolTip = this.StringsProvider1.GetString("/common_policy..EmailTooltip");
        }

    }
	protected void btnAdd_Click(object sender, System.EventArgs e)
	{
		bool validRecipient = true;

		// check for empty/invalid recipient and display    
		string recipString=string.Empty;
		// A picked user is stored wrapped in braces: value abc becomes "{abc}", which GetImage
		// later uses to tell users from typed addresses. A typed address must instead pass the
		// host's IsValidEmail check.
		if (ddlRecipient.SelectedValue == "user") 
		{
			if (!string.IsNullOrEmpty(comboRecipients.Value)) 
			{	
				recipString=string.Format("{{{0}}}",comboRecipients.Value);
			} 
			else 
			{
				validRecipient = false;
			}
		}
		else
		{
			if(!string.IsNullOrEmpty(txtRecipient.Text) && this.hostPage.IsValidEmail(txtRecipient.Text))
				recipString=txtRecipient.Text;
			else
				validRecipient = false;
		}

		if(validRecipient)
		{
			//verify unique recipient
			Telerik.WebControls.GridItemCollection collection=this.lstAddresses.Items;
			// Duplicates are found against each grid row's "Value" data key, ignoring case under
			// the invariant culture. For example, "{ABC}" is rejected when "{abc}" is already
			// listed.
			foreach(Telerik.WebControls.GridItem item in collection)
			{
			    if(
					((System.Collections.Hashtable)this.lstAddresses.MasterTableView.DataKeyValues[item.ItemIndex])["Value"].ToString().Equals(recipString, StringComparison.InvariantCultureIgnoreCase)
					)
				{
					validRecipient=false;
					break;
				}
			}
		}
		if (!validRecipient)
		{
			// Empty, malformed and duplicate entries all produce this same message and leave the
			// list unchanged.
			hostPage.ShowErrorMessage(this.StringsProvider1.GetString("/common_policy..ErrorInvalidRecipient"));
			return;
		}

		// Every recipient is stored as a LIKE condition. The list is re-sorted with ValueComparer
		// before binding, so the grid shows the new order.
		this.listRecipient.Add(new SimpleCondition(PropertyType.Recipient, OperatorType.LIKE, recipString));
		this.listRecipient.Sort(new ValueComparer());
		this.lstAddresses.DataSource = listRecipient;
		this.lstAddresses.DataBind();
		PopulateSummary();

		// clear recipient inputs
		this.comboRecipients.Value = "";
		this.comboRecipients.Text = "";
		this.txtRecipient.Text = "";

		this.hostPage.HideErrorMessage();
	}
	protected void lstAddresses_DeleteCommand(object source, Telerik.WebControls.GridCommandEventArgs e)
	{

		int idxDelete = e.Item.ItemIndex;
		// The grid row index is used directly as the list index, which holds only while the grid
		// was bound from listRecipient in the same order. An index past the end of the list does
		// nothing.
		if (idxDelete < this.listRecipient.Count)
		{
			this.listRecipient.RemoveAt(idxDelete);
			this.lstAddresses.DataSource = listRecipient;
			this.lstAddresses.DataBind();
			PopulateSummary();
		}
	}

	protected void ddlRecipient_SelectedIndexChanged(object o, Telerik.WebControls.RadComboBoxSelectedIndexChangedEventArgs e)
	{
		this.hostPage.HideErrorMessage();
	}
    #endregion

    #region ICategoryWizardPage Members

    public void InitPage(ICategoryHostPage host) {
        hostPage = host;
    }

    public void DisplayPage() {
		listRecipient = hostPage.GetConditions(PropertyType.Recipient);
		// Shows the user picker or the email text box according to the type selection. Any value
		// other than "user", including no selection, shows the text box.
		if (ddlRecipient.SelectedValue == "user") 
		{
			txtRecipient.Visible = false;
			comboRecipients.Visible = true;
		}
		else
		{
			txtRecipient.Visible = true;
			comboRecipients.Visible = false;
		}		

		// Binds only when the grid is empty, so rows already in the grid are not replaced by the
		// host's list on later calls.
		if (lstAddresses.Items.Count == 0)
		{
			this.lstAddresses.DataSource = listRecipient;
			this.lstAddresses.DataBind();
		}

		PopulateSummary();
	}

    public bool ValidatePage() {
		bool validPage=true;

		// Checks the host's whole rule condition rather than this page's list. A rule with one
		// subject condition and no recipients therefore still passes.
		if ((hostPage.RuleConfig.Condition == null) || ((ComplexCondition)hostPage.RuleConfig.Condition).Conditions.Length == 0) 
		{
			validPage = false;
			hostPage.ShowErrorMessage(this.StringsProvider1.GetString("/common_policy..ErrorAtLeastOneConditionSpecified"));			
		}
		return validPage;
    }

    public void PersistData() {
		// The host's recipient conditions are cleared and rebuilt from the grid's "Value" data
		// keys, so the grid, not listRecipient, is what gets saved.
		hostPage.ClearConditions(PropertyType.Recipient);

		Telerik.WebControls.GridItemCollection collection = this.lstAddresses.Items;
		foreach (Telerik.WebControls.GridItem item in collection)
			hostPage.AddCondition(PropertyType.Recipient, OperatorType.LIKE, ((System.Collections.Hashtable)this.lstAddresses.MasterTableView.DataKeyValues[item.ItemIndex])["Value"].ToString());
	}
    #endregion

    #region Private Methods

	/// <summary>
	/// Builds a read-only sentence for each condition kind from the host's subject, body and sender
	/// lists plus listRecipient. The first value is wrapped with FormatQuote, and each later one is
	/// folded in with FormatOR(previous text, value): values a, b, c give
	/// FormatOR(FormatOR(FormatQuote(a), b), c). Kinds with no values hide both their heading and
	/// summary labels.
	/// </summary>
	private void PopulateSummary()
	{
		// Populate summary
		List<SimpleCondition> listSubject=hostPage.GetConditions(PropertyType.Subject);
		List<SimpleCondition> listSender=hostPage.GetConditions(PropertyType.Sender);
		List<SimpleCondition> listBody=hostPage.GetConditions(PropertyType.Body);

		string formatQuote=this.StringsProvider1.GetString("/common_policy..FormatQuote");
		string formatOR=this.StringsProvider1.GetString("/common_policy..FormatOR");

		//subject header
		if(listSubject.Count==0)
		{
			this.lbSubject.Visible=false;
			this.lbSubjectSummary.Visible=false;
		}
		else
		{
			for (int i=0;i<listSubject.Count;++i)
			{
				if (i == 0)
				{
					this.lbSubject.Visible=true;
					lbSubjectSummary.Text = string.Format(formatQuote, hostPage.DisplayKeyword(listSubject[i].Value));
				}
				else
				{
					lbSubjectSummary.Text = string.Format(formatOR, this.lbSubjectSummary.Text, hostPage.DisplayKeyword(listSubject[i].Value));
				}
			}
			this.lbSubjectSummary.Visible=true;
		}

		// The AND connectors sit between adjacent sections; this one shows only when both subject
		// and body exist.
		this.lbAnd.Visible=(listBody.Count>0 && listSubject.Count>0);

		//body header
		if(listBody.Count==0)
		{
			this.lbBody.Visible=false;
			this.lbBodySummary.Visible=false;
		}
		else
		{
			for (int i=0;i<listBody.Count;++i)
			{
				if (i == 0)
				{
					this.lbBody.Visible=true;
					lbBodySummary.Text = string.Format(formatQuote, hostPage.DisplayKeyword(listBody[i].Value));
				}
				else
				{
					lbBodySummary.Text = string.Format(formatOR, this.lbBodySummary.Text, hostPage.DisplayKeyword(listBody[i].Value));
				}
			}
			this.lbBodySummary.Visible=true;
		}

		// && binds tighter than ||, so this reads (sender and body) or (subject and sender). The
		// connector shows whenever a sender exists alongside any earlier section.
		this.lbBodyAnd.Visible = (listSender.Count>0 && listBody.Count>0 || (listSubject.Count>0 && listSender.Count>0));

		//sender header
		if(listSender.Count==0)
		{
			this.lbSender.Visible=false;
			this.lbSenderSummary.Visible=false;
		}
		else
		{
			for (int i=0;i<listSender.Count;++i)
			{
				if (i == 0)
				{
					// Subject and body values go through DisplayKeyword, while sender and
					// recipient values go through DisplayName. The heading switches to the
					// "either" wording once a second value appears.
					this.lbSender.Text=this.StringsProvider1.GetString("/common_policy..SenderIs");
					this.lbSender.Visible=true;
					lbSenderSummary.Text = string.Format(formatQuote, hostPage.DisplayName(listSender[i].Value));
				}
				else
				{
					lbSender.Text=this.StringsProvider1.GetString("/common_policy..SenderIsEither");
					lbSenderSummary.Text = string.Format(formatOR, this.lbSenderSummary.Text,  hostPage.DisplayName(listSender[i].Value));
				}
			}
			this.lbSenderSummary.Visible=true;
		}

		// Shown when recipients exist together with any of the sender, body or subject sections.
		this.lbSenderAnd.Visible=(listSender.Count>0 && listRecipient.Count>0 || (listBody.Count>0 && listRecipient.Count>0) || (listSubject.Count>0 && listRecipient.Count>0));

		//recipient header
		if(listRecipient.Count==0)
		{
			this.lbRecipientSummary.Visible=false;
			this.lbRecipient.Visible=false;
		}
		else
		{
			for (int i=0;i<listRecipient.Count;++i)
			{
				if (i == 0)
				{
					this.lbRecipient.Text=this.StringsProvider1.GetString("/common_policy..RecipientIs");
					this.lbRecipient.Visible=true;
					lbRecipientSummary.Text = string.Format(formatQuote, this.hostPage.DisplayName(listRecipient[i].Value));
				}
				else
				{
					this.lbRecipient.Text=this.StringsProvider1.GetString("/common_policy..RecipientIsEither");
					lbRecipientSummary.Text = string.Format(formatOR, this.lbRecipientSummary.Text, this.hostPage.DisplayName(listRecipient[i].Value));
				}
			}
			this.lbRecipientSummary.Visible=true;		
		}
	}
	#endregion 

	#region Additional helper functions
    public string GetImage(object s) {
        SimpleCondition cond = (SimpleCondition) s;
        // Values in braces are the form btnAdd_Click gives picked users, so they get the user
        // icon; anything else gets the email-address icon.
        if (cond.Value.StartsWith("{") && cond.Value.EndsWith("}")) {
            return "~/Img/aduser.gif";
        }
        return "~/Img/emailaddress.gif";
    }

    /// <summary>
    /// Resolves a bound condition through the host's DisplayName, the same way the summary shows
    /// recipients.
    /// </summary>
    public string ResolveRecipient(object s) {
        SimpleCondition cond = (SimpleCondition) s;
        return hostPage.DisplayName(cond.Value);
    }

	protected string GetNoRecipientFound()
	{
		return StringsProvider1.GetString("/common_policy..NoRecipientsFound");
	}
	#endregion
}
