/*
 * Reads and writes e-mail attachment metadata in a Firebird database through stored procedures,
 * each instance working on a connection handed in by the caller. Each Prepare method builds an
 * FbCommand on first use. It sets the procedure name, timeout and parameter list, then caches the
 * command in a field, so later calls only refill parameter values. The four collection readers
 * share one cached command field, so a call rebuilds it whenever the previous call ran a different
 * procedure. Rows become Attachment objects, either as a flat array for one message or grouped by
 * message id. Dispose(true) disposes the add command and the single-message read command and does
 * not touch the connection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using BradaTro.Ada.Security;

using Store.Dal.Elements.Email;

using FirebirdSql.Data.FirebirdClient;
using System.Configuration;

namespace Store.Dal.Gateway.FB
{
  public class EmailAttachment : IDisposable
  {
    /// <summary>
    /// Source of every command this class creates. It stays null after the parameterless
    /// constructor, so any Prepare call on such an instance throws NullReferenceException.
    /// </summary>
    private FbConnection sqlConnection;
    private FbCommand addAttachmentCommand;
    private FbCommand getAttachmentsCommand;
    /// <summary>
    /// Shared cache for the four collection procedures. It holds whichever one was built last, and
    /// each Prepare method checks CommandText before reusing it.
    /// </summary>
    private FbCommand getAttachmentsCollectionsCommand;
    /// <summary>
    /// Copied into each command only at the moment it is built, so commands already cached keep the
    /// value they were built with.
    /// </summary>
    private int commandTimeout;

    private bool disposed;

    /// <summary>
    /// Leaves the connection null and the timeout 0, so the instance cannot run any query until
    /// another constructor path is used.
    /// </summary>
    public EmailAttachment()
    {
      sqlConnection = null;
    }

    public EmailAttachment(FbConnection connection)
    {
      int ct = 0;
      // TryParse leaves ct at 0 when the key is missing or not an integer. A missing key, "abc" or
      // "-5" therefore all end up at 120 seconds, while "30" gives 30.
      int.TryParse(ConfigurationManager.AppSettings["CommandTimeout"], out ct);
      if (ct <= 0) ct = 120; //default timeout

      Init(connection, ct);
    }

    /// <summary>
    /// Takes the timeout as given, with no check for zero or negative values.
    /// </summary>
    public EmailAttachment(FbConnection connection , int commandTimeout)
    {
      Init(connection , commandTimeout);
    }

    private void Init(FbConnection connection, int commandTimeout)
    {
      sqlConnection = connection;
      this.commandTimeout = commandTimeout;
    }

    /// <summary>
    /// Passes false, so the finalizer never touches the managed FbCommand objects.
    /// </summary>
    ~EmailAttachment()
    {
      Dispose(false);
    }

    /// <summary>
    /// Built once per instance and reused by every AddAttachment call. Parameter names must match
    /// the inputs of ADDEMAILATTACHMENT, and the 255 sizes are later used as truncation limits.
    /// </summary>
    private FbCommand PrepareAddAttachment()
    {
      if (addAttachmentCommand == null)
      {
        addAttachmentCommand = sqlConnection.CreateCommand();
        addAttachmentCommand.CommandText = "ADDEMAILATTACHMENT";
        addAttachmentCommand.CommandType = System.Data.CommandType.StoredProcedure;
        addAttachmentCommand.CommandTimeout = this.commandTimeout;
        addAttachmentCommand.Parameters.Add("@ID", FbDbType.Integer);

				addAttachmentCommand.Parameters.Add("@ATTID", FbDbType.Integer);
				addAttachmentCommand.Parameters.Add("@FILENAME", FbDbType.VarChar, 255);
				addAttachmentCommand.Parameters.Add("@ATTSIZE", FbDbType.Integer);
				addAttachmentCommand.Parameters.Add("@CONTENTID", FbDbType.VarChar, 255);
				addAttachmentCommand.Parameters.Add("@CONTENTLOCATION", FbDbType.VarChar, 255);

        // The three text parameters are sent as UTF-8, so file names and content ids outside ASCII
        // reach the database unchanged.
        addAttachmentCommand.Parameters["@FILENAME"].Charset = FbCharset.Utf8;
        addAttachmentCommand.Parameters["@CONTENTID"].Charset = FbCharset.Utf8;
        addAttachmentCommand.Parameters["@CONTENTLOCATION"].Charset = FbCharset.Utf8;
			}

			return addAttachmentCommand;
    }

    private FbCommand PrepareReadAttachments(bool fullAccess)
    {
      // Rebuilds when nothing is cached or the cached command runs the other procedure. For
      // example, a call with fullAccess true builds the FA command with @HASH. A following call
      // with false finds a CommandText other than GETEMAILMESSAGEATTACHMENTS and replaces the
      // command with one taking @HASHLIST.
      if (getAttachmentsCommand == null || (getAttachmentsCommand.CommandText.CompareTo("GETEMAILMESSAGEATTACHMENTSFA") != 0 && fullAccess == true) || (getAttachmentsCommand.CommandText.CompareTo("GETEMAILMESSAGEATTACHMENTS") != 0 && fullAccess == false))
      {
        getAttachmentsCommand = sqlConnection.CreateCommand();
        if (fullAccess)
        {
          getAttachmentsCommand.CommandText = "GETEMAILMESSAGEATTACHMENTSFA";
          getAttachmentsCommand.Parameters.Add("@HASH", FbDbType.BigInt);
        }
        else
        {
          getAttachmentsCommand.CommandText = "GETEMAILMESSAGEATTACHMENTS";
          // The 7000 size is the limit callers read back through Parameters["@HASHLIST"].Size when
          // truncating the token list.
          getAttachmentsCommand.Parameters.Add("@HASHLIST", FbDbType.VarChar, 7000);
        }
        getAttachmentsCommand.CommandType = System.Data.CommandType.StoredProcedure;
        getAttachmentsCommand.CommandTimeout = this.commandTimeout;
        // Added in both branches, so @ID exists whichever procedure was chosen.
        getAttachmentsCommand.Parameters.Add("@ID", FbDbType.Integer);
      }
      return getAttachmentsCommand;
    }

    private FbCommand PrepareReadAttachmentsCollection(bool fullAccess)
    {
      // Same rebuild rule as PrepareReadAttachments. Because the field is shared, a previous bulk
      // or normal update read also forces a rebuild here.
      if (getAttachmentsCollectionsCommand == null || (getAttachmentsCollectionsCommand.CommandText.CompareTo("GETEMAILMESSAGESATTACHMENTSFA") != 0 && fullAccess == true) || (getAttachmentsCollectionsCommand.CommandText.CompareTo("GETEMAILMESSAGESATTACHMENTS") != 0 && fullAccess == false))
      {
        getAttachmentsCollectionsCommand = sqlConnection.CreateCommand();
        if (fullAccess)
        {
          getAttachmentsCollectionsCommand.CommandText = "GETEMAILMESSAGESATTACHMENTSFA";
          getAttachmentsCollectionsCommand.Parameters.Add("@HASH", FbDbType.BigInt);
        }
        else
        {
          getAttachmentsCollectionsCommand.CommandText = "GETEMAILMESSAGESATTACHMENTS";
          getAttachmentsCollectionsCommand.Parameters.Add("@HASHLIST", FbDbType.VarChar, 7000);
        }
        getAttachmentsCollectionsCommand.CommandType = System.Data.CommandType.StoredProcedure;
        getAttachmentsCollectionsCommand.CommandTimeout = this.commandTimeout;
        // START and END bound the range as 64-bit values, and MAXCOUNT caps the number of rows the
        // procedure returns.
        getAttachmentsCollectionsCommand.Parameters.Add("@START", FbDbType.BigInt);
        getAttachmentsCollectionsCommand.Parameters.Add("@END", FbDbType.BigInt);
        getAttachmentsCollectionsCommand.Parameters.Add("@MAXCOUNT", FbDbType.Integer);
      }
      return getAttachmentsCollectionsCommand;
    }

    /// <summary>
    /// Builds the command when none is cached or the cached one runs another procedure. Its date
    /// parameters accept DBNull for an open range.
    /// </summary>
    private FbCommand PrepareBulkReadAttachmentsCollection()
    {
      if (getAttachmentsCollectionsCommand == null || getAttachmentsCollectionsCommand.CommandText.CompareTo("GETBULKMESSAGEUPDATESATTACHFA") != 0)
      {
        getAttachmentsCollectionsCommand = sqlConnection.CreateCommand();
        getAttachmentsCollectionsCommand.CommandText = "GETBULKMESSAGEUPDATESATTACHFA";
        getAttachmentsCollectionsCommand.Parameters.Add("@HASH", FbDbType.BigInt);
        getAttachmentsCollectionsCommand.CommandType = System.Data.CommandType.StoredProcedure;
        getAttachmentsCollectionsCommand.CommandTimeout = this.commandTimeout;
        // Two pairs of bounds: STARTTS/ENDTS take 64-bit values, and STARTDATE/ENDDATE take
        // timestamps.
        getAttachmentsCollectionsCommand.Parameters.Add("@STARTTS", FbDbType.BigInt);
        getAttachmentsCollectionsCommand.Parameters.Add("@ENDTS", FbDbType.BigInt);
        getAttachmentsCollectionsCommand.Parameters.Add("@STARTDATE", FbDbType.TimeStamp);
        getAttachmentsCollectionsCommand.Parameters.Add("@ENDDATE", FbDbType.TimeStamp);
        getAttachmentsCollectionsCommand.Parameters.Add("@MAXCOUNT", FbDbType.Integer);
      }
      return getAttachmentsCollectionsCommand;
    }

    /// <summary>
    /// Builds the command when none is cached or the cached one runs another procedure. Its date
    /// parameters accept DBNull for an open range.
    /// </summary>
    private FbCommand PrepareNormalReadAttachmentsCollection()
    {
      if (getAttachmentsCollectionsCommand == null || getAttachmentsCollectionsCommand.CommandText.CompareTo("GETMESSAGEUPDATESATTACHFA") != 0)
      {
        getAttachmentsCollectionsCommand = sqlConnection.CreateCommand();
        getAttachmentsCollectionsCommand.CommandText = "GETMESSAGEUPDATESATTACHFA";
        getAttachmentsCollectionsCommand.Parameters.Add("@HASH", FbDbType.BigInt);
        getAttachmentsCollectionsCommand.CommandType = System.Data.CommandType.StoredProcedure;
        getAttachmentsCollectionsCommand.CommandTimeout = this.commandTimeout;
        getAttachmentsCollectionsCommand.Parameters.Add("@STARTTS", FbDbType.BigInt);
        getAttachmentsCollectionsCommand.Parameters.Add("@MAXCOUNT", FbDbType.Integer);
        // TXTIMESTAMP receives the caller's transactionTimeStamp, alongside a single lower bound
        // STARTTS instead of a start/end pair.
        getAttachmentsCollectionsCommand.Parameters.Add("@TXTIMESTAMP", FbDbType.BigInt);
        getAttachmentsCollectionsCommand.Parameters.Add("@STARTDATE", FbDbType.TimeStamp);
        getAttachmentsCollectionsCommand.Parameters.Add("@ENDDATE", FbDbType.TimeStamp);
      }
      return getAttachmentsCollectionsCommand;
    }

    protected virtual void Dispose(bool disposing)
    {
      // True only when called from the public Dispose. Only the add command and the single-message
      // read command are disposed here.
      if (disposing == true)
      {
        if (addAttachmentCommand != null)
        {
          addAttachmentCommand.Dispose();
        }

        if (getAttachmentsCommand != null)
        {
          getAttachmentsCommand.Dispose();
        }
      }
    }

    /// <summary>
    /// Inserts one attachment row through ADDEMAILATTACHMENT. A null transaction leaves the cached
    /// command's Transaction as it was, so it keeps any transaction set by an earlier call.
    /// </summary>
    public void AddAttachment(int id, int attachment_id, string filename, int attachment_size, string contentId, string contentLocation, FbTransaction transaction)
		{
			FbCommand cmd = PrepareAddAttachment();

			if (transaction != null)
			{
				cmd.Transaction = transaction;
			}

			cmd.Parameters["@ID"].Value = id;
			cmd.Parameters["@ATTID"].Value = attachment_id;
			// Each text value is passed through Globals.Truncate with its parameter's Size of 255.
			cmd.Parameters["@FILENAME"].Value = Globals.Truncate(filename , cmd.Parameters["@FILENAME"].Size);
			cmd.Parameters["@ATTSIZE"].Value = attachment_size;
			cmd.Parameters["@CONTENTID"].Value = Globals.Truncate(contentId , cmd.Parameters["@CONTENTID"].Size);
			cmd.Parameters["@CONTENTLOCATION"].Value = Globals.Truncate(contentLocation , cmd.Parameters["@CONTENTLOCATION"].Size);
			// Any database error from the procedure surfaces here as an exception, and nothing is
			// caught.
			cmd.ExecuteNonQuery();
		}

    /// <summary>
    /// With fullAccess, only tokens[0] is sent, as a single hash. Otherwise every token goes
    /// through Utils.TokensToHashList and is truncated to 7000 characters. An empty array with
    /// fullAccess throws IndexOutOfRangeException, and a null array in the other path throws at
    /// tokens.Length in the trace call.
    /// </summary>
    public Attachment[] GetAttachments(int messageId, AdaToken[] tokens , bool fullAccess)
    {
      Attachment[] attachments = null;

      FbCommand cmd = PrepareReadAttachments(fullAccess);

			if (fullAccess)
      {
        Trace.WriteLine("(FB) GetAttachments - FA. messageId: " + messageId, "EmailMessageGateway");
        cmd.Parameters["@HASH"].Value = (long)tokens[0];
      }
      else
      {
        Trace.WriteLine("(FB) GetAttachments. Tokens passed: " + tokens.Length + ", messageId: " + messageId, "EmailMessageGateway");
        cmd.Parameters["@HASHLIST"].Value = Globals.Truncate(Utils.TokensToHashList(tokens), cmd.Parameters["@HASHLIST"].Size);
      }

      cmd.Parameters["@ID"].Value = messageId;

      // The reader is disposed as soon as the rows are mapped, even if mapping throws.
      using (FbDataReader reader = cmd.ExecuteReader())
			{
				attachments = GetAttachmentCollection(reader);
			}

      return attachments;
    }

		/// <summary>
		/// Maps any open reader that has the five attachment columns. An empty result gives an
		/// empty array, never null. A null FILENAME becomes an empty string, null CONTENTID or
		/// CONTENTLOCATION stay null, and ATTSIZE is read with no null check.
		/// </summary>
		public Attachment[] GetAttachmentCollection(FbDataReader reader)
		{
			List<Attachment> attachments = new List<Attachment>();

			if (reader.HasRows)
			{
				// Ordinals are looked up once before the loop, and a result set lacking any of
				// these columns makes GetOrdinal fail.
				int idxAttachmentId = reader.GetOrdinal("ATTID");
				int idxFilename = reader.GetOrdinal("FILENAME");
				int idxAttachmentSize = reader.GetOrdinal("ATTSIZE");
				int idxContentId = reader.GetOrdinal("CONTENTID");
				int idxContentLocation = reader.GetOrdinal("CONTENTLOCATION");

				while (reader.Read())
				{
					Attachment m = new Attachment(
            reader.IsDBNull(idxFilename) ? string.Empty : reader.GetString(idxFilename),
						(int)reader.GetInt16(idxAttachmentId),
						reader.GetInt32(idxAttachmentSize),
						reader.IsDBNull(idxContentId) ? null : reader.GetString(idxContentId),
						reader.IsDBNull(idxContentLocation)? null : reader.GetString(idxContentLocation));

					attachments.Add(m);
				}
			}

      return attachments.ToArray();
		}

    /// <summary>
    /// Groups the returned rows by MSGID. Messages with no rows are absent from the dictionary, and
    /// within each list attachments keep the row order the procedure returned.
    /// </summary>
    internal Dictionary<int, List<Attachment>> GetAttachmentsCollection(long start, long end, int maxCount, AdaToken[] tokens, bool fullAccess)
    {
      FbCommand cmd = PrepareReadAttachmentsCollection(fullAccess);

      Dictionary<int, List<Attachment>> attachments = new Dictionary<int, List<Attachment>>();
			if (fullAccess)
      {
        // Unlike GetAttachments, which uses an explicit (long) cast, this path converts the first
        // token with ToInt64.
        cmd.Parameters["@HASH"].Value = tokens[0].ToInt64();
      }
      else
      {
        cmd.Parameters["@HASHLIST"].Value = Globals.Truncate(Utils.TokensToHashList(tokens), cmd.Parameters["@HASHLIST"].Size);
      }

			cmd.Parameters["@START"].Value = start;
      cmd.Parameters["@END"].Value = end;
      cmd.Parameters["@MAXCOUNT"].Value = maxCount;
			using (FbDataReader reader = cmd.ExecuteReader())
			{
				if (reader.HasRows)
				{
          int idxMessageId = reader.GetOrdinal("MSGID");

					int idxAttachmentId = reader.GetOrdinal("ATTID");
					int idxFilename = reader.GetOrdinal("FILENAME");
					int idxAttachmentSize = reader.GetOrdinal("ATTSIZE");
					int idxContentId = reader.GetOrdinal("CONTENTID");
          int idxContentLocation = reader.GetOrdinal("CONTENTLOCATION");

					while (reader.Read())
					{
						Attachment m = new Attachment(
              reader.IsDBNull(idxFilename) ? string.Empty : reader.GetString(idxFilename),
							(int)reader.GetInt16(idxAttachmentId),
							reader.GetInt32(idxAttachmentSize),
							reader.IsDBNull(idxContentId) ? null : reader.GetString(idxContentId),
							reader.IsDBNull(idxContentLocation)? null : reader.GetString(idxContentLocation));

                        // A key is created on the first row of each message. Rows (MSGID 7, ATTID
                        // 1), (7, 2), (9, 1) produce {7: [1, 2], 9: [1]}.
                        if (!attachments.ContainsKey(reader.GetInt32(idxMessageId)))
                        {
                            attachments.Add(reader.GetInt32(idxMessageId), new List<Attachment>());
                        }
                        attachments[reader.GetInt32(idxMessageId)].Add(m);
					}
				}
			}

      return attachments;
    }

    /// <summary>
    /// Filters by a 64-bit start/end pair and, optionally, by a date range, returning attachments
    /// grouped by MSGID like GetAttachmentsCollection.
    /// </summary>
    internal Dictionary<int, List<Attachment>> GetBulkAttachmentsCollection(long start, long end, DateTime? startDate, DateTime? endDate, int maxCount, AdaToken[] tokens, bool fullAccess)
    {
      FbCommand cmd = PrepareBulkReadAttachmentsCollection();

      object filterStartDate = null;
      object filterEndDate = null;

      // Assigning a DateTime? that has a value to object boxes the underlying DateTime, so the
      // parameter receives a plain DateTime. A null becomes DBNull.Value.
      if (startDate == null)
      {
        filterStartDate = DBNull.Value;
      }
      else
      {
        filterStartDate = startDate;
      }

      if(endDate == null)
      {
        filterEndDate = DBNull.Value;
      }
      else
      {
        filterEndDate = endDate;
      }

      Dictionary<int, List<Attachment>> attachments = new Dictionary<int, List<Attachment>>();
			if (fullAccess)
      {
        cmd.Parameters["@HASH"].Value = tokens[0].ToInt64();
      }
      else
      {
        cmd.Parameters["@HASHLIST"].Value = Globals.Truncate(Utils.TokensToHashList(tokens), cmd.Parameters["@HASHLIST"].Size);
      }

			// The long start and end go to STARTTS and ENDTS, independently of the date bounds set
			// next.
			cmd.Parameters["@STARTTS"].Value = start;
      cmd.Parameters["@ENDTS"].Value = end;
      cmd.Parameters["@STARTDATE"].Value = filterStartDate;
      cmd.Parameters["@ENDDATE"].Value = filterEndDate;
      cmd.Parameters["@MAXCOUNT"].Value = maxCount;
			using (FbDataReader reader = cmd.ExecuteReader())
			{
				if (reader.HasRows)
				{
          // Row mapping and grouping are the same as in GetAttachmentsCollection, so the same
          // column rules and null handling apply.
          int idxMessageId = reader.GetOrdinal("MSGID");

					int idxAttachmentId = reader.GetOrdinal("ATTID");
					int idxFilename = reader.GetOrdinal("FILENAME");
					int idxAttachmentSize = reader.GetOrdinal("ATTSIZE");
					int idxContentId = reader.GetOrdinal("CONTENTID");
          int idxContentLocation = reader.GetOrdinal("CONTENTLOCATION");

					while (reader.Read())
					{
						Attachment m = new Attachment(
              reader.IsDBNull(idxFilename) ? string.Empty : reader.GetString(idxFilename),
							(int)reader.GetInt16(idxAttachmentId),
							reader.GetInt32(idxAttachmentSize),
							reader.IsDBNull(idxContentId) ? null : reader.GetString(idxContentId),
							reader.IsDBNull(idxContentLocation)? null : reader.GetString(idxContentLocation));

                        if (!attachments.ContainsKey(reader.GetInt32(idxMessageId)))
                        {
                            attachments.Add(reader.GetInt32(idxMessageId), new List<Attachment>());
                        }
                        attachments[reader.GetInt32(idxMessageId)].Add(m);
					}
				}
			}

      return attachments;
    }

    /// <summary>
    /// Takes one lower bound plus the caller's transactionTimeStamp, with optional dates, and
    /// returns attachments grouped by MSGID.
    /// </summary>
    internal Dictionary<int, List<Attachment>> GetNormalAttachmentsCollection(long start , DateTime? startDate, DateTime? endDate, long transactionTimeStamp, int maxCount, AdaToken[] tokens, bool fullAccess)
    {
      FbCommand cmd = PrepareNormalReadAttachmentsCollection();

      Dictionary<int, List<Attachment>> attachments = new Dictionary<int, List<Attachment>>();

      // Same null-to-DBNull mapping as in GetBulkAttachmentsCollection, written as a conditional
      // expression.
      object filterStartDate = startDate.HasValue ? (object)startDate.Value : DBNull.Value;
      object filterEndDate = endDate.HasValue ? (object)endDate.Value : DBNull.Value;

			if (fullAccess)
      {
        cmd.Parameters["@HASH"].Value = tokens[0].ToInt64();
      }
      else
      {
        cmd.Parameters["@HASHLIST"].Value = Globals.Truncate(Utils.TokensToHashList(tokens), cmd.Parameters["@HASHLIST"].Size);
      }

			cmd.Parameters["@STARTTS"].Value = start;
      cmd.Parameters["@MAXCOUNT"].Value = maxCount;
      cmd.Parameters["@TXTIMESTAMP"].Value = transactionTimeStamp;
      cmd.Parameters["@STARTDATE"].Value = filterStartDate;
      cmd.Parameters["@ENDDATE"].Value = filterEndDate;
      // Parameters are all set before execution because the cached command keeps the values from
      // the previous call.
      using (FbDataReader reader = cmd.ExecuteReader())
      {
        if (reader.HasRows)
        {

          int idxMessageId = reader.GetOrdinal("MSGID");

          int idxAttachmentId = reader.GetOrdinal("ATTID");
          int idxFilename = reader.GetOrdinal("FILENAME");
          int idxAttachmentSize = reader.GetOrdinal("ATTSIZE");
          int idxContentId = reader.GetOrdinal("CONTENTID");
          int idxContentLocation = reader.GetOrdinal("CONTENTLOCATION");

          while (reader.Read())
          {
            Attachment m = new Attachment(
              reader.IsDBNull(idxFilename) ? string.Empty : reader.GetString(idxFilename),
              (int)reader.GetInt16(idxAttachmentId),
              reader.GetInt32(idxAttachmentSize),
              reader.IsDBNull(idxContentId) ? null : reader.GetString(idxContentId),
              reader.IsDBNull(idxContentLocation) ? null : reader.GetString(idxContentLocation));

            if (!attachments.ContainsKey(reader.GetInt32(idxMessageId)))
            {
              attachments.Add(reader.GetInt32(idxMessageId), new List<Attachment>());
            }
            // Looks the list up again by MSGID, so rows for one message are appended to the same
            // list even when they are not adjacent.
            attachments[reader.GetInt32(idxMessageId)].Add(m);
          }
        }
      }

      return attachments;
    }

    public void Dispose()
    {
      // Checks the disposed flag and then runs Dispose(true). SuppressFinalize stops the finalizer
      // from running Dispose(false) afterwards.
      if (this.disposed == false)
      {
        Dispose(true);
        GC.SuppressFinalize(this);
      }
    }
  }
}
