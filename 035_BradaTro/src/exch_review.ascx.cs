/*
 * Implements the review page of the Exchange policy wizard. DisplayPage copies the rule's folders
 * and mailboxes into fields and builds the same quoted, OR-joined summaries as the folders page.
 * It shows the "all" label only when some folder entry is exactly "*". The page accepts every
 * state and saves nothing.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using LANDETRO.Common.Web.Localization;
using BradaTro.CS;


public class Pages_exch_review : System.Web.UI.UserControl, IExchangeWizardPage
{
    protected Label lblTitle;
    protected Label lblAll;
    protected Label lblPolicyConditions;
    protected Panel Panel2;
    protected Label lblFolders;
    protected Label lblFolderSummary;
    protected Label lblUsers;
    protected Label lblUsersSummary;
    protected Label lblNote;
    protected StringsProvider StringsProvider1;
    
    #region Web Form Designer generated code
    override protected void OnInit(EventArgs e)
	{
		//
		// CODEGEN: This call is required by the ASP.NET Web Form Designer.
		//
		InitializeComponent();
		base.OnInit(e);
	}
		
	/// <summary>
	///		Required method for Designer support - do not modify
	///		the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	{
        ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
	}
	#endregion

    /// <summary>
    /// Host page set by InitPage and read by DisplayPage.
    /// </summary>
    private IExchangeHostPage hostPage;
    
    /// <summary>
    /// Both lists are replaced by the rule's lists in DisplayPage before PopulateSummary reads
    /// them.
    /// </summary>
    private List<string> listFolders = new List<string>();
    private List<Mailbox> listMailboxes = new List<Mailbox>();

    protected void Page_Load(object sender, System.EventArgs e)
    {
        if (!Page.IsPostBack)
        {
            lblPolicyConditions.Text = StringsProvider1.GetString("/common_policy..PolicyConditions");
            lblFolders.Text = StringsProvider1.GetString("/common_policy..ExcludeFolders");
            lblUsers.Text = StringsProvider1.GetString("/common_policy..ApplesToUsers");
        }           
    }

    public void InitPage(IExchangeHostPage host)
    {
        hostPage = host;
    }

    public void DisplayPage()
    {
        listFolders = hostPage.RuleConfig.Folders;
        listMailboxes = hostPage.RuleConfig.Mailboxes;

        PopulateSummary();

        if (listFolders.Exists(ValidCondition)) // asterisk present in string.
        {
            // A CSS visibility style is used instead of Visible, so the label is still rendered
            // and keeps its space while hidden.
            lblAll.Attributes.Add("style", "visibility:visible");
        }
        else
        {
            lblAll.Attributes.Add("style", "visibility:hidden");
        }
    }

    public bool ValidatePage()
    {
        return true;
    }

    public void PersistData()
    {
    }

    /// <summary>
    /// Matches only an entry equal to "*"; for example "*" matches, but "Inbox*" does not.
    /// </summary>
    private bool ValidCondition(string condition)
    {
        bool isValid = false;
        if (condition.Equals("*", StringComparison.InvariantCultureIgnoreCase))
        {
            isValid = true;
        }
        return isValid;
    }

    /// <summary>
    /// Builds the summaries from the fields. The first entry is quoted and each later one is joined
    /// with FormatOR. A mailbox matching AllUsers takes precedence over listing names, and empty
    /// lists hide their labels.
    /// </summary>
    private void PopulateSummary()
    {
        if (listFolders.Count == 0)
        {
            lblFolders.Visible = false;
            lblFolderSummary.Visible = false;
        }
        else
        {
            for (int i = 0; i < listFolders.Count; i++)
            {
                if (i == 0)
                {
                    lblFolders.Visible = true;
                    lblFolderSummary.Text = string.Format(StringsProvider1.GetString("/common_policy..FormatQuote"), listFolders[i]);
                }
                else
                {
                    lblFolderSummary.Text = string.Format(StringsProvider1.GetString("/common_policy..FormatOR"), lblFolderSummary.Text, listFolders[i]);
                }
            }
            lblFolderSummary.Visible = true;
        }

        if (listMailboxes.Exists(ExchangeHelper.AllUsers))
        {
            lblUsers.Visible = true;
            lblUsersSummary.Visible = true;
            lblUsersSummary.Text = StringsProvider1.GetString("/common_policy..AllUsers");
        }
        else if (listMailboxes.Count == 0)
        {
            lblUsersSummary.Visible = false;
            lblUsers.Visible = false;
        }
        else
        {
            for (int i = 0; i < listMailboxes.Count; i++)
            {
                if (i == 0)
                {
                    lblUsers.Visible = true;
                    lblUsersSummary.Text = string.Format(StringsProvider1.GetString("/common_policy..FormatQuote"), hostPage.ExchangeHelper.DisplayName(listMailboxes[i].Data, listMailboxes[i].Type == MailboxType.User));
                }
                else
                {
                    lblUsersSummary.Text = string.Format(StringsProvider1.GetString("/common_policy..FormatOR"), lblUsersSummary.Text, hostPage.ExchangeHelper.DisplayName(listMailboxes[i].Data, listMailboxes[i].Type == MailboxType.User));
                }
            }
            lblUsersSummary.Visible = true;
        }
    }
}
