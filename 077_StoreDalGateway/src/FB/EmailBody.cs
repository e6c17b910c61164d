using System;
using System.IO;
using System.Data.Common;
using System.Configuration;
using System.Diagnostics;

using FirebirdSql.Data.FirebirdClient;
using System.Security.AccessControl;
using Store.Dal.Elements;
using BradaTro.Ada.Security;

using Email = Store.Dal.Elements.Email;

namespace Store.Dal.Gateway.FB
{
	/// <summary>
	/// Handles the persistence of EmailBody into an Firebird database.
	/// </summary>
	public class EmailBody:IDisposable
	{
		/// <summary>
		/// The connection belongs to the caller. The parameterless constructor leaves it null, and
		/// then no commands can be built.
		/// </summary>
		FbConnection sqlConnection;
		FbCommand addBodyCommand;
		FbCommand browseBodyCommand;
		int commandTimeout;
		int blindReturnSize;
		long bodyUploadLimit;

		#region Constructors
		/// <summary>
		/// Default constructor for an EmailBody object
		/// </summary>
		public EmailBody()
		{
			sqlConnection = null;
		}

		/// <summary>
		/// Constructor for an EmailBody object
		/// </summary>
		/// <param name="connection"></param>
		public EmailBody(FbConnection connection)
		{
			// A missing, non-numeric, zero or negative CommandTimeout falls back to 120 seconds.
			int cmdTimeout	= 0;
			int.TryParse(ConfigurationManager.AppSettings["CommandTimeout"], out cmdTimeout);
			if(cmdTimeout <= 0) cmdTimeout = 120;
			Init(connection, cmdTimeout);
		}

		/// <summary>
		/// Constructor for an EmailBody object
		/// </summary>
		/// <param name="connection"></param>
		/// <param name="commandTimeout"></param>
		public EmailBody(FbConnection connection, int commandTimeout)
		{
			Init(connection, commandTimeout);
		}
		#endregion

		#region Methods

		/// <summary>
		/// Init an EmailBody object
		/// </summary>
		/// <param name="connection"></param>
		/// <param name="commandTimeout"></param>
		private void Init(FbConnection connection, int commandTimeout)
		{
			this.sqlConnection		= connection;
			this.commandTimeout		= commandTimeout;
			// bodyUploadLimit uses 0 for no limit, -1 for never upload, and any other value as a
			// maximum in bytes.
			bool bodyUploadConfig = false;
			// Set store body files against db
			if(bool.TryParse(ConfigurationManager.AppSettings["BodyUpload"], out bodyUploadConfig))
			{
				// A BodyUpload of "true" uploads every body and "false" uploads none.
				if(bodyUploadConfig == true)
					bodyUploadLimit = 0;
				else
					bodyUploadLimit = -1;
			}
			else
			{
				// A missing or non-boolean BodyUpload means no limit unless it parses as a number
				// of megabytes.
				bodyUploadLimit = 0;
				double bodyUploadDbLimitMB;
				if(double.TryParse(ConfigurationManager.AppSettings["BodyUpload"], out bodyUploadDbLimitMB))
				{
					// For example, 2.5 MB becomes 2.5 * 1024 * 1024 = 2621440 bytes.
					// Convert.ToInt64 rounds to the nearest whole number.
					bodyUploadLimit = Convert.ToInt64(bodyUploadDbLimitMB * 1024 * 1024);
				}
				// Negative megabyte values are raised to 0, which means no limit, so this path
				// never yields -1.
				if(bodyUploadLimit < 0) bodyUploadLimit = 0;
			}

			// Get the body bytes size to return to the client even if full body access
			if(!int.TryParse(ConfigurationManager.AppSettings["BlindReturnSize"], out blindReturnSize))
				blindReturnSize = 5120;

			// BlindReturnSize is in bytes. A missing, unparsable, zero or negative value becomes
			// 5120.
			if(blindReturnSize <= 0) blindReturnSize =  5120;
		}

		/// <summary>
		/// Destructor for an EmailBody object
		/// </summary>
		~EmailBody()
		{
			Dispose(false);
		}

