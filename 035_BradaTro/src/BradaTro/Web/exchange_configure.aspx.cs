/*
 * Runs a four-step wizard that edits a FolderRule inside a client-side popup window. The first
 * request registers hidden fields and script that copy the config XML and id from the window's
 * argument and post back. That postback loads the rule, or creates a new one, and shows step 0.
 * Each later postback first lets the current step control persist its data. Next, Prev and Finish
 * then move StepIndex, which is kept in ViewState. The rule lives in a field for the request and
 * is saved to ViewState as XML. Finish serialises it to base64 and closes the window with it.
 */
using System;
using System.Text;
using BradaTro.CS;
using System.Collections;
using BradaTro.UMPolling.Remote;
using System.ComponentModel;
using System.Net.Mail;
using System.Web.UI;



namespace BradaTro.Web
{
    /// <summary>
    /// Summary description for exchange_configure.
    /// </summary>
    public class exchange_configure : System.Web.UI.Page, IExchangeHostPage
    {
        // For logging
        private const string _cat = "UMPolling";

        /// <summary>
        /// Per-request cache behind RuleConfig; it is null at the start of each request until the
        /// getter or setter fills it.
        /// </summary>
        private FolderRule ruleConfig;

        protected System.Web.UI.HtmlControls.HtmlHead Head1;
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected System.Web.UI.WebControls.PlaceHolder plhWizardStep;
        protected System.Web.UI.WebControls.Panel ErrorPanel;
        protected System.Web.UI.WebControls.Image imgError;
        protected System.Web.UI.WebControls.Label lbError;
        protected System.Web.UI.WebControls.Button btnPrev;
        protected System.Web.UI.WebControls.Button btnNext;
        protected System.Web.UI.WebControls.Button btnFinish;
        protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;

        /// <summary>
        /// The getter looks first in the cached field, then in XML saved in ViewState on an earlier
        /// postback, and last in LoadInitialConfig for a fresh load.
        /// </summary>
        public FolderRule RuleConfig
        {
            get
            {
                if (ruleConfig != null)
                {
                    return ruleConfig;
                }

                //
                // This check is for use from script options control which is local and should
                // save/load config form Client state across postbacks
                //
                string strConfig = this.ViewState["config"] as string;
                if (strConfig != null)
                {
                    ruleConfig = FolderRuleHolder.LoadXml(strConfig);
                    return ruleConfig;
                }

                ruleConfig = LoadInitialConfig();

                return ruleConfig;
            }
            set
            {
                ruleConfig = value;
                // Writing ViewState here keeps the stored XML in step with the rule even before
                // SaveViewState runs.
                this.ViewState["config"] = FolderRuleHolder.SaveXml(ruleConfig);
            }
        }

        /// <summary>
        /// Steps may change the cached rule object after reading it, so the latest state is
        /// reserialised into ViewState just before it is saved.
        /// </summary>
        protected override object SaveViewState()
        {
            if (ruleConfig != null)
            {
                this.ViewState["config"] = FolderRuleHolder.SaveXml(ruleConfig);
            }

            return base.SaveViewState();
        }

        /// <summary>
        /// The order sets the wizard order. Each name also selects ~/UserControls/&lt;name&gt;.ascx
        /// and forms the control ID "ctlWizardStep"+name, which ShowPage and PersistPage look up.
        /// </summary>
        private string[] steps = new string[] { "exch_general", "exch_folders", "exch_users", "exch_review" };
        /// <summary>
        /// Created only on postbacks, in Page_Load after the first-request branch has returned.
        /// </summary>
        private global::ExchangeHelper exchangeHelper;

