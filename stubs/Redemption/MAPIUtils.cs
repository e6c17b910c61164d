// Stand-in for Redemption's MAPIUtils (see MailStore.cs): the helpers the callers use.
using System;
using System.Collections;
using System.Text;

namespace Redemption
{
	public interface IMAPIUtils
	{
		string HrArrayToString(object Value);
		void Cleanup();
	}

	public class MAPIUtils : IMAPIUtils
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

		/// <summary>
		/// Releases Redemption's cached MAPI objects; the stand-in caches none.
		/// </summary>
		public void Cleanup()
		{
		}
	}

	/// <summary>
	/// Redemption's creatable class behind MAPIUtils.
	/// </summary>
	public class MAPIUtilsClass : MAPIUtils
	{
	}
}
