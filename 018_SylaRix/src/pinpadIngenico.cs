/*
 * Public class holding one shared static string, empty until assigned.
 */
namespace SylaRix
{
    public class pinpadIngenico
    {
        public static string ingenico = "";
    }
}
