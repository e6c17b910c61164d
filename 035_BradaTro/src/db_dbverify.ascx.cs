/*
 * Runs a database verification step as a chain of server callbacks. Each handler performs one
 * store management operation against the connection string built in DisplayPage. It then either
 * writes client script that sends the next named event back into RadCallback_Callback, or ends the
 * chain through RegisterFinishedCallback. A typical path is CheckConnection, GetSchemaType, then
 * VerifySchema or CreateSchema, then UpdateTokens and UpdateFolders; the detected schema type and
 * the dbType query parameter choose branches and early endings. State shared between steps lives
 * on the host page (SchemaDetails, DatabaseConfig), so InitPage must run before DisplayPage or any
 * handler, all of which dereference hostPage.
 */
using System;
using System.Data;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;
using BradaTro;
using BradaTro.CS;
using BradaTro.Ada.Security;
using Telerik.WebControls;
using LANDETRO.Common.Web.Localization;
using BradaTro.Web;

public partial class Pages_db_dbverify : System.Web.UI.UserControl, IDatabaseWizardPage
{
    #region global vars
    /// <summary>
    /// Host wizard page supplied by InitPage. It owns the connection settings, SchemaDetails,
    /// DatabaseConfig and the button state, which every step reads or updates.
    /// </summary>
    private IDatabaseHostPage hostPage;
    /// <summary>
    /// Set by DisplayPage and read by every store call. User control instances and their fields
    /// last only one request, so each handler depends on DisplayPage having filled this field in
    /// the same request.
    /// </summary>
    private string connectionString = string.Empty;
    #endregion

    #region string resource property
    /// <summary>
    /// Localized text appended to several failure messages (corrupt database, failed creation,
    /// verification or upgrade).
    /// </summary>
    private String nouse
    {
        get { return StringsProvider1.GetString("/db_dbverify_ascx..NOUSE"); }
    }
    #endregion

    #region CheckFileSystem property
    /// <summary>
    /// Value of the CheckFS app setting, passed to VerifySchema. TryParse leaves false when the
    /// setting is missing or not a boolean, so only a value such as "true" or "True" turns the
    /// check on.
    /// </summary>
    private bool ChekcFS
    {
        get
        {
            bool retValue = false;
            bool.TryParse(ConfigurationManager.AppSettings["CheckFS"], out retValue);
            return retValue;
        }
    }
    #endregion

    /// <summary>
    /// StringsProvider1 goes through its BeginInit/EndInit pair before base.OnInit. It is therefore
    /// initialised ahead of the control's Init handlers and every later string lookup.
    /// </summary>
    protected override void OnInit(EventArgs e)
    {
        this.StringsProvider1.BeginInit();
        this.StringsProvider1.EndInit();
        base.OnInit(e);
    }

    //------------------------------------------------------------------------------
    // function name: Page_Load
    // return value: void
    //------------------------------------------------------------------------------
    protected void Page_Load(object sender, EventArgs e)
    {
    }

    //------------------------------------------------------------------------------
    // function name: RadCallback_Callback
    // description: dispatches the callback events of the verification sequence
    // return value: none
    //------------------------------------------------------------------------------
    protected void RadCallback_Callback(object sender, CallbackEventArgs args)
    {
        // Event names come from client MakeCallback calls written by RegisterCallback,
        // StartCallbackSequence and the upgrade link in GetSchemaType; an unknown name does
        // nothing and leaves no follow-up script.
        switch (args.CallbackEvent)
        {
            case "CheckConnection":
                CheckConnection();
                break;
            case "GetSchemaType":
                GetSchemaType();
                break;
            case "VerifySchema":
                VerifySchema();
                break;
            case "DeleteSchema":
                DeleteSchema();
                break;
            case "CreateSchema":
                CreateSchema();
                break;
            case "UpdateTokens":
                UpdateTokens();
                break;
            case "UpgradeSchema":
                UpgradeSchema();
                break;
            case "UpdateSchema":
                UpdateSchema();
                break;
            case "UpdateFolders":
                UpdateFolders();
                break;
            default: break;
        }
    }

