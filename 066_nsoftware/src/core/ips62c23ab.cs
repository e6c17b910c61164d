using System;
using nsoftware.core.j2cs;

namespace nsoftware.core {
	/// <summary>
	/// Chooses the queued messages (*.queued) of a queue directory.
	/// </summary>
	internal class ips62c23ab : ips62c23r {
		public bool a(ips62c23l directory, string name) {
			return name.EndsWith(".queued", StringComparison.OrdinalIgnoreCase);
		}
	}
}
