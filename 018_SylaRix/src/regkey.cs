/*
 * Holds two shared static strings, both empty until some code assigns them.
 */
namespace SylaRix
{
    class regkey
    {
        public static string code = string.Empty;
        public static string cCode = string.Empty;
    }
}
