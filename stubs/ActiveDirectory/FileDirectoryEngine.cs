// Stand-in for Active Directory (reached by the product through ADSI/LDAP), which can't be had here: no domain
// controller runs on this machine. This engine answers the directory questions of BradaTro.Ada.DE.IAdaEngine from
// one XML file of users (GUID, account, display name, addresses, password) and groups (GUID, account, members,
// nested groups); Exchange mailbox and public folder locations (BradaTro.Ada.Services.IExchangeDirectory) are
// entries of the same file. The file is named by the app setting AdaDirectoryFile (default directory.xml), relative paths
// resolving against SettingsDir, then the application folder. Select it with
// <add key="AdaEngine" value="ActiveDirectory.Standin.FileDirectoryEngine, ActiveDirectory.Standin" />.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Xml;
using BradaTro.Ada.DE;
using BradaTro.Ada.Services;

namespace ActiveDirectory.Standin
{
	/// <summary>
	/// Directory engine over a file such as:
	/// <code>
	/// &lt;Directory domain="LANDETRO"&gt;
	///   &lt;User guid="..." account="alice" displayName="Alice" mail="alice@example.test" password="..."&gt;
	///     &lt;Address&gt;alice.archer@example.test&lt;/Address&gt;
	///   &lt;/User&gt;
	///   &lt;Group guid="..." account="Administrators" displayName="Administrators" token="544"&gt;
	///     &lt;Member&gt;alice&lt;/Member&gt;   (a user or group, by account or GUID)
	///   &lt;/Group&gt;
	///   &lt;ExchangeLocation type="Mailbox" name="..." email="..." server="MAIL01" store="..." adsPath="LDAP://..."
	///     fileUrl="..." httpUrl="..." /&gt;
	/// &lt;/Directory&gt;
	/// The Directory attribute exchangeServer names this machine's Exchange server (none: Exchange is
	/// not local) and exchangeRecipient the Exchange system recipient's address.
	/// </code>
	/// Account names match with or without the domain ("LANDETRO\alice", "alice", "alice@LANDETRO");
	/// user names come back as DOMAIN\account. Group membership includes nested groups.
	/// </summary>
	public partial class FileDirectoryEngine : IAdaEngine, IExchangeDirectory
	{
		private class Entry
		{
			public string Guid;
			public string Account;
			public string DisplayName;
			public string Mail;
			public string Password;
			public int Token;
			public bool IsGroup;
			public List<string> Addresses = new List<string>();
			public List<string> Members = new List<string>();
		}

		private readonly string domain;
		private readonly string exchangeServer;
		private readonly string exchangeRecipient;
		private readonly List<Entry> entries = new List<Entry>();
		private readonly List<XmlElement> exchangeLocations = new List<XmlElement>();

		public FileDirectoryEngine()
			: this(DefaultFile())
		{
		}

		public FileDirectoryEngine(string file)
		{
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.Load(file);
			domain = doc.DocumentElement.GetAttribute("domain");
			exchangeServer = doc.DocumentElement.GetAttribute("exchangeServer");
			exchangeRecipient = doc.DocumentElement.GetAttribute("exchangeRecipient");
			foreach (XmlElement el in doc.DocumentElement.ChildNodes.OfType())
			{
				if (el.LocalName == "ExchangeLocation")
				{
					exchangeLocations.Add(el);
					continue;
				}
				Entry e = new Entry();
				e.IsGroup = el.LocalName == "Group";
				e.Guid = el.GetAttribute("guid");
				e.Account = el.GetAttribute("account");
				e.DisplayName = el.HasAttribute("displayName") ? el.GetAttribute("displayName") : e.Account;
				e.Mail = el.GetAttribute("mail");
				e.Password = el.HasAttribute("password") ? el.GetAttribute("password") : null;
				int.TryParse(el.GetAttribute("token"), out e.Token);
				foreach (XmlElement child in el.ChildNodes.OfType())
				{
					if (child.LocalName == "Address")
						e.Addresses.Add(child.InnerText.Trim());
					else if (child.LocalName == "Member")
						e.Members.Add(child.InnerText.Trim());
				}
				entries.Add(e);
			}
		}

		private static string DefaultFile()
		{
			string file = ConfigurationManager.AppSettings["AdaDirectoryFile"];
			if (String.IsNullOrEmpty(file))
				file = "directory.xml";
			if (Path.IsPathRooted(file))
				return file;
			string settingsDir = ConfigurationManager.AppSettings["SettingsDir"];
			if (!String.IsNullOrEmpty(settingsDir) && File.Exists(Path.Combine(settingsDir, file)))
				return Path.Combine(settingsDir, file);
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file);
		}

