using System.Collections.Generic;
using System.IO;
using System.Linq;
using BradaTro.Utilities;
using Xunit;

namespace Utilities.Tests
{
    public class FileEnumeratorTests
    {
        static List<string> Walk(string dir, string pattern)
        {
            var names = new List<string>();
            using (var e = new FileEnumerator(dir, pattern))
            {
                for (var d = e.GetSystemEntry(); !string.IsNullOrEmpty(d.cFileName); e.MoveNext(), d = e.GetSystemEntry())
                    names.Add(d.cFileName + ((d.dwFileAttributes & FileAttributes.Directory) != 0 ? "/" : ""));
            }
            names.Sort(System.StringComparer.Ordinal);
            return names;
        }

        [Fact]
        public void WindowsPatternRules()
        {
            using (var t = new TempTree())
            {
                t.File("a.envelope"); t.File("a.envelope.3"); t.File("b.ENVELOPE.-3"); t.File("c.msg"); t.File("d.msg1"); t.File("e.msg12");
                t.Dir("sub");
                Assert.Equal(new[] { "../", "./", "a.envelope", "a.envelope.3", "b.ENVELOPE.-3", "c.msg", "d.msg1", "e.msg12", "sub/" }, Walk(t.Root, "*.*"));
                Assert.Equal(new[] { "a.envelope" }, Walk(t.Root, "*.envelope"));
                // Like FindFirstFile, "x.*" also matches a name without that extension.
                Assert.Equal(new[] { "a.envelope", "a.envelope.3", "b.ENVELOPE.-3" }, Walk(t.Root, "*.envelope.*"));
                Assert.Equal(new[] { "b.ENVELOPE.-3" }, Walk(t.Root, "*.envelope.-3"));
                Assert.Equal(new[] { "c.msg", "d.msg1" }, Walk(t.Root, "*.msg?"));
                Assert.Empty(Walk(Path.Combine(t.Root, "missing"), "*"));
            }
        }

        [Fact]
        public void SizeAndGetFile()
        {
            using (var t = new TempTree())
            {
                t.Dir("idx_dir");
                string f = t.File("idx_1", "12345");
                using (var e = new FileEnumerator(t.Root, "idx_*"))
                {
                    Assert.Equal(f, e.GetFile());
                    Assert.Equal(5u, e.GetSystemEntry().nFileSizeLow);
                    Assert.False(e.MoveNext() && e.GetFile() != null);
                }
            }
        }

        [Fact]
        public void CheckMaximumCountReachedCountsFilesOnly()
        {
            using (var t = new TempTree())
            {
                t.File("1.envelope"); t.File("2.envelope"); t.File("3.body"); t.Dir("x.envelope");
                Assert.True(FileEnumerator.CheckMaximumCountReached(t.Root, "*.envelope", 2));
                Assert.False(FileEnumerator.CheckMaximumCountReached(t.Root, "*.envelope", 3));
                Assert.True(FileEnumerator.CheckMaximumCountReached(t.Root, "*.*", 3));
            }
        }
    }
}
