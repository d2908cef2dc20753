/*
 * Read-only static accessors for the merchant legends in termConfiguration, the terminal and
 * merchant IDs in settings, and the product version, each read on every access.
 */
using System.Reflection;

namespace SylaRix
{
    class terminalInfo
    {
        public static string legend1
        {
            get { return termConfiguration.mer_legend1; }
        }
        public static string legend2
        {
            get { return termConfiguration.mer_legend2; }
        }
        public static string legend3
        {
            get { return termConfiguration.mer_legend3; }
        }
        public static string terminal
        {
            get { return settings.terID; }
        }
        public static string comercio
        {
            get { return settings.merID; }
        }
        public static string version
        {
            // Takes ProductVersion from the version resource of the executing assembly's file on
            // disk.
            get { return System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion; }
        }

    }
}
