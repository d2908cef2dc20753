/*
 * Gathers the application's fixed text as compile-time constants. These cover Spanish button
 * captions, dialog titles, and error, confirmation, success and pinpad status messages, along with
 * currency codes, card-number masks and key values. Because they are const, each value is copied
 * into the code that uses it when that code is compiled, so a change takes effect only after a
 * rebuild. The class keeps no state and has no methods.
 */
namespace SylaRix
{
    class constantes
    {
        #region BOTONES
        /// <summary>
        /// Spanish captions for six dialog buttons.
        /// </summary>
        internal const string sBtnOK = "Aceptar";
        internal const string sBtnCancel = "Cancelar";
        internal const string sBtnYes = "Si";
        internal const string sBtnNo = "No";
        internal const string sBtnHelp = "Ayuda";
        internal const string sBtnExit = "Salida";
        #endregion BOTONES
        #region LLAVE ENCRIPTADO Y VISA
        internal const string s16bitKey = "REPLACE_16B_KEY!";
        internal const string _pwd = "<VISA_PASSWORD>";
        #endregion LLAVE ENCRIPTADO Y VISA

        #region MONEDA
        /// <summary>
        /// ISO 4217 numeric currency codes kept as three-digit strings: 484 is the Mexican peso and
        /// 840 the US dollar. Comparisons must use this text, not an integer.
        /// </summary>
        internal const string sMXNCurr = "484";
        internal const string sUSDCurr = "840";
        #endregion MONEDA

        #region TITULOS DE APP
        internal const string sTitleError = "Error";
        internal const string sTitleInfo = "Información";
        internal const string sTitleConfirm = "Confirmación";
        internal const string sTitleWarning = "Advertencia";

        /// <summary>
        /// A trailing space leaves room for appended text: sTitleCompraCont followed by "10 meses"
        /// reads "Confirmación de compra de 10 meses".
        /// </summary>
        internal const string sTitleCompraMeses = "Confirmación de transacción a ";
        internal const string sTitleCompraCont = "Confirmación de compra de ";
        /// <summary>
        /// A suffix with no leading space, so whatever text comes before it must end with one.
        /// </summary>
        internal const string sTitleNoIntereses = "sin intereses.";
        internal const string sTitleCheckIn = "Confirmación de check in ";
        internal const string sTitleDevolucion = "Confirmación de devolución ";
        internal const string sTitleCheckout = "Confirmación de check out ";
        internal const string sTitleDevolución = "Confirmación de devolución ";
        internal const string sTitleReautorizacion = "Confirmación de reautorización ";
        internal const string sTitleDeposito = "Confirmación de depósito adelantado ";
        /// <summary>
        /// Unlike the prefixes above, these end without a space and read as whole titles.
        /// </summary>
        internal const string sTitleCancelacion = "Confirmación de cancelación";
        internal const string sTitleAjusteCheckOut = "Confirmación de ajuste de check out";
        internal const string sTitleCancelacionCheckIn = "Confirmación de cancelación de check in";
        internal const string sTitleCheckInOffline = "Confirmación de check in offline";
        internal const string sTitleSalidaExpress = "Confirmación de Salida Express";
        internal const string sTitleVentaOffline = "Confirmación de venta offline ";

        internal const string sTitleNoShow = "Confirmacion de No Show ";
        internal const string sTitleNoShowMeses = "Confirmacion de No Show a";
        #endregion TITULOS DE APP

        internal const string sAppName = "CaltaZo";
        internal const string sVersion = "2.0";

        #region MENSAJES DE ERROR

