using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using BradaTro.CS;

namespace Configuration.Tests
{
	/// <summary>
	/// A client of the remote configuration service, living in its own application domain: there
	/// CSCoordinator is registered as a well-known client type, as in every component's
	/// configuration, so CSCoordinator.CreateInstance (and with it CSLocalCache) reaches /CS.
	/// </summary>
	public class RemoteClient : MarshalByRefObject, IDisposable
	{
		private CSLocalCache cache;
		private CSNotifications notifications;
		private readonly System.Collections.Generic.List<CSType> notified = new System.Collections.Generic.List<CSType>();

		public static RemoteClient Create(AppDomain domain, string url)
		{
			RemoteClient client = (RemoteClient)domain.CreateInstanceAndUnwrap(
				typeof(RemoteClient).Assembly.FullName, typeof(RemoteClient).FullName);
			client.Connect(url);
			return client;
		}

		public void Connect(string url)
		{
			// The safe store (TempPath "cscache") is looked up relative to the working directory.
			System.IO.Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
			System.IO.Directory.CreateDirectory("cscache");
			if (ChannelServices.GetChannel("tcp") == null)
			{
				// A listening channel that accepts object references: the service calls back
				// into CSNotifications with the coordinator as sender.
				BinaryServerFormatterSinkProvider server = new BinaryServerFormatterSinkProvider();
				server.TypeFilterLevel = System.Runtime.Serialization.Formatters.TypeFilterLevel.Full;
				System.Collections.IDictionary properties = new System.Collections.Hashtable();
				properties["port"] = 0;
				properties["bindTo"] = "127.0.0.1";
				ChannelServices.RegisterChannel(new TcpChannel(properties, new BinaryClientFormatterSinkProvider(), server), false);
			}
			RemotingConfiguration.RegisterWellKnownClientType(typeof(CSCoordinator), url);
			cache = new CSLocalCache("RemoteClient");
		}

		public void SubscribeNotifications()
		{
			notifications = CSCoordinator.CreateNotifications();
			notifications.SettingsChanged += OnSettingsChanged;
		}

		public void OnSettingsChanged(object sender, SettingsEventArgs e)
		{
			lock (notified)
				notified.Add(e.SectionChanged);
		}

		public bool WasNotified(CSType section)
		{
			lock (notified)
				return notified.Contains(section);
		}

		public DateTime CachedEvalSent()
		{
			return cache.Licensing.EvalSent;
		}

		public DateTime SafeEvalSent()
		{
			return cache.GetSafeLicensing().EvalSent;
		}

		/// <summary>
		/// The section read through the cache, or the ConfigurationError it failed with.
		/// </summary>
		public string TryReadLicensing()
		{
			try
			{
				return cache.Licensing.EvalSent.ToString("o");
			}
			catch (BradaTro.Exceptions.ConfigurationException ex)
			{
				return "error " + ex.EventID;
			}
		}

		public void SetEvalSentDirectly(DateTime value)
		{
			CSCoordinator service = CSCoordinator.CreateInstance();
			CSLicensing licensing = new CSLicensing(service.Licensing);
			licensing.EvalSent = value;
			service.Licensing = licensing;
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}

		public void Dispose()
		{
			cache.Dispose();
			if (notifications != null)
				notifications.SettingsChanged -= OnSettingsChanged;
		}
	}
}
