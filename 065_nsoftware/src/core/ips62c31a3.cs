using System;
using nsoftware.core.j2cs;

namespace nsoftware.core {
    /// <summary>
    /// Events of the TCP component for an owner that takes them directly.
    /// </summary>
    internal interface ips62c31a3 {
        /// <summary>Connected.</summary>
        void a(int code, ips62c31b description);
        /// <summary>ConnectionStatus.</summary>
        void a(ips62c31b connectionEvent, int code, ips62c31b description);
        /// <summary>DataIn.</summary>
        void a(byte[] text, bool eol);
        /// <summary>Error.</summary>
        void c(int code, ips62c31b description);
        /// <summary>ReadyToSend.</summary>
        void a();
        /// <summary>Disconnected.</summary>
        void b(int code, ips62c31b description);
    }
}
