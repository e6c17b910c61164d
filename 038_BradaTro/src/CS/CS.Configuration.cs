/*
 * Serializable configuration holders for mailbox polling. FolderRule is a named rule with an
 * on/off flag and a GUID string that carries a list of folder names and a list of Mailbox entries.
 * CSUMPolling holds the polling on/off flag, the username and password, a ConnectionType and a
 * list of FolderRule exclusions. Both classes expose their fields through plain get/set
 * properties, so XmlSerializer round-trips them. CSUMPolling adds two comparisons: Equals checks
 * four of the fields, and ChangedCredentials checks three.
 */
using System;
using System.Collections.Generic;

using BradaTro.CS;

namespace BradaTro.CS
{
    [Serializable]
    public class FolderRule
    {
        /// <summary>
        /// Holds folder names; when XML-serialized it is written as a Folders element with one
        /// Folder child per entry.
        /// </summary>
        List<string> folders;
        List<Mailbox> mailboxes;
        string name;
        string guid;
        bool enabled;

        /// <summary>
        /// XmlSerializer needs this parameterless constructor to create the object before it fills
        /// the properties. The rule starts disabled, with empty lists, so callers can add entries
        /// without a null check.
        /// </summary>
        public FolderRule()
        {
            this.enabled = false;
            this.name = string.Empty;
            this.name = string.Empty;
            this.folders = new List<string>();
            this.mailboxes = new List<Mailbox>();
        }
        /// <summary>
        /// The lists are created empty here too; only the three scalar fields come from the
        /// arguments.
        /// </summary>
        public FolderRule(bool enabled, string name, string guid)
        {
            this.folders = new List<string>();
            this.mailboxes = new List<Mailbox>();
            this.enabled = enabled;
            this.name = name;
            this.guid = guid;
        }

        [System.Xml.Serialization.XmlArrayItem("Folder")]
        [System.Xml.Serialization.XmlArray("Folders")]
        public List<string> Folders
        {
            get { return this.folders; }
            set { this.folders = value; }
        }

        [System.Xml.Serialization.XmlArray("Mailboxes")]
        [System.Xml.Serialization.XmlArrayItem("Mailbox")]
        public List<Mailbox> Mailboxes
        {
            get { return this.mailboxes; }
            set { this.mailboxes = value; }
        }

        /// <summary>
        /// Name, Enabled and Guid become attributes of the rule element rather than child elements.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        [System.Xml.Serialization.XmlAttribute]
        public bool Enabled
        {
            get { return this.enabled; }
            set { this.enabled = value; }
        }

        [System.Xml.Serialization.XmlAttribute]
        public string Guid
        {
            get { return this.guid; }
            set { this.guid = value; }
        }
    }

    [Serializable]
    public class CSUMPolling
    {
        private bool enabled;

        private string username;

        private string password;

        private ConnectionType connection;

        private List<FolderRule> excludefolderrules;

        [System.Xml.Serialization.XmlAttribute]
        public bool Enabled
        {
            get { return this.enabled; }
            set { this.enabled = value; }
        }

        public string Username
        {
            get { return username; }
            set { username = value; }
        }

        public string Password
        {
            get { return this.password; }
            set { this.password = value; }
        }

        public List<FolderRule> ExcludeFolderRules
        {
            get { return this.excludefolderrules; }
            set { this.excludefolderrules = value; }
        }

        public ConnectionType ConnectionType
        {
            get { return this.connection; }
            set { this.connection = value; }
        }

        /// <summary>
        /// The defaults are polling disabled, empty credentials, no exclusion rules and a MAPI
        /// connection.
        /// </summary>
        public CSUMPolling()
        {
            this.enabled = false;
            this.username = string.Empty;
            this.password = string.Empty;
            this.excludefolderrules = new List<FolderRule>();
            this.connection = ConnectionType.MAPI;
        }

        /// <summary>
        /// Copies every field, but the exclusion list is the same List instance, so adding a rule
        /// through either object shows up in both. The argument must not be null.
        /// </summary>
        public CSUMPolling(CSUMPolling ump_config)
        {
            this.enabled = ump_config.enabled;
            this.username = ump_config.username;
            this.password = ump_config.password;
            this.excludefolderrules = ump_config.excludefolderrules;
            this.connection = ump_config.connection;
        }

        /// <summary>
        /// ExcludeFolderRules is not compared, so two configs that differ only in their exclusions
        /// are equal. The string comparisons are by value.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (obj is CSUMPolling)
            {
                CSUMPolling other = (CSUMPolling)obj;

                if (other.enabled != this.enabled) return false;
                if (other.username != this.username) return false;
                if (other.password != this.password) return false;
                if (other.connection != this.connection) return false;

                return true;
            }
            return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Compares for change in credentials.
        /// </summary>
        public bool ChangedCredentials(CSUMPolling iCloneListningConfig)
        {
            // Returns true if the enabled flag, the username or the password differs. A change
            // only in ConnectionType or in the exclusions gives false, even though Equals would
            // then report a difference for ConnectionType.
            return ((iCloneListningConfig.enabled != this.enabled) ||
                (iCloneListningConfig.username != this.username) ||
                (iCloneListningConfig.password != this.password));            
        }
    }
}
