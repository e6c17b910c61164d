using System;

namespace BradaTro.Enveloping
{
	/// <summary>
	/// Represents an address type in the header.
	/// </summary>
	[Serializable()]
	public enum AddressType
	{
		/// <summary>
		/// Names are written as XML text, so renaming or removing a member breaks reading existing
		/// envelopes; appending is safe.
		/// </summary>
		From,
		To,
		CC,
		EFrom,
		ETo,
		EExportOwner,
		Sender
	}

	/// <summary>
	/// Represents the type of body of email message.
	/// </summary>
	[Serializable()]
	public enum BodyType
	{
		/// <summary>
		/// Empty is the default value, so a body with no Type set reads as Empty.
		/// </summary>
		Empty,
		Txt,
		Html
	}

	/// <summary>
	/// Represents the direction of email message.
	/// </summary>
	[Serializable()]
	public enum EmailDirection
	{
		/// <summary>
		/// Unknown is the default, used when Direction was never set.
		/// </summary>
		Unknown,
		Inbound,
		Outbound,
		Internal,
		Mixed,
		Imported
	}
}
