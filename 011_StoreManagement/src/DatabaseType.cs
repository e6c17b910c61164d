/*
 * Fixed engine codes; SchemaDetails uses None when no engine applies.
 */
namespace Store.Management
{
    public enum DatabaseType
    {
        MsSql = 0,
        MySql = 1,
        FS = 2,
        FireBird = 3,
        Access = 4,
        None = 5
    }
}
