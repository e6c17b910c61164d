/*
 * Two wizard pages and two helpers live here. ret_recipient builds the recipient part of a
 * retention rule: the user adds email addresses or bracketed user values to a grid, and a summary
 * line shows them beside the rule's subject, body and sender conditions. Pages_ds_config edits
 * IMAP settings for a data source and writes them to its host. Each page receives its host through
 * InitPage; the host then calls DisplayPage, ValidatePage and PersistData, and the pages keep
 * their data on the host. InternalLocation is a location record whose equality depends on ADSPath
 * alone, and NameComparer sorts such records by a localized category label.
 */
using System;
using System.Data;
using System.Collections;
using Telerik.WebControls;
using BradaTro.CS;
using System.Collections.Generic;
using LANDETRO.Common.Web.Localization;
using System.ComponentModel;
using Rule = BradaTro.CS.Rule;

public class ret_recipient : System.Web.UI.UserControl, IRetentionWizardPage
{
    /// <summary>
    /// Set only by InitPage; every other member reads the rule, the helper and the error display
    /// through it, so InitPage must run before anything else.
    /// </summary>
    private IRetentionHostPage hostPage;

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

    protected StringsProvider StringsProvider1;

    /// <summary>
    /// Starts empty on every control instance. It holds entries only after DisplayPage has loaded
    /// them from the rule or btnAdd_Click has added one in the same request. PopulateSummary reads
    /// recipients from this list, not from the rule.
    /// </summary>
    private List<SimpleCondition> listRecipient = new List<SimpleCondition>();

    public string Guid
    {
        get
        {
            // Reads through hostPage, so it throws if InitPage has not run yet.
            return hostPage.RuleConfig.Guid;
        }
    }

    #region Web Form Designer generated code
    override protected void OnInit(EventArgs e)
    {
        // btnAdd is the only event wired here; the grid delete and combo handlers are not attached
        // in this method.
        btnAdd.Click +=new EventHandler(btnAdd_Click);

        // CODEGEN
        this.StringsProvider1.BeginInit();
        this.StringsProvider1.EndInit();
        base.OnInit(e);
    }
    #endregion

    protected void Page_Load(object sender, System.EventArgs e)
    {
        // Put user code to initialize the page here
        if (!this.Page.IsPostBack)
        {
            // Localized text is set only on the first load; on postbacks the labels keep their
            // text from view state.
            string and = StringsProvider1.GetString("/common_policy..AND");
            lbAnd.Text = and;
            lbBodyAnd.Text = and;
            lbSenderAnd.Text = and;

            lbSubject.Text = StringsProvider1.GetString("/common_policy..SubjectContains");
            lbBody.Text = StringsProvider1.GetString("/common_policy..BodyContains");

            btnAdd.Text = StringsProvider1.GetString("/common_policy..AddButton");

            lblApplyRetentionPolicyIf.Text = StringsProvider1.GetString("/common_policy..ApplyRetentionPolicyIf");

            // The item values "email" and "user" are the strings btnAdd_Click and DisplayPage
            // compare against SelectedValue.
            ddlRecipient.Items.Clear();
            ddlRecipient.Items.Add(new RadComboBoxItem(StringsProvider1.GetString("/common_policy..Email"), "email"));
            ddlRecipient.Items.Add(new RadComboBoxItem(StringsProvider1.GetString("/common_policy..User"), "user"));

            comboRecipients.LoadingMessage = StringsProvider1.GetString("/common_policy..LoadingUsers");
            txtRecipient.ToolTip = StringsProvider1.GetString("/common_policy..EmailTooltip");
        }        
    }

