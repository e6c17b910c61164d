using System.Collections.Generic;
using BradaTro.CS;
using BradaTro.Enveloping;
using BradaTro.Logging;
using Xunit;
using static Logging.Tests.Envelopes;

namespace Logging.Tests
{
	public class DirectionFilterTests
	{
		[Fact]
		public void EachDirectionFollowsItsArchivingSwitch()
		{
			CSArchiving archiving = Archiving(ExcludeMode.None);
			archiving.ArchiveIncoming = false;
			archiving.ArchiveOutgoing = true;
			archiving.ArchiveInternal = false;
			Envelope earlierDropped = New(EmailDirection.Outbound);
			earlierDropped.Archive = false;
			Dictionary<string, Envelope> batch = Batch(
				New(EmailDirection.Inbound),
				New(EmailDirection.Outbound),
				New(EmailDirection.Internal),
				// Mixed mail is archived when internal or outgoing mail is.
				New(EmailDirection.Mixed),
				New(EmailDirection.Unknown),
				earlierDropped);

			DirectionFilter filter = new DirectionFilter();
			Dictionary<string, bool> result = filter.Process(batch, archiving);

			Assert.False(result["m0.envelope"]);
			Assert.True(result["m1.envelope"]);
			Assert.False(result["m2.envelope"]);
			Assert.True(result["m3.envelope"]);
			Assert.True(result["m4.envelope"]);
			// The filter can only clear the flag: an earlier decision not to archive stays.
			Assert.False(result["m5.envelope"]);
			Assert.False(batch["m0.envelope"].Archive);
		}
	}
}
