// Stand-in for System.Management.Automation (Windows PowerShell), which the Troubleshooter uses to run
// Exchange management cmdlets through the Exchange snap-in. Neither PowerShell 1/2 nor the Exchange
// snap-in exists here, so AddPSSnapIn fails as PowerShell does for a snap-in that is not installed,
// and the report says that the command could not be run.

namespace System.Management.Automation
{
	public class RuntimeException : SystemException
	{
		public RuntimeException(string message) : base(message)
		{
		}
	}

	public class PSArgumentException : ArgumentException
	{
		public PSArgumentException(string message) : base(message)
		{
		}
	}

	/// <summary>
	/// A warning from loading a snap-in (returned, not thrown).
	/// </summary>
	public class PSSnapInException : RuntimeException
	{
		public PSSnapInException(string message) : base(message)
		{
		}
	}

	public class PSSnapInInfo
	{
		public string Name { get; internal set; }
	}
}
