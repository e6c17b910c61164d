using System;
using System.Web;

namespace nsoftware.core.j2cs
{
	/// <summary>
	/// URL encoding helper.
	/// </summary>
	internal class UrlEncoder
	{
		internal static String URLEncoder_encode(String s)
		{
			// Spaces become "+", as in Java's URLEncoder.
			return HttpUtility.UrlEncode(s);
		}
	}
}
