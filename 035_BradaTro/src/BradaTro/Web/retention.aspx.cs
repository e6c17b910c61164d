using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using BradaTro;
using BradaTro.Web;
using BradaTro.CS;
using BradaTro.Ada.Security;

using Telerik.WebControls;

namespace BradaTro.Web
{
    /// <summary>
    /// Code behind for the retention.aspx
    /// It is used to edit properties
    /// </summary>
    public partial class Retention : System.Web.UI.Page
    {
        /// <summary>
        /// Category name used for every trace message written by this page.
        /// </summary>
        private const string _cat = "retention";
        /// <summary>
        /// This is the client name of the hidden field that carries the configure window's result
        /// back on postback. It must match the id that ASP.NET renders for that field.
        /// </summary>
        private const string pbControl = "ctl00_plhContent_newdbs";

        //Script used to retrieve xml from the configuration window after it exits
        private const string configScript = @"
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
					function GetRetPolicyNameList()
					{{  
						if(document.getElementsByName('{2}')!=null)
							return document.getElementsByName('{2}')[0].value
						else
							return '';
					}}
				</script>";

        //Script used to insert the result of the configuration window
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

        //Popup configuration window
        private const string configWindowScript = @"
				<script language=JavaScript>
					openWindow('{0}');
				</script>";

        // Holds a reference to the content structure that we are editing
        private RetentionBL retention;

        /// <summary>
        /// Return the tooltip for the grid's control.
        /// </summary>
        /// <returns></returns>
        protected string GetUpBtnTooltip()
        {
            return StringsProvider1.GetString(this.gridRules, "UpBtnTT");
        }

        /// <summary>
        /// Return the tooltip for the grid's control.
        /// </summary>
        /// <returns></returns>
        protected string GetDownBtnTooltip()
        {
            return StringsProvider1.GetString(this.gridRules, "DownBtnTT");
        }

        /// <summary>
        /// Return the tooltip for the grid's control.
        /// </summary>
        /// <returns></returns>
        protected string GetEditRetentionBtnTooltip()
        {
            return StringsProvider1.GetString(this.gridRules, "EditRetentionBtnTT");
        }

        /// <summary>
        /// Return the tooltip for the grid's control.
        /// </summary>
        /// <returns></returns>
        protected string GetRemoveRetentionBtnTooltip()
        {
            return StringsProvider1.GetString(this.gridRules, "RemoveRetentionBtnTT");
        }

        /// <summary>
        /// Page Initialization
        /// </summary>
        /// <param name="e"></param>
        protected override void OnInit(EventArgs e)
        {
            // Any exception during initialisation is traced and swallowed, so the page still
            // renders without its event wiring.
            try
            {
                StringsProvider1.BeginInit();
                StringsProvider1.EndInit();

                StringsProvider2.BeginInit();
                StringsProvider2.EndInit();

                StringsProvider3.BeginInit();
                StringsProvider3.EndInit();

                //Use ConfigurationViewMaster events
                ConfigurationViewMaster vm = Master as ConfigurationViewMaster;
                if (vm != null)
                {
                    vm.SavePressed += new SaveButtonPressedEventHandler(Pages_Retention_SavePressed);
                    vm.CancelPressed += new CancelButtonPressedEventHandler(Pages_Retention_CancelPressed);
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine("Error: VM is missing. Init", _cat);
                }

                gridRules.ItemCommand += new Telerik.WebControls.GridCommandEventHandler(gridRules_ItemCommand);

                btnAdd.Click += new EventHandler(btnAdd_Click);
                // Both add buttons share one handler, which tells them apart by the sender's ID.
                btnAddSPAMPolicy.Click += new EventHandler(btnAdd_Click);
                postBackButton.Click += new EventHandler(postBackButton_Click);

                base.OnInit(e);
            }
            catch (Exception caught)
            {
                System.Diagnostics.Trace.WriteLine("Error: While initialising page, Details: " + caught.Message, _cat);
            }
        }

#region Events from Master Page

