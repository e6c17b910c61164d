/*
 * Loads DalSettings once, in the constructor, from DalSettings.xml in the folder named by the
 * SettingsDir app setting, and exposes the result through DalProviders. Write serializes the same
 * object back to the same path.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Configuration;

using Store.Exceptions;

namespace Store.Dal
{
	public class DalSettingsLoader
	{
		private const string CATEGORY = "DalSettings";
		private const string SETTINGS_FILE = "DalSettings.xml";

		private DalSettings _dalSettings;
		private string _dataFolder;

		public DalSettings DalProviders {	get { return _dalSettings; } }


		public DalSettingsLoader()
		{
			//read the settings file
			this._dataFolder = ConfigurationManager.AppSettings["SettingsDir"];
			// Read combines _dataFolder with SETTINGS_FILE, so the folder must be fetched first;
			// any load failure propagates out of the constructor.
			this.Read();
		}

		private void Read() {

			this._dalSettings = new DalSettings();

			XmlSerializer serializer = new XmlSerializer(this._dalSettings.GetType());
			StreamReader reader = null;

			XmlReaderSettings readerSettings = new XmlReaderSettings();
			// DTDs are skipped and no resolver is set, so the file cannot pull in external
			// entities while it is parsed.
			readerSettings.DtdProcessing = DtdProcessing.Ignore;
			readerSettings.XmlResolver = null;

			try
			{
				reader = new StreamReader(Path.Combine(this._dataFolder, SETTINGS_FILE));
				this._dalSettings = (DalSettings) serializer.Deserialize(XmlReader.Create(reader, readerSettings));
			}
			catch (IOException ex)
			{
				Trace.WriteLine(String.Format("Error: Load settings IO - {0}", ex.Message), CATEGORY);
				// I/O and XML-format failures are both traced under the DalSettings category and
				// rethrown as FactoryFailed, with the original exception kept as the inner one.
				throw new DalException(DalError.FactoryFailed, ex);
			}
			catch (XmlException ex)
			{
				Trace.WriteLine(String.Format("Error: Load settings Format - {0}", ex.Message), CATEGORY);
				throw new DalException(DalError.FactoryFailed, ex);
			}
			finally
			{
				if (reader != null)
				{
					reader.Close();
				}
			}
		}

		private void Write() {
			if (this._dalSettings != null) {
				StreamWriter writer = null;

				try
				{
					XmlSerializer serializer = new XmlSerializer(this._dalSettings.GetType());
					writer = new StreamWriter(Path.Combine(this._dataFolder, SETTINGS_FILE));
					serializer.Serialize(writer, this._dalSettings);
				}
				catch (Exception ex)
				{
					// Unlike Read, Write only traces its failures and does not throw.
					Trace.WriteLine(String.Format("error: DalSettingsLoader::Write() - {0}", ex.Message), CATEGORY);
				}
				finally
				{
					if (writer != null)
					{
						writer.Close();
					}
				}
			}
		}
	}
}
