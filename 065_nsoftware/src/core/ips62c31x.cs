using System;
using System.Net;
using System.Net.Sockets;
using nsoftware.core.j2cs;

namespace nsoftware.core {
    /// <summary>
    /// A transport: the socket calls the engine uses, made over a System.Net socket or handed on
    /// to an inner transport (so a secure channel can sit on top of the plain one). b is the
    /// underlying connection, which identifies it while transports are stacked.
    /// </summary>
    internal class ips62c31x {
        internal object b;
        private Socket socket;
        private ips62c31x inner;

        internal ips62c31x(object parent) {
            if (parent is ips62c31x) {
                inner = (ips62c31x)parent;
                b = inner.b;
            }
            else {
                socket = (Socket)parent;
                b = socket;
            }
        }

        /// <summary>BeginConnect.</summary>
        public virtual IAsyncResult bb(EndPoint remoteEndPoint, AsyncCallback callback, object state) {
            return inner != null ? inner.bb(remoteEndPoint, callback, state) : socket.BeginConnect(remoteEndPoint, callback, state);
        }

        /// <summary>EndConnect.</summary>
        public virtual void ai(IAsyncResult result) {
            if (inner != null) inner.ai(result); else socket.EndConnect(result);
        }

        /// <summary>BeginReceive.</summary>
        public virtual IAsyncResult aj(byte[] buffer, int offset, int size, SocketFlags flags, AsyncCallback callback, object state) {
            return inner != null ? inner.aj(buffer, offset, size, flags, callback, state) : socket.BeginReceive(buffer, offset, size, flags, callback, state);
        }

        /// <summary>EndReceive.</summary>
        public virtual int ak(IAsyncResult result) {
            return inner != null ? inner.ak(result) : socket.EndReceive(result);
        }

        /// <summary>Send, blocking.</summary>
        public virtual int al(byte[] buffer, int offset, int size, SocketFlags flags) {
            return inner != null ? inner.al(buffer, offset, size, flags) : socket.Send(buffer, offset, size, flags);
        }

        /// <summary>BeginSend.</summary>
        public virtual IAsyncResult am(byte[] buffer, int offset, int size, SocketFlags flags, AsyncCallback callback, object state) {
            return inner != null ? inner.am(buffer, offset, size, flags, callback, state) : socket.BeginSend(buffer, offset, size, flags, callback, state);
        }

        /// <summary>EndSend.</summary>
        public virtual void an(IAsyncResult result) {
            if (inner != null) inner.an(result); else socket.EndSend(result);
        }

        /// <summary>Shutdown.</summary>
        public virtual void ao(SocketShutdown how) {
            if (inner != null) { inner.ao(how); return; }
            if (socket.Connected) socket.Shutdown(how);
        }

        /// <summary>Close.</summary>
        public virtual void ap() {
            if (inner != null) inner.ap(); else socket.Close();
        }

        /// <summary>SetSocketOption.</summary>
        public virtual void ax(SocketOptionLevel level, SocketOptionName name, object value) {
            if (inner != null) inner.ax(level, name, value); else socket.SetSocketOption(level, name, value);
        }

        /// <summary>Connected.</summary>
        public virtual bool @as() {
            return inner != null ? inner.@as() : socket.Connected;
        }
    }
}