        /// <summary>
        /// When the Cancel button is pressed, reload the page
        /// </summary>
        /// <param name="sender">button sender</param>
        /// <param name="e">Event arguments</param>
        protected void Pages_Retention_CancelPressed(object sender, EventArgs e)
        {
            System.Diagnostics.Trace.WriteLine("Retention Settings Changes Cancelled", _cat);        
        }

        protected void Pages_Retention_SavePressed(object sender, EventArgs e)
        {
            // The save runs inside an AdaCallContext entered with true, while loads and rebinds
            // here use false.
            using (AdaCallContext context = AdaCallContext.Enter(true))
            {
                ConfigurationViewMaster vm = Master as ConfigurationViewMaster;
                if (vm != null)
                {
                    try
                    {
                        // Save back page changes into the settings object before 
                        // persisting it
                        retention.Retention.OnHold = this.chkHoldRetention.Checked;
                        using (AuditWrapper auditWrapper = new AuditWrapper(this.Context, this.ViewState))
                        {
                            // The previous retention object is captured before it is replaced, so
                            // the audit log can record both the old and the new settings.
                            CSRetention oldRetention = vm.settings.Retention;
                            vm.settings.Retention = retention.Retention;

                            auditWrapper.LogConfigurationAction(retention.Retention, oldRetention, CSType.Retention);
                        }

                        System.Diagnostics.Trace.WriteLine("Retention Settings Changes Saved", _cat);
                        vm.DisplaySaveSuccess();
                    }
                    catch (Exception caught)
                    {
                        vm.DisplayException(caught);
                    }
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine("Error: VM is missing. Save", _cat);
                }
            }
        }

#endregion

        /// <summary>
        /// Page load event that loads the retention settings
        /// </summary>
        /// <param name="sender">object sender</param>
        /// <param name="e">event arguments</param>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Only the first request reads the settings from the master. Later postbacks rebuild
            // the rules from the XML kept in view state, so any unsaved edits survive.
            if (!this.Page.IsPostBack)
            {
                // Get the settings for the management server
                ConfigurationViewMaster vm = Master as ConfigurationViewMaster;
                if (vm != null)
                {
                    using (AdaCallContext.Enter(false))
                    {
                        retention = new RetentionBL(vm.settings.Retention);
                    }
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine("Error: VM is missing. Load", _cat);
                }

                //Keep it around for postbacks
                this.ViewState["bl"] = RetentionBL.SaveXml(retention);

                // OnHold is nullable; when it has no value, the checkbox keeps its default state.
                if (retention.Retention.OnHold != null)
                {
                    this.chkHoldRetention.Checked = retention.Retention.OnHold.Value;
                }
                // Clicking the checkbox runs the master's unsaved-changes script, so the hold
                // change is flagged before it is saved.
                chkHoldRetention.Attributes["onclick"] = vm.GetDisplayUnsavedItemsScript();
                this.chkHoldRetention.Text = StringsProvider1.GetString("/retention_aspx..HoldRetentionPolicy");
            }
            else
            {
                // This runs before any click handler, so the button and grid events below always
                // see the restored rules.
                if (this.ViewState["bl"] != null)
                    retention = RetentionBL.LoadXml(this.ViewState["bl"].ToString());

                //Get changed data from client control to server control
                if (Request.Form[pbControl] != null && Request.Form[pbControl].Length > 0)
                {
                    this.pbXml_TextChanged(null, null);
                }
            }

            // This runs on every request, so adding a rule or deleting the spam rule re-enables or
            // disables the button right away.
            DisableSPAMPolicyIfNeeded();
        }

        protected void RulesDataSource_ObjectCreating(object sender, ObjectDataSourceEventArgs e)
        {
            // The grid's data source binds to this page's current rules object rather than
            // creating a new one.
            e.ObjectInstance = retention;
        }

