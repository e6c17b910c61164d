/*
 * Chooses whether file store calls pass configured credentials or nulls.
 */
namespace Store.Dal
{
    public enum FSAuthentication
    {
        WindowsProcess,
        WindowsCredentials
    }
}
