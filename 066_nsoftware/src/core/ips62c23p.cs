using System;
using nsoftware.core.j2cs;

namespace nsoftware.core {
	/// <summary>
	/// Errors of the SMTP protocol layer.
	/// </summary>
	internal class ips62c23p : ips62c23aw {
		internal ips62c23p(int code) : base(code) {
		}

		internal ips62c23p(int code, ips62c23f message) : base(code, message) {
		}

		public override ips62c23f be() {
			if (cw == null) {
				switch (cv) {
					case 161: cw = ips62c23f.a("SMTP protocol error."); break;
					case 162: cw = ips62c23f.a("Connection error."); break;
					case 164: cw = ips62c23f.a("You must specify a sender (From)."); break;
					case 165: cw = ips62c23f.a("You must specify a recipient (SendTo)."); break;
					case 166: cw = ips62c23f.a("Busy executing current method."); break;
				}
			}
			return base.be();
		}
	}
}