        protected void btnUp_Click(object sender, System.Web.UI.ImageClickEventArgs e)
        {
            if (gridRules.SelectedItems != null && gridRules.SelectedItems.Count != 0)
            {
                //Re-select the item we moved so our selection can change
                int current = gridRules.SelectedItems[0].ItemIndex;
                // The grid row is mapped to its rule by its Guid data key, not by its row
                // position.
                if (gridRules.MasterTableView.DataKeyValues[gridRules.SelectedItems[0].ItemIndex] != null)
                {
                    retention.MoveRuleUp(((Hashtable)gridRules.MasterTableView.DataKeyValues[gridRules.SelectedItems[0].ItemIndex])["Guid"].ToString());
                    StoreAndRebind();

                    //Re-select the item we moved so our selection can change
                    if ((current - 1) >= 0)
                        gridRules.Items[current - 1].Selected = true;
                }
            }
        }

        protected void btnDown_Click(object sender, System.Web.UI.ImageClickEventArgs e)
        {
            if (gridRules.SelectedItems != null && gridRules.SelectedItems.Count != 0)
            {
                int current = gridRules.SelectedItems[0].ItemIndex;
                if (gridRules.MasterTableView.DataKeyValues[gridRules.SelectedItems[0].ItemIndex] != null)
                {
                    retention.MoveRuleDown(((Hashtable)gridRules.MasterTableView.DataKeyValues[gridRules.SelectedItems[0].ItemIndex])["Guid"].ToString());
                    StoreAndRebind();

                    //Re-select the item we moved so our selection can change
                    if ((current + 1) < gridRules.Items.Count)
                        gridRules.Items[current + 1].Selected = true;
                }
            }
        }

        protected void gridRules_ItemCommand(object source, Telerik.WebControls.GridCommandEventArgs e)
        {
            switch (e.CommandName)
            {
                case "Delete":
                    // Delete acts on the row whose command was clicked.
                    string uidDel = ((Hashtable)gridRules.MasterTableView.DataKeyValues[e.Item.ItemIndex])["Guid"].ToString();
                    retention.DeleteRule(uidDel);

                    StoreAndRebind();
                    break;

                case "Configure":
                    //The edit command just pops the configuration window
                    gridRules_EditCommand(source, e);
                    break;

                default:
                    break;
            }
        }

        protected void gridRules_EditCommand(object source, Telerik.WebControls.GridCommandEventArgs e)
        {
            //Need to set the hidden fields of our configuration control
            //This is a bit tricky since nested controls do not work, so nested controls being fed off
            //a requestparamaters field would not be populated.  Get around this by looking for updates
            //directly off the hidden field itself.

            //Read out the selected rules guid
            string guid = ((Hashtable)gridRules.MasterTableView.DataKeyValues[e.Item.ItemIndex])["Guid"].ToString();
            int index = retention.FindByGuid(guid);
            if (index < 0)
                throw new ArgumentOutOfRangeException();

            BradaTro.CS.Rule edit = retention.GetRules()[index];

            //Popup configuration window		
            string window = String.Format(configWindowScript, "retention_configure.aspx");
            // A spam rule opens the configure window in spam mode, matching the spam add button.
            if (edit.Condition is SimpleCondition && ((SimpleCondition)edit.Condition).Property == PropertyType.Spam)
            {
                window = String.Format(configWindowScript, "retention_configure.aspx" + "?SPAM=true");
            }

            //Serialize our rule into the XML hidden field
            byte[] newXmlSave = System.Text.Encoding.Unicode.GetBytes(RuleHolder.SaveXml(edit));
            string newXmlBase64 = Convert.ToBase64String(newXmlSave);
            ClientScript.RegisterHiddenField("configXml", newXmlBase64);
            ClientScript.RegisterHiddenField("configId", guid);
            // Existing names are sent only from the first policy's rules. The edited rule's own
            // description is passed so it is not counted as a duplicate of itself.
            if (retention.Retention.Policies.Length > 0)
            {
                //Serialize our existing policy names so we can verify no duplicate policy names
                byte[] namesSave = System.Text.Encoding.Unicode.GetBytes(RetentionPolicyNameList.SaveXml(retention.Retention.Policies[0].Rules, edit.Description));
                string namesSaveBase64 = Convert.ToBase64String(namesSave);
                ClientScript.RegisterHiddenField("retPolicyNameList", namesSaveBase64);
            }

            //Register script to retrieve xml from the configuration window after it exits
            string configGetScriptFormatted = String.Format(configScript, "configXml", "configId", "retPolicyNameList");
            ClientScript.RegisterClientScriptBlock(typeof(string), "configGet", configGetScriptFormatted);

            ClientScript.RegisterStartupScript(typeof(string), "configWindow", window);

            //Finally, we need to register a script so that we can insert our result
            ClientScript.RegisterHiddenField(pbControl, "");
            string postbackEvent = ClientScript.GetPostBackEventReference(this, "");
            string configResultsScriptFormatted = String.Format(resultScript, pbControl, postbackEvent);
            ClientScript.RegisterClientScriptBlock(typeof(string), "configResults", configResultsScriptFormatted);
        }

