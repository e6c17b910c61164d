/*
 * Checks whether the search service responds, then reports the outcome either as an XML HTTP
 * response or as a filled-in TestResult. Both public entry points run the same private
 * ProcessTest, which first runs the security test and then SearchQuery.Test inside an
 * AdaCallContext. A passing run stores "searchLoaded" and "indexesInvalid" in the session, and the
 * static TestPassed later reads "searchLoaded". The constructor swaps each message field's
 * resource key for its translated text, so every message used afterwards is already localized.
 */
#line 1 "loader\SearchTest\SearchTest.cs"
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Resources;
using System.Web;
using System.Web.SessionState;
using Search.Common;
using Search.Query;
using LANDETRO.Common.Web.Localization;
using BradaTro.Ada.Security;
using LANDETRO.Common;


namespace BradaTro.Web
{
    public class SearchTest : IHttpHandler, IRequiresSessionState
    {
        /// <summary>
        /// Trace category passed to every Trace.WriteLine in this class.
        /// </summary>
        private const string _cat = "WebLoader";

        /// <summary>
        /// Each field starts as a resource key and is replaced by its translated text in the
        /// constructor. LOC_ERR_FORMAT becomes a String.Format pattern that receives the error code
        /// and the error details as arguments.
        /// </summary>
        string LOC_ERR_FORMAT = "/default_htm.resultmsg.ErrorFormat";
        string LOC_ERR_TST_FAIL = "/default_htm.resultmsg.ErrorTestFailed";
        string LOC_SEARCH_OK = "/default_htm.resultmsg.SearchOK";
        string LOC_SEARCH_SERV_OK = "/default_htm.resultmsg.SearchServiceOK";
        string LOC_SEARCH_SERV_INV = "/default_htm.resultmsg.SearchServiceRespondingIndexingInvalid";
        string LOC_SEARCH_SERV_RESP = "/default_htm.resultmsg.SearchSserviceResponding";

        public SearchTest()
        {
            Trace.WriteLine( "Translating Loader Strings: " +
                System.Globalization.CultureInfo.InstalledUICulture.Name, _cat );

            // The provider goes through BeginInit and EndInit before any GetString lookup.
            StringsProvider sp = new StringsProvider();
            ISupportInitialize init = sp;
            init.BeginInit();
            init.EndInit();
            LOC_ERR_FORMAT = sp.GetString( LOC_ERR_FORMAT );
            LOC_ERR_TST_FAIL = sp.GetString( LOC_ERR_TST_FAIL );
            LOC_SEARCH_OK = sp.GetString( LOC_SEARCH_OK );
            LOC_SEARCH_SERV_OK = sp.GetString( LOC_SEARCH_SERV_OK );
            LOC_SEARCH_SERV_INV = sp.GetString( LOC_SEARCH_SERV_INV );
            LOC_SEARCH_SERV_RESP = sp.GetString( LOC_SEARCH_SERV_RESP );
            Trace.WriteLine( "Result Strings translated, Translating default.htm strings", _cat );
        }

        /// <summary>
        /// Returns true only when the session holds "configurationLoaded" as boolean true. A
        /// missing key or a false value gives false.
        /// </summary>
        private bool VerifyConfiguration( HttpApplication app )
        {
            if ( app.Session["configurationLoaded"] == null || 
                 (bool)app.Session["configurationLoaded"] == false )
            {
                Trace.WriteLine( "SearchTest: Configuration not loaded", _cat );
                return false;
            }

            return true;
        }

        public void ProcessTest( HttpContext context, ref TestResult tr )
        {
            // Starts from a default 200 result with the search-OK message, then overwrites it from
            // the holder. If the holder has neither Success nor Error, the default message stays.
            // If it has both, the error message wins because it is applied last.
            tr = new TestResult( LOC_SEARCH_OK, (int) System.Net.HttpStatusCode.OK );

            TestResultHolder trh = ProcessTest( context );

            HttpResponse response = context.Response;

            tr.responseCode = trh.ResponseCode;
            if ( trh.Success != null )
                tr.message = trh.Success.Message;
            if ( trh.Error != null )
                tr.message = String.Format( LOC_ERR_FORMAT, trh.Error.ErrorCode, trh.Error.Details );
        }

