/*
 * Builds the read-only summary step of a database wizard from the settings of the host page passed
 * to InitPage. The settings are shown as one HTML string of localized lines in LBL_Summary.
 * InitPage must run before DisplayPage, because every value is read through hostPage. OnInit
 * prepares StringsProvider1 before any lookup. The page accepts any input and saves nothing.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using LANDETRO.Common.Web.Localization;

public class Pages_db_review : System.Web.UI.UserControl, IDatabaseWizardPage
{
    IDatabaseHostPage hostPage;

    protected Label lblNote;
    protected Panel panel1;
    protected Label LBL_Summary;
    protected StringsProvider StringsProvider1;

    protected override void OnInit(EventArgs e)
    {
        // BeginInit and EndInit are called as a pair here so the provider is ready before
        // DisplayPage reads any strings.
        this.StringsProvider1.BeginInit();
        this.StringsProvider1.EndInit();
        base.OnInit(e);
    }

    #region IDatabaseWizardPage Members

    public void InitPage(IDatabaseHostPage host)
    {
        this.hostPage = host;
    }

    /// <summary>
    /// Each localized entry is used as a format string whose one placeholder is filled by a config
    /// value; most lines end with two &lt;BR&gt; tags, so the label text carries HTML markup.
    /// </summary>
    public void DisplayPage()
    {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        string locStr = "";

        sb.AppendFormat(
            this.StringsProvider1.GetString("/db_review_ascx..ArchiveStoreName"),
            this.hostPage.DatabaseConfig.DatabaseName);
        sb.AppendFormat("<BR><BR>");

        locStr = this.StringsProvider1.GetString("/db_review_ascx..ArchiveStoreType");
        // The type line is chosen by DbType: for BradaTro3, or any type not listed, no type label
        // is added, but the <BR><BR> after the switch is still appended.
        switch (this.hostPage.DbType)
        {
            case BradaTro.CS.DatabaseType.MsSql:
                sb.AppendFormat(
                    locStr,
                    this.StringsProvider1.GetString("/db_review_ascx..ArchiveStoreTypeSQLServer"));
                break;
            case BradaTro.CS.DatabaseType.FS:
                // For LandetroSQL, the label depends on the meta engine: SQL Server metadata or
                // the built-in engine, each with file-system binaries.
                if (this.hostPage.DatabaseConfig.MetaEngine == BradaTro.CS.MetaDbEngine.MsSql)
                {
                    sb.AppendFormat(
                        locStr,
                        this.StringsProvider1.GetString("/db_review_ascx..ArchiveStoreTypeSQLServerFs"));
                }
                else
                {
                    sb.AppendFormat(
                        locStr,
                        this.StringsProvider1.GetString("/db_review_ascx..ArchiveStoreTypeLandetroDBFs"));
                }
                break;
            case BradaTro.CS.DatabaseType.FireBird:
                sb.AppendFormat(
                    locStr,
                    this.StringsProvider1.GetString("/db_review_ascx..ArchiveStoreTypeLandetroDB3"));
                break;
            case BradaTro.CS.DatabaseType.BradaTro3:
                {
                    break;
                }
        }
        sb.AppendFormat("<BR><BR>");

        // An empty server name falls back to (localhost) unless the meta engine is SQL Server; in
        // that case no server line is written at all.
        if (!string.IsNullOrEmpty(hostPage.SqlConfigDbo.SqlConfiguration.Server))
        {
            sb.AppendFormat(this.StringsProvider1.GetString("/db_review_ascx..Server") + "<BR><BR>",
                hostPage.SqlConfigDbo.SqlConfiguration.Server);
        }
        else if (hostPage.DatabaseConfig.MetaEngine != BradaTro.CS.MetaDbEngine.MsSql)
        {
            sb.AppendFormat(this.StringsProvider1.GetString("/db_review_ascx..Server") + "<BR><BR>",
                "(localhost)");
        }

        if (!string.IsNullOrEmpty(hostPage.SqlConfigDbo.SqlConfiguration.Database))
        {
            sb.AppendFormat(this.StringsProvider1.GetString("/db_review_ascx..Database") + "<BR><BR>",
                hostPage.SqlConfigDbo.SqlConfiguration.Database);
        }

        // The binary path is listed only for LandetroSQL, the type that keeps binaries on the file
        // system.
        if ((hostPage.DbType == BradaTro.CS.DatabaseType.FS) &&
            (!string.IsNullOrEmpty(hostPage.SqlConfigDbo.FileSystem.BinaryPath)))
        {
            sb.AppendFormat(this.StringsProvider1.GetString("/db_review_ascx..PathToEmailBinarySource") + "<BR><BR>",
                 this.ShortenText(hostPage.SqlConfigDbo.FileSystem.BinaryPath));
        }

        // Any non-empty SqlConfiguration.File is listed, whatever the DbType.
        if (!string.IsNullOrEmpty(hostPage.SqlConfigDbo.SqlConfiguration.File))
        {
            sb.AppendFormat(this.StringsProvider1.GetString("/db_review_ascx..PathToFirebirdDB") + "<BR><BR>",
                            this.ShortenText(hostPage.SqlConfigDbo.SqlConfiguration.File));
        }

        // The search index path is always written, and it is shortened the same way as the other
        // paths.
        sb.AppendFormat(this.StringsProvider1.GetString("/db_review_ascx..PathToSearchIndex") + "<BR><BR>",
            this.ShortenText(hostPage.IndexConfig.RootPath));

        // Visible maps directly to Yes or No for user browsing and searching.
        locStr = this.StringsProvider1.GetString("/db_review_ascx..AllowUserBrowsingSearching");
        sb.AppendFormat(
            locStr + "<BR><BR>",
            this.hostPage.DatabaseConfig.Visible ? this.StringsProvider1.GetString("/db_review_ascx..Yes") : this.StringsProvider1.GetString("/db_review_ascx..No"));
        // The archiving answer is the inverse of ReadOnly, so a read-only store shows No; this
        // last line gets no trailing <BR>.
        locStr = this.StringsProvider1.GetString("/db_review_ascx..AllowFurtherArchiving");
        sb.AppendFormat(
            locStr,
            this.hostPage.DatabaseConfig.ReadOnly ? this.StringsProvider1.GetString("/db_review_ascx..No") : this.StringsProvider1.GetString("/db_review_ascx..Yes"));

        this.LBL_Summary.Text = sb.ToString();

    }

    /// <summary>
    /// Always accepts, because the page only displays what earlier steps collected.
    /// </summary>
    public bool ValidatePage()
    {
        return true;
    }

    public void PersistData()
    {
        // No data to persist.
    }

    /// <summary>
    /// Text longer than 45 characters keeps its first 30 and last 15 characters around "...": a
    /// 60-character path shows characters 0-29, then ..., then 45-59, which is 48 characters in
    /// all. Shorter text, including text of exactly 45 characters, is returned unchanged.
    /// </summary>
    private string ShortenText(string txt)
    {
        if (txt.Length > 45)
        {
            return string.Format("{0}...{1}", txt.Substring(0, 30), txt.Substring(txt.Length - 15));
        }
        else
        {
            return txt;
        }
    }
    #endregion
}
