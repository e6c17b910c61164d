using System;

namespace nsoftware.core.j2cs {
/// <summary>
/// Splits text at any of the delimiter characters (Java's StringTokenizer).
/// </summary>
class ips62c31m {
  private string[] tokens;
  private int position;

  internal ips62c31m(JavaString text, JavaString delimiters) {
    tokens = text.ToString().Split(delimiters.ToString().ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
  }

  /// <summary>True while tokens remain.</summary>
  internal bool c() {
    return position < tokens.Length;
  }

  /// <summary>The next token.</summary>
  internal ips62c31b b() {
    return ips62c31b.a(tokens[position++]);
  }
}
}
