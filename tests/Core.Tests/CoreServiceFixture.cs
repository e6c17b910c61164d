using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using BradaTro.Ada.Security;

namespace Core.Tests
{
	/// <summary>
	/// Core's attendant service, started once from a fresh install tree, with a client channel in
	/// this process that carries the caller's identity on every call, as the components' configurations do.
	/// </summary>
	public class CoreServiceFixture : IDisposable
	{
		public const int Port = 8017;
		public string BaseDir { get; private set; }
		private readonly Process service;

		public CoreServiceFixture()
		{
			BaseDir = InstallTree.LayOut();
			service = InstallTree.StartService(BaseDir, "Core", Port);
			if (ChannelServices.GetChannel("core-client") == null)
			{
				IClientChannelSinkProvider client = new AdaClientSinkProvider(null, null);
				client.Next = new BinaryClientFormatterSinkProvider();
				Hashtable properties = new Hashtable();
				properties["name"] = "core-client";
				ChannelServices.RegisterChannel(new TcpClientChannel(properties, client), false);
			}
		}

		public string Url(string uri)
		{
			return "tcp://127.0.0.1:" + Port + "/" + uri;
		}

		public void Dispose()
		{
			InstallTree.Stop(service);
		}
	}

	[Xunit.CollectionDefinition("Core")]
	public class CoreCollection : Xunit.ICollectionFixture<CoreServiceFixture>
	{
	}
}
