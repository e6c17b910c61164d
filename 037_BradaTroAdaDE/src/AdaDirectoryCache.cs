using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using BradaTro.Exceptions;

namespace BradaTro.Ada.DE
{
	/// <summary>
	/// Process-wide cache in front of the directory engine. The engine is the type named by the
	/// AdaEngine app setting ("Namespace.Type, Assembly"); it is created once by CreateInstance.
	/// Users are cached by name and ID, group memberships by user and group, each for AdaCacheTTL
	/// seconds (default 300). Lookups that find nothing throw AdaException(DirectoryFailed).
	/// </summary>
	public class AdaDirectoryCache
	{
		private const string _cat = "AdaDirectoryCache";

		private static readonly object instanceLock = new object();
		private static AdaDirectoryCache instance;

		private readonly IAdaEngine engine;
		private readonly TimeSpan ttl;
		private readonly object cacheLock = new object();
		private readonly Dictionary<string, KeyValuePair<DateTime, Person>> users =
			new Dictionary<string, KeyValuePair<DateTime, Person>>(StringComparer.InvariantCultureIgnoreCase);
		private readonly Dictionary<string, MembershipEntry> memberships =
			new Dictionary<string, MembershipEntry>(StringComparer.InvariantCultureIgnoreCase);

		public AdaDirectoryCache(IAdaEngine engine, TimeSpan ttl)
		{
			if (engine == null)
				throw new ArgumentNullException("engine");
			this.engine = engine;
			this.ttl = ttl;
		}

		public static AdaDirectoryCache CreateInstance()
		{
			lock (instanceLock)
			{
				if (instance == null)
				{
					string typeName = ConfigurationManager.AppSettings["AdaEngine"];
					if (String.IsNullOrEmpty(typeName))
					{
						Trace.WriteLine("Error: no directory engine configured (AdaEngine)", _cat);
						throw new AdaException(AdaError.ConfigurationFailed);
					}

					IAdaEngine engine;
					try
					{
						Type type = Type.GetType(typeName, true);
						engine = (IAdaEngine)Activator.CreateInstance(type);
					}
					catch (Exception ex)
					{
						Trace.WriteLine("Error: cannot create directory engine " + typeName + " - " + ex.Message, _cat);
						throw new AdaException(AdaError.ConfigurationFailed, ex);
					}

					TimeSpan ttl = TimeSpan.FromSeconds(300);
					string ttlSetting = ConfigurationManager.AppSettings["AdaCacheTTL"];
					if (!String.IsNullOrEmpty(ttlSetting))
						ttl = TimeSpan.FromSeconds(Double.Parse(ttlSetting));

					Trace.WriteLine("Directory engine: " + typeName, _cat);
					instance = new AdaDirectoryCache(engine, ttl);
				}
				return instance;
			}
		}

		/// <summary>
		/// Resolves a group by account name (DOMAIN\group or group).
		/// </summary>
		public Group GetGroupInfoByName(string name)
		{
			Group group = Call(() => engine.ResolveGroup(name));
			if (String.IsNullOrEmpty(group.ID))
				throw NotFound("group " + name);
			return group;
		}

		public bool IsUserInGroup(string userGuid, string groupGuid)
		{
			string key = userGuid + "|" + groupGuid;
			lock (cacheLock)
			{
				MembershipEntry entry;
				if (memberships.TryGetValue(key, out entry) && DateTime.UtcNow - entry.timeStamp < ttl)
					return entry.b;
			}

			bool member = Call(() => engine.IsUserInGroup(userGuid, groupGuid));
			lock (cacheLock)
			{
				MembershipEntry entry;
				entry.timeStamp = DateTime.UtcNow;
				entry.b = member;
				memberships[key] = entry;
			}
			return member;
		}

		/// <summary>
		/// Resolves a user by account name (DOMAIN\user or user); a GUID is accepted as well.
		/// </summary>
		public Person GetUserInfoByName(string name)
		{
			Person person;
			if (TryCached("n:" + name, out person))
				return person;

			person = Call(() => engine.ResolveUser(name));
			if (String.IsNullOrEmpty(person.ID))
			{
				Guid guid;
				if (Guid.TryParse(name, out guid))
					person = Call(() => engine.OpenPerson(name));
			}
			if (String.IsNullOrEmpty(person.ID))
				throw NotFound("user " + name);

			Remember("n:" + name, person);
			return person;
		}

		public Person GetUserInfoByID(string id)
		{
			Person person;
			if (TryCached("i:" + id, out person))
				return person;

			person = Call(() => engine.OpenPerson(id));
			if (String.IsNullOrEmpty(person.ID))
				throw NotFound("user " + id);

			Remember("i:" + id, person);
			return person;
		}

		public Person[] GetGroupMembers(string groupGuid)
		{
			Group group = Call(() => engine.OpenGroup(groupGuid));
			if (String.IsNullOrEmpty(group.ID))
				throw NotFound("group " + groupGuid);
			Person[] members = Call(() => engine.GetGroupMembers(group));
			return members ?? new Person[0];
		}

		/// <summary>
		/// The directory engine itself, for directory services that read more than users and groups.
		/// </summary>
		public IAdaEngine Engine
		{
			get { return engine; }
		}

		/// <summary>
		/// Users whose account or display name starts with the text ("" for all).
		/// </summary>
		public Person[] GetAccounts(string startsWith)
		{
			return Call(() => engine.GetAccounts(startsWith ?? "")) ?? new Person[0];
		}

		public Group[] GetGroups(string startsWith)
		{
			return Call(() => engine.GetGroups(startsWith ?? "")) ?? new Group[0];
		}

		/// <summary>
		/// Users having the address as primary or proxy address; empty when none.
		/// </summary>
		public Person[] ResolveEmail(string email)
		{
			return Call(() => engine.ResolveEmail(email)) ?? new Person[0];
		}

		/// <summary>
		/// Checks the password against the directory; the user's GUID, or null when refused.
		/// Never cached.
		/// </summary>
		public string AuthenticateUser(string name, string password)
		{
			return Call(() => engine.AuthenticateUser(name, password));
		}

		private bool TryCached(string key, out Person person)
		{
			lock (cacheLock)
			{
				KeyValuePair<DateTime, Person> entry;
				if (users.TryGetValue(key, out entry) && DateTime.UtcNow - entry.Key < ttl)
				{
					person = entry.Value;
					return true;
				}
			}
			person = new Person();
			return false;
		}

		private void Remember(string key, Person person)
		{
			lock (cacheLock)
			{
				users[key] = new KeyValuePair<DateTime, Person>(DateTime.UtcNow, person);
			}
		}

		private static AdaException NotFound(string what)
		{
			Trace.WriteLine("Warning: not found in directory: " + what, _cat);
			return new AdaException(AdaError.DirectoryFailed);
		}

		/// <summary>
		/// Engine failures other than AdaException come out as DirectoryFailed.
		/// </summary>
		private static T Call<T>(Func<T> call)
		{
			try
			{
				return call();
			}
			catch (AdaException)
			{
				throw;
			}
			catch (Exception ex)
			{
				Trace.WriteLine("Error: directory call failed - " + ex.Message, _cat);
				throw new AdaException(AdaError.DirectoryFailed, ex);
			}
		}
	}
}
