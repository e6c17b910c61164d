using System;

namespace Store.Dal.Elements
{
  /// <summary>
  /// Class representing a user, being all the
  /// relevant data a user should have when
  /// interacting with the mail archive system.
  /// <para>
  /// As it stands, the minimum of data columns
  /// are represented in the class, basically being
  /// a unique id representing the user, and a displayname;
  /// from the mailserver, this displayname is the human
  /// name of the user.
  /// </para>
  /// </summary>
  [Serializable]
  public class User : IComparable, IEquatable<User> {
    private string displayName;
    private string userId;

    /// <summary>
    /// Get the display name, which is the name of the user
    /// </summary>
    public string DisplayName {
      get {
        return displayName;
      }
    }

    /// <summary>
    /// Get the unique id of the user
    /// </summary>
    public string UserUniqueId {
      get {
        return userId;
      }
    }

    /// <summary>
    /// Default Constructor
    /// </summary>
    /// <param name="name">string value of display name</param>
    /// <param name="id">string value of user unique id</param>
    public User(string name, string id) {
      displayName = name;
      userId = id;
    }

    /// <summary>
    /// Overridden ToString() method
    /// </summary>
    /// <returns>String of class members</returns>
    public override string ToString() {
      return String.Format("name: {0}, unique id: {1}", displayName, userId);
    }

    #region IComparable Members

    /// <summary>
    /// Ordering is by unique id ignoring case with the invariant culture; any object that is not
    /// exactly a User sorts before this one with -1.
    /// </summary>
    public int CompareTo(object obj) {
      int ret = -1;
      // A null argument throws here, and subclasses of User count as non-matching.
      if(obj.GetType() == typeof(User)) {
        User user = (User)obj;
        ret = String.Compare(this.UserUniqueId, user.UserUniqueId, true, System.Globalization.CultureInfo.InvariantCulture);
      }
      return ret;
    }

    #endregion

    #region IEquatable<User> Members

    /// <summary>
    /// Matches CompareTo's rule; a null argument throws, and GetHashCode is not overridden to
    /// match.
    /// </summary>
    public bool Equals(User other) {
      return String.Equals(this.UserUniqueId, other.UserUniqueId, StringComparison.InvariantCultureIgnoreCase);
    }

    #endregion
  }
}
