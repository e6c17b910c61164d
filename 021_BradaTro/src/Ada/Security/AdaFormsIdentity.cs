/*
 * Holds a name-and-password identity whose authenticated flag starts false and becomes true only
 * through Authenticate, and can log that account on and impersonate it through NetworkSecurity.
 * When handed to AdaCallContext, it is stored in the thread's identity slot without any
 * impersonation.
 */
using System;
using System.Security.Principal;

namespace BradaTro.Ada.Security;

[Serializable]
public class AdaFormsIdentity : AdaIdentity
{
    protected string password;

    protected bool isAuthenticated;

    public AdaFormsIdentity(string name,
                            string pass,
                            string displayName,
                            AdaToken token,
                            string guid,
                            string primaryEmail)
    {
        this.name = name;
        password = pass;
        this.displayName = displayName;
        this.token = token;
        this.guid = guid;
        this.primaryEmail = primaryEmail;
    }

    /// <summary>
    /// Leaves display name, guid and email null and the token at the base default of -1.
    /// </summary>
    public AdaFormsIdentity(string name, string pass)
    {
        this.name = name;
        password = pass;
    }

    /// <summary>
    /// The copy does not take isAuthenticated, so it reads as unauthenticated until Authenticate is
    /// called on it.
    /// </summary>
    public AdaFormsIdentity(AdaFormsIdentity source)
    {
        name = source.name;
        password = source.password;
        displayName = source.displayName;
        token = source.token;
        guid = source.guid;
        primaryEmail = source.primaryEmail;
    }

    public override bool IsAuthenticated
    {
        get { return isAuthenticated; }
    }

    public override string AuthenticationType
    {
        get { return @"ADA\Forms"; }
    }

    public void Authenticate()
    {
        this.isAuthenticated = true;
    }

    public string Password { get { return password; } }

    /// <summary>
    /// Returns null on Unix and macOS; otherwise returns an active impersonation context that the
    /// caller must undo.
    /// </summary>
    public WindowsImpersonationContext ImpersonateUser()
    {
        string username = Name;
        string domain = null;

        // Get user/domain
        if (username.Contains("\\"))
        {
            string temp = username;
            var array = temp.Split('\\');
            username = array[1];
            domain = array[0];
        }

        return NetworkSecurity.ImpersonateUser(domain, username, password, LogonType.LOGON32_LOGON_NETWORK_CLEARTEXT, LogonProvider.LOGON32_PROVIDER_DEFAULT);
    }
}
