using System;
using System.IO;

namespace nsoftware.core.j2cs {
/// <summary>
/// A byte stream over a System.IO stream (Java's InputStream/OutputStream); without one it
/// writes to memory.
/// </summary>
class ips62c23k {
  /// <summary>The underlying stream.</summary>
  protected internal Stream jv;

  internal ips62c23k() {
	jv = new MemoryStream();
  }

  internal ips62c23k(Stream stream) {
	jv = stream;
  }

  /// <summary>Writes data.</summary>
  internal virtual void a(byte[] data) {
	jv.Write(data, 0, data.Length);
  }

  /// <summary>Closes the stream.</summary>
  internal virtual void d() {
	jv.Close();
  }

  /// <summary>The bytes written to a memory stream.</summary>
  internal byte[] e() {
	MemoryStream memory = jv as MemoryStream;
	return memory != null ? memory.ToArray() : new byte[0];
  }
}
}
