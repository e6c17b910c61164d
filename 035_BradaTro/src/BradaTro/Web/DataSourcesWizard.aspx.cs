/*
 * Runs a multi-step wizard dialog that edits one mail-server data source inside a RadWindow,
 * taking an existing configuration from the window's argument and returning the result when the
 * window closes. Step user controls are rebuilt on every init. Each step is shown, validated and
 * persisted through IDataSourcesWizardPage, and the steps share state through this page's host
 * properties. The first request injects a script that copies the dialog arguments into hidden
 * fields and posts back; that postback fixes the Exchange or custom step list and shows step 0. On
 * later postbacks the current step persists its data before the button handlers move StepIndex.
 * Location, ExOleDb and IMAP settings and extra flags are cached in fields and carried between
 * requests in ViewState.
 */
using System;
using System.Web.UI;
using System.Collections;
using System.Xml;
using BradaTro.CS;
using BradaTro.Ada.Elements;
using System.Security;

namespace BradaTro.Web
{
	public class datasourceswizard : System.Web.UI.Page, IDataSourcesHostPage
	{
		#region Constants
		/// <summary>
		/// Returned as LogFile to the step controls.
		/// </summary>
		const string _cat  = "MailServers";
		/// <summary>
		/// Step names are also user control file names under ~/UserControls and suffixes of control
		/// IDs; the Exchange list adds ds_exchange as its second step, giving five steps against
		/// four.
		/// </summary>
		private string[] stepsExchange = {  "ds_general",
										    "ds_exchange",
											"ds_config",
											"ds_verify",
											"ds_review" };
		/// <summary>
		/// ds_verify sits at index 2 here but at index 3 in the Exchange list, which is why the
		/// button logic checks a different index for each type.
		/// </summary>
		private string[] stepsCustom = {  "ds_general",
										  "ds_config",
										  "ds_verify",
										  "ds_review" };

		/// <summary>
		/// Emitted on the first GET: {0} to {2} become the hidden field references and {3} the
		/// postback call, so the dialog's arguments reach the server on the next postback; the
		/// braces are doubled because the text goes through string.Format.
		/// </summary>
		const string populateScript = @"
			<script language=javascript>
                
            var radWindow = GetRadWindow();
            if(radWindow!=null && radWindow.Argument!=null)
			{{
                //alert(radWindow.Argument.GetConfigXml());
				{0}.value = radWindow.Argument.GetConfigXml();
				{1}.value = radWindow.Argument.GetConfigId();
				{2}.value = radWindow.Argument.GetConfigExchange();
				{3};
			}}
			</script>
		";

		/// <summary>
		/// {0} receives the base64 configuration built in btnFinish_Click and is passed to the
		/// window's Close, which returns it to the opener.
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
		#endregion

		/// <summary>
		/// Per-request cache; LocationConfig fills it lazily and SaveViewState writes it back.
		/// </summary>
		private Location locationConfig = null;

		/// <summary>
		/// Lazily filled caches for the two location kinds; see ExOleDbConfig and ImapConfig.
		/// </summary>
		private ExOleDbLocation exOleDbConfig = null;
		private ImapLocation imapConfig = null;

		/// <summary>
		/// Shared flags and defaults keyed "Exchange", "islocal", "Mailbox" and "Server";
		/// SaveViewState persists it.
		/// </summary>
		private Hashtable extraInfo = null;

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

		#region Page Initialization
		protected override void OnInit(EventArgs e)
		{
			((System.ComponentModel.ISupportInitialize)this.StringsProvider1).BeginInit();
			((System.ComponentModel.ISupportInitialize)this.StringsProvider1).EndInit();
			base.OnInit (e);
			// Step controls are recreated during init on every request so that their posted data
			// and view state can be restored to them.
			PagesInit();
		}

