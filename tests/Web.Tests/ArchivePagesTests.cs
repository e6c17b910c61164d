using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Threading;
using System.Web;
using System.Xml;
using BradaTro.Ada.Security;
using BradaTro.CS;
using BradaTro.Enveloping;
using Core.Tests;
using DLE;
using DLE.Base;
using Xunit;

namespace Web.Tests
{
	/// <summary>
	/// The site with the Store component too: a Firebird archive store made by the Store's /StoreManagement,
	/// registered as the active store in the Core's configuration, and one message of alice's uploaded through
	/// the Store's /DLEAgent as the WELBETRA uploader does.
	/// </summary>
	public class ArchiveSiteFixture : WebSiteFixture, IDisposable
	{
		public const int StorePort = 8018;
		public const string Subject = "Quarterly figures";
		public const string Body = "The figures are attached below.";
		public string StoreGuid { get; private set; }
		public int MessageId { get; private set; }
		private readonly Process store;

		public ArchiveSiteFixture()
		{
			// The Store's remoting host runs alone (README): in the attendant service it runs in a plug-in
			// domain, where Mono drops the domain's appSettings once anything starts System.Web (the Firebird
			// client asks it for the hosting path), and the archive DAL reads its settings folder from them.
			store = InstallTree.Run("mono", "BradaTro.Store.Remoting.exe", Path.Combine(BaseDir, "Store", "Bin"));
			try
			{
				WaitForStore();
				if (ChannelServices.GetChannel("web-tests-client") == null)
				{
					IClientChannelSinkProvider client = new AdaClientSinkProvider(null, null);
					client.Next = new BinaryClientFormatterSinkProvider();
					Hashtable properties = new Hashtable();
					properties["name"] = "web-tests-client";
					ChannelServices.RegisterChannel(new TcpClientChannel(properties, client), false);
				}
				using (new AdaCallContext(new AdaFormsIdentity("admin", "Admin#2026")))
				{
					StoreGuid = Guid.NewGuid().ToString();
					Register(CreateStore());
					MessageId = Upload();
				}
			}
			catch
			{
				Dispose();
				throw;
			}
		}

		private static T Remote<T>(int port, string uri)
		{
			return (T)Activator.GetObject(typeof(T), "tcp://127.0.0.1:" + port + "/" + uri);
		}

