using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using Search.Common;
using Search.Management;
using Search.Query;
using Tests.Shared;
using Xunit;

namespace SearchComponent.Tests
{
	/// <summary>
	/// Archived messages indexed by the IndexScheduler plug-in (full text in the dtSearch
	/// stand-in, owners in the Firebird meta database) and searched through Search.Query, the
	/// component published at /Query.
	/// </summary>
	[Collection("Search")]
	public class SearchTests
	{
		private readonly SearchFixture search;

		public SearchTests(SearchFixture search)
		{
			this.search = search;
			TestDomain.UseSystemPrincipal();
		}

		private SearchOptions Options(string field, string words)
		{
			SearchOptions so = new SearchOptions();
			so.DBIds.Add(search.StoreGuid);
			so.Fields.Add(new FieldOpt(field, words));
			so.HitsPerPage = 50;
			return so;
		}

		/// <summary>
		/// Searches as the given user until the indexer has caught up with the expected hit count
		/// (two minutes at most: the scheduler's first run waits ten seconds).
		/// </summary>
		private SearchEmailResults WaitFor(IPrincipal user, SearchOptions so, int hits)
		{
			Stopwatch watch = Stopwatch.StartNew();
			SearchEmailResults results = null;
			while (watch.Elapsed < TimeSpan.FromMinutes(2))
			{
				results = As(user, so);
				if (results != null && results.Hits.Count >= hits)
					return results;
				Thread.Sleep(1000);
			}
			return results;
		}

		private SearchEmailResults As(IPrincipal user, SearchOptions so)
		{
			IPrincipal previous = Thread.CurrentPrincipal;
			Thread.CurrentPrincipal = user;
			try
			{
				return search.Query.Search(so);
			}
			finally
			{
				Thread.CurrentPrincipal = previous;
			}
		}

		[Fact]
		public void ArchivedMessagesAreIndexedAndFoundByWordAndOwner()
		{
			int[] ids = search.Archive(
				"Budget 2027", "quarterly forecast zebra",
				"Minutes", "meeting notes zebra giraffe",
				"Lunch", "sandwich order");
			search.StartIndexer();
			IPrincipal bob = SearchFixture.Logon("bob", "Bob#2026");
			IPrincipal alice = SearchFixture.Logon("alice", "Alice#2026");

			// bob owns the messages: the owner filter from the Firebird meta database lets them through.
			SearchEmailResults byBody = WaitFor(bob, Options("body", "zebra"), 2);
			Assert.NotNull(byBody);
			Assert.Equal(new[] { ids[0], ids[1] }, byBody.Hits.Select(m => m.BradatroId).OrderBy(i => i).ToArray());
			Assert.All(byBody.Hits, m => Assert.Equal(new Guid(search.StoreGuid), m.DatabaseId));

			SimpleMessage lunch = Assert.Single(As(bob, Options("subject", "lunch")).Hits);
			Assert.Equal(ids[2], lunch.BradatroId);
			Assert.Equal("Lunch", lunch.Subject);

			// alice owns none of them.
			Assert.Empty(As(alice, Options("body", "zebra")).Hits);
		}

		[Fact]
		public void RefusedStatisticsAndSearchLeaveAnotherSearchsHoldOnTheIndex()
		{
			search.StartIndexer();
			// A search holds the index once the indexer has built it.
			State state;
			Stopwatch watch = Stopwatch.StartNew();
			while (!search.Management.UseIndex(IndexOperation.Search, search.StoreGuid, out state) && watch.Elapsed < TimeSpan.FromMinutes(2))
				Thread.Sleep(1000);
			try
			{
				// A rebuild asked for meanwhile waits for that search; statistics and other
				// searches are refused until it is done.
				Assert.True(search.Management.RebuildIndex(search.StoreGuid));
				Assert.Null(search.Query.IndexInfo(search.IndexRoot, false));
				Assert.True(search.Management.GetIndex(search.StoreGuid, true).SearchInProgress);
				Assert.Empty(As(SearchFixture.Logon("bob", "Bob#2026"), Options("body", "anything")).Hits);
				Assert.True(search.Management.GetIndex(search.StoreGuid, true).SearchInProgress);
			}
			finally
			{
				search.Management.ReleaseIndex(IndexOperation.Search, search.StoreGuid);
			}
		}

