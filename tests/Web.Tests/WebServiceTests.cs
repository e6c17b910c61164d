using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Xunit;

namespace Web.Tests
{
	/// <summary>
	/// The site with two visible archive stores (the first one active), a hidden one, and alice managing the
	/// Sales group (bob, and carol through Sales Europe) in the Core's settings.
	/// </summary>
	public class WebServiceSiteFixture : WebSiteFixture
	{
		public const string ActiveStore = "11111111-2222-3333-4444-555555555555";
		public const string OtherStore = "66666666-2222-3333-4444-555555555555";
		public const string HiddenStore = "77777777-2222-3333-4444-555555555555";

		public WebServiceSiteFixture()
			: base(Configure)
		{
		}

		private static void Configure(string baseDir)
		{
			XNamespace ns = "http://www.landetro.com/bradatro";
			string file = Path.Combine(baseDir, "Core", "Data", "BradaTroSettings.xml");
			XDocument settings = XDocument.Load(file);
			settings.Root.Element(ns + "Security").Element(ns + "AccessGroups").Add(new XElement(ns + "ManagedGroup",
				new XAttribute("Manager", "0d2a5b7e-1c3f-4e6a-9b8d-000000000003"), new XAttribute("Group", "0d2a5b7e-1c3f-4e6a-9b8d-100000000002")));
			XElement store = settings.Root.Element(ns + "Store");
			store.Element(ns + "Databases").Add(
				Database(ns, ActiveStore, "FireBird", true, "Archive 2026"),
				Database(ns, OtherStore, "FS", true, "Archive 2025"),
				Database(ns, HiddenStore, "FireBird", false, "Hidden archive"));
			store.Element(ns + "ActiveDatabases").Element(ns + "ActiveDatabase").SetAttributeValue("Guid", ActiveStore);
			settings.Save(file);
		}

		private static XElement Database(XNamespace ns, string guid, string type, bool visible, string name)
		{
			return new XElement(ns + "Database", new XAttribute("DatabaseType", type), new XAttribute("MetaEngine", "FireBird"),
				new XAttribute("MessageType", "Eml"), new XAttribute("Guid", guid), new XAttribute("Visible", visible),
				new XElement(ns + "DatabaseName", name));
		}
	}

	/// <summary>
	/// The four ASMX services at the application's root, called over SOAP by a user signed in through
	/// securitytest.ashx (the loader module's forms ticket).
	/// </summary>
	public class WebServiceTests : IClassFixture<WebServiceSiteFixture>
	{
		private const string StoreNs = "http://www.vendor.example/bradatro";
		private const string SearchNs = "http://www.landetro.com/bradatro";
		private const string OutlookNs = "http://services.example/bradatro";
		private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
		private readonly WebServiceSiteFixture site;

		public WebServiceTests(WebServiceSiteFixture site)
		{
			this.site = site;
		}

		[Fact]
		public void Store_lists_the_visible_archive_stores_and_marks_the_active_one()
		{
			CookieContainer cookies = site.SignIn("admin", "Admin#2026");

			XElement result = Call(cookies, "Store.asmx", StoreNs, "GetConnectionsList", null).Result;

			string[] stores = result.Elements().Select(c => (string)c.Element(XName.Get("DatabaseName", StoreNs)) + "|" +
				(string)c.Element(XName.Get("DatabaseId", StoreNs)) + "|" + (string)c.Element(XName.Get("DatabaseType", StoreNs)) + "|" +
				(string)c.Element(XName.Get("IsActive", StoreNs))).ToArray();
			Assert.Equal(new[] {
				"Archive 2026|" + WebServiceSiteFixture.ActiveStore + "|FireBird|true",
				"Archive 2025|" + WebServiceSiteFixture.OtherStore + "|FS|false" }, stores);
		}

		[Fact]
		public void Search_offers_a_manager_the_mailboxes_of_the_managed_group()
		{
			Assert.Equal(new[] { "LANDETRO\\alice", "LANDETRO\\bob", "LANDETRO\\carol" }, AllowedMailboxes(site.SignIn("alice", "Alice#2026")));
			Assert.Equal(new[] { "LANDETRO\\bob" }, AllowedMailboxes(site.SignIn("bob", "Bob#2026")));
		}

