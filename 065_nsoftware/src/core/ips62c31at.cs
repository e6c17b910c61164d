using System;
using nsoftware.core.j2cs;

namespace nsoftware.core {
    /// <summary>
    /// An SSPI handle pair (credentials or security context) of the secure channel.
    /// </summary>
    internal class ips62c31at {
        internal IntPtr a;
        internal IntPtr b;
    }
}
