using System;
using nsoftware.core.j2cs;

namespace nsoftware.core {
    /// <summary>
    /// Errors of the TCP layer (property set in the wrong state, firewall failures).
    /// </summary>
    internal class ips62c31e : ips62c31g {
        internal ips62c31e(int code) : base(code) {
        }

        internal ips62c31e(int code, ips62c31b message) : base(code, message) {
        }

        public override ips62c31b bf() {
            if (du == null) {
                switch (dt) {
                    case 100: du = ips62c31b.a("You cannot change the RemotePort at this time. A connection is in progress."); break;
                    case 101: du = ips62c31b.a("You cannot change the RemoteHost at this time. A connection is in progress."); break;
                    case 104: du = ips62c31b.a("Already connected."); break;
                    case 211: du = ips62c31b.a("Action impossible in control's present state."); break;
                    case 212: du = ips62c31b.a("Action impossible while not connected."); break;
                    case 1105: du = ips62c31b.a("A connection attempt is already in progress."); break;
                    case 1117: du = ips62c31b.a("Connection lost while sending."); break;
                    case 1119: du = ips62c31b.a("You cannot change the LocalHost at this time. A connection is in progress."); break;
                }
            }
            return base.bf();
        }
    }
}
