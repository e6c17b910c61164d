using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace DeploymentManager
{
    /// <summary>
    /// The settings of the Store component on this machine, serialized as a child element of
    /// MailArchiverSettings; the defaults match the DefaultValue attributes of DeploymentOptions.
    /// </summary>
    [Serializable]
    public class StoreOptions : ServiceOptions
    {
        [DefaultValue(StoreMode.Full)]
        public StoreMode Mode { get; set; } = StoreMode.Full;

        [DefaultValue(true)]
        public bool RunMaintenance { get; set; } = true;

        [DefaultValue(8018)]
        public int RemotingPort { get; set; } = 8018;

        /// <summary>
        /// Not shown in the grid; only set by editing the settings file.
        /// </summary>
        [DefaultValue(false)]
        public bool EnableDelete { get; set; } = false;
    }
}
