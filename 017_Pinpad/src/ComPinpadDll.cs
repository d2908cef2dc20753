/*
 * Declares the COM-visible dual interface through which COM clients reach the pinpad operations,
 * each member pinned to a fixed DispId. Most members pass and return strings: settings strings go
 * in, and response strings (respCE1, respCE6) are handed to the get methods. Two members exchange
 * a SerialPort object and one returns nothing.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.IO.Ports;
using Pinpad.Properties;
using System.CodeDom;

namespace Pinpad
{
    /// <summary>
    /// A dual interface is called late-bound by DispId and early-bound through the vtable in
    /// declaration order. Reordering members, changing a DispId or altering a signature therefore
    /// breaks clients built against this Guid.
    /// </summary>
    [ComVisible(true)]
    [Guid("E80092F8-5CEC-4D0C-8BED-C97855BC8FB1")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ComPinpadDll
    {
        [DispId(1)]
        String Respuesta(string settingIpPinpad, string resp, String B5, String B6, Int32 ReceiveTimeout = 90000);

        [DispId(2)]
        string gettramax(string respCE1);

        [DispId(3)]
        string LeerTarjeta(string settingIpPinpad, string monto, string cash, string Currency, string transaccion);

        [DispId(5)]
        Boolean ClosePort();

        [DispId(6)]
        string Inicializacion(string settingIpPinpad);

        [DispId(7)]
        string Actualizacion(string settingIpPinpad, string EX);

        [DispId(8)]
        string getBin(string settingIpPinpad);

        /// <summary>
        /// The names isOpenPort and isopenPort differ only in case, and IDispatch name lookup
        /// ignores case. Late-bound callers should therefore tell them apart by DispId 9 and 10.
        /// </summary>
        [DispId(9)]
        SerialPort isOpenPort(string Comx, string velocidad, string paridad, string databits, string bitStop);

        [DispId(10)]
        Boolean isopenPort(SerialPort puerto);

        [DispId(12)]
        string getToken(string msg, string tok);

        [DispId(13)]
        string getCardNumber(string respCE1);

        [DispId(14)]
        string getArqc(string respCE1);

        [DispId(15)]
        string getExpDate(string respCE1);

        [DispId(16)]
        string getName(string respCE1);

        [DispId(17)]
        string getAID(string respCE1);

        [DispId(18)]
        string getTrackii(string respCE1);

        [DispId(19)]
        string getTracki(string respCE1);

        [DispId(20)]
        string getinput(string respCE1);

        [DispId(21)]
        string getCVC(string respCE6);

        [DispId(22)]
        string getFlagCVC(string respCE6);

        [DispId(23)]
        Boolean getFE(string respCE1);

        /// <summary>
        /// All 28 arguments bind by position, so inserting a parameter shifts every later value for
        /// existing callers.
        /// </summary>
        [DispId(24)]
        void Impresion(string settingpinpad, string merleg1, string merleg2, string merleg3, string afil, string terex, string transaccion, string proname, string usuario, string card_number, string auth_code, string lote, string rrn, string recibo, string consumoe, string consumo, string propinae, string propina, string total, string plazos, string card_name, string terin, string trn_id, string msg_host, string arqc, string input, string msg, string leyendas);

        [DispId(25)]
        string ActualizacionBin(string settingIpPinpad, string ET);

        [DispId(26)]
        string ActContactless(string settingpinpad, string Activar);

        [DispId(27)]
        string Conectado();

		[DispId(28)]
		SerialPort sps();

		[DispId(29)]
		Boolean getFECOM();

		[DispId(30)]
		Boolean escribirMove(string settingIpPinpad, string texto);


	}

    /// <summary>
    /// Source interface named by [ComSourceInterfaces] on Pinpad; the class declares no events.
    /// </summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ComPinpadDllEvents
    {
    }
}
