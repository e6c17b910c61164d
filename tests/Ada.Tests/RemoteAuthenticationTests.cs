using System;
using System.Collections;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using BradaTro.Ada.Security;
using Xunit;

namespace Ada.Tests
{
	[Collection("AdaRemote")]
	public class RemoteAuthenticationTests
	{
		private readonly AdaAuthentication remote;
		private readonly RemoteHostFixture host;

		public RemoteAuthenticationTests(RemoteHostFixture host)
		{
			lock (typeof(RemoteAuthenticationTests))
			{
				if (ChannelServices.GetChannel("ada-client") == null)
				{
					// Every call of this client goes through AdaClientSink, as the components'
					// configurations set it up with <clientProviders>.
					IClientChannelSinkProvider client = new AdaClientSinkProvider(null, null);
					client.Next = new BinaryClientFormatterSinkProvider();
					Hashtable properties = new Hashtable();
					properties["name"] = "ada-client";
					ChannelServices.RegisterChannel(new TcpClientChannel(properties, client), false);
				}
			}
			this.host = host;
			remote = (AdaAuthentication)Activator.GetObject(typeof(AdaAuthentication), host.Url("ADA"));
		}

		[Fact]
		public void CallerIdentityTravelsToTheServerAndIsAuthenticatedThere()
		{
			using (new AdaCallContext(new AdaFormsIdentity("alice", "Alice#2026")))
			{
				AdaPrincipal principal = remote.Authenticate();

				Assert.Equal(@"LANDETRO\alice", principal.Identity.Name);
				Assert.True(principal.IsInRole("User"));
				Assert.False(principal.IsInRole("System"));
			}
		}

		[Fact]
		public void ForwardedIdentityWithAWrongPasswordIsRefused()
		{
			using (new AdaCallContext(new AdaFormsIdentity("alice", "guess")))
			{
				BradaTro.Exceptions.AdaException refused =
					Assert.Throws<BradaTro.Exceptions.AdaException>(() => remote.Authenticate());
				Assert.Equal((int)BradaTro.Exceptions.AdaError.AuthenticationFailed, refused.EventID);
			}
		}

		[Fact]
		public void WithoutACallerTheServiceAccountOfTheProcessIsForwarded()
		{
			AdaPrincipal principal = remote.Authenticate();

			Assert.Equal(Environment.UserName, principal.Identity.Name);
			Assert.True(principal.IsInRole("System"));
			Assert.True(principal.IsInRole("CoreService"));
		}

		[Fact]
		public void StoreConnectionSettingsReachOnlyServicesAndAdministrators()
		{
			BradaTro.CS.CSCoordinator cs = (BradaTro.CS.CSCoordinator)Activator.GetObject(typeof(BradaTro.CS.CSCoordinator), host.Url("CS"));
			System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
			doc.LoadXml("<Config><Path>/var/archive</Path></Config>");
			BradaTro.CS.Database db = new BradaTro.CS.Database();
			db.Guid = "7e1f2a3b-0000-4000-8000-000000000001";
			db.DatabaseType = BradaTro.CS.DatabaseType.FS;
			db.ConfigArchive = doc.DocumentElement;
			BradaTro.CS.CSDatabases store = new BradaTro.CS.CSDatabases();
			store.Databases = new BradaTro.CS.Database[] { db };
			cs.Store = store;

			Assert.Equal("/var/archive", cs.Store.Databases[0].ConfigArchive.InnerText);
			using (new AdaCallContext(new AdaFormsIdentity("alice", "Alice#2026")))
			{
				BradaTro.CS.Database seen = cs.Store.Databases[0];
				Assert.Equal(db.Guid, seen.Guid);
				Assert.Null(seen.ConfigArchive);
			}
		}
	}
}
