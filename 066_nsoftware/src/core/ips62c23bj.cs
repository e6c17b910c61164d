using System;
using System.Text;
using nsoftware.core.j2cs;

namespace nsoftware.core {
	/// <summary>
	/// Base of every SMTP engine object: the shared lock (s), constants, the text codec (q) and
	/// disposal.
	/// </summary>
	internal class ips62c23bj : IDisposable {
		/// <summary>Empty text.</summary>
		internal static readonly ips62c23f d = ips62c23f.a("");
		/// <summary>Line end as text.</summary>
		internal static readonly ips62c23f g = ips62c23f.a("\r\n");
		/// <summary>Empty bytes.</summary>
		internal static readonly byte[] b = new byte[0];
		/// <summary>Line end as bytes.</summary>
		internal static readonly byte[] ce = new byte[] { 13, 10 };

		/// <summary>The lock every engine object of one component shares.</summary>
		protected internal object s;

		/// <summary>Encodes header and message text.</summary>
		protected internal ips62c23bj.Codec q = new ips62c23bj.Codec();

		internal ips62c23bj(object syncRoot) {
			s = syncRoot ?? new object();
		}

		/// <summary>Releases what the object holds.</summary>
		internal virtual void dispose(bool disposing) {
		}

		public void Dispose() {
			dispose(true);
		}

		/// <summary>
		/// Header and message text codec. Without a charset, text is written one byte per
		/// character (ISO-8859-1); with one, header values that are not plain ASCII become
		/// RFC 2047 encoded words and message text is written in that charset.
		/// </summary>
		internal class Codec {
			private string charset = "";

			/// <summary>The charset name (empty: none).</summary>
			internal ips62c23f c() {
				return ips62c23f.a(charset);
			}

			/// <summary>Sets the charset name.</summary>
			internal void a(ips62c23f value) {
				charset = ips62c23f.a(value) ?? "";
			}

			private Encoding Encoding() {
				return charset.Length > 0 ? System.Text.Encoding.GetEncoding(charset) : System.Text.Encoding.GetEncoding(28591);
			}

			/// <summary>Message text as bytes.</summary>
			internal byte[] d(ips62c23f text) {
				try {
					return Encoding().GetBytes(text.ToString());
				}
				catch (Exception e) {
					throw new ips62c23aw(e);
				}
			}

			/// <summary>
			/// A header line ("Name: value") with a non-ASCII value encoded (when a charset is
			/// set), folded at maxLength.
			/// </summary>
			internal ips62c23f a(ips62c23f line, int maxLength) {
				string text = line.ToString();
				bool ascii = true;
				foreach (char ch in text) if (ch > 126) ascii = false;
				if (!ascii && charset.Length > 0) {
					int colon = text.IndexOf(": ");
					string name = colon >= 0 ? text.Substring(0, colon + 2) : "";
					string value = colon >= 0 ? text.Substring(colon + 2) : text;
					text = name + "=?" + charset + "?B?" + Convert.ToBase64String(Encoding().GetBytes(value)) + "?=";
				}
				return b(ips62c23f.a(text), maxLength);
			}

			/// <summary>A header line folded at white space so no line exceeds maxLength.</summary>
			internal ips62c23f b(ips62c23f line, int maxLength) {
				string text = line.ToString();
				if (maxLength <= 0 || text.Length <= maxLength) {
					return line;
				}
				StringBuilder sb = new StringBuilder();
				while (text.Length > maxLength) {
					int cut = text.LastIndexOf(' ', maxLength);
					if (cut <= 0) cut = text.IndexOf(' ', maxLength);
					if (cut <= 0) break;
					sb.Append(text.Substring(0, cut)).Append("\r\n");
					text = text.Substring(cut);
				}
				sb.Append(text);
				return ips62c23f.a(sb.ToString());
			}
		}
	}
}
