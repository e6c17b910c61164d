// Stand-in for System.Management.Automation (Windows PowerShell), which the Troubleshooter uses to run
// Exchange management cmdlets through the Exchange snap-in. Neither PowerShell 1/2 nor the Exchange
// snap-in exists here, so AddPSSnapIn fails as PowerShell does for a snap-in that is not installed,
// and the report says that the command could not be run.

namespace System.Management.Automation.Runspaces
{
	/// <summary>
	/// The configuration of a runspace. No snap-in is registered here, so AddPSSnapIn throws as
	/// PowerShell does for a snap-in that is not installed.
	/// </summary>
	public class RunspaceConfiguration
	{
		private RunspaceConfiguration()
		{
		}

		public static RunspaceConfiguration Create()
		{
			return new RunspaceConfiguration();
		}

		public PSSnapInInfo AddPSSnapIn(string name, out PSSnapInException warning)
		{
			warning = null;
			throw new PSArgumentException(string.Format("The Windows PowerShell snap-in '{0}' is not installed on this machine.", name));
		}
	}
}
