/*
 * A retention wizard page that edits a rule's Subject keyword conditions and shows a summary of
 * its Body, Sender and Recipient conditions. DisplayPage loads the Subject conditions from the
 * host's RuleConfig into listSubject and binds them to the grid; btnAdd_Click and
 * lstKeywords_DeleteCommand change listSubject and rebind, and PersistData reads the grid's data
 * keys back into the rule. In substring mode each keyword is stored wrapped in asterisks, in
 * whole-word mode bare, and toggling the checkbox rewrites every stored keyword. PopulateSummary
 * rebuilds the summary labels after each change.
 */
using System.Text;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using BradaTro.Ada.Elements;

using Telerik.WebControls;

using BradaTro.CS;
using Rule = BradaTro.CS.Rule;

public partial class Pages_ret_text : System.Web.UI.UserControl, IRetentionWizardPage
{
    private IRetentionHostPage hostPage;

    protected override void OnInit(EventArgs e)
    {
        this.btnAdd.Click += new EventHandler(this.btnAdd_Click);
        // The checkbox handler rewrites every keyword in listSubject, not just new ones.
        this.cbWholeWords.CheckedChanged += new EventHandler(this.cbWholeWords_CheckedChanged);
        ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
        base.OnInit(e);
    }

    public string Guid
    {
        get { return hostPage.RuleConfig.Guid; }
    }

    protected void Page_Load(object sender, System.EventArgs e)
    {
        // Label texts are assigned only on the first request; postbacks skip this block.
        if (!Page.IsPostBack)
        {
            string and = StringsProvider1.GetString("/common_policy..AND");
            lbAnd.Text = and;
            lbBodyAnd.Text = and;
            lbSenderAnd.Text = and;            
            
            lbSubject.Text = StringsProvider1.GetString("/common_policy..SubjectContains");
            lbBody.Text = StringsProvider1.GetString("/common_policy..BodyContains");
            btnAdd.Text = StringsProvider1.GetString("/common_policy..AddButton");
            cbWholeWords.Text = StringsProvider1.GetString("/common_policy..MatchWholeWordsCheckBox");
            lblApplyRetentionPolicyIf.Text = StringsProvider1.GetString("/common_policy..ApplyRetentionPolicyIf");
        }
    }

    public void InitPage(IRetentionHostPage host)
    {
        this.hostPage = host;
    }

    public void DisplayPage()
    {
        listSubject = hostPage.RetentionHelper.GetConditions(PropertyType.Subject, hostPage.RuleConfig);

        // The grid is bound only when it has no rows, so keywords added or removed on this page
        // are not replaced by the saved rule when the page is shown again.
        if (this.lstSubject.Items.Count == 0)
        {
            this.lstSubject.DataSource = listSubject;
            this.lstSubject.DataBind();
            // Whole words is checked when there are no keywords and the host's MatchAll is set, or
            // when any keyword lacks the asterisk wrapping; for example "*tax*" and "invoice" give
            // checked, because "invoice" is bare.
            this.cbWholeWords.Checked = (this.listSubject.Count == 0 && hostPage.MatchAll) || this.listSubject.Exists(WholeWords);
        }

        PopulateSummary();
        hostPage.FinishEnabled = false;
    }

    /// <summary>
    /// A value counts as whole-word unless it both starts and ends with "*"; "*tax" and "tax*"
    /// count as whole-word.
    /// </summary>
    private static bool WholeWords(SimpleCondition condition)
    {
        if (condition.Value.StartsWith("*") && condition.Value.EndsWith("*")) return false;

        return true;
    }

    public bool ValidatePage()
    {
        return true;
    }

