using System;
using nsoftware.core.j2cs;

namespace nsoftware.core {
	/// <summary>
	/// Errors of the message queue (queue files that cannot be created, read, renamed or deleted).
	/// </summary>
	internal class ips62c23k : ips62c23aw {
		internal ips62c23k(int code, ips62c23f message) : base(code, message) {
		}
	}
}