    /// <summary>
    /// Builds one candidate value, rejects it if it is empty, malformed or already in the grid, and
    /// otherwise appends it, re-sorts, rebinds the grid and refreshes the summary.
    /// </summary>
    protected void btnAdd_Click(object sender, EventArgs e)
    {
        bool validSelection = true;
        string newAddress = string.Empty;

        if (ddlRecipient.SelectedValue == "user")
        {
            if (!string.IsNullOrEmpty(comboRecipients.Value))
            {
                // A user value is wrapped in braces, so "abc" becomes "{abc}". GetImage relies on
                // those braces to pick the user icon.
                newAddress = string.Format("{{{0}}}", comboRecipients.Value);
            }
            else
            {
                validSelection = false;
            }
        }
        else if (!String.IsNullOrEmpty(txtRecipient.Text) && hostPage.IsValidEmail(txtRecipient.Text)) 
        {
            newAddress = txtRecipient.Text;
        }
        else
        {
            validSelection = false;
        }


        if (validSelection)
        {
            GridItemCollection gridData = lstAddresses.Items;
            
            foreach (GridItem gItem in gridData)
            {
                // Duplicates are found in the grid's data key "Value", ignoring case, so "A@X"
                // matches an existing "a@x".
                if (((System.Collections.Hashtable)lstAddresses.MasterTableView.DataKeyValues[gItem.ItemIndex])["Value"].ToString().Equals(newAddress, StringComparison.InvariantCultureIgnoreCase))
                {
                    validSelection = false;
                    break;
                }
            }
        }

        if (!validSelection)
        {
            // An empty, invalid or duplicate entry shares one error message, and nothing changes.
            hostPage.ShowErrorMessage(StringsProvider1.GetString("/common_policy..ErrorInvalidRecipient"));
            return;
        }

        listRecipient.Add(new SimpleCondition(PropertyType.Recipient, OperatorType.LIKE, newAddress));
        // Sorting with ValueComparer puts the list in a new order, and the grid is rebound to that
        // order right after.
        listRecipient.Sort(new ValueComparer());

        lstAddresses.DataSource = listRecipient;
        lstAddresses.DataBind();

        PopulateSummary();

        // Inputs are cleared only after a successful add, so a rejected entry stays in place for
        // editing.
        comboRecipients.Value = "";
        comboRecipients.Text = "";
        txtRecipient.Text = "";
        hostPage.HideErrorMessage();
    }

    /// <summary>
    /// The grid row index is used as the position in listRecipient, so the grid must show the list
    /// in the same order. The bounds check skips the delete when the list holds fewer items than
    /// the row index, for example when it is empty in this request.
    /// </summary>
    protected void lstAddresses_DeleteCommand(object source, GridCommandEventArgs e)
    {
        int itemIndex = e.Item.ItemIndex;
        if (itemIndex < listRecipient.Count)
        {
            listRecipient.RemoveAt(itemIndex);
            lstAddresses.DataSource = listRecipient;
            lstAddresses.DataBind();
            PopulateSummary();
        }
    }

    protected void ddlRecipient_SelectedIndexChanged(object o, Telerik.WebControls.RadComboBoxSelectedIndexChangedEventArgs e)
    {
        hostPage.HideErrorMessage();
    }

    #region IRetentionWizardPage Members

    public void InitPage(IRetentionHostPage host)
    {
        hostPage = host;                
    }

    /// <summary>
    /// Reloads listRecipient from the rule on every call, switches between the text box and the
    /// user combo to match the current selection, and fills the grid only when it is empty.
    /// </summary>
    public void DisplayPage()
    {
        // display data
        listRecipient = hostPage.RetentionHelper.GetConditions(PropertyType.Recipient, hostPage.RuleConfig);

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

        // When the grid already has rows from view state, they are not replaced. Later edits then
        // come from those rows, while the reloaded list is used only for the summary.
        if(lstAddresses.Items.Count == 0)
        {
            lstAddresses.DataSource = listRecipient;
            lstAddresses.DataBind();
        }


        PopulateSummary();
    }

    /// <summary>
    /// Checks hostPage.RuleConfig rather than the grid, so it sees only conditions already written
    /// into the rule. A null condition, or a ComplexCondition with zero children, fails.
    /// </summary>
    public bool ValidatePage()
    {
        bool result = true;


        if (hostPage.RuleConfig.Condition == null || ((ComplexCondition)hostPage.RuleConfig.Condition).Conditions.Length == 0)
        {
            result = false;
            hostPage.ShowErrorMessage(StringsProvider1.GetString("/common_policy..ErrorAtLeastOneConditionSpecified"));
        }

        return result;
    }


