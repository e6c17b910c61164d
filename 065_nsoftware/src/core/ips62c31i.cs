/*
 * Drives one client TCP connection through an optional proxy handshake (HTTP CONNECT, SOCKS4,
 * SOCKS4a or SOCKS5) and an optional SSL handshake before reporting it as connected, and forwards
 * data, errors and status events to the owner given to the constructor. Opening through g or
 * a(bool, bool) sets connectionState to 1 and aims fj at the firewall or the remote host, then, in
 * wait mode, polls c3 until a handler moves the state. Incoming bytes enter d(byte[], bool), which
 * feeds the matching proxy reply handler until onPlainConnected runs; that either completes at
 * once or calls startSsl, whose callback ends in a(error, connection, stream) setting av to 3.
 * Events raised off the dz thread are queued on eventQueue and the raising thread waits in ce
 * until they are handled. Most setters and the connect, send and SSL paths lock on s.
 */
using System;
using System.Web;
using System.Net;

using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Security.Authentication;
using nsoftware.core;
using nsoftware.core.j2cs;
using nsoftware.IPWorksSSL;

namespace nsoftware.core {
    internal class ips62c31i : ips62c31au, ips62c31bw, ips62c31s, ips62c31bd, ips62c31be {
        /// <summary>
        /// SOCKS5 address-type byte for IPv4; encodeAddress also uses it as the tag of its IPv4
        /// result, which sendSocks4Request checks to decide whether the host must be resolved
        /// first.
        /// </summary>
        private static byte ipv4AddressType = 0x01;
        /// <summary>
        /// SOCKS5 address-type byte for a domain name; encodeAddress writes it whenever the host is
        /// not up to four dotted numbers.
        /// </summary>
        private static byte domainAddressType = 0x03;
        /// <summary>
        /// Version text placed at the end of the request line built by sendConnectRequest.
        /// </summary>
        private static j2cs.ips62c31b httpVersion = j2cs.ips62c31b.a("HTTP/1.0");
        /// <summary>
        /// Indexed directly by the SOCKS5 reply code in handleSocks5Reply, so code 1 picks the
        /// second entry. Entry 0 stands for code 0, which is success and never reaches the error
        /// lookup; codes past the end fall to the "Unassigned" text.
        /// </summary>
        private static j2cs.ips62c31b[] socks5Errors = {
                ips62c31ac.d,
                j2cs.ips62c31b.a("General SOCKS server failure."),
                j2cs.ips62c31b.a("Connection not allowed by ruleset."),
                j2cs.ips62c31b.a("Network unreachable."),
                j2cs.ips62c31b.a("Host unreachable."),
                j2cs.ips62c31b.a("Connection refused."),
                j2cs.ips62c31b.a("TTL expired."),
                j2cs.ips62c31b.a("Command not supported."),
                j2cs.ips62c31b.a("Address type not supported.")
            };
        /// <summary>
        /// Indexed by the SOCKS4 reply code minus 90 in handleSocks4Reply: 91 gives entry 1, 93
        /// gives entry 3; any other code fails the lookup and is reported as "&lt;not known&gt;".
        /// </summary>
        private static j2cs.ips62c31b[] socks4Errors = {
                ips62c31ac.d,
                j2cs.ips62c31b.a("Request rejected or failed."),
                j2cs.ips62c31b.a("Request rejected because SOCKS server cannot connect to identd on the client."),
                j2cs.ips62c31b.a("Request rejected because the client program and identd report different user-ids.")
            };

        /// <summary>
        /// Connection phase: 0 closed, 1 connecting or negotiating a proxy or SSL, 2 connected, 3
        /// closing. Host, port and firewall setters accept changes only in 0 or 3.
        /// </summary>
        private int connectionState = 0;
        /// <summary>
        /// Step handleSocks5Reply is waiting for: 1 method reply, 2 auth reply, 3 command reply, 4
        /// rest of the reply address; put back to 0 when the server rejects the negotiation.
        /// </summary>
        private int socks5State = 0;
        /// <summary>
        /// 1 when a(bool, bool) was asked to wait, which makes it poll c3 and makes failures in e
        /// and d reset connectionState to 0; 2 otherwise.
        /// </summary>
        private int connectMode = 1;
        /// <summary>
        /// Last value passed to j(bool); reapplied through fj.c when a connect completes and
        /// checked before closing.
        /// </summary>
        private bool acceptData = true;
        private byte[] eol = ips62c31ac.b;
        private int maxLineLength = 2048;
        private int remotePort = 0;
        private j2cs.ips62c31b remoteHost = ips62c31ac.d;
        private int boundPort = 0;
        private j2cs.ips62c31b boundHost = ips62c31ac.d;
        /// <summary>
        /// Address text of a SOCKS5 reply assembled across readSocks5AddressType and
        /// readSocks5Address; it stays null unless firewallListener is set, which is how
        /// readSocks5Address tells a CONNECT reply from a BIND reply.
        /// </summary>
        private j2cs.ips62c31b pendingAddress = null;
        protected internal ips62c31a2 fj = null;
        private int firewallType = 0;
        private int firewallPort = 0;
        private j2cs.ips62c31b firewallHost = ips62c31ac.d;
        private j2cs.ips62c31b firewallUser = ips62c31ac.d;
        private j2cs.ips62c31b firewallPassword = ips62c31ac.d;
        private j2cs.ips62c31b firewallAuth = ips62c31ac.d;
        private byte[] connectHeaders = ips62c31ac.b;
        /// <summary>
        /// Collects pieces of the HTTP proxy status line that arrive with complete set to false.
        /// </summary>
        private ips62c31m replyBuffer = new ips62c31m();
        /// <summary>
        /// First complete line of the HTTP proxy reply without its trailing CR; null until that
        /// line is seen, which is how handleTunnelReply tells the status line from the header
        /// lines.
        /// </summary>
        private byte[] firewallReply = null;
        /// <summary>
        /// When true, SOCKS5 negotiation sends BIND instead of CONNECT, and the two replies fill
        /// boundHost/boundPort and then remoteHost/remotePort.
        /// </summary>
        private bool firewallListener = false;
        /// <summary>
        /// Holds events raised on a thread other than dz until they are run; ce waits on it.
        /// </summary>
        private ips62c31ae eventQueue = null;
        private bool synchronizeEvents = false;
        /// <summary>
        /// When true, a(connectionEvent, error) also queues status events raised off the dz thread
        /// instead of firing them on the calling thread.
        /// </summary>
        private bool statusFromMainThread = false;
        internal string fs = j2cs.ips62c31b.a(ips62c31ac.d);
        internal string ft = "My";
        internal string fu = j2cs.ips62c31b.a(ips62c31ac.d);
        internal int fv = 0;
        /// <summary>
        /// Bytes of "*"; checkServerCertificate accepts any server certificate when am matches this
        /// value.
        /// </summary>
        internal byte[] fw = ips62c31a.b(j2cs.ips62c31b.a("*"));
        /// <summary>
        /// Certificate context held by this object; af frees the old one before storing a duplicate
        /// of the new one, and az clears it.
        /// </summary>
        internal unsafe ips62c31bm* fx = null;
        private ips62c31as certHelper = new ips62c31as();
        internal byte[] am = ips62c31ac.b;
        internal byte[] an = ips62c31ac.b;
        internal string ao = j2cs.ips62c31b.a(ips62c31ac.d);
        internal int fy = 255;
        internal int aq = 40;
        internal int ar = 0;
        internal string @as = j2cs.ips62c31b.a(ips62c31ac.d);
        private AsyncCallback handshakeCallback = null;
        private ips62c31bw sslListener = null;
        /// <summary>
        /// SSL progress: 0 idle, 1 makes onPlainConnected switch to 2 and wait for the u exchange,
        /// 2 that exchange is running, 3 handshake finished, whether it succeeded or failed.
        /// </summary>
        protected internal int av = 0;
        /// <summary>
        /// Requested SSL start mode; a4 copies it into ax at each open, turning 0 into 1. The
        /// constructor sets 0 when the owner implements ips62c31s.
        /// </summary>
        private int sslStartMode = 0x3;
        /// <summary>
        /// Mode onPlainConnected acts on: 1 starts SSL at once, 2 starts it after the u exchange, 3
        /// stays plain.
        /// </summary>
        protected internal int ax = 0x3;
        private bool useDefaultCredentials = false;
        /// <summary>
        /// Receives certificate and SSL status events; null when the owner does not implement
        /// ips62c31s, in which case a1 and a2 do nothing.
        /// </summary>
        private ips62c31s sslEventSink = null;
        private bool sslClientMode = true;
        internal j2cs.ips62c31b gb = ips62c31ac.d;

