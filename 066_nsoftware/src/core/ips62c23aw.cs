using System;
using nsoftware.core.j2cs;

namespace nsoftware.core {
	/// <summary>
	/// The SMTP engine's error: a numeric code (cv) and a text (cw). IPWorksSSLException copies
	/// both and takes the inner exception from a().
	/// </summary>
	internal class ips62c23aw : Exception {
		protected internal int cv;
		protected internal ips62c23f cw;
		private Exception cause;

		internal ips62c23aw(int code) : this(code, null) {
		}

		internal ips62c23aw(int code, ips62c23f message) {
			cv = code;
			cw = message;
		}

		/// <summary>
		/// Wraps a system failure: socket errors keep their Windows socket error number as code.
		/// </summary>
		internal ips62c23aw(Exception e) {
			cause = e;
			if (e is ips62c23aw) {
				cv = ((ips62c23aw)e).cv;
				cw = ((ips62c23aw)e).be();
			}
			else {
				cv = (e is System.Net.Sockets.SocketException) ? ((System.Net.Sockets.SocketException)e).ErrorCode : -1;
				cw = ips62c23f.a(e.Message);
			}
		}

		/// <summary>The error code.</summary>
		public int b() {
			return cv;
		}

		/// <summary>The error text; codes without a text get a generic one.</summary>
		public virtual ips62c23f be() {
			if (cw == null) {
				switch (cv) {
					case 201: cw = ips62c23f.a("Timeout."); break;
					case 301: cw = ips62c23f.a("Interrupted."); break;
					default: cw = ips62c23f.a("Error " + cv + "."); break;
				}
			}
			return cw;
		}

		/// <summary>The system exception this error wraps, or null.</summary>
		public Exception a() {
			return cause;
		}

		public override string Message {
			get { return ips62c23f.a(be()); }
		}
	}
}
