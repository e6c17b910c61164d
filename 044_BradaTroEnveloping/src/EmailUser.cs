using System;

namespace BradaTro.Enveloping
{
	/// <summary>
	/// Class describing an email user in the headers of a message.
	/// </summary>
	[Serializable]
	public partial class EmailUser
	{
        //Declare variables 
		private string guid;
		/// <summary>
		/// Nothing here stops several owners being marked primary or none at all.
		/// </summary>
		private bool isprimary;
		private string username;
		/// <summary>
		/// Defaults to From, the first AddressType member, when never set.
		/// </summary>
		private AddressType type;
		/// <summary>
		/// Stored as given; the format is not checked.
		/// </summary>
		private string emailAddress;

		/// <summary>
		/// Type of user.
		/// </summary>
		public AddressType Type
		{
			get
			{
				return type; 
			}
			set
			{
				type = value;
			}
		}
		/// <summary>
		/// Username of user.
		/// </summary>
		public string UserName
		{
			get
			{
				return username; 
			}
			set
			{
				username = value;
			}
		}
		/// <summary>
		/// Unique GUID of user.
		/// </summary>
		public string Guid
		{
			get
			{
				return guid; 
			}
			set
			{
				guid = value;
			}
		}
		/// <summary>
		/// Indicates whether the current owner is the primary owner of the message.
		/// </summary>
		public bool IsPrimary
		{
			get
			{
				return isprimary; 
			}
			set
			{
				isprimary = value;
			}
		}
		/// <summary>
		/// Email address of user.
		/// </summary>
		public string EmailAddress
		{
			get
			{
				return emailAddress; 
			}
			set
			{
				emailAddress = value;
			}
		}
	}
}
