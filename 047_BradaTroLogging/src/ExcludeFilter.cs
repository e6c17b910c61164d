using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Configuration;
using System.Text;
using System.Text.RegularExpressions;

using BradaTro.CS;
using BradaTro.Enveloping;

namespace BradaTro.Logging
{
  /// <summary>
  /// envelope exclusion filter
  /// </summary>
  public class ExcludeFilter : ILogFilter
  {
    const string _cat = "LogFilters";
    /// <summary>
    /// This caches compiled regexes keyed by the raw wildcard pattern for MatchEmailPattern, so
    /// each distinct pattern is compiled once per filter instance.
    /// </summary>
    private Dictionary<string, Regex> RegExRepository
    {
      // Lazy
      get
      {
        if (regExRepository == null)
          regExRepository = new Dictionary<string, Regex>();

        return regExRepository;
      }
    }
    private Dictionary<string, Regex> regExRepository = null;

    #region Constructors
    /// <summary>
    /// Default constructor
    /// </summary>
    public ExcludeFilter()
    {}
    #endregion

    #region ILogFilter Members

    /// <summary>
    /// filter initialization
    /// </summary>
    /// <param name="baseDir">storage base directory</param>
    /// <returns>not used</returns>
    // not used here
    public bool Init(string baseDir) {return true;}

