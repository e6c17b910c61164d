using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using nsoftware.core.j2cs;

namespace nsoftware.core {
    /// <summary>
    /// The socket transport: connects asynchronously and reports to the TCP component (e on
    /// connect, d for data, c on close), receives into a buffer that is split into lines by the
    /// line end and maximum line length in force when a line is taken, and sends blocking.
    /// Data is either passed on as it arrives (accept on) or pulled with a(out bool).
    /// </summary>
    internal class ips62c31r : ips62c31a2 {
        private ips62c31i owner;
        private object syncRoot;
        private Socket socket;
        private ips62c31x transport;
        private string host = "";
        private int port;
        private string localHost = "";
        private bool accept = true;
        private byte[] eol = new byte[0];
        private int maxLineLength = 2048;
        private int mode;
        private MemoryStream received = new MemoryStream();
        private byte[] receiveBuffer;
        private bool open;
        private bool closedReported;
        private bool noDelay;
        private int receiveBufferSize = 65536;
        private int sendBufferSize = 65536;
        private bool blocking;

        internal ips62c31r(ips62c31i owner, Socket socket, object syncRoot) {
            this.owner = owner;
            this.socket = socket;
            this.syncRoot = syncRoot;
        }

        internal override void a(bool blocking) { this.blocking = blocking; }
        internal override bool aa() { return blocking; }
        internal override void a(object socket) { this.socket = (Socket)socket; }
        internal override object n() { return socket; }
        internal override void a(string localHost) { this.localHost = localHost ?? ""; }
        internal override void b(string host) { this.host = host ?? ""; }
        internal override void e(int port) { this.port = port; }
        internal override void c(string parameters) { }
        internal override int t() { return mode; }
        internal override bool k() { return noDelay; }
        internal override int ah() { return receiveBufferSize; }
        internal override int u() { return sendBufferSize; }
        internal override ips62c31x p() { return transport; }

        internal override ips62c31b i() {
            try {
                if (socket != null && socket.LocalEndPoint is IPEndPoint) {
                    return ips62c31b.a(((IPEndPoint)socket.LocalEndPoint).Address.ToString());
                }
            }
            catch (ObjectDisposedException) {
            }
            return ips62c31b.a(localHost);
        }

        internal override void b(bool noDelay) {
            this.noDelay = noDelay;
            if (socket != null) socket.NoDelay = noDelay;
        }

        internal override void b(int size) {
            receiveBufferSize = size;
            if (socket != null) socket.ReceiveBufferSize = size;
        }

        internal override void d(int size) {
            sendBufferSize = size;
            if (socket != null) socket.SendBufferSize = size;
        }

        internal override void c(bool accept) {
            lock (syncRoot) {
                this.accept = accept;
                if (accept) z();
            }
        }

        internal override void c(byte[] eol) {
            lock (syncRoot) {
                this.eol = eol ?? new byte[0];
            }
        }

        internal override void c(int length) {
            lock (syncRoot) {
                maxLineLength = length;
            }
        }

        internal override void a(byte[] eol, int maxLineLength, int mode) {
            lock (syncRoot) {
                this.eol = eol ?? new byte[0];
                this.maxLineLength = maxLineLength;
                this.mode = mode;
            }
        }

        internal override void a(ips62c31x transport) {
            this.transport = transport;
        }

        internal override void a(ips62c31x transport, bool receive) {
            this.transport = transport;
        }

        internal override void x() {
            BeginReceive();
        }

        /// <summary>
        /// Opens or closes the connection. The connect completes on a pool thread, which reports
        /// to the owner; closing reports at once.
        /// </summary>
        internal override void a(bool open, bool wait) {
            lock (syncRoot) {
                if (open) {
                    IPAddress address;
                    try {
                        if (!IPAddress.TryParse(host, out address)) {
                            address = null;
                            foreach (IPAddress candidate in Dns.GetHostAddresses(host)) {
                                if (candidate.AddressFamily == AddressFamily.InterNetwork) { address = candidate; break; }
                            }
                            if (address == null) address = Dns.GetHostAddresses(host)[0];
                        }
                    }
                    catch (Exception e) {
                        throw new ips62c31g(11001, ips62c31b.a("Host not found: " + host + " (" + e.Message + ")"));
                    }
                    if (socket == null) {
                        socket = new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                        socket.NoDelay = noDelay;
                        if (localHost.Length > 0) {
                            socket.Bind(new IPEndPoint(IPAddress.Parse(localHost), 0));
                        }
                    }
                    transport = new ips62c31x(socket);
                    received.SetLength(0);
                    closedReported = false;
                    this.open = true;
                    try {
                        transport.bb(new IPEndPoint(address, port), OnConnected, transport);
                    }
                    catch (Exception e) {
                        Close();
                        throw new ips62c31g(e);
                    }
                }
                else {
                    bool wasOpen = this.open;
                    Close();
                    if (wasOpen) {
                        ReportClosed(null);
                    }
                }
            }
        }

