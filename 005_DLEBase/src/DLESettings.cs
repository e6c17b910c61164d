/*
 * Holds three settings values and reads or writes them as an XML document through XmlSerializer.
 * Load and Save each build a serializer for this type and close their stream in a finally block,
 * so the file handle is released even when serialization throws.
 */
namespace DLE.Base
{
	using System;
	using System.IO;
	using System.Xml;
	using System.Xml.Serialization;

	[Serializable, XmlRoot(ElementName="DLESettings", Namespace="http://www.vendor.example/bradatro", IsNullable=false)]
	public class DLESettings
	{
		private string			_path;
		private string			_cacheBuilderType;
		/// <summary>
		/// Kept as an XmlElement, so the content under CacheConfig is loaded and saved as raw XML
		/// rather than as a typed object.
		/// </summary>
		private XmlElement		_cacheConfig;

		public string Path
		{
			get { return _path; }
			set { _path = value; }
		}

		public string CacheBuilder
		{
			get { return _cacheBuilderType; }
			set { _cacheBuilderType = value; }
		}

		public XmlElement CacheConfig
		{
			get { return _cacheConfig; }
			set { _cacheConfig = value; }
		}

		public static DLESettings Load(string path)
		{
			// use the serializer to load the file
			DLESettings settings;
			XmlSerializer serializer = new XmlSerializer(typeof(DLESettings));
			FileStream stream = null;
			try
			{
				stream = new FileStream(path, FileMode.Open);
				XmlReaderSettings readerSettings = new XmlReaderSettings();
				// Prohibiting DTDs and clearing the resolver means the reader fetches no external
				// entities or documents while parsing.
				readerSettings.DtdProcessing = DtdProcessing.Prohibit;
				readerSettings.XmlResolver = null;
				settings = (DLESettings)serializer.Deserialize(XmlReader.Create(stream, readerSettings));
			}
			finally
			{
				// The stream is null only when the FileStream constructor threw (for example, a
				// missing file under FileMode.Open), and that exception reaches the caller.
				if (stream != null)
					stream.Close();
			}
			return settings;
		}

		public static void Save(string path, DLESettings settings)
		{
			// use the serializer to save the file
			XmlSerializer serializer = new XmlSerializer(typeof(DLESettings));
			TextWriter writer = null;
			try
			{
				// StreamWriter(path) creates the file or overwrites an existing one.
				writer = new StreamWriter(path);
				serializer.Serialize(writer, settings);
			}
			finally
			{
				if (writer != null)
					writer.Close();
			}
		}
	}
}
