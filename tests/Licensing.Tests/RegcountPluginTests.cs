using System;
using System.IO;
using ML.Svc.Host;
using Xunit;

namespace Licensing.Tests
{
	/// <summary>
	/// The Regcount plug-in (063) as an enabled plug-in of the attendant service host.
	/// </summary>
	public class RegcountPluginTests
	{
		[Fact]
		public void StartsAndStopsAsAPluginOfTheServiceHost()
		{
			string dataDir = Path.Combine(Path.GetTempPath(), "regcount-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dataDir);
			File.WriteAllText(Path.Combine(dataDir, "ASettings.xml"),
				"<AttendantSettings><PlugIn Enabled=\"true\">" +
				"<StartupObject>ML.Svc.Regcount.StartUp</StartupObject><Path>ML.Svc.Regcount.dll</Path>" +
				"</PlugIn></AttendantSettings>");

			TextWriter console = Console.Out;
			StringWriter log = new StringWriter();
			Console.SetOut(log);
			try
			{
				AttendantService host = new AttendantService(dataDir);
				Assert.True(host.Start());
				host.Stop();
			}
			finally
			{
				Console.SetOut(console);
				Directory.Delete(dataDir, true);
			}
			Assert.Contains("Plug-in started: ML.Svc.Regcount.StartUp", log.ToString());
		}
	}
}
