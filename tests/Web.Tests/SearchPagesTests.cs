using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Diagnostics;
using System.Text.RegularExpressions;
using BradaTro.Ada.Security;
using BradaTro.CS;
using Core.Tests;
using Xunit;
using static Web.Tests.WebSiteFixture;

namespace Web.Tests
{
	/// <summary>
	/// The archive site (Store with alice's archived message) and the Search component (BradaTro.Search.exe: the
	/// /Query, /Meta and /Management objects and the IndexScheduler plug-in) with a search index of the store, so
	/// the search page runs its searches through SearchQuery over the store's index.
	/// </summary>
	public class SearchSiteFixture : ArchiveSiteFixture, IDisposable
	{
		public const int SearchPort = 8019;
		private Process search;

		public SearchSiteFixture()
		{
			try
			{
				using (new AdaCallContext(new AdaFormsIdentity("admin", "Admin#2026")))
				{
					// The store's index (its scheduler every second), set before the Search component reads its configuration.
					string indexRoot = Path.Combine(BaseDir, "Search", "Index");
					CSSearch config = new CSSearch();
					IndexData index = new IndexData();
					index.DatabaseId = StoreGuid;
					index.RootPath = indexRoot;
					index.Active = true;
					config.DBData.Add(index);
					config.SchedulerConfiguration.SetInterval(1000);
					Remote<CSCoordinator>(CorePort, "CS").Search = config;
					search = InstallTree.StartService(BaseDir, "Search", SearchPort);
					if (!Remote<global::Search.Query.SearchQuery>(SearchPort, "Query").CreateIndex(new Guid(StoreGuid), indexRoot))
						throw new InvalidOperationException("The Search component did not create the index.");
				}
			}
			catch
			{
				((IDisposable)this).Dispose();
				throw;
			}
		}

		void IDisposable.Dispose()
		{
			if (search != null)
				InstallTree.Stop(search);
			search = null;
			Dispose();
		}
	}

	/// <summary>
	/// The search page (Navigation's Search node): the simple search with its results list, and a search saved as a
	/// search folder (Navigation's SearchFolders node), in the browser's order of requests (the page, the view
	/// master's Load request, then the buttons).
	/// </summary>
	public class SearchPagesTests : IClassFixture<SearchSiteFixture>
	{
		private const string Options = "ctl00$plhContent$SimpleOptions$";
		private readonly SearchSiteFixture site;

		public SearchPagesTests(SearchSiteFixture site)
		{
			this.site = site;
		}

		[Fact]
		public void A_simple_search_with_no_hits_shows_the_empty_results_list()
		{
			CookieContainer cookies = site.SignIn("alice", "Alice#2026");

			// The search went to the Search component (a failed search shows its error) and found nothing.
			string results = Search(cookies, "zeppelin");
			Assert.Matches("<tr class=\"GridNoRecords\">\\s*<td colspan=\"6\">No e-mails found.</td>", results);
			Assert.DoesNotContain("DisplayWarning(\"", results);
			Assert.DoesNotContain(ArchiveSiteFixture.Subject, results);
		}

		[Fact]
		public void A_search_saved_as_a_search_folder_is_listed_and_runs_from_its_folder()
		{
			CookieContainer cookies = site.SignIn("alice", "Alice#2026");

			Dictionary<string, string> form = FormOf(Load(cookies, "search.aspx"));
			form["__EVENTTARGET"] = "";
			form["__EVENTARGUMENT"] = "";
			form[Options + "txtSimpleInput"] = "zeppelin";
			form[Options + "lbDateLimit"] = "any";
			form[Options + "txtSearchName"] = "Airships";
			form[Options + "butSaveSearch"] = "Save search folder";
			string saved = site.Page(cookies, "search.aspx", Form(form));
			string folder = Regex.Match(saved, @"RefreshAndOpenDirect\('(searchfolder\.aspx\?folderid=[0-9a-f-]{36})'\)").Groups[1].Value;
			Assert.NotEqual("", folder);

			// The folder list (folders.aspx) opens it; the folder runs its search into the results list.
			string list = Load(cookies, "folders.aspx");
			Assert.Contains(">Airships</span>", list);
			Assert.Contains("location.replace(&#39;" + folder + "&#39;)", list);
			string results = Load(cookies, folder);
			Assert.Contains("SetTitle('Search folder - Airships')", results);
			Assert.Matches("<tr class=\"GridNoRecords\">\\s*<td colspan=\"6\">No e-mails found.</td>", results);
		}

		/// <summary>The page as the view master's Load request gives it (its content).</summary>
		private string Load(CookieContainer cookies, string path)
		{
			Response page = site.Get(cookies, path);
			Assert.Equal(200, page.Status);
			Dictionary<string, string> form = Hidden(page.Body);
			form["__EVENTTARGET"] = Regex.Match(page.Body, @"__doPostBack\('([^']*AjaxManager1)'").Groups[1].Value;
			form["__EVENTARGUMENT"] = "Load";
			return site.Page(cookies, path, Form(form));
		}

		/// <summary>The search page, its Load request, then the simple search for words.</summary>
		private string Search(CookieContainer cookies, string words)
		{
			string loaded = Load(cookies, "search.aspx");
			Assert.Contains("name=\"" + Options + "txtSimpleInput\"", loaded);

			Dictionary<string, string> form = FormOf(loaded);
			form["__EVENTTARGET"] = "";
			form["__EVENTARGUMENT"] = "";
			form[Options + "txtSimpleInput"] = words;
			form[Options + "lbDateLimit"] = "any";
			form[Options + "butSearchSimple"] = "Search";
			return site.Page(cookies, "search.aspx", Form(form));
		}
	}
}
