using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace DeploymentManager
{
    /// <summary>
    /// The settings every service component (Core, Store, Search, WELBETRA) has on this machine: its debug
    /// logs and the account its service runs as.
    /// </summary>
    [Serializable]
    public class ServiceOptions
    {
        [DefaultValue(false)]
        public bool DebugLogs { get; set; } = false;

        [DefaultValue(@"DebugLogs\")]
        public string DebugLogsPath { get; set; } = @"DebugLogs\";

        [DefaultValue(@".\LocalSystem")]
        public string ServiceUserName { get; set; } = @".\LocalSystem";

        /// <summary>
        /// Never written to the settings file: it is entered again before each apply.
        /// </summary>
        [XmlIgnore]
        [DefaultValue("")]
        public string ServicePassword { get; set; } = "";
    }
}
