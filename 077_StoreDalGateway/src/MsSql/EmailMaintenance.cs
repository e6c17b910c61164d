using System;
using System.Data;
using System.Data.SqlClient;
using Store.UpdatesNotification;
using BradaTro.Ada.Security;

namespace Store.Dal.Gateway.MsSql
{
	/// <summary>
	/// Email store MS SQL maintenance interaction managment class.
	/// </summary>
	public class EmailMaintenance
	{
		/// <summary>
		/// The connection is supplied by the caller and is never opened or closed here.
		/// </summary>
		private SqlConnection sqlConnection;
		private int timeout;
		
		/// <summary>
		/// Initialize maintenance interaction object.
		/// </summary>
		/// <param name="connection">Database connection to use.</param>
		/// <param name="commandTimeout">Command timeout.</param>
		public EmailMaintenance(SqlConnection connection, int commandTimeout)
		{
			this.sqlConnection = connection;
			this.timeout = commandTimeout;
		}
		
		/// <summary>
		/// Run email threads maintenance.
		/// </summary>
		public void EmailThreadsMaintenance()
		{
			SqlCommand command = null;
			
			try
			{
				command = this.sqlConnection.CreateCommand();
				command.CommandTimeout = this.timeout;
				command.CommandText = "dbo.Maintenance";
				command.CommandType = CommandType.StoredProcedure;
				command.ExecuteNonQuery();
			}
			finally
			{
				if(command != null)
				{
					command.Dispose();
				}
			}
		}
		
		/// <summary>
		/// Run email bodies cleanup.
		/// </summary>
		/// <param name="days">How many day's worth of email body data to leave.</param>
		public void EmailBodyCleanUpMaintenance(int days)
		{
			SqlCommand command = null;
			
			try
			{
				command = this.sqlConnection.CreateCommand();
				command.CommandTimeout = this.timeout;
				command.CommandText = "dbo.MaintenanceBodies";
				command.CommandType = CommandType.StoredProcedure;
				command.Parameters.Add("@days", SqlDbType.Int);
				command.Parameters["@days"].Value = days;
				command.ExecuteNonQuery();
			}
			finally
			{
				if(command != null)
				{
					command.Dispose();
				}
			}
		}
		
		/// <summary>
		/// Get updates transaction list for the specified tokens
		/// and transaction timeframe in minutes.
		/// </summary>
		/// <param name="tokens">List of tokens to identify queries for.</param>
		/// <param name="transactionIdTimeframe">Timeframe in minutes since the current date and time.</param>
		/// <param name="databaseId">Database id.</param>
		/// <returns>Collection of user timestamps, containing recent updates.</returns>
		public UserTimestampCollection UpdatesMaintenance(AdaToken[] tokens, int transactionIdTimeframe, Guid databaseId)
		{
			UserTimestampCollection updateMaintenanceInfo = new UserTimestampCollection();
			
			using(SqlCommand command = this.sqlConnection.CreateCommand())
			{
				command.CommandTimeout = this.timeout;
				command.CommandText = "dbo.GetUsersTimestamp";
				command.CommandType = CommandType.StoredProcedure;
				// The hash list for one page is sent in a single VarChar(7000) parameter, so the
				// page size must keep each list within that length.
				command.Parameters.Add("hashlist", SqlDbType.VarChar, 7000);
				command.Parameters.Add("txTimeFrame", SqlDbType.Int);
				int page = 0;
				string hashList = Utils.TokensToHashList(tokens, page, Globals.MS_SQL_HASHLIST_PAGE_SIZE);
				// The timeframe is the same for every page, so it is set once outside the loop.
				command.Parameters["txTimeFrame"].Value = transactionIdTimeframe;
				
				// Pages are fetched until the helper returns null or an empty string, so a token
				// array that yields no first page runs no query. Results from every page are added
				// to one collection.
				while(!string.IsNullOrEmpty(hashList))
				{
					command.Parameters["hashlist"].Value = hashList;
					
					using(SqlDataReader reader = command.ExecuteReader())
					{
						if(reader.HasRows)
						{
							// Column ordinals are looked up only when a page returns rows, because
							// "ts" and "name" are read by position inside the loop.
							int updatesColumn = reader.GetOrdinal("ts");
							int usernameColumn = reader.GetOrdinal("name");
							
							while(reader.Read())
							{
								// Every row is tagged with the databaseId passed in, not a value
								// from the result set.
								updateMaintenanceInfo.Add(
									new UserTimestamp(
									  reader.GetString(usernameColumn),
									  databaseId,
									  reader.GetInt64(updatesColumn))
									);
							}
						}
					}
					
					// Page numbers start at zero and go up by one after each query.
					page++;
					hashList = Utils.TokensToHashList(tokens, page, Globals.MS_SQL_HASHLIST_PAGE_SIZE);
				}
			}
			
			return updateMaintenanceInfo;
		}
	}
}
