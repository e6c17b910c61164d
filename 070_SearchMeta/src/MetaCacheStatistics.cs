/*
 * Counts cache requests and hits, incrementing each atomically with Interlocked, and reports hits
 * as a whole-number percentage of requests.
 */
using System;

namespace Search.Meta
{
    internal sealed class MetaCacheStatistics
    {
        int hits, requests;

        public int Hits
        {
            get
            {
                return hits;
            }
        }

        public int Requests
        {
            get
            {
                return requests;
            }
        }

        public int Percentage
        {
            get
            {
                // Zero requests give 0 instead of a division by zero.
                if (requests == 0)
                {
                    return 0;
                }

                // Example: 2 hits out of 3 requests gives 66.67, rounded to 67; Convert.ToInt32
                // rounds halves to even, so 1 out of 8 gives 12.5 and then 12.
                return Convert.ToInt32((100.0 / (double)requests) * (double)hits);
            }
        }

        public MetaCacheStatistics()
        {
            ResetStatistics();
        }

        public void IncrementRequests()
        {
            System.Threading.Interlocked.Add(ref requests, 1);
        }

        public void IncrementHits()
        {
            System.Threading.Interlocked.Add(ref hits, 1);
        }

        public void ResetStatistics()
        {
            hits = 0;
            requests = 0;
        }

        public override string ToString()
        {
            return string.Format("Cache statistics - Requests: {0}, Hits: {1}%", Requests, Percentage);
        }
    }
}
