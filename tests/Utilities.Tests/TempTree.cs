using System;
using System.IO;

namespace Utilities.Tests
{
    /// <summary>A folder under the temp path, removed on dispose.</summary>
    sealed class TempTree : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "utiltest_" + Guid.NewGuid().ToString("N"));

        public TempTree() { Directory.CreateDirectory(Root); }

        public string File(string relPath, string text = "x")
        {
            string full = Path.Combine(Root, relPath.Replace('/', Path.DirectorySeparatorChar));
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            System.IO.File.WriteAllText(full, text);
            return full;
        }

        public string Dir(string relPath)
        {
            string full = Path.Combine(Root, relPath.Replace('/', Path.DirectorySeparatorChar));
            Directory.CreateDirectory(full);
            return full;
        }

        public void Dispose()
        {
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }
}
