/*
 * Carries a count limit, a stop event, a semaphore and a sync manager, all fixed by the
 * constructor, for a running job to read.
 */
using System.Threading;

using Search.Meta;
using Search.Management;
using dtSearch.Engine;

namespace Search.Indexer
{
	class RunningJobParams 
	{
		private int maxCount;
		private ManualResetEvent stopEvent = null;
		
		private Semaphore pool;
		private State state;
		private SyncManager syncManager;

		public int MaxCount
		{
			get { return maxCount; }
		}

		public ManualResetEvent StopEvent
		{
			get { return stopEvent; }
		}

		public Semaphore Pool
		{
			get { return pool; }
		}

		public State State
		{
			get { return state; }
			// State is the only member that can be written after construction, so it can change
			// while the other four stay fixed.
			set { state = value; }
		}

		public SyncManager SyncManager
		{
			get { return syncManager; }
		}

		public RunningJobParams(int _maxCount, 					
													  ManualResetEvent _stopEvent, 					
														Semaphore _pool,
														SyncManager _syncManager)
		{
			this.maxCount = _maxCount;																	
			this.stopEvent = _stopEvent;																	
			this.pool = _pool;
			this.syncManager = _syncManager;
		}
	}
}
