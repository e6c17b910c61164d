using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Web.Profile;
using System.Xml;
using System.Xml.Serialization;

namespace MarProvider
{
	/// <summary>
	/// Profile provider that keeps one serialized ProfileBag per user as an XML file under
	/// profileStorePath. The path comes from the SettingsContext entry "profileStorePath" (the
	/// loader module adds it per request) or else from the provider's own configuration. The user is
	/// the context's "UserName". Properties are matched by name to the bag's members (xmlString,
	/// userFolders, ResultsPP, Language, MailboxUserNameStyle, AuditingReportDateTimeFormat); any
	/// other property keeps its default value and is not stored.
	/// </summary>
	public class BradaTroProfileProvider : ProfileProvider
	{
		private const string _cat = "MarProvider";
		private string applicationName = "/";
		private string profileStorePath = "";

		public override string ApplicationName
		{
			get { return applicationName; }
			set { applicationName = value; }
		}

		/// <summary>
		/// Reads "profileStorePath" and "applicationName" from config; both are optional.
		/// </summary>
		public override void Initialize(string name, NameValueCollection config)
		{
			if (config == null)
				config = new NameValueCollection();
			if (string.IsNullOrEmpty(name))
				name = "BradaTroProfileProvider";
			if (config["profileStorePath"] != null)
				profileStorePath = config["profileStorePath"];
			if (!string.IsNullOrEmpty(config["applicationName"]))
				applicationName = config["applicationName"];
			config.Remove("profileStorePath");
			config.Remove("applicationName");
			base.Initialize(name, config);
		}

		public override SettingsPropertyValueCollection GetPropertyValues(SettingsContext context, SettingsPropertyCollection collection)
		{
			SettingsPropertyValueCollection values = new SettingsPropertyValueCollection();
			ProfileBag bag = LoadBag(GetStorePath(context), context["UserName"] as string);

			foreach (SettingsProperty property in collection)
			{
				SettingsPropertyValue value = new SettingsPropertyValue(property);
				object stored;
				if (bag != null && TryGetValue(bag, property.Name, out stored))
				{
					value.PropertyValue = stored;
					value.IsDirty = false;
				}
				values.Add(value);
			}
			return values;
		}

		/// <summary>
		/// Merges the given values into the user's stored bag and writes it back. Anonymous
		/// requests (no user name) are not stored.
		/// </summary>
		public override void SetPropertyValues(SettingsContext context, SettingsPropertyValueCollection collection)
		{
			string userName = context["UserName"] as string;
			if (string.IsNullOrEmpty(userName))
				return;

			string storePath = GetStorePath(context);
			ProfileBag bag = LoadBag(storePath, userName) ?? new ProfileBag();
			bool changed = false;
			foreach (SettingsPropertyValue value in collection)
			{
				if (SetValue(bag, value.Name, value.PropertyValue))
					changed = true;
			}
			if (changed)
				SaveBag(storePath, userName, bag);
		}

		public override int DeleteProfiles(string[] usernames)
		{
			int deleted = 0;
			foreach (string userName in usernames)
			{
				string file = GetProfileFile(profileStorePath, userName);
				if (file != null && File.Exists(file))
				{
					File.Delete(file);
					deleted++;
				}
			}
			return deleted;
		}

		public override int DeleteProfiles(ProfileInfoCollection profiles)
		{
			string[] names = new string[profiles.Count];
			int i = 0;
			foreach (ProfileInfo info in profiles)
				names[i++] = info.UserName;
			return DeleteProfiles(names);
		}

		public override int DeleteInactiveProfiles(ProfileAuthenticationOption authenticationOption, DateTime userInactiveSinceDate)
		{
			throw new NotSupportedException();
		}

		public override int GetNumberOfInactiveProfiles(ProfileAuthenticationOption authenticationOption, DateTime userInactiveSinceDate)
		{
			throw new NotSupportedException();
		}

		public override ProfileInfoCollection GetAllProfiles(ProfileAuthenticationOption authenticationOption, int pageIndex, int pageSize, out int totalRecords)
		{
			throw new NotSupportedException();
		}

