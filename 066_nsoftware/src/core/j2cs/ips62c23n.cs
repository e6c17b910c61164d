using System;
using System.IO;

namespace nsoftware.core.j2cs {
/// <summary>
/// Writes a new file (Java's FileOutputStream); an existing file is overwritten.
/// </summary>
class ips62c23n : ips62c23k {
  internal ips62c23n(String path) : base(new FileStream(path, FileMode.Create, FileAccess.Write)) {
  }
}
}
