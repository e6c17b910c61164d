using System;
using System.Runtime.Remoting.Messaging;

namespace Store.Audit
{
	/// <summary>
	/// The audit identity of a call, kept in the remoting call context slot "__remoteAuditData"
	/// (see AuditCallContext). It is logical-thread affinative, so it flows with remoting calls to
	/// the audit upload component.
	/// </summary>
	[Serializable]
	public class AuditLogicalCallContextData : ILogicalThreadAffinative
	{
		private long auditID;
		private Guid callerSequenceNo;
		private string database;
		private string serverName;
		private bool traceEnabled;
		private AuditType auditType;

		/// <summary>
		/// A user's session: the audit login row and the caller's sequence number.
		/// </summary>
		public AuditLogicalCallContextData(long auditID, Guid callerSequenceNo)
		{
			this.auditID = auditID;
			this.callerSequenceNo = callerSequenceNo;
		}

		/// <summary>
		/// A back-end action on a database server (trace bracketing).
		/// </summary>
		public AuditLogicalCallContextData(Guid callerSequenceNo, string database, string serverName, bool traceEnabled, AuditType auditType)
		{
			this.callerSequenceNo = callerSequenceNo;
			this.database = database;
			this.serverName = serverName;
			this.traceEnabled = traceEnabled;
			this.auditType = auditType;
		}

		public long AuditID
		{
			get { return auditID; }
		}

		public Guid CallerSequenceNo
		{
			get { return callerSequenceNo; }
		}

		public string Database
		{
			get { return database; }
		}

		public string ServerName
		{
			get { return serverName; }
		}

		public bool TraceEnabled
		{
			get { return traceEnabled; }
		}

		public AuditType AuditType
		{
			get { return auditType; }
		}
	}
}
