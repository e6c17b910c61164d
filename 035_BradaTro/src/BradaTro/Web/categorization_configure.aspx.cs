/*
 * Runs the rule configuration wizard inside a client window. On the first request it renders empty
 * hidden fields and a script that fills them from the opening page's getters and posts back
 * straight away. That postback carries the rule XML, which RuleConfig decodes lazily and
 * SaveViewState keeps in ViewState["config"] from then on. The wizard steps are user controls
 * recreated on every request with this page as their host, and the current step's input is
 * persisted on each postback before Next, Prev or Finish run. The rule's condition is kept as an
 * OR root of AND groups, one group per property, and Finish reduces that tree and returns the rule
 * to the opener as base64 XML through the window's close call.
 */
using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;

using BradaTro.Ada.Security;
using BradaTro.Ada.Services;
using BradaTro.CS;

using Telerik.WebControls;

namespace BradaTro.Web
{
    public class categorization_configure : System.Web.UI.Page, ICategoryHostPage
    {
        /// <summary>
        /// Defines the order of the wizard steps. Each name is also a user control file under
        /// ~/UserControls/ and, with the ctlWizardStep prefix, that control's ID, so StepIndex 0 to
        /// 6 maps onto these seven entries.
        /// </summary>
        private string[] steps = 
        { 
            "cat_general", "cat_subject","cat_body", "cat_sender"
            ,"cat_recipient" ,"cat_labels", "cat_review" 
        };
        
        private const string _cat = "WebCategory";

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

        #region Java Scripts

        /// <summary>
        /// Fills the three hidden fields from the opener's getters, reached through
        /// radWindow.Argument, and then runs the postback reference in {3}. Nothing happens when
        /// the page is not inside a window that has an argument.
        /// </summary>
        private const string populateScript = @"
			<script language=javascript>
                
            var radWindow = GetRadWindow();
            if(radWindow!=null && radWindow.Argument!=null)
			{{
                //alert(radWindow.Argument.GetConfigXml());
				{0}.value = radWindow.Argument.GetConfigXml();
				{1}.value = radWindow.Argument.GetConfigId();
                {2}.value = radWindow.Argument.GetCatPolicyNameList();
                {3}
			}}
			</script>
		";
        /// <summary>
        /// Closes the window and returns {0} to the opener. The value is base64, whose characters
        /// include no quote, so it fits inside the single-quoted literal.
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
        
        #endregion

        /// <summary>
        /// PagesInit runs after base.OnInit on every request, so the step controls exist with the
        /// same IDs before view state and posted data are applied, and their events can fire.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            btnPrev.Click += new EventHandler(btnPrev_Click);
            btnNext.Click += new EventHandler(btnNext_Click);
            btnFinish.Click += new EventHandler(btnFinish_Click);
            ((System.ComponentModel.ISupportInitialize)this.StringsProvider1).BeginInit();
            ((System.ComponentModel.ISupportInitialize)this.StringsProvider1).EndInit();
            base.OnInit(e);
            PagesInit();
        }
        
