using System;
using System.Text;
using nsoftware.core.j2cs;

namespace nsoftware.core {
	/// <summary>
	/// Text to bytes, one byte per character (ISO-8859-1).
	/// </summary>
	internal class TextCodec {
		internal static byte[] ToBytes(JavaString value) {
			return value == null ? new byte[0] : Encoding.GetEncoding(28591).GetBytes(value.ToString());
		}
	}
}
