/*
 * Runs one wizard step that moves audit trace data into the database through a chain of server
 * callbacks. DisplayPage builds the connection string from the host's SQL settings and registers a
 * startup script that fires the first callback, CheckConnection. RadCallback_Callback dispatches
 * each callback by name. On success, each step names the next one through RegisterCallback, giving
 * CheckConnection, StopTraces, LoadData, then UpdateData. Any failure, or the end of UpdateData,
 * goes to RegisterFinishedCallback, which stops the chain and reports the result to the client.
 */
using System;

public partial class Pages_audit_load : System.Web.UI.UserControl, IAuditWizardPage
{
    /// <summary>
    /// Set in DisplayPage and read by every callback step.
    /// </summary>
    private string connectionString = string.Empty;
    private IAuditHostPage hostPage;
    /// <summary>
    /// Filled only on the first, non-postback load. On postbacks, including callbacks, it keeps its
    /// empty initial value.
    /// </summary>
    private string unknownError = string.Empty;

    #region IAuditWizardPage Members

    /// <summary>
    /// Initializes page
    /// </summary>
    /// <param name="host">Reference to host page</param>
    public void InitPage(IAuditHostPage host)
    {
        hostPage = host;
    }

    /// <summary>
    /// Initializes page. Called every time page is displayed
    /// </summary>
    public void DisplayPage()
    {
        //prepare connection string
        connectionString = hostPage.GetConnectionString(hostPage.SqlConfigDbo.SqlConfiguration.AuthenticationType,
            hostPage.SqlConfigDbo.SqlConfiguration.Login, hostPage.SqlConfigDbo.SqlConfiguration.Password, false);

        // The chain starts only when the form has no ctrlid value and the postback target is not
        // btnFinish. On other postbacks, only the connection string is rebuilt.
        if (Request.Form["ctrlid"] == null && !Request.Form["__EVENTTARGET"].Equals("btnFinish",
            StringComparison.InvariantCultureIgnoreCase))
            StartCallbackSequence("CheckConnection");
    }

    /// <summary>
    /// Validates information entered on pate
    /// </summary>
    /// <returns>Returns true if information is valid. False if invalid.</returns>
    public bool ValidatePage()
    {
        return true;
    }

    /// <summary>
    /// Called when page is navigated away
    /// </summary>
    public void PersistData()
    {
    }

    #endregion

    #region User specific custom functions

    /// <summary>
    /// Check connection to database
    /// </summary>
    private void CheckConnection()
    {
        try
        {
            using (BradaTro.Ada.Security.AdaCallContext.Enter(false))
            {
                //Test db connection
                if (hostPage.StoreManagement.CheckConnection(connectionString, hostPage.SchemaDetails) == true)
                    RegisterCallback("StopTraces");
                else
                    RegisterFinishedCallback(true, string.Format(StringsProvider1.GetString("/audit_load_ascx..ErrorCheckConnectionFailedFormat"), unknownError));
            }
        }
        catch (Exception ex)
        {
            // The error text uses the inner exception's message when there is one, otherwise the
            // unknownError text.
            RegisterFinishedCallback(true, string.Format(StringsProvider1.GetString("/audit_load_ascx..ErrorCheckConnectionFailedFormat"), ex.InnerException != null ? ex.InnerException.Message : unknownError));
        }
    }

