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
        Audit = 3
    }
}
