/*
 * Declares Stack, a subclass that adds no behaviour beyond its constructor.
 */
using System.Collections;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using nsoftware.IPWorksSSL;

namespace nsoftware.core {
    internal class Stack: ips62c31g
    {
        /// <summary>
        /// Passes length and source straight to the base constructor without checking them.
        /// </summary>
        internal Stack(int length, j2cs.ips62c31b source): base(length, source) {}
    }
}
