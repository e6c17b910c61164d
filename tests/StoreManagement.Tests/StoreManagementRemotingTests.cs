using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Security.Principal;
using System.Threading;
using Tests.Shared;
using Xunit;
using StoreManagementObject = BradaTro.Store.Management;

namespace StoreManagement.Tests
{
	/// <summary>
	/// BradaTro.Store.Management published at tcp://127.0.0.1:port/StoreManagement, as the Store
	/// remoting host publishes it, and called through a remoting proxy.
	/// </summary>
	public class StoreManagementRemotingTests : IClassFixture<FirebirdStoreFixture>
	{
		private readonly FirebirdStoreFixture fixture;

		public StoreManagementRemotingTests(FirebirdStoreFixture fixture)
		{
			this.fixture = fixture;
		}

		private void WithProxy(Action<StoreManagementObject> test)
		{
			StoreManagementObject management = new StoreManagementObject();
			management.Init(fixture.ConfigDir);
			int port;
			TcpChannel channel = LoopbackRemoting.Register("storemanagement-test", out port);
			IPrincipal previous = Thread.CurrentPrincipal;
			try
			{
				RemotingServices.Marshal(management, "StoreManagement");
				Thread.CurrentPrincipal = new GenericPrincipal(new GenericIdentity("admin"), new string[] { "Administrator", "System" });
				test((StoreManagementObject)Activator.GetObject(typeof(StoreManagementObject),
					string.Format("tcp://127.0.0.1:{0}/StoreManagement", port)));
			}
			finally
			{
				Thread.CurrentPrincipal = previous;
				RemotingServices.Disconnect(management);
				ChannelServices.UnregisterChannel(channel);
			}
		}

		[Fact]
		public void StorePathsAreCreatedAndBrowsable()
		{
			WithProxy(delegate(StoreManagementObject proxy)
			{
				string store = Path.Combine(fixture.DataDir, "fs-" + Guid.NewGuid().ToString("N"));
				Assert.True(proxy.VerifyBinPath(store, null, null, false, Guid.NewGuid().ToString()));
				Dictionary<string, string[]> listing = proxy.GetFolders(store, true);
				Assert.Equal(new string[] { "Binary" }, listing["Folders"]);
				Assert.Empty(listing["Files"]);
				Assert.NotEmpty(proxy.GetDrives());

				string meta = Path.Combine(fixture.DataDir, "meta-" + Guid.NewGuid().ToString("N"), "store.fdb");
				Assert.True(proxy.VerifyMetaPath(meta));
				Assert.True(Directory.Exists(Path.GetDirectoryName(meta)));
			});
		}
	}
}
