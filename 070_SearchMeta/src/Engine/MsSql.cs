/*
 * Declares an empty internal class with no members or behaviour.
 */
namespace Search.Meta.Engine
{
    class MsSql
    {
    }
}
