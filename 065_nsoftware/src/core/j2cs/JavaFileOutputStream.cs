using System;
using System.IO;

namespace nsoftware.core.j2cs{
class JavaFileOutputStream : ips62c31a {
  internal JavaFileOutputStream(String path) {
    try {
      // OpenOrCreate does not truncate, so writing fewer bytes than an existing file holds leaves
      // its old tail in place.
      lo = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write);
    }
    catch (UnauthorizedAccessException ex) {
      // Access-denied errors are rethrown as IOException so callers need to handle only one
      // exception type.
      throw new IOException(ex.Message);
    }
  }
}
} //package
