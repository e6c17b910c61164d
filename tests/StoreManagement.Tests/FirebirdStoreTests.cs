using System;
using System.IO;
using System.Security.Principal;
using System.Threading;
using BradaTro.Ada.Security;
using BradaTro.Exceptions;
using FirebirdSql.Data.FirebirdClient;
using Store.Management;
using Xunit;

namespace StoreManagement.Tests
{
	public class FirebirdStoreTests : IClassFixture<FirebirdStoreFixture>
	{
		private readonly FirebirdStoreFixture fixture;
		private readonly ManagementHelper helper;

		public FirebirdStoreTests(FirebirdStoreFixture fixture)
		{
			this.fixture = fixture;
			this.helper = new ManagementHelper(fixture.ConfigDir, FirebirdStoreFixture.AppId);
		}

		private string CreateStore(out SchemaDetails details)
		{
			string conn = FirebirdStoreFixture.Connection(fixture.NewStoreFile());
			details = FirebirdStoreFixture.NewDetails();
			Assert.True(helper.CheckConnection(conn, details));
			helper.GetSchemaDetails(conn, ref details);
			Assert.Equal(SchemaTypes.New, details.SchemaType);
			Assert.True(helper.CreateSchema(conn, ref details));
			return conn;
		}

		/// <summary>
		/// Opens the store's database directly, to damage it the way a test needs.
		/// </summary>
		private static object Execute(string conn, string sql)
		{
			string file = conn.Substring(conn.IndexOf("<File>") + 6);
			FbConnectionStringBuilder b = new FbConnectionStringBuilder();
			b.Database = file.Substring(0, file.IndexOf("</File>"));
			b.UserID = "SYSDBA";
			b.Password = "masterkey";
			b.ServerType = FbServerType.Embedded;
			b.Pooling = false;
			using (FbConnection fb = new FbConnection(b.ConnectionString))
			{
				fb.Open();
				using (FbCommand cmd = new FbCommand(sql, fb)) return cmd.ExecuteScalar();
			}
		}

		[Fact]
		public void VerifyFailsWhenAProcedureIsMissing()
		{
			SchemaDetails details;
			string conn = CreateStore(out details);
			Execute(conn, "DROP PROCEDURE GETRANDOMIDS");

			Assert.False(helper.VerifySchema(conn, ref details, false));
		}

		[Fact]
		public void OlderStoreVersionIsReadOnly()
		{
			SchemaDetails details;
			string conn = CreateStore(out details);
			Execute(conn, "UPDATE DBVERSION SET VERSION = '0'");

			details = FirebirdStoreFixture.NewDetails();
			helper.GetSchemaDetails(conn, ref details);
			Assert.False(helper.CheckVersion(conn, details));
			Assert.True(helper.GetSchemaType(conn, ref details));
			Assert.Equal(SchemaTypes.ReadOnly, details.SchemaType);
		}

		[Fact]
		public void DeletedSchemaLeavesAnEmptyStore()
		{
			SchemaDetails details;
			string conn = CreateStore(out details);
			Assert.True(helper.DeleteSchema(conn, details));

			details = FirebirdStoreFixture.NewDetails();
			helper.GetSchemaDetails(conn, ref details);
			Assert.Equal(SchemaTypes.New, details.SchemaType);
			Assert.Equal(-1, details.DbVersion);
		}

		[Fact]
		public void UpdateTokensRehashesEveryUserAndFullAccess()
		{
			AdaAuthentication ada = fixture.Authentication();
			SchemaDetails details;
			string conn = CreateStore(out details);
			Execute(conn, "INSERT INTO USERS (ID, NAME, HASH) VALUES (1, 'alice', 'stale')");
			Execute(conn, "INSERT INTO USERS (ID, NAME, HASH) VALUES (2, 'bob', NULL)");

			IPrincipal previous = Thread.CurrentPrincipal;
			Thread.CurrentPrincipal = new GenericPrincipal(new GenericIdentity("admin"), new string[] { "System", "Administrator", "FullAccess" });
			try
			{
				Assert.True(helper.UpdateTokens(conn, details));
				Assert.Equal(((long)ada.HashString("alice")).ToString(), Execute(conn, "SELECT HASH FROM USERS WHERE ID = 1"));
				Assert.Equal(((long)ada.HashString("bob")).ToString(), Execute(conn, "SELECT HASH FROM USERS WHERE ID = 2"));
				Assert.Equal(((long)ada.FullAccessToken).ToString(), Execute(conn, "SELECT HASH FROM USERS WHERE ID = 0 AND NAME = 'FULLACCESS'"));
			}
			finally
			{
				Thread.CurrentPrincipal = previous;
			}
		}

		[Fact]
		public void UnreachableStoreIsReported()
		{
			string conn = FirebirdStoreFixture.Connection(Path.Combine(fixture.DataDir, "missing-folder", "store.fdb"));
			ManagementException ex = Assert.Throws<ManagementException>(
				() => helper.CheckConnection(conn, FirebirdStoreFixture.NewDetails()));
			Assert.NotNull(ex.InnerException);
		}

		[Fact]
		public void FileThatIsNotADatabaseIsRejected()
		{
			string file = fixture.NewStoreFile();
			File.WriteAllText(file, "not a database");
			Assert.Throws<ManagementException>(
				() => helper.CheckConnection(FirebirdStoreFixture.Connection(file), FirebirdStoreFixture.NewDetails()));
		}

		[Fact]
		public void MalformedConnectionIsAConnectionFailure()
		{
			ManagementException ex = Assert.Throws<ManagementException>(
				() => helper.GetDbStats("<Config", FirebirdStoreFixture.NewDetails()));
			Assert.Equal((int)ManagementError.ConnectionFailed, ex.EventID);
		}
	}
}
