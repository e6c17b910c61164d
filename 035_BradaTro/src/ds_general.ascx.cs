/*
 * Implements the first data-source wizard page. It lets the user mark the location active, choose
 * an Exchange or a custom mail server, and enter a server tag, all stored in the host page's
 * location config. The "locid" query value decides whether the page edits an existing location or
 * creates a new one (-1). For an existing location the server-type options are locked. For a new
 * one the location is forced active. PersistData maps the chosen radio button to a location type
 * only for new locations.
 */
using System;
using System.Configuration;
using System.Web.UI;
using System.Web.UI.WebControls;
using BradaTro.CS;
using LANDETRO.Common.Web.Localization;


public class Pages_ds_general : System.Web.UI.UserControl, IDataSourcesWizardPage
{
    protected Label lblWelcome;
    protected Label lblDescription;
    protected Label lblSelectArchiveEmails;
    protected CheckBox cbActive;
    protected Label lblMailServerType;
    protected RadioButton rbExchange;
    protected Label lblExchange;
    protected RadioButton rbCustom;
    protected Label lblCustom;
    protected Label lblServer;
    protected TextBox txbServerTag;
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
    /// Host page set by InitPage and used by every other member.
    /// </summary>
    private IDataSourcesHostPage hostPage;

    protected bool IsExchangeType
    {
        get { return hostPage.IsExchangeType; }
    }
    /// <summary>
    /// Reads the InstallationID app setting as a bool; a missing or unparsable value gives false.
    /// </summary>
    protected bool IsVisible
    {
        get
        {
            bool isVis = false;
            bool.TryParse(ConfigurationManager.AppSettings["InstallationID"], out isVis);
            return isVis;
        }
    }
    protected string ServerTag
    {
        get { return hostPage.LocationConfig.ServerTag; }

        set { hostPage.LocationConfig.ServerTag = value; }
    }
    protected Location LocationConfig
    {
        get { return hostPage.LocationConfig; }
    }
    protected void Page_Load(object sender, System.EventArgs e)
    {
    }

    public void InitPage(IDataSourcesHostPage host)
    {
        hostPage = host;
    }

    public void DisplayPage()
    {
        DataSourcesHelper helper = new DataSourcesHelper();

        // Convert.ToInt32 turns a missing "locid" into 0, so a request without it is treated like
        // an existing location and the type options are locked.
        if (Convert.ToInt32(Request.QueryString["locid"]) > -1)
        {
            rbExchange.Enabled = false;
            lblExchange.Enabled = false;
            rbCustom.Enabled = false;
            lblCustom.Enabled = false;
        }
        else
        {
            cbActive.Checked = true; // automatically turn on
            cbActive.Enabled = false;

            // Without local Exchange the Exchange option is disabled and the host's Exchange flag
            // is cleared.
            if (helper.IsLocalExchange == false)
            {
                rbExchange.Enabled = false;
                lblExchange.Enabled = false;
                hostPage.IsExchangeType = false;
            }
        }
        this.DataBind();
    }

    public bool ValidatePage()
    {
        // Always returns true
        return true;
    }

    public void PersistData()
    {
        if (rbExchange.Checked)
        {
            hostPage.IsExchangeType = true;

            // override the default location type according to which radio buttom is selected
            if (Convert.ToInt32(Request.QueryString["locid"]) == -1 && hostPage.LocationConfig.Config == null)
            {
                hostPage.LocationConfig.Type = LocationType.ExOleDb;
            }

        }
        else
        {
            hostPage.IsExchangeType = false;

            // override the default location type according to which radio buttom is selected
            if (Convert.ToInt32(Request.QueryString["locid"]) == -1)
            {
                if (hostPage.LocationConfig.Config == null)
                {
                    hostPage.LocationConfig.Type = LocationType.Imap;
                }

                // For a new custom location, the stored Exchange server and the local-Exchange
                // flag are cleared.
                hostPage.ExtraInfo["Server"] = null;
                hostPage.IsExchangeTypeLocal = false;
            }

        }

        // Active state and server tag are written on every save, whichever server type is chosen.
        hostPage.LocationConfig.Active = cbActive.Checked;
        hostPage.LocationConfig.ServerTag = txbServerTag.Text;
    }

    /// <summary>
    /// Sets the type from the custom button (checked gives Imap, otherwise ExOleDb). It then
    /// replaces the IMAP config with a fresh one on port 143 and mailbox "INBOX", and clears the
    /// IMAP flag, mailbox entry and datasource name.
    /// </summary>
    protected void rbExchange_CheckedChanged(object sender, System.EventArgs e)
    {
        if (rbCustom.Checked)
        {
            hostPage.LocationConfig.Type = LocationType.Imap;
        }
        else
        {
            hostPage.LocationConfig.Type = LocationType.ExOleDb;
        }

        ImapLocation im = new ImapLocation();
        im.Port = 143;
        im.Mailbox = "INBOX";
        hostPage.ImapConfig = im;
        hostPage.ExtraInfo["Imap"] = false;
        hostPage.ExtraInfo["Mailbox"] = null;
        hostPage.LocationConfig.DatasourceName = string.Empty;
    }
}
