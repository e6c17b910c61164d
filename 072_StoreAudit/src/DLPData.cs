/*
 * Serializable record that pairs a user name and an email address with an AuditAction, a message
 * count and a date, exposed through get/set properties with no checks.
 */
using System;

namespace Store.Audit
{
	/// <summary>
	/// Summary description for DLPData.
	/// </summary>
	[Serializable()]
	public class DLPData
	{
		private string userName;
		private AuditAction action;
		/// <summary>
		/// No range check; a zero or negative count is kept as given.
		/// </summary>
		private int totalMessages;
		private DateTime date;
		/// <summary>
		/// The public property is EmailAddress and the constructor parameter is emailAddress, but
		/// [Serializable] binary serialization records this field under the name email.
		/// </summary>
		private string email;

		//-------------------------------------------------------------------
		public DLPData()
		{
		
		}
		
		///-------------------------------------------------------------------
		public DLPData(string userName, AuditAction action, int totalMessages, DateTime date, string emailAddress)
		{
			this.userName		= userName;
			this.action			= action;
			this.totalMessages	= totalMessages;
			this.date			= date;
			this.email			= emailAddress;
		}

		//-------------------------------------------------------------------
		public string UserName
		{
			get{ return userName; }
			set{ userName = value; }
		}

		//-------------------------------------------------------------------
		public AuditAction Action
		{
			get{ return action; }
			set{ action = value; }
		}

		//-------------------------------------------------------------------
		public int TotalMessages
		{
			get{ return totalMessages; }
			set{ totalMessages = value; }
		}

		//-------------------------------------------------------------------
		public DateTime Date
		{
			get{ return date; }
			set{ date = value; }
		}

		//-------------------------------------------------------------------
		public string EmailAddress
		{
			get{ return email; }
			set{ email = value; }
		}
	}
}
