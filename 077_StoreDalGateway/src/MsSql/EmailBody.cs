using System;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Configuration;

using Store.Dal.Elements;
using Store.Dal;
using BradaTro.Utilities;
using BradaTro.Ada.Security;

namespace Store.Dal.Gateway.MsSql 
{
	/// <summary>
	/// This object represents the properties and methods of a MsSql.EmailBody.
	/// </summary>
	public class EmailBody : IDisposable
	{
		/// <summary>
		/// sqlConnection carries the add, upload and browse commands, and sqlReadConnection carries
		/// the read command.
		/// </summary>
		private SqlConnection sqlConnection;
		private SqlConnection sqlReadConnection;
		private SqlCommand addBodySqlCommand;
		private SqlCommand uploadBodySqlCommand;
		private SqlCommand browseBodySqlCommand;
		private SqlCommand readBodySqlCommand;
		private long bodyUploadLimit;
		private int commandTimeout;
		private int uploadChunkSize;
		private int blindReturnSize;
		private bool disposed;
		
		#region Constructors
		
		/// <summary>
		///		Constructor for the object, creating it on the provided open MsSql connection
		/// </summary>
		public EmailBody(SqlConnection connection, SqlConnection readConnection)
		{
			int ct;
			// A missing, non-numeric or non-positive setting falls back to 120 seconds.
			if (!Int32.TryParse(ConfigurationManager.AppSettings["CommandTimeout"], out ct))
			{
				ct = 120;
			}
			if (ct <= 0)
			{
				ct = 120;
			}
			Init(connection, readConnection, ct);
		}
		public EmailBody(SqlConnection connection, SqlConnection readConnection, int commandTimeout)
		{
			Init(connection, readConnection, commandTimeout);
		}
		private void Init(SqlConnection connection, SqlConnection readConnection, int commandTimeout)
		{
			sqlConnection = connection;
			sqlReadConnection = readConnection;
			this.commandTimeout = commandTimeout;
			// Bodies are sent in chunks of 1048576 bytes.
			uploadChunkSize = 1024 * 1024;
			bool boolSetting;
			double doubleSetting;
			// "true" means always upload (0) and "false" means never upload (-1). Any other value
			// is read as a limit in megabytes.
			if (Boolean.TryParse(ConfigurationManager.AppSettings["BodyUpload"], out boolSetting))
			{
				if (boolSetting)
				{
					bodyUploadLimit = 0;
				}
				else
				{
					bodyUploadLimit = -1;
				}
			}
			else
			{
				bodyUploadLimit = 0; // Default setting: bodies are always uploaded
				if (Double.TryParse(ConfigurationManager.AppSettings["BodyUpload"], out doubleSetting))
				{
					// For example, "2.5" gives 2.5 * 1024 * 1024 = 2621440 bytes. A value of "0",
					// a negative value or an unparsable value all mean always upload.
					bodyUploadLimit = Convert.ToInt64(doubleSetting * 1024.0 * 1024.0);
				}
				if (bodyUploadLimit < 0)
				{
					bodyUploadLimit = 0;
				}
			}

			// A missing or non-positive setting falls back to 5120 bytes.
			if (!Int32.TryParse(ConfigurationManager.AppSettings["BlindReturnSize"], out blindReturnSize))
			{
				blindReturnSize = 5120;
			}
			if (blindReturnSize <= 0)
			{
				blindReturnSize = 5120;
			}
		}
		
		#endregion

		/// <summary>
		/// Dispose(false) releases nothing, so the finalizer has no effect on the commands.
		/// </summary>
		~EmailBody()
		{
			Dispose(false);
		}

