using System;
using System.Xml.Serialization;

namespace Store.Dal.Elements.Email {
  /// <summary>
  /// Representing an email address & users name
  /// </summary>
  [Serializable]
  public struct EmailAddress {
    private string displayName;
    private string emailAddress;

    /// <summary>
    /// Users displayname (e.g. John Doe)
    /// </summary>
    [XmlAttribute("d")]
    public string DisplayName {
      get {
        return displayName;
      }
      set {
        displayName = value;
      }
    }
    /// <summary>
    /// Users emailaddress (e.g. john.doe@example.com)
    /// </summary>
    [XmlAttribute("a")]
    public string Email {
      get {
        return emailAddress;
      }
      set {
        emailAddress = value;
      }
    }
    /// <summary>
    /// Constructor, sets up default values for public members
    /// </summary>
    /// <param name="displayName">Displayname of user</param>
    /// <param name="emailAddress">Email address of user</param>
    public EmailAddress(string displayName, string emailAddress) {
      this.displayName = displayName;
      this.emailAddress = emailAddress;
    }
  }
}
