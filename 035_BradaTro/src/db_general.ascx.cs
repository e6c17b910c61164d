/*
 * Wizard page user control that edits a database's general settings: its name, whether it is
 * read-only and whether it is visible. The host page hands itself over through InitPage, and every
 * later call reads and writes the host's DatabaseConfig through that reference, so InitPage has to
 * run first. DisplayPage binds the controls and locks the read-only checkbox according to the
 * query string. ValidatePage checks the typed name, including against the names kept in
 * Session["databases"]. PersistData then copies the control values into the host's configuration.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.IO;
using LANDETRO.Common.Web.Localization;
using BradaTro.CS;

public partial class Pages_db_general : UserControl, IDatabaseWizardPage
{
    #region IWizardPage Members

    /// <summary>
    /// Set only by InitPage; DatabaseConfig, ValidatePage, PersistData and DatabaseNameExists all
    /// read through it.
    /// </summary>
    private IDatabaseHostPage hostPage;
    public BradaTro.CS.Database DatabaseConfig
    {
        get { return hostPage.DatabaseConfig; }
    }

    protected override void OnInit(EventArgs e)
    {
        ((ISupportInitialize)this.StringsProvider1).BeginInit();
        ((ISupportInitialize)this.StringsProvider1).EndInit();
        base.OnInit(e);
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        // The name error icon is hidden on every request; ValidatePage shows it again when a check
        // fails.
        this.IMG_NameError.Visible = false;
    }

    public void InitPage(IDatabaseHostPage host)
    {
        this.hostPage = host;
    }

    /// <summary>
    /// Sets controls initial values.
    /// </summary>
    public void DisplayPage()
    {
        // Binding runs first, so the checkbox states set below are the ones that stay.
        this.DataBind();

        // BradaTro3 stores are always read-only; the checkbox is forced on and locked.
        if (Request.QueryString["dbType"].Equals("bradatro3", StringComparison.InvariantCultureIgnoreCase))
        {
            this.CHK_ReadOnly.Checked = true;
            this.CHK_ReadOnly.Enabled = false;
            this.lblReadOnlyNote.Enabled = false;
        }

        // To deactivate the readonly option when trying to modify an Active database.
        if (Convert.ToInt32(Request.QueryString["type"]) == 1 || Convert.ToInt32(Request.QueryString["active"]) == 1 || Request.QueryString["dbType"].Equals(""))
        {
            // This block runs after the bradatro3 block, so a bradatro3 store opened with type=1
            // or active=1 ends up unchecked and locked rather than checked.
            this.CHK_ReadOnly.Enabled = false;
            this.lblReadOnlyNote.Enabled = false;
            this.CHK_ReadOnly.Checked = false;
        }

    }

    public bool ValidatePage()
    {
        //Checking Database Name.
        if ((this.TXB_ConnectionName.Text.Trim().CompareTo(string.Empty) == 0) ||
            (this.TXB_ConnectionName.Text.IndexOfAny(new char[] { ';', '&' }) != -1) ||
            (HttpUtility.HtmlDecode(this.TXB_ConnectionName.Text).IndexOfAny(Path.GetInvalidFileNameChars()) > -1))
        {
            // A name is rejected when it is blank after trimming, contains ';' or '&', or holds a
            // character that is invalid in a file name once HTML-decoded. For example, "Sales/2"
            // fails the last check because '/' is invalid in file names.
            hostPage.ShowErrorMessage(this.StringsProvider1.GetString("/db_general_ascx..ErrorStoreNameInvalid"));
            this.IMG_NameError.Visible = true;
            return false;
        }

        if (this.DatabaseNameExists())
        {
            hostPage.ShowErrorMessage(this.StringsProvider1.GetString("/db_general_ascx..ErrorStoreNameExists"));
            this.IMG_NameError.Visible = true;
            return false;
        }

        return true;
    }

    public void PersistData()
    {
        // The name is stored exactly as typed; trimming was used only for the blank check.
        hostPage.DatabaseConfig.DatabaseName = this.TXB_ConnectionName.Text;
        if (Request.QueryString["dbType"].Equals("bradatro3", StringComparison.InvariantCultureIgnoreCase))
        {
            // Other store types keep whatever DatabaseType the host configuration already had.
            hostPage.DatabaseConfig.DatabaseType = DatabaseType.BradaTro3;
        }

        hostPage.DatabaseConfig.ReadOnly = this.CHK_ReadOnly.Checked;
        hostPage.DatabaseConfig.Visible = this.CHK_Visible.Checked;
    }

    #endregion

    #region Private Functions


    private bool DatabaseNameExists()
    {
        try
        {
            if (Session["databases"] != null)
            {
                Dictionary<string, string> databases = (Dictionary<string, string>)(Session["databases"]);
                foreach (KeyValuePair<string, string> pair in databases)
                {
                    // A name counts as a duplicate only when it matches another entry
                    // case-insensitively. The entry whose key equals this database's Guid is
                    // skipped, so an edit that keeps the same name still passes, while "archive"
                    // against a different database's "Archive" does not.
                    if (pair.Value.Equals(this.TXB_ConnectionName.Text, StringComparison.InvariantCultureIgnoreCase) && (!pair.Key.Equals(hostPage.DatabaseConfig.Guid, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        return true;
                    }
                }
            }
        }
        catch (Exception e)
        {
            // Any error here, such as a session value of another type, is logged under the host's
            // LogFile category and counted as no duplicate.
            System.Diagnostics.Trace.WriteLine(string.Format("Error: Database Name Exists {0}", e.Message), hostPage.LogFile);
        }
        return false;
    }

    #endregion
}
