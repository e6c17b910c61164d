/*
 * Location describes one data source: a type, a source type, an active flag, a name, a server tag
 * and an optional XML config element. It supports two persistence paths. Binary serialization goes
 * through GetObjectData and the protected constructor, which store the config as markup text and
 * parse it back. XML serialization goes through the static LoadXml and SaveXml methods using
 * XmlSerializer over the public properties. The Config property deep-clones on get and on set, so
 * no caller holds a reference to the stored element.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Security;
using System.Security.Permissions;
using System.Runtime.Serialization;

namespace BradaTro.CS
{
	[Serializable]
	public class Location : ISerializable
	{
		private LocationType type;

		private XmlElement config;

		private string datasourceName;

		private bool active;

		private LocationSourceType sourceType;

		private string serverTag;

		/// <summary>
		/// Reads back the keys that GetObjectData writes. The config text is parsed into a fresh
		/// XmlDocument, and a null string leaves config null.
		/// </summary>
		protected Location(SerializationInfo info, StreamingContext context)
		{
			this.type = (LocationType)info.GetInt32("type"); 

			XmlDocument doc = new XmlDocument();

			// With no resolver, loading the markup does not fetch external DTDs or entities that
			// it references.
			doc.XmlResolver = null;

			string configXml = info.GetString("config");

			if (configXml != null)
			{
				doc.LoadXml(configXml);

				this.config = doc.DocumentElement;
			}
			
			this.active = info.GetBoolean("active"); 

			datasourceName = info.GetString("name"); 

			this.sourceType = (LocationSourceType)info.GetInt32("sourceType"); 

			this.serverTag = info.GetString("serverTag"); 
		}

		/// <summary>
		/// Config is stored as markup text, because an XmlElement cannot be serialized directly; a
		/// null config is stored as null.
		/// </summary>
		[SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter=true)]
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("type",	(int)type);
			
			info.AddValue("config", config == null ? null : config.OuterXml); 
			
			info.AddValue("active", active); 
				
			info.AddValue("name", this.datasourceName); 

			info.AddValue("sourceType", this.sourceType); 

			info.AddValue("serverTag", this.serverTag); 			
		}

		[XmlAttribute]
		public LocationType Type
		{
			get	{ return type; }
			set	{ type = value; }
		}

		[XmlAttribute]
		public LocationSourceType SourceType
		{
			get { return sourceType;}
			set { sourceType = value;}
		}

		[XmlAttribute]
		public bool Active
		{
			get	{ return active; }
			set	{ active = value; }
		}

		public string DatasourceName
		{
			get	{ return datasourceName; }
			set	{ datasourceName = value; }
		}

		[XmlAttribute]
		public string ServerTag
		{
			get	{ return serverTag; }
			set { serverTag = value; }
		}

		/// <summary>
		/// A null value is kept as null, and any other value is copied with CloneNode(true), so
		/// later edits to the caller's element or to a returned element do not reach this object.
		/// </summary>
		public XmlElement Config 
		{
			get	
			{ 
				if (config == null)
					return null;

				return (XmlElement)((config.CloneNode(true))); 
			}

			set	
			{
				if (value == null)
				{
					config = null;
					return;
				}

				config = (XmlElement)(value.CloneNode(true)); 
			
			}
		}

		/// <summary>
		/// Parameterless constructor that XmlSerializer uses before it sets the properties.
		/// </summary>
		public Location()
		{
			
		}

		/// <summary>
		/// Assigns through the properties so that the config element is cloned rather than shared.
		/// </summary>
		public Location(
			LocationType type, 
			XmlElement config, 
			bool active, 
			string datasourceName, 
			LocationSourceType sourceType, 
			string serverTag)
		{
			this.Type			= type;

			this.Config			= config;
			
			this.Active			= active;

			this.DatasourceName	= datasourceName;

			this.SourceType = sourceType;

			this.ServerTag = serverTag;
		}

		public Location(Location source)
		{
			type	= source.Type;

			// The Config getter returns a deep clone, so the copy and the source never share the
			// XML element.
			config	= source.Config;
			
			active	= source.Active;

			datasourceName = source.DatasourceName;

			sourceType = source.SourceType;

			serverTag = source.ServerTag;
		}

		/// <summary>
		/// The reader is closed in the finally block even when Deserialize throws on malformed
		/// markup. A null xml makes the StringReader constructor throw.
		/// </summary>
		public static Location LoadXml(string xml)
		{
			Location ret;

			XmlSerializer ser = new XmlSerializer(typeof(Location));

			StringReader reader = null;

			try
			{
				reader = new StringReader(xml);

				ret	= (Location)ser.Deserialize(reader);
			}
			finally
			{
				if (reader != null)
					reader.Close();
			}

			return ret;
		}

		/// <summary>
		/// The inverse of LoadXml. The string is taken from the writer before the finally block
		/// closes it.
		/// </summary>
		public static string SaveXml(Location location)
		{
			XmlSerializer ser = new XmlSerializer(typeof(Location));

			StringWriter writer = null;

			try
			{
				writer = new StringWriter();

				ser.Serialize(writer, location);

				return writer.ToString();
			}
			finally
			{
				if (writer != null)
					writer.Close();
			}
		}
	}
}
