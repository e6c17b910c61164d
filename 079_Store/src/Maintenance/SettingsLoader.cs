/*
 * Loads scheduler Settings from MaintenanceSettings.xml in a given folder and can save them back.
 * Reading happens in the constructor, and IOException or XmlException is rethrown as a
 * MaintenanceException with SettingsLoadFailed. DailyMaintenanceSchedule changes only the
 * in-memory object; Write must be called afterwards to persist it, and Write traces its errors
 * instead of throwing.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Xml;
using System.Xml.Serialization;

using Store.Exceptions;

namespace Store.Maintenance
{
    class SettingsLoader
    {
        private const string CATEGORY = "MaintenanceScheduler";
        private const string SETTINGS_FILE = "MaintenanceSettings.xml";
        private Settings settings;
        private string dataFolder;

        public Settings MaintenanceSettings
        {
            get { return settings; }
        }

        /// <summary>
        /// Reads and writes straight through to the loaded Settings; nothing reaches disk until
        /// Write.
        /// </summary>
        public DateTime DailyMaintenanceSchedule
        {
            get { return settings.DailyMaintenance; }
            set { settings.DailyMaintenance = value; }
        }

        public SettingsLoader(string configDir)
        {
            dataFolder = configDir;
            Read();
        }

        private void Read()
        {
            settings = new Settings();
            // Create the XmlSerializer used for deserialization.
            XmlSerializer mySerializer = new XmlSerializer(settings.GetType());

            // Create a StreamReader to open the file for deserialization.  
            StreamReader streamReader = null;
            try
            {
                // With folder C:\cfg this yields C:\cfg\MaintenanceSettings.xml.
                string fileName =  Path.Combine(dataFolder, SETTINGS_FILE);
                Trace.WriteLine("Loading settings from " + fileName, CATEGORY);
                streamReader = new StreamReader(fileName);

                // Use the Deserialize method to restore the object's state with
                // data from the XML document. 
                XmlReaderSettings readerSettings = new XmlReaderSettings();
                // DTDs are refused and no resolver is set, so the file cannot pull in external
                // entities or documents.
                readerSettings.DtdProcessing = DtdProcessing.Prohibit;
                readerSettings.XmlResolver = null;
                // The serializer builds a new Settings through its constructor, so elements absent
                // from the file keep those defaults.
                settings = (Settings)mySerializer.Deserialize(XmlReader.Create(streamReader, readerSettings));
            }
            catch (System.IO.IOException ioEx)
            {
                Trace.WriteLine("Error: Load settings IO - " + ioEx.Message, CATEGORY);
                throw new MaintenanceException(MaintenanceError.SettingsLoadFailed, ioEx);
            }
            catch (System.Xml.XmlException exml)
            {
                Trace.WriteLine("Error: Load settings Format - " + exml.Message, CATEGORY);
                throw new MaintenanceException(MaintenanceError.SettingsLoadFailed, exml);
            }
            finally
            {
                // Null when the StreamReader constructor itself threw, for example on a missing
                // file.
                if (streamReader != null)
                {
                    streamReader.Close();
                }
            }


        }

        public void Write()
        {
            // write out the settings back to the file
            // Create the XmlSerializer used for serialization.
            if (settings != null)
            {
                StreamWriter streamWriter = null;
                try
                {
                    
                    XmlSerializer mySerializer = new XmlSerializer(settings.GetType());

                    // Opening the StreamWriter this way overwrites any existing file.
                    streamWriter = new StreamWriter(Path.Combine(dataFolder, SETTINGS_FILE));
                    mySerializer.Serialize(streamWriter, settings);
                }
                catch (Exception exc)
                {
                    // Only traced, so the caller cannot tell a failed save from a successful one.
                    Trace.WriteLine(
                        string.Format("Error: Saving settings - {0}", exc.Message), 
                        CATEGORY);
                }
                finally
                {
                    // Closing flushes the buffered XML to the file.
                    if (streamWriter != null)
                    {
                        streamWriter.Close();
                    }
                }
            }
        }
    }
}