        /// <summary>
        /// Receives connect, status, data, error and disconnect events; null when the owner does
        /// not implement ips62c31a3, in which case those events are dropped.
        /// </summary>
        private ips62c31a3 eventSink = null;

        /// <summary>
        /// The owner is tested against both sink interfaces separately, so one object can take
        /// plain and SSL events. handshakeCallback is built once and reused by every startSsl call.
        /// </summary>
        public ips62c31i(object owner, Socket socket, object syncRoot) : base(syncRoot) {
            if (owner is ips62c31a3) {
                eventSink = (ips62c31a3) owner;
            }
            eventQueue = new ips62c31ae(this);
            handshakeCallback = new AsyncCallback(onHandshakeComplete);
            if (owner is ips62c31s) {
                sslEventSink = (ips62c31s) owner;
                sslStartMode = 0;
            }
            fj = new ips62c31r(this, socket, syncRoot);
        }

        /// <summary>
        /// Looks up one named setting: when setting.a() is false the value carried by the setting
        /// goes to the matching setter and an empty string is returned; otherwise the current value
        /// comes back as text. Unknown names go to base.ay. HF12FireFromMasterThread,
        /// MustUseThreadPool and SocketTraceParams are write-only and read back as empty; LocalHost
        /// reads through cg, so it shows the SOCKS bound address while connected.
        /// </summary>
        protected internal override j2cs.ips62c31b ay(ips62c31p setting) {
            j2cs.ips62c31b result = null;
            if (setting.a(j2cs.ips62c31b.a("FirewallListener"))) {
                if (!setting.a()) {
                    f(setting.d());
                    return ips62c31ac.d;
                } else {
                    // The value is appended to an empty string to get its text, so a set
                    // FirewallListener reads back as "True".
                    result = j2cs.ips62c31b.a(j2cs.ips62c31b.a(ips62c31ac.d) +ck());
                }
            }
            else if (setting.a(j2cs.ips62c31b.a("TcpNoDelay"))) {        if (!setting.a()) {h(setting.d()); return ips62c31ac.d;} else {result = j2cs.ips62c31b.a(j2cs.ips62c31b.a(ips62c31ac.d)+cs());}}
            else if (setting.a(j2cs.ips62c31b.a("InBufferSize"))) {     if (!setting.a()) {v(setting.b()); return ips62c31ac.d;} else {result = j2cs.ips62c31b.a(j2cs.ips62c31b.a(ips62c31ac.d)+ch());}}
            else if (setting.a(j2cs.ips62c31b.a("OutBufferSize"))) {    if (!setting.a()) {u(setting.b()); return ips62c31ac.d;} else {result = j2cs.ips62c31b.a(j2cs.ips62c31b.a(ips62c31ac.d)+ct());}}
            else if (setting.a(j2cs.ips62c31b.a("MaxLineLength"))) {    if (!setting.a()) {o(setting.b()); return ips62c31ac.d;} else {result = j2cs.ips62c31b.a(j2cs.ips62c31b.a(ips62c31ac.d)+cv());}}
            else if (setting.a(j2cs.ips62c31b.a("SocketHandle"))) {     if (!setting.a()) {a((object) setting.c()); return ips62c31ac.d;} else {result = j2cs.ips62c31b.a(j2cs.ips62c31b.a(ips62c31ac.d)+cj());}}
            else if (setting.a(j2cs.ips62c31b.a("SynchronizeEvents"))) {       if (!setting.a()) {e(setting.d()); return ips62c31ac.d;} else {result = j2cs.ips62c31b.a(j2cs.ips62c31b.a(ips62c31ac.d)+co());}}
            else if (setting.a(j2cs.ips62c31b.a("hf13FireConnectionStatusFromMainThread"))) { if (!setting.a()) {statusFromMainThread = setting.d(); return ips62c31ac.d;} else {result = j2cs.ips62c31b.a(j2cs.ips62c31b.a(ips62c31ac.d)+statusFromMainThread);}}
            else if (setting.a(j2cs.ips62c31b.a("LocalHost"))) {	if (!setting.a()) {ag(setting.f()); return ips62c31ac.d;}else {return cg(); }}
            else if (setting.a(j2cs.ips62c31b.a("HF12FireFromMasterThread"))) {	if (!setting.a()) {l(setting.d()); return ips62c31ac.d;} else {return ips62c31ac.d;}}
            else if (setting.a(j2cs.ips62c31b.a("MustUseThreadPool"))) {		   if (!setting.a()) {fj.ao = setting.d(); return ips62c31ac.d;} else {return ips62c31ac.d; }}
            else if (setting.a(j2cs.ips62c31b.a("SocketTraceParams"))) {	   if (!setting.a()) {setSocketTraceParams( j2cs.ips62c31b.a(setting.f())); return ips62c31ac.d;} else {return ips62c31ac.d; }}
            else if (setting.a(j2cs.ips62c31b.a("Blocking"))) {				if (!setting.a()) {fj.a(setting.d()); return ips62c31ac.d; } else {return j2cs.ips62c31b.a(j2cs.ips62c31b.a(ips62c31ac.d)+fj.aa()); } }
            else if (setting.a(j2cs.ips62c31b.a("SSLProvider"))) {			   if (!setting.a()) {d(setting.c()); return ips62c31ac.d;}else {return j2cs.ips62c31b.a(ips62c31ac.d, f());}
            }
            else if (setting.a(j2cs.ips62c31b.a("SSLCipherStrength"))) {		 if (!setting.a()) {g(setting.b()); return ips62c31ac.d;}else {return j2cs.ips62c31b.a(j2cs.ips62c31b.a(ips62c31ac.d)+h());}
            }
            else if (setting.a(j2cs.ips62c31b.a("SSLEnabledProtocols"))) {	   if (!setting.a()) {i(setting.b()); return ips62c31ac.d;}else {return j2cs.ips62c31b.a(j2cs.ips62c31b.a(ips62c31ac.d)+j());}
            }
            else if (setting.a(j2cs.ips62c31b.a("SSLSecurityFlags"))) {		  if (!setting.a()) {k(setting.b()); return ips62c31ac.d;}else {return j2cs.ips62c31b.a(j2cs.ips62c31b.a(ips62c31ac.d)+l()); }
            }
            else if (setting.a(j2cs.ips62c31b.a("SSLClientMode"))) {			 if (!setting.a()) {i(setting.d()); return ips62c31ac.d;}else {return j2cs.ips62c31b.a(j2cs.ips62c31b.a(ips62c31ac.d)+b()); }
            }
            else if (setting.a(j2cs.ips62c31b.a("UseDefaultCredentials"))) {	   if (!setting.a()) {d(setting.d()); return ips62c31ac.d;}else {return j2cs.ips62c31b.a(j2cs.ips62c31b.a(ips62c31ac.d)+c()); }
            }
            else {
                return base.ay(setting);
            }
            return result;
        }

        /// <summary>
        /// After the base work, eventQueue.b runs only when no dz thread is set.
        /// </summary>
        internal void ap() {
            base.ap();
            if (dz == null) {
                eventQueue.b();
            }
        }

        /// <summary>
        /// The finally block runs even when base.a throws; on the dz thread it calls fj.z and
        /// eventQueue.b and then throws a stored dx, which replaces any exception coming from
        /// base.a.
        /// </summary>
        internal override void a(int value) {
            try {
                base.a(value);
            }
            finally {
                if (Thread.CurrentThread == dz) {
                    fj.z();
                    eventQueue.b();
                    if (dx != null) {
                        throw dx;
                    }
                }
            }
        }

        /// <summary>
        /// Changeable only while closed or closing; in any other state it throws 211, the code the
        /// other firewall setters use too.
        /// </summary>
        public void f(bool value) {

            lock (((ips62c31ac) this).s) {
                if (connectionState == 0 || connectionState == 3) {
                    firewallListener = value;
                }
                else {
                    throw new ips62c31e(211);
                }
            }
        }

        public bool ck() {
            bool result = firewallListener;

            return result;
        }

        private void setSocketTraceParams(string value) {
            fj.c(value);
        }

        /// <summary>
        /// Rejected with 212 while connecting or connected; the value takes effect only at the next
        /// open, when a4 copies it into ax.
        /// </summary>
        public void n(int value) {			
            lock(((ips62c31ac)this).s) {
                if (connectionState == 1 || connectionState == 2) {
                    throw new ips62c31e(212);
                }
                sslStartMode = value;
            }
        }
        public int cr() {
            int result = sslStartMode;

            return result;
        }

