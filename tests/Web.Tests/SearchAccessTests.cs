using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using BradaTro.Ada.Elements;
using BradaTro.Ada.Security;
using BradaTro.CS;
using Search.Query;
using Xunit;

namespace Web.Tests
{
	/// <summary>
	/// The Search component's /Query as the web UI calls it (SearchResults: the signed-in user's call context over the
	/// Ada channel): the meta filter of a search is the caller's, not the Search service account's.
	/// </summary>
	public class SearchAccessTests : IClassFixture<SearchSiteFixture>
	{
		private readonly SearchSiteFixture site;

		public SearchAccessTests(SearchSiteFixture site)
		{
			this.site = site;
		}

		[Fact]
		public void A_user_finds_his_own_archived_mail_and_another_user_does_not()
		{
			// alice owns the archived message.
			Assert.Equal(site.MessageId, Assert.Single(Found("alice", "Alice#2026")).BradatroId);

			Assert.Empty(Search("bob", "Bob#2026").Hits);
		}

		[Fact]
		public void A_manager_finds_the_mail_of_the_managed_group()
		{
			// carol manages the Compliance group (alice).
			using (new AdaCallContext(new AdaFormsIdentity("admin", "Admin#2026")))
			{
				CSCoordinator cs = WebSiteFixture.Remote<CSCoordinator>(WebSiteFixture.CorePort, "CS");
				CSSecurity security = cs.Security;
				ManagedGroup carol = new ManagedGroup();
				carol.Manager = "0d2a5b7e-1c3f-4e6a-9b8d-000000000005";
				carol.Group = "0d2a5b7e-1c3f-4e6a-9b8d-100000000004";
				security.AccessGroups = (security.AccessGroups ?? new ManagedGroup[0]).Concat(new[] { carol }).ToArray();
				cs.Security = security;
			}

			Assert.Equal(site.MessageId, Assert.Single(Found("carol", "Carol#2026")).BradatroId);
		}

		[Fact]
		public void A_search_is_audited_through_the_Store_from_the_Search_services_domain()
		{
			// The domain the attendant service gives the remoting host (Search.Query's): its configuration file, the
			// remoting configuration loaded from it as the host does (its channel on a free port: 8019 is taken). The domain
			// loads this test's own copies of the assemblies: Mono shares an assembly's resolved references across domains.
			string bin = Path.Combine(site.BaseDir, "Search", "Bin");
			string config = Path.Combine(bin, "search-audit-test.config");
			File.WriteAllText(config, File.ReadAllText(Path.Combine(bin, "BradaTro.Search.Remoting.exe.config")).Replace("port=\"8019\"", "port=\"0\""));
			AppDomain domain = AppDomain.CreateDomain("Search audit", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
			try
			{
				SearchAuditProbe probe = (SearchAuditProbe)domain.CreateInstanceFromAndUnwrap(typeof(SearchAuditProbe).Assembly.Location, typeof(SearchAuditProbe).FullName);
				string trace = probe.AuditSearch(config);
				Assert.DoesNotContain("Add audit trail failed", trace);
			}
			finally
			{
				AppDomain.Unload(domain);
			}
		}

		/// <summary>The hits of the user's search once there are any: the indexer takes the message in within its first runs.</summary>
		private List<SimpleMessage> Found(string user, string password)
		{
			SearchEmailResults found = Search(user, password);
			for (Stopwatch watch = Stopwatch.StartNew(); found.Hits.Count == 0 && watch.Elapsed < TimeSpan.FromMinutes(2); Thread.Sleep(1000))
				found = Search(user, password);
			return found.Hits;
		}

		private SearchEmailResults Search(string user, string password)
		{
			SearchOptions so = new SearchOptions();
			so.DBIds.Add(site.StoreGuid);
			so.Fields.Add(new FieldOpt("subject", "quarterly"));
			so.HitsPerPage = 25;
			using (new AdaCallContext(new AdaFormsIdentity(user, password)))
				return WebSiteFixture.Remote<SearchQuery>(SearchSiteFixture.SearchPort, "Query").Search(so, new SearchOptions_ex(), null);
		}
	}

	/// <summary>
	/// Runs in the Search service's domain: the audit entry of a search as Search.Query's AuditHelper makes it
	/// (AuditDataUpload.AddAuditTrail), with what the domain traces meanwhile.
	/// </summary>
	public class SearchAuditProbe : MarshalByRefObject
	{
		public string AuditSearch(string remotingConfig)
		{
			System.Runtime.Remoting.RemotingConfiguration.Configure(remotingConfig, false);
			StringWriter trace = new StringWriter();
			Trace.Listeners.Add(new TextWriterTraceListener(trace));
			BradaTro.Store.AuditDataUpload.AddAuditTrail("LANDETRO.MailArchiver.Search", "LANDETRO\\alice", "Alice Archer",
				new Guid("0d2a5b7e-1c3f-4e6a-9b8d-000000000003"), "Search", true, "Stores: 1;", "Hits: 1;");
			Trace.Flush();
			return trace.ToString();
		}
	}
}
