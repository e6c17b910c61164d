/*
 * Four authentication modes; SqlServer is first, so it is the zero default.
 */
namespace Store.Dal
{
	public enum SqlAuthentication
	{
		SqlServer,
		WindowsProcess,
        WindowsImpersonation,
        WindowsCredentials
	}
}
