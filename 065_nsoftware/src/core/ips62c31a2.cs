using System;
using nsoftware.core.j2cs;

namespace nsoftware.core {
    /// <summary>
    /// The transport of the TCP component: connection, line splitting of received data (line end
    /// and maximum line length) and sending. ips62c31r makes it over a socket.
    /// </summary>
    internal abstract class ips62c31a2 {
        /// <summary>MustUseThreadPool.</summary>
        internal bool ao;
        /// <summary>The secure layer once it is ready (null while there is none).</summary>
        internal ips62c31a2.Secure gd;
        /// <summary>True once a secure transport was put in place.</summary>
        internal bool gv;

        /// <summary>State of a secure layer.</summary>
        internal abstract class Secure {
            /// <summary>True when the secure layer is ready.</summary>
            internal abstract bool a();
        }

        /// <summary>Opens (open true) or closes the connection; wait asks for a blocking connect.</summary>
        internal abstract void a(bool open, bool wait);
        /// <summary>Blocking mode.</summary>
        internal abstract void a(bool blocking);
        internal abstract bool aa();
        /// <summary>Uses an existing socket.</summary>
        internal abstract void a(object socket);
        /// <summary>The connection (socket) in use.</summary>
        internal abstract object n();
        /// <summary>Local host to bind to.</summary>
        internal abstract void a(string localHost);
        /// <summary>The local address.</summary>
        internal abstract ips62c31b i();
        /// <summary>Remote host.</summary>
        internal abstract void b(string host);
        /// <summary>Remote port.</summary>
        internal abstract void e(int port);
        /// <summary>Whether received data is passed to the owner as it arrives.</summary>
        internal abstract void c(bool accept);
        /// <summary>Line end of received data (empty: fixed-size blocks).</summary>
        internal abstract void c(byte[] eol);
        /// <summary>Maximum line length, or block size without a line end.</summary>
        internal abstract void c(int length);
        /// <summary>Socket trace parameters (tracing is not supported; ignored).</summary>
        internal abstract void c(string parameters);
        /// <summary>Sets line end, maximum line length and mode together.</summary>
        internal abstract void a(byte[] eol, int maxLineLength, int mode);
        /// <summary>The line mode.</summary>
        internal abstract int t();
        /// <summary>Sends data.</summary>
        internal abstract void b(byte[] data);
        /// <summary>Sends part of data.</summary>
        internal abstract void b(byte[] buffer, int offset, int length, int option);
        /// <summary>TcpNoDelay.</summary>
        internal abstract void b(bool noDelay);
        internal abstract bool k();
        /// <summary>Receive buffer size.</summary>
        internal abstract void b(int size);
        internal abstract int ah();
        /// <summary>Send buffer size.</summary>
        internal abstract void d(int size);
        internal abstract int u();
        /// <summary>The transport in use.</summary>
        internal abstract ips62c31x p();
        /// <summary>Puts a transport (a secure channel) in place.</summary>
        internal abstract void a(ips62c31x transport);
        /// <summary>Marks the transport as started (receiving on start).</summary>
        internal abstract void a(ips62c31x transport, bool receive);
        /// <summary>Resumes receiving on the transport in use.</summary>
        internal abstract void x();
        /// <summary>Passes waiting received data to the owner when it accepts data.</summary>
        internal abstract void z();
    }
}
