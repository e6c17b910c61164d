using System.IO;
using dtSearch.Engine;
using Xunit;

namespace Search.Tests
{
	public class SearchJobTests
	{
		private static string MakeIndex(TempDir dir)
		{
			Engine.SetQueryOptions();
			string index = Path.Combine(dir.Path, "index0");
			Engine.CreateIndex(index, 1);
			Engine.Add(index, new MailSource(
				MailSource.M(1, "Invoice March", "please find the invoice attached", "anna@example.com", 6300000000, 1500),
				MailSource.M(2, "Lunch", "shall we have lunch on friday and", "bob@example.com", 6300000100, 300),
				MailSource.M(3, "Payment", "the payment of the invoice is late", "carl@example.com", 6300000200, 90000)));
			return index;
		}

		[Fact]
		public void QueryServiceSyntax()
		{
			using (TempDir dir = new TempDir())
			{
				string index = MakeIndex(dir);
				// BuildQ: a field condition and a body condition.
				Assert.Equal("3", Engine.Ids(Engine.Search("(subject __contains( payment __or lunch )) __and ( invoice )", "", null, index).Results));
				// Phrases, and words side by side read as a phrase.
				Assert.Equal("1", Engine.Ids(Engine.Search("( \"invoice attached\" )", "", null, index).Results));
				Assert.Equal("3", Engine.Ids(Engine.Search("( invoice is late )", "", null, index).Results));
				// A leading "and not", and a plain "and" that is a word because connectors are renamed.
				Assert.Equal("2", Engine.Ids(Engine.Search("__and __not ( invoice )", "", null, index).Results));
				Assert.Equal("2", Engine.Ids(Engine.Search("( friday and )", "", null, index).Results));
				// An address, as SplitIntoSearchTerms builds it, and a wildcard.
				Assert.Equal("2", Engine.Ids(Engine.Search("(  \"bob@example.com\"  __or bob example.com  __or mail(bob@example.com) )", "", null, index).Results));
				Assert.Equal("1,3", Engine.Ids(Engine.Search("( invo* )", "", null, index).Results).Replace("3,1", "1,3"));
			}
		}

		[Fact]
		public void XFilterRangesOnFields()
		{
			using (TempDir dir = new TempDir())
			{
				string index = MakeIndex(dir);
				// BuildXFilter: the coarse field ORed with the exact one.
				string range = "(xfilter(word \"recvdated::0630000005~~0630000015\" ) __or xfilter(word \"recvdate::6300000000~~6300000000\" ))";
				SearchJob job = Engine.Search("xfirstword", range, null, index);
				Assert.Equal("2,1", Engine.Ids(job.Results));
				Assert.Equal("", Engine.Ids(Engine.Search("xfirstword", "(xfilter() __or xfilter(word \"msgsize::0000000001~~0000000002\" ))", null, index).Results));
			}
		}

		[Fact]
		public void FilterSelectsDocIdsPerIndex()
		{
			using (TempDir dir = new TempDir())
			{
				string index = MakeIndex(dir);
				SearchFilter user = new SearchFilter();
				int slot = user.AddIndex(index);
				user.SelectNone(slot);
				user.SelectItems(slot, 1, 3, true);
				user.SelectItems(slot, 2, 2, false);
				// As _search merges the per-database filters into one.
				SearchFilter merged = new SearchFilter();
				merged.Or(user);
				Assert.Equal(1, merged.IndexCount);
				Assert.True(merged.Equals(user));
				Assert.Equal("3,1", Engine.Ids(Engine.Search("xfirstword", "", merged, index).Results));

				SearchFilter other = new SearchFilter();
				other.AddIndex(Path.Combine(dir.Path, "elsewhere"));
				Assert.Equal(0, Engine.Search("xfirstword", "", other, index).Results.Count);
			}
		}

		[Fact]
		public void SortByFieldAsNumberAndWhichIndex()
		{
			using (TempDir dir = new TempDir())
			{
				string index = MakeIndex(dir);
				string index1 = Path.Combine(dir.Path, "index1");
				Engine.CreateIndex(index1, 4);
				Engine.Add(index1, new MailSource(MailSource.M(9, "Big", "invoice copy", "dan@example.com", 6300000300, 5000)));

				SearchJob job = Engine.Search("( invoice )", "", null, index, index1);
				job.Results.Sort(SortFlags.dtsSortFieldAsNumber | SortFlags.dtsSortCaseInsensitive, "msgsize");
				Assert.Equal("3,4,1", Engine.Ids(job.Results));
				job.Results.GetNthDoc(1);
				Assert.Equal(1, job.Results.CurrentItem.WhichIndex);
				job.Results.Sort(SortFlags.dtsSortFieldAsNumber | SortFlags.dtsSortCaseInsensitive | SortFlags.dtsSortReverseOrder, "msgsize");
				Assert.Equal("1,4,3", Engine.Ids(job.Results));
			}
		}

		[Fact]
		public void CachedIndexSeesNewDocumentsOnceClosed()
		{
			using (TempDir dir = new TempDir())
			{
				string index = MakeIndex(dir);
				// Search.Query in cache mode: no automatic reopen, the file watcher closes the index.
				using (IndexCache cache = new IndexCache(50))
				{
					cache.AutoCloseTime = -1;
					cache.AutoReopenTime = -1;
					SearchJob job = new SearchJob();
					job.Request = "xfirstword";
					job.IndexesToSearch.Add(index);
					job.SetIndexCache(cache);
					Assert.True(job.Execute());
					Assert.Equal(3, job.FileCount);
					Assert.Equal(1, cache.OpenIndexCount);

					Engine.Add(index, new MailSource(MailSource.M(4, "Late", "late mail", "eve@example.com", 1, 1)));
					Assert.True(job.Execute());
					Assert.Equal(3, job.FileCount);
					Assert.True(cache.CloseIndex(index));
					Assert.True(job.Execute());
					Assert.Equal(4, job.FileCount);
				}
			}
		}

		[Fact]
		public void SyntaxErrorIsReported()
		{
			using (TempDir dir = new TempDir())
			{
				string index = MakeIndex(dir);
				SearchJob job = new SearchJob();
				job.Request = "(subject __contains( invoice )";
				job.IndexesToSearch.Add(index);
				Assert.False(job.Execute());
				Assert.Equal((int)ErrorCodes.dtsErrorSyntax, job.Errors.Code(0));
			}
		}
	}
}