		[Fact]
		public void Outlook_connects_the_signed_in_user_and_refuses_a_wrong_password()
		{
			SoapResponse connect = Call(site.SignIn("alice", "Alice#2026"), "Outlook.asmx", OutlookNs, "Connect", null);
			Assert.Equal(200, connect.Status);
			Assert.Equal("Alice Archer", (string)connect.Result.Element(XName.Get("DisplayName", OutlookNs)));
			Assert.Equal("0d2a5b7e-1c3f-4e6a-9b8d-000000000003", (string)connect.Result.Element(XName.Get("UserId", OutlookNs)));
			Assert.Equal("LANDETRO\\alice", (string)connect.Result.Element(XName.Get("Name", OutlookNs)));

			CookieContainer wrong = new CookieContainer();
			Assert.Equal(420, site.Post(wrong, "securitytest.ashx", "username=alice&password=wrong").Status);
			Response refused = site.Send(wrong, "Outlook.asmx", "text/xml; charset=utf-8", Envelope(OutlookNs, "Connect", null), OutlookNs + "/Connect");
			Assert.Equal(420, refused.Status);
			Assert.Equal("securitytest.ashx", refused.Body);
		}

		[Fact]
		public void Send_restores_only_with_a_token_it_gave()
		{
			CookieContainer cookies = site.SignIn("admin", "Admin#2026");
			string token = Call(cookies, "Send.asmx", SearchNs, "GetSendToken", null).Result.Value;

			// The token is accepted; the store is then looked up among the configured ones.
			SoapResponse known = SendCall(cookies, "SendOriginal", token, Guid.Empty);
			Assert.Equal(500, known.Status);
			Assert.Contains("Invalid/invisible connection guid", known.FaultString);

			SoapResponse unknown = SendCall(cookies, "SendOriginal", Guid.NewGuid().ToString(), Guid.Empty);
			Assert.Equal("soap:Client", unknown.FaultCode);
			Assert.StartsWith("System.Web.Services.Protocols.SoapException: KEY", unknown.FaultString);
		}

		[Fact]
		public void Send_takes_a_second_call_of_the_same_sequence()
		{
			CookieContainer cookies = site.SignIn("admin", "Admin#2026");
			string token = Call(cookies, "Send.asmx", SearchNs, "GetSendToken", null).Result.Value;
			Guid sequence = Guid.NewGuid();
			// Each call keeps the sequence for ten minutes, then looks the store up.
			for (int i = 0; i < 2; i++)
				Assert.Contains("Invalid/invisible connection guid", SendCall(cookies, "SendEnveloped", token, sequence).FaultString);
		}

		private string[] AllowedMailboxes(CookieContainer cookies)
		{
			XElement users = Call(cookies, "search.asmx", SearchNs, "GetAllowedMailBoxes", null).Result;
			return users.Elements().Select(u => (string)u.Element(XName.Get("Name", SearchNs))).ToArray();
		}

		private SoapResponse SendCall(CookieContainer cookies, string method, string key, Guid seqGuid)
		{
			return Call(cookies, "Send.asmx", SearchNs, method,
				"<connectionGuid>" + Guid.NewGuid() + "</connectionGuid><messageId>1</messageId><recipientEmail>bob@example.test</recipientEmail>" +
				"<key>" + key + "</key><seqGuid>" + seqGuid + "</seqGuid>");
		}

		private class SoapResponse
		{
			public int Status;
			public XElement Body;

			/// <summary>The &lt;method&gt;Result element of the answer.</summary>
			public XElement Result
			{
				get
				{
					Assert.Equal(200, Status);
					return Body.Elements().Single().Elements().Single();
				}
			}

			public string FaultCode
			{
				get { return (string)Body.Element(Soap + "Fault").Element("faultcode"); }
			}

			public string FaultString
			{
				get { return (string)Body.Element(Soap + "Fault").Element("faultstring"); }
			}
		}

		private static string Envelope(string ns, string method, string parameters)
		{
			return "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"" + Soap.NamespaceName + "\"><soap:Body><" + method +
				" xmlns=\"" + ns + "\">" + parameters + "</" + method + "></soap:Body></soap:Envelope>";
		}

		private SoapResponse Call(CookieContainer cookies, string service, string ns, string method, string parameters)
		{
			Response response = site.Send(cookies, service, "text/xml; charset=utf-8", Envelope(ns, method, parameters), ns + "/" + method);
			return new SoapResponse { Status = response.Status, Body = XDocument.Parse(response.Body).Root.Element(Soap + "Body") };
		}
	}
}
