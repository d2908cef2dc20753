/*
 * Process-wide connection settings in static fields: host, port, timeout and two identifiers. Each
 * stays empty or zero until assigned.
 */
namespace SylaRix
{
    class termConnSettings
    {
        public static string host = string.Empty;
        public static int port = 0;
        public static int timeout = 0;
        public static string mer_id = string.Empty;
        public static string ter_id = string.Empty;
    }
}
