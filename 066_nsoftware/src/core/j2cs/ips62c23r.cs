using System;

namespace nsoftware.core.j2cs {
/// <summary>
/// Chooses the files a directory listing returns (Java's FilenameFilter).
/// </summary>
interface ips62c23r {
  bool a(ips62c23l directory, String name);
}
}
