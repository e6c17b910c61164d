using System.Collections.Generic;
using BradaTro.CS;
using BradaTro.Enveloping;
using BradaTro.Logging;
using Xunit;
using static Logging.Tests.Envelopes;

namespace Logging.Tests
{
	public class ExcludeFilterTests
	{
		private static Dictionary<string, bool> Run(CSArchiving archiving, Dictionary<string, Envelope> batch)
		{
			ExcludeFilter filter = new ExcludeFilter();
			Assert.True(filter.Init("."));
			return filter.Process(batch, archiving);
		}

		[Fact]
		public void ExcludeListDropsMailToAListedAddress()
		{
			Dictionary<string, Envelope> batch = Batch(
				New(EmailDirection.Inbound, "ceo@corp.local", "a@corp.local"),
				New(EmailDirection.Inbound, "a@corp.local"));
			Dictionary<string, bool> result = Run(Archiving(ExcludeMode.ExcludeIfFromTheList,
				Entry(ExcludeEntryType.Email, "CEO@corp.local")), batch);

			Assert.False(result["m0.envelope"]);
			Assert.True(result["m1.envelope"]);
		}

		[Fact]
		public void IncludeListKeepsOnlyMailMatchingAWildcard()
		{
			Dictionary<string, Envelope> batch = Batch(
				New(EmailDirection.Inbound, "x@sales.corp.local"),
				New(EmailDirection.Inbound, "x@sales.corp.local.evil.org"),
				New(EmailDirection.Inbound, "y@else.org"));
			Dictionary<string, bool> result = Run(Archiving(ExcludeMode.ExcludeIfNotFromTheList,
				Entry(ExcludeEntryType.Email, "*@sales.corp.local")), batch);

			Assert.True(result["m0.envelope"]);
			// The pattern has to cover the whole address.
			Assert.False(result["m1.envelope"]);
			Assert.False(result["m2.envelope"]);
		}

		[Fact]
		public void ExcludeListMatchesUsersByGuidAmongTheOwners()
		{
			Envelope envelope = New(EmailDirection.Internal, "a@corp.local").WithOwner("{G-A}", "a@corp.local");
			Dictionary<string, bool> result = Run(Archiving(ExcludeMode.ExcludeIfFromTheList,
				Entry(ExcludeEntryType.User, "{G-A}")), Batch(envelope));

			Assert.False(result["m0.envelope"]);
		}

		[Fact]
		public void LooseExcludeRemovesExcludedOwnersAndArchivesForTheOthers()
		{
			Envelope both = New(EmailDirection.Internal, "a@corp.local", "b@corp.local")
				.WithOwner("{G-A}", "a@corp.local").WithOwner("{G-B}", "b@corp.local");
			Envelope onlyExcluded = New(EmailDirection.Inbound, "a@corp.local").WithOwner("{G-A}", "a@corp.local");
			// Loose mode decides outright: an earlier "do not archive" is overridden by a remaining owner.
			both.Archive = false;

			Dictionary<string, bool> result = Run(Archiving(ExcludeMode.LooseExclude,
				Entry(ExcludeEntryType.User, "{G-A}")), Batch(both, onlyExcluded));

			Assert.True(result["m0.envelope"]);
			Assert.Equal(1, both.Owners.Count);
			Assert.Equal("{G-B}", both.Owners[0].Guid);
			// No owner left and AlwaysArchiveInLooseExclude not set: not archived.
			Assert.False(result["m1.envelope"]);
			Assert.Equal(0, onlyExcluded.Owners.Count);
		}

		[Fact]
		public void StrictIncludeArchivesOnlyWhenEveryPartyIsListed()
		{
			Envelope inside = New(EmailDirection.Internal, "a@corp.local", "b@corp.local").WithOwner("{G-A}", "a@corp.local");
			Envelope outside = New(EmailDirection.Outbound, "a@corp.local", "someone@else.org").WithOwner("{G-A}", "a@corp.local");

			Dictionary<string, bool> result = Run(Archiving(ExcludeMode.StrictInclude,
				Entry(ExcludeEntryType.User, "{G-A}"), Entry(ExcludeEntryType.Email, "b@corp.local")), Batch(inside, outside));

			Assert.True(result["m0.envelope"]);
			Assert.False(result["m1.envelope"]);
		}

		[Fact]
		public void NoExclusionArchivesEverything()
		{
			Dictionary<string, bool> result = Run(Archiving(ExcludeMode.None,
				Entry(ExcludeEntryType.Email, "a@corp.local")), Batch(New(EmailDirection.Inbound, "a@corp.local")));

			Assert.True(result["m0.envelope"]);
		}
	}
}
