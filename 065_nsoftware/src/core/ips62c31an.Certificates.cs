namespace nsoftware.core {

using System;
using nsoftware.core.j2cs;

/// <summary>
/// Loading certificates. Certificate contexts are CryptoAPI (crypt32) objects, which exist only
/// on Windows: clearing works everywhere, loading a certificate fails with a clear error here.
/// </summary>
internal partial class ips62c31an {
  /// <summary>Sets the certificate context (a duplicate is kept); null clears it.</summary>
  internal unsafe void af(object context) {
    if (l != null) {
      ips62c31as.CertFreeCertificateContext((IntPtr)l);
      l = null;
    }
    if (context != null && (IntPtr)context != IntPtr.Zero) {
      l = (ips62c31bm*)ips62c31as.CertDuplicateCertificateContext((IntPtr)context);
    }
  }

  /// <summary>Loads a certificate from its encoded (DER or PEM) bytes.</summary>
  internal void b(byte[] encoded) {
    af(null);
    if (encoded == null || encoded.Length == 0) {
      return;
    }
    throw new ips62c31g(10271, ips62c31b.a("Certificates cannot be loaded: CryptoAPI is not available on this platform."));
  }
}
}
