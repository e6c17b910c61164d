/*
 * Searches a document for any or all of a list of words after the dtSearch FileConverter turns it
 * into UTF-8 text, which is then passed to TextFind. String inputs become UTF-8 bytes and go
 * through the byte overloads. The byte overloads convert in memory and fall back to decoding the
 * raw bytes with Encoding.Default if anything throws. The file methods read files of at most
 * MAX_BUFFER bytes into memory and reuse the byte path; larger files, or any failure there, are
 * converted to a temporary file that is searched and then deleted, with the unconverted original
 * as a last resort.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using dtSearch.Engine;

namespace BradaTro.Utilities
{
    public class HtmlFind
    {
        /// <summary>
        /// Category name passed with every Trace message from this class.
        /// </summary>
        private const string _cat = "HtmlFind";
        /// <summary>
        /// Size limit in bytes for the in-memory route: 1024 * 80 = 81,920, so an 81,920-byte file
        /// is read into memory and an 81,921-byte file goes through a temporary file.
        /// </summary>
        private const int MAX_BUFFER = 1024 * 80;

        /// <summary>
        /// Encodes the string as UTF-8 so it passes through the same converter and fallback as raw
        /// bytes; -1 comes back when no match is reported.
        /// </summary>
        public static int FindAny(string sourceString, string[] wordsList, bool substringSearch) {
            System.Diagnostics.Trace.WriteLine("FindAnyInString: , words: " + wordsList.Length, _cat);
            return FindAny(Encoding.UTF8.GetBytes(sourceString), wordsList, substringSearch);
        }


        /// <summary>
        /// Searches the converted string, so the returned position refers to the converted text
        /// rather than to an offset in the input bytes.
        /// </summary>
        public static int FindAny(byte[] source, string[] wordsList, bool substringSearch)
        {
            System.Diagnostics.Trace.WriteLine("FindAnyInBytes: , words: " + wordsList.Length, _cat);
            try {
                FileConverter converter = new FileConverter();
                converter.InputBytes = source;
                converter.OutputToString = true;
                converter.OutputFormat = OutputFormats.itUTF8;
                converter.Flags = ConvertFlags.dtsConvertInputIsHtml | ConvertFlags.dtsConvertInputIsNotHtml;
                converter.Execute();
                int pos = TextFind.FindAny(converter.OutputString, wordsList, substringSearch);
                System.Diagnostics.Trace.WriteLine("Found: " + pos, _cat);
                return pos;
            }
            catch (Exception ex) {
                // Any failure in setting up or running the converter, or in the search itself,
                // lands here; the raw bytes are then searched without conversion, so any markup in
                // the input stays in the searched text.
                System.Diagnostics.Trace.WriteLine("Warning: " + ex, _cat);
                // use default encoding
                return TextFind.FindAny(Encoding.Default.GetString(source),  wordsList, substringSearch);
            }            
        }


        /// <summary>
        /// Tries up to three routes in order: in memory for files no larger than MAX_BUFFER,
        /// conversion to a temporary file, then a direct read of the original file; a later route
        /// runs only if the earlier ones did not return.
        /// </summary>
        public static int FindAnyInFile(string inFile, string[] wordsList, bool substringSearch) {
            System.Diagnostics.Trace.WriteLine("FindAnyInFile: " + inFile + ", words: " + wordsList.Length, _cat);
            // Stays null until the second stage picks a temporary path; the finally block uses
            // that to decide whether there is anything to delete.
            string tempFile = null;
            try
            {
                using (FileStream stream = new FileStream(inFile, FileMode.Open, FileAccess.Read))
                {
                    if (stream.Length <= MAX_BUFFER)
                    {
                        // search in memory
                        System.Diagnostics.Trace.WriteLine("Search in-memory, size: " + stream.Length, _cat);
                        byte[] source = new byte[stream.Length];
                        stream.Read(source, 0, (int)stream.Length);
                        return FindAny(source, wordsList, substringSearch);
                    }
                }
            }
            catch (Exception ex) { 
                // Failures such as a missing or locked file are only logged; control moves on to
                // the temporary-file route, which opens the file again.
                System.Diagnostics.Trace.WriteLine("Error: " + ex, _cat); 
            }
            try
            {
                // A non-empty TempPath app setting puts the temporary file in that directory under
                // a new GUID name; otherwise Path.GetTempFileName creates an empty file in the
                // user's temp folder.
                if (!String.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["TempPath"]))
                {
                    string dir = System.Configuration.ConfigurationManager.AppSettings["TempPath"];
                    tempFile = Path.Combine(dir, Guid.NewGuid().ToString() + ".tmp");
                }
                else
                {
                    tempFile = Path.GetTempFileName();
                }
                System.Diagnostics.Trace.WriteLine("Convert to: " + tempFile, _cat);
                FileConverter converter = new FileConverter();
                converter.InputFile = inFile;
                converter.OutputFile = tempFile;
                converter.OutputFormat = OutputFormats.itUTF8;
                converter.Flags = ConvertFlags.dtsConvertInputIsHtml | ConvertFlags.dtsConvertInputIsNotHtml;
                // Writes the converted text to tempFile as UTF-8, which is why the reader below
                // opens it with Encoding.UTF8.
                converter.Execute();
                // use FileStreamReader because of buffering (to allow to open large files)
                System.Diagnostics.Trace.WriteLine("Searching", _cat);
                using (StreamReader sr = new StreamReader(tempFile, Encoding.UTF8))
                {
                    int res = TextFind.FindAny(sr, wordsList, substringSearch);
                    System.Diagnostics.Trace.WriteLine("Found: " + res, _cat);
                    return res;
                }
            }
            catch (Exception ex)
            {
                // Reached when picking the path, converting or searching the converted file
                // throws; the original file is then read with byte-order-mark detection and no
                // conversion, and an exception here reaches the caller after the finally block
                // runs.
                System.Diagnostics.Trace.WriteLine("Error: " + ex, _cat);
                // use default encoding
                using (StreamReader sr = new StreamReader(inFile, true))
                {
                    int res = TextFind.FindAny(sr, wordsList, substringSearch);
                    System.Diagnostics.Trace.WriteLine("Found: " + res, _cat);
                    return res;
                }
            }
            finally
            {
                // Runs on every exit from the second stage, the fallback included, so the
                // temporary file is removed whether or not conversion succeeded.
                if (tempFile != null)
                {
                    File.Delete(tempFile);
                }
            }
        }


        /// <summary>
        /// Same as the string FindAny: encodes as UTF-8 and uses the byte overload.
        /// </summary>
        public static Dictionary<string, List<int>> FindAll(string sourceString, string[] wordsList, bool substringSearch)
        {
            System.Diagnostics.Trace.WriteLine("FindAllInString: , words: " + wordsList.Length, _cat);
            return FindAll(Encoding.UTF8.GetBytes(sourceString), wordsList, substringSearch);            
        }


        /// <summary>
        /// Maps each reported word to its positions in the converted text; on any failure the raw
        /// bytes are decoded with Encoding.Default and searched instead.
        /// </summary>
        public static Dictionary<string, List<int>> FindAll(byte[] source, string[] wordsList, bool substringSearch)
        {
            try
            {
                System.Diagnostics.Trace.WriteLine("FindAllInBytes: , words: " + wordsList.Length, _cat);
                FileConverter converter = new FileConverter();
                converter.InputBytes = source;
                converter.OutputToString = true;
                converter.OutputFormat = OutputFormats.itUTF8;
                converter.Flags = ConvertFlags.dtsConvertInputIsHtml | ConvertFlags.dtsConvertInputIsNotHtml;
                converter.Execute();
                Dictionary<string, List<int>> pos = TextFind.FindAll(converter.OutputString, wordsList, substringSearch);
                // Count is the number of distinct words found, not the number of matches.
                System.Diagnostics.Trace.WriteLine("Found: " + pos.Count, _cat);
                return pos;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: " + ex, _cat);
                // use default encoding
                return TextFind.FindAll(Encoding.Default.GetString(source), wordsList, substringSearch);
            }
        }


        /// <summary>
        /// Follows the same three routes, temp-file naming and clean-up as FindAnyInFile, but
        /// collects every reported position per word.
        /// </summary>
        public static Dictionary<string, List<int>> FindAllInFile(string inFile, string[] wordsList, bool substringSearch)
        {
            System.Diagnostics.Trace.WriteLine("FindAllInFile: " + inFile + ", words: " + wordsList.Length, _cat);
            string tempFile = null;
            try
            {
                using (FileStream stream = new FileStream(inFile, FileMode.Open, FileAccess.Read))
                {
                    if (stream.Length <= MAX_BUFFER)
                    {
                        // search in memory
                        System.Diagnostics.Trace.WriteLine("Search in-memory, size: " + stream.Length, _cat);
                        byte[] source = new byte[stream.Length];
                        stream.Read(source, 0, (int)stream.Length);
                        return FindAll(source, wordsList, substringSearch);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: " + ex, _cat);
            }
            try
            {
                if (!String.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["TempPath"]))
                {
                    string dir = System.Configuration.ConfigurationManager.AppSettings["TempPath"];
                    tempFile = Path.Combine(dir, Guid.NewGuid().ToString() + ".tmp");
                }
                else
                {
                    tempFile = Path.GetTempFileName();
                }
                System.Diagnostics.Trace.WriteLine("Convert to: " + tempFile, _cat);
                FileConverter converter = new FileConverter();
                converter.InputFile = inFile;
                converter.OutputFile = tempFile;
                converter.OutputFormat = OutputFormats.itUTF8;
                converter.Flags = ConvertFlags.dtsConvertInputIsHtml | ConvertFlags.dtsConvertInputIsNotHtml;
                converter.Execute();
                // use FileStreamReader because of buffering (to allow to open large files)
                System.Diagnostics.Trace.WriteLine("Searching", _cat);
                using (StreamReader sr = new StreamReader(tempFile, Encoding.UTF8))
                {
                    Dictionary<string, List<int>> res = TextFind.FindAll(sr, wordsList, substringSearch);
                    System.Diagnostics.Trace.WriteLine("Found: " + res.Count, _cat);
                    return res;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: " + ex, _cat);
                // use default encoding
                using (StreamReader sr = new StreamReader(inFile, true))
                {
                    Dictionary<string, List<int>> res = TextFind.FindAll(sr, wordsList, substringSearch);
                    System.Diagnostics.Trace.WriteLine("Found: " + res.Count, _cat);
                    return res;
                }
            }
            finally
            {
                if (tempFile != null)
                {
                    File.Delete(tempFile);
                }
            }
        }
    }
}
