/*
 * Wraps a dtSearch SearchFilter together with the index number that filter assigned and that
 * index's path, and selects or deselects single documents in it. Equality and disposal pass
 * through to the wrapped filter.
 */
using System;

namespace Search.Meta
{
    public class MetaSearchFilter : IEquatable<MetaSearchFilter>, IDisposable
    {
        private dtSearch.Engine.SearchFilter searchFilter;
        private string indexPath;
        private int whichIndex;

        public dtSearch.Engine.SearchFilter Filter
        {
            get
            {
                return searchFilter;
            }
            internal set
            {
                searchFilter = value;
            }
        }

        public int Index
        {
            get
            {
                return whichIndex;
            }
        }

        public string IndexPath
        {
            get
            {
                return indexPath;
            }
        }

        public MetaSearchFilter(dtSearch.Engine.SearchFilter searchFilter, int whichIndex, string indexPath)
        {
            this.searchFilter = searchFilter;
            this.whichIndex = whichIndex;
            this.indexPath = indexPath;
        }

        internal void SelectDocument(int docId)
        {
            // A one-document range: docId is both start and end, and the last argument chooses
            // between selecting and deselecting.
            searchFilter.SelectItems(whichIndex, docId, docId, true);
        }

        internal void DeSelectDocument(int docId)
        {
            searchFilter.SelectItems(whichIndex, docId, docId, false);
        }

        #region IEquatable<MetaSearchFilter> Members

        public bool Equals(MetaSearchFilter other)
        {
            // Paths match case-insensitively under the invariant culture; the filters themselves
            // are compared with their own Equals.
            return  searchFilter.Equals(other.Filter) &&
                    indexPath.Equals(other.IndexPath, StringComparison.InvariantCultureIgnoreCase) &&
                    Index == other.Index;
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // A null filter is skipped; the reference is kept after disposing.
            if (searchFilter != null)
            {
                searchFilter.Dispose();
            }
        }

        #endregion
    }
}
