/*
 * Runs a loader check that puts a reset marker in the application cache, gets an audit id for the
 * session, and probes the configured data sources, then reports the outcome as a serialized
 * TestResultHolder. CacheTest can serve the XML directly as an HTTP handler or fill a TestResult
 * for a caller. Both paths go through the private ProcessTest, which sets cacheLoaded in the
 * session so TestPassed can later report success. An audit id is looked up in the session first,
 * then through a cached ticket taken from a header or cookie, then through
 * AuditDataUpload.VerifyAuditId. The result is written back to the session, and a non-null id also
 * goes to the cache and a response cookie.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.Caching;
using System.Xml.Serialization;
using System.Globalization;
using System.Configuration;
using LANDETRO.Common.Web.Localization;
using BradaTro.CS;

using BradaTro.Ada.Security;
using BradaTro.Store;

namespace BradaTro.Web
{	
    /// <summary>
    /// Holder class representing XML result from MAR Loader
    /// </summary>
    [XmlRoot("Result")]
    public class TestResultHolder
    {
        /// <summary>
        /// Backing fields for the public properties, which XmlSerializer reads and writes under the
        /// Result root; the holders stay null until one of the Set helpers creates them.
        /// </summary>
        private int responseCode;
        private SuccessHolder success;
        private ExceptionHolder error;
        private ExecuteHolder execute;

        /// <summary>
        /// Result HTTP code which loader will put in response
        /// </summary>
        public int ResponseCode
        {
            set { responseCode = value; }
            get { return responseCode; }
        }
        /// <summary>
        /// Notifies MAR Loader that test is passed.
        /// </summary>
        public SuccessHolder Success
        {
            set { success = value; }
            get { return success; }
        }
        /// <summary>
        /// Notifies MAR Loader that test is failed.
        /// </summary>
        public ExceptionHolder Error
        {
            set { error = value; }
            get { return error; }
        }
        /// <summary>
        /// Instructs MAR Loader to execute additional operation.
        /// </summary>
        public ExecuteHolder Execute
        {
            set { execute = value; }
            get { return execute; }
        }
        /// <summary>
        /// Creates a new instance of class <see cref="TestResultHolder"/>.
        /// </summary>
        public TestResultHolder ()
        {}
        /// <summary>
        /// Helper method for setting values of property ResponseCode.
        /// </summary>
        /// <param name="responseCode">response code</param>
        public void SetResponseCode (int responseCode)
        {
            this.responseCode = responseCode;
        }
        /// <summary>
        /// Helper method for setting values of property Success.
        /// </summary>
        /// <param name="message">text to set to the Success tag</param>
        public void SetSuccess (string message)
        {
            // Replaces any earlier Success holder and leaves Error untouched, so one result can
            // carry both; the ProcessTest(context, ref tr) wrappers then let the Error text win.
            success = new SuccessHolder (message);
        }
        /// <summary>
        /// Helper method for setting values of property Error.
        /// </summary>
        /// <param name="errorCode">error code</param>
        /// <param name="details">exception text</param>
        public void SetError (int errorCode, string details)
        {
            error = new ExceptionHolder (errorCode, details);
        }
        /// <summary>
        /// Helper method for setting values of property Execute.
        /// </summary>
        /// <param name="script">URL to additional test</param>
        public void SetExecute (string script)
        {
            execute = new ExecuteHolder (script);
        }
        /// <summary>
        /// Converts passed XML text to an instance of <see cref="TestResultHolder"/> class.
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        public static TestResultHolder LoadXml(string xml)
        {
            // Deserialize throws InvalidOperationException if the text is not a Result document,
            // and a null argument makes the StringReader constructor throw; in both cases the
            // reader is closed in finally if it was opened.
            TestResultHolder result;
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(TestResultHolder));
            System.IO.StringReader textReader = null;
            try 
            {
                textReader = new System.IO.StringReader(xml);
                result = (TestResultHolder) xmlSerializer.Deserialize(textReader);		
            }
            finally
            {
                if (textReader!=null)
                    textReader.Close();
            }
            return result;
        }
        /// <summary>
        /// Serializes instance of class <see cref="TestResultHolder"/> to XML text.
        /// </summary>
        /// <param name="cs">instance of class <see cref="TestResultHolder"/></param>
        /// <returns>XML with specified test result</returns>
        public static string SaveXml(TestResultHolder cs)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(TestResultHolder));
            System.IO.MemoryStream stream = new System.IO.MemoryStream();
            System.Xml.XmlTextWriter textWriter = null;
            try 
            {
                textWriter = new System.Xml.XmlTextWriter(stream, System.Text.Encoding.UTF8);
                xmlSerializer.Serialize(textWriter, cs);
                textWriter.Flush();
                // Flush must run first, or text still buffered in the writer would be missing.
                // GetBuffer returns the whole internal array, which can be longer than what was
                // written, so only the first Position bytes are decoded.
                return System.Text.Encoding.UTF8.GetString(stream.GetBuffer(), 0, (int) stream.Position);
            }
            finally
            {
                if ( textWriter!= null)
                    textWriter.Close();
            }
        }
    }

    /// <summary>
    /// Holder for the message of a passed test.
    /// </summary>
    public class SuccessHolder
    {
        private string message;
        /// <summary>
        /// Result text that appears in MAR Loader log.
        /// </summary>
        public string Message
        {
            set { message = value; }
            get { return message; }
        }
        /// <summary>
        /// Creates an instance of class <see cref="SuccessHolder"/>
        /// </summary>
        public SuccessHolder ()
        {}
        /// <summary>
        /// Creates an instance of class <see cref="SuccessHolder"/>
        /// with value of property Message initialized from passed variable.
        /// </summary>
        /// <param name="message">text to to set to property Message</param>
        public SuccessHolder (string message)
        {
            this.message = message;
        }
    }

    /// <summary>
    /// Each test run writes its success text before the data-source probe, so a 202 from that probe
    /// still carries the cache message rather than an error.
    /// </summary>
    public class CacheTest : System.Web.IHttpHandler, IRequiresSessionState
    {
        /// <summary>
        /// Trace category shared by every message in the handler except the audit methods, which
        /// log under AuditWrapper.
        /// </summary>
        private const string _cat = "WebLoader";
        private HttpContext context;
        /// <summary>
        /// These four fields start as resource keys; the constructor overwrites each one with its
        /// localized text, so after construction they hold display strings.
        /// </summary>
        private string LOC_CACHE_ACT =  "/default_htm.resultmsg.CacheActive";
        private string LOC_CACHE_AUD_ACT = "/default_htm.resultmsg.CacheAndAuditingActive";
        private string LOC_CACHE_AUD_OK = "/default_htm.resultmsg.CacheAndAuditingOK";
        private string LOC_ERR_FORMAT = "/default_htm.resultmsg.ErrorFormat";
		
        public CacheTest()
        {
            // Because IsReusable is false, ASP.NET creates a new handler for each request, so this
            // lookup runs again for every request served by the handler.
            System.Diagnostics.Trace.WriteLine("Translating Loader Strings: " + CultureInfo.InstalledUICulture.Name, _cat);
            StringsProvider localMessages = new StringsProvider();
            ((System.ComponentModel.ISupportInitialize)localMessages).BeginInit();
            ((System.ComponentModel.ISupportInitialize)localMessages).EndInit();
            LOC_CACHE_ACT = localMessages.GetString(LOC_CACHE_ACT);
            LOC_CACHE_AUD_ACT = localMessages.GetString(LOC_CACHE_AUD_ACT);
            LOC_CACHE_AUD_OK = localMessages.GetString(LOC_CACHE_AUD_OK);
            LOC_ERR_FORMAT = localMessages.GetString(LOC_ERR_FORMAT);
            System.Diagnostics.Trace.WriteLine("Result Strings translated, Translating default.htm strings", _cat);
            localMessages = null;
        }

        /// <summary>
        /// Any TestResult passed in is discarded. tr starts as the cache-and-auditing-OK text with
        /// 200, then takes the computed code. Its message becomes the Success text, and an Error,
        /// if present, replaces that with LOC_ERR_FORMAT, where {0} is the error code and {1} the
        /// details.
        /// </summary>
        public void ProcessTest(HttpContext context, ref TestResult tr)
        {
            tr = new TestResult(LOC_CACHE_AUD_OK, 200);
            TestResultHolder result = ProcessTest(context);
            HttpResponse response = context.Response;
            tr.responseCode = result.ResponseCode;
            if (result.Success != null)
                tr.message = result.Success.Message;
            if (result.Error != null)
                tr.message = string.Format(LOC_ERR_FORMAT , result.Error.ErrorCode, result.Error.Details);
        }

        /// <summary>
        /// Cache and auditing setup run first; an exception from them, or from anything outside the
        /// inner try, yields 500 with the exception message. The data-source probe that follows can
        /// only lower the code to 202 and never produces an error result.
        /// </summary>
        private TestResultHolder ProcessTest(HttpContext context)
        {
            System.Diagnostics.Trace.WriteLine("Cache&AuditTest", _cat);
            this.context = context;
            TestResultHolder result = new TestResultHolder();
            try
            {
                InitializeCache(context.Cache);
                // The success text depends only on whether auditing produced an audit id; a false
                // result here does not change the response code.
                if(InitializeAuditing(context))
                    result.SetSuccess(LOC_CACHE_AUD_ACT);
                else
                    result.SetSuccess(LOC_CACHE_ACT);

                // Starts at 200; every branch below that finds no usable data source, and any
                // exception while reading them, lowers it to 202.
                int loc_testCode = 200;
                try
                {

                    AdaPrincipal principal = HttpContext.Current.User as AdaPrincipal;
                    using (AdaCallContext context2 = AdaCallContext.Enter(false))
                    {
                        // With no AdaPrincipal, isAdmin stays true and the data-source probe still
                        // runs. Only an authenticated user outside the Administrator role skips it
                        // and keeps 200.
                        bool isAdmin = true;
                        if ((principal != null) )
                        {
                            isAdmin = principal.IsInRole("Administrator");
                        }
                        else
                        {
                            System.Diagnostics.Trace.WriteLine("CACHETest - AdaPrincipal is null doing datasource test", _cat);
                           
                        }

                        if (isAdmin)
                        {

                            System.Diagnostics.Trace.WriteLine("CACHETest - User found as administrator doing DS test" , _cat);

                            CSLocalCache csl = new CSLocalCache();
                            if (csl.DataSources != null)
                            {
                                if (csl.DataSources.Locations != null)
                                {
                                    if (csl.DataSources.Locations.Length > 0)
                                    {
                                        // Example: Active flags false, false leave allInActive
                                        // true, giving 202; flags false, true break out on the
                                        // second entry and keep 200.
                                        bool allInActive = true;
                                        foreach (Location Loc in csl.DataSources.Locations)
                                        {
                                            if (Loc.Active == true)
                                            {
                                                allInActive = false;
                                                break;
                                            }
                                        }
                                        if (allInActive)
                                        {
                                            // no datasource is set to active so return 202
                                            System.Diagnostics.Trace.WriteLine("INFO: Return 202. No Datasource is enabled", _cat);
                                            loc_testCode = 202;
                                        }
                                        else
                                            System.Diagnostics.Trace.WriteLine("INFO: Return 200. At least one Datasource is enabled" , _cat);
                                    }
                                    else
                                    {
                                        System.Diagnostics.Trace.WriteLine("INFO: Return 202. No DataSorce Location found" , _cat);
                                        loc_testCode = 202;
                                    }
                                }
                                else
                                {
                                    loc_testCode = 202;
                                    System.Diagnostics.Trace.WriteLine("INFO: Return 202. Locations is null", _cat);
                                }
                            }
                            else
                            {
                                loc_testCode = 202;
                                System.Diagnostics.Trace.WriteLine("ERROR: Return 202. No Datasource found" , _cat);
                            }

                        }
                    }
                }
                catch (Exception e)
                {
                    // Caught here so that a failure to read data sources reports 202, not 500, and
                    // the success text set above stays in place.
                    loc_testCode = 202;
                    if (e.InnerException != null)
                        System.Diagnostics.Trace.WriteLine("INFO: Return 202. Could not read Datasources, Details: " + e.Message + ", " + e.InnerException.Message, _cat);
					else
						System.Diagnostics.Trace.WriteLine("INFO: Return 202. Could not read Datasources, Details: " + e.Message, _cat);
                }
                result.SetResponseCode(loc_testCode);
                // Set for both 200 and 202 outcomes but not on the outer 500 path; TestPassed
                // checks only that this key is present.
                context.Session["cacheLoaded"] = true;
                System.Diagnostics.Trace.WriteLine("Cache&AuditTest OK", _cat);
                return result;
            }
            catch (Exception e)
            {
                result.SetResponseCode(500);
                result.SetError(500, e.Message);
                return result;
            }
        }

        public void ProcessRequest(HttpContext context)
        {
            HttpResponse response = context.Response;
            // Clears any output buffered earlier in the request, so the body holds only the
            // serialized result.
            response.Clear();
            TestResultHolder outputHolder = ProcessTest(context);
            response.Write(TestResultHolder.SaveXml(outputHolder));
            response.ContentType = "text/xml";
            // The HTTP status mirrors ResponseCode, so a 202 or 500 is visible to the client as
            // well as in the XML.
            response.StatusCode = outputHolder.ResponseCode;
            // Private marks the response as cacheable only by the client, not by shared caches.
            response.CacheControl ="Private";
        }

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }

        //* Members used to mark the global session reset and retrieve the assotiated cache data. */
        private static string globalDbReset = "RESET_DB";

        /// <summary>
        /// Inserts the marker only if it is absent, so the first caller's timestamp stays until
        /// ResetCache replaces it. The check and the insert run under a monitor on the string
        /// object in globalDbReset, so concurrent first requests insert it once. Returns true on
        /// both paths, and ProcessTest ignores the value.
        /// </summary>
        public static bool InitializeCache(Cache cache)
        {
            string lockee = globalDbReset;
            System.Diagnostics.Trace.WriteLine("Initialising Cache....", _cat);
            // Lock on the global reset resource
            System.Threading.Monitor.Enter(lockee);
            try
            {
                // Ensure data loaded 
                if ((cache != null) && (cache[globalDbReset] != null))
                {
                    System.Diagnostics.Trace.WriteLine("Cache already initialized", _cat);
                    return true;
                }

                // we have exclusive access to initialize resource so
                // Establish a cache dependency for the global database reset.
                System.Diagnostics.Trace.WriteLine("Iserting ckResetEvent in cache.", _cat);
                // The marker holds the current time, never expires, and, being NotRemovable, is
                // not evicted under memory pressure.
                cache.Insert(globalDbReset, DateTime.Now, (CacheDependency) null,
                    System.Web.Caching.Cache.NoAbsoluteExpiration,
                    System.Web.Caching.Cache.NoSlidingExpiration,
                    System.Web.Caching.CacheItemPriority.NotRemovable, null);
            }
            finally
            {
                System.Threading.Monitor.Exit(lockee);
            }
            return true;
        }

        /// <summary>
        /// Restamps the marker when the Security or DataSources section changes and ignores other
        /// sections. It reads HttpContext.Current, so it needs a current request on the thread that
        /// raises the event.
        /// </summary>
        static void csl_SettingsChanged ( object sender, SettingsEventArgs e )
        {
            // Invalidate cache if system configuration has changed
            if( e.SectionChanged.Equals(CSType.Security) || e.SectionChanged.Equals(CSType.DataSources))
            {
                ResetCache(HttpContext.Current.Cache);
            }
        }

        //* This methods reset the cache no mach what */
        public static void ResetCache(Cache cache)
        {
            // Unlike InitializeCache, this does not check for an existing marker and does not
            // enter the monitor. It removes the entry and re-adds it, so its value always becomes
            // the current time.
            System.Diagnostics.Trace.WriteLine("Reset global cache", _cat);
            string lockee = globalDbReset;

            // reset the reset  
            // Setup the cache dependency on the reset value.
            cache.Remove(globalDbReset);
            cache.Insert(globalDbReset, DateTime.Now, (CacheDependency) null,
                        System.Web.Caching.Cache.NoAbsoluteExpiration,
                        System.Web.Caching.Cache.NoSlidingExpiration,
                        System.Web.Caching.CacheItemPriority.NotRemovable, null);
        }

        public static bool TestPassed (HttpContext context)
        {
            // True once ProcessTest has finished without the outer exception in this session; the
            // stored value itself is never inspected.
            return context.Session != null && context.Session ["cacheLoaded"] != null;
        }

        /// <summary>
        /// Returns false when the security test reports anything other than 200 or the current user
        /// is not an AdaPrincipal. Otherwise it returns true only if GetAuditId yields a value,
        /// which is also false when NoAuditing is "true".
        /// </summary>
        public static bool InitializeAuditing(HttpContext context)
        {
            System.Diagnostics.Trace.WriteLine("Initialising auditing", _cat);
            //Causes internal store to do an authentication asking if this user can access MAR
            //Causes internal store to generate a dummy audit entry
            SecurityTest securityTest6 = new SecurityTest();
            TestResultHolder securityCheck = securityTest6.ProcessTest(context);
            BradaTro.Ada.Security.AdaPrincipal principal = HttpContext.Current.User as AdaPrincipal;

            if (securityCheck.ResponseCode != 200 || principal == null)
            {
                System.Diagnostics.Trace.WriteLine("Warning: Authentication failed, test will fail", _cat);
                return false;
            }

            // GetAuditId runs inside this AdaCallContext scope, which is disposed as soon as the
            // id is returned.
            using (AdaCallContext context2 = AdaCallContext.Enter(false))
            {
                //Goal was to accomplish...
                //1) Attempt to retrieve from auditId from the session
                //2) If we get back null, get a new auditId.

                //Make sure we have an auditId to use.  This should not reset the session auditId.
                return GetAuditId(context).HasValue;
            }
        }

        /// <summary>
        /// Lookup order: a NoAuditing setting returns null; an id already in the session is
        /// returned unchanged. Otherwise a ticket from the header, or else the cookie, finds a
        /// cached id, which VerifyAuditId may confirm or replace by ref. A non-null result gets a
        /// fresh ticket in the cache and a cookie, and the result, null included, is stored in the
        /// session.
        /// </summary>
        public static Nullable<long> GetAuditId(HttpContext context)
        {
            // Only the exact, case-sensitive string "true" disables auditing; a missing key or
            // "True" leaves it on.
            if (ConfigurationManager.AppSettings["NoAuditing"] == "true")
            {
                System.Diagnostics.Trace.WriteLine("UI auditing is disabled", "AuditWrapper");
                return null;
            }

            System.Diagnostics.Trace.WriteLine("Retrieving audit ID", "AuditWrapper");
            if (context.Session["auditId"] != null)
            {
                System.Diagnostics.Trace.WriteLine("AuditID already exists: " + context.Session["auditId"].ToString(), "AuditWrapper");
                // Unboxes the stored value; this class stores a Nullable<long>, which boxes to a
                // plain long when it has a value and to null otherwise, so the null check above
                // covers both cases.
                return (long)context.Session["auditId"];
            }

            try
            {
                AdaPrincipal principal = context.User as AdaPrincipal;
                if (principal == null)
                {
                    System.Diagnostics.Trace.WriteLine("Error: not authenticated", "AuditWrapper");
                    return null;
                }
                AdaIdentity identity = principal.Identity as AdaIdentity;

                string clientIP = context.Request.UserHostAddress;
                Nullable<long> auditId =  null;
                string ticket = null;
                // The header takes precedence; the cookie is consulted only when the header is
                // missing or empty.
                if (!string.IsNullOrEmpty(context.Request.Headers["aticket"]))
                {
                    ticket = context.Request.Headers["aticket"];
                }

                else if (context.Request.Cookies["aticket"] != null && !string.IsNullOrEmpty(context.Request.Cookies["aticket"].Value))
                {
                    ticket = context.Request.Cookies["aticket"].Value;
                }

                System.Diagnostics.Trace.WriteLine("Ticket value " + ticket, "AuditWrapper");

                // A ticket missing from the cache, for example after ten idle minutes, leaves
                // auditId null for VerifyAuditId. The cached value is always a number written by
                // this method, so long.Parse can read it back.
                if (ticket != null && context.Cache [ticket] != null)
                {
                    auditId = long.Parse(context.Cache [ticket].ToString());
                    System.Diagnostics.Trace.WriteLine("Audit ticket found in request and cache: " + auditId, "AuditWrapper");
                }

                System.Diagnostics.Trace.WriteLine(string.Format("Verify audit id: audit id {0}, user guid {1}, user name {2}, user display name {3}", auditId, identity.Guid, identity.Name, identity.DisplayName), "AuditWrapper");
                // auditId is passed by ref, so this call may replace a cached id or supply one
                // when none was found. identity.Guid must parse as a Guid, or the constructor
                // throws into the catch below, which clears the session id.
                AuditDataUpload.VerifyAuditId(ref auditId, "MAR5UI", identity.Name,
                    identity.DisplayName, new Guid(identity.Guid), clientIP);

                if (auditId != null)
                {
                    // Every successful call issues a new ticket instead of reusing the incoming
                    // one, so the cookie rotates and the old entry expires through its sliding
                    // window.
                    string ticket2 = string.Format("audit_{0}", System.Guid.NewGuid());
                    System.Diagnostics.Trace.WriteLine(string.Format("AuditID: {0}, ticket {1}", auditId, ticket2), "AuditWrapper");
                    context.Cache.Insert(ticket2,
                        auditId.ToString(), null,
                        System.Web.Caching.Cache.NoAbsoluteExpiration,
                        TimeSpan.FromMinutes(10),
                        System.Web.Caching.CacheItemPriority.NotRemovable, null);
                    // No Expires is set, so the browser keeps this cookie only for the browser
                    // session.
                    HttpCookie acookie = new HttpCookie("aticket", ticket2);
                    context.Response.Cookies.Add(acookie);
                } 
                else
                {
                    System.Diagnostics.Trace.WriteLine("Warning: new AuditID is null", "AuditWrapper");
                }

                // A null is stored too, so a later call repeats the full lookup instead of
                // returning early.
                context.Session["auditId"] = auditId;
                    
                return auditId;
            }
            catch (Exception err)
            {
                System.Diagnostics.Trace.WriteLine("Error: cannot retrieve auditId: " + err, "AuditWrapper");
                // Clears any stale id so that the next call starts the lookup from the beginning.
                context.Session["auditId"] = null;
                return null;
            }
        }

        public static Nullable<long> ResetAuditId(HttpContext context)
        {
            System.Diagnostics.Trace.WriteLine("Reset AuditID", "AuditWrapper");
            // Clearing the entry first forces GetAuditId past its early return, so a ticket or
            // VerifyAuditId determines the id again.
            context.Session["auditId"] = null;
            return GetAuditId(context);
        }

        /// <summary>
        /// Returns true only when auditing is on, the session already holds an audit id, the user
        /// is an AdaPrincipal, and VerifyAuditSequence returns a non-null Guid. newAuditId receives
        /// the issued id whenever that call returns, even on success, but the session is updated
        /// only when the sequence is invalid.
        /// </summary>
        public static bool VerifySequenceId(HttpContext context, Guid currentSeq, out Nullable<long> newAuditId)
        {
            newAuditId = null;
            if (ConfigurationManager.AppSettings["NoAuditing"] == "true")
            {
                System.Diagnostics.Trace.WriteLine("UI auditing is disabled", "AuditWrapper");
                return false;
            }

            System.Diagnostics.Trace.WriteLine("Verifying sequence ID:" + currentSeq, "AuditWrapper");
            // The as-cast gives null both for a missing entry and for a stored null, so HasValue
            // is false in either case.
            if (!(context.Session["auditId"] as Nullable<long>).HasValue)
            {
                System.Diagnostics.Trace.WriteLine("AuditID is not present", "AuditWrapper");
                return false;
            }

            try
            {
                AdaPrincipal principal = context.User as AdaPrincipal;
                if (principal == null)
                {
                    System.Diagnostics.Trace.WriteLine("Error: not authenticated", "AuditWrapper");
                    return false;
                }
                AdaIdentity identity = principal.Identity as AdaIdentity;

                string clientIP = context.Request.UserHostAddress;

                long issuedAuditId;
                // "MAR6UI" is passed here, while GetAuditId passes "MAR5UI" to VerifyAuditId.
                Nullable<System.Guid> sequenceResult = AuditDataUpload.VerifyAuditSequence(
                    currentSeq, "MAR6UI", clientIP, identity.Name, identity.DisplayName,
                    new Guid(identity.Guid), out issuedAuditId);
                newAuditId = issuedAuditId;

                if (sequenceResult == null)
                {
                    System.Diagnostics.Trace.WriteLine("Warning: sequence ID is not valid", "AuditWrapper");
                    System.Diagnostics.Trace.WriteLine("New AuditID was issued: " + newAuditId, "AuditWrapper");
                    context.Session["auditId"] = newAuditId;
                    return false;
                }

                System.Diagnostics.Trace.WriteLine("Sequence ID is valid", "AuditWrapper");
                return true;
            }
            catch (Exception err)
            {
                // An exception from the verify call leaves newAuditId null and the session
                // unchanged.
                System.Diagnostics.Trace.WriteLine("Error: cannot verify sequence Id: " + err, "AuditWrapper");
                return false;
            }
        }
	}
}
