/*
 * Pulls a message's attachments from the mail store, limits how many and how large they may be,
 * and turns them into Unicode text for indexing. PreProcessAttachments filters the raw attachment
 * array into AttachmentInfo entries, and RetrieveAttachments downloads each entry into memory or
 * into a temp file. Decompress hands entries flagged as compressed to RecursiveUnzipEx, and
 * ConvertAttachments converts the other entries to strings or converted files. RetrieveAttachments
 * and ConvertAttachments keep two shared byte counters, InMemorySize and TotalSize.
 * AvailableMemory, derived from them, decides where each payload is held. A failure on one
 * attachment is logged and that attachment is skipped, so the rest of the batch continues.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Configuration;
using System.Diagnostics;
using System.IO;

using Store.Core;
using Store.Dal.Elements.Email;
using Search.Common;
using BradaTro.Ada.Security;

namespace Search.Indexer
{
    class AttachmentsHandler
    {
        /// <summary>
        /// Trace category used by every Trace.WriteLine call in this class.
        /// </summary>
        const string _cat = "IndexAttachments";
        /// <summary>
        /// Raw attachments passed to the constructor; only PreProcessAttachments reads them.
        /// </summary>
        private Attachment[] attToIndex = null;
        /// <summary>
        /// Work list shared by all stages. PreProcessAttachments appends to it, RetrieveAttachments
        /// removes entries it fails to fetch, and the later stages walk it by index.
        /// </summary>
        private List<AttachmentInfo> attachments = null;
        /// <summary>
        /// Polled with a zero timeout during retrieval and conversion; once set, a SearchException
        /// with OperationCancelled is thrown.
        /// </summary>
        private ManualResetEvent stopEvent = null;
        private System.Guid databaseId;
        private int messageId;
        GenericSearchConfiguration.IndexingOptions.AttachmentsIndexing attachmentsOptions;
        internal List<AttachmentInfo> Attachments
        {
            get { return attachments; }
        }

        public ManualResetEvent StopEvent
        {
            get { return stopEvent; }
        }

        public GenericSearchConfiguration.IndexingOptions.AttachmentsIndexing AttachmentsOptions
        {
            get { return attachmentsOptions; }
        }
        
        /// <summary>
        /// Byte budget for payloads held in memory, 15 MB (15,728,640 bytes) by default. The
        /// constructor reads no config key for it; only the setter changes it.
        /// </summary>
        private int maxMemoryToUse = 15 * 1024 * 1024;
        private int maxFiles = 100;
        /// <summary>
        /// Default 20 MB; attachments whose declared size is larger are dropped in
        /// PreProcessAttachments.
        /// </summary>
        private int maxFileSize = 20 * 1024 * 1024;
        private int maxFilesDecompress = 50;
        private int maxDecompressRecursion = 3;
        /// <summary>
        /// Number of bytes requested per store call when an attachment is streamed to a temp file.
        /// </summary>
        private int chunkSize = 5 * 1024 * 1024;

        public int MaxFiles
        {
            get { return maxFiles; }
        }
        public int MaxFileSize
        {
            get { return maxFileSize; }
        }
        public int MaxFilesDecompress
        {
            get { return maxFilesDecompress; }
        }
        public int MaxDecompressRecursion
        {
            get { return maxDecompressRecursion; }
        }
        public int ChunkSize
        {
            get { return chunkSize; }
            set { chunkSize = value; }
        }

        public int MaxMemoryToUse
        {
            get { return maxMemoryToUse; }
            set { maxMemoryToUse = value; }
        }
        
        /// <summary>
        /// Bytes currently held in AttachmentData or AttachmentAsString across entries;
        /// RetrieveAttachments resets it to zero.
        /// </summary>
        private int inMemorySize = 0;
        /// <summary>
        /// Bytes held in memory plus those in temp files, as far as this class accounts for them.
        /// </summary>
        private int totalSize = 0;

        public int InMemorySize
        {
            get { return inMemorySize; }
            set { inMemorySize = value; }
        }
        public int TotalSize
        {
            get { return totalSize; }
            set { totalSize = value; }
        }
        public int AvailableMemory
        {
            // Example: with the 15 MB budget and 4 MB already held, 11 MB remain. The value can go
            // negative, because in-memory loads add actual lengths after a decision based on
            // declared size.
            get { return MaxMemoryToUse - InMemorySize; }
        }
        public AttachmentsHandler(Attachment[] _attToIndex, ManualResetEvent _stopEvent, Guid _databaseId, int _messageId,
            GenericSearchConfiguration.IndexingOptions.AttachmentsIndexing _attachmentsOptions)
        {
            attToIndex = _attToIndex;
            stopEvent = _stopEvent;
            databaseId = _databaseId;
            attachmentsOptions = _attachmentsOptions;
            messageId = _messageId;

            // Sizes the list to the raw array when there is one, since no more entries than that
            // can be added.
            if ((attToIndex == null) || (attToIndex.Length == 0))
            {
                attachments = new List<AttachmentInfo>();
            }
            else
            {
                attachments = new List<AttachmentInfo>(attToIndex.Length);
            }

            // Optional overrides from app settings. max_files and max_recursion are plain counts,
            // while chunk_size and max_attachment_size are in megabytes, so "5" becomes 5,242,880
            // bytes. A value that is not an integer makes int.Parse throw.
            if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["max_files"]))
            {
                maxFiles = int.Parse(ConfigurationManager.AppSettings["max_files"]);
            }
            if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["chunk_size"]))
            {
                chunkSize = int.Parse(ConfigurationManager.AppSettings["chunk_size"]) * 1024 * 1024;
            }
            if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["max_attachment_size"]))
            {
                maxFileSize = int.Parse(ConfigurationManager.AppSettings["max_attachment_size"]) * 1024 * 1024;
            }
            if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["max_recursion"]))
            {
                maxDecompressRecursion = int.Parse(ConfigurationManager.AppSettings["max_recursion"]);
            }
        }

        // return estimated size in bytes
        public int PreProcessAttachments(out int indexableAttachments, out int decompressableAttachments)
        {
            // Returns the sum of declared sizes of the accepted entries; the out parameters report
            // how many were accepted and how many of those are flagged for decompression.
            int estimatedSize = 0;

            decompressableAttachments = 0;
            indexableAttachments = 0;

            // no attachments
            if ((attToIndex == null) || (attToIndex.Length == 0)) 
            {
                return 0;
            }

            Trace.WriteLine("PreProcess " + attToIndex.Length + " attachments", _cat);

            foreach (Attachment att in attToIndex)
            {
                // The cap counts entries already accepted, so with the default of 100 the loop
                // stops once 100 have passed the size and whitelist checks.
                if (attachments.Count >= maxFiles)
                {
                    Trace.WriteLine("Maximum number of attachments to extract is reached", _cat);
                    break;
                }
                // A size exactly equal to maxFileSize is still accepted.
                if (att.Size > maxFileSize)
                {
                    Trace.WriteLine("Attachment is too big: " + att.FileName, _cat);
                    continue;
                }

                // Extensions come back dot-prefixed and lower-cased, so whitelist keys must have
                // that form, such as ".pdf", because the dictionary lookup is case-sensitive.
                string extension = FileExtension.GetExtension(att.FileName);
                if (!attachmentsOptions.WhitelistDictionary.ContainsKey(extension))
                {
                    continue;
                }

                AttachmentInfo attInfo = new AttachmentInfo();
                attInfo.FileName = att.FileName;
                attInfo.Extension = extension;
                attInfo.AttachmentSize = att.Size;
                attInfo.DtsType = attachmentsOptions.WhitelistDictionary[extension].InputType;
                attInfo.AttachmentId = att.AttachmentId;
                attInfo.MessageId = messageId;

                // An extension on both lists is indexed and also marked for decompression, which
                // makes ConvertAttachments skip it.
                if (attachmentsOptions.CompressedDictionary.ContainsKey(extension))
                {
                    decompressableAttachments++;
                    attInfo.Decompress = true;
                }

                attachments.Add(attInfo);

                estimatedSize += attInfo.AttachmentSize;
            }

            Trace.WriteLine("Attachments to index " + attachments.Count + " estimated size " + estimatedSize, _cat);
            indexableAttachments = attachments.Count;
            return estimatedSize;
        }

        /// <summary>
        /// Retrieve attachments
        /// </summary>
        /// <returns>Count resulting attachments, -1 on error</returns>
        public int RetrieveAttachments()
        {
            // Counters restart at zero, so this method must run before any stage that adjusts
            // them.
            InMemorySize = 0;
            TotalSize = 0;

            try
            {
                // All store calls run inside this context scope, which is disposed when the loop
                // ends or an exception escapes.
                using (AdaCallContext ac = AdaCallContext.Enter(false))
                {
                    Store.Core.EmailMessageRetrieval emr = new EmailMessageRetrieval();
                    int count = 0;

                    // A while loop with a manual index is used because a failed entry is removed
                    // in place and the next entry slides into the same index.
                    while (count < attachments.Count)
                    {
                        AttachmentInfo info = attachments[count];

                        Trace.WriteLine(">> Retrieving: " + info.FileName + ", available memory: " + AvailableMemory, _cat);

                        try
                        {
                            int begin = 0;
                            int current = 0;
                            string eTag = null;

                            // Example: with 15 MB available, a 4 MB attachment is loaded into
                            // memory and leaves about 11 MB; a following 12 MB attachment then
                            // goes to a temp file.
                            if (info.AttachmentSize < AvailableMemory)
                            {
                                info.InMemory = true;
                                // In memory, the attachment is fetched in a single call from
                                // offset 0, requesting its full declared size.
                                begin = info.AttachmentSize;
                                info.AttachmentData = emr.GetAttachmentStream(databaseId, info.MessageId, info.AttachmentId, 0, ref begin, out eTag);
                                Trace.WriteLine("<< Retrieved " + eTag + ", in memory size: " + info.AttachmentData.Length, _cat);
                                InMemorySize += info.AttachmentData.Length;
                                TotalSize += info.AttachmentData.Length;
                                count++;
                            }
                            else
                            {
                                byte[] data = null;
                                info.InMemory = false;
                                // For the temp file path each call requests chunkSize bytes
                                // starting at offset current.
                                begin = chunkSize;
                                int totalSize = 0;
                                info.AttachmentAsTempFile = TempFileWrapper.GenTempFileName(info.Extension);
                                Trace.WriteLine(">> Retrieving to temp file " + info.AttachmentAsTempFile, _cat);
                                using (FileStream fs = new FileStream(info.AttachmentAsTempFile, FileMode.Create))
                                {
                                    // Streaming stops when the store returns null or an empty
                                    // chunk, or when the offset reaches the value the call left in
                                    // begin.
                                    while ((data = emr.GetAttachmentStream(databaseId, messageId, info.AttachmentId, current, ref begin, out eTag)) != null)
                                    {
                                        Trace.WriteLine("Retrieving chunk size: " + data.Length, _cat);
                                        if (data.Length == 0)
                                        {
                                            break;
                                        }
                                        fs.Write(data, 0, data.Length);
                                        current += data.Length;
                                        if (current >= begin)
                                        {
                                            break;
                                        }
                                        begin = chunkSize;
                                        totalSize += data.Length;

                                        // The cancellation exception is caught by the
                                        // per-attachment handler below, so this attachment is
                                        // removed and the loop moves on to the next one.
                                        if (StopEvent.WaitOne(0, true))
                                        {
                                            throw (new SearchException(SearchError.OperationCancelled));
                                        }
                                    }
                                }
                                Trace.WriteLine("<< Retrieved " + eTag + ", tempfile size: " + totalSize, _cat);
                                TotalSize += totalSize;
                                count++;
                            }
                        }
                        catch (Exception e)
                        {
                            Trace.WriteLine("Warning: failed to retrieve attachment. Will ignore this one and continue " + e, _cat);

                            // The index is not advanced, so the entry that shifts into this slot
                            // is processed next.
                            attachments.RemoveAt(count);
                            continue;
                        }
                    }
                }
                // Returns how many entries survived retrieval; -1 means the setup or the loop
                // itself failed outside the per-attachment handling.
                return attachments.Count;
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error: failed to retrieve attachments: " + e, _cat);
                return -1;
            }
        }
        public int Decompress()
        {
            int decompressedCount = 0;
            try
            {
                // Only entries flagged in PreProcessAttachments are touched. A failed entry stays
                // in the list and is still skipped by ConvertAttachments, because its flag is
                // unchanged.
                for (int i = 0; i < attachments.Count; i++)
                {
                    AttachmentInfo attInfo = attachments[i];
                    if (attInfo.Decompress)
                    {
                        Trace.WriteLine(">> Decompressing: " + attInfo.FileName + ", available memory: " + AvailableMemory, _cat);

                        try
                        {
                            // A fresh RecursiveUnzipEx is created for each attachment and receives
                            // this handler.
                            RecursiveUnzipEx ru = new RecursiveUnzipEx(this); 
                            // Process returning true is the only case counted in
                            // decompressedCount; false and exceptions are logged and skipped.
                            if (ru.Process(attInfo))
                            {
                                Trace.WriteLine("<< Decompressed ok, new avail memory:" + AvailableMemory + ", total size:" + TotalSize, _cat);
                                decompressedCount++;
                            }
                            else
                            {
                                Trace.WriteLine("Warning: failed to decompress. Will ignore this one and continue", _cat);
                            }
                        }
                        catch (Exception e)
                        {
                            Trace.WriteLine("Warning: failed to decompress. Will ignore this one and continue " + e, _cat);
                        }
                    }
                }
            }
            catch (Exception e) 
            {
                Trace.WriteLine("Error: failed to decompress attachments: " + e, _cat);
            }
            return decompressedCount;
        }

        public int ConvertAttachments()
        {
            // Counts successfully converted attachments rather than bytes.
            int sizeConverted = 0;
            try
            {
                for (int i = 0; i < attachments.Count; i++)
                {
                    // This check is outside the per-item try, so cancellation goes to the outer
                    // catch and the method returns the count converted so far.
                    if (StopEvent.WaitOne(0, true))
                    {
                        throw (new SearchException(SearchError.OperationCancelled));
                    }
                    AttachmentInfo attInfo = attachments[i];
                    // Entries flagged for decompression are left to Decompress and are not
                    // converted here.
                    if (attInfo.Decompress == false)
                    {

                        bool convertSuccess = false;
                        Trace.WriteLine(">> Converting: " + attInfo.FileName + ", available memory: " + AvailableMemory, _cat);

                        try
                        {
                            using (TextConverter tc = new TextConverter())
                            {
                                if (attInfo.InMemory)
                                {
                                    // The raw bytes are taken off both counters before conversion,
                                    // and only a successful result adds anything back.
                                    InMemorySize -= attInfo.AttachmentData.Length;
                                    TotalSize -= attInfo.AttachmentData.Length;
                                    convertSuccess = tc.ConvertBytesToUnicodeText(attInfo.AttachmentData, attInfo.DtsType);
                                    if (convertSuccess)
                                    {
                                        attInfo.AttachmentAsString = tc.GetOutput();
                                        Trace.WriteLine("<< Converted in memory ok. Resulting size: " + attInfo.AttachmentAsString.Length, _cat);
                                        // Counted at two bytes per char: a result of 300,000 chars
                                        // adds 600,000 bytes.
                                        InMemorySize += attInfo.AttachmentAsString.Length * 2;
                                        TotalSize += attInfo.AttachmentAsString.Length * 2;
                                    }
                                }
                                else
                                {
                                    // The file's declared size leaves TotalSize whichever
                                    // conversion path is taken below.
                                    TotalSize -= attInfo.AttachmentSize;
                                    // The text is pulled into memory only if twice the file size
                                    // fits. For example, a 4 MB file needs 8 MB of available
                                    // memory; otherwise the text goes to a new temp file.
                                    if (attInfo.AttachmentSize * 2 < AvailableMemory)
                                    {
                                        convertSuccess = tc.ConvertFileToUnicodeText(attInfo.AttachmentAsTempFile);
                                        if (convertSuccess)
                                        {
                                            attInfo.AttachmentAsString = tc.GetOutput();
                                            TempFileWrapper.CleanupFile(attInfo.AttachmentAsTempFile);
                                            attInfo.AttachmentAsTempFile = null;
                                            Trace.WriteLine("<< Converted from file to memory ok. Resulting size: " + (attInfo.AttachmentAsString.Length * 2), _cat);
                                            InMemorySize += attInfo.AttachmentAsString.Length * 2;
                                            TotalSize += attInfo.AttachmentAsString.Length * 2;
                                        }
                                    }
                                    else
                                    {
                                        // The converted text goes to a separately named temp file.
                                        // The source file is deleted only after a successful
                                        // conversion.
                                        string tempfile = TempFileWrapper.GenTempFileName(attInfo.Extension);
                                        convertSuccess = tc.ConvertFileToUnicodeFile(attInfo.AttachmentAsTempFile, tempfile);
                                        if (convertSuccess)
                                        {
                                            Trace.WriteLine("<< Converted from file to a new file: " + tempfile, _cat);
                                            TempFileWrapper.CleanupFile(attInfo.AttachmentAsTempFile);
                                            attInfo.AttachmentAsTempFile = tempfile;
                                            // The converted file's size is taken as twice the
                                            // declared size; the real file is not measured.
                                            TotalSize += attInfo.AttachmentSize * 2;
                                        }
                                    }
                                }
                                if (!convertSuccess)
                                {
                                    Trace.WriteLine("Warning: conversion failed, will ignore", _cat);
                                    // The continue still runs the finally block below, so the
                                    // cleanup there happens for failed conversions as well.
                                    continue;
                                }
                                sizeConverted++;
                            }
                        }
                        catch (Exception e)
                        {
                            Trace.WriteLine("Warning: failed to convert. Will ignore this one and continue " + e, _cat);
                        }
                        finally
                        {
                            // The raw bytes are dropped in every case, successful or not.
                            attInfo.AttachmentData = null;
                            // After a failure, the temp file still linked to the entry is deleted,
                            // and the entry then has no file.
                            if (!convertSuccess && !string.IsNullOrEmpty(attInfo.AttachmentAsTempFile))
                            {
                                TempFileWrapper.CleanupFile(attInfo.AttachmentAsTempFile);
                                attInfo.AttachmentAsTempFile = null;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error: failed to convert attachments: " + e, _cat);
            }
            return sizeConverted;
        }
    }
}
