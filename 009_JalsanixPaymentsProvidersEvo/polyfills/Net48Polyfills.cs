// net48 no trae estos miembros de .NET 6+ que usa EvoPaymentsProvider; aquí se dan con la misma conducta.
using System.Net.Sockets;

namespace Jalsanix.Payments.Providers.Evo
{
    internal static class Net48Polyfills
    {
        public static long NextInt64(this Random random, long minValue, long maxValue)
        {
            var range = (ulong)(maxValue - minValue);
            var bytes = new byte[8];
            random.NextBytes(bytes);
            return minValue + (long)(BitConverter.ToUInt64(bytes, 0) % range);
        }

        public static bool Contains(this string s, string value, StringComparison comparison)
            => s.IndexOf(value, comparison) >= 0;

        public static Task DisposeAsync(this NetworkStream stream)
        {
            stream.Dispose();
            return Task.CompletedTask;
        }
    }
}
