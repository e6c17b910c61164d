using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using BradaTro.CS;
using BradaTro.Enveloping;
using BradaTro.Logging;
using Xunit;
using static Logging.Tests.Envelopes;

namespace Logging.Tests
{
	public class SignatureFilterTests
	{
		[Fact]
		public void SourceIsSignedWithTheSecurityKey()
		{
			string file = Path.GetTempFileName();
			byte[] mail = Encoding.ASCII.GetBytes("From: a@corp.local\r\nSubject: hi\r\n\r\nbody\r\n");
			File.WriteAllBytes(file, mail);
			byte[] key = Encoding.ASCII.GetBytes("0123456789abcdef");
			CSSecurity security = new CSSecurity();
			security.SecurityKey = key;
			Envelope signed = New(EmailDirection.Inbound);
			signed.Source.File = file;
			Envelope noSource = New(EmailDirection.Inbound);

			ILogFilterSecurity filter = new SignatureFilter();
			Dictionary<string, bool> result = filter.Process(Batch(signed, noSource), Archiving(ExcludeMode.None), security);
			File.Delete(file);

			Assert.True(result["m0.envelope"]);
			Assert.Equal(new HMACSHA1(key).ComputeHash(mail), signed.SourceSignature.Signature);
			Assert.StartsWith("SIMPLE SIGNATURE\r\nALGORITHM: HMACSHA1\r\n", Encoding.Default.GetString(signed.SourceSignature.Certificate));
			// Without a source the mail passes unsigned.
			Assert.True(result["m1.envelope"]);
			Assert.Null(noSource.SourceSignature);
		}
	}
}