		/// <summary>
		/// The account part of DOMAIN\account or account@domain; null when another domain is named.
		/// </summary>
		private string AccountOf(string name)
		{
			if (name == null)
				return null;
			string dom = null;
			int slash = name.IndexOf('\\');
			int at = name.IndexOf('@');
			if (slash >= 0)
			{
				dom = name.Substring(0, slash);
				name = name.Substring(slash + 1);
			}
			else if (at >= 0)
			{
				dom = name.Substring(at + 1);
				name = name.Substring(0, at);
			}
			if (dom != null && !dom.Equals(domain, StringComparison.OrdinalIgnoreCase)
				&& !dom.Equals("BUILTIN", StringComparison.OrdinalIgnoreCase))
				return null;
			return name;
		}

		private Entry Find(string nameOrGuid, bool group)
		{
			string account = AccountOf(nameOrGuid);
			foreach (Entry e in entries)
			{
				if (e.IsGroup != group)
					continue;
				if (String.Equals(e.Guid, nameOrGuid, StringComparison.OrdinalIgnoreCase) ||
					(account != null && String.Equals(e.Account, account, StringComparison.OrdinalIgnoreCase)))
					return e;
			}
			return null;
		}

		private Person ToPerson(Entry e)
		{
			Person p = new Person();
			if (e == null)
				return p;
			p.ID = e.Guid;
			p.UserName = String.IsNullOrEmpty(domain) ? e.Account : domain + "\\" + e.Account;
			p.DisplayName = e.DisplayName;
			p.Mail = e.Mail;
			p.ProxyEmails = new ArrayList();
			if (!String.IsNullOrEmpty(e.Mail))
				p.ProxyEmails.Add(e.Mail);
			foreach (string a in e.Addresses)
				p.ProxyEmails.Add(a);
			return p;
		}

		private Group ToGroup(Entry e)
		{
			Group g = new Group();
			if (e == null)
				return g;
			g.ID = e.Guid;
			g.GroupName = String.IsNullOrEmpty(domain) ? e.Account : domain + "\\" + e.Account;
			g.DisplayName = e.DisplayName;
			g.PrimaryGroupToken = e.Token;
			return g;
		}

		/// <summary>
		/// Users of the group and of every group nested in it, each once.
		/// </summary>
		private List<Entry> UsersOf(Entry group, HashSet<Entry> seen)
		{
			List<Entry> users = new List<Entry>();
			if (group == null || !seen.Add(group))
				return users;
			foreach (string m in group.Members)
			{
				Entry user = Find(m, false);
				if (user != null)
				{
					if (!users.Contains(user))
						users.Add(user);
					continue;
				}
				foreach (Entry nested in UsersOf(Find(m, true), seen))
				{
					if (!users.Contains(nested))
						users.Add(nested);
				}
			}
			return users;
		}

		private bool Matches(Entry e, string query)
		{
			return Contains(e.Account, query) || Contains(e.DisplayName, query) || Contains(e.Mail, query);
		}

		private static bool Contains(string value, string query)
		{
			return value != null && value.IndexOf(query ?? "", StringComparison.OrdinalIgnoreCase) >= 0;
		}

		private static bool StartsWith(string value, string prefix)
		{
			return value != null && value.StartsWith(prefix ?? "", StringComparison.OrdinalIgnoreCase);
		}

		public Person[] FindPerson(string sQuery)
		{
			List<Person> found = new List<Person>();
			foreach (Entry e in entries)
				if (!e.IsGroup && Matches(e, sQuery))
					found.Add(ToPerson(e));
			return found.ToArray();
		}

		public Person OpenPerson(string sID)
		{
			foreach (Entry e in entries)
				if (!e.IsGroup && String.Equals(e.Guid, sID, StringComparison.OrdinalIgnoreCase))
					return ToPerson(e);
			return new Person();
		}

		public Group[] GetGroupsOfUser(Person person)
		{
			List<Group> groups = new List<Group>();
			foreach (Entry e in entries)
				if (e.IsGroup && IsUserInGroup(person.ID, e.Guid))
					groups.Add(ToGroup(e));
			return groups.ToArray();
		}

		public Group[] FindGroup(string sQuery)
		{
			List<Group> found = new List<Group>();
			foreach (Entry e in entries)
				if (e.IsGroup && Matches(e, sQuery))
					found.Add(ToGroup(e));
			return found.ToArray();
		}

