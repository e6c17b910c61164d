/*
 * Runs a multi-step wizard page for configuring a retention rule inside a modal window. On the
 * first request, a startup script copies the rule XML, id and policy name list from the window's
 * argument into hidden fields and posts back. That postback decodes the XML into a Rule, or
 * creates a new one. Each step user control is loaded at init and edits the shared RuleConfig
 * through IRetentionHostPage. Every postback persists the visible step before the Prev, Next or
 * Finish handlers run. The Rule is kept in ViewState between requests, and Finish returns it to
 * the window as Base64 XML.
 */
using System;
using System.Data;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using BradaTro.CS;
using Rule = BradaTro.CS.Rule;

namespace BradaTro.Web
{
public partial class retention_configure : System.Web.UI.Page, IRetentionHostPage
{
    const string _cat = "WebRetention";


   

    /// <summary>
    /// Format template: {0}, {1} and {2} are the hidden field expressions and {3} is a postback
    /// call. The doubled braces are escapes so that string.Format emits literal JavaScript braces.
    /// </summary>
    const string populateScript = @"
			<script language=javascript>
                
            var radWindow = GetRadWindow();
            if(radWindow!=null && radWindow.Argument!=null)
			{{
                //alert(radWindow.Argument.GetConfigXml());
				{0}.value = radWindow.Argument.GetConfigXml();
				{1}.value = radWindow.Argument.GetConfigId();
                {2}.value = radWindow.Argument.GetRetPolicyNameList();
                {3}
			}}
			</script>
		";

   

    /// <summary>
    /// {0} receives the Base64 config, which is handed to the window's Close call as its return
    /// value.
    /// </summary>
    const string okScript = @"
			<script language=javascript>
				
            var radWindow = GetRadWindow();
            if(radWindow!=null)
			{{
                radWindow.Close('{0}');
			}}
			</script>
		";

    private Rule ruleConfig;
    /// <summary>
    /// Step names double as user control file names and as control ID suffixes, and a step's
    /// position here is its StepIndex.
    /// </summary>
    private string[] steps = new string[] { "ret_general", "ret_text", "ret_body", "ret_addresses", "ret_recipient", "ret_actions", "ret_review" };
    private string[] stepsSPAM = new string[] { "ret_general", "ret_actions", "ret_review" };
	private RetentionBL retentionHelper;
    private bool blnIsSPAMRetention = false;

    /// <summary>
    /// Handlers are wired and the step controls are built on every request, before view state and
    /// post data load. This lets their postback values be restored.
    /// </summary>
    protected override void OnInit(EventArgs e)
    {
        this.btnPrev.Click += new EventHandler(btnPrev_Click);
        this.btnNext.Click += new EventHandler(btnNext_Click);
        this.btnFinish.Click += new EventHandler(btnFinish_Click);
        ((System.ComponentModel.ISupportInitialize)this.StringsProvider1).BeginInit();
        ((System.ComponentModel.ISupportInitialize)this.StringsProvider1).EndInit();
        base.OnInit(e);

        PagesInit();
    }

