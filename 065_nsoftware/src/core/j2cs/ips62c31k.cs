using System;
using System.Text;

namespace nsoftware.core.j2cs {
/// <summary>
/// Text builder (Java's StringBuffer); the a overloads append and return the builder, a() gives
/// the text.
/// </summary>
class ips62c31k {
  private StringBuilder text;

  internal ips62c31k() {
    text = new StringBuilder();
  }

  internal ips62c31k(String value) {
    text = new StringBuilder(value);
  }

  internal ips62c31k a(String value) {
    text.Append(value);
    return this;
  }

  internal ips62c31k a(char value) {
    text.Append(value);
    return this;
  }

  internal ips62c31k a(int value) {
    text.Append(value);
    return this;
  }

  internal ips62c31b a() {
    return ips62c31b.a(text.ToString());
  }
}
}
