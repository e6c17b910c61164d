/*
 * Keeps an in-memory table of per-database index records, built from the configuration service
 * (CS) list and each index's index.xml, and decides which component may use an index at a given
 * moment. The indexer asks through UseIndex and reports back through the four-argument
 * ReleaseIndex; search and statistics ask through UseIndex and finish through either ReleaseIndex
 * overload. Each state change is written back to index.xml, but only after a VSS participation
 * check, and the write is skipped when a shutdown is in progress. The table is shared behind a
 * static ReaderWriterLock, and lookups reload it from the CS when its size no longer matches. Init
 * must run before any other call, and the TRACE define keeps every Trace.WriteLine call compiled
 * in.
 */
#define TRACE
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.Remoting;
using System.Threading;

using BradaTro.CS;
using BradaTro.Ada;
using BradaTro.Ada.Security;
using ML.Remoting;
using LANDETRO.VSS;
using Store.Core;

namespace Search.Management
{
	/// <summary>
	/// This is the Index Mangement Class
	/// </summary>
	public class Management : MarshalByRefObject, IRemotingComponent
	{
		/// <summary>
		/// Category passed to every Trace.WriteLine call, so this component's output can be
		/// filtered.
		/// </summary>
		private const string CAT = "Management";
		
		/// <summary>
		/// Name of the per-index state file, always combined with the index's root directory
		/// (IndexPath or the CS RootPath).
		/// </summary>
		private const string INDEXCONFIG = "index.xml";
		/// <summary>
		/// Name of the file holding the next scheduled merge time, resolved against configDir.
		/// </summary>
		private const string MANAGEMENTCONFIGPATH = "management.xml";
		
		/// <summary>
		/// First Management object constructed; CreateInstance returns it to every caller so they
		/// share one table and one VSS listener.
		/// </summary>
		private static Management instance = null;
		private static readonly Object instanceLock = new Object(); 
		/// <summary>
		/// Guards every read and write of indexList; it is static while the dictionary belongs to
		/// an instance, so all instances contend on the same lock.
		/// </summary>
		private static ReaderWriterLock indexListLock = new ReaderWriterLock();
		
		/// <summary>
		/// Keyed by database guid; the full reload stores keys in lower case and GetIndex
		/// lowercases its argument, so lookups through GetIndex match regardless of the caller's
		/// casing. It stays null until Init runs.
		/// </summary>
		private Dictionary<string,IndexData> indexList = null;
		
		private BradaTro.CS.CSLocalCache csl;
		private string configDir;
		/// <summary>
		/// Created on the first GetIndexJob call from the current indexList and refreshed whenever
		/// it runs out of jobs.
		/// </summary>
		private JobQueue Queue;
		/// <summary>
		/// Created in Init and stopped in UnInit; every index.xml or management.xml write goes
		/// through its participation check.
		/// </summary>
		private VssWriterListener vssWriter;

		/// <summary>
		/// Direct construction still works, but only the first object ever built is recorded as the
		/// shared instance; later ones run on their own fields and do not replace it.
		/// </summary>
		public Management()
		{
            //This is done to prevent two instances of the management component
            // from being initialised.
            lock (instanceLock)
            {
				//This is also done to share the same resource amongst other components.
                if (instance == null)
                {
                    instance = this;
                }
            }
		}

		/// <summary>
        /// Creates an instance of the Management class.
        /// </summary>
        /// <returns>Instance of Management</returns>
        public static Management CreateInstance()
        {
            // Checking and assigning under the same lock as the constructor means two concurrent
            // first calls cannot both create and publish an instance.
            lock (instanceLock)
            {
                if (instance == null)
                {
                    instance = new Management();
                }
                return instance;
            }
        }

