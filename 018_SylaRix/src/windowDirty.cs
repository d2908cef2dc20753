/*
 * Keeps two process-wide static flags, both false until some code sets them.
 */
namespace SylaRix
{
    public class windowDirty
    {
        public static bool flag = false;
        public static bool flagStunnel = false;
    }
}
