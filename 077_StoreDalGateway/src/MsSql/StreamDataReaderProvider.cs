using System;
using System.Diagnostics;
using System.Data;
using System.Data.SqlClient;

using BradaTro.Utilities;
using Store.Exceptions;

namespace Store.Dal.Gateway.MsSql
{
    /// <summary>
    /// Reads a large SQL Server column section by section. The caller's command receives a 16-byte
    /// pointer, an offset and a size on each call.
    /// </summary>
    internal class StreamDataReaderProvider : IDataReaderProvider
    {
        private int length;
        private int dataIndex;
        private object pointer;
        private SqlParameter pointerParam;
        private SqlParameter offsetParam;
        private SqlParameter sizeParam;
        private SqlCommand command;
        private string _cat = "EmailMessageGateway";
        /// <summary>
        /// Starts true and becomes false only at the end of the constructor. Close acts only while
        /// it is false, so its cleanup runs once.
        /// </summary>
        private bool disposed = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="StreamDataReaderProvider"/> class.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="dataIndex">Index of the data.</param>
        /// <param name="pointerValue">The pointer value.</param>
        /// <param name="totalLength">Total length.</param>
        /// <param name="pointerParam">The pointer param.</param>
        /// <param name="offsetParam">The offset param.</param>
        /// <param name="sizeParam">The size param.</param>
        internal StreamDataReaderProvider(SqlCommand command, int dataIndex, object pointerValue, int totalLength,
            string pointerParam, string offsetParam, string sizeParam)
        {
            Trace.WriteLine("StreamDataReaderProvider. command: " + command.CommandText, this._cat);
            
            this.command = command;
            
            // The three parameters are added to the caller's command. Only their values change on
            // later calls.
            this.pointerParam = command.Parameters.Add(pointerParam, SqlDbType.Binary, 16);
            this.offsetParam = command.Parameters.Add(offsetParam, SqlDbType.Int);
            this.sizeParam = command.Parameters.Add(sizeParam, SqlDbType.Int);

            this.length = totalLength;
            this.pointer = pointerValue;
            this.dataIndex = dataIndex;
            this.disposed = false;
        }

        /// <summary>
        /// Gets the length.
        /// </summary>
        /// <value>The length.</value>
        public int Length
        {
            get { return length; }
        }

        /// <summary>
        /// Gets the index of the data.
        /// </summary>
        /// <value>The index of the data.</value>
        public int DataIndex
        {
            get { return dataIndex; }
        }

        /// <summary>
        /// Opens the source for interation.
        /// </summary>
        public void Open()
        {
            // A null command means Close has already run.
            if (command == null)
                throw new ObjectDisposedException("command");

            if (command.Connection == null)
                throw new ArgumentNullException("command.Connection");

            try
            {
                // Only a Closed connection is opened. A connection in any other state is left as
                // it is.
                if (command.Connection.State == ConnectionState.Closed)
                    command.Connection.Open();
            }
            catch (SqlException e)
            {
                Trace.WriteLine("Error: StreamDataReaderProvider. Error open: " + e.Message, this._cat);
                // Open failures surface as DalError.QueryFailed with the original
                // exception inside.
                throw new DalException(DalError.QueryFailed, e);
            }
            catch (DataException e)
            {
                Trace.WriteLine("Error: StreamDataReaderProvider. Error open: " + e.Message, this._cat);
                throw new DalException(DalError.QueryFailed, e);
            }
        }

        /// <summary>
        /// Closes (releases) the current resources.
        /// </summary>
        public void Close()
        {
            try
            {
                if (!disposed)
                {
                    if (command != null)
                    {
                        if (command.Connection != null)
                        {
                            // Close also closes and disposes the command's connection, so that
                            // connection cannot be reused afterwards.
                            command.Connection.Close();
                            command.Connection.Dispose();
                        }
                        command.Dispose();
                    }

                    command = null;
                    disposed = true;
                }
            }
            catch
            {
                // Errors are only traced. If the exception came before disposed was set, a later
                // Close will try again.
                Trace.WriteLine("Error: StreamDataReaderProvider. Error close", this._cat);
            }
        }

        /// <summary>
        /// Returns a data reader with section's of the data indicated.
        /// </summary>
        /// <param name="offset">The start of the section.</param>
        /// <param name="size">The length of the section.</param>
        /// <returns>A data reader that needs to be disposed after operation.</returns>
        public IDataReader GetReaderData(int offset, int size)
        {
            if (command == null)
                throw new ObjectDisposedException("command");

            // The pointer is the same for every section. Only offset and size vary.
            pointerParam.Value = pointer;
            offsetParam.Value = offset;
            sizeParam.Value = size;

            SqlDataReader dataReader = null;
            try
            {
                // SequentialAccess streams large values, and columns must be read in order. The
                // caller disposes the reader.
                dataReader = command.ExecuteReader(CommandBehavior.SequentialAccess);
            }
            catch (SqlException e)
            {
                Trace.WriteLine("Error: StreamDataReaderProvider. Error open: " + e.Message, this._cat);
                throw new DalException(DalError.QueryFailed, e);
            }
            catch (DataException e)
            {
                Trace.WriteLine("Error: StreamDataReaderProvider. Error open: " + e.Message, this._cat);
                throw new DalException(DalError.QueryFailed, e);
            }
            
            return dataReader;
        }
    }
}
