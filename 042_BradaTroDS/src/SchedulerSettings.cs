using System;
using System.Data;

namespace BradaTro.DS
{
    /// <summary>
    /// Typed DataSet of DSSettings.xml: one Settings row whose Interval attribute is the time, in
    /// minutes, each location's worker waits between two collections.
    /// </summary>
    [Serializable]
    public class SchedulerSettings : DataSet
    {
        public SchedulerSettings()
        {
            DataSetName = "SchedulerSettings";
            Tables.Add(new SettingsDataTable());
        }

        public SettingsDataTable Settings
        {
            get { return (SettingsDataTable)Tables["Settings"]; }
        }

        public class SettingsDataTable : TypedTableBase<SettingsRow>
        {
            public SettingsDataTable()
            {
                TableName = "Settings";
                // The deployment manager sets //Settings/@Interval.
                Columns.Add("Interval", typeof(double)).ColumnMapping = MappingType.Attribute;
            }

            public SettingsRow this[int index]
            {
                get { return (SettingsRow)Rows[index]; }
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new SettingsRow(builder);
            }

            protected override Type GetRowType()
            {
                return typeof(SettingsRow);
            }
        }

        public class SettingsRow : DataRow
        {
            internal SettingsRow(DataRowBuilder builder) : base(builder)
            {
            }

            /// <summary>
            /// Minutes between two collections of a location.
            /// </summary>
            public double Interval
            {
                get { return (double)this["Interval"]; }
                set { this["Interval"] = value; }
            }
        }
    }
}