		protected void Page_Load(object sender, System.EventArgs e)
		{
			// A request that carries rcbID only reveals the step whose ID starts that value and
			// skips the rest of the wizard flow.
			if(Request.QueryString["rcbID"] != null)
			{
				string msg = (string) Request.QueryString["rcbID"];
				ShowPageOfControl(msg);
				return;
			}

			if (!this.Page.IsPostBack)
			{
				string formName = "theForm";
				// Filled on the client by populateScript; their presence in Request.Form on the
				// next postback marks the initial load.
				ClientScript.RegisterHiddenField("configXml","");
				ClientScript.RegisterHiddenField("configId","");
				ClientScript.RegisterHiddenField("configExchange","");

				string postBackEventReference = ClientScript.GetPostBackEventReference(this, "");

				string scriptBlock = string.Format(populateScript,new object[]{formName + ".configXml",
																				formName + ".configId",
																				formName + ".configExchange",
																				postBackEventReference});

				ClientScript.RegisterStartupScript(typeof(string), "populateFields", scriptBlock);
			}
			else
			{

				// Only the postback raised by populateScript carries configId. A non-empty
				// configExchange selects the Exchange step list, and the value "local" also sets
				// IsExchangeTypeLocal.
				if (Request.Form["configId"] != null)
				{
					ViewState["configId"] = Request.Form["configId"];
                    IsExchangeType = Request.Form["configExchange"].Length > 0;
                    IsExchangeTypeLocal = Request.Form["configExchange"] == "local";
					ShowPage(0);
				}
				else
				{
					// Page_Load runs before the button click events, so the current step persists
					// its input while StepIndex still points at it, before Next, Prev or Finish
					// changes the index.
					PersistPage(StepIndex);
					// If none of the wizard buttons posted, the postback came from inside a step,
					// so that same step is displayed again here; otherwise the click handler does
					// the display.
					if (Request.Form[this.btnNext.UniqueID] == null 
						&& Request.Form[this.btnPrev.UniqueID] == null 
						&& Request.Form[this.btnFinish.UniqueID] == null)
					{
						ShowPage(StepIndex);
					}
				}
			}
		}

		protected override object SaveViewState()
		{
			// Written before base.SaveViewState so that changes made during this request are
			// saved; if LocationConfig was never touched, the earlier ViewState value stays.
			if(this.locationConfig != null)
			{
				ViewState["config"] = LocationHolder.SaveXml(this.locationConfig);
			}

			if(extraInfo != null)
			{
				ViewState["extraInfo"] = extraInfo;
			}

			return base.SaveViewState ();
		}
		
		/// <summary>
		/// Reads configXml as base64 of UTF-16 text, the reverse of btnFinish_Click, and treats a
		/// bad base64 string as empty. A loaded configuration enables Finish already at step 0;
		/// with no content, a new active ExOleDb location is returned instead.
		/// </summary>
		private Location LoadInitialConfig()
		{
			string xml = "";

			if (Request.Form["configXml"] != null && Request.Form["configXml"].Length>0)
			{
				try
				{
					byte[] data = Convert.FromBase64String(Request.Form["configXml"]);
					xml = System.Text.Encoding.Unicode.GetString(data);
				}
				catch
				{
					xml = "";
				}
			}

			if (xml.Length>0)
			{
				Location loc= LocationHolder.LoadXml(xml);
				this.FinishEnabled = true;
				return loc;
			}
			else
			{
				Location loc = new Location();
				loc.Active = true;
				loc.Type = LocationType.ExOleDb;
				return loc;
			}
		}

		protected string GetPageTitle()
		{
			return this.StringsProvider1.GetString(this,"Title");
		}
		#endregion

		#region Page-Related Methods
		/// <summary>
		/// Loads the union of both step lists; the Hashtable drops the repeated names, so
		/// ds_general, for example, gets one control and five controls are created. Hashtable key
		/// order is not defined, so the placeholder order does not follow the step lists. Each step
		/// receives its host through InitPage and starts hidden until ShowPage reveals it.
		/// </summary>
		private void PagesInit()
		{
			this.plhWizardStep.Controls.Clear();

			Hashtable usedControl = new Hashtable();
			foreach (string x in  stepsExchange)
			{
				usedControl[x] = 1;
			}
			foreach (string x in  stepsCustom)
			{
				usedControl[x] = 1;
			}

			foreach (object x in usedControl.Keys)
			{
				Control wizardStep = this.Page.LoadControl("~/UserControls/" + x.ToString() + ".ascx");
				wizardStep.ID = "ctlWizardStep" + x;
				this.plhWizardStep.Controls.Add(wizardStep);
				((IDataSourcesWizardPage)wizardStep).InitPage(this);
				wizardStep.Visible = false;
			}
		}

		/// <summary>
		/// Zero-based position in PagesList, kept in ViewState; 0 when absent.
		/// </summary>
		private int StepIndex
		{
			get
			{
				if(ViewState["StepIndex"] == null)
					return 0;
				else
					return (int)ViewState["StepIndex"];
			}
			set
			{
				ViewState["StepIndex"] = value;
			}
		}

		/// <summary>
		/// Chosen on every call from IsExchangeType, so the same StepIndex names a different step
		/// in each list.
		/// </summary>
		private string[] PagesList
		{
			get
			{
                if (IsExchangeType)
                    return this.stepsExchange;
                else
                    return this.stepsCustom;
			}
		}

