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
        Current = 6,
        /// <summary>A schema entry that exposes the store through views.</summary>
        Views = 7,
        /// <summary>A BradaTro 1 store (attach only; not supported).</summary>
        BradaTro1 = 8,
        /// <summary>A BradaTro 2 store of another product (attach only; not supported).</summary>
        BradaTro2 = 9,
        /// <summary>A BradaTro 3 store at the same version, attachable as it is.</summary>
        BradaTro3SameVersion = 10,
        /// <summary>A BradaTro 3 journaling store at the same version.</summary>
        BradaTro3SameVersionJournal = 11,
        /// <summary>A BradaTro 3 store at the same version that the login may not attach.</summary>
        BradaTro3InsufficientRights = 12,
        /// <summary>At the latest version, to be verified only (the bulk schema upgrader).</summary>
        VerificationRequired = 13,
        /// <summary>At the latest version with updates to apply (the bulk schema upgrader).</summary>
        UpdateRequired = 14
    }
}
