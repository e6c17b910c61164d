/*
 * A retention wizard page that edits the Delete action of the host's rule: delete immediately,
 * stored as a retention period of 0, or delete after a number of days. The host calls InitPage
 * first, then DisplayPage to set the radio buttons and day box from the rule's existing Delete
 * action, ValidatePage to check the day count, and PersistData to clear the rule's actions and add
 * the chosen one back. The control keeps no rule state of its own and reads and writes everything
 * through hostPage.RuleConfig.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using BradaTro.CS;
using Rule = BradaTro.CS.Rule;

public partial class Pages_ret_actions : System.Web.UI.UserControl, IRetentionWizardPage
{
    private IRetentionHostPage hostPage;

    protected override void OnInit(EventArgs e)
    {
        // Both radio buttons use one handler, so switching in either direction clears an error
        // left by an earlier failed validation.
        this.rbAfter.CheckedChanged += new EventHandler(this.rbImmediate_CheckedChanged);
        this.rbImmediate.CheckedChanged += new EventHandler(this.rbImmediate_CheckedChanged);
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
        this.imgError.Visible = false;
    }

    protected void rbImmediate_CheckedChanged(object sender, EventArgs e)
    {
        hostPage.HideErrorMessage();
    }
    
    public void InitPage(IRetentionHostPage host)
    {
        this.hostPage = host;
    }

    public void DisplayPage()
    {
        BradaTro.CS.Action action = hostPage.RetentionHelper.GetAction(ActionType.Delete, hostPage.RuleConfig);
        if (action != null)
        {
            // A positive period means delete after that many days; zero or less is shown as the
            // immediate option, which PersistData saves as 0.
            if (action.RetentionPeriod > 0)
            {
                rbAfter.Checked = true;
                // The box is filled only when empty, so a value already typed on this page
                // survives a repeat DisplayPage call.
                if (string.IsNullOrEmpty(txtDays.Text))
                {
                    txtDays.Text = action.RetentionPeriod.ToString();
                }
            }
            else
            {
                this.rbImmediate.Checked = true;
            }
        }
        else
        {
            // With no Delete action yet, the page defaults to deleting after 30 days.
            rbAfter.Checked = true;
            if (string.IsNullOrEmpty(txtDays.Text))
            {
                txtDays.Text = "30";  // default retention day 
            }
        }

        txtDays.Enabled = rbAfter.Checked;
        txtDays.CssClass = rbAfter.Checked? "editbox" : "editbox editbox_disabled";
        lbDays.Enabled = rbAfter.Checked;
    }

    public bool ValidatePage()
    {
        bool valid = true;

        if (rbAfter.Checked == true) // Even if the number is not validated, the user shoul see the error messages only when he check the rbAfter radio button.
        {
            int days;
            // Accepted range is 1 to 90000 inclusive; for example "0", "-5", "abc" and "90001" all
            // fail.
            if (string.IsNullOrEmpty(txtDays.Text.Trim()) || !int.TryParse(txtDays.Text, out days) || days <= 0 || days > 90000)
            {
                valid = false;
                hostPage.ShowErrorMessage(
                    StringsProvider1.GetString("/ret_actions_ascx..ErrorInvalidNumberOfDays"));
                imgError.ImageUrl = this.Page.ResolveUrl("~/Img/exclamation.gif");
                imgError.Visible = true;
            }
        }

        return valid;
    }

    public void PersistData()
    {
        bool valid = true;
        
        Rule rule = hostPage.RuleConfig;

        // Actions are cleared first so the rule ends with at most one Delete action; if the day
        // count fails validation, the rule is saved with no action at all.
        hostPage.RetentionHelper.ClearActions(ref rule);

        BradaTro.CS.Action action = null;
        
        if (rbAfter.Checked == true)
        {
            if (ValidatePage())
            {
                // Parse cannot fail here because ValidatePage has just accepted the same text.
                action = new BradaTro.CS.Action(ActionType.Delete, "", "", Int32.Parse(txtDays.Text));
            }
            else
            {
                valid = false;
            }
        }
        else
        {
            action = new BradaTro.CS.Action(ActionType.Delete, "", "", 0);
        }

        if (valid)
        {
            this.hostPage.RetentionHelper.AddAction(action, ref rule);
        }

        // The rule is written back because ClearActions and AddAction take it by ref.
        hostPage.RuleConfig = rule;
    }
}
