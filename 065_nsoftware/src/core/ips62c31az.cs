using System;
using nsoftware.core.j2cs;

namespace nsoftware.core {
    /// <summary>
    /// Passes the secure channel's certificate check and status messages on to the TCP component.
    /// </summary>
    internal class ips62c31az : ips62c31s {
        private ips62c31i owner;

        internal ips62c31az(ips62c31i owner) {
            this.owner = owner;
        }

        public void a2(byte[] certEncoded, ips62c31b certSubject, ips62c31b certIssuer, ips62c31b status, bool[] accept) {
            owner.a(certEncoded, certSubject, certIssuer, status, accept);
        }

        public void a1(ips62c31b message) {
            owner.ak(message);
        }
    }
}