		/// <summary>
		/// Gets the information about whether a specified index should be used in the 
		/// specified index operation.
		/// </summary>
		/// <param name="operation"></param>
		/// <param name="guid"></param>
		/// <param name="state"></param>
		/// <returns>Whether or not the Search or Index Compnent should use the 
		/// index specified</returns>
		public bool UseIndex(IndexOperation operation, string guid, out State state)
		{
			// Grants or refuses an operation on an index and, for indexing, returns through state
			// what the indexer should do next; granting also sets flags (Indexing,
			// SearchInProgress) that the matching ReleaseIndex clears.
			Trace.WriteLine("UseIndex() : >>", CAT);
			Trace.WriteLine(String.Format("Guid = {0}, operation: {1}", guid, operation), CAT);
			
			IndexData data = null;
			state = null;
			
			// cache=false refreshes this one entry from index.xml before deciding, so the decision
			// uses the latest persisted state.
			data = GetIndex(guid, false);
			
			if (data == null)
			{
				Trace.WriteLine(String.Format("Warning: Index with GUID: {0} not found", guid), CAT);
				Trace.WriteLine("UseIndex() : <<", CAT);
				// An unknown guid is refused for Index and Search but allowed for Statistics.
				if (operation == IndexOperation.Statistics)
					return true;
				return false;
			}

			switch(operation)
			{
				case IndexOperation.Index:
					// A held index is never handed to the indexer, whatever its state.
					if (!data.Hold)
					{
						switch(data.CurrentState)
						{
							// different handling if the index is unavailable
							case Search.Common.IndexState.Unavailable:
								// An unusable index is flagged New and saved, and the indexer is
								// told to rebuild starting with cookie number 1; the record still
								// reads New, so the next Index request moves it on to
								// Initialising.
								RebuildIndex(guid);
								Cookie ncookie = new Cookie();
								ncookie.Number = 1;
								state = new State(Search.Common.IndexState.New, MergeState.None, ncookie, null, data.ProcessFailed);
								return true;
							case Search.Common.IndexState.New:
								//no rebuilds should be allowed on indexes that are being used by Search
								if(data.SearchInProgress)
								{
									Trace.WriteLine(String.Format("Warning: Index {0} is used by Search...Cannot Rebuild Now ", data.DatabaseGuid), CAT);
									Trace.WriteLine("UseIndex() : <<", CAT);
									return false;
								}
								else
								{
									Trace.WriteLine(String.Format("Index {0} currently in Rebuild state...changing to Initialising", data.DatabaseGuid), CAT);
									// Initialising is kept only in memory while index.xml still
									// says New; the reload in GetIndexList keeps this value
									// instead of falling back to New. The indexer itself is still
									// told New.
									data.CurrentState = Search.Common.IndexState.Initialising;
									Cookie cookieInit = new Cookie(data.TimeStamp, data.LocalTimeStamp);
									state = new State(Search.Common.IndexState.New, MergeState.None, cookieInit, null, data.ProcessFailed);
									Trace.WriteLine(String.Format("UseIndex(): << Index {0} - state returned : {1} + cookie", data.DatabaseGuid, state.IndexState), CAT);
									Trace.WriteLine("UseIndex() : <<", CAT);
									return true;
								}
							case Search.Common.IndexState.Normal:
								// A pending merge step takes priority over normal indexing: the
								// indexer receives state Indexing with the current step and no
								// cookie, and ReleaseIndex moves the step on when it reports back.
								if (data.MergeState == MergeState.MergeMeta)
								{
									state = new State(Search.Common.IndexState.Indexing, MergeState.MergeMeta, null, null, data.ProcessFailed);
									Trace.WriteLine(String.Format("Index : {0} - MergeState set to Merging", data.DatabaseGuid), CAT);
								}
								else if (data.MergeState == MergeState.MergeIndex)
								{
									state = new State(Search.Common.IndexState.Indexing, MergeState.MergeIndex, null, null, data.ProcessFailed);
								}
								else if (data.MergeState == MergeState.MergeDelSubIndexes)
								{
									state = new State(Search.Common.IndexState.Indexing, MergeState.MergeDelSubIndexes, null, null, data.ProcessFailed);
								}
								else
								{
									// Normal indexing resumes from the stored TimeStamp; the
									// Indexing flag stays set until ReleaseIndex receives a Normal
									// state.
									data.Indexing = true;
									Cookie cookie = new Cookie(data.TimeStamp);
									state = new State(Search.Common.IndexState.Normal, MergeState.None, cookie, null, data.ProcessFailed);
									// LatestTimeStamp travels with the state only in Normal mode;
									// ReleaseIndex copies it back when the run ends.
									state.LatestTimeStamp = data.LatestTimeStamp;
									Trace.WriteLine(String.Format("Index : {0} -Index.Indexing set to TRUE", data.DatabaseGuid), CAT);
								}
								Trace.WriteLine(String.Format("UseIndex(): << Index {0} - state returned : {1} + timestamp", data.DatabaseGuid, state.IndexState), CAT);
								Trace.WriteLine("UseIndex() : <<", CAT);
								return true;
							// Same merge handling as Normal; without a pending merge, bulk
							// indexing is given both the stored TimeStamp and LocalTimeStamp so it
							// can continue from where the last bulk run stopped.
							case Search.Common.IndexState.Bulk:
								if (data.MergeState == MergeState.MergeMeta)
								{
									state = new State(Search.Common.IndexState.Indexing, MergeState.MergeMeta, null, null, data.ProcessFailed);
									Trace.WriteLine(String.Format("Index : {0} - MergeState set to Merging", data.DatabaseGuid), CAT);
								}
								else if (data.MergeState == MergeState.MergeIndex)
								{
									state = new State(Search.Common.IndexState.Indexing, MergeState.MergeIndex, null, null, data.ProcessFailed);
								}
								else if (data.MergeState == MergeState.MergeDelSubIndexes)
								{
									state = new State(Search.Common.IndexState.Indexing, MergeState.MergeDelSubIndexes, null, null, data.ProcessFailed);
								}
								else
								{
									data.Indexing = true;
									Cookie cookie = new Cookie(data.TimeStamp, data.LocalTimeStamp);
									state = new State(Search.Common.IndexState.Bulk, MergeState.None, cookie, null, data.ProcessFailed);
									Trace.WriteLine(String.Format("Index : {0} -Index.Indexing set to True", data.DatabaseGuid), CAT);
								}
								Trace.WriteLine(String.Format("UseIndex(): << Index {0} - state returned : {1} + timestamp", data.DatabaseGuid, state.IndexState), CAT);
								Trace.WriteLine("UseIndex() : <<", CAT);
								return true;
							// Initialising, Indexing and any other state refuse indexing, so a
							// rebuild already under way is not handed out twice.
							default:
								Trace.WriteLine(String.Format("Warning: Indexing is not possible when index state is {0}", data.CurrentState), CAT);
								Trace.WriteLine("UseIndex() : <<", CAT);
								return false;
						}
					}
					else
					{
						Trace.WriteLine(String.Format("Warning: Index {0} is on hold. ", data.DatabaseGuid), CAT);
						Trace.WriteLine("UseIndex() : <<", CAT);
						return false;
					}
				case IndexOperation.Search:
					// Search needs a built, unchanging index: New, Initialising, Unavailable, or
					// any pending merge step all refuse it. Hold is not tested here.
					if (data.CurrentState == Search.Common.IndexState.New || data.CurrentState == Search.Common.IndexState.Initialising || data.CurrentState == Search.Common.IndexState.Unavailable || data.MergeState != MergeState.None)
					{
						Trace.WriteLine(String.Format("Warning: Index {0} - search requested.. IndexState: {1} - returned false", data.DatabaseGuid, data.CurrentState), CAT);
						Trace.WriteLine("UseIndex() : <<", CAT);
						return false;
					}
					// Stays set until a ReleaseIndex for Search or Statistics; while it is set,
					// UseIndex refuses to start a rebuild of a New index.
					data.SearchInProgress = true;
					Trace.WriteLine(String.Format("UseIndex(): << Index {0} - search requested.. IndexState: {1} - returned true", data.DatabaseGuid, data.CurrentState), CAT);
					Trace.WriteLine("UseIndex() : <<", CAT);
					return true;
				// Statistics follows the same rules as Search and sets the same flag.
				case IndexOperation.Statistics:
					if (data.CurrentState == Search.Common.IndexState.New || data.CurrentState == Search.Common.IndexState.Initialising || data.CurrentState == Search.Common.IndexState.Unavailable || data.MergeState != MergeState.None)
					{
						Trace.WriteLine(String.Format("Warning: Index {0} - statistics requested.. IndexState: {1} - returned false", data.DatabaseGuid, data.CurrentState), CAT);
						Trace.WriteLine("UseIndex() : <<", CAT);
						return false;
					}
					data.SearchInProgress = true;
					Trace.WriteLine(String.Format("UseIndex(): << Index {0} - statistics requested.. IndexState: {1} - returned true", data.DatabaseGuid, data.CurrentState), CAT);
					Trace.WriteLine("UseIndex() : <<", CAT);
					return true;
			}
			
			// Reached only by an operation value that none of the three cases handles; it is
			// traced as not found and refused.
			Trace.WriteLine(String.Format("Warning: Index with GUID: {0} not found", guid), CAT);
			Trace.WriteLine("UseIndex() : <<", CAT);
			if (operation == IndexOperation.Statistics)
					return true;

			return false;
		}
		

		/// <summary>
		/// This releases the Index and marks the IndexData to indicate that
		/// the index is no longer used. 
		/// This method is called by the Search Component after a search or Statistics
		/// has been recorded .
		/// </summary>
		/// <param name="operation"></param>
		/// <param name="guid"></param>
		/// <returns></returns>
		public bool ReleaseIndex(IndexOperation operation, string guid)
		{
			Trace.WriteLine("ReleaseIndex() : >>", CAT);
			// The two-argument overload only clears the search flag; indexing must report its
			// resulting state through the four-argument overload.
			if (operation == IndexOperation.Index)
			{
				Trace.WriteLine("Error: Index Operation not allowed to use ReleaseIndex(IndexOperation,guid)", CAT);
				Trace.WriteLine("ReleaseIndex() : <<", CAT);
				return false;
			}
			else
			{
				IndexData data = GetIndex(guid, true);
				if (data != null)
				{
					// Uses the cached record without reloading, so releasing does not cost a CS
					// round trip.
					data.SearchInProgress = false;
					Trace.WriteLine("ReleaseIndex() : <<", CAT);
					return true;
				}
				else
				{
					Trace.WriteLine(String.Format("Error: Index with DBGuid : {0} does not exist ", guid), CAT);
					Trace.WriteLine("ReleaseIndex() : <<", CAT);
					return false;
				}
			}
		}
		
