using System;

namespace ML.Remoting
{
	/// <summary>
	/// A component that the remoting host loads from RSettings.xml and publishes under its URI.
	/// </summary>
	public interface IRemotingComponent
	{
		/// <summary>
		/// Reads the component's settings from the configuration folder; false leaves it unpublished.
		/// </summary>
		bool Init(string configDir);

		void UnInit();
	}
}
