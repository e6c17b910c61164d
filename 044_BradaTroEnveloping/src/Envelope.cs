using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace BradaTro.Enveloping
{
	/// <summary>
	/// Class encapsulating an email archive envelope structure. Use this class to read/write 
	/// BradaTro envelope files.
	/// </summary>
	[Serializable]
	[XmlRoot(ElementName="BradaTroEnvelope",Namespace="http://schemas.example/bradatro",IsNullable=false)]
	public partial class Envelope
	{
        //Declare variables 
		private bool archive;
		/// <summary>
		/// Header, Body, Source and SourceSignature start null and are left out of the XML until
		/// set.
		/// </summary>
		private EmailHeader header;
		private EmailBody body;
		private EmailSource source;
		private EmailAttachments attachments;
		private EmailUsers owners;
        private EmailSignature signature;
		

        /// <summary>
		/// Constructor of class. Initializes <see cref="Attachments"/> and <see cref="Owners"/>
		/// properties.
		/// </summary>
		public Envelope()
		{
			// Attachments and Owners have no setters, so XmlSerializer adds items to these
			// instances on load; they must be created here or loading fails.
			attachments = new EmailAttachments();
			owners = new EmailUsers();
		}

		/// <summary>
		/// Indicates whether the email needs to be archived (true) or 
		/// it belongs in a different system (false).
		/// </summary>
		public bool Archive
		{
			get
			{
				return archive;
			}
			set
			{
				archive = value;
			}
		}
		/// <summary>
		/// Headers of the email.
		/// </summary>
		public EmailHeader Header
		{
			get
			{
				return header; 
			}
			set
			{
				header = value;
			}
		}
		/// <summary>
		/// Body of the email.
		/// </summary>
		public EmailBody Body
		{
			get
			{
				return body; 
			}
			set
			{
				body = value;
			}
		}
		/// <summary>
		/// Original unaltered source of email.
		/// </summary>
		public EmailSource Source
		{
			get
			{
				return source; 
			}
			set
			{
				source = value;
			}
		}
		/// <summary>
		/// Collection of  email attachments (instances of EmailAttachment class).   
		/// Use Add method to appeand new items to this array. Ex:
		/// <code>
		///		env.Attachments.Add(new EmailAttachment());
		///	</code>
		/// </summary>
		[XmlArrayItem("Attachment")]
		public EmailAttachments Attachments
		{
			get
			{
				return attachments; 
			}
		}
		/// <summary>
		/// Collection of  email owners (instances of EmailUser class).  
		/// Use Add method to appeand new items to this array. Ex:
		/// <code>
		///		env.Owners.Add(new EmailUser());
		///	</code>
		/// </summary>
		[XmlArrayItem("User")]
		public EmailUsers Owners
		{
			get
			{
				return owners; 
			}
        }

        /// <summary>
        /// Digital signature informations
        /// </summary>
        public EmailSignature SourceSignature
        {
            get
            {
                return signature;
            }
            set
            {
                signature = value;
            }
        }
        /// <summary>
        /// Deserializes an Envelope instance from (existing) xml file
        /// </summary>
        /// <param name="path">Path to xml file containing serialized data.</param>
        /// <returns>Deserialized BradaTro Envelope instance.</returns>
        public static Envelope Load(string path)
        {
            // The serializer must match the XmlRoot element name and namespace, or Deserialize
            // throws InvalidOperationException.
            var ser = new XmlSerializer(typeof(Envelope));
            FileStream fs = null;

            try
            {
                // FileMode.Open throws FileNotFoundException when the file is missing; no file is
                // created.
                fs = new FileStream(path, FileMode.Open);

                var settings = new XmlReaderSettings();
                // Refusing DTDs and clearing the resolver keeps the reader from expanding entities
                // or fetching external resources while parsing.
                settings.DtdProcessing = DtdProcessing.Prohibit;
                settings.XmlResolver = null;
                var reader = XmlReader.Create(fs, settings);

                // A malformed or mismatched document throws InvalidOperationException; the finally
                // block still closes the stream.
                var e = (Envelope)ser.Deserialize(reader);

                return e;
            }
            finally
            {
                // Null when the FileStream constructor threw, so Close is called only on an opened
                // stream.
                if (fs != null)
                {
                    fs.Close();
                }
            }
        }
        /// <summary>
        /// Serializes an Envelope instance in xml format to a specified path.
        /// Beware! If file exists, then it will be overwritten.
        /// </summary>
        /// <param name="path">Path to file containing serialized data.</param>
        /// <param name="envelope">BradaTro Envelope instance</param>
        public static void Save(string path, Envelope envelope)
        {
            var ser = new XmlSerializer(typeof(Envelope));
            TextWriter tw = null;

            try
            {
                // StreamWriter creates or truncates the file and writes UTF-8; a failed Serialize
                // can leave a partly written file.
                tw = new StreamWriter(path);

                // A null envelope is written as an empty document rather than throwing.
                ser.Serialize(tw, envelope);
            }
            finally
            {
                if (tw != null)
                {
                    tw.Close();
                }
            }
        }
    }
}
