using System;
using System.Text;

using nsoftware.core.j2cs;

namespace nsoftware.core {
/// <summary>
/// Byte and text helpers of the engine. Text and bytes map one to one (ISO-8859-1), so 8-bit
/// protocol data passes through unchanged.
/// </summary>
internal class ips62c31a {
  private static readonly Encoding latin1 = Encoding.GetEncoding(28591);

  /// <summary>The charset name the IMAP engine switches to in state 1.</summary>
  internal static readonly ips62c31b j = ips62c31b.a("UTF-8");

  /// <summary>Text to bytes.</summary>
  internal static byte[] b(JavaString value) {
    return value == null ? new byte[0] : latin1.GetBytes(value.ToString());
  }

  /// <summary>Bytes to text.</summary>
  internal static ips62c31b b(byte[] value) {
    return ips62c31b.a(value == null ? "" : latin1.GetString(value));
  }

  /// <summary>Part of a byte array to text.</summary>
  internal static ips62c31b b(byte[] buffer, int offset, int length) {
    return ips62c31b.a(latin1.GetString(buffer, offset, length));
  }

  /// <summary>Text to bytes (same as b).</summary>
  internal static byte[] a(JavaString value) {
    return b(value);
  }

  /// <summary>Bytes to text.</summary>
  internal static ips62c31b a(byte[] value) {
    return b(value);
  }

  /// <summary>Part of a byte array to text.</summary>
  internal static ips62c31b a(byte[] buffer, int offset, int length) {
    return b(buffer, offset, length);
  }

  /// <summary>Same as e: bytes to text.</summary>
  internal static ips62c31b e(byte[] value) {
    return b(value);
  }

  /// <summary>Decimal text of a number.</summary>
  internal static ips62c31b a(int value) {
    return ips62c31b.a(value.ToString(System.Globalization.CultureInfo.InvariantCulture));
  }

  /// <summary>Hex text (two digits) of a byte value.</summary>
  internal static ips62c31b b(int value) {
    return ips62c31b.a((value & 0xff).ToString("x2"));
  }

  /// <summary>True when both arrays hold the same bytes.</summary>
  internal static bool a(byte[] left, byte[] right) {
    if (left == null || right == null) {
      return left == right;
    }
    if (left.Length != right.Length) {
      return false;
    }
    for (int i = 0; i < left.Length; i++) {
      if (left[i] != right[i]) {
        return false;
      }
    }
    return true;
  }

  /// <summary>Copy of part of a byte array.</summary>
  internal static byte[] c(byte[] buffer, int offset, int length) {
    byte[] result = new byte[length];
    Array.Copy(buffer, offset, result, 0, length);
    return result;
  }

  /// <summary>Copy of a byte array; null gives an empty array.</summary>
  internal static byte[] g(byte[] value) {
    return value == null ? new byte[0] : (byte[])value.Clone();
  }

  /// <summary>Text without leading and trailing white space; null gives empty.</summary>
  internal static ips62c31b d(JavaString value) {
    return ips62c31b.a(value == null ? "" : value.ToString().Trim());
  }

  /// <summary>Header block as received, without its trailing empty lines.</summary>
  internal static ips62c31b c(JavaString value) {
    return ips62c31b.a(value == null ? "" : value.ToString().TrimEnd('\r', '\n'));
  }

  /// <summary>Encodes bytes: 1 = base64, 2 = quoted-printable, 8 = hex.</summary>
  internal static byte[] a(int encoding, byte[] data) {
    return ips62c31a.b(a(encoding, b(data)));
  }

  /// <summary>Encodes text: 1 = base64, 2 = quoted-printable, 8 = hex.</summary>
  internal static ips62c31b a(int encoding, JavaString value) {
    byte[] data = b(value);
    switch (encoding) {
      case 1:
        return ips62c31b.a(Convert.ToBase64String(data));
      case 8: {
        StringBuilder sb = new StringBuilder();
        foreach (byte x in data) sb.Append(x.ToString("x2"));
        return ips62c31b.a(sb.ToString());
      }
      case 2: {
        StringBuilder sb = new StringBuilder();
        foreach (byte x in data) {
          if ((x >= 33 && x <= 126 && x != '=') || x == ' ' || x == '\r' || x == '\n') sb.Append((char)x);
          else sb.Append('=').Append(x.ToString("X2"));
        }
        return ips62c31b.a(sb.ToString());
      }
    }
    throw new ArgumentException("encoding");
  }

  /// <summary>Decodes bytes: 1 = base64, 2 = quoted-printable, 8 = hex.</summary>
  internal static byte[] b(int encoding, byte[] data) {
    string text = latin1.GetString(data);
    switch (encoding) {
      case 1: {
        StringBuilder sb = new StringBuilder();
        foreach (char ch in text) {
          if (char.IsLetterOrDigit(ch) || ch == '+' || ch == '/') sb.Append(ch);
        }
        while (sb.Length % 4 != 0) sb.Append('=');
        return Convert.FromBase64String(sb.ToString());
      }
      case 2: {
        System.IO.MemoryStream ms = new System.IO.MemoryStream();
        for (int i = 0; i < data.Length; i++) {
          if (data[i] == '=') {
            if (i + 2 < data.Length && data[i + 1] == '\r' && data[i + 2] == '\n') { i += 2; continue; }
            if (i + 1 < data.Length && data[i + 1] == '\n') { i += 1; continue; }
            if (i + 2 < data.Length && Uri.IsHexDigit((char)data[i + 1]) && Uri.IsHexDigit((char)data[i + 2])) {
              ms.WriteByte(Convert.ToByte(text.Substring(i + 1, 2), 16));
              i += 2;
              continue;
            }
          }
          ms.WriteByte(data[i]);
        }
        return ms.ToArray();
      }
      case 8: {
        byte[] result = new byte[text.Length / 2];
        for (int i = 0; i < result.Length; i++) result[i] = Convert.ToByte(text.Substring(2 * i, 2), 16);
        return result;
      }
    }
    throw new ArgumentException("encoding");
  }
}
}