		public override ProfileInfoCollection GetAllInactiveProfiles(ProfileAuthenticationOption authenticationOption, DateTime userInactiveSinceDate, int pageIndex, int pageSize, out int totalRecords)
		{
			throw new NotSupportedException();
		}

		public override ProfileInfoCollection FindProfilesByUserName(ProfileAuthenticationOption authenticationOption, string usernameToMatch, int pageIndex, int pageSize, out int totalRecords)
		{
			throw new NotSupportedException();
		}

		public override ProfileInfoCollection FindInactiveProfilesByUserName(ProfileAuthenticationOption authenticationOption, string usernameToMatch, DateTime userInactiveSinceDate, int pageIndex, int pageSize, out int totalRecords)
		{
			throw new NotSupportedException();
		}

		private string GetStorePath(SettingsContext context)
		{
			string path = context["profileStorePath"] as string;
			return string.IsNullOrEmpty(path) ? profileStorePath : path;
		}

		/// <summary>
		/// One file per user: the lower-cased name with every character other than letters, digits,
		/// '.', '-' and '_' written as %XX (UTF-8), so "DOMAIN\user" becomes "domain%5cuser.xml".
		/// </summary>
		private static string GetProfileFile(string storePath, string userName)
		{
			if (string.IsNullOrEmpty(storePath) || string.IsNullOrEmpty(userName))
				return null;
			StringBuilder sb = new StringBuilder();
			foreach (byte b in Encoding.UTF8.GetBytes(userName.ToLowerInvariant()))
			{
				char c = (char)b;
				if ((c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || c == '.' || c == '-' || c == '_')
					sb.Append(c);
				else
					sb.Append('%').Append(b.ToString("x2"));
			}
			return Path.Combine(storePath, sb.ToString() + ".xml");
		}

		private static ProfileBag LoadBag(string storePath, string userName)
		{
			string file = GetProfileFile(storePath, userName);
			if (file == null || !File.Exists(file))
				return null;
			try
			{
				using (FileStream fs = File.OpenRead(file))
				{
					return (ProfileBag)new XmlSerializer(typeof(ProfileBag)).Deserialize(fs);
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine("Warning: Failed to read profile " + file + ": " + ex.Message, _cat);
				return null;
			}
		}

		private static void SaveBag(string storePath, string userName, ProfileBag bag)
		{
			string file = GetProfileFile(storePath, userName);
			if (file == null)
				return;
			Directory.CreateDirectory(storePath);
			// Written to a temporary file first so a failed write leaves the old profile in place.
			string temp = file + ".tmp";
			using (FileStream fs = File.Create(temp))
			{
				new XmlSerializer(typeof(ProfileBag)).Serialize(fs, bag);
			}
			if (File.Exists(file))
				File.Delete(file);
			File.Move(temp, file);
		}

		private static bool TryGetValue(ProfileBag bag, string name, out object value)
		{
			switch (name)
			{
				case "xmlString": value = bag.xmlString; return true;
				case "userFolders": value = bag.userFolders; return true;
				case "ResultsPP": value = bag.ResultsPP; return true;
				case "Language": value = bag.Language; return true;
				case "MailboxUserNameStyle": value = bag.MailboxUserNameStyle; return true;
				case "AuditingReportDateTimeFormat": value = bag.AuditingReportDateTimeFormat; return true;
			}
			value = null;
			return false;
		}

		private static bool SetValue(ProfileBag bag, string name, object value)
		{
			switch (name)
			{
				case "xmlString": bag.xmlString = value as string; return true;
				case "userFolders": bag.userFolders = value as XmlDocument ?? new XmlDocument(); return true;
				case "ResultsPP": bag.ResultsPP = Convert.ToInt32(value); return true;
				case "Language": bag.Language = value as string ?? ""; return true;
				case "MailboxUserNameStyle": bag.MailboxUserNameStyle = value as string; return true;
				case "AuditingReportDateTimeFormat": bag.AuditingReportDateTimeFormat = value as string; return true;
			}
			return false;
		}
	}
}
