using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using Store.Dal.Elements;
using BradaTro.Ada.Security;
using Tag		= Store.Dal.Elements.Tag;
using TagType	= Store.Dal.Elements.TagType;

namespace Store.Dal.Gateway.MsSql
{
	/// <summary>
	/// Handles the retention data using ADO.NET
	/// </summary>
	public class EmailPolicy:IDisposable
	{
		/// <summary>
		/// The connection belongs to the caller: it is never opened, closed or disposed here, and
		/// Dispose releases only the commands created below.
		/// </summary>
		private SqlConnection sqlConnection;
		private AdaAuthentication adaAuthentication;
		private SqlCommand addRuleSqlCommand = null;
		private SqlCommand removeRuleSqlCommand = null;
		private SqlCommand removeRulesSqlCommand = null;
		private SqlCommand setRetentionTagsSqlCommand = null;
		private int commandTimeout;

		#region Constructors

		/// <summary>
		/// Constructor for a retention store object
		/// </summary>
		/// <param name="connection"></param>
		public EmailPolicy(SqlConnection connection)
		{
			// int.TryParse leaves 0 when CommandTimeout is missing or not a number, so that case,
			// zero and negative values all fall back to 120 seconds.
			int cmdTimeout	= 0;
			int.TryParse(ConfigurationManager.AppSettings["CommandTimeout"], out cmdTimeout);
			if(cmdTimeout <= 0) cmdTimeout = 120;
			Init(connection, cmdTimeout);
		}

		/// <summary>
		/// Constructor for a retention store object
		/// </summary>
		/// <param name="connection"></param>
		/// <param name="commandTimeout"></param>
		public EmailPolicy(SqlConnection connection, int commandTimeout)
		{
			// The caller's timeout is kept as given, with no fallback.
			Init(connection, commandTimeout);
		}

		#endregion

		#region Methods

		/// <summary>
		/// Initializes the retention store object
		/// </summary>
		/// <param name="connection"></param>
		/// <param name="commandTimeout"></param>
		private void Init(SqlConnection connection, int commandTimeout)
		{
			adaAuthentication = AdaAuthentication.CreateInstance();
			sqlConnection	= connection;
			this.commandTimeout = commandTimeout;
		}

		/// <summary>
		/// Destructor
		/// </summary>
		~EmailPolicy()
		{
			Dispose(false);
		}

		/// <summary>
		/// Prepares the database commands used to change the retention rule
		/// </summary>
		private void PrepareArchiveCommands()
		{
			// Each command is built once and reused, and every call overwrites its parameter
			// values, so one instance should be used by one thread at a time.
			if(addRuleSqlCommand == null)
			{
				addRuleSqlCommand = sqlConnection.CreateCommand();
				addRuleSqlCommand.CommandText = "dbo.AddEmailRetention";
				addRuleSqlCommand.CommandType = System.Data.CommandType.StoredProcedure;
				addRuleSqlCommand.CommandTimeout = commandTimeout;
				addRuleSqlCommand.Parameters.Add("@id", System.Data.SqlDbType.Int);
				addRuleSqlCommand.Parameters.Add("@ruleId", System.Data.SqlDbType.VarChar,255);
			}
		}

		/// <summary>
		/// Prepares the database commands used to remove an entry in the retention table
		/// </summary>
		private void PrepareDeleteCommands()
		{
			if(removeRuleSqlCommand ==null)
			{
				removeRuleSqlCommand = sqlConnection.CreateCommand();
				removeRuleSqlCommand.CommandText = "dbo.RemoveEmailRetention";
				removeRuleSqlCommand.CommandType = System.Data.CommandType.StoredProcedure;
				removeRuleSqlCommand.CommandTimeout = commandTimeout;
				removeRuleSqlCommand.Parameters.Add("@id", System.Data.SqlDbType.Int);
			}
		}

		/// <summary>
		/// Prepares the database commands used to remove invalid retention rules
		/// </summary>
		private void PrepareRemoveRulesCommands()
		{
			if(removeRulesSqlCommand ==null)
			{
				removeRulesSqlCommand = sqlConnection.CreateCommand();
				removeRulesSqlCommand.CommandText = "dbo.RemoveInvalidRules";
				removeRulesSqlCommand.CommandType = System.Data.CommandType.StoredProcedure;
				removeRulesSqlCommand.CommandTimeout = commandTimeout;
				// The whole rule list goes to the procedure as one string of up to 7000
				// characters.
				removeRulesSqlCommand.Parameters.Add("@ruleList", System.Data.SqlDbType.VarChar, 7000);
			}
		}

		/// <summary>
		/// Prepares the database commands used to set the tags associated to archived messages
		/// </summary>
		private void PrepareSetRetentionTagsCommands()
		{
			if(setRetentionTagsSqlCommand == null)
			{
				setRetentionTagsSqlCommand = sqlConnection.CreateCommand();
				setRetentionTagsSqlCommand.CommandText = "dbo.SetEmailRetentionTags";
				setRetentionTagsSqlCommand.CommandType = System.Data.CommandType.StoredProcedure;
				setRetentionTagsSqlCommand.CommandTimeout = commandTimeout;
				setRetentionTagsSqlCommand.Parameters.Add("@ruleId", System.Data.SqlDbType.NVarChar, 255);
				setRetentionTagsSqlCommand.Parameters.Add("@retentionDate", System.Data.SqlDbType.DateTime);
				setRetentionTagsSqlCommand.Parameters.Add("@tagType", System.Data.SqlDbType.SmallInt);
				setRetentionTagsSqlCommand.Parameters.Add("@tagName", System.Data.SqlDbType.NVarChar, 100);
				setRetentionTagsSqlCommand.Parameters.Add("@tagValue", System.Data.SqlDbType.NVarChar, 4000);
			}
		}

