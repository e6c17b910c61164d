using System;

namespace BradaTro.Ada.Services
{
	/// <summary>
	/// Kind of store URL asked of AdaExchange.GetStoreUrl.
	/// </summary>
	[Serializable]
	public enum UrlType
	{
		FILE,
		HTTP
	}
}