		public Group OpenGroup(string sID)
		{
			foreach (Entry e in entries)
				if (e.IsGroup && String.Equals(e.Guid, sID, StringComparison.OrdinalIgnoreCase))
					return ToGroup(e);
			return new Group();
		}

		public Person[] GetGroupMembers(Group group)
		{
			List<Person> members = new List<Person>();
			foreach (Entry e in UsersOf(Find(group.ID, true), new HashSet<Entry>()))
				members.Add(ToPerson(e));
			return members.ToArray();
		}

		public Person[] ResolveEmail(string sEmail)
		{
			List<Person> found = new List<Person>();
			foreach (Entry e in entries)
			{
				if (e.IsGroup)
					continue;
				if (String.Equals(e.Mail, sEmail, StringComparison.OrdinalIgnoreCase) ||
					e.Addresses.Exists(a => String.Equals(a, sEmail, StringComparison.OrdinalIgnoreCase)))
					found.Add(ToPerson(e));
			}
			return found.ToArray();
		}

		public Person ResolveUser(string sUserName)
		{
			return ToPerson(Find(sUserName, false));
		}

		public Group ResolveGroup(string sGroupName)
		{
			return ToGroup(Find(sGroupName, true));
		}

		public bool IsUserInGroup(string sUserID, string sGroupID)
		{
			Entry user = Find(sUserID, false);
			return user != null && UsersOf(Find(sGroupID, true), new HashSet<Entry>()).Contains(user);
		}

		public Person[] GetAccounts(string sStartsWith)
		{
			List<Person> found = new List<Person>();
			foreach (Entry e in entries)
				if (!e.IsGroup && (StartsWith(e.Account, sStartsWith) || StartsWith(e.DisplayName, sStartsWith)))
					found.Add(ToPerson(e));
			return found.ToArray();
		}

		public Group[] GetGroups(string sStartsWith)
		{
			List<Group> found = new List<Group>();
			foreach (Entry e in entries)
				if (e.IsGroup && (StartsWith(e.Account, sStartsWith) || StartsWith(e.DisplayName, sStartsWith)))
					found.Add(ToGroup(e));
			return found.ToArray();
		}

		/// <summary>
		/// The user's GUID when the password matches; null otherwise, and for accounts without a
		/// password (service accounts, which only log on as processes).
		/// </summary>
		public string AuthenticateUser(string sUser, string sPassword)
		{
			Entry user = Find(sUser, false);
			if (user == null || user.Password == null || sPassword == null)
				return null;
			return user.Password == sPassword ? user.Guid : null;
		}
	}

	public partial class FileDirectoryEngine
	{
		public AdaExchangeLocation[] GetLocations()
		{
			List<AdaExchangeLocation> result = new List<AdaExchangeLocation>();
			foreach (XmlElement el in exchangeLocations)
			{
				string server = el.GetAttribute("server");
				result.Add(new AdaExchangeLocation(el.GetAttribute("adsPath"), el.GetAttribute("name"),
					el.GetAttribute("email"), server, el.GetAttribute("store"),
					!String.IsNullOrEmpty(exchangeServer) && String.Equals(server, exchangeServer, StringComparison.OrdinalIgnoreCase),
					el.GetAttribute("type") == "PublicFolder" ? ExLocationType.PublicFolder : ExLocationType.Mailbox));
			}
			return result.ToArray();
		}

		public bool IsLocalExchange
		{
			get { return !String.IsNullOrEmpty(exchangeServer); }
		}

		/// <summary>
		/// The mailbox is named by its address, display name or directory path.
		/// </summary>
		public string GetStoreUrl(string mailbox, UrlType type)
		{
			foreach (XmlElement el in exchangeLocations)
			{
				if (String.Equals(el.GetAttribute("email"), mailbox, StringComparison.OrdinalIgnoreCase) ||
					String.Equals(el.GetAttribute("name"), mailbox, StringComparison.OrdinalIgnoreCase) ||
					String.Equals(el.GetAttribute("adsPath"), mailbox, StringComparison.OrdinalIgnoreCase))
				{
					string url = el.GetAttribute(type == UrlType.FILE ? "fileUrl" : "httpUrl");
					return url.Length == 0 ? null : url;
				}
			}
			return null;
		}

		public string ResolveMSExchangeRecipient()
		{
			return String.IsNullOrEmpty(exchangeRecipient) ? null : exchangeRecipient;
		}
	}

	internal static class XmlNodeListExtensions
	{
		public static IEnumerable<XmlElement> OfType(this XmlNodeList nodes)
		{
			foreach (XmlNode n in nodes)
			{
				XmlElement el = n as XmlElement;
				if (el != null)
					yield return el;
			}
		}
	}
}
