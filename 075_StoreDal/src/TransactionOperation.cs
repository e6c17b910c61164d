namespace Store.Dal
{
	public enum TransactionOperation
	{
		/// <summary>
		/// Distributed is 0, so it is the default value for this enum.
		/// </summary>
		Distributed = 0,
		Commit,
		Rollback,
		None,
		/// <summary>
		/// Begins an upload transaction of the provider's own (one connection, one database
		/// transaction), ended by Commit or Rollback.
		/// </summary>
		StartUpload
	}
}
