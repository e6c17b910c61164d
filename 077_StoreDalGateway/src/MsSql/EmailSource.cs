/*
 * Stores and retrieves the full byte stream of an email message in SQL Server. Writing goes
 * through AddSource: dbo.AddEmailSource creates the row and returns a 16-byte pointer, and
 * dbo.UploadEmailSource then sends the stream in chunks against that pointer, both inside the
 * caller's transaction. Reading goes through either GetSourceStream. First dbo.BrowseEmailSource
 * or its FA variant looks up the message for a token hash or hash list and returns the compressed
 * flag, the signature, and the pointer and length as output parameters. Then a DataReaderStream
 * over the read command on the separate read connection pulls the bytes. Commands are cached in
 * fields between calls, and the browse and read commands are rebuilt when the access mode changes.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.IO.Compression;
using System.Diagnostics;
using System.Configuration;
using BradaTro.Ada.Security;
using BradaTro.Utilities;
using Store.Dal.Elements;
using Email = Store.Dal.Elements.Email;

namespace Store.Dal.Gateway.MsSql
{
    /// <summary>Email source (full message stream)</summary>
    public class EmailSource : IDisposable
    {
        /// <summary>
        /// Connection used for the add, upload and browse commands.
        /// </summary>
        private SqlConnection sqlConnection;
        /// <summary>
        /// Connection used only for the read command that feeds DataReaderStream.
        /// </summary>
        private SqlConnection sqlReadConnection;

        private SqlCommand addSourceSqlCommand;
        private SqlCommand uploadSourceSqlCommand;
        private SqlCommand browseSourceSqlCommand;
        private SqlCommand readSourceSqlCommand;


        private int commandTimeout;

        private int uploadChunkSize;     // max. bytes to send per chunk

        private bool disposed = false;


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="connection">SQL connection</param>
        public EmailSource (
            SqlConnection connection,
            SqlConnection readConnection
        ) {
            int timeout = 0;

            // TryParse yields 0 for a missing or non-numeric CommandTimeout setting, so that case
            // and any zero or negative value fall back to 120 seconds.
            Int32.TryParse(ConfigurationManager.AppSettings["CommandTimeout"], out timeout);
            if (timeout <= 0) {
                timeout = 120;
            }

            Init(connection, readConnection, timeout);
        }


        public EmailSource (
            SqlConnection connection,
            SqlConnection readConnection,
            int timeout
        ) {
            // Uses the given timeout as is, with no fallback for zero or negative values.
            Init(connection, readConnection, timeout);
        }

        private void Init (
            SqlConnection connection,
            SqlConnection readConnection,
            int commandTimeout
        ) {
            this.sqlConnection = connection;
            this.sqlReadConnection = readConnection;
            
            this.commandTimeout = commandTimeout;

            // 1048576 bytes is 1 MiB, so a 2.5 MiB message is uploaded in three calls of 1 MiB, 1
            // MiB and 0.5 MiB.
            uploadChunkSize = 1048576;
        }


        /// <summary>
        /// The finalizer passes false, so no managed command is touched during finalization.
        /// </summary>
        ~EmailSource() {
            Dispose(false);
        }

        

        /// <summary>
        /// Add email file to source file repository
        /// </summary>
        /// <param name="messageId">Message id</param>
        /// <returns>True on success</returns>
        public bool AddSource (
            int messageId, 
            bool compressed,
            string signature,
            SqlTransaction transaction
        ) {
            // Creates the source row without uploading any content; the @pointer output returned
            // by the procedure is not read here.
            PrepareArchiveCommands(transaction);

            addSourceSqlCommand.Parameters["@id"].Value = messageId;
            addSourceSqlCommand.Parameters["@compressed"].Value = compressed;
            addSourceSqlCommand.Parameters["@signature"].Value = signature;

            addSourceSqlCommand.ExecuteNonQuery();

            return true;
        }


        /// <summary>
        /// Add email file to source file repository
        /// </summary>
        /// <param name="messageId">Message id</param>
        /// <param name="sourceStream">Stream of message</param>
        /// <returns>True on success</returns>
        public bool AddSource (
            int messageId,
            Stream sourceStream,
            bool compressed,
            string signature,
            SqlTransaction transaction) {

            // Binds both the add and the upload command to the caller's transaction, so the row
            // and all its chunks commit or roll back together.
            PrepareArchiveCommands(transaction);

            addSourceSqlCommand.Parameters["@id"].Value = messageId;
            addSourceSqlCommand.Parameters["@compressed"].Value = compressed;
            addSourceSqlCommand.Parameters["@signature"].Value = signature;
            
            BinaryReader reader = null;
            try
            {
                addSourceSqlCommand.ExecuteNonQuery();

                // The 16-byte pointer from dbo.AddEmailSource is set once on the upload command
                // and reused for every chunk.
                byte[] pointer = (byte[])addSourceSqlCommand.Parameters["@pointer"].Value;

                uploadSourceSqlCommand.Parameters["@pointer"].Value = pointer;


                reader = new BinaryReader(sourceStream);


                // The first chunk is flagged with @isFirstChunk 1 and every later one with 0. For
                // 2.5 MiB that is 1 MiB flagged 1, then 1 MiB and 0.5 MiB flagged 0, after which
                // ReadBytes returns an empty array and the loop ends. An empty stream sends no
                // upload call at all.
                byte[] data = reader.ReadBytes(uploadChunkSize);

                if (data.Length > 0) {
                    uploadSourceSqlCommand.Parameters["@isFirstChunk"].Value = 1;
                    uploadSourceSqlCommand.Parameters["@data"].Value = data;
                    uploadSourceSqlCommand.ExecuteNonQuery();

                    data = reader.ReadBytes(uploadChunkSize);

                    uploadSourceSqlCommand.Parameters["@isFirstChunk"].Value = 0;
                    while (data.Length > 0) {
                        uploadSourceSqlCommand.Parameters["@data"].Value = data;
                        uploadSourceSqlCommand.ExecuteNonQuery();
                        data = reader.ReadBytes(uploadChunkSize);
                    }
                }
                // Closing the BinaryReader also closes the caller's sourceStream.
                reader.Close();
                reader = null;
                data = null;
                pointer = null;
            }
            finally {
                // Reached with an open reader only when an exception skipped the normal close
                // above.
                if (reader != null) {
                    reader.Close();
                    reader = null;
                }
            }

            return true;
        }


        /// <summary>
        /// Returns a window of the stored message: size bytes starting at offset. On return, size
        /// holds the total stored length, not the count of bytes returned. A size of 0, or a stored
        /// length of 0, returns an empty array and only reports the length. A length reported as 1
        /// returns null. A message that is not found returns null with source left null.
        /// </summary>
        public byte[] GetSourceStream (
            int id,
            int offset,
            ref int size,
            AdaToken[] tokens,
            bool fullAccess,
            out Email.Source source
        ) {
            Trace.WriteLine("(MsSql) GetSourceStream id: " + id, "EmailMessageGateway");
            PrepareBrowseCommands(fullAccess);

            Stream stream = null;
            source = null;
            try
            {
                object pointer = null;
                int byteLength = 0;

                browseSourceSqlCommand.Parameters["@id"].Value = id;

                if (fullAccess) {
                    // In full access, only the first token is used and converted to long, so
                    // tokens needs at least one element. Otherwise all tokens are turned into one
                    // hash list string by Utils.TokensToHashList.
                    browseSourceSqlCommand.Parameters["@hash"].Value = (long)tokens[0];
                }
                else {
                    browseSourceSqlCommand.Parameters["@hashList"].Value = Utils.TokensToHashList(tokens);
                }

                
                // SingleRow limits the reader to the one expected row; no row means the message
                // was not found for these tokens.
                using (SqlDataReader reader = browseSourceSqlCommand.ExecuteReader(CommandBehavior.SingleRow))
                {
                    if (reader.Read()) 
                    {
                        source = new Email.Source();
                        source.Compressed = reader.GetBoolean(reader.GetOrdinal("compressed"));
                        if (!reader.IsDBNull(reader.GetOrdinal("signature"))) 
                        {
                            source.Signature = reader.GetString(reader.GetOrdinal("signature"));
                        }
                        // The reader is closed before the output parameters are read, because
                        // SqlClient fills output parameter values only after the result set has
                        // been consumed.
                        reader.Close();
                        
                        pointer = browseSourceSqlCommand.Parameters["@pointer"].Value;
                        // A reported length of 1 is mapped to 0, so it takes the early-return
                        // branch below and ends in null rather than data.
                        byteLength = (int)browseSourceSqlCommand.Parameters["@length"].Value == 1 ? 0 : (int)browseSourceSqlCommand.Parameters["@length"].Value; 

                        Trace.WriteLine("(MsSql) GetSourceStream. Source located, compressed=" + source.Compressed + ", length=" + byteLength, "EmailMessageGateway");

                        // Example: stored length 5000 and size 0 make size 5000 and return an
                        // empty array, telling the caller how much to request next.
                        if (size == 0 || byteLength == 0) {
                            size = byteLength;
                            Trace.WriteLine("(MsSql) GetSourceStream. Total stream length in back end: " + byteLength, "EmailMessageGateway");
                            if ((int)browseSourceSqlCommand.Parameters["@length"].Value == 1) {
                                return null;
                            }
                            return new byte[0];
                        }


                        Trace.WriteLine("(MsSql) GetSourceStream. Preparing stream", "EmailMessageGateway");
                        
                        readSourceSqlCommand.Parameters["@id"].Value = id;
                        if (fullAccess) {
                            readSourceSqlCommand.Parameters["@hash"].Value = (long)tokens[0];
                        }
                        else {
                            readSourceSqlCommand.Parameters["@hashlist"].Value = Utils.TokensToHashList(tokens);
                        }

                        StreamDataReaderProvider readerProvider = new StreamDataReaderProvider(readSourceSqlCommand, 0, pointer, byteLength, "@pointer", "@offset", "@size");

                        stream = new DataReaderStream(readerProvider);
                        Trace.WriteLine("(MsSql) GetSourceStream. Stream is ready", "EmailMessageGateway");

                        
                        // The buffer is allocated at the full requested size before reading;
                        // setting Position moves to offset within the stored content.
                        byte[] buffer = new byte[size];

                        stream.Position = offset;

                        int bytesRead = stream.Read(buffer, 0, size);

                        // A short read is copied into an array of exactly bytesRead. For example,
                        // offset 4000 with size 2000 on a 5000-byte message reads at most 1000
                        // bytes. Size is still set to the total length, 5000, not to the count
                        // returned.
                        if (bytesRead != size) {
                            byte[] excessBuffer = new byte[bytesRead];
                            System.Array.Copy(buffer, excessBuffer, bytesRead);
                            size = byteLength;
                            return excessBuffer;
                        }
                        else {
                            size = byteLength;
                            return buffer;
                        }

                        // remember: stream is closed and disposed by finally clause.
                    }
                    else 
                    {
                        Trace.WriteLine("(MsSql) GetSourceStream. Source not found. [" + id + "]", "EmailMessageGateway");                    
                    }
                }
            }
            finally
            {
                // The finally block closes the DataReaderStream on every exit, including the
                // returns inside the reader block.
                if (stream != null) {
                    stream.Close();
                    stream.Dispose();
                }
            }

            return null;
        }

        /// <summary>
        /// Retrieve source stream
        /// </summary>
        /// <param name="id">Message Id</param>
        /// <param name="tokens">Security tokens</param>
        /// <param name="fullAccess">Full access</param>
        /// <param name="decompress">Decompress on open</param>
        /// <returns>Stream</returns>
        public Stream GetSourceStream(
            int id, 
            AdaToken[] tokens,
            bool fullAccess,
            bool decompress,
            out Email.Source source
        )
        {
            // Returns the whole message as a stream instead of a byte window. Without
            // decompression this is the DataReaderStream over the read command; with decompress
            // set and the source flagged compressed, it is a temp file holding the gunzipped
            // bytes. It returns null when the message is not found or the length is reported as 1.
            // The returned stream is not closed here, so the caller must close it.
            Trace.WriteLine("(MsSql) GetSourceStream:Stream id: " + id, "EmailMessageGateway");
            PrepareBrowseCommands(fullAccess);

            Stream stream = null;
            source = null;
            object pointer = null;
            int byteLength = 0;
            browseSourceSqlCommand.Parameters["@id"].Value = id;
            if (fullAccess) {
                browseSourceSqlCommand.Parameters["@hash"].Value = (long)tokens[0];
            }
            else {
                browseSourceSqlCommand.Parameters["@hashList"].Value = Utils.TokensToHashList(tokens);
            }

            using (SqlDataReader reader = browseSourceSqlCommand.ExecuteReader(CommandBehavior.SingleRow)) {
                if (reader.Read()) {
                    source = new Email.Source();
                    source.Compressed = reader.GetBoolean(reader.GetOrdinal("compressed"));
                    if (!reader.IsDBNull(reader.GetOrdinal("signature"))) {
                        source.Signature = reader.GetString(reader.GetOrdinal("Signature"));
                    }
                    reader.Close();
                    pointer = browseSourceSqlCommand.Parameters["@pointer"].Value;
                    byteLength = (int)browseSourceSqlCommand.Parameters["@length"].Value == 1 ? 0 : (int)browseSourceSqlCommand.Parameters["@length"].Value; 

                    Trace.WriteLine("(MsSql) GetSourceStream. Source located, compressed=" + source.Compressed + ", length=" + byteLength, "EmailMessageGateway");
                    if ((int)browseSourceSqlCommand.Parameters["@length"].Value == 1) {
                        return null;
                    }

                    Trace.WriteLine("(MsSql) GetSourceStream. Preparing stream", "EmailMessageGateway");
                    readSourceSqlCommand.Parameters["@id"].Value = id;
                    if (fullAccess) {
                        readSourceSqlCommand.Parameters["@hash"].Value = (long)tokens[0];
                    }
                    else {
                        readSourceSqlCommand.Parameters["@hashList"].Value = Utils.TokensToHashList(tokens);
                    }


                    StreamDataReaderProvider readerProvider = new StreamDataReaderProvider(readSourceSqlCommand, 0, pointer, byteLength, "@pointer", "@offset", "@size");

                    stream = new DataReaderStream(readerProvider);
                    Trace.WriteLine("(MsSql) GetSourceStream. Stream is ready", "EmailMessageGateway");


                    // Decompression is done all at once into a file under the TempPath setting.
                    // DeleteOnClose removes the file when the returned stream is closed, and
                    // FileShare.None blocks any other handle to it while it is open.
                    if (decompress && source.Compressed) {

                        // build a new stream with the uncompressed data
                        string tempPath = ConfigurationManager.AppSettings["TempPath"];
                        // A fresh GUID file name keeps concurrent calls from writing to the same
                        // temp file.
                        string tempFile = Path.Combine(tempPath, Guid.NewGuid().ToString() + ".bin");

                        FileStream output = new FileStream(
                            tempFile, FileMode.Create, FileAccess.ReadWrite, FileShare.None, 8, FileOptions.DeleteOnClose);

                        Trace.WriteLine("(MsSql) GetSourceStream:Stream. Creating temp file " + tempFile, "EmailMessageGateway");
                        GZipStream decompressor = new GZipStream(stream, CompressionMode.Decompress);

                        // Uncompress message
                        int read = 0;
                        byte[] buffer = new byte[1024];

                        // Copies in 1024-byte blocks until Read returns 0; the last pass writes 0
                        // bytes.
                        do {
                            read = decompressor.Read(buffer, 0, buffer.Length);
                            output.Write(buffer, 0, read);
                        } while (read > 0);

                        // The database-backed stream is closed once every byte is copied, and the
                        // file is rewound so the caller reads from its start.
                        stream.Close();
                        output.Position = 0;
                        stream = output;

                        return stream;
                    }
                }
                else {
                    Trace.WriteLine("(MsSql) GetSourceStream:Stream. Source not found. [" + id + "]", "EmailMessageGateway");
                }
            }

            // Holds the DataReaderStream when no decompression was needed, or null when the
            // message was not found.
            return stream;
        }



        private void PrepareArchiveCommands(SqlTransaction transaction) {
            if (sqlConnection != null && addSourceSqlCommand == null) {
                addSourceSqlCommand = sqlConnection.CreateCommand();

                addSourceSqlCommand.CommandText = "dbo.AddEmailSource";
                addSourceSqlCommand.CommandType = CommandType.StoredProcedure;
                addSourceSqlCommand.CommandTimeout = commandTimeout;
                addSourceSqlCommand.Parameters.Add("@id", SqlDbType.Int);
                addSourceSqlCommand.Parameters.Add("@compressed", SqlDbType.Bit);
                addSourceSqlCommand.Parameters.Add("@pointer", SqlDbType.Binary, 16);
                addSourceSqlCommand.Parameters.Add("@signature", SqlDbType.VarChar, 8000);
                addSourceSqlCommand.Parameters["@pointer"].Direction = ParameterDirection.Output;


                uploadSourceSqlCommand = sqlConnection.CreateCommand();

                uploadSourceSqlCommand.CommandText = "dbo.UploadEmailSource";
                uploadSourceSqlCommand.CommandType = CommandType.StoredProcedure;
                uploadSourceSqlCommand.CommandTimeout = commandTimeout;
                uploadSourceSqlCommand.Parameters.Add("@pointer", SqlDbType.Binary, 16);
                uploadSourceSqlCommand.Parameters.Add("@isFirstChunk", SqlDbType.Bit);
                uploadSourceSqlCommand.Parameters.Add("@data", SqlDbType.Image);
            }

            if (addSourceSqlCommand != null) {
                addSourceSqlCommand.Transaction = transaction;
                uploadSourceSqlCommand.Transaction = transaction;
            }
        }

        private void PrepareBrowseCommands(bool fullAccess)
        {
            if (browseSourceSqlCommand == null && sqlConnection != null || browseSourceSqlCommand.CommandText.CompareTo("dbo.BrowseEmailSourceFA") != 0 && fullAccess || browseSourceSqlCommand.CommandText.CompareTo("dbo.BrowseEmailSource") != 0 && fullAccess == false)
            {
                browseSourceSqlCommand = sqlConnection.CreateCommand();
                if (fullAccess)
                {
                    browseSourceSqlCommand.CommandText = "dbo.BrowseEmailSourceFA";
                    browseSourceSqlCommand.Parameters.Add("@hash", SqlDbType.BigInt);
                }
                else
                {
                    browseSourceSqlCommand.CommandText = "dbo.BrowseEmailSource";
                    browseSourceSqlCommand.Parameters.Add("@hashList", SqlDbType.VarChar, 7000);
                }

                browseSourceSqlCommand.CommandType = CommandType.StoredProcedure;
                browseSourceSqlCommand.CommandTimeout = commandTimeout;
                browseSourceSqlCommand.Parameters.Add("@id", SqlDbType.Int);
                browseSourceSqlCommand.Parameters.Add("@pointer", SqlDbType.Binary, 16);
                browseSourceSqlCommand.Parameters["@pointer"].Direction = ParameterDirection.Output;
                browseSourceSqlCommand.Parameters.Add("@length", SqlDbType.Int);
                browseSourceSqlCommand.Parameters["@length"].Direction = ParameterDirection.Output;
            }

            // The read command follows the same rebuild rule on the read connection. Only the id
            // and the hash or hash list are declared here; the pointer, offset and size parameter
            // names are handed to StreamDataReaderProvider in GetSourceStream.
            if (sqlReadConnection != null && readSourceSqlCommand == null || readSourceSqlCommand.CommandText.CompareTo("dbo.ReadEmailSourceFA") != 0 && fullAccess || readSourceSqlCommand.CommandText.CompareTo("dbo.ReadEmailSource") != 0 && fullAccess == false)
            {
                readSourceSqlCommand = sqlReadConnection.CreateCommand();

                if (fullAccess)
                {
                    readSourceSqlCommand.CommandText = "dbo.ReadEmailSourceFA";
                    readSourceSqlCommand.Parameters.Add("@hash", SqlDbType.BigInt);
                }
                else
                {
                    readSourceSqlCommand.CommandText = "dbo.ReadEmailSource";
                    readSourceSqlCommand.Parameters.Add("@hashList", SqlDbType.VarChar, 0);
                }

                readSourceSqlCommand.CommandType = CommandType.StoredProcedure;
                readSourceSqlCommand.CommandTimeout = commandTimeout;
                readSourceSqlCommand.Parameters.Add("@id", SqlDbType.Int);
            }
        }



        /// <summary>
        /// Implement the dispose pattern
        /// </summary>
        /// <param name="disposing">Explicit disposing request</param>
        protected virtual void Dispose(bool disposing)
        {
            // Disposes the add and browse commands on an explicit call; the connections are not
            // touched.
            if (disposing)
            {
                if (addSourceSqlCommand != null) addSourceSqlCommand.Dispose();
                if (browseSourceSqlCommand != null) browseSourceSqlCommand.Dispose();
            }
        }

        /// <summary>
        /// Implement IDisposable
        /// </summary>
        public void Dispose()
        {
            if (!disposed)
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }
    }
}