        protected void btnAdd_Click(object sender, EventArgs e)
        {
            //Add a new RuleHolder and pop configuration window
            //If its a SPAM rule, pass through that flag

            string spam = "";
            // The IDs are compared ignoring case to pick spam mode.
            if (((Button)sender).ID.Equals(this.btnAddSPAMPolicy.ID, StringComparison.InvariantCultureIgnoreCase))
            {
                spam = "?SPAM=true";
            }

            //Popup configuration window		
            string window = String.Format(configWindowScript, "retention_configure.aspx" + spam);

            if (retention.Retention.Policies.Length > 0)
            {
                //Serialize our existing policy names so we can verify no duplicate policy names
                byte[] namesSave = System.Text.Encoding.Unicode.GetBytes(RetentionPolicyNameList.SaveXml(retention.Retention.Policies[0].Rules, ""));
                string namesSaveBase64 = Convert.ToBase64String(namesSave);
                ClientScript.RegisterHiddenField("retPolicyNameList", namesSaveBase64);
            }

            // Empty config values tell the configure window that it is creating a new rule rather
            // than editing one.
            ClientScript.RegisterHiddenField("configXml", "");
            ClientScript.RegisterHiddenField("configId", "");

            //Register script to retrieve xml from the configuration window after it exits
            string configGetScriptFormatted = String.Format(configScript, "configXml", "configId", "retPolicyNameList");
            ClientScript.RegisterClientScriptBlock(typeof(string), "configGet", configGetScriptFormatted);

            ClientScript.RegisterStartupScript(typeof(string), "configWindow", window);

            //Finally, we need to register a script so that we can insert our result
            ClientScript.RegisterHiddenField(pbControl, "");
            string postbackEvent = ClientScript.GetPostBackEventReference(this, "");
            string configResultsScriptFormatted = String.Format(resultScript, pbControl, postbackEvent);
            ClientScript.RegisterClientScriptBlock(typeof(string), "configResults", configResultsScriptFormatted);
        }

        protected void postBackButton_Click(object sender, System.EventArgs e)
        {
        }

