/*
 * Converts between strings and bytes through JavaString and the ips62c31a.b overloads, in both
 * directions.
 */
using System;
using System.Windows.Forms;

namespace nsoftware.core.j2cs{
sealed class ByteTextConverter {
  public static byte[] ToBytes(String value) {
    byte[] result = nsoftware.core.ips62c31a.b(JavaString.FromText(value));
    return result;
  }
  public static String ToText(byte[] value) {
    String result = JavaString.ToText(nsoftware.core.ips62c31a.b(value));
    return result;
  }
}
} //package
