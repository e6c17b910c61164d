using System;

public partial class Pages_audit_review : System.Web.UI.UserControl, IAuditWizardPage
{
    private IAuditHostPage hostPage;

    #region IAuditWizardPage Members

    /// <summary>
    /// Initializes page
    /// </summary>
    /// <param name="host">Reference to host page</param>
    public void InitPage(IAuditHostPage host)
    {
        hostPage = host;
    }

    /// <summary>
    /// Initializes page. Called every time page is displayed
    /// </summary>
    public void DisplayPage()
    {
        // The trace path is shown only when auditing is enabled and a path is set; otherwise the
        // "not specified" text fills the same format.
        lblTracePath.Text = hostPage.DatabaseConfig.Enabled && !string.IsNullOrEmpty(hostPage.DatabaseConfig.TracePath) ?
            string.Format(StringsProvider1.GetString("/audit_review_ascx..TraceFileLocationFormat"), hostPage.DatabaseConfig.TracePath) :
            string.Format(StringsProvider1.GetString("/audit_review_ascx..TraceFileLocationFormat"), StringsProvider1.GetString("/audit_review_ascx..NotSpecified"));
        // Both the choice of text and the shown name come from "serverName"; the
        // value is HTML-encoded because it is written into the label as markup.
        lblServer.Text = string.IsNullOrEmpty(Request.QueryString["serverName"]) ?
            string.Format(StringsProvider1.GetString("/audit_review_ascx..MsServerFormat"), "(localhost)") :
            string.Format(StringsProvider1.GetString("/audit_review_ascx..MsServerFormat"), Server.HtmlEncode(Request.QueryString["serverName"]));
        // The archive configuration XML is parsed again on every display to read the auditing
        // database name.
        lblDatabase.Text = string.Format(StringsProvider1.GetString("/audit_review_ascx..AuditingDbNameFormat"), 
            Config.LoadXml(hostPage.DatabaseConfig.ConfigArchive.OuterXml).SqlConfiguration.Database);
        lblEnabled.Text = hostPage.DatabaseConfig.Enabled ? StringsProvider1.GetString("/audit_review_ascx..AuditingEnabledYes") : StringsProvider1.GetString("/audit_review_ascx..AuditingEnabledNo");
    }

    /// <summary>
    /// Validates information entered on pate
    /// </summary>
    /// <returns>Returns true if information is valid. False if invalid.</returns>
    public bool ValidatePage()
    {
        return true;
    }

    /// <summary>
    /// Called when page is navigated away
    /// </summary>
    public void PersistData()
    {
    }

    #endregion

    /// <summary>
    /// The strings provider has to finish initialising before base.OnInit, since DisplayPage and
    /// the labels read localised strings from it.
    /// </summary>
    protected override void OnInit(EventArgs e)
    {
        ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
        base.OnInit(e);
    }
}
