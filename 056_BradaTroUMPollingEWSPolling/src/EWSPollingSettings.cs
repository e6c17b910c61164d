using System;
using System.IO;
using System.Xml.Serialization;

namespace BradaTro.UMPolling.EWSPolling
{
    /// <summary>
    /// Settings of the EWS poller (EWSPollingSettings.xml in the Data folder): the well-known
    /// folders left out of the walk, by their numeric ids (4 Outbox, 9 Calendar, 10 Contacts,
    /// 11 Journal, 12 Notes, 13 Tasks, 16 Drafts, 23 Junk E-mail).
    /// </summary>
    [Serializable]
    [XmlRoot("EWSPollingSettings")]
    public class EWSPollingSettings
    {
        public const string SettingsFilename = "EWSPollingSettings.xml";

        [XmlArrayItem("FolderID")]
        public int[] excludeFolderIDs = new int[] { 9, 10, 11, 12, 13 };

        /// <summary>
        /// The settings in dataDir; the defaults when the file is missing.
        /// </summary>
        public static EWSPollingSettings Load(string dataDir)
        {
            string file = Path.Combine(dataDir, SettingsFilename);
            if (!File.Exists(file))
                return new EWSPollingSettings();
            using (FileStream stream = File.OpenRead(file))
            {
                return (EWSPollingSettings)new XmlSerializer(typeof(EWSPollingSettings)).Deserialize(stream);
            }
        }
    }
}
