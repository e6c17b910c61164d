/*
 * Runs a multi-step wizard in a dialog window that edits a store's database configuration, its
 * search index settings and its audit settings, then returns them to the opener as base64-encoded
 * XML. On the first request the page registers hidden fields and a startup script that copies the
 * opener's data into them and posts back, and that postback decodes the data into lazily loaded
 * properties. OnInit loads each step user control once, and ShowPage shows only the one that the
 * active step list and StepIndex select. On each later postback the current step is persisted
 * before Next, Prev or Finish moves StepIndex or emits the closing script. SaveViewState writes
 * the cached objects to view state so the property getters can rebuild them on the next request.
 */
namespace BradaTro.Web
{
	using System;
	using System.Collections;
	using System.Data;
	using System.Drawing;
	using System.Web;
	using System.Web.Security;
	using System.Web.SessionState;
	using System.Web.UI;
	using System.Web.UI.HtmlControls;
	using System.Web.UI.WebControls;
	using System.Xml;
	using System.Data.SqlClient;
	using BradaTro.CS;
	using System.Collections.Generic;

	public class databases_configure : System.Web.UI.Page, IDatabaseHostPage
	{
		/// <summary>
		/// Trace category for every diagnostic line this page writes, and also the value the
		/// LogFile property exposes.
		/// </summary>
		private const string _cat="ArchiveStoresWizard";
		/// <summary>
		/// Each array lists step names in wizard order, and each name maps to a user control at
		/// ~/UserControls/db_&lt;name&gt;.ascx. The one-entry array here is used when the
		/// upgradeSchema query value is "0".
		/// </summary>
		private string[] stepsFBSchemaUpgradeOnly=new string[]{"dbverify"};
		#region Upgrade of Schema for SQL based databases
		/// <summary>
		/// Two-step list used when upgradeSchema is set to any value other than "0".
		/// </summary>
		private string[] stepsSQLSchemaUpgradeOnly=new string[]{"serverselect","dbverify"};
		#endregion
        /// <summary>
        /// ShowPage and btnPrev_Click compare StepIndex against fixed positions in these arrays.
        /// Here index 4 is "dbverify" and index 6 is "userstest", so reordering or inserting a step
        /// also means updating those numbers.
        /// </summary>
        private string[] stepsSql = new string[] { "general", "storetype", "serverselect", "dbselect", "dbverify", "users", "userstest", "index", "review" };
        private string[] stepsSqlFs = new string[] { "general", "storetype", "serverselect", "dbselect", "binarypath", "dbverify", "users", "userstest", "index", "review" };
        private string[] stepsFbFs = new string[] { "general", "storetype", "metapath", "binarypath", "dbverify", "index", "review" };
        private string[] stepsBradatro3 = new string[] { "general", "serverselect", "dbselect", "dbverify", "users", "userstest", "index", "review" };
        /// <summary>
        /// Chosen whenever the dblocid query value equals DatabaseLocations.Audit, so the audit
        /// wizard has only the server selection step.
        /// </summary>
        private string[] stepsAudit = new string[] { "serverselect" };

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
		/// Per-request caches behind the DatabaseConfig, IndexConfig, ExtraInfo and AuditData
		/// properties. They start null on every request and are refilled from view state or from
		/// the posted form.
		/// </summary>
		BradaTro.CS.Database databaseConfig=null;
		IndexData indexData=null;
		Hashtable extraInfo=null;
        List<AuditData> auditData=null;		
		
        /// <summary>
        /// Assigned only on postbacks that get past the first-request branch of Page_Load. On the
        /// initial request and on rcbID requests it stays null, and so does StoreManagement.
        /// </summary>
        BradaTro.Store.Management mng;

		/// <summary>
		/// Step controls are added here, before view state and post data are processed, so they can
		/// restore their own state and raise their button events on postback.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			((System.ComponentModel.ISupportInitialize)StringsProvider1).BeginInit();
			((System.ComponentModel.ISupportInitialize)StringsProvider1).EndInit();
			base.OnInit(e);
			// PagesInit adds the step controls to plhWizardStep.
			PagesInit();
		}

