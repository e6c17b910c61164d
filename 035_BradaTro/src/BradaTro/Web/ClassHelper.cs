/*
 * Defines XML-serializable data holders for the web layer and a helper that reads install settings
 * from the Windows registry. SFHolder carries a folder's id, name and search query, owner and
 * folder lists, a date string and a unique message. When its owner list is exactly one "me" entry,
 * SFHolder swaps that entry for the current user's Guid on read. FolderPath and MessageInfo are
 * plain records mapped to XML attributes. EcomHelper's two GetRegistryData overloads look up the
 * product key under HKLM, fall back to the Wow6432Node view, and leave defaults in any output they
 * could not read.
 */
using System;
using System.Diagnostics;
using System.Web;
using System.Web.UI;
using System.Web.Caching;

using System.Xml.Serialization;

using Microsoft.Win32;

using ML.NS;


using BradaTro.Web;
using LANDETRO.Common.Web.Localization;

using Search.Query;

namespace BradaTro.Web
{
    using System.Collections.Generic;
    using System.Xml.Serialization;
	
	
	// serialization of folder node query
	[Serializable()]
	public class SFHolder
	{
		private string folderId;
		private string folderName;
		private SearchOptions query;
	    /// <summary>
	    /// Starts as an empty list, and the full constructor replaces it only with a non-null copy,
	    /// so Owners never returns null.
	    /// </summary>
	    private List<string> owners = new List<string>();
        private List<string> folders = new List<string>();
		private string flexiDate = null;
		private UniqueMessage uniqueMsg = null;
	
		/// <summary>
		/// Properties
		/// </summary>
		[XmlAttribute]
		public string FolderId
		{
			get { return folderId; }
			set { folderId = value; }
		}
		[XmlAttribute]
		public string FolderName
		{
			get { return folderName; }
			set { folderName = value; }
		}
		public SearchOptions Query
		{
			get { return query; }
			set { query = value; }
		}
        public List<string> Owners
        {
            get
            {
                // Only a list holding exactly the single entry "me" is rewritten, in place, so
                // later reads and serialization see the Guid; longer lists come back unchanged
                // even if one entry is "me".
                if (owners != null && owners.Count == 1 && owners[0] == "me")
                {
                    BradaTro.Ada.Security.AdaIdentity Identity = AdaHelper.CurrentUser.Identity as BradaTro.Ada.Security.AdaIdentity;
                    owners[0] = Identity.Guid;
                }
                return owners;
            }
        }

        public List<string> Folders
        {
            get
            {
                return folders;
            }
            set
            {
                folders = value;
            }
        }
        
        public string FlexiDate
		{
			get { return flexiDate; }
			set { flexiDate = value; }
		}

		public UniqueMessage UniqueMsg
		{
			get { return uniqueMsg; }
			set { uniqueMsg = value; }
		}
		
	
	
		// default constructor (required by the serializer)
		public SFHolder()
		{
		}
		
		/// <summary>
		/// The shorter constructors chain to the six-argument one, passing null for each omitted
		/// argument, so an omitted owners list keeps the empty default.
		/// </summary>
		public SFHolder(string folderId, string folderName, SearchOptions query) : this(folderId, folderName, query, null)
		{
		}

		public SFHolder(string folderId, string folderName, SearchOptions query, string flexiDate) : this (folderId, folderName, query, flexiDate, null)
		{
		}

		public SFHolder(string folderId, string folderName, SearchOptions query, string flexiDate, List<string> owners) : this(folderId, folderName, query, flexiDate, owners, null)
		{
		}

		public SFHolder(string folderId, string folderName, SearchOptions query, string flexiDate, List<string> owners, UniqueMessage uniqueMsg)
		{
			this.folderId = folderId;
			this.folderName = folderName;
			this.query = query;
			this.flexiDate = flexiDate;
			// Copies the caller's list so later changes to it do not reach this holder; null keeps
			// the list from the field initializer.
			if (owners != null)
			{
				this.owners = new List<string>(owners);
			}			
			this.uniqueMsg = uniqueMsg;
		}
	}
	// Serialize a FolderPath.
	[Serializable()]
	public class FolderPath
	{
		private string path;
		private string type;
		/// <summary>
		/// Properties
		/// </summary>
		[XmlAttribute]
		public string Path
		{
			get { return path; }
			set { path = value; }
		}
		[XmlAttribute]
		public string Type
		{
			get { return type; }
			set { type = value; }
		}
	
		public FolderPath()
		{
		}
	}
	
	/// <summary>
	/// Identifies one message by a connection Guid and a numeric id, together with a user id
	/// string, each written as an XML attribute.
	/// </summary>
	[Serializable()]
	public class MessageInfo
	{
		private Guid connectionId;
		private int messageId;
		private string userId;

