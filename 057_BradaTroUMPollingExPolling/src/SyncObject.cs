using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace BradaTro.UMPolling.ExPolling
{
    /// <summary>
    /// One folder of a mailbox as the MAPI poller remembers it between polls (the cookie file
    /// UMPolling/UMPollCook_&lt;address&gt;.dat): path, keys, ids, folder type and the ICS state.
    /// </summary>
    [Serializable]
    internal class SyncObject
    {
        public string folderPath;
        public string prevData;
        public string sourcekey;
        public string parentsourcekey;
        public string entryid;
        public string storeid;
        public int folderType;
        /// <summary>
        /// Not saved: objects read from disk start false, which the folder walk relies on to find
        /// deleted folders.
        /// </summary>
        [NonSerialized]
        public bool available;

        public SyncObject(string folpath, string entryid, string sourcekey, string parentsourcekey, string storeid, int folderType)
        {
            this.folderPath = folpath;
            this.entryid = entryid;
            this.sourcekey = sourcekey;
            this.parentsourcekey = parentsourcekey;
            this.prevData = "";
            this.available = true;
            this.storeid = storeid;
            this.folderType = folderType;
        }

        public static void Save(string filename, List<SyncObject> syncObj)
        {
            using (Stream stream = new FileStream(filename, FileMode.Create))
            {
                new BinaryFormatter().Serialize(stream, syncObj);
            }
        }

        /// <summary>
        /// A file that cannot be read back is deleted and taken as empty: every folder is then new
        /// on the next walk.
        /// </summary>
        public static void Load(string filename, out List<SyncObject> syncObj)
        {
            bool corrupt = false;
            using (Stream stream = new FileStream(filename, FileMode.Open))
            {
                try
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    formatter.Binder = new SyncObjectBinder();
                    syncObj = (List<SyncObject>)formatter.Deserialize(stream);
                }
                catch (SerializationException)
                {
                    syncObj = new List<SyncObject>();
                    corrupt = true;
                }
            }
            if (corrupt)
            {
                try { File.Delete(filename); }
                catch (IOException) { }
            }
        }

        /// <summary>
        /// Only SyncObject and its list (with the array inside) may be named in the file.
        /// </summary>
        private sealed class SyncObjectBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == typeof(SyncObject).FullName)
                    return typeof(SyncObject);
                if (typeName == typeof(SyncObject[]).FullName)
                    return typeof(SyncObject[]);
                if (typeName == typeof(List<SyncObject>).FullName)
                    return typeof(List<SyncObject>);
                throw new SerializationException("Unexpected type " + typeName);
            }
        }
    }
}
