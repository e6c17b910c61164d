using System;
using DLE.Base;

namespace BradaTro.Enveloping
{
	/// <summary>
	/// Class describing email source.
	/// </summary>
	[Serializable]
	public partial class EmailSource
	{
        //Declare variables 
        [FileRef]
		private string file;
		/// <summary>
		/// Encoded and Compressed describe the stored source file, and readers need both to restore
		/// the original bytes.
		/// </summary>
		private bool encoded;
		private bool compressed;

		/// <summary>
		/// Constructor of class.
		/// </summary>
		public EmailSource()
		{
		}

		/// <summary>
		/// File reference where original source is located.
		/// </summary>
		public string File
		{
			get
			{
				return file; 
			}
			// A null File leaves the element out of the XML, so readers must handle a source with
			// no file.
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
