/*
 * Implements an Exchange policy wizard page for building a list of folder names shown in a grid.
 * Adding rejects empty or duplicate names, then stores the name HTML-encoded, sorts the list and
 * rebinds the grid. Deleting removes the item at the clicked row's index. Summary labels are built
 * from the host's RuleConfig folders and mailboxes, joined with a localized OR format. PersistData
 * rebuilds RuleConfig.Folders from the grid rows, and DisplayPage turns the host's Finish option
 * off.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using LANDETRO.Common.Web.Localization;
using BradaTro.CS;
using Telerik.WebControls;
using System.Web;


public class exch_folders : System.Web.UI.UserControl, IExchangeWizardPage
{
    #region Web Form Designer generated code

    protected Label lblTitle;
    protected TextBox txtFolder;
    protected Button btnAdd;
    protected Panel Panel2;
    protected RadGrid lstFolders;
    protected Label lblPolicyConditions;
    protected Panel Panel1;
    protected Label lblFolders;
    protected Label lblFolderSummary;
    protected Label lblUsers;
    protected Label lblUsersSummary;
    protected StringsProvider StringsProvider1;
    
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
        this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);

        ((System.ComponentModel.ISupportInitialize)(StringsProvider1)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(StringsProvider1)).EndInit();
    }

    #endregion

    /// <summary>
    /// Host page set by InitPage and used by every other member.
    /// </summary>
    private IExchangeHostPage hostPage;

    /// <summary>
    /// Working list behind the grid; empty for each new control instance until DisplayPage replaces
    /// it with RuleConfig.Folders.
    /// </summary>
    private List<string> listFolder = new List<string>();

    public string Guid
    {
        get { return hostPage.RuleConfig.Guid; }
    }

    protected void Page_Load(object sender, System.EventArgs e)
    {
        // Texts are set only on the first load; on postbacks the labels keep their earlier values.
        if (!Page.IsPostBack)
        {
            btnAdd.Text = StringsProvider1.GetString("/common_policy..AddButton");
            lblPolicyConditions.Text = StringsProvider1.GetString("/common_policy..PolicyConditions");
            lblFolders.Text = StringsProvider1.GetString("/common_policy..ExcludeFolders");
            lblUsers.Text = StringsProvider1.GetString("/common_policy..ApplesToUsers");
        }            
    }
    
    protected void btnAdd_Click(object sender, System.EventArgs e)
    {
        bool isValid = true;
        string tempString = string.Empty;

        tempString = txtFolder.Text;

        // Empty input is invalid. Otherwise the name is compared, ignoring case, with the
        // "txtKeyword" label of each grid row, and any match rejects it.
        if (!string.IsNullOrEmpty(tempString))
        {
            GridItemCollection grCollection = this.lstFolders.Items;
            foreach (GridItem gri in grCollection)
            {
                Label lblFolder = (Label)gri.FindControl("txtKeyword");
                if (lblFolder.Text.Equals(tempString, StringComparison.InvariantCultureIgnoreCase))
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
            hostPage.ShowErrorMessage(StringsProvider1.GetString("/exch_folders_ascx..ErrorInvalidFolderName"));
            return;
        }

        // The name is stored HTML-encoded and the list is re-sorted with the default string
        // comparer, so the grid shows names in sorted order.
        listFolder.Add(HttpUtility.HtmlEncode(tempString));
        listFolder.Sort();

        lstFolders.DataSource = listFolder;
        lstFolders.DataBind();
        // The summary is built from RuleConfig, not from listFolder.
        PopulateSummary();
        txtFolder.Text = "";      
        hostPage.HideErrorMessage();
    }

    protected void lstFolders_DeleteCommand(object source, GridCommandEventArgs e)
    {
        // The grid row index is used as the position in listFolder; an index at or past the end is
        // ignored.
        int i = e.Item.ItemIndex;

        if (i < listFolder.Count)
        {
            listFolder.RemoveAt(i);

            // Rebind the data to the datalist
            lstFolders.DataSource = listFolder;
            lstFolders.DataBind();
            PopulateSummary();
        }
    }
    
    public void InitPage(IExchangeHostPage host)
    {
        hostPage = host;
    }

    public void DisplayPage()
    {
        listFolder = hostPage.RuleConfig.Folders;

        // Binds only when the grid has no rows, so rows already in the grid are not replaced.
        if (lstFolders.Items.Count == 0)
        {
            // Databind only if the grid is not bound already
            lstFolders.DataSource = listFolder;
            lstFolders.DataBind();
        }
        
        PopulateSummary();
        
        hostPage.FinishEnabled = false;
    }

    public bool ValidatePage()
    {
        bool isValid = true;

        // Checks the host's rule, not the grid, so it sees folders only after PersistData has
        // copied them.
        if (hostPage.RuleConfig.Folders == null || hostPage.RuleConfig.Folders.Count == 0)
        {
             isValid = false;
             hostPage.ShowErrorMessage(StringsProvider1.GetString("/exch_folders_ascx..ErrorAtLeastOneFolderNeedsSpecified"));
        }
        return isValid;
    }

    public void PersistData()
    {
        FolderRule fr = hostPage.RuleConfig;
        // Folders is replaced by a new list taken from the label text of each grid row in grid
        // order, then the rule is assigned back to the host.
        fr.Folders = new List<string>();

        GridItemCollection grCollection = this.lstFolders.Items;

        foreach (GridItem gri in grCollection)
        {
            Label lblFolder = (Label)gri.FindControl("txtKeyword");
            fr.Folders.Add(lblFolder.Text);
        }

        hostPage.RuleConfig = fr;
    }

    /// <summary>
    /// The first entry is wrapped with FormatQuote and each later one is combined with the text so
    /// far using FormatOR. For example, ["A","B","C"] gives OR(OR(Quote(A), B), C). A mailbox
    /// matching ExchangeHelper.AllUsers replaces the user list with the AllUsers text, and an empty
    /// list hides the labels.
    /// </summary>
    private void PopulateSummary()
    {
        List<string> folders = hostPage.RuleConfig.Folders;
        List<Mailbox> mailboxes = hostPage.RuleConfig.Mailboxes;

        if (folders.Count == 0)
        {
            lblFolders.Visible = false;
            lblFolderSummary.Visible = false;
        }
        else
        {
            for(int i=0; i < folders.Count; i++)
            {
                if (i == 0)
                {
                    lblFolders.Visible = true;
                    lblFolderSummary.Text = string.Format(StringsProvider1.GetString("/common_policy..FormatQuote"), folders[i]);
                }
                else
                {
                    // Later entries are read from folders, the same list as the first entry.
                    lblFolderSummary.Text = string.Format(StringsProvider1.GetString("/common_policy..FormatOR"), lblFolderSummary.Text, folders[i]);
                }
            }

            lblFolderSummary.Visible = true;           
        }

        if (mailboxes.Exists(ExchangeHelper.AllUsers))
        {
            lblUsers.Visible = true;
            lblUsersSummary.Visible = true;
            lblUsersSummary.Text = StringsProvider1.GetString("/common_policy..AllUsers");
        }
        else if (mailboxes.Count == 0)
        {
            lblUsersSummary.Visible = false;
            lblUsers.Visible = false;
        }
        else
        {
            for (int i = 0; i < mailboxes.Count; i++)
            {
                if (i == 0)
                {
                    lblUsers.Visible = true;
                    // The second DisplayName argument is true only for mailboxes of type User.
                    lblUsersSummary.Text = string.Format(StringsProvider1.GetString("/common_policy..FormatQuote"), hostPage.ExchangeHelper.DisplayName(mailboxes[i].Data, mailboxes[i].Type == MailboxType.User));
                }
                else
                {
                    lblUsersSummary.Text = string.Format(StringsProvider1.GetString("/common_policy..FormatOR"), lblUsersSummary.Text, hostPage.ExchangeHelper.DisplayName(mailboxes[i].Data, mailboxes[i].Type == MailboxType.User));
                }                
            }

            lblUsersSummary.Visible = true;
        }
    }
    
    /// <summary>
    /// Casts a bound data item to string; a non-string item throws InvalidCastException.
    /// </summary>
    public string GetKeyword(object s)
    {
        return (string)s;
    }

    /// <summary>
    /// Returns the localized text for an empty folder list.
    /// </summary>
    public string GetNoFoldersFound()
    {
        return StringsProvider1.GetString("/exch_folders_ascx..NoFoldersFound");
    }
}
