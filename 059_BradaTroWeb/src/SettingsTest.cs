/*
 * Checks that the configuration service can be reached through remoting, and defines an
 * XML-serializable result holder that carries localized strings. The test first requires the
 * application flag "remotingLoaded" that RemotingTest sets. It then runs SecurityTest and requires
 * the current user to be an AdaPrincipal. Finally, inside an AdaCallContext scope, it creates a
 * CSCoordinator and reports its product version and build. On success it sets
 * "configurationLoaded" in the session, which TestPassed reads. TranslatedStringsResultHolder is
 * serialized with the root element "Result" and carries a response code and optional success,
 * error and execute elements.
 */
using System;
using System.Web;
using System.Web.SessionState;
using BradaTro.CS;
using System.Security.Principal;
using LANDETRO.Common;
using LANDETRO.Common.Web.Localization;
using System.Diagnostics;
using BradaTro.Ada.Security;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace BradaTro.Web
{
	/// <summary>
	/// Summary description for SettingsTest.
	/// </summary>
	public class SettingsTest : IHttpHandler, IRequiresSessionState
	{
        private const string _cat="WebLoader";

        // Localized Strings
        private string 
            LOC_CONFIG_ACT = "/default_htm.resultmsg.ConfigurationActivatedFormat",  
            LOC_CONFIG_OK = "/default_htm.resultmsg.ConfigurationOK", 
            LOC_ERR_FORMAT = "/default_htm.resultmsg.ErrorFormat", 
            LOC_REM_NOTLOAD = "/default_htm.resultmsg.ErrorlRemotingNotLoaded";
        
        // Constructor
		public SettingsTest()
		{
            Trace.WriteLine("Translating Loader Strings: " + System.Globalization.CultureInfo.InstalledUICulture.Name, _cat); 
			// Same translation step as RemotingTest: each LOC_ field begins as a lookup key and is
			// overwritten with the string GetString returns for it.
			StringsProvider defaultStrings = new StringsProvider();

			defaultStrings.BeginInit();
			defaultStrings.EndInit();

            LOC_CONFIG_ACT = defaultStrings.GetString(LOC_CONFIG_ACT);
            LOC_CONFIG_OK = defaultStrings.GetString(LOC_CONFIG_OK);
            LOC_ERR_FORMAT = defaultStrings.GetString(LOC_ERR_FORMAT);
            LOC_REM_NOTLOAD = defaultStrings.GetString(LOC_REM_NOTLOAD);
            
			Trace.WriteLine("Result Strings translated, Translating default.htm strings", _cat);
            defaultStrings=null;
		}
        // Request Entry Point for Proper test class case
        public void ProcessTest(HttpContext context, ref TestResult tr)
        {
            // Starts as "configuration OK" with code 200. It is then overwritten with the holder's
            // response code and whichever message it carries, and an error message wins over a
            // success message.
            tr=new TestResult(LOC_CONFIG_OK, 200);
            TestResultHolder trh = ProcessTest(context);

            HttpResponse r = context.Response;

            tr.responseCode=trh.ResponseCode;

            if (trh.Success!=null)
                tr.message=trh.Success.Message;

            if(trh.Error!=null)
            {
                // Unlike RemotingTest, nothing is written to the response here. The caller has
                // only the returned TestResult.
                tr.message=String.Format(LOC_ERR_FORMAT, trh.Error.ErrorCode, trh.Error.Details);
            }
        }
		
        // Proper ordinary version for the test class
        private TestResultHolder ProcessTest(HttpContext context)
        {
            TestResultHolder trh = new TestResultHolder();

            Trace.WriteLine("SettingsTest", _cat); 
            HttpApplicationState app = context.Application;

            // A missing flag or a false flag both fail with 500 and error code 4000 before any
            // remote call is made.
            if(app["remotingLoaded"]==null || (bool)app["remotingLoaded"]==false)
            {//core not remoting configured, setting test cannot proceed
                string message=LOC_REM_NOTLOAD;
                int ecode=4000;
                trh.SetResponseCode(500);
                trh.SetError(ecode, message);
                Trace.WriteLine("Warning: SettingsTest, Remoting not loaded",_cat);
                return trh;
            }
            try
            {// verify configuration object
                Trace.WriteLine("Accessing Configuration",_cat); 

                SecurityTest auth = new SecurityTest();
                TestResultHolder trhAuth;
					
                // Authentication is delegated to SecurityTest. When that fails, its holder is
                // returned unchanged, so the caller sees SecurityTest's own code and error.
                trhAuth=auth.ProcessTest(context);

                // Reads HttpContext.Current rather than the context parameter. A user that is not
                // an AdaPrincipal fails even if SecurityTest returned 200.
                AdaPrincipal adaPrincipal = HttpContext.Current.User as AdaPrincipal;

                if(trhAuth.ResponseCode != 200 || adaPrincipal == null)
                {//need to be authenticated
                    Trace.WriteLine("Warning: Authentication failed, test will fail",_cat); 
                    return trhAuth;
                }
                
                // The coordinator is created and queried only inside the scope returned by
                // AdaCallContext.Enter. The using block disposes that scope on return and on
                // exceptions.
                using(AdaCallContext.Enter(false))
                {
                    
                    CSCoordinator coordinator = CSCoordinator.CreateInstance();
                    CSOther cOther = coordinator.Other;

                    // ProductVersion and ProductBuild are passed as format arguments 0 and 1.
                    string message=String.Format(LOC_CONFIG_ACT, 
                        cOther.ProductVersion, 
                        cOther.ProductBuild);
                    trh.SetResponseCode(200);
                    trh.SetSuccess(message);

                    // The session may be null. When it is, the test still reports success, but
                    // TestPassed will return false.
                    if(context.Session!=null)
                        context.Session["configurationLoaded"]=true;

                    Trace.WriteLine("Config: " + message, _cat); 
                    return trh;
                }
            }
            catch(LANDETRO.Common.LocalizedException lx)
            {// configuration object exceptions
                // A localized exception supplies both the message and the error code, taken from
                // its event log ID. This catch block must stay before the general one.
                string message=lx.GetLocalizedMessage();
                int ecode=lx.GetMessageEventLogID();
                Trace.WriteLine("Error: " + message, _cat);
                
                trh.SetResponseCode(500);
                trh.SetError(ecode, message);
                
                return trh;
            }
            catch(Exception x)
            {
                // Every other exception reports its raw Message with the fixed code 4000.
                string message=x.Message;
                int ecode=4000;
                Trace.WriteLine("Error: " + message, _cat); 
                
                trh.SetResponseCode(500);
                trh.SetError(ecode, message);
                return trh;
            } 
			
		}

        public void ProcessRequest(HttpContext context)
        {
            HttpResponse r = context.Response;
			r.Clear();
			
			// Same output path as RemotingTest: XML body, the holder's status code, and private
			// caching.
			TestResultHolder trh = ProcessTest(context);

			r.Write(TestResultHolder.SaveXml(trh));
			r.ContentType="text/xml";
			r.StatusCode=trh.ResponseCode;
			r.CacheControl="Private";
        }

		public bool IsReusable
		{
			get
			{
				return true;
			}
		}

        /// <summary>
        /// This is a per-session check, while RemotingTest.TestPassed reads application state.
        /// </summary>
        public static bool TestPassed(HttpContext context)
        {
            return context.Session!=null && context.Session["configurationLoaded"]!=null;
        }
    }

    /// <summary>
    /// Holder for asynch test control client processing framework
    /// </summary>
    [System.Xml.Serialization.XmlRoot("Result")]
    public class TranslatedStringsResultHolder
    {
        /// <summary>
        /// XmlSerializer writes the public properties below, not these fields, so ResponseCode,
        /// Success, Error and Execute become child elements of Result.
        /// </summary>
        int responseCode;
        StringsSuccessHolder success;
        ExceptionHolder error;
        ExecuteHolder execute;

        /// <summary>
        /// response code att Result
        /// </summary>
        public int ResponseCode
        {
            get
            {
                return responseCode;
            }
            set
            {
                responseCode=value;
            }
        }
        /// <summary>
        /// success element
        /// </summary>
        public StringsSuccessHolder Success {get {return success;} set{success=value;}}
        /// <summary>
        /// error element
        /// </summary>
        public ExceptionHolder Error {get{return error;} set {error=value;}}
        /// <summary>
        /// execute element
        /// </summary>
        public ExecuteHolder Execute {get {return execute;} set{execute=value;}}
        /// <summary>
        /// XmlSerializer needs this public parameterless constructor to deserialize.
        /// </summary>
        public TranslatedStringsResultHolder()
        {
        }
        /// <summary>
        /// Set response code as content reply
        /// </summary>
        public void SetResponseCode(int responseCode)
        {
            this.responseCode=responseCode;
        }
        /// <summary>
        /// sets success object
        /// </summary>
        public void SetSuccess(string message, LocalizedStrings[] localizedStrings)
        {
            success = new StringsSuccessHolder(message, localizedStrings);
        }
        /// <summary>
        /// sets Error object
        /// </summary>
        public void SetError(int errorCode, string details)
        {
            error=new ExceptionHolder(errorCode, details);
        }
        /// <summary>
        /// Sets execute object for status update
        /// </summary>
        public void SetExecute(string script)
        {
            execute = new ExecuteHolder(script);
        }
        /// <summary>
        /// Create an object instance itreated from an xml string get_Xml
        /// </summary>
        public static TranslatedStringsResultHolder LoadXml(string xml)
        {
            XmlSerializer xs = new XmlSerializer(typeof(TranslatedStringsResultHolder));

            TranslatedStringsResultHolder cs; 
			
            StringReader sr = null;
            try
            {
                sr = new StringReader(xml);
                // The XML must have the root element "Result" that matches the XmlRoot attribute.
                // Otherwise Deserialize throws, and the exception passes to the caller after the
                // reader is closed.
                cs = (TranslatedStringsResultHolder)xs.Deserialize(sr);
            }
            finally
            {
                if(sr!=null)
                    sr.Close();
            }
            return cs;
        }
        /// <summary>
        /// save object as xml string
        /// </summary>
        public static string SaveXml(TranslatedStringsResultHolder cs)
        {
            XmlSerializer xs = new XmlSerializer(typeof(TranslatedStringsResultHolder));
            MemoryStream ms = new MemoryStream();
            XmlTextWriter tw = null; 
            try
            {
                tw = new System.Xml.XmlTextWriter(ms, System.Text.Encoding.UTF8);
                // Flush pushes buffered output into the stream, so Position marks the end of the
                // written XML.
                xs.Serialize(tw, cs);
                tw.Flush();
                // GetBuffer returns the stream's whole internal array, which can be longer than
                // the data, so decoding is limited to Position bytes.
                return System.Text.Encoding.UTF8.GetString(ms.GetBuffer(), 0, (int)ms.Position);
            }
            finally
            {
                // Closing the XmlTextWriter also closes the MemoryStream underneath it, after the
                // string has been returned.
                if(tw!=null)
                    tw.Close();

            }
            
        }
    }

    /// <summary>
    /// success element
    /// </summary>
    [Serializable]
    public class StringsSuccessHolder
    {
        string message;
        LocalizedStrings[] localizedstrings;

        /// <summary>
        /// message aatributes
        /// </summary>
        public string Message {get{return message;} set{message=value;}}
        /// <summary>
        /// Serialized under this exact property name, localizedStrings, as an array of
        /// LocalizedStrings elements.
        /// </summary>
        public LocalizedStrings[] localizedStrings {get {return localizedstrings;} set { localizedstrings=value;}}
        /// <summary>
        /// Parameterless constructor used by XmlSerializer when reading a Success element.
        /// </summary>
        public StringsSuccessHolder()
        {
        }

		public StringsSuccessHolder(string message, LocalizedStrings[] localizedStrings)
		{
			this.message=message;
			// Stores the caller's array reference as it is.
			this.localizedstrings = localizedStrings;
		}
    }
}
