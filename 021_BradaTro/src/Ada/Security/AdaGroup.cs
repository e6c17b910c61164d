/*
 * Immutable record of a group's name, display name and guid, set once by the constructor and
 * exposed read-only; it is serializable so it can travel with other serialized data.
 */
using System;

namespace BradaTro.Ada.Security;

[Serializable]
public class AdaGroup
{
    private string name;
    private string displayName;
    private string guid;

    public AdaGroup(string name, string displayName, string guid)
    {
        this.name = name;
        this.displayName = displayName;
        this.guid = guid;
    }

    public string Name
    {
        get { return this.name; }
    }

    public string DisplayName
    {
        get { return this.displayName; }
    }

    public string Guid
    {
        get { return this.guid; }
    }
}
