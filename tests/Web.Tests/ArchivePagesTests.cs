using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using BradaTro.Ada.Security;
using BradaTro.CS;
using BradaTro.Enveloping;
using DLE;
using DLE.Base;
using Tests.Shared;
using Xunit;
using static Web.Tests.WebSiteFixture;

namespace Web.Tests
{
	/// <summary>
	/// The site with the Store component too: a Firebird archive store made by the Store's /StoreManagement,
	/// registered as the active store in the Core's configuration, and one message of alice's uploaded through
	/// the Store's /DLEAgent as the WELBETRA uploader does.
	/// </summary>
	public class ArchiveSiteFixture : WebSiteFixture
	{
		public const string Subject = "Quarterly figures";
		public const string Body = "The figures are attached below.";
		public string StoreGuid { get; private set; }
		public int MessageId { get; private set; }

		public ArchiveSiteFixture()
			: this(null)
		{
		}

		/// <summary>prepare changes the laid-out tree before the services start (as WebSiteFixture's).</summary>
		protected ArchiveSiteFixture(Action<string> prepare)
			: base(prepare)
		{
			// The Store sees a change of the configuration within 2 seconds instead of 30.
			string storeConfig = Path.Combine(BaseDir, "Store", "Bin", "BradaTro.Store.exe.config");
			File.WriteAllText(storeConfig, File.ReadAllText(storeConfig).Replace("\"CScacheTimer\" value=\"30\"", "\"CScacheTimer\" value=\"2\""));
			StartStore("BradaTro.Store.exe");
			try
			{
				using (new AdaCallContext(new AdaFormsIdentity("admin", "Admin#2026")))
				{
					StoreGuid = Guid.NewGuid().ToString();
					Register(CreateStore());
					// Until the Store's configuration cache knows the new store, an upload fails.
					for (DateTime until = DateTime.Now.AddSeconds(40); ; System.Threading.Thread.Sleep(1000))
					{
						try
						{
							MessageId = Upload();
							break;
						}
						catch (Exception) when (DateTime.Now < until)
						{
						}
					}
				}
			}
			catch
			{
				Dispose();
				throw;
			}
		}

		/// <summary>The administrator's new-store wizard: a Firebird store of the shipped schema.</summary>
		private string CreateStore()
		{
			string file = Path.Combine(BaseDir, "Store", "Data", "archive.fdb");
			string connection = "<Config xmlns=\"http://www.landetro.com/bradatro\"><SqlDatabase><File>" + file +
				"</File><Login>SYSDBA</Login><Password>masterkey</Password></SqlDatabase></Config>";
			BradaTro.Store.Management management = Remote<BradaTro.Store.Management>(StorePort, "StoreManagement");
			Store.Management.SchemaDetails details = new Store.Management.SchemaDetails(Store.Management.MessageType.Eml,
				Store.Management.DatabaseType.FireBird, Store.Management.DatabaseType.None);
			if (!management.CheckConnection(connection, details) || !management.GetSchemaType(connection, ref details)
				|| !management.CreateSchema(connection, ref details))
				throw new InvalidOperationException("The Store component did not create the archive store.");
			return connection;
		}

		private void Register(string connection)
		{
			Database db = FirebirdTestStore.Register(StoreGuid, BradaTro.CS.DatabaseType.FireBird, connection);
			db.DatabaseName = "Archive 2026";
			FirebirdTestStore.SetStores(Remote<CSCoordinator>(CorePort, "CS"), StoreGuid, db);
		}

