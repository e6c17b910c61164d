/*
 * Loads the list of installed UI languages from an XML file and caches it in session state,
 * falling back to English alone when loading fails. It also puts a language code from the user
 * profile into help-link format strings and formats dates by the profile's date setting.
 * Languages, LanguagesCollection and Language are the XML-serializable shape of that file.
 */
using System;
using System.Web;
using System.Collections;
using System.Diagnostics;
using System.Configuration;
using System.Xml.Serialization;
using System.IO;

namespace BradaTro.Web
{
	public class CultureHelper
	{
		private const string _cat = "WebCulture";


		//language file
		private const string configFile = "localization.xml";

		HttpContext context;
		Languages languages;

		/// <summary>
		/// The session key "Languages" is shared by every CultureHelper in the same session, so
		/// later instances reuse the cached list instead of reading the file.
		/// </summary>
		public CultureHelper(HttpContext context)
		{
			this.context = context;
			//lookup cache for file 
			if (context.Session["Languages"] != null)
			{
				languages = (Languages)context.Session["Languages"];
				return;
			}
			try
			{
				//get Settings dir from web.config and append to application physical path
				string pathToSettingsDir = ConfigurationManager.AppSettings["SettingsDir"];
				// A missing SettingsDir setting makes Path.Combine throw, and the catch below then
				// supplies the fallback list.
				string languagesConfig = Path.Combine(Path.Combine(System.Web.Hosting.HostingEnvironment.ApplicationPhysicalPath, pathToSettingsDir), CultureHelper.configFile);

				Trace.WriteLine("Loading languages from: " + languagesConfig, _cat);

				XmlSerializer xmlSer = new XmlSerializer(typeof(Languages));

				StreamReader reader = new StreamReader(languagesConfig);

				languages = (Languages)xmlSer.Deserialize(reader);
				reader.Close();
				Trace.WriteLine("Languages : " + languages.Items.Count, _cat);
			}
			catch (Exception err)
			{
				Trace.WriteLine("Error: Error loading languages: " + err.Message, _cat);
				// The fallback is cached in session too, so a failed load is not retried for the
				// rest of the session.
				languages = new Languages();
				languages.Items.Add(new Language("en"));
			}
			context.Session["Languages"] = languages;
		}
		//get installed languages only
		public Languages GetInstalledLanguages()
		{
			return languages;
		}


		/// <summary>
		/// strHelpLink is a format string whose {0} receives the language. Example:
		/// "/help/{0}/x.htm" with profile language "de" gives "/help/de/x.htm", while "fr", a
		/// missing profile value or any link containing "/user/" gives "/help/en/x.htm". The code
		/// is matched ignoring case but inserted as stored, so "DE" stays "DE".
		/// </summary>
		public string getHelpLink(string strHelpLink)
		{
			string lang = "en";

			if (context.Profile.GetPropertyValue("Language") != null)
			{
				lang = context.Profile.GetPropertyValue("Language").ToString();

				// help is available for English, German, Italian and Spanish.
				// Help for the startup guide pages ("/user/") should always be English
				if (strHelpLink.Contains("/user/") || (!lang.Equals("de", StringComparison.InvariantCultureIgnoreCase) && !lang.Equals("es", StringComparison.InvariantCultureIgnoreCase) && !lang.Equals("it", StringComparison.InvariantCultureIgnoreCase)))
				{
					lang = "en";
				}
			}

			strHelpLink = string.Format(strHelpLink, lang);
			return strHelpLink;

		}

		/// <summary>
		/// Only the profile value "long", in any case, selects the full patterns F or D. Any other
		/// value, an empty one, or an exception while reading the profile falls back to the
		/// culture's short patterns f or d.
		/// </summary>
		public static string GetDateString(HttpContext context, DateTime dt, bool includeTime)
		{
			try
			{
				Trace.WriteLine("Get date string format from profile", _cat);
				string result;
				string dtFormat = (string)context.Profile.GetPropertyValue("AuditingReportDateTimeFormat");
				if (!String.IsNullOrEmpty(dtFormat))
				{
					if (dtFormat.Equals("long", StringComparison.InvariantCultureIgnoreCase))
					{
						if (includeTime)
						{
							result = dt.ToString("F");
						}
						else
						{
							result = dt.ToString("D");
						}
					}
					else
					{
						result = GetDefaultDateString(dt, includeTime);
					}
					Trace.WriteLine("Date string format in profile is: " + dtFormat, _cat);
				}
				else
				{
					Trace.WriteLine("<AuditingReportDateTimeFormat> Element not found or is empty in profile", _cat);
					result = GetDefaultDateString(dt, includeTime);
				}
				return result;
			}
			catch (Exception err)
			{
				Trace.WriteLine("Error: Getting string format from profile: " + err.Message, _cat);
				//if toString.Null or textual format incorrect
				return GetDefaultDateString(dt, includeTime);
			}
		}
		private static string GetDefaultDateString(DateTime dt, bool includeTime)
		{
			string result;
			if (includeTime)
			{
				result = dt.ToString("f");
			}
			else
			{
				result = dt.ToString("d");
			}
			return result;
		}
	}


	[Serializable]
	public class Language
	{
		public string Name;
		/// <summary>
		/// The parameterless constructor lets XmlSerializer create entries while reading the file.
		/// </summary>
		public Language()
		{
		}
		public Language(string name)
		{
			Name = name;
		}
	}

	/// <summary>
	/// The root element name and namespace must match the localization file, or deserialization
	/// fails and the English fallback is used.
	/// </summary>
	[Serializable]
	[XmlRootAttribute("MailArchiverLocalization", Namespace = "http://www.landetro.com/bradatro", IsNullable = false)]
	public class Languages
	{
		private LanguagesCollection items;

		public Languages()
		{
			items = new LanguagesCollection();
		}

		/// <summary>
		/// There is no setter: XmlSerializer fills the existing collection through its Add method.
		/// </summary>
		[XmlArrayAttribute("Cultures")]
		public LanguagesCollection Items
		{
			get
			{
				return items;
			}
		}
	}

	/// <summary>
	/// XmlSerializer needs the int indexer and the Add(Language) method to read and write this
	/// collection as the Cultures array.
	/// </summary>
	[Serializable]
	public class LanguagesCollection : ICollection
	{
		private ArrayList entries = new ArrayList();

		public Language this[int index]
		{
			get
			{
				return (Language)entries[index];
			}
			set
			{
				entries[index] = value;
			}
		}

		#region ICollection Members

		public void CopyTo(Array a, int index)
		{
			entries.CopyTo(a, index);
		}

		public int Count
		{
			get
			{
				return entries.Count;
			}
		}

		/// <summary>
		/// Returns the collection itself as the lock object. IsSynchronized reports false, so
		/// callers sharing it across threads must lock themselves.
		/// </summary>
		public object SyncRoot
		{
			get
			{
				return this;
			}
		}

		public bool IsSynchronized
		{
			get
			{
				return false;
			}
		}

		#endregion

		#region IEnumerable Members

		public IEnumerator GetEnumerator()
		{
			return entries.GetEnumerator();
		}

		#endregion

		public void Add(Language newEntry)
		{
			entries.Add(newEntry);
		}
		public void Sort(IComparer comparer)
		{
			entries.Sort(comparer);
		}
		public void Remove(Language newEntry)
		{
			entries.Remove(newEntry);
		}
		public void RemoveAt(int index)
		{
			entries.RemoveAt(index);
		}
	}
}