        private TestResultHolder ProcessTest( HttpContext context )
        {
            Trace.WriteLine( "SearchTest", _cat );

            TestResultHolder tr = new TestResultHolder();
            // check if the search test should be skipped.
            if ( System.Configuration.ConfigurationManager.AppSettings["SkipSearchTest"] == "true" )
            {
                Trace.WriteLine( "Skipping SearchTest", _cat );
                // The skip path returns 200 without touching the session, so "searchLoaded" is not
                // set by this call.
                tr.SetResponseCode( (int) System.Net.HttpStatusCode.OK );
                tr.SetSuccess( LOC_SEARCH_SERV_OK );
                return tr; // return success
            }

            try
            {
                Trace.WriteLine( "SearchTest - connecting to Search", _cat );

                // A non-200 security result, or a user that is not an AdaPrincipal, is returned
                // unchanged as this test's result.
                SecurityTest security = new SecurityTest();
                TestResultHolder results = security.ProcessTest( context );
                AdaPrincipal ap = HttpContext.Current.User as AdaPrincipal;
                AdaIdentity ai = null;
                if ( ap != null )
                    ai = ap.Identity as AdaIdentity;
                if ( results.ResponseCode != (int) System.Net.HttpStatusCode.OK || ap == null )
                {
                    Trace.WriteLine( "Warning: Authentication failed, test will fail", _cat );
                    return results;
                }
                SearchQuery sq = new SearchQuery();
                using ( AdaCallContext acc = AdaCallContext.Enter( false ) )
                {
                    // Because ap is non-null by this point, the full test runs only for users in
                    // the "Administrator" role.
                    bool perform = true;
                    if ( ap != null )
                    {
                        perform = ap.IsInRole( "Administrator" );
                        Trace.WriteLine( "SearchTest - AdaPrincipal not null", _cat );
                    }
                    else
                    {
                        Trace.WriteLine( "SearchTest - AdaPrincipal is null doing full test", _cat );
                    }
                    Trace.WriteLine( "SearchTest - Performing full test: " + perform.ToString(), _cat );
                    Status status = sq.Test( perform );
                    // Valid and invalid indexes both count as a pass. Valid indexes give 200 and
                    // store indexesInvalid = false. Invalid indexes give 202 Accepted and store
                    // indexesInvalid = true.
                    if ( status == Status.SearchIndexesValid ||
                         status == Status.SearchIndexesInvalid )
                    {

                        tr.SetResponseCode( (int) System.Net.HttpStatusCode.OK );

                        // Search is loaded, single document will use it as well
                        if ( status == Status.SearchIndexesValid )
                        {
                            tr.SetSuccess( LOC_SEARCH_SERV_RESP );
                            Trace.WriteLine( "SearchTest - Test OK", _cat );

                            if ( context.Session != null )
                            {
                                Trace.WriteLine( "IndexesInvalid - Session set to false", _cat );
                                context.Session["indexesInvalid"] = false;
                            }
                        }
                        else
                        {
                            // This overwrites the 200 set just above, so a caller sees 202 for
                            // this case.
                            tr.SetResponseCode( (int) System.Net.HttpStatusCode.Accepted );
                            tr.SetSuccess( LOC_SEARCH_SERV_INV );
                            Trace.WriteLine( "SearchTest - Test Indexes_Invalid", _cat );
                            // Indexes invalid doesn't fail the test
                            if ( context.Session != null )
                            {
                                Trace.WriteLine( "IndexesInvalid - Session set to false", _cat );
                                context.Session["indexesInvalid"] = true;
                            }
                        }

                        if ( context.Session != null )
                        {
                            // Set on both passing outcomes. TestPassed depends on this key being
                            // non-null.
                            context.Session["searchLoaded"] = true;
                        }

                        // Any exception from the hint is only traced and the result stays a pass.
                        // This includes an identity that is not an AdaIdentity, because ai.Guid
                        // then throws.
                        try
                        {
                            if ( ( ap != null ) )
                            {
                                ai = ap.Identity as AdaIdentity;
                                sq.Hint( ai.Guid );
                                Trace.WriteLine( "SearchTest - Hint for user: " + ai.Name + "(" + ai.Guid + ")", _cat );
                            }
                        }
                        catch ( Exception ex )
                        {
                            Trace.WriteLine( "Warning: SearchTest - Hint failed: " + ex.Message, _cat );
                        }
                        return tr; // pass
                    }
                    else
                    {

                        Trace.WriteLine( "Warning: SearchTest - Failed!", _cat );
                        // Every status other than the two index results fails with 500 and the
                        // test-failed message. Status.Exception only adds an extra trace line.
                        tr.SetError( (int) System.Net.HttpStatusCode.InternalServerError, LOC_ERR_TST_FAIL );
                        if ( status == Status.Exception )
                            Trace.WriteLine( "Warning: SearchTest - Failed enum returned!", _cat );

                        return tr; // fail
                    }
                }
            }
            catch ( LocalizedException localizedException )
            {
                // For localized exceptions, the event-log ID becomes the error code and the
                // translated message becomes the details, with a 500 response.
                string msg = localizedException.GetLocalizedMessage();
                int eventLogID = localizedException.GetMessageEventLogID();
                Trace.WriteLine( "Error: " + msg, _cat );
                tr.SetResponseCode( (int) System.Net.HttpStatusCode.InternalServerError );
                tr.SetError( eventLogID, msg );
                return tr;
            }
            catch ( Exception exp )
            {
                // Any other exception gives 500 as both the response code and the error code, with
                // the exception message as details.
                Trace.WriteLine( "Error :: " + exp, _cat );
                tr.SetResponseCode( (int) System.Net.HttpStatusCode.InternalServerError );
                tr.SetError( (int) System.Net.HttpStatusCode.InternalServerError, exp.Message );
                return tr;
            }
        }

        /// <summary>
        /// Clears the response, then writes the result as XML. The HTTP status comes from the
        /// result, so invalid indexes reach the client as 202 and failures as 500 or the security
        /// test's code.
        /// </summary>
        public void ProcessRequest( HttpContext context )
        {
            HttpResponse response = context.Response;
            response.Clear();

            TestResultHolder results = ProcessTest( context );
            response.Write( TestResultHolder.SaveXml( results ) );
            response.ContentType = "text/xml";
            response.StatusCode = results.ResponseCode;
            response.CacheControl = "Private";
        }

        /// <summary>
        /// Returning true lets ASP.NET reuse one instance across requests. The translated strings
        /// are then built once per instance, and request handling does not modify them.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Returns true when a session exists and "searchLoaded" holds any non-null value; the
        /// stored value itself is not checked.
        /// </summary>
        public static bool TestPassed( HttpContext context )
        {
            return ( context.Session != null && context.Session["searchLoaded"] != null );
        }
    }
}
