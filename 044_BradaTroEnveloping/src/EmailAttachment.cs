using System;
using DLE.Base;

namespace BradaTro.Enveloping
{
	/// <summary>
	/// Class containing details about email attachment.
	/// </summary>
	[Serializable]
	public partial class EmailAttachment
	{
        //Declare variables 
		private string guid;
		/// <summary>
		/// All fields are reached through public read/write properties, which XmlSerializer needs
		/// to round-trip them.
		/// </summary>
		private string name;
		private string mimeType;
		/// <summary>
		/// Int size caps the recorded attachment size at int.MaxValue bytes.
		/// </summary>
		private int size;
        /// <summary>
        /// File path fields carry FileRef so other code can find every content file an envelope
        /// points to.
        /// </summary>
        [FileRef]
		private string file;
		/// <summary>
		/// Encoded and Compressed describe the stored file, so readers must undo them to get the
		/// attachment's bytes.
		/// </summary>
		private bool encoded;
		private bool compressed;

		/// <summary>
		/// Constructor of class.
		/// </summary>
		public EmailAttachment()
		{
		}

		/// <summary>
		/// Mime type of attachment.
		/// </summary>
		public string MimeType
		{
			get
			{
				return mimeType; 
			}
			set
			{
				mimeType = value;
			}
		}
		/// <summary>
		/// Original name of attachment.
		/// </summary>
		public string Name
		{
			get
			{
				return name; 
			}
			set
			{
				name = value;
			}
		}
		/// <summary>
		/// Unique attachment GUID prepended with '{' and appended with '}'. 
		/// Useful for identifying a particular attachment within the email.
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
		/// Size of attachment in bytes.
		/// </summary>
		public int Size
		{
			get
			{
				return size; 
			}
			set
			{
				size = value;
			}
		}
		/// <summary>
		/// File reference where attachment is located.
		/// </summary>
		public string File
		{
			get
			{
				return file; 
			}
			set
			{
				file = value;
			}
		}
		/// <summary>
		/// Indicates whether the file is encoded as Base64.
		/// </summary>
		public bool Encoded
		{
			get
			{
				return encoded; 
			}
			set
			{
				encoded = value;
			}
		}

        /// <summary>
        /// Indicates whether the file is compressed with GZip.
        /// </summary>
        public bool Compressed
        {
            get
            {
                return compressed;
            }
            set
            {
                compressed = value;
            }
        }
	}
}
