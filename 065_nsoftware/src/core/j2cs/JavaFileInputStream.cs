/*
 * Opens the file read-only into lo. Access denial is rethrown as IOException, keeping only the
 * message.
 */
using System;
using System.IO;

namespace nsoftware.core.j2cs{
class JavaFileInputStream : ips62c31a {
  internal JavaFileInputStream(String path) {
    try {
      lo = new FileStream(path, FileMode.Open, FileAccess.Read);
    }
    catch (UnauthorizedAccessException ex) {
      throw new IOException(ex.Message);
    }
  }
}
} //package