        /// <summary>
        /// Called at the start of each open in a(bool, bool). Example: sslStartMode 0 gives ax 1;
        /// sslStartMode 2 gives ax 2.
        /// </summary>
        internal virtual void a4() {
            ax = (sslStartMode == 0) ? 1 : sslStartMode;
        }

        public bool b() {
            bool result = sslClientMode;

            return result;
        }

        public void i(bool value) {
            sslClientMode = value;
        }

        public bool c() {
            bool result = useDefaultCredentials;

            return result;
        }

        public void d(bool value) {
            useDefaultCredentials = value;
        }

        /// <summary>
        /// The value is normalized through ips62c31a.d, and the wildcard "*" is replaced by a fixed
        /// provider name, so reading SSLProvider back never gives "*".
        /// </summary>
        public void d(j2cs.ips62c31b value) {
            lock(((ips62c31ac)this).s) {
                @as = j2cs.ips62c31b.a(ips62c31a.d(value));
                if (@as.Equals("*")) {
                    @as = "Microsoft Unified Security Protocol Provider";
                }
            }
        }

        public j2cs.ips62c31b f() {
            j2cs.ips62c31b result = j2cs.ips62c31b.a(@as);

            return result;
        }

        /// <summary>
        /// am holds the certificate bytes checkServerCertificate compares against; an empty array
        /// turns that comparison off.
        /// </summary>
        public void e(byte[] value) {
            am = ips62c31a.g(value);
        }

        public void c(byte[] buffer, int offset, int length) {
            am = ips62c31a.c(buffer, offset, length);
        }

        public byte[] cd() {
            byte[] result = am;

            return result;
        }

        private void setServerCertEncoded(byte[] value) {
            an = value;
        }

        public byte[] cp() {
            byte[] result = an;

            return result;
        }

        private void setServerCertStatus(j2cs.ips62c31b value) {
            ao = j2cs.ips62c31b.a(value);
        }

        public j2cs.ips62c31b cl() {
            j2cs.ips62c31b result = j2cs.ips62c31b.a(ao);

            return result;
        }

        public void g(int value) {
            aq = value;
        }
        public int h() {
            int result = aq;

            return result;
        }

        public void i(int value) {
            fy = value;
        }
        public int j() {
            int result = fy;

            return result;
        }

        public void k(int value) {
            ar = value;
        }
        public int l() {
            int result = ar;

            return result;
        }
        /// <summary>
        /// Always returns false.
        /// </summary>
        public bool m() {
            bool result = false;
            return result;
        }

        /// <summary>
        /// Replaces the held certificate context: fs is cleared first and refilled with the subject
        /// text only when a new context is stored and CertNameToStr succeeds.
        /// </summary>
        public unsafe void af(object certContext) {
            fs = j2cs.ips62c31b.a(ips62c31ac.d);
            // The context held so far is freed before taking the new one, so replacing or clearing
            // never keeps two references alive.
            if ((IntPtr) fx != IntPtr.Zero) {
                ips62c31as.CertFreeCertificateContext((IntPtr) (void*) fx);
            }
            // A duplicate of the caller's context is stored rather than the pointer itself, so the
            // caller may free its own; null stores IntPtr.Zero.
            fx = (ips62c31bm*) (certContext == null ? (void*) IntPtr.Zero : (void*) ips62c31as.CertDuplicateCertificateContext((IntPtr) certContext));
            if ((IntPtr) fx != IntPtr.Zero) {
                char[] sb = new char[1001];
                fixed(char* sbCharPtr = &sb[0]) {			
                    // The buffer holds 1001 chars and that size is passed; on failure fs
                    // stays empty.
                    if (ips62c31as.CertNameToStr((*fx).a, ref ((*(*fx).d).g), 536870915, sbCharPtr, sb.Length) != 0) {
                        fs = new string(sbCharPtr);
                    }
                }
            }
        }
        /// <summary>
        /// The pointer is boxed as IntPtr, so the result is an object even when no context is held.
        /// </summary>
        public unsafe object ag() {
            object result = (IntPtr) (void*) fx;
            return result;
        }

        public void n(byte[] value) {
            ai(ips62c31a.b(value));
        }

        public void b(byte[] buffer, int offset, int length) {
            ai(ips62c31a.b(buffer, offset, length));
        }

        /// <summary>
        /// Null is stored as the empty value. ai and p both end in the same certHelper.a call,
        /// passing ft and a reference to fs, so that call sees both current values and may rewrite
        /// fs.
        /// </summary>
        public void ai(j2cs.ips62c31b value) {
            ft = j2cs.ips62c31b.a(value == null ? (j2cs.ips62c31b) ips62c31ac.d : (j2cs.ips62c31b) value);
            certHelper.a(this, j2cs.ips62c31b.a(ft), ref fs, true);
        }

        public byte[] o() {
            byte[] result = ips62c31a.b(j2cs.ips62c31b.a(ft));
            return result;
        }

        public void aj(j2cs.ips62c31b value) {
            fu = j2cs.ips62c31b.a(value);
        }

        public j2cs.ips62c31b ae() {
            j2cs.ips62c31b result = j2cs.ips62c31b.a(fu);

            return result;
        }

        public void p(int value) {
            fv = value;
        }

        public int ad() {
            int result = fv;

            return result;
        }

        public void p(j2cs.ips62c31b value) {
            fs = j2cs.ips62c31b.a(value == null ? (j2cs.ips62c31b) ips62c31ac.d : (j2cs.ips62c31b) value);
            certHelper.a(this, j2cs.ips62c31b.a(ft), ref fs, true);
        }

        public j2cs.ips62c31b q() {
            j2cs.ips62c31b result = j2cs.ips62c31b.a(fs);

            return result;
        }

        /// <summary>
        /// Builds an ips62c31an around the held context and returns the bytes its t method gives.
        /// </summary>
        public byte[] ci() {
            byte[] result;
            if (ag() != null) {
                ips62c31an cert = new ips62c31an(null, ((ips62c31ac) this).s);
                cert.a(ag());
                result = cert.t();
            }
            else {
                result = ips62c31ac.b;
            }
            return result;
        }

        /// <summary>
        /// A null array clears the held certificate through af(null); otherwise the whole array
        /// goes to a(byte[], int, int).
        /// </summary>
        public void c(byte[] value) {		  
            if (value != null) {
                a(value, 0, value.Length);
            }
            else {
                af((object) null);
            }
        }

        /// <summary>
        /// The bytes are loaded into an ips62c31an, and the context it yields through g is
        /// duplicated into fx by af.
        /// </summary>
        public void a(byte[] buffer, int offset, int length) {
            if (buffer != null) {
                ips62c31an cert = new ips62c31an(null, ((ips62c31ac) this).s);
                cert.a(buffer, offset, length);
                af(cert.g());
            }
            else {
                af((object) null);
            }
        }

        /// <summary>
        /// Allowed only when connectionState is 0, stricter than the 0-or-3 rule of the other
        /// setters; otherwise 211.
        /// </summary>
        public void a(object socket) {
            lock(((ips62c31ac)this).s) {
                if (connectionState != 0) {
                    throw new ips62c31e(211);
                }
                fj.a(socket);
            }
        }

        /// <summary>
        /// Gives fj.n only while connected and null in every other state; a(error, connection,
        /// stream) compares fj.n with the connection captured when the handshake began.
        /// </summary>
        public object cj() {
            object result;
            lock(((ips62c31ac)this).s) {
                result = (connectionState == 2) ? fj.n() : null;
            }

            return result;
        }

        public j2cs.ips62c31b cq() {
            j2cs.ips62c31b result = firewallHost;

            return result;
        }

        public void ah(j2cs.ips62c31b value) {
            lock(((ips62c31ac)this).s) {
                if (connectionState == 0 || connectionState == 3) {
                    firewallHost = value != null ? (j2cs.ips62c31b) value : (j2cs.ips62c31b) ips62c31ac.d;
                }
                else {
                    throw new ips62c31e(211);
                }
            }
        }

        public int cw() {
            int result = firewallPort;

            return result;
        }

        public void r(int value) {
            lock(((ips62c31ac)this).s) {
                if (connectionState == 0 || connectionState == 3) {
                    firewallPort = value;
                }
                else {
                    throw new ips62c31e(211);
                }
            }
        }

        public int cz() {
            int result = firewallType;

            return result;
        }

