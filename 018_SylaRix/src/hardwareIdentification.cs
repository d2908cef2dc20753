using System;

namespace SylaRix
{
    /// <summary>
    /// Identificador del equipo con que se calcula la llave de registro (md5 de llave + uniqueID):
    /// la primera MAC Address Ethernet activa que no sea virtual (Utility.getMACAddress).
    /// </summary>
    internal static class hardwareIdentification
    {
        internal static string uniqueID
        {
            get
            {
                foreach (string mac in new Utility().getMACAddress())
                {
                    if (!String.IsNullOrEmpty(mac))
                    {
                        return mac;
                    }
                }
                return string.Empty;
            }
        }
    }
}
