using System;
using System.Diagnostics;
using System.IO;
using System.Transactions;

namespace BradaTro.Utilities
{
    /// <summary>
    /// Copies a file or stream to a destination file as part of the ambient transaction
    /// (System.Transactions), standing in for the Windows transacted file system (TxF), which
    /// neither Mono nor current Windows versions offer. The data is written at once to a hidden
    /// temporary file beside the destination; the file takes its name when the transaction
    /// prepares and is removed again if the transaction rolls back. Without an ambient
    /// transaction the destination is in place when Copy returns. An existing destination is
    /// overwritten.
    /// </summary>
    public class TransactedFileCopy
    {
        private const string _cat = "TransactedFileCopy";
        private const int BUFFER_SIZE = 81920;

        /// <summary>
        /// Copies the file source to destination.
        /// </summary>
        public void Copy(string source, string destination)
        {
            if (source == null)
                throw new ArgumentNullException("source");
            using (FileStream input = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                Copy(input, destination);
            }
        }

        /// <summary>
        /// Copies the stream, from its current position to its end, to destination.
        /// </summary>
        public void Copy(Stream source, string destination)
        {
            if (source == null)
                throw new ArgumentNullException("source");
            if (destination == null)
                throw new ArgumentNullException("destination");

            string directory = Path.GetDirectoryName(Path.GetFullPath(destination));
            string temp = Path.Combine(directory, "." + Path.GetFileName(destination) + "." + Guid.NewGuid().ToString("N") + ".tmp");
            try
            {
                using (FileStream output = new FileStream(temp, FileMode.CreateNew, FileAccess.Write, FileShare.None))
                {
                    byte[] buffer = new byte[BUFFER_SIZE];
                    int read;
                    while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, read);
                    }
                }
            }
            catch
            {
                TryDelete(temp);
                throw;
            }

            Transaction transaction = Transaction.Current;
            if (transaction == null)
            {
                Publish(temp, destination);
            }
            else
            {
                Trace.WriteLine("Copy to " + destination + " enlisted in transaction " + transaction.TransactionInformation.LocalIdentifier, _cat);
                transaction.EnlistVolatile(new CopyEnlistment(temp, destination), EnlistmentOptions.None);
            }
        }

        /// <summary>
        /// Gives the temporary file the destination's name, replacing any file there.
        /// </summary>
        private static void Publish(string temp, string destination)
        {
            if (File.Exists(destination))
                File.Delete(destination);
            File.Move(temp, destination);
        }

        private static void TryDelete(string path)
        {
            try
            {
                if (File.Exists(path))
                    File.Delete(path);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("warning: cannot remove " + path + ": " + ex.Message, _cat);
            }
        }

        /// <summary>
        /// Takes part in the transaction: publishes at prepare, undoes on rollback.
        /// </summary>
        private sealed class CopyEnlistment : IEnlistmentNotification
        {
            private readonly string temp;
            private readonly string destination;
            private bool published;

            internal CopyEnlistment(string temp, string destination)
            {
                this.temp = temp;
                this.destination = destination;
            }

            public void Prepare(PreparingEnlistment preparingEnlistment)
            {
                try
                {
                    Publish(temp, destination);
                    published = true;
                    preparingEnlistment.Prepared();
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("error: cannot publish " + destination + ": " + ex.Message, _cat);
                    TryDelete(temp);
                    preparingEnlistment.ForceRollback(ex);
                }
            }

            public void Commit(Enlistment enlistment)
            {
                enlistment.Done();
            }

            public void Rollback(Enlistment enlistment)
            {
                TryDelete(temp);
                if (published)
                    TryDelete(destination);
                enlistment.Done();
            }

            public void InDoubt(Enlistment enlistment)
            {
                enlistment.Done();
            }
        }
    }
}
