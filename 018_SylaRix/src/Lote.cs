/*
 * Holds one shared static string, empty until some code assigns it.
 */
namespace SylaRix
{
    class Lote
    {
        public static string numero = "";
    }
}
