/*
 * Maps a numeric transaction code, held as an int, onto the nested transacciones enum to get a
 * Spanish display label and a service keyword. Both methods cast the int without checking that it
 * is defined, so any integer is accepted. When no case matches, the label falls back to an empty
 * string and the service to "PAYMENT".
 */
namespace IcmPcl.TicketUtilities
{
    public static  class TicketExtensions
    {
        /// <summary>
        /// The codes have a gap: no member has value 3, and numbering runs 1, 2, then 4 to 34.
        /// </summary>
        public enum transacciones
        {
            login = 1,
            keyInit = 2,
            venta = 4,
            sessionControl = 5,
            MerchandiseReturn = 6,
            cancelation = 7,
            adjustCheckout = 8,
            checkIn = 9,
            checkinCancelation = 10,
            checkOut = 11,
            checkOutExpress = 12,
            reAuthorization = 13,
            rePrint = 14,
            adjustTip = 15,
            cambioCuarto = 16,
            CancelCheckIn = 17,
            VentaManual = 18,
            VentaOffline = 19,
            depositoAdelantado = 20,
            noShow = 21,
            checkinOffline = 22,
            cambioTurno = 23,
            getKey = 24,
            setKey = 25,
            debitCheck = 26,
            retiro = 27,
            DepositoTarjeta = 28,
            depositoCheques = 29,
            getVoucher = 30,
            cambioPassword = 31,
            ventaYellow = 32,
            ventaCAB= 33,
            servicios = 34
        }

       /// <summary>
       /// Several codes share a label: 4, 18, 19, 32 and 33 all give "Venta", 9 and 22 give "Check
       /// In", and 28 and 29 give "Deposito", so the label alone cannot recover the code. Codes
       /// with no case, such as 26 (debitCheck), 3 or 0, return an empty string. For example,
       /// 6.transaccionesToString() gives "Devolución de mercancía".
       /// </summary>
       public static string transaccionesToString(this int transaccion)
        {
            transacciones transaccionEnum = (transacciones)transaccion;
            var returnValue = string.Empty;
            switch (transaccionEnum)
            {
                case transacciones.login:
                    returnValue = "Inicio de sesión";
                    break;
                case transacciones.keyInit:
                    returnValue = "Inicialización de llaves";
                    break;
                case transacciones.venta:
                    returnValue = "Venta";
                    break;
                case transacciones.sessionControl:
                    returnValue = "Control de sesión";
                    break;
                case transacciones.MerchandiseReturn:
                    returnValue = "Devolución de mercancía";
                    break;
                case transacciones.cancelation:
                    returnValue = "Cancelación";
                    break;
                case transacciones.adjustCheckout:
                    returnValue = "Ajuste CheckOut";
                    break;
                case transacciones.checkIn:
                    returnValue = "Check In";
                    break;
                case transacciones.checkinCancelation:
                    returnValue = "Cancelación de Check In";
                    break;
                case transacciones.checkOut:
                    returnValue = "Check Out";
                    break;
                case transacciones.checkOutExpress:
                    returnValue = "Check Out Express";
                    break;
                case transacciones.reAuthorization:
                    returnValue = "Re autorización";
                    break;
                case transacciones.rePrint:
                    returnValue = "Reimpresión";
                    break;
                case transacciones.adjustTip:
                    returnValue = "Ajuste de Propina";
                    break;
                case transacciones.cambioCuarto:
                    returnValue = "Cambio de cuarto";
                    break;
                case transacciones.CancelCheckIn:
                    returnValue = "Cancelación de CheckIn";
                    break;
                case transacciones.VentaManual:
                    returnValue = "Venta";
                    break;
                case transacciones.VentaOffline:
                    returnValue = "Venta";
                    break;
                case transacciones.depositoAdelantado:
                    returnValue = "Deposito Adelantado";
                    break;
                case transacciones.noShow:
                    returnValue = "No Show";
                    break;
                case transacciones.checkinOffline:
                    returnValue = "Check In";
                    break;
                case transacciones.cambioTurno:
                    returnValue = "Cambio de turno";
                    break;
                case transacciones.getKey:
                    returnValue = "Obtener llave";
                    break;
                case transacciones.setKey:
                    returnValue = "Asignar llave";
                    break;
                case transacciones.retiro:
                    returnValue = "Retiro";
                    break;
                case transacciones.DepositoTarjeta:
                    returnValue = "Deposito";
                    break;
                case transacciones.depositoCheques:
                    returnValue = "Deposito";
                    break;
                case transacciones.getVoucher:
                    returnValue = "Obtener Voucher";
                    break;
                case transacciones.cambioPassword:
                    returnValue = "Cambio de Password";
                    break;
                case transacciones.ventaYellow:
                    returnValue = "Venta";
                    break;
                case transacciones.ventaCAB:
                    returnValue = "Venta";
                    break;
                case transacciones.servicios:
                    returnValue = "Servicios";
                    break;
             
            }
            // Returning after the switch lets an unmatched code keep the empty initial value.
            return returnValue;
        }


       /// <summary>
       /// Only two codes produce something other than "PAYMENT": 6 gives "REFUND" and 7 gives
       /// "CANCELLATION". Every other value, whether a listed sale code or not, keeps the initial
       /// "PAYMENT", so 17 (CancelCheckIn) and 27 (retiro) also report "PAYMENT".
       /// </summary>
       public static string transaccionesToService(this int transaccion)
       {
           transacciones transaccionEnum = (transacciones)transaccion;
           var returnValue = "PAYMENT";
           switch (transaccionEnum)
           {
               case transacciones.venta:
               case transacciones.ventaCAB:
               case transacciones.VentaManual:
               case transacciones.VentaOffline:
               case transacciones.ventaYellow:
                   returnValue = "PAYMENT";
                   break;
               case transacciones.MerchandiseReturn:
                   returnValue = "REFUND";
                   break;
               case transacciones.cancelation:
                   returnValue = "CANCELLATION";
                   break;
           }

           return returnValue;

       }

    }

}
