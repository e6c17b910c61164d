using System;
using DLE.Base;

namespace BradaTro.Enveloping
{
	/// <summary>
	/// Class describing email body.
	/// </summary>
	[Serializable]
	public partial class EmailBody
	{
		//Declare variables
		private BodyType type;
        /// <summary>
        /// Marks the body file path as a content reference like the other file fields.
        /// </summary>
        [FileRef]
		private string file;
		/// <summary>
		/// When true, the stored file must be Base64-decoded before Charset is applied.
		/// </summary>
		private bool encoded;
		/// <summary>
		/// Null or empty Charset leaves the decoding choice to the reader.
		/// </summary>
		private string charset;

		/// <summary>
		/// Constructor of class.
		/// </summary>
		public EmailBody()
		{
		}

		/// <summary>
		/// Type of body.
		/// </summary>
		public BodyType Type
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
		/// File reference where body is located.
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
		/// Indicates whether the body is encoded as Base64.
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
		/// Encoding charset used for body.
		/// </summary>
		public string Charset
		{
			get
			{
				return charset; 
			}
			set
			{
				charset = value;
			}
		}
	}
}
