using System;
using System.Xml.Serialization;

namespace BradaTro.Ada.Elements;

/// <summary>
/// Access control entry: the manager (user GUID) may see the mail of every member of the group
/// (group GUID).
/// </summary>
[Serializable]
public class ManagedGroup
{
    string manager;
    string group;

    public ManagedGroup()
    {
    }

    public ManagedGroup(ManagedGroup source)
    {
        manager = source.manager;
        group = source.group;
    }

    [XmlAttribute]
    public string Manager
    {
        get { return manager; }
        set { manager = value; }
    }

    [XmlAttribute]
    public string Group
    {
        get { return group; }
        set { group = value; }
    }
}
