/*
 * Wizard step for a retention policy's name and enabled flag, read from and written to the host's
 * RuleConfig. Page_Load decodes the list of existing policy names posted in the form and keeps it
 * in ViewState. ValidatePage checks the entered name's characters and checks it for duplicates
 * against that list. PersistData writes the name and flag back, and for a SPAM request it also
 * replaces the rule's spam conditions and sets a fixed GUID.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.IO;
using System.Text;
using LANDETRO.Common.Web.Localization;

using BradaTro.CS;

public class Pages_ret_general : System.Web.UI.UserControl, IRetentionWizardPage
{
    protected Label lblWelcome;
    protected Label lblRetentionPolicyName;
    protected TextBox txtName;
    protected System.Web.UI.WebControls.Image imgNameError;
    protected Label lblExample;
    protected CheckBox cbEnabled;
    protected Label lblNote;
    protected StringsProvider StringsProvider1;
    private IRetentionHostPage hostPage;

    protected override void OnInit( EventArgs e )
    {
        ((System.ComponentModel.ISupportInitialize)StringsProvider1).BeginInit();
        ((System.ComponentModel.ISupportInitialize)StringsProvider1).EndInit();
        base.OnInit( e );
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        // Hide error
        imgNameError.Visible = false;

        // Get retention policy name list from form in XML format
        string sXml = string.Empty;
        // Decodes only when the field is posted and not empty; otherwise ViewState keeps any list
        // stored on an earlier request.
        if (Request.Form["retPolicyNameList"] != null && Request.Form["retPolicyNameList"].Length > 0)
        {
            try
            {
                // UnicodeEncoding reads UTF-16 little-endian, so the field must hold base64 of
                // UTF-16 bytes.
                UnicodeEncoding unicode = new UnicodeEncoding();
                byte[] retPolicyNameList = Convert.FromBase64String(Request.Form["retPolicyNameList"]);
                sXml = unicode.GetString(retPolicyNameList);

                if (sXml.Length > 0)
                {
                    // Store in view state
                    this.ViewState["retPolicyNameList"] = sXml;
                }
            }
            catch (Exception)
            {
                // Bad base64 leaves an empty list in ViewState instead of failing the page.
                this.ViewState["retPolicyNameList"] = string.Empty;
            }
        }
    }

	#region public properties

    /// <summary>
    /// When the query has SPAM=true and the rule has no description, a localized default name is
    /// returned; that default is not written back to the rule.
    /// </summary>
    public string Description
    {
        get
        {
            string sDescription = hostPage.RuleConfig.Description;
            
            if (Request.QueryString["SPAM"] != null && Request.QueryString["SPAM"].ToString().Trim().Equals("true", StringComparison.InvariantCultureIgnoreCase))            
            {
                if (string.IsNullOrEmpty(sDescription))
                {
                    sDescription = StringsProvider1.GetString("/retention_configure_aspx..SPAMRetentionName");
                }
            }
            
            return sDescription;
        }
        set
        {
            hostPage.RuleConfig.Description = value;
        }
    }

    public bool Enabled
    {
        get
        {
            return hostPage.RuleConfig.Enabled;
        }
        set
        {
            hostPage.RuleConfig.Enabled = value;
        }
    }

    public string Guid
    {
        get
        {
            return hostPage.RuleConfig.Guid;
        }
    }

	#endregion

    #region IRetentionWizard member methods

    public void InitPage( IRetentionHostPage host )
    {
        hostPage = host;
    }

    public void DisplayPage()
    {
        this.DataBind();
    }

    public bool ValidatePage()
    {
        bool valid = true;

        // Rejects a name that is empty after trimming, contains ';' or '&', or, after HTML
        // decoding, contains a character not allowed in file names, such as '/'.
        if((string.IsNullOrEmpty(txtName.Text.Trim())) 
			|| (txtName.Text.IndexOfAny(new char[] { ';', '&' }) != -1)
			|| (HttpUtility.HtmlDecode(txtName.Text)
				.IndexOfAny(Path.GetInvalidFileNameChars()) > -1))
        {
			valid = false;
            hostPage.ShowErrorMessage(StringsProvider1.GetString("/ret_general_ascx..ErrorInvalidRetentionPolicyName"));
            imgNameError.Visible = true;
        }

        // Relies on Page_Load having stored a list in ViewState on this or an earlier request.
        RetentionPolicyNameList policyNameList = RetentionPolicyNameList.LoadXml(this.ViewState["retPolicyNameList"].ToString());
        foreach (string policyName in policyNameList.PolicyNames)
        {
            // The trimmed name is compared without case, and the policy being edited is skipped.
            // For example, when editing "Old" with the list ["Old","Mail"], "mail" fails and "Old"
            // passes.
            if((policyName.Equals(txtName.Text.Trim(), StringComparison.InvariantCultureIgnoreCase))
                && (!policyName.Equals(policyNameList.PolicyNameInEdit)))
            {
                valid = false;
                hostPage.ShowErrorMessage(StringsProvider1.GetString("/ret_general_ascx..ErrorRetentionPolicyNameExists"));
                imgNameError.Visible = true;
                break;
            }
        }

        return valid;
    }

    public void PersistData()
    {
        // The name is stored as typed, without the trimming used in validation.
        hostPage.RuleConfig.Description = txtName.Text;
        hostPage.RuleConfig.Enabled = cbEnabled.Checked;

        // SPAM - always set base condition regardless of what we get from the wizard
        if (Request.QueryString["SPAM"] != null && Request.QueryString["SPAM"].ToString().Trim().Equals("true", StringComparison.InvariantCultureIgnoreCase))
        {
            // Copied to a local variable because ClearConditions and AddCondition take the rule by
            // ref; the result is then assigned back to the host.
            Rule rule = hostPage.RuleConfig;
            hostPage.RetentionHelper.ClearConditions(PropertyType.Spam, ref rule);
            hostPage.RetentionHelper.AddCondition(PropertyType.Spam, OperatorType.EQUAL, "SPAM", ref rule);
            rule.Guid = "90D407B5-C161-43ee-93C5-83AC5F1A6C79";
            hostPage.RuleConfig = rule;
        }
    }

    #endregion
}
