using System;
using nsoftware.core.j2cs;

namespace nsoftware.core {
	/// <summary>
	/// The Message-Id: a value set, or "*" for a new one per message (returned as "*" followed by
	/// the generated id, made from time, a random part and the sender's domain).
	/// </summary>
	internal class ips62c23a {
		private ips62c23f value = ips62c23f.a("*");

		internal void a(ips62c23f value) {
			this.value = (value == null || value.b() == 0) ? ips62c23f.a("*") : value;
		}

		internal ips62c23f b(ips62c23f sender) {
			if (value.b() == 1 && value.g("*")) {
				string from = ips62c23f.a(sender) ?? "";
				int at = from.LastIndexOf('@');
				string domain = at >= 0 ? from.Substring(at + 1).Trim().TrimEnd('>') : "";
				if (domain.Length == 0) domain = "localhost";
				return ips62c23f.a("*" + DateTime.UtcNow.Ticks.ToString("x") + "." + Guid.NewGuid().ToString("N").Substring(0, 12) + "@" + domain);
			}
			return value;
		}
	}
}