        /// <summary>
        /// Choosing a type also picks a default port, but only when firewallPort is still 0: type 1
        /// gives 80, any other type, 0 included, gives 1080. Example: type 3 with port 0 leaves
        /// 1080, and a later switch to type 1 keeps 1080 because the port is no longer 0.
        /// </summary>
        public void q(int value) {
            lock(((ips62c31ac)this).s) {
                if (connectionState == 0 || connectionState == 3) {
                    firewallType = value;
                    if (firewallPort == 0) {
                        firewallPort = value == 1 ? 80 : 1080;
                    }
                }
                else {
                    throw new ips62c31e(211);
                }
            }
        }

        /// <summary>
        /// Rebuilt by both the user and the password setter. An empty user and password give an
        /// empty value, so sendConnectRequest leaves out the Proxy-authorization header; otherwise
        /// "user:password" goes through ips62c31a.a with 1, e.g. user u with an empty password
        /// encodes "u:".
        /// </summary>
        private void updateFirewallAuth() {
            if (firewallUser.b() == 0 && firewallPassword.b() == 0) {
                firewallAuth = ips62c31ac.d;
            }
            else {
                firewallAuth = ips62c31a.a(1, j2cs.ips62c31b.a(j2cs.ips62c31b.a(firewallUser, j2cs.ips62c31b.a(":")), firewallPassword));
            }
        }

        public j2cs.ips62c31b cf() {
            j2cs.ips62c31b result = firewallUser;

            return result;
        }

        public void af(j2cs.ips62c31b value) {
            lock(((ips62c31ac)this).s) {
                if (connectionState == 0 || connectionState == 3) {
                    firewallUser = value != null ? (j2cs.ips62c31b) value : (j2cs.ips62c31b) ips62c31ac.d;
                    updateFirewallAuth();
                }
                else {
                    throw new ips62c31e(211);
                }
            }
        }

        public j2cs.ips62c31b cy() {
            j2cs.ips62c31b result = firewallPassword;

            return result;
        }

        public void ae(j2cs.ips62c31b value) {
            lock(((ips62c31ac)this).s) {
                if (connectionState == 0 || connectionState == 3) {
                    firewallPassword = value != null ? (j2cs.ips62c31b) value : (j2cs.ips62c31b) ips62c31ac.d;
                    updateFirewallAuth();
                }
                else {
                    throw new ips62c31e(211);
                }
            }
        }

        /// <summary>
        /// The value is normalized with ips62c31a.d before reaching fj; this setter fails with 1119
        /// rather than 211.
        /// </summary>
        public void ag(j2cs.ips62c31b value) {
            lock(((ips62c31ac)this).s) {
                if (connectionState == 0 || connectionState == 3) {
                    fj.a(j2cs.ips62c31b.a(ips62c31a.d(value)));
                }
                else {
                    throw new ips62c31e(1119);
                }
            }
        }

        /// <summary>
        /// While connected and a SOCKS5 BIND reply has filled boundHost, that address is returned
        /// in place of fj.i.
        /// </summary>
        public j2cs.ips62c31b cg() {
            j2cs.ips62c31b result;

            lock(((ips62c31ac)this).s) {
                result = (connectionState == 2 && boundHost.b() > 0) ? boundHost : fj.i();
            }
            return result;
        }

        /// <summary>
        /// Rejected with 101 outside states 0 and 3; s(int) uses 100 for the port.
        /// </summary>
        public void ad(j2cs.ips62c31b value) {
            lock(((ips62c31ac)this).s) {
                if (connectionState == 0 || connectionState == 3) {
                    remoteHost = ips62c31a.d(value);
                }
                else {
                    throw new ips62c31e(101);
                }
            }
        }

        public j2cs.ips62c31b r() {
            j2cs.ips62c31b result = remoteHost;

            return result;
        }

        public void s(int value) {
            lock(((ips62c31ac)this).s) {
                if (connectionState == 0 || connectionState == 3) {
                    remotePort = value;
                }
                else {
                    throw new ips62c31e(100);
                }
            }
        }

        public int cu() {
            int result = remotePort;

            return result;
        }

        /// <summary>
        /// After base.x, the current thread goes to base.a when synchronizeEvents is on, and av
        /// returns to 0, the idle SSL state.
        /// </summary>
        internal void x() {
            base.x();
            if (synchronizeEvents) {
                base.a(Thread.CurrentThread);
            }
            av = 0;
        }

        protected internal void e(bool value) {
            synchronizeEvents = value;
        }

        protected internal bool co() {
            bool result = synchronizeEvents;

            return result;
        }

        /// <summary>
        /// Public open/close entry. Opening while connecting throws 1105, while connected 104.
        /// timeout is true when base.c is positive and base.e is 0; then x runs before opening, and
        /// afterwards base.e is reset to 0 and ap runs if synchronizeEvents is on. The call waits
        /// for the result whenever base.c is nonzero.
        /// </summary>
        public void g(bool value) {
            bool timeout;
            lock(((ips62c31ac)this).s) {
                timeout = (base.c > 0) && (base.e == 0);
                if (value) {
                    if (connectionState == 1) {
                            throw new ips62c31e(1105);
                    }
                    if (connectionState == 2) {
                            throw new ips62c31e(104);
                    }

                    if (timeout) {
                        x();
                    }
                    else {
                        av = 0;
                    }
                }
                
                try {
                    a(value, base.c != 0);
                }
                finally {
                    if (timeout) {
                        base.e = 0;

                        if (synchronizeEvents) ap();
                    }
                }
            }
        }

        /// <summary>
        /// Opens when open is true, closes otherwise; wait chooses between polling here until the
        /// state changes and returning at once so handlers finish the work.
        /// </summary>
        internal void a(bool open, bool wait) {
            if (open) {
                //open connection
                a4();
                // Through a firewall, fj is aimed at the firewall, and the real remoteHost and
                // remotePort are sent later inside the proxy request.
                if (firewallType != 0) {
                    fj.b(j2cs.ips62c31b.a(this.firewallHost));
                    fj.e(firewallPort);
                }
                else {
                    fj.b(j2cs.ips62c31b.a(this.remoteHost));
                    fj.e(remotePort);
                }
                //initiate connection with appropriate state...
                connectionState = 1;
                f(null);
                fj.c(true);
            }
            else {
                //close connection
                if (connectionState == 0) {
                    fj.a(false, false);
                    return;
                }
                connectionState = 3;
                if (acceptData) fj.z();
            }
            // connectMode is set for both open and close. state is a snapshot, so the loop below
            // ends as soon as any handler moves connectionState, e.g. from 1 to 2 on success or to
            // 0 on failure.
            connectMode = wait ? 1 : 2;

            int state = connectionState;
            try {
                fj.a(open, wait);
            }
            catch (ips62c31g ex) {
                connectionState = 0;
                throw ex;
            }
            // Only in wait mode; an exception from c3 closes fj and resets the state to 0 before
            // it propagates.
            if (connectMode == 1) {
                while (state == connectionState) {
                    try {
                        c3();
                    }
                    catch (ips62c31g ex) {
                        connectionState = 0;
                        fj.a(false, false);
                        throw ex;
                    }
                }
            }
        }

        /// <summary>
        /// True only in state 2.
        /// </summary>
        public bool cn() {
            return (connectionState == 2);
        }

        /// <summary>
        /// Stored for later opens and pushed to fj at once only when connected; onPlainConnected
        /// applies the stored value when a connect completes.
        /// </summary>
        public void j(bool value) {		  
            lock(((ips62c31ac)this).s) {
                acceptData = value;
                if (connectionState == 2) {
                    fj.c(value);
                }
            }
        }

        /// <summary>
        /// Same pattern as j: stored, pushed to fj only in state 2, and passed to fj.a by
        /// onPlainConnected when a connect completes.
        /// </summary>
        public void d(byte[] value) {
            lock(((ips62c31ac)this).s) {
                eol = ips62c31a.g(value);
                if (connectionState == 2) {
                    fj.c(eol);
                }
            }
        }

        public byte[] cm() {
            byte[] result = eol;

            return result;
        }

        /// <summary>
        /// Sends in pieces of at most chunkSize bytes and rechecks before each piece that the state
        /// is still 2, throwing 1117 otherwise. Example: 150000 bytes with chunkSize 65536 go out
        /// as 65536, 65536 and 18928. A length of zero or less sends nothing.
        /// </summary>
        internal void a(byte[] buffer, int offset, int length, int option, int chunkSize) {
            lock(((ips62c31ac)this).s) {
                while (length > 0) {
                    if (connectionState != 2) {
                        throw new ips62c31e(1117);
                    }

                    var pieceSize = length > chunkSize ? chunkSize : length;
                    fj.b(buffer, offset, pieceSize, option);
                    offset += pieceSize;
                    length -= pieceSize;
                }
            }
        }

