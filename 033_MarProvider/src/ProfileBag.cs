/*
 * Holds a user's profile settings for XmlSerializer: a raw XML string, a user-folders document,
 * and display preferences with defaults. Each public property maps to its named element;
 * IsAdministrator is skipped and is instead worked out on read by parsing xmlString.
 */
using System.Xml;
using System.Xml.Serialization;

namespace MarProvider
{
	[XmlRoot("ProfileBag")]
	public class ProfileBag
	{
		private string _xmlString;
		private XmlDocument _userFolders;
		private int resultsPP = 25;
		private string language = "";
		private string mailboxUserNameStyle = "full";
		private string auditingReportDateTimeFormat = "long";
		/// <summary>
		/// XmlSerializer needs this constructor; it starts with an empty string and an empty
		/// document instead of null.
		/// </summary>
		public ProfileBag()
		{
			_xmlString = "";
			_userFolders = new XmlDocument();
		}
		/// <summary>
		/// ResultsPP keeps its default of 25 here.
		/// </summary>
		public ProfileBag(string s, XmlDocument userFolders)
		{
			_xmlString = s;
			_userFolders = userFolders;
		}
		public ProfileBag(string s, XmlDocument userFolders, int resultsPP)
		{
			_xmlString = s;
			_userFolders = userFolders;
			this.resultsPP = resultsPP;
		}

		[XmlElement("xmlString")]
		public string xmlString
		{
			get { return _xmlString; }
			set { _xmlString = value; }
		}

		[XmlElement("userFolders")]
		public XmlDocument userFolders
		{
			get { return _userFolders; }
			set { _userFolders = value; }
		}

		[XmlElement("ResultsPP")]
		public int ResultsPP
		{
			get { return resultsPP; }
			set { resultsPP = value; }
		}
		[XmlElement("Language")]
		public string Language
		{
			get { return language; }
			set { language = value; }
		}
		[XmlElement("MailboxUserNameStyle")]
		public string MailboxUserNameStyle
		{
			get { return this.mailboxUserNameStyle; }
			set { mailboxUserNameStyle = value; }
		}
		[XmlElement("AuditingReportDateTimeFormat")]
		public string AuditingReportDateTimeFormat
		{
			get { return auditingReportDateTimeFormat; }
			set { auditingReportDateTimeFormat = value; }
		}
		[XmlIgnore]
		public bool IsAdministrator
		{
			get
			{
				if (string.IsNullOrEmpty(this.xmlString))
				{
					return false;
				}
				try
				{
					XmlDocument doc = new XmlDocument();
					// A null resolver stops LoadXml from fetching external DTDs or entities.
					doc.XmlResolver = null;
					doc.LoadXml(xmlString);
					// True when any Node element carries Name='Configuration'; malformed XML falls
					// to the catch and returns false.
					if (doc.SelectSingleNode("//Node[@Name='Configuration']") == null)
					{
						return false;
					}
					return true;
				}
				catch 
				{
					return false;
				}
			}
		}
	}
}
