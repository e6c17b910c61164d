/*
 * Describes one archive store as a serializable record: its store and database names, a status
 * string, two user name and password string pairs, and an audit flag. Everything is stored and
 * returned as given, with no checks, so null or empty values pass through unchanged.
 */
using System;

namespace Store.Audit
{
	/// <summary>
	/// Summary description for ArchiveStore.
	/// </summary>
	[Serializable()]
	public class ArchiveStore
	{
		private string storeName;
		private string dbName;
		/// <summary>
		/// Free-form text; no set of allowed values is enforced here.
		/// </summary>
		private string status;
		/// <summary>
		/// ArcUser/ArcPassword and BrowseUser/BrowsePassword are two separate pairs, passed to the
		/// constructor in that order; all four are strings, so swapped arguments still compile but
		/// mix the pairs.
		/// </summary>
		private string arcUser;
		private string arcPassword;
		private string browseUser;
		private string browsePassword;
		/// <summary>
		/// False by default when the parameterless constructor is used.
		/// </summary>
		private bool audit;


		//---------------------------------------------------------------
		public ArchiveStore()
		{
			
		}

		//---------------------------------------------------------------
		public ArchiveStore(string storeName, string dbName, string status, 
			string arcUser, string arcPassword, string browseUser, 
			string browsePassword, bool audit)
		{
			this.storeName		= storeName;
			this.dbName			= dbName;
			this.status			= status;
			this.arcUser		= arcUser;
			this.arcPassword	= arcPassword;
			this.browseUser		= browseUser;
			this.browsePassword	= browsePassword;
			this.audit			= audit;
		}

		//---------------------------------------------------------------
		public string StoreName
		{
			get{ return storeName; }
			set{ storeName = value; }
		}

		//---------------------------------------------------------------
		public string DbName
		{
			get{ return dbName; }
			set{ dbName = value; }
		}

		//---------------------------------------------------------------
		public string Status
		{
			get{ return status; }
			set{ status = value; }
		}

		//---------------------------------------------------------------
		public string ArcUser
		{
			get{ return arcUser; }
			set{ arcUser = value; }
		}

		//---------------------------------------------------------------
		public string ArcPassword
		{
			get{ return arcPassword; }
			set{ arcPassword = value; }
		}

		//---------------------------------------------------------------
		public string BrowseUser
		{
			get{ return browseUser; }
			set{ browseUser = value; }
		}

		//---------------------------------------------------------------
		public string BrowsePassword
		{
			get{ return browsePassword; }
			set{ browsePassword = value; }
		}

		//---------------------------------------------------------------
		public bool Audit
		{
			get{ return audit; }
			set{ audit = value; }
		}
	}
}
