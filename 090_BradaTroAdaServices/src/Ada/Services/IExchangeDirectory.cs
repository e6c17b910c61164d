using System;

namespace BradaTro.Ada.Services
{
	/// <summary>
	/// What AdaExchange needs of a directory engine that also knows the Exchange organisation. A
	/// directory engine without it means no Exchange: no locations, nothing local.
	/// </summary>
	public interface IExchangeDirectory
	{
		AdaExchangeLocation[] GetLocations();

		bool IsLocalExchange { get; }

		/// <summary>
		/// The URL of the mailbox's store (file or HTTP access); null when the mailbox is unknown.
		/// </summary>
		string GetStoreUrl(string mailbox, UrlType type);

		/// <summary>
		/// Address of the Exchange system recipient (MSExchange...), null when there is none.
		/// </summary>
		string ResolveMSExchangeRecipient();
	}
}