		/// <summary>
		/// Determines if this message should be uploaded according to configuration settings
		/// </summary>
		/// <param name="size"></param>
		/// <returns></returns>
		private bool ShouldUploadBody(long size)
		{
			if(bodyUploadLimit == 0)
				return true;
			if(bodyUploadLimit == -1)
				return false;
			// The limit is inclusive, so a body exactly at the limit is still uploaded.
			return (size <= bodyUploadLimit);
		}

		/// <summary>
		/// Ensures the addBodyCommand is ready to spin
		/// </summary>
		/// <returns></returns>
		private FbCommand PrepareAddBody()
		{
			// Without a connection this returns null, so AddBody needs an instance built with a
			// connection.
			if(sqlConnection != null && addBodyCommand == null)
			{
				addBodyCommand = sqlConnection.CreateCommand();
				addBodyCommand.CommandText = "ADDEMAILBODY";
				addBodyCommand.CommandType = System.Data.CommandType.StoredProcedure;
				addBodyCommand.CommandTimeout = commandTimeout;
				addBodyCommand.Parameters.Add("@ID", FbDbType.Integer);
				addBodyCommand.Parameters.Add("@TEXTTYPE", FbDbType.VarChar, 4);
				addBodyCommand.Parameters.Add("@CHARSET", FbDbType.VarChar, 50);
				addBodyCommand.Parameters.Add("@DATA", FbDbType.Binary);
			}

			return addBodyCommand;
		}

		/// <summary>
		/// Ensures the browseBodyCommand is ready to spin
		/// </summary>
		/// <returns></returns>
		private FbCommand PrepareBrowseBody(bool fullAccess)
		{
			// The two procedures take different parameters (@HASH and @HASHLIST), so the command
			// is rebuilt whenever the requested access mode differs from the cached one.
			if((sqlConnection != null && browseBodyCommand == null) || 
				(browseBodyCommand.CommandText.CompareTo("BROWSEEMAILBODYFA") != 0 && fullAccess == true) ||
				(browseBodyCommand.CommandText.CompareTo("BROWSEEMAILBODY") != 0 && fullAccess == false))
			{
				this.browseBodyCommand = sqlConnection.CreateCommand();
				if(fullAccess == true)
				{
					browseBodyCommand.CommandText = "BROWSEEMAILBODYFA";
					// Full access sends a single token value.
					browseBodyCommand.Parameters.Add("@HASH", FbDbType.BigInt, 0);
				}
				else
				{
					browseBodyCommand.CommandText = "BROWSEEMAILBODY";
					// A restricted read sends all tokens as one list, cut to this 7000-character
					// size before it is sent.
					browseBodyCommand.Parameters.Add("@HASHLIST", FbDbType.VarChar, 7000);
				}
				browseBodyCommand.CommandType = System.Data.CommandType.StoredProcedure;
				browseBodyCommand.CommandTimeout = commandTimeout;
				browseBodyCommand.Parameters.Add("@ID", FbDbType.Integer);
			}

			return browseBodyCommand;
		}

		/// <summary>
		/// Dispose function to released unmanaged resources
		/// </summary>
		/// <param name="disposing"></param>
		protected virtual void Dispose(bool disposing)
		{
			if(disposing)
			{
				if(addBodyCommand != null)
					addBodyCommand.Dispose();
				if(browseBodyCommand != null)
					browseBodyCommand.Dispose();
			}
		}

