using System;

namespace nsoftware.core.j2cs {
/// <summary>
/// A host name that cannot be resolved (Java's UnknownHostException).
/// </summary>
class ips62c23h : Exception {
  internal ips62c23h(String message) : base(message) {
  }
}
}
