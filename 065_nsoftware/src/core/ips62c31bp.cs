using System;
using System.IO;
using System.Security.Cryptography;
using nsoftware.core.j2cs;

namespace nsoftware.core {
    /// <summary>
    /// Base of the line-oriented mail protocol engines over the TCP component: connects, sends
    /// command lines, and reads reply lines (pulled from the transport one at a time, so the
    /// subclass can switch to reading a literal of a given length between two lines), and writes
    /// received message data to LocalFile.
    /// </summary>
    internal class ips62c31bp : ips62c31i {
        /// <summary>The last line received (with any literal appended by the subclass).</summary>
        protected internal ips62c31b f = ips62c31ac.d;
        /// <summary>LocalFile: where received message data is written.</summary>
        protected internal ips62c31b g = ips62c31ac.d;
        /// <summary>True when the protocol may negotiate TLS in band (STARTTLS).</summary>
        protected internal bool j;
        /// <summary>The protocol's plain port.</summary>
        protected internal int n;
        /// <summary>The authentication mechanism (0 plain login, 1 CRAM-MD5).</summary>
        protected internal int k;

        private FileStream localFile;
        private ips62c31b charset = ips62c31ac.d;
        private bool ignoreEventErrors;

        internal ips62c31bp(object owner, object context) : base(owner, null, context) {
            // Replies are pulled by v(); the transport must not push them as data events.
            base.j(false);
        }

        /// <summary>
        /// Protocol state change (0 plain, 1 after switching the text codec).
        /// </summary>
        public virtual void t(int state) {
        }

        /// <summary>
        /// Automatic SSL: TLS at once on any port but the protocol's plain port, in band
        /// (STARTTLS) on the plain port.
        /// </summary>
        internal override void a4() {
            base.a4();
            if (cr() == 0) {
                ax = (j && cu() == n) ? 2 : 1;
            }
            av = (ax == 2) ? 1 : 0;
        }

        /// <summary>Connects to the server (blocking, with the component's timeout).</summary>
        internal void ca() {
            g(true);
            if (!cn()) {
                throw dx ?? new ips62c31g(1117, ips62c31b.a("Connection failed."));
            }
        }

        /// <summary>
        /// Reads one reply line (without its line end) into f; with an empty line end it reads
        /// exactly as many bytes as the maximum line length.
        /// </summary>
        internal virtual void v() {
            lock (((ips62c31ac)this).s) {
                ips62c31m line = new ips62c31m();
                while (true) {
                    bool complete;
                    byte[] item = ((ips62c31r)fj).a(out complete);
                    if (item != null) {
                        line.c(item);
                        w(0);
                        if (complete) {
                            break;
                        }
                        continue;
                    }
                    if (!cn()) {
                        throw dx ?? new ips62c31g(1117, ips62c31b.a("Connection closed by the server."));
                    }
                    c3();
                }
                f = ips62c31a.b(line.d());
            }
        }

        /// <summary>Sends text followed by eol, then reads the first reply line.</summary>
        internal void c(ips62c31b text, ips62c31b eol) {
            ab(ips62c31b.a(text, eol));
            v();
        }

        /// <summary>Sends data, then reads the first reply line.</summary>
        internal void a(byte[] data) {
            a(data, 0, data.Length, 0);
            v();
        }

        /// <summary>Sends text as it is.</summary>
        internal void ab(ips62c31b text) {
            byte[] data = ips62c31a.b(text);
            a(data, 0, data.Length, 0);
        }

        /// <summary>The CRAM-MD5 answer (base64) to a base64 challenge.</summary>
        internal string a(byte[] challenge, ips62c31b user, ips62c31b password) {
            byte[] decoded = ips62c31a.b(1, challenge);
            byte[] digest;
            using (HMACMD5 hmac = new HMACMD5(ips62c31a.b(password))) {
                digest = hmac.ComputeHash(decoded);
            }
            string answer = ips62c31b.a(user) + " " + ips62c31b.a(ips62c31a.a(8, ips62c31a.b(digest)));
            return Convert.ToBase64String(ips62c31a.b(ips62c31b.a(answer)));
        }

        /// <summary>Opens LocalFile for writing at position.</summary>
        internal void a(long position) {
            b9();
            try {
                localFile = new FileStream(ips62c31b.a(g), position == 0 ? FileMode.Create : FileMode.OpenOrCreate, FileAccess.Write);
                localFile.Position = position;
            }
            catch (Exception e) {
                throw new ips62c31g(e);
            }
        }

        /// <summary>Writes data and then tail to LocalFile.</summary>
        internal void a(byte[] data, byte[] tail) {
            try {
                localFile.Write(data, 0, data.Length);
                localFile.Write(tail, 0, tail.Length);
            }
            catch (Exception e) {
                throw new ips62c31g(e);
            }
        }

        /// <summary>Closes LocalFile.</summary>
        internal void b9() {
            if (localFile != null) {
                try {
                    localFile.Close();
                }
                finally {
                    localFile = null;
                }
            }
        }

        /// <summary>The charset named in SORT commands (empty: UTF-8).</summary>
        internal ips62c31b c8() {
            return charset;
        }

        /// <summary>LastReply.</summary>
        internal ips62c31b cb() {
            return f;
        }

        /// <summary>LocalFile.</summary>
        internal ips62c31b cc() {
            return g;
        }

        /// <summary>Sets LocalFile.</summary>
        internal void ac(ips62c31b value) {
            g = value ?? ips62c31ac.d;
        }

        /// <summary>Sets the authentication mechanism.</summary>
        internal void m(int value) {
            k = value;
        }

        /// <summary>The authentication mechanism.</summary>
        internal int b8() {
            return k;
        }

        /// <summary>When true, exceptions thrown by event handlers are dropped.</summary>
        internal bool c7() {
            return ignoreEventErrors;
        }

        internal override void az(bool disposing) {
            b9();
            base.az(disposing);
        }
    }
}
