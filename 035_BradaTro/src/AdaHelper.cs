/*
 * Wraps calls into the Ada security services for a web request. Role checks and the current user
 * come from the thread's principal, while account, group and token lookups each run inside an
 * AdaCallContext and write failures to trace before rethrowing. A full-access token is cached per
 * session for 30 seconds. The comparer classes sort users, groups, message counts and persons by
 * display name, with users and persons whose ID is "*" or "%" placed first.
 */
using System;
using System.Web;
using System.Threading;
using System.Data.SqlClient;
using System.Configuration;
using System.Diagnostics;

using BradaTro.Ada.Security;
using BradaTro.Ada.Services;
using System.Collections;
using Store.Dal.Elements.Email;


public class AdaHelper
{
	private const string _cat = "WebAda";
	HttpContext context;

	public static bool IsAdministrator
	{
		get { return Thread.CurrentPrincipal.IsInRole("Administrator"); }
	}

	public static bool IsFullAccess
	{
		get { return Thread.CurrentPrincipal.IsInRole("FullAccess"); }
	}

	public static AdaPrincipal CurrentUser
	{
		get { return Thread.CurrentPrincipal as AdaPrincipal; }
	}

	/// <summary>
	/// The setting is trimmed and lower-cased before matching, so " Optimized " gives false; a
	/// missing or empty key, "ada" or any unknown value keeps the default of true.
	/// </summary>
	public static bool IsADRetrievalInFull
	{
		get
		{
			bool b = true;
			if (!String.IsNullOrEmpty(ConfigurationManager.AppSettings["ADRetrievalMode"]))
			{
				string sValue = ConfigurationManager.AppSettings["ADRetrievalMode"].Trim().ToLower();
				switch(sValue)
				{
					case "full":
						b = true;
						break;
					case "optimized":
						b = false;
						break;
					case "ada":
						Trace.WriteLine(string.Format("'{0}' is not yet implemented for key 'ADRetrievalMode' in web.config. Will default to 'Full' mode.", sValue), _cat);
						break;
					default:
						Trace.WriteLine(string.Format("'{0}' is an invalid value for key 'ADRetrievalMode' in web.config.", sValue), _cat);
						break;
				}
			}
			return b;
		}
	}

	public AdaHelper(HttpContext context)
	{
		this.context = context;
	}

