/*
 * Wraps an array of Location entries, which is empty by default. The copy constructor deep-copies
 * each entry through Location's copy constructor, so the two collections share no Location or XML
 * element.
 */
using System;
using System.Xml.Serialization;

namespace BradaTro.CS
{
	[Serializable]
	public class CSDataSources
	{
		private Location[] locations;

		public CSDataSources()
		{
			locations = new Location[0];
		}
		public CSDataSources(CSDataSources source)
		{
			locations = new Location[source.Locations.Length];
			for (int i=0;i<source.Locations.Length;i++)
			{
				locations[i] = new Location(source.locations[i]);				
			}
		}

		public Location[] Locations 
		{ 
			get { return locations; }
			set { locations = value; }		
		}
	}
}
