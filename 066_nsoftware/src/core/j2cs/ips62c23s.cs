using System;
using System.Net;

namespace nsoftware.core.j2cs {
/// <summary>
/// The local host (Java's InetAddress.getLocalHost).
/// </summary>
class ips62c23s {
  /// <summary>The local host name.</summary>
  internal static object a() {
	try {
	  return Dns.GetHostName();
	}
	catch (Exception e) {
	  throw new System.IO.IOException(e.Message, e);
	}
  }
}
}
