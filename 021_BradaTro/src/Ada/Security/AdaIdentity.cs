/*
 * Base identity carrying a name, display name, guid, email and a token that is -1 until a
 * constructor sets it; it reports itself authenticated unless a subclass overrides that.
 * EnterCallContext hands the identity to AdaCallContext, which puts Windows and forms identities
 * in the thread's identity slot and must be disposed to restore the previous value.
 */
using System;
using System.Security.Principal;

namespace BradaTro.Ada.Security;

[Serializable]
public class AdaIdentity : IIdentity
{
    protected string name;
    protected string displayName;
    protected string primaryEmail;
    protected string guid;
    protected AdaToken token = -1;

    protected AdaIdentity() : base() { }

    /// <summary>
    /// Copies only the name; the other fields stay null and the token stays -1.
    /// </summary>
    public AdaIdentity(IIdentity identity)
    {
        name = identity.Name;
    }

    public AdaIdentity(string name, string displayName, AdaToken token, string guid, string primaryEmail)
    {
        this.name = name;
        this.displayName = displayName;
        this.token = token;
        this.guid = guid;
        this.primaryEmail = primaryEmail;
    }

    public AdaIdentity(string name, string displayName, string guid, string primaryEmail)
    {
        this.name = name;
        this.displayName = displayName;
        this.guid = guid;
        this.primaryEmail = primaryEmail;
    }

    public string Name
    {
        get { return name; }
    }

    public virtual bool IsAuthenticated
    {
        get { return true; }
    }

    public virtual string AuthenticationType
    {
        get { return @"ADA\Generic"; }
    }

    public string DisplayName
    {
        get { return displayName; }
    }
    public AdaToken Token
    {
        get { return token; }
    }
    public string Guid
    {
        get { return guid; }
    }
    public string PrimaryEmail
    {
        get { return primaryEmail; }
    }

    public AdaCallContext EnterCallContext()
    {
        return EnterCallContext(false);
    }

    /// <summary>
    /// A plain AdaIdentity, neither Windows nor forms, leaves the identity slot unchanged; only the
    /// setPrincipal flag is stored.
    /// </summary>
    public AdaCallContext EnterCallContext(bool setPrincipal)
    {
        return new AdaCallContext(this, setPrincipal);
    }
}
