using System;
using System.Diagnostics;
using System.IO;
using System.Transactions;

namespace BradaTro.Utilities
{
    /// <summary>
    /// Deletes a file as part of the ambient transaction (System.Transactions), standing in for
    /// the Windows transacted file system (TxF). Inside a transaction the file is set aside under
    /// a hidden name when the transaction prepares, removed on commit and put back on rollback;
    /// without one it is deleted at once. A missing file is an error, as with the transacted
    /// Windows call.
    /// </summary>
    public class TransactedFileDelete
    {
        private const string _cat = "TransactedFileDelete";

        /// <summary>
        /// Deletes the file path.
        /// </summary>
        public void Delete(string path)
        {
            if (path == null)
                throw new ArgumentNullException("path");
            if (!File.Exists(path))
                throw new FileNotFoundException("The file to delete does not exist.", path);

            Transaction transaction = Transaction.Current;
            if (transaction == null)
            {
                File.Delete(path);
            }
            else
            {
                Trace.WriteLine("Delete of " + path + " enlisted in transaction " + transaction.TransactionInformation.LocalIdentifier, _cat);
                transaction.EnlistVolatile(new DeleteEnlistment(path), EnlistmentOptions.None);
            }
        }

        /// <summary>
        /// Takes part in the transaction: sets the file aside at prepare, removes it at commit,
        /// restores it on rollback.
        /// </summary>
        private sealed class DeleteEnlistment : IEnlistmentNotification
        {
            private readonly string path;
            private readonly string aside;
            private bool setAside;

            internal DeleteEnlistment(string path)
            {
                this.path = path;
                this.aside = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path)),
                    "." + Path.GetFileName(path) + "." + Guid.NewGuid().ToString("N") + ".del");
            }

            public void Prepare(PreparingEnlistment preparingEnlistment)
            {
                try
                {
                    File.Move(path, aside);
                    setAside = true;
                    preparingEnlistment.Prepared();
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("error: cannot delete " + path + ": " + ex.Message, _cat);
                    preparingEnlistment.ForceRollback(ex);
                }
            }

            public void Commit(Enlistment enlistment)
            {
                try
                {
                    if (File.Exists(aside))
                        File.Delete(aside);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("warning: cannot remove " + aside + ": " + ex.Message, _cat);
                }
                enlistment.Done();
            }

            public void Rollback(Enlistment enlistment)
            {
                try
                {
                    if (setAside && File.Exists(aside) && !File.Exists(path))
                        File.Move(aside, path);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("error: cannot restore " + path + ": " + ex.Message, _cat);
                }
                enlistment.Done();
            }

            public void InDoubt(Enlistment enlistment)
            {
                enlistment.Done();
            }
        }
    }
}
