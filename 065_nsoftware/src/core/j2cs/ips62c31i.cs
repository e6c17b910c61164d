using System;
using System.Text;

namespace nsoftware.core.j2cs {
/// <summary>
/// Converts between the byte properties of the engine and the string properties of the
/// component, one character per byte (ISO-8859-1).
/// </summary>
class ips62c31i {
  private static readonly Encoding latin1 = Encoding.GetEncoding(28591);

  internal static string a(byte[] value) {
    return value == null ? "" : latin1.GetString(value);
  }

  internal static byte[] a(string value) {
    return value == null ? new byte[0] : latin1.GetBytes(value);
  }
}
}