    /// <summary>
    /// Load contents of trace file
    /// </summary>
    private void LoadData()
    {
        // Get file name & path and load them into the database
        bool fileLoaded = false;
        string errString = string.Empty;

        using (BradaTro.Ada.Security.AdaCallContext.Enter(false))
        {
            try
            {
                // The upload runs inside an audit context tagged with a fresh GUID and the host's
                // enabled flag and audit type.
                using (Store.Audit.AuditCallContext.SetAuditData(
                    Guid.NewGuid(),
                    null,
                    null,
                    hostPage.DatabaseConfig.Enabled,
                    hostPage.AuditType
                    ))
                {
                    //Do work
                    fileLoaded = BradaTro.Store.AuditDataUpload.LoadTraceFile(connectionString, true,
                        hostPage.AuditType);
                }
            }
            catch (Exception ex)
            {
                // The exception's Message is compared, ignoring case, with the names of two
                // AuditError values to choose between the trace-start and trace-load error texts.
                if (ex.Message.Equals(BradaTro.Exceptions.AuditError.InvalidTracePath.ToString(), StringComparison.InvariantCultureIgnoreCase)
                    || ex.Message.Equals(BradaTro.Exceptions.AuditError.TraceFailed.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    errString = string.Format(StringsProvider1.GetString("/audit_load_ascx..ErrorStartServerTraceFailedFormat"), ex.InnerException != null ? ex.InnerException.Message : unknownError);
                else
                    errString = string.Format(StringsProvider1.GetString("/audit_load_ascx..ErrorStartLoadTraceDataFailedFormat"), ex.InnerException != null ? ex.InnerException.Message : unknownError);
            }
        }

        // A failed load, whether it threw or returned false, ends the chain. When it returned
        // false without throwing, errString is empty.
        if (fileLoaded)
            RegisterCallback("UpdateData");
        else
            RegisterFinishedCallback(true, errString);
    }


    /// <summary>
    /// Update some tables from trace data and update error message data
    /// </summary>
    private void UpdateData()
    {
        bool fileUpdated = false;
        string errString = string.Empty;

        using (BradaTro.Ada.Security.AdaCallContext.Enter(false))
        {
            try
            {
                fileUpdated = BradaTro.Store.AuditDataUpload.UpdateTraceData(connectionString, hostPage.AuditType);
            }
            catch (Exception ex)
            {
                errString = string.Format(StringsProvider1.GetString("/audit_load_ascx..ErrorStartUpdateTraceDataFailedFormat"), ex.InnerException != null ? ex.InnerException.Message : unknownError);
            }
        }

        // Passes failed as the inverse of the update result. A false result without an exception
        // reports failure with an empty message.
        RegisterFinishedCallback(!fileUpdated, errString);
    }

    /// <summary>
    /// Stop all traces and reenable the trace running on Instance
    /// </summary>
    private void StopTraces()
    {
        try
        {
            using (BradaTro.Ada.Security.AdaCallContext.Enter(false))
            {
                // When auditing is disabled, traces are neither stopped nor re-enabled, and the
                // chain goes straight to LoadData.
                if (hostPage.DatabaseConfig.Enabled)
                {
                    using (Store.Audit.AuditCallContext.SetAuditData(
                        Guid.NewGuid(),
                        null,
                        null,
                        hostPage.DatabaseConfig.Enabled,
                        hostPage.AuditType
                        ))
                    {
                        //stop traces if auditing enabled
                        if (BradaTro.Store.AuditDataUpload.StopTraces(connectionString, hostPage.AuditType))
                        {
                            using (Store.Audit.AuditCallContext.SetAuditData(
                                Guid.NewGuid(),
                                null,
                                null,
                                hostPage.DatabaseConfig.Enabled,
                                hostPage.AuditType
                                ))
                            {
                                // Tracing is re-enabled only after StopTraces returns true, under
                                // its own audit context with another fresh GUID.
                                BradaTro.Store.AuditDataUpload.EnableTrace(connectionString, hostPage.AuditType);
                            }
                        }
                    }
                }
                RegisterCallback("LoadData");
            }
        }
        catch (Exception ex)
        {
            RegisterFinishedCallback(true, string.Format(StringsProvider1.GetString("/audit_load_ascx..ErrorStopServerTracesFailedFormat"), ex.InnerException != null ? ex.InnerException.Message : unknownError));
        }
    }

    /// <summary>
    /// Register next action
    /// </summary>
    /// <param name="nextevent">Command name to execute during next callback</param>
    private void RegisterCallback(string nextevent)
    {
        LBL_Progress.Text = StringsProvider1.GetString("/audit_load_ascx..LoadingTraceData");
        string strJS = "MakeCallback('" + RadCallback.ClientID + "', '" + nextevent + "', '');";
        // The response script makes the client issue the next callback with this event name, which
        // RadCallback_Callback then dispatches.
        RadCallback.ResponseScript = strJS;
    }

    private void RegisterFinishedCallback(bool failed, string errorMsg)
    {
        if (!failed)
        {
            LBL_Progress.Text = StringsProvider1.GetString("/audit_load_ascx..TraceDataUploadComplete");
            RadCallback.ResponseScript = "finished=true;";
        }
        else
        {
            RadCallback.ResponseScript = "DetectedError=true;";
            // On failure the message is appended to the progress text after a <br>, so earlier
            // text stays visible.
            LBL_Progress.Text += "<br>" + errorMsg;
        }

        // The host's buttons are reset the same way on success and on failure.
        hostPage.EnableButtons(false, false, true);
    }

    private void StartCallbackSequence(string firstevent)
    {
        LBL_Progress.Text = StringsProvider1.GetString("/audit_load_ascx..LoadingTraceData");
        string strJS = "<script language=\"javascript\" type=\"text/javascript\">" +
            "UpdateProg(); MakeCallback('" + RadCallback.ClientID + "', '" + firstevent + "', '');</script>\r\n";
        // The first step is started by a startup script during the page render. Later steps are
        // started through RadCallback.ResponseScript.
        Page.ClientScript.RegisterStartupScript(typeof(string), "startjs", strJS);
    }
    #endregion


    protected override void OnInit(EventArgs e)
    {
        ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
        base.OnInit(e);
    }

    /// <summary>
    /// Event names not listed here are ignored, and no response script is set for them.
    /// </summary>
    protected void RadCallback_Callback(object sender, Telerik.WebControls.CallbackEventArgs args)
    {
        // Check what command to execute...
        switch (args.CallbackEvent)
        {
            case "CheckConnection":
                CheckConnection();
                break;
            case "LoadData":
                LoadData();
                break;
            case "StopTraces":
                StopTraces();
                break;
            case "UpdateData":
                UpdateData();
                break;
        }
    }
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!this.Page.IsPostBack)
        {
            // Get unknown error string
            unknownError = StringsProvider1.GetString("/audit_load_ascx..UnknownError");
        }
    }
}
