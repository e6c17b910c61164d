/*
 * Event data naming which CSType section of the settings changed. The value is fixed at
 * construction and is read-only.
 */
using System;


namespace BradaTro.CS
{
	[Serializable]
	public class SettingsEventArgs : EventArgs
	{
		private CSType	sectionChanged;

		public SettingsEventArgs(CSType section)
		{
			sectionChanged = section;
		}

		public CSType SectionChanged
		{
			get { return sectionChanged;}
		}
	}
}