        protected void Page_Load(object sender, EventArgs e)
        {
            // An rcbID query value targets one step control: the step whose ID starts that value
            // is shown and the rest of the wizard logic is skipped.
            string rcbID = Request.QueryString["rcbID"];
            if (rcbID != null)
            {
                ShowPageOfControl(rcbID);
                return;
            }
            
            
            if (!Page.IsPostBack)
            {
                string formID = "theForm";
                Page.ClientScript.RegisterHiddenField("configXml", "");
                Page.ClientScript.RegisterHiddenField("configId", "");
                Page.ClientScript.RegisterHiddenField("catPolicyNameList", "");

                string postBackReference = Page.ClientScript.GetPostBackEventReference(this, "");
                string populateFields = string.Format(populateScript,
                    formID + ".configXml", formID + ".configId",
                        formID + ".catPolicyNameList", postBackReference);
                Page.ClientScript.RegisterStartupScript(typeof(string), "populateFields", populateFields);
            }
            else
            {// this is a post back
                // The hidden fields are registered only on the first request, so configId is
                // present only in the postback made by populateScript. That postback shows the
                // first step, and the configXml posted with it is what LoadInitialConfig reads.
                if (Request.Form["configId"] != null)
                {//this is a time where the arguments are sent from 
                    //policy manager
                    ShowPage(0);
                    return;
                }
                
                // Control events run after Page_Load, so persisting here gives the button handlers
                // the current step's latest input. A clicked submit button's UniqueID appears in
                // the form, so a postback raised by anything else simply redraws the same step.
                PersistPage(StepIndex);
                // if the post back was not derived from the next or previous buttons
                if ((Request.Form[btnNext.UniqueID] == null 
                    && Request.Form[btnPrev.UniqueID] == null 
                        && Request.Form[btnFinish.UniqueID] == null))
                    ShowPage(StepIndex);	
            }
        }

        /// <summary>
        /// The rule is reserialized every time view state is saved, so changes made to the cached
        /// object during this request reach the next postback. If RuleConfig was never read, the
        /// XML already stored stays as it was.
        /// </summary>
        protected override object SaveViewState()
        {
            if (ruleConfig != null)
                this.ViewState["config"] = CategoryRuleHolder.SaveXml(ruleConfig);

            return base.SaveViewState ();
        }
        
        /// <summary>
        /// Called only when neither the field nor ViewState holds a rule, and it sets MatchAll and
        /// BodyMatchAll to true. Posted configXml that fails base64 decoding counts as absent. A
        /// decoded rule also turns on FinishEnabled, while no XML yields a new enabled rule with a
        /// fresh Guid.
        /// </summary>
        private CategoryRule LoadInitialConfig()
		{
			string xml = "";
            MatchAll = true;
            BodyMatchAll = true;
			// the policy manager sends the rule params in the http request.
			if (Request.Form["configXml"] != null && Request.Form["configXml"].Length > 0)
            {
				try 
				{					
					byte[] bytes = Convert.FromBase64String(Request.Form["configXml"]);
					xml = System.Text.Encoding.Unicode.GetString(bytes);
				}
				catch
				{
					xml = "";
				}
			}

            if (xml.Length > 0)
            {
                CategoryRule rule = CategoryRuleHolder.LoadXml(xml);
                FinishEnabled = true;
                return rule;
            }
            
            return new CategoryRule() { Guid = System.Guid.NewGuid().ToString(), Enabled = true };
        }
        
        #region Wizard
        /// <summary>
        /// The Hashtable drops duplicate step names but enumerates in no defined order, so controls
        /// are not added in step order; ShowPage and PersistPage find them by ID, so the order does
        /// not matter. Each control gets this page through InitPage and starts hidden.
        /// </summary>
        private void PagesInit()
		{
			plhWizardStep.Controls.Clear();
			Hashtable hashControls = new Hashtable();
			foreach (string step in steps)
			{
				hashControls[step] = 1;
			}
			
			foreach (object key in hashControls.Keys)
			{
				Control page = Page.LoadControl("~/UserControls/" + key.ToString() +".ascx");
				page.ID = "ctlWizardStep" + key.ToString();
				plhWizardStep.Controls.Add(page);
				((ICategoryWizardPage)page).InitPage(this);
				page.Visible = false;
			}
		}

		private int StepIndex
		{
			// The step index is kept in ViewState and reads as 0 until it is first set.
			get{ return(ViewState["StepIndex"] == null) ? (0) : ((int)ViewState["StepIndex"]);}
			set{ ViewState["StepIndex"] = value;}
		}
		
		private string[] PagesList
		{
			get{ return steps;}
		}