    /// <summary>
    /// Rebuilds the rule's recipient conditions from the grid rows, not from listRecipient. All
    /// existing recipient conditions are cleared, then each row's data key "Value" is added back as
    /// a LIKE condition.
    /// </summary>
    public void PersistData()
    {

        Rule res = hostPage.RuleConfig;
        // The rule is passed by ref, so the helper may hand back a different Rule object. That
        // object is assigned back to the host at the end.
        hostPage.RetentionHelper.ClearConditions(PropertyType.Recipient, ref res);

        GridItemCollection gridData = lstAddresses.Items;
        foreach (GridItem gItem in gridData)
        {
            hostPage.RetentionHelper.AddCondition(PropertyType.Recipient, OperatorType.LIKE, ((System.Collections.Hashtable)lstAddresses.MasterTableView.DataKeyValues[gItem.ItemIndex])["Value"].ToString(), ref res);
        }

        hostPage.RuleConfig = res;
    }

    #endregion

    /// <summary>
    /// Builds one summary line for each condition kind. Subjects and bodies go through
    /// DisplayKeyword, senders and recipients through DisplayName. Each section is hidden when its
    /// list is empty, and the "and" labels appear only between sections that are present.
    /// </summary>
    private void PopulateSummary()
    {
        List<SimpleCondition> subjects = hostPage.RetentionHelper.GetConditions(PropertyType.Subject, hostPage.RuleConfig);
        List<SimpleCondition> senders = hostPage.RetentionHelper.GetConditions(PropertyType.Sender, hostPage.RuleConfig);
        List<SimpleCondition> bodies = hostPage.RetentionHelper.GetConditions(PropertyType.Body, hostPage.RuleConfig);

        string formatQuote = StringsProvider1.GetString("/common_policy..FormatQuote");
        string formatOr = StringsProvider1.GetString("/common_policy..FormatOR");

        if (subjects.Count == 0)
        {
            lbSubject.Visible = false;
            lbSubjectSummary.Visible = false;
        }
        else
        {
            // The first value uses formatQuote, and each later value is folded into the text so
            // far with formatOr. For subjects "a" and "b" the result is formatOr applied to
            // (formatQuote of "a", "b").
            for (int i = 0; i < subjects.Count; ++i)
            {
                if (i == 0)
                {
                    lbSubject.Visible = true;
                    lbSubjectSummary.Text = string.Format(formatQuote, hostPage.RetentionHelper.DisplayKeyword(subjects[i].Value));
                }
                else
                {
                    lbSubjectSummary.Text = string.Format(formatOr, lbSubjectSummary.Text, hostPage.RetentionHelper.DisplayKeyword(subjects[i].Value));
                }
            }

            lbSubjectSummary.Visible = true;
        }
        // This connector depends only on subjects and bodies. With subjects and senders but no
        // bodies, lbBodyAnd below supplies the "and" instead.
        lbAnd.Visible = (bodies.Count > 0 && subjects.Count > 0); 

        if (bodies.Count == 0)
        {
            lbBody.Visible = false;
            lbBodySummary.Visible = false;
        }
        else
        {
            for (int i = 0; i < bodies.Count; ++i)
            {
                if (i == 0)
                {
                    lbBody.Visible = true;
                    lbBodySummary.Text = string.Format(formatQuote, hostPage.RetentionHelper.DisplayKeyword(bodies[i].Value));
                }
                else
                {
                    lbBodySummary.Text = string.Format(formatOr, lbBodySummary.Text, hostPage.RetentionHelper.DisplayKeyword(bodies[i].Value));
                }
            }

            lbBodySummary.Visible = true;
        }
        // Shown when senders exist together with either bodies or subjects, so it separates the
        // sender section from whatever comes before it.
        lbBodyAnd.Visible = (senders.Count > 0 && bodies.Count > 0) || (subjects.Count > 0 && senders.Count > 0);

        if (senders.Count == 0)
        {
            lbSender.Visible = false;
            lbSenderSummary.Visible = false;
        }
        else
        {
            for (int i = 0; i < senders.Count; ++i)
            {
                if (i == 0)
                {
                    lbSender.Text = StringsProvider1.GetString("/common_policy..SenderIs");
                    lbSender.Visible = true;
                    lbSenderSummary.Text = string.Format(formatQuote, hostPage.RetentionHelper.DisplayName(senders[i].Value));
                }
                else
                {
                    // With more than one sender the label switches to the "either" wording. It is
                    // reassigned on every later pass, which leaves the same text.
                    lbSender.Text = StringsProvider1.GetString("/common_policy..SenderIsEither");
                    lbSenderSummary.Text = string.Format(formatOr, lbSenderSummary.Text, hostPage.RetentionHelper.DisplayName(senders[i].Value));
                }
            }
            lbSenderSummary.Visible = true;
        }
        // Recipients come from listRecipient, so the final connector reflects the grid's working
        // list, not the rule.
        lbSenderAnd.Visible = (senders.Count > 0 && listRecipient.Count > 0) || (bodies.Count > 0 && listRecipient.Count > 0) || (subjects.Count > 0 && listRecipient.Count > 0);

        if (listRecipient.Count == 0)
        {
            lbRecipientSummary.Visible = false;
            lbRecipient.Visible = false;
        }
        else
        {
            for (int i = 0; i < listRecipient.Count; ++i)
            {
                if (i == 0)
                {
                    lbRecipient.Text = StringsProvider1.GetString("/common_policy..RecipientIs");
                    lbRecipient.Visible = true;
                    lbRecipientSummary.Text = string.Format(formatQuote, hostPage.RetentionHelper.DisplayName(listRecipient[i].Value));
                }
                else
                {
                    lbRecipient.Text = StringsProvider1.GetString("/common_policy..RecipientIsEither");
                    lbRecipientSummary.Text = string.Format(formatOr, lbRecipientSummary.Text, hostPage.RetentionHelper.DisplayName(listRecipient[i].Value));
                }
            }
            lbRecipientSummary.Visible = true;
        }
    }

