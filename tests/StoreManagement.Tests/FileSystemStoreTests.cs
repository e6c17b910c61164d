using System;
using System.IO;
using BradaTro.Exceptions;
using Store.Management;
using Xunit;

namespace StoreManagement.Tests
{
	/// <summary>
	/// A file-system store: binaries in a folder, metadata in a Firebird database with the same
	/// archive schema; the database guid is kept beside the binaries in Binary/dbGuid.txt.
	/// </summary>
	public class FileSystemStoreTests : IClassFixture<FirebirdStoreFixture>
	{
		private readonly FirebirdStoreFixture fixture;
		private readonly ManagementHelper helper;

		public FileSystemStoreTests(FirebirdStoreFixture fixture)
		{
			this.fixture = fixture;
			this.helper = new ManagementHelper(fixture.ConfigDir, FirebirdStoreFixture.AppId);
		}

		private static SchemaDetails NewDetails()
		{
			return new SchemaDetails(MessageType.Eml, DatabaseType.FS, DatabaseType.FireBird);
		}

		[Fact]
		public void FileSystemStoreIsCreatedOnceAndVerifies()
		{
			string bin = Path.Combine(fixture.DataDir, "fs-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(bin, "Binary"));
			string conn = FirebirdStoreFixture.FileSystemConnection(fixture.NewStoreFile(), bin);

			Assert.True(helper.CheckConnection(conn, NewDetails()));
			SchemaDetails details = NewDetails();
			helper.GetSchemaDetails(conn, ref details);
			Assert.Equal(SchemaTypes.New, details.SchemaType);
			Assert.True(helper.CreateSchema(conn, ref details));
			Assert.Equal(details.DbGuid, File.ReadAllLines(Path.Combine(bin, "Binary", "dbGuid.txt"))[0]);

			Assert.True(helper.VerifySchema(conn, ref details, false));

			// The binaries folder is bound to its metadata database: a second creation is refused.
			ManagementException ex = Assert.Throws<ManagementException>(() => helper.CreateSchema(conn, ref details));
			Assert.Equal((int)ManagementError.IncorrectBinaryGuid, ex.EventID);
		}
	}
}
