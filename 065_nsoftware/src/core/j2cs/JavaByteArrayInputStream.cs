/*
 * Exposes a byte array as an ips62c31a read through a MemoryStream.
 */
using System.IO;

namespace nsoftware.core.j2cs{
class JavaByteArrayInputStream : ips62c31a {
  internal JavaByteArrayInputStream(byte[] data) : base(new MemoryStream(data)) {
  }
}
} //package
