/*
 * Asks the pinpad library afresh on every property read: each getter builds a new Pinpad object,
 * so results are never cached. Conectado is true only when the library returns exactly "1".
 */
using System;
using Pinpad;

namespace SylaRix
{
    class pinpadStatus
    {
        public static bool capX = false;

        public static bool Conectado
        {
            get
            {
                Pinpad.Pinpad objPinpad = new Pinpad.Pinpad();

                if (objPinpad.Conectado() != "1")
                    return false;
                else
                    return true;
            }

        }
        public static string isIngenico
        {
            get
            {
                Pinpad.Pinpad objPinpad = new Pinpad.Pinpad();

                // getVersion may be called twice per read. "IG" is checked first, so version text
                // containing both yields "IG", and text containing neither yields an empty string.
                if (objPinpad.getVersion().Contains("IG"))
                    return "IG";
                else if (objPinpad.getVersion().Contains("VF"))
                    return "VF";
                else
                    return "";
            }

        }
    }
}
