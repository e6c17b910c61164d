/*
 * Review step of the retention wizard that summarizes the rule held by the host page. DisplayPage
 * reads the rule's conditions into one list per property: subject, body, sender, recipient and
 * spam. It then fills the summary labels through PopulateSummary and shows lblAll only when every
 * condition group is a catch-all. Last, it picks the conditions text from the first action's
 * retention period and whether the rule is a spam rule. Page_Load sets only the fixed label texts,
 * on the first request.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;
using LANDETRO.Common.Web.Localization;

using BradaTro.CS;

public class Pages_ret_review : System.Web.UI.UserControl, IRetentionWizardPage
{
    private IRetentionHostPage hostPage;
    protected Label lblTitle;
    protected Label lblAll;
    protected Label lblConditions;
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
    protected Label lblSPAMNote;
    protected Label lblNote;
    protected StringsProvider StringsProvider1;
    /// <summary>
    /// Start empty and are replaced in DisplayPage; PopulateSummary reads them, so it must run
    /// after they are loaded.
    /// </summary>
    private List<SimpleCondition> listSubject = new List<SimpleCondition>();
    private List<SimpleCondition> listBody = new List<SimpleCondition>();
    private List<SimpleCondition> listSender = new List<SimpleCondition>();
    private List<SimpleCondition> listRecipient = new List<SimpleCondition>();
    private List<SimpleCondition> listSPAM = new List<SimpleCondition>();

    protected override void OnInit( EventArgs e )
    {
        ((System.ComponentModel.ISupportInitialize)StringsProvider1).BeginInit();
        ((System.ComponentModel.ISupportInitialize)StringsProvider1).EndInit();
        base.OnInit( e );
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        // Fixed texts are set only on the first request; on postbacks the labels keep their texts
        // through view state.
        if (!Page.IsPostBack)
        {
            // Get AndStrings
            string str = StringsProvider1.GetString("/common_policy..AND");
            lbAnd.Text = str;
            lbBodyAnd.Text = str;
            lbSenderAnd.Text = str;

            // Get static strings
            lbSubject.Text = StringsProvider1.GetString("/common_policy..SubjectContains");
            lbBody.Text = StringsProvider1.GetString("/common_policy..BodyContains");

            if (Request.QueryString["SPAM"] != null && Request.QueryString["SPAM"].ToString().Trim().Equals("true", StringComparison.InvariantCultureIgnoreCase))
            {
                lblSPAMNote.Visible = true;
            }
        }
    }

    #region IRetentionWizard member methods

    public void InitPage(IRetentionHostPage host)
    {
        hostPage = host;
    }

    public void DisplayPage()
    {
        // These lists must be filled before PopulateSummary and the checks below, which read them.
        listSubject = hostPage.RetentionHelper.GetConditions(PropertyType.Subject, hostPage.RuleConfig);
        listBody = hostPage.RetentionHelper.GetConditions(PropertyType.Body, hostPage.RuleConfig);
        listSender = hostPage.RetentionHelper.GetConditions(PropertyType.Sender, hostPage.RuleConfig);
        listRecipient = hostPage.RetentionHelper.GetConditions(PropertyType.Recipient, hostPage.RuleConfig);
        listSPAM = hostPage.RetentionHelper.GetConditions(PropertyType.Spam, hostPage.RuleConfig);

        PopulateSummary();

		// lblAll is visible when every non-empty subject, body, sender and recipient list has at
		// least one catch-all condition and there are no spam conditions. For example, subject
		// ["*"] with sender ["a@b"] hides it, because the sender list has no catch-all.
		if (((listSubject.Count == 0) || listSubject.Exists(ValidCondition))
			&& ((listBody.Count == 0) || listBody.Exists(ValidCondition))
            && ((listSender.Count == 0) || listSender.Exists(ValidCondition))
            && ((listRecipient.Count == 0) || listRecipient.Exists(ValidCondition))
			&& (listSPAM.Count == 0))
		{
			// visibility, unlike display, keeps the label's space in the layout when it is hidden.
			lblAll.Attributes.Add("style", "visibility:visible");
		}
		else
		{
			lblAll.Attributes.Add("style", "visibility:hidden");
		}

		// Get action in rule config
		BradaTro.CS.Action action = hostPage.RetentionHelper.GetAction(hostPage.RuleConfig.Actions[0].Type, hostPage.RuleConfig);

		// A period above zero is put into the days text; zero or less uses the immediate text. The
		// spam wording is used only when there is exactly one spam condition.
		if (action.RetentionPeriod > 0)
		{
			if (listSPAM.Count == 1)
			{
				lblConditions.Text = string.Format(StringsProvider1.GetString("/ret_review_ascx..conditionsSPAMDaysFormat"), action.RetentionPeriod);
			}
			else
			{
				lblConditions.Text = string.Format(StringsProvider1.GetString("/ret_review_ascx..conditionsDaysFormat"), action.RetentionPeriod);
			}
		}
		else
		{
			// Immediately
			if (listSPAM.Count == 1)
			{
				lblConditions.Text = StringsProvider1.GetString("/ret_review_ascx..conditionsSPAMImmediately");
			}
			else
			{
				lblConditions.Text = StringsProvider1.GetString("/ret_review_ascx..conditionsImmediately");
			}
		}
    }

    public bool ValidatePage()
    {
        return true;
    }

    public void PersistData()
    {
    }

    #endregion

    #region private methods
    /// <summary>
    /// Subject and body conditions count as catch-all when their displayed keyword is "*" or "*@*".
    /// Sender and recipient conditions count when the raw value is "*@*". Spam conditions always
    /// count, and any other property never does. All comparisons ignore case.
    /// </summary>
    private bool ValidCondition(SimpleCondition condition)
    {
        bool valid = false;
        switch (condition.Property)
        {
            case PropertyType.Subject:
            case PropertyType.Body:
                {
                    if (hostPage.RetentionHelper.DisplayKeyword(condition.Value).Equals("*", StringComparison.InvariantCultureIgnoreCase) ||
                            hostPage.RetentionHelper.DisplayKeyword(condition.Value).Equals("*@*", StringComparison.InvariantCultureIgnoreCase))
                    {
                        valid = true;
                    }
                    break;
                }
            case PropertyType.Sender:
            case PropertyType.Recipient:
                {
                    if (condition.Value.Equals("*@*", StringComparison.InvariantCultureIgnoreCase))
                    {
                        valid = true;
                    }
                    break;
                }
			case PropertyType.Spam:
				{
					valid = true;
					break;
				}
            default:
                {
                    break;
                }
        }
        return valid;
    }

    /// <summary>
    /// Each group is built the same way: the first value goes through formatQuote, and each later
    /// value is joined to the text so far with formatOR. For values a, b and c the text becomes
    /// OR(OR(Quote(a), b), c).
    /// </summary>
    private void PopulateSummary()
    {
        // Get format strings
        string formatQuote = StringsProvider1.GetString("/common_policy..FormatQuote");
        string formatOR = StringsProvider1.GetString("/common_policy..FormatOR");

		// If SPAM policy, hide policy panel
        if (listSPAM.Count == 1)
        {
            // Exactly one spam condition hides the whole panel; with zero or several spam
            // conditions the panel is filled in.
            Panel1.Visible = false;
        }
        else
        {
            // Subjects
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
                        lbSubjectSummary.Text = string.Format(formatOR, lbSubjectSummary.Text, hostPage.RetentionHelper.DisplayKeyword(listSubject[i].Value));
                    }
                }
                lbSubjectSummary.Visible = true;
            }

            // AND label
            lbAnd.Visible = (listBody.Count > 0) && (listSubject.Count > 0);

            // Bodies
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
                        lbBodySummary.Text = string.Format(formatOR, lbBodySummary.Text, hostPage.RetentionHelper.DisplayKeyword(listBody[i].Value));
                    }
                }
                lbBodySummary.Visible = true;
            }

            // AND label
            lbBodyAnd.Visible = ((listSender.Count > 0) && (listBody.Count > 0))
                                || ((listSubject.Count > 0) && (listSender.Count > 0));

            // From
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
                        // Senders and recipients go through DisplayName rather than
                        // DisplayKeyword, and the label is switched to the "either" wording once a
                        // second value appears.
                        lbSender.Text = StringsProvider1.GetString("/common_policy..SenderIs");
                        lbSender.Visible = true;
                        lbSenderSummary.Text = string.Format(formatQuote, hostPage.RetentionHelper.DisplayName(listSender[i].Value));
                    }
                    else
                    {
                        lbSender.Text = StringsProvider1.GetString("/common_policy..SenderIsEither");
                        lbSenderSummary.Text = string.Format(formatOR, lbSenderSummary.Text, hostPage.RetentionHelper.DisplayName(listSender[i].Value));
                    }
                }
                lbSenderSummary.Visible = true;
            }

            // AND label
            lbSenderAnd.Visible = ((listSender.Count > 0) && (listRecipient.Count > 0))
                                  || ((listBody.Count > 0) && (listRecipient.Count > 0))
                                  || ((listSubject.Count > 0) && (listRecipient.Count > 0));

            // Recipients
            if (listRecipient.Count == 0)
            {
                lbRecipientSummary.Visible = false;
                lbRecipient.Visible = false;
            }
            else
            {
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
                        // Rewritten on each pass, so with two or more recipients the label ends
                        // with the "either" wording.
                        lbRecipient.Text = StringsProvider1.GetString("/common_policy..RecipientIsEither");
                        lbRecipientSummary.Text = string.Format(formatOR, lbRecipientSummary.Text, hostPage.RetentionHelper.DisplayName(listRecipient[i].Value));
                    }
                }
                lbRecipientSummary.Visible = true;
            }
        }
    }
    #endregion

}
