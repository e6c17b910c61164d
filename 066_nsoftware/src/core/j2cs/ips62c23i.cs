using System;
using System.IO;
using System.Text;

namespace nsoftware.core.j2cs {
/// <summary>
/// Reads a file by lines and by blocks from the same position (Java's RandomAccessFile, read
/// mode).
/// </summary>
class ips62c23i {
  private FileStream stream;

  internal ips62c23i(JavaString path, JavaString mode) {
	stream = new FileStream(path.ToString(), FileMode.Open, FileAccess.Read, FileShare.Read);
  }

  /// <summary>
  /// The next line without its line end, one character per byte; empty at the end of the file.
  /// </summary>
  internal String b() {
	StringBuilder sb = new StringBuilder();
	int x;
	while ((x = stream.ReadByte()) != -1) {
	  if (x == '\n') break;
	  if (x != '\r') sb.Append((char)x);
	}
	return sb.ToString();
  }

  /// <summary>Reads up to count bytes; 0 at the end of the file.</summary>
  internal int af(byte[] buffer, int offset, int count) {
	return stream.Read(buffer, offset, count);
  }

  /// <summary>Closes the file.</summary>
  internal void a() {
	stream.Close();
  }
}
}
