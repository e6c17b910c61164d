using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using BradaTro.Ada.Security;
using Xunit;

namespace Web.Tests
{
	/// <summary>The archive site with a second message of alice's, an HTML one with an attachment.</summary>
	public class MailboxSiteFixture : ArchiveSiteFixture
	{
		public const string AttachmentName = "figures.csv";
		public const string AttachmentText = "quarter;revenue\r\nQ4;1200\r\n";
		public const string HtmlBody = "<p>" + Body + "</p><img src=\"http://example.test/chart.png\"><script>alert(1)</script>";
		public int AttachmentMessageId { get; private set; }

		public MailboxSiteFixture()
		{
			try
			{
				using (new AdaCallContext(new AdaFormsIdentity("admin", "Admin#2026")))
					AttachmentMessageId = Upload("Content-Type: multipart/mixed; boundary=\"b1\"\r\n\r\n" +
						"--b1\r\nContent-Type: text/html; charset=utf-8\r\n\r\n" + HtmlBody + "\r\n" +
						"--b1\r\nContent-Type: text/csv; name=\"" + AttachmentName + "\"\r\nContent-Disposition: attachment; filename=\"" +
						AttachmentName + "\"\r\nContent-Transfer-Encoding: base64\r\n\r\n" +
						Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(AttachmentText)) + "\r\n--b1--\r\n", HtmlBody, AttachmentName);
			}
			catch
			{
				Dispose();
				throw;
			}
		}
	}

	/// <summary>
	/// The account list with each account's e-mail count, and the message parts the message view links to: the
	/// attachment download (attachment.aspx) and the source download (source.aspx).
	/// </summary>
	public class MailboxPagesTests : IClassFixture<MailboxSiteFixture>
	{
		private readonly MailboxSiteFixture site;

		public MailboxPagesTests(MailboxSiteFixture site)
		{
			this.site = site;
		}

		[Fact]
		public void The_account_list_shows_the_owners_count()
		{
			CookieContainer cookies = site.SignIn("alice", "Alice#2026");
			Response list = site.Get(cookies, "list.aspx");
			Assert.Equal(200, list.Status);
			// The view master's Load request (a postback here) binds the list.
			Dictionary<string, string> form = WebSiteFixture.Hidden(list.Body);
			form["__EVENTTARGET"] = Regex.Match(list.Body, @"__doPostBack\('([^']*AjaxManager1)'").Groups[1].Value;
			form["__EVENTARGUMENT"] = "Load";
			string loaded = site.Page(cookies, "list.aspx", WebSiteFixture.Form(form));
			Assert.Matches("alice@example.test</td>\\s*<td[^>]*><span class=\"accountCount\">2</span>", loaded);
		}

		[Fact]
		public void A_mailbox_added_and_saved_shows_in_the_tree_with_its_folders()
		{
			const string alice = "0d2a5b7e-1c3f-4e6a-9b8d-000000000003";
			CookieContainer cookies = site.SignIn("alice", "Alice#2026");
			string page = site.Page(cookies, "mailboxlist.aspx", null);
			Dictionary<string, string> form = WebSiteFixture.FormOf(page);
			string combo = Regex.Match(page, "name=\"([^\"]*comboUsersNoAlls)\\$value\"").Groups[1].Value;
			form[combo + "$value"] = alice;
			form[combo + "$text"] = "Alice Archer";
			form[Regex.Match(page, "name=\"([^\"]*AddButton)\"").Groups[1].Value] = "Add";
			page = site.Page(cookies, "mailboxlist.aspx", WebSiteFixture.Form(form));
			Assert.Contains(">Alice Archer<", page);

			form = WebSiteFixture.FormOf(page);
			form[Regex.Match(page, "name=\"([^\"]*butSave)\"").Groups[1].Value] = "Save";
			site.Page(cookies, "mailboxlist.aspx", WebSiteFixture.Form(form));
			Assert.Contains("mailboxroot.aspx?path=" + alice, site.Page(cookies, "navigation.aspx", null));

			// The mailbox node opens the mailbox's folders, filled by the view master's Load request.
			page = site.Page(cookies, "mailboxroot.aspx?path=" + alice, null);
			form = WebSiteFixture.Hidden(page);
			form["__EVENTTARGET"] = Regex.Match(page, @"__doPostBack\('([^']*AjaxManager1)'").Groups[1].Value;
			form["__EVENTARGUMENT"] = "Load";
			page = site.Page(cookies, "mailboxroot.aspx?path=" + alice, WebSiteFixture.Form(form));
			Assert.Contains(">Mailbox of Alice Archer (LANDETRO\\alice)</span>", page);
			Assert.Contains("Value:&#39;mailbox.aspx?path=" + alice + "|0&#39;", page);
		}

		[Fact]
		public void The_attachment_link_of_the_message_view_downloads_the_attachment()
		{
			CookieContainer cookies = site.SignIn("alice", "Alice#2026");
			string view = site.Page(cookies, "mailview.aspx?id=" + site.AttachmentMessageId + "&connectionId=" + site.StoreGuid, null);
			string link = HttpUtility.HtmlDecode(Regex.Match(view, "href='[^']*/MailArchiver/(attachment\\.aspx\\?[^']*)'").Groups[1].Value);
			Assert.Equal("attachment.aspx?id=" + site.AttachmentMessageId + "&connectionId=" + site.StoreGuid + "&aid=0", link);
			Assert.Equal(MailboxSiteFixture.AttachmentText, site.Page(cookies, link, null));
		}

		[Fact]
		public void The_body_of_an_HTML_message_comes_scrubbed_with_or_without_images_and_for_print()
		{
			CookieContainer cookies = site.SignIn("alice", "Alice#2026");
			string body = "body.aspx?id=" + site.AttachmentMessageId + "&connectionId=" + site.StoreGuid;
			foreach (string view in new[] { "", "&noimages=true", "&print=true" })
			{
				string html = site.Page(cookies, body + view, null);
				Assert.Contains("<p>" + ArchiveSiteFixture.Body + "</p>", html);
				Assert.DoesNotContain("<script>", html);
				Assert.Equal(view != "&noimages=true", html.Contains("<img src=\"http://example.test/chart.png\">"));
			}
		}

		[Fact]
		public void The_body_of_an_HTML_message_asked_for_in_an_unknown_code_page_comes_in_the_default_one()
		{
			CookieContainer cookies = site.SignIn("alice", "Alice#2026");
			string html = site.Page(cookies, "body.aspx?id=" + site.AttachmentMessageId + "&connectionId=" + site.StoreGuid + "&cp=x-unknown", null);
			Assert.Contains("<p>" + ArchiveSiteFixture.Body + "</p>", html);
		}

		[Fact]
		public void An_attachment_link_without_a_message_is_refused()
		{
			Response refused = site.Get(site.SignIn("alice", "Alice#2026"), "attachment.aspx?connectionId=" + site.StoreGuid + "&aid=0");
			Assert.Equal(500, refused.Status);
			Assert.Contains("The attachment was not found", refused.Body);
		}

		[Fact]
		public void The_download_of_the_message_view_returns_the_eml()
		{
			CookieContainer cookies = site.SignIn("alice", "Alice#2026");
			string query = "?id=" + site.MessageId + "&connectionId=" + site.StoreGuid;
			string view = site.Page(cookies, "mailview.aspx" + query, null);
			string link = HttpUtility.HtmlDecode(Regex.Match(view, @"window\.open\(&#39;(source\.aspx\?[^&]*&[^&]*&[^&]*manual)&#39;").Groups[1].Value);
			Assert.Equal("source.aspx" + query + "&download=manual", link);
			string eml = site.Page(cookies, link, null);
			Assert.StartsWith("From: Bob <bob@example.test>", eml);
			Assert.Contains("Subject: " + ArchiveSiteFixture.Subject + "\r\n", eml);
			Assert.EndsWith("\r\n\r\n" + ArchiveSiteFixture.Body + "\r\n", eml);
		}
	}
}