		#region Page Changing Methods
		/// <summary>
		/// Makes the step whose ID matches PagesList[iPageID] visible and calls its DisplayPage,
		/// and hides every other step; the button states are then derived from StepIndex.
		/// </summary>
		private void ShowPage(int iPageID)
		{
			foreach (Control ctl in plhWizardStep.Controls)
			{
				IDataSourcesWizardPage trueCtl = ctl as IDataSourcesWizardPage;
				
				if (trueCtl!=null)
				{
					if (ctl.ID == "ctlWizardStep" + this.PagesList[iPageID])
					{
						ctl.Visible = true;

						trueCtl.DisplayPage();
					}
					else
					{
						ctl.Visible = false;
					}
				}
			}
			//Buttons logic
			if (StepIndex == 0)
			{
				// On the first step Prev is off and Finish follows FinishEnabled; Next keeps its
				// current state.
				this.btnPrev.Enabled = false;
				this.btnPrev.CssClass = "button button_disabled";

				this.btnFinish.Enabled = this.FinishEnabled;
				this.btnFinish.CssClass = this.FinishEnabled?"button":"button button_disabled";
			}
			else if (StepIndex == 3 && IsExchangeType
					||(StepIndex == 2 && !IsExchangeType))
			{//the unenforceable page and after deny everything
				// The verify step, index 3 for Exchange and 2 for custom, turns off all three
				// buttons; within this class only EnableButtons turns Next and Prev back on.
				this.btnPrev.Enabled = false;
				this.btnPrev.CssClass = "button button_disabled";

				this.btnFinish.Enabled = false;
				this.btnFinish.CssClass = "button button_disabled";
				btnNext.Enabled = false;
				btnNext.CssClass = "button button_disabled";
			}
			else
			{
				this.btnPrev.Enabled = true;
				this.btnPrev.CssClass ="button";

				// Finish is on only at the last step and Next everywhere else; for Exchange,
				// StepIndex 4 equals Length-1, so Finish is on and Next is off.
				this.btnFinish.Enabled = (StepIndex == this.PagesList.Length-1);
				this.btnFinish.CssClass =(StepIndex == this.PagesList.Length-1)?"button":"button button_disabled";
				this.btnNext.Enabled = !(StepIndex == this.PagesList.Length-1);
				this.btnNext.CssClass =(StepIndex != this.PagesList.Length-1)?"button":"button button_disabled";
			}
		}

		/// <summary>
		/// Matches by prefix: a step is shown when controlName starts with its ID, so
		/// "ctlWizardStepds_config" followed by any text shows ds_config. Button states are left
		/// unchanged.
		/// </summary>
		private void ShowPageOfControl(string controlName)
		{
			foreach (Control ctl in plhWizardStep.Controls)
			{
				IDataSourcesWizardPage trueCtl = ctl as IDataSourcesWizardPage;
				
				if (trueCtl!=null)
				{
					if (controlName.IndexOf(ctl.ID)==0)
					{
						ctl.Visible = true;

						trueCtl.DisplayPage();
					}
					else
					{
						ctl.Visible = false;
					}
				}
			}
		}

		/// <summary>
		/// If no step control is found, nothing is persisted.
		/// </summary>
		private void PersistPage(int iPageID)
		{
			Control ctl = this.Page.FindControl("ctlWizardStep" + this.PagesList[iPageID]);

			if (ctl != null)
			{
				((IDataSourcesWizardPage) ctl).PersistData();
			}

		}

		/// <summary>
		/// A step that cannot be found counts as valid.
		/// </summary>
		private bool ValidatePage(int iPageID)
		{
			Control ctl = this.Page.FindControl("ctlWizardStep" + this.PagesList[iPageID]);
			if (ctl == null) return true;
			else	return ((IDataSourcesWizardPage) ctl).ValidatePage();
		}

		protected void btnNext_Click(object sender, System.EventArgs e)
		{
			// At the last step the handler returns without displaying anything.
			if (StepIndex >= this.PagesList.Length-1) return;
			// StepIndex advances only when the current step validates; otherwise the same step is
			// shown again with whatever error it reported.
			if(ValidatePage(StepIndex))
			{
				HideErrorMessage();
				StepIndex++;
			}
			ShowPage(StepIndex);
		}

