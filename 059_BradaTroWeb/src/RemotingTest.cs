/*
 * Checks that .NET Remoting can be used, in three steps that stop at the first failure. It reads
 * the first client well-known URL from remoting.config in the application root, opens a TCP
 * connection to that host and port, and then configures remoting once per application under the
 * application-state lock, setting "remotingLoaded" to true. Each step fills a TestResultHolder.
 * ProcessRequest writes that holder to the response as XML, and the public ProcessTest copies it
 * into a TestResult. SettingsTest will not run until that flag is true.
 */
using System;
using System.Web;
using System.Xml;
using System.Net.Sockets;
using System.Diagnostics;
using LANDETRO.Common.Web.Localization;
using System.Globalization;

namespace BradaTro.Web
{
	/// <summary>
	/// Summary description for RemotingTest.
	/// </summary>
	public class RemotingTest : IHttpHandler
	{
        private const string _cat="WebLoader";

        /// <summary>
        /// When true, the public ProcessTest does not write the formatted error text to the
        /// response. It is set only through the bool constructor.
        /// </summary>
        private bool silent;

        // remoting config file
        private string config="remoting.config";
        // remoting xml properties reader
        private string remotingConfigPage="remotingconfig.aspx";

        // Localized Strings
        private string 
            LOC_CORE_RESP              = "/default_htm.resultmsg.CoreServiceResponding",
            LOC_ERR_FORMAT             = "/default_htm.resultmsg.ErrorFormat",
            LOC_REM_CONN_FAIL          = "/default_htm.resultmsg.ErrorlRemotingConnectionFailed",
            LOC_REM_INIT_FAIL_FORMAT   = "/default_htm.resultmsg.ErrorlRemotingFailedInitializeFormat",
            LOC_REM_NOT_CONFIG         = "/default_htm.resultmsg.ErrorlRemotingNotConfigured";

		
        // Constructor
		public RemotingTest()
		{
			Trace.WriteLine("Translating Loader Strings: " + CultureInfo.InstalledUICulture.Name, _cat); 
			// The LOC_ fields start out holding lookup keys, and each is overwritten with the
			// string GetString returns for its key. BeginInit and EndInit are called one after the
			// other, before any lookup.
			StringsProvider defaultStrings = new StringsProvider();

			defaultStrings.BeginInit();
			defaultStrings.EndInit();

            LOC_CORE_RESP				= defaultStrings.GetString(LOC_CORE_RESP);
            LOC_ERR_FORMAT				= defaultStrings.GetString(LOC_ERR_FORMAT);
            LOC_REM_CONN_FAIL			= defaultStrings.GetString(LOC_REM_CONN_FAIL);
            LOC_REM_INIT_FAIL_FORMAT	= defaultStrings.GetString(LOC_REM_INIT_FAIL_FORMAT);
            LOC_REM_NOT_CONFIG			= defaultStrings.GetString(LOC_REM_NOT_CONFIG);
            
			Trace.WriteLine("Result Strings translated, Translating default.htm strings", _cat);
            defaultStrings=null;
		}

        /// <summary>
        /// Chains to the parameterless constructor, so the strings are translated before the flag
        /// is stored.
        /// </summary>
        public RemotingTest(bool silent) : this()
        {
            this.silent=silent;
        }

        // parses remoting config file for the remoting url

