/*
 * Copies the .bin and .bix files found in a source directory tree into one flat destination
 * directory, skipping subdirectories whose names begin with a dot. Main checks that both arguments
 * are existing directories, stores the destination in a static field, and starts the recursive
 * CopyBix walk, which reads that field for every copy.
 */
using System;
using System.IO;
using System.Linq;

namespace copybix
{
    class Program
    {
        private static String source  = ".";
        private static string destination = ".";

        static void Main(string[] args) {
            if (args == null || args.Length < 2) {
                Console.WriteLine("Invalid arguments!");
                Console.WriteLine();
                Console.WriteLine("Usage:");
                Console.WriteLine("copybix <source binary path> <destination path>");
            } else if (!Directory.Exists(args[0])) {
                Console.WriteLine("Source path is invalid!");
            } else if (!Directory.Exists(args[1])) {
                Console.WriteLine("Destination path is invalid!");
            } else {
                source = args[0];
                destination = args[1];
                CopyBix(source);
            }
        }

        static private void CopyBix(String path) {
            using (BradaTro.Utilities.FileEnumerator fileEnum = new BradaTro.Utilities.FileEnumerator(path, "*.*")) {
                while(true) {
                    BradaTro.Utilities.FileEnumerator.WIN32_FIND_DATA data = fileEnum.GetSystemEntry();
                    // An empty or null name is treated as the end of the listing.
                    if (String.IsNullOrEmpty(data.cFileName)) break;

                    if ((data.dwFileAttributes & FileAttributes.Directory) == 0) {
                        if (Path.GetExtension(data.cFileName).CompareTo(".bin") == 0 ||
                            Path.GetExtension(data.cFileName).CompareTo(".bix") == 0) {
                            String filepath = Path.Combine(path, data.cFileName);
                            // The last three path parts are folded into the name, so files with
                            // the same name in different folders usually get distinct
                            // destinations.
                            String dest = Path.Combine(destination, GetFileName(Path.Combine(path, data.cFileName)));

                            Console.WriteLine("copying {0} -> {1}", filepath, dest);
                            // File.Copy without overwrite throws if the destination name already
                            // exists, so such a file is reported and skipped.
                            if (File.Exists(dest)) {
                                Console.WriteLine("skipping {0}: {1} already exists", filepath, dest);
                            } else {
                                File.Copy(filepath, dest);
                            }
                        }
                    } else {
                        // Skipping dot-prefixed names also stops recursion into "." and "..".
                        if (!data.cFileName.StartsWith(".")) CopyBix(Path.Combine(path, data.cFileName));
                    }
                    // This runs for every entry, including skipped ones, so the loop always
                    // advances.
                    fileEnum.MoveNext();
                }
            }
        }

        private static String GetFileName (String path) {
            String[] paths = path.Split(Path.DirectorySeparatorChar);
            // For "a/b/c/x.bin" the parts are [a, b, c, x.bin], start is 1, and the result is
            // "bcx.bin".
            int start = Math.Max(0, paths.Length - 3);
            return String.Join("", paths, start, paths.Length - start);
        }
    }
}
