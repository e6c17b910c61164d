using System;
using nsoftware.core.j2cs;

namespace nsoftware.core {
	/// <summary>
	/// Encodes a block of bytes: dl is the format (1 base64), e(4) encodes the input set by a,
	/// w() gives the result.
	/// </summary>
	internal class ips62c23ao {
		internal int dl;
		private byte[] input = new byte[0];
		private byte[] output = new byte[0];

		internal ips62c23ao(object owner, object syncRoot) {
		}

		internal void a(byte[] data) {
			input = data ?? new byte[0];
		}

		/// <summary>Runs the encoder (4 = encode).</summary>
		internal void e(int action) {
			if (dl != 1) {
				throw new ips62c23aw(101, ips62c23f.a("Unsupported encoding format."));
			}
			output = ips62c23a0.a(ips62c23f.a(Convert.ToBase64String(input)));
		}

		internal byte[] w() {
			return output;
		}
	}
}