        internal const string sErrImporte = "Debe ingresar un importe válido";
        internal const string sErrAfiliacion = "Debe ingresar una afiliación";
        internal const string sErrPropina = "Debe ingresar una propina válida";
        internal const string sErrCuartoBef = "Debe ingresar un número de cuarto o folio antes de leer la tarjeta";
        internal const string sErrImporteBef = "Debe ingresar un importe válido antes de leer la tarjeta";
        internal const string sErrImporteProp = "Debe ingresar el importe para ingresar la propina";
        internal const string sErrNumTrnID = "Debe ingresar un número de seguimiento válido.";
        internal const string sErrNumAuth = "Debe ingresar un número de autorización válido.";
        /// <summary>
        /// The embedded \n splits this message over two lines when it is shown.
        /// </summary>
        internal const string sErrMACAddress = "No fue posible recuperar la MAC Address\nPongase en contacto con el area de sistemas.";
        /// <summary>
        /// Ends with two line breaks, so putting it in front of another message leaves a blank line
        /// between the two.
        /// </summary>
        internal const string sErrNoContinua = "- La aplicación no puede continuar ejecutándose. -\n\n";
        internal const string sErrNoPinpad = "No se puede establecer comunicación con el pinpad";
        internal const string sErrNoseguim = "Es necesario un número de seguimiento";
        internal const string sErrDenegada = "La transacción ha sido denegada.";
        internal const string sCommError = "No se pudo establecer comunicación, por favor reintente.";
        internal const string sConfigError = "No se pudo guardar la configuración.";
        internal const string sPerfInvalido = "Usuario sin privilegios para transaccionar, perfil inválido";
        internal const string sErrCardNumber = "Debe ingresar un número de tarjeta válido.";
        internal const string sErrExpDate = "Debe ingresar una fecha de expiración válida.";
        internal const string sErrCVC = "Debe ingresar un CVC válido.";
        /// <summary>
        /// Declared public while most are internal, but the class itself is internal, so neither is
        /// visible outside this assembly.
        /// </summary>
        public const string sErrWrongKey = "La llave de registro es inválida.";
        internal const string sErrCheckinDebit = "No es posible hacer check in con una tarjeta de débito.";
        internal const string sErrdepositoCredito = "No es posible hacer depósitos a tarjetas de crédito.";
        internal const string sErrDolares = "Tiene privilegios para transaccionar en dólares, pero no está correctamente configurada la terminal para esa moneda. Solo podrá transaccionar en pesos.";
        internal const string sErrPermCapturaManual = "No tiene asignados privilegios para realizar captura manual.";
        internal const string sErrPinpadSinCapX = "No se puede transaccionar con pinpads sin inicializar.";
        #endregion MENSAJES DE ERROR

        #region CONFIRMACIONES
        internal const string sConfSalir = "¿Confirma que desea salir de la aplicación?";
        internal const string sPerderCambios = "Tiene cambios que no ha salvado ¿Desea salir?";
        #endregion CONFIRMACIONES

        #region MENSAJES DE OEPRACION EXITOSA
        internal const string sOKTransact = "Transacción procesada correctamente.";
        internal const string sOKCambioCuarto = "Cambio de cuarto exitoso";
        internal const string sOKconfig = "La configuración se guardó correctamente.";
        public const string sOKregkey = "El registro se llevó a cabo correctamente.";
        #endregion MENSAJES DE OPERACION EXITOSA

        #region MENSAJES DE ESTATUS PINPAD

        internal const string sProcessing = "Procesando...";
        internal const string sSwipeCard = "Inserte o deslice la tarjeta.";
        internal const string sRemoveCard = "Por favor retire la tarjeta.";

        #endregion MENSAJES DE ESTATUS PINPAD

        /// <summary>
        /// Twenty asterisks with no grouping.
        /// </summary>
        internal const string sGeneralCardMask = "********************";
        /// <summary>
        /// Twelve asterisks in three groups of four, plus a trailing space. Appending the last four
        /// digits, e.g. 1234, gives "**** **** **** 1234", a 4-4-4-4 layout of sixteen digits.
        /// </summary>
        internal const string sMCVisaCardMask = "**** **** **** ";
        /// <summary>
        /// Eleven asterisks grouped 4-6-1. Appending four digits such as 1234 gives "**** ******
        /// *1234", a 4-6-5 layout of fifteen digits.
        /// </summary>
        internal const string sAMEXCardMask = "**** ****** *";
        internal const string sTokensEMV = "! C400012 000000000001! Q200002 04! C000026 001 00 1001 ";
        internal const string aprobada = "-1";
    }
}
