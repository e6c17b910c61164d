using System;
using System.Collections.Generic;
using System.IO;
using BradaTro.CS;
using BradaTro.Enveloping;
using BradaTro.Logging;
using BradaTro.TS;
using Xunit;
using static Logging.Tests.Envelopes;

namespace Logging.Tests
{
	public class TicketFilterTests
	{
		[Fact]
		public void MailCarryingAValidTicketIsNotArchivedAgain()
		{
			// The ticket service in this process, as Core hosts it; the filter takes that instance.
			string dir = Path.Combine(Path.GetTempPath(), "tickets-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			TicketService service = TicketService.CreateInstance();
			Assert.True(service.Init(dir));
			string ticket = service.CreateTicket();

			Envelope ticketed = New(EmailDirection.Outbound);
			ticketed.Header.Ticket = ticket;
			Envelope forged = New(EmailDirection.Outbound);
			forged.Header.Ticket = Guid.NewGuid().ToString();
			Envelope garbled = New(EmailDirection.Outbound);
			garbled.Header.Ticket = "not-a-ticket";
			Dictionary<string, Envelope> batch = Batch(ticketed, forged, garbled, New(EmailDirection.Inbound));

			TicketFilter filter = new TicketFilter();
			Assert.True(filter.Init(dir));
			Dictionary<string, bool> result = filter.Process(batch, Archiving(ExcludeMode.None));

			Assert.False(result["m0.envelope"]);
			Assert.True(result["m1.envelope"]);
			Assert.True(result["m2.envelope"]);
			Assert.True(result["m3.envelope"]);
			// A ticket is good for one mail only.
			Assert.False(service.VerifyTicket(ticket));
			Directory.Delete(dir, true);
		}
	}
}