        private void DisableSPAMPolicyIfNeeded()
        {
            // The button is re-enabled first and disabled only while some simple condition is a
            // spam rule, so at most one spam policy can be added.
            this.btnAddSPAMPolicy.Enabled = true;
            foreach (BradaTro.CS.Rule r in retention.GetRules())
            {
                SimpleCondition condition = r.Condition as SimpleCondition;
                if (condition != null)
                {
                    if (condition.Property.Equals(PropertyType.Spam))
                    {
                        this.btnAddSPAMPolicy.Enabled = false;
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Utility function to refresh contents of the databinding data structure
        /// </summary>
        private void StoreAndRebind()
        {
            // View state must be written again after every change, because later postbacks rebuild
            // the rules only from it.
            this.ViewState["bl"] = RetentionBL.SaveXml(retention);
            gridRules.Rebind();
            ConfigurationViewMaster vm = Master as ConfigurationViewMaster;
            if (vm != null)
            {
                using (AdaCallContext.Enter(false))
                {
                    vm.DisplayUnsavedItems();
                }
            }
            else
            {
                System.Diagnostics.Trace.WriteLine("Error: VM is missing. Store and bind", _cat);
            }
        }

        /// <summary>
        /// Page event that fires when the configure window posts back its results
        /// </summary>
        private void pbXml_TextChanged(object sender, EventArgs e)
        {
            BradaTro.CS.Rule newRule = null;

            //Update our XML from the hidden control.
            try
            {
                //Base64 en/decode to safely send down the xml
                byte[] newXmlFromBase64 = Convert.FromBase64String(Request.Form[pbControl]);
                string newXml = System.Text.Encoding.Unicode.GetString(newXmlFromBase64);

                newRule = RuleHolder.LoadXml(newXml);
            }
            catch
            {
                //Ignore errors, they just mean we didn't load a valid config xml; go on as normal
            }

            if (newRule != null)
            {
                // A negative priority marks a new rule, which is placed after all existing ones.
                // For example, with 3 rules it gets priority 4.
                if (newRule.Priority < 0)
                {
                    newRule.Priority = retention.GetRules().Count + 1;

                }
                retention.UpdateRule(newRule);
            }

            //Store data in our bl and viewstate and refresh control
            StoreAndRebind();
        }

        //Return a consolidated line for a list of actions in a rule
        public string GetActionsList(object s)
        {
            BradaTro.CS.Rule r = s as BradaTro.CS.Rule;
            if (r != null)
            {
                System.Text.StringBuilder result = new StringBuilder();
                string infoString;

                foreach (BradaTro.CS.Action act in r.Actions)
                {
                    infoString = "";
                    // If no text is found for an action type, its enum name is shown instead.
                    infoString = StringsProvider1.GetString(this.gridRules, string.Format("ACT_{0}", act.Type.ToString()));
                    if (infoString == null)
                    {
                        infoString = act.Type.ToString();
                    }

                    switch (act.RetentionPeriod)
                    {
                        // A retention period of zero uses the "process immediately" format; any
                        // other value is shown along with the period.
                        case 0:
                            result.AppendFormat(StringsProvider1.GetString(this.gridRules, "ACT_Process_Imm_Format"),
                                                                                          infoString);
                            break;
                        default:
                            result.AppendFormat(StringsProvider1.GetString(this.gridRules,"ACT_Process_After_Format"), 
                                                                                          infoString,
                                                                                          act.RetentionPeriod);
                            break;
                    }
                }

                // This removes one character at Length-2, which assumes each format ends in a
                // two-character separator. The last trailing character is left in place.
                if (result.Length > 0)
                    result.Remove(result.Length - 2, 1);

                return result.ToString();
            }
            return "";
        }

        // Returns true if the rule is not the top rule.
        public bool ShowUpButton(object s)
        {
            bool show = true;
            if (s is BradaTro.CS.Rule)
            {
                BradaTro.CS.Rule r = (BradaTro.CS.Rule)s;
                int index = retention.FindByGuid(r.Guid);
                // Up is hidden only for the first rule. A rule not found returns -1 and keeps the
                // button shown.
                if (index == 0)
                {
                    show = false;
                }
            }

            return show;
        }

        // Returns true if the rule is not the last rule.
        public bool ShowDownButton(object s)
        {
            bool show = true;
            if (s is BradaTro.CS.Rule)
            {
                BradaTro.CS.Rule r = (BradaTro.CS.Rule)s;
                int index = retention.FindByGuid(r.Guid);
                List<BradaTro.CS.Rule> copy = retention.GetRules();
                // Down is hidden only for the last rule, comparing against the current rule count.
                if (index == copy.Count - 1)
                {
                    show = false;
                }
            }

            return show;
        }
    }
}
