using System;
using System.IO;
using System.Xml;
using BradaTro.CS;
using FirebirdSql.Data.FirebirdClient;

namespace Tests.Shared
{
	/// <summary>
	/// Firebird store databases of the store components' test fixtures (SYSDBA/masterkey), opened
	/// by the embedded engine of the test process as the stores are, and their registration with
	/// the configuration service.
	/// </summary>
	internal static class FirebirdTestStore
	{
		/// <summary>
		/// A store connection (Store.Dal Config XML) of a database file, with the binaries folder of
		/// a file-system store when binPath is given.
		/// </summary>
		public static string Config(string file, string binPath = null)
		{
			string fileSystem = binPath == null ? "" :
				"<FileSystem><BinPath>" + binPath + "</BinPath><AuthenticationType>WindowsProcess</AuthenticationType></FileSystem>";
			return "<Config xmlns=\"http://www.landetro.com/bradatro\"><SqlDatabase><AuthenticationType>SqlServer</AuthenticationType>"
				+ "<File>" + file + "</File><Login>SYSDBA</Login><Password>masterkey</Password></SqlDatabase>" + fileSystem + "</Config>";
		}

		public static string ConnectionString(string file)
		{
			FbConnectionStringBuilder builder = new FbConnectionStringBuilder();
			builder.ServerType = FbServerType.Embedded;
			builder.Database = file;
			builder.UserID = "SYSDBA";
			builder.Password = "masterkey";
			builder.Pooling = false;
			return builder.ConnectionString;
		}

		/// <summary>
		/// Creates the database and runs every statement of Store.Management's schema file (copied
		/// to the test folder) in document order (generators, tables, keys, triggers, procedures),
		/// as Store.Management does.
		/// </summary>
		public static void CreateDatabase(string file)
		{
			FbConnection.CreateDatabase(ConnectionString(file));
			XmlDocument schema = new XmlDocument();
			schema.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FBArchiveSchema.xml"));
			using (FbConnection connection = new FbConnection(ConnectionString(file)))
			{
				connection.Open();
				foreach (XmlNode sql in schema.SelectNodes("//SQL"))
				{
					using (FbCommand command = new FbCommand(sql.InnerText, connection))
					{
						command.ExecuteNonQuery();
					}
				}
			}
		}

		/// <summary>
		/// A visible Firebird-metadata store of e-mail messages with the given connection (Config
		/// XML) for archiving and browsing, if any.
		/// </summary>
		public static Database Register(string guid, DatabaseType type, string config)
		{
			Database db = new Database();
			db.Guid = guid;
			db.DatabaseType = type;
			db.MetaEngine = MetaDbEngine.FireBird;
			db.MessageType = MessageType.Eml;
			db.Visible = true;
			if (config != null)
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(config);
				db.ConfigArchive = doc.DocumentElement;
				db.ConfigBrowse = doc.DocumentElement;
			}
			return db;
		}

		/// <summary>
		/// Puts the databases into the configuration service's store section; the one of activeGuid (if
		/// given) becomes the active store of e-mail messages as databases.aspx makes it: the section's
		/// entry for e-mail messages (as shipped) is repointed and the section saved.
		/// </summary>
		public static void SetStores(CSCoordinator configuration, string activeGuid, params Database[] databases)
		{
			CSDatabases store = configuration.Store;
			store.Databases = databases;
			if (activeGuid != null)
				Array.Find(store.ActiveDatabases, a => a.MessageType == MessageType.Eml).DatabaseGuid = activeGuid;
			configuration.Store = store;
		}
	}
}
