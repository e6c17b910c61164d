/*
 * Wizard page for the general settings of a categorization policy: its name and whether it is
 * enabled. The host page must be supplied through InitPage before any property or method touches
 * RuleConfig. Page_Load picks up a posted, Base64-encoded list of existing policy names and keeps
 * it in view state. ValidatePage checks the typed name against character rules and that list.
 * PersistData copies the textbox and checkbox values into the host's RuleConfig.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using LANDETRO.Common.Web.Localization;

public class Pages_cat_general : System.Web.UI.UserControl, ICategoryWizardPage
{
	protected Label lblTitle;

	protected Label lblCategorizationPolicyName;

	protected TextBox txtName;

	protected System.Web.UI.WebControls.Image imgNameError;

	protected Label lblExample;

	protected CheckBox cbEnabled;

	protected Label lblNote;

	protected StringsProvider StringsProvider1;

	/// <summary>
	/// Set only by InitPage. Until then it is null, and every RuleConfig access throws
	/// NullReferenceException.
	/// </summary>
	private ICategoryHostPage hostPage;

	public string Description
	{
		get
		{
			return this.hostPage.RuleConfig.Description;
		}
		set
		{
			this.hostPage.RuleConfig.Description = value;
		}
	}

	public bool Enabled
	{
		get
		{
			return this.hostPage.RuleConfig.Enabled;
		}
		set
		{
			this.hostPage.RuleConfig.Enabled = value;
		}
	}

	public string Guid
	{
		get
		{
			return this.hostPage.RuleConfig.Guid;
		}
	}

	protected override void OnInit(EventArgs e)
	{
		((ISupportInitialize)this.StringsProvider1).BeginInit();
		((ISupportInitialize)this.StringsProvider1).EndInit();
		base.OnInit(e);
	}

	protected void Page_Load(object sender, EventArgs e)
	{
		this.imgNameError.Visible = false;
		string text = "";
		// Only a non-empty posted field is processed. A missing field leaves the name list already
		// in view state untouched.
		if (base.Request.Form["catPolicyNameList"] != null && base.Request.Form["catPolicyNameList"].Length > 0)
		{
			try
			{
				// The field is Base64 of UTF-16 text. An empty decoded result keeps the earlier
				// view state value, while a decode failure resets it to an empty string.
				byte[] bytes = Convert.FromBase64String(base.Request.Form["catPolicyNameList"]);
				text = Encoding.Unicode.GetString(bytes);
				if (text.Length > 0)
				{
					this.ViewState["catPolicyNameList"] = text;
				}
			}
			catch (Exception)
			{
				this.ViewState["catPolicyNameList"] = "";
			}
		}
	}

	public void DisplayPage()
	{
		base.DataBind();
	}

	public void InitPage(ICategoryHostPage host)
	{
		this.hostPage = host;
	}

	public void PersistData()
	{
		this.hostPage.RuleConfig.Description = this.txtName.Text;
		this.hostPage.RuleConfig.Enabled = this.cbEnabled.Checked;
	}

	public bool ValidatePage()
	{
		bool flag = true;
		// A name fails if it is blank after trimming, if it contains '&' or ';' in raw form, or if
		// its HTML-decoded form contains a character not allowed in file names. For example,
		// "Mail;Rules" fails on the ';'.
		if (string.IsNullOrEmpty(this.txtName.Text.Trim()) || this.txtName.Text.IndexOfAny(new char[] { '&', ';' }) != -1 || HttpUtility.HtmlDecode(this.txtName.Text).IndexOfAny(Path.GetInvalidFileNameChars()) > -1)
		{
			flag = false;
			this.hostPage.ShowErrorMessage(this.StringsProvider1.GetString("/cat_general_ascx..ErrorInvalidCategorizationPolicyName"));
			this.imgNameError.Visible = true;
		}
		// This check runs even after the character check has failed, so ShowErrorMessage can be
		// called twice and the duplicate message comes last.
		CategoryPolicyNameList categoryPolicyNameList = CategoryPolicyNameList.LoadXml((this.ViewState["catPolicyNameList"] != null) ? this.ViewState["catPolicyNameList"].ToString() : "");
		foreach (string policyName in categoryPolicyNameList.PolicyNames)
		{
			// Matching ignores case against the trimmed name but skips the policy being edited.
			// With names Spam and Work while editing Work, typing " spam " is rejected, while
			// "work" is accepted.
			if (policyName.Equals(this.txtName.Text.Trim(), StringComparison.InvariantCultureIgnoreCase) && !policyName.Equals(categoryPolicyNameList.PolicyNameInEdit))
			{
				flag = false;
				this.hostPage.ShowErrorMessage(this.StringsProvider1.GetString("/cat_general_ascx..ErrorCategorizationPolicyNameExists"));
				this.imgNameError.Visible = true;
				break;
			}
		}
		return flag;
	}
}
