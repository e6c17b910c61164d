// Stand-in for System.Management.Automation (Windows PowerShell), which the Troubleshooter uses to run
// Exchange management cmdlets through the Exchange snap-in. Neither PowerShell 1/2 nor the Exchange
// snap-in exists here, so AddPSSnapIn fails as PowerShell does for a snap-in that is not installed,
// and the report says that the command could not be run.
using System.Collections;
using System.Collections.ObjectModel;
using System.Management.Automation.Runspaces;

namespace System.Management.Automation
{
	/// <summary>
	/// Runs command text in a runspace. There is no PowerShell engine here: every command fails.
	/// </summary>
	public class RunspaceInvoke : IDisposable
	{
		public RunspaceInvoke(RunspaceConfiguration configuration)
		{
		}

		public Collection<PSObject> Invoke(string script, IEnumerable input, out IList errors)
		{
			errors = null;
			throw new RuntimeException(string.Format("Windows PowerShell is not available to run '{0}'.", script));
		}

		public void Dispose()
		{
		}
	}
}
