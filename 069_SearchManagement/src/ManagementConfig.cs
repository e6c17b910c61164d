/*
 * Holds the management settings file, which currently has only the next merge time. Load reads the
 * file into an object and Save writes it back. Both use a fresh XmlSerializer with a management
 * root element.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using Search.Common;

namespace Search.Management
{
	/// <summary>	
	/// Summary description for ManagementConfig.
	/// </summary>
	[Serializable]
	[XmlRoot(ElementName="management", Namespace="")]
	public class ManagementConfig
	{
		private DateTime nextMerge;

		/// <summary>
		/// Written as a nextmerge child element in the XML date-time form that XmlSerializer uses.
		/// </summary>
		[XmlElement(ElementName="nextmerge")]
		public DateTime NextMerge
		{
			get { return this.nextMerge; }
			set { this.nextMerge  = value; }
		}


		public static ManagementConfig Load(string path)
		{
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(ManagementConfig));

			using (StreamReader reader = new StreamReader(path))
			{
				return  (ManagementConfig)xmlSerializer.Deserialize(reader);
			}
		}

		/// <summary>
		/// Creates the file or replaces everything already in it.
		/// </summary>
		public static void Save(string path, ManagementConfig managementConfig)
		{
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(ManagementConfig));

			using (StreamWriter writer = new StreamWriter(path))
			{
				xmlSerializer.Serialize(writer,managementConfig);
			}
		}
	}
}