		/// <summary>
		/// Shows only the control for iPageID and calls its DisplayPage, then sets the buttons from
		/// StepIndex. With seven steps, index 0 disables Prev, leaves Next unchanged and follows
		/// FinishEnabled for Finish. Index 6 enables Finish and disables Next, and indexes 1 to 5
		/// enable Prev and Next and disable Finish.
		/// </summary>
		private void ShowPage(int iPageID)
		{
			//make sure that the correct control is visible
			foreach (Control item in plhWizardStep.Controls)
			{
				ICategoryWizardPage pageData = item as ICategoryWizardPage;
				if (pageData != null)
				{
					if (item.ID == "ctlWizardStep" + PagesList[iPageID])
                    {
						item.Visible = true;
                        pageData.DisplayPage();
                    }
					else
						item.Visible = false;
				}
			}
			
			if (StepIndex == 0)
			{
				btnPrev.Enabled = false;
                btnPrev.CssClass = "button button_disabled";
                btnFinish.Enabled = FinishEnabled;
                btnFinish.CssClass = FinishEnabled ? "button" : "button button_disabled";
				return;
			}			
				
			btnPrev.Enabled = true;
            btnPrev.CssClass = "button";
			btnFinish.Enabled = StepIndex == PagesList.Length - 1;		
            btnNext.Enabled = StepIndex != PagesList.Length - 1;		
			
            btnFinish.CssClass = StepIndex == PagesList.Length - 1 ? "button" : "button button_disabled";
			btnNext.CssClass = StepIndex != PagesList.Length - 1 ? "button" : "button button_disabled";
        }

        /// <summary>
        /// Matches on the control ID as a prefix, so an rcbID beginning with ctlWizardStepcat_body
        /// selects the body step. No step name begins with another, so at most one control matches.
        /// </summary>
        private void ShowPageOfControl(string controlName)
        {            
            foreach (Control item in plhWizardStep.Controls)
            {
                ICategoryWizardPage pageData = item as ICategoryWizardPage;
                if (pageData != null)
                {   
                    if (controlName.IndexOf(item.ID) == 0)
                    {
                        item.Visible = true;
                        pageData.DisplayPage();
                    }
                    else
                        item.Visible = false;
                }
            }
        }

		private void PersistPage(int iPageID)
		{
			Control control = Page.FindControl("ctlWizardStep" + PagesList[iPageID]);
			if (control != null)
			{
                ((ICategoryWizardPage)control).PersistData();
			}
		}
		
		private bool ValidatePage(int iPageID)
		{
			Control control = Page.FindControl("ctlWizardStep" + PagesList[iPageID]);
			// A step that has no control counts as valid.
			return (control == null) ? (true) : (((ICategoryWizardPage)control).ValidatePage());
		}
		
		/// <summary>
		/// The step advances only when the current step validates. Otherwise StepIndex stays the
		/// same and that step is redrawn, and the error panel is hidden only on success.
		/// </summary>
		private void btnNext_Click(object sender, EventArgs e)
		{
			if (StepIndex >= PagesList.Length - 1)
				return;
			
			if (ValidatePage(StepIndex))
			{
				HideErrorMessage();
				StepIndex++;
			}

			ShowPage(StepIndex);
		}

		/// <summary>
		/// Going back needs no validation, because Page_Load has already persisted the current
		/// input.
		/// </summary>
		private void btnPrev_Click(object sender, EventArgs e)
		{
			if (StepIndex <= 0)
				return;				
				
			HideErrorMessage();
			StepIndex--;
			ShowPage(StepIndex);
		}
		
		private void btnFinish_Click(object sender, EventArgs e)
		{
            // Validation runs only when finishing from the first step; from a later step the rule
            // is returned as it stands. The reduced rule is encoded with the UTF-16 and base64
            // steps that the opener decodes.
            if ((StepIndex == 0 && ValidatePage(StepIndex)) || StepIndex > 0)
            {
                RuleConfig.Condition = ReduceTree(RuleConfig.Condition);
                
                byte[] bytes = System.Text.Encoding.Unicode.GetBytes(CategoryRuleHolder.SaveXml(RuleConfig));
                string policyResult = Convert.ToBase64String(bytes);
                string configSave = string.Format(okScript, policyResult);
                Page.ClientScript.RegisterStartupScript(typeof(string), "ok", configSave);
            }
		}
        #endregion
        #region local rule config getters and setters for all tabs
        
