using System;
using System.Text;
using nsoftware.core.j2cs;

namespace nsoftware.core {
    /// <summary>
    /// Base of every engine object: the shared lock (s), the text codec (q), the configuration
    /// dispatcher (am/ay) and disposal (Dispose/az).
    /// </summary>
    internal class ips62c31ac : IDisposable {
        /// <summary>Empty text.</summary>
        internal static readonly ips62c31b d = ips62c31b.a("");
        /// <summary>Empty bytes.</summary>
        internal static readonly byte[] b = new byte[0];
        /// <summary>Line end as text.</summary>
        internal static readonly ips62c31b g = ips62c31b.a("\r\n");
        /// <summary>Line feed as bytes (proxy replies).</summary>
        internal static readonly byte[] j = new byte[] { 10 };
        /// <summary>Line end as bytes.</summary>
        internal static readonly byte[] k = new byte[] { 13, 10 };

        /// <summary>
        /// The lock every engine object of one component shares.
        /// </summary>
        protected internal object s;

        /// <summary>
        /// Converts between protocol bytes and text in the configured charset.
        /// </summary>
        protected internal ips62c31ac.Codec q = new ips62c31ac.Codec();

        internal ips62c31ac(object syncRoot) {
            s = syncRoot ?? new object();
        }

        /// <summary>
        /// Reads ("Name") or sets ("Name=value") one configuration setting.
        /// </summary>
        internal ips62c31b am(ips62c31b configurationString) {
            lock (s) {
                return ay(new ips62c31p(configurationString));
            }
        }

        /// <summary>
        /// Settings handled by no subclass: Codepage, else an error.
        /// </summary>
        protected internal virtual ips62c31b ay(ips62c31p setting) {
            if (setting.a(ips62c31b.a("CodePage"))) {
                if (setting.a()) {
                    return ips62c31b.a("" + q.a());
                }
                q.a(setting.b());
                return d;
            }
            throw new ips62c31g(101, ips62c31b.a(ips62c31b.a("Unknown configuration setting: "), setting.e()));
        }

        /// <summary>
        /// Whether a window message loop may be pumped while waiting.
        /// </summary>
        public virtual void a0(bool value) {
        }

        /// <summary>
        /// Releases what the object holds.
        /// </summary>
        internal virtual void az(bool disposing) {
        }

        public void Dispose() {
            az(true);
        }

        /// <summary>
        /// Protocol text codec: bytes are read and written in the configured charset (default
        /// ISO-8859-1, so 8-bit data passes unchanged), and RFC 2047 encoded words in headers are
        /// decoded to text.
        /// </summary>
        internal class Codec {
            private Encoding encoding = Encoding.GetEncoding(28591);

            /// <summary>Sets the charset by name; null gives the default.</summary>
            internal void f(ips62c31b charset) {
                encoding = charset == null ? Encoding.GetEncoding(28591) : Encoding.GetEncoding(ips62c31b.a(charset));
            }

            /// <summary>The code page in use.</summary>
            internal int a() {
                return encoding.CodePage;
            }

            /// <summary>Sets the code page.</summary>
            internal void a(int codePage) {
                encoding = Encoding.GetEncoding(codePage);
            }

            /// <summary>Text to bytes.</summary>
            internal byte[] e(JavaString value) {
                return Encoding.GetEncoding(28591).GetBytes(value.ToString());
            }

            /// <summary>Bytes to text.</summary>
            internal ips62c31b i(byte[] value) {
                return ips62c31b.a(encoding.GetString(value));
            }

            /// <summary>Header text with RFC 2047 encoded words decoded.</summary>
            internal ips62c31b g(JavaString value) {
                string text = value.ToString();
                return ips62c31b.a(System.Text.RegularExpressions.Regex.Replace(text, @"=\?([^?]+)\?([bBqQ])\?([^?]*)\?=", m => {
                    try {
                        Encoding enc = Encoding.GetEncoding(m.Groups[1].Value);
                        byte[] data;
                        if (m.Groups[2].Value.ToUpperInvariant() == "B") {
                            data = Convert.FromBase64String(m.Groups[3].Value);
                        }
                        else {
                            data = ips62c31a.b(2, ips62c31a.b(ips62c31b.a(m.Groups[3].Value.Replace('_', ' '))));
                        }
                        return enc.GetString(data);
                    }
                    catch (Exception) {
                        return m.Value;
                    }
                }));
            }
        }
    }
}
