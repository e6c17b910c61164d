using System;
using System.IO;
using BradaTro.CS;
using BradaTro.Utilities;
using Microsoft.Win32;

namespace LicensingService.Tests
{
	/// <summary>
	/// What the licence service needs in this test process: the product's registry key (named by
	/// registrykey.ini) with the product ID under Attendant\Param2 and no configuration password
	/// key, and the configuration service (CSCoordinator) initialised from a copy of the shipped
	/// BradaTroSettings.xml, created before any other so the client caches use it.
	/// </summary>
	public class LicensingFixture : IDisposable
	{
		public const string ProductKey = @"SOFTWARE\LANDETRO\LicensingServiceTests";
		public const int ProductId = 601;

		public string DataDir { get; private set; }
		public CSCoordinator Coordinator { get; private set; }

		public LicensingFixture()
		{
			// registrykey.ini, the cache folder and the pickup folder are relative to the working directory.
			Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
			Directory.CreateDirectory("cscache");
			SetProductId();

			DataDir = Path.Combine(Path.GetTempPath(), "licensing-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(DataDir);
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BradaTroSettings.xml"),
				Path.Combine(DataDir, "BradaTroSettings.xml"));
			Coordinator = new CSCoordinator();
			Coordinator.Init(DataDir);
			shippedKey = Coordinator.Licensing.Key;
		}

		private readonly string shippedKey;

		public static void SetProductId()
		{
			using (LANDETRORegistry registry = new LANDETRORegistry("registrykey.ini"))
			{
				registry.SetIntVal("Attendant", "Param2", ProductId);
			}
		}

		/// <summary>
		/// Writes the licence key (the shipped one when key is null) into the configuration, with both
		/// reminder stamps cleared.
		/// </summary>
		public void SetKey(string key)
		{
			CSLicensing licensing = new CSLicensing(Coordinator.Licensing);
			licensing.Key = key ?? shippedKey;
			licensing.EvalSent = new DateTime(0);
			licensing.EvalExpiredSent = new DateTime(0);
			Coordinator.Licensing = licensing;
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
			Directory.Delete(DataDir, true);
		}
	}

	[Xunit.CollectionDefinition("Licensing")]
	public class LicensingCollection : Xunit.ICollectionFixture<LicensingFixture>
	{
	}
}
