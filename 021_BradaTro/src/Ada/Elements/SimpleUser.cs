using System;
using System.Xml.Serialization;

namespace BradaTro.Ada.Elements;

/// <summary>
/// A directory user kept in the configuration by GUID and account name only (remapped users,
/// shared mailboxes). Two entries are the same user when their GUIDs match, ignoring case.
/// </summary>
[Serializable]
public class SimpleUser
{
    string userGuid;
    string userName;

    public SimpleUser()
    {
    }

    public SimpleUser(string userGuid, string userName)
    {
        this.userGuid = userGuid;
        this.userName = userName;
    }

    public SimpleUser(SimpleUser source)
    {
        userGuid = source.userGuid;
        userName = source.userName;
    }

    [XmlAttribute]
    public string UserGuid
    {
        get { return userGuid; }
        set { userGuid = value; }
    }

    [XmlAttribute]
    public string UserName
    {
        get { return userName; }
        set { userName = value; }
    }

    public override bool Equals(object obj)
    {
        SimpleUser other = obj as SimpleUser;
        if (other == null)
            return false;

        return string.Equals(userGuid, other.userGuid, StringComparison.InvariantCultureIgnoreCase);
    }

    public override int GetHashCode()
    {
        return userGuid == null ? 0 : userGuid.ToLowerInvariant().GetHashCode();
    }

    /// <summary>
    /// The GUID, so keys built with string.Format name the user by it.
    /// </summary>
    public override string ToString()
    {
        return userGuid;
    }
}
