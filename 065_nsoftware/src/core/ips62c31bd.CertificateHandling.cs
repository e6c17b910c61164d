using System;
using nsoftware.core.j2cs;

namespace nsoftware.core {
  /// <summary>
  /// Certificate handling of a secure channel (the TCP component hands itself to the channel as this).
  /// </summary>
  internal interface ips62c31bd {
  }
}
