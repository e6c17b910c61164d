// xml serialization infrastructure
using System.Xml.Serialization;
using System.IO;

/// <summary>
///  Message passing class used to serialize & deserialize a CategoryRule object as in xml string.
/// </summary>
[System.Serializable()]
[XmlRootAttribute("CategoryRuleHolder", Namespace="http://www.vendor.example/bradatro")]
public class CategoryRuleHolder
{
	/// <summary>
	/// The rule is wrapped so it serializes under the CategoryRuleHolder root element and
	/// namespace.
	/// </summary>
	private BradaTro.CS.CategoryRule rule;

	public BradaTro.CS.CategoryRule Rule 
	{
		get { return this.rule; }
		set { this.rule = value; }
	}

	// needed by XmlSerializer
	private CategoryRuleHolder() 
	{
	}

	// needed by programmer
	private CategoryRuleHolder(BradaTro.CS.CategoryRule source) 
	{
		this.rule = source;
	}

	public static string SaveXml(BradaTro.CS.CategoryRule rule)
	{
		XmlSerializer serializer = new XmlSerializer(typeof(CategoryRuleHolder));
		StringWriter writer = null;

		try
		{
			writer = new StringWriter();
			// Both constructors are private, so callers pass rules in and get strings out without
			// ever handling a holder.
			serializer.Serialize(writer, new CategoryRuleHolder(rule));
			
			return writer.ToString();
		}
		finally
		{
			if (writer != null)
			{
				writer.Close();
			}
		}
	}

	public static BradaTro.CS.CategoryRule LoadXml(string source)
	{
		CategoryRuleHolder crh;

		XmlSerializer serializer = new XmlSerializer(typeof(CategoryRuleHolder));
		StringReader reader = null;

		try
		{
			reader = new StringReader(source);
			// A null source throws in the StringReader constructor, and malformed XML throws from
			// the serializer.
			crh = (CategoryRuleHolder) serializer.Deserialize(reader);
		}
		finally
		{
			if (reader != null)
			{
				reader.Close();
			}

		}

		// Only the inner rule is returned, and the holder is discarded.
		return crh.Rule;
	}
}
