using System;
using System.IO;
using nsoftware.core.j2cs;

namespace nsoftware.core {
	/// <summary>
	/// A growable byte buffer, and byte search.
	/// </summary>
	internal class ips62c23bt {
		private MemoryStream buffer = new MemoryStream();

		/// <summary>Appends data.</summary>
		internal ips62c23bt a(byte[] data) {
			buffer.Write(data, 0, data.Length);
			return this;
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