		/// <summary>
		/// Checks the configuration settings for body upload limit.
		/// </summary>
		private bool ShouldUploadBody(long size)
		{
			// 0 and -1 are sentinels. Any other value is the largest body size, in bytes, that is
			// still uploaded.
			switch (bodyUploadLimit)
			{
				case 0: return true;
				case -1: return false;
			}
			return (size <= bodyUploadLimit);
		}
		/// <summary>
		/// Prepares the stream for read and returns it.
		/// </summary>
		private Stream ReadBody(int id, AdaToken[] tokens, bool fullAccess,
			object pointer, int length)
		{
			Trace.WriteLine("(MsSql) GetBodyStream. Preparing stream", 
				"EmailMessageGateway");
		
			readBodySqlCommand.Parameters["@id"].Value = id;
			if (fullAccess)
			{
                // With full access only the first token is used, as the @hash value, so tokens
                // must hold at least one element.
                readBodySqlCommand.Parameters["@hash"].Value = (long)tokens[0];
			}
			else
			{
				readBodySqlCommand.Parameters["@hashList"].Value = 
					Utils.TokensToHashList(tokens);
			}

			StreamDataReaderProvider	readDataReaderProvider;
			readDataReaderProvider = new StreamDataReaderProvider(readBodySqlCommand,
				0, pointer, length, "@pointer", "@offset", "@size");
			return new DataReaderStream(readDataReaderProvider);
		}

		/// <summary>
		/// Adds a email body to the backend storage.
		/// </summary>
		/// <param name="messageId">Identifier of the email message to whiche this body belongs.</param>
		/// <param name="charset">The character set used for the text in this body. Valid only if the body is text.</param>
		/// <param name="type">Type of the email body. See <c>Store.Dal.Elements.EmailBodyType</c>.</param>
		/// <param name="bodyStream">Stream containing the body.</param>
		/// <param name="transaction">If the add operation must be part of an existing transaction, it can be provided here.</param>
		/// <returns>True if successful.</returns>
		public bool AddBody(int messageId, string charset,
			Store.Dal.Elements.Email.BodyType type, Stream bodyStream, SqlTransaction transaction)
		{
			// The archive commands are rebuilt on every call so they use the transaction passed
			// in, or none.
			PrepareArchiveCommands(transaction);

			addBodySqlCommand.Parameters["@id"].Value = messageId;
			string extension = null;
			switch (type)
			{
				case Store.Dal.Elements.Email.BodyType.Html:
					extension = ".htm";
					break;
				case Store.Dal.Elements.Email.BodyType.Txt:
					extension = ".txt";
					break;
				default:
					extension = "";
					break;
			}
			addBodySqlCommand.Parameters["@textType"].Value = extension;
			addBodySqlCommand.Parameters["@charSet"].Value = charset;

			BinaryReader	reader = null;
			byte[]	pointer;
			try
			{
				// The body row is added before the stream is examined, so a row and its pointer
				// exist even when there is no stream or the upload is skipped.
				addBodySqlCommand.ExecuteNonQuery();
				pointer = (byte[])addBodySqlCommand.Parameters["@pointer"].Value;

				if (bodyStream == null)
				{
					Trace.WriteLine("(MsSql) AddEmailBody() [" + messageId + "] - Email has no body.", 
						"EmailMessageGateway");
				}
				else if (ShouldUploadBody(bodyStream.Length))
				{
					// Binary bodies are never uploaded, whatever the size limit.
					if (type != Store.Dal.Elements.Email.BodyType.Binary && bodyStream != null)
					{
						uploadBodySqlCommand.Parameters["@pointer"].Value = pointer;
						reader = new BinaryReader(bodyStream);
						byte[]	chunk = reader.ReadBytes(uploadChunkSize);
						// Only the first chunk is flagged, and the flag is cleared after that
						// chunk has been sent. Every later call appends through the same pointer.
						// An empty stream sends no chunk at all.
						uploadBodySqlCommand.Parameters["@isFirstChunk"].Value = 1;
						while (chunk.Length > 0)
						{
							uploadBodySqlCommand.Parameters["@data"].Value = chunk;
							uploadBodySqlCommand.ExecuteNonQuery();
							chunk = reader.ReadBytes(uploadChunkSize);
							uploadBodySqlCommand.Parameters["@isFirstChunk"].Value = 0;
						}
						chunk = null;
						pointer = null;
					}
					else
					{
						Trace.WriteLine("(MsSql) AddEmailBody() [" + messageId + "] - Email has no body.",
							"EmailMessageGateway");
					}
				}
				else
				{
					Trace.WriteLine("(MsSql) AddEmailBody() [" + messageId +
						"] - Email body will not be uploaded due to restrictions set in configuration settings.",
						"EmailMessageGateway");
				}
			}
			finally
			{
				if (reader != null)
				{
					// Closing the BinaryReader also closes the caller's bodyStream.
					reader.Close();
					reader = null;
				}
			}

			// The only return value is true. Failures surface as exceptions from the commands.
			return true;
		}

