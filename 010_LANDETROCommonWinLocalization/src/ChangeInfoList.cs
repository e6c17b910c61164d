/*
 * Keeps ChangeInfo objects in a typed list over CollectionBase's untyped inner list, sized up
 * front and trimmable afterwards.
 */
using System.Collections;

#pragma warning disable 1591

namespace LANDETRO.Common.Win.Localization
{
    internal class ChangeInfoList : CollectionBase
    {
        public ChangeInfo this[int index]
        {
            get { return (ChangeInfo)InnerList[index]; }
            set { InnerList[index] = value; }
        }

        public ChangeInfoList(int capacity)
        {
            InnerList.Capacity = capacity;
        }

        public int Add(ChangeInfo changeInfo)
        {
            // Returns the zero-based index of the new item.
            return InnerList.Add(changeInfo);
        }

        public void Remove(ChangeInfo changeInfo)
        {
            // Removes only the first equal item, and an absent item is ignored without error.
            InnerList.Remove(changeInfo);
        }

        public void TrimToSize()
        {
            // Frees capacity left unused when the list was sized larger than it filled.
            InnerList.TrimToSize();
        }
    }
}
