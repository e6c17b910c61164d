/*
 * Runs the database setup step of the audit wizard as a chain of client callbacks. Each callback
 * runs one operation and either names the next one or ends the chain. DisplayPage builds the
 * connection string and, on a request without a ctrlid form field, registers a startup script that
 * fires the first event. That first event is CreateDatabase when a new database name is pending
 * and CheckConnection otherwise. RadCallback_Callback sends each event to its handler. A handler
 * chains on through RegisterCallback or stops through RegisterFinishedCallback. The normal path is
 * CreateDatabase, then CheckConnection, then GetSchemaType, then CreateSchema or VerifySchema,
 * then CreateTrace, then optionally CreateArchivingUser, and finally TestArchivingUser. Results
 * are passed between steps through the host page's SchemaDetails, SqlConfigDbo, SqlConfigArchive
 * and DatabaseConfig.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using ML.NS;
using BradaTro.Ada.Security;
using Store.Audit;
using Store.Management;
using BradaTro.Store;
using System.Data.SqlClient;


public class Pages_audit_dbverify : System.Web.UI.UserControl, IAuditWizardPage
{
    /// <summary>
    /// Set by InitPage, which the host must call before DisplayPage or any callback handler runs.
    /// </summary>
    private IAuditHostPage hostPage;
    protected Telerik.WebControls.RadCallback RadCallback;
    protected System.Web.UI.WebControls.Label LBL_Progress;
    protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;
    /// <summary>
    /// Assigned in DisplayPage and rebuilt in CreateDatabase; every step except TestArchivingUser
    /// connects to the server with it.
    /// </summary>
    private string connectionString = string.Empty;
    /// <summary>
    /// The nouse and unknownError messages are loaded from the strings provider only on a
    /// non-postback request. They are used as fallback text in error messages.
    /// </summary>
    private string nouse = "";
    private string unknownError = "";

    protected override void OnInit(EventArgs e)
    {
        ((System.ComponentModel.ISupportInitialize)StringsProvider1).BeginInit();
        ((System.ComponentModel.ISupportInitialize)StringsProvider1).EndInit();

        base.OnInit(e);
    }

    /// <summary>
    /// Page Load
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>

    protected void Page_Load(object sender, EventArgs e)
    {
        if (!Page.IsPostBack)
        {
            nouse = StringsProvider1.GetString("/audit_dbverify_ascx..DBCannotBeUsedContactLANDETRO");
            unknownError = StringsProvider1.GetString("/audit_dbverify_ascx..this.unknownError");

        }
    }

    /// <summary>
    /// Call back event given client id and event data
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>

    protected void RadCallback_Callback(object sender, Telerik.WebControls.CallbackEventArgs args)
    {
        // An event name that matches none of these cases is ignored, and no response script is
        // set.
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
            case "CreateTrace":
                CreateTrace();
                break;
            case "UpgradeSchema":
                UpgradeSchema();
                break;
            case "CreateDatabase":
                CreateDatabase();
                break;
            case "CreateArchivingUser":
                CreateArchivingUser();
                break;
            case "TestArchivingUser":
                TestArchivingUser();
                break;
        }
    }

    #region IAuditWizardPage Members

    public void InitPage(IAuditHostPage host)
    {
        hostPage = host;
    }

    public void DisplayPage()
    {

        // The connection string for the wizard's database account is built from the stored
        // settings and HTML-decoded before use.
        connectionString = HttpUtility.HtmlDecode(hostPage.GetConnectionString(hostPage.SqlConfigDbo.SqlConfiguration.AuthenticationType, hostPage.SqlConfigDbo.SqlConfiguration.Login, hostPage.SqlConfigDbo.SqlConfiguration.Password, false)); ;


        // The startup script is registered only when the form carries no ctrlid field. A new
        // database name in NewDb makes database creation the first step.
        if (Request.Form["ctrlid"] == null)
        {
            if (hostPage.ExtraInfo["NewDb"] == null)
                this.StartCallbackSequence("CheckConnection");
            else
                this.StartCallbackSequence("CreateDatabase");
        }

    }

    public bool ValidatePage()
    {
        // This step has nothing to validate or persist; its outcome is carried in the host state
        // that the callbacks change.
        return true;
    }

    public void PersistData()
    {

    }

    #endregion

    private void CreateDatabase()
    {
        try
        {
            // The name stored in NewDb by the database selection step; the using blocks below
            // scope the security and audit contexts around the management call.
            string db = hostPage.ExtraInfo["NewDb"].ToString();
            using (AdaCallContext yyy = AdaCallContext.Enter(false))
            using (AuditCallContext xxx = AuditCallContext.SetAuditData(Guid.NewGuid(), db, null, hostPage.DatabaseConfig.Enabled, hostPage.AuditType))
            {
                // After a successful create, both the main and the archive configurations are
                // pointed at the new database, and the chain goes on to CheckConnection.
                if (hostPage.StoreManagement.CreateDatabase(connectionString, db, hostPage.SchemaDetails))
                {
                    Config c = hostPage.SqlConfigDbo;
                    c.SqlConfiguration.Database = db;
                    hostPage.SqlConfigDbo = c;

                    Config t = hostPage.SqlConfigArchive;
                    t.SqlConfiguration.Database = db;
                    hostPage.SqlConfigArchive = t;
                    connectionString = hostPage.GetConnectionString(hostPage.SqlConfigDbo.SqlConfiguration.AuthenticationType, hostPage.SqlConfigDbo.SqlConfiguration.Login, hostPage.SqlConfigDbo.SqlConfiguration.Password, false);
                    this.RegisterCallback("CheckConnection");
                }
                else
                {
                    RegisterFinishedCallback(true, string.Format("Create Database Failed: {0}", unknownError));
                }
            }
        }
        catch (Exception ex)
        {

            // The exception's inner message is shown when there is one; otherwise the generic
            // unknown-error text is used.
            RegisterFinishedCallback(true, string.Format("Create Database Failed: {0}", ex.InnerException != null ? ex.InnerException.Message : unknownError));
        }
    }

    private void CheckConnection()
    {
        try
        {
            using (AdaCallContext cc = AdaCallContext.Enter(false))
            {
                // A working connection moves on to detecting the schema type; a false result or an
                // exception ends the chain with the check-connection error.
                if (hostPage.StoreManagement.CheckConnection(connectionString, hostPage.SchemaDetails))
                {
                    this.RegisterCallback("GetSchemaType");
                }
                else
                {
                    RegisterFinishedCallback(true, string.Format(StringsProvider1.GetString("/audit_dbverify_ascx..ErrorCheckConnectionFailedFormat"), unknownError));
                }
            }
        }
        catch (Exception ex)
        {
            RegisterFinishedCallback(true, string.Format(StringsProvider1.GetString("/audit_dbverify_ascx..ErrorCheckConnectionFailedFormat"), ex.InnerException != null ? ex.InnerException.Message : unknownError));
            return;
        }
    }

    private void GetSchemaType()
    {
        // Copied from the host so GetSchemaType can fill it by reference. The result is written
        // back after the switch.
        SchemaDetails schemaDetails = hostPage.SchemaDetails;

        try
        {
            using (AdaCallContext yyy = AdaCallContext.Enter(false))
            using (AuditCallContext xxx = AuditCallContext.SetAuditData(Guid.NewGuid(), hostPage.SqlConfigDbo.SqlConfiguration.Database, null, hostPage.DatabaseConfig.Enabled, hostPage.AuditType))
            {
                if (hostPage.StoreManagement.GetSchemaType(connectionString, ref schemaDetails))
                {
                    // New leads to CreateSchema. Views, Current and BradaTro3SameVersion lead to
                    // VerifySchema. Upgradable, NotSupported and Corrupted end the chain with an
                    // error.
                    switch (schemaDetails.SchemaType)
                    {
                        // Schema is empty
                        case SchemaTypes.New:
                            RegisterCallback("CreateSchema");
                            break;

                        case SchemaTypes.Views:
                            RegisterCallback("VerifySchema");
                            break;

                        // Schema is version 1.0, does not support integrity checking
                        case SchemaTypes.Upgradable:
                            // The upgrade message format receives the callback control's client id
                            // as its argument.
                            RegisterFinishedCallback(true, string.Format(StringsProvider1.GetString("/audit_dbverify_ascx..ErrorCurrentDbSchemaRequiresUpgradeFormat"), RadCallback.ClientID));
                            break;

                        case SchemaTypes.Current:
                            RegisterCallback("VerifySchema");
                            break;

                        // Existing database is not supported, check logins and backups
                        case SchemaTypes.NotSupported:
                            RegisterFinishedCallback(true, StringsProvider1.GetString("/audit_dbverify_ascx..ErrorDbNotSupported"));
                            break;

                        // No Upgrade from Version 1.2 via Installer
                        case SchemaTypes.BradaTro3SameVersion:
                            RegisterCallback("VerifySchema");
                            break;
                        // Current database schema appears corrupt
                        case SchemaTypes.Corrupted:
                            RegisterFinishedCallback(true, string.Format(StringsProvider1.GetString("/audit_dbverify_ascx..ErrorExistingDbSchemaAppearsCorruptFormat"), nouse));
                            break;
                    }
                    // The detected details are stored on the host for every schema type, including
                    // those that end the chain, so later steps and wizard pages read them.
                    hostPage.SchemaDetails = schemaDetails;
                }
                else
                {
                    RegisterFinishedCallback(true, string.Format(StringsProvider1.GetString("/audit_dbverify_ascx..ErrorGetSchemaTypeFailedFormat"), unknownError));
                }
            }
        }
        catch (Exception ex)
        {
            RegisterFinishedCallback(true, string.Format(StringsProvider1.GetString("/audit_dbverify_ascx..ErrorGetSchemaTypeFailedFormat"), ex.InnerException != null ? ex.InnerException.Message : unknownError));
        }
    }

    private void CreateSchema()
    {
        bool ret = true;
        string errMsg = string.Empty;
        SchemaDetails schemaDetails = hostPage.SchemaDetails;

        try
        {
            using (AdaCallContext yyy = AdaCallContext.Enter(false))
            using (AuditCallContext xxx = AuditCallContext.SetAuditData(Guid.NewGuid(), hostPage.SqlConfigDbo.SqlConfiguration.Database, null, hostPage.DatabaseConfig.Enabled, hostPage.AuditType))
            {
                // Creation returns the details by reference. On success the database GUID is
                // copied into DatabaseConfig before the trace is set up.
                ret = hostPage.StoreManagement.CreateSchema(connectionString, ref schemaDetails);

            }
        }
        catch (Exception ex)
        {
            // An exception is treated like a false result, so both end with the same create-schema
            // error text.
            ret = false;
        }

        if (ret == true)
        {
            hostPage.DatabaseConfig.Guid = schemaDetails.DbGuid;
            hostPage.SchemaDetails = schemaDetails;
            this.RegisterCallback("CreateTrace");
        }
        else
        {
            errMsg = string.Format(StringsProvider1.GetString("/audit_dbverify_ascx..ErrorCreateSchemaFailedFormat"), nouse);
            RegisterFinishedCallback(true, errMsg);
        }

    }

    private void VerifySchema()
    {
        bool ret = true;
        string errMsg = string.Empty;
        SchemaDetails schemaDetails = hostPage.SchemaDetails;

        try
        {
            using (AdaCallContext yyy = AdaCallContext.Enter(false))
            using (AuditCallContext xxx = AuditCallContext.SetAuditData(Guid.NewGuid(), hostPage.SqlConfigDbo.SqlConfiguration.Database, null, hostPage.DatabaseConfig.Enabled, hostPage.AuditType))
            {
                ret = hostPage.StoreManagement.VerifySchema(connectionString, ref schemaDetails, false);
                hostPage.SchemaDetails = schemaDetails;
            }
        }
        catch (Exception ex)
        {
            ret = false;
        }

        if (ret == true)
        {
            hostPage.DatabaseConfig.Guid = hostPage.SchemaDetails.DbGuid;
            this.RegisterCallback("CreateTrace");
        }
        else
        {
            // A failed verification and an exception produce the same message, with the
            // cannot-be-used text as its argument.
            errMsg = string.Format(StringsProvider1.GetString("/audit_dbverify_ascx..ErrorVerifySchemaFailedFormat"), nouse);
            RegisterFinishedCallback(true, errMsg);
        }
    }

    private void DeleteSchema()
    {
        try
        {
            using (AdaCallContext yyy = AdaCallContext.Enter(false))
            using (AuditCallContext xxx = AuditCallContext.SetAuditData(Guid.NewGuid(), hostPage.SqlConfigDbo.SqlConfiguration.Database, null, hostPage.DatabaseConfig.Enabled, hostPage.AuditType))
            {
                // After the old schema is deleted, a fresh one is created in the next step.
                if (hostPage.StoreManagement.DeleteSchema(connectionString, hostPage.SchemaDetails))
                {
                    this.RegisterCallback("CreateSchema");
                }
            }
        }
        catch (Exception ex)
        {
            this.RegisterFinishedCallback(true, string.Format(StringsProvider1.GetString("/audit_dbverify_ascx..ErrorDeleteSchemaFailedFormat"), ex.InnerException != null ? ex.InnerException.Message : unknownError));
        }
    }

    private void UpgradeSchema()
    {
        try
        {
            using (AdaCallContext yyy = AdaCallContext.Enter(false))
            using (AuditCallContext xxx = AuditCallContext.SetAuditData(Guid.NewGuid(), hostPage.SqlConfigDbo.SqlConfiguration.Database, null, hostPage.DatabaseConfig.Enabled, hostPage.AuditType))
            {
                // A successful upgrade is checked again by VerifySchema before the chain
                // continues.
                if (hostPage.StoreManagement.UpgradeSchema(connectionString, hostPage.SchemaDetails))
                {
                    this.RegisterCallback("VerifySchema");
                }
            }
        }
        catch (Exception ex)
        {
            this.RegisterFinishedCallback(true, string.Format(StringsProvider1.GetString("/audit_dbverify_ascx..ErrorUpgradeSchemaFailedFormat"), nouse));
        }
    }

    private void CreateTrace()
    {
        try
        {
            using (AdaCallContext yyy = AdaCallContext.Enter(false))
            using (AuditCallContext xxx = AuditCallContext.SetAuditData(Guid.NewGuid(), hostPage.SqlConfigDbo.SqlConfiguration.Database, null, hostPage.DatabaseConfig.Enabled, hostPage.AuditType))
            {
                // Once the audit trace is in place, the archiving login is created first if
                // CreateLogins is set. A missing value converts to false and goes straight to
                // testing that login.
                if (BradaTro.Store.AuditDataUpload.CreateAuditTrace(connectionString, hostPage.AuditType))
                {
                    if (Convert.ToBoolean(hostPage.ExtraInfo["CreateLogins"]))
                    {
                        this.RegisterCallback("CreateArchivingUser");
                    }
                    else
                    {
                        this.RegisterCallback("TestArchivingUser");
                    }
                }
                else
                {
                    this.RegisterFinishedCallback(true, string.Format(StringsProvider1.GetString("/audit_dbverify_ascx..ErrorSettingUpServerTraceFailedFormat"), unknownError));
                }
            }
        }
        catch (Exception ex)
        {
            this.RegisterFinishedCallback(true, string.Format(StringsProvider1.GetString("/audit_dbverify_ascx..ErrorSettingUpServerTraceFailedFormat"), ex.InnerException != null ? ex.InnerException.Message : unknownError));
        }
    }

    private void CreateArchivingUser()
    {
        bool ret = true;
        string errMsg = string.Empty;

        try
        {
            using (AdaCallContext yyy = AdaCallContext.Enter(false))
            using (AuditCallContext xxx = AuditCallContext.SetAuditData(Guid.NewGuid(), hostPage.SqlConfigDbo.SqlConfiguration.Database, null, hostPage.DatabaseConfig.Enabled, hostPage.AuditType))
            {
                // The archive configuration's login and password are used to create the archiving
                // user; the result decides whether the test step follows.
                ret = hostPage.StoreManagement.CreateArchivingUser(connectionString, hostPage.SchemaDetails, hostPage.SqlConfigArchive.SqlConfiguration.Login, hostPage.SqlConfigArchive.SqlConfiguration.Password);

            }
        }
        catch (Exception ex)
        {
            errMsg = string.Format(StringsProvider1.GetString("/audit_dbverify_ascx..ErrorCreateArchivingUserFailedFormat"), ex.InnerException != null ? ex.InnerException.Message : unknownError); ;
            ret = false;
        }

        if (ret == true)
        {
            RegisterCallback("TestArchivingUser");
        }
        else
        {
            RegisterFinishedCallback(true, errMsg);
        }
    }

    private void TestArchivingUser()
    {
        bool ret = true;
        string errMsg = string.Empty;

        try
        {
            using (AdaCallContext yyy = AdaCallContext.Enter(false))
            using (AuditCallContext xxx = AuditCallContext.SetAuditData(Guid.NewGuid(), hostPage.SqlConfigDbo.SqlConfiguration.Database, null, hostPage.DatabaseConfig.Enabled, hostPage.AuditType))
            {
                // The archive login is first checked for server role membership using its own
                // connection string. Only when that check returns false is the login actually
                // tested. When it returns true, the chain ends with the admin-or-owner error.
                if (!hostPage.StoreManagement.CheckServerRoleMemeber(hostPage.GetConnectionString(hostPage.SqlConfigArchive.SqlConfiguration.AuthenticationType, hostPage.SqlConfigArchive.SqlConfiguration.Login, hostPage.SqlConfigArchive.SqlConfiguration.Password, false), hostPage.SqlConfigArchive.SqlConfiguration.Login, hostPage.SchemaDetails, false))
                {
                    // The test runs inside its own audit context, nested within the outer one,
                    // with a new GUID.
                    using (AuditCallContext xxx1 = AuditCallContext.SetAuditData(Guid.NewGuid(), hostPage.SqlConfigDbo.SqlConfiguration.Database, null, hostPage.DatabaseConfig.Enabled, hostPage.AuditType))
                    {
                        ret = hostPage.StoreManagement.TestArchivingUser(HttpUtility.HtmlDecode(hostPage.GetConnectionString(hostPage.SqlConfigArchive.SqlConfiguration.AuthenticationType, hostPage.SqlConfigArchive.SqlConfiguration.Login, hostPage.SqlConfigArchive.SqlConfiguration.Password, false)), hostPage.SchemaDetails);
                    }
                }
                else
                {
                    errMsg = StringsProvider1.GetString("/audit_dbverify_ascx..ErrorTestArchivingUserFailedUserAdminOrOwner");
                    ret = false;
                }
            }
        }
        catch (Exception ex)
        {
            errMsg = string.Format(StringsProvider1.GetString("/audit_dbverify_ascx..ErrorTestArchivingUserFailedFormat"), ex.InnerException != null ? ex.InnerException.Message : unknownError); ;
            ret = false;
        }
        
        if (ret == true)
        {
            // A successful test is the only path that completes the chain without an error.
            RegisterFinishedCallback(false, String.Empty);
        }
        else
        {
            RegisterFinishedCallback(true, errMsg);
        }
    }

    #region helpers

    /// <summary>
    /// Register call back script
    /// </summary>
    /// <param name="nextevent"></param>
    private void RegisterCallback(string nextevent)
    {
        // The progress label keeps showing the working text while steps remain.
        LBL_Progress.Text = StringsProvider1.GetString("/audit_dbverify_ascx..ConfiguringAuditingDBSchemaAndCreatingRole");

        // The returned script makes the client call back with the next event name, so each step
        // runs in its own request. For example, with next event "GetSchemaType" the script is
        // MakeCallback('<client id>', 'GetSchemaType', '');.
        string service = "MakeCallback('" + RadCallback.ClientID + "', '" + nextevent + "', '');";
        RadCallback.ResponseScript = service;
    }

    /// <summary>
    /// Register final script
    /// </summary>
    /// <param name="failed"></param>
    /// <param name="errorMsg"></param>
    private void RegisterFinishedCallback(bool failed, string errorMsg)
    {
        // Success sets the client flag finished and failure sets DetectedError. The second
        // argument passed to EnableButtons is true only on success.
        if (failed == false)
        {
            LBL_Progress.Text = StringsProvider1.GetString("/audit_dbverify_ascx..AuditingDBAndRoleComplete");
            RadCallback.ResponseScript = "finished=true;";
            hostPage.EnableButtons(true, true, false);
        }
        else
        {
            LBL_Progress.Text = string.Format(StringsProvider1.GetString("/audit_dbverify_ascx..ErrorConfiguringAuditingDBSchemaAndCreatingRoleFormat"), errorMsg);
            RadCallback.ResponseScript = "DetectedError=true;";
            hostPage.EnableButtons(true, false, false);
        }
    }

    /// <summary>
    /// Start call back sequence
    /// </summary>
    /// <param name="firstevent"></param>
    private void StartCallbackSequence(string firstevent)
    {
        LBL_Progress.Text = StringsProvider1.GetString("/audit_dbverify_ascx..ConfiguringAuditingDBSchemaAndCreatingRole");

        // add the onload call the the body
        string s = "<script language=\"javascript\" type=\"text/javascript\">UpdateProg(); MakeCallback('" + RadCallback.ClientID + "', '" + firstevent + "', '');</script>\r\n";
        // The fixed type and key "startjs" allow only one such script per page, so a second call
        // in the same request would not add another.
        Page.ClientScript.RegisterStartupScript(typeof(string), "startjs", s);
    }

    
    #endregion
}
