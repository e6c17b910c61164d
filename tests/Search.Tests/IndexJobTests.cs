using System.IO;
using dtSearch.Engine;
using Xunit;

namespace Search.Tests
{
	public class IndexJobTests
	{
		private static MailSource ThreeMails(int first)
		{
			return new MailSource(
				MailSource.M(first, "Invoice March", "please find the invoice attached", "anna@example.com", 6300000000, 1500),
				MailSource.M(first + 1, "Lunch", "shall we have lunch on friday", "bob@example.com", 6300000100, 300),
				MailSource.M(first + 2, "Payment", "the payment of the invoice is late", "carl@example.com", 6300000200, 90000));
		}

		[Fact]
		public void DocIdsStartAtStartingDocIdAndGoOnAcrossJobs()
		{
			using (TempDir dir = new TempDir())
			{
				string index0 = Path.Combine(dir.Path, "index0");
				Engine.CreateIndex(index0, 100);
				MailSource first = ThreeMails(1);
				Engine.Add(index0, first);
				Assert.Equal(100, first.DocIds[1]);
				Assert.Equal(102, first.DocIds[3]);
				Assert.Equal(102, first.DocId);

				MailSource second = new MailSource(MailSource.M(4, "More", "another one", "dan@example.com", 6300000300, 10));
				Engine.Add(index0, second);
				Assert.Equal(103, second.DocId);
				Assert.Equal(4u, IndexJob.GetIndexInfo(index0).DocCount);
			}
		}

		[Fact]
		public void DocumentWithoutContentIsReportedToTheSource()
		{
			using (TempDir dir = new TempDir())
			{
				string index0 = Path.Combine(dir.Path, "index0");
				Engine.CreateIndex(index0, 1);
				MailSource source = new MailSource(MailSource.M(1, "empty", null, "x@example.com", 1, 1), MailSource.M(2, "ok", "text", "y@example.com", 1, 1));
				Engine.Add(index0, source);
				Assert.Equal(new[] { 1 }, source.Failed.ToArray());
				Assert.Equal(1, source.DocIds[2]);
			}
		}

		[Fact]
		public void MergeKeepsDocIdsAndRemoveListedRemovesByName()
		{
			using (TempDir dir = new TempDir())
			{
				string main = Path.Combine(dir.Path, "index");
				Engine.CreateIndex(main, 1);
				Engine.CreateIndex(main + "0", 1);
				Engine.Add(main + "0", ThreeMails(1));
				Engine.CreateIndex(main + "1", 4);
				Engine.Add(main + "1", ThreeMails(11));

				using (IndexJob merge = new IndexJob())
				{
					merge.IndexPath = main;
					merge.IndexesToMerge.Add(main + "0");
					merge.IndexesToMerge.Add(main + "1");
					merge.ActionMerge = true;
					merge.ExecuteInThread();
					while (!merge.IsThreadDone(100, new IndexProgressInfo()))
					{
					}
					Assert.Equal(0, merge.Errors.Count);
				}

				// A merge run again (after a crash before the sub-indexes were deleted) adds no doubles.
				using (IndexJob again = new IndexJob())
				{
					again.IndexPath = main;
					again.IndexesToMerge.Add(main + "0");
					again.IndexesToMerge.Add(main + "1");
					again.ActionMerge = true;
					Assert.True(again.Execute());
				}

				SearchJob all = Engine.Search("xfirstword", "", null, main);
				Assert.Equal("6,5,4,3,2,1", Engine.Ids(all.Results));
				all.Results.GetNthDoc(3);
				Assert.Equal("3", all.Results.CurrentItem.UserFields["marcid"]);

				// The indexer's GetLastDocId: the first hit of xfirstword is the highest DocId.
				SearchJob last = new SearchJob();
				last.Request = "xfirstword";
				last.SearchFlags = (SearchFlags)0x41900;
				last.IndexesToSearch.Add(main);
				last.AutoStopLimit = 1;
				Assert.True(last.Execute());
				last.Results.GetNthDoc(0);
				Assert.Equal(6, last.Results.CurrentItem.DocId);

				string list = Path.Combine(dir.Path, "remove.txt");
				File.WriteAllLines(list, new[] { "docname_2", "docname_12" });
				using (IndexJob remove = new IndexJob())
				{
					remove.IndexPath = main;
					remove.ActionRemoveListed = true;
					remove.ToRemoveListName = list;
					Assert.True(remove.Execute());
				}
				Assert.Equal("6,4,3,1", Engine.Ids(Engine.Search("xfirstword", "", null, main).Results));
			}
		}
	}
}
