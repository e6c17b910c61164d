using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml;
using BradaTro.CS;
using Xunit;

namespace Configuration.Tests
{
	[Collection("CS")]
	public class DatabaseTests
	{
		private static T RoundTrip<T>(T value)
		{
			using (MemoryStream ms = new MemoryStream())
			{
				BinaryFormatter bf = new BinaryFormatter();
				bf.Serialize(ms, value);
				ms.Position = 0;
				return (T)bf.Deserialize(ms);
			}
		}

		[Fact]
		public void CopiedAndRemotedStoresKeepTheirMessageType()
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<Config><Path>/var/archive/im</Path></Config>");
			Database im = new Database();
			im.Guid = "3c0e7a55-4a0b-4e0b-8d4c-7b1f1d9e0001";
			im.DatabaseType = DatabaseType.FS;
			im.MessageType = MessageType.IM;
			im.ConfigArchive = doc.DocumentElement;

			Assert.Equal(MessageType.IM, new Database(im).MessageType);
			Database remoted = RoundTrip(im);
			Assert.Equal(MessageType.IM, remoted.MessageType);
			Assert.Equal("/var/archive/im", remoted.ConfigArchive.InnerText);

			CSDatabases store = new CSDatabases();
			store.Databases = new Database[] { im };
			Assert.Equal(MessageType.IM, new CSDatabases(store).Databases[0].MessageType);
		}

		[Fact]
		public void PoolAndAuditDatabasesKeepTheirOwnSettingsWhenRemoted()
		{
			PoolDatabase pool = new PoolDatabase();
			pool.Guid = "3c0e7a55-4a0b-4e0b-8d4c-7b1f1d9e0002";
			pool.Priority = 2;
			pool.MessageType = MessageType.IM;
			PoolDatabase pool2 = RoundTrip(pool);
			Assert.Equal(2, pool2.Priority);
			Assert.Equal(MessageType.IM, pool2.MessageType);

			AuditDatabase audit = new AuditDatabase();
			audit.Enabled = true;
			audit.TracePath = "/var/audit";
			AuditDatabase audit2 = AuditDatabase.LoadXml(AuditDatabase.SaveXml(RoundTrip(audit)));
			Assert.True(audit2.Enabled);
			Assert.Equal("/var/audit", audit2.TracePath);
			Assert.Equal(MessageType.Audit, audit2.MessageType);
		}

		[Fact]
		public void LocationWithoutConfigIsRemoted()
		{
			// The data sources wizard starts a location with no config yet.
			Location location = new Location();
			location.Active = true;
			location.Type = LocationType.ExOleDb;
			location.DatasourceName = "MAIL02";

			Location remoted = RoundTrip(location);
			Assert.Null(remoted.Config);
			Assert.Equal("MAIL02", remoted.DatasourceName);
			Assert.Equal(LocationType.ExOleDb, remoted.Type);
		}
	}
}
