using System;
using System.Data;

namespace ML.Remoting
{
    /// <summary>
    /// Typed DataSet of RSettings.xml: the Remoting row names the application, each Component row
    /// one remotable object (Enabled attribute; GCName or Path of its assembly, RemotableObject, URI).
    /// </summary>
    [Serializable]
    public class RemotingSettings : DataSet
    {
        public RemotingSettings()
        {
            DataSetName = "RemotingSettings";
            Tables.Add(new RemotingDataTable());
            Tables.Add(new ComponentDataTable());
        }

        public RemotingDataTable Remoting
        {
            get { return (RemotingDataTable)Tables["Remoting"]; }
        }

        public ComponentDataTable Component
        {
            get { return (ComponentDataTable)Tables["Component"]; }
        }

        public class RemotingDataTable : TypedTableBase<RemotingRow>
        {
            public RemotingDataTable()
            {
                TableName = "Remoting";
                Columns.Add("ApplicationName", typeof(string));
            }

            public RemotingRow this[int index]
            {
                get { return (RemotingRow)Rows[index]; }
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new RemotingRow(builder);
            }

            protected override Type GetRowType()
            {
                return typeof(RemotingRow);
            }
        }

        public class RemotingRow : DataRow
        {
            internal RemotingRow(DataRowBuilder builder) : base(builder)
            {
            }

            public string ApplicationName
            {
                get { return (string)this["ApplicationName"]; }
                set { this["ApplicationName"] = value; }
            }
        }

        public class ComponentDataTable : TypedTableBase<ComponentRow>
        {
            public ComponentDataTable()
            {
                TableName = "Component";
                Columns.Add(new DataColumn("Enabled", typeof(bool), null, MappingType.Attribute) { DefaultValue = true });
                Columns.Add("GCName", typeof(string));
                Columns.Add("Path", typeof(string));
                Columns.Add("RemotableObject", typeof(string));
                Columns.Add("URI", typeof(string));
            }

            public ComponentRow this[int index]
            {
                get { return (ComponentRow)Rows[index]; }
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new ComponentRow(builder);
            }

            protected override Type GetRowType()
            {
                return typeof(ComponentRow);
            }
        }

        public class ComponentRow : DataRow
        {
            internal ComponentRow(DataRowBuilder builder) : base(builder)
            {
            }

            public bool Enabled
            {
                get { return (bool)this["Enabled"]; }
                set { this["Enabled"] = value; }
            }

            public string GCName
            {
                get { return (string)this["GCName"]; }
                set { this["GCName"] = value; }
            }

            public string Path
            {
                get { return (string)this["Path"]; }
                set { this["Path"] = value; }
            }

            public string RemotableObject
            {
                get { return (string)this["RemotableObject"]; }
                set { this["RemotableObject"] = value; }
            }

            public string URI
            {
                get { return (string)this["URI"]; }
                set { this["URI"] = value; }
            }

            public bool IsGCNameNull()
            {
                return IsNull("GCName");
            }
        }
    }
}
