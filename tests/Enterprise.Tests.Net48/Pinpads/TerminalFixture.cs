using System;
using System.IO;
using System.Runtime.InteropServices;
using PinpadTerminal;
using Xunit;

namespace Pinpads
{
    /// <summary>
    /// One card-terminal stand-in for all driver tests (the drivers keep static state): its serial
    /// line on a pty, written into puertoCom as SylaRix does, and its PCL ports on loopback. The
    /// drivers read their settings in Application.StartupPath (the folder of the program's
    /// argv[0]), which under the test host is the host's shared folder: for this collection it
    /// points at a folder of its own holding the shipped files (017_Pinpad/config).
    /// </summary>
    public class TerminalFixture : IDisposable
    {
        /// <summary>settingippinpad as SylaRix stores it.</summary>
        public const string Ip = "127.0.0.1";
        static readonly string[] Files = { "ConfigCVL.xml", "AppConfig.xml", "caltaZo/AppConfig.xml" };
        public readonly Terminal Terminal = new Terminal();
        public readonly SerialLink Serial;
        public readonly PclLink Pcl;
        readonly string[] hostArgs = Environment.GetCommandLineArgs();
        /// <summary>The program folder, which holds the settings files.</summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "pinpads-" + Guid.NewGuid().ToString("N"));

        [DllImport("__Internal")]
        static extern int mono_runtime_set_main_args(int argc, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr)] string[] argv);

        [DllImport("libdl.so.2")]
        static extern IntPtr dlopen(string file, int mode);

        public TerminalFixture()
        {
            // xunit runs a shadow copy of the assemblies, away from the native stand-ins built
            // beside them: load those by path so the DllImports of 016 find them by name.
            foreach (string lib in new[] { "libPCLService.so", "libPclUtilities.so" })
                Assert.NotEqual(IntPtr.Zero, dlopen(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, lib), 0x102));

            Directory.CreateDirectory(Path.Combine(Dir, "caltaZo"));
            foreach (string file in Files)
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(Dir, file));
            string[] args = (string[])hostArgs.Clone();
            args[0] = Path.Combine(Dir, "SylaRix.exe");
            mono_runtime_set_main_args(args.Length, args);

            Serial = new SerialLink(Terminal);
            Pcl = new PclLink(Terminal);
            Pinpad.settings settings = new Pinpad.settings { xmlFile = "AppConfig.xml" };
            settings.Set("puertoCom", Serial.PortName);
            settings.Set("capX", "1");
        }

        /// <summary>Mono's SerialPort opens a pty only with native/libptyioctl.so preloaded.</summary>
        public static void RequireSerialShim()
        {
            Assert.True(File.ReadAllText("/proc/self/maps").Contains("libptyioctl.so"),
                "Run the tests with LD_PRELOAD=<repo>/stubs/PinpadTerminal/native/bin/libptyioctl.so");
        }

        public void Dispose()
        {
            Pcl.Dispose();
            Serial.Dispose();
            mono_runtime_set_main_args(hostArgs.Length, hostArgs);
            Directory.Delete(Dir, true);
        }
    }

    // Run alone, after the parallel collections: the program folder is moved for its duration.
    [CollectionDefinition("PinpadTerminal", DisableParallelization = true)]
    public class TerminalCollection : ICollectionFixture<TerminalFixture>
    {
    }
}
