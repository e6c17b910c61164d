using System;
using System.IO;
using System.Configuration;
using System.Xml;
using System.Xml.Serialization;

namespace Store.Core
{
	/// <summary>
	/// Retrieves settings for the data store providers
	/// </summary>
	internal class DataStoreProviderSettings
	{
		/// <summary>
		/// Category for log messages
		/// </summary>
		private const string CATEGORY = "DataStoreProvider";

		/// <summary>
		/// Data Providers: information about the data providers that this application knows about
		/// </summary>
		private DataStoreProviders _storageProviders;
		public DataStoreProviders DataStorageProviders
		{
			get { return _storageProviders; }
		}


		/// <summary>
		/// The folder where the settings file is stored.
		/// </summary>
		private string _dataFolder = string.Empty;

		/// <summary>
		/// Construct the settings object. 
		/// </summary>
		public DataStoreProviderSettings()
		{
			// A missing SettingsDir setting makes Path.Combine throw ArgumentNullException, which
			// is not caught here; the resolver constructor wraps it.
			_dataFolder = ConfigurationManager.AppSettings["SettingsDir"];
			Read();
		}

		/// <summary>
		/// read the data from the data file
		/// </summary>
		private void Read()
		{
			_storageProviders = new DataStoreProviders();
			XmlSerializer serializer = new XmlSerializer( _storageProviders.GetType() );
			StreamReader reader = null;

			try
			{
				reader = new StreamReader( Path.Combine(_dataFolder, "SPSettings.xml") );
				// DTD processing is prohibited and no resolver is set, so the settings file cannot
				// pull in external entities.
				XmlReaderSettings readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
				_storageProviders = (DataStoreProviders)serializer.Deserialize( XmlReader.Create( reader, readerSettings ) );
			}
			catch ( IOException ex )
			{
				System.Diagnostics.Trace.WriteLine("Error: Load settings IO - " + ex.Message, CATEGORY);
				throw new DataStoreCoreException(CoreError.FactoryFailed, ex);
			}
			catch ( System.Xml.XmlException ex )
			{
				System.Diagnostics.Trace.WriteLine("Error: Load settings Format - " + ex.Message, CATEGORY);
				throw new DataStoreCoreException(CoreError.FactoryFailed, ex);
			}
			finally
			{
				// Close out the access stream
				if ( reader != null )
					reader.Close();
			}
		}

		/// <summary>
		/// Writes the data to the settings file
		/// </summary>
		private void Write()
		{
			// check the data is actually there
			if( this._storageProviders != null )
			{
				StreamWriter writer = null;
				try
				{
					// Open our data file.
					XmlSerializer serializer = new XmlSerializer( _storageProviders.GetType() );
					writer = new StreamWriter( Path.Combine(_dataFolder, "SPSettings.xml") );
					serializer.Serialize( writer, this._storageProviders );
				}
				catch( Exception ex )
				{
					System.Diagnostics.Trace.WriteLine(string.Format("error: DataStoreProviderSettings::Write() - {0}", ex.Message), CATEGORY);
				}
				finally
				{
					// Close out the file buffer.
					 if( writer != null )
						writer.Close();
				}
			}
		}		
	}
}
