using System;
using System.IO;
using Store.Management;
using Xunit;
using StoreManagementObject = BradaTro.Store.Management;

namespace Core.Tests
{
	[Collection("Core")]
	public class StoreManagementTests
	{
		private readonly CoreServiceFixture core;

		public StoreManagementTests(CoreServiceFixture core)
		{
			this.core = core;
		}

		/// <summary>
		/// The administrator's new-store wizard: the Store component creates a Firebird archive store
		/// from the shipped schema, verifies it and measures it.
		/// </summary>
		[Fact]
		public void StoreComponentCreatesAndVerifiesAFirebirdStore()
		{
			StoreManagementObject management = core.StoreManagement();
			string connection = core.NewFirebirdStoreConnection();
			SchemaDetails details = new SchemaDetails(MessageType.Eml, DatabaseType.FireBird, DatabaseType.None);

			Assert.True(management.CheckConnection(connection, details));
			Assert.True(management.GetSchemaType(connection, ref details));
			Assert.Equal(SchemaTypes.New, details.SchemaType);
			Assert.True(management.CreateSchema(connection, ref details));
			Assert.True(management.VerifySchema(connection, ref details, false));
			Assert.True(management.GetSchemaType(connection, ref details));
			Assert.Equal(SchemaTypes.Current, details.SchemaType);
			Assert.Equal(0, management.GetDbStats(connection, details).MessagesCount);
		}
	}
}
