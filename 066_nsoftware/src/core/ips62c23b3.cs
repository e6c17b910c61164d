using System;
using System.Globalization;
using nsoftware.core.j2cs;

namespace nsoftware.core {
	/// <summary>
	/// The Date header: a value set, or "*" for the time it is read (returned as "*" followed by
	/// the RFC 2822 date).
	/// </summary>
	internal class ips62c23b3 {
		private ips62c23f value = ips62c23f.a("*");

		internal ips62c23f a() {
			if (value.b() == 1 && value.g("*")) {
				DateTimeOffset now = DateTimeOffset.Now;
				string zone = now.ToString("zzz", CultureInfo.InvariantCulture).Replace(":", "");
				return ips62c23f.a("*" + now.ToString("ddd, dd MMM yyyy HH:mm:ss ", CultureInfo.InvariantCulture) + zone);
			}
			return value;
		}

		internal void b(ips62c23f value) {
			this.value = (value == null || value.b() == 0) ? ips62c23f.a("*") : value;
		}
	}
}
