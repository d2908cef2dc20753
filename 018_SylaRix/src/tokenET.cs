/*
 * Static pair of a presence flag and a token string. clear() resets both together.
 */
namespace SylaRix
{
    class tokenET
    {
        public static bool existe = false;
        public static string token = string.Empty;

        public static void clear() { existe = false; token = string.Empty; }
    }
}
