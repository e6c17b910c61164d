/*
 * Serializable description of one message attachment: its id, file name, size, content id and
 * content location, all freely settable. The parameterless constructor fills in zeros and empty
 * strings. The five-argument constructor stores its arguments as given, nulls included.
 */
using System;

namespace Store.Dal.Elements.Email
{
	/// <summary>
	/// Attachment description.
	/// </summary>
	[Serializable]
	public class Attachment
	{
		#region private fields
		private int attachmentId;
		private string fileName;
		private int size;
		private string contentId;
		private string contentLocation;
		#endregion

		#region properties
		public int Size
		{
			get
			{
				return size;
			}
			set
			{
				size=value;
			}
		}
		
		public int AttachmentId
		{
			get
			{
				return attachmentId;
			}
			set
			{
				attachmentId=value;
			}
		}
		
		public string FileName
		{
			get
			{
				return fileName;
			}
			set
			{
				fileName=value;
			}
		}
		
		public string ContentId
		{
			get
			{
				return contentId;
			}
			set
			{
				contentId = value;
			}
		}
		
		public string ContentLocation
		{
			get
			{
				return contentLocation;
			}
			set
			{
				contentLocation = value;
			}
		}
		#endregion

		public Attachment()
		{
			// With these defaults, no string property is null for an object built this way.
			attachmentId = 0;
			size = 0;
			fileName = string.Empty;
			contentId = string.Empty;
			contentLocation = string.Empty;			
		}
		/// <summary>
		/// The argument order (fileName, attachmentId, size, ...) differs from the field order, and
		/// no value is checked.
		/// </summary>
		public Attachment(string fileName, int attachmentId,int size, string contentId, string contentLocation)
		{
			this.attachmentId=attachmentId;
			this.fileName=fileName;
			this.size=size;
			this.contentId = contentId;
			this.contentLocation = contentLocation;
		}
	}
}
