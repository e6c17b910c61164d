/*
 * Builds a weighted round-robin of index jobs from a shared dictionary of IndexData and returns
 * them one at a time. RefreshQueue sorts each index into a high, medium or low band and adds it
 * that band's multiplier number of times, so busier indexes come up more often. GetNextJob walks
 * the list with queuePointer. At the end of the list it rebuilds and starts over only if some
 * returned, not-held index was busy. Both constructors build the queue at once, so GetNextJob can
 * be called right after construction.
 */
using System;
using System.Collections.Generic;
using Search.Common;
namespace Search.Management
{
	/// <summary>
	/// Summary description for ServerJobQueue.
	/// </summary>
	[Serializable]
	public  class JobQueue
	{
		#region JobQueue member variables
		private const string cat = "JobQueue";
		private Dictionary<string, IndexData> indexList = null;
		/// <summary>
		/// Flat run order in which an index repeats once per weight; the same IndexData object
		/// appears several times, not copies of it.
		/// </summary>
		private List<IndexData> Queue = new List<IndexData>();
		/// <summary>
		/// Defaults of 3, 2 and 1 apply when the single-argument constructor is used.
		/// </summary>
		private int highMultiplier = 3;
		private int mediumMultiplier = 2;
		private int lowMultiplier = 1;
		/// <summary>
		/// Set to 0 by the RefreshQueue call in each constructor, so -1 is never used as an index.
		/// </summary>
		private int queuePointer = -1;
		/// <summary>
		/// Set when a job handed out this pass was busy and not held; it decides whether the queue
		/// restarts at the end.
		/// </summary>
		private bool reiterate = false;
		/// <summary>
		/// Copied into every index's ProcessFailed during RefreshQueue, so it must be set before
		/// that call.
		/// </summary>
		private bool processFailed = false;
		#endregion JobQueue member variables

		#region JobQueue Constructors 

		public JobQueue(Dictionary<string, IndexData> indexList , int highMultiplier , int mediumMultiplier , int lowMultiplier)
		{
			this.indexList = indexList;
			this.highMultiplier = highMultiplier;
			this.mediumMultiplier = mediumMultiplier;
			this.lowMultiplier = lowMultiplier;

			// Raising the flag around the first build marks every index ProcessFailed = true once;
			// later rebuilds from GetNextJob run with it false and clear the mark.
			processFailed = true;
			RefreshQueue(indexList);
			processFailed = false;

			System.Diagnostics.Trace.WriteLine(String.Format("JobQueue created : highMultiplier :{0} , mediumMultiplier :{1} , lowMultiplier :{2} ,", highMultiplier , mediumMultiplier , lowMultiplier) , cat );
		}

		public JobQueue(Dictionary<string, IndexData> indexList)
		{
			this.indexList = indexList;
			processFailed = true;
			RefreshQueue(indexList);
			processFailed = false;
	
			System.Diagnostics.Trace.WriteLine(String.Format("JobQueue created : highMultiplier :{0} , mediumMultiplier :{1} , lowMultiplier :{2} ,", highMultiplier , mediumMultiplier , lowMultiplier) , cat );
		}
		#endregion JobQueue Constructors 

		#region JobQueue public Methods

		/// <summary>
		/// Returns the entry at queuePointer and advances. With multipliers 3/2/1, busy A, active B
		/// and idle C with no messages, the queue is A,A,A,B,B,C and six calls return them in that
		/// order. If none was busy, the pointer stays at Count and later calls return null until
		/// RefreshQueue is called. Any exception is traced and also yields null.
		/// </summary>
		public IndexData GetNextJob()
		{
			System.Diagnostics.Trace.WriteLine(">> GetNextJob()", cat);

			try
			{
				if(queuePointer < Queue.Count)
				{
					IndexData jobIndex = (IndexData)Queue[queuePointer];

					System.Diagnostics.Trace.WriteLine(String.Format(" Returned index {0}" , jobIndex.DatabaseGuid) , cat );
					// Busy means the index is in Search or Index, or is merging; a held index
					// never requests another pass.
					if((!jobIndex.Hold)&&((jobIndex.CurrentState == IndexState.Search) || (jobIndex.CurrentState == IndexState.Index) ||(jobIndex.MergeState != MergeState.None)))
						reiterate = true;
					queuePointer++;
			
					// The list is rebuilt from the live dictionary, not reused, so state changes
					// since the last pass move indexes between bands.
					if(queuePointer == Queue.Count)
					{
						if(reiterate == true)
						{			
							reiterate = false;
							RefreshQueue(indexList);
							queuePointer = 0;
						}
					}
				
					System.Diagnostics.Trace.WriteLine("<< GetNextJob()", cat);
					return jobIndex;
				}
			}
			catch(Exception e)
			{
				System.Diagnostics.Trace.WriteLine(String.Format("Error: Getting Next Job from Queue : {0}", e.Message ), cat );
			}
			System.Diagnostics.Trace.WriteLine(String.Format("<< GetNextJob() - returned null"), cat);
		
			return null;
		}


