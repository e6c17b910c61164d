using System;
using System.Xml.Serialization;

namespace BradaTro.DS
{
	/// <summary>
	/// XML-serializable structure describing Exchange 2000 location 
	/// (Exchange 2000 mailbox identifier & Exchange 2000 server name)
	/// 
	/// when serialized, returns following:
	///   <ExOleDbLocation>
	///     <Mailbox>address@example.com</Mailbox>
	///     <ServerName>fqdn</ServerName>
	///   </ExOleDbLocation>
	/// </summary>
	[XmlRoot("ExOleDbLocation", Namespace="http://www.landetro.com/bradatro", IsNullable=false)]
	[System.Serializable]
	public class ExOleDbLocation
	{
		/// <summary>
		/// Only Mailbox is used for URL discovery; ServerName is carried but never read by the
		/// builder.
		/// </summary>
		string mailbox;
		string servername;

		public ExOleDbLocation()
		{
		}

		public string Mailbox
		{
			get
			{
				return this.mailbox;
			}

			set
			{
				this.mailbox = value;
			}
		}


		public string ServerName
		{
			get
			{
				return this.servername;
			}

			set
			{
				this.servername = value;
			}
		}

	} // class ExOleDbLocation
}
