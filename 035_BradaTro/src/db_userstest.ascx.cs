/*
 * A wizard page that creates and then tests the archiving and browsing database logins through a
 * chain of Telerik RadCallback requests. DisplayPage picks the first step from the dbType query
 * value and the CreateLogins flag, then emits a startup script that fires it. Each step handler
 * then either sets the callback's response script to fire the next step, or ends the chain through
 * RegisterFinishedCallback, which updates the progress label, sets a client flag and enables the
 * host's buttons. The full order is create archiving, create browsing, test archiving, test
 * browsing, with the archiving steps skipped for bradatro3. Every store call runs inside a call
 * context and an audit context from SetAuditContext.
 */
using System;
using System.Web;
using System.Collections.Generic;
using System.ComponentModel;

using BradaTro.Ada.Security;
using Store.Audit;
using Telerik.WebControls;
using System.Web.UI.WebControls;

using LANDETRO.Common.Web.Localization;

using BradaTro.CS;

public class Pages_db_userstest : System.Web.UI.UserControl, IDatabaseWizardPage {
    protected override void OnInit(EventArgs e) {
        ((ISupportInitialize)StringsProvider1).BeginInit();
        ((ISupportInitialize)StringsProvider1).EndInit();
        base.OnInit(e);
    }


    /// <summary>
    /// Set by InitPage. Every other member reads configuration, connection building and store
    /// management through it, so InitPage must run first.
    /// </summary>
    private IDatabaseHostPage hostPage;

    protected RadCallback RadCallback1;
    protected Label LBL_Progress2;
    protected StringsProvider StringsProvider1;

	/// <summary>
	/// Built from the SqlConfigDbo credentials in DisplayPage and used by the two create steps.
	/// </summary>
	private string connectionString = string.Empty;

    protected void Page_Load(object sender, EventArgs e) {
    }

    protected void RadCallback_Callback(object sender, CallbackEventArgs args) {

        // Event names match those passed to StartCallbackSequence and RegisterCallback; an unknown
        // name does nothing.
        switch (args.CallbackEvent) {
            case "CreateArchivingUser":
                CreateArchivingUser();
                break;
            case "CreateBrowsingUser":
                CreateBrowsingUser();
                break;
            case "TestArchivingUser":
                TestArchivingUser();
                break;
            case "TestBrowsingUser":
                TestBrowsingUser();
                break;
        }
    }
	
    #region IDatabaseWizardPage Members

	public void InitPage(IDatabaseHostPage host) {
		hostPage = host;
		
	}

	public void DisplayPage() {
		connectionString = HttpUtility.HtmlDecode(hostPage.GetConnectionString(hostPage.SqlConfigDbo.SqlConfiguration.AuthenticationType, hostPage.SqlConfigDbo.SqlConfiguration.Login, hostPage.SqlConfigDbo.SqlConfiguration.Password, false));

        // The sequence starts only when the posted form has no ctrlid field.
        if (Request.Form["ctrlid"] == null)
        {

            // Expects dbType in the query string. If dbType is not bradatro3 and CreateLogins is
            // true, the chain starts at CreateArchivingUser; bradatro3 with CreateLogins true
            // starts at CreateBrowsingUser. With CreateLogins false only the tests run, starting
            // with the archiving test unless the type is bradatro3.
            if (!Request.QueryString["dbType"].Equals("bradatro3", StringComparison.InvariantCultureIgnoreCase) && Convert.ToBoolean(hostPage.ExtraInfo["CreateLogins"]))
            {
                StartCallbackSequence("CreateArchivingUser");
            }
            else
            {
                if (Convert.ToBoolean(hostPage.ExtraInfo["CreateLogins"]))
                {
                    StartCallbackSequence("CreateBrowsingUser");
                }
                else
                {
                    if (!Request.QueryString["dbType"].Equals("bradatro3", StringComparison.InvariantCultureIgnoreCase))
                    {
                        StartCallbackSequence("TestArchivingUser");
                    }
                    else
                    {
                        StartCallbackSequence("TestBrowsingUser");
                    }
                }
            }
        }
    }

	/// <summary>
	/// Always passes; the wizard's buttons are instead driven through EnableButtons when the chain
	/// finishes.
	/// </summary>
	public bool ValidatePage() {
		return true;
	}

    void  IDatabaseWizardPage.PersistData() {}

	#endregion

