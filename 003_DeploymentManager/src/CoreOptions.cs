using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace DeploymentManager
{
    /// <summary>
    /// The settings of the Core component on this machine, serialized as a child element of
    /// MailArchiverSettings; the defaults match the DefaultValue attributes of DeploymentOptions.
    /// </summary>
    [Serializable]
    public class CoreOptions : ServiceOptions
    {
        [DefaultValue(CoreMode.Full)]
        public CoreMode Mode { get; set; } = CoreMode.Full;

        [DefaultValue(true)]
        public bool EnableMiscPlugins { get; set; } = true;

        [DefaultValue("Local System")]
        public string ServerTag { get; set; } = "Local System";

        [DefaultValue(8017)]
        public int RemotingPort { get; set; } = 8017;

        [DefaultValue(8014)]
        public int RemotingPort2 { get; set; } = 8014;

        [DefaultValue(30)]
        public int PollingInterval { get; set; } = 30;

        [DefaultValue(180)]
        public int ImapTimeout { get; set; } = 180;

        [DefaultValue(200)]
        public int ImapBatchSize { get; set; } = 200;

        [DefaultValue(200)]
        public int ExOledbBatchSize { get; set; } = 200;

        [DefaultValue(100)]
        public int LoggingBatchSize { get; set; } = 100;

        [DefaultValue(1000)]
        public int MaxQueueSize { get; set; } = 1000;

        [DefaultValue(81920)]
        public int DsMaxMemoryStreamSize { get; set; } = 81920;

        [DefaultValue(15)]
        public int EnvelopingThreads { get; set; } = 15;

        [DefaultValue(5)]
        public int LoggingThreads { get; set; } = 5;
    }
}