        protected override void OnInit(EventArgs e)
        {
            // Click handlers are wired before base.OnInit, and the step controls are built right
            // after it, so they exist before posted data and view state are applied.
            this.btnPrev.Click += new EventHandler(btnPrev_Click);
            this.btnNext.Click += new EventHandler(btnNext_Click);
            this.btnFinish.Click += new EventHandler(btnFinish_Click);

            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();

            base.OnInit(e);

            PagesInit();
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // A request with rcbID shows the step whose ID is a prefix of that name and skips all
            // wizard navigation and persistence.
            if (Request.QueryString["rcbID"] != null)
            {
                string controlName = Request.QueryString["rcbID"];
                ShowPageOfControl(controlName);
                return;
            }

            // The first request shows no step at all; the registered script fills the hidden
            // fields and posts back, and that postback shows step 0.
            if (!this.Page.IsPostBack)
            {
                string formName = "theForm";
                ClientScript.RegisterHiddenField("configXml", "");
                ClientScript.RegisterHiddenField("configId", "");
                string postBackReference = ClientScript.GetPostBackEventReference(this, "");
                // Placeholder {0} gets the configXml field, {1} the configId field, and {2} the
                // postback call that submits them.
                string populate = string.Format(populateScript, formName + ".configXml", formName + ".configId", postBackReference);
                ClientScript.RegisterStartupScript(typeof(string), "populateFields", populate);
                return;
            }

            exchangeHelper = new global::ExchangeHelper();

            // The hidden fields are registered only on the first request, so configId is posted
            // only by the script's postback, which starts the wizard at step 0.
            if (Request.Form["configId"] != null)
            {
                ShowPage(0);
                return;
            }

            // Persisting runs in Load, before the button click handlers, so ValidatePage and
            // Finish see the values just posted for the current step.
            PersistPage(this.StepIndex);

            // When no wizard button was posted, for example a postback from a control inside a
            // step, the current step is redisplayed; the button handlers otherwise call ShowPage
            // themselves.
            if (Request.Form[btnNext.UniqueID] == null && Request.Form[btnPrev.UniqueID] == null && Request.Form[btnFinish.UniqueID] == null)
            {
                ShowPage(this.StepIndex);
            }
        }

        /// <summary>
        /// Returns false until LoadInitialConfig marks a newly created rule.
        /// </summary>
        public bool IsNew {
            get {
                if (this.ViewState["IsNew"] == null)
                    return false;
                else
                    return (bool)this.ViewState["IsNew"];
            }
            set
            {
                this.ViewState["IsNew"] = value;
            }
        }

        /// <summary>
        /// A non-empty configXml field is base64 of UTF-16 XML and loads an existing rule. An empty
        /// or undecodable field produces a new rule, so bad input silently starts a fresh
        /// configuration.
        /// </summary>
        private FolderRule LoadInitialConfig()
        {
            string strXmlConfig = "";

            // read xml of rule config
            if (Request.Form["configXml"] != null && Request.Form["configXml"].Length > 0)
            {
                try
                {
                    byte[] bytes = Convert.FromBase64String(Request.Form["configXml"]);
                    strXmlConfig = System.Text.Encoding.Unicode.GetString(bytes);
                }
                catch
                {
                    strXmlConfig = "";
                }
            }

            FolderRule rc;

            // check if we have configuration to work with:
            // - generate config id
            // - start new configuration wizard

            if (strXmlConfig.Length > 0)
            {
                rc = FolderRuleHolder.LoadXml(strXmlConfig);
                // An existing rule may be finished straight from step 0; a new rule leaves
                // FinishEnabled false.
                FinishEnabled = true; // enable finish button from first page
                return rc;
            }

            rc = new FolderRule();
            // A new rule gets a freshly generated Guid string and starts enabled.
            rc.Guid = System.Guid.NewGuid().ToString();
            rc.Enabled = true;

            IsNew = true;

            return rc;
        }

        /// <summary>
        /// The Hashtable keeps each step name once, so a repeated name would not create two
        /// controls with the same ID. Its key order may differ from steps, but controls are found
        /// by ID, not position.
        /// </summary>
        private void PagesInit()
        {
            plhWizardStep.Controls.Clear();

            // check for duplicates in steps[] - we don't want to create the same control twice
            Hashtable dividers = new Hashtable();
            foreach (string step in steps)
            {
                dividers[step] = 1;
            }

            foreach (string pageName in dividers.Keys)
            {
                Control ctrl;

                // The loaded control must implement IExchangeWizardPage, or the cast just below
                // throws an InvalidCastException during OnInit.
                ctrl = Page.LoadControl("~/UserControls/" + pageName.ToString() + ".ascx");
                ctrl.ID = "ctlWizardStep" + pageName;
                this.plhWizardStep.Controls.Add(ctrl);
                ((IExchangeWizardPage)ctrl).InitPage(this);
                // Every step starts hidden; ShowPage or ShowPageOfControl makes one of them
                // visible.
                ctrl.Visible = false;
            }

        }