    protected void Page_Load(object sender, EventArgs e)
    {
            // A request carrying rcbID only shows the step whose control ID prefixes that name. It
            // skips the wizard flow below.
            if (Request.QueryString["rcbID"] != null)
            {
                string rcbControlName = Request.QueryString["rcbID"];

                ShowPageOfControl(rcbControlName);
                return;
            }



        if (!Page.IsPostBack)
        {
            // populate the configXml hidden field on load for new policies.

            string formName = "theForm";
            // The hidden fields are registered only on this first GET, so configId appears in the
            // form only on the postback fired by the startup script.
            ClientScript.RegisterHiddenField("configXml", "");
            ClientScript.RegisterHiddenField("configId", "");
            ClientScript.RegisterHiddenField("retPolicyNameList", "");

            String postBackOnOk = ClientScript.GetPostBackEventReference(this, "");

            string script = string.Format(populateScript, formName + ".configXml", formName + ".configId", formName + ".retPolicyNameList", postBackOnOk);
            ClientScript.RegisterStartupScript(typeof(string), "populateFields", script);
            return;
        }


		retentionHelper = new RetentionBL();

        if (Request.QueryString["SPAM"] != null && Request.QueryString["SPAM"].ToString().Trim().Equals("true", StringComparison.InvariantCultureIgnoreCase))
        {
            blnIsSPAMRetention = true;
        }

        // The other postbacks come from the wizard buttons or from controls inside a step.
        if (Request.Form["configId"] != null)
        {
            //postback from opening modal with existing policy
            ShowPage(0);
        }
        else
        {
            // This runs before the button click handlers, so the current step's input is already
            // stored in the Rule when a handler changes StepIndex. Clicks re-render through their
            // own handlers, so only other postbacks re-show the step here.
            PersistPage(StepIndex);
            if (Request.Form[btnNext.UniqueID] == null && Request.Form[btnPrev.UniqueID] == null&&Request.Form[btnFinish.UniqueID]==null) 
                ShowPage(this.StepIndex);
        }
    }

    protected override object SaveViewState()
    {
        // Serializes the Rule on every save so edits made by the steps during this request survive
        // the next postback.
        if (ruleConfig != null)
            this.ViewState["config"] = RuleHolder.SaveXml(ruleConfig);

        return base.SaveViewState();
    }


    /// <summary>
    /// Resets both match flags to true and reads configXml as Base64 of UTF-16 text. If it is
    /// missing, empty or not valid Base64, a new enabled Rule is made with a fresh Guid and
    /// priority -1. A decoded existing policy also enables Finish from the first step.
    /// </summary>
    private Rule LoadInitialConfig()
    {
        string config = "";

        this.MatchAll = true;
        this.BodyMatchAll = true;

        if (Request.Form["configXml"] != null && Request.Form["configXml"].Length > 0)
        {
            try
            {
                byte[] data = Convert.FromBase64String(Request.Form["configXml"]);
                config = System.Text.Encoding.Unicode.GetString(data);
            }
            catch
            {
                config = "";
            }
        }

        if (config.Length > 0)
        {
            Rule rd = RuleHolder.LoadXml(config);
            FinishEnabled = true;
            return rd;
        }
        else
        {
            return new Rule()
            {
                Guid = Guid.NewGuid().ToString(),
                Priority = -1,
                Enabled = true
            };
        }
    }

    private void PagesInit()
    {
        this.plhWizardStep.Controls.Clear();

        // The hashtable keys remove repeated step names, so each control is loaded once. Key order
        // may differ from the array, but steps are later found by ID.
        Hashtable hash = new Hashtable();
        string[] stepsList = steps;
        if (blnIsSPAMRetention)
        {
            stepsList = stepsSPAM;
        }
        foreach (string wizardStepName in stepsList)
        {
            //To avoid duplicate page problem when not all pages under same folder
            hash[wizardStepName] = 1;
        }
        foreach (string wizardStepName in hash.Keys)
        {
            // Each control must implement IRetentionWizardPage or the cast below throws. It starts
            // hidden until ShowPage picks it.
            Control wizardStepControl = this.Page.LoadControl("~/UserControls/" + wizardStepName + ".ascx");
            wizardStepControl.ID = "ctlWizardStep" + wizardStepName;
            this.plhWizardStep.Controls.Add(wizardStepControl);
            ((IRetentionWizardPage)wizardStepControl).InitPage(this);
            wizardStepControl.Visible = false;
        }

    }

    /// <summary>
    /// Absent from ViewState means the first step, index 0.
    /// </summary>
    private int StepIndex
    {
        get
        {
            if (this.ViewState["StepIndex"] == null)
                return 0;

            return (int)this.ViewState["StepIndex"];
        }

        set
        {
            this.ViewState["StepIndex"] = value;
        }
    }

