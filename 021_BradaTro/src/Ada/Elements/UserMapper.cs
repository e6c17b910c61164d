using System;
using System.Xml.Serialization;

namespace BradaTro.Ada.Elements;

/// <summary>
/// Remapping entry: the mail of OriginalUser is shown to every user whose GUID is in NewUsers.
/// </summary>
[Serializable]
public class UserMapper
{
    SimpleUser originalUser;
    string[] newUsers = new string[0];

    public UserMapper()
    {
    }

    public UserMapper(UserMapper source)
    {
        originalUser = source.originalUser == null ? null : new SimpleUser(source.originalUser);
        newUsers = source.newUsers == null ? null : (string[])source.newUsers.Clone();
    }

    public SimpleUser OriginalUser
    {
        get { return originalUser; }
        set { originalUser = value; }
    }

    [XmlArrayItem("UserGuid")]
    public string[] NewUsers
    {
        get { return newUsers; }
        set { newUsers = value; }
    }
}
