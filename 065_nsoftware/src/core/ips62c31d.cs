using System;
using nsoftware.core.j2cs;

namespace nsoftware.core {
    /// <summary>
    /// Errors of the IMAP protocol layer.
    /// </summary>
    internal class ips62c31d : ips62c31g {
        internal ips62c31d(int code) : base(code) {
        }

        internal ips62c31d(int code, ips62c31b message) : base(code, message) {
        }

        public override ips62c31b bf() {
            if (du == null) {
                switch (dt) {
                    case 311: du = ips62c31b.a("IMAP protocol error."); break;
                    case 312: du = ips62c31b.a("Busy executing current method."); break;
                    case 314: du = ips62c31b.a("Please specify a mailbox."); break;
                    case 315: du = ips62c31b.a("MessageSet cannot be empty for this Action."); break;
                    case 317: du = ips62c31b.a("Unknown content encoding."); break;
                }
            }
            return base.bf();
        }
    }
}
