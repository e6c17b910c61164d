using System;
using System.Collections.Generic;

namespace Search.Query
{
    /// <summary>
    /// The list of fields the search index supports (returned by the search web service's GetFieldsList).
    /// </summary>
    [Serializable]
    public class IndexFields
    {
        private List<string> fields = new List<string>();

        /// <summary>
        /// Names of the supported fields
        /// </summary>
        public List<string> Fields
        {
            get { return fields; }
            set { fields = value; }
        }
    }
}
