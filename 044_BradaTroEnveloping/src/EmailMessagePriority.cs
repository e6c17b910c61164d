using System;

namespace BradaTro.Enveloping
{
	/// <summary>
	/// Priority of an email message, as stored (as int) in <see cref="EmailHeader.Priority"/>.
	/// Values follow the message importance levels low, normal and high.
	/// </summary>
	[Serializable()]
	public enum EmailMessagePriority
	{
		Low = 0,
		Normal = 1,
		High = 2
	}
}
