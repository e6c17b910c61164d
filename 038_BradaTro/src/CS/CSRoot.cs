/*
 * Serializable root of all settings sections, read from and written to an XML file by
 * XmlSerializer under a fixed root element name and namespace. Load reads the file into an
 * XmlDocument and, when a key is given, decrypts the text of every Password element in that
 * namespace with Rijndael before deserializing the edited XML. Save does the reverse: it
 * serializes, encrypts every Password element's text and writes UTF-8. LoadXml and SaveXml are
 * plain XML conversions with no encryption, used for in-memory copies. Encryption works per
 * element and is best effort: an element that fails keeps its text and only a warning is traced.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Diagnostics;
using System.Security.Cryptography;

namespace BradaTro.CS
{
	[Serializable]
	[System.Xml.Serialization.XmlRoot("MailArchiverSettings",
	   Namespace = "http://www.landetro.com/bradatro", IsNullable = false)]
	public class CSRoot
	{
		const string _cat = "ConfigurationServices";
		CSArchiving archiving;
		CSSecurity security;
		CSDataSources dataSources;
		CSLicensing licensing;
		CSOther other;
		CSDatabases store;
		CSRetention retention;
		CSSearch search;
		CSDbPool poolConnections;
		CSCategory category;
		CSAuditing auditing;
		CSUMPolling umPolling;
        
		/// <summary>
		/// Each section is a plain field with no null handling; a section missing from the file
		/// stays null after loading.
		/// </summary>
		public CSArchiving Archiving
		{
			get { return this.archiving; }
			set { this.archiving = value; }
		}
		public CSSecurity Security
		{
			get { return this.security; }
			set { this.security = value; }
		}
		public CSDataSources DataSources
		{
			get { return this.dataSources; }
			set { this.dataSources = value; }
		}
		public CSLicensing Licensing
		{
			get { return this.licensing; }
			set { this.licensing = value; }
		}
		public CSOther Other
		{
			get { return this.other; }
			set { this.other = value; }
		}
		public CSDatabases Store
		{
			get { return this.store; }
			set { this.store = value; }
		}
		public CSRetention Retention
		{
			get { return this.retention; }
			set { this.retention = value; }
		}
		public CSSearch Search
		{
			get { return this.search; }
			set { this.search = value; }
		}
		public CSDbPool PoolConnections
		{
			get { return this.poolConnections; }
			set { this.poolConnections = value; }
		}
		public CSCategory Category
		{
			get { return this.category; }
			set { this.category = value; }
		}
		public CSAuditing Auditing
		{
			get { return this.auditing; }
			set { this.auditing = value; }
		}
		public CSUMPolling UMPolling
		{
			get { return this.umPolling; }
			set { this.umPolling = value; }
		}
		internal static CSRoot Load(string path, byte[] key)
		{
			Trace.WriteLine("Root - loading", _cat);
			CSRoot objResult;
			XmlSerializer objSerializer = new XmlSerializer(typeof(CSRoot));
			StringReader reader = null;
			XmlDocument doc = new XmlDocument();
			// With no resolver set, external entities and DTD references in the file are not
			// fetched.
			doc.XmlResolver = null;

			//first we prepare some transform of our own to "decrypt" the data
			ICryptoTransform encipherer = null;
			// Rijndael with the library defaults (CBC mode, PKCS7 padding) and the fixed IV below;
			// the key must be a size Rijndael accepts (16, 24 or 32 bytes) or CreateDecryptor
			// throws.
			RijndaelManaged csProvider = new RijndaelManaged(); ;
			if (key != null)      //no encryption if no key used
			{
				encipherer = csProvider.CreateDecryptor(key, IV);
			}
			else
			{
				Trace.WriteLine("Warning: decryption key was not passed", _cat);
			}

			try
			{
				//load the document
				doc.Load(path);
				Trace.WriteLine("XML loaded", _cat);

				//find and decrypt all the encrypted data we need
				try
				{
					XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
					nsmgr.AddNamespace("ns", "http://www.landetro.com/bradatro"); //to make it easier

					// //ns:Password matches Password elements at any depth in the settings
					// namespace; elements in another namespace are not touched.
					foreach (XmlNode node in doc.SelectNodes("//ns:Password", nsmgr))
					{
						XmlElement el = node as XmlElement;
						// Without a key, elements keep their file text, so stored base64 reaches
						// the deserializer unchanged.
						if (el != null && key != null)
						{
							//now we should decrypt if possible (if we have key)
							MemoryStream inputStream = null;
							CryptoStream cs = null;
							try
							{
								//create the streams for decryption
								inputStream = new MemoryStream();
								cs = new CryptoStream(inputStream, encipherer, CryptoStreamMode.Write);

								//write the encrypted data into
								byte[] dataToInput = Convert.FromBase64String(el.InnerText);
								cs.Write(dataToInput, 0, dataToInput.Length);
								cs.Close();
								cs = null;

								//get the decrypted data back
								byte[] output = inputStream.ToArray();
								// The plain text was turned into UTF-16 bytes before encryption,
								// so it is decoded the same way; for example "ab" is 4 bytes,
								// padded to one 16-byte block, stored as 24 base64 characters.
								el.InnerText = System.Text.Encoding.Unicode.GetString(output);
							}
							catch (Exception ex)
							{
								// An element that is not base64, or that fails to decrypt under
								// this key, keeps its current text and loading goes on with the
								// next one.
								Trace.WriteLine("Warning: decryption failed: " + ex.Message, _cat);
							}
							finally
							{
								if (cs != null)
									cs.Close();
								if (inputStream != null)
									inputStream.Close();
							}
						}
					}
				}
				catch (Exception ex)
				{
					Trace.WriteLine("Warning: search for passwords failed: " + ex.Message, _cat);
				}

				//deserialize from the decrypted xml
				Trace.WriteLine("Deserializing", _cat);
				// Deserializes from the edited document text so the decrypted values, not the file
				// bytes, fill the objects.
				reader = new StringReader(doc.OuterXml);
				// XmlSerializer reports format problems as InvalidOperationException, which Init
				// maps to LoadFailed.
				objResult = (CSRoot)objSerializer.Deserialize(reader);
			}
			finally
			{
				if (reader != null)
					reader.Close();
			}
			Trace.WriteLine("Root - loaded ok", _cat);
			return objResult;
		}
		internal static void Save(string path, CSRoot cs, byte[] key)
		{
			Trace.WriteLine("Root - save", _cat);
			XmlSerializer objSerializer = new XmlSerializer(typeof(CSRoot));
            Trace.WriteLine("Serializing", _cat);
            StringWriter writer = null;
            XmlDocument doc = new XmlDocument();
			StreamWriter sw = null;

            Trace.WriteLine("Searching for data to encrypt", _cat);
            try
            {
                //serialize to have the serialized for of data
                writer = new StringWriter();
                // Serializes the tree first, then loads the text into a document so Password
                // elements can be rewritten before anything is written.
                objSerializer.Serialize(writer, cs);
                writer.Flush();

                //load serialized data to document
                doc.LoadXml(writer.ToString());

                // A null key skips encryption entirely and the file gets plain text.
                if (key != null)
                {
                    //now we start to search for element marked to be encrypted

                    //prepare cryptoprovider
                    RijndaelManaged csProvider = new RijndaelManaged();
                    ICryptoTransform encipherer = csProvider.CreateEncryptor(key, IV);

                    try
                    {
                        XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
                        nsmgr.AddNamespace("ns", "http://www.landetro.com/bradatro"); //to make it easier

                        foreach (XmlNode node in doc.SelectNodes("//ns:Password", nsmgr))
                        {
							XmlElement el = node as XmlElement;
							if (el != null)
							{
								Trace.WriteLine("Encrypting string", _cat);

								//now we should cipher the elements
								MemoryStream inputStream = null;
								CryptoStream cryptStream = null;
								try
								{
									//create the stream for encryption
									inputStream = new MemoryStream();
									cryptStream = new CryptoStream(inputStream, encipherer, CryptoStreamMode.Write);

									//encode the data
									byte[] dataToInput = System.Text.Encoding.Unicode.GetBytes(el.InnerText);
									cryptStream.Write(dataToInput, 0, dataToInput.Length);
									cryptStream.Close();
									cryptStream = null;

									//get the encrypted data back
									byte[] output = inputStream.ToArray();
									// Stored as base64 of the cipher bytes of the UTF-16 text, the
									// exact form Load reverses.
									el.InnerText = Convert.ToBase64String(output);
								}
								catch (Exception ex)
								{
									// If one element fails it is saved with its current text while
									// the others are still encrypted.
									Trace.WriteLine("Warning: encryption failed: " + ex.Message, _cat);
								}
								finally
								{
									if (cryptStream != null)
										cryptStream.Close();
									if (inputStream != null)
										inputStream.Close();
								}
							}

                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine("Warning: search failed: " + ex.Message, _cat);
                    }
                }
                else
                {
                    Trace.WriteLine("Warning: no key provided, saving plaintext", _cat);
                }

                //save the file now
                Trace.WriteLine("Saving file", _cat);
				// false overwrites the file instead of appending; it is opened only after the
				// document is fully prepared, so an error before this point leaves the old file as
				// it was.
				sw = new StreamWriter(path, false, System.Text.Encoding.UTF8);
                doc.Save(sw);

                Trace.WriteLine("Root - save completed", _cat);
            }
            finally
            {
                if (writer != null)
                    writer.Close();
				if (sw != null)
					sw.Close();
            }
		}
		/// <summary>
		/// No decryption here: Password text is taken exactly as it appears in the XML.
		/// </summary>
		public static CSRoot LoadXml(string xml)
		{
			CSRoot objResult;
			XmlSerializer objSerializer = new XmlSerializer(typeof(CSRoot));
			StringReader reader = null;
			try
			{
				reader = new StringReader(xml);
				objResult = (CSRoot)objSerializer.Deserialize(reader);
				return objResult;
			}
			finally
			{
				if (reader != null)
					reader.Close();
			}
		}

		/// <summary>
		/// Plain serialization of the in-memory tree; nothing is encrypted, so passwords appear as
		/// they are held in memory.
		/// </summary>
		public static string SaveXml(CSRoot cs)
		{
			XmlSerializer objSerializer = new XmlSerializer(typeof(CSRoot));
			StringWriter writer = null;
			try
			{
				writer = new StringWriter();
				objSerializer.Serialize(writer, cs);
				return writer.ToString();
			}
			finally
			{
				if (writer != null)
					writer.Close();
			}
		}
        /// <summary>
        /// The same IV is used for every element in every file and shared by Load and Save; if it
        /// changed, Load could no longer decrypt existing files and would keep each Password
        /// element's stored text.
        /// </summary>
        private static byte[] IV = new byte[] { 0x0a, 0x07, 0x01, 0x09,
            0x00, 0x0b, 0x0b, 0x02, 0x01, 0x05, 0x0f, 0x0e, 0x01, 0x0c, 0x0b, 0x04 };
	}
}
