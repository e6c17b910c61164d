/*
 * Drives a dialog wizard that edits an audit database configuration, or runs a shorter analyse,
 * delete or schema-upgrade flow, chosen by query-string flags. Every step user control is loaded
 * on each request and hidden. StepIndex, an index into PagesList, picks the one that is shown. The
 * steps read and write shared state through this page's IAuditHostPage members, and that state is
 * kept in ViewState across postbacks. The first render emits script that copies the configuration
 * from the dialog's argument into hidden fields and posts back. Finish emits script that closes
 * the dialog and passes results back through Close.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Security;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using BradaTro.CS;
using Store.Management;
using System.Web.UI.HtmlControls;


namespace BradaTro.Web
{
	/// <summary>
	///		Summary description for auditing_configure.
	/// </summary>
    public class auditing_configure : Page, IAuditHostPage
	{
        #region private declarations

        //constants
        private const string _cat = "AuditWizard";

        //scripts
		private const string populateScript = @"
			<script language=javascript>
                
            var radWindow = GetRadWindow();
            if(radWindow!=null && radWindow.Argument!=null)
			{{
                //alert(radWindow.Argument.GetConfigXml());
				{0}.value = radWindow.Argument.GetConfigXml();
				{1}.value = radWindow.Argument.GetConfigId();
				{2};
			}}
			</script>
		";
		/// <summary>
		/// Formatted with Base64 config XML as {0} and a location value as {1}; both land inside
		/// single-quoted JavaScript literals and are passed to the dialog's Close. The doubled
		/// braces come out of String.Format as single braces.
		/// </summary>
		private const string okScript = @"
			<script language=javascript>
			retvals = new Array	('{0}','{1}');
            var radWindow = GetRadWindow();
            if(radWindow!=null)
			{{
                radWindow.Close(retvals);
			}}
			</script>
		";
        /// <summary>
        /// Registered as-is without formatting: reloads the parent's ContentFrame to its current
        /// address, then closes the dialog with no return values; used only when finishing a schema
        /// upgrade.
        /// </summary>
        private const string justokScript = @"
			<script language=javascript>

            parent.window.frames(""ContentFrame"").location.href = parent.window.frames(""ContentFrame"").location.href;
			
            var radWindow = GetRadWindow();
            if(radWindow!=null)
			{{                
                radWindow.Close();
			}}
			</script>
		";
		private const string finishScript = @"
            <script language=javascript>
			var radWindow = GetRadWindow();
            if(radWindow!=null)
			{{
                radWindow.Close();
			}}
			</script>
        ";

        //data
        private BradaTro.CS.AuditDatabase databaseConfig;
        /// <summary>
        /// Per-request cache of ExtraInfo; SaveViewState writes it back so the same entries are
        /// available on the next postback.
        /// </summary>
        private Hashtable extraInfo;
        /// <summary>
        /// Assigned only on postbacks in Page_Load, so StoreManagement returns null during the
        /// initial request and during rcbID requests.
        /// </summary>
        private BradaTro.Store.Management mng;

        //controls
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
        /// Two-step list used whenever upgradeSchema is non-empty; PagesList checks it before the
        /// other modes.
        /// </summary>
        private string[] stepsSchemaUpgradeOnly = {"serverselect", "dbverify"};

        /// <summary>
        /// Full edit sequence. The position checks in ShowPage and btnPrev_Click refer to this
        /// order: 4 is dbverify, 5 trace, 6 traceverify and 7 review.
        /// </summary>
        private string[] steps = {"general", "serverselect", "dbselect", "users", "dbverify", "trace", "traceverify", "review"};
        private string[] analyseSteps = {"serverselect", "load"};
        private string[] deleteSteps = {"serverselect", "traceverify"};
        #endregion

        /// <summary>
        /// StringsProvider1 is initialized before anything else. The step controls are created
        /// after base.OnInit on every request, so they exist before view state and posted values
        /// are restored into them.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            ((ISupportInitialize)StringsProvider1).BeginInit();
            ((ISupportInitialize)StringsProvider1).EndInit();
            base.OnInit(e);
            PagesInit();
        } 

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // An rcbID request shows only the step control whose ID starts that value and
                // returns at once, skipping button state, view-state work and the title.
                if (Request.QueryString["rcbID"]!=null)
                {
                    string rcbId = Request.QueryString["rcbID"];
                    ShowPageOfControl(rcbId);
                    return;
                }

                // First render: prepare the hand-off from the dialog argument and stop; no step is
                // shown yet.
                if (!Page.IsPostBack) 
                {
			        // used to store client side function, used by javascript
			        // make sure it doesn't collide with your other functions
			        String theForm = "theForm";

			        // make sure the ID's specified here are the same on the client side
			        ClientScript.RegisterHiddenField( "configXml", "" );
			        // These hidden fields are registered only on the first render, so only the
			        // postback it triggers carries configId. That is how the branch further down
			        // tells the start of the wizard from later steps.
			        ClientScript.RegisterHiddenField( "configId", "" );

			        // get the client event handler for postback
			        string postbackEvent = ClientScript.GetPostBackEventReference( this, "" ); 

			        // format our client side script
			        string script = string.Format( populateScript, theForm + ".configXml", theForm + ".configId", postbackEvent );

			        // Emit our script
			        ClientScript.RegisterStartupScript( typeof(string), "populateFields", script );
                    
                     
                    // With the two-step upgrade list, Next is usable only on step 0, and otherwise
                    // Finish takes its place. Prev stays disabled throughout upgrade mode, the
                    // same rule ShowPage and EnableButtons apply.
                    if (!String.IsNullOrEmpty(Request.QueryString["upgradeSchema"]))
                    {
                        btnNext.Enabled = ((StepIndex == 0) && (PagesList.Length > 1)); //general role, dbserverselect - need to check where the DB exist on which sever
                        if (!btnNext.Enabled)
                        {
                            btnNext.CssClass = "button button_disabled";
                            btnFinish.Enabled = true;
                            btnFinish.CssClass = "button";
                        }

                        btnPrev.Enabled = false;
                        btnPrev.CssClass = "button button_disabled"; //can not go back if in general page

                        //this is a bit of a hack to kick off analyse correctly with e.g. db name
                        string script2 = "<script>__doPostBack('',''); </script>";
                        // Forces one more postback as soon as the page has loaded.
                        ClientScript.RegisterStartupScript(typeof(string), "reload", script2); 
                    }
                     
                    return;
                }
                
					
                // Initialise the database store management object
                mng = BradaTro.Store.Management.CreateInstance();

                // Postback from the populate script: store the id, load the configuration from the
                // hidden XML field and start at step 0. SaveViewState then keeps the loaded config
                // for later requests.
                if (Request.Form["configId"] != null)
                {
                    ViewState["configId"] = Request.Form["configId"];
                    databaseConfig = LoadInitialConfig();
                    ShowPage(0);
                }
                else
                {
                    // On later postbacks the current step saves its input before any button
                    // handler runs, since click events fire after Page_Load. Next, Prev and Finish
                    // therefore act on the updated state.
                    PersistPage(StepIndex);

                    // Ensure the page controls are only accessed when no buttons were pressed
                    if
                        (
                        Request.Form[btnNext.UniqueID] == null &&
                        Request.Form[btnPrev.UniqueID] == null &&
                        Request.Form[btnFinish.UniqueID] == null)
                    {
                        // The button handlers call ShowPage themselves; this covers postbacks
                        // raised by anything else, which must redisplay the current step.
                        ShowPage(StepIndex);
                    }
                }
                
                // The title follows the mode flags, and the last matching one wins. For example,
                // analyse and delete both true gives the delete title. A missing parameter
                // converts to false.
                if (Convert.ToBoolean(Request.QueryString["edit"]))
                {
                    Title = StringsProvider1.GetString(this, "Title");
                }
                if (Convert.ToBoolean(Request.QueryString["analyse"]))
                {
                    Title = StringsProvider1.GetString(this, "TitleAuditTraceFileUploadWizard");
                }
                if (Convert.ToBoolean(Request.QueryString["delete"]))
                {
                    Title = StringsProvider1.GetString(this, "TitleAuditDBDeleteWizard");
                }
            }
            catch (Exception ex) 
            {
                // Any failure while loading is only traced; the page still renders.
                System.Diagnostics.Trace.WriteLine("Error Loading page: " + ex.Message, _cat);
            }
            
        }
        /// <summary>
        /// The config and the extra table live in fields during a request, so they are copied into
        /// ViewState just before it is serialized. Without this, changes made by the steps through
        /// DatabaseConfig or ExtraInfo would be lost. The config is stored as XML text.
        /// </summary>
        protected override object SaveViewState()
        {
            if(databaseConfig != null)
            {
                ViewState["config"] = BradaTro.CS.AuditDatabase.SaveXml(databaseConfig);
            }
            
            if(extraInfo != null)
            {
                ViewState["extraInfo"] = extraInfo;
            }
            
            return base.SaveViewState();
        }

        /// <summary>
        /// The configXml field holds Base64 of UTF-16 text (Encoding.Unicode), the same encoding
        /// btnFinish_Click uses on the way back. An empty field, or one that fails to decode,
        /// yields a new MsSql audit configuration that starts disabled. ExtraInfo["NewDb"] becomes
        /// an empty string for a new configuration and null for a loaded one. If LoadXml throws,
        /// the error is traced and null is returned.
        /// </summary>
        private AuditDatabase LoadInitialConfig()
        {
            string configDatabaseElementXml = "";

            AuditDatabase auditDatabase = null;
            try
            {
                if (Request.Form["configXml"] != null && Request.Form["configXml"].Length > 0)
                {
                    try
                    {
                        byte[] bytes = Convert.FromBase64String(Request.Form["configXml"]);
                        configDatabaseElementXml = Encoding.Unicode.GetString(bytes);
                    }
                    catch
                    {
                        configDatabaseElementXml = "";
                    }
                }

                if (configDatabaseElementXml.Length > 0)
                {
                    auditDatabase = BradaTro.CS.AuditDatabase.LoadXml(configDatabaseElementXml);
                                                          
                    ExtraInfo["NewDb"] = null;
                }
                else
                {
                    auditDatabase = new BradaTro.CS.AuditDatabase();
                    auditDatabase.DatabaseType = BradaTro.CS.DatabaseType.MsSql;
                    auditDatabase.MessageType = BradaTro.CS.MessageType.Audit;
                    auditDatabase.Enabled = false;

                    ExtraInfo["NewDb"] = String.Empty;
                }
                //tracing on/off status
                TraceEnabled = auditDatabase.Enabled;
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Error: LoadInitialDbConfig: " + e.Message, LogFile);
            }

            return auditDatabase;
        }

        /// <summary>
        /// The three step lists overlap, so their names are merged as Hashtable keys and each
        /// control is loaded once: nine controls, the eight edit steps plus load. Each gets the ID
        /// ctlWizardStep plus its step name, which ShowPage, PersistPage and ValidatePage use to
        /// find it. Each is then given this page as its host and starts hidden. Hashtable order is
        /// undefined, so placeholder order does not follow step order.
        /// </summary>
        private void PagesInit()
        {
            plhWizardStep.Controls.Clear();
            Hashtable allSteps = new Hashtable();
            foreach (string step in steps)
            {
                allSteps[step] = 1;
            }
            foreach (var analyseStep in analyseSteps)
            {
                allSteps[analyseStep] = 1;
            }
            foreach (var deleteStep in deleteSteps)
            {
                allSteps[deleteStep] = 1;
            }

            foreach (Object o in allSteps.Keys)
            {
                Control control =
                    Page.LoadControl("~/UserControls/audit_" + o.ToString() + ".ascx");
                control.ID = "ctlWizardStep" + o;
                plhWizardStep.Controls.Add(control);
                ((IAuditWizardPage)control).InitPage(this);

                control.Visible = false;
            }

        }
        /// <summary>
        /// Position within PagesList, kept in ViewState; reads as 0 until first set.
        /// </summary>
        private int StepIndex
        {
            get
            {
                if (ViewState["StepIndex"] == null)
                {
                    return 0;
                }
                else
                {
                    return (int)ViewState["StepIndex"];
                }
            }
            set
            {
                ViewState["StepIndex"] = value;
            }
        }
        /// <summary>
        /// Precedence is upgradeSchema (any non-empty value), then analyse, then delete, then the
        /// full edit list.
        /// </summary>
        private string[] PagesList
        {
            get
            {
                if (!String.IsNullOrEmpty(Request.QueryString["upgradeSchema"]))
                {
                    return stepsSchemaUpgradeOnly;
                }
                if (Convert.ToBoolean(Request.QueryString["analyse"]))
                {
                    return analyseSteps;
                }
                else if (Convert.ToBoolean(Request.QueryString["delete"]))
                {
                    return deleteSteps;
                }
                else
                {
                    return steps;
                }
            }
        }
        /// <summary>
        /// Makes only the control for PagesList[iPageID] visible and calls its DisplayPage. Button
        /// state is decided by StepIndex, not by iPageID.
        /// </summary>
        private void ShowPage(int iPageID)
        {
            foreach (Control ctl in plhWizardStep.Controls)
            {
                IAuditWizardPage iWizardPage = ctl as IAuditWizardPage;
                if (iWizardPage == null) continue;

                // Does the pages ID contain the ID of the current page
                if (ctl.ID == "ctlWizardStep" + PagesList[iPageID])
                {
                    ctl.Visible = true;
                    iWizardPage.DisplayPage();

                }
                else
                {
                    ctl.Visible = false;
                }
            }


            // In the two-step analyse and delete flows, step 0 offers only Next, and every button
            // is disabled on the following step.
            if (Convert.ToBoolean(Request.QueryString["analyse"]) || Convert.ToBoolean(Request.QueryString["delete"]))
            {
                if (StepIndex == 0)
                {
                    btnPrev.Enabled = false;
                    btnPrev.CssClass = "button button_disabled";
                    btnFinish.Enabled = false;
                    btnFinish.CssClass = "button button_disabled";
                    btnNext.Enabled = true;
                    btnNext.CssClass = "button";
                }
                else
                {
                    btnPrev.Enabled = false;
                    btnPrev.CssClass = "button button_disabled";
                    btnFinish.Enabled = false;
                    btnFinish.CssClass = "button button_disabled";
                    btnNext.Enabled = false;
                    btnNext.CssClass = "button button_disabled";
                }
            }
            else
            {
                // At step 0 in edit mode, Next keeps whatever state it already had.
                if (StepIndex == 0)
                {
                    btnPrev.Enabled = false;
                    btnPrev.CssClass = "button button_disabled";
                    btnFinish.Enabled = false;
                    btnFinish.CssClass = "button button_disabled";
                }
                else if (StepIndex == 4 || StepIndex == 6)
                {
                    //load page or "analyse" page
                    btnPrev.Enabled = false;
                    btnPrev.CssClass = "button button_disabled";
                    btnFinish.Enabled = false;
                    btnFinish.CssClass = "button button_disabled";
                    btnNext.Enabled = false;
                    btnNext.CssClass = "button button_disabled";
                }
                else
                {
                    // Middle steps enable Prev and exactly one of Next or Finish. With eight
                    // steps, step 7 enables Finish and step 3 enables Next.
                    btnPrev.Enabled = true;
                    btnPrev.CssClass = "button";
                    btnFinish.Enabled = (StepIndex == (PagesList.Length - 1));
                    btnNext.Enabled = !(StepIndex == (PagesList.Length - 1));
                    btnFinish.CssClass = StepIndex == (PagesList.Length - 1) ? "button" : "button button_disabled";
                    btnNext.CssClass = StepIndex != (PagesList.Length - 1) ? "button" : "button button_disabled";
                }
            } 
            // Upgrade mode overrides everything above.
            if (!String.IsNullOrEmpty(Request.QueryString["upgradeSchema"]))
            {
                btnNext.Enabled = ((StepIndex == 0) && (PagesList.Length > 1)); 
                if (!btnNext.Enabled)
                {
                    btnNext.CssClass = "button button_disabled";
                    btnFinish.Enabled = true;
                    btnFinish.CssClass = "button";
                }
                btnPrev.Enabled = false;
                btnPrev.CssClass = "button button_disabled";
            }
        }

        /// <summary>
        /// A control is shown when controlName starts with its ID, which is what IndexOf returning
        /// 0 tests. For example, "ctlWizardStepusers" followed by any suffix selects the users
        /// step. Button state is left unchanged.
        /// </summary>
        private void ShowPageOfControl(string controlName)
        {
            foreach (Control ctl in plhWizardStep.Controls)
            {
                IAuditWizardPage iWizardPage = ctl as IAuditWizardPage;
                if (iWizardPage == null) continue;

                if (controlName.IndexOf(ctl.ID)==0)
                {
                    ctl.Visible = true;
                    iWizardPage.DisplayPage();
                }
                else
                {
                    ctl.Visible = false;
                }
            }
        }
        /// <summary>
        /// Asks the current step's control to save its input into the shared state; does nothing if
        /// no control has that ID.
        /// </summary>
        private void PersistPage(int iPageID)
        {
            Control page = Page.FindControl("ctlWizardStep" + PagesList[iPageID]);
            if (page != null)
            {
                ((IAuditWizardPage)page).PersistData();
            }
        }
        /// <summary>
        /// Returns true when the control is not found, so a missing step does not block Next.
        /// </summary>
        private bool ValidatePage(int iPageID)
        {
            Control page = Page.FindControl("ctlWizardStep" + PagesList[iPageID]);
            if (page != null)
            {
                bool isValid = ((IAuditWizardPage)page).ValidatePage();
                return isValid;
            }
            return true;
        }

        /// <summary>
        /// At the last step the click is ignored without redisplay. A failed validation keeps
        /// StepIndex and any shown error, then redisplays the same step.
        /// </summary>
        protected void btnNext_Click(Object sender, EventArgs e)
        {
            if (StepIndex >= (PagesList.Length - 1))
                return;

            if (ValidatePage(StepIndex))
            {
                HideErrorMessage();
                StepIndex++;
            }
            ShowPage(StepIndex);
        }

        /// <summary>
        /// Step 0 ignores the click. Steps 5 and 7 go back two, skipping the verify step before
        /// them: 5 (trace) returns to 3 (users) and 7 (review) to 5 (trace). Every other step goes
        /// back one.
        /// </summary>
        protected void btnPrev_Click(Object sender, EventArgs e)
        {
            if (StepIndex <= 0)
                return;

            HideErrorMessage();

            if (StepIndex > 5) //if backing out of load, need to revert to original state.
            {
                TraceEnabled = DatabaseConfig.Enabled;
            }
            if (StepIndex==5 || StepIndex== 7)  //from schema verify can only get back from one page, same for trace verify
            {
                StepIndex = StepIndex - 2;
            }
            else
            {
                StepIndex--;
            }

            ShowPage(StepIndex);
        }

        /// <summary>
        /// Upgrade mode only reloads the content frame and closes the dialog. In edit mode the
        /// config is saved as XML, UTF-16 encoded and Base64-encoded to match LoadInitialConfig,
        /// then returned with the escaped dblocid. At step 0 the page must validate first.
        /// </summary>
        protected void btnFinish_Click(Object sender, EventArgs e)
        {
            if (!String.IsNullOrEmpty(Request.QueryString["upgradeSchema"]))
            {
                ClientScript.RegisterStartupScript(typeof(string), "ok", justokScript);
                return;
            }
            if (!Convert.ToBoolean(Request.QueryString["analyse"]) && !Convert.ToBoolean(Request.QueryString["delete"])) 
            {
                if (StepIndex == 0 && ValidatePage(StepIndex) || StepIndex > 0)
                {
                    byte[] bytes = Encoding.Unicode.GetBytes(BradaTro.CS.AuditDatabase.SaveXml(DatabaseConfig));
                    String configXml = Convert.ToBase64String(bytes);
                    string script = String.Format(okScript, configXml, EncodeJsString(Request.QueryString["dblocid"]));
                    ClientScript.RegisterStartupScript(typeof(string), "ok", script);
                }
            }
            // Only one script per type and key is registered, so when the edit branch above has
            // already registered "ok", the later registrations below are ignored and the config
            // script is the one emitted. Delete returns an empty first value and the word Delete.
            if (Convert.ToBoolean(Request.QueryString["delete"]))
            {

                if (StepIndex > 0)
                {
                    string script = String.Format(okScript, string.Empty, "Delete");
                    ClientScript.RegisterStartupScript(typeof(string), "ok", script);
                }
            }
            else if (StepIndex > 0)
            {
                // Reached in analyse mode, or in edit mode when nothing was registered above;
                // closes with two empty values.
                string script = String.Format(okScript, string.Empty, string.Empty);
                ClientScript.RegisterStartupScript(typeof(string), "ok", script);
            }
        }
        private static string EncodeJsString(string value)
        {
            if (value == null) return string.Empty;
            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                if (char.IsLetterOrDigit(c) || c == ' ' || c == '-' || c == '_' || c == '.')
                    sb.Append(c);
                else
                    sb.AppendFormat("\\u{0:x4}", (int)c);
            }
            return sb.ToString();
        }
        /// <summary>
        /// For MsSql the default is Windows impersonation with empty server and database. Other
        /// types get an unmodified SqlConfiguration. Errors are traced, and the Config is still
        /// returned.
        /// </summary>
        private Config GetGenericSqlConfig()
        {
            Config sqlConfiguration = new Config();
            try
            {
                SqlConfiguration db = new SqlConfiguration();
                if (DbType == BradaTro.CS.DatabaseType.MsSql)
                {
                    db.AuthenticationType = SqlAuthentication.WindowsImpersonation;
                    db.Server = string.Empty;
                    db.Database = string.Empty;
                }
                sqlConfiguration.SqlConfiguration = db;
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Error: GetGenericSqlConfig: " + e.Message, LogFile);
            }
            return sqlConfiguration;
        }
        #region IAuditHostPage Interface Members

        /// <summary>
        /// Kept in ViewState; false until first set.
        /// </summary>
        public bool TraceEnabled
        {
            get 
            {
                if (ViewState["TraceEnabled"] == null)
                {
                    return false;
                }
                else
                {
                    return (bool)ViewState["TraceEnabled"];
                }
            }
            set 
            {   
                ViewState["TraceEnabled"] = value;
            }
        }

        /// <summary>
        /// Lazily restored from the XML in ViewState, falling back to LoadInitialConfig. The setter
        /// stores XML at once, while changes made to the returned object are saved by
        /// SaveViewState.
        /// </summary>
        public BradaTro.CS.AuditDatabase DatabaseConfig
        {
            get
            {
                if (databaseConfig == null)
                {
                    string configDatabaseXml = (string)ViewState["config"];
                    if (configDatabaseXml != null)
                    {
                        databaseConfig = BradaTro.CS.AuditDatabase.LoadXml(configDatabaseXml);
                        return databaseConfig;
                    }
                    
                    databaseConfig = LoadInitialConfig();                    
                }
                return databaseConfig;
            }
            set
            {
                databaseConfig = value;
                ViewState["config"] = BradaTro.CS.AuditDatabase.SaveXml(value);
            }
        }

        /// <summary>
        /// Until the setter stores a value, each read builds a new object from the config's
        /// database type. MsSql and FireBird map across, and other types leave DbType at its
        /// default. MetaEngine is None and MsgType is Audit. The built object is not cached, so
        /// changes to it are kept only if assigned back.
        /// </summary>
        public SchemaDetails SchemaDetails //makes a judgement of what schema names to give to the management plugin, depending on smtp or mail type
        {
            get
            {
                if (ViewState["SchemaDetails"] == null)
                {
                    SchemaDetails schemaDetails = new SchemaDetails();
                    switch (DatabaseConfig.DatabaseType)
                    {
                        case BradaTro.CS.DatabaseType.MsSql:
                            schemaDetails.DbType = global::Store.Management.DatabaseType.MsSql;
                            break;
                        case BradaTro.CS.DatabaseType.FireBird:
                            schemaDetails.DbType = global::Store.Management.DatabaseType.FireBird;
                            break;
                    }
                    schemaDetails.MetaEngine = global::Store.Management.DatabaseType.None;
                    schemaDetails.MsgType = global::Store.Management.MessageType.Audit;

                    return schemaDetails;
                }
                else
                    return (SchemaDetails)ViewState["SchemaDetails"];
            }
            set 
            {   
                 ViewState["SchemaDetails"] = value;
            }
        }

        /// <summary>
        /// Trace category used by this page's messages; the same value as _cat.
        /// </summary>
        public string LogFile
        {
            get { return _cat; }
        }
        /// <summary>
        /// Stored as an XML element on DatabaseConfig, so it travels with the config through
        /// ViewState and back out on Finish. Reads parse that element each time, or fall back to
        /// GetGenericSqlConfig when none is set. A failed read returns null, and a failed write is
        /// only traced.
        /// </summary>
        public Config SqlConfigArchive
        {
            get
            {
                try
                {
                    if (DatabaseConfig.ConfigArchive != null)
                    {
                        return Config.LoadXml(DatabaseConfig.ConfigArchive.OuterXml);
                    }
                    else
                    {
                        return GetGenericSqlConfig();
                    }
                }
                catch
                (Exception e)
                {
                    System.Diagnostics.Trace.WriteLine("Error: Get Sql Config Archive: {0}" + e.Message, LogFile);
                }
                return null;
            }

            set
            {
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(Config.SaveXml(value));
                    DatabaseConfig.ConfigArchive = doc.DocumentElement;
                }
                catch (Exception e)
                {
                    System.Diagnostics.Trace.WriteLine("Error: Set Sql Config Archive: {0}" + e.Message, LogFile);
                }
          }

        }

        /// <summary>
        /// Same storage scheme as SqlConfigArchive, but exceptions in the setter reach the caller.
        /// </summary>
        public Config SqlConfigBrowse
        {
            get
            {
                try
                {
                    if (DatabaseConfig.ConfigBrowse != null)
                    {
                        return Config.LoadXml(DatabaseConfig.ConfigBrowse.OuterXml);
                    }
                    else
                    {
                        // Create a new Sql configuration object and set the name elements to be the same as default
                        return GetGenericSqlConfig();
                    }
                }
                catch (Exception e)
                {
                    System.Diagnostics.Trace.WriteLine("Error: Get Sql Config Browse: {0}" + e.Message, LogFile);
                }
                return null;

            }

            set
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(Config.SaveXml(value));
                DatabaseConfig.ConfigBrowse = doc.DocumentElement;
            }
        }
        /// <summary>
        /// Raw XML of the owner-login configuration, kept in ViewState. Reading it before anything
        /// was stored throws, and SqlConfigDbo catches that and builds a default.
        /// </summary>
        public string SqlDbo
        {
            get
            {
                return ViewState["sqldbo"].ToString();
            }

            set
            {
                ViewState["sqldbo"] = value;
            }
        }

        /// <summary>
        /// The stored XML is returned if it parses. Otherwise the archive configuration or the
        /// generic one is used, and for MsSql it is switched to Windows impersonation with empty
        /// login and password. The result is saved to SqlDbo, so later reads take the first path.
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
                Config sqlConfiguration = null;
                if (SqlConfigArchive != null)
                {
                    sqlConfiguration = SqlConfigArchive;
                }
                else
                {
                    sqlConfiguration = GetGenericSqlConfig();
                }

                if (DbType == BradaTro.CS.DatabaseType.MsSql)
                {
                    sqlConfiguration.SqlConfiguration.AuthenticationType = SqlAuthentication.WindowsImpersonation;
                    sqlConfiguration.SqlConfiguration.Login = string.Empty;
                    sqlConfiguration.SqlConfiguration.Password = string.Empty;
                }
                SqlDbo = Config.SaveXml(sqlConfiguration);
                        
                return sqlConfiguration;
            }
            set
            {
                SqlDbo = Config.SaveXml(value);
            }
        }

        /// <summary>
        /// Lazily restored from ViewState or created empty; SaveViewState writes the same table
        /// back, so its values must be serializable.
        /// </summary>
        public Hashtable ExtraInfo
        {
            get 
            {
                if (extraInfo == null)
                {
                    if (ViewState["extraInfo"] != null)
                    {
                        extraInfo = (Hashtable)ViewState["extraInfo"];
                        return extraInfo;
                    }
                    else
                    {
                        extraInfo = new Hashtable();
                    }
                }
                return extraInfo;
            }
        }

        /// <summary>
        /// Reads through DatabaseConfig, so it can trigger LoadInitialConfig on first use.
        /// </summary>
        public BradaTro.CS.DatabaseType DbType //returns the type of db(temp or sql)
        {
            get
            {
                return DatabaseConfig.DatabaseType;
            }
        }

        /// <summary>
        /// Maps MsSql and FireBird to the matching audit type; any other database type gives Text.
        /// </summary>
        public global::Store.Audit.AuditType AuditType //get what the type of audit should be, for the buildfiletree call
        {
            get
            {
                switch (DbType)
                {
                    case BradaTro.CS.DatabaseType.MsSql:
                        return global::Store.Audit.AuditType.MsSql;
                    case BradaTro.CS.DatabaseType.FireBird:
                        return global::Store.Audit.AuditType.FireBird;
                    default:
                        return global::Store.Audit.AuditType.Text;
                }
            }
        }

        public BradaTro.Store.Management StoreManagement
        {
            get 
            {
                return mng;
            }
        }

        /// <summary>
        /// The values are XML-escaped before they are inserted. On error the result is empty.
        /// </summary>
        public string GetConnectionString(SqlAuthentication authentication, string login, string password, bool noDb)
        {
            // Produces Config XML rather than a provider connection string. Server and database
            // come from SqlConfigDbo, while login, password and authentication come from the
            // arguments. When noDb is true, the DB element is left empty.
            string connectionString = string.Empty;
            try
            {
                connectionString = String.Format(
                    "<Config xmlns=\"http://www.landetro.com/bradatro\"><SqlDatabase><Server>{0}</Server><DB>{1}</DB><Login>{2}</Login><Password>{3}</Password><AuthenticationType>{4}</AuthenticationType></SqlDatabase></Config>",
                    SecurityElement.Escape(SqlConfigDbo.SqlConfiguration.Server),
                    noDb ? string.Empty : SecurityElement.Escape(SqlConfigDbo.SqlConfiguration.Database),
                    SecurityElement.Escape(login),
                    SecurityElement.Escape(password),
                    authentication.ToString());
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Error: GetconnectionString: " + e.Message, LogFile);
            }
            return connectionString;
        }
        #endregion
        
        #region IAuditHostPage Interface Members


        /// <summary>
        /// The panel stays visible until HideErrorMessage runs. btnNext_Click calls it only after
        /// validation passes, and btnPrev_Click on every step back.
        /// </summary>
        public void ShowErrorMessage(string msg)
        {
            lbError.Text = msg;
            ErrorPanel.Visible = true;
        }
        public void HideErrorMessage()
        {
            ErrorPanel.Visible = false;
        }
        #endregion

        #region IAuditHostPage Interface Members


        /// <summary>
        /// Sets each button's Enabled and CssClass together; upgrade mode then overrides them with
        /// the same rule as ShowPage.
        /// </summary>
        public void EnableButtons(bool enabled, bool nextEnabled, bool finishEnabled)
        {
            btnNext.Enabled = nextEnabled;
            btnNext.CssClass = nextEnabled ? "button" : "button button_disabled";
            btnPrev.Enabled = enabled;
            btnPrev.CssClass = enabled ? "button" : "button button_disabled";
            btnFinish.Enabled = finishEnabled;
            btnFinish.CssClass = finishEnabled ? "button" : "button button_disabled";
            if (!String.IsNullOrEmpty(Request.QueryString["upgradeSchema"]))
            {
                btnNext.Enabled = ((StepIndex == 0) && (PagesList.Length > 1)); //general role, dbserverselect - need to check where the DB exist on which sever
                if (!btnNext.Enabled)
                {
                    btnNext.CssClass = "button button_disabled";
                    btnFinish.Enabled = true;
                    btnFinish.CssClass = "button";
                }
                btnPrev.Enabled = false;
                btnPrev.CssClass = "button button_disabled";
            }
        }

        #endregion

        /// <summary>
        /// Always the localized "Title" string, whatever the mode, unlike the Title set in
        /// Page_Load.
        /// </summary>
        protected string GetPageTitle()
        {
            return StringsProvider1.GetString(this, "Title");
        }
    }
}
