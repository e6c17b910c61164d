using nsoftware.core.j2cs;

namespace nsoftware.core {

	/// <summary>
	/// Base64 decoding helpers.
	/// </summary>
	class Base64
	{
		/// <summary>
		/// Decodes the given byte array to an array of bytes.
		/// </summary>
		public static byte[] Decode(byte[] data)
		{
		  return Decode(data, 0, data.Length);
		}

		/// <summary>
		/// Decodes the given byte array to an array of bytes.
		/// </summary>
		public static byte[] Decode(byte[] data, int offset, int length)
		{
			ips62c31f output = new ips62c31f();
			Decode(output, data, offset, length);
		  byte[] result = output.a();
			return result;
		}

		/// <summary>
		/// Decodes the given byte array to the given output buffer.
		/// </summary>
		public static void Decode(ips62c31a output, byte[] data, int offset, int length)
		{
			// A new decoder per call, so atom state never carries over between inputs.
			Base64Decoder decoder = new Base64Decoder(output);
			decoder.bc(data, offset, length);
			// Flushes the last atom and signals end to the output buffer, which must happen before
			// its contents are read.
			decoder.be();
		}
	}
}
