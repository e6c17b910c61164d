/*
 * Implements the retention wizard step that edits the rule's body keyword conditions and shows a
 * summary sentence of the subject, body, sender and recipient conditions. Keywords are kept in
 * listBody and shown in the lstKeywords grid; each is a LIKE condition whose value is wrapped in
 * asterisks unless whole-word matching is on. InitPage must run first to set the host. DisplayPage
 * loads conditions from the host's rule, and PersistData writes the grid rows back to the rule
 * together with the whole-word flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.UI.WebControls;
using Telerik.WebControls;
using BradaTro.CS;

public class ret_body : System.Web.UI.UserControl, IRetentionWizardPage
{
	#region Controls
	protected Label lblTitle;
	protected Label lblDescription;
	protected TextBox txtBody;
	protected Button btnAdd;
	protected CheckBox cbWholeWords;
	protected Panel Panel2;
	protected RadGrid lstKeywords;
	protected Label lblApplyRetentionPolicyIf;
	protected Panel Panel1;
	protected Label lbSubject;
	protected Label lbSubjectSummary;
	protected Label lbAnd;
	protected Label lbBody;
	protected Label lbBodySummary;
	protected Label lbBodyAnd;
	protected Label lbSender;
	protected Label lbSenderSummary;
	protected Label lbSenderAnd;
	protected Label lbRecipient;
	protected Label lbRecipientSummary;
	protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;
	#endregion

	#region Variables
	private IRetentionHostPage hostPage;
	/// <summary>
	/// Working copy of the body conditions; DisplayPage replaces it from the rule, and add, delete
	/// and the checkbox change it.
	/// </summary>
	private List<SimpleCondition> listBody = new List<SimpleCondition>();
	#endregion

	public string Guid
	{
		get
		{
			return hostPage.RuleConfig.Guid;
		}
	}

	#region Page Initialization
	protected override void OnInit(EventArgs e)
	{
		// Handlers are attached in OnInit so that they are in place before postback events are
		// raised.
		this.btnAdd.Click += new EventHandler(this.btnAdd_Click);
		this.cbWholeWords.CheckedChanged += new EventHandler(this.cbWholeWords_CheckedChanged);
		((System.ComponentModel.ISupportInitialize)this.StringsProvider1).BeginInit();
		((System.ComponentModel.ISupportInitialize)this.StringsProvider1).EndInit();
		base.OnInit(e);
	}

	protected void Page_Load(object sender, EventArgs e)
	{
		// Label texts are set only on the first GET; on postbacks they come back from view state.
		if (!this.Page.IsPostBack)
		{
			string andText = StringsProvider1.GetString("/common_policy..AND");
			lbAnd.Text = andText;
			lbBodyAnd.Text = andText;
			lbSenderAnd.Text = andText;
			lbSubject.Text = StringsProvider1.GetString("/common_policy..SubjectContains");
			lbBody.Text = StringsProvider1.GetString("/common_policy..BodyContains");
			btnAdd.Text = StringsProvider1.GetString("/common_policy..AddButton");
			cbWholeWords.Text = StringsProvider1.GetString("/common_policy..MatchWholeWordsCheckBox");
			lblApplyRetentionPolicyIf.Text = StringsProvider1.GetString("/common_policy..ApplyRetentionPolicyIf");
		}
	}
	#endregion

	#region Event Handlers
	/// <summary>
	/// Builds the stored form of the keyword: with whole words the text stays as typed, otherwise
	/// it is wrapped, so "invoice" becomes "*invoice*". Empty text, or a keyword equal to a grid
	/// row's Value ignoring case, is rejected through the host's error message. On success the
	/// value is HTML-encoded, the list is sorted with ValueComparer and rebound, the summary is
	/// refreshed and the box is cleared.
	/// </summary>
	protected void btnAdd_Click(object sender, EventArgs e)
	{
		bool isValid = true;
		string keyword = string.Empty;

		if (cbWholeWords.Checked)
		{
			keyword = txtBody.Text;
		}
		else
		{
			keyword = string.Format("*{0}*", txtBody.Text);
		}

		if (!string.IsNullOrEmpty(txtBody.Text))
		{
			// Compares the wrapped form, so "invoice" and "*invoice*" do not count as duplicates.
			foreach (GridItem item in lstKeywords.Items)
			{
				if (((Hashtable)lstKeywords.MasterTableView.DataKeyValues[item.ItemIndex])["Value"].ToString().Equals(keyword, StringComparison.InvariantCultureIgnoreCase))
				{
					isValid = false;
					break;
				}
			}
		}
		else
		{
			isValid = false;
		}

		if (!isValid)
		{
			hostPage.ShowErrorMessage(StringsProvider1.GetString("/common_policy..ErrorInvalidKeyword"));
			return;
		}

		listBody.Add(new SimpleCondition(PropertyType.Body, OperatorType.LIKE, HttpUtility.HtmlEncode(keyword)));
		listBody.Sort(new ValueComparer());
		lstKeywords.DataSource = listBody;
		lstKeywords.DataBind();
		PopulateSummary();
		txtBody.Text = "";
		hostPage.HideErrorMessage();
	}

	protected void lstKeywords_DeleteCommand(object source, GridCommandEventArgs e)
	{
		// The grid row index is used as the listBody index, which relies on the grid being bound
		// from listBody in the same order; an index past the end of the list does nothing.
		int index = e.Item.ItemIndex;
		if (index < listBody.Count)
		{
			listBody.RemoveAt(index);
			lstKeywords.DataSource = listBody;
			lstKeywords.DataBind();
			PopulateSummary();
		}
	}

	/// <summary>
	/// Turning whole words off wraps every existing value; turning it on strips one character from
	/// each end, so "*invoice*" becomes "invoice" and the reverse.
	/// </summary>
	protected void cbWholeWords_CheckedChanged(object sender, EventArgs e)
	{
		for (int i = 0; i < listBody.Count; i++)
		{
			if (!cbWholeWords.Checked)
			{
				listBody[i].Value = string.Format("*{0}*", listBody[i].Value);
			}
			else
			{
				listBody[i].Value = listBody[i].Value.Substring(1, listBody[i].Value.Length - 2);
			}
		}
		lstKeywords.DataSource = listBody;
		lstKeywords.DataBind();
		hostPage.HideErrorMessage();
	}
	#endregion

	#region Interface IRetentionWizardPage methods
	public void InitPage(IRetentionHostPage host)
	{
		// Must run before any other member, since they all go through hostPage.
		hostPage = host;
	}

	/// <summary>
	/// listBody is reloaded each time, but the grid is bound only while it has no rows, so rows
	/// already shown keep their state. The checkbox is on when there are no conditions and
	/// BodyMatchAll is set, or when any condition lacks the surrounding asterisks.
	/// </summary>
	public void DisplayPage()
	{
		listBody = hostPage.RetentionHelper.GetConditions(PropertyType.Body, hostPage.RuleConfig);
		if (lstKeywords.Items.Count == 0)
		{
			cbWholeWords.Checked = (listBody.Count == 0 && hostPage.BodyMatchAll) || listBody.Exists(new Predicate<SimpleCondition>(WholeWords));
			lstKeywords.DataSource = listBody;
			lstKeywords.DataBind();
		}
		PopulateSummary();
	}

	public bool ValidatePage()
	{
		// There is nothing to check, so this step never blocks Next.
		return true;
	}

	/// <summary>
	/// Rebuilds the rule's body conditions from the grid rows rather than from listBody, clearing
	/// the old ones first so that removals take effect, then stores the checkbox state and hands
	/// the rule back to the host.
	/// </summary>
	public void PersistData()
	{
		Rule rule = hostPage.RuleConfig;
		hostPage.RetentionHelper.ClearConditions(PropertyType.Body, ref rule);
		foreach (GridItem item in lstKeywords.Items)
		{
			hostPage.RetentionHelper.AddCondition(PropertyType.Body, OperatorType.LIKE, ((Hashtable)lstKeywords.MasterTableView.DataKeyValues[item.ItemIndex])["Value"].ToString(), ref rule);
		}
		hostPage.BodyMatchAll = cbWholeWords.Checked;
		hostPage.RuleConfig = rule;
	}
	#endregion

	#region Methods
	/// <summary>
	/// Predicate for DisplayPage: a value counts as whole-word unless it both starts and ends with
	/// "*"; for example "*tax*" gives false, while "tax" and "*tax" give true.
	/// </summary>
	private static bool WholeWords(SimpleCondition condition)
	{
		if (condition.Value.StartsWith("*") && condition.Value.EndsWith("*"))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Subject, sender and recipient come from the host's rule, body from listBody, so body edits
	/// not yet persisted already appear. In each part the first value goes through FormatQuote and
	/// each further one through FormatOR with the text so far; values a, b and c give
	/// FormatOR(FormatOR(FormatQuote(a), b), c). Parts without conditions are hidden.
	/// </summary>
	private void PopulateSummary()
	{
		List<SimpleCondition> listSubject = hostPage.RetentionHelper.GetConditions(PropertyType.Subject, hostPage.RuleConfig);
		List<SimpleCondition> listSender = hostPage.RetentionHelper.GetConditions(PropertyType.Sender, hostPage.RuleConfig);
		List<SimpleCondition> listRecipient = hostPage.RetentionHelper.GetConditions(PropertyType.Recipient, hostPage.RuleConfig);
		string formatQuote = StringsProvider1.GetString("/common_policy..FormatQuote");
		string formatOr = StringsProvider1.GetString("/common_policy..FormatOR");

		if (listSubject.Count == 0)
		{
			lbSubject.Visible = false;
			lbSubjectSummary.Visible = false;
		}
		else
		{
			for (int i = 0; i < listSubject.Count; i++)
			{
				if (i == 0)
				{
					lbSubject.Visible = true;
					lbSubjectSummary.Text = string.Format(formatQuote, hostPage.RetentionHelper.DisplayKeyword(listSubject[i].Value));
				}
				else
				{
					lbSubjectSummary.Text = string.Format(formatOr, lbSubjectSummary.Text, hostPage.RetentionHelper.DisplayKeyword(listSubject[i].Value));
				}
			}
			lbSubjectSummary.Visible = true;
		}

		// Shown between subject and body only when both have conditions.
		lbAnd.Visible = listBody.Count > 0 && listSubject.Count > 0;

		if (listBody.Count == 0)
		{
			lbBody.Visible = false;
			lbBodySummary.Visible = false;
		}
		else
		{
			for (int i = 0; i < listBody.Count; i++)
			{
				if (i == 0)
				{
					lbBody.Visible = true;
					lbBodySummary.Text = string.Format(formatQuote, hostPage.RetentionHelper.DisplayKeyword(listBody[i].Value));
				}
				else
				{
					lbBodySummary.Text = string.Format(formatOr, lbBodySummary.Text, hostPage.RetentionHelper.DisplayKeyword(listBody[i].Value));
				}
			}
			lbBodySummary.Visible = true;
		}

		// Shown before sender when sender conditions exist together with body or subject
		// conditions.
		lbBodyAnd.Visible = (listSender.Count > 0 && listBody.Count > 0) || (listSubject.Count > 0 && listSender.Count > 0);

		if (listSender.Count == 0)
		{
			lbSender.Visible = false;
			lbSenderSummary.Visible = false;
		}
		else
		{
			for (int i = 0; i < listSender.Count; i++)
			{
				if (i == 0)
				{
					lbSender.Text = StringsProvider1.GetString("/common_policy..SenderIs");
					lbSender.Visible = true;
					lbSenderSummary.Text = string.Format(formatQuote, hostPage.RetentionHelper.DisplayName(listSender[i].Value));
				}
				else
				{
					// The sender label switches to the "either" wording once a second value
					// appears.
					lbSender.Text = StringsProvider1.GetString("/common_policy..SenderIsEither");
					lbSenderSummary.Text = string.Format(formatOr, lbSenderSummary.Text, hostPage.RetentionHelper.DisplayName(listSender[i].Value));
				}
			}
			lbSenderSummary.Visible = true;
		}

		// Shown before recipient when recipients exist and any earlier part has conditions.
		lbSenderAnd.Visible = listRecipient.Count > 0
			&& (listSender.Count > 0 || listBody.Count > 0 || listSubject.Count > 0);

		if (listRecipient.Count == 0)
		{
			lbRecipientSummary.Visible = false;
			lbRecipient.Visible = false;
			return;
		}

		for (int i = 0; i < listRecipient.Count; i++)
		{
			if (i == 0)
			{
				lbRecipient.Text = StringsProvider1.GetString("/common_policy..RecipientIs");
				lbRecipient.Visible = true;
				lbRecipientSummary.Text = string.Format(formatQuote, hostPage.RetentionHelper.DisplayName(listRecipient[i].Value));
			}
			else
			{
				// Like the sender label, this switches to the "either" wording after the first
				// recipient.
				lbRecipient.Text = StringsProvider1.GetString("/common_policy..RecipientIsEither");
				lbRecipientSummary.Text = string.Format(formatOr, lbRecipientSummary.Text, hostPage.RetentionHelper.DisplayName(listRecipient[i].Value));
			}
		}
		lbRecipientSummary.Visible = true;
	}

	public string GetKeyword(object s)
	{
		// The argument is cast to SimpleCondition, so any other type throws InvalidCastException.
		SimpleCondition condition = (SimpleCondition)s;
		return hostPage.RetentionHelper.DisplayKeyword(condition.Value);
	}
	#endregion
}
