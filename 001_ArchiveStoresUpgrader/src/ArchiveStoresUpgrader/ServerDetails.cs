/*
 * Plain mutable holder for one server location: mailbox, server name, active flag, data source
 * name and location type. The constructor assigns every value as passed, null included, so the
 * field defaults (empty strings, inactive, Imap) apply only until construction finishes.
 * Afterwards each value can be changed through its property.
 */
using System;
using BradaTro.CS;

namespace ArchiveStoresUpgrader
{
    /// <summary>
    /// Stores basic details about a server location.
    /// </summary>
    public class ServerDetails
    {
        public ServerDetails(string mailBox, string serverName, bool active, string dataSourceName,LocationType locationType)
        {
            this.mailBox = mailBox;
            this.serverName = serverName;
            this.active = active;
            this.dataSourceName = dataSourceName;
            this.locationType = locationType;
        }

        public string MailBox
        {
            get { return mailBox; }
            set { mailBox = value; }
        }

        public string ServerName
        {
            get { return serverName; }
            set { serverName = value; }
        }

        public bool Active
        {
            get { return active; }
            set { active = value; }
        }

        public string DataSourceName
        {
            get { return dataSourceName; }
            set { dataSourceName = value; }
        }

        public LocationType Type
        {
            get { return locationType; }
            set { locationType = value; }
        }

        private string mailBox = string.Empty;
        private string serverName = string.Empty;
        private bool active = false;
        private string dataSourceName = string.Empty;
        private LocationType locationType = LocationType.Imap;
    }
}
