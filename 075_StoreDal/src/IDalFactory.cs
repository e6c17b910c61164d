namespace Store.Dal
{
	/// <summary>
	/// Defines a data abstraction provider.  This is the factory interface for constructing
	/// a new database driver to manager the archive.
	/// </summary>
	public interface IDalFactory
	{
		/// <summary>
		/// Returns only maintenance services for the database named by dbGuid.
		/// </summary>
		IDalMaintenance CreateConnectionForMaintenence(string dbGuid);

		/// <summary>
		/// Constructs a driver for communicating with the data store.
		/// </summary>
		/// <returns>the new data driver.</returns>
		IDalEmailProvider CreateConnection(DataStoreOperation operation);
		
		/// <summary>
		/// Constructs a driver for communicating with the data store.
		/// </summary>
		/// <returns>the new data driver.</returns>
		IDalEmailProvider CreateConnection(string dbGuid, DataStoreOperation operation);
	}
}
