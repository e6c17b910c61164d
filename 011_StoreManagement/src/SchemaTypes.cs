namespace Store.Management
{
    /// <summary>
    /// Explicit numbers keep persisted schema states stable; NotSupported is the zero default.
    /// </summary>
    public enum SchemaTypes
    {
        NotSupported = 0,
        ReadOnly = 1,
        BradaTro3  = 2,
        Upgradable = 3,
        New  = 4,
        Corrupted = 5,
        Current = 6
    }
}