        /// <summary>
        /// Uses pieces of 65536 bytes.
        /// </summary>
        internal void a(byte[] buffer, int offset, int length, int option) {
            a(buffer, offset, length, option, 65536);
        }

        /// <summary>
        /// Same pattern as d(byte[]): stored, pushed to fj only while connected, and used again by
        /// onPlainConnected.
        /// </summary>
        public void o(int value) {
            lock(((ips62c31ac)this).s) {
                maxLineLength = value;
                if (connectionState == 2) {
                    fj.c(value);
                }
            }
        }

        public int cv() {
            int result = maxLineLength;

            return result;
        }

        public void h(bool value) {
            lock(((ips62c31ac)this).s) {
                fj.b(value);
            }
        }
        public bool cs() {
            bool result = fj.k();

            return result;
        }

        public virtual void v(int value) {
            lock(((ips62c31ac)this).s) {
                    fj.b(value);
            }
        }

        public int ch() {
            int result = fj.ah();

            return result;
        }

        public virtual void u(int value) {
            lock(((ips62c31ac)this).s) {
                fj.d(value);
            }
        }

        public int ct() {
            int result = fj.u();

            return result;
        }

        /// <summary>
        /// Stores the value in base.c, which g reads to decide whether to wait, and calls
        /// j2cs.ips62c31o.a on s while holding it.
        /// </summary>
        public override void a5(int value) {
            lock(((ips62c31ac)this).s) {
                base.c = value;
                j2cs.ips62c31o.a(((ips62c31ac)this).s);
            }
        }

        public override int a6() {
            int result = base.c;
            return result;
        }

        /// <summary>
        /// Writes the request line and optional auth header as text, then any connectHeaders, then
        /// ips62c31ac.k. Example: remoteHost h and remotePort 8080 give "CONNECT h:8080 HTTP/1.0"
        /// followed by ips62c31ac.g.
        /// </summary>
        private void sendConnectRequest() {
            j2cs.ips62c31b str = j2cs.ips62c31b.a(j2cs.ips62c31b.a(j2cs.ips62c31b.a(j2cs.ips62c31b.a(j2cs.ips62c31b.a(j2cs.ips62c31b.a(j2cs.ips62c31b.a(j2cs.ips62c31b.a("CONNECT "), remoteHost), j2cs.ips62c31b.a(":"))) + remotePort + " "), httpVersion), ips62c31ac.g), (firewallAuth.b() > 0 ? j2cs.ips62c31b.a(j2cs.ips62c31b.a(j2cs.ips62c31b.a("Proxy-authorization: basic "), firewallAuth), ips62c31ac.g) : ips62c31ac.d));
            fj.b(ips62c31a.b(j2cs.ips62c31b.a(str.ToString())));
            if (connectHeaders.Length > 0) {
                fj.b(connectHeaders);
            }
            fj.b(ips62c31ac.k);
        }

        /// <summary>
        /// Until firewallReply is set, pieces with complete false are buffered and the first
        /// complete piece finishes the status line, with a trailing CR (13) dropped. After that,
        /// lines are headers and are ignored until an empty line or one starting with CR ends the
        /// reply.
        /// </summary>
        private void handleTunnelReply(byte[] line, bool complete) {
            if (firewallReply == null) {
                if (complete) { //complete reply
                    int length = line.Length;
                    if (line[line.Length - 1] == 13) { //remove CR
                        length--;
                        firewallReply = replyBuffer.a(line, 0, length).d();
                    }
                    else {
                        firewallReply = replyBuffer.a() == 0 ? line : replyBuffer.c(line).d();
                    }
                }
                else {
                    replyBuffer.c(line); //partial reply
                }
            }
            else if (complete) {
                if (line.Length == 0 || line[0] == 13) {
                    try {
                        // In "HTTP/1.0 200 OK" index 9 holds the first digit of the status code,
                        // so any 2xx status passes (0x32 is '2'). A shorter line fails on the
                        // index, and the catch reports it as the same error 118 with the status
                        // line text.
                        if (firewallReply[9] == 0x32) { //first reply code digit
                            onPlainConnected();
                        }
                        else {
                            throw new ips62c31e(118, j2cs.ips62c31b.a(j2cs.ips62c31b.a(j2cs.ips62c31b.a("Firewall error. "), ips62c31a.e(firewallReply)), j2cs.ips62c31b.a("."))); 
                        }
                    }
                    catch (Exception) {
                        throw new ips62c31e(118, j2cs.ips62c31b.a(j2cs.ips62c31b.a(j2cs.ips62c31b.a("Firewall error. "), ips62c31a.e(firewallReply)), j2cs.ips62c31b.a("."))); 
                    }
                }
            }
        }

        /// <summary>
        /// Sends a SOCKS4 CONNECT request to the firewall for remoteHost and remotePort, with
        /// firewallUser as the user id.
        /// </summary>
        private void sendSocks4Request() {
            byte[] ip = encodeAddress(remoteHost);
            // SOCKS4 carries only an IPv4 address, so a host name is resolved locally to its first
            // DNS address and encoded again; a failure becomes error 118, which sendSocks4aRequest
            // watches for.
            if (ip[0] != ipv4AddressType) {
                try {
                    remoteHost = j2cs.ips62c31b.a(Dns.GetHostByName(j2cs.ips62c31b.a(remoteHost)).AddressList[0].ToString());
                    ip = encodeAddress(remoteHost);
                }
                catch(Exception) {
                    throw new ips62c31e(118, j2cs.ips62c31b.a("Firewall error. Only resolved ip addresses are accepted.")); 
                }
            }
            byte[] auth = ips62c31a.b(firewallUser);
            // Layout: version 4, command 1, port high and low byte, four address bytes, user id,
            // then a 0 terminator, so nine bytes besides the user id. Example: port 1080 gives
            // req[2] 4 and req[3] 56.
            byte[] req = new byte[9 + auth.Length];
            req[0] = 4;
            req[1] = 1;
            req[2] = (byte) (remotePort >> 8);
            req[3] = (byte) (remotePort & 255);
            j2cs.ips62c31l.a(ip, 1, (byte[]) req, 4, 4);
            j2cs.ips62c31l.a(auth, 0, (byte[]) req, 8, auth.Length);
            req[req.Length - 1] = 0;
            fj.b(req);
        }

        /// <summary>
        /// Only reply[1] is checked: 90 means the request was granted and the connection continues
        /// through onPlainConnected; any other code raises error 118 with its text.
        /// </summary>
        private void handleSocks4Reply(byte[] reply, bool complete) {
            if (reply[1] == 90) {
                onPlainConnected();
            }
            else {
                j2cs.ips62c31b error;
                try {
                    error = j2cs.ips62c31b.a(j2cs.ips62c31b.a(reply[1] + ": "), socks4Errors[reply[1] - 90]);
                }
                catch (Exception) {
                    error = j2cs.ips62c31b.a(reply[1] + ": <not known>");
                }
                throw new ips62c31e(118, j2cs.ips62c31b.a(j2cs.ips62c31b.a(j2cs.ips62c31b.a("Firewall error. "), error), j2cs.ips62c31b.a("."))); 
            }
        }

