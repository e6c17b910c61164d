// Stand-in for mimecom.dll (LANDETRO.MimeCOM), the maker's native MIME library, which can't be had here (no
// binary, Windows-only COM). Its interfaces are implemented for real by handing on to MimeKit.
using System;

namespace LANDETRO.MimeCOM
{
	/// <summary>
	/// An ordered list of MIME entities.
	/// </summary>
	public interface IMimeEntityCollection
	{
		int Length { get; }

		/// <summary>
		/// The index-th entity, or null when index is outside 0 to Length - 1.
		/// </summary>
		IMimeEntity this[int index] { get; }
	}
}
