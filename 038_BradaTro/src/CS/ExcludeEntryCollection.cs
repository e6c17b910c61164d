using System;
using System.Collections;

namespace BradaTro.CS
{
    /// <summary>
    /// Typed list of exclusion entries; the settings page sorts it with its own IComparer.
    /// </summary>
    [Serializable]
    public class ExcludeEntryCollection : CollectionBase
    {
        public ExcludeEntry this[int index]
        {
            get { return (ExcludeEntry)InnerList[index]; }
            set { InnerList[index] = value; }
        }

        public int Add(ExcludeEntry entry)
        {
            return InnerList.Add(entry);
        }

        public void Sort(IComparer comparer)
        {
            InnerList.Sort(comparer);
        }
    }
}
