/*
 * Carries the descriptions of a set of category rules, plus the name of the rule being edited, as
 * an XML string. SaveXml builds an instance from the rules and serializes it, and LoadXml reads it
 * back.
 */
using System;
using System.Collections.Generic;

// xml serialization infrastructure
using System.Xml.Serialization;
using System.IO;

/// <summary>
///  Message passing class used to serialize & deserialize a CategoryRule object as in xml string.
/// </summary>
[System.Serializable()]
[XmlRootAttribute("CategoryPolicyNameList", Namespace = "http://www.vendor.example/bradatro")]
public class CategoryPolicyNameList
{
	/// <summary>
	/// Filled in rule order with each rule's Description, with duplicates kept.
	/// </summary>
	private List<string> policyNames= new List<string>();

	private string policyNameInEdit = string.Empty;

	public List<string> PolicyNames
	{
		get { return this.policyNames; }
		set { this.policyNames = value; }
	}

	public string PolicyNameInEdit
	{
		get { return this.policyNameInEdit; }
		set { this.policyNameInEdit = value; }
	}

	// needed by XmlSerializer
	private CategoryPolicyNameList()
	{
	}

	// needed by programmer
	private CategoryPolicyNameList(BradaTro.CS.CategoryRule[] source, string currentPolicyName)
	{
		this.policyNames.Clear();

		// A null rules array makes this loop throw, so SaveXml needs a non-null array.
		foreach (BradaTro.CS.CategoryRule allowedPolicy in source)
		{
			this.policyNames.Add(allowedPolicy.Description);
		}

		this.PolicyNameInEdit = currentPolicyName;
	}

	public static string SaveXml(BradaTro.CS.CategoryRule[] rules, string currentPolicyName)
	{
		XmlSerializer serializer = new XmlSerializer(typeof(CategoryPolicyNameList));
		StringWriter writer = null;

		try
		{
			writer = new StringWriter();
			serializer.Serialize(writer, new CategoryPolicyNameList(rules, currentPolicyName));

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

	public static CategoryPolicyNameList LoadXml(string source)
	{
		CategoryPolicyNameList nameList;

		XmlSerializer serializer = new XmlSerializer(typeof(CategoryPolicyNameList));
		StringReader reader = null;

		try
		{
			// Null or empty input yields an empty list and an empty name instead of a
			// deserialization error.
			if (string.IsNullOrEmpty(source))
			{
				nameList = new CategoryPolicyNameList();
			}
			else
			{
				reader = new StringReader(source);
				nameList = (CategoryPolicyNameList)serializer.Deserialize(reader);
			}
		}
		finally
		{
			// The reader is closed whether or not deserialization throws; for empty input none was
			// created.
			if (reader != null)
			{
				reader.Close();
			}

		}
		return nameList;
	}
}
