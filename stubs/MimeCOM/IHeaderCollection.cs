// Stand-in for mimecom.dll (LANDETRO.MimeCOM), the maker's native MIME library, which can't be had here (no
// binary, Windows-only COM). Its interfaces are implemented for real by handing on to MimeKit.
using System;

namespace LANDETRO.MimeCOM
{
	/// <summary>
	/// The fields of one name of an entity, in message order.
	/// </summary>
	public interface IHeaderCollection
	{
		int Length { get; }

		/// <summary>
		/// The index-th field, or null when index is outside 0 to Length - 1 (callers test
		/// GetHeader(name)[0] for null to see whether a field exists).
		/// </summary>
		IHeaderField this[int index] { get; }
	}
}
