using System;
using System.Text;

namespace nsoftware.core.j2cs {
/// <summary>
/// Text builder (Java's StringBuffer).
/// </summary>
class ips62c23g {
  private StringBuilder text = new StringBuilder();

  internal ips62c23g a(String value) {
	text.Append(value);
	return this;
  }

  internal ips62c23f a() {
	return ips62c23f.a(text.ToString());
  }
}
}
