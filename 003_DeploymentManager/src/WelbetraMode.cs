namespace DeploymentManager
{
    /// <summary>
    /// Whether the WELBETRA component runs on this machine.
    /// </summary>
    public enum WelbetraMode
    {
        /// <summary>It runs.</summary>
        Full,
        /// <summary>It does not run.</summary>
        Disabled
    }
}