    private string[] PagesList
    {
        get
        {
            if (blnIsSPAMRetention)
            {
                return this.stepsSPAM;
            }

            return this.steps;
        }
    }

    /// <summary>
    /// iPageID must be within PagesList or the lookup throws. Then the button states are set. At
    /// step 0, Prev is off and Finish follows FinishEnabled. Elsewhere, Finish is on only at the
    /// last index and Next only before it, for example index 6 of 7 steps or index 2 of 3 SPAM
    /// steps.
    /// </summary>
    private void ShowPage(int iPageID)
    {

        foreach (Control childControl in this.plhWizardStep.Controls)
        {
            IRetentionWizardPage wizardChildControl = childControl as IRetentionWizardPage;
            if (wizardChildControl == null)
                continue;

            if (childControl.ID == "ctlWizardStep" + PagesList[iPageID])
            {
                childControl.Visible = true;
                wizardChildControl.DisplayPage();
            }
            else
            {
                childControl.Visible = false;
            }
        }


        if (this.StepIndex == 0)
        {
            this.btnPrev.Enabled = false;
            this.btnPrev.CssClass = "button button_disabled";
            this.btnFinish.Enabled = this.FinishEnabled;
            this.btnFinish.CssClass = this.FinishEnabled ? "button" : "button button_disabled";
            return;
        }

        this.btnPrev.Enabled = true;
        this.btnPrev.CssClass = "button";

        this.btnFinish.Enabled = (this.StepIndex == this.PagesList.Length - 1);
        this.btnNext.Enabled = (this.StepIndex != this.PagesList.Length - 1);
        this.btnFinish.CssClass = this.StepIndex == this.PagesList.Length - 1 ? "button" : "button button_disabled";
        this.btnNext.CssClass = this.StepIndex != this.PagesList.Length - 1 ? "button" : "button button_disabled";
    }

    private void ShowPageOfControl(string controlName)
    {


        foreach (Control childControl in this.plhWizardStep.Controls)
        {
            IRetentionWizardPage wizardChildControl = childControl as IRetentionWizardPage;
            if (wizardChildControl == null)
                continue;

            // Matches when controlName starts with the child ID, so a nested control's unique name
            // selects its step. For example, "ctlWizardStepret_text$x" matches
            // ctlWizardStepret_text.
            if (controlName.IndexOf(childControl.ID) == 0)
            {
                childControl.Visible = true;
                wizardChildControl.DisplayPage();
            }
            else
            {
                childControl.Visible = false;
            }
        }
    }

    private void PersistPage(int iPageID)
    {
        // A step control that is not found is skipped silently.
        Control control = this.Page.FindControl("ctlWizardStep" + this.PagesList[iPageID]);
        if (control != null)
            ((IRetentionWizardPage)control).PersistData();
    }

    private bool ValidatePage(int iPageID)
    {
        Control control = this.Page.FindControl("ctlWizardStep" + this.PagesList[iPageID]);
        if (control != null)
            return ((IRetentionWizardPage)control).ValidatePage();
        // With no control for the step, validation passes.
        return true;
    }

    private void btnNext_Click(object sender, EventArgs e)
    {
        if (this.StepIndex < this.PagesList.Length - 1)
        {
            // When validation fails the index stays put, and the same step is shown again so the
            // user can correct it.
            if (ValidatePage(this.StepIndex))
            {
                HideErrorMessage();
                this.StepIndex++;
            }
            ShowPage(this.StepIndex);
        }
    }

    private void btnPrev_Click(object sender, EventArgs e)
    {
        int minstepIndexVal = 0;
        if (this.StepIndex > minstepIndexVal)
        {
            HideErrorMessage();
            this.StepIndex--;
            ShowPage(this.StepIndex);
        }
    }

