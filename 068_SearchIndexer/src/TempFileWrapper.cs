/*
 * Creates uniquely named scratch files in a configurable folder, fills them from a stream or a
 * byte array, and deletes them again. GenTempFileName builds the names and is also called directly
 * by AttachmentsHandler. CleanupFile retries a deletion, and CleanTemp sweeps leftover files from
 * the folder by pattern. An instance owns one generated path from construction, and Dispose
 * deletes that file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Configuration;
using BradaTro.Utilities;

namespace Search.Indexer
{
    public class TempFileWrapper: IDisposable
    {
        const string _cat = "IndexUtils";
        public TempFileWrapper(string extension)
        {
            // Only the path is computed here; the file is first created by fill.
            filename = GenTempFileName(extension);
        }

        /// <summary>
        /// Copies the stream in 16 KB blocks until Read returns 0, replacing any existing file. Any
        /// exception is logged and reported as false.
        /// </summary>
        public bool fill(Stream strm)
        {
            try
            {
                FileStream fs = File.Open(filename, FileMode.Create);
                BinaryWriter bw = new BinaryWriter(fs);
                int len = 0;
                byte[] bytes = new byte[16 * 1024];

                while ((len = strm.Read(bytes, 0, bytes.Length))> 0)
                {
                    bw.Write(bytes, 0, len);
                }

                bw.Flush();
                bw.Close();
                fs.Close();
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error: TempFileWrapper::fill exception: " + e, _cat);
                return false;
            }
            return true;
        }
        public bool fill(ref byte[] bodybytes)
        {
            try
            {
                FileStream fs = File.Open(filename, FileMode.Create);
                BinaryWriter bw = new BinaryWriter(fs);
                int len = 0;
                // A null array is treated as length 0.
                if (null != bodybytes)
                {
                    len = bodybytes.Length;
                }
                bw.Write(bodybytes, 0, len);
                bw.Flush();
                bw.Close();
                fs.Close();
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error: TempFileWrapper::fill bytes exception: " + e, _cat);
                return false;
            }
            return true;
        }

        public void cleanup()
        {
            CleanupFile(filename);
        }

        public static string GenTempFileName(string extension)
        {
            // The relative default "temp" resolves against the process's current directory.
            string path = "temp";
            if ((!string.IsNullOrEmpty(ConfigurationManager.AppSettings["TempPath"])))
            {
                path = ConfigurationManager.AppSettings["TempPath"];
            }

            Guid guid = Guid.NewGuid();

            // Example: extension ".pdf" yields temp\idx_<guid>.pdf. The extension must carry its
            // own dot, as GetExtension supplies, and "" gives a name with no extension.
            string fname = "idx_" + guid.ToString() + extension;

            return Path.Combine(path, fname);
        }

        public static void CleanupFile(string filepath)
        {
            // Tries three rounds and pauses 100 ms after each round that did not delete the file.
            // Exceptions are only logged, and a null or missing path simply runs out its rounds.
            int triesToClean = 3;
            while (triesToClean-- > 0)
            {
                try
                {
                    if ((filepath != null) && File.Exists(filepath))
                    {
                        Trace.WriteLine("Cleaning " + filepath, _cat);
                        File.Delete(filepath);

                        filepath = null;

                        break;
                    }
                }
                catch (Exception e)
                {
                    Trace.WriteLine("Error: cleanup() " + e, _cat);
                }
                Thread.Sleep(100);
            }
        }
        /// <summary>
        /// Removes idx_* files, the pattern GenTempFileName uses, and *.tmp files. File.Delete
        /// errors are not caught here, so they reach the caller.
        /// </summary>
        public static void CleanTemp()
        {
            string path = "temp";
            if ((!string.IsNullOrEmpty(ConfigurationManager.AppSettings["TempPath"])))
            {
                path = ConfigurationManager.AppSettings["TempPath"];
            }

            using (FileEnumerator fenum = new FileEnumerator(path, "idx_*"))
            {
                do
                {
                    string fname = fenum.GetFile();
                    if (!string.IsNullOrEmpty(fname))
                    {
                        Trace.WriteLine("Deleting: " + fname, _cat);
                        File.Delete(fname);
                    }
                } while (fenum.MoveNext());
            }

            using (FileEnumerator fenum = new FileEnumerator(path, "*.tmp"))
            {
                do
                {
                    string fname = fenum.GetFile();
                    if (!string.IsNullOrEmpty(fname))
                    {
                        Trace.WriteLine("Deleting: " + fname, _cat);
                        File.Delete(fname);
                    }
                } while (fenum.MoveNext());
            }
        }
        private string filename = null;
        public string FileName
        {
            get
            {
                return filename;
            }
        }

        /// <summary>
        /// Deletes this instance's file through CleanupFile, with the same retry behavior.
        /// </summary>
        public void Dispose() 
        {
            cleanup();
        }
    }
}
