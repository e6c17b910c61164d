/*
 * Holds one node of a folder tree: a display name, an item count, an opaque tag, a provider
 * string, child nodes and the owning DAL. WebDAVDAL builds these nodes with the folder URL as Tag,
 * and fills fullPath and ID_Path with the ancestors' names and IDs joined by '|'. ToString shows
 * "name - count".
 */
using System.Collections.Generic;

namespace eewiz2.DAL
{
    /// <summary>
    /// Progress callback; SaveEmails passes it each item's subject.
    /// </summary>
    public delegate void EmailUpdateDelegate(string s);
    
    public class Tree
    {

        private string name;
        private int count;
        private object tag;
        private string provider;
        public List<Tree> nodes;
        private EEWizDAL ownerDAL;

        //Path of Folder.  Exchange Search engine needs to know strings for Non-Recursive calls 
        public string fullPath = "";

        public string ID = "";
        public string ID_Path = "";

        public EEWizDAL OwnerDAL
        {
            get { return ownerDAL; }
        }

        public Tree(string name, int count, object tag, string provider, EEWizDAL ownerDAL)
        {
            this.name = name;
            this.count = count;
            nodes = new List<Tree>();
            this.tag = tag;
            this.provider = provider;
            this.ownerDAL = ownerDAL;
        }

        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }
        public int Count
        {
            get { return this.count; }
        }
        public object Tag { get { return this.tag; } }
        public string Provider { get { return provider;} }

        public override string ToString()
        {
            return name + " - " + count;
        }
    }
}
