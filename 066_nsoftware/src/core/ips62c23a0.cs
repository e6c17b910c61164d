using System;
using System.Text;
using nsoftware.core.j2cs;

namespace nsoftware.core {
	/// <summary>
	/// Byte and text helpers of the SMTP engine. Text and bytes map one to one (ISO-8859-1).
	/// </summary>
	internal class ips62c23a0 {
		private static readonly Encoding latin1 = Encoding.GetEncoding(28591);

		/// <summary>Text to bytes.</summary>
		internal static byte[] a(ips62c23f value) {
			return value == null ? new byte[0] : latin1.GetBytes(value.ToString());
		}

		/// <summary>Text to bytes.</summary>
		internal static byte[] b(ips62c23f value) {
			return a(value);
		}

		/// <summary>Bytes to text.</summary>
		internal static ips62c23f a(byte[] value) {
			return ips62c23f.a(value == null ? "" : latin1.GetString(value));
		}

		/// <summary>Hex digits to bytes.</summary>
		internal static byte[] b(JavaString hex) {
			string text = hex == null ? "" : hex.ToString();
			byte[] result = new byte[text.Length / 2];
			for (int i = 0; i < result.Length; i++) result[i] = Convert.ToByte(text.Substring(2 * i, 2), 16);
			return result;
		}

		/// <summary>Bytes to hex digits.</summary>
		internal static JavaString b(byte[] value) {
			StringBuilder sb = new StringBuilder();
			if (value != null) foreach (byte x in value) sb.Append(x.ToString("x2"));
			return ips62c23f.a(sb.ToString());
		}

		/// <summary>An address setting: trimmed, null gives empty.</summary>
		internal static ips62c23f c(ips62c23f value) {
			return ips62c23f.a(value == null ? "" : value.ToString().Trim());
		}

		/// <summary>
		/// Message text ready for DATA: every line ends with CRLF, a line starting with "." gets a
		/// second one, and the text ends with CRLF.
		/// </summary>
		internal static ips62c23bt a(ips62c23bt text) {
			byte[] data = text.d();
			System.IO.MemoryStream output = new System.IO.MemoryStream(data.Length + 64);
			bool lineStart = true;
			for (int i = 0; i < data.Length; i++) {
				byte x = data[i];
				if (lineStart && x == '.') output.WriteByte((byte)'.');
				if (x == '\n' && (i == 0 || data[i - 1] != '\r')) output.WriteByte((byte)'\r');
				if (x == '\r' && (i + 1 >= data.Length || data[i + 1] != '\n')) {
					output.WriteByte((byte)'\r');
					output.WriteByte((byte)'\n');
					lineStart = true;
					continue;
				}
				output.WriteByte(x);
				lineStart = (x == '\n');
			}
			if (!lineStart) {
				output.WriteByte((byte)'\r');
				output.WriteByte((byte)'\n');
			}
			return new ips62c23bt().a(output.ToArray());
		}
	}
}