		/// <summary>
		/// Errors are only traced, so a failure leaves the page rendering whatever step state it
		/// already had.
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e)
		{
			try
			{
				// A request with rcbID only shows the step control whose ID starts with that
				// value. It skips persistence, StepIndex changes and button setup.
				if (Request.QueryString["rcbID"]!=null)
				{
					string controlID=Request.QueryString["rcbID"];
					ShowPageOfControl(controlID);
					return;
				}
				
				#region Schema Upgrade only
				// The first request registers four empty hidden fields and a script that fills
				// them from the dialog argument. These fields are registered only here, so only
				// the postback right after this request carries configId.
				if (!Page.IsPostBack)
				{
					string formName="theForm";

					ClientScript.RegisterHiddenField("configXml", "");
					ClientScript.RegisterHiddenField("configId", "");
					ClientScript.RegisterHiddenField("configIndex", "");
					ClientScript.RegisterHiddenField("configAudit", "");

					// Client call that posts the form back to this page once the script has filled
					// the hidden fields.
					string javaScriptOnClientSideValidation=ClientScript.GetPostBackEventReference(this, "");

					string sb="";
					if(!string.IsNullOrEmpty(Request.QueryString["upgradeSchema"]))
					{
						// The schema upgrade variant fills the hidden fields without the audit
						// data and relies on the separate reload script below to trigger the
						// postback.
						sb=string.Format(populateWithoutAuditScript,formName+".configXml",formName+".configId", formName+".configIndex", formName+".configAudit", javaScriptOnClientSideValidation);
					
						ClientScript.RegisterStartupScript(typeof(string),"populateFields",sb);
						btnFinish.Enabled=true;
						// Enables Next only when more than one step exists. The "0" upgrade list
						// has one step, so Next stays off. The other upgrade list has two steps,
						// so Next turns on at step 0.
						btnNext.Enabled=StepIndex==0 && PagesList.Length>1;
						btnPrev.Enabled=false;

						//force to go to 2nd page where action need to be taken fro schema upgrade
						string func="<script>__doPostBack('',''); </script>";
						// Posts the page back as soon as it loads so the postback path can decode
						// the fields and display step 0.
						ClientScript.RegisterStartupScript(typeof(string),"reload",func);
					}
					else
					{
						sb=string.Format(populateScript,formName+".configXml",formName+".configId", formName+".configIndex", formName+".configAudit", javaScriptOnClientSideValidation);
					
						ClientScript.RegisterStartupScript(typeof(string),"populateFields",sb);	
					}
					return;
				}
				#endregion

			// Reached only on postbacks, because the first-request branch above always returns.
			mng=BradaTro.Store.Management.CreateInstance();
			
			// The postback straight after the first request carries configId. Reading
			// DatabaseConfig through ShowPage then decodes configXml, and step 0 is displayed.
			if (Request.Form["configId"] != null )
			{
				ViewState["configId"] =Request.Form["configId"] ;
				ShowPage( 0 );
			}
			else // on postback just display the next page
			{				
				// The current step's control saves its inputs before any button handler runs,
				// because click events fire after Page_Load. The handlers can then validate and
				// move StepIndex.
				PersistPage(StepIndex);
				// None of the three buttons posted, so the postback came from something else, for
				// example a control inside a step. The current step is shown again because no
				// click handler will call ShowPage.
				if( (Request.Form[btnNext.UniqueID] == null ) && 
					(Request.Form[btnPrev.UniqueID] == null) &&
					(Request.Form[btnFinish.UniqueID] == null)
					)					
				{
					ShowPage(StepIndex); // need to show last page without changing index
				}
				
			}
			}
			catch(Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Error Loading page: " + ex.Message,_cat);
			}
		}

		/// <summary>
		/// Serialises each cached object that was touched during this request into view state
		/// before the base class saves it. Objects left null keep their earlier view state entry,
		/// so the getters can rebuild them next time.
		/// </summary>
		protected override object SaveViewState()
		{
			if  (databaseConfig!=null)
			{
				ViewState["config"] = BradaTro.CS.Database.SaveXml(databaseConfig);
			}
			if  (indexData!=null)
			{
				ViewState["indexdata"] = SearchIndexHolder.SaveXml(indexData);
			}
			
			if(extraInfo!=null)
			{
				ViewState["extraInfo"] = extraInfo;
			}

            if (auditData != null)
            {
                ViewState["auditing"] = AuditDataHolder.SaveXml(auditData);
            }

			return base.SaveViewState ();
		}

		/// <summary>
		/// Decodes configXml as base64 and then as UTF-16 (Encoding.Unicode) text. Malformed base64
		/// is treated like a missing field and produces the defaults. If loading throws, the method
		/// traces the error and returns null.
		/// </summary>
		private BradaTro.CS.Database LoadInitialConfig()
		{
			string strb64Data="";
			BradaTro.CS.Database config=null;
			try
			{
				if(Request.Form["configXml"] != null && Request.Form["configXml"].Length>0)
				{
					try
					{
						byte[] buffer=Convert.FromBase64String(Request.Form["configXml"]);
                        strb64Data = System.Text.Encoding.Unicode.GetString(buffer);
					}
					catch
					{
						strb64Data="";
					}
				}
				if (strb64Data.Length>0)
				{
					config = BradaTro.CS.Database.LoadXml(strb64Data);
                    
					// strip the temporary name marker
					if(config.DatabaseName.EndsWith("_____"))
					{
						config.DatabaseName=config.DatabaseName.Replace("_____","");
					}
					else
					{
						// no wizard pages to be displayed, we will use it for Alter Schema
						FinishEnabled=true;
					}
					
					// attach search
					indexData=IndexConfig;
				}
				else // show default values
				{
					// Defaults for a new store: MsSql type, the default enum values for meta
					// engine and message type, visible, writable, no retention.
					config = new BradaTro.CS.Database();
					config.DatabaseType = BradaTro.CS.DatabaseType.MsSql;
					config.MetaEngine = default(MetaDbEngine);

					config.MessageType = default(BradaTro.CS.MessageType);
					config.Visible=true;
					config.ReadOnly=false;
					config.Retention=false;
				}

                //load audit
                auditData = this.AuditData;
			}
			catch(Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Error: LoadInitialDbConfig: " + ex.Message, LogFile);
			}
			
			return config;
		}

		/// <summary>
		/// Uses the same base64 and UTF-16 decoding as LoadInitialConfig, but on configIndex. An
		/// empty or malformed value gives an active IndexData with an empty database id and root
		/// path.
		/// </summary>
		private BradaTro.CS.IndexData LoadInitialIndexConfig()
		{
			string strb64Data="";
			IndexData indexData=null;
			try
			{
				if(Request.Form["configIndex"] != null && Request.Form["configIndex"].Length>0)
				{
					try
					{
						byte[] buffer=Convert.FromBase64String(Request.Form["configIndex"]);
                        strb64Data = System.Text.Encoding.Unicode.GetString(buffer);
					}
					catch
					{
						strb64Data="";
					}
				}
				if (strb64Data.Length>0)
				{
					indexData = SearchIndexHolder.LoadXml(strb64Data);
				}
				else // show default values
				{
					indexData = new IndexData();
					indexData.Active=true;
					indexData.DatabaseId=string.Empty;
					indexData.RootPath=string.Empty;
					
				}
			}
			catch(Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Error: LoadInitialIndexConfig: " + ex.Message, LogFile);
			}
			
			return indexData;
		}

        /// <summary>
        /// Same decoding on configAudit. An empty or malformed value gives an empty list, and an
        /// exception while parsing gives null.
        /// </summary>
        private List<AuditData> LoadInitialAuditConfig()
        {
            string strb64Data="";
			List<AuditData> auditData=null;
			try
			{
                if (Request.Form["configAudit"] != null && Request.Form["configAudit"].Length > 0)
				{
					try
					{
                        byte[] buffer=Convert.FromBase64String(Request.Form["configAudit"]);
                        strb64Data = System.Text.Encoding.Unicode.GetString(buffer);
					}
					catch
					{
						strb64Data="";
					}
				}
				if (strb64Data.Length>0)
				{
                    auditData = AuditDataHolder.LoadXml(strb64Data);
				}
				else // show default values
				{
					auditData = new List<AuditData>();
				}
			}
			catch(Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Error: LoadInitialAuditConfig: " + ex.Message, LogFile);
			}
			
			return auditData;
        }

		/// <summary>
		/// Loads every step control that any step list names, not just the ones in the active list.
		/// Steps can then be switched without reloading controls.
		/// </summary>
		private void PagesInit()
		{
			plhWizardStep.Controls.Clear();

			// Used as a set: a step named in several arrays, such as "serverselect", becomes one
			// key, so its control is added once and keeps a unique ID.
			Hashtable hs=new Hashtable();
			foreach(string page in stepsFBSchemaUpgradeOnly)
			{
				hs[page]=1;
			}

			#region Schema Upgrade only
			foreach(string page in stepsSQLSchemaUpgradeOnly)
			{
				hs[page]=1;
			}
			#endregion

			foreach(string page in stepsSql)
			{
				hs[page]=1;
			}

			foreach(string page in stepsSqlFs)
			{
				hs[page]=1;
			}

			foreach(string page in stepsFbFs)
			{
				hs[page]=1;
			}

			foreach(string page in stepsBradatro3)
			{
				hs[page]=1;
			}

            foreach (string page in stepsAudit)
            {
                hs[page] = 1;
            }			

			Control uc;
			// Hashtable key order is not the step order. That does not matter, because ShowPage
			// and PersistPage find controls by ID.
			foreach( object oPage in hs.Keys)
			{
				string page = oPage.ToString();
				uc = Page.LoadControl( "~/UserControls/db_"+page+".ascx" ) ;
				uc.ID = "ctlWizardStep" + page;
				plhWizardStep.Controls.Add(uc);
				((IDatabaseWizardPage)uc).InitPage(this);
				// Hidden until ShowPage picks it. InitPage has already given the control this page
				// as its host.
				uc.Visible=false;
			}

		}		

		#region Access properties		

		/// <summary>
		/// Stored in view state, so the position survives postbacks. It is 0 when nothing is stored
		/// yet.
		/// </summary>
		private int StepIndex
		{
			get
			{
				if ( ViewState["StepIndex"] == null )
					return 0;
				return (int) ViewState["StepIndex"];
			}
			set
			{
				ViewState["StepIndex"] = value;
			}
		}

		/// <summary>
		/// Picks the step list on every read. The choice can change while the wizard runs if the
		/// store type or meta engine is edited, which is why StepIndex positions are checked
		/// against it each time.
		/// </summary>
		private string[] PagesList
		{
			get
			{
				#region Schema Upgrade only
				if(!string.IsNullOrEmpty(Request.QueryString["upgradeSchema"]))
				{
					if(Request.QueryString["upgradeSchema"]=="0")
					{
						return stepsFBSchemaUpgradeOnly;
					}
					else
					{
						return stepsSQLSchemaUpgradeOnly;	
					}
				}
				#endregion

				// A missing dblocid converts to 0, because Convert.ToInt32 of null is 0.
				if (Convert.ToInt32(Request.QueryString["dblocid"])!=(int)DatabaseLocations.Audit)
				{
					switch (this.DatabaseConfig.DatabaseType)
					{
						case BradaTro.CS.DatabaseType.MsSql:
							return stepsSql;
						case BradaTro.CS.DatabaseType.FS:
							switch (this.DatabaseConfig.MetaEngine)
							{
								case MetaDbEngine.FireBird :
									return this.stepsFbFs;
								case MetaDbEngine.MsSql :
									return this.stepsSqlFs;
							}
							// A file system store whose meta engine is neither FireBird nor MsSql
							// falls through to stepsSql. So does any other store type.
							break;
                        case BradaTro.CS.DatabaseType.BradaTro3:
                            return this.stepsBradatro3;
					}					
					return stepsSql;
				}
				else
					return stepsAudit;
			}
		}

		/// <summary>
		/// Shows the control for the step at iPageID and calls its DisplayPage. It then sets the
		/// three buttons from StepIndex, not from iPageID, so callers set StepIndex first.
		/// </summary>
		private void ShowPage(int iPageID)
		{
			foreach(Control uc in plhWizardStep.Controls)
			{
				IDatabaseWizardPage idwp=  uc as IDatabaseWizardPage ;
				if  (idwp != null) 
				{
					if (uc.ID=="ctlWizardStep"+PagesList[iPageID])
					{
						uc.Visible=true;
						idwp.DisplayPage();
					}
					else
					{
						uc.Visible=false;
					}
				}
			}
			// On the audit wizard's only step, Finish is always available and Next never is.
			if (StepIndex == 0)
			{
				// the first page is always the database name and type, 
				// don't allow checking back in the steps as they go to different places
				btnPrev.Enabled=false;
				btnPrev.CssClass="button button_disabled";

				if (Convert.ToInt32(Request.QueryString["dblocid"]) !=(int) DatabaseLocations.Audit)
				{
					// allow "finish" on first step if ALTER Schema
					btnFinish.Enabled=FinishEnabled;
					btnFinish.CssClass=(FinishEnabled)?"button":"button button_disabled";	
				}
				else
				{
					// in case of auditing enable finish button
					btnFinish.Enabled=true;
					btnFinish.CssClass="button";	
					btnNext.Enabled=false;
					btnNext.CssClass="button button_disabled";
				}
			}
			else if (
				(( DatabaseConfig.DatabaseType == DatabaseType.MsSql ) && ( StepIndex == 4 || StepIndex == 6) ) 
				||
				(( DatabaseConfig.DatabaseType == DatabaseType.FS ) && ( DatabaseConfig.MetaEngine == MetaDbEngine.FireBird ) && ( StepIndex == 4))
				||
				(( DatabaseConfig.DatabaseType == DatabaseType.FS ) && ( DatabaseConfig.MetaEngine == MetaDbEngine.MsSql ) && ( StepIndex == 5 || StepIndex == 7 ))
                ||
                ((DatabaseConfig.DatabaseType == DatabaseType.BradaTro3) && (StepIndex == 3 || StepIndex == 5))
                )
			{
				// hide all buttons
				btnPrev.Enabled=false;
				btnPrev.CssClass="button button_disabled";
				btnFinish.Enabled=false;
				btnFinish.CssClass="button button_disabled";
				btnNext.Enabled=false;
				btnNext.CssClass="button button_disabled";

			}
			else
			{
				btnPrev.Enabled=true;
				btnPrev.CssClass="button";
			
				// user can only finish at the end, and not assume all pages needed
				// force pages for later
				btnFinish.Enabled=(StepIndex ==(PagesList.Length-1));
				btnNext.Enabled=(StepIndex !=(PagesList.Length-1));
				btnFinish.CssClass=(StepIndex ==(PagesList.Length-1)) ? "button" : "button button_disabled";
				btnNext.CssClass=(StepIndex !=(PagesList.Length-1))?"button":"button button_disabled";
			}
			
			#region Schema Upgrade only
			// Upgrade mode overrides the settings above: Finish is always on, Prev is always off,
			// and Next is on only on step 0 of a list longer than one step.
			if(!string.IsNullOrEmpty(Request.QueryString["upgradeSchema"]))
			{
				btnFinish.Enabled=true;
				btnNext.Enabled=StepIndex==0 && PagesList.Length>1;
				btnPrev.Enabled=false;
			}
			#endregion
		}

		/// <summary>
		/// Matches by prefix: any control whose ID begins controlName is shown. For example,
		/// "ctlWizardStepindex" followed by more text selects the index step. All other step
		/// controls are hidden.
		/// </summary>
		private void ShowPageOfControl(string controlName)
		{
			foreach(Control uc in plhWizardStep.Controls)
			{
				IDatabaseWizardPage idwp=  uc as IDatabaseWizardPage ;
				if  (idwp != null) 
				{
						
					if (controlName.IndexOf(uc.ID)==0)
					{
						uc.Visible=true;
						idwp.DisplayPage();
					}
					else
					{
						uc.Visible=false;
					}
				}
			}
		}

		/// <summary>
		/// Calls PersistData on the step control at that position in the active list. The control
		/// is looked up by ID, so an ID that is not found is skipped silently.
		/// </summary>
		private void PersistPage( int iPageID )
		{
			// get the current user control for this wizard page and save to the viewstate
			// save the user control identified by the position in the case of Add
			// and button Prev Next
			Control cPage=Page.FindControl("ctlWizardStep"+ PagesList[iPageID]);
			if (cPage != null )
			{
				((IDatabaseWizardPage) cPage).PersistData();				
			}
		}

		/// <summary>
		/// A step whose control cannot be found counts as valid.
		/// </summary>
		private bool ValidatePage( int iPageID )
		{
			Control cPage=Page.FindControl("ctlWizardStep"+ PagesList[iPageID]);
			if (cPage != null )
			{
				return ((IDatabaseWizardPage) cPage).ValidatePage();				
			}
			return true;
		}

		#endregion Access properties
		#region Event handling methods

		/// <summary>
		/// Stays on the current step and redisplays it when validation fails. The error panel is
		/// hidden only after validation succeeds.
		/// </summary>
		protected void btnNext_Click(object sender, System.EventArgs e)
		{	
			if ( StepIndex >= PagesList.Length-1 ) 
				return;		

			if (ValidatePage(StepIndex) )
			{
				HideErrorMessage();
				// Show new controls
				StepIndex += 1;
			}

			// show page
			ShowPage( StepIndex );
		}

		protected void btnPrev_Click(object sender, System.EventArgs e)
		{
			// back button can not be pressed on first page
			if ( StepIndex <= 0 )
				return;
			
			HideErrorMessage();

            // Going back skips the dbverify and userstest steps. For MsSql, step 5 (users) returns
            // to 3 (dbselect) and step 7 (index) returns to 5 (users). The other store types use
            // their own positions in the same way.
            if (((StepIndex == 5 || StepIndex == 7) && 
                (DbType == DatabaseType.MsSql)) ||
        ((StepIndex == 4 || StepIndex == 6) &&
            (DbType == DatabaseType.BradaTro3)) ||
        (((StepIndex == 6 || StepIndex==8) &&
            (DbType == DatabaseType.FS) &&
                (DatabaseConfig.MetaEngine == MetaDbEngine.MsSql)) ||
            ((StepIndex == 5) &&
            (DbType == DatabaseType.FS) &&
                (DatabaseConfig.MetaEngine == MetaDbEngine.FireBird)))
        )
            StepIndex -= 2; // skip a step
            else
                StepIndex -= 1;

			// show page
			ShowPage( StepIndex );
		}

		/// <summary>
		/// In upgrade mode it just refreshes the parent's ContentFrame and closes the dialog.
		/// Otherwise it returns base64 UTF-16 XML to the opener.
		/// </summary>
		protected void btnFinish_Click(object sender, System.EventArgs e)
		{
			#region Schema Upgrade only
			if (!string.IsNullOrEmpty(Request.QueryString["upgradeSchema"]))
			{
				//close window
				ClientScript.RegisterStartupScript(typeof(string),"ok",justokScript);	
				return;
			}
			#endregion

			// finish allowed on the first step only in an alter situation
			if ((StepIndex == 0 && ValidatePage(0)) || StepIndex>0)
			{
				// gets xml as b64 string to be sent back to opener window
				string dbConfig = string.Empty;
				string indexConfig = string.Empty;
				
				// For the audit location only the audit settings are encoded, and the database and
				// index values stay empty.
				if (Convert.ToInt32(Request.QueryString["dblocid"]) != (int) DatabaseLocations.Audit)
				{
					byte[] buffer= System.Text.Encoding.Unicode.GetBytes(BradaTro.CS.Database.SaveXml(DatabaseConfig));
					dbConfig= Convert.ToBase64String(buffer);

					buffer= System.Text.Encoding.Unicode.GetBytes(SearchIndexHolder.SaveXml(IndexConfig));
					indexConfig= Convert.ToBase64String(buffer);
				}
				
				string auditConfig= string.Empty;
				byte[] buffer1= System.Text.Encoding.Unicode.GetBytes(AuditDataHolder.SaveXml(this.AuditData));
				auditConfig= Convert.ToBase64String(buffer1);

				// Base64 text contains no quotes, so it can sit safely inside the script's quoted
				// array. The dblocid value is JavaScript-encoded for the same reason.
				string sb=string.Format(okScript,dbConfig, indexConfig, HttpUtility.JavaScriptStringEncode(Request.QueryString["dblocid"]), auditConfig);
				ClientScript.RegisterStartupScript(typeof(string),"ok",sb);	

			}
		}

		#endregion

		#region Helper methods

		/// <summary>
		/// Builds an empty SQL section with Windows impersonation for SQL-backed stores, and an
		/// empty file system section with Windows process authentication for file system stores. On
		/// error it traces and returns what it has built so far.
		/// </summary>
		private Config GetGenericSqlConfig()
		{
			Config config= new Config();
			try
			{
				SqlConfiguration sqlConfig= new SqlConfiguration();
				// The SQL defaults apply to SQL and BradaTro3 stores, and to FileSystem stores whose
				// metadata is kept in SQL Server.
				if ((DbType == DatabaseType.BradaTro3) || DbType == DatabaseType.MsSql || (DatabaseConfig.MetaEngine == MetaDbEngine.MsSql) )
				{
					sqlConfig.AuthenticationType = SqlAuthentication.WindowsImpersonation;
					sqlConfig.Server = string.Empty;
					sqlConfig.Database = string.Empty;
					
				}
				
				config.SqlConfiguration=sqlConfig;

				if (DbType == DatabaseType.FS)
				{
					FSConfiguration fSConfiguration = new FSConfiguration();
					
					fSConfiguration.AuthenticationType = FSAuthentication.WindowsProcess;
					fSConfiguration.BinaryPath = string.Empty;
					config.FileSystem=fSConfiguration;
					
				}
			}
			catch(Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Error: GetGenericSqlConfig: " + ex.Message, LogFile);
			}
			return config;
		}

		#endregion Helper methods

		#region Properties

		/// <summary>
		/// Loads lazily, first from view state and otherwise from the posted configXml field or the
		/// defaults. The setter writes view state immediately.
		/// </summary>
		public BradaTro.CS.Database DatabaseConfig
		{
			get
			{				
				if (databaseConfig == null)
				{					
					string xml = (string) ViewState["config"];
					if (xml != null)
					{
						databaseConfig = BradaTro.CS.Database.LoadXml(xml);
						return databaseConfig;
					}
					{
						databaseConfig=LoadInitialConfig();
					}
				}
				return databaseConfig;
			}
			set
			{
				databaseConfig = value;
				ViewState["config"] = BradaTro.CS.Database.SaveXml(value);
			}
		}

        /// <summary>
        /// Loads in the same order from "auditing" view state, then from the posted configAudit
        /// field.
        /// </summary>
        public List<AuditData> AuditData
        {
            get
            {
                if (auditData == null)
                {
                    string xml = (string)ViewState["auditing"];
                    if (xml != null)
                    {
                        auditData = AuditDataHolder.LoadXml(xml);
                        return auditData;
                    }
                    else
                    {
                        auditData = LoadInitialAuditConfig();
                    }
                }
                return auditData;
            }
            set
            {
                auditData = value;
                ViewState["auditing"] = AuditDataHolder.SaveXml(value);
            }
        }

		/// <summary>
		/// Loads in the same order from "indexdata" view state, then from the posted configIndex
		/// field.
		/// </summary>
		public BradaTro.CS.IndexData IndexConfig
		{
			get
			{				
				if (indexData == null)
				{
					string xml = (string) ViewState["indexdata"];
					if (xml != null)
					{
						indexData = SearchIndexHolder.LoadXml(xml);
						return indexData;
					}
					{
						indexData=LoadInitialIndexConfig();
					}
				}
				return indexData;
			}
			set
			{
				indexData = value;
				ViewState["indexdata"] = SearchIndexHolder.SaveXml(value);
			}
		}


		/// <summary>
		/// Defaults to false. LoadInitialConfig sets it when the posted configuration has no
		/// temporary name marker.
		/// </summary>
		public bool FinishEnabled
		{
			get
			{
				if ( ViewState["FinishEnabled"] == null )
					return false;
				return (bool) ViewState["FinishEnabled"];
			}
			set
			{
				ViewState["FinishEnabled"] = value;
			}
		}
		

		/// <summary>
		/// Until the setter stores a value, every read builds a new object from DatabaseConfig and
		/// does not cache it. Both MsSql and BradaTro3 map to the MsSql type, and the message type
		/// is BradaTro3 only for BradaTro3 stores.
		/// </summary>
		public global::Store.Management.SchemaDetails SchemaDetails
		{
			get
			{
				if ( ViewState["SchemaDetails"] == null )
				{
					global::Store.Management.SchemaDetails schema = new global::Store.Management.SchemaDetails();
					switch(DatabaseConfig.DatabaseType)
					{
						case DatabaseType.FS:
							schema.DbType = global::Store.Management.DatabaseType.FS;
							break;
						case DatabaseType.MsSql:
                        case DatabaseType.BradaTro3:
							schema.DbType = global::Store.Management.DatabaseType.MsSql;
							break;
					}
					switch (DatabaseConfig.MetaEngine)
					{
						case MetaDbEngine.FireBird: schema.MetaEngine = global::Store.Management.DatabaseType.FireBird; break;
						case MetaDbEngine.MsSql: schema.MetaEngine = global::Store.Management.DatabaseType.MsSql; break;
						default: schema.MetaEngine=global::Store.Management.DatabaseType.None; break;
					}

					if (DatabaseConfig.DatabaseType == DatabaseType.BradaTro3)
					{
						schema.MsgType = global::Store.Management.MessageType.BradaTro3;						
					}
					else
						schema.MsgType = global::Store.Management.MessageType.Eml;	
					return schema;
				}
				return (global::Store.Management.SchemaDetails) ViewState["SchemaDetails"];
			}
			set
			{
				ViewState["SchemaDetails"] = value;
			}
		}

		public string LogFile
		{
			get
			{
				return _cat;
			}
		}

		/// <summary>
		/// Reads the archive XML element kept inside DatabaseConfig, or the generic defaults when
		/// it is absent, and returns null on error. The setter stores the XML back on
		/// DatabaseConfig, and that is persisted through the "config" view state entry.
		/// </summary>
		public Config SqlConfigArchive
		{			
			get
			{
				try
				{
					if (this.DatabaseConfig.ConfigArchive != null)
						return Config.LoadXml(this.DatabaseConfig.ConfigArchive.OuterXml);
					return this.GetGenericSqlConfig();
				}
				catch(Exception ex)
				{
					System.Diagnostics.Trace.WriteLine("Error: Get Sql Config Archive: {0}" + ex.Message, LogFile);
				}
				return null;
			}
			set
			{
				try
				{
                    XmlDocument doc = new XmlDocument();
					doc.LoadXml(Config.SaveXml(value));
					this.DatabaseConfig.ConfigArchive=doc.DocumentElement;
				}
				catch(Exception ex)
				{
					System.Diagnostics.Trace.WriteLine("Error: Set Sql Config Archive: {0}" + ex.Message, LogFile);
				}
			}
		}

		/// <summary>
		/// Works like SqlConfigArchive for the browse settings, except that the setter does not
		/// catch errors.
		/// </summary>
		public Config SqlConfigBrowse
		{			
			get
			{
				try
				{
					if (this.DatabaseConfig.ConfigBrowse != null)
						return Config.LoadXml(this.DatabaseConfig.ConfigBrowse.OuterXml);
					return this.GetGenericSqlConfig();
				}
				catch(Exception ex)
				{
					System.Diagnostics.Trace.WriteLine("Error: Get Sql Config Browse: {0}" + ex.Message, LogFile);
				}
				return null;
			}
			set
			{
                XmlDocument doc = new XmlDocument();
				doc.LoadXml(Config.SaveXml(value));
				this.DatabaseConfig.ConfigBrowse=doc.DocumentElement;
			}
		}

		public string SqlDbo
		{			
			get
			{
				// Throws when "sqldbo" has never been set. SqlConfigDbo relies on its catch block
				// for that case.
				return this.ViewState["sqldbo"].ToString() ;
			}
			set
			{
				this.ViewState.Add("sqldbo", value);
			}
		}

		/// <summary>
		/// The first read has no stored value, so it copies the archive settings (or the defaults),
		/// switches SQL-backed stores to Windows impersonation with no login or password, and saves
		/// the result. Later reads parse the saved XML.
		/// </summary>
		public Config SqlConfigDbo
		{			
			get
			{
				try
				{
					return Config.LoadXml(SqlDbo);
				}
				catch
				{
				}
				Config config=null;
				if (this.SqlConfigArchive !=null)
				{
					config=this.SqlConfigArchive;
				}
				else
				{
					config=GetGenericSqlConfig();
				}

				if ( ( DbType == DatabaseType.BradaTro3 ) || ( DbType == DatabaseType.MsSql ) || ( DatabaseConfig.MetaEngine == MetaDbEngine.MsSql ) )
				{
					config.SqlConfiguration.AuthenticationType = SqlAuthentication.WindowsImpersonation;
					config.SqlConfiguration.Login  = string.Empty;
					config.SqlConfiguration.Password  = string.Empty;
				}

				SqlDbo=Config.SaveXml(config);
				return config;
			}
			set
			{
				SqlDbo=Config.SaveXml(value);
			}
		}

		/// <summary>
		/// Read-only access to a Hashtable kept directly in view state, so it is created empty on
		/// first use. SaveViewState stores it again on each request that touched it.
		/// </summary>
		public System.Collections.Hashtable ExtraInfo
		{
			get
			{
				
				if (extraInfo == null )
				{
					if (ViewState["extraInfo"]!=null)
					{
						extraInfo = (System.Collections.Hashtable) ViewState["extraInfo"];
						return extraInfo;
					}
            {
						extraInfo = new System.Collections.Hashtable();
					}
				}
				return extraInfo;
			}
		}

		public BradaTro.CS.DatabaseType DbType
		{
			get
			{
				return this.DatabaseConfig.DatabaseType;
			}
		}

        public BradaTro.Store.Management StoreManagement
		{
			get
			{
				return mng;
			}
		}

		

		#endregion Properties
		
		#region Common Helper Methods

		/// <summary>
		/// Returns a configuration XML string, not a SQL connection string. FileSystem details come
		/// from SqlConfigDbo, and login, password and authentication come from the arguments,
		/// except that the FireBird branch uses SqlServer authentication and a file path. Returns
		/// an empty string if building fails.
		/// </summary>
		public string GetConnectionString(SqlAuthentication authentication, string login, string password, bool noDb)
		{
			string connection = string.Empty;
			try
			{
				if ((this.DatabaseConfig.DatabaseType== BradaTro.CS.DatabaseType.FS) &&
					(this.DatabaseConfig.MetaEngine== BradaTro.CS.MetaDbEngine.FireBird))
				{
					connection= string.Format(@"<Config xmlns=""http://www.landetro.com/bradatro"">" +
						@"<FileSystem><BinPath>{0}</BinPath><Login>{1}</Login><Password>{2}</Password><AuthenticationType>{3}</AuthenticationType></FileSystem>" +
						@"<SqlDatabase xmlns=""http://www.landetro.com/bradatro""><AuthenticationType>SqlServer</AuthenticationType><File>{4}</File></SqlDatabase>" +
						@"</Config>", 
						System.Security.SecurityElement.Escape(this.SqlConfigDbo.FileSystem.BinaryPath),
						System.Security.SecurityElement.Escape(this.SqlConfigDbo.FileSystem.Login),
						System.Security.SecurityElement.Escape(this.SqlConfigDbo.FileSystem.Password),
						this.SqlConfigDbo.FileSystem.AuthenticationType.ToString(),
						System.Security.SecurityElement.Escape(this.SqlConfigDbo.SqlConfiguration.File)
						);
				}
				else if ((this.DatabaseConfig.DatabaseType== BradaTro.CS.DatabaseType.FS) &&
						(this.DatabaseConfig.MetaEngine== BradaTro.CS.MetaDbEngine.MsSql))
				{
					connection= string.Format(@"<Config xmlns=""http://www.landetro.com/bradatro"">" +
						@"<FileSystem><BinPath>{0}</BinPath><Login>{1}</Login><Password>{2}</Password><AuthenticationType>{3}</AuthenticationType></FileSystem>" +
						@"<SqlDatabase xmlns=""http://www.landetro.com/bradatro""><Server>{4}</Server><DB>{5}</DB><Login>{6}</Login><Password>{7}</Password><AuthenticationType>{8}</AuthenticationType></SqlDatabase>" +
						@"</Config>", 
						System.Security.SecurityElement.Escape(this.SqlConfigDbo.FileSystem.BinaryPath),
						System.Security.SecurityElement.Escape(this.SqlConfigDbo.FileSystem.Login),
						System.Security.SecurityElement.Escape(this.SqlConfigDbo.FileSystem.Password),
						this.SqlConfigDbo.FileSystem.AuthenticationType.ToString(),
						System.Security.SecurityElement.Escape(this.SqlConfigDbo.SqlConfiguration.Server),
						noDb?string.Empty:System.Security.SecurityElement.Escape(this.SqlConfigDbo.SqlConfiguration.Database),
						System.Security.SecurityElement.Escape(login),
						System.Security.SecurityElement.Escape(password),
						authentication.ToString());
				}
				else
				{
					connection= string.Format(@"<Config xmlns=""http://www.landetro.com/bradatro"">" +
						@"<SqlDatabase><Server>{0}</Server><DB>{1}</DB><Login>{2}</Login><Password>{3}</Password><AuthenticationType>{4}</AuthenticationType></SqlDatabase>" +
						@"</Config>", 
						System.Security.SecurityElement.Escape(this.SqlConfigDbo.SqlConfiguration.Server),
						noDb?string.Empty:System.Security.SecurityElement.Escape(this.SqlConfigDbo.SqlConfiguration.Database),
						System.Security.SecurityElement.Escape(login),
						System.Security.SecurityElement.Escape(password),
						authentication.ToString());
				}
			}
			catch(Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Error: GetconnectionString: " + ex.Message, LogFile);
			}
			// The inserted values are XML-escaped above.
			return connection;
		}


		public void ShowErrorMessage(string msg)
		{
			lbError.Text=msg;
			ErrorPanel.Visible=true;
		}
		
		public void HideErrorMessage()
		{
			ErrorPanel.Visible=false;
		}

		/// <summary>
		/// Sets Next and Prev from the two flags and leaves Finish as it is, except in upgrade
		/// mode, where the same override as in ShowPage applies.
		/// </summary>
		public void EnableButtons(bool enabled, bool nextEnabled)
		{
			btnNext.Enabled=nextEnabled;
			btnNext.CssClass=(nextEnabled)?"button":"button button_disabled";	
			btnPrev.Enabled=enabled;
			btnPrev.CssClass=(enabled)?"button":"button button_disabled";	
			
			#region Schema Upgrade only
			if(!string.IsNullOrEmpty(Request.QueryString["upgradeSchema"]))
			{
				btnFinish.Enabled=true;
				btnNext.Enabled=StepIndex==0 && PagesList.Length>1;
				btnPrev.Enabled=false;
			}
			#endregion
		}

		protected string GetPageTitle()
		{
			return StringsProvider1.GetString(this, "Title");
		}
		#endregion Common Helper Methods

		#region Javascript Code
		/// <summary>
		/// Format template: {0} to {3} are the hidden field references and {4} is the postback
		/// call. Doubled braces come out as single braces after string.Format.
		/// </summary>
		private	const string populateScript=@"
			<script language=javascript>
                
            var radWindow = GetRadWindow();
            if(radWindow!=null && radWindow.Argument!=null)
			{{
                //alert(radWindow.Argument.GetConfigXml());
				{0}.value = radWindow.Argument.GetConfigXml();
				{1}.value = radWindow.Argument.GetConfigId();
				{2}.value = radWindow.Argument.GetConfigIndex();
                {3}.value = radWindow.Argument.GetConfigAudit();
				{4};
			}}
			</script>
		";

		private const string populateWithoutAuditScript=@"
			<script language=javascript>
                
            var radWindow = GetRadWindow();
            if(radWindow!=null && radWindow.Argument!=null)
			{{
                //alert(radWindow.Argument.GetConfigXml());
				{0}.value = radWindow.Argument.GetConfigXml();
				{1}.value = radWindow.Argument.GetConfigId();
				{2}.value = radWindow.Argument.GetConfigIndex();                
				{3};
			}}
			</script>
		";

		/// <summary>
		/// Format template that closes the dialog and hands the opener four strings in this order:
		/// database XML, index XML, dblocid, audit XML.
		/// </summary>
		private const string okScript=@"
			<script language=javascript>
			retvals = new Array	('{0}','{1}','{2}', '{3}');
            var radWindow = GetRadWindow();
            if(radWindow!=null)
			{{
                radWindow.Close(retvals);
			}}
			</script>
		";

		/// <summary>
		/// Registered without string.Format, so the doubled braces reach the browser as written,
		/// forming a nested block around the Close call.
		/// </summary>
		private const string justokScript=@"
			<script language=javascript>

            parent.window.frames(""ContentFrame"").location.href = parent.window.frames(""ContentFrame"").location.href;
			
            var radWindow = GetRadWindow();
            if(radWindow!=null)
			{{                
                radWindow.Close();
			}}
			</script>
		";
		#endregion Javascript Code
	}
}
