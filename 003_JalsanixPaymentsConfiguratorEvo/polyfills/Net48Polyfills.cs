// net48 no trae estos miembros de .NET 6+/9+ que usan UpdateApp y FrmTransactionLogs; aquí se dan con la misma conducta.
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Jalsanix.Payments.Configurator.Evo
{
    internal static class Net48Polyfills
    {
        extension(File)
        {
            public static Task<string> ReadAllTextAsync(string path) => Task.FromResult(File.ReadAllText(path));
        }

        extension(Environment)
        {
            // Ruta del ejecutable del programa (bajo Mono, MainModule es el propio mono).
            public static string? ProcessPath => Assembly.GetEntryAssembly()?.Location ?? Process.GetCurrentProcess().MainModule?.FileName;
        }

        public static bool Contains(this string s, char value) => s.IndexOf(value) >= 0;

        public static Task<DialogResult> ShowDialogAsync(this Form form, IWin32Window owner) => Task.FromResult(form.ShowDialog(owner));

        public static void BeginInit(this DataGridView grid) => ((ISupportInitialize)grid).BeginInit();

        public static void EndInit(this DataGridView grid) => ((ISupportInitialize)grid).EndInit();

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, string lParam);

        extension(TextBox textBox)
        {
            // Texto guía (EM_SETCUEBANNER) en Windows; Mono/X11 no tiene ese mensaje y no lo muestra.
            public string PlaceholderText
            {
                get => string.Empty;
                set
                {
                    if (Environment.OSVersion.Platform != PlatformID.Win32NT) return;
                    textBox.HandleCreated += (_, _) => SendMessage(textBox.Handle, 0x1501, (IntPtr)1, value);
                }
            }
        }
    }
}