		/// <summary>
		/// Adds a message body
		/// </summary>
		/// <param name="messageId"></param>
		/// <param name="charset"></param>
		/// <param name="type"></param>
		/// <param name="bodyStream"></param>
		/// <param name="transaction"></param>
		public void AddBody(int messageId , string charset, Email.BodyType type, Stream bodyStream, FbTransaction transaction)
		{
			FbCommand cmd = PrepareAddBody();
			if(transaction != null)
				cmd.Transaction = transaction;

			cmd.Parameters["@ID"].Value = messageId;
			// Html maps to ".htm" and Text to ".txt". Any other type is stored as an empty string,
			// and all values fit @TEXTTYPE's 4 characters.
			string bodyType = null;
			switch(type)
			{
				case Email.BodyType.Html:
					bodyType = ".htm";
					break;
				case Email.BodyType.Txt:
					bodyType = ".txt";
					break;
				default:
					bodyType = "";
					break;
			}
			cmd.Parameters["@TEXTTYPE"].Value	= bodyType;
			cmd.Parameters["@CHARSET"].Value	= charset;

			// Honour the BodyUpload settings for this message
			cmd.Parameters["@DATA"].Value		= new byte[0];
			// @DATA starts as an empty array, so a row with type and charset is still written when
			// there is no body or the body is over the limit.
			if(bodyStream == null)
			{
				Trace.WriteLine("(FB) AddEmailBody() [" + messageId + "] - Email has no body.", "EmailMessageGateway");
			}
			else
				if(ShouldUploadBody(bodyStream.Length) == true)
				{
					// The whole body is loaded into memory, so the stream must report its Length.
					// Resetting Position stores a stream from the start even if it was already
					// read.
					byte[] tempByteAttachment		= new byte[bodyStream.Length];
					bodyStream.Position				= 0;
					bodyStream.Read(tempByteAttachment, 0, tempByteAttachment.Length);
					cmd.Parameters["@DATA"].Value	= tempByteAttachment;
				}
				else
					Trace.WriteLine("(FB) AddEmailBody() [" + messageId + "] - Email body will not be uploaded due to restrictions set in configuration settings.", "EmailMessageGateway");

			cmd.ExecuteNonQuery();
		}

		/// <summary>
		/// Get the body stream and size of an email
		/// </summary>
		/// <param name="id">The id of the message</param>
		/// <param name="offset">The number of bytes to skip when retrieving the body</param>
		/// <param name="size">The number of bytes to return. 0 will return the whole body</param>
		/// <param name="tokens">An array of Ada authentication tokens</param>
		/// <param name="fullAccess">Indicates if principal has full access to the body</param>
		/// <param name="body">A partially filled body object without the actual body contents</param>
		/// <returns>The bytes of the message part, null if no message part was found</returns>
		public byte[] GetBodyStream(int id, int offset, ref int size, AdaToken[] tokens, bool fullAccess, out Email.Body body)
		{
			Trace.WriteLine("(FB) GetBodyStream id: " + id, "EmailMessageGateway");
			FbCommand cmd		= PrepareBrowseBody(fullAccess);
			body = null;
			byte[] bytes = new byte[0];
			int bodySize;

			cmd.Parameters["@ID"].Value = id;
			// Full access reads only tokens[0], so tokens must hold at least one element.
			if((bool)fullAccess == true)
				cmd.Parameters["@HASH"].Value = (long)tokens[0];
			else
				cmd.Parameters["@HASHLIST"].Value = Globals.Truncate(Utils.TokensToHashList(tokens), cmd.Parameters["@HASHLIST"].Size);

			using(FbDataReader dataReader = cmd.ExecuteReader(System.Data.CommandBehavior.SingleRow))
			{
				if(dataReader.Read())
				{
					body			= new Email.Body(dataReader.GetString(dataReader.GetOrdinal("TEXTTYPE")), "");
					if(!dataReader.IsDBNull(dataReader.GetOrdinal("CHARSET")))
						body.Charset	= dataReader.GetString(dataReader.GetOrdinal("CHARSET"));
					// Get the size of the message
					bodySize				= dataReader.GetInt32(dataReader.GetOrdinal("LENGTH"));
					// The content is left out when the body is empty, or when the whole body is
					// asked for (size 0, offset 0) and it exceeds BlindReturnSize. For example, an
					// 8000-byte body with a 5120 limit returns an empty array and sets size to
					// 8000.
					if (bodySize == 0 || (size == 0 && (long)bodySize > blindReturnSize && offset == 0))
					{
						size	= bodySize;
						bytes	= new byte[0];
					}
					else
					{
						if(dataReader.IsDBNull(dataReader.GetOrdinal("BODY")))
							bytes = null;
						else
						{
							if(size == 0)
								size = bodySize;
							// If size is 0 with a non-zero offset, bodySize bytes are requested
							// from that offset. Reading past the end gives a shorter result, so
							// the buffer is trimmed: offset 7000 and size 2000 on an 8000-byte
							// body returns 1000 bytes.
							bytes = new byte[size];
							int returned = (int)dataReader.GetBytes(dataReader.GetOrdinal("BODY"),  offset, bytes, 0, size);
							if(returned < size)
							{
								byte[] tempBytes = new byte[returned];
								Array.Copy(bytes, tempBytes, returned);
								bytes = tempBytes;
							}
						}
					}
					// On return, size always holds the full body length rather than the number of
					// bytes returned.
					size = bodySize;
					return bytes;
				}
				else
				{
					Trace.WriteLine("(FB) GetBodyStream. Body not found", "EmailMessageGateway");
					// When no row is found, the caller gets an empty Body and a null result.
					body= new Email.Body();
				}
				return null;
			}
		}

