// Stand-in for Redemption's MAPIUtils (see MailStore.cs): the helper the callers use.
using System;
using System.Collections;
using System.Text;

namespace Redemption
{
	public class MAPIUtils
	{
		/// <summary>
		/// The bytes of a binary property value (byte[] or an array of numbers) as upper-case hex.
		/// </summary>
		public string HrArrayToString(object Value)
		{
			if (Value == null)
				return null;
			StringBuilder sb = new StringBuilder();
			foreach (object b in (IEnumerable)Value)
				sb.Append(Convert.ToByte(b).ToString("X2"));
			return sb.ToString();
		}
	}

	/// <summary>
	/// Redemption's creatable class behind MAPIUtils.
	/// </summary>
	public class MAPIUtilsClass : MAPIUtils
	{
	}
}
