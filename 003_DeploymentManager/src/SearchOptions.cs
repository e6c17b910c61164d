using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace DeploymentManager
{
    /// <summary>
    /// The settings of the Search component on this machine, serialized as a child element of
    /// MailArchiverSettings; the defaults match the DefaultValue attributes of DeploymentOptions.
    /// </summary>
    [Serializable]
    public class SearchOptions : ServiceOptions
    {
        [DefaultValue(SearchMode.Full)]
        public SearchMode Mode { get; set; } = SearchMode.Full;

        [DefaultValue(8019)]
        public int RemotingPort { get; set; } = 8019;

        [DefaultValue(@"tcp://localhost:8018/Store")]
        public string StoreUrl { get; set; } = @"tcp://localhost:8018/Store";

        [DefaultValue("")]
        public string WbLocale { get; set; } = "";

        [DefaultValue(20)]
        public int WbTokenSize { get; set; } = 20;

        [DefaultValue(true)]
        public bool IndexAttachments { get; set; } = true;

        [DefaultValue(50)]
        public int MemoryLimit { get; set; } = 50;

        [DefaultValue(1000)]
        public int BatchSize { get; set; } = 1000;

        [DefaultValue(50)]
        public int MaxAttachmentSize { get; set; } = 50;

        [DefaultValue(100)]
        public int MaxFilesInZip { get; set; } = 100;

        [DefaultValue(4)]
        public int RecursionDepth { get; set; } = 4;

        [DefaultValue(20)]
        public int MaxDecompressedFileSize { get; set; } = 20;
    }
}
