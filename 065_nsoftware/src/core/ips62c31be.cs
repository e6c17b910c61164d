using System;
using nsoftware.core.j2cs;

namespace nsoftware.core {
  /// <summary>
  /// Receives the secure channel's handshake steps (the component base hands itself to the channel as this).
  /// </summary>
  internal interface ips62c31be {
  }
}
