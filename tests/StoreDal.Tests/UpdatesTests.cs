using System;
using System.Linq;
using Store.UpdatesNotification;
using Tests.Shared;
using Xunit;

namespace StoreDal.Tests
{
	/// <summary>
	/// Store.UpdatesNotification keeps the latest timestamp of each store for the Outlook sync and
	/// the indexer; the timestamp types now come from Store.Dal. In the Firebird collection: the
	/// configuration service it reads must be the fixture's.
	/// </summary>
	[Collection("Firebird")]
	public class UpdatesTests
	{
		private readonly FirebirdStoreFixture store;

		public UpdatesTests(FirebirdStoreFixture store)
		{
			this.store = store;
			TestDomain.UseSystemPrincipal();
		}

		[Fact]
		public void LatestTimestampIsKeptAndOnlyConfiguredStoresAreListed()
		{
			Updates updates = new Updates();
			Guid registered = new Guid(store.StoreGuid);
			Guid unknown = Guid.NewGuid();

			updates.UpdateDatabaseTimestamp(new DatabaseTimestamp(registered, 77));
			updates.UpdateDatabaseTimestamp(new DatabaseTimestamp(registered, 78));
			updates.UpdateDatabaseTimestamp(new DatabaseTimestamp(unknown, 5));

			Assert.Equal(78, updates.GetDatabaseTimestamp(registered));
			Assert.Equal(-1, updates.GetDatabaseTimestamp(Guid.NewGuid()));
			DatabaseTimestamp[] listed = updates.GetDatabaseTimestamps().Cast<DatabaseTimestamp>().ToArray();
			Assert.Contains(listed, t => t.DatabaseId == registered && t.Timestamp == 78);
			Assert.DoesNotContain(listed, t => t.DatabaseId == unknown);
		}
	}
}
