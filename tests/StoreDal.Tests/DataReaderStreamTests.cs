using System;
using System.Data;
using System.IO;
using BradaTro.Utilities;
using Xunit;

namespace StoreDal.Tests
{
    public class DataReaderStreamTests
    {
        /// <summary>
        /// Serves sections of a byte array the way the MS SQL text-pointer reader does: one row,
        /// the bytes in column DataIndex.
        /// </summary>
        private class SectionProvider : IDataReaderProvider
        {
            private readonly byte[] data;
            public int Opened;
            public int Closed;
            public int Sections;

            public SectionProvider(byte[] data) { this.data = data; }
            public int Length { get { return data.Length; } }
            public int DataIndex { get { return 1; } }
            public void Open() { Opened++; }
            public void Close() { Closed++; }

            public IDataReader GetReaderData(int offset, int size)
            {
                Sections++;
                byte[] section = new byte[Math.Min(size, data.Length - offset)];
                Array.Copy(data, offset, section, 0, section.Length);
                DataTable table = new DataTable();
                table.Columns.Add("id", typeof(int));
                table.Columns.Add("data", typeof(byte[]));
                table.Rows.Add(1, section);
                return table.CreateDataReader();
            }
        }

        [Fact]
        public void ReadsTheValueSectionBySectionAndClosesTheProvider()
        {
            byte[] data = new byte[1000];
            new Random(5).NextBytes(data);
            SectionProvider provider = new SectionProvider(data);

            MemoryStream copy = new MemoryStream();
            using (DataReaderStream stream = new DataReaderStream(provider))
            {
                Assert.Equal(1000, stream.Length);
                byte[] buffer = new byte[300];
                int read;
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    copy.Write(buffer, 0, read);
            }

            Assert.Equal(data, copy.ToArray());
            Assert.Equal(4, provider.Sections);
            Assert.Equal(1, provider.Opened);
            Assert.Equal(1, provider.Closed);
        }

        [Fact]
        public void SeekMovesTheNextSection()
        {
            byte[] data = { 10, 11, 12, 13, 14, 15 };
            DataReaderStream stream = new DataReaderStream(new SectionProvider(data));
            stream.Seek(-2, SeekOrigin.End);
            byte[] buffer = new byte[10];
            Assert.Equal(2, stream.Read(buffer, 0, 10));
            Assert.Equal(new byte[] { 14, 15 }, new[] { buffer[0], buffer[1] });
            Assert.Throws<NotSupportedException>(() => stream.Write(buffer, 0, 1));
        }
    }
}
