namespace Store.Management
{
    /// <summary>
    /// Explicit values keep stored message kinds stable if members are reordered.
    /// </summary>
    public enum MessageType
    {
        Eml = 0,
        IM = 1,
        BradaTro3 = 2,
        Audit = 3,
        /// <summary>Journaled messages (a journaling store).</summary>
        Journal = 4,
        /// <summary>A search indexing database (schema verified, no message tokens).</summary>
        Indexing = 5
    }
}
