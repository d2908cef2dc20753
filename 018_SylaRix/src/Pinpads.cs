using System.Windows.Forms;
using Ingenico.iUP250;
using Ingenico.Iuc150;
using Ingenico.Iuc100;

namespace SylaRix
{
    /// <summary>
    /// Serial is fixed at 0, so the later members follow as 1 and 2.
    /// </summary>
    enum Pinpads
    {
        Serial = 0,
        PCL,
        PLCWIFI
   };
}
