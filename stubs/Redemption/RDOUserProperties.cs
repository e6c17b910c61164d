// Stand-in for Redemption's RDOUserProperties and RDOUserProperty (see MailStore.cs): a message's
// user properties, 1-based, kept in its side file by RDOMail.Save.
using System.Collections.Generic;

namespace Redemption
{
	public class RDOUserProperties
	{
		private const string Prefix = "User:";
		private readonly RDOMail mail;

		internal RDOUserProperties(RDOMail mail)
		{
			this.mail = mail;
		}

		private List<string> Names()
		{
			List<string> names = new List<string>();
			foreach (string key in mail.Props.Keys)
				if (key.StartsWith(Prefix))
					names.Add(key.Substring(Prefix.Length));
			names.Sort(System.StringComparer.Ordinal);
			return names;
		}

		public int Count
		{
			get { return Names().Count; }
		}

		public RDOUserProperty get__Item(object Index)
		{
			List<string> names = Names();
			int i = (int)Index;
			if (i < 1 || i > names.Count)
				throw MailStore.NotFound("user property " + i);
			return new RDOUserProperty(mail, names[i - 1]);
		}

		/// <summary>
		/// Adds the property Name (empty value); the type and folder options are not kept.
		/// </summary>
		public RDOUserProperty Add(string Name, rdoUserPropertyType Type, bool AddToFolder = false, object DisplayFormat = null)
		{
			if (!mail.Props.ContainsKey(Prefix + Name))
				mail.Props[Prefix + Name] = "";
			return new RDOUserProperty(mail, Name);
		}

		internal static string Key(string name)
		{
			return Prefix + name;
		}
	}

	public class RDOUserProperty
	{
		private readonly RDOMail mail;
		private readonly string name;

		internal RDOUserProperty(RDOMail mail, string name)
		{
			this.mail = mail;
			this.name = name;
		}

		public string Name
		{
			get { return name; }
		}

		public object Value
		{
			get { return mail.Props[RDOUserProperties.Key(name)]; }
			set { mail.Props[RDOUserProperties.Key(name)] = value == null ? "" : value.ToString(); }
		}
	}
}
