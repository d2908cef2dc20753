/*
 * Keeps one process-wide static flag, false until some code sets it.
 */
namespace SylaRix
{
    class rejectedByRollback
    {
        public static bool flag = false;
    }

}
