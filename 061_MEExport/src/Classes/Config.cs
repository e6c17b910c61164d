using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Configuration;

namespace MEExport.Classes
{
	/// <summary>
	/// Loads and saves MEExportSettings as USettings.xml in the SettingsDir app-setting folder.
	/// </summary>
	public class CConfig
	{
		private MEExportSettings m_settings;
		
		public MEExportSettings Settings
		{
			get{return m_settings;}
		}
		private string m_dataFolder = ".";

		public CConfig ()
		{
			// If the key is missing this is null, and Path.Combine then throws. Read catches that
			// error, so the defaults are kept.
			m_dataFolder = System.Configuration.ConfigurationSettings.AppSettings.Get("SettingsDir");
			Read();
		}

		public void Read()
		{
			m_settings = new MEExportSettings();
			XmlSerializer xmlSettings = new XmlSerializer(m_settings.GetType());
			StreamReader streamRdr = null;

			// Read the configuration file in to xml object
			// If anything goes wrong the default values would be retainted
			try
			{
				streamRdr = new StreamReader(System.IO.Path.Combine(m_dataFolder, "USettings.xml"));
				// Any failure to read or parse the file leaves a fresh MEExportSettings holding
				// its defaults.
				m_settings = (MEExportSettings)xmlSettings.Deserialize(streamRdr);
			}
			catch (Exception){}
			finally
			{	//no matter what, we must close the stream reader..
				if (streamRdr!=null)
					streamRdr.Close();
			}
		}

		public void Write()
		{
			if (m_settings!=null)
			{
				StreamWriter streamWrt = null;
				try
				{
					XmlSerializer xmlWrt = new XmlSerializer(m_settings.GetType());
					// Overwrites the whole file. Errors are only traced.
					streamWrt = new StreamWriter(System.IO.Path.Combine(m_dataFolder, "USettings.xml"));
					xmlWrt.Serialize(streamWrt, m_settings);			
				}
				catch(Exception e)
				{
					CGlobals.Trace("Error updating file : " + e.Message, "");
				}
				finally
				{
					if (streamWrt != null)
						streamWrt.Close();
				}
			}
		}

	}

	/// <summary>
	/// The main settings class with the required variables.
	/// </summary>
	[ XmlRoot("MEExportSettings") ] 	
	public class MEExportSettings
	{
		[ XmlElement("ME_SQLCredentials") ]
		public bool mesqlCredentials;

		[ XmlElement("ME_SQL_Server") ]
		public string meserver = @"(local)";

		[ XmlElement("ME_SQL_UserID") ]
		public string meuser = "";

		[ XmlElement("MEDB") ]
		public string medb = "";

		[ XmlElement("SPF") ]
		public string spf = "";
	}

}
