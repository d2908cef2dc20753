/*
 * Keeps one process-wide static flag, false until some code sets it.
 */
namespace SylaRix
{
    class propina
    {
        public static bool flag = false;
    }
}
