/*
 * One XML-serializable builder entry: Type is written as an attribute, Path and BuilderObject as
 * child elements, and DalSettingsLoader reads these entries into DalSettings.Builders.
 */
using System;

namespace Store.Dal
{
	[Serializable]
		public class DalBuilder
		{
			private string type;
			private string path;
			private string builderObject;

			[System.Xml.Serialization.XmlAttribute]
				public String Type 
				{
					get {return type;}
					set {type = value;}
				}

			[System.Xml.Serialization.XmlElement]
				public String Path
				{
					get {return path;}
					set {path = value;}
				}

			[System.Xml.Serialization.XmlElement]
				public String BuilderObject 
				{
					get {return builderObject;}
					set {builderObject = value;}
				}

			/// <summary>
			/// XmlSerializer needs this parameterless constructor, and it starts the fields as
			/// String.Empty, so an entry that lacks an element keeps an empty string instead of
			/// null.
			/// </summary>
			public DalBuilder()
			{
				this.type = String.Empty;
				this.path = String.Empty;
				this.builderObject = String.Empty;
			}

			public DalBuilder(string type, string path, string builderObject)
			{
				this.type = type;
				this.path = path;
				this.builderObject = builderObject;
			}

		}
}
