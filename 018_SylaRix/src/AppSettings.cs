/*
 * Loads the appSettings section of the configuration file belonging to the executing assembly,
 * looking first in a bin subfolder of the application base directory, and returns single values by
 * key.
 */
namespace SylaRix
{
    using System;
    using System.Linq;

    internal class AppSettings
    {
        public System.Configuration.KeyValueConfigurationCollection configuration;

        public AppSettings()
        {
            string appPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bin");

            // if there is no bin folder use AppDomain.CurrentDomain.BaseDirectory
            if (!System.IO.Directory.Exists(appPath))
            {
                appPath = AppDomain.CurrentDomain.BaseDirectory;
            }
            // Only the assembly's file name is kept, so the .config file is expected in the chosen
            // folder, not where the assembly was loaded from.
            appPath = System.IO.Path.Combine(appPath, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location));

            //Load the configuration file from assembly file location
            System.Configuration.Configuration cfg = System.Configuration.ConfigurationManager.OpenExeConfiguration(appPath);
            this.configuration = cfg.AppSettings.Settings;
        }

        public string GetPass(string key)
        {
            // A key missing from the section makes the indexer return null, so reading Value then
            // throws.
            return this.configuration[key].Value;
        }
    }
}
