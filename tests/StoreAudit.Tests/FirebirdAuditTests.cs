using System;
using System.Collections.Generic;
using BradaTro.Store;
using Store.Audit;
using Xunit;

namespace StoreAudit.Tests
{
	/// <summary>
	/// The store and retention audit on a Firebird audit database (the configuration service's
	/// primary audit database), written through the Store's /AuditUpload component and read back
	/// through /AuditRetrieval, as the back end and the audit reports do.
	/// </summary>
	[Collection("Audit")]
	public class FirebirdAuditTests
	{
		private readonly AuditFixture fixture;

		public FirebirdAuditTests(AuditFixture fixture)
		{
			this.fixture = fixture;
			AuditFixture.UsePrincipal();
		}

		private AuditDataUpload Upload()
		{
			AuditDataUpload upload = new AuditDataUpload();
			upload.Init(fixture.ConfigDir);
			return upload;
		}

		private AuditDataRetrieval Retrieval()
		{
			AuditDataRetrieval retrieval = new AuditDataRetrieval();
			retrieval.Init(fixture.ConfigDir);
			return retrieval;
		}

		[Fact]
		public void ArchivedMessagesAreAuditedAndReportedPerDatabase()
		{
			Guid store = new Guid(fixture.StoreGuid);
			Upload()._AddAuditTrail("LANDETRO.MAR", store, 12, new DateTime(2026, 1, 10, 9, 0, 0), AuditSource.Archive);
			Upload()._AddAuditTrail("LANDETRO.MAR", store, 3, new DateTime(2026, 1, 11, 9, 0, 0), AuditSource.Import);

			int total;
			ArchiveData[] archived = Retrieval().GetArchiveData(store, null, null, SortColumn.DateDesc, 0, 10, out total);

			Assert.Equal(1, total);
			Assert.Equal("Sales", archived[0].DbName);
			Assert.Equal(12, archived[0].TotalMessages);
			Assert.Equal(new DateTime(2026, 1, 10, 9, 0, 0), archived[0].Date);
			ImportData[] imported = Retrieval().GetImportData(store, null, null, SortColumn.DateDesc, 0, 10, out total);
			Assert.Equal(3, Assert.Single(imported).TotalMessages);
			Dictionary<string, string> filters = Retrieval().GetArchiveFilters();
			Assert.Equal("Sales", filters[fixture.StoreGuid]);
		}

		[Fact]
		public void RetentionRunIsAuditedWithItsRule()
		{
			Guid store = new Guid(fixture.StoreGuid);
			Guid rule = Guid.NewGuid();
			DateTime date = new DateTime(2026, 2, 1, 2, 0, 0);
			Upload()._AddAuditTrail("LANDETRO.MAR.Store", store, rule, "Old mail", "<Rule Guid=\"" + rule + "\" />", 5, date);

			int total;
			RetentionData[] data = Retrieval().GetRetentionData(store, rule, null, null, SortColumn.DateDesc, 0, 10, out total);

			RetentionData entry = Assert.Single(data);
			Assert.Equal("Old mail", entry.RuleName);
			Assert.Equal(5, entry.TotalMessages);
			Assert.Equal("<Rule Guid=\"" + rule + "\" />", Retrieval().GetRetentionRule("Sales", "Old mail", date.AddMinutes(1)));
			Assert.Null(Retrieval().GetRetentionRule("Sales", "Old mail", date.AddDays(-1)));
		}

		[Fact]
		public void ReportsArePagedAndSorted()
		{
			Guid store = Guid.NewGuid();
			for (int i = 1; i <= 5; i++)
				Upload()._AddAuditTrail("LANDETRO.MAR", store, i * 10, new DateTime(2026, 3, i), AuditSource.Archive);

			int total;
			ArchiveData[] page = Retrieval().GetArchiveData(store, null, null, SortColumn.TotalMessagesAsc, 3, 2, out total);

			Assert.Equal(5, total);
			Assert.Equal(new int[] { 30, 40 }, new int[] { page[0].TotalMessages, page[1].TotalMessages });
			ArchiveData[] march3 = Retrieval().GetArchiveData(store, new DateTime(2026, 3, 3), new DateTime(2026, 3, 3, 23, 59, 59), SortColumn.DateDesc, 0, 10, out total);
			Assert.Equal(30, Assert.Single(march3).TotalMessages);
		}

		[Fact]
		public void UserAuditNeedsTheMsSqlAuditDatabase()
		{
			FBAuditProvider provider = new FBAuditProvider(fixture.ConfigDir);

			Assert.Throws<NotSupportedException>(() => provider.GetNumTraces("<Config />"));
		}
	}
}