        //this guy chops up the only condition into as many trees as required to fill up individual tabs
        private ComplexCondition BuildFullTree(Condition oldRoot)
        {
            // Normalizes any condition into an OR root of AND groups. A single condition s becomes
            // OR(AND(s)), null or an unknown type becomes an empty OR, an OR root is returned as
            // the same instance, and an AND root is wrapped as OR(AND(...)).
            if (oldRoot is SimpleCondition)
            {
                ComplexCondition middleNode = new ComplexCondition(OperandType.AND);
                middleNode.AddCondition(oldRoot);
                ComplexCondition root = new ComplexCondition(OperandType.OR);
                root.AddCondition(middleNode);
                return root;
            }

            ComplexCondition oldRootComplex = oldRoot as ComplexCondition;
            if (oldRootComplex == null)
            {
                ComplexCondition temp = new ComplexCondition(OperandType.OR);
                return temp;
            }

            if (oldRootComplex.Operand == OperandType.OR)
            {
                return oldRootComplex;
            }
            ComplexCondition ret = new ComplexCondition(OperandType.OR);
            ret.AddCondition(oldRootComplex);
            return ret;
        }

        /// <summary>
        /// Undoes BuildFullTree before the rule is returned. OR(AND(s)) becomes s, OR(AND(a, b))
        /// becomes AND(a, b), an empty OR or OR(AND()) becomes null, and a non-OR root is kept.
        /// With two or more groups, empty groups are dropped but the root is not reduced again, so
        /// OR(AND(a), AND()) ends as OR(AND(a)).
        /// </summary>
        private Condition ReduceTree(Condition cond)
        {
            ComplexCondition newRoot = cond as ComplexCondition;
            if (newRoot == null)
            {
                return cond as SimpleCondition;
            }
            if (newRoot.Operand != OperandType.OR)
            {
                return newRoot;
            }
            if (newRoot.Conditions.Length == 0)
            {
                return null;
            }
            if (newRoot.Conditions.Length == 1)
            {
                ComplexCondition middleNode = newRoot.Conditions[0] as ComplexCondition;
                if (middleNode == null)
                {
                    return newRoot;
                }
                if (middleNode.Operand == OperandType.OR)
                {
                    return newRoot;
                }
                if (middleNode.Conditions.Length == 0)
                {
                    return null;
                }
                if (middleNode.Conditions.Length == 1) // this is a leaf, no wrapping complex node
                {
                    //get the leaf
                    SimpleCondition leaf = middleNode.Conditions[0] as SimpleCondition;
                    if (leaf != null)
                    {
                        return leaf;
                    }
                    // A single child that is not a SimpleCondition keeps the whole root.
                    return newRoot;
                }
                return middleNode;
            }
            List<Condition> lst= new List<Condition>(newRoot.Conditions);
            for (int i = 0; i < lst.Count; i++ )
            {
                ComplexCondition cc = lst[i] as ComplexCondition;
                if (cc != null)
                {
                    if (cc.Conditions.Length == 0)
                    {
                        lst.RemoveAt(i);
                        // Stepping back after RemoveAt keeps the loop from skipping the element
                        // that moved into slot i.
                        i--;
                    }
                }
            }
            newRoot.Conditions = lst.ToArray();
            return newRoot;
        }

        /// <summary>
        /// A group is matched by the property of its first condition, and the first matching group
        /// wins. This keeps all conditions for one property in a single AND group.
        /// </summary>
        private ComplexCondition FindParentProperty(ComplexCondition root, PropertyType type)
        {
            ComplexCondition ret = null;

            foreach (Condition c in root.Conditions)
            {
                ComplexCondition cc = (ComplexCondition)c;
                if (cc == null || cc.Conditions.Length == 0)
                {
                    continue;
                }
                SimpleCondition s = cc.Conditions[0] as SimpleCondition;
                if (s != null && s.Property == type)
                {
                    ret = cc;
                    break;
                }
            }
            return ret;
        }

