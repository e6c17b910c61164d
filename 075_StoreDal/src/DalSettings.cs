/*
 * XML root of DalSettings.xml; its DalBuilders array holds the DalBuilder entries that
 * DalSettingsLoader reads.
 */
using System;
using System.Xml.Serialization;

namespace Store.Dal
{
	[Serializable()]
		[XmlRoot("DalSettings")]
		public class DalSettings
		{
			private DalBuilder[] _builders;

			[XmlArray("DalBuilders")]
			public DalBuilder[] Builders
			{
				get { return this._builders; }
				set { this._builders = value; }
			}
		}
}
