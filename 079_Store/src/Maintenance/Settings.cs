/*
 * Holds the maintenance scheduler's settings as an XML-serializable object rooted at
 * MaintenanceSettings: run interval, inactivity threshold, upload batch size, daily maintenance
 * time and plug-in list. The constructor sets interval to 1 and inactivity to 5; other fields keep
 * their type defaults unless the XML supplies them.
 */
using System;
using System.Xml.Serialization;

namespace Store.Maintenance
{
    /// <summary>
    /// Class to hold settings for Maintenance job scheduler.
    /// </summary>
    [Serializable, XmlRoot("MaintenanceSettings")]
    public class Settings
    {
        private double interval;
        private int inactiveDBRun;
        private int uploadBatchSize;
        /// <summary>
        /// DateTime.MinValue until assigned.
        /// </summary>
        private DateTime dailyMaintenance;
        /// <summary>
        /// The constructor never assigns this, so it stays null unless set or read from a
        /// MaintenancePlugins element.
        /// </summary>
        private MaintenancePlugin[] plugins;

        /// <summary>
        /// Interval in hours.
        /// </summary>
        public double Interval
        {
            get { return interval; }
            set { interval = value; }
        }

        /// <summary>
        /// After how many minutes of inactivity
        /// </summary>
        public int InactiveDBRun
        {
            get { return inactiveDBRun; }
            set { inactiveDBRun = value; }
        }

        /// <summary>
        /// Upload batch size.
        /// </summary>
        public int UploadBatchSize
        {
            get { return uploadBatchSize; }
            set { uploadBatchSize = value; }
        }
 
        [XmlElement("DailyMaintenance")]
        public DateTime DailyMaintenance
        {
            get { return dailyMaintenance; }
            set { dailyMaintenance = value; }
        }

        [XmlArray("MaintenancePlugins")]
        public MaintenancePlugin[] Plugins
        {
            get { return plugins; }
            set { plugins = value; }
        }

        public Settings()
        {
            interval = 1;
            inactiveDBRun = 5;
        }
    }
}