    private void CreateArchivingUser()
    {
        bool ret = true;

        string errMessage = string.Empty;

        try
        {
            using (AdaCallContext ctx = AdaCallContext.Enter(false))
            {
                using (AuditCallContext auditCtx = SetAuditContext())
                {
                    // The archiving login and password are created through the SqlConfigDbo
                    // connection string.
                    ret = hostPage.StoreManagement.CreateArchivingUser(connectionString, hostPage.SchemaDetails, hostPage.SqlConfigArchive.SqlConfiguration.Login, hostPage.SqlConfigArchive.SqlConfiguration.Password);
                }
            }
        }
        catch (Exception ex)
        {
            // Only the inner exception's message reaches the user; without an inner exception the
            // unknown-error text is used and the outer message is dropped.
            errMessage = string.Format(StringsProvider1.GetString("/db_userstest_ascx..CreatingArchivingUserFailed"),
                                        ex.InnerException != null ? ex.InnerException.Message : StringsProvider1.GetString("/db_userstest_ascx..ErrorUnknownError"));
            ret = false;
        }
        if (ret)
        {
            if (Convert.ToBoolean(hostPage.ExtraInfo["CreateLogins"]))
            {
                RegisterCallback("CreateBrowsingUser");
            }
        }
        else
        {
            // On failure the chain stops here, with the error added to the progress label.
            RegisterFinishedCallback(true, errMessage);
        }
    }

    private void CreateBrowsingUser()
    {
        bool ret = true;

        string errMessage = string.Empty;

        try
        {
            using (AdaCallContext ctx = AdaCallContext.Enter(false))
            {
                using (AuditCallContext auditCtx = SetAuditContext())
                {
                    ret = hostPage.StoreManagement.CreateBrowsingUser(connectionString, hostPage.SchemaDetails, hostPage.SqlConfigBrowse.SqlConfiguration.Login, hostPage.SqlConfigBrowse.SqlConfiguration.Password);
                }
            }
        }
        catch (Exception ex)
        {
            errMessage = string.Format(StringsProvider1.GetString("/db_userstest_ascx..ErrorCreateBrowsingUserFailed"),
                                        ex.InnerException != null ? ex.InnerException.Message : StringsProvider1.GetString("/db_userstest_ascx..ErrorUnknownError"));
            ret = false;
        }
        if (ret)
        {
            // Once both logins exist, non-bradatro3 databases go on to test the archiving login,
            // while bradatro3 goes straight to the browsing login.
            if (!Request.QueryString["dbType"].Equals("bradatro3", StringComparison.InvariantCultureIgnoreCase))
            {
                RegisterCallback("TestArchivingUser");
            }
            else
            {
                RegisterCallback("TestBrowsingUser");
            }
        }
        else
        {
            RegisterFinishedCallback(true, errMessage);
        }
    }

