using System;
using System.Diagnostics;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;

namespace Core.Tests
{
	/// <summary>
	/// Core's attendant service, started once from a fresh install tree, with a client channel in
	/// this process.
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
			if (ChannelServices.GetChannel("tcp") == null)
			{
				ChannelServices.RegisterChannel(new TcpChannel(0), false);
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
