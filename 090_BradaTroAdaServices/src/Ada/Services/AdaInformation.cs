using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using BradaTro.Ada.DE;
using BradaTro.Ada.Security;
using ML.Remoting;

namespace BradaTro.Ada.Services
{
	/// <summary>
	/// Directory look-ups for the other components (remoting component at /Information): accounts,
	/// groups, a user by GUID, the users behind e-mail addresses. Answers come from the
	/// directory cache over the configured directory engine.
	/// </summary>
	public class AdaInformation : MarshalByRefObject, IRemotingComponent
	{
		private const string _cat = "AdaInformation";

		/// <summary>
		/// The first instance created in a process is the one CreateInstance hands out.
		/// </summary>
		private static AdaInformation INSTANCE;

		public AdaInformation()
		{
			if (INSTANCE == null)
				INSTANCE = this;
		}

		public static AdaInformation CreateInstance()
		{
			if (INSTANCE != null)
				return INSTANCE;
			return new AdaInformation();
		}

		public bool Init(string configDir)
		{
			Trace.WriteLine("Initializing from: " + configDir, _cat);
			AdaDirectoryCache.CreateInstance();
			return true;
		}

		public void UnInit()
		{
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}

		private static AdaDirectoryCache Directory
		{
			get { return AdaDirectoryCache.CreateInstance(); }
		}

		private static AdaIdentity ToIdentity(Person person)
		{
			return new AdaIdentity(person.UserName, person.DisplayName, person.ID, person.Mail);
		}

		public AdaIdentity[] GetAccounts()
		{
			return GetAccounts("");
		}

		/// <summary>
		/// Users whose account or display name starts with the text.
		/// </summary>
		public AdaIdentity[] GetAccounts(string startsWith)
		{
			Person[] people = Directory.GetAccounts(startsWith);
			AdaIdentity[] result = new AdaIdentity[people.Length];
			for (int i = 0; i < people.Length; i++)
				result[i] = ToIdentity(people[i]);
			return result;
		}

		public AdaGroup[] GetGroups()
		{
			return GetGroups("");
		}

		public AdaGroup[] GetGroups(string startsWith)
		{
			Group[] groups = Directory.GetGroups(startsWith);
			AdaGroup[] result = new AdaGroup[groups.Length];
			for (int i = 0; i < groups.Length; i++)
				result[i] = new AdaGroup(groups[i].GroupName, groups[i].DisplayName, groups[i].ID);
			return result;
		}

		/// <summary>
		/// The user with this GUID, written with or without dashes and braces; AdaException
		/// (DirectoryFailed) when there is none.
		/// </summary>
		public AdaIdentity GetUserByID(string guid)
		{
			Guid parsed;
			if (Guid.TryParse(guid, out parsed))
				guid = parsed.ToString();
			return ToIdentity(Directory.GetUserInfoByID(guid));
		}

		/// <summary>
		/// The users having this address; empty when none.
		/// </summary>
		public AdaIdentity[] GetUsersByEmail(string email)
		{
			Person[] people = Directory.ResolveEmail(email);
			AdaIdentity[] result = new AdaIdentity[people.Length];
			for (int i = 0; i < people.Length; i++)
				result[i] = ToIdentity(people[i]);
			return result;
		}

		/// <summary>
		/// One entry per address, in the same order: the list of its users (AdaIdentity), or null
		/// when the address belongs to nobody here.
		/// </summary>
		public ArrayList[] GetUsersByEmails(string[] emails)
		{
			ArrayList[] result = new ArrayList[emails.Length];
			for (int i = 0; i < emails.Length; i++)
			{
				AdaIdentity[] users = GetUsersByEmail(emails[i]);
				if (users.Length > 0)
					result[i] = new ArrayList(users);
			}
			return result;
		}
	}
}
