/*
 * XML-serializable IMAP location with server, user, password, mailbox, port and SSL flag, using
 * ImapLocation as its root element in a fixed namespace. LoadXml and SaveXml convert between XML
 * text and an instance through XmlSerializer, and close the reader or writer in finally even when
 * serialization throws.
 */
using System;
using System.Xml.Serialization;
using System.IO;

#region ImapLocation

[System.SerializableAttribute()]
[System.Xml.Serialization.XmlRootAttribute("ImapLocation",
	Namespace="http://www.landetro.com/bradatro", IsNullable=false)]
public class ImapLocation {
    
    private string server;
    
    private string user;
    
    private string password;
    
    private string mailbox;
    
    /// <summary>
    /// Stays 0 when the XML has no Port element, since deserialization sets only the elements it
    /// finds.
    /// </summary>
    private int port;
    
    /// <summary>
    /// Likewise stays false when the element is absent.
    /// </summary>
    private bool useSSL;
    
    public ImapLocation() {
    }
    
    public string Server {
        get {
            return this.server;
        }
        set {
            this.server = value;
        }
    }
    
    public string User {
        get {
            return this.user;
        }
        set {
            this.user = value;
        }
    }
    
    public string Password {
        get {
            return this.password;
        }
        set {
            this.password = value;
        }
    }
    
    public string Mailbox {
        get {
            return this.mailbox;
        }
        set {
            this.mailbox = value;
        }
    }
    
    public int Port {
        get {
            return this.port;
        }
        set {
            this.port = value;
        }
    }
    
    public bool UseSSL {
        get {
            return this.useSSL;
        }
        set {
            this.useSSL = value;
        }
    }

    public static ImapLocation LoadXml(string xml)
    {
		ImapLocation obj;

		XmlSerializer serializer = new XmlSerializer(typeof(ImapLocation));
		StringReader strReader = null;
		try
		{
			strReader = new StringReader(xml);
			// Throws on malformed XML or an unexpected root element, and the caller has to handle
			// it.
			obj = (ImapLocation)serializer.Deserialize(strReader);
		}
		finally
		{
			if (strReader != null)
			{
				strReader.Close();
			}
		}

		return obj;
    }

    public static string SaveXml(ImapLocation obj)
    {
		XmlSerializer serializer = new XmlSerializer(typeof(ImapLocation));
		StringWriter strWriter = null;
		try
		{
			strWriter = new StringWriter();
			serializer.Serialize(strWriter, obj);
			// The text is read before finally closes the writer.
			return strWriter.ToString();
		}
		finally
		{
			if (strWriter != null)
			{
				strWriter.Close();
			}
		}
    }

}
#endregion
