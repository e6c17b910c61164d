/*
 * Reads and writes e-mail message source data through Firebird stored procedures. Each instance
 * caches one insert command and one browse command on its connection and reuses them across calls.
 * AddEmailSource fills the insert command either with a signature only or with the full contents
 * of a stream, and runs it inside the caller's transaction when one is given. Both GetSourceStream
 * overloads run the browse procedure for a message id, filtered either by one token hash or by a
 * hash list built from the tokens, and read a single row of compression flag, signature, length
 * and data. One overload returns a byte range and reports the total length through its ref size.
 * The other copies the data, gunzipped if asked, into a temporary file that deletes itself on
 * close.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.Security;
using System.Security.AccessControl;
using System.Security.Principal;

using FirebirdSql.Data.FirebirdClient;

using BradaTro.Ada.Security;

using Store.Dal.Elements.Email;
using Store.Exceptions;

namespace Store.Dal.Gateway.FB
{
    /// <summary>
    /// Class that actes as GATEWAY for Source, from Firebird Data Source
    /// </summary>
    public class EmailSource : IDisposable
    {
        /// <summary>
        /// Database connection
        /// </summary>
        private FbConnection sqlConnection;

        /// <summary>
        /// Command for the add operation
        /// </summary>
        private FbCommand addSourceCommand;

        /// <summary>
        /// Command for the browse operation
        /// </summary>
        private FbCommand browseSourceCommand;

        /// <summary>
        /// Command thread timeout
        /// </summary>
        private int commandTimeout;

        /// <summary>
        /// If the resources were released
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="EmailSource"/>
        /// class without a DB connection
        /// </summary>
        public EmailSource()
        {
            // No connection or timeout is set here, so commandTimeout keeps its default of 0.
            this.sqlConnection = null;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EmailSource"/>
        /// class with a DB connection
        /// </summary>
        /// <param name="connection">Database connection</param>
        /// <remarks>
        /// The command trhead timeout is validate from the configuration file
        /// and if it is invalid fixed to 2 minutes
        /// </remarks>
        public EmailSource(FbConnection connection)
        {
            // TryParse leaves 0 when the setting is missing or not a number, so "30" gives 30
            // seconds, while "abc", "0" or "-5" all fall back to 120.
            int commandTimeout = 0;

            Int32.TryParse(ConfigurationManager.AppSettings["CommandTimeout"], 
                            out commandTimeout);
			
            if (commandTimeout <= 0) commandTimeout = 120;

            this.Init(connection, commandTimeout);
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="EmailSource"/>
        /// class with a DB connection and a thread timeout
        /// </summary>
        /// <param name="connection">Database connection</param>
        /// <param name="commandTimeout">Thread timeout</param>
        public EmailSource(FbConnection connection, int commandTimeout)
        {
            this.Init(connection, commandTimeout);
        }

        /// <summary>
        /// Variable initializer
        /// </summary>
        /// <param name="connection">Database connection</param>
        private void Init(FbConnection connection, int commandTimeout)
        {            
            // The connection is stored as given; nothing in this class opens or closes it.
            this.sqlConnection = connection;            
            this.commandTimeout = commandTimeout;
        }

        /// <summary>
        /// Class destructor
        /// </summary>
        ~EmailSource() 
        {           
            // Passing false means the cached commands are not touched during finalization.
            this.Dispose(false);            
        }

        /// <summary>
        /// Returns a FbCommand object for Message Add operation
        /// </summary>
        /// <returns>FbCommand</returns>
        private FbCommand PrepareAddSource()
        {          
            // Built once per instance and reused; later calls only overwrite the parameter values,
            // so these names and types must match the procedure.
            if (this.addSourceCommand == null)
            {
                this.addSourceCommand = sqlConnection.CreateCommand();
                this.addSourceCommand.CommandText = "ADDEMAILSOURCE";
                this.addSourceCommand.CommandType = CommandType.StoredProcedure;
                this.addSourceCommand.CommandTimeout = this.commandTimeout;
                this.addSourceCommand.Parameters.Add("@ID", FbDbType.Integer);
                // Holds the single '1' or '0' flag written by AddEmailSource.
                this.addSourceCommand.Parameters.Add(
                    "@COMPRESSED", FbDbType.Char, 1);
                // The stream overload of AddEmailSource truncates the signature to this 8000 size.
                this.addSourceCommand.Parameters.Add(
                    "@SIGNATURE", FbDbType.VarChar, 8000);                                
                // Filled with the buffered stream bytes, or DBNull for the signature-only
                // overload.
                this.addSourceCommand.Parameters.Add("@DATA", FbDbType.Binary);                
                              
            }
            
            return this.addSourceCommand;
        }

        /// <summary>
        /// Returns a FbCommand object for Message Browse operation - for a user
        /// </summary>
        /// <returns>FbCommand</returns>
        private FbCommand PrepareBrowseSource(bool fullAccess)
        {            
            // A new command is built on the first call, or when the cached one was made for the
            // other access mode. For example, a call with fullAccess true after one with false
            // finds "BrowseEmailSource", which differs from "BROWSEEMAILSOURCEFA", so the command
            // is replaced with one carrying @HASH instead of @HASHLIST.
            if ((this.browseSourceCommand == null ) && 
                (this.sqlConnection != null ) || 
                (this.browseSourceCommand.CommandText.CompareTo("BROWSEEMAILSOURCEFA") != 0 &&
                fullAccess == true) ||
                (this.browseSourceCommand.CommandText.CompareTo("BrowseEmailSource") != 0 &&
                fullAccess == false)) 
            {  
                
                // The replaced command is released here because the field is overwritten on the
                // next line.
                if (this.browseSourceCommand != null) this.browseSourceCommand.Dispose();
                this.browseSourceCommand = sqlConnection.CreateCommand();
                
                if (fullAccess)
                {
                    // Full access filters by a single hash value.
                    this.browseSourceCommand.CommandText = "BROWSEEMAILSOURCEFA";                
                    this.browseSourceCommand.Parameters.Add(
                        "@HASH", FbDbType.BigInt, 0);
                }
                else
                {
                    // Restricted access filters by a list of hashes of up to 7000 characters.
                    this.browseSourceCommand.CommandText = "BrowseEmailSource";                    
                    this.browseSourceCommand.Parameters.Add(
                        "@HASHLIST", 
                        FbDbType.VarChar,
                        7000);
                }

                this.browseSourceCommand.CommandType = CommandType.StoredProcedure;
                this.browseSourceCommand.CommandTimeout = this.commandTimeout;
                // @ID is added in both modes, after the mode-specific filter parameter.
                this.browseSourceCommand.Parameters.Add("@ID", FbDbType.Integer, 0);                               
            }
            
            return this.browseSourceCommand;            
        }
        
        /// <summary>
        /// Class resource releaser
        /// </summary>
        /// <param name="disposing">Explicity releasing</param>
        protected virtual void Dispose(bool disposing)
        {
            // Only explicit disposal releases the cached insert command.
            if (disposing)
            {                
                if (this.addSourceCommand != null) this.addSourceCommand.Dispose();
            }
        }

        /// <summary>
        /// Add an entity related with Source entity and the email message
        /// </summary>
        /// <param name="messageId">The message id the Source is related</param>
        /// <param name="compressed">If bytes were compressed</param>
        /// <param name="signature">Signature of the source</param>
        /// <param name="transaction">The executor transaction</param>
        public void AddEmailSource(int messageId, 
                    bool compressed, 
                    string signature, 
                    FbTransaction transaction)
        {           
            // The cached command still holds values from any earlier call until they are
            // overwritten below.
            FbCommand currentAddCmd = this.PrepareAddSource();
            
			// With a null transaction, the command keeps whatever Transaction an earlier call set
			// on it.
			if (transaction != null)
			{
				currentAddCmd.Transaction = transaction;
			}
            
			currentAddCmd.Parameters["@ID"].Value = messageId;
			currentAddCmd.Parameters["@COMPRESSED"].Value =
				(compressed ? '1' : '0');
			currentAddCmd.Parameters["@SIGNATURE"].Value = signature;
			// DATA is set to null explicitly so that bytes from an earlier stream call do not
			// carry over.
			currentAddCmd.Parameters["@DATA"].Value = DBNull.Value;
			            
			currentAddCmd.ExecuteNonQuery();            
            return;	
            
        }

        /// <summary>
        /// Add an entity related with Source entity and the email message
        /// </summary>
        /// <param name="messageId">The message id the Source is related</param>
        /// <param name="sourceStream">A stream with the source content</param>
        /// <param name="compressed">If bytes were compressed</param>
        /// <param name="transaction">The executor transaction</param>
        public void AddEmailSource(int messageId, 
                    Stream sourceStream, 
                    bool compressed, 
                    string signature,
                    FbTransaction transaction)
        {           
            FbCommand currentAddCmd = this.PrepareAddSource();

			if (transaction != null)
            {
				currentAddCmd.Transaction = transaction;
			}
            
			currentAddCmd.Parameters["@ID"].Value = messageId;
			currentAddCmd.Parameters["@COMPRESSED"].Value = 
                (compressed ? '1' : '0');          
			
			// The signature is cut to the 8000 size declared in PrepareAddSource.
			currentAddCmd.Parameters["@SIGNATURE"].Value = 
                Globals.Truncate(
                    signature, 
                    currentAddCmd.Parameters["@SIGNATURE"].Size);            
            
			// The whole stream is buffered in memory and sized from Length. The stream must
			// therefore be seekable, and Position is reset so reading starts at the beginning
			// whatever the caller left.
			byte[] streamByte = new byte[sourceStream.Length];
			sourceStream.Position = 0;
			sourceStream.Read(streamByte, 0, streamByte.Length);
			currentAddCmd.Parameters["@DATA"].Value = streamByte;
			
			currentAddCmd.ExecuteNonQuery();            
            
            return;       
        }
   
        /// <summary>
        /// Returns a byte range of the source data and replaces size with the total LENGTH. Offset
        /// 0 and size 0 is a probe: it returns null and only reports the length. For example,
        /// offset 100, size 50 and a stored length of 120 make GetBytes copy 20 bytes, so the array
        /// is trimmed to 20 and size becomes 120.
        /// </summary>
        public byte[] GetSourceStream(int id, 
									  int offset,
									  ref int size,											  
                                      AdaToken[] tokens,
									  bool fullAccess,                                       
                                      out Source source)
        {
            Trace.WriteLine(
                "(FB) GetSourceStream id: " + id,
                "EmailMessageGateway");

            // The command is prepared before any parameter is set, because preparing may replace
            // it with a new one.
            FbCommand currentBrowseCommand = PrepareBrowseSource(fullAccess);                        

            source = null;

			int totalLength = 0;
			byte[] retVal = new byte[0];

            currentBrowseCommand.Parameters["@ID"].Value = id;
            
            if (fullAccess)
            {
                // Full access uses only the first token, converted by its cast to long, so tokens
                // needs at least one element.
                currentBrowseCommand.Parameters["@HASH"].Value = 
                    (long)tokens[0];
            }
            else
            {
                // The hash list is built from all tokens and cut to the 7000-character parameter
                // size.
                currentBrowseCommand.Parameters["@HASHLIST"].Value = 
                    Globals.Truncate(
                        Utils.TokensToHashList(tokens),  
                        currentBrowseCommand.Parameters["@HASHLIST"].Size);
            }

            // SingleRow limits the read to at most one result row.
            using (FbDataReader reader = currentBrowseCommand.ExecuteReader(
                CommandBehavior.SingleRow))
            {
                if (reader.Read())
                {                   
                    source = new Source();
                    // A COMPRESSED value of "1" marks the data as compressed; any other value
                    // means it is not.
                    source.Compressed = 
                        reader.GetString(
                        reader.GetOrdinal("COMPRESSED")).CompareTo("1") == 0;
                                      
                    // A null signature column leaves Signature at its default.
                    if (!reader.IsDBNull(reader.GetOrdinal("SIGNATURE")))
                    {
                        source.Signature = 
                            reader.GetString(reader.GetOrdinal("SIGNATURE"));
                    }

					// LENGTH becomes the total that is reported back through size.
					totalLength = reader.GetInt32(reader.GetOrdinal("LENGTH"));

					                                        
                    // This is the probe case: no data is read, and only the metadata and length
                    // are returned.
                    if (size == 0 && offset == 0)
                    {
                        retVal = null;
                    }
                    else
                    {
                        // A row with null DATA still sets source, so callers can tell it apart
                        // from a missing row.
                        if (reader.IsDBNull(reader.GetOrdinal("DATA")))
                        {
                            retVal = null;                                                    
                        }
                        else
                        {
                            retVal = new byte[size];

                            // GetBytes copies at most size bytes of DATA, starting at offset.
                            int readSize = (int)reader.GetBytes(
                                reader.GetOrdinal("DATA"), 
                                offset, 
                                retVal, 
                                0, 
                                size);
                            
                            // A short read near the end of the data is trimmed so the array holds
                            // no trailing zeros.
                            if (readSize < size)
                            {
                                byte[] retValTemp = new byte[readSize];
                                Array.Copy(retVal, retValTemp, readSize);
                                retVal = retValTemp;
                            }
                        }
                    }
					
					// Every found row overwrites size with the total length, whatever range was
					// requested.
					size = totalLength;
					return retVal;
                }
                else
                {
                    Trace.WriteLine(
                    "(FB) GetSourceStream. Source not found. [" + id + "]",
                    "EmailMessageGateway");
                }
            }

            // When no row is found, source stays null, size is unchanged and null is returned.
            return null; 
        }

		/// <summary>
		/// Copies the whole DATA column into a temporary file under the TempPath setting and
		/// returns that file stream. The returned stream's position is left at the end of the
		/// written data. Null is returned when no row is found or DATA is null, and source is still
		/// set in the second case.
		/// </summary>
		public Stream GetSourceStream(int id,                           		      
									  AdaToken[] tokens,
									  bool fullAccess,
									  bool decompress,
									  out Source source)
        {
			Trace.WriteLine(
                "(FB) GetSourceStream id: " + id,
                "EmailMessageGateway");
			

			// The browse command is prepared for the access mode before its parameters are filled.
			FbCommand currentBrowseCommand = PrepareBrowseSource(fullAccess);
			string directory = (string)ConfigurationManager.
                        AppSettings["TempPath"];
			FileStream fs = null;
			int totalLength = 0;

			source = null;

			currentBrowseCommand.Parameters["@ID"].Value = id;
            if (fullAccess)
            {
                currentBrowseCommand.Parameters["@HASH"].Value = 
                    (long)tokens[0];
            }
            else
            {
                currentBrowseCommand.Parameters["@HASHLIST"].Value = 
                    Globals.Truncate(
                        Utils.TokensToHashList(tokens),  
                        currentBrowseCommand.Parameters["@HASHLIST"].Size);
            }
			
            using (FbDataReader reader = 
                       currentBrowseCommand.ExecuteReader(
                           CommandBehavior.SingleRow))
            {
                if (reader.Read())
                {                   
                    source = new Source();
                    source.Compressed = 
						reader.GetString(
							reader.GetOrdinal("COMPRESSED")).CompareTo("1") == 0;
                                      
                    if (!reader.IsDBNull(reader.GetOrdinal("SIGNATURE")))
                    {
                        source.Signature = 
                            reader.GetString(reader.GetOrdinal("SIGNATURE"));
                    }

					totalLength = reader.GetInt32(reader.GetOrdinal("LENGTH"));

					// The buffer is sized from LENGTH, so the whole value is read in one GetBytes
					// call.
					byte[] bytes = new byte[totalLength];
                                        
                    if (!reader.IsDBNull(reader.GetOrdinal("DATA")))
                    {
					
						reader.GetBytes(reader.GetOrdinal("DATA"), 0, 
										bytes, 0, totalLength);
					

						// Data is gunzipped only when the caller asks for it and the row is
						// flagged compressed; otherwise the stored bytes are written as they are.
						if ((decompress) && 
							(source.Compressed))
						{
							/*
							 * Stream with derecompressed data
							 */

							string path = Path.Combine(
								directory, 
								Guid.NewGuid().ToString() + " - " + 
								id + "_fb.source");

							// DeleteOnClose removes the file once the returned stream is closed. A
							// new Guid in the name keeps concurrent calls for the same id from
							// colliding.
							fs = new FileStream(path, FileMode.Create,
												FileAccess.ReadWrite, FileShare.None, 
												8, //Little file -> small buffer
												FileOptions.DeleteOnClose);        
						
							Trace.WriteLine(
								"(FB) GetSourceStream:Stream. decompress " +
								"required",								
								"EmailMessageGateway");

							MemoryStream ms = new MemoryStream(bytes);
							// Decompression reads from the in-memory copy of the stored bytes.
							GZipStream zip = new GZipStream(ms, 
									CompressionMode.Decompress);

							byte[] decomDataA = new byte[1024];
							int counter = 0;
							// The loop runs until Read returns 0; the last write of zero bytes has
							// no effect.
							do
							{
								counter = zip.Read(decomDataA, 0, decomDataA.Length);
								fs.Write(decomDataA, 0, counter);							
							} 
							while (counter > 0);

							decomDataA = null;
							fs.Flush();
							ms.Dispose();
							return fs;
						}
						else
						{
							/*
							 * Stream with the data as stored
							 */

							string path = Path.Combine(
								directory, 
								Guid.NewGuid().ToString() + " - " + 
								id + "_fb.source");

							// CreateNew throws if the file already exists rather than overwriting
							// it.
							fs = new FileStream(path, FileMode.CreateNew,
								FileSystemRights.FullControl, FileShare.None, 
								8, //Little file -> small buffer
								FileOptions.DeleteOnClose);       						
						
							fs.Write(bytes, 0, bytes.Length);
							fs.Flush();

							return fs;
						}
                    }                                                    
                }
                else
                {
					Trace.WriteLine(
                    "(FB) GetSourceStream. Source not found",
                    "EmailMessageGateway");
                }
            }

            // Reached when no row is found or DATA is null.
            return null;       
		}

	#region --IDisposable

        /// <summary>
        /// Releaser of resources
        /// </summary>
        public void Dispose()
        {
            // Explicit disposal releases the insert command and keeps the finalizer from running.
            if (!this.disposed)
            {
                this.Dispose(true);
                GC.SuppressFinalize(this);
            }
        }

	#endregion //--IDisposable
    }
}
