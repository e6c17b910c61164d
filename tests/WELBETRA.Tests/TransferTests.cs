using System;
using System.Collections.Generic;
using System.IO;
using ML.Svc;
using Xunit;

namespace WELBETRA.Tests
{
	public class TransferTests
	{
		[Fact]
		public void TransferUploadsSortedEnvelopesThroughTheAgentAndMovesUnclassified()
		{
			Dictionary<string, string> settings = new Dictionary<string, string>();
			settings["EnvelopeTargetDir"] = "{root}/Queue";
			settings["UnclassifiedDir"] = "{root}/Unclassified";
			settings["TempPath"] = "{root}/Temp";
			settings["TransferShortInterval"] = "300";
			using (PluginDomain pd = new PluginDomain(settings))
			{
				string queue = pd.Dir("Queue");
				string unclassified = pd.Dir("Unclassified");
				string data = pd.Dir("Data");
				pd.Dir("Temp");
				Envelopes.WriteConfiguration(data);
				File.WriteAllText(Path.Combine(data, "AgentSettings.xml"),
					"<?xml version=\"1.0\"?><AgentSettings><DalResolver><AppID>LANDETRO.MAR</AppID><Path>" +
					typeof(FakeDalResolver).Assembly.Location + "</Path><Object>" + typeof(FakeDalResolver).FullName +
					"</Object></DalResolver></AgentSettings>");
				// As the Worker leaves them: compressed and sorted.
				Envelopes.Write(queue, "sorted", new DateTime(2024, 6, 1));
				File.WriteAllText(Path.Combine(queue, "sorted.emc"), "compressed");
				File.Move(Path.Combine(queue, "sorted.envelope"), Path.Combine(queue, "sorted.envelope." + Envelopes.Store));
				Envelopes.Write(queue, "201903older", new DateTime(2019, 3, 2));
				File.WriteAllText(Path.Combine(queue, "201903older.emc"), "compressed");
				File.Move(Path.Combine(queue, "201903older.envelope"), Path.Combine(queue, "201903older.envelope.-3"));

				DomainRunner runner = pd.Create<DomainRunner>();
				runner.InitConfig(data);
				Assert.True(runner.InitAgent(data));
				IServicePlugin transfer = pd.Create<WELBETRA.Uploader.Transfer>();
				Assert.True(transfer.Init(null));
				transfer.Start();
				bool done = PluginDomain.WaitFor(() => runner.Uploaded() == 1 &&
					!File.Exists(Path.Combine(queue, "sorted.eml")) && File.Exists(Path.Combine(unclassified, "201903older.envelope")), 20);
				transfer.Stop();
				Assert.True(done, string.Join(" ", Directory.GetFiles(queue)) + " uploaded " + runner.Uploaded());

				// The agent receives the compressed copy of the source.
				Assert.EndsWith("sorted.emc", runner.UploadedSource(0));
				Assert.Empty(Directory.GetFiles(queue, "sorted.*"));
				Assert.True(File.Exists(Path.Combine(unclassified, "201903older.eml")));
				Assert.True(File.Exists(Path.Combine(unclassified, "201903older.emc")));
			}
		}
	}
}
