using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml;
using BradaTro.Ada.Security;
using BradaTro.CS;
using Tests.Shared;
using Xunit;
using static Web.Tests.WebSiteFixture;

namespace Web.Tests
{
	/// <summary>
	/// The archive site with the shipped auditing section (a Firebird audit database, the Store's Data/audit.fdb, made on
	/// first use), a message archived under a retention policy that is then shortened to 0 days, and the Store's daily
	/// maintenance (the retention job) due 75 seconds after the services start: the store audit of the archiving, and
	/// the retention audit of the run that deletes the message.
	/// </summary>
	public class AuditReportSiteFixture : ArchiveSiteFixture
	{
		public const string RuleName = "Expired figures";

		public AuditReportSiteFixture()
			: base(DailyRetentionSoon)
		{
			using (new AdaCallContext(new AdaFormsIdentity("admin", "Admin#2026")))
				Remote<CSCoordinator>(CorePort, "CS").Retention = Retention(3650);
			// The message is archived under the rule once the Store's configuration cache (2 seconds) has it (the store
			// keeps the rule of each message); then the rule is shortened, and the retention job deletes it.
			Store.Core.EmailMessageRetrieval retrieval = Remote<Store.Core.EmailMessageRetrieval>(StorePort, "EmailRetrieval");
			for (DateTime until = DateTime.Now.AddSeconds(40); ; System.Threading.Thread.Sleep(1000))
			{
				int id = Upload();
				using (new AdaCallContext(new AdaFormsIdentity("alice", "Alice#2026")))
				{
					if (retrieval.GetMessage(new Guid(StoreGuid), id).RuleId == RuleGuid || DateTime.Now > until)
						break;
				}
			}
			using (new AdaCallContext(new AdaFormsIdentity("admin", "Admin#2026")))
				Remote<CSCoordinator>(CorePort, "CS").Retention = Retention(0);
		}

		/// <summary>The daily run with the retention job due 75 seconds on, with passes every 3 seconds.</summary>
		private static void DailyRetentionSoon(string baseDir)
		{
			string file = Path.Combine(baseDir, "Store", "Data", "MaintenanceSettings.xml");
			XmlDocument settings = new XmlDocument();
			settings.Load(file);
			settings.SelectSingleNode("/MaintenanceSettings/Interval").InnerText = "0.05";
			settings.SelectSingleNode("/MaintenanceSettings/DailyMaintenance").InnerText = DateTime.Now.AddSeconds(75).ToString("yyyy-MM-ddTHH:mm:ss");
			settings.Save(file);
		}


		private static readonly string RuleGuid = Guid.NewGuid().ToString();

		private static CSRetention Retention(int days)
		{
			Rule rule = new Rule();
			rule.Guid = RuleGuid;
			rule.Description = RuleName;
			rule.Enabled = true;
			rule.Priority = 1;
			rule.Condition = new SimpleCondition(PropertyType.Subject, OperatorType.LIKE, "*figures*");
			rule.AddAction(new BradaTro.CS.Action(ActionType.Delete, "", "", days));
			Policy policy = new Policy();
			policy.MessageType = MessageType.Eml;
			policy.Enabled = true;
			policy.Rules = new Rule[] { rule };
			CSRetention retention = new CSRetention();
			retention.Enabled = true;
			retention.Policies = new Policy[] { policy };
			return retention;
		}
	}

	/// <summary>
	/// The data handling audit reports (Auditing, Auditing reports, Data handling): archived e-mails, retention
	/// policy runs and bulk imports, each a view master page whose Load request binds its list from the audit
	/// database through the Store's /AuditRetrieval.
	/// </summary>
	public class AuditReportPagesTests : IClassFixture<AuditReportSiteFixture>
	{
		private readonly AuditReportSiteFixture site;

		public AuditReportPagesTests(AuditReportSiteFixture site)
		{
			this.site = site;
		}

		[Fact]
		public void The_archived_emails_report_lists_the_archiving_of_the_message()
		{
			string list = Report("archivedemails.aspx", "Archive 2026", 40);
			Assert.Matches(@"Archive 2026</td>\s*<td[^>]*>1</td>", list);
		}

