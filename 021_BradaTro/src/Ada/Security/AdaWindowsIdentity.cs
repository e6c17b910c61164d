/*
 * Identity backed by a WindowsIdentity, which AdaCallContext impersonates through SystemIdentity.
 * The WindowsIdentity is not serialized, so a deserialized instance, or one built from a name
 * alone, has a null SystemIdentity. Such an instance counts as authenticated whenever its name is
 * non-empty, reports ADA\UnknownWindows, and AdaCallContext skips impersonation for it.
 */
using System;
using System.Security.Principal;
using System.Diagnostics;

namespace BradaTro.Ada.Security;

[Serializable]
public class AdaWindowsIdentity : AdaIdentity
{
    [NonSerialized]
    WindowsIdentity baseIdentity = null;

    /// <summary>
    /// The identity must not be null, because its name is read at once.
    /// </summary>
    public AdaWindowsIdentity(WindowsIdentity identity)
    {
        baseIdentity = identity;
        name = baseIdentity.Name;
    }

    public AdaWindowsIdentity(WindowsIdentity identity, 
                                string displayName, 
                                AdaToken token, 
                                string guid, 
                                string primaryEmail) : this( identity )
    {
        this.displayName = displayName;
        this.token = token;
        this.guid = guid;
        this.primaryEmail = primaryEmail;
    }

    public AdaWindowsIdentity(string name,
                                string displayName,
                                AdaToken token,
                                string guid,
                                string primaryEmail)
    {
        this.name = name;
        this.displayName = displayName;
        this.token = token;
        this.guid = guid;
        this.primaryEmail = primaryEmail;
    }

    /// <summary>
    /// The copy shares the same WindowsIdentity object rather than duplicating it.
    /// </summary>
    public AdaWindowsIdentity(AdaWindowsIdentity source)
    {
        baseIdentity = source.baseIdentity;
        name = source.name;
        displayName = source.displayName;
        token = source.token;
        guid = source.guid;
        primaryEmail = source.primaryEmail;
    }

    public override bool IsAuthenticated
    {
        get 
        {
            try
            {
                if (baseIdentity != null)
                    return baseIdentity.IsAuthenticated;
                else if ( name != null && name.Length > 0 )
                    return true;
                else
                    return false;
            }
            catch( Exception e )
            {
                // Any failure reading the Windows identity is traced and treated as not
                // authenticated rather than passed to the caller.
                Trace.WriteLine( "Error: get is authenticated - " + e );
                return false;
            }
        }
    }

    public override string AuthenticationType
    {
        get
        {
            try
            {
                // A Windows identity authenticated by Kerberos, for example, gives ADA\Kerberos;
                // the prefix is kept even when the read fails.
                return @"ADA\" + ((baseIdentity != null) ? baseIdentity.AuthenticationType : "UnknownWindows");
            }
            catch( Exception e )
            {
                Trace.WriteLine( "Error: get authentication type - " + e );
                return @"ADA\UnknownWindows";
            }
        }
    }

    /// <summary>
    /// Setting this after deserialization lets AdaCallContext impersonate the identity again.
    /// </summary>
    public WindowsIdentity SystemIdentity
    {
        get { return baseIdentity; }
        set { baseIdentity = value; }
    }
}
