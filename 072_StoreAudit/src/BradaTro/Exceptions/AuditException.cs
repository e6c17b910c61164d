using System;
using System.Runtime.Serialization;

using LANDETRO.Common;

namespace BradaTro.Exceptions
{
	/// <summary>
	/// An audit failure. The localized ID is built as "ERROR.AUDIT." plus the error name, and the
	/// event ID comes from the enum's numeric value (the 3800 block).
	/// </summary>
	[Serializable]
	public class AuditException : LocalizedException
	{
		protected string LocalizedPrefix { get { return "ERROR.AUDIT"; } }

		public AuditException(AuditError error) : base(error.ToString())
		{
			strLocalizedID = LocalizedPrefix + "." + error.ToString();
			iEventID = (int)error;
		}

		public AuditException(AuditError error, Exception inner) : base(error.ToString(), inner)
		{
			strLocalizedID = LocalizedPrefix + "." + error.ToString();
			iEventID = (int)error;
		}

		protected AuditException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