		[Fact]
		public void The_retention_report_lists_the_run_of_the_policy()
		{
			string list = Report("auditing_retentionpolicy.aspx", AuditReportSiteFixture.RuleName, 150);
			Assert.Matches(AuditReportSiteFixture.RuleName + @"</td>\s*<td[^>]*>1</td>", list);
			// A row opens the run's details, which show the policy's rules as they were.
			string link = Regex.Match(System.Web.HttpUtility.HtmlDecode(list), @"openWindow\('(auditing_retentionpolicyview\.aspx\?[^']*)'\)").Groups[1].Value;
			string view = site.Get(site.SignIn("admin", "Admin#2026"), link).Body;
			Assert.Contains(">" + AuditReportSiteFixture.RuleName + "</span>", view);
			Assert.DoesNotContain("<div class=\"printError\">", view);
		}

		[Fact]
		public void The_retention_report_puts_the_latest_run_on_top()
		{
			AddRun("Older run", 5, new DateTime(2025, 3, 1, 9, 0, 0));
			AddRun("Newer run", 3, new DateTime(2025, 3, 2, 9, 0, 0));

			// Opened, and applied with the first order of the date sort (latest on top).
			string list = Report("auditing_retentionpolicy.aspx", "Older run", 20);
			Assert.True(list.IndexOf("Newer run") < list.IndexOf("Older run"));
			list = Apply("auditing_retentionpolicy.aspx", list, 0);
			Assert.True(list.IndexOf("Newer run") < list.IndexOf("Older run"));
		}

		[Fact]
		public void The_retention_report_puts_the_run_that_deleted_most_on_top()
		{
			AddRun("Big run", 9, new DateTime(2025, 4, 1, 9, 0, 0));
			AddRun("Small run", 2, new DateTime(2025, 4, 2, 9, 0, 0));

			// Applied with the deleted e-mails sort and its first order (biggest on top).
			string list = Apply("auditing_retentionpolicy.aspx", Report("auditing_retentionpolicy.aspx", "Big run", 20), 3);
			Assert.True(list.IndexOf("Big run") < list.IndexOf("Small run"));
		}

		[Fact]
		public void The_bulk_import_report_renders_its_rows()
		{
			Store.Audit.AuditSource import = Store.Audit.AuditSource.Import;
			Remote<BradaTro.Store.AuditDataUpload>(StorePort, "AuditUpload")._AddAuditTrail("LANDETRO.MAR", new Guid(site.StoreGuid), 42, new DateTime(2026, 12, 1, 9, 30, 0), import);

			string list = Report("auditing_bulkimport.aspx", ">42<", 20);
			Assert.Matches(@"Archive 2026</td>\s*<td[^>]*>42</td>", list);
		}

		private void AddRun(string rule, int messages, DateTime date)
		{
			Remote<BradaTro.Store.AuditDataUpload>(StorePort, "AuditUpload")._AddAuditTrail("LANDETRO.MAR", new Guid(site.StoreGuid), Guid.NewGuid(), rule, "", messages, date);
		}

		/// <summary>The report after its Apply button, posted from page with the sort column sortBy and the first order.</summary>
		private string Apply(string page, string report, int sortBy)
		{
			CookieContainer cookies = site.SignIn("admin", "Admin#2026");
			Dictionary<string, string> form = Hidden(report);
			string combo = Regex.Match(report, "name=\"([^\"]*comboSortBy)\\$index\"").Groups[1].Value;
			form[combo + "$index"] = sortBy.ToString();
			form[Regex.Match(report, "name=\"([^\"]*btnApplySortingFiltering)\"").Groups[1].Value] = "Apply";
			Response applied = site.Post(cookies, page, Form(form));
			Assert.Equal(200, applied.Status);
			return applied.Body;
		}

		/// <summary>The report page of admin after its Load request, once it shows text (within seconds).</summary>
		private string Report(string page, string text, int seconds)
		{
			CookieContainer cookies = site.SignIn("admin", "Admin#2026");
			Response loaded = null;
			for (DateTime until = DateTime.Now.AddSeconds(seconds); ; System.Threading.Thread.Sleep(2000))
			{
				Response report = site.Get(cookies, page);
				Assert.Equal(200, report.Status);
				Dictionary<string, string> form = Hidden(report.Body);
				form["__EVENTTARGET"] = Regex.Match(report.Body, @"__doPostBack\('([^']*AjaxManager1)'").Groups[1].Value;
				form["__EVENTARGUMENT"] = "Load";
				loaded = site.Post(cookies, page, Form(form));
				Assert.Equal(200, loaded.Status);
				if (loaded.Body.Contains(text) || DateTime.Now > until)
					break;
			}
			Assert.Contains(text, loaded.Body);
			return loaded.Body;
		}
	}
}
