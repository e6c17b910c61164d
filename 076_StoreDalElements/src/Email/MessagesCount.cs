/*
 * Serializable per-user count record that holds a guid string, display name, name, primary email
 * and an integer count. Every value is a plain settable field. Neither filled constructor sets
 * Name, so it stays null unless assigned.
 */
using System;

namespace Store.Dal.Elements.Email
{
	/// <summary>
	/// MessagesCount collection of user's messages count in all the folders
	/// </summary>
	/// 
	[Serializable()]
	public class MessagesCount
	{
		#region private fields
		private int count;
		private string displayName;
		private string guid;
		private string name;
		private string primaryEmail;
		#endregion

		#region properties
		public string PrimaryEmail
		{
			get
			{
				return primaryEmail;
			}
			set
			{
				primaryEmail=value;
			}
		}
		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name=value;
			}
		}
		public string Guid
		{
			get
			{
				return guid;
			}
			set
			{
				guid=value;
			}
		}
		public string DisplayName
		{
			get
			{
				return displayName;
			}
			set
			{
				displayName=value;
			}
		}
		public int Count
		{
			get
			{
				return count;
			}
			set
			{
				count=value;
			}
		}
		#endregion
		/// <summary>
		/// Leaves all strings null and Count at zero.
		/// </summary>
		public MessagesCount()
		{}
		/// <summary>
		/// Stores the email exactly as passed, so it may be null.
		/// </summary>
		public MessagesCount(string guid,string displayName,string primaryEmail,int count)
		{
			this.guid=guid;
			this.displayName=displayName;
			this.count=count;
			this.primaryEmail=primaryEmail;		
		}
		/// <summary>
		/// Sets PrimaryEmail to an empty string instead of leaving it null, unlike the
		/// four-argument form.
		/// </summary>
		public MessagesCount(string guid,string displayName,int count)
		{
			this.displayName=displayName;
			this.count=count;
			this.guid=guid;
			this.primaryEmail = string.Empty;
		}
	}
}