		/// <summary>
		/// Returns the specified part of the email body.
		/// </summary>
		/// <param name="id">Identifier of the email message this body belongs to.</param>
		/// <param name="offset">Offset from where the part must be read.</param>
		/// <param name="size">Size in bytes of the part that must be read. 
		/// If 0 is provied, the entire body is returned.</param>
		/// <param name="tokens">Contains the list of email addresses the requestor is allowed to see messages for.
		/// Only used when <paramref name="fullAccess"/> is set to false.</param>
		/// <param name="fullAccess">Determines whether the user has full access to the email system instance
		/// or not. If a user has full access will be able to see all emails, otherwise the user will
		/// have access to only those contacts listed in <paramref name="tokens"/> parameter.</param>
		/// <param name="body">Additional information about the stream that has been returned, mostly
		/// with intent to tell the caller whether to interpret the stream content as text or binary. If
		/// body type is text but the size of the text returned is not the same as the total stream length,
		/// the <it>body</it> will be set to <c>null</c>.</param>
		/// <returns>Byte array containing the body part.</returns>
		public byte[] GetBodyStream(int id, int offset, ref int size, AdaToken[] tokens,
			bool fullAccess, out Store.Dal.Elements.Email.Body body)
		{
			Trace.WriteLine("(MsSql) GetBodyStream id: " + id, "EmailMessageGateway");

			PrepareBrowseCommands(fullAccess);

			Stream	stream = null;
			body = null;
			byte[] buffer;
			
			try
			{
				object pointer = null;
				int length = 0;

				browseBodySqlCommand.Parameters["@id"].Value = id;
				if (fullAccess)
				{
					browseBodySqlCommand.Parameters["@hash"].Value = (long)tokens[0];
				}
				else
				{
					// Without full access, all tokens are sent as one hash list of up to 7000
					// characters.
					browseBodySqlCommand.Parameters["@hashList"].Value =
						Utils.TokensToHashList(tokens);
				}
				using (SqlDataReader reader = browseBodySqlCommand.ExecuteReader(CommandBehavior.SingleRow))
				{
					if (reader.Read()) // Should always be true
					{
						body = new Store.Dal.Elements.Email.Body(reader.GetString(reader.GetOrdinal("textType")), "");
						if (!reader.IsDBNull(reader.GetOrdinal("charSet")))
						{
							body.Charset = reader.GetString(reader.GetOrdinal("charSet"));
						}
						// Output parameters of a SqlCommand are only filled in once its data
						// reader is closed, so the reader must be closed before @pointer and
						// @length are read.
						reader.Close();
						pointer = browseBodySqlCommand.Parameters["@pointer"].Value;
						// A NULL length is treated as an empty body.
						length = (browseBodySqlCommand.Parameters["@length"].Value == DBNull.Value ?
							0 : (int)browseBodySqlCommand.Parameters["@length"].Value);

						Trace.WriteLine("(MsSql) GetBodyStream. Body located, type=" 
							+ body.Type + ", length=" + length,
							"EmailMessageGateway");

						// A stored length of 1 with a charset may hold a single 0 byte instead of
						// real content. Reading that byte tells an empty body apart from a
						// one-byte body.
						if (length == 1 && body.Charset.CompareTo("") != 0)
						{
							// This might be an empty character set (not well formatted stream)
							// In this case we need to check to be sure the stream is really empty
							Stream testStream = ReadBody(id, tokens, fullAccess, pointer, length);
							try
							{
								// Empty stream will return 0 in this case
								int b = testStream.ReadByte();
								if (b == 0)
								{
									length = 0; // Empty stream, make it zero length and continue
									// Clearing size as well makes the empty body take the
									// blind-return branch below, which returns an empty array with
									// size 0.
									size = 0;
								}
							}
							finally
							{
								if (testStream != null)
								{
									testStream.Dispose();
								}
							}
						}

						// With no size requested, a body longer than blindReturnSize comes back as
						// an empty array with size set to the total length, so the caller can ask
						// again in parts. With the default of 5120, size 0 and length 8000 return
						// 0 bytes and size 8000, while length 3000 returns the whole body. A zero
						// length always returns an empty array with size 0.
						if ((size == 0 && length > blindReturnSize) || length == 0)
						{
							// If the request has been submitted without requested size
							// of the return stream, it is a very bad practice to return
							// the the whole stream. We'll return just empty stream
							// and the total stream size.
							size = length;
							Trace.WriteLine("(MsSql) GetBodyStream. Total stream length in back end: " + length,
								"EmailMessageGateway");
							return new byte[0];
						}

						stream = ReadBody(id, tokens, fullAccess, pointer, length);
						Trace.WriteLine("(MsSql) GetBodyStream. Stream is ready", 
							"EmailMessageGateway");
						// A read that does not start at offset 0 returns no body description, so
						// body is null.
						if (offset != 0)
						{
							// If blind return is anabled it is possible that the size of the stream
							// was zero in the first place, which means it does not matter whether the
							// information has been read correctly. Just clear the body in this case.
							body = null;
						}
						
						// A size of 0 means the whole body; this is reached only when the body
						// fits within blindReturnSize.
						if (size == 0)
						{
							size = length;
						}
						buffer = new byte[size];
						stream.Position = offset;
						// A single Read is trusted to fill the buffer. A short read is trimmed to
						// the bytes received. On both return paths size is reset to the total body
						// length, not the count returned. For example, length 10000, offset 9000
						// and size 2000 return 1000 bytes with size set to 10000.
						int read = stream.Read(buffer, 0, size);
						stream.Close();
						stream.Dispose();
						if (read != size)
						{
							byte[] result = new byte[read];
							Array.Copy(buffer, result, read);
							size = length;
							return result;
						}
						size = (int)length;
						return buffer;
					}
					else
					{
						Trace.WriteLine("(MsSql) GetBodyStream. Body not found", 
							"EmailMessageGateway");
						// A missing or unauthorised body returns null with a default Body. This
						// differs from an empty body, which keeps the Body read from the row.
						body = new Store.Dal.Elements.Email.Body();
						return null;
					}
				}
			}
			finally
			{
				if (stream != null) 
				{
					stream.Close();
				}
			}
		}
		/// <summary>
		/// Browses the specified part of the email body.
		/// </summary>
		/// <param name="id">Identifier of the email message this body belongs to.</param>
		/// <param name="tokens">Contains the list of email addresses the requestor is allowed to see messages for.
		/// Only used when fullAccess is set to false.</param>
		/// <param name="fullAccess">Determines whether the user has full access to the email system instance
		/// or not. If a user has full access will be able to see all emails, otherwise the user will
		/// have access to only those contacts listed in tokens parameter.</param>
		/// <param name="body">Additional information about the stream that has been returned, mostly
		/// with intent to tell the caller whether to interpret the stream content as text or binary. If
		/// body type is text but the size of the text returned is not the same as the total stream length,
		/// the body will be set to null.</param>
		/// <returns>Stream containing the body part. The caller is obliged to close the stream in order
		/// to properly release all backend resources.</returns>
		public Stream GetBodyStream(int id, AdaToken[] tokens, bool fullAccess, out Store.Dal.Elements.Email.Body body)
		{
			Trace.WriteLine("(MsSql) GetBodyStream id: " + id, "EmailMessageGateway");

			PrepareBrowseCommands(fullAccess);

			Stream stream;
			body = null;
			object pointer = null;
			int length = 0;

			browseBodySqlCommand.Parameters["@id"].Value = id;
			if (fullAccess)
			{
				browseBodySqlCommand.Parameters["@hash"].Value = (long)tokens[0];
			}
			else
			{
				browseBodySqlCommand.Parameters["@hashList"].Value =
					Utils.TokensToHashList(tokens);
			}
			using (SqlDataReader reader = browseBodySqlCommand.ExecuteReader(CommandBehavior.SingleRow))
			{
				if (reader.Read()) // Critical, should always be true
				{
					body = new Store.Dal.Elements.Email.Body(reader.GetString(reader.GetOrdinal("textType")), "");
					if (!reader.IsDBNull(reader.GetOrdinal("charSet")))
					{
						body.Charset = reader.GetString(reader.GetOrdinal("charSet"));
					}
					reader.Close();
					pointer = browseBodySqlCommand.Parameters["@pointer"].Value;
					length = (browseBodySqlCommand.Parameters["@length"].Value == DBNull.Value ?
						0 : (int)browseBodySqlCommand.Parameters["@length"].Value);

					Trace.WriteLine("(MsSql) GetBodyStream. Body located, type="
						+ body.Type + ", length=" + length,
						"EmailMessageGateway");

					if (length == 1 && body.Charset.CompareTo("") != 0)
					{
						// This might be an empty character set (not well formatted stream)
						// In this case we need to check to be sure the stream is really empty
						Stream testStream = ReadBody(id, tokens, fullAccess, pointer, length);
						try
						{
							// Empty stream will return 0 in this case
							int b = testStream.ReadByte();
							if (b == 0)
							{
								length = 0; // Empty stream, make it zero length and continue
							}
						}
						finally
						{
							if (testStream != null)
							{
								testStream.Dispose();
							}
						}
					}

					// An empty body returns null but keeps body set, while a missing body returns
					// null with a default Body.
					if (length == 0)
					{
						return null;
					}
					else
					{
						// The caller owns the returned stream and must close it to release the
						// read command's resources.
						stream = ReadBody(id, tokens, fullAccess, pointer, length);
						return stream;
					}
				}
				else
				{
					Trace.WriteLine("(MsSql) GetBodyStream. Body not found",
						"EmailMessageGateway");
					body = new Store.Dal.Elements.Email.Body();
					return null;
				}
			}
		}