    protected void btnAdd_Click(object sender, System.EventArgs e)
    {
        bool valid = true;

        string keyword = string.Empty;
        
        if (cbWholeWords.Checked)
        {
            keyword = this.txtSubject.Text;
        }
        else
        {
            // In substring mode the typed text is wrapped in asterisks; the empty check below
            // looks at the typed text itself.
            keyword = string.Format("*{0}*", this.txtSubject.Text);
        }

        if (!string.IsNullOrEmpty(this.txtSubject.Text))
        {
            GridItemCollection sitems = this.lstSubject.Items;

            foreach (GridItem item in sitems)
            {
                // Duplicates are found by comparing the grid's "Value" data key case-insensitively
                // with the wrapped keyword; for example "*Tax*" is rejected when "*tax*" is
                // listed.
                if (((System.Collections.Hashtable)lstSubject.MasterTableView.DataKeyValues[item.ItemIndex])["Value"].ToString().Equals(keyword, StringComparison.InvariantCultureIgnoreCase))
                {
                    valid = false;
                    break;
                }
            }
        }
        else
        {
            valid = false;
        }

        if (!valid)
        {
            hostPage.ShowErrorMessage(StringsProvider1.GetString("/common_policy..ErrorInvalidKeyword"));
            return;
        }

        // The keyword is HTML-encoded before it is stored, so the stored value differs from the
        // typed text when it contains characters such as < or &.
        listSubject.Add(new SimpleCondition(
                        PropertyType.Subject,
                        OperatorType.LIKE,
                        HttpUtility.HtmlEncode(keyword)
            ));

        // The list is sorted before rebinding so that grid row order matches list order, which the
        // delete handler depends on.
        this.listSubject.Sort(new ValueComparer());

        lstSubject.DataSource = this.listSubject;
        lstSubject.DataBind();

        PopulateSummary();

        this.txtSubject.Text = "";
        hostPage.HideErrorMessage();
    }

    protected void lstKeywords_DeleteCommand(object source, GridCommandEventArgs e)
    {
        // The grid row index is used directly as the list index; the Count check skips the removal
        // when listSubject holds fewer entries than the grid row implies.
        int sourceIndex = e.Item.ItemIndex;

        if (sourceIndex < this.listSubject.Count)
        {
            listSubject.RemoveAt(sourceIndex);
            this.lstSubject.DataSource = listSubject;
            lstSubject.DataBind();
            
            PopulateSummary();
        }
    }

    public void PersistData()
    {
        Rule rule = hostPage.RuleConfig;

        // Subject conditions are rebuilt from the grid's data keys rather than from listSubject;
        // conditions on other properties are left as they are.
        hostPage.RetentionHelper.ClearConditions(PropertyType.Subject, ref rule);

        GridItemCollection sitems = this.lstSubject.Items;

        foreach (GridItem item in sitems)
        {
            hostPage.RetentionHelper.AddCondition(PropertyType.Subject, OperatorType.LIKE, ((System.Collections.Hashtable)lstSubject.MasterTableView.DataKeyValues[item.ItemIndex])["Value"].ToString(), ref rule);
        }

        // MatchAll keeps the whole-words choice so DisplayPage can restore the checkbox when no
        // Subject keyword exists.
        hostPage.MatchAll = this.cbWholeWords.Checked;
        hostPage.RuleConfig = rule;
    }

    /// <summary>
    /// Holds the Subject conditions being edited; a new empty list is created with each control
    /// instance, and it fills only through DisplayPage or the handlers.
    /// </summary>
    List<SimpleCondition> listSubject = new List<SimpleCondition>();


