using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using BradaTro.CS;
using BradaTro.Enveloping;
using BradaTro.Logging;
using Xunit;
using static Logging.Tests.Envelopes;

namespace Logging.Tests
{
	public class CompressionFilterTests : IDisposable
	{
		private readonly string dir = Path.Combine(Path.GetTempPath(), "compress-" + Guid.NewGuid().ToString("N"));

		public CompressionFilterTests()
		{
			Directory.CreateDirectory(dir);
		}

		public void Dispose()
		{
			Directory.Delete(dir, true);
		}

		private Envelope WithSource(string name, byte[] content)
		{
			string file = Path.Combine(dir, name);
			File.WriteAllBytes(file, content);
			Envelope envelope = New(EmailDirection.Inbound);
			envelope.Source.File = file;
			return envelope;
		}

		private static byte[] Mail()
		{
			StringBuilder sb = new StringBuilder("From: a@corp.local\r\nTo: b@corp.local\r\nSubject: report\r\n\r\n");
			for (int i = 0; i < 500; i++)
				sb.Append("Line ").Append(i % 7).Append(" of the quarterly report, nothing new here.\r\n");
			return Encoding.ASCII.GetBytes(sb.ToString());
		}

		[Fact]
		public void CompressibleSourceIsReplacedByItsGzipCopy()
		{
			byte[] mail = Mail();
			byte[] noise = new byte[20000];
			new Random(7).NextBytes(noise);
			Envelope text = WithSource("m0.eml", mail);
			Envelope random = WithSource("m1.eml", noise);
			CSArchiving archiving = Archiving(ExcludeMode.None);
			archiving.Compress = true;

			CompressionFilter filter = new CompressionFilter();
			Assert.True(filter.Init(dir));
			Dictionary<string, bool> result = filter.Process(Batch(text, random), archiving);
			filter.Dispose();

			Assert.True(result["m0.envelope"]);
			Assert.True(text.Source.Compressed);
			Assert.Equal(Path.Combine(dir, "m0.emc"), text.Source.File);
			using (GZipStream gz = new GZipStream(File.OpenRead(text.Source.File), CompressionMode.Decompress))
			using (MemoryStream back = new MemoryStream())
			{
				gz.CopyTo(back);
				Assert.Equal(mail, back.ToArray());
			}

			// Less than 5 % saved: the source stays as it is and no copy is left behind.
			Assert.True(result["m1.envelope"]);
			Assert.False(random.Source.Compressed);
			Assert.Equal(Path.Combine(dir, "m1.eml"), random.Source.File);
			Assert.False(File.Exists(Path.Combine(dir, "m1.emc")));
		}

		[Fact]
		public void LongerCopyLeftFromAnEarlierRunIsReplaced()
		{
			byte[] mail = Mail();
			byte[] stale = new byte[20000];
			new Random(7).NextBytes(stale);
			File.WriteAllBytes(Path.Combine(dir, "m0.emc"), stale);
			Envelope text = WithSource("m0.eml", mail);
			CSArchiving archiving = Archiving(ExcludeMode.None);
			archiving.Compress = true;

			CompressionFilter filter = new CompressionFilter();
			Assert.True(filter.Init(dir));
			filter.Process(Batch(text), archiving);
			filter.Dispose();

			Assert.True(text.Source.Compressed);
			Assert.True(new FileInfo(text.Source.File).Length < mail.Length / 10);
			using (GZipStream gz = new GZipStream(File.OpenRead(text.Source.File), CompressionMode.Decompress))
			using (MemoryStream back = new MemoryStream())
			{
				gz.CopyTo(back);
				Assert.Equal(mail, back.ToArray());
			}
		}

		[Fact]
		public void NothingIsCompressedWhenCompressionIsOff()
		{
			Envelope text = WithSource("m0.eml", Mail());
			CompressionFilter filter = new CompressionFilter();
			Assert.True(filter.Init(dir));
			Dictionary<string, bool> result = filter.Process(Batch(text), Archiving(ExcludeMode.None));

			Assert.True(result["m0.envelope"]);
			Assert.False(text.Source.Compressed);
			Assert.False(File.Exists(Path.Combine(dir, "m0.emc")));
		}
	}
}
