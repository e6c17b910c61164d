using Store.UpdatesNotification;
using BradaTro.Ada.Security;

namespace Store.Dal
{
	/// <summary>
	/// IDaldMaintenance.
	/// Defines a set of services that are implemented in the
	/// Data abstraction layer (DAL) in the Store server.
	/// </summary>
	public interface IDalMaintenance
	{
		/// <summary>
		/// Perform daily maintenance
		/// </summary>
		void DailyMaintenance(int timeout);

		/// <summary>
		/// Periodic maintenance tasks.
		/// </summary>
		void Maintenance(int timeout);

		/// <summary>
		/// Periodic maintenance tasks.
		/// </summary>
		UserTimestampCollection Maintenance(ref long databaseTimestamp, AdaToken[] users, int transactionIdTimeframe, int timeout);
	}
}
