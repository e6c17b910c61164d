using System;
using nsoftware.core.j2cs;

namespace nsoftware.core {
  /// <summary>
  /// The component side of the IMAP engine: its events and SSL callbacks.
  /// </summary>
  internal interface ips62c31ax : ips62c31b6, ips62c31s {
  }
}
