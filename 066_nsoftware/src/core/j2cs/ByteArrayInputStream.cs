using System;
using System.IO;

namespace nsoftware.core.j2cs
{
	/// <summary>
	/// Represents a ByteArrayInputStream object (only from a byte Array).
	/// </summary>
	internal class ByteArrayInputStream : ips62c23k
	{
		/// <summary>
		/// The stream reads straight from the given array.
		/// </summary>
		internal ByteArrayInputStream(byte[] buf) : base(new System.IO.MemoryStream(buf))
		{
		}
	}
}
