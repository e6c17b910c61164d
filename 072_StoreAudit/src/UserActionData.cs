/*
 * Serializable record of one user action on a database: its name and Guid, an internet message id,
 * an email address, metadata and search-query strings, and the audit date. Values are stored as
 * given through the constructor or the get/set properties.
 */
using System;

namespace Store.Audit
{
	/// <summary>
	/// Summary description for UserActionData.
	/// </summary>
	[Serializable()]
	public class UserActionData
	{
		private string dbName;
		/// <summary>
		/// A Guid is a value type, so this is never null; the name and the Guid are set
		/// independently, and nothing here keeps them consistent.
		/// </summary>
		private Guid dbGuid;
		private string inetMsgId;
		private string email;
		private string metaData;
		/// <summary>
		/// Neither this nor metaData is required; both stay null unless set.
		/// </summary>
		private string searchQuery;
		/// <summary>
		/// Holds DateTime.MinValue until set when the parameterless constructor is used.
		/// </summary>
		private DateTime auditDate;


		//---------------------------------------------------------------
		public UserActionData()
		{
			
		}
		
		//---------------------------------------------------------------
		public UserActionData(string dbName, Guid dbGuid, string inetMsgId, 
			string email, string metaData, string searchQuery, 
			DateTime auditDate)
		{
			this.dbName			= dbName;
			this.dbGuid			= dbGuid;
			this.inetMsgId		= inetMsgId;
			this.email			= email;
			this.metaData		= metaData;
			this.searchQuery	= searchQuery;
			this.auditDate		= auditDate;
		}

		//---------------------------------------------------------------
		public string DbName
		{
			get{ return dbName; }
			set{ dbName = value; }
		}

		//---------------------------------------------------------------
		public Guid DbGuid
		{
			get{ return dbGuid; }
			set{ dbGuid = value; }
		}

		//---------------------------------------------------------------
		public string InetMsgId
		{
			get{ return inetMsgId; }
			set{ inetMsgId = value; }
		}

		//---------------------------------------------------------------
		public string Email
		{
			get{ return email; }
			set{ email = value; }
		}

		//---------------------------------------------------------------
		public string MetaData
		{
			get{ return metaData; }
			set{ metaData = value; }
		}

		//---------------------------------------------------------------
		public string SearchQuery
		{
			get{ return searchQuery; }
			set{ searchQuery = value; }
		}
		//---------------------------------------------------------------
		public DateTime AuditDate
		{
			get{ return auditDate; }
			set{ auditDate = value; }
		}
	}
}
