// Stand-in for xsp4: the object that lives in the ASP.NET application domain and runs requests there.
using System;
using System.Web;

namespace XspHost
{
	/// <summary>
	/// Runs one request inside the application domain.
	/// </summary>
	public class AppHost : MarshalByRefObject
	{
		public void Process(ListenerRequest request)
		{
			var wr = new WorkerRequest(request);
			HttpRuntime.ProcessRequest(wr);
			wr.WaitForEnd();
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}
	}
}
