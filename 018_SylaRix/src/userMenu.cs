/*
 * Two shared static string properties, both null until some code assigns them.
 */
namespace SylaRix
{
    class userMenu
    {
        public static string value { get; set; }

        public static string version { get; set; }
    }
}
