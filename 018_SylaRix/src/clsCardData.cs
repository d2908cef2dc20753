/*
 * Declares an empty internal class that has no members.
 */
namespace SylaRix
{
    internal class clsCardData
    {
    }
}
