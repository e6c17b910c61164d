using System;
using BradaTro.TS;
using Xunit;

namespace Core.Tests
{
	[Collection("Core")]
	public class TicketServiceTests
	{
		private readonly TicketService tickets;

		public TicketServiceTests(CoreServiceFixture core)
		{
			tickets = (TicketService)Activator.GetObject(typeof(TicketService), core.Url("Tickets"));
		}

		[Fact]
		public void TicketIsVerifiedUntilRemoved()
		{
			string ticket = tickets.CreateTicket();

			Assert.True(tickets.VerifyTicket(ticket, false));
			Assert.True(tickets.VerifyTicket(ticket));
			Assert.False(tickets.VerifyTicket(ticket));
		}

		[Fact]
		public void UnknownOrMalformedTicketIsRefused()
		{
			Assert.False(tickets.VerifyTicket(Guid.NewGuid().ToString(), false));
			Assert.False(tickets.VerifyTicket("not a ticket"));
		}
	}
}
