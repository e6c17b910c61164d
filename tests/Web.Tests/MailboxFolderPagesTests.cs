using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using BradaTro.Ada.Security;
using BradaTro.CS;
using Xunit;
using static Web.Tests.WebSiteFixture;

namespace Web.Tests
{
	/// <summary>
	/// A mailbox folder of the navigation tree with its e-mails (mailbox.aspx), the label look-up of the
	/// categorization wizard's combo (labelsstreamer.aspx) and the help page (help.aspx).
	/// </summary>
	public class MailboxFolderPagesTests : IClassFixture<ArchiveSiteFixture>
	{
		private const string Alice = "0d2a5b7e-1c3f-4e6a-9b8d-000000000003";
		private readonly ArchiveSiteFixture site;

		public MailboxFolderPagesTests(ArchiveSiteFixture site)
		{
			this.site = site;
		}

		[Fact]
		public void A_mailbox_folder_opened_from_the_tree_lists_its_archived_message()
		{
			CookieContainer cookies = site.SignIn("alice", "Alice#2026");
			string shown;
			string page = OpenInbox(cookies, out shown);
			Assert.Contains(">" + ArchiveSiteFixture.Subject + "<", page);
			string link = HttpUtility.HtmlDecode(Regex.Match(page, @"openWindow\(&#39;(mailview\.aspx\?.*?)&#39;\)").Groups[1].Value);
			Assert.Equal("mailview.aspx?id=" + site.MessageId + "&connectionId=" + site.StoreGuid, link);
		}

		[Fact]
		public void A_mailbox_folder_of_someone_else_is_refused()
		{
			// Bob is neither Alice's manager nor a user with full access.
			string shown;
			string page = OpenInbox(site.SignIn("bob", "Bob#2026"), out shown);
			Assert.Contains("DisplayMessage(\"You may not see the archived e-mail of this mailbox.\")", shown);
			Assert.DoesNotContain(ArchiveSiteFixture.Subject, page);
		}

		/// <summary>
		/// Adds Alice's mailbox to the user's tree on the Mailboxes page (with the hidden node its folders map
		/// through) and opens its first folder (the Inbox) as the tree links it; the folder's e-mails come with the
		/// view master's Load request (a postback here). shown: the page as first shown, before the Load request.
		/// </summary>
		private string OpenInbox(CookieContainer cookies, out string shown)
		{
			string page = site.Page(cookies, "mailboxlist.aspx", null);
			Dictionary<string, string> form = FormOf(page);
			string combo = Regex.Match(page, "name=\"([^\"]*comboUsersNoAlls)\\$value\"").Groups[1].Value;
			form[combo + "$value"] = Alice;
			form[combo + "$text"] = "Alice Archer";
			form[Regex.Match(page, "name=\"([^\"]*AddButton)\"").Groups[1].Value] = "Add";
			page = site.Page(cookies, "mailboxlist.aspx", Form(form));
			form = FormOf(page);
			form[Regex.Match(page, "name=\"([^\"]*butSave)\"").Groups[1].Value] = "Save";
			site.Page(cookies, "mailboxlist.aspx", Form(form));

			string folder = "mailbox.aspx?path=" + Alice + "|0";
			page = shown = site.Page(cookies, folder, null);
			form = Hidden(page);
			form["__EVENTTARGET"] = Regex.Match(page, @"__doPostBack\('([^']*AjaxManager1)'").Groups[1].Value;
			form["__EVENTARGUMENT"] = "Load";
			return site.Page(cookies, folder, Form(form));
		}

		[Fact]
		public void The_labels_streamer_offers_the_categorization_labels()
		{
			CategoryRule rule = new CategoryRule();
			rule.Guid = Guid.NewGuid().ToString();
			rule.Description = "Invoices";
			rule.AddLabel(new CategorizationLabel("Finance"));
			CSCategory category = new CSCategory();
			category.Rules = new[] { rule };
			using (new AdaCallContext(new AdaFormsIdentity("admin", "Admin#2026")))
				Remote<CSCoordinator>(CorePort, "CS").Category = category;

			// The categorization page keeps the policies' labels in the session for the wizard's label combo.
			CookieContainer cookies = site.SignIn("admin", "Admin#2026");
			site.Page(cookies, "categorization.aspx", null);
			string answer = site.Page(cookies, "labelsstreamer.aspx?rcbID=comboRetentionLabels&text=&itemCount=0", null);
			Assert.Contains("\"text\":\"Finance\"", answer);
		}

		[Fact]
		public void The_help_page_shows_the_users_help()
		{
			string page = site.Page(site.SignIn("alice", "Alice#2026"), "help.aspx", null);
			Assert.Matches("<iframe[^>]*id=\"HelpContentFrame\"[^>]*src=\"help/en/user/helpcontents1.htm\"", page);
		}
	}
}
