/*
 * Defines the AddressType enum and Owner, which pairs a user guid string and a user name with a
 * primary flag and an address type. The constructors differ in the type they give: the empty one
 * leaves From, the three-argument one sets Unknown, and the four-argument one takes it from the
 * caller.
 */
using System;

namespace Store.Dal.Elements.Email
{
	[Serializable]
	public enum AddressType
	{
		From,To,CC,EFrom,ETo,EExportOwner,Unknown,Sender
	}
	
	[Serializable]
	public class Owner
	{
		#region private fields
		private string userGuid;
		private string userName;
		private bool primary;
		private AddressType addressType;
		#endregion

		#region properties
		public string UserName
		{
			get
			{
				return userName;
			}
			set
			{
				userName=value;
			}
		}
		
		/// <summary>
		/// Reads and writes the userGuid field, not userName; UserName is the separate field.
		/// </summary>
		public string Name
		{
			get
			{
				return userGuid;
			}
			set
			{
				userGuid=value;
			}
		}
		
		
		public bool IsPrimary
		{
			get
			{
				return primary;
			}
			set
			{
				primary=value;
			}
		}
		
		public AddressType Type
		{
			get
			{
				return addressType;
			}
			set
			{
				addressType=value;
			}
		}

		#endregion

		/// <summary>
		/// addressType is not set here, so it stays From (value 0), whereas the three-argument
		/// constructor sets Unknown.
		/// </summary>
		public Owner()
		{
			userGuid=string.Empty;
			userName=string.Empty;
			primary=false;		
		}
		
		/// <summary>
		/// The name argument is stored in userGuid.
		/// </summary>
		public Owner(string  name, string userName,bool isPrimary)
		{
			userGuid=name;
			this.userName=userName;
			primary=isPrimary;
			addressType = AddressType.Unknown;
		}
		
		public Owner(string name, string userName, bool isPrimary,AddressType type)
		{
			userGuid=name;
			this.userName=userName;
			primary=isPrimary;
			addressType=type;
		}
	}
}
