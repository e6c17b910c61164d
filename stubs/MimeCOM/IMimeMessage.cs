// Stand-in for mimecom.dll (LANDETRO.MimeCOM), the maker's native MIME library, which can't be had here (no
// binary, Windows-only COM). Its interfaces are implemented for real by handing on to MimeKit.
using System;

namespace LANDETRO.MimeCOM
{
	/// <summary>
	/// A message; the object also implements <see cref="IMimeEntity"/> for its top-level entity.
	/// </summary>
	public interface IMimeMessage
	{
		/// <summary>
		/// Parses a message from a COM IStream or a System.IO.Stream, reading from its current
		/// position to its end. Throws FormatException when the data is not a mail message.
		/// </summary>
		void Load(object source);

		/// <summary>
		/// True when the message declares MIME (MIME-Version or Content-Type at the top). Setting
		/// it to true makes a plain RFC 822 message read as a MIME text/plain message, which is
		/// how this implementation reads every message anyway.
		/// </summary>
		bool MimeFormatted { get; set; }
	}
}
