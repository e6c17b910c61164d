using System;
using nsoftware.core.j2cs;

namespace nsoftware.core {
  /// <summary>
  /// The certificate object as the certificate store sees it.
  /// </summary>
  internal interface ips62c31bg {
  }
}