		/// <summary>
		/// Releases managed and unmanaged resources.
		/// </summary>
		/// <param name="disposing"><c>True</c> if resources are release and the
		/// object is goint to be in unusable state, <c>False</c> if the object is
		/// being finalized only and the state of the object itself is not known by
		/// the callee.</param>
		protected virtual void Dispose(bool disposing)
		{
			// Cleanup
			if( disposing )
			{
				if (addBodySqlCommand != null)
				{
					addBodySqlCommand.Dispose();
				}

				if (browseBodySqlCommand != null)
				{
					browseBodySqlCommand.Dispose();
				}
			}
		}

		#region Useful functions

		/// <summary>
		/// Prepares internal SQL commands for archive operations.
		/// </summary>
		private void PrepareArchiveCommands(SqlTransaction transaction)
		{
			addBodySqlCommand = sqlConnection.CreateCommand();
			addBodySqlCommand.CommandText = "dbo.AddEmailBody";
			addBodySqlCommand.CommandType = CommandType.StoredProcedure;
			addBodySqlCommand.CommandTimeout = commandTimeout;

			addBodySqlCommand.Parameters.Add("@id", SqlDbType.Int);
			addBodySqlCommand.Parameters.Add("@textType", SqlDbType.VarChar, 4);
			addBodySqlCommand.Parameters.Add("@charSet", SqlDbType.VarChar, 50);
			addBodySqlCommand.Parameters.Add("@pointer", SqlDbType.Binary, 16);
			addBodySqlCommand.Parameters["@pointer"].Direction = ParameterDirection.Output;

			uploadBodySqlCommand = sqlConnection.CreateCommand();
			uploadBodySqlCommand.CommandText = "dbo.UploadEmailBody";
			uploadBodySqlCommand.CommandType = CommandType.StoredProcedure;
			uploadBodySqlCommand.CommandTimeout = commandTimeout;
			uploadBodySqlCommand.Parameters.Add("@pointer", SqlDbType.Binary, 16);
			uploadBodySqlCommand.Parameters.Add("@isFirstChunk", SqlDbType.Bit);
			uploadBodySqlCommand.Parameters.Add("@data", SqlDbType.Image);

			if (transaction != null)
			{
				addBodySqlCommand.Transaction = transaction;
				uploadBodySqlCommand.Transaction = transaction;
			}
		}