    /// <summary>
    /// A value that both starts with "{" and ends with "}" gets the user icon, for example "{abc}".
    /// Anything else, such as a plain address, gets the email icon.
    /// </summary>
    public string GetImage(object s)
    {
        SimpleCondition sc = (SimpleCondition)s;
        if (sc.Value.StartsWith("{") && sc.Value.EndsWith("}"))
        {
            return "~/Img/aduser.gif";
        }
        else
        {
            return "~/Img/emailaddress.gif";
        }
    }

    /// <summary>
    /// Takes the bound item as an object and casts it, so it expects a SimpleCondition row.
    /// </summary>
    public string ResolveRecipient(object s)
    {
        SimpleCondition sc = (SimpleCondition)s;
        return hostPage.RetentionHelper.DisplayName(sc.Value);
    }

    protected string GetNoRecipientFound()
    {
        return StringsProvider1.GetString("/common_policy..NoRecipientsFound");
    }
}

/// <summary>
/// Location entry used for sorting and lookup. Equality depends only on ADSPath.
/// </summary>
public class InternalLocation
{
    public string ADSPath;
    private string name;

    public string Name
    {
        get { return name; }
        set { name = value; }
    }
    public  BradaTro.Ada.Services.ExLocationType Type;
	public InternalLocation()
	{
	}

    public bool IsLocal;    
    public string Server;
    public string storeName;    
    public string StoreName
    {
        get { return storeName; }
        set { storeName = value; }
    }

