using System;
using System.IO;
using System.Xml.Serialization;

namespace BradaTro.UMPolling.ExPolling
{
    /// <summary>
    /// Settings of the MAPI poller (ExPollingSettings.xml in the Data folder): the default folders
    /// left out of the walk, by their rdoDefaultFolders numbers (4 Outbox, 9 Calendar, 10 Contacts,
    /// 11 Journal, 12 Notes, 13 Tasks, 16 Drafts, 23 Junk E-mail), and the restriction passed to
    /// every ICS item sync (empty: none).
    /// </summary>
    [Serializable]
    [XmlRoot("ExPollingSettings")]
    public class ExPollingSettings
    {
        public const string SettingsFilename = "ExPollingSettings.xml";

        [XmlArrayItem("FolderID")]
        public int[] excludeFolderIDs = new int[] { 9, 10, 11, 12, 13 };

        public string sqlRestriction = "";

        /// <summary>
        /// The settings in dataDir; the defaults when the file is missing.
        /// </summary>
        public static ExPollingSettings Load(string dataDir)
        {
            string file = Path.Combine(dataDir, SettingsFilename);
            if (!File.Exists(file))
                return new ExPollingSettings();
            using (FileStream stream = File.OpenRead(file))
            {
                return (ExPollingSettings)new XmlSerializer(typeof(ExPollingSettings)).Deserialize(stream);
            }
        }
    }
}
