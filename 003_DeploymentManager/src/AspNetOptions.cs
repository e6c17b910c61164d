using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace DeploymentManager
{
    /// <summary>
    /// The settings of the web interface (ASP.NET) component on this machine, serialized as a child element of
    /// MailArchiverSettings; the defaults match the DefaultValue attributes of DeploymentOptions.
    /// </summary>
    [Serializable]
    public class AspNetOptions
    {
        [DefaultValue(AspNetMode.Full)]
        public AspNetMode Mode { get; set; } = AspNetMode.Full;

        [DefaultValue(AspNetAuthentication.Forms)]
        public AspNetAuthentication AuthenticationMode { get; set; } = AspNetAuthentication.Forms;

        [DefaultValue(false)]
        public bool DebugLogs { get; set; } = false;

        [DefaultValue(@"DebugLogs\")]
        public string DebugLogsPath { get; set; } = @"DebugLogs\";

        [DefaultValue(false)]
        public bool EnableServerTags { get; set; } = false;

        [DefaultValue(@"tcp://localhost:8018/Store")]
        public string StoreUrl { get; set; } = @"tcp://localhost:8018/Store";

        [DefaultValue(@"tcp://localhost:8017/Core")]
        public string UMSyncUrl { get; set; } = @"tcp://localhost:8017/Core";

        [DefaultValue("tcp://localhost:8019/Search")]
        public string SearchUrl { get; set; } = "tcp://localhost:8019/Search";

        [DefaultValue(true)]
        public bool EnableScrubber { get; set; } = true;

        [DefaultValue("tcp://localhost:8014/Core2")]
        public string Core2Url { get; set; } = "tcp://localhost:8014/Core2";

        /// <summary>
        /// Not shown in the grid; only set by editing the settings file.
        /// </summary>
        [DefaultValue(false)]
        public bool EnableDelete { get; set; } = false;

        [DefaultValue(false)]
        public bool SkipStoreTest { get; set; } = false;

        [DefaultValue(false)]
        public bool SkipSearchTest { get; set; } = false;

        [DefaultValue(false)]
        public bool SkipDSTest { get; set; } = false;
    }
}