        private void Close() {
            open = false;
            Socket s = socket;
            socket = null;
            if (s != null) {
                try {
                    if (s.Connected) s.Shutdown(SocketShutdown.Both);
                }
                catch (Exception) {
                }
                s.Close();
            }
        }

        private void ReportClosed(ips62c31g error) {
            if (!closedReported) {
                closedReported = true;
                owner.c(error);
            }
            Monitor_PulseAll();
        }

        private void Monitor_PulseAll() {
            ips62c31o.a(syncRoot);
        }

        private void OnConnected(IAsyncResult result) {
            lock (syncRoot) {
                ips62c31x t = (ips62c31x)result.AsyncState;
                if (t != transport) {
                    return;
                }
                try {
                    t.ai(result);
                }
                catch (Exception e) {
                    Close();
                    owner.e(new ips62c31g(e));
                    Monitor_PulseAll();
                    return;
                }
                BeginReceive();
                owner.e((ips62c31g)null);
                Monitor_PulseAll();
            }
        }

        private void BeginReceive() {
            if (!open || transport == null) {
                return;
            }
            if (receiveBuffer == null) {
                receiveBuffer = new byte[65536];
            }
            try {
                transport.aj(receiveBuffer, 0, receiveBuffer.Length, SocketFlags.None, OnReceived, transport);
            }
            catch (Exception e) {
                Close();
                ReportClosed(new ips62c31g(e));
            }
        }

        private void OnReceived(IAsyncResult result) {
            lock (syncRoot) {
                if (result.AsyncState != transport || !open) {
                    return;
                }
                int count;
                try {
                    count = transport.ak(result);
                }
                catch (Exception e) {
                    Close();
                    ReportClosed(new ips62c31g(e));
                    return;
                }
                if (count <= 0) {
                    Close();
                    z();
                    ReportClosed(null);
                    return;
                }
                received.Position = received.Length;
                received.Write(receiveBuffer, 0, count);
                z();
                Monitor_PulseAll();
                BeginReceive();
            }
        }

        /// <summary>
        /// Takes the next line (without line end) or block from the received data, or null when
        /// none is complete yet. complete is false for a piece cut at the maximum line length.
        /// After the connection closed, the rest is returned as a last line.
        /// </summary>
        internal byte[] a(out bool complete) {
            lock (syncRoot) {
                complete = true;
                byte[] data = received.GetBuffer();
                int length = (int)received.Length;
                int take = -1, skip = 0;
                if (eol.Length > 0) {
                    int index = IndexOf(data, length, eol);
                    if (index >= 0 && (maxLineLength <= 0 || index <= maxLineLength)) {
                        take = index;
                        skip = eol.Length;
                    }
                    else if (maxLineLength > 0 && length >= maxLineLength) {
                        take = maxLineLength;
                        complete = false;
                    }
                }
                else if (maxLineLength > 0) {
                    if (length >= maxLineLength) take = maxLineLength;
                }
                else if (length > 0) {
                    take = length;
                }
                else if (eol.Length == 0 && maxLineLength == 0) {
                    take = 0;
                }
                if (take < 0) {
                    if (!open && length > 0) {
                        take = length;
                    }
                    else {
                        return null;
                    }
                }
                byte[] item = new byte[take];
                Array.Copy(data, 0, item, 0, take);
                int rest = length - take - skip;
                byte[] remaining = new byte[Math.Max(rest, 0)];
                if (rest > 0) Array.Copy(data, take + skip, remaining, 0, rest);
                received.SetLength(0);
                received.Write(remaining, 0, remaining.Length);
                return item;
            }
        }

        /// <summary>Index of needle in the first length bytes of data, or -1.</summary>
        private static int IndexOf(byte[] data, int length, byte[] needle) {
            for (int i = 0; i + needle.Length <= length; i++) {
                int k = 0;
                while (k < needle.Length && data[i + k] == needle[k]) k++;
                if (k == needle.Length) return i;
            }
            return -1;
        }

        /// <summary>Passes waiting lines to the owner while it accepts data.</summary>
        internal override void z() {
            lock (syncRoot) {
                while (accept) {
                    bool complete;
                    if (received.Length == 0) return;
                    byte[] item = a(out complete);
                    if (item == null) return;
                    owner.d(item, complete);
                }
            }
        }

        internal override void b(byte[] data) {
            b(data, 0, data.Length, 0);
        }

        internal override void b(byte[] buffer, int offset, int length, int option) {
            if (transport == null || !open) {
                throw new ips62c31g(1117, ips62c31b.a("Not connected."));
            }
            try {
                while (length > 0) {
                    int sent = transport.al(buffer, offset, length, SocketFlags.None);
                    offset += sent;
                    length -= sent;
                }
            }
            catch (Exception e) {
                throw new ips62c31g(e);
            }
        }
    }
}
