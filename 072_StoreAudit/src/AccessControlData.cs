/*
 * Holds one access-control audit record: who configured access, whose access was affected, when,
 * which AccessType level, whether permission was granted, and an access user name. It is a
 * serializable set of get/set properties with no validation.
 */
using System;

namespace Store.Audit
{
	/// <summary>
	/// Summary description for AccessControlData.
	/// </summary>
	[Serializable()]
	public class AccessControlData
	{
		private string configUser;
		private string affectedUser;
		private DateTime date;
		/// <summary>
		/// When the parameterless constructor is used, this defaults to FullAccess, because 0 is
		/// the zero value of AccessType; permission likewise defaults to false and the strings to
		/// null.
		/// </summary>
		private AccessType accessType;
		private bool permission;
		private string accessUserName;


		//---------------------------------------------------------------
		public AccessControlData()
		{
			
		}
		
		//---------------------------------------------------------------
		public AccessControlData(string configUser, string affectedUser,
			DateTime date, AccessType accessType, bool permission, 
			string accessUserName)
		{
			this.configUser		= configUser;
			this.affectedUser	= affectedUser;
			this.date			= date;
			this.accessType		= accessType;
			this.permission		= permission;
			this.accessUserName	= accessUserName;
		}

		//---------------------------------------------------------------
		public string ConfigUser
		{
			get{ return configUser; }
			set{ configUser = value; }
		}

		//---------------------------------------------------------------
		public string AffectedUser
		{
			get{ return affectedUser; }
			set{ affectedUser = value; }
		}

		//---------------------------------------------------------------
		public DateTime Date
		{
			get{ return date; }
			set{ date = value; }
		}

		//---------------------------------------------------------------
		public string AccessUserName
		{
			get{ return accessUserName; }
			set{ accessUserName = value; }
		}

		//---------------------------------------------------------------
		public bool Permission
		{
			get{ return permission; }
			set{ permission = value; }
		}
		//---------------------------------------------------------------
		public AccessType AccessType
		{
			get{ return accessType; }
			set{ accessType = value; }
		}
	}

	
	/// <summary>
	/// Each value is numbered explicitly, so stored or serialized integers keep their meaning only
	/// while these numbers stay the same; reordering the members changes nothing, but renumbering
	/// them does.
	/// </summary>
	public enum AccessType
	{
		FullAccess	= 0,
		Manager		= 1,
		User		= 2,
		None		= 3,
		SharedMailbox = 4
	}
}
