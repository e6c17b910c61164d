using System;

namespace BradaTro.UMPolling.Remote
{
	/// <summary>
	/// The queue the mailbox pollers hand their changes to (UMRemote at /UMPolling on Core, which
	/// passes them on to the queue database of the UMPolling Core plug-in).
	/// </summary>
	public interface ISharedQueue
	{
		void Add(SharedQueueItem item);

		void Add(SharedQueueItem[] items);
	}
}
