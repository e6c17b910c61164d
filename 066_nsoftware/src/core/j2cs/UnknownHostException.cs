using System;

namespace nsoftware.core.j2cs
{
	/// <summary>
	/// Thrown when a host name cannot be resolved.
	/// </summary>
	internal class UnknownHostException : Exception
	{
		/// <summary>
		/// Thrown when DNS returns no addresses.
		/// </summary>
		internal UnknownHostException() : base("Host unknown.")
		{
		}
	}
}
