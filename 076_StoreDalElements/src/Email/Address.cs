using System;

namespace Store.Dal.Elements.Email {
  /// <summary>
  /// Representing an email address & users name
  /// </summary>
  [Serializable]
  public class Address {
    private string displayName;
    private string email;
    private AddressType addressType;

    /// <summary>
    /// Users displayname (e.g. John Doe)
    /// </summary>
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
    public string Email {
      get {
        return email;
      }
      set {
        email = value;
      }
    }
    /// <summary>
    /// Type of the address (e.g. To / From etc.)
    /// </summary>
    public AddressType Type {
      get {
        return addressType;
      }
      set {
        addressType = value;
      }
    }

    /// <summary>
    /// Constructor, sets up default values for public members
    /// </summary>
    public Address() {
      // Fields start as empty strings rather than null, so callers reading DisplayName or Email on
      // a default instance get "" until set.
      displayName = String.Empty;
      email = String.Empty;
      // A default address is treated as a To recipient; callers building a sender must set Type
      // explicitly.
      addressType = AddressType.To;
    }
    /// <summary>
    /// Overloaded constructor, sets up default values for public member variables
    /// </summary>
    /// <param name="displayName">Displayname of user</param>
    /// <param name="email">Email address of user</param>
    /// <param name="type">Address type</param>
    public Address(string displayName, string email, AddressType type) {
      // No validation here: null or empty values are stored as given.
      this.displayName = displayName;
      this.email = email;
      this.addressType = type;
    }
  }
}
