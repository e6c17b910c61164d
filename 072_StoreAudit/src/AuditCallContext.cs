/*
 * Places audit data in the remoting call context under the slot "__remoteAuditData" for the
 * lifetime of an instance, then puts back whatever was there before. Each constructor first saves
 * the slot's current value and then stores a new AuditLogicalCallContextData. Dispose restores the
 * saved value, or frees the slot if nothing was saved. The static SetAuditData methods only return
 * a new instance, so the call can wrap a using block. Nested instances must be disposed in reverse
 * order of creation so that each one restores the value its own constructor saw.
 */
using System;

namespace Store.Audit
{
	/// <summary>
	/// Summary description for AuditCallContext.
	/// </summary>
	public class AuditCallContext : IDisposable
	{
		private const string	CATEGORY	= "AuditClient";
		/// <summary>
		/// Null when the slot was empty at construction; Dispose then frees the slot instead of
		/// writing null back.
		/// </summary>
		private object			prevAuditData;
			
		//-------------------------------------------------------------------
		public AuditCallContext(long auditID, Guid callerSequenceNo)
		{
			prevAuditData = System.Runtime.Remoting.Messaging.CallContext.GetData("__remoteAuditData");
			AuditLogicalCallContextData	data = new AuditLogicalCallContextData(auditID, callerSequenceNo);
			System.Runtime.Remoting.Messaging.CallContext.SetData("__remoteAuditData", data);
		}

		//---------------------------------------------------------------
		public AuditCallContext(Guid callerSequenceNo, string database, string serverName, bool traceEnabled, AuditType auditType)
		{
			prevAuditData = System.Runtime.Remoting.Messaging.CallContext.GetData("__remoteAuditData");
			AuditLogicalCallContextData	data = new AuditLogicalCallContextData(callerSequenceNo, database, serverName, traceEnabled, auditType);
			System.Runtime.Remoting.Messaging.CallContext.SetData("__remoteAuditData", data);
		}

		//-------------------------------------------------------------------
		public void Dispose()
		{
			if(prevAuditData != null)
			{
				System.Runtime.Remoting.Messaging.CallContext.SetData("__remoteAuditData", prevAuditData);
			}
			else
			{
				System.Runtime.Remoting.Messaging.CallContext.FreeNamedDataSlot("__remoteAuditData");
			}
			GC.SuppressFinalize(this);
		}

		//-------------------------------------------------------------------
		public static AuditCallContext SetAuditData(long auditID, Guid callerSequenceNo) 
		{
			return new AuditCallContext(auditID, callerSequenceNo);
		}

		//-------------------------------------------------------------------
		public static AuditCallContext SetAuditData(Guid callerSequenceNo, string database, string serverName, bool traceEnabled, AuditType auditType) 
		{
			return new AuditCallContext(callerSequenceNo, database, serverName, traceEnabled, auditType);
		}

		//-------------------------------------------------------------------
		~AuditCallContext()
		{
			Dispose();
		}
	}
}
