using System;
using System.Diagnostics;
using BradaTro.Ada.DE;
using BradaTro.Exceptions;
using ML.Remoting;

namespace BradaTro.Ada.Services
{
	/// <summary>
	/// Exchange organisation look-ups (remoting component at /Exchange): the mailbox and public
	/// folder locations, whether Exchange runs here, store URLs for the Exchange data sources and
	/// the system recipient the enveloper skips. Answered by the directory engine when it
	/// implements IExchangeDirectory.
	/// </summary>
	public class AdaExchange : MarshalByRefObject, IRemotingComponent
	{
		private const string _cat = "AdaExchange";

		private static AdaExchange INSTANCE;

		public AdaExchange()
		{
			if (INSTANCE == null)
				INSTANCE = this;
		}

		public static AdaExchange CreateInstance()
		{
			if (INSTANCE != null)
				return INSTANCE;
			return new AdaExchange();
		}

		public bool Init(string configDir)
		{
			Trace.WriteLine("Initializing from: " + configDir, _cat);
			if (Exchange == null)
				Trace.WriteLine("Warning: the directory knows no Exchange organisation", _cat);
			return true;
		}

		public void UnInit()
		{
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}

		private static IExchangeDirectory Exchange
		{
			get { return AdaDirectoryCache.CreateInstance().Engine as IExchangeDirectory; }
		}

		public AdaExchangeLocation[] GetLocations()
		{
			IExchangeDirectory exchange = Exchange;
			return exchange == null ? new AdaExchangeLocation[0] : exchange.GetLocations();
		}

		public bool IsLocalExchange
		{
			get
			{
				IExchangeDirectory exchange = Exchange;
				return exchange != null && exchange.IsLocalExchange;
			}
		}

		/// <summary>
		/// AdaException (DirectoryFailed) when the mailbox has no store.
		/// </summary>
		public string GetStoreUrl(string mailbox, UrlType type)
		{
			IExchangeDirectory exchange = Exchange;
			string url = exchange == null ? null : exchange.GetStoreUrl(mailbox, type);
			if (String.IsNullOrEmpty(url))
			{
				Trace.WriteLine("Warning: no " + type + " store URL for " + mailbox, _cat);
				throw new AdaException(AdaError.DirectoryFailed);
			}
			return url;
		}

		public string ResolveMSExchangeRecipient()
		{
			IExchangeDirectory exchange = Exchange;
			return exchange == null ? null : exchange.ResolveMSExchangeRecipient();
		}
	}
}
