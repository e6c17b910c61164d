/*
 * Logon types passed to LogonUser as integers; members without a value continue from the one
 * before, so NETWORK is 3, BATCH 4 and SERVICE 5.
 */
namespace BradaTro.Ada.Security;

internal enum LogonType
{
    LOGON32_LOGON_INTERACTIVE = 2,
    LOGON32_LOGON_NETWORK,
    LOGON32_LOGON_BATCH,
    LOGON32_LOGON_SERVICE,
    LOGON32_LOGON_UNLOCK = 7,
    LOGON32_LOGON_NETWORK_CLEARTEXT = 8,
    LOGON32_LOGON_NEW_CREDENTIALS = 9
}
