using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xunit;

namespace Utilities.Tests
{
    public class BixToolsTests
    {
        static void RunMain(string assembly, params string[] args)
        {
            MethodInfo main = Assembly.Load(assembly).GetType("copybix.Program")
                .GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
            main.Invoke(null, new object[] { args });
        }

        static TempTree MakeTree()
        {
            var t = new TempTree();
            t.File("src/2021/07/a.bin", "a");
            t.File("src/2021/07/a.bix", "b");
            t.File("src/2021/08/c.bin", "c");
            t.File("src/2021/08/note.txt");
            t.File("src/2021/08/upper.BIN");
            t.File("src/2021/08/.hidden/h.bin");
            t.Dir("dst");
            return t;
        }

        static string[] Names(string dir) =>
            Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();

        [Fact]
        public void CopybixCopiesBinAndBixFlattened()
        {
            using (var t = MakeTree())
            {
                RunMain("copybix", Path.Combine(t.Root, "src"), Path.Combine(t.Root, "dst"));
                Assert.Equal(new[] { "202107a.bin", "202107a.bix", "202108c.bin" }, Names(Path.Combine(t.Root, "dst")));
                Assert.Equal("b", File.ReadAllText(Path.Combine(t.Root, "dst", "202107a.bix")));
                Assert.True(File.Exists(Path.Combine(t.Root, "src/2021/07/a.bin")));
            }
        }

        [Fact]
        public void CopybixSkipsAnExistingDestinationNameAndCopiesTheRest()
        {
            using (var t = MakeTree())
            {
                t.File("dst/202107a.bin", "old");
                RunMain("copybix", Path.Combine(t.Root, "src"), Path.Combine(t.Root, "dst"));
                Assert.Equal(new[] { "202107a.bin", "202107a.bix", "202108c.bin" }, Names(Path.Combine(t.Root, "dst")));
                Assert.Equal("old", File.ReadAllText(Path.Combine(t.Root, "dst", "202107a.bin")));
            }
        }

        [Fact]
        public void CopybixRejectsMissingDestination()
        {
            using (var t = MakeTree())
            {
                RunMain("copybix", Path.Combine(t.Root, "src"), Path.Combine(t.Root, "nowhere"));
                Assert.False(Directory.Exists(Path.Combine(t.Root, "nowhere")));
                Assert.Empty(Directory.GetFiles(Path.Combine(t.Root, "dst")));
            }
        }

        [Fact]
        public void MovebixMovesAndPausesOnStopLock()
        {
            using (var t = MakeTree())
            {
                string dst = Path.Combine(t.Root, "dst");
                string stop = t.File("dst/stop.lck");
                var run = new Thread(() => RunMain("movebix", Path.Combine(t.Root, "src"), dst));
                run.Start();
                Thread.Sleep(1500);
                // One file is moved before the lock is seen, then the run waits.
                Assert.True(run.IsAlive);
                Assert.Equal(2, Names(dst).Length); // the moved file and stop.lck
                File.Delete(stop);
                Assert.True(run.Join(20000));
                Assert.Equal(new[] { "202107a.bin", "202107a.bix", "202108c.bin" }, Names(dst));
                Assert.False(File.Exists(Path.Combine(t.Root, "src/2021/07/a.bin")));
                Assert.True(File.Exists(Path.Combine(t.Root, "src/2021/08/upper.BIN")));
                Assert.True(File.Exists(Path.Combine(t.Root, "src/2021/08/.hidden/h.bin")));
            }
        }

        [Fact]
        public void MovebixNamesFilesOfARelativeSourceOneLevelDown()
        {
            using (var t = new TempTree())
            {
                t.File("in/a.bin", "a");
                t.Dir("dst");
                string cwd = Environment.CurrentDirectory;
                Environment.CurrentDirectory = t.Root;
                try
                {
                    RunMain("movebix", "in", "dst");
                }
                finally
                {
                    Environment.CurrentDirectory = cwd;
                }
                Assert.Equal(new[] { "ina.bin" }, Names(Path.Combine(t.Root, "dst")));
            }
        }
    }
}
