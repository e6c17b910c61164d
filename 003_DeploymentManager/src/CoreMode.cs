namespace DeploymentManager
{
    /// <summary>
    /// Which parts of the Core component run on this machine (Data\ASettings.xml plug-ins and the Core2 copy).
    /// </summary>
    public enum CoreMode
    {
        /// <summary>Everything: configuration service, data sources, polling and UM polling.</summary>
        Full,
        /// <summary>Nothing but the remoting clients; another machine runs the Core.</summary>
        Passive,
        /// <summary>Data source polling only (Core2).</summary>
        PollingOnly,
        /// <summary>The configuration service only.</summary>
        ConfigurationOnly,
        /// <summary>Configuration service and polling.</summary>
        ConfigAndPolling,
        /// <summary>Configuration service and UM polling.</summary>
        ConfigAndUMPolling,
        /// <summary>Polling and UM polling.</summary>
        PollingAndUMPolling,
        /// <summary>UM polling only.</summary>
        UMPollingOnly
    }
}