		[Fact]
		public void IndexerStoppedWhileRebuildingRebuildsAfterItsRestart()
		{
			int[] ids = search.Archive("Itinerary", "ferry timetable walrus");
			// Asks the indexer to stop (its stop event, as Stop sets it first) at the moment management hands it a
			// rebuild.
			FieldInfo stopEvent = typeof(Search.Indexer.IndexScheduler).GetField("stopEvent", BindingFlags.NonPublic | BindingFlags.Instance);
			SeenInTrace stopper = new SeenInTrace("currently in Rebuild state", () => ((ManualResetEvent)stopEvent.GetValue(search.Scheduler)).Set());
			System.Diagnostics.Trace.Listeners.Add(stopper);
			try
			{
				search.StartIndexer();
				Assert.True(search.Management.RebuildIndex(search.StoreGuid));
				Assert.True(stopper.Seen.WaitOne(TimeSpan.FromMinutes(1)));
			}
			finally
			{
				System.Diagnostics.Trace.Listeners.Remove(stopper);
			}
			search.Scheduler.Stop();
			Assert.True(search.Scheduler.Start());

			SearchEmailResults found = WaitFor(SearchFixture.Logon("bob", "Bob#2026"), Options("body", "walrus"), 1);
			Assert.Equal(ids[0], Assert.Single(found.Hits).BradatroId);
		}

		[Fact]
		public void IndexerFailingOnAnIndexRebuildsItOnceTheFailureIsGone()
		{
			int[] ids = search.Archive("Inventory", "crate manifest narwhal");
			search.StartIndexer();
			search.Scheduler.Stop();
			// A file where the index keeps its full-text folder: the indexing job cannot create it.
			string folder = Path.Combine(search.IndexRoot, "index");
			Directory.Move(folder, folder + ".moved");
			File.WriteAllText(folder, "");
			SeenInTrace failed = new SeenInTrace("Error: Indexing Job failed");
			System.Diagnostics.Trace.Listeners.Add(failed);
			try
			{
				Assert.True(search.Management.RebuildIndex(search.StoreGuid));
				Assert.True(search.Scheduler.Start());
				Assert.True(failed.Seen.WaitOne(TimeSpan.FromMinutes(1)));
			}
			finally
			{
				System.Diagnostics.Trace.Listeners.Remove(failed);
				File.Delete(folder);
				Directory.Delete(folder + ".moved", true);
			}

			SearchEmailResults found = WaitFor(SearchFixture.Logon("bob", "Bob#2026"), Options("body", "narwhal"), 1);
			Assert.Equal(ids[0], Assert.Single(found.Hits).BradatroId);
		}

		[Fact]
		public void DroppedIndexIsClosedInTheSearchCache()
		{
			search.Archive("Agenda", "board meeting okapi");
			search.StartIndexer();
			Assert.Single(WaitFor(SearchFixture.Logon("bob", "Bob#2026"), Options("body", "okapi"), 1).Hits);
			// A search in cache mode leaves the index open in Search.Query's cache.
			dtSearch.Engine.IndexCache cache = (dtSearch.Engine.IndexCache)typeof(SearchQuery).GetField("m_searchCache", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			dtSearch.Engine.SearchJob job = new dtSearch.Engine.SearchJob();
			job.Request = "okapi";
			job.IndexesToSearch.Add(Path.Combine(search.IndexRoot, "index"));
			job.SetIndexCache(cache);
			Assert.True(job.Execute());

			Assert.True(search.Query.DropIndex(new Guid(search.StoreGuid)));
		}

		/// <summary>
		/// Sets Seen the first time a trace line holds the text, after running the given action, if any.
		/// </summary>
		private sealed class SeenInTrace : TraceListener
		{
			private readonly string text;
			private readonly Action onSeen;
			public readonly ManualResetEvent Seen = new ManualResetEvent(false);

			public SeenInTrace(string text, Action onSeen = null)
			{
				this.text = text;
				this.onSeen = onSeen;
			}

			public override void Write(string message)
			{
			}

			public override void WriteLine(string message)
			{
				if (message.Contains(text) && !Seen.WaitOne(0))
				{
					if (onSeen != null)
						onSeen();
					Seen.Set();
				}
			}
		}

		[Fact]
		public void MalformedRawQueryIsRefusedAsNotAnEmailQuery()
		{
			SearchOptions so = Options("body", "anything");
			SearchOptions_ex sox = new SearchOptions_ex();
			sox.UsePassThrough = true;
			sox.RawQuery = "(subject __contains( invoice )";
			// Until the indexer has built the index, the store is skipped and nothing is found.
			search.StartIndexer();
			Stopwatch watch = Stopwatch.StartNew();
			SearchException error = null;
			IPrincipal previous = Thread.CurrentPrincipal;
			Thread.CurrentPrincipal = SearchFixture.Logon("bob", "Bob#2026");
			try
			{
				while (error == null && watch.Elapsed < TimeSpan.FromMinutes(2))
				{
					try
					{
						// The overload with owner ids passes the search's errors on.
						search.Query.Search(so, sox, null);
						Thread.Sleep(1000);
					}
					catch (SearchException e)
					{
						error = e;
					}
				}
			}
			finally
			{
				Thread.CurrentPrincipal = previous;
			}
			Assert.NotNull(error);
			Assert.Equal((int)SearchError.NotEmailQuery, error.GetMessageEventLogID());
		}
	}
}
