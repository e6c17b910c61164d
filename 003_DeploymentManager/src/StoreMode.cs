namespace DeploymentManager
{
    /// <summary>
    /// Which parts of the Store component run on this machine.
    /// </summary>
    public enum StoreMode
    {
        /// <summary>Upload and retrieval.</summary>
        Full,
        /// <summary>Not at all.</summary>
        Disabled,
        /// <summary>Retrieval only (no upload, no DLE agent).</summary>
        RetrievalOnly,
        /// <summary>Upload only.</summary>
        UploadOnly
    }
}