    /// <summary>
    /// Subject text comes from listSubject, so it includes unsaved edits; body, sender and
    /// recipient come from the saved RuleConfig. In each section the first value is passed through
    /// formatQuote and each later value through formatOR, with the previous text as the first
    /// argument; for example values a, b and c give formatOR(formatOR(formatQuote(a), b), c).
    /// </summary>
    void PopulateSummary()
    {
        List<SimpleCondition> bodyconditions = hostPage.RetentionHelper.GetConditions(PropertyType.Body, hostPage.RuleConfig);
        List<SimpleCondition> senderconditions = hostPage.RetentionHelper.GetConditions(PropertyType.Sender, hostPage.RuleConfig);
        List<SimpleCondition> recipientconditions = hostPage.RetentionHelper.GetConditions(PropertyType.Recipient, hostPage.RuleConfig);
        string formatQuote = StringsProvider1.GetString("/common_policy..FormatQuote");
        string formatOR = StringsProvider1.GetString("/common_policy..FormatOR");

        //////////// Subject summary
        if (this.listSubject.Count == 0)
        {
            this.lbSubject.Visible = false;
            this.lbSubjectSummary.Visible = false;
        }
        else
        {
            for (int i = 0; i < this.listSubject.Count; i++)
            {
                if (i == 0)
                {
                    this.lbSubject.Visible = true;
                    this.lbSubjectSummary.Text = string.Format(formatQuote, hostPage.RetentionHelper.DisplayKeyword(this.listSubject[i].Value));
                }
                else
                {
                    this.lbSubjectSummary.Text = string.Format(formatOR, this.lbSubjectSummary.Text, hostPage.RetentionHelper.DisplayKeyword(this.listSubject[i].Value));
                }
            }

            this.lbSubjectSummary.Visible = true;
        }

        ////////// Body summary
        this.lbAnd.Visible = bodyconditions.Count > 0 && listSubject.Count > 0;

        if (bodyconditions.Count == 0)
        {
            this.lbBody.Visible = false;
            this.lbBodySummary.Visible = false;
        }
        else
        {
            for (int i = 0; i < bodyconditions.Count; i++)
            {
                if (i == 0)
                {
                    this.lbBody.Visible = true;
                    this.lbBodySummary.Text = string.Format(formatQuote, hostPage.RetentionHelper.DisplayKeyword(bodyconditions[i].Value));
                }
                else
                {
                    this.lbBodySummary.Text = string.Format(formatOR, this.lbBodySummary.Text, hostPage.RetentionHelper.DisplayKeyword(bodyconditions[i].Value));
                }
            }

            this.lbBodySummary.Visible = true;
        }

        ////////// Sender summary
        this.lbBodyAnd.Visible = (senderconditions.Count > 0 && bodyconditions.Count > 0) || (listSubject.Count > 0 && senderconditions.Count > 0);

        // The connector before the sender section, set just above, appears when there are sender
        // conditions and the body or subject section is not empty; lbSenderAnd follows the same
        // rule for recipients.
        if (senderconditions.Count == 0)
        {
            this.lbSender.Visible = false;
            this.lbSenderSummary.Visible = false;
        }
        else
        {
            for (int i = 0; i < senderconditions.Count; i++)
            {
                if (i == 0)
                {
                    this.lbSender.Text = StringsProvider1.GetString("/common_policy..SenderIs");
                    this.lbSender.Visible = true;
                    this.lbSenderSummary.Text = string.Format(formatQuote, hostPage.RetentionHelper.DisplayName(senderconditions[i].Value));
                }
                else
                {
                    // From the second sender on, the label switches to the "either" wording;
                    // recipients do the same.
                    this.lbSender.Text = StringsProvider1.GetString("/common_policy..SenderIsEither");
                    this.lbSenderSummary.Text = string.Format(formatOR, this.lbSenderSummary.Text, hostPage.RetentionHelper.DisplayName(senderconditions[i].Value));
                }
            }

            this.lbSenderSummary.Visible = true;
        }

        ////////// Recipient summary
        this.lbSenderAnd.Visible = (senderconditions.Count > 0 && recipientconditions.Count > 0) ||
                                   (bodyconditions.Count > 0 && recipientconditions.Count > 0) ||
                                   (listSubject.Count > 0 && recipientconditions.Count > 0);

        if (recipientconditions.Count == 0)
        {
            this.lbRecipientSummary.Visible = false;
            this.lbRecipient.Visible = false;
        }
        else
        {
            for (int i = 0; i < recipientconditions.Count; i++)
            {
                if (i == 0)
                {
                    this.lbRecipient.Text = StringsProvider1.GetString("/common_policy..RecipientIs");
                    this.lbRecipient.Visible = true;
                    this.lbRecipientSummary.Text = string.Format(formatQuote, hostPage.RetentionHelper.DisplayName(recipientconditions[i].Value));
                }
                else
                {
                    this.lbRecipient.Text = StringsProvider1.GetString("/common_policy..RecipientIsEither");
                    this.lbRecipientSummary.Text = string.Format(formatOR, this.lbRecipientSummary.Text, hostPage.RetentionHelper.DisplayName(recipientconditions[i].Value));
                }
            }

            this.lbRecipientSummary.Visible = true;
        }
    }

    protected void cbWholeWords_CheckedChanged(object sender, System.EventArgs e)
    {
        // Unchecking wraps each value, for example "tax" becomes "*tax*"; checking removes the
        // first and last character of each value without looking at them, for example "*tax*"
        // becomes "tax".
        for (int i = 0; i < listSubject.Count; i++)
        {
            if (!cbWholeWords.Checked)
            {
                listSubject[i].Value = string.Format("*{0}*", listSubject[i].Value);    
            }
            else
            {
                listSubject[i].Value = listSubject[i].Value.Substring(1, listSubject[i].Value.Length - 2);
            }
        }

        lstSubject.DataSource = this.listSubject;
        lstSubject.DataBind();

        hostPage.HideErrorMessage();
    }

    public string GetKeyword(object s)
    {
        // Casts the bound item to SimpleCondition and returns the helper's display form of its
        // stored value.
        SimpleCondition condition = (SimpleCondition)s;
        return hostPage.RetentionHelper.DisplayKeyword(condition.Value);
    }
}
