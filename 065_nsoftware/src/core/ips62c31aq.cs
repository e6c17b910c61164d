using System;
using nsoftware.core.j2cs;

namespace nsoftware.core {
    /// <summary>
    /// A transport wrapped around another one; a is the wrapped transport.
    /// </summary>
    internal class ips62c31aq : ips62c31x {
        internal object a;

        internal ips62c31aq(ips62c31x inner) : base(inner) {
            a = inner;
        }
    }
}
