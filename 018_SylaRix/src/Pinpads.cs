/*
 * Lists pinpad connection kinds, numbered implicitly: Serial 0, PCL 1, PLCWIFI 2.
 */
using System.Windows.Forms;

namespace SylaRix
{
    enum Pinpads
    {
        Serial = 0,
        PCL,
        PLCWIFI
   };
}