		[XmlAttribute]
		public Guid ConnectionId
		{
			get { return connectionId; }
			set { connectionId = value; }
		}
		[XmlAttribute]
		public int MessageId
		{
			get { return messageId; }
			set { messageId = value; }
		}
		[XmlAttribute]
		public string UserId
		{
			get { return userId; }
			set { userId = value; }
		}
		public MessageInfo()
		{
		}
	}

}

/// <summary>
/// Summary description for EcomHelper.
/// </summary>
public class EcomHelper
{
    /// <summary>
    /// Last segment of the registry key path that both GetRegistryData overloads open.
    /// </summary>
    public const string PRODUCTCODE = "MAR6";

    private const string _cat = "EcomHelper";

    public EcomHelper()
    {
    }

    /// <summary>
    /// Reads the install id, an Ecom URL and three Config values; callHome picks the CHURL value
    /// instead of URL. Outputs are given defaults first, so each has a value even when the key is
    /// missing or reading throws.
    /// </summary>
    public void GetRegistryData(bool callHome, out string URL, out string installId, out int pfBase,
                                out bool advancedRequests, out bool statusNotifications)
    {
        RegistryKey regKey = null;
        URL = string.Empty;
        installId = string.Empty;
        advancedRequests = true;
        statusNotifications = true;
        pfBase = 0;

        try
        {
            // Tries the native key first, then the 32-bit view under Wow6432Node; if neither
            // exists, every output keeps its default and only the trace line is written.
            regKey = Registry.LocalMachine.OpenSubKey(string.Format(@"SOFTWARE\LANDETRO\{0}", PRODUCTCODE));
            if (regKey == null)
            {
                regKey = Registry.LocalMachine.OpenSubKey(string.Format(@"SOFTWARE\Wow6432Node\LANDETRO\{0}", PRODUCTCODE));
            }

            if (regKey != null)
            {
                installId = (string)regKey.GetValue("ID");

                if (callHome)
                {
                    // A missing Ecom subkey makes this call throw, and the catch then leaves URL
                    // and the Config outputs at their defaults while installId keeps the value
                    // already read.
                    URL = (string)regKey.OpenSubKey("Ecom").GetValue("CHURL");
                }
                else
                {
                    URL = (string)regKey.OpenSubKey("Ecom").GetValue("URL");
                }

                // The unboxing cast to int throws unless PFBase is stored as a DWORD, which ends
                // the read in the catch with both flags still true.
                pfBase = (int)regKey.OpenSubKey("Config").GetValue("PFBase");
                // Convert.ToBoolean turns a missing value into false and a DWORD into true for any
                // nonzero number.
                advancedRequests = Convert.ToBoolean(regKey.OpenSubKey("Config").GetValue("AdvancedRequests"));
                statusNotifications = Convert.ToBoolean(regKey.OpenSubKey("Config").GetValue("StatusNotifications"));
            }

            Trace.WriteLine(
                string.Format(
                    "Values retrieved from registry: installid {0}, url {1}, pfBase {2}, advancedrequests {3}, statusnotifications {4}",
                    installId, URL, pfBase, advancedRequests, statusNotifications), _cat);
        }
        catch (Exception ex)
        {
            // Failures are only traced, never rethrown, so callers get whatever outputs were set
            // before the exception.
            Trace.WriteLine("Error: Failed to load values from registry: " + ex, _cat);
        }
        finally
        {
            if (regKey != null)
            {
                regKey.Close();
            }
        }
    }

    /// <summary>
    /// Reads only CHURL from the Ecom subkey, using the same native-then-Wow6432Node lookup; CHURL
    /// stays empty if the key is missing, becomes null if the value is missing, and stays empty if
    /// the subkey is missing, because the throw is caught.
    /// </summary>
    public void GetRegistryData(out string CHURL)
    {
        RegistryKey regKey = null;
        CHURL = string.Empty;

        try
        {
            regKey = Registry.LocalMachine.OpenSubKey(string.Format(@"SOFTWARE\LANDETRO\{0}", PRODUCTCODE));
            if (regKey == null)
            {
                regKey = Registry.LocalMachine.OpenSubKey(string.Format(@"SOFTWARE\Wow6432Node\LANDETRO\{0}", PRODUCTCODE));
            }

            if (regKey != null)
            {
                CHURL = (string)regKey.OpenSubKey("Ecom").GetValue("CHURL");
            }

            Trace.WriteLine(string.Format("Values retrieved from registry: churl {0}", CHURL), _cat);
        }
        catch (Exception ex)
        {
            Trace.WriteLine("Error: Failed to load values from registry: " + ex, _cat);
        }
        finally
        {
            if (regKey != null)
            {
                regKey.Close();
            }
        }
    }
}
