using System;
using nsoftware.core.j2cs;

namespace nsoftware.core {
    /// <summary>
    /// The engine's error: a numeric code (dt) and a text (du). IPWorksSSLException copies both
    /// and takes the inner exception from a().
    /// </summary>
    internal class ips62c31g : Exception {
        protected internal int dt;
        protected internal ips62c31b du;
        private Exception cause;

        internal ips62c31g() : this(0, null) {
        }

        internal ips62c31g(int code) : this(code, null) {
        }

        internal ips62c31g(int code, ips62c31b message) {
            dt = code;
            du = message;
        }

        /// <summary>
        /// Wraps a system failure: socket errors keep their Windows socket error number as code.
        /// </summary>
        internal ips62c31g(Exception e) {
            cause = e;
            if (e is ips62c31g) {
                dt = ((ips62c31g)e).dt;
                du = ((ips62c31g)e).bf();
            }
            else {
                dt = (e is System.Net.Sockets.SocketException) ? ((System.Net.Sockets.SocketException)e).ErrorCode : -1;
                du = ips62c31b.a(e.Message);
            }
        }

        /// <summary>
        /// The error code.
        /// </summary>
        public int b() {
            return dt;
        }

        /// <summary>
        /// The error text; codes without a text get a generic one.
        /// </summary>
        public virtual ips62c31b bf() {
            if (du == null) {
                switch (dt) {
                    case 201: du = ips62c31b.a("Timeout."); break;
                    case 301: du = ips62c31b.a("Interrupted."); break;
                    default: du = ips62c31b.a("Error " + dt + "."); break;
                }
            }
            return du;
        }

        /// <summary>
        /// The system exception this error wraps, or null.
        /// </summary>
        public Exception a() {
            return cause;
        }

        public override string Message {
            get { return ips62c31b.a(bf()); }
        }
    }
}
