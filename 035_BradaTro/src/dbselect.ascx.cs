/*
 * Lets the user of an audit wizard either pick an existing database from a list held in session or
 * type a name for a new one, and hands that choice back to the host page. The host must call
 * InitPage first to supply the IAuditHostPage that every other method uses, then DisplayPage to
 * fill and preselect the list, and PersistData when leaving, which runs ValidatePage again. The
 * choice travels through the host's SqlConfigDbo.SqlConfiguration.Database and its
 * ExtraInfo["NewDb"] entry. A valid existing choice stores the database name and sets NewDb to
 * null. A valid new choice stores an empty Database and puts the typed name in NewDb.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.IO;

using Store.Management;
using ML.NS;
using BradaTro.Ada.Security;

/// <summary>
/// Represents the Database Selection Screen
/// </summary>

public class Pages_audit_dbselect : System.Web.UI.UserControl, IAuditWizardPage
{
    protected System.Web.UI.WebControls.Label lblTitle;
    protected System.Web.UI.WebControls.RadioButton RB_New;
    protected System.Web.UI.WebControls.Label lbDbName;
    protected System.Web.UI.WebControls.TextBox tbDbName;
    protected System.Web.UI.WebControls.Image IMG_DbNameError;
    protected System.Web.UI.WebControls.RadioButton RB_Existing;
    protected System.Web.UI.WebControls.RadioButtonList dbList;
    protected System.Web.UI.WebControls.Label lbNoDbs;
    protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;
    /// <summary>
    /// Set only by InitPage, so any handler or wizard method that runs before InitPage would
    /// dereference null.
    /// </summary>
    private IAuditHostPage hostPage;


    /// <summary>
    /// StringsProvider1 is initialized before base.OnInit raises the Init event, so its localized
    /// strings are ready for the later handlers that call GetString.
    /// </summary>
    protected override void OnInit(EventArgs e)
    {
        ((System.ComponentModel.ISupportInitialize)StringsProvider1).BeginInit();
        ((System.ComponentModel.ISupportInitialize)StringsProvider1).EndInit();

        base.OnInit(e);
    }

    /// <summary>
    /// Page Load
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>

    protected void Page_Load(object sender, EventArgs e)
    {
        // Runs on every load, so the error marker disappears unless ValidatePage sets it visible
        // again later in the same request.
        IMG_DbNameError.Visible = false;
    }

    /// <summary>
    /// Selection of DB from List
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>

    protected void dbList_SelectedIndexChanged(object sender, EventArgs e)
    {

        // Clears the schema details cached on the host, so details gathered for the previously
        // selected database are not carried over to the new selection.
        hostPage.SchemaDetails = null;
    }


    /// <summary>
    /// Check the button according to Radio Button
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>

    protected void RB_New_CheckedChanged(object sender, EventArgs e)
    {
        // Re-applies which inputs are usable for the chosen radio button and removes any error
        // message left from an earlier failed validation.
        EnableControls();
        this.hostPage.HideErrorMessage();
    }

    #region "IAuditWizardPage Members"

    /// <summary>
    /// initailize the Host Page
    /// </summary>
    /// <param name="host"></param>

    public void InitPage(IAuditHostPage host)
    {
        hostPage = host;
    }

    /// <summary>
    /// Display Page, show radio buttons according to new | exisiting DB
    /// </summary>

    public void DisplayPage()
    {
        this.DataBind();
        // The session array of DatabaseDetails decides the layout: null or empty disables the
        // existing-database option, while one or more entries fill the list.
        if (Session["DatabaseDetails"] != null && ((DatabaseDetails[])Session["DatabaseDetails"]).Length > 0)
        {
            // populate DB name / size list

            DatabaseDetails[] dbDetails = (DatabaseDetails[])Session["DatabaseDetails"];
            string[] dbs = new string[dbDetails.Length];

            for (int i = 0; i < dbDetails.Length; i++)
            {
                // Each entry reads as the encoded name followed by the size in brackets. For
                // example, DbName "Sales" with Size 120 gives "Sales (120)". PersistData later
                // relies on this format to cut the name back out.
                dbs[i] = HttpUtility.HtmlEncode( dbDetails[i].DbName ) + " (" + dbDetails[i].Size + ")";
            }

            dbList.DataSource = dbs;
            dbList.DataBind();

            foreach (ListItem itm in dbList.Items)
            {
                // These client-side handlers highlight an item on hover and remove the highlight
                // on mouse-out, unless the item is the element currently in focus.
                itm.Attributes.Add("onmouseover", "this.className='radio_button radio_button_highlight'");
                itm.Attributes.Add("onmouseout", "if (ElementInFocus != this) {this.className='radio_button';}");
                itm.Attributes.Add("style", "font-weight:normal;");
            }
            // A missing edit query value converts to false. So a fresh setup with no configured
            // database preselects the first entry. Edit mode, or a configured database, instead
            // tries to select the configured name.
            if (!Convert.ToBoolean(Request.QueryString["edit"]) && String.IsNullOrEmpty(hostPage.SqlConfigDbo.SqlConfiguration.Database))
            {
                //set databse index to 0 
                if (dbList.Items.Count > 0)
                {
                    dbList.SelectedIndex = 0;
                }
            }
            else
            {
                //set databse index to current db
                if (dbList.Items.Count > 0)
                {
                    try
                    {
                        foreach (ListItem itm in dbList.Items)
                        {
                            // Matching is by the name followed by the " (" size suffix, so only
                            // the entry for that exact name is selected. The list text is HTML-encoded
                            // while the configured name is not, so names that change when encoded
                            // may not match.
                            if (itm.Text.StartsWith(hostPage.SqlConfigDbo.SqlConfiguration.Database + " ("))
                            {
                                itm.Selected = true;
                                break;
                            }
                        }
                    }
                    catch (Exception) 
                    {
                        dbList.SelectedIndex = 0;
                    }
                    // Nothing matched the configured name, so the first entry is selected. The
                    // existing-database choice therefore always starts with a selection.
                    if (dbList.SelectedIndex == -1) 
                    {
                        dbList.SelectedIndex = 0;
                    }
                }                
            }
        }
        else
        {
            // With no databases to offer, the existing option is greyed out and the list is
            // replaced by the no-databases message.
            RB_Existing.Enabled = false;
            RB_Existing.CssClass = "radio_button radio_button_disabled";
            dbList.Visible = false;
            lbNoDbs.Visible = true;
        }

        // NewDb was written by an earlier PersistData. A null value means the user last chose an
        // existing database, or has not chosen yet.
        if (hostPage.ExtraInfo["NewDb"] == null)
        {
            RB_Existing.Checked = true;
        }
        else
        {
            RB_New.Checked = true;
        }

        // In edit mode every choice control is locked, so the stored selection is only shown and
        // cannot be changed. Otherwise the enabled state follows the checked radio button.
        if (Convert.ToBoolean(Request.QueryString["edit"]))
        {
            RB_Existing.Enabled = false;
            RB_Existing.CssClass = "radio_button radio_button_disabled";

            RB_New.Enabled = false;
            RB_New.CssClass = "radio_button radio_button_disabled";

            dbList.Enabled = false;
            lbNoDbs.Enabled = false;
            tbDbName.Enabled = false;
            lbDbName.Enabled = false;
        }
        else
        {
            EnableControls();
        }
    }

    /// <summary>
    /// EnsurevPage Validation
    /// </summary>
    /// <returns></returns>

    public bool ValidatePage()
    {             
        try
        {
            // Choosing an existing database requires a selected list entry; SelectedIndex is -1
            // when nothing is selected.
            if (RB_Existing.Checked && dbList.SelectedIndex < 0)
            {
                //error, no db selected
                this.hostPage.ShowErrorMessage(StringsProvider1.GetString("/audit_dbselect_ascx..ErrorNoDbSelected"));


                return false;
            }

            if (RB_New.Checked)
            {
                // A new name must be non-blank after trimming and must contain no character that
                // is invalid in a file name. For example, "   " and "Audit/2" are both rejected.
                if (tbDbName.Text.Trim().Length == 0 || tbDbName.Text.IndexOfAny(Path.GetInvalidFileNameChars()) > -1)
                {
                    IMG_DbNameError.Visible = true;
                    //error, no db given
                    this.hostPage.ShowErrorMessage(StringsProvider1.GetString("/audit_dbselect_ascx..ErrorDbNameInValid"));

                    return false;
                }
            }
        }
        catch (Exception) 
        {
            // Any exception during validation is reported with the same no-database-selected
            // message and fails the page.
            this.hostPage.ShowErrorMessage(StringsProvider1.GetString("/audit_dbselect_ascx..ErrorNoDbSelected"));

            return false;
        }

        return true;
    }

    /// <summary>
    /// Ensure Consistancy of Data
    /// </summary>

    public void PersistData()
    {
        // The configuration is changed only when validation passes. The NewDb entry below is
        // written in every case, whatever the validation result.
        if (ValidatePage())
        {
            Config c = hostPage.SqlConfigDbo;

            using (AdaCallContext yyy = AdaCallContext.Enter(false))
            {
                // Before the chosen database is recorded, the server name is resolved through
                // StoreManagement, using a connection string built from the stored authentication
                // type, login and password.
                c.SqlConfiguration.ServerName = hostPage.StoreManagement.GetServerName(hostPage.GetConnectionString(hostPage.SqlConfigDbo.SqlConfiguration.AuthenticationType, hostPage.SqlConfigDbo.SqlConfiguration.Login, hostPage.SqlConfigDbo.SqlConfiguration.Password, true), hostPage.SchemaDetails);
            }

            if (RB_Existing.Checked)
            {
                // The name is recovered by cutting just before the space ahead of the last "(".
                // For "Sales (120)", LastIndexOf("(") is 6, so Substring(0, 5) gives "Sales".
                // Names that contain brackets themselves still work, because only the last "(" is
                // used.
                c.SqlConfiguration.Database = dbList.SelectedValue.Substring(0, dbList.SelectedValue.LastIndexOf("(") - 1);

            }
            else
            {
                c.SqlConfiguration.Database = string.Empty;
            }
            // The changed Config is assigned back to the host property, so the host's own setter
            // runs with the new values.
            hostPage.SqlConfigDbo = c;
        }
        // Only trailing spaces are removed, so leading spaces stay in the stored name even though
        // validation trimmed both ends to test for blankness.
        hostPage.ExtraInfo["NewDb"] = RB_New.Checked ? tbDbName.Text.TrimEnd(' ') : null;
    }
    #endregion

    #region helpers
    /// <summary>
    /// Enable controls
    /// </summary>

    private void EnableControls()
    {
        // Only the input group of the checked radio button is enabled. The text box also switches
        // CSS class so that it looks disabled when the new-database option is off.
        dbList.Enabled = RB_Existing.Checked;
        tbDbName.Enabled = RB_New.Checked;
        lbDbName.Enabled = RB_New.Checked;

        tbDbName.CssClass = RB_New.Checked ? "editbox" : "editbox_disabled";

        lbNoDbs.Enabled = RB_Existing.Checked;
        dbList.Enabled = RB_Existing.Checked;
    }
    #endregion
}
