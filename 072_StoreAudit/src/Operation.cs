namespace Store.Audit
{
    /// <summary>
    /// Audit Log operation enumerator
    /// </summary>
    public enum Operation
    {
        /// <summary>
        /// Equals is 0, the default operator; NotLike is 7.
        /// </summary>
        Equals,
        Like,
        Greater,
        Less,
        GreaterEqual,
        LessEqual,
        NotEqual,
        NotLike
    }
}
