/*
 * Collects subject keyword conditions for a category wizard and redraws the same four-part summary
 * as the sender page. Unless whole-words is checked, each keyword is wrapped in asterisks, for
 * example tax becomes *tax*. Toggling the checkbox rewrites every listed value. Keywords are
 * HTML-encoded before they are stored. PersistData copies the grid rows and the checkbox state
 * into the host, and InitPage must be called before anything else.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web;
using System.Web.UI.WebControls;

using Telerik.WebControls;

using LANDETRO.Common.Web.Localization;

using BradaTro.CS;

public class Pages_cat_subject : System.Web.UI.UserControl, ICategoryWizardPage
{
    protected Label lblTitle;
    protected Label lblDescription;
    protected TextBox txtSubject;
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
    protected StringsProvider StringsProvider1;

    /// <summary>
    /// Set by InitPage and used by every handler and wizard method.
    /// </summary>
    private ICategoryHostPage hostPage;
    /// <summary>
    /// Working list bound to lstKeywords, replaced from the host in DisplayPage.
    /// </summary>
    private List<SimpleCondition> listSubject = new List<SimpleCondition>();

    #region Methods

    /// <summary>
    /// Both handlers are attached before base.OnInit, so postback events from the button and the
    /// checkbox reach this control.
    /// </summary>
    protected override void OnInit(EventArgs e)
    {
        this.btnAdd.Click += new EventHandler(this.btnAdd_Click);
        this.cbWholeWords.CheckedChanged += new EventHandler(this.cbWholeWords_CheckedChanged);

        ((ISupportInitialize)this.StringsProvider1).BeginInit();
        ((ISupportInitialize)this.StringsProvider1).EndInit();

        base.OnInit(e);
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        // Texts are set only on the first request and are left alone on postbacks.
        if (!this.Page.IsPostBack)
        {
            string and = this.StringsProvider1.GetString("/common_policy..AND");
            this.lbAnd.Text = and;
            this.lbBodyAnd.Text = and;
            this.lbSenderAnd.Text = and;

            this.lbSubject.Text = this.StringsProvider1.GetString("/common_policy..SubjectContains");
            this.lbBody.Text = this.StringsProvider1.GetString("/common_policy..BodyContains");

            this.btnAdd.Text = this.StringsProvider1.GetString("/common_policy..AddButton");

            this.cbWholeWords.Text = this.StringsProvider1.GetString("/common_policy..MatchWholeWordsCheckBox");

            this.lblApplyRetentionPolicyIf.Text = this.StringsProvider1.GetString("/common_policy..ApplyRetentionPolicyIf");
        }
    }

    /// <summary>
    /// Forms the keyword in its wildcard or whole-word form, rejects empty text or a duplicate,
    /// then adds it encoded, sorts, rebinds and redraws the summary.
    /// </summary>
    protected void btnAdd_Click(object sender, EventArgs e)
    {
        bool retVal = true;
        string addKeyword = string.Empty;

        if (this.cbWholeWords.Checked)
        {
            addKeyword = this.txtSubject.Text;
        }
        else
        {
            // Without whole words the input is surrounded by asterisks, so tax becomes *tax*.
            addKeyword = string.Format("*{0}*", this.txtSubject.Text);
        }

        // The emptiness check uses the raw text. A blank box is rejected even though *{0}* would
        // still produce **.
        if (!string.IsNullOrEmpty(this.txtSubject.Text))
        {
            GridItemCollection items = this.lstKeywords.Items;

            foreach (GridItem item in items)
            {
                // Each row's "Value" key is compared with the formed keyword, ignoring case, so
                // *Tax* and *tax* count as duplicates.
                if (((Hashtable)this.lstKeywords.MasterTableView.DataKeyValues[item.ItemIndex])["Value"].ToString().
                        Equals(addKeyword, StringComparison.InvariantCultureIgnoreCase))
                {
                    retVal = false;
                    break;
                }
            }
        }
        else
        {
            retVal = false;
        }

        if (!retVal)
        {
            this.hostPage.ShowErrorMessage(this.StringsProvider1.GetString("/common_policy..ErrorInvalidKeyword"));
            return;
        }

        // HtmlEncode is applied when the keyword is stored, so a<b typed without whole words is
        // kept as *a&lt;b*.
        this.listSubject.Add(new SimpleCondition(PropertyType.Subject, OperatorType.LIKE, HttpUtility.HtmlEncode(addKeyword)));

        // Sorting keeps grid row order equal to list order, which lstKeywords_DeleteCommand uses
        // to remove by index.
        this.listSubject.Sort(new ValueComparer());
        this.lstKeywords.DataSource = this.listSubject;
        this.lstKeywords.DataBind();

        this.PopulateSummary();

        this.txtSubject.Text = "";
        this.hostPage.HideErrorMessage();
    }

    /// <summary>
    /// Removes the list entry at the clicked row's ItemIndex. An index at or past Count is ignored.
    /// </summary>
    protected void lstKeywords_DeleteCommand(object source, GridCommandEventArgs e)
    {
        int index = e.Item.ItemIndex;

        if (index < this.listSubject.Count)
        {
            this.listSubject.RemoveAt(index);

            this.lstKeywords.DataSource = this.listSubject;
            this.lstKeywords.DataBind();

            this.PopulateSummary();
        }
    }

    /// <summary>
    /// Unchecking wraps every value: tax becomes *tax*. Checking removes the first and last
    /// character of every value: *tax* becomes tax. The stripping happens whether or not those
    /// characters are asterisks.
    /// </summary>
    protected void cbWholeWords_CheckedChanged(object sender, EventArgs e) 
    {
        for (int i = 0; i < this.listSubject.Count; i++ )
        {
            if (!this.cbWholeWords.Checked)
            {
                this.listSubject[i].Value = string.Format("*{0}*", this.listSubject[i].Value);
            }
            else
            {
                this.listSubject[i].Value = this.listSubject[i].Value.Substring(1, this.listSubject[i].Value.Length - 2);
            }
        }

        this.lstKeywords.DataSource = this.listSubject;
        this.lstKeywords.DataBind();
        this.hostPage.HideErrorMessage();
    }

    public void InitPage(ICategoryHostPage host)
    {
        this.hostPage = host;
    }

    /// <summary>
    /// The checkbox state is derived only when the grid is empty. It is checked if there are no
    /// conditions and the host's MatchAll is set, or if any value lacks the surrounding asterisks.
    /// For example, *tax* and fee gives checked, because fee qualifies.
    /// </summary>
    public void DisplayPage()
    {
        this.listSubject = this.hostPage.GetConditions(PropertyType.Subject);

        if (this.lstKeywords.Items.Count == 0)
        {
            this.lstKeywords.DataSource = this.listSubject;
            this.lstKeywords.DataBind();
            this.cbWholeWords.Checked = (this.listSubject.Count == 0 && hostPage.MatchAll) || this.listSubject.Exists(WholeWords);
        }

        this.PopulateSummary();
        // Finish stays disabled while this page is shown.
        this.hostPage.FinishEnabled = false;
    }

    public bool ValidatePage()
    {
        return true;
    }

    /// <summary>
    /// Replaces the host's subject conditions with one LIKE condition per grid row, then stores the
    /// checkbox as MatchAll.
    /// </summary>
    public void PersistData()
    {
        this.hostPage.ClearConditions(PropertyType.Subject);
        GridItemCollection items = this.lstKeywords.Items;

        foreach (GridItem item in items)
        {
            this.hostPage.AddCondition(PropertyType.Subject, OperatorType.LIKE,
                ((Hashtable)this.lstKeywords.MasterTableView.DataKeyValues[item.ItemIndex])["Value"].ToString());
        }

        this.hostPage.MatchAll = this.cbWholeWords.Checked;
    }

    /// <summary>
    /// A value counts as a whole word unless it both starts and ends with an asterisk, so *tax
    /// returns true.
    /// </summary>
    private static bool WholeWords(SimpleCondition condition)
    {
        if (condition.Value.StartsWith("*") && condition.Value.EndsWith("*"))
            return false;
        else
            return true;

    }

    private void PopulateSummary()
    {
        // Populate summary with Sender and Body data.
        List<SimpleCondition> body = this.hostPage.GetConditions(PropertyType.Body);
        // Here sender comes from the host and subject from listSender, the reverse of the sender
        // page, so unsaved keywords appear in the summary.
        List<SimpleCondition> sender = this.hostPage.GetConditions(PropertyType.Sender);
        List<SimpleCondition> recipient = this.hostPage.GetConditions(PropertyType.Recipient);

        string inQ = this.StringsProvider1.GetString("/common_policy..FormatQuote");
        string inOr = this.StringsProvider1.GetString("/common_policy..FormatOR");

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
                    this.lbSubjectSummary.Text = string.Format(inQ, this.hostPage.DisplayKeyword(this.listSubject[i].Value));
                }
                else
                {
                    this.lbSubjectSummary.Text = string.Format(inOr, this.lbSubjectSummary.Text, this.hostPage.DisplayKeyword(this.listSubject[i].Value));
                }
            }

            this.lbSubjectSummary.Visible = true;

        }
        // The subject/body connector needs both groups.
        this.lbAnd.Visible = ((body.Count > 0) && (this.listSubject.Count > 0));

        if (body.Count == 0)
        {
            this.lbBody.Visible = false;
            this.lbBodySummary.Visible = false;
        }
        else
        {
            for (int i = 0; i < body.Count; i++)
            {
                if (i == 0)
                {
                    this.lbBody.Visible = true;
                    this.lbBodySummary.Text = string.Format(inQ, this.hostPage.DisplayKeyword(body[i].Value));
                }
                else
                {
                    this.lbBodySummary.Text = string.Format(inOr, this.lbBodySummary.Text, this.hostPage.DisplayKeyword(body[i].Value));
                }
            }

            this.lbBodySummary.Visible = true;

        }

        // Contd since the condition couldnt be added to the last statement
        this.lbBodyAnd.Visible = ((sender.Count > 0) && (body.Count > 0)) || ((this.listSubject.Count > 0) && (sender.Count > 0));

        // Sender text uses DisplayName and switches to SenderIsEither from the second entry
        // onward.
        if (sender.Count == 0)
        {
            this.lbSender.Visible = false;
            this.lbSenderSummary.Visible = false;
        }
        else
        {
            for (int i = 0; i < sender.Count; i++)
            {
                if (i == 0)
                {
                    this.lbSender.Text = this.StringsProvider1.GetString("/common_policy..SenderIs");
                    this.lbSender.Visible = true;
                    this.lbSenderSummary.Text = string.Format(inQ, this.hostPage.DisplayName(sender[i].Value));
                }
                else
                {
                    this.lbSender.Text = this.StringsProvider1.GetString("/common_policy..SenderIsEither");
                    this.lbSenderSummary.Text = string.Format(inOr, this.lbSenderSummary.Text, this.hostPage.DisplayName(sender[i].Value));
                }
            }

            this.lbSenderSummary.Visible = true;

        }
        // The connector before the recipient part is shown when recipients exist with at least one
        // earlier group.
        this.lbSenderAnd.Visible = ((recipient.Count > 0) && (sender.Count > 0)) || ((recipient.Count > 0) && (body.Count > 0)) || ((this.listSubject.Count > 0) && (recipient.Count > 0));

        if (recipient.Count == 0)
        {
            this.lbRecipientSummary.Visible = false;
            this.lbRecipient.Visible = false;
        }
        else
        {
            for (int i = 0; i < recipient.Count; i++)
            {
                if (i == 0)
                {
                    this.lbRecipient.Text = this.StringsProvider1.GetString("/common_policy..RecipientIs");
                    this.lbRecipient.Visible = true;
                    this.lbRecipientSummary.Text = string.Format(inQ, this.hostPage.DisplayName(recipient[i].Value));
                }
                else
                {
                    this.lbRecipient.Text = this.StringsProvider1.GetString("/common_policy..RecipientIsEither");
                    this.lbRecipientSummary.Text = string.Format(inOr, this.lbRecipientSummary.Text, this.hostPage.DisplayName(recipient[i].Value));
                }
            }

            this.lbRecipientSummary.Visible = true;

        }
    }

    //used to display keywords in the GridView
    public string GetKeyword(object s)
    {
        // Called with a bound row. It throws InvalidCastException unless that row is a
        // SimpleCondition, and returns the host's display form of the keyword.
        SimpleCondition o = (SimpleCondition)s;
        return this.hostPage.DisplayKeyword(o.Value);
    }
    #endregion
}
