/*
 * Wraps two ips62c23a0.b overloads and converts between byte arrays and strings through JavaString
 * in both directions.
 */
using System;

namespace nsoftware.core.j2cs
{
	/// <summary>
	/// Hex conversion helper.
	/// </summary>
	internal class HexUtil
	{
		public static byte[] hex2bin(String s)
		{
			return ips62c23a0.b(JavaString.FromText(s));
		}


		public static String bin2hex(byte[] bytes)
		{
			return JavaString.ToText(ips62c23a0.b(bytes));
		}
	}
}