	public AdaToken FullAccessToken
	{
		get
		{
			AdaToken token;
			// The "_FA" suffix on the session ID gives each session its own cache entry, so
			// sessions never share a token.
			string sKey = context.Session.SessionID + "_FA";
			try
			{
				//get the token from the cache...
				object oData = context.Cache[sKey];
				if (oData != null)
				{
					// A cached object that is not an AdaToken makes this cast throw; the catch
					// below only traces it, and a fresh token is then fetched.
					token = (AdaToken)oData;
					Trace.WriteLine("Saved FA token found", _cat);
					return token;
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine("Warning: saved FA is not valid - " + ex.Message, _cat);
			}
			//if not available, get it from ADA
			using (AdaCallContext actx = AdaCallContext.Enter(false))
			{
				try
				{
					AdaAuthentication aua = new AdaAuthentication();
					token = aua.FullAccessToken;
					// Absolute expiry 30 seconds from now with no sliding window, so each session
					// asks Ada for a new token at most about every 30 seconds.
					context.Cache.Insert(sKey, token, null, DateTime.Now.Add(TimeSpan.FromSeconds(30)), new TimeSpan(0));
					return token;
				}
				catch (Exception ex)
				{
					Trace.WriteLine("Error: Ada FullAccessToken - " + ex.Message, _cat);
					throw;
				}
			}
		}
	}

	public AdaIdentity[] GetAccounts()
	{
		using (AdaCallContext actx = AdaCallContext.Enter(false))
		{
			try
			{
				Trace.WriteLine("GetAccounts: Accessing Ada", _cat);
				AdaInformation info = new AdaInformation();
				return info.GetAccounts();
			}
			catch (Exception ex)
			{
				Trace.WriteLine("Error: Ada GetAccounts - " + ex.Message, _cat);
				throw;
			}
		}
	}

	public AdaGroup[] GetGroups()
	{
		using (AdaCallContext actx = AdaCallContext.Enter(false))
		{
			try
			{
				AdaInformation info = new AdaInformation();
				return info.GetGroups();
			}
			catch (Exception ex)
			{
				Trace.WriteLine("Error: Ada GetGroups - " + ex.Message, _cat);
				throw;
			}
		}
	}

	/// <summary>
	/// Fetches every group and scans them in order, returning the first whose Guid matches sGUID
	/// ignoring case, or null when none matches.
	/// </summary>
	public static AdaGroup GetGroupByID(string sGUID)
	{
		using (AdaCallContext actx = AdaCallContext.Enter(false))
		{
			try
			{
				AdaInformation cmp = new AdaInformation();
				AdaGroup[] ags = cmp.GetGroups();
				AdaGroup ag = null;

				for (int i = 0; i < ags.Length; i++)
				{
					if (String.Compare(ags[i].Guid, sGUID, StringComparison.InvariantCultureIgnoreCase) == 0)
					{
						ag = ags[i];
						break;
					}
				}

				return ag;
			}
			catch (Exception ex)
			{
				Trace.WriteLine("Error: Ada GetGroupByID - " + ex.Message, _cat);
				throw;
			}
		}
	}

	public AdaToken[] CurrentUserTokens
	{
		get
		{
            // The current user's own token is always at index 0 and subordinate tokens follow in
            // the order returned; for example two subordinates give an array of three tokens.
            AdaIdentity[] subordinates = CurrentUser.GetSubordinates();
            if (subordinates == null || subordinates.Length == 0)
                return new AdaToken[] { (CurrentUser.Identity as AdaIdentity).Token };
            AdaToken[] tokens = new AdaToken[subordinates.Length + 1];
            tokens[0] = (CurrentUser.Identity as AdaIdentity).Token;
            for (int count = 0; count < subordinates.Length; count++)
                tokens[count + 1] = subordinates[count].Token;
            return tokens;
		}
	}

	public void ResetAdaSession()
	{
		// Removing this session entry is the only reset done here.
		context.Session.Remove("adaPrincipal");
	}
}

public class UsersComparer : IComparer
{
    public int Compare(object x, object y)
    {
        AdaIdentity ada1;
        AdaIdentity ada2;
		ada1 = x as AdaIdentity;
		ada2 = y as AdaIdentity;

		// An argument of another type, or null, is treated as equal to anything.
		if (ada1 == null || ada2 == null)
			return 0;

		// Equal IDs return 0 first, so two "*" entries tie; otherwise "*" sorts before "%", which
		// sorts before all others, e.g. "%", "b", "*" sort as "*", "%", "b".
		if (ada1.Guid == ada2.Guid)
			return 0;

		if (ada1.Guid == "*")
			return -1;

		if (ada2.Guid == "*")
			return 1;

		if (ada1.Guid == "%")
			return -1;

		if (ada2.Guid == "%")
			return 1;

		return ada1.DisplayName.CompareTo(ada2.DisplayName);
    }
}

public class GroupsComparer : IComparer
{
    public int Compare(object x, object y)
    {
        AdaGroup ada1;
        AdaGroup ada2;
		ada1 = x as AdaGroup;
		ada2 = y as AdaGroup;

		if (ada1 == null || ada2 == null)
			return 0;

		return ada1.DisplayName.CompareTo(ada2.DisplayName);

    }
}

public class AccountListComparer : IComparer
{
    public int Compare(object x, object y)
    {
    	MessagesCount ada1;
    	MessagesCount ada2;

        ada1 = x as MessagesCount;
		ada2 = y as MessagesCount;

		if (ada1 == null || ada2 == null)
			return 0;

		// Plain string CompareTo, so the order is culture-sensitive and a null DisplayName on the
		// first item throws.
		return ada1.DisplayName.CompareTo(ada2.DisplayName);
    }
}

public class PersonComparer : IComparer
{
    public int Compare(object x, object y)
    {
    	BradaTro.Ada.DE.Person ada1;
    	BradaTro.Ada.DE.Person ada2;

        // Unlike the other comparers these are direct casts, so an argument that is not a Person
        // throws instead of comparing equal.
        ada1 = (BradaTro.Ada.DE.Person)x;
		ada2 = (BradaTro.Ada.DE.Person)y;

		if (ada1.ID == ada2.ID)
			return 0;

		if (ada1.ID == "*")
			return -1;

		if (ada2.ID == "*")
			return 1;

		if (ada1.ID == "%")
			return -1;

		if (ada2.ID == "%")
			return 1;

		return ada1.DisplayName.CompareTo(ada2.DisplayName);
    }
}