		/// <summary>
		/// Initializes internal SQL commands needed for work.
		/// </summary>
		private void PrepareBrowseCommands(bool fullAccess)
		{
			// The commands are built once and then reused. A call with a different fullAccess
			// value rebuilds them with the matching procedure and hash parameter.
			if (sqlConnection != null && (browseBodySqlCommand == null ||
				browseBodySqlCommand.Parameters.Contains("@hash") != fullAccess))
			{
				browseBodySqlCommand = sqlConnection.CreateCommand();
				if (fullAccess)
				{
					browseBodySqlCommand.CommandText = "dbo.BrowseEmailBodyFA";
					browseBodySqlCommand.Parameters.Add("@hash", SqlDbType.BigInt);
				}
				else
				{
					browseBodySqlCommand.CommandText = "dbo.BrowseEmailBody";
					browseBodySqlCommand.Parameters.Add("@hashList", SqlDbType.VarChar, 7000);
				}
				browseBodySqlCommand.CommandType = CommandType.StoredProcedure;
				browseBodySqlCommand.CommandTimeout = commandTimeout;
				browseBodySqlCommand.Parameters.Add("@id", SqlDbType.Int);
				browseBodySqlCommand.Parameters.Add("@pointer", SqlDbType.Binary, 16);
				browseBodySqlCommand.Parameters["@pointer"].Direction = ParameterDirection.Output;
				browseBodySqlCommand.Parameters.Add("@length", SqlDbType.Int);
				browseBodySqlCommand.Parameters["@length"].Direction = ParameterDirection.Output;
			}

			if (sqlReadConnection != null && (readBodySqlCommand == null ||
				readBodySqlCommand.Parameters.Contains("@hash") != fullAccess))
			{
				readBodySqlCommand = sqlReadConnection.CreateCommand();
				if (fullAccess)
				{
					readBodySqlCommand.CommandText = "dbo.ReadEmailBodyFA";
					readBodySqlCommand.Parameters.Add("@hash", SqlDbType.BigInt);
				}
				else
				{
					readBodySqlCommand.CommandText = "dbo.ReadEmailBody";
					readBodySqlCommand.Parameters.Add("@hashList", SqlDbType.VarChar, 0);
				}
				readBodySqlCommand.CommandType = CommandType.StoredProcedure;
				readBodySqlCommand.CommandTimeout = commandTimeout;
				readBodySqlCommand.Parameters.Add("@id", SqlDbType.Int);
			}
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Frees the memory used by this object.
		/// </summary>
		public void Dispose()
		{
			if( !this.disposed )
			{
				// Call the protected Dispose(bool) method.
				Dispose(true);
				// Tell the garbage collector not to call the finalize method
				// since everything has been done.
				GC.SuppressFinalize(this);
			}
		}
		#endregion
	}
}