		/// <summary>
		/// This is called by the Index Component after it completes updating or
		/// rebuilding an index.
		/// It updates the Index with the State returned and it's timestamps
		/// </summary>
		/// <param name="guid"></param>
		/// <param name="state"></param>
		/// <returns></returns>
		public bool ReleaseIndex(IndexOperation operation, string guid, State state , Error error )
		{
			// Applies the result an indexer or searcher reports back, advances the index's state
			// machine, and saves index.xml for every indexing outcome except a null cookie in
			// Bulk.
			Trace.WriteLine("ReleaseIndex() : >>", CAT);
			IndexData data = GetIndex(guid, true);
			if (data != null)
			{
				// A run that only reprocessed failed messages clears that request and returns
				// early, leaving state, timestamps and the Indexing flag unchanged.
				if (state != null && state.ProcessFailed)
				{
					data.ProcessFailed = false;
					Trace.WriteLine(String.Format("Process of failed messages by index {0} ready", data.DatabaseGuid), CAT);
					Trace.WriteLine("ReleaseIndex() : <<", CAT);
					return true;
				}
					

				// Either overload can end a search or statistics call; both only clear
				// SearchInProgress.
				if (operation == IndexOperation.Search || operation == IndexOperation.Statistics)
				{
					data.SearchInProgress = false;
					Trace.WriteLine(String.Format("Search flag unset on index {0}", data.DatabaseGuid), CAT);
					Trace.WriteLine("ReleaseIndex() : <<", CAT);
					return true;
				}
				
				if (operation == IndexOperation.Index)
				{
					// An error naming a next state other than Indexing overrides whatever the
					// indexer returned.
					if (error != null && error.NextOperation != Search.Common.IndexState.Indexing) 
					{
						// The in-memory state changes before the save, so a skipped or failed save
						// leaves memory and index.xml out of step until the next reload.
						data.CurrentState = error.NextOperation;
						try
						{
							// The participation object is disposed right after the write; during a
							// shutdown the method returns false without writing.
							using(VssWriterListener.VssParticipation participation = vssWriter.CheckVssParticipation())
							{
								if (participation == VssWriterListener.VssParticipation.ShutdownInProgress)
								{
									return false;
								}

								IndexData.Save(Path.Combine(data.IndexPath, INDEXCONFIG), data);
							}
						}
						catch (Exception e)
						{
							Trace.WriteLine(String.Format("Error: Saving index.xml in {0} : {1}", data.IndexPath, e.Message), CAT);
							Trace.WriteLine("ReleaseIndex() : <<", CAT);
							return false;
						}
						Trace.WriteLine("ReleaseIndex() : <<", CAT);
						return true;
					}
					else
					{
						// UseIndex moves New to Initialising when it hands out a rebuild, so New
						// here means RebuildIndex ran after the job was handed out; the reported
						// result is dropped and the rebuild request is kept.
						if (data.CurrentState == Search.Common.IndexState.New)
						{
							return true;
						}

						if (state != null)
						{
							switch (state.IndexState)
							{
								case Search.Common.IndexState.New:
									// A finished rebuild is followed by bulk indexing from
									// scratch, so the timestamps are reset: TimeStamp 0 and
									// LocalTimeStamp Int64.MinValue, which the Bulk branch treats
									// as "no local stamp".
									data.CurrentState = Search.Common.IndexState.Bulk;
									data.TimeStamp = 0;
									data.LocalTimeStamp = Int64.MinValue;
									data.MergeState = MergeState.None;
									Trace.WriteLine(String.Format("Index : {0} - Index.CurrentState set to Bulk", data.DatabaseGuid), CAT);
									try
									{
										// The rebuild removed the old sub-indexes, so their
										// records are dropped before saving.
										data.SubIndexes.Clear();

										using(VssWriterListener.VssParticipation participation = vssWriter.CheckVssParticipation())
										{
											if (participation == VssWriterListener.VssParticipation.ShutdownInProgress)
											{
												return false;
											}

											IndexData.Save(Path.Combine(data.IndexPath, INDEXCONFIG), data);
										}
									}
									catch (Exception e)
									{
										Trace.WriteLine(String.Format("Error: Error saving index.xml in {0} : {1}", data.IndexPath, e.Message), CAT);
										Trace.WriteLine("ReleaseIndex() : <<", CAT);
										return false;
									}
									Trace.WriteLine("ReleaseIndex() : <<", CAT);
									return true;
								case Search.Common.IndexState.Normal:
									data.CurrentState = Search.Common.IndexState.Normal;
									// Cookie.Number becomes the point the next Normal run resumes
									// from, and the sub-index set is replaced by the one the
									// indexer reported.
									data.TimeStamp = state.Cookie.Number;
									data.SubIndexes = state.SubIndexes;
									data.LatestTimeStamp = state.LatestTimeStamp;
									data.Indexing = false;
									Trace.WriteLine(String.Format("Index : {0} -Index.Indexing set to false", data.DatabaseGuid), CAT);
									try
									{
										using(VssWriterListener.VssParticipation participation = vssWriter.CheckVssParticipation())
										{
											if (participation == VssWriterListener.VssParticipation.ShutdownInProgress)
											{
												return false;
											}

											IndexData.Save(Path.Combine(data.IndexPath, INDEXCONFIG), data);
										}
									}
									catch (Exception e)
									{
										Trace.WriteLine(String.Format("Error: Error saving index.xml in {0} : {1}", data.IndexPath, e.Message), CAT);
										Trace.WriteLine("ReleaseIndex() : <<", CAT);
										return false;
									}
									Trace.WriteLine("ReleaseIndex() : <<", CAT);
									return true;
								case Search.Common.IndexState.Bulk:
									// Indexing is cleared before the null-cookie check, so even
									// that early return releases the index, but nothing is saved
									// on that path.
									data.Indexing = false;
									data.SubIndexes = state.SubIndexes;
									//To prevent a nullreference exception. if the cookie is null then do not update the timestamps
									if ( state.Cookie == null )
									{
										Trace.WriteLine(String.Format("Error : Index {0} - Received null Cookie - TimeStamp will not be updated", data.DatabaseGuid), CAT);
										return true;
									}
									
									Trace.WriteLine(String.Format("Index Timestamp : {0} Cookie TimeStamp {1}", data.TimeStamp, state.Cookie.Number), CAT);
									Trace.WriteLine(String.Format("Index LocalTimestamp : {0} Cookie LocalTimeStamp {1}", data.LocalTimeStamp, state.Cookie.LocalTimestamp), CAT);
									// The bulk run has caught up when the returned cookie equals
									// one built from the stored TimeStamp and LocalTimeStamp; the
									// index then switches to Normal.
									if (state.Cookie.Equals(new Cookie(data.TimeStamp, data.LocalTimeStamp)))
									{
										data.CurrentState = Search.Common.IndexState.Normal;
										// For example, a returned LocalTimestamp of 900 makes 900
										// the new TimeStamp, while Int64.MinValue keeps the stored
										// TimeStamp.
										if (state.Cookie.LocalTimestamp != Int64.MinValue)
											data.TimeStamp = state.Cookie.LocalTimestamp;
										Trace.WriteLine(String.Format("Index : {0} - Index.CurrentState set to Normal", data.DatabaseGuid), CAT);
									}
									else
									{
										// Not caught up yet: the returned pair is stored so the
										// next Bulk job from UseIndex continues from it.
										data.CurrentState = Search.Common.IndexState.Bulk;
										data.LocalTimeStamp = state.Cookie.LocalTimestamp;
										data.TimeStamp = state.Cookie.Number;
									}

									try
									{
										using(VssWriterListener.VssParticipation participation = vssWriter.CheckVssParticipation())
										{
											if (participation == VssWriterListener.VssParticipation.ShutdownInProgress)
											{
												return false;
											}

											IndexData.Save(Path.Combine(data.IndexPath, INDEXCONFIG), data);
										}
									}
									catch (Exception e)
									{
										Trace.WriteLine(String.Format("Error: Error saving index.xml in {0} : {1}", data.IndexPath, e.Message), CAT);
										Trace.WriteLine("ReleaseIndex() : <<", CAT);
										return false;
									}
									Trace.WriteLine("ReleaseIndex() : <<", CAT);
									return true;
								case Search.Common.IndexState.Indexing:
									// Advances MergeMeta to MergeIndex, then to
									// MergeDelSubIndexes, then to None, one step per successful
									// report; with an error the step is kept, so UseIndex hands
									// out the same step again.
									if (data.MergeState != MergeState.None)
									{
										switch(data.MergeState)
										{
											case MergeState.MergeMeta:
												if (error == null)
												{
													data.MergeState = MergeState.MergeIndex;
													Trace.WriteLine(String.Format("Index {0} changed MergeState from {1} to {2}", data.DatabaseGuid, MergeState.MergeMeta, data.MergeState), CAT);
												}
												else
												{
													Trace.WriteLine(String.Format("Error: Index {0} remained in MergeState {1} ", data.DatabaseGuid, MergeState.MergeMeta), CAT);
												}
												break;

											case MergeState.MergeIndex:
												if (error == null)
												{
													data.MergeState = MergeState.MergeDelSubIndexes;
													Trace.WriteLine(String.Format("Index {0} changed MergeState from {1} to {2}", data.DatabaseGuid, MergeState.MergeIndex, data.MergeState), CAT);
												}
												else
												{
													Trace.WriteLine(String.Format("Index {0} remained in MergeState {1} because of an error", data.DatabaseGuid, MergeState.MergeIndex), CAT);
												}
												break;
											case MergeState.MergeDelSubIndexes:
												if (error == null)
												{
													data.MergeState = MergeState.None;
													Trace.WriteLine(String.Format("Index {0} changed MergeState from {1} to {2}", data.DatabaseGuid, MergeState.MergeDelSubIndexes, data.MergeState), CAT);
													// After the last step the sub-index records are
													// cleared, matching the deleted sub-index
													// directories.
													data.SubIndexes.Clear();
												}
												else
												{
													Trace.WriteLine(String.Format("Index {0} remained in MergeState {1} because of an error", data.DatabaseGuid, MergeState.MergeDelSubIndexes), CAT);
												}
												break;
										}
									}

									// The record is saved even when the merge step did not advance
									// or no merge was pending.
									try
									{
										using(VssWriterListener.VssParticipation participation = vssWriter.CheckVssParticipation())
										{
											if (participation == VssWriterListener.VssParticipation.ShutdownInProgress)
											{
												return false;
											}

											IndexData.Save(Path.Combine(data.IndexPath, INDEXCONFIG), data);
										}
									}
									catch (Exception e)
									{
										Trace.WriteLine(String.Format("Error: Error saving index.xml in {0} : {1}", data.IndexPath, e.Message), CAT);
										Trace.WriteLine("ReleaseIndex() : <<", CAT);
										return false;
									}
									Trace.WriteLine("ReleaseIndex() : <<", CAT);
									return true;
							}
						}
					}
				}
			}

			// Also reached for an Index release with a null state, or a state value none of the
			// cases handle, not only for an unknown guid.
			Trace.WriteLine(String.Format("Error: Index with key {0} was not found", guid), CAT);
			Trace.WriteLine("ReleaseIndex() : <<", CAT);
			return false;
		}