    //------------------------------------------------------------------------------
    // function name: InitPage
    // return value: void
    //------------------------------------------------------------------------------
    public void InitPage(IDatabaseHostPage host)
    {
        hostPage = host;
    }

    //------------------------------------------------------------------------------
    // function name: DisplayPage
    // return value: void
    //------------------------------------------------------------------------------
    public void DisplayPage()
    {
        // The decoded connection string is rebuilt from the host's SQL configuration on every
        // DisplayPage call, so a change made on an earlier wizard page is picked up here.
        connectionString = HttpUtility.HtmlDecode(hostPage.GetConnectionString(hostPage.SqlConfigDbo.SqlConfiguration.AuthenticationType, hostPage.SqlConfigDbo.SqlConfiguration.Login, hostPage.SqlConfigDbo.SqlConfiguration.Password, false)); 

        // The chain starts only when the posted form has no ctrlid field; a request that carries
        // one is left to the callback dispatch, so the sequence is not restarted midway.
        if (Request.Form["ctrlid"] == null)
            StartCallbackSequence("CheckConnection");
    }

    //------------------------------------------------------------------------------
    // function name: ValidatePage
    // return value: Boolean
    //------------------------------------------------------------------------------
    public Boolean ValidatePage()
    {
        return true;

    }

    //------------------------------------------------------------------------------
    // function name: PersistData
    // return value: void
    //------------------------------------------------------------------------------
    public void PersistData()
    {
    }


    #region callbacks handlers
    //------------------------------------------------------------------------------
    // function name: CheckConnection
    // description: check sql connection
    // return value: none
    //------------------------------------------------------------------------------
    private void CheckConnection()
    {
        // Any exception, including one from entering the call context, becomes a failed finish;
        // the message shows the inner exception's text, or the unknown-error string when there is
        // none, never the outer exception's own message.
        try
        {
            using (AdaCallContext adaCallContext = AdaCallContext.Enter(false) ) 
            {
                if (hostPage.StoreManagement.CheckConnection(connectionString, hostPage.SchemaDetails))
                {
                    RegisterCallback("GetSchemaType");
                }
                else
                {
                    RegisterFinishedCallback(true, string.Format(StringsProvider1.GetString("/db_dbverify_ascx..ErrorCheckConnectionFail"), StringsProvider1.GetString("/db_dbverify_ascx..ErrorUnknownError")));
                }
            }
        }
        catch (Exception e)
        {
            RegisterFinishedCallback(true, string.Format(StringsProvider1.GetString("/db_dbverify_ascx..ErrorCheckConnectionFail"),
                e.InnerException != null ? e.InnerException.Message : StringsProvider1.GetString("/db_dbverify_ascx..ErrorUnknownError")
            ));
        }
    }

