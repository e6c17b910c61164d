namespace HashGenerator.Classes
{
    /// <summary>
    /// The background operations of the wizard. The chosen one is passed to the worker and comes
    /// back in Result.Operation.
    /// </summary>
    public enum Operation
    {
        GenerateHash = 0,
        GetSqlServers,
        GetDatabases,
        CheckConnection,
        CheckVersion
    }
}