        private bool ParseRemotingUrl(string configFile, out string host, out int port)
        {
            // The out values are set first, so every false return, including the catch path,
            // leaves host "" and port 0.
            host="";
            port=0;

            try
            {
                XmlDocument xd = new XmlDocument();

                xd.Load(configFile);

                XmlNodeList nodes = xd.SelectNodes("//client/wellknown/@url");
				if(nodes.Count==0)
					return false;

                string url = nodes[0].Value;

                UriBuilder ub = new UriBuilder(url);

                host=ub.Host;
                port=ub.Port;
				
				return true;
            }
			catch(Exception x)
			{
                // Any load, XPath or URI failure is reported the same way, as a false return,
                // which the caller treats as "remoting not configured".
                Trace.WriteLine("Error: ParseRemotingUrl - " + x.Message, _cat);
				return false;
			}			
        }
		// open the connection to the remote (non-http) coordinator
		// to check if it is running at all
        private static bool VerifyConnection(string host, int port)
        {
            System.Diagnostics.Trace.WriteLine("VerifyConnection - " + host + ":" + port, _cat);

            TcpClient tc=null;
			
            try
            {// open connection to remoting server
                // The TcpClient constructor connects at once, so reaching the return means
                // something accepted on that port. The finally block closes the connection on both
                // outcomes.
                tc=new TcpClient(host, port);
				return true;
            }
			catch(Exception x)
			{
				Trace.WriteLine("VerifyConnection - failed: " + x.Message, _cat);
				return false;
			}
			finally
			{
				if(tc!=null)
					tc.Close();
			}
        }
		// Entry point for hte web test control (direct executione)
        public void ProcessTest(HttpContext context, ref TestResult tr)
        {
            // The caller's TestResult is replaced whatever it held before.
            tr=new TestResult("", 0);
            TestResultHolder trh = ProcessTest(context);
            // close active processing line for download
            HttpResponse r = context.Response;
            tr.responseCode=trh.ResponseCode;

            if (trh.Success!=null)
                tr.message=trh.Success.Message;

            // This is checked after Success, so an error message overwrites any success message.
            if(trh.Error!=null)
            {
                // The error code and details are passed as format arguments 0 and 1.
                tr.message=String.Format(LOC_ERR_FORMAT, trh.Error.ErrorCode, trh.Error.Details);
                if(!silent)
                    r.Write(tr.message);
            }
        }
		// The actual test
        private TestResultHolder ProcessTest(HttpContext context)
        {
            TestResultHolder trh = new TestResultHolder();
            HttpApplicationState app = context.Application;
			
			// get config file path for remoting
            string remotingCfg = System.IO.Path.Combine(context.Request.PhysicalApplicationPath, config);
			// Give just an optional token to be passed
			string sourcepage="";
			if(context.Request["param"]!=null)
				sourcepage=context.Request["param"];
			
            string url = context.Request.ApplicationPath + "/" + remotingConfigPage + "?url=" + sourcepage;
            Trace.WriteLine("RemotingTest", _cat);
            // test parse remoting configuration and initialize communication channel
            string host; int port;
			// Each failed check below sets response code 500 with error code 4100 and returns at
			// once, so later checks never run.
			if(!ParseRemotingUrl(remotingCfg, out host, out port))
			{
				string message = LOC_REM_NOT_CONFIG;
				int ecode=4100;
				trh.SetResponseCode(500);
				trh.SetError(ecode, message);
				Trace.WriteLine("Remoting is not configured",_cat); 
				return trh;
			}
			
			//test open remotig end
			if(!VerifyConnection(host, port))
			{
				string message = LOC_REM_CONN_FAIL;
				int ecode=4100;
				trh.SetResponseCode(500);
				trh.SetError(ecode, message);
				Trace.WriteLine("Connection failed",_cat); 
				return trh;

			}
			//Test configure remoting
            if(app["remotingLoaded"]==null || (bool)app["remotingLoaded"]==false)
            {
                try
                {// safely configure remoting
					Trace.WriteLine("Locking Application", _cat); 
                    app.Lock();
                    
					if(app["remotingLoaded"]==null || (bool)app["remotingLoaded"]==false)
                    {
                        Trace.WriteLine("Initializing remoting from " + remotingCfg, _cat); 
						// The second argument asks Configure to ensure security on the configured
						// channels.
						System.Runtime.Remoting.RemotingConfiguration.Configure(remotingCfg, true);
						app["remotingLoaded"]=true;
                        Trace.WriteLine("Remoting ok", _cat); 
                    }
                }
                catch(Exception x)
                {
                    // The message is built from the full exception text from ToString, not only
                    // Message.
                    string message=String.Format(LOC_REM_INIT_FAIL_FORMAT, x.ToString());
                    int ecode=4100;
                    trh.SetResponseCode(500);
                    trh.SetError(ecode, message);
                    Trace.WriteLine("Error: Remoting failed to initialize - " + x.Message, _cat); 
                    return trh;
                    
                }
                finally
                {
                    Trace.WriteLine("UnLocking Application", _cat); 
                    // Runs on every path out of the try block, including the return from the catch
                    // block, so the application lock is always released.
                    app.UnLock();
                }
            }
			
			//everything passed
            trh.SetResponseCode(200);
            trh.SetSuccess(LOC_CORE_RESP);

            return trh;
        }

        /// <summary>
        /// The response is cleared first, so only the XML result is sent. Its HTTP status is the
        /// holder's response code, 200 or 500.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            HttpResponse r = context.Response;
            r.Clear();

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
        /// Only checks whether the flag is present, not its value. This class only ever stores true
        /// there.
        /// </summary>
        public static bool TestPassed(HttpContext context)
        {
            return context.Application["remotingLoaded"]!=null;
        }
	}
}
