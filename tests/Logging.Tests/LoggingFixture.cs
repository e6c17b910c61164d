using System;
using System.IO;
using BradaTro.CS;
using BradaTro.Licensing;
using BradaTro.Utilities;
using Microsoft.Win32;

namespace Logging.Tests
{
	/// <summary>
	/// What the plug-ins need in this test process: the product's registry key (named by registrykey.ini)
	/// with the product ID, the configuration service (CSCoordinator) initialised from a copy of the
	/// shipped BradaTroSettings.xml, created before any client cache, and the licence service
	/// (RCInformation) the plug-ins ask; with the refusing licence stand-in it reports Expired.
	/// </summary>
	public class LoggingFixture : IDisposable
	{
		public const string ProductKey = @"SOFTWARE\LANDETRO\LoggingTests";
		public const int ProductId = 601;

		public string DataDir { get; private set; }
		public CSCoordinator Coordinator { get; private set; }
		public RCInformation Licence { get; private set; }

		public LoggingFixture()
		{
			// registrykey.ini, the cache, envelope and pickup folders are relative to the working directory.
			Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
			Directory.CreateDirectory("cscache");
			using (LANDETRORegistry registry = new LANDETRORegistry("registrykey.ini"))
			{
				registry.SetIntVal("Attendant", "Param2", ProductId);
			}

			DataDir = Path.Combine(Path.GetTempPath(), "logging-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(DataDir);
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BradaTroSettings.xml"),
				Path.Combine(DataDir, "BradaTroSettings.xml"));
			Coordinator = new CSCoordinator();
			Coordinator.Init(DataDir);

			// The first instance is the one RCInformation.CreateInstance hands to the plug-ins.
			Licence = new RCInformation();
			Licence.Init(DataDir);
		}

		public void Dispose()
		{
			Licence.UnInit();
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

	[Xunit.CollectionDefinition("Licensed")]
	public class LicensedCollection : Xunit.ICollectionFixture<LoggingFixture>
	{
	}
}