    /// <summary>
    /// apply filter archiving configuration
    /// </summary>
    /// <param name="envelopes">list of envelopes to process</param>
    /// <param name="configuration">current archiving configuration</param>
    /// <returns>list of email guid and use envelope flags</returns>
    public Dictionary<string, bool> Process(Dictionary<string, Envelope> envelopes, BradaTro.CS.CSArchiving configuration)
    {
      Trace.WriteLine("ExcludeFilter - process", _cat);
      Dictionary<string, bool> result = new Dictionary<string, bool>(envelopes.Count);

      // predicate to use for mode determination
      bool bFound;
      // go through all envelopes, applying filtering
      string envGuid;
      Envelope envelope;
      foreach (string guid in envelopes.Keys)
      {
        envGuid = guid;
        envelope = envelopes[envGuid];
        Trace.WriteLine("Processing: " + envGuid, _cat);
        // The mode decides whether the incoming Archive flag is combined (EXCLUDE, INCLUDE) or
        // replaced (LOOSE_EXCLUDE, STRICT_EXCLUDE). Any other mode value adds no result entry for
        // that envelope.
        switch (configuration.Exclude.Mode)
        {
          case ExcludeMode.None:
            Trace.WriteLine("Exclusion is disabled", _cat);
            result[envGuid] = true;
            break;
              
          // With an empty entry list nothing is found: EXCLUDE keeps the flag and INCLUDE clears
          // it. Either way an earlier false is never turned back to true.
          case ExcludeMode.ExcludeIfFromTheList:
          case ExcludeMode.ExcludeIfNotFromTheList:
            /* EXCLUDE/INCLUDE behave in same way:
             * look through email list to find an exclusion item
             * if some of them is on a list, then email should be excluded (EXCLUDE)
             * or included (INCLUDE)
             * */
            bFound = false;

            // go thru entries...
            foreach (ExcludeEntry entry in configuration.Exclude.Entries)
            {
              // see what we have
              if (entry.Type == ExcludeEntryType.User)
              {
                // USER entries match owner guids only. Address entries are matched against header
                // addresses, not owners.
                if (FindUser(envelope, entry.Data))
                {
                  // just set if found any
                  bFound = true;
                  break;
                }
              }
              else
              {
                // look for wildcard characters - pattern
                if (entry.Data.IndexOfAny(new char[] {'?', '*'}) >= 0)
                {
                  // Data containing '?' or '*' is a wildcard pattern. Otherwise it must equal an
                  // address, ignoring case in the current culture.
                  if (FindEmailPattern(envelope, entry.Data))
                  {
                    // just set if found any
                    bFound = true;
                    break;
                  }
                }
                else
                {
                  if (FindEmail(envelope, entry.Data))
                  {
                    // just set if found any
                    bFound = true;
                    break;
                  }
                }
              }
            }
            // now decide archiving for this envelope
            if (configuration.Exclude.Mode == ExcludeMode.ExcludeIfFromTheList)
              envelope.Archive = envelope.Archive && (!bFound);
            else
              envelope.Archive = envelope.Archive && (bFound);

            Trace.WriteLine("ExcludeFilter - result - Archive: " + envelope.Archive, _cat);
            result[envGuid] = envelope.Archive;
            break;

          case ExcludeMode.LooseExclude:
            // create list of accounts
            EmailUsers users = new EmailUsers();

            // Go through list of users
            foreach (EmailUser user in envelope.Owners)
            {
              // Here only owners are checked, by guid or by their own address, and header
              // addresses play no part. Owners matching any entry are dropped, and the survivors
              // replace envelope.Owners, so later filters see the reduced list.
              bFound = false;
              // look if this user should be excluded
              foreach (ExcludeEntry entry in configuration.Exclude.Entries)
              {
                // see what we have
                if (entry.Type == ExcludeEntryType.User)
                {
                  if (user.Guid ==  entry.Data)
                  {
                    bFound = true;
                    break;
                  }
                }
                else
                {
                  // look for wildcard characters - pattern
                  if (entry.Data.IndexOfAny(new char[] {'?', '*'}) >= 0)
                  {
                    if (MatchEmailPattern(user.EmailAddress, entry.Data))
                    {
                      bFound = true;
                      break;
                    }
                  }
                  else
                  {
                    if (user.EmailAddress.Equals(entry.Data, StringComparison.CurrentCultureIgnoreCase))
                    {
                      bFound = true;
                      break;
                    }
                  }
                }
              }

              if (!bFound)
                users.Add(user);
            }
            
            // owners cleanup and addition of non-excluded users
            envelope.Owners.Clear();
            foreach (EmailUser user in users)
              envelope.Owners.Add(user);

            // now decide archiving for this envelope
            bool alwaysArchive = false;
            // A missing or unparsable AlwaysArchiveInLooseExclude setting leaves alwaysArchive
            // false. The setting is read again for every envelope.
            Boolean.TryParse(ConfigurationManager.AppSettings.Get("AlwaysArchiveInLooseExclude"), out alwaysArchive);
            // Archive is assigned, not combined: any remaining owner makes it true whatever
            // earlier filters decided, and with none left the setting decides.
            envelope.Archive = (users.Count > 0) ? true : alwaysArchive;
            result[envGuid] = envelope.Archive;
            
            Trace.WriteLine("LooseExcludeFilter - result - Archive: " + envelope.Archive, _cat);
            break;

          // The set is keyed by address. Header addresses enter with an empty guid, and an owner
          // with the same address overwrites it with its guid so USER entries can match. Keys use
          // the default case-sensitive comparer, so addresses differing only in case stay
          // separate.
          case ExcludeMode.StrictInclude:
            // create a set of emails: email/guidUser
            // large hashtable to decrease # of collisions since it is looked several times
            Dictionary<string, string> emails = new Dictionary<string, string>(envelope.Header.Addresses.Count);
            // start with addresses
            foreach (EmailAddress address in envelope.Header.Addresses)
              emails[address.Email] = string.Empty;

            // add users. it helps us for comparison vs user ID
            foreach (EmailUser user in envelope.Owners)
              emails[user.EmailAddress] = user.Guid;

            
            // Every address and owner must match some entry, and the first that matches none stops
            // the scan, leaving the envelope unarchived. An empty set or an empty entry list
            // leaves this true, so the envelope is archived.
            bool allAreIncluded = true;
            // now look into each one
            foreach (KeyValuePair<string, string> pair in emails)
            {
              // look if this user should be excluded
              foreach (ExcludeEntry entry in configuration.Exclude.Entries)
              {
                // see what we have
                allAreIncluded = false;
                if (entry.Type == ExcludeEntryType.User)
                {
                  if (entry.Data ==  pair.Value)
                  {
                    allAreIncluded = true;
                    break;
                  }
                }
                else
                {
                  // look for wildcard characters - pattern
                  if (entry.Data.IndexOfAny(new char[] {'?', '*'}) >= 0)
                  {
                    if (MatchEmailPattern(pair.Key, entry.Data))
                    {
                      allAreIncluded = true;
                      break;
                    }
                  }
                  else
                  {
                    if (pair.Key.Equals(entry.Data, StringComparison.CurrentCultureIgnoreCase))
                    {
                      allAreIncluded = true;
                      break;
                    }
                  }
                }
              }

              // no joy - nobody is included - no archiving
              if (!allAreIncluded)
                break;
            }
            
            // This is assigned, not combined with the incoming flag.
            envelope.Archive = allAreIncluded;
            result[envGuid] = envelope.Archive;
            
            Trace.WriteLine("StrictIncludeFilter - result - Archive: " + envelope.Archive, _cat);
            break;
        } // switch
      } // envelope loop

      return result;
    }