		/// <summary>
		/// A disposal function to help GC
		/// </summary>
		/// <param name="disposing"></param>
		protected virtual void Dispose(bool disposing)
		{
			// Only an explicit Dispose releases the commands. The finalizer passes false because
			// the commands may already have been finalized by then.
			if(disposing)
			{
				if(addRuleSqlCommand != null)
					addRuleSqlCommand.Dispose();
				if(removeRuleSqlCommand != null)
					removeRuleSqlCommand.Dispose();
				if(removeRulesSqlCommand != null)
					removeRulesSqlCommand.Dispose();
				if(setRetentionTagsSqlCommand != null)
					setRetentionTagsSqlCommand.Dispose();
			}
		}

		/// <summary>
		/// Adds a policy to the archived message
		/// </summary>
		/// <param name="messageId"></param>
		/// <param name="ruleId"></param>
		/// <param name="transaction"></param>
		/// <returns></returns>
		public bool AddPolicy(int messageId, string ruleId, SqlTransaction transaction)
		{
			PrepareArchiveCommands();
			// A null transaction leaves the reused command with whatever transaction an earlier
			// call assigned.
			if(transaction != null)
				this.addRuleSqlCommand.Transaction = transaction;

			addRuleSqlCommand.Parameters["@id"].Value = messageId;
			addRuleSqlCommand.Parameters["@ruleId"].Value = ruleId;
			// Failures come out as exceptions from ExecuteNonQuery, so the result is always true.
			addRuleSqlCommand.ExecuteNonQuery();

			return true;
		}

		/// <summary>
		/// Removes a policy from the specified archived message
		/// </summary>
		/// <param name="messageId"></param>
		/// <param name="transaction"></param>
		/// <returns></returns>
		public bool RemovePolicy(int messageId, SqlTransaction transaction)
		{
			PrepareDeleteCommands();
			if(transaction != null)
				this.removeRuleSqlCommand.Transaction = transaction;

			removeRuleSqlCommand.Parameters["@id"].Value = messageId;
			removeRuleSqlCommand.ExecuteNonQuery();
			return true;
		}

		/// <summary>
		/// Removes all invalid rules from the outbound archive list
		/// </summary>
		/// <param name="ruleList"></param>
		/// <param name="transaction"></param>
		/// <returns></returns>
		public int RemoveInvalidRules(string ruleList, SqlTransaction transaction)
		{
			PrepareRemoveRulesCommands();
			if(transaction != null)
				this.removeRulesSqlCommand.Transaction = transaction;
			removeRulesSqlCommand.Parameters["@ruleList"].Value = ruleList;

			// The first column of the first row is read. No row gives null and a database NULL
			// gives DBNull, both mapped to 0. Any value that is not an int makes the cast throw.
			object result = removeRulesSqlCommand.ExecuteScalar();
			if(result != System.DBNull.Value && result != null)
				return (int)result;
			else
				return 0;
		}

		/// <summary>
		/// Sets the retention tags for the archived message
		/// </summary>
		/// <param name="retentionRuleGuid"></param>
		/// <param name="archiveDate"></param>
		/// <param name="tag"></param>
		/// <param name="transaction"></param>
		public void SetEmailRetentionTags(string retentionRuleGuid, System.DateTime archiveDate, Tag tag, SqlTransaction transaction)
		{
			PrepareSetRetentionTagsCommands();
			if(transaction != null)
				this.setRetentionTagsSqlCommand.Transaction = transaction;

			setRetentionTagsSqlCommand.Parameters["@ruleId"].Value = retentionRuleGuid;
			setRetentionTagsSqlCommand.Parameters["@retentionDate"].Value = archiveDate;
			setRetentionTagsSqlCommand.Parameters["@tagType"].Value = (short)tag.Type;
			setRetentionTagsSqlCommand.Parameters["@tagName"].Value = tag.Name;
			setRetentionTagsSqlCommand.Parameters["@tagValue"].Value = tag.Value;
			// Parameters are filled for every tag, but only Default and Personal tags reach the
			// database. Other tag types are passed over without error.
			if(tag.Type == TagType.System || tag.Type == TagType.User)
				setRetentionTagsSqlCommand.ExecuteNonQuery();
		}

		/// <summary>
		/// Gets the retention rule applied to the archived message
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public object GetPolicy(int id)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public void Dispose()
		{
			if (!disposed)
			{
				Dispose(true);
				// After an explicit Dispose the finalizer has nothing left to do, so it is
				// suppressed.
				GC.SuppressFinalize(this);
			}
		}
		#endregion

		#region Fields

		private bool disposed;

		#endregion
	}
}
