/*
 * Logon providers, passed to LogonUser as their integer values 0 to 3.
 */
namespace BradaTro.Ada.Security;

internal enum LogonProvider
{
    LOGON32_PROVIDER_DEFAULT,
    LOGON32_PROVIDER_WINNT35,
    LOGON32_PROVIDER_WINNT40,
    LOGON32_PROVIDER_WINNT50
}
