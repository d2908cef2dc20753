// Stand-in for the vendor's Updater.exe (not in the tree). 015's ActualizaAppYDll downloads it from the
// update server into the relay's folder and starts it, without arguments, when the relay's versionFile.v
// differs from the server's. This stand-in only records that start in Updater.log beside itself.
using System;
using System.IO;

namespace Updater
{
    class Program
    {
        static void Main(string[] args)
        {
            var dir = AppDomain.CurrentDomain.BaseDirectory;
            File.AppendAllText(Path.Combine(dir, "Updater.log"),
                DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " Updater started in " + dir + Environment.NewLine);
        }
    }
}
