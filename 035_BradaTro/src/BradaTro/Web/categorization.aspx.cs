/*
 * Edits the categorization rules of the configuration held by the ConfigurationViewMaster master
 * page. A working copy in CategoryHelper is serialized to ViewState["bl"] after every change and
 * restored on each postback. The grid reads that copy through RulesDataSource, and deleting a row
 * changes the copy directly. Adding or configuring a rule opens categorization_configure.aspx in a
 * client window, which receives base64 rule XML through hidden fields and script getters; its
 * result returns in the pbControl hidden field on the next postback and is merged into the copy.
 * Only the master's SavePressed handler writes the copy into the master's settings, with an audit
 * record, and the TRACE define keeps the Trace.WriteLine diagnostics compiled in.
 */
#define TRACE

using System;
using System.Data;
using System.Drawing;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;
using System.Diagnostics;
using BradaTro.CS;
using BradaTro.Ada.Security;
using BradaTro.Ada.Services;
using Telerik.WebControls;

namespace BradaTro.Web
{
    public class Category : System.Web.UI.Page
    {
        protected System.Web.UI.WebControls.Image imgTop;
        protected System.Web.UI.WebControls.Label txtTitle;
        protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;
        protected System.Web.UI.WebControls.Label txtDescription;
        protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider2;
        protected System.Web.UI.WebControls.Label txtCategorizationDescription;
        protected Telerik.WebControls.RadGrid gridRules;
        protected System.Web.UI.WebControls.Button btnAdd;
        protected System.Web.UI.WebControls.ObjectDataSource RulesDataSource;
        protected System.Web.UI.WebControls.Button postBackButton;
        protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider3;

        /// <summary>
        /// Working copy of the rules. Page objects live for one request, so Page_Load rebuilds it
        /// from the master settings on the first request and from ViewState["bl"] on postbacks,
        /// before any click or grid command handler uses it.
        /// </summary>
        private CategoryHelper category;
        private const string _cat = "categorization";
        /// <summary>
        /// Name of the hidden field that carries the window's result. The same string is registered
        /// by RegisterHiddenField, filled by the client WindowCallback and read back from
        /// Request.Form in Page_Load, so all three must agree.
        /// </summary>
        private const string pbControl = "ctl00_plhContent_newdbs";

		/// <summary>
		/// Client getters that the configuration window calls to read the rule XML, the rule Guid
		/// and the policy name list. The placeholders {0} to {2} are the hidden field names, and
		/// the doubled braces are string.Format escapes for literal JavaScript braces.
		/// </summary>
		private const string configScript = 
			@"
				<script language=JavaScript>
					function GetConfigXml()
					{{  
						if(document.getElementsByName('{0}')!=null)
							return document.getElementsByName('{0}')[0].value
						else
							return '';
					}}
					function GetConfigId()
					{{
						if(document.getElementsByName('{1}')!=null)
							return document.getElementsByName('{1}')[0].value
						else
							return -1;
					}}
					function GetCatPolicyNameList()
					{{  
						if(document.getElementsByName('{2}')!=null)
							return document.getElementsByName('{2}')[0].value
						else
							return '';
					}}
				</script>";
        
        //this will cause the OK page to trigger a refresh on this page 
        //and a callback script to call the Okay page on closure
        private const string resultScript = @"
				<script language=JavaScript>
                    function WindowCallback(radWindow, returnValue)
                    {{
                        alert('{0}');                        
						if(document.getElementsByName('{0}')!=null)
							document.getElementsByName('{0}')[0].value = returnValue;
						{1};
					}}
                    function pbNow()
                    {{                        
                        {1};
                    }}
				</script>";

		/// <summary>
		/// Startup script that calls the client openWindow function with the page address passed as
		/// {0}. As a startup script it is emitted after the getter block, so the getters already
		/// exist when the window opens.
		/// </summary>
		private const string configWindowScript = @"
				<script language=JavaScript>
					openWindow('{0}');
				</script>";

        #region accessors for css wrapped text
        /// <summary>
        /// The tooltip text for the grid's row buttons comes from StringsProvider1, looked up
        /// against gridRules under a fixed resource key.
        /// </summary>
        protected string GetPolicyBtnTooltip()
        {
            return 
                this.StringsProvider1.GetString(this.gridRules, "PolicyBtnTT");
        }

        protected string GetConfigBtnTooltip()
        {
            return
                this.StringsProvider1.GetString(this.gridRules, "ConfigBtnTT");
        }

