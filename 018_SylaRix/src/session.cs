/*
 * Holds one shared static string identifier, empty until some code assigns it.
 */
namespace SylaRix
{
    class session
    {
        public static string ID = string.Empty;
    }
}
