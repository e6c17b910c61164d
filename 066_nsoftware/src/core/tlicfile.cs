using System;
using System.ComponentModel;
using nsoftware.core.j2cs;

namespace nsoftware.core {
	/// <summary>
	/// The run-time licence of Smtps. Stand-in for the product's key check, which is not part of
	/// the tree: no key is accepted, so every instance holds no valid key (LicenseKey is null).
	/// </summary>
	internal class tlicfile : License {
		internal tlicfile(byte[] key) {
		}

		public override string LicenseKey {
			get { return null; }
		}

		public override void Dispose() {
		}
	}
}
