using System;
using System.Security.Cryptography;
using nsoftware.core.j2cs;

namespace nsoftware.core {
	/// <summary>
	/// Base of the SMTP engine: command and reply lines over the TCP layer, writing to a queue
	/// file instead of the server, message data with transfer counting, the error of the running
	/// action (cz), and configuration.
	/// </summary>
	internal class ips62c23i : ips62c23e {
		/// <summary>Nothing to send.</summary>
		internal static readonly byte[] d = new byte[0];
		/// <summary>Starts of a multi-line greeting or reply: more lines follow.</summary>
		internal static readonly byte[] gs = ips62c23a0.a(ips62c23f.a("220-"));
		internal static readonly byte[] gt = ips62c23a0.a(ips62c23f.a("250-"));

		/// <summary>The last reply line.</summary>
		protected internal ips62c23f f = ips62c23bj.d;
		/// <summary>A file whose content is sent after the message text (none by default).</summary>
		protected internal ips62c23f h = ips62c23bj.d;
		/// <summary>The authentication mechanism (0 AUTH LOGIN, 1 CRAM-MD5).</summary>
		protected internal int k;
		/// <summary>Message bytes sent in the running transfer.</summary>
		protected internal long l;
		/// <summary>The protocol's plain port.</summary>
		protected internal int n;

		internal ips62c23i(object owner, object context) : base(context) {
		}

		/// <summary>
		/// Extra header lines: bare line feeds become CRLF and the block ends with CRLF.
		/// </summary>
		internal static ips62c23f a(ips62c23f value) {
			string text = ips62c23f.a(value) ?? "";
			if (text.Length == 0) {
				return ips62c23bj.d;
			}
			text = text.Replace("\r\n", "\n").Replace("\n", "\r\n");
			if (!text.EndsWith("\r\n")) {
				text += "\r\n";
			}
			return ips62c23f.a(text);
		}

		/// <summary>Starts an action: no error, not interrupted.</summary>
		internal void z() {
			cz = null;
		}

		/// <summary>Ends an action.</summary>
		internal void ao() {
		}

		/// <summary>Interrupts the running action: the connection is closed.</summary>
		internal void s() {
			f(new ips62c23aw(301));
			bw();
		}

		internal override int ca() {
			return n;
		}

		/// <summary>Sends command followed by eol (unless command is null), then reads the reply line.</summary>
		internal void b(ips62c23f command, ips62c23f eol) {
			if (command != null) {
				byte[] data = ips62c23a0.a(ips62c23f.a(command, eol));
				c(data, 0, data.Length);
			}
			bd();
		}

		/// <summary>Reads the next reply line into f.</summary>
		internal void bd() {
			f = bv();
		}

		/// <summary>Writes text to the queue file, or sends it when there is none.</summary>
		internal void a(ips62c23f text, j2cs.ips62c23k queue) {
			byte[] data = ips62c23a0.a(text);
			if (queue != null) {
				try {
					queue.a(data);
				}
				catch (System.IO.IOException e) {
					throw new ips62c23k(304, ips62c23f.a(e.Message));
				}
			}
			else {
				c(data, 0, data.Length);
			}
		}

		/// <summary>
		/// Writes message data to the queue file, or sends it; option 2 counts it as transferred
		/// and raises Transfer.
		/// </summary>
		internal void a(byte[] data, int option, j2cs.ips62c23k queue) {
			if (queue != null) {
				try {
					queue.a(data);
				}
				catch (System.IO.IOException e) {
					throw new ips62c23k(304, ips62c23f.a(e.Message));
				}
				if (option == 2) {
					l += data.Length;
					a6(l, data);
				}
			}
			else {
				a(data, 0, data.Length, option);
			}
		}

		/// <summary>Sends part of data; option 2 counts it as transferred and raises Transfer.</summary>
		internal void a(byte[] buffer, int offset, int count, int option) {
			c(buffer, offset, count);
			if (option == 2) {
				l += count;
				byte[] piece = new byte[count];
				Array.Copy(buffer, offset, piece, 0, count);
				a6(l, piece);
			}
		}

		/// <summary>The CRAM-MD5 answer (base64) to a base64 challenge.</summary>
		internal string a(byte[] challenge, ips62c23f user, ips62c23f password) {
			byte[] decoded = Convert.FromBase64String(ips62c23f.a(ips62c23a0.a(challenge)).Trim());
			byte[] digest;
			using (HMACMD5 hmac = new HMACMD5(ips62c23a0.a(password))) {
				digest = hmac.ComputeHash(decoded);
			}
			string answer = ips62c23f.a(user) + " " + JavaString.ToText(ips62c23a0.b(digest));
			return Convert.ToBase64String(ips62c23a0.a(ips62c23f.a(answer)));
		}

		/// <summary>Reads ("Name") or sets ("Name=value") one configuration setting.</summary>
		internal ips62c23f am(ips62c23f configurationString) {
			lock (((ips62c23bj)this).s) {
				return bk(new ips62c23af(configurationString));
			}
		}

		/// <summary>Settings handled by no subclass: Charset, else an error.</summary>
		protected internal virtual ips62c23f bk(ips62c23af setting) {
			if (setting.a(ips62c23f.a("Charset"))) {
				if (setting.a()) {
					return q.c();
				}
				q.a(setting.c());
				return ips62c23bj.d;
			}
			throw new ips62c23aw(101, ips62c23f.a(ips62c23f.a("Unknown configuration setting: "), setting.e()));
		}

		/// <summary>
		/// In-band negotiation before TLS (STARTTLS): takes a server reply, may give a reply to
		/// send, and tells whether TLS can start. Not used while SSL is unavailable.
		/// </summary>
		internal virtual bool a2(byte[] response, bool flag, byte[][] reply) {
			return true;
		}

		/// <summary>Transfer.</summary>
		public virtual void a6(long bytesTransferred, byte[] data) {
		}

		/// <summary>Error.</summary>
		public virtual void a7(ips62c23aw error) {
		}
	}
}