		/// <summary>
		/// Gets the number of failed messages currently store within the service.
		/// </summary>
		/// <returns></returns>
		public uint GetFailedMessages(string path)
		{
			// Counts the entries in the failed-message store at path; a missing directory, a null
			// load result or any load error all give 0.
			Trace.WriteLine(">> GetFailedMessages()", CAT);

			if (Directory.Exists(path))
			{
				try
				{
					Search.Common.FailedMessages list = Search.Common.FailedMessages.Load(path);
					if (list != null)
						return (uint)list.Messages.Length;


				}
				catch (Exception e)
				{
					Trace.WriteLine(String.Format("Error: Loading FailedMessages.xml : {0}", e.Message), CAT);
				}
			}
			return 0;
		}

		/// <summary>
		/// Sets an index to synchronise its current data/message with the one in the CS
		/// </summary>
		/// <param name="guid"></param>
		/// <returns></returns>
		public bool ProcessFailed(string guid)
		{
			// GetIndex returns null for an unknown guid, so the property assignment throws; the
			// catch turns that into a false result.
			Trace.WriteLine("ProcessFailed() : <<", CAT);
			try
			{
				IndexData data = GetIndex(guid, true);
				data.ProcessFailed = true;
				Trace.WriteLine("ProcessFailed() : <<", CAT);
				return true;

			}
			catch (Exception e)
			{
				Trace.WriteLine(String.Format("Error: ProcessFailed() - {0}", e.Message), CAT);
				return false;
			}
		}

		/// <summary>
		/// Gets an Instance of an indexData object from an Index Directory
		/// </summary>
		/// <param name="path">The directory where the index resides</param>
		/// <returns></returns>
		public IndexData GetIndex(string path)
		{
			// Loads a record straight from an index.xml at path, then takes its sub-indexes from
			// the shared table entry with the same DatabaseGuid.
			IndexData data = null;
			Trace.WriteLine(">> GetIndex()", CAT);
			int count = 0;
			
			try
			{
				Trace.WriteLine(String.Format("Trying to Load Index from {0}", path), CAT);
				// Exceptions from the load skip everything below and return null.
				data = IndexData.Load(path);
				
				// get the sub-indexes
				try
				{
					indexListLock.AcquireReaderLock(-1);
					try
					{
						count = indexList.Count;
					}
					finally
					{
						indexListLock.ReleaseReaderLock();
					}
				}
				catch (ApplicationException e)
				{
					Trace.WriteLine(String.Format("Warning: {0}", e.Message), CAT);
					return null;
				}
					
			
				// An empty table, or one whose size differs from the CS list, is fully reloaded
				// before the lookup.
				if (count == 0 || (GetSearchCS().DBData.Count != count))
					GetIndexList();
					
				try
				{
					indexListLock.AcquireReaderLock(-1);
					try
					{
						// If the guid is not in the table the lookup throws, the outer catch logs
						// it, and the loaded record is still returned without table sub-indexes.
						IndexData copyData = indexList[data.DatabaseGuid];
						data.SubIndexes = copyData.SubIndexes;
					}
					finally
					{
						indexListLock.ReleaseReaderLock();
					}
				}
				catch (ApplicationException e)
				{
					Trace.WriteLine(String.Format("Warning: {0}", e.Message), CAT);
				}

			}
			catch (Exception e)
			{
				Trace.WriteLine(String.Format("Error: Unable to Load Index : {0}", e.Message), CAT);
			}
			Trace.WriteLine("<< GetIndex()", CAT);
			return data;
		}

