using System;

namespace BradaTro.Enveloping
{
	/// <summary>
	/// Class describing one address in the headers of a message (sender, recipient, owner...).
	/// </summary>
	[Serializable]
	public partial class EmailAddress
	{
		//Declare variables
		private string email;
		/// <summary>
		/// Display name as written in the header; null or empty when the header had none.
		/// </summary>
		private string displayName;
		/// <summary>
		/// Defaults to From, the first AddressType member, when never set.
		/// </summary>
		private AddressType type;

		/// <summary>
		/// Constructor of class.
		/// </summary>
		public EmailAddress()
		{
		}

		/// <summary>
		/// Email address (local@domain).
		/// </summary>
		public string Email
		{
			get
			{
				return email;
			}
			set
			{
				email = value;
			}
		}
		/// <summary>
		/// Display name of the address.
		/// </summary>
		public string DisplayName
		{
			get
			{
				return displayName;
			}
			set
			{
				displayName = value;
			}
		}
		/// <summary>
		/// Role of the address in the message.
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
	}
}
