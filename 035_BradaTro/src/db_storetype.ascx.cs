using System;
using System.Data;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using BradaTro.CS;



/// <summary>
///		Summary description for Pages_db_storetype.
/// </summary>
public class Pages_db_storetype : System.Web.UI.UserControl, IDatabaseWizardPage
{
	protected System.Web.UI.WebControls.Label lblSelectArchiveType;
    protected System.Web.UI.WebControls.RadioButton RB_DbSql;
    protected System.Web.UI.WebControls.Label lblSqlRecommend;
    protected System.Web.UI.WebControls.RadioButton RB_DbSqlFs;
    protected System.Web.UI.WebControls.Label lblSQLFsRecommend;
    protected System.Web.UI.WebControls.Label lbFs;
    protected System.Web.UI.WebControls.RadioButton RB_FireBird;
    protected System.Web.UI.WebControls.Label lblFireBirdRecommend;
    protected System.Web.UI.WebControls.Label lbEmbedded;
    protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;
    private IDatabaseHostPage hostPage;

    /// <summary>
    /// Both properties read from the host page, so InitPage must run first or they throw.
    /// </summary>
    public DatabaseType DbType
    {
        get { return hostPage.DbType; }
    }

    public MetaDbEngine MetaDbType
    {
        get { return hostPage.DatabaseConfig.MetaEngine; }
    }

    protected override void OnInit(EventArgs e)
    {
        ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
        base.OnInit(e);
    }
	
	protected void Page_Load(object sender, System.EventArgs e)
	{
	}

    #region IDatabaseWizardPage Members

    /// <summary>
    /// Initializes this page
    /// </summary>
    /// <param name="host">The parent host page. This page uses this reference to access Wizard settings</param>
    public void InitPage(IDatabaseHostPage host)
    {
        hostPage = host;
    }
    /// <summary>
    /// This method is called before wizard displays this page to a user. 
    /// A programmer should use this function to initialize page controls 
    /// to reflect current settings in wizzard settings saved by host page. 
    /// </summary>
    public void DisplayPage()
    {
        // Binding runs first so the control states set below are not overwritten by it.
        this.DataBind();
        //if editing existing location
        if (Convert.ToInt32(Request.QueryString["dblocid"]) > -1)
        {
            this.RB_DbSql.Enabled = false;
            this.RB_DbSqlFs.Enabled = false;
            this.RB_FireBird.Enabled = false;

            this.lbEmbedded.Enabled = false;
            this.lbFs.Enabled = false;
            this.lblSqlRecommend.Enabled = false;
            this.lblSQLFsRecommend.Enabled = false;
            this.lblFireBirdRecommend.Enabled = false;
        }
         // This page can never finish the wizard; the user must go on to a later page.
         hostPage.FinishEnabled = false;
    }
    /// <summary>
    /// This method is called when user clicks "Next" button on this page.
    /// A programmer should insert here page data validation logic to ensure correct data is passed on 
    /// to storage inside Wizard.
    /// </summary>
    /// <returns>Returns true to pass to next page in sequence</returns>
    public bool ValidatePage()
    {
        return true;
    }
    /// <summary>
    /// This methog is called before moving to next page in sequence or finishing the wizard. 
    /// A programmer should place data capture logic of page controls here, i.e. to cause current input saved in hostpage's config settings
    /// </summary>
    public void PersistData()
    {
        // Cleared on every pass, even when no option is checked. In that case the earlier database
        // type is kept, but SqlDbo is lost.
        hostPage.SqlDbo = null;
        if(RB_DbSql.Checked)
        {
            hostPage.DatabaseConfig.DatabaseType = DatabaseType.MsSql;
            hostPage.DatabaseConfig.MetaEngine = MetaDbEngine.MsSql;
        }
        else if(RB_DbSqlFs.Checked)
        {              
            hostPage.DatabaseConfig.DatabaseType = DatabaseType.FS;
            hostPage.DatabaseConfig.MetaEngine = MetaDbEngine.MsSql;
        }
        else if(RB_FireBird.Checked)
        {               
            // Both the file-store option and the Firebird option store FsDbInternal. Only the meta
            // engine, Fs or FsDb, tells them apart.
            hostPage.DatabaseConfig.DatabaseType = DatabaseType.FS;
            hostPage.DatabaseConfig.MetaEngine = MetaDbEngine.FireBird;                
        }
    }

    #endregion
}
