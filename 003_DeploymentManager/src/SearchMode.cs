namespace DeploymentManager
{
    /// <summary>
    /// Which parts of the Search component run on this machine.
    /// </summary>
    public enum SearchMode
    {
        /// <summary>Indexing and search.</summary>
        Full,
        /// <summary>Not at all.</summary>
        Disabled,
        /// <summary>Search only (no indexer).</summary>
        SearchOnly
    }
}
