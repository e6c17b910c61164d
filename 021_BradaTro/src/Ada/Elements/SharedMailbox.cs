using System;
using System.Xml.Serialization;

namespace BradaTro.Ada.Elements;

/// <summary>
/// Sharing entry: every member of Group (group GUID) may see the mail of Mailbox.
/// </summary>
[Serializable]
public class SharedMailbox
{
    string group;
    SimpleUser mailbox;

    public SharedMailbox()
    {
    }

    public SharedMailbox(SharedMailbox source)
    {
        group = source.group;
        mailbox = source.mailbox == null ? null : new SimpleUser(source.mailbox);
    }

    [XmlAttribute]
    public string Group
    {
        get { return group; }
        set { group = value; }
    }

    public SimpleUser Mailbox
    {
        get { return mailbox; }
        set { mailbox = value; }
    }
}
