using System;
using System.Runtime.InteropServices;
using nsoftware.core.j2cs;

namespace nsoftware.core {
    /// <summary>
    /// A CryptoAPI certificate context (CERT_CONTEXT): encoding type, encoded bytes and the parsed
    /// certificate information.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal unsafe struct ips62c31bm {
        internal uint a;
        internal byte* b;
        internal uint c;
        internal ips62c31bm.Info* d;
        internal void* e;

        /// <summary>
        /// CERT_INFO; g is the subject name blob.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct Info {
            internal uint a;
            internal DataBlob b;
            internal AlgorithmIdentifier c;
            internal DataBlob d;
            internal FileTime e;
            internal FileTime f;
            internal DataBlob g;
            internal PublicKeyInfo h;
            internal BitBlob i;
            internal BitBlob j;
            internal uint k;
            internal IntPtr l;
        }
    }
}