    public override bool Equals(object obj)
    {
        InternalLocation myObj = obj as InternalLocation;
        // The comparison is case-sensitive and culture-aware, and Name, Type and server fields are
        // ignored.
        return String.Compare(ADSPath, myObj.ADSPath, false) == 0;
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }
}
/// <summary>
/// Orders locations by a localized category label, not by their names, so two local mailboxes
/// compare as equal.
/// </summary>
public class NameComparer : IComparer<InternalLocation>
{	
    /// <summary>
    /// The same labelling runs for x and for y, and the two labels are then compared. "Journaling
    /// not enabled" always sorts after every other label.
    /// </summary>
    public int Compare(InternalLocation x, InternalLocation y)
    {
        string xName = String.Empty;
        string yName = String.Empty;

        //implement comparision for EXLocations
        StringsProvider sp = new StringsProvider();
        // A fresh StringsProvider is created and initialized on every comparison, so a sort looks
        // up these four strings once per compare.
        sp.BeginInit();
        sp.EndInit();
        string serverJournalingNotEnabled = sp.GetString("/ds_exchange_ascx..ServerJournalingNotEnabled");
        string serverLocalServer = sp.GetString("/ds_exchange_ascx..ServerLocalServer");
        string serverRemoteServer = sp.GetString("/ds_exchange_ascx..ServerRemoteServer");
        string serverPublicFolder = sp.GetString("/ds_exchange_ascx..ServerPublicFolder");
        
        // This label is only a starting value. The switch below overwrites it for Mailbox and
        // PublicFolder types, so an unnamed Mailbox still gets the local or remote label.
        if (String.IsNullOrEmpty(x.Name) || String.IsNullOrEmpty(x.ADSPath))
        {
            xName = serverJournalingNotEnabled;
        }
        // Types other than Mailbox and PublicFolder keep the earlier value: the "not enabled"
        // label, or an empty string, which sorts first.
        switch (x.Type)
        {
            case BradaTro.Ada.Services.ExLocationType.Mailbox:
                if (x.IsLocal)
                {
                    xName = serverLocalServer;
                }
                else xName = serverRemoteServer;
                break;
            case BradaTro.Ada.Services.ExLocationType.PublicFolder:
                xName = serverPublicFolder;
                break;
        }

        if (String.IsNullOrEmpty(y.Name) || String.IsNullOrEmpty(y.ADSPath))
        {
            yName = serverJournalingNotEnabled;
        }
        switch (y.Type)
        {
            case BradaTro.Ada.Services.ExLocationType.Mailbox:
                if (y.IsLocal)
                {
                    yName = serverLocalServer;
                }
                else yName = serverRemoteServer;
                break;
            case BradaTro.Ada.Services.ExLocationType.PublicFolder:
                yName = serverPublicFolder;
                break;
        }

        // x is checked before y. When both are "not enabled", the result is 0.
        if (xName.Equals(serverJournalingNotEnabled, StringComparison.InvariantCultureIgnoreCase))
        {
            return yName.Equals(serverJournalingNotEnabled, StringComparison.InvariantCultureIgnoreCase) ? 0 : 1;
        }
        if (yName.Equals(serverJournalingNotEnabled, StringComparison.InvariantCultureIgnoreCase))
        {
            return -1;
        }

        if (xName == yName)
        {
            return 0;
        }
        
        // Labels are ordered with culture-sensitive CompareTo, and the result is reduced to -1 or
        // 1.
        return (xName.CompareTo(yName) <= 0) ? -1 : 1;
    }
}


/// <summary>
/// IMAP settings page for the data source wizard. Every property below reads or writes through
/// hostPage, so values persist on the host between steps.
/// </summary>
public class Pages_ds_config : System.Web.UI.UserControl, IDataSourcesWizardPage
{
    /// <summary>
    /// PreRender writes this placeholder into the password box's value attribute. PersistData
    /// treats it as "unchanged" and keeps the stored password.
    /// </summary>
    private const string fakePassword = "[fake_password]";
    /// <summary>
    /// Empty until PersistData sets it. LocationNameExists skips a session entry whose value equals
    /// this name, so the current source does not clash with itself.
    /// </summary>
    private string oldDSName = string.Empty;
    private IDataSourcesHostPage hostPage;

    protected System.Web.UI.WebControls.Label lblNote;
    protected System.Web.UI.WebControls.RadioButton rbExOleDb;
    protected System.Web.UI.WebControls.RadioButton rbImap;
    protected System.Web.UI.WebControls.Panel pnlImapControls;
    protected System.Web.UI.WebControls.Label lblServer;
    protected System.Web.UI.WebControls.TextBox txtImapServer;
    protected System.Web.UI.WebControls.Image imgServerError;
    protected System.Web.UI.WebControls.Label lblPort;
    protected System.Web.UI.WebControls.TextBox txtImapPort;
    protected System.Web.UI.WebControls.Image imgPortError;
    protected System.Web.UI.WebControls.CheckBox chkSsl;
    protected System.Web.UI.WebControls.Label lblLogin;
    protected System.Web.UI.WebControls.TextBox txtImapLogin;
    protected System.Web.UI.WebControls.Image imgLoginError;
    protected System.Web.UI.WebControls.Label lblPassword;
    protected System.Web.UI.WebControls.TextBox txtImapPassword;
    protected System.Web.UI.WebControls.Image imgPasswordError;
    protected System.Web.UI.WebControls.Label lblMailbox;
    protected System.Web.UI.WebControls.TextBox txtImapFolder;
    protected System.Web.UI.WebControls.Image imgFolderError;