		/// <summary>
		/// Gets an Instance of an indexData object from an Index Guid
		/// </summary>
		/// <param name="guid">The guid of the index</param>
		/// <param name="cache">If true Gets the IndexData from a cached collection else 
		/// it gets it fresh from the CS and updates it's cache.</param>
		/// <returns></returns>
		public IndexData GetIndex(string guid, bool cache)
		{
			// Returns the shared table entry itself, not a copy, so callers change the live record
			// that every other caller sees.
			Trace.WriteLine("GetIndex() : >>", CAT);
			
			// Table keys are stored in lower case, so the guid is normalised before both the
			// refresh and the lookup.
			if (guid != null)
				guid = guid.ToLowerInvariant();

			IndexData data = null;
			int count = 0;

			//This is done so that only the required database/index is updated
			//Instead of all the databases within the CS
			try
			{
				try
				{
					indexListLock.AcquireReaderLock(-1);
					try
					{
						count = indexList.Count;
					}
					finally
					{
						indexListLock.ReleaseReaderLock();
					}
				}
				catch (ApplicationException e)
				{
					Trace.WriteLine(String.Format("Warning: {0}", e.Message), CAT);
					return null;
				}
					
				//Load the index list if it has not yet been loaded.
				if (count == 0 || (GetSearchCS().DBData.Count != count))
					GetIndexList();
				else
				{
					// The table size matches the CS, so only this guid is refreshed when a fresh
					// copy is asked for; with cache=true no reload happens.
					if (!cache)
						GetIndexList(guid);
				}

				try
				{
					indexListLock.AcquireReaderLock(-1);
					try
					{
						// A missing key throws KeyNotFoundException, which the outer catch turns
						// into a null result.
						data = indexList[guid];
					}
					finally
					{
						indexListLock.ReleaseReaderLock();
					}
				}
				catch (ApplicationException e)
				{
					Trace.WriteLine(String.Format("Warning: {0}", e.Message), CAT);
				}

			}
			catch (KeyNotFoundException)
			{
				Trace.WriteLine(String.Format("Error: Index with guid {0} was not found", guid), CAT);
			}

			Trace.WriteLine("GetIndex() : <<", CAT);
			return data;
		}

		/// <summary>
		/// Sets an index of a specified guid to be re built during the next index process
		/// cycle
		/// </summary>
		/// <param name="guid"></param>
		/// <returns></returns>
		public bool RebuildIndex(string guid)
		{
			// Marks the index for rebuild and clears any pending merge; the next Index request to
			// UseIndex moves it to Initialising and hands out the rebuild.
			Trace.WriteLine("RebuildIndex() : >>", CAT);
			IndexData data = GetIndex(guid, false);
			if (data != null)
			{
				// Both changes are in memory before the save; a shutdown or save error returns
				// false but leaves them in place.
				data.CurrentState = Search.Common.IndexState.New;
				data.MergeState = MergeState.None;
				try
				{
					using(VssWriterListener.VssParticipation participation = vssWriter.CheckVssParticipation())
					{
						if (participation == VssWriterListener.VssParticipation.ShutdownInProgress)
						{
							return false;
						}

						IndexData.Save(Path.Combine(data.IndexPath, INDEXCONFIG), data);
					}
				}
				catch (Exception e)
				{
					Trace.WriteLine(String.Format("Error: Error saving index.xml in {0} : {1}", data.IndexPath, e.Message), CAT);
					Trace.WriteLine("RebuildIndex() : <<", CAT);
					return false;
				}
				Trace.WriteLine(String.Format("Index : {0} set to Rebuild ", data.DatabaseGuid), CAT);
				Trace.WriteLine("RebuildIndex() : <<", CAT);
				return true;
			}
			else
			{
				Trace.WriteLine(String.Format("Error: Index with DBGuid : {0} does not exist ", guid), CAT);
				Trace.WriteLine("RebuildIndex() : <<", CAT);
				return false;
			}
		}

		/// <summary>
		/// Set's an index to be merged during the next index process cycle
		/// </summary>
		/// <param name="guid"></param>
		/// <returns></returns>
		public bool MergeIndex(string guid)
		{
			// Schedules a merge by setting the first merge step; the steps are then handed out by
			// UseIndex and advanced by ReleaseIndex.
			Trace.WriteLine("MergeIndex() : >>", CAT);
			IndexData data = GetIndex(guid, false);
			if (data != null)
			{
				// Held indexes and indexes waiting for a rebuild are not merged; both cases return
				// false.
				if (!data.Hold && data.CurrentState != Search.Common.IndexState.New)
				{
					data.MergeState = MergeState.MergeMeta;
					Trace.WriteLine(String.Format("Index {0} - Index.MergeState set to MergeMeta", data.DatabaseGuid), CAT);
					try
					{
						using(VssWriterListener.VssParticipation participation = vssWriter.CheckVssParticipation())
						{
							if (participation == VssWriterListener.VssParticipation.ShutdownInProgress)
							{
								Trace.WriteLine("Error: VssWriter Shutdown - returning false ", CAT);
								return false;
							}

							IndexData.Save(Path.Combine(data.IndexPath, INDEXCONFIG), data);
						}
					}
					catch (Exception e)
					{
						Trace.WriteLine(String.Format("Error: Saving index.xml Index : {0} : {1}", data.DatabaseGuid, e.Message), CAT);
						return false;
					}
					Trace.WriteLine("MergeIndex() : <<", CAT);
					return true;
				}
				else
				{
					Trace.WriteLine(String.Format("Error: Cannot merge index {0}", guid), CAT);
					Trace.WriteLine("MergeIndex() : <<", CAT);
					return false;
				}
			}
			else
			{
				Trace.WriteLine(String.Format("Error: Index with DBGuid : {0} does not exist ", guid), CAT);
				Trace.WriteLine("MergeIndex() : <<", CAT);
				return false;
			}
		}

		/// <summary>
		/// Sets all indexes managed by the search service to be merged.
		/// </summary>
		public void MergeIndexes()
		{
			// Flags every table entry for merge, then moves the next merge time in management.xml
			// forward; any exception is only traced.
			try
			{
				//Get the index keys
				string[] keys = null;
				try
				{
					indexListLock.AcquireReaderLock(-1);
					try
					{
						// Keys are copied under the reader lock and the lock is released before
						// looping, because MergeIndex may reload the table under the writer lock,
						// which a thread holding the reader lock cannot take through
						// AcquireWriterLock.
						keys = new string[indexList.Keys.Count];
						indexList.Keys.CopyTo(keys, 0);
					}
					finally
					{
						indexListLock.ReleaseReaderLock();
					}
				}
				catch (ApplicationException e)
				{
					Trace.WriteLine(String.Format("Warning: {0}", e.Message), CAT);
				}
				
				//get the indexes from the keys
				if (keys != null)
				{
					// A false result from one index does not stop the loop or the schedule update.
					for (int i=0; i<keys.Length; i++)
						MergeIndex(keys[i]);

					//Update the management.xml
					ManagementConfig confg = ManagementConfig.Load(Path.Combine(this.configDir, MANAGEMENTCONFIGPATH));
					// The schedule advances by one day from the last planned time, not from now.
					confg.NextMerge = confg.NextMerge.AddDays(1);
					// If the plan was more than a day behind it is reset to 02:00 tomorrow; for
					// example, a NextMerge three days old plus one day is still past, so it
					// becomes tomorrow at 02:00.
					if (confg.NextMerge < DateTime.Now)
					{
						DateTime dateNow = DateTime.Now.Date;
						DateTime nextMerge = dateNow.AddDays(1);
						nextMerge = nextMerge.AddHours(2);
						confg.NextMerge = nextMerge;
					}

					// A shutdown in progress skips writing management.xml, so the old merge time
					// stays on disk.
					using(VssWriterListener.VssParticipation participation = vssWriter.CheckVssParticipation())
					{
						if (participation == VssWriterListener.VssParticipation.ShutdownInProgress)
						{
							return;
						}

						ManagementConfig.Save(Path.Combine(this.configDir, MANAGEMENTCONFIGPATH), confg);

					}
				}
			}
			catch
			{
				// Also reached when Init was not called, because indexList is then null.
				Trace.WriteLine("Error: Next Merge Time was not saved", CAT);
			}
		}

