/*
 * Lets an audit wizard step turn tracing on or off and set the trace path, reading and writing the
 * host's database configuration. The host must call InitPage first, then DisplayPage to fill the
 * controls, then ValidatePage before PersistData saves the choices back. DisplayPage also removes
 * deleted stores from the session list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web.UI.WebControls;
using LANDETRO.Common.Web.Localization;
using BradaTro.CS;
using Store.Audit;

public class Pages_audit_trace : System.Web.UI.UserControl, IAuditWizardPage
{
    protected CheckBox cbEnableTrace;
    protected Label lblTitle;
    protected Label lbTrace;
    protected Label lbServer;
    protected TextBox tbPath;
    protected Image IMG_PathError;
    protected Label LBL_NameError;
    protected Label lblImportant;
    protected StringsProvider StringsProvider1;

    /// <summary>
    /// Set by InitPage; every member that reads the configuration dereferences it.
    /// </summary>
    private IAuditHostPage hostPage;

    public AuditDatabase DatabaseConfig
    {
        get { return hostPage.DatabaseConfig; }
    }

    public string ServerName
    {
        get
        {
            // With no serverName query value this yields "(localhost)"; with serverName=db1 it
            // yields "(db1)".
            return string.Format("({0})", string.IsNullOrEmpty(Request.QueryString["serverName"])
                        ? "localhost"
                        : Request.QueryString["serverName"]);
        }
    }

    protected override void OnInit(EventArgs e)
    {
        ((System.ComponentModel.ISupportInitialize) StringsProvider1).BeginInit();
        ((System.ComponentModel.ISupportInitialize) StringsProvider1).EndInit();
        base.OnInit(e);
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        IMG_PathError.Visible = false;
    }

    #region IAuditWizardPage Members

    public void InitPage(IAuditHostPage host)
    {
        hostPage = host;
    }

    public void DisplayPage()
    {
        DataBind();
        // Keeps a path already typed by the user; only an empty box is filled from the
        // configuration.
        if (string.IsNullOrEmpty(tbPath.Text))
            tbPath.Text = hostPage.DatabaseConfig.TracePath;

        List<ArchiveStore> existingStores = new List<ArchiveStore>();

        // Stores whose status matches the localized deleted status, ignoring case, are dropped and
        // the filtered list replaces the session entry.
        if (Session["AuditStores"] != null)
        {
            List<ArchiveStore> temp = (List<ArchiveStore>) Session["AuditStores"];
            foreach (ArchiveStore arc in temp)
            {
                if (!arc.Status.Equals(StringsProvider1.GetString("/auditing_aspx.Status_NotRunning_Deleted"),
                                       StringComparison.InvariantCultureIgnoreCase))
                    existingStores.Add(arc);
            }
            Session["AuditStores"] = existingStores;
        }

        // With no remaining stores the checkbox is disabled and unchecked, whatever the saved
        // Enabled flag says.
        cbEnableTrace.Enabled = (existingStores.Count != 0);
        cbEnableTrace.Checked = existingStores.Count != 0 && hostPage.DatabaseConfig.Enabled;
        EnableControls();
    }

    public bool ValidatePage()
    {
        // Invalid path characters or an asterisk fail even when tracing is off; an empty or blank
        // path fails only when it is on.
        if ((cbEnableTrace.Checked && tbPath.Text.Trim().CompareTo(string.Empty) == 0) ||
            tbPath.Text.IndexOfAny(Path.GetInvalidPathChars()) > -1 || tbPath.Text.IndexOf("*") > -1)
        {
            hostPage.ShowErrorMessage(StringsProvider1.GetString("/audit_trace_ascx..ErrorTracePathNotValid"));
            IMG_PathError.Visible = true;
            return false;
        }
        return true;
    }

    public void PersistData()
    {
        // When tracing is off the saved path is left unchanged.
        if (cbEnableTrace.Checked)
            hostPage.DatabaseConfig.TracePath = tbPath.Text;
        hostPage.DatabaseConfig.Enabled = cbEnableTrace.Checked;
    }

    #endregion

    protected void cbEnableTrace_CheckedChanged(object sender, EventArgs e)
    {
        EnableControls();
    }

    private void EnableControls()
    {
        tbPath.CssClass = cbEnableTrace.Checked ? "editbox" : "editbox_disabled";
        tbPath.Enabled = cbEnableTrace.Checked;
        lbTrace.Enabled = cbEnableTrace.Checked;
        lbServer.Enabled = cbEnableTrace.Checked;
    }
}
