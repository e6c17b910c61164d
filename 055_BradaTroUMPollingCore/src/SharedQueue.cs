using System;
using System.Diagnostics;
using BradaTro.UMPolling.Remote;

namespace BradaTro.UMPolling.Core
{
	/// <summary>
	/// The queue database as the pollers see it: the Core plug-in registers this object with
	/// UMRemote (/UMPolling), which hands on every item the pollers add. Each call is written
	/// and committed as one batch.
	/// </summary>
	public class SharedQueue : MarshalByRefObject, ISharedQueue
	{
		const string _cat = "UMPoll";

		private readonly Queue1 queue;
		private readonly object sync = new object();

		public SharedQueue(Queue1 queue)
		{
			if (queue == null)
				throw new ArgumentNullException("queue");
			this.queue = queue;
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}

		public void Add(SharedQueueItem item)
		{
			this.Add(new SharedQueueItem[] { item });
		}

		public void Add(SharedQueueItem[] items)
		{
			if (items == null)
				throw new ArgumentNullException("items");
			lock (this.sync)
			{
				foreach (SharedQueueItem item in items)
				{
					if (item == null)
						continue;
					this.queue.Add(item.SourceKey, item.ParentSourceKey, item.Hash ?? String.Empty, item.FolderPath,
						item.Operation, item.MsgId ?? String.Empty, item.ReceivedDateTime, item.UserGuid, item.FolderType);
				}
				this.queue.CloseAndPersist();
			}
			Trace.WriteLine("Queued " + items.Length + " item(s)", _cat);
		}
	}
}