		/// <summary>
		/// Sets an index to be on hold - not be used in any index process - or search-
		/// but still active
		/// </summary>
		/// <param name="guid"></param>
		/// <returns></returns>
		public bool HoldIndex(string guid)
		{
			// Hold blocks indexing in UseIndex and merging in MergeIndex; the flag is saved to
			// index.xml so it survives a reload.
			Trace.WriteLine("HoldIndex() : >>", CAT);
			IndexData data = GetIndex(guid, false);
			if (data != null)
			{
				data.Hold = true;
				Trace.WriteLine(String.Format("Index {0} - put on hold ", data.DatabaseGuid), CAT);
				try
				{
					using(VssWriterListener.VssParticipation participation = vssWriter.CheckVssParticipation())
					{
						if (participation == VssWriterListener.VssParticipation.ShutdownInProgress)
						{
							Trace.WriteLine("Error: VssWriter Shutdown - returning false ", CAT);
							return false;
						}

						IndexData.Save(Path.Combine(data.IndexPath, INDEXCONFIG), data);
					}
				}
				catch (Exception e)
				{
					Trace.WriteLine(String.Format("Error: Error saving index.xml in {0} : {1}", data.IndexPath, e.Message), CAT);
					Trace.WriteLine("HoldIndex() : <<", CAT);
					return false;
				}
				Trace.WriteLine("HoldIndex() : <<", CAT);
				return true;
			}
			else
			{
				Trace.WriteLine(String.Format("Error: Index with DBGuid : {0} does not exist ", guid), CAT);
				Trace.WriteLine("HoldIndex() : <<", CAT);
				return false;
			}
		}

		/// <summary>
		/// Unsets the index on hold property.
		/// </summary>
		/// <param name="guid"></param>
		/// <returns></returns>
		public bool UnHoldIndex(string guid)
		{
			Trace.WriteLine("UnHoldIndex() : >>", CAT);
			// Clearing Hold leaves CurrentState untouched, so the index resumes from whatever
			// state it had.
			IndexData data = GetIndex(guid, false);
			if (data != null)
			{
				data.Hold = false;
				Trace.WriteLine(String.Format("Index {0} was put back to {1} ", data.DatabaseGuid, data.CurrentState), CAT);
				try
				{
					using(VssWriterListener.VssParticipation participation = vssWriter.CheckVssParticipation())
					{
						if (participation == VssWriterListener.VssParticipation.ShutdownInProgress)
						{
							Trace.WriteLine("Error: VssWriter Shutdown - returning false ", CAT);
							return false;
						}
					
						IndexData.Save(Path.Combine(data.IndexPath, INDEXCONFIG), data);
					}
				}
				catch (Exception e)
				{
					Trace.WriteLine(String.Format("Error: Error saving index.xml in {0} : {1}", data.IndexPath, e.Message), CAT);
					Trace.WriteLine("UnHoldIndex() : <<", CAT);
					return false;
				}
				Trace.WriteLine("UnHoldIndex() : <<", CAT);
				return true;
			}
			else
			{
				Trace.WriteLine(String.Format("Error: Index with DBGuid : {0} does not exist ", guid), CAT);
				Trace.WriteLine("UnHoldIndex() : <<", CAT);
				return false;
			}
		}


		/// <summary>
		/// Creates an initial index.conf for the index located in a specified path.
		/// </summary>
		/// <param name="indexData"></param>
		/// <param name="path"></param>
		/// <returns></returns>
		public bool CreateConfigFile(IndexData indexData, string path)
		{
			try
			{
				// Writes index.xml for a new index directory; a false result covers both a
				// shutdown in progress and any save error.
				path = Path.Combine(path, INDEXCONFIG);

				using(VssWriterListener.VssParticipation participation = vssWriter.CheckVssParticipation())
				{
					if (participation == VssWriterListener.VssParticipation.ShutdownInProgress)
					{
						Trace.WriteLine("Error: VssWriter Shutdown - returning false ", CAT);
						return false;
					}

					IndexData.Save(path, indexData);
				}
				Trace.WriteLine(String.Format("Created ConfigFile : {0}", path), CAT);
				return true;
			}
			catch (Exception e)
			{
				Trace.WriteLine(String.Format("Error: Failed to Create Config File : {0}", e.Message), CAT);
				return false;
			}
		}

		/// <summary>
		/// Initializes management object
		/// </summary>
		/// <param name="ConfigDir">Where the management.xml is located existing on the local machine</param>
		/// <returns></returns>
		public bool Init(string ConfigDir)
		{
			// Must run before any other member: it creates the table, the CS cache and the VSS
			// listener that later calls use without checking.
			Trace.WriteLine("Init", CAT);

			// A null ConfigDir keeps the previous configDir value.
			if (ConfigDir != null)
				configDir = ConfigDir;

			csl = new BradaTro.CS.CSLocalCache();
			// Each call replaces the table with an empty one, so the next lookup reloads
			// everything from the CS.
			indexList = new Dictionary<string,IndexData>();
			vssWriter = new VssWriterListener("Management_vss");

			return true;
		}

		public void UnInit()
		{
			Trace.WriteLine("UnInit", CAT);

			// Stops the listener that every save depends on; saves after this call are not
			// expected.
			vssWriter.Stop();
		}

		/// <summary>
		/// Overides the default so that it never expires
		/// </summary>
		/// <returns></returns>
		public override object InitializeLifetimeService()
		{
			// A null lease means the remoting infrastructure never expires this object, so remote
			// clients keep one instance for the life of the process.
			return null;
		}

		// ================================================================
		// Privates
		// ================================================================
		// gets the search CS info
		private CSSearch GetSearchCS()
		{
			// Reads the search configuration inside an AdaCallContext; the cache is created lazily
			// in case Init has not run.
			try
			{
				using(AdaCallContext adacon = AdaCallContext.Enter(false))
				{
					if(csl == null)csl = new CSLocalCache();
					return this.csl.Search;
				}
			}
			catch(Exception e)
			{
				Trace.WriteLine("Warning: Failed to get CS configuration. Switching to safe mode: " + e.Message, CAT);
				// Any failure falls back to the cache's GetSafeSearch result instead of throwing
				// to the caller.
				return csl.GetSafeSearch();
			}
		}

