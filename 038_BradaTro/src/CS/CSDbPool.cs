using System;
using System.Xml.Serialization;

namespace BradaTro.CS
{
    /// <summary>
    /// Database pool settings: the prepared databases and their indexes, and when the next one
    /// replaces the active store. Enabled and NextSwapDate are kept as text ("true"/"false",
    /// "yyyy-MM-dd HH:mm") as the pool builder and the pages read and write them.
    /// </summary>
    [Serializable]
    public class CSDbPool
    {
        string enabled = "false";
        string nextSwapDate = string.Empty;
        PoolSchedule schedule;
        PoolDatabase[] databases = new PoolDatabase[0];
        IndexData[] indexes = new IndexData[0];

        public CSDbPool()
        {
            schedule = new PoolSchedule();
        }

        public CSDbPool(CSDbPool source)
        {
            enabled = source.enabled;
            nextSwapDate = source.nextSwapDate;
            schedule = source.schedule == null ? new PoolSchedule() : new PoolSchedule(source.schedule);
            if (source.databases != null)
            {
                databases = new PoolDatabase[source.databases.Length];
                for (int i = 0; i < databases.Length; i++)
                    databases[i] = new PoolDatabase(source.databases[i]);
            }
            if (source.indexes != null)
                indexes = (IndexData[])source.indexes.Clone();
        }

        [XmlAttribute]
        public string Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        public string NextSwapDate
        {
            get { return nextSwapDate; }
            set { nextSwapDate = value; }
        }

        public PoolSchedule Schedule
        {
            get
            {
                if (schedule == null)
                    schedule = new PoolSchedule();
                return schedule;
            }
            set { schedule = value; }
        }

        [XmlArrayItem("Database")]
        public PoolDatabase[] Databases
        {
            get { return databases; }
            set { databases = value; }
        }

        [XmlArrayItem("IndexData")]
        public IndexData[] Indexes
        {
            get { return indexes; }
            set { indexes = value; }
        }
    }
}
