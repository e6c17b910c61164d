/*
 * XML-serializable record of a mailbox and a server name, with ExOleDbLocation as its root element
 * in a fixed namespace. LoadXml and SaveXml convert between an XML string and an instance through
 * XmlSerializer, and close the string reader or writer in finally.
 */
using System;
using System.Xml.Serialization;
using System.IO;

#region ExOleDbLocation

[System.SerializableAttribute()]
[System.Xml.Serialization.XmlRootAttribute("ExOleDbLocation",
	Namespace="http://www.landetro.com/bradatro", IsNullable=false)]
public class ExOleDbLocation {
    
    private string mailbox;
    
    private string servername;
    
    public ExOleDbLocation() {
    }
    
    public string Mailbox {
        get {
            return this.mailbox;
        }
        set {
            this.mailbox = value;
        }
    }
    
    public string ServerName {
        get {
            return this.servername;
        }
        set {
            this.servername = value;
        }
    }

    public static ExOleDbLocation LoadXml(string xml)
    {
		ExOleDbLocation obj;

		XmlSerializer serializer = new XmlSerializer(typeof(ExOleDbLocation));
		StringReader strReader = null;
		try
		{
			strReader = new StringReader(xml);
			// Malformed XML or a different root element makes Deserialize throw, and the exception
			// reaches the caller.
			obj = (ExOleDbLocation)serializer.Deserialize(strReader);
		}
		finally
		{
			if(strReader != null)
			{
				strReader.Close();
			}
		}

		return obj;
    }

    public static string SaveXml(ExOleDbLocation obj)
    {
		XmlSerializer serializer = new XmlSerializer(typeof(ExOleDbLocation));
		StringWriter strWriter = null;
		try
		{
			strWriter = new StringWriter();
			serializer.Serialize(strWriter, obj);
			// Because a StringWriter is used, the XML declaration names UTF-16 as the encoding.
			return strWriter.ToString();
		}
		finally
		{
			if(strWriter != null)
			{
				strWriter.Close();
			}
		}
    }

}
#endregion
