using System;
using System.IO;
using System.Text;
using System.Transactions;
using BradaTro.Utilities;
using Xunit;

namespace StoreDal.Tests
{
    public class TransactedFileTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "storedal-tf-" + Guid.NewGuid().ToString("N"));

        public TransactedFileTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private static MemoryStream Data(string text)
        {
            return new MemoryStream(Encoding.ASCII.GetBytes(text));
        }

        [Fact]
        public void CopyWithoutTransactionIsInPlaceAtOnce()
        {
            string target = Path.Combine(dir, "a.bin");
            new TransactedFileCopy().Copy(Data("source"), target);
            Assert.Equal("source", File.ReadAllText(target));
            Assert.Single(Directory.GetFiles(dir));
        }

        [Fact]
        public void CopyAppearsOnlyWhenTheTransactionCommits()
        {
            string target = Path.Combine(dir, "b.bin");
            using (TransactionScope scope = new TransactionScope())
            {
                new TransactedFileCopy().Copy(Data("committed"), target);
                Assert.False(File.Exists(target));
                scope.Complete();
            }
            Assert.Equal("committed", File.ReadAllText(target));
            Assert.Single(Directory.GetFiles(dir));
        }

        [Fact]
        public void CopyLeavesNothingWhenTheTransactionRollsBack()
        {
            string target = Path.Combine(dir, "c.bin");
            using (new TransactionScope())
            {
                new TransactedFileCopy().Copy(Data("lost"), target);
            }
            Assert.Empty(Directory.GetFiles(dir));
        }

        [Fact]
        public void DeleteIsUndoneByRollbackAndDoneByCommit()
        {
            string target = Path.Combine(dir, "d.bin");
            File.WriteAllText(target, "keep");

            using (new TransactionScope())
            {
                new TransactedFileDelete().Delete(target);
            }
            Assert.Equal("keep", File.ReadAllText(target));

            using (TransactionScope scope = new TransactionScope())
            {
                new TransactedFileDelete().Delete(target);
                scope.Complete();
            }
            Assert.Empty(Directory.GetFiles(dir));
        }

        [Fact]
        public void DeleteOfAMissingFileFails()
        {
            Assert.Throws<FileNotFoundException>(() => new TransactedFileDelete().Delete(Path.Combine(dir, "none.bin")));
        }
    }
}
