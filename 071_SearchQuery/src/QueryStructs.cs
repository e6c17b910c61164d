/*
 * Defines the serializable data passed into and out of email searches: query options, per-field
 * and range criteria, a summary record per hit, the paged result set, and index statistics.
 * Options hold lists of FieldOpt and RangeFieldOpt criteria, each tagged with a booleanflag_t
 * operator, alongside paging and sort settings. Results collect SimpleMessage values in Hits,
 * together with a hit count and a done flag. Every type exposes public setters or fields so it can
 * round-trip through serializers.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Search.Meta;

namespace Search.Query
{

	/// <summary>
	/// As a struct, each SimpleMessage stored in Hits is a copy. To change an entry, modify a copy
	/// and write it back to the list.
	/// </summary>
	[Serializable]
	public struct SimpleMessage
	{
		Guid databaseid;
		int marcid;
		DateTime sentdate;
		DateTime recvdate;
		string subject;
		string sender;
		string recipients;
		int size;
		string msgid;
		bool hasattachments;

		public Guid DatabaseId
		{
			get { return databaseid; }
			set { databaseid = value;}
		}
		/// <summary>
		/// BradatroId reads and writes the marcid field.
		/// </summary>
		public int BradatroId
		{
			get { return marcid;}
			set { marcid = value;}
		}
        public DateTime SentDate
        {
            get { return sentdate; }
            set { sentdate = value; }
        }
        public DateTime RecvDate
        {
            get { return recvdate; }
            set { recvdate = value; }
        }
        public string Subject
        {
            get { return subject; }
            set { subject = value; }
        }
		public string Sender
		{
			get { return sender; }
			set { sender = value;}
		}
		public string Recipients
		{
			get { return recipients; }
			set { recipients = value;}
		}
        public int Size
        {
            get { return size; }
            set { size = value; }
        }
				public string MsgID
				{
					get { return msgid; }
					set { msgid = value; }
				}
				public bool HasAttachments
				{
					get { return hasattachments; }
					set { hasattachments = value; }
				}
	}
	[Serializable]
	public class SearchEmailResults
	{
		bool done;
		long hitcount;
		string _Q;
		List<SimpleMessage> hits;
		/// <summary>
		/// Starts with an empty hit list, empty query text, zero hits and not done, so a new result
		/// never exposes a null list or query.
		/// </summary>
		public SearchEmailResults()
		{
			hits = new List<SimpleMessage>();
			Q = "";
			Done = false;
			Hitcount = 0;
		}
		public bool Done
		{
			get { return done; }
			set { done = value; }
		}
		public long Hitcount
		{
			get { return hitcount; }
			set { hitcount = value; }
		}
		public string Q
		{
			get { return _Q; }
			set { _Q = value; }
		}
		/// <summary>
		/// Hits has no setter. Callers and XmlSerializer add to the list created in the constructor
		/// rather than replacing it.
		/// </summary>
		public List<SimpleMessage> Hits
		{
			get { return hits; }
		}
	}
	[Serializable]
	public class SearchIndexInfo
	{
		public Guid MetaGuid;
		public uint IndexDocCount;
		public uint IndexFragmentation;
		public ulong IndexSize;
		public ulong IndexWordCount;
		public ulong IndexFailedMessages;
		public DBInfo StoreInfo;

		/// <summary>
		/// This overload leaves IndexFailedMessages at its default of zero.
		/// </summary>
		public SearchIndexInfo(Guid metaguid, uint indexdoccount, uint Indexfragmentation,
			ulong indexsize, ulong indexwordcount, DBInfo _storeinfo)
		{
			MetaGuid = metaguid;
			IndexDocCount = indexdoccount;
			IndexFragmentation = Indexfragmentation;
			IndexSize = indexsize;
			IndexWordCount = indexwordcount;
			StoreInfo = _storeinfo;
		}
		public SearchIndexInfo(Guid metaguid, uint indexdoccount, uint Indexfragmentation,
			ulong indexsize, ulong indexwordcount, ulong indexFailedMsgs, DBInfo _storeinfo)
		{
			MetaGuid = metaguid;
			IndexDocCount = indexdoccount;
			IndexFragmentation = Indexfragmentation;
			IndexSize = indexsize;
			IndexWordCount = indexwordcount;
			IndexFailedMessages = indexFailedMsgs;
			StoreInfo = _storeinfo;
		}
		/// <summary>
		/// Builds a one-line summary: index figures first, then figures read from StoreInfo's
		/// members. It is a separate method from Object.ToString, so default string formatting of
		/// the object does not use it.
		/// </summary>
		public string toString()
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendFormat("Meta: [{0}] doc#: {1} frag: {2} index size: {3} word#: {4} ", MetaGuid, IndexDocCount, IndexFragmentation,
				IndexSize, IndexWordCount);
			sb.AppendFormat("Sguid: [{0}] ttl#: {1} ver: {2} 1st:[{3}] last:[{4}]", StoreInfo.StoreGuid, StoreInfo.TotalMessages,
				StoreInfo.Version, StoreInfo.FirstMessage, StoreInfo.LastMessage);
			return sb.ToString();
		}
	}

	/// <summary>
	/// NULL (value 0) is what boolop holds when a criterion is built without an operator, including
	/// through the parameterless constructors.
	/// </summary>
	[Serializable]
	public enum booleanflag_t : int { NULL = 0, AND = 1, ANDNOT = 2, OR = 3 };

	[Serializable]
	public class SearchOptions
	{
		bool restrictSearch;
		List<string> dbids;
		List<FieldOpt> fields;
		List<RangeFieldOpt> rangefields;
		int hitoffset;
		int hitsperpage;
		bool sort;
		bool ascending;
		string sortfield;
		Search.Meta.SearchQuery searchquery;

		/// <summary>
		/// The lists must exist before clear runs, because clear empties them rather than creating
		/// them.
		/// </summary>
		public SearchOptions()
		{
			dbids = new List<string>();
			fields = new List<FieldOpt>();
			rangefields = new List<RangeFieldOpt>();
			clear();
		}
		/// <summary>
		/// Restores defaults: no database ids or criteria, no query, sorting off with an empty sort
		/// field, ascending order, 100 hits per page from offset 0, and restricted search on. The
		/// lists are emptied in place, so any reference taken earlier from DBIds, Fields or
		/// RangeFields sees them empty.
		/// </summary>
		public void clear()
		{
			dbids.Clear();
			fields.Clear();
			rangefields.Clear();
			SearchQuery = null;
			sortfield = null;
			sort = false;
			sortfield = "";
			ascending = true;
			hitsperpage = 100;
			hitoffset = 0;
			restrictSearch = true;
		}
		public bool RestrictSearch
		{
			get { return restrictSearch; }
			set { restrictSearch = value; }
		}
		public List<string> DBIds
		{
			get { return dbids; }
		}
		/// <summary>
		/// XmlArrayItem names each serialized list element fieldopt instead of using the type name.
		/// </summary>
		[System.Xml.Serialization.XmlArrayItem("fieldopt")]
		public List<FieldOpt> Fields
		{
			get { return fields; }
		}
		[System.Xml.Serialization.XmlArrayItem("rangefieldopt")]
		public List<RangeFieldOpt> RangeFields
		{
			get { return rangefields; }
		}
		public int HitOffset
		{
			get { return hitoffset; }
			set { hitoffset = value; }
		}
		public int HitsPerPage
		{
			get { return hitsperpage; }
			set { hitsperpage = value; }
		}
		public bool Sort
		{
			get { return sort; }
			set { sort = value; }
		}
		public string SortField
		{
			get { return sortfield; }
			set { sortfield = value; }
		}
		public bool Ascending
		{
			get { return ascending; }
			set { ascending = value; }
		}
		public Search.Meta.SearchQuery SearchQuery
		{
			get { return searchquery; }
			set { searchquery = value; }
		}
	}
	[Serializable]
	public class FieldOpt
	{
		public string fieldname;
		public string query;
		public booleanflag_t boolop;
		public FieldOpt()
		{ }
		public FieldOpt(string _fieldname, string _q)
		{
			fieldname = _fieldname;
			query = _q;
			boolop = booleanflag_t.NULL;
		}
		public FieldOpt(string _fieldname, string _q, booleanflag_t _b)
		{
			fieldname = _fieldname;
			query = _q;
			boolop = _b;
		}
	}
	[Serializable]
	public class RangeFieldOpt
	{
		public string fieldname;
		public long start;
		public long end;
		public booleanflag_t boolop;
		public RangeFieldOpt()
		{ }
		/// <summary>
		/// start and end are stored exactly as given, with the operator defaulting to NULL.
		/// </summary>
		public RangeFieldOpt(string _fieldname, long _s, long _e)
		{
			fieldname = _fieldname;
			boolop = booleanflag_t.NULL;
			start = _s;
			end = _e;
		}
		public RangeFieldOpt(string _fieldname, long _s, long _e, booleanflag_t _b)
		{
			fieldname = _fieldname;
			boolop = _b;
			start = _s;
			end = _e;
		}
	}
}
