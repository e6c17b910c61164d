using System.IO;
using System.Diagnostics;
using System.Xml;
using System.Xml.Serialization;

using Store.Exceptions;

namespace Store.Maintenance
{
	/// <summary>
	/// Wrapper around the MsgSettings for loading of the MsgMaintenanceSettings.xml file from the configuration folder.
	/// </summary>
	class MsgSettingsLoader
	{
        /// <summary>
        /// Same loading pattern as SettingsLoader, but for MsgMaintenanceSettings.xml under its own
        /// trace category; there is no Write.
        /// </summary>
        private const string CATEGORY = "EmailMessageMaintenance";
        private const string SETTINGS_FILE = "MsgMaintenanceSettings.xml";
        private MsgSettings settings;
        private string dataFolder;

		/// <summary>
		/// Get the MsgSettings information from settings file.
		/// </summary>
        public MsgSettings EmailMaintenanceSettings
        {
            get { return settings; }
        }

        /// <summary>
        /// Constructor - takes the configuration directory as only argument.
        /// </summary>
        /// <param name="configDir">Directory where configuration files are.</param>
        public MsgSettingsLoader(string configDir)
        {
            dataFolder = configDir;
            Read();
        }

        /// <summary>
        /// Method to read the settings file from the directory specified in the constructor.
        /// </summary>
        private void Read()
        {
            settings = new MsgSettings();
            // Create the XmlSerializer used for deserialization.
            XmlSerializer mySerializer = new XmlSerializer(settings.GetType());

            // Create a StreamReader to open the file for deserialization.  
            StreamReader streamReader = null;
            // IO and XML errors are rethrown as SettingsLoadFailed; any other exception propagates
            // as is.
            try
            {
                string fileName =  Path.Combine(dataFolder, SETTINGS_FILE);
                Trace.WriteLine("Loading email maintenance settings from " + fileName, CATEGORY);
                streamReader = new StreamReader(fileName);

                // Use the Deserialize method to restore the object's state with
                // data from the XML document. 
                XmlReaderSettings readerSettings = new XmlReaderSettings();
                // DTDs are prohibited and no resolver is used, so no external content is loaded
                // while parsing.
                readerSettings.DtdProcessing = DtdProcessing.Prohibit;
                readerSettings.XmlResolver = null;
                settings = (MsgSettings)mySerializer.Deserialize(XmlReader.Create(streamReader, readerSettings));
            }
            catch (System.IO.IOException ioEx)
            {
                Trace.WriteLine("Error: Load email maintenance settings IO - " + ioEx.Message, CATEGORY);
                throw new MaintenanceException(MaintenanceError.SettingsLoadFailed, ioEx);
            }
            catch (System.Xml.XmlException exml)
            {
                Trace.WriteLine("Error: Load email maintenance settings Format - " + exml.Message, CATEGORY);
                throw new MaintenanceException(MaintenanceError.SettingsLoadFailed, exml);
            }
            finally
            {
                if (streamReader != null)
                {
                    streamReader.Close();
                }
            }
        }
	}
}
