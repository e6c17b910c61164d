/*
 * Holds the settings for one search as plain serializable fields behind get/set properties, with
 * no checks on the values they take. The constructor calls clear, so a new object starts with
 * pass-through and limit off, empty query strings and a result count of 5000.
 */
using System;
namespace Search.Query
{
    [Serializable]
    public class SearchOptions_ex
    {
        UniqueMessage uniqueMessage;
        bool usePassThrough;
        string rawQuery;
        string rawXFilter;
        bool useLimit;
        int resultCount;


        public SearchOptions_ex()
        {
            clear();
        }


        /// <summary>
        /// Resets every setting except UniqueMessage, which keeps its current value, so a new
        /// object starts with UniqueMessage null.
        /// </summary>
        public void clear()
        {
            UsePassThrough = false;
            RawQuery = "";
            RawXFilter = "";
            UseLimit = false;
            ResultCount = 5000;
        }

        
        public UniqueMessage UniqueMessage
        {
            get { return uniqueMessage; }
            set { uniqueMessage = value; }
        }

        public bool UsePassThrough
        {
            get { return usePassThrough; }
            set { usePassThrough = value; }
        }

        public string RawQuery
        {
            get { return rawQuery; }
            set { rawQuery = value; }
        }

        public string RawXFilter
        {
            get { return rawXFilter; }
            set { rawXFilter = value; }
        }

        public bool UseLimit
        {
            get { return useLimit; }
            set { useLimit = value; }
        }

        public int ResultCount
        {
            get { return resultCount; }
            set { resultCount = value; }
        }
    }
}