		/// <summary>
		/// Get the body stream of an email
		/// </summary>
		/// <param name="id">The id of the message</param>
		/// <param name="tokens">An array of Ada authentication tokes</param>
		/// <param name="fullAccess">Indicates if principle has full access to the body</param>
		/// <param name="body">A partially filled body object without the actual body contents</param>
		/// <returns>The bytes of the attachment, null if no attachment was found</returns>
		public Stream GetBodyStream(int id, AdaToken[] tokens, bool fullAccess, out Email.Body body)
		{
			Trace.WriteLine("(FB) GetBodyStream id: " + id, "EmailMessageGateway");
			FbCommand cmd	= PrepareBrowseBody(fullAccess);
			// Temporary body files are written under the TempPath setting.
			string tempPath	= ConfigurationManager.AppSettings["TempPath"];
			FileStream tempFile	= null;
			int bodySize		= 0;
			body = null;

			cmd.Parameters["@ID"].Value = id;
			if(fullAccess == true)
				cmd.Parameters["@HASH"].Value = (long)tokens[0];
			else
				cmd.Parameters["@HASHLIST"].Value = Globals.Truncate(Utils.TokensToHashList(tokens), cmd.Parameters["@HASHLIST"].Size);

			using(FbDataReader dataReader = cmd.ExecuteReader(System.Data.CommandBehavior.SingleRow))
			{
				if(dataReader.Read())
				{
					byte[] data;
					body			= new Email.Body(dataReader.GetString(dataReader.GetOrdinal("TEXTTYPE")), "");
					if(!dataReader.IsDBNull(dataReader.GetOrdinal("CHARSET")))
						body.Charset	= dataReader.GetString(dataReader.GetOrdinal("CHARSET"));
					// Get the size of the message
					bodySize				= dataReader.GetInt32(dataReader.GetOrdinal("LENGTH"));
					if(!dataReader.IsDBNull(dataReader.GetOrdinal("BODY")))
					{
						// The whole body, of LENGTH bytes, is read into memory before it is
						// written out.
						data = new byte[bodySize];
						dataReader.GetBytes(dataReader.GetOrdinal("BODY"), 0, data, 0, bodySize);
						// A GUID makes the name unique and CreateNew refuses to overwrite.
						// DeleteOnClose removes the file once the stream is closed, so the caller
						// owns and must dispose the returned stream.
						tempFile	= new FileStream(Path.Combine(tempPath, Guid.NewGuid() + " - " + id + "_fb.body"), FileMode.CreateNew, FileSystemRights.FullControl, FileShare.None, 8, FileOptions.DeleteOnClose);
						tempFile.Write(data, 0, data.Length);
						tempFile.Flush();
						// The stream is returned positioned at its end, so callers must seek to 0
						// before reading.
						return tempFile;
					}
					return null;
				}
				else
				{
					Trace.WriteLine("(FB) GetBodyStream. Body not found", "EmailMessageGateway");
					// When no row is found, the caller gets an empty Body and a null stream.
					body			= new Email.Body();
					return null;
				}
			}
		}

		public void Dispose()
		{
			if (!disposed)
			{
				Dispose(true);
				GC.SuppressFinalize(this);
			}
		}
		#endregion

		#region Fields

		private bool disposed;

		#endregion
	}
}
