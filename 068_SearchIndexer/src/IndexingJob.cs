/*
 * Runs one incremental pass of a dtSearch full-text index for one email database, together with a
 * Firebird meta store that holds per-message documents and tags. RunIndexing reads the job's index
 * and merge state, then does one of three things: it resets everything, it performs a single merge
 * step, or it fetches a batch of bulk, normal or previously failed messages into the msgToIndex,
 * msgToTag and msgToDelete arrays. ProcessNew, ProcessTags and ProcessDeletes then apply that
 * batch. New messages go into numbered sub-index folders beside the main index, each covering a
 * DocId range recorded in state.SubIndexes. Each step that changes files runs inside a VSS writer
 * participation scope and stops if shutdown is in progress. Failures reach the caller through the
 * error field and the storeFailure flag, not through exceptions.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;

using dtSearch.Engine;

using Store.Core;
using Store.Dal.Elements.Email;
using Store.UpdatesNotification;
using Store.Exceptions;

using BradaTro.CS;
using BradaTro.Ada.Elements;
using BradaTro.Utilities;
using BradaTro.Ada.Security;

using LANDETRO.VSS;

using Search.Management;
using Search.Meta;
using Search.Meta.Engine;
using Search.Common;
using System.Configuration;
using IndexData = Search.Management.IndexData;
using Error = Search.Management.Error;


namespace Search.Indexer
{
    /*
     * This class implements the Indexing Job.
     * This job indexes e-mail in the specified folders (folders parameter).
     */
    class IndexingJob : IDisposable
    {
        // Category used for trace messages
        private const string CAT = "IndexJob";

        /// <summary>
        /// Marker file created after a successful meta merge. ResetIndex and DeleteSubIndexFolders
        /// delete it, so its presence means the meta has been merged but the sub-index folders are
        /// still on disk.
        /// </summary>
        private const string MERGETMPFILE = "merge.tmp";
        /// <summary>
        /// Per-database XML list of message ids that could not be indexed. ProcessNew appends to
        /// it, and the failed-message pass in RunIndexing reads it back to retry those messages.
        /// </summary>
        private const string FAILEDMSGSFILE = "failedMessages.xml";
        /// <summary>
        /// Sub-indexes are numbered 0 to MaxNumberOfIndexes-1. Once sub-index 9 fills up,
        /// ProcessNew asks Management to merge instead of creating a tenth folder, and ResetIndex
        /// sweeps exactly these ten folder names.
        /// </summary>
        private const int MaxNumberOfIndexes = 10;

        // State of the targeted index.
        private IndexData jobState;

        // Indexing options
        private GenericSearchConfiguration.IndexingOptions options;

        // The meta engine follows.
        private MetaEngine metaEngine = null;

        // The VSS Writer Listener
        private VssWriterListener vssWriter;
        
        /// <summary>
        /// Main dtSearch index folder. Each sub-index folder uses this path with its number
        /// appended, not a child folder: with IndexPath "D:\Idx", sub-index 2 lives at
        /// "D:\Idx\index2".
        /// </summary>
        private string indexPath;
        /// <summary>
        /// Folder that holds the Firebird meta database file metaDb; both are built in the
        /// constructor from the index data's IndexPath.
        /// </summary>
        private string metaPath;
        private string metaDb;

        /// <summary>
        /// Capacity of one sub-index in documents. ProcessNew compares it with the DocIds already
        /// used to decide when to start the next sub-index.
        /// </summary>
        private int subIndexSize;

        /// <summary>
        /// Lazily opens the meta engine for this database and caches it in metaEngine. If opening
        /// fails, the error is only traced, the property returns null, and the next access tries
        /// again.
        /// </summary>
        private MetaEngine MetaEngine
        {
            // retrieve the meta engine.
            get
            {
                if (metaEngine == null)
                {
                    Trace.WriteLine(string.Format("Loading Meta from path: {0} db: {1}",
                        metaDb, jobState.DatabaseGuid), CAT);
                    try
                    {
                        // get the MetaStore reference
                        MetaStore metaStore = MetaStore.CreateInstance();

                        // indexPath is built from the same IndexPath, so when that path is rooted,
                        // Path.Combine returns indexPath unchanged as the single index location
                        // handed to the meta store.
                        IndexDetails detail = new IndexDetails(MetaDbEngine.FireBird, new Guid(jobState.DatabaseGuid), new string[] { Path.Combine(jobState.IndexPath, indexPath) }, metaDb, null);
                        metaEngine = metaStore.GetMetaEngine(detail);
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine(string.Format("Error: Unable to get MetaStore {0}", e.Message), CAT);
                    }
                }

                return metaEngine;
            }
        }

        /*
         * Contructor for indexing a specific index
         */
        public IndexingJob(IndexData csData, State state, GenericSearchConfiguration genericConfig,
            VssWriterListener _vssWriter, int subIndexSize, int batchSize)
        {
            // The fields are filled before the shutdown check below, so even an early return
            // leaves a usable object whose paths and state are set.
            this.state = state;
            // Precalculate some frequently used paths
            metaPath = Path.Combine(csData.IndexPath, "store");
            // Worked example: with IndexPath "D:\Idx", metaPath is "D:\Idx\store", metaDb is
            // "D:\Idx\store\meta.fdb" and indexPath is "D:\Idx\index".
            metaDb = Path.Combine(metaPath, "meta.fdb");
            indexPath = Path.Combine(csData.IndexPath, "index");

            options = genericConfig.IndexOptions;

            // initialize vssWriter
            vssWriter = _vssWriter;

            // subIndexSize and batchSize together decide when ProcessNew rolls over to a new
            // sub-index. The batchSize passed in replaces the field's default of 1000.
            this.subIndexSize = subIndexSize;

            this.batchSize = batchSize;
            // Remember active archive
            jobState = csData;

            //Get saved subDocIds from indexData
            this.state.SubIndexes = jobState.SubIndexes;

            Trace.WriteLine(string.Format("Database ID: {0} path: {1}, active {2} ",
                csData.DatabaseGuid, csData.IndexPath, csData.Active), CAT);

            // Folder creation is wrapped in VSS participation so it does not run during a
            // shutdown. Disposing the participation at the end of the using block ends it.
            using (VssWriterListener.VssParticipation participation = vssWriter.CheckVssParticipation())
            {
                // we are going to shutdown don't do anything
                if (participation == VssWriterListener.VssParticipation.ShutdownInProgress)
                    return;

                // Creating index folders
                try
                {
                    // Creates the database folder, then the main index folder, then the meta
                    // folder. Directory.CreateDirectory does nothing for folders that already
                    // exist, so a constructor rerun on an existing layout is harmless.
                    if (!Directory.Exists(csData.IndexPath))
                    {
                        Directory.CreateDirectory(csData.IndexPath);
                    }
                    if (!Directory.Exists(indexPath))
                    {
                        Directory.CreateDirectory(indexPath);
                    }

                    if (!Directory.Exists(metaPath))
                    {
                        Directory.CreateDirectory(metaPath);
                    }
                }
                catch (IOException e)
                {
                    // Only IOException is traced here before rethrowing; any other exception from
                    // the directory calls leaves the constructor without a trace line.
                    Trace.WriteLine(string.Format("Error: Cannot create folders IO: {0}", e.Message), CAT);
                    // rethrow so that the service will know that we need to retry later
                    throw;
                }
            }
        }

        /// <summary>
        /// This method handles the removal of the both the index and the Meta.
        /// </summary>
        /// <returns></returns>
        public bool ResetIndex()
        {
            // Wipes the dtSearch index, every sub-index folder, the merge marker and the
            // failed-messages file, then recreates an empty index and a fresh meta schema. It
            // returns false on shutdown, when the dtSearch create fails, or on any exception, and
            // true otherwise.
            Trace.WriteLine(string.Format("Reset index on db: {0}", jobState.DatabaseGuid), CAT);

            using (VssWriterListener.VssParticipation participation = vssWriter.CheckVssParticipation())
            {
                // we are going to shutdown don't do anything
                if (participation == VssWriterListener.VssParticipation.ShutdownInProgress)
                    return false;

                try
                {
                    // Clean index folder (When we reset we dont know the previous index folders, so we delete all the folders from 0 to 9)
                    if (Directory.Exists(indexPath))
                    {
                        // Recursive delete removes the main index together with all dtSearch files
                        // inside it; the sub-index folders are siblings and are handled by the
                        // loop below.
                        Directory.Delete(indexPath, true);
                        Trace.WriteLine(string.Format("Deleted {0}", indexPath), CAT);
                    }
                    
                    string folder = "";

                    // state.SubIndexes may not match what is on disk, so every possible sub-index
                    // name from indexPath+"0" to indexPath+"9" is checked and deleted if present.
                    for (int index=0; index < MaxNumberOfIndexes;index++)
                    {
                        folder = string.Format("{0}{1}", indexPath, index);
                        if (Directory.Exists(folder))
                        {
                            Directory.Delete(folder, true);
                            Trace.WriteLine(string.Format("Deleted {0}", folder), CAT);
                        }
                    }

                    // Delete the Synchronization file to not to merge after a reset
                    if (File.Exists(Path.Combine(jobState.IndexPath, MERGETMPFILE)))
                    {
                        // Without this, a leftover marker would make the merged meta look current
                        // for an index that no longer exists.
                        File.Delete(Path.Combine(jobState.IndexPath, MERGETMPFILE));
                    }

                    Trace.WriteLine(string.Format("Creating dtSearch index at {0}", indexPath), CAT);
                    // dtSearch needs the folder to exist before ActionCreate builds an empty index
                    // in it; Execute returning false means creation failed and the reset stops
                    // there.
                    Directory.CreateDirectory(indexPath);
                    using (IndexJob iJob = new IndexJob())
                    {
                        iJob.IndexPath = indexPath;
                        iJob.ActionCreate = true;
                        if (!iJob.Execute())
                        {
                            // Only the first dtSearch error message is traced.
                            Trace.WriteLine(string.Format("Error: failed to create index {0}",
                                iJob.Errors.Message(0)), CAT);
                            return false;
                        }
                    }

                    Trace.WriteLine(string.Format("Creating Meta at {0}", metaDb), CAT);
                    // If a meta database is already on disk, its schema is rebuilt in place;
                    // otherwise only its folder is made sure to exist.
                    if (File.Exists(metaDb))
                    {
                        if (metaEngine != null)
                        {
                            // Dropping the cached engine makes the MetaEngine property below open
                            // a new one before RebuildSchema runs.
                            metaEngine = null;
                        }
                        // Rebuild the meta schema
                        MetaEngine.RebuildSchema();
                    }
                    else if (!Directory.Exists(metaPath))
                        Directory.CreateDirectory(metaPath);

                   
                    //Delete FailedMessages.XML
                    string failedMsgsFile = Path.Combine(jobState.IndexPath, FAILEDMSGSFILE);
                    // After a reset, every message is indexed again, so the old list of failures
                    // is discarded.
                    if (File.Exists(failedMsgsFile))
                    {
                        File.Delete(failedMsgsFile);
                        Trace.WriteLine(string.Format("Delete Failed Messages File : {0}", failedMsgsFile), CAT);
                    }   
                    return true;
                }
                catch (Exception e)
                {
                    Trace.WriteLine(string.Format("Error: Cannot reset index: {0}", e), CAT);
                    return false;
                }
            }
        }

        /**
         * This method is used for bulk indexing. Bulk indexing only updates the search with the contents
         * of the email's bodies and subjects. The meta data is not updated since the assumption is that
         * the meta data is already fine and that only the contents of the mail bodies have changed.
         * 
         */
        void RetrieveBulkMessages(int maxCount)
        {
            // Bulk mode only fetches new message bodies, paged by state.Cookie.
            // GetBulkDetailedMessages takes the cookie by ref and returns it advanced, and the
            // advanced cookie is written back to state so the next run continues from there.
            Trace.WriteLine(string.Format("Indexing in bulk mode, Cookie [{0},{1}]",
                jobState.TimeStamp, jobState.LocalTimeStamp), CAT);
            try
            {
                Cookie cookie;
                // We have to enter the call context with the dataservice
                using (AdaCallContext context = AdaCallContext.Enter(false))
                {
                    cookie = state.Cookie;
                    // Get the retrieve object
                    EmailMessageRetrieval retrieval = EmailMessageRetrieval.CreateInstance();
                    // Deleted and tag results are not read in bulk mode; only NewMessages fills
                    // msgToIndex, which stays null when nothing comes back.
                    ResultSet rs = retrieval.GetBulkDetailedMessages(new Guid(jobState.DatabaseGuid), null,
                        ref cookie, null, null, maxCount);
                    if (rs.NewMessages != null)
                    {
                        msgToIndex = rs.NewMessages;
                        Trace.WriteLine(string.Format("Emails retrieved {0}", msgToIndex.Length), CAT);
                    }
                    else
                    {
                        Trace.WriteLine("No Emails Retrieved ", CAT);
                    }
                    state.Cookie = cookie;
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error: failed to get updates {0} ", e), CAT);
                // Clearing the cookie on any failure leaves no partially advanced position in
                // state before the exception is rethrown to RunIndexing.
                state.Cookie = null;
                throw;
            }
        }

        /*
         * Retrieve updates from the email database starting from the
         * specified time location.
         */
        void RetrieveMessages(int maxCount)
        {
            // Normal mode reads new, deleted and retagged messages changed after
            // jobState.TimeStamp, up to maxCount of them, into the three batch arrays.
            Trace.WriteLine(string.Format("Indexing in normal mode, ts: {0}", jobState.TimeStamp), CAT);

            // Reset at the start of each normal retrieval so the comparison in RunIndexing never
            // uses a value left over from an earlier run.
            modifiedEmailTimeStamp = 0;
            try
            {
                AdaIdentity identity = new AdaWindowsIdentity(System.Security.Principal.WindowsIdentity.GetCurrent());
                // Be sure to have a context
                using (AdaCallContext context = identity.EnterCallContext(false))
                {
                    // Get an instance of the authentication class - AdaAuthentication.
                    AdaAuthentication.CreateInstance();

                    // Read last retrieved timestamp from the database
                    Updates updates = Updates.CreateInstance();
                    // Cheap pre-check: if the database timestamp is negative or equal to the last
                    // one seen with no changes, the costly retrieval is skipped and all three
                    // arrays stay null.
                    long latestTimeStamp = updates.GetDatabaseTimestamp(new Guid(jobState.DatabaseGuid));

                    //Database has not been modified since last successful indexing job
                    if (latestTimeStamp < 0 || latestTimeStamp == state.LatestTimeStamp)
                    {
                        return;
                    }

                    // else Get the retrieve object
                    EmailMessageRetrieval retrieval = EmailMessageRetrieval.CreateInstance();

                    // Each result list is taken only when it is not null; found becomes true as
                    // soon as any list holds at least one entry.
                    ResultSet rs = retrieval.GetBulkDetailedMessages(new Guid(jobState.DatabaseGuid), null, jobState.TimeStamp, maxCount);
                    bool found = false;

                    if (rs.DeletedMessages != null)
                    {
                        msgToDelete = rs.DeletedMessages;
                        if (msgToDelete.Length > 0)
                        {
                            found = true;
                            Trace.WriteLine(string.Format("Emails details retrieved to delete {0}",
                                msgToDelete.Length), CAT);
                        }
                    }
                    if (rs.NewMessages != null)
                    {
                        msgToIndex = rs.NewMessages;
                        if (msgToIndex.Length > 0)
                        {
                            found = true;
                            Trace.WriteLine(string.Format("Emails details retrieved to index {0}", msgToIndex.Length), CAT);
                        }
                    }
                    if (rs.TagUpdates != null)
                    {
                        msgToTag = rs.TagUpdates;
                        if (msgToTag.Length > 0)
                        {
                            found = true;
                            Trace.WriteLine(string.Format("Emails details retrieved to tag {0}", msgToTag.Length), CAT);
                        }
                    }
                    // When nothing changed, the database timestamp is remembered so that the next
                    // run returns early at the check above until the database changes again.
                    if (!found && latestTimeStamp != -1)
                    {
                        state.LatestTimeStamp = latestTimeStamp;
                        Trace.WriteLine(string.Format("No updates, latest timestamp set to {0}", state.LatestTimeStamp), CAT);
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error: failed to get updates {0}", e), CAT);
                throw;
            }
        }

        /**
         * Update the tagged status.
         * Status is updated in the meta database to later use in searching.
         */
        bool ProcessTags()
        {
            // Copies the tag updates into a List because ChangeDocumentTags takes a List, then
            // applies them to the meta only; the dtSearch index is not touched. Exceptions are
            // rethrown, and a shutdown returns false.
            Trace.WriteLine(string.Format(">> ProcessTags() - Update tags in the meta, count: {0}", msgToTag.Length), CAT);
            try
            {
                List<TagUpdate> tgs = new List<TagUpdate>();
                tgs.AddRange(msgToTag);

                using (VssWriterListener.VssParticipation participation = vssWriter.CheckVssParticipation())
                {
                    // we are going to shutdown don't do anything 
                    if (participation == VssWriterListener.VssParticipation.ShutdownInProgress)
                    {
                        Trace.WriteLine("Error: VssWriter Shutdown - returning false ", CAT);
                        return false;
                    }

                    // The VSS scope covers the meta write, so tags are not changed during a
                    // shutdown.
                    MetaEngine.ChangeDocumentTags(tgs);
                }

            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error: failed to update tags {0}", e), CAT);
                throw;
            }
            Trace.WriteLine("<< ProcessTags()", CAT);
            return true;
        }

        /**
         * Remove email from the archive.
         * Mail removal depends on whether an email became encrypted,
         * was removed from the archive or was a part of the archive that
         * was deleted.
         */
        bool ProcessDeletes()
        {
            // Removes every message in msgToDelete from the meta and from every dtSearch index.
            // Any exception is traced and turned into false, which makes RunIndexing keep the
            // timestamp.
            Trace.WriteLine(string.Format(">> ProcessDeletes() - Delete emails from index, count: {0}", msgToDelete.Length), CAT);
            try
            {
                using (VssWriterListener.VssParticipation participation = vssWriter.CheckVssParticipation())
                {
                    // we are going to shutdown don't do anything 
                    if (participation == VssWriterListener.VssParticipation.ShutdownInProgress)
                    {
                        Trace.WriteLine("Error: VssWriter Shutdown - returning false ", CAT);
                        return false;
                    }

                    // The temporary file holds one line per deleted message in the form
                    // docname_<id> (for id 42: docname_42). dtSearch ActionRemoveListed reads this
                    // list.
                    using (TempFileWrapper file = new TempFileWrapper(""))
                    {
                        StreamWriter writer = File.CreateText(file.FileName);
                        //ToDismiss Failed Messages
                        List<int> failedMessagesToDismiss=new List<int>();
                        foreach (DeletedMessage msg in msgToDelete)
                        {
                            string idEntry = string.Format("docname_{0}", msg.MessageId);
                            writer.WriteLine(idEntry);
                            failedMessagesToDismiss.Add(msg.MessageId);
                        }

                        // The meta rows go first, taking the same ids that are written to the
                        // list.
                        MetaEngine.RemoveDocuments(failedMessagesToDismiss);

                        // close writer before obvious use :)
                        writer.Close();

                        //We have to delete from all the sub indexes
                        string path = "";
                        // Sub-index folders are addressed by position 0..Count-1. The loop relies
                        // on the keys of state.SubIndexes being contiguous from 0, as ProcessNew
                        // adds them.
                        for (int i = 0; i < state.SubIndexes.Count; i++)
                        {
                            path = string.Format("{0}{1}", indexPath, i);
                            Trace.WriteLine(string.Format("Processing Deletes from SubIndex {0} ", i), CAT);
                            using (IndexJob iJob = new IndexJob())
                            {
                                iJob.IndexPath = path;
                                iJob.ActionRemoveListed = true;
                                iJob.ToRemoveListName = file.FileName;
                                if (!iJob.Execute())
                                {
                                    // A failed removal on one index is only traced; the loop goes
                                    // on and the method still returns true.
                                    string errMsg = iJob.Errors.Message(0);
                                    Trace.WriteLine(string.Format("Error: Deleting from index: {0}", errMsg), CAT);
                                }

                            }
                        }


                        // Messages indexed before the last merge live in the main index, so the
                        // same removal list is applied there as well.
                        path = indexPath;
                        Trace.WriteLine(string.Format("Processing Deletes from Index {0} ", indexPath), CAT);
                        using (IndexJob iJob = new IndexJob())
                        {
                            iJob.IndexPath = path;
                            iJob.ActionRemoveListed = true;
                            iJob.ToRemoveListName = file.FileName;
                            if (!iJob.Execute())
                            {
                                string errMsg = iJob.Errors.Message(0);
                                Trace.WriteLine(string.Format("Error: Deleting from index: {0}", errMsg),CAT);
                            }

                        }
                        Trace.WriteLine("<< ProcessDeletes()", CAT);
                        return true;
                    }
                }

            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error: Failed to delete from index {0}", e), CAT);
                return false;
            }
        }

        /**
         * Index new email.
         */
        bool ProcessNew(RunningJobParams jobParams)
        {
            // Adds msgToIndex to the newest sub-index, writes successfully indexed messages to the
            // meta, records the last DocId used, and starts a new sub-index when the current one
            // nears subIndexSize. Returns false and sets error when the job was stopped or
            // indexing failed.
            Trace.WriteLine(string.Format("Indexing new emails, count: {0}", msgToIndex.Length), CAT);

            //If SubIndex zero does not exist create one, this only happens in case of first indexing
            if (this.state.SubIndexes.Count == 0)
            {
                // On the first run there are no sub-indexes, so numbering continues after the
                // highest DocId in the main index. If that lookup returns 5000, sub-index 0 starts
                // at 5001.
                lastDocId = GetLastDocId(-1); //Get the last  docid for all indexes
                if (lastDocId < 0) //No indexes found
                    lastDocId = 0;

                Trace.WriteLine(string.Format("Creating first SubIndex ..first DocId : {0} ", lastDocId + 1), CAT);
                // CreateSubIndex(0, ...) makes folder indexPath+"0" whose dtSearch numbering
                // starts at lastDocId+1. The state entry is added only if that succeeds.
                if(CreateSubIndex(0, lastDocId + 1))
                {
                    SubIndexData indexData = new SubIndexData();
                    // First and last DocId both start at the first id, until a batch moves
                    // LastDocId forward.
                    indexData.FirstDocId = lastDocId+1;
                    indexData.LastDocId = lastDocId+1;
                    this.state.SubIndexes.Add(0, indexData);
                }
                else
                {
                    Trace.WriteLine("Error: Indexing failed - CreateSubIndex failed", CAT);
                    return false;
                }
            }

            // Declared outside the try so that the finally block can dispose whatever was created
            // even on early returns.
            IndexJob iJob = null;
            MessageSource source = null;

            //Get the last index from the list to add the messages
            int currentSubIndex = state.SubIndexes.Count - 1;

            try
            {
                using (VssWriterListener.VssParticipation participation = vssWriter.CheckVssParticipation())
                {
                    // we are going to shutdown don't do anything 
                    if (participation == VssWriterListener.VssParticipation.ShutdownInProgress)
                    {
                        Trace.WriteLine("Error: VssWriter Shutdown - returning false ", CAT);
                        return false;
                    }

                    string path = null;
                    // Always the highest-numbered sub-index: with three entries, currentSubIndex
                    // is 2 and the path is indexPath+"2".
                    path = string.Format("{0}{1}", indexPath, currentSubIndex);
                    // Create a source for all the new emails

                    source = new MessageSource(msgToIndex, jobParams.StopEvent, new Guid(jobState.DatabaseGuid), options, vssWriter);
                    // A dtSearch add job on an existing sub-index; ActionCreate false keeps the
                    // documents already there.
                    iJob = new IndexJob();
                    iJob.IndexPath = path;
                    iJob.ActionAdd = true;
                    iJob.ActionCreate = false;
                    // These fields are stored in the index with each document, not only indexed.
                    iJob.StoredFields.Add("subject");
                    iJob.StoredFields.Add("sentdate");
                    iJob.StoredFields.Add("recvdate");

                    // no autocommit
                    iJob.AutoCommitIntervalMB = 0;

                    // dtSearch pulls documents from the MessageSource; the source also tracks the
                    // last DocId given out, the messages that failed, and whether the batch
                    // failed.
                    iJob.DataSourceToIndex = source;

                    string tempdir = "temp";
                    // The TempPath app setting overrides dtSearch's temp folder; without it, the
                    // relative folder "temp" is used.
                    if (!String.IsNullOrEmpty(ConfigurationManager.AppSettings["TempPath"]))
                    {
                        tempdir = ConfigurationManager.AppSettings["TempPath"];
                    }
                    iJob.TempFileDir = tempdir;

                    int megs;
                    // memory_limit_engine caps dtSearch memory in MB. A value that is not an
                    // integer makes int.Parse throw, which the outer catch turns into a failed
                    // run.
                    if (!String.IsNullOrEmpty(ConfigurationManager.AppSettings["memory_limit_engine"]))
                    {
                        megs = int.Parse(ConfigurationManager.AppSettings["memory_limit_engine"]);
                        Trace.WriteLine ("Max dtSearch mem to use: " + megs, CAT);
                        iJob.MaxMemToUseMB = megs;
                    }

                    // ExecuteInThread returns at once; the loop below polls the job until it
                    // finishes or a stop is requested.
                    Trace.WriteLine("Executing dtSearch index", CAT);
                    // Start the job
                    iJob.ExecuteInThread();

                    // IsThreadDone fills info on every poll; DocsRead drives the progress trace.
                    IndexProgressInfo info = new IndexProgressInfo();
                    // Indexing status messages will have the form "Indexed: xx %", where xx is a percentage.
                    // This should be incremented (by any value) every 'progress' increment per cent.
                    int progress = 25; // 25 per cent.
                    int indexingProgress = progress;

                    

                    try
                    {
                        int percentage;
                        while (!iJob.IsThreadDone(100, info))
                        {
                                // msgToIndex is non-empty whenever RunIndexing calls this method.
                                // Example: 300 read of 1000 gives 30 percent.
                                percentage = (int)(((double)info.DocsRead / (double)msgToIndex.Length) * 100);                            
                                if (percentage >= indexingProgress)
                                {
                                    Trace.WriteLine(string.Format("Preindexed: {0}%", indexingProgress), CAT);
                                    // Moves the next threshold to the multiple of 25 above the
                                    // current percentage: at 60 percent, "Preindexed: 25%" is
                                    // traced and the next threshold becomes (60/25)*25+25 = 75.
                                    indexingProgress = (percentage / progress) * progress + progress;
                                }
                                // The stop event is tested without waiting after every poll of up
                                // to 100 ms.
                                if (jobParams.StopEvent.WaitOne(0, true))
                                {
                                Trace.WriteLine("Stop requested, aborting indexing", CAT);
                                iJob.AbortThreadImmediate();
                                // The source gets up to ten seconds to signal that it has finished
                                // before the finally block disposes it.
                                source.FinishedEvent.WaitOne(TimeSpan.FromSeconds(10), true);

                                return false;
                            }
                        }
                   
                      
                        //Check if indexing failed
                        if ((iJob.Errors != null) && (iJob.Errors.Count > 0))
                        {
                            // A dtSearch error fails the whole batch. error.NextOperation keeps
                            // the current state, nothing is written to the meta, and the sub-index
                            // state is not advanced, so the timestamp stays put.
                            Trace.WriteLine("Error: Index failed " + iJob.Errors.Message(0), CAT);
                            error = new Error();
                            error.NextOperation = jobState.CurrentState;
                            return false;
                        }

                        //Add Failed Messages to File
                        if (source.failedMessages != null)
                        {
                            // The path is assigned before Load, so even when Load throws (for
                            // example when the file does not exist yet), Save below still writes
                            // to the right file.
                            string failedMessagesPath = "";
                            FailedMessages messages;
                            try
                            {
                                failedMessagesPath = Path.Combine(jobState.IndexPath, FAILEDMSGSFILE);
                                messages = FailedMessages.Load(failedMessagesPath);
                            }
                            catch
                            {
                                // A missing or unreadable file starts a new, empty list instead of
                                // failing the batch.
                                messages = new FailedMessages();
                            }
                            foreach (int failedMessageId in source.failedMessages)
                            {
                                //Remove from The List to Be Processed
                                source.Messages.Remove(failedMessageId);
                                //Add to Failed Messages
                                messages.AddFailedMessage(new FailedMessage(failedMessageId));
                            }
                            //Save File
                            FailedMessages.Save(failedMessagesPath, messages);
                        }

                        //Check if Batch of documents failed
                        if (source.BatchFailed)
                        {
                            // Checked after the failed messages are saved, so their ids are
                            // already recorded when the batch as a whole is rejected.
                            Trace.WriteLine("Error: Batch failed ", CAT);
                            error = new Error();
                            error.NextOperation = jobState.CurrentState;
                            return false;
                        }

                    }
                    catch
                    {
                        // Any exception while waiting or saving failed messages is treated like an
                        // indexing failure with the same retry state.
                        Trace.WriteLine("Error: Indexing Aborted", CAT);
                        error = new Error();
                        error.NextOperation = jobState.CurrentState;
                        return false;
                    }

                    Trace.WriteLine(string.Format("dtSearch index completed. Indexed by dtSearch: {0}",
                        info.DocsRead), CAT);

                    // Disposed and nulled here so that the finally block does not dispose the job
                    // a second time.
                    iJob.Dispose();
                    iJob = null;
                    Trace.WriteLine(string.Format("Last Docid : {0}", source.DocId), CAT);
                    
                    Trace.WriteLine("Updating meta", CAT);
                    // Only messages still in source.Messages, which excludes the failed ones
                    // removed above, get meta rows tied to currentSubIndex.
                    if (source.Messages != null && source.Messages.Count > 0)
                        MetaEngine.AddDocuments(currentSubIndex, source.Messages);


                    //State Management

                    if (state.SubIndexes == null)
                        state.SubIndexes = new Dictionary<int, SubIndexData>();

                    //Set its last DocId
                    try
                    {
                        // Records how far this sub-index has been filled. If the key is missing, a
                        // new entry is added that carries only LastDocId.
                        state.SubIndexes[currentSubIndex].LastDocId = source.DocId;
                    }
                    catch (KeyNotFoundException)
                    {
                        SubIndexData data = new SubIndexData();
                        data.LastDocId = source.DocId;
                        state.SubIndexes.Add(currentSubIndex, data);
                    }
                }

                // Rolls over when less than one batch of room is left. Example: subIndexSize
                // 100000, FirstDocId 1, DocId 99500, batchSize 1000 gives 100000-99499 = 501,
                // which is below 1000, so the sub-index counts as full.
                if (subIndexSize - (source.DocId - state.SubIndexes[currentSubIndex].FirstDocId) < batchSize)
                {
                    Trace.WriteLine(string.Format("SubIndex {0} is full...creating new subIndex",currentSubIndex),CAT);                        
                    //subIndex == 9 is the last index
                    if (currentSubIndex == MaxNumberOfIndexes-1)
                    {
                        // At sub-index 9 no tenth folder is created; Management is asked to merge
                        // this database's index, and this run leaves sub-index 9 as the current
                        // one.
                        Management.Management management = Management.Management.CreateInstance();
                        management.MergeIndex(jobState.DatabaseGuid);
                        Trace.WriteLine(string.Format("Called Management to Merge Index {0}", jobState.DatabaseGuid), CAT);
                    }
                    else if (CreateSubIndex(currentSubIndex + 1, source.DocId + 1))
                    {
                        // The next sub-index continues the DocId sequence: last DocId 99500 makes
                        // the new one start at 99501. If CreateSubIndex failed, no entry is added,
                        // and the next run appends to the full sub-index again.
                        SubIndexData data = new SubIndexData();
                        data.FirstDocId = source.DocId + 1;
                        data.LastDocId = source.DocId + 1;
                        state.SubIndexes.Add(currentSubIndex + 1, data);
                    }
                }
                Trace.WriteLine("Done indexing new messages", CAT);
                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error: failed to add to index {0}", e), CAT);
                error = new Error();
                error.NextOperation = jobState.CurrentState;
                return false;
            }
            finally
            {
                // Runs on every path, including early returns inside the using and try blocks.
                if (source != null)
                {
                    source.Dispose();
                }

                if (iJob != null)
                {
                    iJob.Dispose();
                }
            }
        }

        /// <summary>
        /// This method starts a new SubIndex
        /// </summary>
        /// <param name="number">subIndex number where 0 <= number <= maxIndex</param>
        /// <param name="startDocId">docId to start subIndex</param>
        /// <returns></returns>
        private bool CreateSubIndex(int number,int startDocId)
        {

            // Creates folder indexPath+number and an empty dtSearch index in it whose DocIds start
            // at startDocId. It returns false on shutdown or any failure and never touches state;
            // callers add the SubIndexData entry only when it returns true.
            Trace.WriteLine(">> Create SubIndex()",CAT);
            using (VssWriterListener.VssParticipation participation = vssWriter.CheckVssParticipation())
            {
                // we are going to shutdown don't do anything 
                if (participation == VssWriterListener.VssParticipation.ShutdownInProgress)
                {
                    Trace.WriteLine("Error: VssWriter Shutdown - returning false ", CAT);
                    return false;
                }

                try
                {

                    string path = string.Format("{0}{1}", indexPath, number);
                    Trace.WriteLine("Creating dtSearch sub index at " + path, CAT);

                    try
                    {
                        Directory.CreateDirectory(path);
                    }
                    catch (Exception e)
                    {
                        //Nothing else to do, if it happens here Vss issues, execution will be stopped without Updating the indexInfo
                        Trace.WriteLine(string.Format("Error: Failed to Create Directory for SubIndex {0}",e.Message),CAT);
                        // The caller adds no state entry when this fails, so the next run tries
                        // again.
                        return false;
                    }


                    using (IndexJob iJob = new IndexJob())
                    {
                        iJob.IndexPath = path;
                        // Giving each sub-index its own starting DocId keeps ids unique across
                        // sub-indexes, which lets meta rows and DocId ranges be matched to the
                        // right folder.
                        iJob.StartingDocId = startDocId;
                        iJob.ActionCreate = true;
                        iJob.ActionAdd = true;

                        if (!iJob.Execute())
                        {
                            Trace.WriteLine(string.Format("Error: failed to create subIndex {0}", iJob.Errors.Message(0)), CAT);
                            return false;
                        }
                    }
                }
                catch (Exception e)
                {
                    Trace.WriteLine(string.Format("Error: Failed to created subIndex {0}",e.Message),CAT);
                    return false;
                }
             }
             Trace.WriteLine("<< Create SubIndex()",CAT);
             return true;
        }

        /// <summary>
        /// This method gets the last  docid from a specific index or all indexes
        /// </summary>
        /// <param name="subIndex">subIndex number where 0 <= number <= maxIndex or -1 for all indexes</param>
        /// <returns></returns>
        private int GetLastDocId(int subIndex)
        {
            
            // Runs a one-hit dtSearch query against the main index (subIndex -1) or one sub-index
            // folder and returns the DocId of the result it reads. Both an empty result and an
            // exception return 0.
            using (SearchJob sj = new SearchJob())
            {
                try
                {
                    
                    sj.Request = "xfirstword";
                    sj.SearchFlags = (SearchFlags)0x41900;
                    if (subIndex == -1) //All indexes
                    {
                        sj.IndexesToSearch.Add(indexPath);
                    }
                    else
                    {
                        sj.IndexesToSearch.Add(string.Format("{0}{1}", indexPath, subIndex));
                    }
                    // Stops the search after the first hit, so GetNthDoc(0) selects the only
                    // result and CurrentItem reads its DocId.
                    sj.AutoStopLimit = 1;                   
                    if (sj.Execute())
                    {                        
                        SearchResults results = sj.Results;
                        results.GetNthDoc(0);                        
                        return results.CurrentItem.DocId;                                               
                    }                    
                }
                catch (Exception e)
                {
                     Trace.WriteLine(string.Format("Error: Failed to get lastdocid {0}",e.Message),CAT);
                }
            }
            return 0;
        }

        /// <summary>
        /// This method merges sub Index information in Meta Data
        /// </summary>
        /// <returns></returns>
        private bool MergeMeta()
        {
            // Merges the sub-index data held in the meta, then creates the merge marker file. It
            // returns false on shutdown or any exception, in which case no marker is written.
            Trace.WriteLine(string.Format(">> MergeMeta() - {0}",
                jobState.DatabaseGuid), CAT);
            try
            {
                using (VssWriterListener.VssParticipation participation = vssWriter.CheckVssParticipation())
                {
                    // we are going to shutdown don't do anything 
                    if (participation == VssWriterListener.VssParticipation.ShutdownInProgress)
                    {
                        Trace.WriteLine("Error: VssWriter Shutdown - returning false ", CAT);
                        return false;
                    }

                    MetaEngine.Merge();
                    Trace.WriteLine(string.Format("<< MergeMeta() - {0}- finished successfully",
                        jobState.DatabaseGuid), CAT);
                
                    // Creating the Merge Synchronization File
			        Trace.WriteLine("Creating Merge Synchronisation file", CAT);
			        // File.Create returns an open stream, which is closed immediately; only the
			        // file's existence matters.
			        File.Create(Path.Combine(jobState.IndexPath , MERGETMPFILE)).Close();
                    Trace.WriteLine("Merge Synchronisation file created successfully", CAT);

                return true;
            }
            }
             catch (Exception e )
            {
                Trace.WriteLine (string.Format("Error: Failed Merging Meta : {0}",e.Message),CAT);
                return false;
            }
          }

        /// <summary>
        /// This method deletes the subIndexes after a index merge and clear the subIndex information in state
        /// </summary>
        /// <returns></returns>
        private bool DeleteSubIndexFolders()
        {
            // Deletes folders indexPath+"0" up to indexPath+(Count-1), empties state.SubIndexes
            // and removes the merge marker. With no SubIndexes map, it returns true without
            // deleting anything.
            Trace.WriteLine(string.Format("Deleting SubIndexes Folders : {0}",
                jobState.DatabaseGuid), CAT);
           
            try
            {
                using (VssWriterListener.VssParticipation participation = vssWriter.CheckVssParticipation())
                {
                    // we are going to shutdown don't do anything  
                    if (participation == VssWriterListener.VssParticipation.ShutdownInProgress)
                    {
                        Trace.WriteLine("Error: VssWriter Shutdown - returning false ", CAT);
                        return false;
                    }

                    // Clean subIndex folders 
                    if (state.SubIndexes != null)
                    {
                        string folder = "";
                        // The count is read before Clear below, so every folder that state knows
                        // about is visited first.
                        for (int index = 0; index < state.SubIndexes.Count; index++)
                        {
                            folder = string.Format("{0}{1}", indexPath, index);
                            if (Directory.Exists(folder))
                            {
                                Directory.Delete(folder, true);
                                Trace.WriteLine(string.Format("Deleted {0}", folder), CAT);
                            }
                        }
                        //Clear Indexdata information in state
                        state.SubIndexes.Clear();
                        Trace.WriteLine("Cleared SubIndexes...", CAT);

                        //Delete Merge File used to allow querying
                        if (File.Exists(Path.Combine(jobState.IndexPath, MERGETMPFILE)))
                        {
                            File.Delete(Path.Combine(jobState.IndexPath, MERGETMPFILE));
                        }
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error: Failed to Delete SubIndexes Folders : {0}", e.Message), CAT);
                return false;
            }
            // Reached only when state.SubIndexes is null; that case is treated as success.
            return true;
        }

        /// <summary>
        /// This method merges all subIndexes in one index
        /// </summary>
        /// <returns></returns>
        private bool MergeIndex(RunningJobParams jobParams)
        {
            // Merges every sub-index folder into the main dtSearch index on a background thread
            // and polls it every 100 ms. A stop request aborts the job and returns false. The
            // sub-index folders are left in place; DeleteSubIndexFolders removes them.
            Trace.WriteLine(string.Format(">> MergeIndex() - index {0}",
                jobState.DatabaseGuid), CAT);

            try
            {
                using (VssWriterListener.VssParticipation participation = vssWriter.CheckVssParticipation())
                {
                    // we are going to shutdown don't do anything  
                    if (participation == VssWriterListener.VssParticipation.ShutdownInProgress)
                    {
                        Trace.WriteLine("Error: VssWriter Shutdown - returning false ", CAT);
                        return false;
                    }

                    using (IndexJob iJob = new IndexJob())
                    {
                        IndexProgressInfo info = new IndexProgressInfo();
                        // The main index is the merge target; the sub-indexes listed below are its
                        // sources.
                        iJob.IndexPath = indexPath;
                        for (int index = 0; index < state.SubIndexes.Count; index++)
                        {
                            iJob.IndexesToMerge.Add(string.Format("{0}{1}", indexPath, index));
                        }
                        iJob.ActionMerge = true;
                        iJob.ExecuteInThread();
                        Trace.WriteLine(string.Format("Starting Merge Job on {0}",jobState.DatabaseGuid),CAT);
                        while (!iJob.IsThreadDone(100,info))
                        {


                            if (jobParams.StopEvent.WaitOne(0, true))
                            {
                                Trace.WriteLine("Stop requested, aborting indexing", CAT);
                                iJob.AbortThreadImmediate();
                                return false;
                            }
                        }
                        
                        //Check if indexing failed
                        if ((iJob.Errors!=null)&&(iJob.Errors.Count > 0))
                        {
                            // Any dtSearch error makes the merge count as failed, and RunIndexing
                            // then sets NextOperation to Indexing.
                            Trace.WriteLine("Error: Index failed " + iJob.Errors.Message(0), CAT);
                            return false;
                        }
                        Trace.WriteLine("DTSearch Merge Job Finished successfully",CAT);
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error: Failed to merge to index {0} : {1}",jobState.DatabaseGuid,e), CAT);
                return false;
            }
            Trace.WriteLine("<< MergeIndex()",CAT);
            return true;
        }
        
        /**
        * This method is used for bulk indexing. Bulk indexing only updates the search with the contents
        * of the failed emails.
        * 
        */
        void RetrieveFailedMessages(FailedMessage[] messages, string dbGuid)
        {
            // Fetches full details for the listed failed message ids into msgToIndex, so that
            // ProcessNew indexes them again. msgToIndex stays null when nothing comes back.
            Trace.WriteLine("Indexing Failed Messages ",CAT);
            try
            {
                // The ids are copied in order, so a list of 3 failed messages gives a 3-element id
                // array.
                int[] ids = new int[messages.Length];

                for (int i = 0; i < messages.Length; i++)
                {
                    ids[i] = messages[i].MessageId;
                }

                // We have to enter the call context with the dataservice
                using (AdaCallContext context = AdaCallContext.Enter(false))
                {
                    Cookie cookie = state.Cookie;
                    // Get the retrieve object
                    EmailMessageRetrieval retrieval = EmailMessageRetrieval.CreateInstance();
                    DetailedMessage[] messagesToIndex = retrieval.GetBulkDetailedMessages(new Guid(dbGuid), ids);
                    if (messagesToIndex != null)
                    {
                        msgToIndex = messagesToIndex;
                        Trace.WriteLine(string.Format("Emails retrieved {0}", msgToIndex.Length), CAT);
                    }
                    else
                    {
                        Trace.WriteLine("No Emails Retrieved ", CAT);
                    }
                 }
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error: failed to Retrieve Failed Messages {0} ", e), CAT);
                // As in RetrieveBulkMessages, the cookie is cleared before the exception is
                // rethrown.
                state.Cookie = null;
                throw;
            }
        }

        /**
         * This method does the indexing.
         * It is started as a thread from the service.
         * It is possible to stop a running job by sending a Stop event
         * in the job parameter (RunningJobParams). The event is assumable set
         * due to that the service is shutting down.
         */
        public void RunIndexing(object state, out bool storeFailure)
        {
            // storeFailure becomes true only when the data layer throws DalException while
            // fetching a bulk or normal batch; every other outcome leaves it false.
            storeFailure = false;
            // The parameter named state shadows the field, which is why the job state is always
            // written as this.state in this method.
            RunningJobParams jobParams = (RunningJobParams)state;  
            try
            {

                // Check if we should abort.
                if (jobParams.StopEvent.WaitOne(0, true))
                {
                    // Returning inside the try still runs the finally, so the pool slot and sync
                    // manager are released even when no work is done.
                    return;
                }
                
                Trace.WriteLine(string.Format(">> Start indexing on db: {0}",
                            jobState.DatabaseGuid), CAT);

                //Reset needed
                if (this.state.IndexState == IndexState.New)
                {
                    // A new index is reset first. If that fails, error asks for IndexState.New
                    // again and nothing is indexed.
                    if (!ResetIndex())
                    {
                        Trace.WriteLine("Error: Failed to Reset Index", CAT);
                        error = new Error();
                        error.NextOperation = IndexState.New;
                        return;
                    }
                    // A rebuild pass does not process failed messages (the reset deleted their
                    // file): the reply must carry the rebuild, which moves the index on to Bulk,
                    // and not a failed-messages reply, which ReleaseIndex only acknowledges.
                    this.state.ProcessFailed = false;
                }
                else
                {
                    //Merge Meta needed
                    if (this.state.MergeState == MergeState.MergeMeta)
                    {
                        // Each merge state performs just its one step and returns without fetching
                        // or indexing messages. On failure, NextOperation is set to Indexing.
                        if (!MergeMeta())
                        {
                            error = new Error();
                            error.NextOperation = IndexState.Indexing;
                        }
                        return;
                    }
                    //Process Deleted Indexes
                    else if (this.state.MergeState == MergeState.MergeIndex)
                    {
                        if (!MergeIndex(jobParams))
                        {
                            error = new Error();
                            error.NextOperation = IndexState.Indexing;
                        }
                        return;
                    }
                    //Process Subindexes for delete
                    else if (this.state.MergeState == MergeState.MergeDelSubIndexes)
                    {
                        if (!DeleteSubIndexFolders())
                        {
                            error = new Error();
                            error.NextOperation = IndexState.Indexing;
                        }
                        return;
                    }
                    //Process Failed Messages
                    else if (this.state.ProcessFailed == true)
                    {
                        // The failed-message pass is chosen only when no merge step is pending.
                        // Its batch goes through ProcessNew, but tags, deletes and the timestamp
                        // update are skipped further down.
                        try
                        {
                            string failedMessagesPath = "";
                            FailedMessages messages;
                            try
                            {
                                failedMessagesPath = Path.Combine(jobState.IndexPath, FAILEDMSGSFILE);
                                messages = FailedMessages.Load(failedMessagesPath);
                                // If loading or retrieving throws, the inner catch only traces it,
                                // and RemoveFailedMessages and Save are skipped.
                                RetrieveFailedMessages(messages.Messages,jobState.DatabaseGuid);
                                //If messages are deleted in store, they shouldn't be reindexed
                                messages.RemoveFailedMessages();
                                FailedMessages.Save(failedMessagesPath, messages);
                            }
                            catch
                            {
                                Trace.WriteLine("Unable to get FailedMessages", CAT);
                            }

                        }
                        catch
                        {
                            Trace.WriteLine("Failed getting failed messages .. ", CAT);
                            return;
                        }
                    }
                    else if (this.state.IndexState == IndexState.Bulk)
                    {
                        try
                        {
                            // Bulk and normal retrieval rethrow their errors; a DalException is
                            // reported through storeFailure and any other exception just ends the
                            // run.
                            RetrieveBulkMessages(jobParams.MaxCount);
                        }
                        catch (DalException e)
                        {
                            Trace.WriteLine(string.Format("Failed getting bulk messages {0}",e.Message), CAT);
                            storeFailure = true;
                            return;
                        }
                        catch
                        {
                            Trace.WriteLine("Failed getting bulk messages .. ", CAT);
                            return;
                        }

                    }
                    else if (this.state.IndexState == IndexState.Normal)
                    {
                        try
                        {
                            RetrieveMessages(jobParams.MaxCount);
                        }

                        catch (DalException e)
                        {
                            Trace.WriteLine("Error: " + e.Message, CAT);
                            storeFailure = true;
                            return;
                        }
                        catch
                        {
                            Trace.WriteLine("Error: Failed Retrieving messages .. ", CAT);
                            return;
                        }
                    }
                }
                // Check if we should exit, due to long delay in rerieving messages
                if (jobParams.StopEvent.WaitOne(0, true))
                {
                    // Retrieval can take a long time, so the stop event is checked again before
                    // any index is changed.
                    return;
                }
                // updated records whether anything was applied; a normal run with nothing to apply
                // returns before the timestamp is touched.
                bool updated = false;
                // Index new emails
                if ((msgToIndex != null) && (msgToIndex.Length > 0))
                {
                    // New messages are indexed before tags and deletes. An indexing failure
                    // returns here, so tags and deletes from the same batch are not applied
                    // either.
                    if (!ProcessNew(jobParams))
                    {
                        Trace.WriteLine("Warning: indexing failure, TS will not be updated. Exit", CAT);
                        // Don't update time stamp in archive if indexing failed
                        return;
                    }
                    updated = true;
                }
                else
                {
                    Trace.WriteLine("No new messages", CAT);
                }
                // Tags, deletes and the timestamp update apply only to bulk and normal batches,
                // never to a failed-message pass.
                if (!this.state.ProcessFailed)
                {
                    // Update tags for emails
                    if ((msgToTag != null) && (msgToTag.Length > 0))
                    {
                        if (!ProcessTags())
                        {
                            // Tag failures do not block the timestamp update. Those
                            // changes are not fetched again once the cookie moves past them.
                            Trace.WriteLine("Warning: tagging failure. Will continue", CAT);
                        }
                        updated = true;
                    }

                    // Delete emails that has been removed from the archive
                    if ((msgToDelete != null) && (msgToDelete.Length > 0))
                    {
                        // A failed delete returns before the timestamp is updated, so this batch's
                        // changes are not marked as processed.
                        if (!ProcessDeletes())
                        {
                            Trace.WriteLine("Warning: de-indexing failure, TS will not be updated. Exit", CAT);
                            // Don't update time stamp in archive if de-indexing failed
                            return;
                        }
                        updated = true;
                    }

                    if (!updated)
                    {
                        // Nothing was indexed, tagged or deleted, so the cookie keeps its value.
                        Trace.WriteLine("<< Done. Nothing to index", CAT);
                        return;
                    }

                    // Get the time stamp from latest email indexed
                    long latestTimeStamp = 0;
                    // The new cookie number is the highest timestamp over every item in the batch.
                    // Example: indexed 10 and 15, tagged 12, deleted 20 gives 20.
                    if (msgToIndex != null)
                    {
                        foreach (GenericMessage msg in msgToIndex)
                        {
                            DetailedMessage newMsg = (DetailedMessage)msg;
                            if (msg.TimeStamp > latestTimeStamp)
                            {
                                latestTimeStamp = msg.TimeStamp;
                            }
                        }
                    }
                    if (msgToTag != null)
                    {
                        foreach (TagUpdate tagUpdate in msgToTag)
                        {
                            if (tagUpdate.TimeStamp > latestTimeStamp)
                                latestTimeStamp = tagUpdate.TimeStamp;
                        }
                    }
                    if (msgToDelete != null)
                    {
                        foreach (DeletedMessage deletedMessage in msgToDelete)
                        {
                            if (deletedMessage.TimeStamp > latestTimeStamp)
                            {
                                latestTimeStamp = deletedMessage.TimeStamp;
                            }
                        }
                    }

                    // modifiedEmailTimeStamp replaces the result only when it is positive and
                    // newer than every item in the batch.
                    if ((modifiedEmailTimeStamp > 0) && (modifiedEmailTimeStamp > latestTimeStamp))
                        latestTimeStamp = modifiedEmailTimeStamp;

                    Trace.WriteLine(string.Format("Last timestamp: {0}",
                        latestTimeStamp), CAT);
                    // Assumes this.state.Cookie is not null on this path; RetrieveBulkMessages and
                    // RetrieveFailedMessages null it on failure, but their failures return
                    // earlier.
                    this.state.Cookie.Number = latestTimeStamp;
                }
                Trace.WriteLine("<< Done", CAT);
            }
            catch (Exception e)
            {
                // Any exception that escapes the steps above is traced here, and error is not set
                // on this path.
                Trace.WriteLine(string.Format("Error: Indexing failed on db {0}, : {1}",
                    jobState.DatabaseGuid, e), CAT);
            }
            finally
            {
                // Releases the pool slot and exits the sync manager on every path. Exceptions from
                // either call are swallowed so that the buffers below are still cleared.
                try
                {
                    if (jobParams != null)
                    {
                        if (jobParams.Pool != null)
                            jobParams.Pool.Release();

                        if (jobParams.SyncManager != null)
                            jobParams.SyncManager.Exit();
                    }
                }
                catch 
                {

                }
                // Release buffers
                msgToIndex = null;
                // The batch arrays are cleared on every exit so that a later run on the same
                // object does not see the previous batch.
                msgToTag = null;
                msgToDelete = null;
            }
        }

        /// <summary>
        /// Nothing is held between calls that needs releasing: dtSearch jobs, message sources and
        /// VSS scopes are disposed inside the methods that create them.
        /// </summary>
        public void Dispose()
        {
        }

        // Here are the emails organized when running bulk indexing
        Store.Dal.Elements.Email.GenericMessage[] msgToIndex;
        // Here are the emails organized when running normal indexing
        Store.Dal.Elements.Email.TagUpdate[] msgToTag;
        /// <summary>
        /// Deleted-message batch from normal retrieval, used by ProcessDeletes. Like msgToIndex and
        /// msgToTag, it is set by the retrieve methods and cleared at the end of every RunIndexing
        /// run.
        /// </summary>
        Store.Dal.Elements.Email.DeletedMessage[] msgToDelete;

        /// <summary>
        /// Compared with the batch's highest timestamp before the cookie is updated.
        /// RetrieveMessages sets it to 0 at the start of each normal fetch.
        /// </summary>
        long modifiedEmailTimeStamp;
        /// <summary>
        /// Starts at -1 and is filled by GetLastDocId when the first sub-index is created.
        /// </summary>
        int lastDocId = -1;

        /// <summary>
        /// Minimum room, in documents, that a sub-index must still have; the constructor overwrites
        /// this default.
        /// </summary>
        internal int batchSize = 1000;

        internal State state;
        /// <summary>
        /// Set when a step fails, with NextOperation naming the state to run next; it stays null on
        /// the success paths shown.
        /// </summary>
        public Error error;
    }
}
