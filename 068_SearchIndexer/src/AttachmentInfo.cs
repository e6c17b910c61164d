/*
 * Holds one attachment as AttachmentsHandler moves it through filtering, retrieval, decompression
 * and conversion. PreProcessAttachments fills in the identity fields, the declared size, DtsType
 * and the Decompress flag. RetrieveAttachments then stores the payload either in AttachmentData
 * with InMemory true, or in the temp file named by AttachmentAsTempFile with InMemory false.
 * ConvertAttachments clears AttachmentData and leaves the text either in AttachmentAsString or in
 * a new converted temp file.
 */
using System;

namespace Search.Indexer
{
    /// <summary>
    /// Object used to hold information about an attachment
    /// </summary>
    class AttachmentInfo
    {
        private string fileName = "";
        private string extension = "";
        private int messageId = 0;
        private int attachmentId = 0;
        /// <summary>
        /// Size as reported by the store. It drives the size limit, the size estimate and the
        /// choice between memory and temp file, while the memory counters use the real byte count
        /// of AttachmentData.
        /// </summary>
        private int attachmentSize = 0;
        /// <summary>
        /// Starts true, but RetrieveAttachments always sets it explicitly for each entry it keeps.
        /// </summary>
        private bool inMemory = true;
        private byte[] attachmentData = null;
        private string attachmentAsString = null;
        private string attachmentAsTempFile = null;
        /// <summary>
        /// Copied from the whitelist entry's InputType and passed with the bytes to
        /// ConvertBytesToUnicodeText.
        /// </summary>
        private int dtsType = 0;
        private bool decompress = false;
        public const int DEFAULT_INPUTTYPE = 0;

        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }

        public string Extension
        {
            get { return extension; }
            set { extension = value; }
        }
        public int AttachmentSize
        {
            get { return attachmentSize; }
            set { attachmentSize = value; }
        }
        public bool InMemory
        {
            get { return inMemory; }
            set { inMemory = value; }
        }
        public byte[] AttachmentData
        {
            get { return attachmentData; }
            set { attachmentData = value; }
        }
        public string AttachmentAsString
        {
            get { return attachmentAsString; }
            set { attachmentAsString = value; }
        }
        public string AttachmentAsTempFile
        {
            get { return attachmentAsTempFile; }
            set { attachmentAsTempFile = value; }
        }

        public int DtsType
        {
            get { return dtsType; }
            set { dtsType = value; }
        }
        public bool Decompress
        {
            get { return decompress; }
            set { decompress = value; }
        }
        public int MessageId
        {
            get { return messageId; }
            set { messageId = value; }
        }
        public int AttachmentId
        {
            get { return attachmentId; }
            set { attachmentId = value; }
        }
    }
}
