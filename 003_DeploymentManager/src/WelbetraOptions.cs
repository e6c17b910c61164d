using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace DeploymentManager
{
    /// <summary>
    /// The settings of the WELBETRA component on this machine, serialized as a child element of
    /// MailArchiverSettings; the defaults match the DefaultValue attributes of DeploymentOptions.
    /// </summary>
    [Serializable]
    public class WelbetraOptions : ServiceOptions
    {
        [DefaultValue(WelbetraMode.Full)]
        public WelbetraMode Mode { get; set; } = WelbetraMode.Full;

        [DefaultValue(8020)]
        public int RemotingPort { get; set; } = 8020;
    }
}