        /// <summary>
        /// Defaults to 0 when nothing is in ViewState, so a wizard starts at its first step.
        /// </summary>
        private int StepIndex
        {
            get
            {
                if (this.ViewState["StepIndex"] == null)
                {
                    return 0;
                }

                return (int)(this.ViewState["StepIndex"]);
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
                return steps;
            }
        }

        /// <summary>
        /// Only the control matching iPageID is shown, but the button states follow StepIndex. With
        /// four steps, index 3 enables Finish and disables Next, and index 1 enables Next and
        /// disables Finish.
        /// </summary>
        private void ShowPage(int iPageID)
        {
            foreach (Control ctrl in plhWizardStep.Controls)
            {
                IExchangeWizardPage page = ctrl as IExchangeWizardPage;

                if (page != null)
                {
                    if (ctrl.ID == "ctlWizardStep" + this.PagesList[iPageID])
                    {
                        ctrl.Visible = true;
                        page.DisplayPage();
                    }
                    else
                    {
                        ctrl.Visible = false;
                    }
                }
            }

            // On step 0, Prev is disabled and Finish follows FinishEnabled. Next keeps whatever
            // state it already had.
            if (this.StepIndex == 0)
            {
                this.btnPrev.Enabled = false;
                this.btnPrev.CssClass = "button button_disabled";

                this.btnFinish.Enabled = FinishEnabled;
                this.btnFinish.CssClass = FinishEnabled ? "button" : "button button_disabled";
            }
            else
            {
                this.btnPrev.Enabled = true;
                this.btnPrev.CssClass = "button";

                this.btnFinish.Enabled = (this.StepIndex == (this.PagesList.Length - 1));
                this.btnNext.Enabled = (this.StepIndex != (this.PagesList.Length - 1));
                this.btnFinish.CssClass = this.StepIndex == (this.PagesList.Length - 1) ? "button" : "button button_disabled";
                this.btnNext.CssClass = this.StepIndex == (this.PagesList.Length - 1) ? "button button_disabled" : "button";
            }
        }

        /// <summary>
        /// IndexOf(ctrl.ID)==0 means controlName starts with the control's ID, so
        /// "ctlWizardStepexch_users" plus any suffix selects the users step. Button states are left
        /// unchanged.
        /// </summary>
        private void ShowPageOfControl(string controlName)
        {
            foreach (Control ctrl in plhWizardStep.Controls)
            {
                IExchangeWizardPage page = ctrl as IExchangeWizardPage;

                if (page != null)
                {
                    if (controlName.IndexOf(ctrl.ID) == 0)
                    {
                        ctrl.Visible = true;
                        page.DisplayPage();
                    }
                    else
                    {
                        ctrl.Visible = false;
                    }
                }
            }
        }

        private void PersistPage(int iPageID)
        {
            // PagesList[iPageID] throws if iPageID is outside 0..3; a missing control is skipped
            // silently.
            Control ctrl = this.Page.FindControl("ctlWizardStep" + this.PagesList[iPageID]);

            if (ctrl != null)
            {
                ((IExchangeWizardPage)ctrl).PersistData();
            }
        }

        private bool ValidatePage(int iPageID)
        {
            Control ctrl = this.Page.FindControl("ctlWizardStep" + this.PagesList[iPageID]);

            if (ctrl == null)
            {
                // A step control that cannot be found counts as valid, so navigation is not
                // blocked by it.
                return true;  // Page not found
            }

            return ((IExchangeWizardPage)ctrl).ValidatePage();
        }

        /// <summary>
        /// When validation fails, StepIndex stays put, the error panel is not hidden, and the same
        /// step is shown again.
        /// </summary>
        void btnNext_Click(object sender, EventArgs e)
        {
            if (this.StepIndex >= (this.PagesList.Length - 1))
            {
                return;   // Already at last page, do nothing
            }

            if (ValidatePage(StepIndex))
            {
                HideErrorMessage();
                this.StepIndex++;
            }

            ShowPage(this.StepIndex);
        }

