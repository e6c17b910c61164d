/*
 * Holds the raw hits of one search as string dictionaries of stored fields, and converts them
 * through an implicit operator into a SearchEmailResults with one SimpleMessage per hit. The
 * conversion reads fixed field names from each hit. It prefers the subjectd, sentdates and
 * recvdates fields when present and otherwise falls back to subject, sentdate and recvdate.
 */
using System;
using System.Collections.Specialized;
using System.Collections.Generic;

using ML.Remoting;
using dtSearch.Engine;

using Search.Meta;
using Search.Common;
using System.Xml.Serialization;

// cs module qsv paired with search interface module qsv
// - responsible for evaluating queries by comparing with indexed messages
namespace Search.Query {
    // contents of _searchresults class transformed via operator to SearchEmailResults class so it can be serialized across domains
    internal partial class _searchresults {
        internal bool done;
        internal string Q;
        internal List<_searchresults.hit> hits;
        internal int filecount;

        internal _searchresults () {
            hits = new List<hit>();
        }

        internal struct hit {
            public StringDictionary fields;
            
            public hit (StringDictionary _d) {
                fields = _d;
            }
        }

        /// <summary>
        /// Hitcount is copied from filecount rather than counted from hits, so the two need not
        /// match.
        /// </summary>
        static public implicit operator SearchEmailResults (_searchresults s) {
            SearchEmailResults t = new SearchEmailResults();
            t.Done = s.done;
            t.Hitcount = s.filecount;
            t.Q = s.Q;

            SimpleMessage sm;
            // StringDictionary returns null for a missing key: a missing marcdatabaseid makes new
            // Guid(null) throw, while Convert turns a missing numeric field into 0.
            foreach (hit h in s.hits) {
                sm = new SimpleMessage();

                // striped database guid
                sm.DatabaseId = new Guid(h.fields["marcdatabaseid"]);

                // store uid
                sm.BradatroId = Convert.ToInt32((string) h.fields["marcid"]);

                // msgid
                sm.MsgID = null;

                // sender
                sm.Sender = (string)h.fields["xmlsender"];

                // recipients
                sm.Recipients = (string) h.fields["xmlto"];

                // subj
                if (h.fields.ContainsKey("subjectd")) {
                    sm.Subject = (string) h.fields["subjectd"];
                }
                else {
                    sm.Subject = (string) h.fields["subject"];
                }

                // sent date
                sm.SentDate = new System.DateTime();

                // Both date forms are offsets from DateTime's default value, midnight on 1 January
                // of year 1. The seconds field is added directly, while the fallback value is
                // multiplied by 10^9 before AddTicks, so a stored 1 adds 10^9 ticks, which is 100
                // seconds.
                if (h.fields.ContainsKey("sentdates")) {
                    sm.SentDate = sm.SentDate.AddSeconds((double) Convert.ToInt64(h.fields["sentdates"]));
                }
                else {
                    sm.SentDate = sm.SentDate.AddTicks(Convert.ToInt64(h.fields["sentdate"]) * 1000000000);
                }

                // recv date
                sm.RecvDate = new System.DateTime();

                if (h.fields.ContainsKey("recvdates")) {
                    sm.RecvDate = sm.RecvDate.AddSeconds((double)Convert.ToInt64(h.fields["recvdates"]));
                }
                else {
                    sm.RecvDate = sm.RecvDate.AddTicks(Convert.ToInt64(h.fields["recvdate"]) * 1000000000);
                }

                // Convert.ToBoolean accepts only "True" or "False" text in any case, returns false
                // for a missing field and throws FormatException for other text.
                sm.HasAttachments = Convert.ToBoolean(h.fields["hasattachments"]);
                sm.Size = Convert.ToInt32((string)h.fields["msgsize"]);

                t.Hits.Add(sm);
            }

            return t;
        }
    }
}
