using System;
using System.IO;
using BradaTro.Ada.Security;
using Store.Management;
using Tests.Shared;

namespace StoreManagement.Tests
{
	/// <summary>
	/// A configuration folder holding the shipped ManagementSettings.xml (its provider assembly
	/// given by full path, as Assembly.LoadFrom needs it) and FBArchiveSchema.xml, plus a folder
	/// for the store databases. Firebird runs embedded (libfbembed.so, see the README).
	/// </summary>
	public sealed class FirebirdStoreFixture : IDisposable
	{
		public const string AppId = "LANDETRO.MAR";

		public string ConfigDir { get; private set; }
		public string DataDir { get; private set; }

		public FirebirdStoreFixture()
		{
			string root = Path.Combine(Path.GetTempPath(), "storemgmt-" + Guid.NewGuid().ToString("N"));
			ConfigDir = Path.Combine(root, "Data");
			DataDir = Path.Combine(root, "Stores");
			Directory.CreateDirectory(ConfigDir);
			Directory.CreateDirectory(DataDir);

			string bin = Path.GetDirectoryName(typeof(ManagementHelper).Assembly.Location);
			string settings = File.ReadAllText(Path.Combine(bin, "ManagementSettings.xml"));
			settings = settings.Replace("<AssemblyName>Store.Management.dll</AssemblyName>",
				"<AssemblyName>" + typeof(ManagementHelper).Assembly.Location + "</AssemblyName>");
			File.WriteAllText(Path.Combine(ConfigDir, "ManagementSettings.xml"), settings);
			File.Copy(Path.Combine(bin, "FBArchiveSchema.xml"), Path.Combine(ConfigDir, "FBArchiveSchema.xml"));

			// Store.Dal's Firebird provider (behind the file-system store) reads SettingsDir.
			TestDomain.KeepAppSettings();
			Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
			Authentication();

			// The embedded engine of this process keeps its lock files apart from other processes
			// on the machine (default /tmp/firebird), so that an engine stuck elsewhere cannot hold
			// this one up; each store file is opened by this process only. The folder outlives the
			// fixtures, as the engine keeps using it until the process ends.
			if (Environment.GetEnvironmentVariable("FIREBIRD_LOCK") == null)
			{
				string locks = Path.Combine(Path.GetTempPath(), "storemgmt-fblock-" + System.Diagnostics.Process.GetCurrentProcess().Id);
				Directory.CreateDirectory(locks);
				Environment.SetEnvironmentVariable("FIREBIRD_LOCK", locks);
			}
		}

		/// <summary>
		/// The store connection string (Store.Dal Config XML) of a Firebird database file.
		/// </summary>
		public static string Connection(string file)
		{
			return "<Config xmlns=\"http://www.landetro.com/bradatro\"><SqlDatabase><File>" + file +
				"</File><Login>SYSDBA</Login><Password>masterkey</Password></SqlDatabase></Config>";
		}

		/// <summary>
		/// The connection string of a file-system store: binaries under binPath, metadata in a
		/// Firebird database file.
		/// </summary>
		public static string FileSystemConnection(string file, string binPath)
		{
			return "<Config xmlns=\"http://www.landetro.com/bradatro\"><SqlDatabase><File>" + file +
				"</File><Login>SYSDBA</Login><Password>masterkey</Password></SqlDatabase><FileSystem><BinPath>" + binPath +
				"</BinPath><AuthenticationType>WindowsProcess</AuthenticationType></FileSystem></Config>";
		}

		private static AdaAuthentication authentication;

		/// <summary>
		/// The authentication component of this process (UpdateTokens hashes through it) over the
		/// configuration service's shipped settings and the directory stand-in; made once, by the
		/// first fixture, as its Init sets the domain's thread principal, which Mono refuses once
		/// any thread has read its principal.
		/// </summary>
		public AdaAuthentication Authentication()
		{
			lock (typeof(FirebirdStoreFixture))
			{
				if (authentication == null)
				{
					File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BradaTroSettings.xml"), Path.Combine(ConfigDir, "BradaTroSettings.xml"));
					new BradaTro.CS.CSCoordinator().Init(ConfigDir);
					authentication = new AdaAuthentication();
					authentication.Init(ConfigDir);
				}
				return authentication;
			}
		}

		public string NewStoreFile()
		{
			return Path.Combine(DataDir, Guid.NewGuid().ToString("N") + ".fdb");
		}

		public static SchemaDetails NewDetails()
		{
			return new SchemaDetails(MessageType.Eml, DatabaseType.FireBird, DatabaseType.None);
		}

		public void Dispose()
		{
			try { Directory.Delete(Path.GetDirectoryName(ConfigDir), true); } catch (IOException) { }
		}
	}
}
