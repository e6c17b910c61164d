using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using ML.Svc;
using Xunit;

namespace WELBETRA.Tests
{
	public class WorkerTests
	{
		[Fact]
		public void WorkerCompressesAndSortsEnvelopesByStoreDateRange()
		{
			Dictionary<string, string> settings = new Dictionary<string, string>();
			settings["EnvelopeTargetDir"] = "{root}/Queue";
			settings["WorkerLogInterval"] = "300";
			using (PluginDomain pd = new PluginDomain(settings))
			{
				string queue = pd.Dir("Queue");
				string data = pd.Dir("Data");
				Envelopes.WriteConfiguration(data);
				Envelopes.Write(queue, "inrange", new DateTime(2024, 12, 31, 22, 0, 0));
				Envelopes.Write(queue, "older", new DateTime(2019, 3, 2));
				// Left over from a previous run: Init renames it back to .envelope for sorting again.
				Envelopes.Write(queue, "requeued", new DateTime(2024, 1, 1));
				File.Move(Path.Combine(queue, "requeued.envelope"), Path.Combine(queue, "requeued.envelope.-3"));

				pd.Create<DomainRunner>().InitConfig(data);
				IServicePlugin worker = pd.Create<WELBETRA.Worker.Worker>();
				Assert.Equal("Sorting and Compression", worker.GetPluginName());
				Assert.True(worker.Init(null));
				Assert.True(worker.Start());
				string storeQueue = ".envelope." + Envelopes.Store;
				bool done = PluginDomain.WaitFor(() =>
					File.Exists(Path.Combine(queue, "inrange" + storeQueue)) &&
					File.Exists(Path.Combine(queue, "requeued" + storeQueue)) &&
					File.Exists(Path.Combine(queue, "201903older.envelope.-3")), 20);
				worker.Stop();
				Assert.True(done, string.Join(" ", Directory.GetFiles(queue)));

				// The source is gzipped beside it; an unclassified message gets its month as prefix on
				// every file.
				using (GZipStream gz = new GZipStream(File.OpenRead(Path.Combine(queue, "inrange.emc")), CompressionMode.Decompress))
				using (StreamReader reader = new StreamReader(gz))
				{
					Assert.Equal(File.ReadAllText(Path.Combine(queue, "inrange.eml")), reader.ReadToEnd());
				}
				Assert.True(File.Exists(Path.Combine(queue, "201903older.eml")));
				Assert.True(File.Exists(Path.Combine(queue, "201903older.emc")));
				Assert.Equal("201903older.eml", BradaTro.Enveloping.Envelope.Load(Path.Combine(queue, "201903older.envelope.-3")).Source.File);
			}
		}

		[Fact]
		public void WorkerLeavesAnEnvelopeWhoseSourceCannotBeCompressedUnsorted()
		{
			Dictionary<string, string> settings = new Dictionary<string, string>();
			settings["EnvelopeTargetDir"] = "{root}/Queue";
			settings["WorkerLogInterval"] = "300";
			using (PluginDomain pd = new PluginDomain(settings))
			{
				string queue = pd.Dir("Queue");
				string data = pd.Dir("Data");
				Envelopes.WriteConfiguration(data);
				Envelopes.Write(queue, "nosource", new DateTime(2019, 3, 2));
				File.Delete(Path.Combine(queue, "nosource.eml"));
				Envelopes.Write(queue, "older", new DateTime(2019, 3, 2));

				pd.Create<DomainRunner>().InitConfig(data);
				IServicePlugin worker = pd.Create<WELBETRA.Worker.Worker>();
				Assert.True(worker.Init(null));
				Assert.True(worker.Start());
				bool done = PluginDomain.WaitFor(() => File.Exists(Path.Combine(queue, "201903older.envelope.-3")), 20);
				worker.Stop();
				Assert.True(done, string.Join(" ", Directory.GetFiles(queue)));

				// The envelope keeps its name and its file names, to be compressed and sorted on a later scan.
				Assert.True(File.Exists(Path.Combine(queue, "nosource.envelope")), string.Join(" ", Directory.GetFiles(queue)));
				Assert.Equal("nosource.eml", BradaTro.Enveloping.Envelope.Load(Path.Combine(queue, "nosource.envelope")).Source.File);
			}
		}
	}
}