        #endregion
        #region properties, controls access

        private CategoryRule ruleConfig;
        /// <summary>
        /// Resolved in order from the per-request field, then ViewState["config"], then
        /// LoadInitialConfig, and the result is cached in ruleConfig. The setter updates both the
        /// field and ViewState together.
        /// </summary>
        public CategoryRule RuleConfig
        {
            get
            {
                if (ruleConfig != null)
                {
                    return ruleConfig;
                }
                string cfg = (string)ViewState["config"];
                if (cfg != null)
                {
                    ruleConfig = CategoryRuleHolder.LoadXml(cfg);
                    return ruleConfig;
                }
                ruleConfig = (CategoryRule)LoadInitialConfig();
                return ruleConfig;
            }
            set
            {
                ruleConfig = value;
                ViewState["config"] = CategoryRuleHolder.SaveXml(ruleConfig);
            }
        }

        /// <summary>
        /// Kept in ViewState and false until set. LoadInitialConfig sets it to true when the rule
        /// is first resolved.
        /// </summary>
        public bool MatchAll
        {
            get
            {
                if (ViewState["MatchAll"] == null)
                {
                    return false;
                }
                return (bool)ViewState["MatchAll"];
            }
            set
            {
                ViewState["MatchAll"] = value;
            }
        }

        public bool BodyMatchAll
        {
            get
            {
                if (ViewState["BodyMatchAll"] == null)
                {
                    return false;
                }
                return (bool)ViewState["BodyMatchAll"];
            }
            set
            {
                ViewState["BodyMatchAll"] = value;
            }
        }

        /// <summary>
        /// False until set. LoadInitialConfig turns it on for a decoded rule, and ShowPage reads it
        /// only for the Finish button on the first step.
        /// </summary>
        public bool FinishEnabled
        {
            get
            {
                if (this.ViewState["FinishEnabled"] == null)
                {
                    return false;
                }
                return (bool)this.ViewState["FinishEnabled"];
            }
            set
            {
                this.ViewState["FinishEnabled"] = value;
            }
        }

        /// <summary>
        /// Returns true if the email address is valid returns false if not.
        /// </summary>
        public bool IsValidEmail(string value)
        {
            // The check is delegated to validateEmailAddress on a newly constructed
            // ConfigurationViewMaster, not on this page's master.
            ConfigurationViewMaster masterPage = new ConfigurationViewMaster();
            if (masterPage != null)
            {
                return masterPage.validateEmailAddress(value);
            }
            // this should only happen if the management page fails initializig
            // This is however a very relaxed test so logic must never solely 
            // rely on it.
            try
            {
                System.Net.Mail.MailAddress ma = new System.Net.Mail.MailAddress(value);

                return value.Equals(ma.Address, StringComparison.InvariantCultureIgnoreCase);
            }
            catch (Exception)
            {
            }
            return false;
        }
        /// <summary>
        /// Works on the normalized tree: the condition joins the AND group for its property, or a
        /// new group is appended to the OR root. The root is assigned back because BuildFullTree
        /// may have built a new one. For example, two Subject conditions and one Sender condition
        /// give OR(AND(subject1, subject2), AND(sender)).
        /// </summary>
        public void AddCondition(PropertyType property, OperatorType operation, string value)
        {
            ComplexCondition root = BuildFullTree(RuleConfig.Condition);

            ComplexCondition leaf = FindParentProperty(root, property);
            if (leaf == null)
            {
                leaf = new ComplexCondition(OperandType.AND);
                leaf.AddCondition(new SimpleCondition(property, operation, value));
                root.AddCondition(leaf);
            }
            else
            {
                leaf.AddCondition(new SimpleCondition(property, operation, value));
            }

            RuleConfig.Condition = root;
        }