		private static void WaitForStore()
		{
			DateTime until = DateTime.Now.AddSeconds(60);
			while (true)
			{
				try
				{
					using (new TcpClient("127.0.0.1", StorePort))
						return;
				}
				catch (SocketException)
				{
					if (DateTime.Now > until)
						throw new TimeoutException("The Store did not open port " + StorePort);
					Thread.Sleep(250);
				}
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
			XmlDocument config = new XmlDocument();
			config.LoadXml(connection);
			Database db = new Database();
			db.Guid = StoreGuid;
			db.DatabaseName = "Archive 2026";
			db.DatabaseType = BradaTro.CS.DatabaseType.FireBird;
			db.MetaEngine = MetaDbEngine.FireBird;
			db.MessageType = BradaTro.CS.MessageType.Eml;
			db.Visible = true;
			db.ConfigArchive = config.DocumentElement;
			db.ConfigBrowse = config.DocumentElement;
			ActiveDatabase active = new ActiveDatabase();
			active.DatabaseGuid = StoreGuid;
			active.MessageType = BradaTro.CS.MessageType.Eml;
			CSDatabases databases = new CSDatabases();
			databases.Databases = new Database[] { db };
			databases.ActiveDatabases = new ActiveDatabase[] { active };
			databases.DistributedTransactions = false;
			Remote<CSCoordinator>(CorePort, "CS").Store = databases;
		}

		/// <summary>One message to alice, in one upload transaction of the agent (no distributed transaction).</summary>
		private int Upload()
		{
			string dir = Path.Combine(BaseDir, "Envelopes", "archive-pages");
			Directory.CreateDirectory(dir);
			string messageId = "<" + Guid.NewGuid().ToString("N") + "@example.test>";
			string source = "From: Bob <bob@example.test>\r\nTo: Alice Archer <alice@example.test>\r\nSubject: " + Subject + "\r\n" +
				"Message-ID: " + messageId + "\r\nDate: Mon, 7 Dec 2026 10:00:00 +0000\r\nMIME-Version: 1.0\r\n" +
				"Content-Type: text/plain; charset=utf-8\r\n\r\n" + Body + "\r\n";
			File.WriteAllText(Path.Combine(dir, "m.eml"), source);
			File.WriteAllText(Path.Combine(dir, "m.body"), Body);

			Envelope envelope = new Envelope();
			envelope.Archive = true;
			envelope.Header = new EmailHeader();
			envelope.Header.MessageId = messageId;
			envelope.Header.Subject = Subject;
			envelope.Header.ThreadSubject = Subject;
			envelope.Header.ThreadIndex = "AQHW" + Guid.NewGuid().ToString("N") + "XXXXXXXX";
			envelope.Header.MessageDate = new DateTime(2026, 12, 7, 10, 0, 0);
			envelope.Header.ReceivedDate = new DateTime(2026, 12, 7, 10, 1, 0);
			envelope.Header.Size = source.Length;
			envelope.Header.Priority = 1;
			envelope.Header.Direction = EmailDirection.Inbound;
			envelope.Header.Addresses.Add(Address("Bob", "bob@example.test", AddressType.From));
			envelope.Header.Addresses.Add(Address("Alice Archer", "alice@example.test", AddressType.To));
			EmailUser owner = new EmailUser();
			owner.Guid = "0d2a5b7e-1c3f-4e6a-9b8d-000000000003";
			owner.UserName = "LANDETRO\\alice";
			owner.EmailAddress = "alice@example.test";
			owner.Type = AddressType.To;
			envelope.Owners.Add(owner);
			envelope.Body = new EmailBody();
			envelope.Body.Type = BodyType.Txt;
			envelope.Body.Charset = "utf-8";
			envelope.Body.File = Path.Combine(dir, "m.body");
			envelope.Source = new EmailSource();
			envelope.Source.File = Path.Combine(dir, "m.eml");

			Hashtable envelopes = new Hashtable();
			envelopes.Add("m", envelope);
			DataItem item = new DataItem("LANDETRO.MAR", "welbetra.eml");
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

		private static EmailAddress Address(string name, string email, AddressType type)
		{
			EmailAddress address = new EmailAddress();
			address.DisplayName = name;
			address.Email = email;
			address.Type = type;
			return address;
		}

		/// <summary>The site and Core, then the Store.</summary>
		public new void Dispose()
		{
			base.Dispose();
			InstallTree.Stop(store);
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
			CookieContainer cookies = new CookieContainer();
			Assert.Equal(HttpStatusCode.OK, Send(cookies, "securitytest.ashx", "username=alice&password=" + Uri.EscapeDataString("Alice#2026")).Status);

			// The page comes without its content; the view master's Load request (a postback here) binds the list.
			Result browse = Send(cookies, "browse.aspx", null);
			Assert.Equal(HttpStatusCode.OK, browse.Status);
			Result loaded = PostBack(cookies, "browse.aspx", browse, Regex.Match(browse.Body, @"__doPostBack\('([^']*AjaxManager1)'").Groups[1].Value, "Load");
			Assert.Equal(HttpStatusCode.OK, loaded.Status);
			Assert.Contains(">" + ArchiveSiteFixture.Subject + "</span>", loaded.Body);

			// The conversation opens into its e-mails, each opening the message view.
			Result thread = PostBack(cookies, "browse.aspx", loaded, Regex.Match(loaded.Body, @"__doPostBack\(&#39;([^&]*ExpandButton)&#39;").Groups[1].Value, "");
			string link = HttpUtility.HtmlDecode(Regex.Match(thread.Body, @"openWindow\(&#39;(mailview\.aspx\?.*?)&#39;\)").Groups[1].Value);
			string query = "?id=" + site.MessageId + "&connectionId=" + site.StoreGuid;
			Assert.Equal("mailview.aspx" + query, link);

			Result view = Send(cookies, link, null);
			Assert.Equal(HttpStatusCode.OK, view.Status);
			Assert.Contains(">" + ArchiveSiteFixture.Subject + "</span>", view.Body);
			Assert.Contains("DisplayBodyIFrame('body.aspx" + query + "&noimages=true')", view.Body);
			Assert.Contains(ArchiveSiteFixture.Body, Send(cookies, "body.aspx" + query + "&noimages=true", null).Body);
		}

		/// <summary>A postback of the page's form (its hidden fields) raising target's event with argument.</summary>
		private Result PostBack(CookieContainer cookies, string path, Result page, string target, string argument)
		{
			StringBuilder form = new StringBuilder("__EVENTTARGET=" + HttpUtility.UrlEncode(target) + "&__EVENTARGUMENT=" + HttpUtility.UrlEncode(argument));
			foreach (Match hidden in Regex.Matches(page.Body, "<input type=\"hidden\" name=\"(__[A-Z]+)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
				if (hidden.Groups[1].Value != "__EVENTTARGET" && hidden.Groups[1].Value != "__EVENTARGUMENT")
					form.Append("&" + hidden.Groups[1].Value + "=" + HttpUtility.UrlEncode(HttpUtility.HtmlDecode(hidden.Groups[2].Value)));
			return Send(cookies, path, form.ToString());
		}

		private class Result
		{
			public HttpStatusCode Status;
			public string Body;
		}

		private Result Send(CookieContainer cookies, string path, string form)
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(site.Url + path);
			request.CookieContainer = cookies;
			request.AllowAutoRedirect = false;
			request.Timeout = 120000;
			if (form != null)
			{
				byte[] body = Encoding.UTF8.GetBytes(form);
				request.Method = "POST";
				request.ContentType = "application/x-www-form-urlencoded";
				using (Stream stream = request.GetRequestStream())
					stream.Write(body, 0, body.Length);
			}
			HttpWebResponse response;
			try
			{
				response = (HttpWebResponse)request.GetResponse();
			}
			catch (WebException ex) when (ex.Response != null)
			{
				response = (HttpWebResponse)ex.Response;
			}
			using (response)
			using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
				return new Result { Status = response.StatusCode, Body = reader.ReadToEnd() };
		}
	}
}
