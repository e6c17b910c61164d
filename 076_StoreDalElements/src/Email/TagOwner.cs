/*
 * Serializable link between an owner guid string, a Tag and an optional folder id. GenericMessage
 * keeps an array of these in its TagCollection.
 */
using System;

namespace Store.Dal.Elements.Email
{
	/// <summary>
	/// Summary description for TagOwner.
	/// </summary>
	[Serializable]
	public class TagOwner
	{
		#region private fields
		private Tag tag;
		private string ownerGuid;
		private string folderId;
		#endregion
		public Tag TagDetails
		{
			get
			{
				return tag;
			}
			set
			{
				tag = value;
			}
		}
		public string OwnerGuid
		{
			get
			{
				return ownerGuid;
			}
			set
			{
				ownerGuid = value;
			}
		}
		public string FolderId
		{
			get
			{
				return folderId;
			}
			set
			{
				folderId=value;
			}
		}
		/// <summary>
		/// Leaves all three values null.
		/// </summary>
		public TagOwner()
		{
		}
		/// <summary>
		/// FolderId stays null with this form; use the three-argument constructor to set it.
		/// </summary>
		public TagOwner(string ownerGuid,Tag tag)
		{
			this.ownerGuid=ownerGuid;
			this.tag=tag;
		}
		public TagOwner(string ownerGuid,Tag tag,string folderId)
		{
			this.ownerGuid=ownerGuid;
			this.tag=tag;
			this.folderId=folderId;
		}
	}
}
