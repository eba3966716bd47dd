/*
 * Declares an empty abstract base type with no members.
 */
namespace Data
{
    internal abstract class Database
    {
    }
}
