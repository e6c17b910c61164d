namespace DeploymentManager
{
    /// <summary>
    /// Whether the web interface runs on this machine.
    /// </summary>
    public enum AspNetMode
    {
        /// <summary>It runs.</summary>
        Full,
        /// <summary>It does not run.</summary>
        Disabled
    }
}
