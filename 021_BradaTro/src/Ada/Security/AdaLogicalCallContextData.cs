/*
 * Value that AdaCallContext stores in the thread's identity slot, holding either an identity or a
 * principal; implementing ILogicalThreadAffinative lets it travel in the remoting logical call
 * context.
 */
using System;
using System.Runtime.Remoting.Messaging;

namespace BradaTro.Ada.Security;

[Serializable]
public class AdaLogicalCallContextData : ILogicalThreadAffinative
{
    private AdaIdentity identity;
    private bool trustedConnection = false;
    private AdaPrincipal principal;

    public bool TrustedConnection
    {
        get { return trustedConnection; }
        set { trustedConnection = value; }
    }

    public AdaIdentity Identity
    {
        get
        {
            // A principal, when present, wins over the identity field; the cast holds because
            // AdaPrincipal only stores an AdaIdentity.
            if (principal != null)
            {
                return (AdaIdentity)principal.Identity;
            }
            else
                return identity;
        }
    }

    public AdaLogicalCallContextData(AdaIdentity i)
    {
        identity = i;
    }

    public AdaPrincipal Principal
    {
        get { return principal; }
    }

    public AdaLogicalCallContextData(AdaPrincipal p)
    {
        principal = p;
    }

    public byte[] Ticket
    {
        get
        {   
            if(principal != null) {
                return principal.Ticket;
            } else {
                return null;
            }
        }
        // Without a principal there is nowhere to keep a ticket, so a set is dropped and a get
        // returns null.
        set
        {
            if(principal != null) {
                principal.Ticket = value;
            }
        }
    }
}