	protected StringsProvider StringsProvider1;

    protected BradaTro.CS.Location LocationConfig
    {
        get
        {
            return hostPage.LocationConfig;
        }
        set
        {
            hostPage.LocationConfig = value;
        }
    }
    protected bool IsExchangeLocation
    {
        get
        {
            return hostPage.IsExchangeTypeLocal;
        }
    }

    protected ExOleDbLocation ExOleDbConfig
    {
        get
        {
            return hostPage.ExOleDbConfig;
        }
        set
        {
            hostPage.ExOleDbConfig = value;
        }
    }

    protected ImapLocation ImapConfig
    {
        get
        {
            return hostPage.ImapConfig;
        }
        set
        {
            hostPage.ImapConfig = value;
        }
    }

    protected Hashtable ExtraInfo
    {
        get { return hostPage.ExtraInfo; }
    }

    #region Web Form Designer generated code
    override protected void OnInit(EventArgs e)
    {
        // CODEGEN
        this.rbExOleDb.CheckedChanged += new EventHandler(rbExOleDb_CheckedChanged);
        // Both radio buttons share one handler, and that handler only hides the error message.
        this.rbImap.CheckedChanged += new EventHandler(rbExOleDb_CheckedChanged);
        this.StringsProvider1.BeginInit();
        this.StringsProvider1.EndInit();
        // Runs after the page's event handlers, so the password placeholder reflects the box's
        // final text for this request.
        this.PreRender += new EventHandler(ds_config_PreRender);
        base.OnInit(e);
    }
    #endregion

    protected void Page_Load(object sender, EventArgs e)
    {
        // Error icons are hidden on every load. Only ValidatePage turns them on again, so
        // DisplayPage sees them visible only after a failed validation in the same request.
        imgFolderError.Visible = false;
        imgLoginError.Visible = false;
        imgPasswordError.Visible = false;
        imgPortError.Visible = false;
        imgServerError.Visible = false;
    }

    #region IDataSourcesWizardPage interface methods

    public void InitPage(IDataSourcesHostPage host)
    {
        hostPage = host;
    }

    public void DisplayPage()
    {
        // display data
        DataBind();
       
        // The ExOleDb option is chosen only when the type is not Imap and the Imap flag is false.
        // A missing flag reads as false through Convert.ToBoolean(null).
        if(LocationConfig.Type.CompareTo(BradaTro.CS.LocationType.Imap) != 0 // type is not imap
            && !Convert.ToBoolean(hostPage.ExtraInfo["Imap"])) // imap flag is false
        {
            rbExOleDb.Checked = true;
            rbImap.Checked = false;
        }
        else
        {
            rbImap.Checked = true;
            rbExOleDb.Checked = false;
        }
        
        UpdateControls();

        // Defaults fill a box only when it is empty and not flagged as an error, so user input and
        // failed fields are left alone.
        if(String.IsNullOrEmpty(txtImapPort.Text) && !imgPortError.Visible)
            txtImapPort.Text = ImapConfig.Port.ToString();
        if(String.IsNullOrEmpty(txtImapServer.Text) && !imgServerError.Visible)
        {
            if (hostPage.ExtraInfo["Server"] != null)
            {
                txtImapServer.Text = hostPage.ExtraInfo["Server"].ToString();
            }
        }
        // A Mailbox source defaults to the localized inbox name. A public-folder source uses the
        // localized prefix followed by the part of ExtraInfo["Mailbox"] before the first '@',
        // which fails if there is no '@'.
        if (String.IsNullOrEmpty(txtImapFolder.Text) && !imgFolderError.Visible)
        {
            switch (LocationConfig.SourceType)
            {
                case LocationSourceType.Mailbox:
                    txtImapFolder.Text = StringsProvider1.GetString("/ds_config_ascx..Inbox");
                    break;
                case LocationSourceType.PF:
                    txtImapFolder.Text = StringsProvider1.GetString("/ds_config_ascx..PublicFolders") + hostPage.ExtraInfo["Mailbox"].ToString().Substring(0, hostPage.ExtraInfo["Mailbox"].ToString().IndexOf('@'));
                    break;
            }
        }
        
        // The ExOleDb option can be used only for Exchange locations.
        if (IsExchangeLocation)
        {
            rbExOleDb.Enabled = true;
        
            if (hostPage.ExtraInfo == null)
            {
                DataSourcesHelper dsHelper = new DataSourcesHelper();

                foreach(BradaTro.Ada.Services.AdaExchangeLocation eloc in dsHelper.GetExchangeLocations())
                {
                    if (string.Compare(eloc.ADSPath, LocationConfig.DatasourceName, true) == 0)
                    {
                        hostPage.ExtraInfo["Mailbox"] = eloc.Email;
                        hostPage.ExtraInfo["Server"] = eloc.Server;
                        hostPage.ExtraInfo["StoreName"] = eloc.StoreName;
                        hostPage.ExtraInfo["Imap"] = eloc.IsLocal;
                        break;
                    }
                }
            }
        }
        else
            rbExOleDb.Enabled = false;

        // Finish stays disabled while this page is shown.
        hostPage.FinishEnabled = false;
    }
    
