/*
 * Collects the sender conditions for a category wizard, either e-mail addresses or directory
 * users, and shows a running summary of every condition the host page holds. InitPage must run
 * first, because every other member calls through hostPage. DisplayPage loads the sender list from
 * the host, binds the grid only when it is empty, and redraws the summary. btnAdd_Click checks the
 * new entry and rejects duplicates against the grid's data keys, then adds, sorts and rebinds.
 * PersistData rewrites the host's sender conditions from the grid rows rather than from
 * listSender.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web.UI.WebControls;

using Telerik.WebControls;

using LANDETRO.Common.Web.Localization;

using BradaTro.CS;

public class Pages_cat_sender : System.Web.UI.UserControl, ICategoryWizardPage
{
    /// <summary>
    /// Set only by InitPage. Every handler and wizard method dereferences it, so InitPage has to be
    /// called before any of them.
    /// </summary>
    private ICategoryHostPage hostPage;
    /// <summary>
    /// Working list bound to lstAddresses. It starts empty, and DisplayPage replaces it with the
    /// list the host returns for PropertyType.Sender.
    /// </summary>
    private List<SimpleCondition> listSender = new List<SimpleCondition>();

    protected Label lblTitle;
    protected Label lblDescription;
    protected RadComboBox ddlSender;
    protected TextBox txtSender;
    protected RadComboBox comboSenders;
    protected Button btnAdd;
    protected Panel Panel2;
    protected RadGrid lstAddresses;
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

    #region Methods

    /// <summary>
    /// The Click handler is attached before base.OnInit. StringsProvider1 is given a matching
    /// BeginInit/EndInit pair so it is initialized before Page_Load reads strings from it.
    /// </summary>
    protected override void OnInit(EventArgs e)
    {
        this.btnAdd.Click += new EventHandler(this.btnAdd_Click);

        ((ISupportInitialize)this.StringsProvider1).BeginInit();
        ((ISupportInitialize)this.StringsProvider1).EndInit();

        base.OnInit(e);
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        // Localized texts and the two combo entries are set only on the first request. Postbacks
        // leave the controls as they are, so a selection made in ddlSender is not reset.
        if (!this.Page.IsPostBack)
        {
            string and = this.StringsProvider1.GetString("/common_policy..AND");
            this.lbAnd.Text = and;
            this.lbBodyAnd.Text = and;
            this.lbSenderAnd.Text = and;

            this.lbSubject.Text = this.StringsProvider1.GetString("/common_policy..SubjectContains");
            this.lbBody.Text = this.StringsProvider1.GetString("/common_policy..BodyContains");

            this.btnAdd.Text = this.StringsProvider1.GetString("/common_policy..AddButton");

            this.lblApplyRetentionPolicyIf.Text = this.StringsProvider1.GetString("/common_policy..ApplyRetentionPolicyIf");

            // Update the RadComboBox on this page with localizable resources
            this.ddlSender.Items.Clear();
            // The item values "email" and "user" are the strings that btnAdd_Click and DisplayPage
            // compare SelectedValue against.
            this.ddlSender.Items.Add(new RadComboBoxItem(this.StringsProvider1.GetString("/common_policy..Email"), "email"));
            this.ddlSender.Items.Add(new RadComboBoxItem(this.StringsProvider1.GetString("/common_policy..User"), "user"));
            this.comboSenders.LoadingMessage = this.StringsProvider1.GetString("/common_policy..LoadingUsers");
            this.txtSender.ToolTip = this.StringsProvider1.GetString("/common_policy..EmailTooltip");
        }
    }

    /// <summary>
    /// Builds one sender value from the active input, rejects it if it is empty, invalid or already
    /// listed, then appends it, re-sorts, rebinds the grid and redraws the summary.
    /// </summary>
    protected void btnAdd_Click(object sender, EventArgs e)
    {
        bool retVal = true;
        string addSender = string.Empty;

        if (this.ddlSender.SelectedValue == "user")
        {
            if (!string.IsNullOrEmpty(this.comboSenders.Value))
            {
                // In the format string the doubled braces are literal braces, so a combo value of
                // abc becomes {abc}. GetImage later relies on that wrapping to pick the user icon.
                addSender = string.Format("{{{0}}}", this.comboSenders.Value);
            }
            else
            {
                retVal = false;
            }
        }
        else if (!string.IsNullOrEmpty(this.txtSender.Text) && this.hostPage.IsValidEmail(this.txtSender.Text))
        {
            // Any selection other than "user", including no selection, takes this branch. The text
            // must be non-empty and must pass the host's IsValidEmail.
            addSender = this.txtSender.Text;
        }
        else
        {
            retVal = false;
        }

        if (retVal)
        {
            GridItemCollection items = this.lstAddresses.Items;

            foreach (GridItem item in items)
            {
                if (((Hashtable)this.lstAddresses.MasterTableView.DataKeyValues[item.ItemIndex])["Value"].ToString().
                        Equals(addSender, StringComparison.InvariantCultureIgnoreCase))
                {
                    retVal = false;
                    break;
                }
            }
        }

        // One message covers all three failures: no user chosen, a bad address and a duplicate.
        // The list and the grid stay unchanged.
        if (!retVal)
        {
            this.hostPage.ShowErrorMessage(this.StringsProvider1.GetString("/common_policy..ErrorInvalidSender"));
            return;
        }

        // The value is stored exactly as built above, with the LIKE operator.
        this.listSender.Add(new SimpleCondition(PropertyType.Sender, OperatorType.LIKE, addSender));

        // Sort the lis.
        this.listSender.Sort(new ValueComparer());
        // The sort happens before binding so that row order in the grid matches positions in
        // listSender, which lstAddresses_DeleteCommand depends on.
        this.lstAddresses.DataSource = this.listSender;
        this.lstAddresses.DataBind();

        this.PopulateSummary();

        // Inputs are cleared for the next entry, and any error left from an earlier failed add is
        // hidden.
        comboSenders.Value = "";
        comboSenders.Text = "";
        this.txtSender.Text = "";
        this.hostPage.HideErrorMessage();
    }

    /// <summary>
    /// The grid row's ItemIndex is used directly as the position in listSender. An index at or past
    /// Count, for example 3 with three items, is ignored, so the grid is not rebound.
    /// </summary>
    protected void lstAddresses_DeleteCommand(object source, GridCommandEventArgs e)
    {
        // Delete the cell.
        int index = e.Item.ItemIndex;

        if (index < this.listSender.Count)
        {
            this.listSender.RemoveAt(index);

            this.lstAddresses.DataSource = this.listSender;
            this.lstAddresses.DataBind();

            this.PopulateSummary();
        }
    }

    /// <summary>
    /// Switching between user and e-mail only clears the error. Which input is visible is decided
    /// in DisplayPage.
    /// </summary>
    protected void ddlSender_SelectedIndexChanged(object o, RadComboBoxSelectedIndexChangedEventArgs e)
    {
        this.hostPage.HideErrorMessage();
    }

    public void InitPage(ICategoryHostPage host)
    {
        this.hostPage = host;
    }

    /// <summary>
    /// Reloads listSender from the host on every call. The grid is bound only when it has no rows,
    /// so rows already shown are not replaced by the host's list.
    /// </summary>
    public void DisplayPage()
    {
        this.listSender = this.hostPage.GetConditions(PropertyType.Sender);

        if (this.ddlSender.SelectedValue == "user")
        {
            this.txtSender.Visible = false;
            this.comboSenders.Visible = true;
        }
        else
        {
            this.txtSender.Visible = true;
            this.comboSenders.Visible = false;
        }

        if (this.lstAddresses.Items.Count == 0)
        {
            this.lstAddresses.DataSource = this.listSender;
            this.lstAddresses.DataBind();
        }

        this.PopulateSummary();
    }

    /// <summary>
    /// Always passes, because entries are checked when they are added.
    /// </summary>
    public bool ValidatePage()
    {
        return true;
    }

    /// <summary>
    /// Clears the host's sender conditions, then adds one LIKE condition per grid row from its
    /// "Value" key. An empty grid leaves the host with no sender conditions.
    /// </summary>
    public void PersistData()
    {
        this.hostPage.ClearConditions(PropertyType.Sender);
        GridItemCollection items = this.lstAddresses.Items;

        foreach (GridItem item in items)
        {
            this.hostPage.AddCondition(PropertyType.Sender, OperatorType.LIKE, 
                ((Hashtable)this.lstAddresses.MasterTableView.DataKeyValues[item.ItemIndex])["Value"].ToString());
        }
    }

    /// <summary>
    /// Builds the summary from four groups. Subject, body and recipient come from the host, but
    /// sender comes from listSender, so additions not yet persisted are already shown.
    /// </summary>
    private void PopulateSummary()
    {
        List<SimpleCondition> subject = this.hostPage.GetConditions(PropertyType.Subject);
        List<SimpleCondition> body = this.hostPage.GetConditions(PropertyType.Body);
        List<SimpleCondition> recipient = this.hostPage.GetConditions(PropertyType.Recipient);

        // inQ is formatted with a single value. inOr is formatted with the text built so far plus
        // the next value. For subjects a, b and c the result is inQ(a), then inOr(that, b), then
        // inOr(that, c).
        string inQ = this.StringsProvider1.GetString("/common_policy..FormatQuote");
        string inOr = this.StringsProvider1.GetString("/common_policy..FormatOR");

        // subject
        if (subject.Count == 0)
        {
            this.lbSubject.Visible = false;
            this.lbSubjectSummary.Visible = false;
        }
        else
        {
            for (int i = 0; i < subject.Count; i++)
            {
                if (i == 0)
                {
                    this.lbSubject.Visible = true;
                    this.lbSubjectSummary.Text = string.Format(inQ, this.hostPage.DisplayKeyword(subject[i].Value));
                }
                else
                {
                    this.lbSubjectSummary.Text = string.Format(inOr, this.lbSubjectSummary.Text, this.hostPage.DisplayKeyword(subject[i].Value));
                }
            }

            this.lbSubjectSummary.Visible = true;
        }
        // The first connector is shown only when both subject and body conditions exist.
        this.lbAnd.Visible = body.Count > 0 && subject.Count > 0;

        // body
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
                    this.lbBodySummary.Text = string.Format(inOr, this.lbBodySummary.Text,
                            this.hostPage.DisplayKeyword(body[i].Value));
                }
            }

            this.lbBodySummary.Visible = true;

        }

        // Contd since the condition couldnt be added to the last statement
        this.lbBodyAnd.Visible = this.listSender.Count > 0 && body.Count > 0 || subject.Count > 0 && this.listSender.Count > 0;

        // sender
        if (this.listSender.Count == 0)
        {
            this.lbSender.Visible = false;
            this.lbSenderSummary.Visible = false;
        }
        else
        {
            // A second sender switches the label from SenderIs to SenderIsEither. Values go
            // through DisplayName rather than DisplayKeyword.
            for (int i = 0; i < this.listSender.Count; i++)
            {
                if (i == 0)
                {
                    this.lbSender.Text = this.StringsProvider1.GetString("/common_policy..SenderIs");
                    this.lbSender.Visible = true;
                    this.lbSenderSummary.Text = string.Format(inQ, this.hostPage.DisplayName(this.listSender[i].Value));
                }
                else
                {
                    this.lbSender.Text = this.StringsProvider1.GetString("/common_policy..SenderIsEither");
                    this.lbSenderSummary.Text = string.Format(inOr, this.lbSenderSummary.Text, this.hostPage.DisplayName(this.listSender[i].Value));
                }
            }

            this.lbSenderSummary.Visible = true;

        }
        // The connector before the recipient part is shown when recipients exist together with any
        // earlier group.
        this.lbSenderAnd.Visible = this.listSender.Count > 0 && recipient.Count > 0 || body.Count > 0 && recipient.Count > 0 || subject.Count > 0 && recipient.Count > 0;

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

    /// <summary>
    /// Identifies if the item is a user or a mailaddress
    /// scope by what is in the {} for a user,
    /// account will be the GUID
    /// group will be the GroupID
    /// </summary>
    /// <param name="s"></param>
    /// <returns></returns>
    public string GetImage(object s)
    {
        SimpleCondition o = (SimpleCondition)s;
        if (o.Value.StartsWith("{") && o.Value.EndsWith("}"))
            return "~/Img/aduser.gif";
        else
            return "~/Img/emailaddress.gif";
    }

    /// <summary>
    /// Returns the host's display form of the stored value, so a user written in braces is not
    /// shown raw.
    /// </summary>
    public string ResolveSender(object s)
    {
        SimpleCondition o = (SimpleCondition)s;
        return this.hostPage.DisplayName(o.Value);
    }

    /// <summary>
    /// Localized text for when no sender can be found.
    /// </summary>
    protected string GetNoSendersFound()
    {
        return this.StringsProvider1.GetString("/common_policy..NoSendersFound");
    }
    #endregion
}
