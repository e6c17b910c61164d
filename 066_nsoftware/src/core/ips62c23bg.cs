using System;
using nsoftware.core.j2cs;

namespace nsoftware.core {
	/// <summary>
	/// Events of the SMTP engine, implemented by the Smtps component.
	/// </summary>
	internal interface ips62c23bg {
		/// <summary>ConnectionStatus.</summary>
		void a(ips62c23f connectionEvent, int statusCode, ips62c23f description);
		/// <summary>PITrail: direction 0 client, 1 server, 2 info.</summary>
		void b(int direction, ips62c23f message);
		/// <summary>Expand.</summary>
		void a(ips62c23f address);
		/// <summary>StartTransfer.</summary>
		void b();
		/// <summary>Transfer.</summary>
		void a(long bytesTransferred);
		/// <summary>EndTransfer.</summary>
		void a();
		/// <summary>Error.</summary>
		void a(int errorCode, ips62c23f description);
	}
}
