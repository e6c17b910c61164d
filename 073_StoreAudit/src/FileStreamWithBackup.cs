using System;
using System.IO;
using System.Text;

namespace Store.Audit
{
    /// <summary>
    /// A file stream for appending that rotates its file: once a write would take the file past
    /// maxLength bytes, the file becomes &lt;name&gt;.bak (older backups move on to .bak1, .bak2 ... up to
    /// maxCount files) and a new file is started with the header.
    /// </summary>
    public class FileStreamWithBackup : Stream
    {
        private readonly string path;
        private readonly long maxLength;
        private readonly int maxCount;
        private readonly FileShare share;
        private readonly string header;
        private FileStream stream;

        public FileStreamWithBackup(string path, long maxLength, int maxCount, FileMode mode, FileShare share, string header)
        {
            this.path = path;
            this.maxLength = maxLength;
            this.maxCount = maxCount < 1 ? 1 : maxCount;
            this.share = share;
            this.header = header;
            stream = new FileStream(path, mode, FileAccess.Write, share);
            if (stream.Length == 0)
                WriteHeader();
        }

        public override bool CanRead { get { return false; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return true; } }
        public override long Length { get { return stream.Length; } }

        public override long Position
        {
            get { return stream.Position; }
            set { throw new NotSupportedException(); }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (maxLength > 0 && stream.Length > 0 && stream.Length + count > maxLength)
                Rotate();
            stream.Write(buffer, offset, count);
        }

        public override void Flush()
        {
            stream.Flush();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && stream != null)
            {
                stream.Dispose();
                stream = null;
            }
            base.Dispose(disposing);
        }

        private string BackupName(int index)
        {
            return Path.ChangeExtension(path, index == 0 ? ".bak" : ".bak" + index);
        }

        private void Rotate()
        {
            stream.Dispose();
            string oldest = BackupName(maxCount - 1);
            if (File.Exists(oldest))
                File.Delete(oldest);
            for (int i = maxCount - 2; i >= 0; i--)
            {
                if (File.Exists(BackupName(i)))
                    File.Move(BackupName(i), BackupName(i + 1));
            }
            File.Move(path, BackupName(0));
            stream = new FileStream(path, FileMode.Append, FileAccess.Write, share);
            WriteHeader();
        }

        private void WriteHeader()
        {
            if (string.IsNullOrEmpty(header))
                return;
            byte[] bytes = new UTF8Encoding(false).GetBytes(header);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
