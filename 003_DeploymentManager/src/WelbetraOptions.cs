using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace DeploymentManager
{
	/// <summary>
	/// The settings of the WELBETRA component on this machine, serialized as a child element of
	/// MailArchiverSettings; the defaults match the DefaultValue attributes of DeploymentOptions.
	/// </summary>
	[Serializable]
	public class WelbetraOptions
	{
		[DefaultValue(WelbetraMode.Full)]
		public WelbetraMode Mode { get; set; } = WelbetraMode.Full;

		[DefaultValue(false)]
		public bool DebugLogs { get; set; } = false;

		[DefaultValue(@"DebugLogs\")]
		public string DebugLogsPath { get; set; } = @"DebugLogs\";

		[DefaultValue(@".\LocalSystem")]
		public string ServiceUserName { get; set; } = @".\LocalSystem";

		/// <summary>
		/// Never written to the settings file: it is entered again before each apply.
		/// </summary>
		[XmlIgnore]
		[DefaultValue("")]
		public string ServicePassword { get; set; } = "";

		[DefaultValue(8020)]
		public int RemotingPort { get; set; } = 8020;
	}
}
