/*
 * Expands compressed attachments into further AttachmentInfo entries, which are appended to the
 * attachment list of a shared AttachmentsHandler. The public Process takes one attachment, opens
 * it as a zip either from memory or from a temp file, and ProcessInternal walks its entries. Each
 * entry is kept in memory when it fits the handler's remaining memory budget and is written to a
 * temp file otherwise. Entries that are themselves compressed are expanded by calling Process
 * again. Limits on extension, entry size, file count and nesting come from the handler, and its
 * StopEvent can end the work at any point.
 */
using System;
using System.Collections.Generic;
using ICSharpCode.SharpZipLib.Zip;
using System.Diagnostics;
using System.IO;

using Search.Common;

namespace Search.Indexer
{    
    internal class RecursiveUnzipEx
    {
        /// <summary>
        /// Both counters belong to the instance and only ever grow. numberRecursions counts every
        /// archive expanded through Process, not the current depth.
        /// </summary>
        private int numberOfFiles = 0;
        private int numberRecursions = 0;

        private AttachmentsHandler ah;

        public int InMemorySize
        {
            get
            {
                return ah.InMemorySize;
            }
            set
            {
                ah.InMemorySize = value;
            }
        }

        public int TotalSize 
        {
            get
            {
                return ah.TotalSize;
            }
            set
            {
                ah.TotalSize = value;
            }
        }

        public int AvailableMemory
        {
            get
            {
                // The remaining budget is the handler's limit minus bytes held in memory. Example:
                // with a limit of 50 MB and 30 MB held, 20 MB remains, so a 25 MB entry goes to a
                // temp file.
                return ah.AvailableMemory - InMemorySize;
            }
        }

        internal List<AttachmentInfo> Attachments
        {
            get
            {
                return ah.Attachments;
            }
        }

        private string _cat = "IndexDecompress";

        public RecursiveUnzipEx(AttachmentsHandler _ah)
        {
            ah = _ah;
        }

        public bool Process(AttachmentInfo ai)
        {            
            // A stop throws instead of returning, so it unwinds through every nested level. The
            // catch blocks below let this through.
            if(ah.StopEvent.WaitOne(0, true))
            {
                throw new SearchException(SearchError.StopRequested);
            }

            if (!ai.Decompress)
            {
                return false;
            }

            numberRecursions++;
            // Past the limit, the archive is reported as handled (true) but is not expanded.
            // Because this return comes before the try, its data or temp file is not released
            // here.
            if (numberRecursions > ah.MaxDecompressRecursion)
            {
                Trace.WriteLine("Warning: recursive limit reached", _cat);
                return true;
            }
            try
            {
                if (ai.InMemory)
                {
                    // The archive's own bytes are removed from the counters up front, because the
                    // finally block below discards them once its entries are extracted.
                    InMemorySize -= ai.AttachmentSize;
                    TotalSize -= ai.AttachmentSize;
                    return Process(ai.AttachmentData, ai);                    
                }
                else
                {
                    TotalSize -= ai.AttachmentSize;
                    return Process(ai.AttachmentAsTempFile, ai);
                }
            }
            finally 
            {
                // The archive's memory and temp file are released whether expansion succeeded or
                // not. Only the extracted entries are kept.
                ai.AttachmentData = null;
                if (!String.IsNullOrEmpty(ai.AttachmentAsTempFile))
                {
                    TempFileWrapper.CleanupFile(ai.AttachmentAsTempFile);
                    ai.AttachmentAsTempFile = null;
                }
            }
        }

        private bool Process(byte[] zippedbytes, AttachmentInfo parentAi)
        {
            Trace.WriteLine("Processing zip file in memory. Original name: " + parentAi.FileName + " recursion level " + numberRecursions, _cat);
            if (zippedbytes == null)
            {
                return false;
            }

            using(MemoryStream ms = new MemoryStream(zippedbytes))
            {
                ZipFile zFile = null;
                try
                {
                    zFile = new ZipFile(ms);
                    ProcessInternal(zFile, parentAi); 
                    return true;
                }
                catch (Exception ex)
                {
                    // Any failure other than a stop, such as a corrupt archive, is traced and
                    // returns false, so the caller can continue.
                    if (ah.StopEvent.WaitOne(0, true))
                        throw;
                    Trace.WriteLine("Error: exception processing zipfile " + ex, _cat);
                    return false;
                }
                finally
                {
                    if (zFile != null)
                        zFile.Close();
                }
            }

        }

        private bool Process(string zipFileName, AttachmentInfo parentAi)
        {
            Trace.WriteLine("Processing zip file on disk: " + zipFileName + ". Original name: " + parentAi.FileName + " recursion level " + numberRecursions, _cat);            
            
            ZipFile zFile = null;
            try
            {
                zFile = new ZipFile(zipFileName);
                ProcessInternal(zFile, parentAi);
                return true;
            }
            catch (Exception ex)
            {
                if (ah.StopEvent.WaitOne(0, true))
                    throw;
                Trace.WriteLine("Error: exception processing zipfile " + ex, _cat);
                return false;
            }
            finally
            {
                if (zFile != null)
                    zFile.Close();
            }
        }

