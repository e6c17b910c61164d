using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;
using System.Xml;
using System.Text;

namespace Store.Dal.Elements.Email {
  /// <summary>
  /// Strongly typed collection of Email / Display names
  /// </summary>
  [Serializable]
  [XmlRoot("es")]
  public class EmailAddressCollection {
    private List<EmailAddress> emails;

    /// <summary>
    /// Get and set email array
    /// </summary>
    [XmlElement("e")]
    public EmailAddress[] EmailAddresses {
      get {
        // Create a copy of the internal Array
        EmailAddress[] tempArray = new EmailAddress[emails.Count];
        for(int i = 0; i < emails.Count; i++)
          tempArray[i] = new EmailAddress(emails[i].DisplayName, emails[i].Email);
        return tempArray;
      }
      set {
        // Clear & load list
        emails.Clear();
        for(int i = 0; i < value.Length; i++)
          emails.Add(value[i]);
      }
    }

    /// <summary>
    /// Main Constructor, instantiates List
    /// </summary>
    public EmailAddressCollection() {
      emails = new List<EmailAddress>();
    }
    /// <summary>
    /// Overloaded constructor, preloads list items
    /// </summary>
    /// <param name="ea">EmailAddress to add to initial collection</param>
    public EmailAddressCollection(EmailAddress ea) {
      emails = new List<EmailAddress>();
      emails.Add(ea);
    }

    /// <summary>
    /// Add EmailAddress to collection
    /// </summary>
    /// <param name="ea">EmailAddress to add</param>
    public void Add(EmailAddress ea) {
      emails.Add(ea);
    }

    /// <summary>
    /// Create a proper xml formatted string of element part string
    /// </summary>
    /// <param name="eas">string to be formatted</param>
    /// <returns>The "es" root element holding the given content</returns>
    public static XmlElement FormatProperXml(string eas) {
      // The element is owned by a new document with an XML declaration; the caller gets the root
      // "es" element of that document.
      XmlDocument doc = new XmlDocument();
      XmlNode newNode = doc.CreateNode(XmlNodeType.XmlDeclaration, "", "");
      doc.AppendChild(newNode);

      XmlElement newElement = doc.CreateElement(String.Empty, "es", String.Empty);
      // Assigning InnerXml parses the string, so malformed markup throws an XmlException here.
      newElement.InnerXml = eas;
      doc.AppendChild(newElement);
      return newElement;
    }

    /// <summary>
    /// Create a plain string with no markup
    /// </summary>
    /// <returns>A plain string representation of all the email diplay names</returns>
    public string ToPlainString() {
      StringBuilder sb = new StringBuilder();

      // add display names until the maximum length is reached
      for(int i = 0; i < emails.Count && sb.ToString().Length < 255; i++) {
        sb.AppendFormat("{0} ", emails[i].DisplayName);
      }
      // The last name appended can push past 255, so the text is cut back to exactly 255
      // characters.
      if(sb.ToString().Length > 255)
        return sb.ToString().Substring(0, 255);
      else
        return sb.ToString();
    }

    /// <summary>
    /// Create string representation of collection with a max set length
    /// </summary>
    /// <param name="length">Max length of string</param>
    /// <returns>String with given lenth</returns>
    public string ToString(int length) {
      XmlSerializer s = new XmlSerializer(this.GetType());
      using(StringWriter sw = new StringWriter()) {
        s.Serialize(sw, this);
        XmlDocument doc = new XmlDocument();
        doc.LoadXml(sw.ToString());
        // Only the inner markup of "es" is kept, i.e. the sequence of "e" elements without the
        // root or declaration.
        string val = doc["es"].InnerXml;

        // A length of zero or less means no limit.
        if(length > 0) {
          if(val.Length > length) {
            val = val.Substring(0, length);
            // Truncation cuts back to the last '>' so no partial element remains. Example: 50
            // chars of "<e d=.. a=.. />" items cut at 40 keeps only whole items up to the last '>'
            // before 40. If no '>' exists pos is -1 and the result is empty.
            int pos = val.LastIndexOf(">");
            val = val.Substring(0, pos + 1);
          }
        }
        return val;
      }
    }

    /// <summary>
    /// Overriden ToString() method, calls ToString(0)
    /// </summary>
    /// <returns>ToString(0)</returns>
    public override string ToString() {
      return ToString(0);
    }
  }
}
