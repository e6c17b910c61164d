namespace DeploymentManager
{
    /// <summary>
    /// How users log on to the web interface (web.config AuthenticationMode).
    /// </summary>
    public enum AspNetAuthentication
    {
        /// <summary>A logon form.</summary>
        Forms,
        /// <summary>Windows (integrated) authentication.</summary>
        Windows
    }
}
