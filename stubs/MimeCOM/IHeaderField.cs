// Stand-in for mimecom.dll (LANDETRO.MimeCOM), the maker's native MIME library, which can't be had here (no
// binary, Windows-only COM). Its interfaces are implemented for real by handing on to MimeKit.
using System;

namespace LANDETRO.MimeCOM
{
	/// <summary>
	/// One header field of a MIME entity.
	/// </summary>
	public interface IHeaderField
	{
		/// <summary>
		/// Field name as written in the message.
		/// </summary>
		string Name { get; }

		/// <summary>
		/// Unfolded value with RFC 2047 encoded-words decoded. Address fields are given as a
		/// list of addresses separated by ", ", display names quoted where they need it.
		/// </summary>
		string Value { get; }
	}
}