    private void btnFinish_Click(object sender, EventArgs e)
    {
        // Only the first step is validated here. From later steps the Rule is finished without
        // validating the current page.
        if ((this.StepIndex == 0 && ValidatePage(this.StepIndex)) || this.StepIndex > 0)
        {
            // Simplifies the condition tree before serializing. The result is encoded as UTF-16
            // then Base64, the same form that LoadInitialConfig decodes.
            RuleConfig.Condition = retentionHelper.ReduceTree(RuleConfig.Condition);

            byte[] data = System.Text.Encoding.Unicode.GetBytes(RuleHolder.SaveXml(RuleConfig));
            string configXml = Convert.ToBase64String(data);
            string script = string.Format(okScript, configXml);
            ClientScript.RegisterStartupScript(typeof(string), "ok", script);
        }
    }

    #region IRetentionHostPage Members

    public Rule RuleConfig
    {
        // Resolution order: the cached field, then the XML in ViewState, then the form-posted or
        // new initial config. The result is cached for the rest of the request.
        get
        {
            if (ruleConfig != null)
                return ruleConfig;

            string ruleconfigString = (string)this.ViewState["config"];
            if (ruleconfigString != null)
            {
                this.ruleConfig = RuleHolder.LoadXml(ruleconfigString);
                return ruleConfig;
            }

            this.ruleConfig = LoadInitialConfig();
            return ruleConfig;
        }
        set
        {
            this.ruleConfig = value;
            // Writes through to ViewState at once, not only at SaveViewState.
            this.ViewState["config"] = RuleHolder.SaveXml(ruleConfig);
        }
    }

    public bool MatchAll
    {
        get
        {
            // Defaults to false when unset, though LoadInitialConfig sets it to true.
            if (this.ViewState["MatchAll"] == null)
                return false;
            return (bool)this.ViewState["MatchAll"];
        }
        set
        {
            this.ViewState["MatchAll"] = value;
        }
    }

    public bool BodyMatchAll
    {
        get
        {
            if (this.ViewState["BodyMatchAll"] == null)
                return false;
            return (bool)this.ViewState["BodyMatchAll"];
        }
        set
        {
            this.ViewState["BodyMatchAll"] = value;
        }
    }

    public Hashtable ExtraInfo
    {
        get { throw new Exception("The method or operation is not implemented."); }
    }

    public bool FinishEnabled
    {
        get
        {
            // True only after an existing policy was loaded. It governs Finish on the first step.
            if (this.ViewState["FinishEnabled"] == null)
                return false;
            return (bool)this.ViewState["FinishEnabled"];
        }
        set
        {
            this.ViewState["FinishEnabled"] = value;
        }
    }

    public Boolean IsValidEmail(String value)
    {
        ConfigurationViewMaster viewMaster = new ConfigurationViewMaster();
        if (viewMaster != null)
        {
            return viewMaster.validateEmailAddress(value);
        }
        else
        {
            try
            {
                System.Net.Mail.MailAddress objMail = new System.Net.Mail.MailAddress(value);
                return (value.Equals(objMail.Address, StringComparison.InvariantCultureIgnoreCase));
            }
            catch (Exception)
            {
            }
        }

        return false;
    }

    public void ShowErrorMessage(string msg)
    {
        // Stays shown until HideErrorMessage is called by Next after a valid step, by Prev, or by
        // a step control.
        this.lbError.Text = msg;
        this.ErrorPanel.Visible = true;
    }

    public void HideErrorMessage()
    {
        this.ErrorPanel.Visible = false;
    }

    public RetentionBL RetentionHelper
    {
        get
        {
            // Set only on postbacks that reach the wizard flow in Page_Load, so it stays
            // unassigned on the first GET and on rcbID requests.
            return retentionHelper;
        }
    }
    #endregion


    protected string GetPageTitle()
    {
        // Looks up the localized "Title" string for this page.
        return this.StringsProvider1.GetString(this, "Title");
    }

}
}
