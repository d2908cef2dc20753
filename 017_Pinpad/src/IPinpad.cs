namespace PinpadCommonData
{
    /// <summary>
    /// What a caller needs from a pinpad driver, whichever link it uses: Pinpad.Pinpad (serial)
    /// and IngenicoPCLPinPad.Pinpad.PclPinpad (PCL over USB / Wi-Fi) both implement it, and
    /// SylaRix's funcionesPinpad holds the one CrearPinpad picks.
    /// </summary>
    public interface IPinpad
    {
        string LeerTarjeta(string settingIpPinpad, string monto, string cash, string Currency, string transaccion);
        string Respuesta(string settingIpPinpad, string resp, string B5, string B6, int ReceiveTimeout = 90000);
        string Inicializacion(string settingIpPinpad);
        string Actualizacion(string settingIpPinpad, string EX);
        string ActContactless(string settingIpPinpad, string Activar);
        void setIngenico(string pinpad);

        string getToken(string msg, string tok);
        string gettramax(string respCE1);
        string getinput(string respCE1);
        string getCardNumber(string respCE1);
        string getExpDate(string respCE1);
        string getName(string respCE1);
        string getTrackii(string respCE1);
        string getTracki(string respCE1);
        string getArqc(string respCE1);
        string getAID(string respCE1);
        bool getFE(string respCE1);
        string getAppLabel();
        string getPreNAME();
        string getFII();
    }
}
