/*
 * Lets the user choose which mailboxes an Exchange folder rule applies to, and summarizes the
 * rule's excluded folders and users. With cbUsers unchecked the rule applies to all users, which
 * PersistData stores as a single "*" User mailbox. When the box is checked, entries are added
 * either as typed e-mail addresses or as users picked in comboSenders, depending on ddlUser.
 * DisplayPage loads RuleConfig's mailboxes, sets the checkbox and control state, and binds the
 * grid once. Add and delete change listMailboxes and rebind it. PersistData rebuilds
 * RuleConfig.Mailboxes from the grid rows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using BradaTro.CS;

using LANDETRO.Common.Web.Localization;
using Telerik.WebControls;
using Ad = BradaTro.Ada;

public class exch_users : System.Web.UI.UserControl, IExchangeWizardPage
{
    protected Label lblTitle;
    protected CheckBox cbUsers;
    protected RadComboBox ddlUser;
    protected TextBox txtUser;
    protected RadComboBox comboSenders;
    protected Button btnAdd;
    protected Panel Panel2;
    protected RadGrid lstUsers;
    protected Label lblPolicyConditions;
    protected Panel Panel1;
    protected Label lblFolders;
    protected Label lblFolderSummary;
    protected Label lblUsers;
    protected Label lblUsersSummary;
    protected StringsProvider StringsProvider1;

    private IExchangeHostPage hostPage;

    /// <summary>
    /// Starts empty on each request; DisplayPage replaces it with RuleConfig.Mailboxes before the
    /// handlers change it.
    /// </summary>
    List<Mailbox> listMailboxes = new List<Mailbox>();

    /// <summary>
    /// Readable only after InitPage has set hostPage; it returns the current rule's Guid.
    /// </summary>
    public String Guid
    {
        get
        {
            return hostPage.RuleConfig.Guid;
        }
    }

    protected override void OnInit( EventArgs e )
    {
        // The Add handler is attached before base.OnInit, so it is in place when postback events
        // are raised.
        btnAdd.Click += new EventHandler(this.btnAdd_Click);

        // Required for LANDETRO WebLocalization Module:
        ((System.ComponentModel.ISupportInitialize)StringsProvider1).BeginInit();
        ((System.ComponentModel.ISupportInitialize)StringsProvider1).EndInit();
        
        base.OnInit( e );
    }

    protected void Page_Load( object sender, EventArgs e )
    {
        if ( !Page.IsPostBack )
        {
            // Populating resources on the server
            ddlUser.Items.Clear();
            // The item values "email" and "user" are what btnAdd_Click and DisplayPage compare
            // against; only the display texts are localized.
            ddlUser.Items.Add( new RadComboBoxItem( StringsProvider1.GetString( "/common_policy..Email" ), "email" ) );
            ddlUser.Items.Add( new RadComboBoxItem( StringsProvider1.GetString( "/common_policy..User" ), "user" ) );
            txtUser.ToolTip = StringsProvider1.GetString( "/common_policy..EmailTooltip" );

            comboSenders.LoadingMessage = StringsProvider1.GetString( "/common_policy..LoadingUsers" );

            btnAdd.Text = StringsProvider1.GetString( "/common_policy..AddButton" );
            lblPolicyConditions.Text = StringsProvider1.GetString( "/common_policy..PolicyConditions" );
            lblFolders.Text = StringsProvider1.GetString( "/common_policy..ExcludeFolders" );
            lblUsers.Text = StringsProvider1.GetString( "/common_policy..ApplesToUsers" );
        }
    }

    #region btnAdd_Click()

    protected void btnAdd_Click( object sender, EventArgs e )
    {
        bool status = true;
        String email = String.Empty;

        // In user mode the value comes from comboSenders. Otherwise the typed text must be
        // non-empty and pass the host's e-mail check.
        if ( ddlUser.SelectedValue == "user" )
        {
            if ( !String.IsNullOrEmpty( comboSenders.Value ) )
            {
                email = comboSenders.Value;
            }
            else
            {
                status = false;
            }
        }
        else
        {
            if ( !String.IsNullOrEmpty( txtUser.Text ) && hostPage.IsValidEmail(txtUser.Text))
                email = txtUser.Text;
            else
                status = false;
        }
        if ( status )
        {
            GridItemCollection items = lstUsers.Items;
            foreach ( GridItem item in items )
            {
                if ( ((Hashtable)lstUsers.MasterTableView.DataKeyValues[item.ItemIndex])["Data"].ToString().Equals( email, StringComparison.InvariantCultureIgnoreCase ) )
                {
                    status = false;
                    break;
                }
            }
        }

        if ( !status )
        {
            hostPage.ShowErrorMessage(StringsProvider1.GetString("/exch_users_ascx..ErrorInvalidUser"));
        }
        else
        {
            // The mailbox type follows ddlUser at the moment of adding, and the list is sorted
            // with MailboxComparer before rebinding.
            listMailboxes.Add( new BradaTro.CS.Mailbox( email, (ddlUser.SelectedValue == "user" ? MailboxType.User : MailboxType.Email ) ) );
            listMailboxes.Sort( new MailboxComparer() );
            lstUsers.DataSource = listMailboxes;
            lstUsers.DataBind();

            PopulateSummary();

            // Reset the controls
            comboSenders.Value = "";
            comboSenders.Text = "";
            txtUser.Text = "";
            hostPage.HideErrorMessage();
        }
    }

    #endregion

    #region lstUsers_DeleteCommand()

    /// <summary>
    /// The row's ItemIndex is used as the listMailboxes position, relying on the grid and the list
    /// sharing one order; an out-of-range index is ignored.
    /// </summary>
    protected void lstUsers_DeleteCommand( Object source, Telerik.WebControls.GridCommandEventArgs e )
    {
        int index = e.Item.ItemIndex;

        if ( index < listMailboxes.Count )
        {
            listMailboxes.RemoveAt( index );
            lstUsers.DataSource = listMailboxes;
            lstUsers.DataBind();

            PopulateSummary();
        }
    }

    #endregion

    #region ddlUser_SelectedIndexChanged()

    /// <summary>
    /// Only hides any earlier error; which input is shown is decided in DisplayPage.
    /// </summary>
    protected void ddlUser_SelectedIndexChanged( Object o, RadComboBoxSelectedIndexChangedEventArgs e )
    {
        hostPage.HideErrorMessage();
    }

    #endregion

    #region InitPage()

    public void InitPage( IExchangeHostPage host )
    {
        hostPage = host;
    }

    #endregion

    #region DisplayPage()

    public void DisplayPage()
    {
        // Reloaded from RuleConfig on every display.
        listMailboxes = hostPage.RuleConfig.Mailboxes;

        // Load applies to Users from edit mode config; else None.
        if ( hostPage.IsNew )
        {
            // A new rule starts in all-users mode. An existing rule is checked unless some mailbox
            // satisfies ExchangeHelper.AllUsers.
            cbUsers.Checked = false;
        }
        else
        {
            cbUsers.Checked = !listMailboxes.Exists( ExchangeHelper.AllUsers );
        }

        // Enablement follows the checkbox; below, the shown input follows ddlUser, with the picker
        // for "user" and the text box otherwise.
        EnableControls();

        if ( ddlUser.SelectedValue == "user" )
        {
            txtUser.Visible = false;
            comboSenders.Visible = true;
        }
        else
        {
            txtUser.Visible = true;
            comboSenders.Visible = false;
        }

        // Required to load controls when returning from the next page.
        // At this point we know that users have been retrieved, but not loaded.
        if ( cbUsers.Checked == true && lstUsers.Items.Count == 0 )
        {
            // Bound only when the box is checked and the grid is empty, so rows already restored
            // on a postback are not rebound.
            lstUsers.DataSource = listMailboxes;
            lstUsers.DataBind();
        }

        PopulateSummary();

        return;
    }

    #endregion

    #region ValidatePage()

    /// <summary>
    /// Checks RuleConfig.Mailboxes rather than the grid, so it sees what was last loaded into or
    /// persisted to RuleConfig; an unchecked box always passes.
    /// </summary>
    public bool ValidatePage()
    {
        bool retVal = true;

        if ( cbUsers.Checked )
        {
            if ( hostPage.RuleConfig.Mailboxes == null || hostPage.RuleConfig.Mailboxes.Count == 0 )
            {
                retVal = false;
                hostPage.ShowErrorMessage(StringsProvider1.GetString("/exch_users_ascx..ErrorAtLeastOneuserNeedsSpecified"));
            }
        }
        return (retVal);
    }

    #endregion

    #region PersistData()

    /// <summary>
    /// Always replaces the mailbox list. When checked, each grid row's Data key becomes a mailbox,
    /// typed User when its txtType label reads "user" in any case and Email otherwise. When
    /// unchecked, a single "*" User mailbox stands for all users.
    /// </summary>
    public void PersistData()
    {
        FolderRule newRule = hostPage.RuleConfig;
        newRule.Mailboxes = new List<Mailbox>();

        if ( cbUsers.Checked )
        {
            String data = String.Empty;

            GridItemCollection items = lstUsers.Items;

            if ( hostPage.IsNew )
            {
                // IsNew is cleared only on the checked path; saving in all-users mode leaves a new
                // rule marked new.
                hostPage.IsNew = false;
            }

            foreach ( GridItem item in items )
            {
                data = ((Hashtable)lstUsers.MasterTableView.DataKeyValues[item.ItemIndex])["Data"].ToString();
                Label lb = (Label)item.FindControl( "txtType" );
                newRule.Mailboxes.Add( new BradaTro.CS.Mailbox( data, ( lb.Text.Equals( "user", StringComparison.InvariantCultureIgnoreCase ) ) ? MailboxType.User : MailboxType.Email ) );
            }
        }
        else
        {
            newRule.Mailboxes.Add( new BradaTro.CS.Mailbox( "*", MailboxType.User ) );
        }
        hostPage.RuleConfig = newRule;
    }

    #endregion

    #region EnableControls()

    /// <summary>
    /// Every input for adding users depends only on the checkbox, so all of them are disabled in
    /// all-users mode.
    /// </summary>
    private void EnableControls()
    {
        ddlUser.Enabled = cbUsers.Checked;
        txtUser.Enabled = cbUsers.Checked;
        Panel2.Enabled = cbUsers.Checked;
        btnAdd.Enabled = cbUsers.Checked;
        comboSenders.Enabled = cbUsers.Checked;
    }

    #endregion

    #region PopulateSummary()

    /// <summary>
    /// Folders and users are read from RuleConfig, and each list is joined with the FormatQuote and
    /// FormatOR resources: the first item is quoted, then each later one is ORed onto the text so
    /// far.
    /// </summary>
    private void PopulateSummary()
    {
        // Populate the folder summary
        List<string> folders = hostPage.RuleConfig.Folders;
        List<Mailbox> users = hostPage.RuleConfig.Mailboxes;
        if ( folders.Count == 0 )
        {
            lblFolders.Visible = false;
            lblFolderSummary.Visible = false;
        }
        else
        {
            for ( int i = 0; i < folders.Count; i++ )
            {
                if ( i == 0 )
                { 
                    lblFolders.Visible = true;
                    lblFolderSummary.Text = String.Format( StringsProvider1.GetString( "/common_policy..FormatQuote" ), folders[i] );
                }
                else
                {
                    lblFolderSummary.Text = String.Format( StringsProvider1.GetString( "/common_policy..FormatOR" ), lblFolderSummary.Text, folders[i] );
                }
            }
            lblFolderSummary.Visible = true;
        }

        // Populate the users summary
        if ( !cbUsers.Checked )
        {
            // With the box unchecked, the AllUsers text is shown whatever mailboxes the list
            // holds.
            lblUsers.Visible = true;
            lblUsersSummary.Visible = true;
            lblUsersSummary.Text = StringsProvider1.GetString( "/common_policy..AllUsers" );
        }
        else
        {
            if ( users.Count == 0 )
            {
                lblUsersSummary.Visible = false;
                lblUsers.Visible = false;
            }
            else
            {
                for ( int i = 0; i < users.Count; i++ )
                {
                    if ( i == 0 )
                    {
                        lblUsers.Visible = true;
                        // DisplayName receives true for User mailboxes and false for e-mail
                        // addresses.
                        lblUsersSummary.Text = String.Format( StringsProvider1.GetString( "/common_policy..FormatQuote" ),
                                                             hostPage.ExchangeHelper.DisplayName(users[i].Data,
                                                             ( users[i].Type == MailboxType.User ) ? true : false ) );
                    }
                    else
                    {
                        lblUsersSummary.Text = String.Format( StringsProvider1.GetString( "/common_policy..FormatOR" ),
                                                             lblUsersSummary.Text,
                                                             hostPage.ExchangeHelper.DisplayName(users[i].Data,
                                                             ( users[i].Type == MailboxType.User ) ? true : false ) );
                    }
                }
                lblUsersSummary.Visible = true;
            }
        }
    }

    #endregion

    #region GetImage()

    /// <summary>
    /// User mailboxes get the aduser.gif icon; every other type gets emailaddress.gif.
    /// </summary>
    public string GetImage( object s )
    {
        BradaTro.CS.Mailbox mb = ( BradaTro.CS.Mailbox ) s;

        if ( mb.Type == MailboxType.User)
        {
            return @"~/Img/aduser.gif";
        }

        return @"~/Img/emailaddress.gif";
    }

    #endregion

    #region ResolveType()

    /// <summary>
    /// Returns the enum name, e.g. "User" or "Email".
    /// </summary>
    public string ResolveType( object s )
    {
        BradaTro.CS.Mailbox mb = ( BradaTro.CS.Mailbox ) s;
        return ( mb.Type.ToString() ) ;
    }

    #endregion

    #region ResolveRecipient()

    /// <summary>
    /// Shows the mailbox through the host's DisplayName, flagging User mailboxes with true.
    /// </summary>
    public string ResolveRecipient( object s )
    {
        BradaTro.CS.Mailbox m = ( BradaTro.CS.Mailbox ) s;
        return ( hostPage.ExchangeHelper.DisplayName(m.Data, m.Type == MailboxType.User ? true : false ) );
    }

    #endregion

    #region GetNoUsersFound()

    /// <summary>
    /// Returns the localized text for when no users are found.
    /// </summary>
    protected string GetNoUsersFound()
    {
        return StringsProvider1.GetString("/exch_users_ascx..NoUsersFound");
    }

    #endregion
}