    //------------------------------------------------------------------------------
    // function name: GetSchemaType
    // return value: none
    //------------------------------------------------------------------------------
    private void GetSchemaType()
    {
        // Working copy handed to the store by ref and written back to hostPage.SchemaDetails only
        // after a successful lookup.
        Store.Management.SchemaDetails details = hostPage.SchemaDetails;

        try
        {
            using (AdaCallContext adaCallContext = AdaCallContext.Enter(false) ) 
            {
                // SetAuditContext may return null; a using statement over null is legal in C# and
                // simply skips Dispose, so auditing is optional here.
                using (SetAuditContext())
                {
                    if (hostPage.StoreManagement.GetSchemaType(connectionString, ref details))
                    {
                        switch (details.SchemaType)
                        {
                            case Store.Management.SchemaTypes.Current:
                                RegisterCallback("VerifySchema");
                                break;
                            case Store.Management.SchemaTypes.New:
                                RegisterCallback("CreateSchema");
                                break;
                            case Store.Management.SchemaTypes.Upgradable:
                                // The localized format receives an opening anchor tag whose link
                                // fires the UpgradeSchema callback and whose onclick clears
                                // DetectedError, so the error state is reset before the upgrade
                                // starts.
                                RegisterFinishedCallback(true, string.Format(StringsProvider1.GetString("/db_dbverify_ascx..CurrentSchemaRequiresUpgrade"),
                                    "<a href=\"javascript:MakeCallback('" + RadCallback.ClientID + "','UpgradeSchema','')\" onclick=\"DetectedError=false;\">"
                                ));
                                break;
                            case Store.Management.SchemaTypes.BradaTro3SameVersion:
                                // A BradaTro3SameVersion database goes through UpdateSchema, which
                                // on success continues to VerifySchema.
                                RegisterCallback("UpdateSchema");
                                break;
                            case Store.Management.SchemaTypes.NotSupported:
                                RegisterFinishedCallback(true, StringsProvider1.GetString("/db_dbverify_ascx..DBasIsNotSupported"));
                                break;
                            case Store.Management.SchemaTypes.BradaTro3:
                                // Outside the BradaTro3 flow the database is attached read-only
                                // and only verified; in that flow it is refused.
                                if (!Request.QueryString["dbType"].Equals("BradaTro3",StringComparison.InvariantCultureIgnoreCase))
                                {
                                    // A BradaTro3 database found outside the BradaTro3 flow is attached
                                    // read-only and only verified. In the BradaTro3 flow it is
                                    // refused.
                                    hostPage.DatabaseConfig.ReadOnly = true;
                                    RegisterCallback("VerifySchema");
                                }
                                else
                                {
                                    RegisterFinishedCallback(true, StringsProvider1.GetString("/db_dbverify_ascx..BradaTro3DBCannotBeAttached"));
                                }
                                break;
                            case Store.Management.SchemaTypes.Corrupted:
                                // nouse is appended without a separator, so its text follows the
                                // corrupt-database message directly.
                                RegisterFinishedCallback(true, StringsProvider1.GetString("/db_dbverify_ascx..ExistingDBCorrupt") + nouse);
                                break;
                        }
                        // Written back only when GetSchemaType returns true.
                        hostPage.SchemaDetails = details;
                    }
                    else
                    {
                        // A false return with no exception gets the same heading as an exception,
                        // filled with the unknown-error text.
                        RegisterFinishedCallback(true, string.Format(StringsProvider1.GetString("/db_dbverify_ascx..GetSchemaTypeFail"), StringsProvider1.GetString("/db_dbverify_ascx..ErrorUnknownError")));
                    }
                }
            }
        }
        catch (Exception e)
        {
            RegisterFinishedCallback(true, string.Format(StringsProvider1.GetString("/db_dbverify_ascx..GetSchemaTypeFail"), 
                e.InnerException != null ? e.InnerException.Message : StringsProvider1.GetString("/db_dbverify_ascx..ErrorUnknownError")
            ));
        }
    }
    //------------------------------------------------------------------------------
    // function name: CreateSchema
    // return value: none
    //------------------------------------------------------------------------------
    private void CreateSchema()
    {
        // schemaCreationResult starts true and becomes false either from the store's return value
        // or from any exception.
        Store.Management.SchemaDetails details = hostPage.SchemaDetails;
        bool schemaCreationResult = true;
        bool wrongBinaryPath = false;
        string errorMessage = string.Empty;

        try
        {
            using (AdaCallContext adaCallContext = AdaCallContext.Enter(false) ) 
            {
                using (SetAuditContext())
                {
                    schemaCreationResult = hostPage.StoreManagement.CreateSchema(connectionString, ref details);
                }
            }
        }
        catch (Exception ex)
        {
            schemaCreationResult = false;

            // An exception whose message equals the name of ManagementError.Unknown is reported
            // with the ErrorBinaryPathIncorrect string; any other exception, or a false return,
            // gets ErrorCreateSchemaFail plus nouse.
            if (ex.Message.CompareTo(BradaTro.Exceptions.ManagementError.Unknown.ToString()) == 0)
            {
                wrongBinaryPath = true;
            }
        }

        if (schemaCreationResult)
        {
            // The new database's guid is stored in the configuration before deciding the next
            // step.
            hostPage.DatabaseConfig.Guid = details.DbGuid;
            // A BradaTro3SameVersion result after creation skips UpdateTokens and ends the
            // sequence with success.
            if (details.SchemaType != Store.Management.SchemaTypes.BradaTro3SameVersion)
                RegisterCallback("UpdateTokens");
            else
                RegisterFinishedCallback(false, string.Empty);

            hostPage.SchemaDetails = details;
        }
        else
        {
            if (wrongBinaryPath)
            {
                errorMessage = StringsProvider1.GetString("/db_dbverify_ascx..ErrorBinaryPathIncorrect");
            }
            else
            {
                errorMessage = StringsProvider1.GetString("/db_dbverify_ascx..ErrorCreateSchemaFail") + nouse;
            }
            RegisterFinishedCallback(true, errorMessage);
        }
    }
    //------------------------------------------------------------------------------
    // function name: VerifySchema
    // return value: none
    //------------------------------------------------------------------------------
    private void VerifySchema()
    {
        // result starts true; only a false return or an exception turns it false.
        bool result = true;
        string ErrorMessage = string.Empty;
        bool wrongBinaryPath = false;
        Store.Management.SchemaDetails details = hostPage.SchemaDetails;
        
        try
        {
            using (AdaCallContext adaCallContext = AdaCallContext.Enter(false) ) 
            {
                using (SetAuditContext())
                {
                    // SchemaDetails is written back right after the call whatever it returns, so
                    // the failure branch below sees the updated schema type; after an exception
                    // the previous value stays.
                    result = hostPage.StoreManagement.VerifySchema(connectionString, ref details, ChekcFS);

                    hostPage.SchemaDetails = details;
                }
            }
        }
        catch (Exception ex)
        {
            result = false;

            if (ex.Message.CompareTo(BradaTro.Exceptions.ManagementError.Unknown.ToString()) == 0)
            {
                wrongBinaryPath = true;
            }
        }

        if (result)
        {
            // The guid is copied into the configuration before the duplicate check, so it is set
            // even when the database is reported as in use.
            hostPage.DatabaseConfig.Guid = hostPage.SchemaDetails.DbGuid;
            // A guid already present in the session's database list, other than the entry being
            // edited, stops the chain with ErrorDBInUse.
            if (GuidExists(hostPage.SchemaDetails.DbGuid))
            {
                ErrorMessage = StringsProvider1.GetString("/db_dbverify_ascx..ErrorDBInUse");
                RegisterFinishedCallback(true, ErrorMessage);
            }
            else
            {
                // Legacy BradaTro3 databases, and wizards opened with dbType=BradaTro3, stop after
                // verification with success and never run UpdateTokens or UpdateFolders.
                if ((hostPage.SchemaDetails.SchemaType != Store.Management.SchemaTypes.BradaTro3) &&
                   (!Request.QueryString["dbType"].Equals("BradaTro3", StringComparison.InvariantCultureIgnoreCase)))
                {
                    RegisterCallback("UpdateTokens");
                }
                else
                {
                    RegisterFinishedCallback(false, string.Empty);
                }
            }
        }
        else
        {
            // The binary-path case wins. Otherwise messages are chosen by schema type and flow,
            // and any other combination, such as a New schema in the BradaTro3 flow, leaves
            // ErrorMessage empty, so only the heading is shown.
            if (wrongBinaryPath)
            {
                ErrorMessage = StringsProvider1.GetString("/db_dbverify_ascx..ErrorBinaryPathIncorrect");
            }
            else if ((hostPage.SchemaDetails.SchemaType != Store.Management.SchemaTypes.BradaTro3) &&
                    (!Request.QueryString["dbType"].Equals("BradaTro3", StringComparison.InvariantCultureIgnoreCase)))
            {
                ErrorMessage = StringsProvider1.GetString("/db_dbverify_ascx..ErrorVerifySchemafail") + nouse;
            }
            else if (hostPage.SchemaDetails.SchemaType == Store.Management.SchemaTypes.BradaTro3)
            {
                ErrorMessage = StringsProvider1.GetString("/db_dbverify_ascx..ErrorVerifySchemafailExistingDBIncorrect");
            }
            else if (hostPage.SchemaDetails.SchemaType == Store.Management.SchemaTypes.BradaTro3SameVersion )
            {
                ErrorMessage = StringsProvider1.GetString("/db_dbverify_ascx..ErrorVerifySchemaBradaTro3DBCannotBeAttached");
            }

            RegisterFinishedCallback(true, ErrorMessage);
        }
    }
    //------------------------------------------------------------------------------
    // function name: DeleteSchema
    // return value: none
    //------------------------------------------------------------------------------
    private void DeleteSchema()
    {
        // No handler here registers DeleteSchema; it runs only when the client sends that event.
        // On success it hands over to CreateSchema.
        try
        {
            using (AdaCallContext adaCallContext = AdaCallContext.Enter(false) ) 
            {
                using (SetAuditContext())
                {
                    // A false return registers neither a follow-up nor a finish.
                    if (hostPage.StoreManagement.DeleteSchema(connectionString, hostPage.SchemaDetails))
                    {
                        RegisterCallback("CreateSchema");
                    }
                }
            }
        }
        catch (Exception e)
        {
            RegisterFinishedCallback(true, string.Format(StringsProvider1.GetString("/db_dbverify_ascx..ErrorDeleteSchemaFailed"), 
                e.InnerException != null ? e.InnerException.Message : StringsProvider1.GetString("/db_dbverify_ascx..ErrorUnknownError")
            ));
        }
    }
    //------------------------------------------------------------------------------
    // function name: UpdateSchema
    // return value: none
    //------------------------------------------------------------------------------
    private void UpdateSchema()
    {
        // Reached from GetSchemaType for BradaTro3SameVersion and from UpgradeSchema in the
        // BradaTro3 flow; success continues to VerifySchema.
        try
        {
            using (AdaCallContext adaCallContext = AdaCallContext.Enter(false) ) 
            {
                using (SetAuditContext())
                {
                    if (hostPage.StoreManagement.UpdateSchema(connectionString, hostPage.SchemaDetails))
                    {
                        RegisterCallback("VerifySchema");
                    }
                }
            }
        }
        catch (Exception e)
        {
            RegisterFinishedCallback(true, string.Format(StringsProvider1.GetString("/db_dbverify_ascx..ErrorUpdateSchemaFailed"), 
                e.InnerException != null ? e.InnerException.Message : StringsProvider1.GetString("/db_dbverify_ascx..ErrorUnknownError")
            ));
        }
    }
    //------------------------------------------------------------------------------
    // function name: UpgradeSchema
    // return value: none
    //------------------------------------------------------------------------------
    private void UpgradeSchema()
    {
        // Reached through the link written for an Upgradable schema.
        try
        {
            using (AdaCallContext adaCallContext = AdaCallContext.Enter(false) ) 
            {
                using (SetAuditContext())
                {
                    if (hostPage.StoreManagement.UpgradeSchema(connectionString, hostPage.SchemaDetails))
                    {
                        // In the BradaTro3 flow an upgrade goes on to UpdateSchema, which itself
                        // continues to VerifySchema. Otherwise the upgrade goes straight to
                        // verification.
                        if (Request.QueryString["dbType"].Equals("BradaTro3", StringComparison.InvariantCultureIgnoreCase))
                        {
                            RegisterCallback("UpdateSchema");
                        }
                        else
                        {
                            RegisterCallback("VerifySchema");
                        }
                    }
                }
            }
        }
        catch (Exception)
        {
           // The exception is discarded; the message is the fixed upgrade-failed text plus nouse.
           RegisterFinishedCallback(true, StringsProvider1.GetString("/db_dbverify_ascx..ErrorUpgradeSchemaFailed") + nouse);
        }
    }
    //------------------------------------------------------------------------------
    // function name: UpdateTokens
    // return value: none
    //------------------------------------------------------------------------------
    private void UpdateTokens()
    {
        // Runs after a successful CreateSchema or VerifySchema, using the SchemaDetails they wrote
        // back.
        try
        {
            using (AdaCallContext adaCallContext = AdaCallContext.Enter(false) ) 
            {
                using (SetAuditContext())
                {
                    if (hostPage.StoreManagement.UpdateTokens(connectionString, hostPage.SchemaDetails))
                    {

                        // The same test as in VerifySchema: a legacy BradaTro3 database or the
                        // BradaTro3 flow ends here with success instead of continuing to
                        // UpdateFolders.
                        if ((hostPage.SchemaDetails.SchemaType != Store.Management.SchemaTypes.BradaTro3) &&
                            (!Request.QueryString["dbType"].Equals("BradaTro3", StringComparison.InvariantCultureIgnoreCase)))
                        {
                            RegisterCallback("UpdateFolders");
                        }
                        else
                        {
                            RegisterFinishedCallback(false, string.Empty);
                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            RegisterFinishedCallback(true, string.Format(StringsProvider1.GetString("/db_dbverify_ascx..ErrorUpdateTokensFailed"), 
                e.InnerException != null ? e.InnerException.Message : StringsProvider1.GetString("/db_dbverify_ascx..ErrorUnknownError")
            ));
        }
    }
    //------------------------------------------------------------------------------
    // function name: UpdateFolders
    // return value: none
    //------------------------------------------------------------------------------
    private void UpdateFolders()
    {
        try
        {
            // No store operation runs here. The step ends the chain with success once the call and
            // audit contexts are entered, and only an exception while entering or leaving them
            // reaches the catch.
            using (AdaCallContext adaCallContext = AdaCallContext.Enter(false) ) 
            {
                using (SetAuditContext())
                {
                    RegisterFinishedCallback(false, string.Empty);
                }
            }
        }
        catch (Exception e)
        {
            RegisterFinishedCallback(true, string.Format(StringsProvider1.GetString("/db_dbverify_ascx..ErrorUpdateFoldersFailed"), 
                e.InnerException != null ? e.InnerException.Message : StringsProvider1.GetString("/db_dbverify_ascx..ErrorUnknownError")
            ));
        }
        
    
    }
    #endregion


    #region helpers
    //------------------------------------------------------------------------------
    // function name: RegisterCallback
    // return value: none
    //------------------------------------------------------------------------------
    private void RegisterCallback(string nextevent)
    {
        // The label is reset to the plain progress heading, clearing any earlier error text shown
        // by RegisterFinishedCallback.
        LBL_Progress.Text = string.Format("<b>{0}</b>", StringsProvider1.GetString("/db_dbverify_ascx..CheckingDBSchema"));
        // The response script makes the client fire the next callback, which re-enters
        // RadCallback_Callback with nextevent. A later assignment in the same request would
        // replace this one.
        string responseScript = "MakeCallback('" + RadCallback.ClientID + "', '" + nextevent + "', '');";
        RadCallback.ResponseScript = responseScript;
    }
    //------------------------------------------------------------------------------
    // function name: RegisterFinishedCallback
    // return value: none
    //------------------------------------------------------------------------------
    private void RegisterFinishedCallback(bool failed, string errorMsg)
    {
        // Success sets finished=true on the client and enables both buttons; failure sets
        // DetectedError=true, shows the heading with the message below it, and calls EnableButtons
        // with false as its second argument.
        if (!failed)
        {
            LBL_Progress.Text = StringsProvider1.GetString("/db_dbverify_ascx..DBVerifyComplete");
            RadCallback.ResponseScript = "finished=true;";
            hostPage.EnableButtons(true, true);
        }
        else
        {
            RadCallback.ResponseScript = "DetectedError=true;";
            LBL_Progress.Text = string.Format("<b>{0}</b><br>{1}", StringsProvider1.GetString("/db_dbverify_ascx..CheckingDBSchema"), errorMsg);
            hostPage.EnableButtons(true, false);
        }
    }
    //------------------------------------------------------------------------------
    // function name: StartCallbackSequence
    // return value: none
    //------------------------------------------------------------------------------
    private void StartCallbackSequence(string firstevent)
    {
        // Unlike the later steps, the first event is started by a page startup script rather than
        // a callback response script, because no callback is in progress yet.
        LBL_Progress.Text = string.Format("<b>{0}</b>", StringsProvider1.GetString("/db_dbverify_ascx..CheckingDBSchema"));

        string script = "<script language=\"javascript\" type=\"text/javascript\">UpdateProg(); MakeCallback('" +
            RadCallback.ClientID + "', '" + firstevent + "', '');</script>\r\n";

        // ASP.NET keeps only the first startup script registered under a given type and key, so a
        // second call in the same request adds nothing.
        Page.ClientScript.RegisterStartupScript(typeof(string), "startjs", script);
    }
    //------------------------------------------------------------------------------
    // function name: GuidExists
    // return value: bool
    //------------------------------------------------------------------------------
    private bool GuidExists(string guid)
    {
        // i tracks each entry's position in the session dictionary's enumeration order, for
        // comparison with the dblocid query value.
        int i = 0;

        if (Session["databases"] != null)
        {
            Dictionary<string, string> datasources  = (Dictionary<string, string>)Session["databases"];

            foreach (KeyValuePair<string, string> user in datasources )
            {
                // A match counts unless it sits at the position given by dblocid. Example:
                // dblocid=2 and guid equal to the key at position 2 gives false, while a match at
                // position 0 gives true. Without dblocid, Convert.ToInt32 returns 0 for the null
                // string, but the null test makes any match return true.
                if (user.Key.Equals(guid, StringComparison.InvariantCultureIgnoreCase) && 
                    (i != Convert.ToInt32(Request.QueryString["dblocid"]) || Request.QueryString["dblocid"] == null))
                    return true;
                i++;
            }
        }
        return false;
    }
    //------------------------------------------------------------------------------
    // function name: SetAuditContext
    // return value: Store.Audit.AuditCallContext
    //------------------------------------------------------------------------------
    private Store.Audit.AuditCallContext SetAuditContext()
    {
        Store.Audit.AuditCallContext result = null;
        AuditDetails details = null;

        try
        {
            // Session["auditDetails"] maps server names to audit settings; a missing entry or a
            // failing cast leaves result null.
            Dictionary<string, AuditDetails> auditBankDetails = (Dictionary<string, AuditDetails>)Session["auditDetails"];

            // Auditing applies only to the MsSql meta engine and only when an entry exists for the
            // configured server name.
            if ((hostPage.DatabaseConfig.MetaEngine == MetaDbEngine.MsSql) && (auditBankDetails != null) && (auditBankDetails.TryGetValue(hostPage.SqlConfigDbo.SqlConfiguration.ServerName, out details)))
            {
                // Each call gets a fresh Guid, so every callback step opens its own audit context.
                result = Store.Audit.AuditCallContext.SetAuditData(Guid.NewGuid(), details.Database, hostPage.SqlConfigDbo.SqlConfiguration.ServerName, details.Enabled, details.AuditType);
            }
        }
        catch (Exception)
        {

        }
        // Null is returned on any skipped condition or swallowed exception, and callers' using
        // blocks accept that.
        return result;
    }
    #endregion 
}
