using System;

using dtSearch.Engine;

using Search.Meta.Engine;

namespace Search.Meta
{    
    /// <summary>
    /// Contains the information necessary for a client to apply a filter to a dtSearch instance.
    /// Notice: This information MUST be transfered from a local MetaStore instance to a remote
    /// dtSearch instance using the methods Export(xxx) and Import(xxx) of the SearchFilter 
    /// instance retrieved from this class. The reason for this is that the SearchFilter instance
    /// are a pointer only in this scheme. Attempts at serializing it will fail...
    /// </summary>
    public sealed class SearchFilterInfo : MarshalByRefObject, IEquatable<SearchFilterInfo>, IDisposable
    {        
        private MetaSearchFilter[] searchFilters;
        private string[] users;
        private string owner;

        public MetaSearchFilter[] Filters
        {
            get
            {
                return searchFilters;
            }
            internal set
            {
                searchFilters = value;
            }
        }

        internal string[] Users
        {
            get
            {
                return users;
            }
        }

        internal string Owner
        {
            get
            {
                return owner;
            }
        }

        /// <summary>
        /// Builds one SearchFilter per index path, each holding only that index; the resulting slot
        /// number is kept with its path.
        /// </summary>
        internal SearchFilterInfo(string[] indexPaths, string owner, string[] users)
        {
            searchFilters = new MetaSearchFilter[indexPaths.Length];

            for (int i = 0; i < searchFilters.Length; i++)
            {
                SearchFilter f = new SearchFilter();
                int whichIndex = f.AddIndex(indexPaths[i]);

                searchFilters[i] = new MetaSearchFilter(f, whichIndex, indexPaths[i]);
            }

            this.owner = owner;
            this.users = users;
        }

        /// <summary>
        /// Clears every selection, leaving each filter matching no documents until items are
        /// selected.
        /// </summary>
        public void SetAllNone()
        {
            for (int i = 0; i < searchFilters.Length; i++)
            {
                searchFilters[i].Filter.SelectNone(searchFilters[i].Index);
            }
        }

        #region MarshalByRefObject
        /// <summary>
        /// Infinite remoting lease, so the remote object lives until its process ends, regardless
        /// of use.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
        #endregion

        public override string ToString()
        {
            return string.Format("SearchFilterInfo: [{0}]", Filters.Length);
        }

        #region IEquatable<SearchFilterInfo> Members

        /// <summary>
        /// Positional comparison: the same filters in a different order compare unequal.
        /// </summary>
        public bool Equals(SearchFilterInfo other)
        {
            bool ret = searchFilters.Length == other.searchFilters.Length;

            if (ret)
            {
                for (int i = 0; i < searchFilters.Length; i++)
                {
                    ret &= searchFilters[i].Equals(other.searchFilters[i]);
                }
            }

            return ret;
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Disposes every wrapped dtSearch filter; the Filters array must not be used afterwards.
        /// </summary>
        public void Dispose()
        {
            if (searchFilters != null)
            {
                for (int i = 0; i < searchFilters.Length; i++)
                {
                    searchFilters[i].Dispose();
                }
            }
        }
        #endregion
    }
}
