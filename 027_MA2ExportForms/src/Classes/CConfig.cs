using System;
using System.IO;
using System.Xml.Serialization;

namespace MA2Export.Classes
{
    /// <summary>
    /// Loads and saves the wizard's last answers (MA2ExportSettings) as USettings.xml in the
    /// SettingsDir app-setting folder (the program's folder when it is not set).
    /// </summary>
    public class CConfig
    {
        private MA2ExportSettings m_settings;
        private string m_dataFolder;

        public MA2ExportSettings Settings
        {
            get { return m_settings; }
        }

        public CConfig()
        {
            m_dataFolder = System.Configuration.ConfigurationManager.AppSettings["SettingsDir"];
            if (string.IsNullOrEmpty(m_dataFolder))
                m_dataFolder = ".";
            Read();
        }

        /// <summary>
        /// Any failure to read or parse the file keeps the defaults.
        /// </summary>
        public void Read()
        {
            m_settings = new MA2ExportSettings();
            try
            {
                using (StreamReader reader = new StreamReader(Path.Combine(m_dataFolder, "USettings.xml")))
                {
                    m_settings = (MA2ExportSettings)new XmlSerializer(typeof(MA2ExportSettings)).Deserialize(reader);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Overwrites the whole file; errors are only traced.
        /// </summary>
        public void Write()
        {
            if (m_settings == null)
                return;
            try
            {
                using (StreamWriter writer = new StreamWriter(Path.Combine(m_dataFolder, "USettings.xml")))
                {
                    new XmlSerializer(typeof(MA2ExportSettings)).Serialize(writer, m_settings);
                }
            }
            catch (Exception e)
            {
                CGlobals.Trace("Error updating file : " + e.Message, "");
            }
        }
    }
}
