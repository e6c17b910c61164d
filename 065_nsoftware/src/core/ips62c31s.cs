using System;
using nsoftware.core.j2cs;

namespace nsoftware.core {
    /// <summary>
    /// SSL callbacks: server certificate check and SSL status messages.
    /// </summary>
    internal interface ips62c31s {
        void a2(byte[] certEncoded, ips62c31b certSubject, ips62c31b certIssuer, ips62c31b status, bool[] accept);
        void a1(ips62c31b message);
    }
}