		public CSDatabases GetStoreCS()
		{
			// Same pattern as GetSearchCS, for the store configuration, falling back to
			// GetSafeStore.
			try
			{
				using(AdaCallContext adacon = AdaCallContext.Enter(false))
				{
					if(csl == null)csl = new CSLocalCache();
					return this.csl.Store;
				}
			}
			catch(Exception e)
			{
				Trace.WriteLine("Warning: Failed to get CS configuration. Switching to safe mode: " + e.Message, CAT);
				return csl.GetSafeStore();
			}
		}

		
		/// <summary>
		/// Gets a specific index from the Configuration service.
		/// </summary>
		/// <param name="guid"></param>
		public void GetIndexList(string guid)
		{
			// Refreshes or adds the one table entry whose CS DatabaseId matches guid, ignoring
			// case, and removes the entry when the CS no longer lists it.
			Trace.WriteLine("GetIndexList() : >>", CAT);
			
			//Assign to a local variable the config service contents so on subsequest calls
			//it will not get arcConfig Info again - thus improving performance.
			List<BradaTro.CS.IndexData> dbData = GetSearchCS().DBData;
			string activeDBGuid = GetStoreCS().GetActiveDatabase(MessageType.Eml);
			
			//Loop through the config service data 
			foreach(BradaTro.CS.IndexData databaseData in dbData)
			{
				// Only the first matching CS entry is processed; every path inside this branch
				// returns.
				if (databaseData.DatabaseId.Equals(guid, StringComparison.InvariantCultureIgnoreCase))
				{
					string indexData = databaseData.RootPath;
					indexData = Path.Combine(indexData, INDEXCONFIG);
				
					// Held until the finally block at the end of this branch, so readers never see
					// the table without this guid between its removal and the Add below.
					indexListLock.AcquireWriterLock(-1);
					try
					{	
						IndexData data = null;
						bool indexFound = false;
						
						try
						{
							// The thread already owns the writer lock, and ReaderWriterLock lets
							// it take the reader lock and the writer lock again; each nested
							// acquire is paired with its own release.
							indexListLock.AcquireReaderLock(-1);
							try
							{
								//if a matching database guid is found then update that index
								if (indexList.ContainsKey(guid))
								{
									indexFound = true;
									data = indexList[guid];
								}
							}
							finally
							{
								indexListLock.ReleaseReaderLock();
							}
							
							// The entry is removed and added back later, both under the writer lock
							// taken above, so other threads wait for the guid rather than miss it.
							if (indexFound)
							{
								try
								{
									// Any exception after this removal returns with the entry
									// gone; a later size mismatch makes GetIndex reload the whole
									// table.
									indexListLock.AcquireWriterLock(-1);
									try
									{
										//remove the index so that it is added again with the updated data.
										if (indexList.ContainsKey(guid))
											indexList.Remove(guid);
									}
									finally
									{
										indexListLock.ReleaseWriterLock();
									}
								}
								catch (ApplicationException e)
								{
									Trace.WriteLine(String.Format("Warning: {0}", e.Message), CAT);
									return;
								}
							}
							else // otherwise - create a new one and then update that
							{
								// A guid new to the table starts Unavailable with no sub-indexes
								// until index.xml says otherwise.
								data = new IndexData();
								data.SubIndexes = new Dictionary<int, SubIndexData>();
								data.DatabaseGuid = guid;
								data.CurrentState = Search.Common.IndexState.Unavailable;
								data.MergeState = MergeState.None;
								Trace.WriteLine(String.Format("Added index {0} to list ", databaseData.DatabaseId), CAT);
							}
						}
						catch (ApplicationException e)
						{
							Trace.WriteLine(String.Format("Warning: {0}", e.Message), CAT);
							return;
						}

						// Key lookups below use guid exactly as given, so a caller passing a
						// different case than the stored key adds a second entry instead of
						// replacing it.
						IndexData tempData = IndexData.Load(indexData);	
						
						// Unknown in index.xml means the older flag format: Cookie true gives
						// Bulk, then ReIndex true gives New and wins; a record still Unknown
						// becomes Unavailable.
						if (tempData.CurrentState == Search.Common.IndexState.Unknown)
						{
							// bool.Parse accepts only true or false text; anything else throws and
							// ends the refresh with the entry removed.
							if (bool.Parse(tempData.Cookie.ToLowerInvariant()))
								data.CurrentState = Search.Common.IndexState.Bulk;

							if (bool.Parse(tempData.ReIndex.ToLowerInvariant()))
								data.CurrentState = Search.Common.IndexState.New;
							if (data.CurrentState == Search.Common.IndexState.Unknown)
								data.CurrentState = Search.Common.IndexState.Unavailable;
						}
						// A rebuild under way (Initialising) is known only here, index.xml still says New:
						// reloading it must not send the index back to New while the indexer resets it.
						else if (!(indexFound && data.CurrentState == Search.Common.IndexState.Initialising && tempData.CurrentState == Search.Common.IndexState.New))
							data.CurrentState = tempData.CurrentState;

						// Paths, hold flag, timestamps, limits and merge step are all taken from
						// disk, overwriting any in-memory changes that were not saved.
						data.IndexPath = databaseData.RootPath;
						data.Hold = tempData.Hold;
						data.LocalTimeStamp = tempData.LocalTimeStamp;
						data.MaxFiles = tempData.MaxFiles;
						data.TimeStamp = tempData.TimeStamp;
						data.AutoStopLimit = tempData.AutoStopLimit;

						data.MergeState = tempData.MergeState;

						// Active is only ever set to true here; an entry that stops being the
						// active database keeps its old flag.
						if (activeDBGuid.Equals(guid, StringComparison.InvariantCultureIgnoreCase))
							data.Active = true;
						
						try
						{
							// Add throws if the key is present; the removal above makes it absent
							// on the refresh path.
							indexListLock.AcquireWriterLock(-1);
							try
							{
								//add the data to the Global list
								indexList.Add(guid, data);
							}
							finally
							{
								indexListLock.ReleaseWriterLock();
							}
						}
						catch (ApplicationException e)
						{
							Trace.WriteLine(String.Format("Warning: {0}", e.Message), CAT);
							return;
						}

						Trace.WriteLine(String.Format("GetIndexList() << - Loaded index data from {0}", indexData), CAT);
						return;
					}
					catch(Exception e)
					{
						Trace.WriteLine(String.Format("Error: Getting index data from {0} : {1}", indexData, e.Message), CAT);
						Trace.WriteLine("GetIndexList() : <<", CAT);
						return;
					}
					finally
					{
						// Releases the writer lock taken at the start of this branch, after every
						// nested acquire has been released.
						indexListLock.ReleaseWriterLock();
					}
				}
			}
			// Reached only when no CS entry matched; removing a key that is not present does
			// nothing.
			if (guid != null && indexList !=null)
			{
				Trace.WriteLine(String.Format("Warning: Index with guid {0} not found", guid), CAT);
				try
				{
					indexListLock.AcquireWriterLock(-1);
					try
					{
						indexList.Remove(guid);
					}
					finally
					{
						indexListLock.ReleaseWriterLock();
					}
				}
				catch (ApplicationException e)
				{
					Trace.WriteLine(String.Format("Warning: {0}", e.Message), CAT);
				}
				Trace.WriteLine(String.Format("Removed {0} from indexList - it is no longer in CS", guid), CAT);
			}

			Trace.WriteLine("GetIndexList() : <<", CAT);
		}

