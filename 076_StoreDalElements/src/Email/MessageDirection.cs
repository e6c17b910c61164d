using System;

namespace Store.Dal.Elements.Email
{
	/// <summary>
	/// Direction of the message. Can be Imported, Internal, Inbound, Outbound, Mixed, Unknown
	/// </summary>
	/// 
	[Serializable]
	public enum MessageDirection
	{
		/// <summary>
		/// Values are stored by position; Unknown is last, so the default value is Imported.
		/// </summary>
		Imported,Internal,Inbound,Outbound,Mixed,Unknown
	}
}
