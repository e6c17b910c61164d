using System;
using System.IO;
using FirebirdSql.Data.FirebirdClient;
using Store.Management;

namespace WinTools.Tests
{
	/// <summary>
	/// A Firebird archive store made by Store.Management (the shipped FBArchiveSchema.xml), with
	/// messages added through the store's own procedures and no hashes. Firebird runs embedded
	/// (libfbembed.so must resolve to Firebird's client library, see the README).
	/// </summary>
	public sealed class FirebirdStore : IDisposable
	{
		public string File { get; private set; }
		private readonly string root;

		public FirebirdStore()
		{
			root = Path.Combine(Path.GetTempPath(), "hashgen-" + Guid.NewGuid().ToString("N"));
			string configDir = Path.Combine(root, "Data");
			Directory.CreateDirectory(configDir);
			string bin = Path.GetDirectoryName(typeof(ManagementHelper).Assembly.Location);
			string settings = System.IO.File.ReadAllText(Path.Combine(bin, "ManagementSettings.xml"));
			settings = settings.Replace("<AssemblyName>Store.Management.dll</AssemblyName>",
				"<AssemblyName>" + typeof(ManagementHelper).Assembly.Location + "</AssemblyName>");
			System.IO.File.WriteAllText(Path.Combine(configDir, "ManagementSettings.xml"), settings);
			System.IO.File.Copy(Path.Combine(bin, "FBArchiveSchema.xml"), Path.Combine(configDir, "FBArchiveSchema.xml"));

			File = Path.Combine(root, "store.fdb");
			string conn = "<Config xmlns=\"http://www.landetro.com/bradatro\"><SqlDatabase><File>" + File +
				"</File><Login>SYSDBA</Login><Password>masterkey</Password></SqlDatabase></Config>";
			ManagementHelper helper = new ManagementHelper(configDir, "LANDETRO.MAR");
			SchemaDetails details = new SchemaDetails(MessageType.Eml, DatabaseType.FireBird, DatabaseType.None);
			if (!helper.CheckConnection(conn, details))
				throw new InvalidOperationException("cannot reach the store file");
			helper.GetSchemaDetails(conn, ref details);
			if (!helper.CreateSchema(conn, ref details))
				throw new InvalidOperationException("store not created");
		}

		/// <summary>
		/// The connection string the HashGenerator wizard builds for a store file.
		/// </summary>
		public string ConnectionString
		{
			get { return string.Format("User=SYSDBA;Password=masterkey;Database={0};ServerType=1;Pooling=false", File); }
		}

		/// <summary>
		/// Adds messages i = 1..count, each sent by sender{i}@example.com, through ADDEMAILMESSAGE
		/// and ADDEMAILADDRESS.
		/// </summary>
		public void AddMessages(int count)
		{
			using (FbConnection fb = new FbConnection(ConnectionString))
			{
				fb.Open();
				using (FbTransaction tx = fb.BeginTransaction())
				{
					for (int i = 1; i <= count; i++)
					{
						int id;
						using (FbCommand cmd = new FbCommand(
							"SELECT ID FROM ADDEMAILMESSAGE(0, '', @DT, @RDT, 1, 100, @SUBJ, 0, 'N', 'N', 'to@example.com', NULL, @MID, @SUBJ)", fb, tx))
						{
							cmd.Parameters.Add("@DT", FbDbType.TimeStamp).Value = new DateTime(2024, 1, 1, 10, 0, 0).AddMinutes(i);
							cmd.Parameters.Add("@RDT", FbDbType.TimeStamp).Value = new DateTime(2024, 1, 1, 10, 0, 5).AddMinutes(i);
							cmd.Parameters.Add("@SUBJ", FbDbType.VarChar, 255).Value = "Subject " + i;
							cmd.Parameters.Add("@MID", FbDbType.VarChar, 255).Value = "<" + i + "@example.com>";
							id = Convert.ToInt32(cmd.ExecuteScalar());
						}
						using (FbCommand cmd = new FbCommand("EXECUTE PROCEDURE ADDEMAILADDRESS(@ID, @EMAIL, 0, @NAME)", fb, tx))
						{
							cmd.Parameters.Add("@ID", FbDbType.Integer).Value = id;
							cmd.Parameters.Add("@EMAIL", FbDbType.VarChar, 255).Value = "sender" + i + "@example.com";
							cmd.Parameters.Add("@NAME", FbDbType.VarChar, 255).Value = "Sender " + i;
							cmd.ExecuteNonQuery();
						}
					}
					tx.Commit();
				}
			}
		}

		public int Scalar(string sql)
		{
			using (FbConnection fb = new FbConnection(ConnectionString))
			{
				fb.Open();
				using (FbCommand cmd = new FbCommand(sql, fb))
				{
					return Convert.ToInt32(cmd.ExecuteScalar());
				}
			}
		}

		public void Dispose()
		{
			FbConnection.ClearAllPools();
			try { Directory.Delete(root, true); } catch (IOException) { }
		}
	}
}