    /// <summary>
    /// Only the IMAP choice is validated. Checks run in order (name clash, server, port, login,
    /// folder), and the first failure shows its icon and message and returns false. The password is
    /// not checked.
    /// </summary>
    public bool ValidatePage()
    {
        if (rbImap.Checked) // check IMAP controls
        {
            if (LocationNameExists())
            {
                hostPage.ShowErrorMessage(StringsProvider1.GetString("/ds_config_ascx..ErrorSourceExist"));
                return false;
            }
            if (String.IsNullOrEmpty(txtImapServer.Text))
            {
                imgServerError.Visible = true;
                hostPage.ShowErrorMessage(StringsProvider1.GetString("/ds_config_ascx..ErrorServerNameEmpty"));
                return false;
            }
            if (!String.IsNullOrEmpty(txtImapPort.Text))
                try
                {
                    // The port must parse as an integer from 1 to 65535. "0" and "70000" give
                    // PortInvalid, text such as "abc" throws and is caught with the same message,
                    // and an empty box gives PortEmpty.
                    if (Convert.ToInt32(txtImapPort.Text) < 1 || Convert.ToInt32(txtImapPort.Text) > 65535)
                    {
                        imgPortError.Visible = true;
                        hostPage.ShowErrorMessage(StringsProvider1.GetString("/ds_config_ascx..ErrorPortInvalid"));
                        return false;
                    }
                }
                catch (Exception)
                {
                    imgPortError.Visible = true;
                    hostPage.ShowErrorMessage(StringsProvider1.GetString("/ds_config_ascx..ErrorPortInvalid"));
                    return false;
                }
            else
            {
                imgPortError.Visible = true;
                hostPage.ShowErrorMessage(StringsProvider1.GetString("/ds_config_ascx..ErrorPortEmpty"));
                return false;
            }
            if (String.IsNullOrEmpty(txtImapLogin.Text))
            {
                imgLoginError.Visible = true;
                hostPage.ShowErrorMessage(StringsProvider1.GetString("/ds_config_ascx..ErrorLoginEmpty"));
                return false;
            }
            if (String.IsNullOrEmpty(txtImapFolder.Text))
            {
                imgFolderError.Visible = true;
                hostPage.ShowErrorMessage(StringsProvider1.GetString("/ds_config_ascx..ErrorFolderEmpty"));
                return false;
            }
        }
        return true;
    }
  