		/// <summary>
		/// One message to alice, in one upload transaction of the agent as Core's logging step sends it (item type EML, no
		/// distributed transaction). mime: the message's content (Content-Type header on) in place of the plain body,
		/// listing the attachments named; html: the body the enveloper took from it, an HTML one.
		/// </summary>
		protected int Upload(string mime = null, string html = null, params string[] attachments)
		{
			string messageId = TestEnvelope.NewMessageId();
			string source = "From: Bob <bob@example.test>\r\nTo: Alice Archer <alice@example.test>\r\nSubject: " + Subject + "\r\n" +
				"Message-ID: " + messageId + "\r\nDate: Mon, 7 Dec 2026 10:00:00 +0000\r\nMIME-Version: 1.0\r\n" +
				(mime ?? "Content-Type: text/plain; charset=utf-8\r\n\r\n" + Body + "\r\n");
			Envelope envelope = TestEnvelope.New(Path.Combine(BaseDir, "Envelopes"), messageId, Subject, source, html ?? Body);
			if (html != null)
				envelope.Body.Type = BodyType.Html;
			envelope.Header.Priority = 1;
			envelope.Header.Addresses.Add(TestEnvelope.Address("Bob", "bob@example.test", AddressType.From));
			envelope.Header.Addresses.Add(TestEnvelope.Address("Alice Archer", "alice@example.test", AddressType.To));
			EmailUser owner = new EmailUser();
			owner.Guid = "0d2a5b7e-1c3f-4e6a-9b8d-000000000003";
			owner.UserName = "LANDETRO\\alice";
			owner.EmailAddress = "alice@example.test";
			owner.Type = AddressType.To;
			envelope.Owners.Add(owner);
			foreach (string name in attachments)
			{
				EmailAttachment attachment = new EmailAttachment();
				attachment.Name = name;
				envelope.Attachments.Add(attachment);
			}

			Hashtable envelopes = new Hashtable();
			envelopes.Add("m", envelope);
			DataItem item = new DataItem("LANDETRO.MAR", "EML");
			item.ExtraInfo = StoreGuid;
			AgentTransaction transaction = Remote<Agent>(StorePort, "DLEAgent").BeginTransaction(item, null);
			using (MemoryStream stream = new MemoryStream())
			{
				new BinaryFormatter().Serialize(stream, envelopes);
				transaction.WriteObjectStream(stream.ToArray());
			}
			Hashtable refs;
			if (!transaction.Transfer(out refs))
				throw new InvalidOperationException("The store did not take the message.");
			return (int)refs["m"];
		}
	}

	/// <summary>
	/// The end-user archive pages: Browse with its conversation list, and the message view popup with the body
	/// it loads from body.aspx.
	/// </summary>
	public class ArchivePagesTests : IClassFixture<ArchiveSiteFixture>
	{
		private readonly ArchiveSiteFixture site;

		public ArchivePagesTests(ArchiveSiteFixture site)
		{
			this.site = site;
		}

		[Fact]
		public void A_user_browses_the_archived_message_and_reads_it()
		{
			CookieContainer cookies = site.SignIn("alice", "Alice#2026");

			// The page comes without its content; the view master's Load request (a postback here) binds the list.
			// The services' configuration caches learn of the new store within their polling interval.
			Response loaded = null;
			for (DateTime until = DateTime.Now.AddSeconds(40); ; System.Threading.Thread.Sleep(2000))
			{
				Response browse = site.Get(cookies, "browse.aspx");
				Assert.Equal(200, browse.Status);
				loaded = PostBack(cookies, "browse.aspx", browse, Regex.Match(browse.Body, @"__doPostBack\('([^']*AjaxManager1)'").Groups[1].Value, "Load");
				Assert.Equal(200, loaded.Status);
				if (loaded.Body.Contains(">" + ArchiveSiteFixture.Subject + "</span>") || DateTime.Now > until)
					break;
			}
			Assert.Contains(">" + ArchiveSiteFixture.Subject + "</span>", loaded.Body);

			// The conversation opens into its e-mails, each opening the message view.
			Response thread = PostBack(cookies, "browse.aspx", loaded, Regex.Match(loaded.Body, @"__doPostBack\(&#39;([^&]*ExpandButton)&#39;").Groups[1].Value, "");
			string link = HttpUtility.HtmlDecode(Regex.Match(thread.Body, @"openWindow\(&#39;(mailview\.aspx\?.*?)&#39;\)").Groups[1].Value);
			string query = "?id=" + site.MessageId + "&connectionId=" + site.StoreGuid;
			Assert.Equal("mailview.aspx" + query, link);

			Response view = site.Get(cookies, link);
			Assert.Equal(200, view.Status);
			Assert.Contains(">" + ArchiveSiteFixture.Subject + "</span>", view.Body);
			Assert.Contains("DisplayBodyIFrame('body.aspx" + query + "&noimages=true')", view.Body);
			Assert.Contains(ArchiveSiteFixture.Body, site.Get(cookies, "body.aspx" + query + "&noimages=true").Body);
		}

		/// <summary>A postback of the page's form (its hidden fields) raising target's event with argument.</summary>
		private Response PostBack(CookieContainer cookies, string path, Response page, string target, string argument)
		{
			Dictionary<string, string> form = Hidden(page.Body);
			form["__EVENTTARGET"] = target;
			form["__EVENTARGUMENT"] = argument;
			return site.Post(cookies, path, Form(form));
		}
	}
}
