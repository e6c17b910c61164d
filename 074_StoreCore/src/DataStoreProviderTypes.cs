using System;
using System.Xml.Serialization;

namespace Store.Core
{
	/// <summary>
	/// Providers is used by DataStorageProvider to invoke the code to add data to a persistent
	/// data store (e.g. ODBC or File System).  This root class contains an array of
	/// DataStoreProvider objects that represent the configured Providers.
	/// </summary>
	[Serializable]
	[XmlRoot("DataStoreProviders")]
	public class DataStoreProviders
	{
		// Available Providers
		private DataStoreProvider[] providers;
		/// <summary>
		/// Each provider is serialized as a child element inside a wrapping "Provider" element
		/// under the root.
		/// </summary>
		[XmlArray("Provider")]
		public DataStoreProvider[] Providers
		{
			get { return providers; }
			set { providers = value; }
		}
	}

	/// <summary>
	/// DataStoreProvider holds information required for invocation of providers
	/// </summary>
	[Serializable]
	public class DataStoreProvider
	{
		private string type, assemblyName, objectName;

		/// <summary>
		/// Type is matched case-insensitively when a data item is resolved.
		/// </summary>
		[XmlAttribute("Type")]
		public string Type
		{
			get { return type; }
			set { type = value; }
		}

		[XmlElement("AssemblyName")]
		public string AssemblyName
		{
			get { return assemblyName; }
			set { assemblyName = value; }
		}

		[XmlElement("ObjectName")]
		public string ObjectName
		{
			get { return objectName; }
			set { objectName = value; }
		}

		/// <summary>
		/// The parameterless constructor is required by XmlSerializer; fields start empty rather
		/// than null.
		/// </summary>
		public DataStoreProvider()
		{
			type = string.Empty;
			assemblyName = string.Empty;
			objectName = string.Empty;
		}

		public DataStoreProvider( string type, string assemblyName, string objectName )
		{
			this.type = type;
			this.assemblyName = assemblyName;
			this.objectName = objectName;
		}
	}
}
