namespace nsoftware.core.j2cs
{
	/// <summary>
	/// Represents a ByteArrayOutputStream class.
	/// (throw-away java streams)
	/// </summary>
	internal class ByteArrayOutputStream : ips62c23k
	{
		/// <summary>
		/// This method returns the contents of the stream as a byte array.
		/// </summary>
		/// <returns></returns>
		public byte[] toByteArray()
		{
			// Returns what e() gives for the written bytes.
			return e();
		}
	}
}
