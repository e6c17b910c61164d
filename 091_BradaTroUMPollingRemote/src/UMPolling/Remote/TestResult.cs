using System;

namespace BradaTro.UMPolling.Remote
{
	/// <summary>
	/// Outcome of a mailbox-sync connection test (UMRemote.TestUMPolling). The poller's test mode
	/// ends with this value as its exit code, so OK is 0.
	/// </summary>
	[Serializable]
	public enum TestResult
	{
		OK,
		Unknown,
		ExchangeFailed,
		ExchangeLoginFailed,
		QueryFailed,
		NoMailboxSyncFailed,
		MAPIFailed,
		DataSourceFailed,
		FailAutodiscovery
	}
}