    private void TestArchivingUser()
    {
        bool ret = true;

        string errMessage = string.Empty;

        try
        {
            // The test connects with the archiving login's own credentials, not the SqlConfigDbo
            // ones.
            string adbconnection = HttpUtility.HtmlDecode(hostPage.GetConnectionString(hostPage.SqlConfigArchive.SqlConfiguration.AuthenticationType, hostPage.SqlConfigArchive.SqlConfiguration.Login, hostPage.SqlConfigArchive.SqlConfiguration.Password, false));

            using (AdaCallContext ctx = AdaCallContext.Enter(false))
            {
                using (AuditCallContext auditCtx = SetAuditContext())
                {
                    // If CheckServerRoleMemeber reports the login as a member, the step fails with
                    // the admin-or-owner message and the test never runs; otherwise the test runs
                    // in a second, nested audit context.
                    if (!hostPage.StoreManagement.CheckServerRoleMemeber(adbconnection, hostPage.SqlConfigArchive.SqlConfiguration.Login, hostPage.SchemaDetails, false))
                    {
                        using (AuditCallContext auditCtx2 = SetAuditContext())
                        {
                            ret = hostPage.StoreManagement.TestArchivingUser(adbconnection,hostPage.SchemaDetails);
                        }
                    }
                    else
                    {
                        errMessage = StringsProvider1.GetString("/db_userstest_ascx..ErrorTestUserFailedUserAdminOrOwner");
                        ret = false;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            errMessage = string.Format(StringsProvider1.GetString("/db_userstest_ascx..ErrorTestArchivingUserFailed"),
                                        ex.InnerException != null ? ex.InnerException.Message : StringsProvider1.GetString("/db_userstest_ascx..ErrorUnknownError"));
            ret = false;
        }
        if (ret)
        {
            RegisterCallback("TestBrowsingUser");
        }
        else
        {
            RegisterFinishedCallback(true, errMessage);
        }
    }

    private void TestBrowsingUser()
    {
        bool ret = true;

        string errMessage = string.Empty;

        try
        {
            string adbconnection = HttpUtility.HtmlDecode(hostPage.GetConnectionString(hostPage.SqlConfigBrowse.SqlConfiguration.AuthenticationType, hostPage.SqlConfigBrowse.SqlConfiguration.Login, hostPage.SqlConfigBrowse.SqlConfiguration.Password, false));

            using (AdaCallContext ctx = AdaCallContext.Enter(false))
            {
                using (AuditCallContext auditCtx = SetAuditContext())
                {
                    if (!hostPage.StoreManagement.CheckServerRoleMemeber(adbconnection, hostPage.SqlConfigBrowse.SqlConfiguration.Login, hostPage.SchemaDetails, false))
                    {
                        using (AuditCallContext auditCtx2 = SetAuditContext())
                        {
                            ret = hostPage.StoreManagement.TestBrowsingUser(adbconnection,hostPage.SchemaDetails);
                        }
                    }
                    else
                    {
                        errMessage = StringsProvider1.GetString("/db_userstest_ascx..ErrorTestBrowsingUserFailedUserAdminOrOwner");
                        ret = false;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            errMessage = string.Format(StringsProvider1.GetString("/db_userstest_ascx..ErrorTestBrowsingUserFailed"),
                                        ex.InnerException != null ? ex.InnerException.Message : StringsProvider1.GetString("/db_userstest_ascx..ErrorUnknownError"));
            ret = false;
        }
        // Last step of every chain, so both outcomes finish it; failed is the negation of ret.
        RegisterFinishedCallback(!ret, errMessage);
    }

    private void StartCallbackSequence(string firstevent)
    {
        LBL_Progress2.Text = string.Format("<b>{0}</b>", StringsProvider1.GetString("/db_userstest_ascx..CreatingLogins"));

        // Registered as a startup script under the key startjs, so the browser fires the first
        // callback once the page has loaded.
        string script = "<script language=\"javascript\" type=\"text/javascript\">" +
            "MakeCallback('" + RadCallback1.ClientID + "', '" + firstevent + "', '');</script>\r\n";

        Page.ClientScript.RegisterStartupScript(typeof(string), "startjs", script);
    }

    private void RegisterCallback(string nextevent)
    {
        LBL_Progress2.Text = string.Format("<b>{0}</b>", StringsProvider1.GetString("/db_userstest_ascx..CreatingLogins"));

        string script = "MakeCallback('" + RadCallback1.ClientID + "', '" + nextevent + "', '');";

        // Unlike the startup script, this is sent back on the callback response, so the client
        // fires the next step when the current one returns.
        RadCallback1.ResponseScript = script;
    }

    private void RegisterFinishedCallback(bool failed, string errorMsg)
    {
        // Success replaces the label with the success text, sets finished=true and enables both
        // buttons. Failure adds the message after a line break, sets DetectedError=true and passes
        // false as the second EnableButtons argument.
        if (!failed)
        {
            LBL_Progress2.Text = string.Format("<b>{0}</b>", StringsProvider1.GetString("/db_userstest_ascx..LoginCreationSuccessful"));
            RadCallback1.ResponseScript = "finished=true;";
            hostPage.EnableButtons(true, true);
        }
        else
        {
            LBL_Progress2.Text += "<br>" + errorMsg;
            RadCallback1.ResponseScript = "DetectedError=true;";
            hostPage.EnableButtons(true, false);
        }
    }

    private AuditCallContext SetAuditContext()
    {
        AuditDetails auditDetails = null;

        AuditCallContext auditCtx = null;

        try
        {
            // Returns null unless the metadata engine is MsSql and the session dictionary holds
            // details for the SqlConfigDbo server name. Any exception, including a failed cast of
            // the session value, also yields null. The callers' using blocks accept null and then
            // dispose nothing.
            Dictionary<string, AuditDetails> auditDetailsDictionary = (Dictionary<string, AuditDetails>)Session["auditDetails"];

            if (hostPage.DatabaseConfig.MetaEngine == MetaDbEngine.MsSql && auditDetailsDictionary != null &&
                auditDetailsDictionary.TryGetValue(hostPage.SqlConfigDbo.SqlConfiguration.ServerName, out auditDetails))
            {
                auditCtx = AuditCallContext.SetAuditData(Guid.NewGuid(), auditDetails.Database, hostPage.SqlConfigDbo.SqlConfiguration.ServerName, auditDetails.Enabled, auditDetails.AuditType);
            }
        }
        catch (Exception)
        {}
        return auditCtx;
    }
}
