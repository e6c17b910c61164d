/*
 * Moves every .bin and .bix file found under a source directory tree into a single flat
 * destination directory, naming each one from its last path parts. Main checks both paths and
 * stores them, plus the pause-file path, in static fields, then calls MoveBix. MoveBix walks the
 * tree recursively with FileEnumerator and reads those fields. While a stop.lck file exists in the
 * destination, the run pauses after the current file.
 */
using System;
using System.Linq;
using BradaTro.Utilities;
using System.IO;
using System.Threading;

namespace copybix
{
    class Program
    {
        private static string source = ".";
        private static string destination = ".";
        /// <summary>
        /// Set by Main before MoveBix runs, so MoveBix can read it without a null check.
        /// </summary>
        private static string stopFile;

        static void Main(string[] args)
        {
            // Arguments beyond the first two are ignored.
            if (args == null || args.Length < 2)
            {
                Console.WriteLine("Invalid arguments!");
                Console.WriteLine();
                Console.WriteLine("Usage:");
                Console.WriteLine("movebix <source binary path> <destination path>");
                return;
            }

            if (!Directory.Exists(args[0]))
            {
                Console.WriteLine("Source path is invalid!");
                return;
            }

            if (!Directory.Exists(args[1]))
            {
                Console.WriteLine("Destination path is invalid!");
                return;
            }

            source = args[0];
            destination = args[1];
            stopFile = Path.Combine(destination, "stop.lck");

            MoveBix(source);
        }

        private static void MoveBix(string path)
        {
            // The using block disposes the enumerator when this folder's walk ends, even if a move
            // throws.
            using (FileEnumerator enumerator = new FileEnumerator(path, "*.*"))
            {
                FileEnumerator.WIN32_FIND_DATA item;
                // This local source hides the static field of the same name inside this method.
                string source, target;

                // Loop through all the filenames.
                while (true)
                {
                    // Fill in the item from unmanaged code
                    item = enumerator.GetSystemEntry();

                    // Exit loop when there are no more item
                    if (String.IsNullOrEmpty(item.cFileName))
                        break;

                    // Process the file
                    if ((item.dwFileAttributes & FileAttributes.Directory) == 0)
                    {
                        // CompareTo is case-sensitive, so an upper-case extension such as ".BIN"
                        // does not match and the file stays where it is.
                        if (Path.GetExtension(item.cFileName).CompareTo(".bin") == 0 ||
                            Path.GetExtension(item.cFileName).CompareTo(".bix") == 0)
                        {
                            source = Path.Combine(path, item.cFileName);
                            // The destination is flat, so every file lands directly in it under
                            // the name GetFileName builds from its full path.
                            target = Path.Combine(destination, GetFileName(Path.Combine(path, item.cFileName)));

                            Console.WriteLine("moving {0} -> {1}", source, target);
                            // File.Move throws if the target already exists, so such a file is
                            // reported and left in place.
                            if (File.Exists(target))
                            {
                                Console.WriteLine("skipping {0}: {1} already exists", source, target);
                            }
                            else
                            {
                                File.Move(source, target);
                            }

                            // This check runs after each matching file, whether it was moved or
                            // skipped, and then polls every five seconds until the file is
                            // deleted.
                            if( File.Exists( stopFile ) )
                            {
                                Console.WriteLine("Pausing copy...");
                                while( File.Exists(stopFile) )
                                    Thread.Sleep(5000);
                                Console.WriteLine("Resuming copy...");
                            }
                        }

                    }
                    else
                    {
                        // Ignore entries starting with a dot, including . and ..
                        if (!item.cFileName.StartsWith("."))
                            MoveBix(Path.Combine(path, item.cFileName));
                    }

                    // A subfolder is fully walked by the recursive call before this advance, so
                    // the walk goes depth-first.
                    enumerator.MoveNext();

                }
            }
        }

        private static string GetFileName(string path)
        {
            // The path is split only on DirectorySeparatorChar.
            string[] items = path.Split(Path.DirectorySeparatorChar);
            // Joins the last two folder names and the file name with no separator, e.g.
            // "src\2021\07\a.bin" becomes "202107a.bin"; shallower paths keep all parts.
            int start = Math.Max(0, items.Length - 3);
            // The join takes items.Length - start parts beginning at start, so a bare "a.bin"
            // gives one part and returns "a.bin" unchanged.
            return string.Join("", items, start, items.Length - start);
        }
    }
}
