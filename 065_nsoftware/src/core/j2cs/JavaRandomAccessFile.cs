/*
 * Opens a FileStream chosen by an exact, case-sensitive mode string: "r", "w" or "rw". It then
 * exposes absolute seeking, length changes, writes and close over that stream. Any other mode
 * throws IOException, and access denial is also turned into IOException, so callers only need to
 * catch one exception type.
 */
using System;
using System.IO;

namespace nsoftware.core.j2cs{
class JavaRandomAccessFile {
  private FileStream stream;
  private void Open(JavaString path, JavaString mode) {
    try {
      if (mode.EqualsText("r")) {
        stream = File.OpenRead(JavaString.ToText(path));
      }
      else if (mode.EqualsText("w")) {
        // OpenWrite neither truncates nor appends. Bytes past the last write remain until
        // SetLength shortens the file.
        stream = File.OpenWrite(JavaString.ToText(path));
      }
      else if (mode.EqualsText("rw")) {
        stream = File.Open(JavaString.ToText(path), FileMode.OpenOrCreate, FileAccess.ReadWrite);
      }
      else {
        throw new IOException("Invalid argument to RandomAccessFile constructor.");
      }
    }
    catch (UnauthorizedAccessException ex) {
      throw new IOException(ex.Message);
    }
  }
  internal JavaRandomAccessFile(JavaString path, JavaString mode) {
    Open(path, mode);
  }
  public void Close() {
    stream.Close();
  }
  public void Seek(long position) {
    // The offset is always measured from the file start. For example, Seek(10) lands at byte 10
    // wherever the stream currently is.
    stream.Seek(position, SeekOrigin.Begin);
  }
  public void SetLength(long length) {
    stream.SetLength(length);
  }
  public void Write(byte[] buffer) {
    // A null buffer fails here at buffer.Length, before the stream is touched.
    Write(buffer, 0, buffer.Length);
  }
  public void Write(byte[] buffer, int offset, int count) {
    stream.Write(buffer, offset, count);
  }
}
} //package
