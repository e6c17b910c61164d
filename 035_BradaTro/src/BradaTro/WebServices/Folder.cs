/*
 * Pairs a folder's identifier with its display name in a serializable data object; the
 * parameterless constructor leaves both null.
 */
using System;

namespace BradaTro.WebServices
{

    /// <summary>
    /// Data class for a folder: its id and its name
    /// </summary>
    [Serializable]
    public class Folder
    {
        private string folder;
        private string folderId;

        public Folder()
        {
        }

        /// <summary>
        /// Takes the id first and the name second.
        /// </summary>
        public Folder(string folderId, string folder)
        {
            this.folderId = folderId;
            this.folder = folder;
        }

        public string FolderId
        {
            get { return this.folderId; }
            set { this.folderId = value; }
        }

        public string FolderName
        {
            get { return this.folder; }
            set { this.folder = value; }
        }
    }
}