    /// <summary>
    /// filter cleanup
    /// </summary>
    public void Terminate() {}

    #endregion

    /// <summary>
    /// Finds user guid inside envelope
    /// </summary>
    private bool FindUser(Envelope envelope, string guid)
    {
      // look into owners since they are already discovered
      // warning -- there may be foreign accounts in the list
      foreach (EmailUser user in envelope.Owners)
        if (user.Guid == guid)
        {
          Trace.WriteLine(string.Format("User found: {0}", guid), _cat);
          return true;
        }
      
      return false;
    }

    /// <summary>
    /// finds email in envelope
    /// </summary>
    private bool FindEmail(Envelope envelope, string email)
    {
      foreach (EmailAddress address in envelope.Header.Addresses)
        if (address.Email.Equals(email, StringComparison.CurrentCultureIgnoreCase))
        {
          Trace.WriteLine(String.Format("Email found: {0}", address.Email), _cat);
          return true;
        }

      return false;
    }

    /// <summary>
    /// finds email pattern in envelope
    /// </summary>
    private bool FindEmailPattern(Envelope envelope, string pattern)
    {
      // This turns the wildcard into a regex: '*' becomes any run, '?' one character, the listed
      // metacharacters are escaped, and other characters are copied as they are. A new compiled
      // regex is built on every call. MatchEmailPattern does the same translation with a cache.
      StringBuilder sb = new StringBuilder();
      foreach (char c in pattern)
      {
        switch (c)
        {
          case '*':
            sb.Append(".*");
            break;
          case '?':
            sb.Append(".");
            break;
          case '.':
          case '$':
          case '^':
          case '[':
          case '|':
          case '(':
          case ')':
          case '+':
          case '{':
          case '\\':
            sb.AppendFormat(@"\{0}", c);
            break;
          default:
            sb.Append(c);
            break;
        }
      }

      Regex regex = new Regex
        (sb.ToString(), RegexOptions.Compiled | RegexOptions.IgnoreCase);
      // to eliminate cases when match returns only 
      // first x chars from patter
      Match m;

      foreach (EmailAddress address in envelope.Header.Addresses)
      {
        m = regex.Match(address.Email);
        // Match is unanchored, so the match length must equal the address length for the pattern
        // to cover the whole address: "a?c" matches "abc" but not "abcd".
        if (m.Length == address.Email.Length)
        {
          Trace.WriteLine
            (String.Format("Email found: {0} in pattern: {1}", 
            address.Email, pattern), _cat);
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// finds email pattern in envelope
    /// </summary>
    private bool MatchEmailPattern(string address, string pattern)
    {
      // is regex cached?
      Regex regex = null;

      // The translation below must stay the same as in FindEmailPattern, or the two modes would
      // match differently.
      if (RegExRepository.ContainsKey(pattern))
      {
        regex = RegExRepository[pattern];
      }
      else
      {
        StringBuilder sb = new StringBuilder();
        foreach (char c in pattern)
        {
          switch (c)
          {
            case '*':
              sb.Append(".*");
              break;
            case '?':
              sb.Append(".");
              break;
            case '.':
            case '$':
            case '^':
            case '[':
            case '|':
            case '(':
            case ')':
            case '+':
            case '{':
            case '\\':
              sb.AppendFormat(@"\{0}", c);
              break;
            default:
              sb.Append(c);
              break;
          }
        }

        regex = new Regex
          (sb.ToString(), RegexOptions.Compiled | RegexOptions.IgnoreCase);

        RegExRepository.Add(pattern, regex);
      }

      // to eliminate cases when match returns only 
      // first x chars from patter
      Match m = regex.Match(address);
      if (m.Length == address.Length)
      {
        Trace.WriteLine
          (String.Format("Email matched: {0} in pattern: {1}", 
          address, pattern), _cat);

        return true;
      }

      return false;
    }
  }
}
