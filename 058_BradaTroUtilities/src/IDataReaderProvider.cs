using System;
using System.Data;

namespace BradaTro.Utilities
{
    /// <summary>
    /// Source of a large column read section by section, for DataReaderStream. Each section comes
    /// as a data reader whose first row holds the bytes at DataIndex.
    /// </summary>
    public interface IDataReaderProvider
    {
        /// <summary>
        /// Total number of bytes of the value.
        /// </summary>
        int Length { get; }

        /// <summary>
        /// Ordinal of the column that holds the bytes in each section's reader.
        /// </summary>
        int DataIndex { get; }

        /// <summary>
        /// Opens the source before the first section is read.
        /// </summary>
        void Open();

        /// <summary>
        /// Releases the source.
        /// </summary>
        void Close();

        /// <summary>
        /// Returns a reader over the section of size bytes that starts at offset. The caller
        /// disposes the reader.
        /// </summary>
        IDataReader GetReaderData(int offset, int size);
    }
}
