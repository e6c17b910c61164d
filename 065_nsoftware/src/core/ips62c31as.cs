using System;
using System.Runtime.InteropServices;
using nsoftware.core.j2cs;

namespace nsoftware.core {
    /// <summary>
    /// Certificate store access. The Windows certificate stores and SChannel are not available
    /// on this platform: selecting a certificate by subject fails with a clear error, an empty
    /// subject selects none.
    /// </summary>
    internal class ips62c31as {
        /// <summary>
        /// Store enumeration callback (CertEnumSystemStore).
        /// </summary>
        internal delegate bool da(IntPtr storeName, uint flags, IntPtr storeInfo, IntPtr reserved, IntPtr argument);

        [DllImport("crypt32.dll")]
        internal static extern bool CertFreeCertificateContext(IntPtr certContext);

        [DllImport("crypt32.dll")]
        internal static extern IntPtr CertDuplicateCertificateContext(IntPtr certContext);

        [DllImport("crypt32.dll", CharSet = CharSet.Unicode)]
        internal static extern unsafe int CertNameToStr(uint certEncodingType, ref DataBlob name, uint strType, char* psz, int csz);

        /// <summary>
        /// Selects the certificate with the given subject from the named store.
        /// </summary>
        internal void a(object owner, ips62c31b storeName, ref string subject, bool mustExist) {
            a(owner, ips62c31a.b(storeName), ref subject, mustExist);
        }

        /// <summary>
        /// Selects the certificate with the given subject from the store.
        /// </summary>
        internal void a(object owner, byte[] store, ref string subject, bool mustExist) {
            if (string.IsNullOrEmpty(subject)) {
                return;
            }
            throw new ips62c31g(10271, ips62c31b.a("The certificate store could not be opened: Windows certificate stores are not available on this platform."));
        }

        /// <summary>Releases a security context.</summary>
        internal static void a(ips62c31at handle) {
            handle.a = IntPtr.Zero;
            handle.b = IntPtr.Zero;
        }

        /// <summary>Releases credentials.</summary>
        internal static void b(ips62c31at handle) {
            handle.a = IntPtr.Zero;
            handle.b = IntPtr.Zero;
        }
    }
}