		protected void btnPrev_Click(object sender, System.EventArgs e)
		{
			if (StepIndex <=0) return;
			HideErrorMessage();

			// Leaving the review step jumps over verify; for example, Exchange goes from 4 back to
			// 2, ds_config.
			if (StepIndex == 4 && IsExchangeType || StepIndex == 3 && !IsExchangeType)
			{
				//skipping unenforced page
				StepIndex = StepIndex - 2;
			}
			else
			{
				StepIndex--;
			}

			ShowPage(StepIndex);
		}

		protected void btnFinish_Click(object sender, System.EventArgs e)
		{
			// From step 0 that step must validate first; from any later step Finish goes straight
			// to serialising LocationConfig.
			if ((StepIndex == 0 && ValidatePage(StepIndex)) || StepIndex > 0)
			{
				// UTF-16 bytes and then base64, the same encoding LoadInitialConfig decodes;
				// base64 contains no quote characters, so it fits inside okScript's quoted Close
				// argument.
				byte[] data = System.Text.Encoding.Unicode.GetBytes(LocationHolder.SaveXml(this.LocationConfig));
				string xml = Convert.ToBase64String(data);
				
				string scriptBlock = string.Format(okScript, new object[]{xml});
				ClientScript.RegisterStartupScript(typeof(string), "ok", scriptBlock);
			}
		}
		#endregion
		#endregion

		#region Configuration Property
		/// <summary>
		/// Blank defaults used when no ExOleDb settings exist yet.
		/// </summary>
		private ExOleDbLocation GetGenericExOleDbConfig()
		{
			ExOleDbLocation c = new ExOleDbLocation();
			c.Mailbox = "";
			c.ServerName = "";
			return c;
		}

		private ImapLocation GetGenericImapConfig()
		{
			ImapLocation c = new ImapLocation();
			c.Server = "";
			// 143 is the standard plain IMAP port, matching SSL off.
			c.Port = 143;
			c.User = "";
			c.Password = null;
			c.UseSSL = false;
			c.Mailbox = "";
			return c;
		}
		#endregion

		/// <summary>
		/// Lazy lookup: the cached field first, then the XML under ViewState "config", then
		/// LoadInitialConfig from the posted form. The setter writes ViewState at once as well as
		/// the field.
		/// </summary>
		public BradaTro.CS.Location LocationConfig
		{
			get 
			{
				if(this.locationConfig != null) return locationConfig;

				string xml = (string)ViewState["config"];
				if(xml != null) 
				{
					this.locationConfig = LocationHolder.LoadXml(xml);
					return this.locationConfig;
				}

				this.locationConfig = LoadInitialConfig();
				return this.locationConfig;
			}
			set 
			{
				this.locationConfig = value;
				ViewState["config"] = LocationHolder.SaveXml(this.locationConfig);
			}
		}

		/// <summary>
		/// Stored in ViewState and false until set, for example by LoadInitialConfig when a
		/// configuration was passed in.
		/// </summary>
		public bool FinishEnabled
		{
			get
			{
				if (ViewState["FinishEnabled"] == null) return false;
				else return (bool) ViewState["FinishEnabled"];
			}
			set
			{
				ViewState["FinishEnabled"] = value;
			}
		}

		#region Interface IDataSourcesHostPage properties and methods
		#region Properties
		public string LogFile
		{
			get
			{
				return _cat;
			}
		}
		
		/// <summary>
		/// Taken from LocationConfig.Config when the location is ExOleDb; otherwise from a copy in
		/// ViewState kept for the kind that is not selected, or else a blank instance. This way,
		/// settings entered for one kind survive while the location is set to the other kind.
		/// </summary>
		public ExOleDbLocation ExOleDbConfig
		{
			get
			{
				if(this.exOleDbConfig != null) return this.exOleDbConfig;

				if(this.LocationConfig.Type == LocationType.ExOleDb && LocationConfig.Config != null)
				{
					this.exOleDbConfig = ExOleDbLocation.LoadXml(this.LocationConfig.Config.OuterXml);
					return this.exOleDbConfig;
				}
				else
				{
					if(ViewState["exOleDbConfig"] != null) 
					{
						this.exOleDbConfig = ExOleDbLocation.LoadXml((string)ViewState["exOleDbConfig"]);
					}
					else
					{
						this.exOleDbConfig = this.GetGenericExOleDbConfig();
					}
					return this.exOleDbConfig;
				}
			}

			set
			{
				// An empty Mailbox or ServerName is filled from ExtraInfo, which changes the
				// passed object itself.
				this.exOleDbConfig = value;
				//if mailbox is empty, set mailbox to global mailbox
				if (exOleDbConfig.Mailbox == null || exOleDbConfig.Mailbox == "")
				{
					if (ExtraInfo["Mailbox"] != null)
					{
						exOleDbConfig.Mailbox = ExtraInfo["Mailbox"].ToString();
					}
				}
				//if server is empty, set server to global server
				if (string.IsNullOrEmpty(exOleDbConfig.ServerName) && ExtraInfo["Server"] != null)
				{
					exOleDbConfig.ServerName = ExtraInfo["Server"].ToString();
				}

				// The XML goes into the location only when ExOleDb is the selected type; otherwise
				// it is parked in ViewState for the getter.
				if (LocationConfig.Type == LocationType.ExOleDb)
				{
					XmlDocument doc = new XmlDocument();
					doc.LoadXml(ExOleDbLocation.SaveXml(this.exOleDbConfig));
					
					LocationConfig.Config = doc.DocumentElement;
				}
				else
				{
					ViewState["exOleDbConfig"] = ExOleDbLocation.SaveXml(this.exOleDbConfig);
				}
			}
		}
		
