namespace DeploymentManager
{
    /// <summary>
    /// The installed components; ToString gives the component's folder below the product path.
    /// </summary>
    public enum Component
    {
        Core,
        Core2,
        Store,
        Search,
        ASPNET,
        WELBETRA,
        VSS
    }
}