		/// <summary>
		/// Clears the list and the pass flag before classifying, so a failure midway leaves a
		/// partial queue with the pointer at 0.
		/// </summary>
		public void RefreshQueue(Dictionary<string, IndexData> indexList)
		{
			System.Diagnostics.Trace.WriteLine(String.Format(">> RefreshQueue()"), cat);

			Queue.Clear();
			queuePointer = 0;
			reiterate = false;


			List<IndexData>highPriorityList = new List<IndexData>();
			List<IndexData>mediumPriorityList = new List<IndexData>();
			List<IndexData>lowPriorityList = new List<IndexData>();

			System.Diagnostics.Trace.WriteLine("Adding Jobs in Queue : ", cat );
			try
			{
			
				foreach(KeyValuePair<string, IndexData> pair in indexList)
				{
					// Applied to every index in the dictionary, whatever band it lands in.
					if(processFailed)
						pair.Value.ProcessFailed = true;
					else
						pair.Value.ProcessFailed = false;
			
					// The branches are checked in order and the first match wins, so a busy index
					// is high priority even if it is also active.
					if((pair.Value.CurrentState == IndexState.Search)||(pair.Value.CurrentState == IndexState.Index)||(pair.Value.MergeState != MergeState.None))
					{
						for(int i=0; i< highMultiplier; i++)
						{
							highPriorityList.Add(pair.Value);
						}
					}
					else if(pair.Value.Active)
					{
						for(int i=0; i< mediumMultiplier; i++)
						{
							mediumPriorityList.Add(pair.Value);
						}
					}
					else if(pair.Value.MessagesProcessed >= 700)
					{
						// Only inactive, idle indexes reach this step; 700 or more processed
						// messages promotes them to the high weight.
						for(int i=0; i< highMultiplier; i++)
						{
							highPriorityList.Add(pair.Value);
						}
					}
					else if(pair.Value.MessagesProcessed >= 1)
					{
						for(int i=0; i< mediumMultiplier; i++)
						{
							mediumPriorityList.Add(pair.Value);
						}
					}
					else //messagesProcessed = 0
					{
						// Only an idle, inactive index with a count below 1 lands here and gets
						// the smallest weight.
						for(int i=0; i< lowMultiplier; i++)
						{
							lowPriorityList.Add(pair.Value);
						}
					}
			
				}

				// fill Queue in priority order
				// high priority
				System.Diagnostics.Trace.WriteLine("        *** High Priority ***" , cat );

				// Bands are added in order, so every high entry comes before any medium entry, and
				// every medium entry before any low one.
				Queue.AddRange(highPriorityList);
				for(int i=0; i< highPriorityList.Count; i++)
				{
					System.Diagnostics.Trace.WriteLine(String.Format("     {0} - {1}", highPriorityList[i].DatabaseGuid , highPriorityList[i].CurrentState) , cat );
				}

				// medium priority
				Queue.AddRange(mediumPriorityList);

				System.Diagnostics.Trace.WriteLine("         *** Med Priority ***" , cat );
				for(int i=0; i< mediumPriorityList.Count ; i++)
				{
					System.Diagnostics.Trace.WriteLine(String.Format("        {0} - {1}", mediumPriorityList[i].DatabaseGuid , mediumPriorityList[i].CurrentState) , cat );
				}

				// low priority
				Queue.AddRange(lowPriorityList);

				System.Diagnostics.Trace.WriteLine("        *** Low Priority ***" , cat );
				for(int i=0; i< lowPriorityList.Count; i++)
				{
					System.Diagnostics.Trace.WriteLine(String.Format("        {0} - {1}", lowPriorityList[i].DatabaseGuid , lowPriorityList[i].CurrentState) , cat );

				}//for
			}
			catch(Exception e)
			{
				System.Diagnostics.Trace.WriteLine(String.Format("Error: RefreshQueue() - {0}", e.Message ), cat );
			}
		
			System.Diagnostics.Trace.WriteLine(String.Format("<< RefreshQueue()"), cat);
		}

		#endregion JobQueue public Methods	


		#region JobQueue Private Methods

		private void SortQueue()
		{
			System.Diagnostics.Trace.WriteLine(String.Format(">> SortQueue()"), cat);


			System.Diagnostics.Trace.WriteLine(String.Format("<< SortQueue()"), cat);
		}
		#endregion JobQueue Private Methods
	}//JobQueueManagement
}
