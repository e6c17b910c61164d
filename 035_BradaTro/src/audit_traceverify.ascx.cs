/*
 * Runs the audit wizard step that stops server traces or sets them up, doing the database work in
 * an asynchronous RadCallback round trip rather than during the normal page render. DisplayPage
 * builds the connection string from the host page's SQL settings and, on a plain display,
 * registers a startup script that fires the "EnableTrace" callback. RadCallback_Callback routes
 * that event to EnableTrace, which calls the AuditDataUpload routines and passes its outcome to
 * RegisterFinishedCallback; that method updates the progress label, the client script flags and
 * the host's buttons. InitPage must run before DisplayPage or the callback, because every step
 * reads hostPage. The "delete" query-string flag chooses between only stopping traces and
 * configuring them for the stores held in session.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;

using BradaTro.Store;
using Store.Audit;

using LANDETRO.Common.Web.Localization;
using Telerik.WebControls;
using Ad = BradaTro.Ada;

/// <summary>
/// Implements IAuditWizardPage, so the host wizard drives it through InitPage, DisplayPage,
/// ValidatePage and PersistData; the real work happens in the callback, not in those wizard
/// methods.
/// </summary>
public class Pages_audit_traceverfiy : System.Web.UI.UserControl, IAuditWizardPage
{
    #region Form variables

    /// <summary>
    /// Its ClientID is embedded in the generated MakeCallback script, and its ResponseScript is
    /// what the browser runs when a callback returns.
    /// </summary>
    protected RadCallback RadCallback1;
    protected Label LBL_Progress2;
    protected StringsProvider StringsProvider1;

    /// <summary>
    /// Filled by DisplayPage and passed to every AuditDataUpload call in EnableTrace; being a plain
    /// field, it is empty unless DisplayPage ran earlier in the same request.
    /// </summary>
    private string connectionString = string.Empty;
    /// <summary>
    /// Loaded in Page_Load only when the request is not a postback; EnableTrace's catch uses it
    /// when the exception has no inner exception.
    /// </summary>
    private string unknownError = string.Empty;
    private IAuditHostPage hostPage;

    #endregion

    #region OnInit()

    /// <summary>
    /// Initializes the localization provider before base.OnInit, so its strings can be read by
    /// Page_Load and the handlers that run after it.
    /// </summary>
    protected override void OnInit( EventArgs e )
    {
        // Required for LANDETRO WebLocalization Module:
        ((System.ComponentModel.ISupportInitialize)StringsProvider1).BeginInit();
        ((System.ComponentModel.ISupportInitialize)StringsProvider1).EndInit();

        base.OnInit( e );

        return;
    }
    #endregion

    #region Page_Load()

    protected void Page_Load( object sender, EventArgs e )
    {
        if ( !Page.IsPostBack )
        {
            this.unknownError = this.StringsProvider1.GetString( "/audit_dbverify_ascx..UnknownError" );
        }

        return;
    }
    #endregion

    #region RadCallback_Callback()

    /// <summary>
    /// Only the "EnableTrace" event name is handled; any other name does nothing and leaves
    /// ResponseScript unset.
    /// </summary>
    protected void RadCallback_Callback( Object sender, CallbackEventArgs args )
    {
        switch ( args.CallbackEvent )
        {
            case "EnableTrace":
                EnableTrace();
                break;
        }

        return;
    }

    #endregion

    #region Wizard Page Functions

    #region InitPage()


    public void InitPage( IAuditHostPage host )
    {
        hostPage = host;
    }
    #endregion

    #region DisplayPage()

    public void DisplayPage()
    {
        // The host builds the string from the configured authentication type, login and password,
        // and the result is HTML-decoded before it is kept for the trace calls.
        this.connectionString = HttpUtility.HtmlDecode( hostPage.GetConnectionString( hostPage.SqlConfigDbo.SqlConfiguration.AuthenticationType,
                                                                                     hostPage.SqlConfigDbo.SqlConfiguration.Login,
                                                                                     hostPage.SqlConfigDbo.SqlConfiguration.Password,
                                                                                     false ) );

        // Check to see if we're showing, or if we're clicking next/prev
        if ( ( Request.Form["ctrlid"] == null ) && ( !Request.Form["__EVENTTARGET"].Equals( "btnFinish", StringComparison.InvariantCultureIgnoreCase ) ) )
        {
            // Runs only on a plain display: no "ctrlid" form field, and a postback not raised by
            // btnFinish. Other postbacks skip it, so the traces are not set up a second time.
            StartCallbackSequence( "EnableTrace" );
        }

    }
    #endregion

    #region ValidatePage()

    /// <summary>
    /// Always accepts; failures are reported through the callback script and the host's button
    /// state instead.
    /// </summary>
    public bool ValidatePage()
    {
        return ( true );
    }
    #endregion

    #region PersistData()

    /// <summary>
    /// Nothing is stored here; EnableTrace applies its changes to the server directly.
    /// </summary>
    public void PersistData()
    {
    }
    #endregion


    #region EnableTrace()
    /// <summary>
    /// Set up the server traces for auditing, or stop them when deleting,
    /// and report the result to the client.
    /// </summary>
    private void EnableTrace()
    {
        // Set when a store's archive or browse login is found to be a server-role member; it ends
        // the store loop and skips all trace setup.
        bool deletedMarkedStoreFound = false;
        // Starts true, so a run with nothing to do, such as delete mode with database auditing
        // disabled, reports success.
        bool parseSuccessful = true;
        // Stays empty when an upload call just returns false, so the failure display then appends
        // only a line break.
        string errorMsg = string.Empty;

        try
        {
            // All database work runs inside this call context, which is disposed before the result
            // is reported.
            using ( Ad.Security.AdaCallContext ad = Ad.Security.AdaCallContext.Enter( false ) )
            {
                // Convert.ToBoolean returns false for a missing query value, so only an explicit
                // true value takes the stop path. Other non-boolean text throws FormatException,
                // which the catch below turns into a failure.
                if ( Convert.ToBoolean( Request.QueryString["delete"] ) )
                {
                    // With database auditing disabled, delete mode does nothing and the result
                    // stays successful.
                    if ( hostPage.DatabaseConfig.Enabled == true )
                    {
                        // Each upload call gets its own audit context with a fresh Guid; this one
                        // carries the host's current trace flag.
                        using ( AuditCallContext.SetAuditData( Guid.NewGuid(), null, null, hostPage.TraceEnabled, hostPage.AuditType ) )
                        {
                            // The traces are stopped first. Only if that succeeds is EnableTrace
                            // called, inside a context whose trace flag is false.
                            if ( BradaTro.Store.AuditDataUpload.StopTraces( this.connectionString, hostPage.AuditType ) )
                            {
                                using ( AuditCallContext.SetAuditData( Guid.NewGuid(), null, null, false, hostPage.AuditType ) )
                                {
                                    parseSuccessful = BradaTro.Store.AuditDataUpload.EnableTrace( connectionString, hostPage.AuditType );
                                }
                            }
                            else
                            {
                                parseSuccessful = false;
                            }
                        }
                    }
                }
                else
                {
                    // Collects the session stores that pass the role check, plus the configuration
                    // database added below, for SetBradaTroAuditData.
                    List<ArchiveStore> aStores = new List<ArchiveStore>();
                    // With no stores in session, the list ends up holding only the configuration
                    // database.
                    if ( Session["AuditStores"] != null )
                    {
                        List<ArchiveStore> stores = ( List<ArchiveStore> ) Session["AuditStores"];

                        // Check that no store user is a member of a server role.
                        string archiveUsers = string.Empty;
                        string browseUsers = string.Empty;

                        foreach ( ArchiveStore store in stores )
                        {
                            // Builds a connection config XML for the store's archive login. Each
                            // value is escaped, so characters such as < or & in a password keep
                            // the XML well formed. The result is null when the store has no
                            // archive user.
                            archiveUsers = ( !string.IsNullOrEmpty( store.ArcUser ) ) ? string.Format( @"<Config xmlns=""http://www.landetro.com/bradatro""><SqlDatabase><Server>{0}</Server><DB>{1}</DB><Login>{2}</Login><Password>{3}</Password><AuthenticationType>{4}</AuthenticationType></SqlDatabase></Config>", System.Security.SecurityElement.Escape( this.hostPage.SqlConfigDbo.SqlConfiguration.Server ), System.Security.SecurityElement.Escape( store.DbName ), System.Security.SecurityElement.Escape( store.ArcUser ), System.Security.SecurityElement.Escape( store.ArcPassword ), SqlAuthentication.SqlServer ) : null;
                            // The same config is built for the browse login, or null when the
                            // store has none.
                            browseUsers = ( !string.IsNullOrEmpty( store.BrowseUser ) ) ? string.Format( @"<Config xmlns=""http://www.landetro.com/bradatro""><SqlDatabase><Server>{0}</Server><DB>{1}</DB><Login>{2}</Login><Password>{3}</Password><AuthenticationType>{4}</AuthenticationType></SqlDatabase></Config>", System.Security.SecurityElement.Escape( this.hostPage.SqlConfigDbo.SqlConfiguration.Server ), System.Security.SecurityElement.Escape( store.DbName ), System.Security.SecurityElement.Escape( store.BrowseUser ), System.Security.SecurityElement.Escape( store.BrowsePassword ), SqlAuthentication.SqlServer ) : null;

                            using ( AuditCallContext.SetAuditData( Guid.NewGuid(), null, null, hostPage.TraceEnabled, this.hostPage.AuditType ) )
                            {
                                // The || short-circuits, so the browse login is checked only when
                                // the archive login is absent or is not a role member.
                                if ( ( !string.IsNullOrEmpty( archiveUsers ) && this.hostPage.StoreManagement.CheckServerRoleMemeber( archiveUsers, store.ArcUser, this.hostPage.SchemaDetails, false ) ) ||
                                     ( !string.IsNullOrEmpty( browseUsers ) && this.hostPage.StoreManagement.CheckServerRoleMemeber( browseUsers, store.BrowseUser, this.hostPage.SchemaDetails, false ) ) )
                                {
                                    // The first offending store ends the scan; stores after it are
                                    // never checked, and the warning names this store.
                                    deletedMarkedStoreFound = true;
                                    errorMsg = string.Format( this.StringsProvider1.GetString( "/audit_traceverify_ascx..WarningTraceSetupCannotContinueFormat" ), store.StoreName );
                                    break;
                                }
                            }

                            // Add store to an array so we persist the results.
                            aStores.Add( store );
                        }
                    }

                    // Add the configuration database to the list of stores.
                    if ( !deletedMarkedStoreFound )
                    {
                        // The configuration database is appended with the database name from
                        // SqlConfigDbo, the login from SqlConfigArchive, and its final flag set to
                        // true.
                        aStores.Add( new ArchiveStore( string.Empty, hostPage.SqlConfigDbo.SqlConfiguration.Database,
                                                       string.Empty, hostPage.SqlConfigArchive.SqlConfiguration.Login,
                                                       null, null, null, true ) );

                        // If we're enabling the DB, we need to do apply db traces.
                        if ( hostPage.DatabaseConfig.Enabled == true )
                        {
                            using ( AuditCallContext.SetAuditData( Guid.NewGuid(), null, null, hostPage.TraceEnabled, hostPage.AuditType ) )
                            {
                                // SetTracePath runs only after SetBradaTroAuditData succeeds; a
                                // false from either leaves parseSuccessful false and skips the
                                // stop and restart below.
                                if ( BradaTro.Store.AuditDataUpload.SetBradaTroAuditData( connectionString, aStores, hostPage.AuditType ) )
                                {
                                    parseSuccessful = BradaTro.Store.AuditDataUpload.SetTracePath( connectionString,
                                                                                               hostPage.DatabaseConfig.TracePath, hostPage.AuditType );
                                }
                                else
                                {
                                    parseSuccessful = false;
                                }
                            }
                        }

                        // When database auditing is disabled, the block above is skipped and
                        // parseSuccessful is still true, so traces are still stopped and
                        // EnableTrace is still called.
                        if ( parseSuccessful == true )
                        {
                            // Running traces are stopped only if the host reports tracing enabled;
                            // the restart below depends on that stop succeeding.
                            if ( hostPage.TraceEnabled == true )
                            {
                                using ( AuditCallContext.SetAuditData( Guid.NewGuid(), null, null, hostPage.TraceEnabled, hostPage.AuditType ) )
                                {
                                    parseSuccessful = BradaTro.Store.AuditDataUpload.StopTraces( connectionString, hostPage.AuditType );
                                }
                            }

                            if ( parseSuccessful == true )
                            {
                                // The context's trace flag is the database Enabled setting, so
                                // with auditing off this call runs with the flag false.
                                using ( AuditCallContext.SetAuditData( Guid.NewGuid(), null, null, hostPage.DatabaseConfig.Enabled, hostPage.AuditType ) )
                                {
                                    parseSuccessful = BradaTro.Store.AuditDataUpload.EnableTrace( connectionString, hostPage.AuditType );
                                }
                            }
                        }
                    }
                    else
                    {
                        // A store in a server role blocks the whole setup; errorMsg already names
                        // that store.
                        parseSuccessful = false;
                    }
                }
            }
        }
        catch ( Exception ex )
        {
            // Any exception inside the try, including a failed session cast or host lookup, counts
            // as failure. The message uses the inner exception's text when one exists, and
            // unknownError otherwise.
            parseSuccessful = false;
            errorMsg = string.Format( this.StringsProvider1.GetString( "/audit_traceverify_ascx..ErrorStartServerFailedFormat" ),
                                      (ex.InnerException != null ? ex.InnerException.Message : this.unknownError) );
        }

        // Reached on every path after the context is disposed, so the client always receives
        // either the finished script or the error script.
        RegisterFinishedCallback( !parseSuccessful, errorMsg );
    }
    #endregion

    #region StartCallbackSequence()
    /// <summary>
    /// Used on the initial display: it sets the progress label and registers a startup script, so
    /// the browser fires the first callback once the page loads, and EnableTrace then runs in that
    /// callback's request.
    /// </summary>
    private void StartCallbackSequence( string firstevent )
    {
        if ( Convert.ToBoolean( Request.QueryString["delete"] ) == true )
        {
            LBL_Progress2.Text = StringsProvider1.GetString( "/audit_traceverify_ascx..StoppingServerTraces" );
        }
        else
        {
            // Without delete, the wording follows whether database auditing is enabled, matching
            // the branches in EnableTrace.
            LBL_Progress2.Text = ( hostPage.DatabaseConfig.Enabled == true ) ? StringsProvider1.GetString( "/audit_traceverify_ascx..SettingUpTraces" ) : StringsProvider1.GetString( "/audit_traceverify_ascx..StoppingServerTraces" );
        }

        string script = "<script language=\"javascript\" type=\"text/javascript\">" +
                        "MakeCallback('" + RadCallback1.ClientID + "', '" + firstevent + "', '');" +
                        "</script>\r\n";
        // Registering under type string with the fixed key "startjs" means the script is emitted
        // at most once per page, however often this runs.
        Page.ClientScript.RegisterStartupScript( typeof( string ), "startjs", script );
    }
    #endregion

    #region RegisterCallback()
    /// <summary>
    /// Sets the same progress label as StartCallbackSequence, but puts the MakeCallback call in
    /// ResponseScript, which the browser runs when the current callback returns, so the next event
    /// is chained.
    /// </summary>
    private void RegisterCallback( string nextevent )
    {
        if ( Convert.ToBoolean( Request.QueryString["delete"] ) == true )
        {
            LBL_Progress2.Text = StringsProvider1.GetString( "/audit_traceverify_ascx..StoppingServerTraces" );
        }
        else
        {
            LBL_Progress2.Text = ( hostPage.DatabaseConfig.Enabled == true ) ? StringsProvider1.GetString( "/audit_traceverify_ascx..SettingUpTraces" ) : StringsProvider1.GetString( "/audit_traceverify_ascx..StoppingServerTraces" );
        }

        string script = "MakeCallback('" + RadCallback1.ClientID + "', '" + nextevent + "', '');";
        RadCallback1.ResponseScript = script;
    }
    #endregion

    #region RegisterFinishedCallback()
    /// <summary>
    /// On success it sets the client flag finished and focuses Next. On failure it sets
    /// DetectedError, focuses Previous and appends the message under the progress text.
    /// </summary>
    private void RegisterFinishedCallback( bool failed, string errorMsg )
    {
        if ( !failed )
        {
            RadCallback1.ResponseScript = "finished=true;document.getElementById('btnNext').focus();";

            if ( Convert.ToBoolean( Request.QueryString["delete"] ) == true )
            {
                LBL_Progress2.Text = StringsProvider1.GetString( "/audit_traceverify_ascx..ServerTracesHaveBeenStopped" );
                // In delete mode, EnableButtons gets (false, false, true) on both success and
                // failure.
                hostPage.EnableButtons( false, false, true );
            }
            else
            {
                LBL_Progress2.Text = ( hostPage.DatabaseConfig.Enabled == true ) ? StringsProvider1.GetString( "/audit_traceverify_ascx..ServerTracesRunning" ) : StringsProvider1.GetString( "/audit_traceverify_ascx..ServerTracesNotRunning" );
                // Success without delete passes (true, true, false); the failure branch below
                // passes (true, false, false), differing only in the second flag.
                hostPage.EnableButtons( true, true, false );
            }
        }
        else
        {
            // Appends rather than replaces, so the error appears below whatever text the label
            // already holds.
            LBL_Progress2.Text += "<br>" + errorMsg;
            RadCallback1.ResponseScript = "DetectedError=true;document.getElementById('btnPrev').focus();";

            if ( Convert.ToBoolean( Request.QueryString["delete"] ) == true )
            {
                hostPage.EnableButtons( false, false, true );
            }
            else
            {
                hostPage.EnableButtons( true, false, false );
            }
        }
    }
    #endregion
    #endregion
}
