using System;
using System.IO;
using BradaTro.Ada.Elements;
using BradaTro.Ada.Security;
using BradaTro.CS;

namespace Ada.Tests
{
	/// <summary>
	/// The configuration service (in this process, from a copy of the shipped settings, with a
	/// full access group, a managed group, a remapped user and a shared mailbox added) and the
	/// authentication component over the sample directory of the Active Directory stand-in.
	/// </summary>
	public class AdaFixture : IDisposable
	{
		public const string Alice = "0d2a5b7e-1c3f-4e6a-9b8d-000000000003";
		public const string Bob = "0d2a5b7e-1c3f-4e6a-9b8d-000000000004";
		public const string Carol = "0d2a5b7e-1c3f-4e6a-9b8d-000000000005";
		public const string Admin = "0d2a5b7e-1c3f-4e6a-9b8d-000000000002";
		public const string Sales = "0d2a5b7e-1c3f-4e6a-9b8d-100000000002";
		public const string Compliance = "0d2a5b7e-1c3f-4e6a-9b8d-100000000004";
		public const string DeletedUser = "0d2a5b7e-1c3f-4e6a-9b8d-0000000000ff";

		public string DataDir { get; private set; }
		public CSCoordinator Configuration { get; private set; }
		public AdaAuthentication Authentication { get; private set; }

		public AdaFixture()
		{
			DataDir = Path.Combine(Path.GetTempPath(), "ada-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(DataDir);
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BradaTroSettings.xml"),
				Path.Combine(DataDir, "BradaTroSettings.xml"));
			Configuration = new CSCoordinator();
			Configuration.Init(DataDir);

			CSSecurity security = new CSSecurity(Configuration.Security);
			security.FullAccessGroup = Compliance;
			ManagedGroup managed = new ManagedGroup();
			managed.Manager = Alice;
			managed.Group = Sales;
			security.AccessGroups = new ManagedGroup[] { managed };
			UserMapper map = new UserMapper();
			map.OriginalUser = new SimpleUser(DeletedUser, "LANDETRO\\leaver");
			map.NewUsers = new string[] { Bob };
			security.UsersMap = new UserMapper[] { map };
			Configuration.Security = security;

			Authentication = new AdaAuthentication();
			Authentication.Init(DataDir);
		}

		public void Dispose()
		{
			Directory.Delete(DataDir, true);
		}
	}

	[Xunit.CollectionDefinition("Ada")]
	public class AdaCollection : Xunit.ICollectionFixture<AdaFixture>
	{
	}
}
