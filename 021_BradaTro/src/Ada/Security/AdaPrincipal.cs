/*
 * Principal that pairs an AdaIdentity with a role list, an array of subordinate identities and an
 * opaque ticket byte array. Roles and subordinates are copied in, and subordinates are copied out,
 * so callers cannot reorder or replace them afterwards; the identities themselves and the ticket
 * array are shared.
 */
using System;
using System.Security.Principal;
using System.Collections.Generic;

namespace BradaTro.Ada.Security;

[Serializable]
public class AdaPrincipal : IPrincipal
{
    private AdaIdentity identity;
    private List<String> roles = new List<String>();
    private AdaIdentity[] subordinates;
    private byte[] ticket;

    private AdaPrincipal() { } // shall not be used
    
    public AdaPrincipal(AdaIdentity adaIdentity, 
                        String[] assignedRoles, 
                        AdaIdentity[] subordinates)
    {
        this.identity = adaIdentity;

        if (assignedRoles != null)
        {
            roles.AddRange(assignedRoles);
        }

        if (subordinates != null)
        {
            this.subordinates = (AdaIdentity[]) subordinates.Clone();
        } else {
            // A null argument becomes an empty array, so GetSubordinates returns null only for an
            // instance made by the private constructor.
            this.subordinates = new AdaIdentity[0] { };
        }
    }

    public IIdentity Identity
    {
        get { return this.identity; }
    }

    /// <summary>
    /// Exact, case-sensitive match on role names such as AdaRoles.User.
    /// </summary>
    public bool IsInRole(string role)
    {
        return this.roles.Contains(role);
    }

    public AdaIdentity[] GetSubordinates()
    {
        if (subordinates != null)
        {
            return (AdaIdentity[])subordinates.Clone();
        }
        else
            return null;
    }

    public byte[] Ticket
    {
        get { return ticket; }
        set { ticket = value; }
    }
}
