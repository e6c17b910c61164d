using System;

namespace ML.Svc
{
	/// <summary>
	/// A plug-in of the attendant service host. The host calls Init with itself, then Start,
	/// and Stop when the service ends.
	/// </summary>
	public interface IServicePlugin
	{
		/// <summary>
		/// Reads the plug-in's settings; false stops the host from starting the plug-in.
		/// </summary>
		bool Init(IServiceHost host);

		bool Start();

		void Stop();

		string GetPluginName();
	}
}
