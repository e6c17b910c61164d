using System;
using System.IO;
using System.Text;
using Store.Core;
using Store.Dal.Elements.Email;
using Xunit;

namespace StoreCore.Tests
{
	/// <summary>
	/// The cached copy of one message's source that /EmailRetrieval hands its body and attachments
	/// from (Store.Core's SourceCacheObject).
	/// </summary>
	public class SourceCacheTests
	{
		private const string Source =
			"From: Ann <ann@example.org>\r\n" +
			"Subject: Plan\r\n" +
			"MIME-Version: 1.0\r\n" +
			"Content-Type: multipart/mixed; boundary=\"outer\"\r\n" +
			"\r\n" +
			"--outer\r\n" +
			"Content-Type: text/plain; charset=us-ascii\r\n" +
			"\r\n" +
			"See the plan\r\n" +
			"--outer\r\n" +
			"Content-Type: application/octet-stream; name=\"plan.bin\"\r\n" +
			"Content-Disposition: attachment; filename=\"plan.bin\"\r\n" +
			"Content-Transfer-Encoding: base64\r\n" +
			"\r\n" +
			"AAECAwQ=\r\n" +
			"--outer--\r\n";

		[Fact]
		public void PrePopulatingAttachmentsWhoseNamesAreKnownExtractsThem()
		{
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".eml");
			File.WriteAllText(path, Source, Encoding.ASCII);
			Type type = typeof(DataStorageResolver).Assembly.GetType("Store.Core.SourceCacheObject");
			FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None, 8, FileOptions.DeleteOnClose);
			using (IDisposable cached = (IDisposable)Activator.CreateInstance(type, Guid.NewGuid().ToString("N"), stream, null))
			{
				Attachment[] attachments = { new Attachment("plan.bin", 0, 5, null, null) };
				type.GetMethod("AddAttachmentNames").Invoke(cached, new object[] { attachments });
				type.GetMethod("PrePopulateAttachments").Invoke(cached, new object[] { attachments });

				object[] args = { 0, null };
				Stream attachment = (Stream)type.GetMethod("GetAttachment").Invoke(cached, args);
				Assert.Equal("plan.bin", args[1]);
				MemoryStream content = new MemoryStream();
				attachment.Position = 0;
				attachment.CopyTo(content);
				Assert.Equal(new byte[] { 0, 1, 2, 3, 4 }, content.ToArray());
			}
		}

		/// <summary>
		/// A plain file stream is kept as the cached source itself; no temporary copy stays behind.
		/// </summary>
		[Fact]
		public void CacheOfAPlainFileStreamLeavesNoTemporaryFileAfterDispose()
		{
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".eml");
			File.WriteAllText(path, Source, Encoding.ASCII);
			Type type = typeof(DataStorageResolver).Assembly.GetType("Store.Core.SourceCacheObject");
			string key = Guid.NewGuid().ToString("N");
			FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None, 8, FileOptions.DeleteOnClose);

			((IDisposable)Activator.CreateInstance(type, key, stream, null)).Dispose();

			// TempPath is "." in App.config.
			Assert.False(File.Exists(key + ".source"));
		}
	}
}
