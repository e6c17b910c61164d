// Stand-in for mimecom.dll (LANDETRO.MimeCOM), the maker's native MIME library, which can't be had here (no
// binary, Windows-only COM). Its interfaces are implemented for real by handing on to MimeKit.
using System;

namespace LANDETRO.MimeCOM
{
	/// <summary>
	/// One MIME entity (a message, a multipart or a leaf part).
	/// </summary>
	public interface IMimeEntity
	{
		/// <summary>
		/// All fields of that name (case-insensitive), in message order; never null.
		/// </summary>
		IHeaderCollection GetHeader(string name);

		/// <summary>
		/// Media type as "type/subtype"; "text/plain" when the entity has no Content-Type.
		/// </summary>
		string ContentType { get; }

		/// <summary>
		/// Charset parameter of the Content-Type; empty when absent.
		/// </summary>
		string Charset { get; }

		/// <summary>
		/// File name from Content-Disposition (or the Content-Type name); empty when absent.
		/// </summary>
		string FileName { get; }

		/// <summary>
		/// Disposition ("inline", "attachment"), lower case; empty when there is no
		/// Content-Disposition.
		/// </summary>
		string ContentDisposition { get; }

		/// <summary>
		/// The parts of a multipart, in order; empty for any other entity.
		/// </summary>
		IMimeEntityCollection Children { get; }

		/// <summary>
		/// The content as a COM stream (System.Runtime.InteropServices.ComTypes.IStream)
		/// positioned at 0: the transfer-decoded bytes of a leaf part, the whole message of a
		/// message/rfc822 part, the entity as written for a multipart.
		/// </summary>
		object GetData();
	}
}
