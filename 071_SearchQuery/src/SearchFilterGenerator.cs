/*
 * Builds a dtSearch SearchFilter that limits a search to the documents the requesting users may
 * see. addIndexViaMetaSearch asks the store meta service for per-index filters and ORs them into
 * the shared filter field, or marks the user as full access when the service returns no filter
 * info. collect then adds single document ids to that same filter. m_metasearch and searchquery
 * should be set before addIndexViaMetaSearch runs, since the first is checked and used there and
 * the second is passed to the meta engine.
 */
using System;
using dtSearch.Engine;
using System.IO;

using System.Runtime.Remoting;

using Search.Meta;
using Search.Common;

using System.Diagnostics;


using BradaTro.CS;


namespace Search.Query
{
    public class SearchFilterGenerator
    {
        private const string cat = "SearchFilterGenerator";
        /// <summary>
        /// Index number passed to SelectItems when collect marks a document.
        /// </summary>
        protected int indexid;                                       // index number in collection set

        public string m_indexpath = "";                               // store passed in index path
        public string m_indexstorepath = "";                         // store passed in index store path

        public dtSearch.Engine.SearchFilter filter;
        public bool FullAccessUser;                                     // if true create match all filter
        public int Collected;
        public Search.Meta.SearchQuery searchquery;

        public Guid m_dbguid;                                           // mailstore database guid (used by meta)
        public string[] m_userguids;                                    // answer to query/bool entp filter method (used by meta)

        public System.Threading.ManualResetEvent m_parindexevt;         // signal searching can start
        public MetaStore m_metasearch;                                  // handle to store meta service 
                 
        /// <summary>
        /// Marks one document as selected by passing docId as both ends of the range, and counts it
        /// in Collected; filter must already be set.
        /// </summary>
        public void collect(int docId)
        {
            // track how many hits collected
            filter.SelectItems(this.indexid, docId, docId, true);
            this.Collected++;
        }

        /// <summary>
        /// Returns true when the index store file is absent (the index is skipped) or the filters
        /// were merged, and false only when m_metasearch is missing; any failure while querying the
        /// meta engine is traced and rethrown as SearchException.
        /// </summary>
        public bool addIndexViaMetaSearch(Guid dbguid, string[] indexPath, string indexstorePath, string[] userguids )
        {
            Trace.WriteLine(string.Format("addIndexViaMetaSearch - {0}", indexPath), cat);
            if (!File.Exists(indexstorePath)) // skip it
            {
                return true;
            }
            // otherwise add index to source
            if (this.m_metasearch == null)
            {
                Trace.WriteLine("error: m_metasearch is not set!", cat);
                return false;
            }

            try
            {
                // The meta engine is looked up for a FireBird store described by this database
                // guid, the index paths and the store path.
                IndexDetails indexDetails = new IndexDetails(MetaDbEngine.FireBird, dbguid, indexPath, indexstorePath, null);
                SearchFilterInfo info = m_metasearch.GetMetaEngine(indexDetails).GetSearchFilter(indexPath, userguids, searchquery);

                // A null result means no filtering applies, so the user is treated as full access.
                // Otherwise the first non-null filter becomes this.filter and each later one is
                // ORed in, widening the set of visible documents. If every entry's Filter is null,
                // filter stays null and FullAccessUser is left unchanged.
                if (info != null)
                {
                    for (int count = 0; count < info.Filters.Length; count++)
                    {
                        Trace.WriteLine(string.Format("Adding filter {0}", count), cat);
                        if (this.filter == null)
                        {
                            if (info.Filters[count].Filter != null)
                            {
                                this.filter = info.Filters[count].Filter;
                                Trace.WriteLine(string.Format("Filter set to {0}", this.filter.getIndexPath(count)), cat);
                            }
                        }
                        else
                        {
                            if (info.Filters[count].Filter != null)
                            {
                                // user matching index has been found, so OR the filter
                                this.filter.Or(info.Filters[count].Filter);
                                Trace.WriteLine(string.Format("Using filter.OR with {0}", info.Filters[count].IndexPath), cat);
                            }
                        }
                    }
                    
                    Trace.WriteLine("Not Full Access User", cat);
                }
                else
                {
                    this.FullAccessUser = true;
                    Trace.WriteLine("Full Access User ! ", cat);
                 }
            }
            catch (Exception e)
            {
                // The message, inner exception and stack trace go only to the trace; the caller
                // sees a SearchException with a fixed message.
                Trace.WriteLine(string.Format("Error: exception in SearchFilterGenerator {0} {1} {2}", e.Message, e.InnerException, e.StackTrace), cat);
                throw new SearchException("Error in Search Filter Generator");
            }

            return true;
        }
    }
}
