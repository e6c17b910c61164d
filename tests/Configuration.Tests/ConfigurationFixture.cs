using System;
using System.IO;
using System.Security.Cryptography;
using BradaTro.CS;
using BradaTro.Utilities;
using Microsoft.Win32;

namespace Configuration.Tests
{
	/// <summary>
	/// The configuration service of this test process: a password key in the (Mono, file-backed)
	/// registry under the key named by registrykey.ini, and a CSCoordinator initialised from a copy
	/// of the shipped BradaTroSettings.xml. Created before any other CSCoordinator, so it is the
	/// instance that CSCoordinator.CreateInstance and the client caches use.
	/// </summary>
	public class ConfigurationFixture : IDisposable
	{
		private static readonly System.Collections.Generic.List<string> dataDirs = new System.Collections.Generic.List<string>();

		public const string ProductKey = @"SOFTWARE\LANDETRO\ConfigurationTests";

		public byte[] Key { get; private set; }
		public string DataDir { get; private set; }
		public CSCoordinator Coordinator { get; private set; }

		public ConfigurationFixture()
		{
			// registrykey.ini and the cache folder (TempPath "cscache") are looked up relative to
			// the working directory.
			Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
			Directory.CreateDirectory("cscache");

			Key = new byte[16];
			using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
			{
				rng.GetBytes(Key);
			}
			using (LANDETRORegistry registry = new LANDETRORegistry("registrykey.ini"))
			{
				registry.SetBinaryVal("Config", "SecurityKey", Key);
			}

			DataDir = NewDataDir();
			Coordinator = new CSCoordinator();
			Coordinator.Init(DataDir);
		}

		/// <summary>
		/// A fresh folder holding a copy of the shipped settings file.
		/// </summary>
		public static string NewDataDir()
		{
			string dir = Path.Combine(Path.GetTempPath(), "cs-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			lock (dataDirs)
				dataDirs.Add(dir);
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BradaTroSettings.xml"),
				Path.Combine(dir, "BradaTroSettings.xml"));
			return dir;
		}

		public void Dispose()
		{
			try
			{
				Registry.LocalMachine.DeleteSubKeyTree(ProductKey);
			}
			catch (ArgumentException)
			{
			}
			lock (dataDirs)
			{
				foreach (string dir in dataDirs)
					Directory.Delete(dir, true);
			}
		}
	}

	[Xunit.CollectionDefinition("CS")]
	public class ConfigurationCollection : Xunit.ICollectionFixture<ConfigurationFixture>
	{
	}
}