        /// <summary>
        /// Moving back skips validation; it only hides any error and steps down, never below index
        /// 0.
        /// </summary>
        void btnPrev_Click(object sender, EventArgs e)
        {
            int iMinIndex = 0;
            if (this.StepIndex <= iMinIndex)
            {
                return;
            }

            HideErrorMessage();

            this.StepIndex--;
            ShowPage(this.StepIndex);
        }

        void btnFinish_Click(object sender, EventArgs e)
        {
            // && binds tighter than ||, so this reads (StepIndex==0 && valid) || StepIndex>0.
            // Finishing from step 0 needs that step to pass validation, while later steps finish
            // without validation here.
            if (StepIndex == 0 && ValidatePage(StepIndex) || StepIndex > 0)
            {
                // This encodes the same way LoadInitialConfig decodes: UTF-16 bytes wrapped in
                // base64.
                byte[] bytes = System.Text.Encoding.Unicode.GetBytes(FolderRuleHolder.SaveXml(RuleConfig));
                string data = Convert.ToBase64String(bytes);

                string ok = string.Format(okScript, data);
                ClientScript.RegisterStartupScript(typeof(string), "ok", ok);
            }
        }

        public Hashtable ExtraInfo
        {
            get
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }

        /// <summary>
        /// False unless set, so Finish stays disabled on step 0 for new rules.
        /// </summary>
        public bool FinishEnabled
        {
            get
            {
                if (this.ViewState["FinishEnabled"] == null)
                    return false;
                else return (bool)this.ViewState["FinishEnabled"];
            }
            set
            {
                this.ViewState["FinishEnabled"] = value;
            }
        }

        public void ShowErrorMessage(string msg)
        {
            lbError.Text = msg;
            ErrorPanel.Visible = true;
        }

        public void HideErrorMessage()
        {
            ErrorPanel.Visible = false;
        }
        
        /// <summary>
        /// Delegates to validateEmailAddress on a newly constructed ConfigurationViewMaster.
        /// </summary>
        public bool IsValidEmail(string value)
        {
            ConfigurationViewMaster master = new ConfigurationViewMaster();

            if (master != null)
            {
                return master.validateEmailAddress(value);
            }
            else
            {
                try
                {
                    MailAddress addr = new MailAddress(value);

                    // check match against original string
                    return value.Equals(addr.Address, StringComparison.InvariantCultureIgnoreCase);
                }
                catch (Exception)
                {
                }
                return false;
            }
        }

        /// <summary>
        /// Literal braces are doubled because the text goes through string.Format, which would
        /// otherwise read them as placeholders.
        /// </summary>
        private const string populateScript = @"
			<script language=javascript>
                
            var radWindow = GetRadWindow();
            if(radWindow!=null && radWindow.Argument!=null)
			{{
                //alert(radWindow.Argument.GetConfigXml());
				{0}.value = radWindow.Argument.GetConfigXml();
				{1}.value = radWindow.Argument.GetConfigId();
                {2}
			}}
			</script>
		";

        /// <summary>
        /// The base64 alphabet has no quote characters, so the encoded rule fits unchanged inside
        /// the single-quoted Close argument.
        /// </summary>
        private const string okScript = @"
			<script language=javascript>
				
            var radWindow = GetRadWindow();
            if(radWindow!=null)
			{{
                radWindow.Close('{0}');
			}}
			</script>
		";

        /// <summary>
        /// Each read returns a new instance, separate from the exchangeHelper field set in
        /// Page_Load.
        /// </summary>
        public ExchangeHelper ExchangeHelper
        {
            get
            {
                ExchangeHelper eh = new ExchangeHelper();
                return eh;
            }
        }

        /// <summary>
        /// Returns the logging category constant rather than a path.
        /// </summary>
        public string LogFile
        {
            get
            {
                return _cat;
            }
        }

        /// <summary>
        /// The title comes from the page-scoped localized key "Title".
        /// </summary>
        protected string GetPageTitle()
        {
            return StringsProvider1.GetString(this, "Title");
        }
    }
}
