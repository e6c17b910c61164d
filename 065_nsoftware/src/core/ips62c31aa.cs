using System;
using System.ComponentModel;
using nsoftware.core.j2cs;

namespace nsoftware.core {
    /// <summary>
    /// The run-time licence handed to LicenseManager. Stand-in for the product's key check, which
    /// is not part of the tree: no key is accepted, so every instance holds no valid key
    /// (LicenseKey is null) whatever bytes it is given.
    /// </summary>
    internal class ips62c31aa : License {
        internal ips62c31aa(byte[] key) {
        }

        /// <summary>Always false: the stand-in accepts no key.</summary>
        internal bool a() {
            return false;
        }

        public override string LicenseKey {
            get { return null; }
        }

        public override void Dispose() {
        }
    }
}
