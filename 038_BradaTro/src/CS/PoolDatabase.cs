using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Xml.Serialization;

namespace BradaTro.CS
{
    /// <summary>
    /// A prepared database waiting in the pool; the one with Priority 1 becomes the active store at
    /// the next swap and the others move up by one.
    /// </summary>
    [Serializable]
    public class PoolDatabase : Database
    {
        int priority;

        public PoolDatabase()
        {
        }

        public PoolDatabase(PoolDatabase source)
            : base(source)
        {
            priority = source.priority;
        }

        protected PoolDatabase(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            priority = info.GetInt32("priority");
        }

        [XmlAttribute]
        public int Priority
        {
            get { return priority; }
            set { priority = value; }
        }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("priority", priority);
        }
    }
}
