using System;
using nsoftware.core.j2cs;

namespace nsoftware.core {
  /// <summary>
  /// Per-thread state of a component (the component base keeps a field of this type; nothing sets it).
  /// </summary>
  internal class ips62c31y {
  }
}
