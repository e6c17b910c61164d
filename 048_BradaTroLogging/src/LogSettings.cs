using System;
using System.Data;

namespace BradaTro.Logging
{
	/// <summary>
	/// Typed DataSet of LogSettings.xml (namespace http://www.landetro.com/bradatro/LogSettings.xsd):
	/// one Settings row (attribute Interval in minutes, may be fractional; optional elements BatchSize,
	/// MaxThreads, MaxBatchBinSize) and the Filter rows the scheduler loads in file order.
	/// </summary>
	[Serializable]
	public class LogSettings : DataSet
	{
		public const string XmlNamespace = "http://www.landetro.com/bradatro/LogSettings.xsd";

		public LogSettings()
		{
			DataSetName = "LogSettings";
			Namespace = XmlNamespace;
			Tables.Add(new SettingsDataTable());
			Tables.Add(new FilterDataTable());
		}

		public SettingsDataTable Settings
		{
			get { return (SettingsDataTable)Tables["Settings"]; }
		}

		public FilterDataTable Filter
		{
			get { return (FilterDataTable)Tables["Filter"]; }
		}

		public class SettingsDataTable : TypedTableBase<SettingsRow>
		{
			public SettingsDataTable()
			{
				TableName = "Settings";
				// The deployment manager writes //ns:Settings/@Interval, //ns:Settings/ns:BatchSize and
				// //ns:Settings/ns:MaxThreads.
				Columns.Add("Interval", typeof(double)).ColumnMapping = MappingType.Attribute;
				Columns.Add("BatchSize", typeof(int));
				Columns.Add("MaxThreads", typeof(int));
				Columns.Add("MaxBatchBinSize", typeof(int));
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
			/// Minutes between two scans of the envelope folder.
			/// </summary>
			public double Interval
			{
				get { return (double)this["Interval"]; }
				set { this["Interval"] = value; }
			}

			/// <summary>
			/// Envelopes per batch.
			/// </summary>
			public int BatchSize
			{
				get { return (int)this["BatchSize"]; }
				set { this["BatchSize"] = value; }
			}

			/// <summary>
			/// Batches processed at the same time.
			/// </summary>
			public int MaxThreads
			{
				get { return (int)this["MaxThreads"]; }
				set { this["MaxThreads"] = value; }
			}

			/// <summary>
			/// Bytes of message bodies (.eml) after which a batch is closed.
			/// </summary>
			public int MaxBatchBinSize
			{
				get { return (int)this["MaxBatchBinSize"]; }
				set { this["MaxBatchBinSize"] = value; }
			}

			public bool IsBatchSizeNull()
			{
				return IsNull("BatchSize");
			}

			public bool IsMaxThreadsNull()
			{
				return IsNull("MaxThreads");
			}

			public bool IsMaxBatchBinSizeNull()
			{
				return IsNull("MaxBatchBinSize");
			}
		}

		public class FilterDataTable : TypedTableBase<FilterRow>
		{
			public FilterDataTable()
			{
				TableName = "Filter";
				Columns.Add("Enabled", typeof(bool)).ColumnMapping = MappingType.Attribute;
				Columns.Add("Path", typeof(string)).ColumnMapping = MappingType.Attribute;
				Columns.Add("FilterObject", typeof(string)).ColumnMapping = MappingType.Attribute;
			}

			public FilterRow this[int index]
			{
				get { return (FilterRow)Rows[index]; }
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
			{
				return new FilterRow(builder);
			}

			protected override Type GetRowType()
			{
				return typeof(FilterRow);
			}
		}

		public class FilterRow : DataRow
		{
			internal FilterRow(DataRowBuilder builder) : base(builder)
			{
			}

			/// <summary>
			/// Disabled filters are not loaded.
			/// </summary>
			public bool Enabled
			{
				get { return (bool)this["Enabled"]; }
				set { this["Enabled"] = value; }
			}

			/// <summary>
			/// Assembly file of the filter, relative to ProductPath or as written.
			/// </summary>
			public string Path
			{
				get { return (string)this["Path"]; }
				set { this["Path"] = value; }
			}

			/// <summary>
			/// Full name of the ILogFilter type in that assembly.
			/// </summary>
			public string FilterObject
			{
				get { return (string)this["FilterObject"]; }
				set { this["FilterObject"] = value; }
			}
		}
	}
}