        /// <summary>
        /// Removes the whole group for that property. The normalized root is stored back even when
        /// no group matched.
        /// </summary>
        public void ClearConditions(PropertyType type)
        {
            ComplexCondition root = BuildFullTree(RuleConfig.Condition);
            ComplexCondition leaf = FindParentProperty(root, type);
            if (leaf != null)
            {
                List<Condition> cnds = new List<Condition>(root.Conditions);
                cnds.Remove(leaf);
                root.Conditions = cnds.ToArray();
            }
            RuleConfig.Condition = root;
        }

        /// <summary>
        /// Returns a new list, which is empty when the property has no group, so changes made to it
        /// do not change the rule.
        /// </summary>
        public List<SimpleCondition> GetConditions(PropertyType type)
        {
            ComplexCondition root = BuildFullTree(RuleConfig.Condition);
            ComplexCondition leaf = FindParentProperty(root, type);
            if (leaf == null)
            {
                return new List<SimpleCondition>(0);
            }
            List<SimpleCondition> ret = new List<SimpleCondition>();
            foreach (Condition c in leaf.Conditions)
            {
                SimpleCondition sc = (SimpleCondition)c;
                if (sc != null)
                {
                    ret.Add(sc);
                }
            }
            return ret;
        }

        public void AddLabel(CategorizationLabel value)
        {
            List<CategorizationLabel> labels = GetLabels();
            labels.Add(value);
            RuleConfig.AddLabel(value);
        }

        public void ClearLabels()
        {
            RuleConfig.Labels = new CategorizationLabel[0];
        }

        /// <summary>
        /// Copies the rule's labels into a new list, or returns an empty list when Labels is null;
        /// changes to the list do not reach the rule.
        /// </summary>
        public List<CategorizationLabel> GetLabels()
        {
            if (RuleConfig.Labels != null)
                return new List<CategorizationLabel>(RuleConfig.Labels);
            return new List<CategorizationLabel>();
        }

        public void ShowErrorMessage(string msg)
        {
            // The panel stays visible until HideErrorMessage, which btnNext_Click and
            // btnPrev_Click call only when they change step.
            lbError.Text = msg;
            ErrorPanel.Visible = true;
        }
        
        public void HideErrorMessage()
        {
            ErrorPanel.Visible = false;
        }

        /// <summary>
        /// A value wrapped in braces is taken as a user ID: "{id}" is looked up as id and shown as
        /// "DisplayName (Name)", with CR and LF replaced by spaces to keep it on one line. A failed
        /// lookup gives an empty string, and any other value is returned unchanged.
        /// </summary>
        public string DisplayName(string value)
        {
            string res = String.Empty;
            AdaInformation info = new AdaInformation();
            using (AdaCallContext.Enter(false))
            {
                if (value.StartsWith("{") && value.EndsWith("}"))
                {
                    try
                    {
                        AdaIdentity user = info.GetUserByID(value.Substring(1, value.Length - 2));
                        res = String.Format("{0} ({1})", user.DisplayName, user.Name).Replace('\r', ' ').Replace('\n', ' ');
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    res = value;
                }
            }
            return res;
        }

        /// <summary>
        /// Strips surrounding asterisks, so "*foo*" gives "foo". A lone "*" passes both tests, but
        /// Substring(1, -1) throws; the exception is caught, so "*" is returned as it is.
        /// </summary>
        public string DisplayKeyword(string value)
        {
            try
            {
                if (value.StartsWith("*") && value.EndsWith("*"))
                    return value.Substring(1, value.Length - 2);
            }
            catch (Exception)
            {
            }
            return value;
        }

        protected string GetPageTitle()
        {
            // The window title is localized through StringsProvider1 under the key Title.
            return this.StringsProvider1.GetString(this, "Title");
        }
        #endregion
    }
}