        /// <summary>
        /// Tries a plain SOCKS4 request first; when it fails with 118 because the host could not be
        /// resolved locally, a SOCKS4a request is sent so the proxy resolves the name. Other error
        /// codes are rethrown.
        /// </summary>
        private void sendSocks4aRequest() {
            try {
                sendSocks4Request();
            }
            catch (ips62c31g ex) {
                if (ex.b() == 118) {
                    byte[] auth = ips62c31a.b(firewallUser);
                    byte[] ip = encodeAddress(remoteHost);
                    int ipl = ip.Length;
                    byte[] req = new byte[8 + auth.Length + 1 + (ipl - 2) + 1];
                    req[0] = 4;
                    req[1] = 1;
                    req[2] = (byte) (remotePort >> 8);
                    req[3] = (byte) (remotePort & 255);
                    req[4] = req[5] = req[6] = 0;
                    req[7] = 1;
                    j2cs.ips62c31l.a(auth, 0, req, 8, auth.Length);
                    req[8 + auth.Length] = 0;
                    j2cs.ips62c31l.a(ip, 2, req, 9 + auth.Length, ipl - 2);
                    req[req.Length - 1] = 0;
                    fj.b(req);
                }
                else {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Offers two methods, 0 (none) and 2 (username/password), whether or not credentials are
        /// set; the server's choice in reply[1] drives state 1 of handleSocks5Reply.
        /// </summary>
        private void sendSocks5Greeting() {
            byte[] auth = new byte[4] {0x05, 0x02, 0x00, 0x02};
            fj.b(auth);
        }

        /// <summary>
        /// Username/password subnegotiation: version 1, then each string preceded by its one-byte
        /// length. Example: user "ab" and password "c" give 1, 2, 'a', 'b', 1, 'c'.
        /// </summary>
        private void sendSocks5Auth() {
            byte[] u = ips62c31a.b(firewallUser);
            byte[] pw = ips62c31a.b(firewallPassword);
            byte[] req = new byte[3 + u.Length + pw.Length];
            req[0] = 1;
            req[1] = (byte) u.Length;
            j2cs.ips62c31l.a(u, 0, (byte[]) req, 2, u.Length);
            req[2 + u.Length] = (byte) pw.Length;
            j2cs.ips62c31l.a(pw, 0, (byte[]) req, 3 + u.Length, pw.Length);
            fj.b(req);
        }

        private byte[] encodeAddress(j2cs.ips62c31b host) {
            j2cs.ips62c31m st = new j2cs.ips62c31m(host, j2cs.ips62c31b.a("."));
            byte[] addr = new byte[] { ipv4AddressType, 0, 0, 0, 0 };
            int i = 1;
            while (st.c()) {
                try {
                    if (i > 4) {
                        i = 6;
                        break;
                    }
                    addr[i++] = (byte) int.Parse(j2cs.ips62c31b.a(st.b()));
                }
                catch (FormatException) {
                    i = 6;
                }
            }
            if (i == 1 || i == 6) {
                byte length = (byte) host.b();
                addr = new byte[length + 2];
                addr[0] = domainAddressType;
                addr[1] = length;
                j2cs.ips62c31l.a(ips62c31a.b(host), 0, (byte[]) addr, 2, length);
            }
            return addr;
        }

        /// <summary>
        /// fj.c is given 5, the part of the command reply that state 3 of handleSocks5Reply reads,
        /// through reply[4]. For BIND, the bound and remote values are cleared so readSocks5Address
        /// can tell the first reply, with boundHost empty, from the second.
        /// </summary>
        private void sendSocks5Command() {
            pendingAddress = null;
            fj.c(5);
            if (firewallListener) {
                boundHost = ips62c31ac.d;
                boundPort = 0;
                remoteHost = ips62c31ac.d;
                remotePort = 0;
                sendSocks5Bind();
            }
            else {
                sendSocks5Connect();
            }
        }

        /// <summary>
        /// Request: version 5, command 1 (connect), reserved 0, the encoded address with its type
        /// byte, then the port high byte first. Example: an IPv4 address gives 3 + 5 + 2 = 10
        /// bytes.
        /// </summary>
        private void sendSocks5Connect() {
            byte[] auth = encodeAddress(remoteHost);
            int authl = auth.Length;
            byte[] req = new byte[authl + 5];
            req[0] = 5;
            req[1] = 1;
            req[2] = 0;
            j2cs.ips62c31l.a(auth, 0, (byte[]) req, 3, authl);
            req[3 + authl] = (byte) (remotePort >> 8);
            req[4 + authl] = (byte) (remotePort & 255);
            fj.b(req);
        }

        /// <summary>
        /// BIND with an empty address, which encodes as domain type with length 0, and port 0,
        /// giving 5, 2, 0, 3, 0, 0, 0.
        /// </summary>
        private void sendSocks5Bind() {
            byte[] auth = encodeAddress(ips62c31ac.d);
            int authl = auth.Length;
            byte[] req = new byte[authl + 5];
            req[0] = 5;
            req[1] = 2;
            req[2] = 0;
            j2cs.ips62c31l.a(auth, 0, (byte[]) req, 3, authl);
            req[3 + authl] = 0;
            req[4 + authl] = 0;
            fj.b(req);
        }

        /// <summary>
        /// reply[4] already holds the first address byte or the name length, so the next read asks
        /// for the rest plus two port bytes: IPv4 3 + 2 = 5, a name its length + 2, IPv6 15 + 2 =
        /// 17. The partial address text is kept only in listener mode; any other type is error 118.
        /// </summary>
        private void readSocks5AddressType(byte addressType, byte firstByte) {
            int ipsize;
            j2cs.ips62c31b ip;
            switch (addressType & 0xff) {
                case 1: { //use socks5 address
                        ip = j2cs.ips62c31b.a((firstByte & 0xff) + ".");
                        ipsize = 5;
                        break;
                    }
                case 3: //use socks5 name
                    {
                        ip = ips62c31ac.d;
                        ipsize = (byte) (firstByte + 2);
                        break;
                    }
                case 4: //use ipv6
                    {
                        ip = j2cs.ips62c31b.a(ips62c31a.b((int) firstByte), j2cs.ips62c31b.a(":"));
                        ipsize = 17;
                        break;
                    }
                default: 
                    {
                        throw new ips62c31e(118, j2cs.ips62c31b.a(j2cs.ips62c31b.a(j2cs.ips62c31b.a("Firewall error. "), ips62c31a.e(firewallReply)), j2cs.ips62c31b.a("."))); 
                    }
            }
            if (firewallListener) {
                pendingAddress = ip;
            }
            socks5State = 4;

            fj.c(ipsize);
        }

        private void readSocks5Address(byte[] data) {
            if (pendingAddress == null) {
                onPlainConnected();
            }
            else {
                int port;
                try {
                    int o;
                    if (pendingAddress.b(".")) {
                        o = 3;
                        pendingAddress = j2cs.ips62c31b.a(pendingAddress, j2cs.ips62c31b.a((int) (data[0] & 0xff) + "." + (int) (data[1] & 0xff) + "." + (int) (data[2] & 0xff)));
                    }
                    else if (pendingAddress.b() == 0) {
                        o = data.Length - 2;
                        pendingAddress = ips62c31a.a(data, 0, o);
                    }
                    else {
                        o = 0;
                        while (o < 15) {
                            pendingAddress = j2cs.ips62c31b.a(pendingAddress, ips62c31a.b((int) data[o]));
                            if (o < 14) {
                                pendingAddress = j2cs.ips62c31b.a(pendingAddress, j2cs.ips62c31b.a(":"));
                            }
                            o++;
                        }
                    }
                    port = (((int) (data[o] & 0xff)) << 8) | ((int) (data[o + 1] & 0xff));
                }
                catch(Exception) {
                    throw new ips62c31e(118, j2cs.ips62c31b.a(j2cs.ips62c31b.a(j2cs.ips62c31b.a("Firewall error. "), ips62c31a.e(firewallReply)), j2cs.ips62c31b.a("."))); 
                }
                // First BIND reply: the proxy's listening address goes to boundHost/boundPort and
                // state 3 waits for the second reply. Second reply: the peer that connected
                // becomes remoteHost/remotePort and the connection completes.
                if (boundHost.b() == 0) {
                    boundHost = pendingAddress;
                    boundPort = port;
                    socks5State = 3;
                }
                else {
                    remoteHost = pendingAddress;
                    remotePort = port;
                    onPlainConnected();
                }
                pendingAddress = null;
            }
        }

        /// <summary>
        /// Each call handles one reply of the state in socks5State. State 1: method 0 goes straight
        /// to the command, method 2 sends credentials first, anything else, 255 included, is error
        /// 118. State 2: auth status 0 sends the command. State 3: code 0 reads the address, other
        /// codes become errors. State 4: the address tail.
        /// </summary>
        private void handleSocks5Reply(byte[] reply, bool complete) {
            switch (socks5State) {
                case 1: {
                        switch (reply[1]) {
                            case 0: {
                                    socks5State = 3;
                                    sendSocks5Command();
                                    break;
                                }
                            case 2: {
                                    socks5State = 2;
                                    sendSocks5Auth();
                                    break;
                                }
                            default: {
                                    if (reply[1] == 255) {
                                        socks5State = 0;
                                        throw new ips62c31e(118, j2cs.ips62c31b.a("Firewall error. Authentication method not accepted by server."));
                                    }
                                    else {
                                        throw new ips62c31e(118, j2cs.ips62c31b.a("Firewall error. Authentication method not accepted by server.")); 
                                    }
                                }
                        }
                        break;
                    }
                case 2: {
                        if (reply[1] == 0) {
                            socks5State = 3;
                            sendSocks5Command();
                        }
                        else {
                            socks5State = 0;
                            throw new ips62c31e(118, j2cs.ips62c31b.a(j2cs.ips62c31b.a(j2cs.ips62c31b.a("Firewall error. User "), firewallUser), j2cs.ips62c31b.a(" not accepted.")));
                        }
                        break;
                    }
                case 3: {
                        if (reply[1] == 0) {
                            readSocks5AddressType(reply[3], reply[4]);
                        }
                        else {
                            j2cs.ips62c31b error;
                            try {
                                // Error text comes from socks5Errors by code; codes past the
                                // table, such as 9, give "Unassigned".
                                error = j2cs.ips62c31b.a(j2cs.ips62c31b.a(reply[1] + ": "), socks5Errors[reply[1]]);
                            }
                            catch (Exception) {
                                error = j2cs.ips62c31b.a(reply[1] + ": Unassigned");
                            }
                            socks5State = 0;
                            throw new ips62c31e(118, j2cs.ips62c31b.a(j2cs.ips62c31b.a(j2cs.ips62c31b.a("Firewall error."), error), j2cs.ips62c31b.a("."))); 
                        }
                        break;
                    }
                case 4: {
                        readSocks5Address(reply);
                        break;
                    }
            }
        }

        /// <summary>
        /// With an error, reports it as the connection status and ends the connect through d(dx).
        /// Otherwise starts the negotiation that matches firewallType, or goes straight to
        /// onPlainConnected when there is none; where the first reply has a fixed size fj.c is
        /// given it: 8 for a SOCKS4 reply, 2 for the SOCKS5 method reply.
        /// </summary>
        internal void e(ips62c31g error) {
            if (error != null) {
                a(j2cs.ips62c31b.a("Connection status"), error);
                f(error);
                d(dx);
                return;
            }
            if (firewallType != 0) {
                a(j2cs.ips62c31b.a("Firewall connection status"), (ips62c31g) null);
            }

            try {
                switch (firewallType) {
                    case 0: {
                            onPlainConnected();
                            break;
                        }
                    case 1: {
                            // replyBuffer and firewallReply are reset so each connect parses a
                            // fresh proxy reply.
                            fj.c(ips62c31ac.j);
                            replyBuffer.b();
                            firewallReply = null;
                            sendConnectRequest();
                            break;
                        }
                    case 2: {
                            fj.c(0x8);
                            sendSocks4Request();
                            break;
                        }
                    case 4: {
                            fj.c(0x8);
                            sendSocks4aRequest();
                            break;
                        }
                    case 3: {
                            socks5State = 1;
                            fj.c(0x2);
                            sendSocks5Greeting();
                            break;
                        }
                }
            }
            catch (ips62c31g ex) {
                f(ex);
                if (connectMode == 1) {
                    connectionState = 0;
                }
                try {
                    fj.a(false, false);
                }
                catch (ips62c31g) { }
            }
        }

        /// <summary>
        /// Ignored once an error dx is stored. In state 2, while gb is null the data goes to
        /// base.q.i, its result is stored in gb and j(false) is called; after that each piece is
        /// passed to a7 as a data event.
        /// </summary>
        internal void d(byte[] data, bool complete) {
            if (dx != null) {
                return;
            }

            if (connectionState == 2) {
                if (gb == null) {
                    gb = base.q.i(data);
                    j(false);
                } else {
                    a7(data, complete);
                }
                return;
            }

            try {
                // While av is 2, u handles the data; any reply it leaves in buffer[0] is sent, and
                // when it returns true onPlainConnected runs again, now starting SSL. The base u
                // returns true at once without a reply.
                if (av == 2) {
                    byte[][] buffer = new byte[1][];
                    bool done = u(data, complete, buffer);
                    if (buffer[0] != null) {
                        fj.b(buffer[0]);
                    }
                    if (done) onPlainConnected();
                    return;
                }
                switch (firewallType) {
                    case 0: {                     
                            // With no firewall, the loop waits while fj.p still returns the same
                            // object and the state is not 3, calling ips62c31o.a(s, 0x64) each
                            // pass; if the state becomes 2 meanwhile, the data is dispatched again
                            // through the connected path.
                            object o = fj.p();
                            while (o == fj.p() && connectionState != 3) {
                                j2cs.ips62c31o.a(((ips62c31ac)this).s, 0x64);
                                if (connectionState == 2) {
                                    d(data, complete);
                                    break;
                                }
                            }
                            break;
                        }
                    case 1: {
                            handleTunnelReply(data, complete);
                            break;
                        }
                    case 2:
                    case 4: {
                            handleSocks4Reply(data, complete);
                            break;
                        }
                    case 3: {
                            handleSocks5Reply(data, complete);
                            break;
                        }
                }
            }
            catch (ips62c31g ex) {
                f(ex);
                if (connectMode == 1) {
                    connectionState = 0;
                }
                try {
                    fj.a(false, false);
                }
                catch (ips62c31g) { }
            }
        }

        /// <summary>
        /// While still connecting, ends the connect with dx or a new ips62c31g; when connected or
        /// closing, fires the disconnected event with dx; when already closed, only the error is
        /// stored.
        /// </summary>
        internal void c(ips62c31g error) {
            if (error != null) {
                f(error);
            }
            if (connectionState == 1) {
                d((dx == null ? new ips62c31g() : dx));
                return;
            }
            if (connectionState != 0) {
                b(dx);
            }
        }

        /// <summary>
        /// Errors are passed on only while connected; in other states they are dropped here.
        /// </summary>
        internal void a(ips62c31g error) {
            if (connectionState == 2) {
                ba(error);
            }
        }

        internal void cx() {
            if (connectionState == 2) {
                a9();
            }
        }

        /// <summary>
        /// Hook for an exchange before SSL in start mode 2: it may put bytes to send in response[0]
        /// and returns true when done. This version ends it at once.
        /// </summary>
        internal virtual bool u(byte[] data, bool complete, byte[][] response) {
            bool result = true;
            return result;
        }

        /// <summary>
        /// Wraps fj's current transport in an ips62c31w, begins the handshake asynchronously with
        /// handshakeCallback, and polls c3 until av is 3. Returns true at once when fj.gd reports
        /// ready or the transport is already an ips62c31w. Otherwise returns whether that wrapper
        /// is still fj's transport after unwrapping ips62c31aq, so onPlainConnected completes only
        /// when it is.
        /// </summary>
        private bool startSsl(bool noTimeout) {
            lock(((ips62c31ac)this).s) {
                if (fj.gd != null && fj.gd.a()) {
			   		return true;
                }
                connectionState = 1;
                ips62c31x transport = fj.p();
                if (transport is ips62c31w) {
                    return true;
                }
                if (sslListener == null) {
                    sslListener = this;
                }
                ips62c31w st = new ips62c31w(transport, sslListener, this, ((ips62c31ac)this).s);
                st.a(new ips62c31az(this));
                if (c1()) {
                    st.a((ips62c31be) this);
                }
                fj.a(st);
                try {
                    st.bb(null, handshakeCallback, st);
                }
                catch (Exception e) {
                    throw new ips62c31g(e);
                }
                // The 0x4e20 (20000) limit on differences of j2cs.ips62c31l.a applies only when
                // noTimeout is false and throws 201; onPlainConnected, the only caller here,
                // always passes true.
                long st1 = noTimeout ? 0 : j2cs.ips62c31l.a();
                while (av != 3) {
                    if (!noTimeout && j2cs.ips62c31l.a() - st1 > 0x4e20) {
                        throw new ips62c31g(201);
                    }
				
                    c3();
                }
                // A failed handshake may have closed the connection to state 0 meanwhile;
                // otherwise the state becomes 2.
                connectionState = (connectionState != 0) ? 2 : 0;
                object current = fj.p();
                if (current is ips62c31aq) current = ((ips62c31aq) current).a;
                return (st == current);
            }
        }
        /// <summary>
        /// Handshake callback from ips62c31w.bb: ends the handshake with tb.ai, stores any
        /// exception through f, passes dx and the connection taken from tb.b to a(error,
        /// connection, stream), then calls ips62c31o.a on s, all under the lock.
        /// </summary>
        private void onHandshakeComplete(IAsyncResult result) {
            lock(((ips62c31ac)this).s) {
                ips62c31w tb = (ips62c31w) result.AsyncState;
                object connection = ((ips62c31x) tb).b;
                try {
                    tb.ai(result);
                }
                catch(Exception e) {
                    f((ips62c31g) new ips62c31g(e));
                }
                a(dx, connection, (object) tb);
                j2cs.ips62c31o.a(((ips62c31ac)this).s);
            }
        }

        /// <summary>
        /// Runs once the plain or proxied connection is up. ax 3 completes directly and 1 starts
        /// SSL; with 2, av 0 completes directly, av 1 switches to the u exchange and returns until
        /// d calls back here, and av 2 starts SSL. Completing passes eol, maxLineLength and fj.t to
        /// fj.a, fires the connected event through d(null), which sets state 2, and restores
        /// acceptData.
        /// </summary>
        private void onPlainConnected() {
            a(j2cs.ips62c31b.a("Plain connection status"), null);
            try {
                fj.c(false);
                bool complete = true;
                switch (ax) {
                    case 3: {
                            break;
                        }
                    case 1: {
                            complete = startSsl(true);
                            break;
                        }
                    case 2: {
                            switch (av) {
                                case 0: {
                                        break;
                                    }
                                case 1: {
                                        av = 2;
                                        fj.c(ips62c31ac.k);
                                        fj.c(true);
                                        return;
                                    }
                                case 2: {
                                        complete = startSsl(true);
                                        break;
                                    }
                            }
                            break;
                        }
                }
                if (complete) {
                    fj.a(eol, maxLineLength, fj.t());
                    d((ips62c31g) null);
                    fj.c(acceptData);
                }
            }
            catch (ips62c31g ex) {
                f(ex);
                d(ex);
                try {
                    fj.a(false, false);
                }
                catch (ips62c31g) { }
            }
        }

        /// <summary>
        /// Blocks the thread that queued an event until eventQueue.a reports true or an error dx is
        /// stored, calling ips62c31o.a(s, 0x64) each pass.
        /// </summary>
        internal void ce() {
            j2cs.ips62c31o.a(((ips62c31ac)this).s);
            while (dx == null && !eventQueue.a()) {
                j2cs.ips62c31o.a(((ips62c31ac)this).s, 0x64);
            }
        }

        /// <summary>
        /// Closes without waiting after the base work; errors from the close are ignored.
        /// </summary>
        internal override void s() {
            lock(((ips62c31ac)this).s) {
                base.s();
                try {
                    a(false, false);
                }
                catch (ips62c31g) { }
            }
        }

        /// <summary>
        /// The held certificate context is released along with the base work.
        /// </summary>
        internal override void az(bool value) {
            base.az(value);
            af((object) null);
        }

        /// <summary>
        /// Same dispatch as the event methods below: when a dz thread is set and this is another
        /// thread, the event is queued and the caller waits in ce; otherwise it runs here.
        /// </summary>
        internal void ak(j2cs.ips62c31b message) {
            if (dz != null && Thread.CurrentThread != dz) {
                eventQueue.a(message);
                ce();
            }
            else {
                a1(message);
            }
        }

        public virtual void a1(j2cs.ips62c31b message) {
            if (sslEventSink != null) {
                sslEventSink.a1(message);
            }
        }

        internal void a(byte[] certEncoded, j2cs.ips62c31b certSubject, j2cs.ips62c31b certIssuer, j2cs.ips62c31b status, bool[] accept) {
            if (dz != null && Thread.CurrentThread != dz) {
                eventQueue.a(certEncoded, certSubject, certIssuer, status, accept);
                ce();
            }
            else {
                checkServerCertificate(certEncoded, j2cs.ips62c31b.a(certSubject), j2cs.ips62c31b.a(certIssuer), j2cs.ips62c31b.a(status), accept);
            }
        }

        /// <summary>
        /// If not already accepted and am is non-empty, accepts when am matches the presented bytes
        /// or fw ("*"). The sink then sees that tentative decision in accept[0] and may change it,
        /// since the array is shared. Only an accepted certificate is stored in an and ao.
        /// </summary>
        private void checkServerCertificate(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
            if (!accept[0] && am.Length > 0) {
                accept[0] = ips62c31a.a(am, certEncoded) || ips62c31a.a(am, fw);
            }
            a2(certEncoded, j2cs.ips62c31b.a(certSubject), j2cs.ips62c31b.a(certIssuer), j2cs.ips62c31b.a(status), accept);
            if (accept[0]) {
                setServerCertEncoded(certEncoded);
                setServerCertStatus(j2cs.ips62c31b.a(status));
            }
        }

        public virtual void a2(byte[] certEncoded, j2cs.ips62c31b certSubject, j2cs.ips62c31b certIssuer, j2cs.ips62c31b status, bool[] accept) {
            if (sslEventSink != null) {
                sslEventSink.a2(certEncoded, certSubject, certIssuer, status, accept);
            }
        }

        /// <summary>
        /// Ignores results for any connection other than the current fj.n. On success the stream
        /// becomes fj's transport; on failure the connection is closed. av becomes 3 in both cases,
        /// which ends the wait loop in startSsl.
        /// </summary>
        internal void a(ips62c31g error, object connection, object stream) {
            if (dz != null && Thread.CurrentThread != dz) {
                eventQueue.a(error, connection, stream);
                ce();
                return;
            }

            if (fj.n() == connection) {
                if (error != null) {
                    f(error);
                }
                a(j2cs.ips62c31b.a("SSL connection status"), dx);
                if (dx == null) {
                    ips62c31x tb = (ips62c31x) stream;
                    fj.a(tb, false);
                    fj.a(tb);
                    fj.gv = true;
                    fj.x();
                }
                else {
                    try {
                        a(false, false);
                    }
                    catch (ips62c31g) { }
                }
                av = 3;
            }
        }

        /// <summary>
        /// Queues only when statusFromMainThread is set; otherwise fires w on the calling thread. A
        /// null error reports code 0 and "OK".
        /// </summary>
        public void a(j2cs.ips62c31b connectionEvent, ips62c31g error) {
            if (statusFromMainThread && dz != null && Thread.CurrentThread != dz) {
                eventQueue.a(connectionEvent, error);
                ce();
            }
            else if (error == null) {
                w(connectionEvent, 0, j2cs.ips62c31b.a("OK"), ips62c31ac.d);
            }
            else {
                w(connectionEvent, error.b(), error.bf(), ips62c31ac.d);
            }
        }
        /// <summary>
        /// Connected event: sets state 2 on success and 0 on failure, then notifies with the error
        /// code and text, or 0 and "OK".
        /// </summary>
        public virtual void d(ips62c31g error) {
            if (dz != null && Thread.CurrentThread != dz) {
                eventQueue.a(error);
                ce();
            }
            else {
                connectionState = (error == null) ? 2 : 0;
                if (error != null) {
                    d(error.b(), error.bf());
                }
                else {
                    d(0, j2cs.ips62c31b.a("OK"));
                }
            }
        }

        /// <summary>
        /// Disconnected event: sets state 0 before notifying, so handlers see the connection as
        /// closed.
        /// </summary>
        public virtual void b(ips62c31g error) {
            if (dz != null && Thread.CurrentThread != dz) {
                eventQueue.b(error);
                ce();
            }
            else {

                connectionState = 0;
                if (error != null) {
                    c(error.b(), error.bf());
                }
                else {
                    c(0, j2cs.ips62c31b.a("OK"));
                }
            }
        }

        public virtual void d(int code, j2cs.ips62c31b description) {
            if (eventSink != null) {
                eventSink.a(code, description);
            }
        }

        /// <summary>
        /// details is not passed on to eventSink.
        /// </summary>
        public virtual void w(j2cs.ips62c31b connectionEvent, int code, j2cs.ips62c31b description, j2cs.ips62c31b details) {
            if (eventSink != null) {
                eventSink.a(connectionEvent, code, description);
            }
        }

        public virtual void a7(byte[] text, bool eol) {
            if (eventSink != null) {
                eventSink.a(text, eol);
            }
        }

        /// <summary>
        /// Does nothing here.
        /// </summary>
        public virtual void a8(int code, byte[] data) {
        }

        /// <summary>
        /// error must not be null, since its code and text are read before forwarding.
        /// </summary>
        public virtual void ba(ips62c31g error) {
            if (eventSink != null) {
                eventSink.c(error.b(), error.bf());
            }
        }
        public virtual void a9() {
            if (eventSink != null) {
                eventSink.a();
            }
        }

        public virtual void c(int code, j2cs.ips62c31b description) {
            if (eventSink != null) {
                eventSink.b(code, description);
            }
        }

    }
}
