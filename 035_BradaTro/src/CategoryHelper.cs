using System;
using System.IO;
using System.Xml.Serialization;
using System.Collections.Generic;

using BradaTro.CS;

/// <summary>
/// Util class to work with the rules of a category
/// </summary>
[System.Serializable()]
[XmlRootAttribute("CategorySettings", Namespace = "http://www.vendor.example/bradatro", IsNullable = false)]
public class CategoryHelper
{
	private CSCategory category;

	public CSCategory Category
	{
		get
		{
			return this.category;
		}
		set
		{
			this.category = value;
		}
	}

	/// <summary>
	/// This is private, so XmlSerializer writes only Category; assigning to it creates the category
	/// if it is missing.
	/// </summary>
	private CategoryRule[] Rules
	{
		get
		{
			if (category == null)
			{
				return null;
			}

			return this.category.Rules;
		}
		set
		{
			if (category == null)
			{
				this.category = new CSCategory();
			}

			this.category.Rules = value;
		}
	}

	public CategoryHelper()
	{

	}

	public CategoryHelper(CSCategory source)
	{
		this.category = source;
	}

	/// <summary>
	/// Always returns a new list, never null; changing that list does not change the category until
	/// it is assigned back through Rules.
	/// </summary>
	public List<CategoryRule> GetRules()
	{
		// this.Category != null checked in getter
		List<CategoryRule> rules = new List<CategoryRule>();

		// this.Category.Rules != null checked in getter
		if (this.Rules != null)
		{
			foreach (CategoryRule rule in this.category.Rules)
			{
				rules.Add(rule);
			}
		}

		return rules;
	}

	public void UpdateRule(CategoryRule newRule)
	{
		// The position comes from a second fresh copy of the same rules, so it is valid in
		// allRules.
		List<CategoryRule> allRules = this.GetRules();

		// Find the rule that has the same guid than in the rule passed in parameter.
		int rulePosition = this.FindByGuid(newRule.Guid);

		// It check to be sure that the policy does really exist in the list of rule.
		if (rulePosition != -1)
		{
			// Save the new policy into the list
			allRules[rulePosition] = newRule;
		}
		else
		{
			// If it doesn't exist, we add it at the end of the list.
			allRules.Add(newRule);
		}

		// The whole array is replaced instead of being edited in place, because GetRules hands
		// back a copy.
		this.Rules = allRules.ToArray();
	}

	public void DeleteRule(string guid)
	{
		List<CategoryRule> allRules = this.GetRules();

		// Try the find the geniune policy
		int rulePosition = this.FindByGuid(guid);

		// Check to be sure that the policy really exist in the list
		if (rulePosition != -1)
		{
			// We delete the policy on the list
			allRules.RemoveAt(rulePosition);
			// Save the new list of policy into our category
			this.Rules = allRules.ToArray();
		}
	}

	public int FindByGuid(String guid)
	{
		List<CategoryRule> allRules = this.GetRules();
		int position = 0;

		foreach (CategoryRule rule in allRules)
		{
			// Guids are matched ignoring case; if two rules share a guid, the first one wins. A
			// rule with a null Guid throws.
			if (rule.Guid.Equals(guid, StringComparison.InvariantCultureIgnoreCase))
			{
				return position;
			}

			position++;
		}

		// if not found return -1
		return -1;
	}

	public static string SaveXml(CategoryHelper source)
	{
		XmlSerializer serializer = new XmlSerializer(typeof(CategoryHelper));
		StringWriter writer = null;

		try
		{
			writer = new StringWriter();
			serializer.Serialize(writer, source);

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

	public static CategoryHelper LoadXml(string source)
	{
		CategoryHelper help;

		XmlSerializer serializer = new XmlSerializer(typeof(CategoryHelper));
		StringReader reader = null;

		try
		{
			reader = new StringReader(source);
			help = (CategoryHelper)serializer.Deserialize(reader);
		}
		finally
		{
			if (reader != null)
			{
				reader.Close();
			}

		}
		return help;
	}

}