        protected string GetDeleteBtnTooltip()
        {
            return
                this.StringsProvider1.GetString(this.gridRules, "DeleteBtnTT");
        }
        #endregion
        /// <summary>
        /// The master page handlers and control events are wired here, before base.OnInit, so they
        /// are in place before any postback event is raised. Each StringsProvider first goes
        /// through an ISupportInitialize BeginInit and EndInit pair.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            ((System.ComponentModel.ISupportInitialize)this.StringsProvider1).BeginInit();
            ((System.ComponentModel.ISupportInitialize)this.StringsProvider1).EndInit();
            ((System.ComponentModel.ISupportInitialize)this.StringsProvider2).BeginInit();
            ((System.ComponentModel.ISupportInitialize)this.StringsProvider2).EndInit();
            ((System.ComponentModel.ISupportInitialize)this.StringsProvider3).BeginInit();
            ((System.ComponentModel.ISupportInitialize)this.StringsProvider3).EndInit();
            
            // The Load happened before we added the handlers,
            // and after the masterpage got created.
            ConfigurationViewMaster cvm = Master as ConfigurationViewMaster;
            if (cvm != null)
            {
                cvm.SavePressed += Pages_Category_SavePressed;
                cvm.CancelPressed += Pages_Category_CancelPressed;
            }
            else
            {
                System.Diagnostics.Trace.WriteLine("Error: VM is missing. Init", _cat);
            }

            this.gridRules.ItemCommand += new Telerik.WebControls.GridCommandEventHandler(gridRules_ItemCommand);
            this.btnAdd.Click +=new EventHandler(btnAdd_Click);
            this.postBackButton.Click +=new EventHandler(postBackButton_Click);

            base.OnInit(e);
        }

        protected void Pages_Category_CancelPressed(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Commits the working copy to the master's settings. DisplaySaveSuccess runs only when the
        /// assignment and the audit both complete; otherwise the exception is passed to
        /// cvm.DisplayException.
        /// </summary>
        protected void Pages_Category_SavePressed(object sender, EventArgs e)
        {
            using (AdaCallContext.Enter(true))
            {
                ConfigurationViewMaster cvm = Master as ConfigurationViewMaster;
                if (cvm != null)
                {
                    try
                    {
                        using (AuditWrapper auditWrapper = new AuditWrapper(Context, ViewState))
                        {
                            // This is read before the assignment below, so the audit entry
                            // receives both the new category and the one it replaces.
                            CSCategory csCategoryBeforeChange = cvm.settings.Category;
                            cvm.settings.Category = category.Category;
                            auditWrapper.LogConfigurationAction(category.Category, csCategoryBeforeChange, CSType.Category);
                        }

                        cvm.DisplaySaveSuccess();
                    }
                    catch (Exception ex)
                    {
                        cvm.DisplayException(ex);
                    }
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine("Error: VM is missing. Save", _cat);
                }
            }
        }

        /// <summary>
        /// On the first request the copy comes from the master settings and is saved to ViewState;
        /// on postbacks it is restored from ViewState. Page_Load runs before click and grid command
        /// handlers, so those handlers find category already set whenever ViewState held it.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!this.Page.IsPostBack)
            {
                ConfigurationViewMaster cvm = Master as ConfigurationViewMaster;
                if (cvm != null)
                {
                    using (AdaCallContext.Enter(false))
                    {
                        category = new CategoryHelper(cvm.settings.Category);
                    }
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine("Error: VM is missing. Load", _cat);
                }

                this.ViewState["bl"] = CategoryHelper.SaveXml(category);
                CacheLabels();
            }
            else
            {
                if (this.ViewState["bl"] != null)
                {
                    category = CategoryHelper.LoadXml(this.ViewState["bl"].ToString());
                }
                
                // The field is always registered empty, so it only has a value when WindowCallback
                // stored the window's return value before posting back.
                if (Request.Form[pbControl] != null && Request.Form[pbControl].Length > 0)
                {// this is the case where the window has posted back results to be handled.
                    pbXml_TextChanged(null, null);
                }
            }
        }
        
        /// <summary>
        /// Gives the ObjectDataSource the existing working copy, so the grid reads the rules from
        /// it rather than from a new instance that the data source would construct.
        /// </summary>
        protected void RulesDataSource_ObjectCreating (object sender, ObjectDataSourceEventArgs e)
        {
            e.ObjectInstance = category;
        }    
        
