/*
 * Fills the review page of the data-source wizard. Each label is set from a localized format
 * string and a value in the host page's configs. The page chooses among three layouts: an IMAP
 * location flagged as Exchange shows journal mailbox and IMAP details. An ExOleDb Exchange
 * location shows the journal mailbox and server only. Any other case shows plain IMAP details. The
 * page accepts every state and saves nothing.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using BradaTro.Ada.Elements;
using BradaTro.CS;
using LANDETRO.Common.Web.Localization;

public class Pages_ds_review : System.Web.UI.UserControl, IDataSourcesWizardPage
{
    protected Label lblWizardCompleted;
    protected Label lblReviewSettings;
    protected Label lblNote;
    protected Label lblArchivingFrom;
    protected Label lbJournalMailboxText;
    protected Label lbJournalMailboxStoreText;
    protected Label lbServerText;
    protected Label lbProviderText;
    protected Label lbMailboxText;
    protected Label lbLoginText;
    protected Label lbPortText;
    protected Label lbSSLText;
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
    private IDataSourcesHostPage hostPage;

    protected void Page_Load(object sender, System.EventArgs e)
    {
    }

    public void InitPage(IDataSourcesHostPage host)
    {
        hostPage = host;
    }

    public void DisplayPage()
    {
        // IMAP type combined with the Exchange flag is shown as a journal mailbox read over IMAP;
        // its store name comes from ExtraInfo["StoreName"].
        if (hostPage.LocationConfig.Type == LocationType.Imap && hostPage.IsExchangeType)
        {
            lbJournalMailboxText.Text = string.Format(StringsProvider1.GetString("/ds_review_ascx..JournalMailbox"), hostPage.ImapConfig.Mailbox);

            lbJournalMailboxStoreText.Text = string.Format(StringsProvider1.GetString("/ds_review_ascx..JournalMailboxStore"), ((string)hostPage.ExtraInfo["StoreName"]));
            lbServerText.Text = string.Format(StringsProvider1.GetString("/ds_review_ascx..MailServer"), hostPage.ImapConfig.Server);
            lbProviderText.Text = string.Format(StringsProvider1.GetString("/ds_review_ascx..ConnectingProvider"), "IMAP");
            // The folder label repeats the same IMAP mailbox used as the journal mailbox.
            lbMailboxText.Text = string.Format(StringsProvider1.GetString("/ds_review_ascx..Folder"), hostPage.ImapConfig.Mailbox);
            lbLoginText.Text = string.Format(StringsProvider1.GetString("/ds_review_ascx..Login"), hostPage.ImapConfig.User);
            lbMailboxText.Visible = true;
            lbLoginText.Visible = true;
            lbPortText.Visible = true;
            lbSSLText.Visible = true;
            lbPortText.Text = string.Format(StringsProvider1.GetString("/ds_review_ascx..Port"),  hostPage.ImapConfig.Port.ToString());
            // The SSL label is given the literal "Yes" or "No", not a localized word.
            if (hostPage.ImapConfig.UseSSL)
            {
                lbSSLText.Text = string.Format(StringsProvider1.GetString("/ds_review_ascx..SSL"), "Yes");
            }
            else
            {
                lbSSLText.Text = string.Format(StringsProvider1.GetString("/ds_review_ascx..SSL"), "No");
            }
        }
        else if (hostPage.IsExchangeType && hostPage.LocationConfig.Type == LocationType.ExOleDb)
        {
            lbJournalMailboxText.Text = string.Format(StringsProvider1.GetString("/ds_review_ascx..JournalMailbox"), hostPage.ExOleDbConfig.Mailbox);

            lbJournalMailboxStoreText.Text = string.Format(StringsProvider1.GetString("/ds_review_ascx..JournalMailboxStore"), ((string)hostPage.ExtraInfo["StoreName"]));
            lbServerText.Text = string.Format(StringsProvider1.GetString("/ds_review_ascx..MailServer"), ((string)hostPage.ExtraInfo["Server"]));
            lbProviderText.Text = string.Format(StringsProvider1.GetString("/ds_review_ascx..ConnectingProvider"), "ExOLEDB");
            lbMailboxText.Visible = false;
            lbLoginText.Visible = false;
            lbPortText.Visible = false;
            lbSSLText.Visible = false;
            return;
        }
        else
        {
            // Covers every remaining case, including non-Exchange locations. The journal labels
            // are hidden, and the folder uses the MailBoxFolder text instead of Folder.
            lbJournalMailboxStoreText.Visible = false;
            lbJournalMailboxText.Visible = false;
            lbServerText.Text = string.Format(StringsProvider1.GetString("/ds_review_ascx..MailServer"), hostPage.ImapConfig.Server);
            lbProviderText.Text = string.Format(StringsProvider1.GetString("/ds_review_ascx..ConnectingProvider"), "IMAP");
            lbMailboxText.Text = string.Format(StringsProvider1.GetString("/ds_review_ascx..MailBoxFolder"),hostPage.ImapConfig.Mailbox);
            lbLoginText.Text = string.Format(StringsProvider1.GetString("/ds_review_ascx..Login"), hostPage.ImapConfig.User);
            lbMailboxText.Visible = true;
            lbLoginText.Visible = true;
            lbPortText.Visible = true;
            lbSSLText.Visible = true;
            lbPortText.Text = string.Format(StringsProvider1.GetString("/ds_review_ascx..Port"), hostPage.ImapConfig.Port.ToString());
            if (hostPage.ImapConfig.UseSSL)
            {
                lbSSLText.Text = string.Format(StringsProvider1.GetString("/ds_review_ascx..SSL"), "Yes");
            }
            else
            {
                lbSSLText.Text = string.Format(StringsProvider1.GetString("/ds_review_ascx..SSL"), "No");
            }
        }
    }

    /// <summary>
    /// Always accepts the page; there is nothing on it to validate.
    /// </summary>
    public bool ValidatePage()
    {
        return true;
    }

    public void PersistData()
    {
    }
}
