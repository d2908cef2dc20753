/*
 * Shared static session identifier and expiry flag, empty and false at start.
 */
namespace SylaRix
{
    class userSession
    {
        public static string ID = string.Empty;
        public static bool expired = false;
    }
}