		/// <summary>
		/// Gets the list of Index Configurations from the ConfigurationService. 
		/// </summary>
		private void GetIndexList()
		{
			// Rebuilds the whole table from the CS list: entries are refreshed from each
			// index.xml, new ones are detected from disk, and the table is emptied first when its
			// size differs from the CS list.
			Trace.WriteLine("GetIndexList() : >>", CAT);
			
			//Assign to a local variable the config service contents so on subsequest calls
			//it will not get arcConfig Info again - thus improving performance.
			List<BradaTro.CS.IndexData> dbData = GetSearchCS().DBData;
			string activeDBGuid = GetStoreCS().GetActiveDatabase(MessageType.Eml);

			try
			{
				// if the number of indexes differs from the CS the list is cleared
				// and rebuilt from the CS data.
				bool clearIndexList = false;
				// Different sizes mean entries were added or removed in the CS; clearing then
				// makes every entry below go through the new-entry path.
				indexListLock.AcquireReaderLock(-1);
				try
				{
					if (indexList.Count != dbData.Count)
						clearIndexList = true;
				}
				finally
				{
					indexListLock.ReleaseReaderLock();
				}
				
				if (clearIndexList)
				{
					try
					{
						//removes all stale elements in the indextable.
						indexListLock.AcquireWriterLock(-1);
						try
						{
							indexList.Clear();
						}
						finally
						{
							indexListLock.ReleaseWriterLock();
						}
					}
					catch (ApplicationException e)
					{
						Trace.WriteLine(String.Format("Warning: {0}", e.Message), CAT);
						return;
					}
				}
			}
			catch (ApplicationException e)
			{
				Trace.WriteLine(String.Format("Warning: {0}", e.Message), CAT);
				return;
			}

			// Each CS entry is handled under its own writer lock; an exception in one entry is
			// traced and the loop goes on, but a lock failure returns and leaves the remaining
			// entries out.
			foreach(BradaTro.CS.IndexData databaseData in dbData)
			{
				string indexData = databaseData.RootPath;
				indexData = Path.Combine(indexData, INDEXCONFIG);
				
				// Held from the removal of an entry until it is added back, so other threads
				// wait for it rather than miss it.
				indexListLock.AcquireWriterLock(-1);
				try
				{	
					IndexData data = null;
					bool indexFound = false;
					
					try
					{
						// Keys are normalised to lower case here, matching GetIndex.
						indexListLock.AcquireReaderLock(-1);
						try
						{
							//if a matching database guid is found then update that index
							if (indexList.ContainsKey(databaseData.DatabaseId.ToLowerInvariant()))
							{

								indexFound = true;
								data = indexList[databaseData.DatabaseId.ToLowerInvariant()];
							}
						}
						finally
						{
							indexListLock.ReleaseReaderLock();
						}
						
						if (indexFound)
						{
							try
							{
								// Nested writer acquire on a thread that already owns the writer
								// lock, released before the outer lock.
								indexListLock.AcquireWriterLock(-1);
								try
								{
									//remove the index so that it is added again with the updated data.
									if (indexList.ContainsKey(databaseData.DatabaseId.ToLowerInvariant()))
										indexList.Remove(databaseData.DatabaseId.ToLowerInvariant());
								}
								finally
								{
									indexListLock.ReleaseWriterLock();
								}
							}
							catch (ApplicationException e)
							{
								Trace.WriteLine(String.Format("Warning: {0}", e.Message), CAT);
								return;
							}
						}
						else // otherwise - create a new one and then update that
						{
							// A new entry defaults to Normal, which a valid index.xml then
							// overrides.
							data = new IndexData();
							data.SubIndexes = new Dictionary<int, SubIndexData>();

							//Look for the sub indexes. Stop at the first one
							//that does not exist.
							for (int i=0; i<10; i++)
							{
								// Sub-index directories are named index0 to index9 and counted
								// until the first gap; with index0, index1 and index3 present,
								// only keys 0 and 1 are added.
								if (Directory.Exists(Path.Combine(databaseData.RootPath, "index" + i)))
									data.SubIndexes.Add(i, new SubIndexData());
								else
									break;
							}

							data.DatabaseGuid = databaseData.DatabaseId.ToLowerInvariant();
							data.CurrentState = Search.Common.IndexState.Normal;
							data.IndexPath = databaseData.RootPath;
							data.MergeState = MergeState.None;
							Trace.WriteLine(String.Format("Added index {0} to list ", databaseData.DatabaseId), CAT);
						}
					}
					catch (ApplicationException e)
					{
						Trace.WriteLine(String.Format("Warning: {0}", e.Message), CAT);
						return;
					}

					try
					{
						// A missing or unreadable index.xml goes to the catch below, which marks
						// the index Unavailable and writes a fresh file.
						IndexData tempData = IndexData.Load(indexData);	
						
						// Same translation of the older format as the single-guid refresh, except
						// a new entry starts Normal, so with both flags false it stays Normal
						// instead of Unavailable.
						if (tempData.CurrentState == Search.Common.IndexState.Unknown)
						{
							if (bool.Parse(tempData.Cookie.ToLowerInvariant()))
								data.CurrentState = Search.Common.IndexState.Bulk;

							if (bool.Parse(tempData.ReIndex.ToLowerInvariant()))
								data.CurrentState = Search.Common.IndexState.New;
							if (data.CurrentState == Search.Common.IndexState.Unknown)
								data.CurrentState = Search.Common.IndexState.Unavailable;
						}
						// A rebuild under way (Initialising) is known only here, index.xml still says New:
						// reloading it must not send the index back to New while the indexer resets it.
						else if (!(indexFound && data.CurrentState == Search.Common.IndexState.Initialising && tempData.CurrentState == Search.Common.IndexState.New))
							data.CurrentState = tempData.CurrentState;

						data.Hold = tempData.Hold;
						data.LocalTimeStamp = tempData.LocalTimeStamp;
						data.MaxFiles = tempData.MaxFiles;
						data.TimeStamp = tempData.TimeStamp;
						data.AutoStopLimit = tempData.AutoStopLimit;
						data.IndexPath = databaseData.RootPath;
						data.MergeState = tempData.MergeState;
					}
					catch
					{
						// The directory is created if missing so the fresh index.xml can be
						// written; a failure here is only traced and the entry is still added.
						data.CurrentState = Search.Common.IndexState.Unavailable;
						try
						{
							using(VssWriterListener.VssParticipation participation = vssWriter.CheckVssParticipation())
							{
								if (participation == VssWriterListener.VssParticipation.ShutdownInProgress)
								{
									return;
								}

								if (!Directory.Exists(Path.GetDirectoryName(indexData)))
									Directory.CreateDirectory(Path.GetDirectoryName(indexData));
								IndexData.Save(indexData, data);
							}
						}
						catch (Exception e)
						{
							Trace.WriteLine(e.Message, CAT);
						}
					}

					// Active is compared with the stored lower-case guid, ignoring case; it is
					// never cleared here.
					if (activeDBGuid.Equals(data.DatabaseGuid, StringComparison.InvariantCultureIgnoreCase))
						data.Active = true;

					try
					{
						// Adds the entry back, or adds it for the first time, before the outer
						// writer lock is released.
						indexListLock.AcquireWriterLock(-1);
						
						try
						{
							//add the data to the Global list
							indexList.Add(data.DatabaseGuid, data);
						}
						finally
						{
							indexListLock.ReleaseWriterLock();
						}
					}
					catch (ApplicationException e)
					{
						Trace.WriteLine(String.Format("Warning: {0}", e.Message), CAT);
						return;
					}
					Trace.WriteLine(String.Format("Loaded index data from {0}", indexData), CAT);
				}
				catch(Exception e)
				{
					// Errors while handling one CS entry are traced and the loop goes on with the
					// next entry.
					Trace.WriteLine(String.Format("Error: Getting index data from {0} : {1}", indexData, e.Message), CAT);
				}
				finally
				{
					// Pairs with the writer lock taken at the top of this iteration.
					indexListLock.ReleaseWriterLock();
				}
			}

			Trace.WriteLine("GetIndexList() : <<", CAT);
		}

		//JobQueue
		
		public IndexData GetIndexJob()
		{
			// Returns the next index the queue offers, or null; on the null path the table is
			// reloaded and the queue refreshed for the following call.
			IndexData data = null;
			
			Trace.WriteLine(String.Format(">> GetIndexJob()"), CAT);
			
			try
			{
				// The table is loaded once here if still empty.
				if (indexList == null || indexList.Count == 0)
					GetIndexList();

				// The queue is created once with the current table; after that only RefreshQueue
				// updates it.
				if (Queue == null)
					Queue = new JobQueue(indexList);

				data = Queue.GetNextJob();

				// No job now: the reload picks up CS and index.xml changes, so the refreshed queue
				// can offer work next time, but this call still returns null.
				if (data == null)
				{
					GetIndexList();
					Queue.RefreshQueue(indexList);
				}
			}
			catch(Exception e)
			{
				Trace.WriteLine(String.Format("Error: Getting Index Job : {0}", e.Message), CAT);
			}
			Trace.WriteLine(String.Format("<< GetIndexJob()"), CAT);
			return data;
		}


	}
}
