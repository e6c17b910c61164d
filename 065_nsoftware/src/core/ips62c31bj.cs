using System;
using nsoftware.core.j2cs;

namespace nsoftware.core {
    /// <summary>
    /// Receives the names of certificate stores as they are listed.
    /// </summary>
    internal interface ips62c31bj {
        void a(ips62c31b storeName);
    }
}
