using System;
using System.Data;

namespace BradaTro.Enveloping
{
	/// <summary>
	/// Typed DataSet of ESettings.xml (namespace http://www.landetro.com/BradaTro/EnveloperSettings.xsd):
	/// one Settings row with the polling interval of the pickup folder (minutes, may be fractional)
	/// and the maximum number of files enveloped at once.
	/// </summary>
	[Serializable]
	public class EnveloperSettings : DataSet
	{
		public const string XmlNamespace = "http://www.landetro.com/BradaTro/EnveloperSettings.xsd";

		public EnveloperSettings()
		{
			DataSetName = "EnveloperSettings";
			Namespace = XmlNamespace;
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
				// Attributes of the Settings element (the deployment manager writes
				// //ns:Settings/@Interval and @MaxRequests).
				Columns.Add("Interval", typeof(float)).ColumnMapping = MappingType.Attribute;
				Columns.Add("MaxRequests", typeof(int)).ColumnMapping = MappingType.Attribute;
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
			/// Minutes between two scans of the pickup folder.
			/// </summary>
			public float Interval
			{
				get { return (float)this["Interval"]; }
				set { this["Interval"] = value; }
			}

			/// <summary>
			/// Files enveloped at the same time (at most 25).
			/// </summary>
			public int MaxRequests
			{
				get { return (int)this["MaxRequests"]; }
				set { this["MaxRequests"] = value; }
			}
		}
	}
}
