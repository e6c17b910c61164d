using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace BradaTro.Utilities
{
    /// <summary>
    /// Walks the entries of one folder that match a Windows file pattern, one entry at a time,
    /// the way FindFirstFile/FindNextFile do: GetSystemEntry() gives the current entry (an entry
    /// with an empty cFileName once the folder is exhausted), MoveNext() steps on. As on Windows,
    /// "." and ".." are returned for patterns that match them, names match without regard to
    /// case, "*.*" matches every name, a pattern ending in ".*" also matches names without that
    /// last extension, and trailing '?' match zero or one character. Entries are read lazily,
    /// so files moved or deleted while the walk runs do not break it.
    /// </summary>
    public class FileEnumerator : IDisposable
    {
        private const string _cat = "FileEnumerator";

        /// <summary>
        /// One folder entry, laid out like the Win32 structure of the same name.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WIN32_FIND_DATA
        {
            public FileAttributes dwFileAttributes;
            public System.Runtime.InteropServices.ComTypes.FILETIME ftCreationTime;
            public System.Runtime.InteropServices.ComTypes.FILETIME ftLastAccessTime;
            public System.Runtime.InteropServices.ComTypes.FILETIME ftLastWriteTime;
            public uint nFileSizeHigh;
            public uint nFileSizeLow;
            public uint dwReserved0;
            public uint dwReserved1;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string cFileName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
            public string cAlternateFileName;
        }

        private readonly string path;
        private readonly Regex filter;
        private IEnumerator<FileSystemInfo> entries;
        private int dotEntries;
        private WIN32_FIND_DATA current;
        private bool disposed;

        public FileEnumerator(string path, string pattern)
        {
            this.path = path;
            this.filter = PatternToRegex(String.IsNullOrEmpty(pattern) ? "*" : pattern);
            try
            {
                DirectoryInfo dir = new DirectoryInfo(path);
                if (dir.Exists)
                {
                    entries = dir.EnumerateFileSystemInfos("*", SearchOption.TopDirectoryOnly).GetEnumerator();
                    // "." and ".." come first, as Windows lists them, except for a root folder.
                    if (dir.Parent != null)
                        dotEntries = 2;
                    else
                        dotEntries = 1;
                }
                else
                {
                    Trace.WriteLine("Warning: folder not found: " + path, _cat);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Warning: cannot enumerate " + path + " - " + ex.Message, _cat);
                entries = null;
            }
            MoveNext();
        }

        /// <summary>
        /// The current entry; cFileName is null when there are no more entries.
        /// </summary>
        public WIN32_FIND_DATA GetSystemEntry()
        {
            return current;
        }

        /// <summary>
        /// The path (folder joined with the name) of the current entry if it is a file. Folder
        /// entries are stepped over first; null when no file is left.
        /// </summary>
        public string GetFile()
        {
            while (!String.IsNullOrEmpty(current.cFileName) &&
                (current.dwFileAttributes & FileAttributes.Directory) != 0)
            {
                MoveNext();
            }
            if (String.IsNullOrEmpty(current.cFileName))
                return null;
            return Path.Combine(path, current.cFileName);
        }

        /// <summary>
        /// Steps to the next matching entry; false when there is none.
        /// </summary>
        public bool MoveNext()
        {
            current = new WIN32_FIND_DATA();
            if (disposed || entries == null)
                return false;

            while (dotEntries > 0)
            {
                string name = dotEntries == 2 ? "." : "..";
                DirectoryInfo info = dotEntries == 2 ? new DirectoryInfo(path) : new DirectoryInfo(path).Parent;
                dotEntries--;
                if (name == ".." && info == null)
                    continue;
                if (filter.IsMatch(name))
                {
                    current = ToFindData(info, name);
                    return true;
                }
            }

            while (true)
            {
                FileSystemInfo info;
                try
                {
                    if (!entries.MoveNext())
                    {
                        entries.Dispose();
                        entries = null;
                        return false;
                    }
                    info = entries.Current;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Warning: enumeration of " + path + " ended - " + ex.Message, _cat);
                    entries = null;
                    return false;
                }
                if (!filter.IsMatch(info.Name))
                    continue;
                try
                {
                    current = ToFindData(info, info.Name);
                    return true;
                }
                catch (IOException)
                {
                    // The entry vanished between listing and reading its details.
                    continue;
                }
            }
        }

        /// <summary>
        /// True when the folder holds at least maxCount files (folders not counted) matching the
        /// pattern. The count stops as soon as maxCount is reached.
        /// </summary>
        public static bool CheckMaximumCountReached(string path, string pattern, int maxCount)
        {
            int count = 0;
            using (FileEnumerator enumerator = new FileEnumerator(path, pattern))
            {
                while (true)
                {
                    WIN32_FIND_DATA entry = enumerator.GetSystemEntry();
                    if (String.IsNullOrEmpty(entry.cFileName))
                        break;
                    if ((entry.dwFileAttributes & FileAttributes.Directory) == 0)
                    {
                        count++;
                        if (count >= maxCount)
                            return true;
                    }
                    enumerator.MoveNext();
                }
            }
            return count >= maxCount;
        }

        public void Dispose()
        {
            if (!disposed)
            {
                disposed = true;
                if (entries != null)
                {
                    entries.Dispose();
                    entries = null;
                }
                current = new WIN32_FIND_DATA();
            }
        }

        private static WIN32_FIND_DATA ToFindData(FileSystemInfo info, string name)
        {
            WIN32_FIND_DATA data = new WIN32_FIND_DATA();
            info.Refresh();
            data.dwFileAttributes = info.Attributes;
            if ((int)data.dwFileAttributes == -1)
                throw new IOException("Entry not found: " + info.FullName);
            data.ftCreationTime = ToFileTime(info.CreationTimeUtc);
            data.ftLastAccessTime = ToFileTime(info.LastAccessTimeUtc);
            data.ftLastWriteTime = ToFileTime(info.LastWriteTimeUtc);
            FileInfo file = info as FileInfo;
            if (file != null)
            {
                long length = file.Length;
                data.nFileSizeHigh = (uint)(length >> 32);
                data.nFileSizeLow = (uint)(length & 0xFFFFFFFF);
            }
            data.cFileName = name;
            data.cAlternateFileName = String.Empty;
            return data;
        }

        private static System.Runtime.InteropServices.ComTypes.FILETIME ToFileTime(DateTime utc)
        {
            long ft = 0;
            try
            {
                ft = utc.ToFileTimeUtc();
            }
            catch (ArgumentOutOfRangeException)
            {
            }
            System.Runtime.InteropServices.ComTypes.FILETIME result;
            result.dwHighDateTime = (int)(ft >> 32);
            result.dwLowDateTime = (int)(ft & 0xFFFFFFFF);
            return result;
        }

        /// <summary>
        /// Turns a Windows file pattern into a regular expression with the Windows meaning.
        /// </summary>
        private static Regex PatternToRegex(string pattern)
        {
            if (pattern == "*" || pattern == "*.*")
                return new Regex("^.*$", RegexOptions.Singleline);

            bool optionalLastExtension = false;
            if (pattern.EndsWith(".*"))
            {
                optionalLastExtension = true;
                pattern = pattern.Substring(0, pattern.Length - 2);
            }
            StringBuilder sb = new StringBuilder("^");
            for (int i = 0; i < pattern.Length; i++)
            {
                char c = pattern[i];
                if (c == '*')
                {
                    sb.Append(".*");
                }
                else if (c == '?')
                {
                    // A run of '?' at the end or before a '.' also matches shorter names.
                    int j = i;
                    while (j < pattern.Length && pattern[j] == '?')
                        j++;
                    if (j == pattern.Length || pattern[j] == '.')
                        sb.Append("[^.]?");
                    else
                        sb.Append('.');
                }
                else
                {
                    sb.Append(Regex.Escape(c.ToString()));
                }
            }
            if (optionalLastExtension)
                sb.Append(@"(\..*)?");
            sb.Append('$');
            return new Regex(sb.ToString(), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.Singleline);
        }
    }
}