        protected void gridRules_ItemCommand(object source, GridCommandEventArgs e)
        {
            // Handle the additional Configure and Delete commands

            if (e.CommandName == "Delete")
            {
                // Uses the row whose command was clicked.
                string ruleGuid = ((System.Collections.Hashtable)gridRules.MasterTableView.DataKeyValues[e.Item.ItemIndex])["Guid"].ToString();
                // DataKeyValues at the row's ItemIndex holds that row's key fields, and its "Guid"
                // entry identifies the rule to remove.
                category.DeleteRule(ruleGuid);
                // Storing and rebinding immediately keeps ViewState and the grid in step with the
                // deletion.
                StoreAndRebind();
            }
            else if (e.CommandName == "Configure")
            {
                // Configure reuses the edit path, which opens the window for this row.
                this.gridRules_EditCommand(source, e);                
            }
        }

        /// <summary>
        /// Opens the window for the rule in the clicked row.
        /// </summary>
        protected void gridRules_EditCommand(object source, GridCommandEventArgs e)
        {
			string ruleGuid = ((System.Collections.Hashtable)gridRules.MasterTableView.DataKeyValues[e.Item.ItemIndex])["Guid"].ToString();
			int ruleIndex = category.FindByGuid(ruleGuid);
            // FindByGuid returns a negative index when no rule has this Guid, and that aborts the
            // request with an exception.
            if (ruleIndex < 0)
                throw new ArgumentOutOfRangeException();


            CategoryRule rule = category.GetRules()[ruleIndex];        
            
            // Add script for opening the window

            string openCategoryConfigWindowScript = string.Format(configWindowScript,
                "categorization_configure.aspx");

            
            // The rule XML is encoded as UTF-16 bytes and then as base64, so it fits in a hidden
            // field value. categorization_configure.aspx reverses both steps in LoadInitialConfig.
            byte[] categoryRuleArray = System.Text.Encoding.Unicode.GetBytes(CategoryRuleHolder.SaveXml(rule));
            string ruleConfigXml = Convert.ToBase64String(categoryRuleArray);
            Page.ClientScript.RegisterHiddenField ("configXml", ruleConfigXml);
            
            Page.ClientScript.RegisterHiddenField ("configId", ruleGuid);
            
            // The policy name list is built from all rules plus the edited rule's description. The
            // Add path passes an empty description instead.
            byte[] categoryPolicyNameListArray = System.Text.Encoding.Unicode.GetBytes(CategoryPolicyNameList.SaveXml(category.Category.Rules, rule.Description));
            string categoryPolicyNameListXml = Convert.ToBase64String(categoryPolicyNameListArray);
            Page.ClientScript.RegisterHiddenField ("catPolicyNameList", categoryPolicyNameListXml);
		
			
			string getPars = string.Format(configScript, "configXml", "configId", "catPolicyNameList");
			// The getter block and the startup script are registered under fixed keys, so each one
			// is emitted at most once per response.
			Page.ClientScript.RegisterClientScriptBlock(typeof(string), "configGet", getPars);
			
			Page.ClientScript.RegisterStartupScript(typeof(string), "configWindow", openCategoryConfigWindowScript);


            // Create a hidden field to accept the postback
            Page.ClientScript.RegisterHiddenField(pbControl, "");
            // GetPostBackEventReference gives the script that posts this page back. resultScript
            // wraps it in two functions: WindowCallback stores the window's return value in the
            // pbControl field and then posts, while pbNow posts without a value.
            string postBackReference = Page.ClientScript.GetPostBackEventReference(this, "");
            string getResults = string.Format(resultScript, pbControl, postBackReference);
            Page.ClientScript.RegisterClientScriptBlock(typeof(string), "configResults", getResults);
        }
        