    /// <summary>
    /// Writes the form to the host: it sets the location type from the radio choice, replaces
    /// ImapConfig with a new object built from the boxes, and writes ExOleDbConfig back unchanged.
    /// </summary>
    public void PersistData()
    {
        string password = "";

        // The box wins only when it holds real text (not the placeholder) and is enabled.
        // Otherwise the stored password is kept, and if none exists it becomes "".
        if (txtImapPassword.Text != fakePassword && txtImapPassword.Enabled)
            password = txtImapPassword.Text;
        else if (!String.IsNullOrEmpty(ImapConfig.Password))
            password = ImapConfig.Password;

        // A missing "locid" converts to 0, which is greater than -1, so this branch also runs when
        // the parameter is absent.
        if (hostPage.IsExchangeType || Convert.ToInt32(Request.QueryString["locid"]) > -1)
        {
            this.oldDSName = hostPage.LocationConfig.DatasourceName;
        }

        ExOleDbLocation exOleDbConfig = ExOleDbConfig;
        hostPage.ExtraInfo["Imap"] = rbImap.Checked;
        if (rbImap.Checked)
            LocationConfig.Type = BradaTro.CS.LocationType.Imap;
        else
            LocationConfig.Type = BradaTro.CS.LocationType.ExOleDb;



        ImapLocation imapConfig = new ImapLocation();
        imapConfig.Server = txtImapServer.Text;
        int tempPort = 0;
        // A port that does not parse, or parses to 0, is not assigned, and the new object's
        // default port remains.
        if (int.TryParse(txtImapPort.Text, out tempPort) && tempPort != 0)
        {
            imapConfig.Port = tempPort;
        }
        imapConfig.UseSSL = chkSsl.Checked;
        imapConfig.User = txtImapLogin.Text;
        imapConfig.Password = password;
        imapConfig.Mailbox = txtImapFolder.Text;
        ImapConfig = imapConfig;
        ExOleDbConfig = exOleDbConfig;

    }

    #endregion

    #region Methods

    /// <summary>
    /// Composes the IMAP name as "login-folder-server" and looks for a session entry with the same
    /// key, ignoring case, whose value is not oldDSName. For an ExOleDb choice the name stays
    /// empty. Any exception is traced and treated as no clash.
    /// </summary>
    private bool LocationNameExists()
    {
        bool result = false;
        string locationName = string.Empty;

        try
        {
            if (rbImap.Checked) // is Imap source type
            {                
                locationName = string.Format("{0}-{1}-{2}",
                       txtImapLogin.Text, // domain\login
                       txtImapFolder.Text, // mailbox
                       txtImapServer.Text); // mailserver
            }

            // get existing source names            

            Dictionary<string, string> locs = (Dictionary<string, string>)Session["locations"];

            if (locs != null)
            {
                foreach (KeyValuePair<string, string> item in locs)
                {
                    if (item.Key.Equals(locationName, StringComparison.InvariantCultureIgnoreCase)
                        && !item.Value.Equals(oldDSName, StringComparison.InvariantCultureIgnoreCase)
                        )
                    {
                        System.Diagnostics.Trace.WriteLine(string.Format("Location {0} already exists", locationName), hostPage.LogFile);
                        result = true;
                        break;
                    }
                }
            }
        }
        catch (Exception e)
        {
            System.Diagnostics.Trace.WriteLine("Error: LocationNameExits " + e.Message, hostPage.LogFile);
        }

        return result;
    }

    #endregion

    #region Events

    protected void rbExOleDb_CheckedChanged(object sender, EventArgs e)
    {
        hostPage.HideErrorMessage();
    }

    protected void ds_config_PreRender(object sender, EventArgs e)
    {
        if (!String.IsNullOrEmpty(txtImapPassword.Text))
        {
            // The real password is never rendered back. The box shows the placeholder whenever it
            // held text on this request.
            this.txtImapPassword.Attributes.Add("value", fakePassword);
        }
        else
        {
            // Clearing removes every attribute on the box, not only "value".
            this.txtImapPassword.Attributes.Clear();
        }
        
    }

    /// <summary>
    /// Switches the port to the standard IMAP-over-SSL port 993 or plain IMAP port 143, overwriting
    /// any custom port.
    /// </summary>
    protected void chkSsl_CheckedChanged(object sender, EventArgs e)
    {
        if (chkSsl.Checked)
            txtImapPort.Text = "993";
        else
            txtImapPort.Text = "143";
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Enables or disables the direct WebControl children of the IMAP panel to match the IMAP radio
    /// button. Nested or plain controls are not touched.
    /// </summary>
    private void UpdateControls()
    {
        foreach (System.Web.UI.Control currControl in pnlImapControls.Controls)
        {
            System.Web.UI.WebControls.WebControl wControl = currControl as System.Web.UI.WebControls.WebControl;
            if (wControl != null)
                wControl.Enabled = rbImap.Checked;
        }
    }

    #endregion
}
