/*
 * Checks the store back end for the loader. Unless the check is skipped by configuration, it first
 * requires the security test to report 200 with an AdaPrincipal user and the DS test to report
 * 200, then maps the schema status from EmailMessageRetrieval.Test to a TestResultHolder. Results
 * are served as XML by ProcessRequest or copied into a TestResult by the public ProcessTest, and
 * every recognized schema status sets dalLoaded in the session for TestPassed. Exceptions become
 * 500 results, with a LocalizedException supplying its own event ID as the error code.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Xml.Serialization;
using System.Globalization;
using System.Configuration;
using LANDETRO.Common.Web.Localization;
using Store.Core;
using LANDETRO.Common;
using CSLocalCache = BradaTro.CS.CSLocalCache;

using BradaTro.Ada.Security;


namespace BradaTro.Web
{	
    public class DalTest : System.Web.IHttpHandler, IRequiresSessionState
	{

        private const string _cat = "WebLoader";

        /// <summary>
        /// These fields hold resource keys until the constructor replaces each one with its
        /// localized text.
        /// </summary>
        private string LOC_ERR_FORMAT = "/default_htm.resultmsg.ErrorFormat";
        private string LOC_ERR_TST_FAIL =  "/default_htm.resultmsg.ErrorTestFailed";
        private string LOC_STORE_CORE2_RESP = "/default_htm.resultmsg.StoreAndCore2ServicesResponding";
        private string LOC_STORE_OK = "/default_htm.resultmsg.StoreOK";
        private string LOC_STORE_SERV_OK = "/default_htm.resultmsg.StoreServiceOK";
		
		
        public DalTest()
		{
            System.Diagnostics.Trace.WriteLine("Translating Loader Strings: " + CultureInfo.InstalledUICulture.Name, _cat);
            StringsProvider localMessages = new StringsProvider();
            ((System.ComponentModel.ISupportInitialize)localMessages).BeginInit();
            ((System.ComponentModel.ISupportInitialize)localMessages).EndInit();

            LOC_ERR_FORMAT = localMessages.GetString(LOC_ERR_FORMAT);
            LOC_ERR_TST_FAIL = localMessages.GetString(LOC_ERR_TST_FAIL);
            LOC_STORE_CORE2_RESP = localMessages.GetString(LOC_STORE_CORE2_RESP);
            LOC_STORE_OK = localMessages.GetString(LOC_STORE_OK);
            LOC_STORE_SERV_OK = localMessages.GetString(LOC_STORE_SERV_OK);
            System.Diagnostics.Trace.WriteLine("Result Strings translated, Translating default.htm strings" , _cat);
            localMessages = null;
		}
		
        /// <summary>
        /// Requires configurationLoaded in the application's session to be a stored true; a missing
        /// value returns false, and a non-bool value would make the cast throw.
        /// </summary>
        private bool VerifyConfiguration(HttpApplication app)
        {
            if ((app.Session["configurationLoaded"] == null
                || !(bool) app.Session["configurationLoaded"]))
                {
                    System.Diagnostics.Trace.WriteLine("StoreTest: Configuration not loaded", _cat);
                    return false;
                }
            return true;
        }


        /// <summary>
        /// tr starts as the store-OK text with 200, then takes the computed code, including the 200
        /// from the skip path. As in CacheTest, a present Error replaces the Success message with
        /// the formatted error text.
        /// </summary>
        public void ProcessTest(HttpContext context, ref TestResult tr)
        {
            tr = new TestResult(LOC_STORE_OK, 200);
            TestResultHolder result = ProcessTest(context);
            HttpResponse response = context.Response;
            //1MA72BA0 Bug issue
            // added result.ResponseCode after the check if xtra app setting is set to not do this test.
            tr.responseCode = result.ResponseCode;

            if (result.Success != null)
                tr.message = result.Success.Message;
            if (result.Error != null)
                tr.message = string.Format(LOC_ERR_FORMAT, result.Error.ErrorCode, result.Error.Details);
        }
        /// <summary>
        /// Order matters. The skip setting returns before any service call. A failing security or
        /// DS result is then returned as it stands, so the caller sees that test's code and message
        /// instead of a store result.
        /// </summary>
        private TestResultHolder ProcessTest(HttpContext context)
        {
            System.Diagnostics.Trace.WriteLine("StoreTest", _cat);
            TestResultHolder result = new TestResultHolder();
            // Only the exact, case-sensitive string "true" skips the test, and the skip path
            // reports 200 without setting dalLoaded.
            if (ConfigurationManager.AppSettings["SkipStoreTest"] == "true")
            {
                System.Diagnostics.Trace.WriteLine("Skipping StoreTest", _cat);
                result.SetResponseCode(200);
                result.SetSuccess(LOC_STORE_SERV_OK);
                return result;
            }

            try
            {
                System.Diagnostics.Trace.WriteLine("StoreTest - Connecting to Store", _cat);

                SecurityTest securityTest1 = new SecurityTest();
                TestResultHolder securityCheck = securityTest1.ProcessTest(context);
                BradaTro.Ada.Security.AdaPrincipal principal = HttpContext.Current.User as AdaPrincipal;

                // Returning securityCheck passes its code and holders through unchanged. When its
                // code is 200 but no AdaPrincipal is present, a 200 result comes back without the
                // store test running and without dalLoaded being set.
                if (securityCheck.ResponseCode != 200 || principal == null)
                {
                    System.Diagnostics.Trace.WriteLine("Warning: Authentication failed, test will fail", _cat);
                    return securityCheck;
                }

                DSTest dsTest = new DSTest();
                TestResultHolder dsTestCheck = dsTest.ProcessTest(context);
                if (dsTestCheck.ResponseCode != 200)
                {
                    System.Diagnostics.Trace.WriteLine("Warning: DS test failed", _cat);
                    return dsTestCheck;
                }

                using (AdaCallContext context2 = AdaCallContext.Enter(false))
                {
                    // isAdmin comes from the Administrator role and decides which checks
                    // EmailMessageRetrieval.Test runs.
                    bool isAdmin = true;
                    if ((principal != null) )
                    {
                        isAdmin = principal.IsInRole("Administrator");
                        System.Diagnostics.Trace.WriteLine("SearchTest - AdaPrincipal not null", _cat);
                   
                    }
                    else
                    {
                        System.Diagnostics.Trace.WriteLine("StoreTest - AdaPrincipal is null doing full test", _cat);
                    }

                    var retrieval = new global::Store.Core.EmailMessageRetrieval();

                    // save it and do a return
                    switch (retrieval.Test(isAdmin))
                    {
                        case SchemaStatus.Ok:
                            System.Diagnostics.Trace.WriteLine("StoreTest - returned OK" , _cat);
                            result.SetResponseCode(200);
                            result.SetSuccess(LOC_STORE_CORE2_RESP);

                            System.Diagnostics.Trace.WriteLine("Store&Core2 - Test OK.", _cat);
                            // Send loaded by Default if test is OK.
                            if (context.Session != null) context.Session["dalLoaded"] = true;
                            return result;

                        case SchemaStatus.AuditingNeedsUpgrade:
                            System.Diagnostics.Trace.WriteLine("StoreTest - returned AuditingNeedsUpgrade" , _cat);
                            result.SetResponseCode(202);
                            result.SetSuccess(LOC_STORE_CORE2_RESP);

                            System.Diagnostics.Trace.WriteLine("Store&Core2 - Test OK.", _cat);
                            // Send loaded by Default if test is OK.
                            if (context.Session != null) context.Session["dalLoaded"] = true;
                            return result;

                        case SchemaStatus.ArchiveNeedsUpgrade:
                            System.Diagnostics.Trace.WriteLine("StoreTest - returned ArchiveNeedsUpgrade" , _cat);
                            result.SetResponseCode(202);
                            result.SetSuccess(LOC_STORE_CORE2_RESP);

                            System.Diagnostics.Trace.WriteLine("Store&Core2 - Test OK.", _cat);
                            // Send loaded by Default if test is OK.
                            if (context.Session != null) context.Session["dalLoaded"] = true;
                            return result;

                        case SchemaStatus.AllNeedUpgrade:
                            System.Diagnostics.Trace.WriteLine("StoreTest - returned AllNeedUpgrade" , _cat);
                            result.SetResponseCode(202);
                            result.SetSuccess(LOC_STORE_CORE2_RESP);

                            System.Diagnostics.Trace.WriteLine("Store&Core2 - Test OK.", _cat);
                            // Send loaded by Default if test is OK.
                            if (context.Session != null) context.Session["dalLoaded"] = true;
                            return result;

                        case SchemaStatus.Failed:
                            System.Diagnostics.Trace.WriteLine("StoreTest - returned Failed which could mean that one or more DB services are unavailable" , _cat);
                            result.SetResponseCode(202);
                            result.SetSuccess(LOC_STORE_CORE2_RESP);

                            System.Diagnostics.Trace.WriteLine("Store&Core2 - Test OK.", _cat);
                            // Send loaded by Default if test is OK.
                            if (context.Session != null) context.Session["dalLoaded"] = true;
                            return result;
                        default:
                            System.Diagnostics.Trace.WriteLine("StoreTest - Failed Default value!", _cat);
                            result.SetResponseCode(500);
                            result.SetError(500, LOC_ERR_TST_FAIL);
                            return result;
                    }
                }
            }
            catch( LocalizedException le)
            {
                // The localized message and its event log ID become the error details and code,
                // while the HTTP code stays 500.
                string Message = le.GetLocalizedMessage();
                int EventID = le.GetMessageEventLogID();
                System.Diagnostics.Trace.WriteLine("Error: " + Message, _cat);
                result.SetResponseCode(500);
                result.SetError(EventID, Message);
                return result;

            }
            catch (Exception e)
            {
                // Any other failure, including one thrown by the security or DS tests, becomes 500
                // with the raw exception message as the details.
                System.Diagnostics.Trace.WriteLine("Error: " + e.Message, _cat);
                result.SetResponseCode(500);
                result.SetError(500, e.Message);
                return result;
            }
        }
         
        public void ProcessRequest(HttpContext context)
        {
            HttpResponse response = context.Response;
            response.Clear();
            TestResultHolder outputHolder = ProcessTest(context);
            response.Write(TestResultHolder.SaveXml(outputHolder));
            response.ContentType = "text/xml";
            response.StatusCode = outputHolder.ResponseCode;
            response.CacheControl ="Private";
        }

        public bool IsReusable
        {
            get
            {
                // True lets ASP.NET reuse one instance across requests. The handler keeps no
                // per-request fields, and its localized strings are resolved once in the
                // constructor.
                return true;
            }
        }
        public static bool TestPassed (HttpContext context)
        {
            // Checks only that dalLoaded is present, which is true after every recognized schema
            // status, including the 202 cases.
            return context.Session != null && context.Session ["dalLoaded"] != null;
        }
  }
}