       /// <summary>
        /// After the click of the Add button - open the config window for adding a new rule.
        /// </summary>
        protected void btnAdd_Click(object sender, EventArgs e)
        {
            // Add script for opening the window
            string openCategoryConfigWindowScript = string.Format(configWindowScript, "categorization_configure.aspx");

            // With no category the list stays empty, so the window receives an empty string
            // instead of encoded XML.
            string categoryPolicyNameListXml = "";
            if (category.Category != null)
            {
                byte[] categoryPolicyNameListArray = System.Text.Encoding.Unicode.GetBytes(
                                    CategoryPolicyNameList.SaveXml(category.Category.Rules, ""));
                categoryPolicyNameListXml = Convert.ToBase64String(categoryPolicyNameListArray);
            }
            Page.ClientScript.RegisterHiddenField("catPolicyNameList", categoryPolicyNameListXml); 

            // Empty configXml and configId make the window start a new rule with a fresh Guid
            // instead of loading an existing one.
            Page.ClientScript.RegisterHiddenField("configXml", "");
            Page.ClientScript.RegisterHiddenField("configId", "");
            string getPars = string.Format(configScript, "configXml", "configId", "catPolicyNameList");
			Page.ClientScript.RegisterClientScriptBlock(typeof(string), "configGet", getPars);
			
            Page.ClientScript.RegisterStartupScript(typeof(string), "configWindow", openCategoryConfigWindowScript);

            // Create a hidden field to accept the postback
            Page.ClientScript.RegisterHiddenField(pbControl, "");
            string postBackReference = Page.ClientScript.GetPostBackEventReference(this, "");
            string getResults = string.Format(resultScript, pbControl, postBackReference);
            Page.ClientScript.RegisterClientScriptBlock(typeof(string), "configResults", getResults);
        }
        
        /// <summary>
        /// This is here to allow the hidden text of the dialog to send postback
        /// notification.
        /// </summary>
        protected void postBackButton_Click(object sender, EventArgs e)
        {
        }
        
        /// <summary>
        /// Collects every distinct label value across all rules in first-seen order and stores the
        /// list in Session["Labels"]. For example, rules labelled {A, B} and {B, C} give [A, B, C].
        /// </summary>
        private void CacheLabels()
        { 
            List<string> labels = new List<string>();
            
            foreach (CategoryRule cr in category.GetRules())
            {
                foreach (CategorizationLabel label in cr.Labels)
                {
                    if (labels.Contains(label.Value) == false)
                    {
                        labels.Add(label.Value);        
                    }
                }
            }
            
            Session["Labels"] = labels;

        }

        /// <summary>
        /// Both rule-changing paths end here. The copy is reserialized into ViewState["bl"] so the
        /// next postback restores the change, the grid is rebound so it rereads the rules, the
        /// master shows unsaved items, and the cached labels are refreshed.
        /// </summary>
        private void StoreAndRebind()
        {   
            ViewState["bl"] = CategoryHelper.SaveXml(category);
            gridRules.Rebind();
            ConfigurationViewMaster cvm = Master as ConfigurationViewMaster;
            if (cvm != null)
            {
                using (AdaCallContext.Enter(false))
                {
                    cvm.DisplayUnsavedItems();
                }
            }
            else
            {
                System.Diagnostics.Trace.WriteLine("Error: VM is missing. Store and bind", _cat);
            }
            
            CacheLabels();
        }

        /// <summary>
        /// Decodes the window's result with the same base64 and UTF-16 steps used to send it. Any
        /// decoding or XML failure is swallowed and leaves configRule null, so nothing is merged,
        /// but the grid is still stored and rebound.
        /// </summary>
        private void pbXml_TextChanged(object sender, EventArgs e)
        {
            // we have a ruleconfig to be incorporated:
            CategoryRule configRule = null;
            try
            {
                byte[] bytes = Convert.FromBase64String(Request.Form[pbControl]);
                string configRuleXml = System.Text.Encoding.Unicode.GetString(bytes);
                configRule = CategoryRuleHolder.LoadXml(configRuleXml);
            }
            catch
            {
            }
            if (configRule != null)
            {
                category.UpdateRule(configRule);
            }
            StoreAndRebind();
        }

        /// <summary>
        /// Builds the label column text. Values are joined as "X, Y, " and the trailing comma and
        /// spaces are trimmed to give "X, Y", which fills the localized ACT_Label_Format. TrimEnd
        /// also strips any commas or spaces that end the last value itself, and anything that is
        /// not a CategoryRule yields an empty string.
        /// </summary>
        public string GetActionsList(object s)
        {
            CategoryRule cr = s as CategoryRule;
            if (cr != null)
            {
                System.Text.StringBuilder knownLabels = new System.Text.StringBuilder();
                foreach (CategorizationLabel cl in cr.Labels)
                {
                    knownLabels.AppendFormat ("{0}, ", cl.Value);
                }
                return string.Format(this.StringsProvider1.GetString(this.gridRules, "ACT_Label_Format"), knownLabels.ToString().Trim().TrimEnd(',', ' '));
            }
            return "";
        }
    }
}
