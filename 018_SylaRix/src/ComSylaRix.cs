/*
 * Declares a COM-visible dual interface, so COM clients can call its nine string-returning
 * operations either early-bound through the vtable or late-bound through IDispatch. Six operations
 * take a trnRequestValues argument and three take none.
 */
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System;

namespace SylaRix
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("E80092F8-5CEC-4D0C-8BED-C97855BC8FB1")]
    public interface ComSylaRix
    {
        /// <summary>
        /// Each DispId fixes the member's late-bound dispatch number, so clients calling by ID
        /// depend on these values staying unchanged.
        /// </summary>
        [DispId(1)]
        string opspconf();
        [DispId(2)]
        string opcpiniciallave();
        [DispId(3)]
        string opcpventa(trnRequestValues requestValues);
        [DispId(4)]
        string opcpajuste(trnRequestValues requestValues);
        [DispId(5)]
        string opspupdateconf();
        [DispId(6)]
        string opcpcancel(trnRequestValues requestValues);
        [DispId(7)]
        string opcpcheckin(trnRequestValues requestValues);
        [DispId(8)]
        string opcpdevolucion(trnRequestValues requestValues);
        [DispId(9)]
        string opsReverse(trnRequestValues requestValues);
    } 
}