		/// <summary>
		/// Same lookup order as ExOleDbConfig, using LocationType.Imap and the "imapConfig"
		/// ViewState key.
		/// </summary>
		public ImapLocation ImapConfig
		{
			get
			{
				if(this.imapConfig != null) return this.imapConfig;

				if (LocationConfig.Type == LocationType.Imap && LocationConfig.Config != null)
				{
					this.imapConfig = ImapLocation.LoadXml(this.LocationConfig.Config.OuterXml);
					return this.imapConfig;
				}
				else
				{
					if(ViewState["imapConfig"] != null) 
					{
						this.imapConfig = ImapLocation.LoadXml((string)ViewState["imapConfig"]);
					}
					else
					{
						this.imapConfig = this.GetGenericImapConfig();
					}
					return this.imapConfig;
				}
			}

			set
			{
				// Unlike the ExOleDb setter, no empty fields are filled from ExtraInfo before
				// storing.
				this.imapConfig = value;

				if (LocationConfig.Type == LocationType.Imap)
				{
					XmlDocument doc = new XmlDocument();
					doc.LoadXml(ImapLocation.SaveXml(value));

					LocationConfig.Config = doc.DocumentElement;
				}
				else
				{
					ViewState["imapConfig"] = ImapLocation.SaveXml(value);
				}
			}
		}

		/// <summary>
		/// Created empty when neither the field nor ViewState has one; callers add entries to the
		/// returned instance, and SaveViewState persists them.
		/// </summary>
		public Hashtable ExtraInfo
		{
			get
			{
				if(this.extraInfo != null)
				{
					return this.extraInfo;
				}
				else
				{
					if (ViewState["extraInfo"] != null)
					{
						this.extraInfo = (Hashtable)ViewState["extraInfo"];
						return this.extraInfo;
					}
					else
					{
						this.extraInfo = new Hashtable();
						return this.extraInfo;
					}
				}
			}
		}

		/// <summary>
		/// True only when the "Exchange" entry holds true; a missing entry means the custom step
		/// list.
		/// </summary>
		public bool IsExchangeType
		{
			get
			{
				if(ExtraInfo["Exchange"] != null && (bool)ExtraInfo["Exchange"] == true) 
				{
					return true;
				}

				return false;
			}
			set
			{
				ExtraInfo["Exchange"] = value;
			}
		}

        /// <summary>
        /// Same rule for "islocal", which Page_Load sets from configExchange == "local".
        /// </summary>
        public bool IsExchangeTypeLocal
        {
            get
            {
                if (ExtraInfo["islocal"] != null && (bool)ExtraInfo["islocal"] == true)
                {
                    return true;
                }

                return false;
            }
            set
            {
                ExtraInfo["islocal"] = value;
            }
        }

		#endregion

		#region Methods
		/// <summary>
		/// The message stays visible until HideErrorMessage runs, which Next and Prev do.
		/// </summary>
		public void ShowErrorMessage(string msg)
		{
			this.lbError.Text = msg;
			this.ErrorPanel.Visible = true;
		}

		public void HideErrorMessage()
		{
			this.ErrorPanel.Visible = false;
		}

		/// <summary>
		/// Lets a step switch Prev and Next separately from ShowPage; Finish is not affected.
		/// </summary>
		public void EnableButtons(bool enabled, bool nextEnabled)
		{
			this.btnNext.Enabled = nextEnabled;
			this.btnNext.CssClass = nextEnabled?"button":"button button_disabled";
			this.btnPrev.Enabled = enabled;
			this.btnPrev.CssClass = enabled?"button":"button button_disabled";
		}
		#endregion
		#endregion
	}
}
