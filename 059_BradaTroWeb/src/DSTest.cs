/*
 * Checks that the data-source service answers and reports the outcome as an XML result with a
 * matching HTTP status. The constructor replaces each resource key field with its localized text
 * once, so every later call uses display strings. ProcessTest runs the security test first, needs
 * an AdaPrincipal, then runs DSTests and records success in the session flag that TestPassed
 * reads. The SkipDSTest setting returns success without testing, and any exception becomes a 500
 * result carrying its message.
 */
using System;
using System.Diagnostics;
using System.Configuration;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Runtime.Serialization.Formatters;
using LANDETRO.Common;
using LANDETRO.Common.Web.Localization;
using BradaTro.DS;
using BradaTro.Ada.Configuration;
using BradaTro.Ada.Security;

namespace BradaTro.Web
{
	/// <summary>
	/// Tests through the DS
	/// Session-object must be initialized before this is called
	/// </summary>
	public class DSTest : IHttpHandler, IRequiresSessionState
	{
		
		/// <summary>
		/// Category used for every trace line written here.
		/// </summary>
		const string _cat = "WebLoader";

		#region Localized Strings

		/// <summary>
		/// These start as resource keys and hold localized text once the constructor has run.
		/// </summary>
		string LOC_DS_OK	= "/default_htm.resultmsg.DataSourcesOK";
		string LOC_DS_SERV_OK	= "/default_htm.resultmsg.DataSourcesServiceOK";
		string LOC_DS_SERV_RESP	= "/default_htm.resultmsg.DsServiceResponding";
		string LOC_ERR_FORMAT	= "/default_htm.resultmsg.ErrorFormat";
		string LOC_ERR_TST_FAIL= "/default_htm.resultmsg.ErrorTestFailed";

		#endregion

		public DSTest()
		{
			Trace.WriteLine( "Translating Loader Strings: " + System.Globalization.CultureInfo.InstalledUICulture.Name, _cat );

			// Initialization is begun and ended before any GetString call.
			StringsProvider l = new StringsProvider();
			((ISupportInitialize)l).BeginInit();
			((ISupportInitialize)l).EndInit();

			LOC_DS_OK			= l.GetString(LOC_DS_OK);
			LOC_DS_SERV_OK		= l.GetString(LOC_DS_SERV_OK);
			LOC_DS_SERV_RESP	= l.GetString(LOC_DS_SERV_RESP);
			LOC_ERR_FORMAT		= l.GetString(LOC_ERR_FORMAT);
			LOC_ERR_TST_FAIL	= l.GetString(LOC_ERR_TST_FAIL);

			Trace.WriteLine( "Result Strings translated, Translating default.htm strings", _cat );
			l = null;
		}

		bool VerifyConfiguration(HttpApplication app)
		{
			// A missing key and a stored false both count as not loaded; testing for null first
			// avoids unboxing null.
			if(app.Session["configurationLoaded"]==null || !(bool)app.Session["configurationLoaded"])
			{
				Trace.WriteLine("DSTest: Configuration not loaded",_cat);
				return false;
			}
			return true;
		}
		
		internal void ProcessTest(HttpContext context, ref TestResult tr)
		{
			// Starts as LOC_DS_OK with 200, then takes the holder's code and message below.
			tr = new TestResult(LOC_DS_OK,(int)System.Net.HttpStatusCode.OK);

			TestResultHolder res = ProcessTest(context);

			HttpResponse resp	= context.Response;
			
			tr.responseCode		= res.ResponseCode;

			if( res.Success!=null )
			{
				tr.message = res.Success.Message;
			}

			// Applied after Success, so an error's message wins if both are set; LOC_ERR_FORMAT
			// receives ErrorCode and Details as arguments 0 and 1.
			if(res.Error!=null)
			{
				tr.message = string.Format(	LOC_ERR_FORMAT,
												res.Error.ErrorCode,
												res.Error.Details);
			}
		}
		internal TestResultHolder ProcessTest(HttpContext context)
		{
			Trace.WriteLine("DSTest",_cat);

			TestResultHolder res = new TestResultHolder();

			// Skip the DSTest ?
			string oa = ConfigurationManager.AppSettings["SkipDSTest"];

			// Only the exact, case-sensitive value "true" skips; a missing key or "True" runs the
			// test.
			if( oa=="true" )
			{

				Trace.WriteLine("Skipping DSTest",_cat);
				res.SetResponseCode((int)System.Net.HttpStatusCode.OK);
				res.SetSuccess(LOC_DS_SERV_OK);
				return res;
			}

			try
			{
				Trace.WriteLine("DSTest - Connecting to Core2",_cat);

				SecurityTest sectst		= new SecurityTest();
				TestResultHolder secRes	= sectst.ProcessTest(context);

			
				AdaPrincipal principal = HttpContext.Current.User as AdaPrincipal;
				// The security holder is returned unchanged, so the caller sees its code and
				// error.
				if(secRes.ResponseCode!=(int)System.Net.HttpStatusCode.OK || principal==null)
				{
					Trace.WriteLine("Warning: Authentication failed, test will fail",_cat);
					return secRes;
				}

				// The using block disposes the call context even if Test throws.
				using (BradaTro.Ada.Security.AdaCallContext cc = BradaTro.Ada.Security.AdaCallContext.Enter(false))
				{
					DSTests dst = new DSTests();

					if( dst.Test() )
					{
						res.SetResponseCode((int)System.Net.HttpStatusCode.OK);
						res.SetSuccess(LOC_DS_SERV_RESP);
						Trace.WriteLine("DS - Test OK.",_cat);

						// Guarded because a request may have no session; TestPassed reads this
						// flag.
						if(context.Session!=null)
						{
							context.Session["dsLoaded"] = true;
						}
					}
					else
					{
						Trace.WriteLine("DSTest - Failed!",_cat);
						res.SetResponseCode((int)System.Net.HttpStatusCode.InternalServerError);
						res.SetError((int)System.Net.HttpStatusCode.InternalServerError,LOC_ERR_TST_FAIL);
					}
				}
			}
			catch(LocalizedException exc)
			{
				// The error code here is the event-log ID, not an HTTP status.
				string errMsg = exc.GetLocalizedMessage();
				int id = exc.GetMessageEventLogID();
				Trace.WriteLine("Error: "+ errMsg,_cat);
				res.SetResponseCode((int)System.Net.HttpStatusCode.InternalServerError);
                res.SetError(id, errMsg);
			}
			catch(Exception exc)
			{
				Trace.WriteLine("Error: "+ exc.Message,_cat);
				res.SetResponseCode((int)System.Net.HttpStatusCode.InternalServerError);
				res.SetError((int)System.Net.HttpStatusCode.InternalServerError,exc.Message);
			}

			return res;
		}

		#region IHttpHandler Members

		public void ProcessRequest (HttpContext context)
		{
			HttpResponse resp	= context.Response;
			
			// Clears any buffered output so the response body is only the XML result.
			resp.Clear();

			TestResultHolder res = ProcessTest(context);

			resp.Write(TestResultHolder.SaveXml(res));
			resp.ContentType	= "text/xml";
			// A failed test yields 500, a passed or skipped one 200.
			resp.StatusCode		= res.ResponseCode;
			resp.CacheControl	= "Private";
		}

		public bool IsReusable
		{
			get
			{
				// One instance may serve many requests; its fields are written only in the
				// constructor.
				return true;
			}
		}

		#endregion


		public static bool TestPassed(HttpContext context)
		{
			// Only the key's presence is checked, not its value.
			return ( context.Session!=null && context.Session["dsLoaded"]!=null );
		}
	}
}
