/*
 * Role name constants checked by AdaPrincipal.IsInRole; the last three service roles have values
 * that differ from their field names.
 */
namespace BradaTro.Ada.Security;

public class AdaRoles
{
    public const string FullAccess = "FullAccess";
    public const string Administrator = "Administrator";
    public const string User = "User";
    public const string Guest = "Guest";
    public const string System = "System";
    public const string Core = "CoreService";
    public const string Search = "SearchService";
    public const string Store = "StoreService";
    
}
