using System;
using nsoftware.core.j2cs;

namespace nsoftware.core {
    /// <summary>
    /// Settings of a secure channel.
    /// </summary>
    internal interface ips62c31bw {
        /// <summary>True for the client side of the channel.</summary>
        bool b();
    }
}
