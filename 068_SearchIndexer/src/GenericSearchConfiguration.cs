/*
 * Maps the XML settings file, with root element searchcore, to objects: indexing_options holds an
 * attachments element with an indexing attribute and whitelist and compressed lists of item
 * elements, each item having ext and inputtype attributes. Load and Save round-trip the whole tree
 * through XmlSerializer. The two lists are exposed as dictionaries keyed by extension, which
 * AttachmentsHandler uses to decide what to index and what to decompress.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;

namespace Search.Indexer
{
    /// <summary>
    /// Generic Search Configuration
    /// </summary>
    [XmlRoot(ElementName="searchcore")]
    [Serializable]
    public class GenericSearchConfiguration
    {
        /// <summary>
        /// Initialized here, so a new configuration has a non-null subtree even when nothing has
        /// been loaded.
        /// </summary>
        private IndexingOptions ioptions = new IndexingOptions();

        [XmlElement("indexing_options")]
        public IndexingOptions IndexOptions
        {
            get { return ioptions; }
            set { ioptions = value; }
        }

        /// <summary>
        /// XmlSerializer throws InvalidOperationException for XML that does not match this shape.
        /// </summary>
        static internal GenericSearchConfiguration Load(string path)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(GenericSearchConfiguration));
            using (StreamReader sr = new StreamReader(path))
            {
                 return(GenericSearchConfiguration)serializer.Deserialize(sr);
            }
        }

        /// <summary>
        /// StreamWriter opened on a path replaces any existing file content.
        /// </summary>
        static internal void Save(string path, GenericSearchConfiguration cs)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(GenericSearchConfiguration));
            using (StreamWriter sw = new StreamWriter(path))
            {
                serializer.Serialize(sw, cs);
            }
        }

        [Serializable]
        public class IndexingOptions
        {
            private AttachmentsIndexing aindexing = new AttachmentsIndexing();

            [XmlElement("attachments")]
            public AttachmentsIndexing Attachments
            {
                get { return aindexing; }
                set { aindexing = value; }
            }

            [Serializable]
            public class AttachmentsIndexing
            {
                /// <summary>
                /// Bound to the indexing attribute; a missing attribute leaves it false.
                /// </summary>
                private bool index;
                private List<AttachmentType> whitelist = new List<AttachmentType>();
                private List<AttachmentType> compressed = new List<AttachmentType>();
                private Dictionary<string, AttachmentType> wlDict;
                private Dictionary<string, AttachmentType> cmDict;

                [XmlAttribute("indexing")]
                public bool Index
                {
                    get { return index; }
                    set { index = value; }
                }

                /// <summary>
                /// Only a getter is offered; XmlSerializer fills a read-only List property by
                /// adding items to the existing instance.
                /// </summary>
                [XmlArray("whitelist")]
                [XmlArrayItem("item")]
                public List<AttachmentType> Whitelist
                {
                    get { return whitelist; }
                }

                [XmlArray("compressed")]
                [XmlArrayItem("item")]
                public List<AttachmentType> Compressed
                {
                    get { return compressed; }
                }

                /// <summary>
                /// Built on first access and cached, so items added to Whitelist after that are not
                /// seen. A repeated ext makes Dictionary.Add throw ArgumentException, and a missing
                /// ext throws ArgumentNullException.
                /// </summary>
                [XmlIgnore]
                public Dictionary<string, AttachmentType> WhitelistDictionary
                {
                    get
                    {
                        if (wlDict == null)
                        {
                            wlDict = new Dictionary<string, AttachmentType>(Whitelist.Count);
                            foreach (AttachmentType at in Whitelist)
                            {
                                // Keys are used exactly as written in the file, so they must match
                                // the dot-prefixed lower-case form that FileExtension.GetExtension
                                // produces, such as ".zip".
                                wlDict.Add(at.Extention, at);
                            }
                        }
                        return wlDict;
                    }
                }

                /// <summary>
                /// Same lazy build-once behavior as WhitelistDictionary, applied to the compressed
                /// list.
                /// </summary>
                [XmlIgnore]
                public Dictionary<string, AttachmentType> CompressedDictionary
                {
                    get
                    {
                        if (cmDict == null)
                        {
                            cmDict = new Dictionary<string, AttachmentType>(Compressed.Count);
                            foreach (AttachmentType at in Compressed)
                            {
                                cmDict.Add(at.Extention, at);
                            }
                        }
                        return cmDict;
                    }
                }

                [Serializable]
                public class AttachmentType
                {
                    private string extention;
                    /// <summary>
                    /// Copied into AttachmentInfo.DtsType for entries accepted by the whitelist.
                    /// </summary>
                    private int inputType;

                    [XmlAttribute("ext")]
                    public string Extention
                    {
                        get { return extention; }
                        set { extention = value; }
                    }

                    [XmlAttribute("inputtype")]
                    public int InputType
                    {
                        get { return inputType; }
                        set { inputType = value; }
                    }
                }
            }
        }
    }
}
