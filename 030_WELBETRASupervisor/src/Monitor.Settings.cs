using System;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;
using WELBETRA.Base;

namespace WELBETRA.Supervisor {

	/// <summary>
	/// Loads monitor thresholds from SSettings.xml in the given directory, creating the file with
	/// defaults when it is absent.
	/// </summary>
	internal class Setup {
		private static string CATEGORY = "Supervisor";
		private static string SETTINGS = "SSettings.xml";

		private MonitorConfig config;
		private string configFile;

		public MonitorConfig Configuration {
			get { return config; }
		}

		public  Setup(string configDir) {
			config = new MonitorConfig();
			configFile = Path.Combine(configDir, SETTINGS);

			// A missing file is written out with defaults so operators have a template to edit.
			if (File.Exists(configFile))
				Read();
			else
				Write();
		}

		private void Read() {
			//create default settings
			config = new MonitorConfig();

			if (File.Exists(configFile)) {
				StreamReader reader = null;

				try {
					XmlSerializer serializer = new XmlSerializer(config.GetType());

					reader = new StreamReader(configFile);
					config = (MonitorConfig) serializer.Deserialize(reader);
				}
				catch (IOException ex) {
					Trace.WriteLine("Error: Load settings IO - " + ex.Message, CATEGORY);
					throw new WELBETRAException(WELBETRAError.ConfigurationFailed, ex);
				}
				catch (System.Xml.XmlException ex) {
					Trace.WriteLine("Error: Load settings Format - " + ex.Message, CATEGORY);
					throw new WELBETRAException(WELBETRAError.ConfigurationFailed, ex);
				}
				finally {
					if (reader != null) {
						reader.Close();
						reader.Dispose();
					}
				}
			}
		}

		/// <summary>
		/// Write failures are only traced; the in-memory defaults remain in use.
		/// </summary>
		private void Write() {
			if (config != null) {
				StreamWriter writer = null;
				try {
					XmlSerializer serializer = new XmlSerializer(config.GetType());

					writer = new StreamWriter(configFile);
					serializer.Serialize(writer, config);
				}
				catch (Exception ex) {
					Trace.WriteLine(string.Format("error: Write() failed - {0}", ex.Message), CATEGORY);
				}
				finally {
					if (writer != null) {
						writer.Close();
						writer.Dispose();
					}
				}
			}
		}
	} // class Setup

	/// <summary>
	/// Attribute names here define the XML layout of SSettings.xml; renaming them breaks existing
	/// files.
	/// </summary>
	[Serializable()]
	[System.Xml.Serialization.XmlRoot("Configuration")]
	public class MonitorConfig {
	//members
		private Unclassified unclassified;
		private Pickup pickup;

	//accessors
		[XmlElement("Unclassified")]
		public Unclassified UnclassifiedConfig {
			set { unclassified = value; }
			get { return unclassified; }
		}

		[XmlElement("Pickup")]
		public Pickup PickupConfig {
			set { pickup = value; }
			get { return pickup; }
		}

		public MonitorConfig() {
			unclassified = new Unclassified();
			pickup = new Pickup();
		}
	} // class MonitorConfig

	/// <summary>
	/// -- Configuration default settings --
	/// Enabled: True (default)
	/// Threshold: 1000 (default) 
	/// </summary>
	[Serializable()]
	public class Unclassified {
	//members
		private bool unclassifiedCheck;
		private int unclassifiedThreshold;

	//accessors
		[XmlAttribute("enabled")]
		public bool UnclassifiedCheck {
			set { unclassifiedCheck = value; }
			get { return unclassifiedCheck; }
		}

		[XmlAttribute("threshold")]
		public int UnclassifiedThreshold {
			set { unclassifiedThreshold = value; }
			get { return unclassifiedThreshold; }
		}

		public Unclassified() {
			unclassifiedCheck = true;
			unclassifiedThreshold = 1000;
		}
 
		public Unclassified(bool enabled, int threshold) {
			unclassifiedCheck = enabled;
			unclassifiedThreshold = threshold;
		}
	} // class Unclassified

	/// <summary>
	/// -- Configuration default settings --
	/// Enabled: True (default)
	/// Threshold: 5000 (default) 
	/// </summary>
	[Serializable()]
	public class Pickup {
		private bool pickupCheck;
		private int pickupThreshold;

		[XmlAttribute("enabled")]
		public bool PickupCheck {
			set { pickupCheck = value; }
			get { return pickupCheck; }
		}

		[XmlAttribute("threshold")]
		public int PickupThreshold {
			set { pickupThreshold = value; }
			get { return pickupThreshold; }
		}

		public Pickup() {
			pickupCheck = true;
			pickupThreshold = 5000;
		}

		public Pickup(bool enabled, int threshold) {
			pickupCheck = enabled;
			pickupThreshold = threshold;
		}
	} // class Pickup
} // namespace WELBETRA.Supervisor
