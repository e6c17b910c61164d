/*
 * Serializable record of one trace event: database, database-user and host names, an event-type
 * string, a TraceAction, an optional trace id, a date, and a sequence number kept as text. All
 * values come in through the constructor or the get/set properties without checks.
 */
using System;

namespace Store.Audit
{
	/// <summary>
	/// Summary description for TraceData.
	/// </summary>
	[Serializable()]
	public class TraceData
	{
		private string dbName;
		private string dbUser;
		private string hostName;
		private string eventType;
		private TraceAction traceAction;
		/// <summary>
		/// Nullable, so a record can exist without a trace id; it is null by default and after the
		/// parameterless constructor.
		/// </summary>
		private long? traceId;
		private DateTime auditDate;
		/// <summary>
		/// Stored as a string rather than a number, so any ordering by it is textual: "10" sorts
		/// before "9".
		/// </summary>
		private string seqNo;

        //---------------------------------------------------------------
        public TraceData()
        {

        }

        //---------------------------------------------------------------
        public TraceData(long? traceId, string dbName, string dbUser, string hostName,
            string eventType, TraceAction traceAction, DateTime auditDate, string seqNo)
        {
            // The constructor takes traceId first and auditDate near the end, which differs from
            // the field order, so callers must follow the signature rather than the field list.
            this.dbName = dbName;
            this.dbUser = dbUser;
            this.hostName = hostName;
            this.traceId = traceId;
            this.eventType = eventType;
            this.traceAction = traceAction;
            this.auditDate = auditDate;
            this.seqNo = seqNo;
        }

		//---------------------------------------------------------------
		public string DbName
		{
			get{ return dbName; }
			set{ dbName = value; }
		}

		//---------------------------------------------------------------
		public string DbUser
		{
			get{ return dbUser; }
			set{ dbUser = value; }
		}

		//---------------------------------------------------------------
		public string HostName
		{
			get{ return hostName; }
			set{ hostName = value; }
		}

		//---------------------------------------------------------------
		public long? TraceId
		{
			get{ return traceId; }
			set{ traceId = value; }
		}

		//---------------------------------------------------------------
		public DateTime Date
		{
			// Exposed as Date, although the field is named auditDate.
			get{ return auditDate; }
			set{ auditDate = value; }
		}

		//---------------------------------------------------------------
		public TraceAction TraceAction
		{
			get{ return traceAction; }
			set{ traceAction = value; }
		}

		//---------------------------------------------------------------
		public string EventType
		{
			get{ return eventType; }
			set{ eventType = value; }
		}

		//---------------------------------------------------------------
		public string SeqNo
		{
			get{ return seqNo; }
			set{ seqNo = value; }
		}
	}
}