        private void ProcessInternal(ZipFile zFile, AttachmentInfo parentAi)
        {
            // Entries are checked in order: not a file, extension not whitelisted, or larger than
            // MaxFileSize are skipped. The file-count limit ends the loop.
            foreach (ZipEntry zipEntry in zFile)
            {
                if (zipEntry.IsFile)
                {
                    Trace.WriteLine("-> " + zipEntry.Name, _cat);
                    string ext = FileExtension.GetExtension(zipEntry.Name);
                    if (!ah.AttachmentsOptions.WhitelistDictionary.ContainsKey(ext))
                    {
                        Trace.WriteLine("Ignoring", _cat);
                        continue;
                    }

                    if (zipEntry.Size > ah.MaxFileSize)
                    {
                        Trace.WriteLine("Attachment is too big", _cat);
                        continue;
                    }

                    // The check runs before the count is raised. With MaxFilesDecompress at 10,
                    // the loop breaks once 11 entries have been added, counting entries from
                    // nested archives too.
                    if (numberOfFiles > ah.MaxFilesDecompress)
                    {
                        Trace.WriteLine("Maximum number of files to decompress is reached", _cat);
                        break;
                    }
                    try
                    {
                        AttachmentInfo ai = new AttachmentInfo();
                        ai.FileName = Path.Combine(parentAi.FileName, zipEntry.Name);
                        ai.Extension = ext;
                        ai.AttachmentSize = (int)zipEntry.Size;
                        ai.DtsType = ah.AttachmentsOptions.WhitelistDictionary[ext].InputType;
                        if (ah.AttachmentsOptions.CompressedDictionary.ContainsKey(ext))
                        {
                            // Only extensions in the compressed dictionary are marked for
                            // expansion, which triggers the recursive call below.
                            ai.Decompress = true;
                        }
                        if (ai.AttachmentSize < AvailableMemory)
                        {
                            Trace.WriteLine("Decompress in memory size: " + ai.AttachmentSize, _cat);
                            ai.InMemory = true;
                            ai.AttachmentData = new byte[ai.AttachmentSize];
                            Stream s = zFile.GetInputStream(zipEntry);
                            int read = 0;
                            // The entry is read with a single Read call. The counters grow by the
                            // byte count actually returned.
                            read = s.Read(ai.AttachmentData, 0, ai.AttachmentSize);
                            Trace.WriteLine("Decompressed: " + read, _cat);
                            InMemorySize += read;
                            TotalSize += read;
                        }
                        else
                        {
                            ai.InMemory = false;
                            ai.AttachmentAsTempFile = TempFileWrapper.GenTempFileName(ai.Extension);
                            Trace.WriteLine("Decompress in file: " + ai.AttachmentAsTempFile, _cat);
                            byte[] buff = new byte[ah.ChunkSize];
                            int total = 0;

                            Stream s = zFile.GetInputStream(zipEntry);
                            using(FileStream fs = new FileStream(ai.AttachmentAsTempFile, FileMode.Create))
                            {
                                int iRead = 0;
                                // The copy stops at the declared size or at end of stream. The
                                // stop event is checked after each chunk of ChunkSize bytes.
                                while (total < ai.AttachmentSize &&
                                       (iRead = s.Read(buff, 0, Math.Min(buff.Length, ai.AttachmentSize - total))) > 0)
                                {
                                    fs.Write(buff, 0, iRead);
                                    total += iRead;
                                    if(ah.StopEvent.WaitOne(0, true))
                                    {
                                        throw new SearchException(SearchError.StopRequested);
                                    }

                                }
                            }
                            Trace.WriteLine("Decompressed: " + total, _cat);
                            // Temp-file entries add to TotalSize only, never to InMemorySize.
                            TotalSize += ai.AttachmentSize;
                        }

                        Attachments.Add(ai);
                        numberOfFiles++;

                        if (ai.Decompress)
                        {
                            Trace.WriteLine("Recursive decompression is required", _cat);
                            // The nested archive is added to Attachments before it is expanded, so
                            // its own entry and its contents both appear in the list.
                            Process(ai);
                        }


                    }
                    catch (Exception ex)
                    {
                        // A failure on one entry, including a nested archive, is logged and the
                        // loop moves on to the next entry, unless a stop has been requested.
                        if (ah.StopEvent.WaitOne(0, true))
                            throw;
                        Trace.WriteLine("Warning: Failed to extract individual file. Will continue " + ex, _cat);
                    }
                }
            }
        }
    }
}
