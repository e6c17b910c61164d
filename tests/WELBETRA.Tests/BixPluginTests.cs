using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using ML.Svc;
using Xunit;

namespace WELBETRA.Tests
{
	public class BixPluginTests
	{
		[Fact]
		public void BixAndBinFilesBecomeRawFilesForTheDataSources()
		{
			Dictionary<string, string> settings = new Dictionary<string, string>();
			settings["DSTargetDir"] = "{root}/Pickup";
			using (PluginDomain pd = new PluginDomain(settings))
			{
				string pickup = pd.Dir("Pickup");
				byte[] mail = Encoding.ASCII.GetBytes("Subject: bix\r\n\r\nhello\r\n");
				using (FileStream f = File.Create(Path.Combine(pickup, "a.bix")))
				using (BradaTro.Utilities.ENStream en = new BradaTro.Utilities.ENStream(f, true))
				{
					en.Write(mail, 0, mail.Length);
				}
				using (GZipStream gz = new GZipStream(File.Create(Path.Combine(pickup, "b.bin")), CompressionMode.Compress))
				{
					gz.Write(mail, 0, mail.Length);
				}
				File.WriteAllBytes(Path.Combine(pickup, "c.bin"), mail);

				IServicePlugin plugin = pd.Create<WELBETRA.BixPlugin>();
				Assert.True(plugin.Init(null));
				plugin.Start();
				// The first pass runs after the plug-in's 10 s pause.
				bool done = PluginDomain.WaitFor(() => File.Exists(Path.Combine(pickup, "a.raw")) &&
					File.Exists(Path.Combine(pickup, "b.raw")) && File.Exists(Path.Combine(pickup, "c.raw")), 25);
				plugin.Stop();
				Assert.True(done, string.Join(" ", Directory.GetFiles(pickup)));

				Assert.Equal(mail, File.ReadAllBytes(Path.Combine(pickup, "a.raw")));
				Assert.Equal(mail, File.ReadAllBytes(Path.Combine(pickup, "b.raw")));
				Assert.Equal(mail, File.ReadAllBytes(Path.Combine(pickup, "c.raw")));
				Assert.False(File.Exists(Path.Combine(pickup, "a.bix")));
				Assert.Empty(Directory.GetFiles(pickup, "*.bin"));
			}
		}
	}
}
