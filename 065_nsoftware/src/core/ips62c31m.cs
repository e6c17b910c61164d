using System;
using System.IO;
using nsoftware.core.j2cs;

namespace nsoftware.core {
    /// <summary>
    /// A growable byte buffer, and byte search.
    /// </summary>
    internal class ips62c31m {
        private MemoryStream buffer = new MemoryStream();

        /// <summary>Appends part of data.</summary>
        internal ips62c31m a(byte[] data, int offset, int length) {
            buffer.Write(data, offset, length);
            return this;
        }

        /// <summary>Appends data.</summary>
        internal void a(byte[] data) {
            c(data);
        }

        /// <summary>Appends data.</summary>
        internal void e(byte[] data) {
            c(data);
        }

        /// <summary>Appends data.</summary>
        internal ips62c31m c(byte[] data) {
            return a(data, 0, data.Length);
        }

        /// <summary>The number of bytes held.</summary>
        internal int a() {
            return (int)buffer.Length;
        }

        /// <summary>Empties the buffer.</summary>
        internal void b() {
            buffer.SetLength(0);
        }

        /// <summary>The bytes held.</summary>
        internal byte[] d() {
            return buffer.ToArray();
        }

        /// <summary>Index of needle in data, or -1.</summary>
        internal static int b(byte[] data, byte[] needle) {
            for (int i = 0; i + needle.Length <= data.Length; i++) {
                int k = 0;
                while (k < needle.Length && data[i + k] == needle[k]) k++;
                if (k == needle.Length) return i;
            }
            return -1;
        }
    }
}
