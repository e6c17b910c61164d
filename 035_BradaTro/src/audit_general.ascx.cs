/*
 * Wizard page for a SQL Server audit: it shows the target server name, lists the archive stores
 * kept in session, and writes the chosen server back into the host's SQL configuration. The host
 * calls InitPage first, then DisplayPage to fill the grid, ValidatePage (which never blocks) and
 * PersistData, which needs the host stored by InitPage.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using LANDETRO.Common.Web.Localization;
using Store.Audit;
using System.Collections.Generic;
using System.Data.SqlClient;
using Store.Management;
using Telerik.WebControls;

public class Pages_audit_general : System.Web.UI.UserControl, IAuditWizardPage
{
    protected Label lblTitle;
    protected Label lblServer;
    protected Label lblDescription;
    protected Panel dbpanel;
    protected RadGrid RadDatabaseGrid;
    protected Label lblClickNext;
    protected StringsProvider StringsProvider1;

    IAuditHostPage hostPage;

    public string ServerName
    {
        get 
        {
            // Reads the "serverName" query key; a missing or empty value falls back to
            // "(localhost)".
            if (!string.IsNullOrEmpty(Request.QueryString["serverName"]))
                return Request.QueryString["serverName"];
            else return "(localhost)";
        }
    }

    protected override void OnInit(EventArgs e)
    {
        ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();

        base.OnInit(e);
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        // Set only on the first request, so postbacks keep the label from view state.
        if (!Page.IsPostBack)
            lblServer.Text = string.Format(StringsProvider1.GetString("/audit_general_ascx..MsSqlServerFormat"), HttpUtility.HtmlEncode(ServerName));
    }

    public void InitPage(IAuditHostPage host)
    {
        hostPage = host;
    }

    public void DisplayPage()
    {
        // Session must hold a List<ArchiveStore> under "AuditStores" or the cast throws.
        RadDatabaseGrid.DataSource = (List<ArchiveStore>)Session["AuditStores"];
        DataBind();
    }

    public bool ValidatePage()
    {
        return true;
    }

    public void PersistData()
    {
        var sqlCfg = hostPage.SqlConfigDbo;
        // Reads the "server" key, unlike ServerName, which reads "serverName".
        string serverName = (string.IsNullOrEmpty(Request.QueryString["server"])) ? "(localhost)" : Request.QueryString["server"];
        // "(localhost)" and "(local)" in any case leave the configured server unchanged.
        if ((!serverName.Equals("(localhost)", StringComparison.InvariantCultureIgnoreCase)) && (!serverName.Equals("(local)", StringComparison.InvariantCultureIgnoreCase)))
            sqlCfg.SqlConfiguration.Server = serverName.Replace('(', ' ').Replace(')', ' ').Replace("\\ ", "\\").Replace("&rsquo;", "'").Trim();
        // Assigns the configuration back through the host's setter.
        hostPage.SqlConfigDbo = sqlCfg;
    }
}
