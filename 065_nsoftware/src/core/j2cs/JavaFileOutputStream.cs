using System;
using System.IO;

namespace nsoftware.core.j2cs{
class JavaFileOutputStream : ips62c31a {
  internal JavaFileOutputStream(String path) {
    try {
      // Create truncates an existing file, so its old contents are replaced as a whole.
      lo = new FileStream(path, FileMode.Create, FileAccess.Write);
    }
    catch (UnauthorizedAccessException ex) {
      // Access-denied errors are rethrown as IOException so callers need to handle only one
      // exception type.
      throw new IOException(ex.Message);
    }
  }
}
} //package
