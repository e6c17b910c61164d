/*
 * Wizard step that tests a data-source connection through a client callback and reports the result
 * to the host page. DisplayPage sets a progress label and registers a startup script that fires a
 * "TestConnection" callback. The callback handler runs TestConnection, which creates a test from
 * the host's location config type and XML and then runs it. RegisterFinishedCallback reports the
 * outcome through the label, a flag in the response script and the host's buttons. InitPage must
 * be called first, because every step reads hostPage.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Telerik.WebControls;

using LANDETRO.Common;
using LANDETRO.Common.Web.Localization;

public class Pages_ds_verify : System.Web.UI.UserControl, IDataSourcesWizardPage
{
    protected RadCallback RadCallback;
    protected Label LBL_Progress2;
    protected StringsProvider StringsProvider1;
    /// <summary>
    /// Set by InitPage and used by every step of the test and reporting.
    /// </summary>
    private IDataSourcesHostPage hostPage;

    protected override void OnInit( EventArgs e )
    {
        ((System.ComponentModel.ISupportInitialize)StringsProvider1).BeginInit();
        ((System.ComponentModel.ISupportInitialize)StringsProvider1).EndInit();
        base.OnInit( e );
    }

    protected void Page_Load(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Only the "TestConnection" event is handled; any other callback event does nothing.
    /// </summary>
    protected void RadCallback_Callback(Object sender, CallbackEventArgs args)
    {
        switch (args.CallbackEvent)
        {
            case "TestConnection":
                TestConnection();
                break;
        }
    }

    #region IDataSourcesWizard member methods

    public void InitPage(IDataSourcesHostPage host)
    {
        hostPage = host;
    }

    public void DisplayPage()
    {
        // The callback sequence starts only when the posted form has no "ctrlid" field.
        if (Request.Form["ctrlid"] == null)
        {
            // Launch callback sequence
            StartCallbackSequence("TestConnection");
        }
    }

    public bool ValidatePage()
    {
        return true;
    }

    public void PersistData()
    {
    }

    #endregion

	private void TestConnection()
	{
		// Without a config there is nothing to test, so the step fails at once with a localized
		// message.
		if (hostPage.LocationConfig.Config == null)
		{
			RegisterFinishedCallback(true, StringsProvider1.GetString("/ds_verify_ascx..FailToLoadConfigSettings"));
			return;
		}

		// Create new test
		DataSourcesHelper helper = new DataSourcesHelper();
		try
		{
		    // Creating the test and running it are in separate try blocks, so the trace text tells
		    // which step failed.
		    helper.CreateTest(hostPage.LocationConfig.Type.ToString(), hostPage.LocationConfig.Config.OuterXml);
		}
		catch (LocalizedException lex)
		{
            System.Diagnostics.Trace.WriteLine("Error: cannot create test (DS): " + lex.Message,  hostPage.LogFile);

            string msg = lex.GetLocalizedMessage();
            // The inner exception's message is added after a <br> only when the localized text
            // does not already contain it.
            if (lex.InnerException != null && !msg.Contains(lex.InnerException.Message))
                msg += "<br>" + lex.InnerException.Message;

            RegisterFinishedCallback(true, msg);
			return;
		}
		catch (Exception ex)
		{
            System.Diagnostics.Trace.WriteLine("Error: cannot create test (unknown): " + ex.Message, hostPage.LogFile);

            string msg = ex.Message;
            if (ex.InnerException != null)
                msg += "<br>" + ex.InnerException.Message;

            RegisterFinishedCallback(true, msg);
		    return;
		}

		// Run test
		try
		{
			helper.Test();

			// Update datasource name in location config - using user name instead of email address so that we will deal with non-NETBIOS names
			// only for IMAP
		    if (!hostPage.IsExchangeType)
		    {
		        // For non-Exchange sources the name is joined from user, mailbox and server; for
		        // example "ann", "Inbox" and "srv1" give "ann-Inbox-srv1".
		        hostPage.LocationConfig.DatasourceName = string.Format("{0}-{1}-{2}", hostPage.ImapConfig.User,
		                                                               hostPage.ImapConfig.Mailbox,
		                                                               hostPage.ImapConfig.Server);
		    }
			RegisterFinishedCallback(false, string.Empty);
		}
		catch (LocalizedException lex)
		{
            System.Diagnostics.Trace.WriteLine("Test failed (DS): " + lex.Message, hostPage.LogFile);

			string msg = lex.GetLocalizedMessage();
			if (lex.InnerException != null && !msg.Contains(lex.InnerException.Message))
				msg += "<br>" + lex.InnerException.Message;

			RegisterFinishedCallback(true, msg);
		}
		catch (Exception ex)
		{
            System.Diagnostics.Trace.WriteLine("Test failed (unknown): " + ex.Message, hostPage.LogFile);

            string msg = ex.Message;
		    if (ex.InnerException != null)
                msg += "<br>" + ex.InnerException.Message;

            RegisterFinishedCallback(true, msg);
		}
	}


	public void StartCallbackSequence(string firstevent)
    {
        // Initialise progress display
        LBL_Progress2.Text = string.Format("<b>{0}</b>", StringsProvider1.GetString("/ds_verify_ascx..CheckingConnection"));

        // Prepare and register client-side script to start callback sequence
        string script = "<script language=\"javascript\" type=\"text/javascript\">" +
                         "UpdateProg(); " +
                         "MakeCallback('" + RadCallback.ClientID + "', '" + firstevent + "', '');" +
                         "</script>\r\n";
        // Registered under typeof(string) with the key "startjs", so a second registration with
        // the same key during this request is ignored.
        Page.ClientScript.RegisterStartupScript(typeof(string), "startjs", script);
    }

    /// <summary>
    /// On success the label text is replaced, finished is set on the client, and both buttons are
    /// enabled. On failure the error is added below the existing progress text, DetectedError is
    /// set, and the second button argument is false.
    /// </summary>
    private void RegisterFinishedCallback(bool failed, string errorMsg)
    {
        if (!failed)
        {
            LBL_Progress2.Text = string.Format("<b>{0}</b>", StringsProvider1.GetString("/ds_verify_ascx..TestSuccessful"));
            RadCallback.ResponseScript = "finished=true;";
            hostPage.EnableButtons(true, true);
        }
        else
        {
            LBL_Progress2.Text += "<br>" + errorMsg;
            RadCallback.ResponseScript = "DetectedError=true;";
            hostPage.EnableButtons(true, false);
        }
    }
}
