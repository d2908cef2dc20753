using System;
using System.Reflection;
using System.Security;
using System.Runtime.InteropServices;

namespace SylaRix
{
    /// <summary>
    /// Holds one transaction message as plain string properties. Each property is addressed by name
    /// through the indexer and the trnKeys table.
    /// </summary>
    class trnMessageValues
    {
        /// <summary>
        /// Each member up to trn_a_version is a single bit, so members can be combined and tested
        /// as flags.
        /// </summary>
        [Flags]
        public enum camposTRN : ulong
        {
            TRN_SIGNED = 0,//Valor inicial, antes de definir los campos de la transaccion
            trn_internal_mer_id = (1 << 0),
            usr_id = (1 << 1),
            trn_internal_ter_id = (1 << 2),
            trn_type_id = (1 << 3),
            trn_subtype_id = (1 << 4),
            usr_password = (1 << 5),
            trn_input_mode = (1 << 6),//Tipo de ingreso de la tarjeta; 0-ninguno, 1-CHIP/BANDA, 2-MANUAL
            trn_amount = (1 << 7),//Monto de la compra o disposición
            trn_capx = (1 << 8),
            trn_ukey = (1 << 9),//Representa la UID o numero unico de transaccion
            trn_internal_trace = (1 << 10),//Replica del UID
            /// <summary>
            /// 1 &lt;&lt; 11 through 1 &lt;&lt; 30 still fit in a positive int, so no cast is
            /// needed until bit 31.
            /// </summary>
            trn_cur_id1 = 1 << 11,
            trn_token_ER = 1 << 12,
            trn_emv_icc = 1 << 13,
            trn_qty_pay = 1 << 14,//Cantidad de pagos
            trn_card_number = 1 << 15,//Numero de tarjeta
            trn_token_EX = 1 << 16,
            trn_tip_amount = 1 << 17,//Monto de la propina
            trn_grace_numbers = 1 << 18,
            flag_cvc = 1 << 19,
            trn_name = 1 << 20,
            trn_cvc = 1 << 21,
            trn_plan_id = 1 << 22,
            trn_emv_cryptogram = 1 << 23,
            trn_tracki = 1 << 24,
            trn_trackii = 1 << 25,
            trn_sess_id = 1 << 26,
            trn_exp_date = 1 << 27,
            trn_orig_id = 1 << 28,
            trn_cashback_amount = 1 << 29,
            op_trn_search = 1 << 30,
            /// <summary>
            /// From bit 31 on, the shift is done on ulong. An int shift of 31 would give a negative
            /// value, and shifts of 32 and above wrap around in int.
            /// </summary>
            trn_auth_code = (ulong)1 << 31,
            mer_legend1 = (ulong)1 << 32,
            mer_legend2 = (ulong)1 << 33,
            mer_legend3 = (ulong)1 << 34,
            fmi_table = (ulong)1 << 35,
            fmi_key = (ulong)1 << 36,
            trn_external_ter_id = (ulong)1 << 37,
            trn_key = (ulong)1 << 38,
            usr_password2 = (ulong)1 << 39,
            usr_password_old = (ulong)1 << 40,
            trn_delivery_amount = (ulong)1 << 41,
            trn_pro_id = (ulong)1 << 42,
            trn_sucursal = (ulong)1 << 43,
            trn_cuenta = (ulong)1 << 44,
            trn_usr_id = (ulong)1 << 45,
            trn_pro_name = (ulong)1 << 46,
            reauths = (ulong)1 << 47,
            trn_total_amount = (ulong)1 << 48,
            trn_ses_id = (ulong)1 << 49,
            trn_new_room = (ulong)1 << 50,
            trn_internal_respcode = (ulong)1 << 51,//Codigo de respuesta
            trn_msg_host = (ulong)1 << 52,//Mensaje de respuesta del host
            key1 = (ulong)1 << 53,
            key2 = (ulong)1 << 54,
            data1 = (ulong)1 << 55,
            data2 = (ulong)1 << 56,
            trn_internal_bat_number = (ulong)1 << 57,//Numero del batch de transaccion
            mer_legend8 = (ulong)1 << 58,//Leyenda desde el host al consultar Business Info
            mer_legend7 = (ulong)1 << 59,//Addendum para ticket de venta
            trn_referencia_1 = (ulong)1 << 60,//Referencia de uso general
            trn_moto = (ulong)1 << 61,
            trn_pre_type = (ulong)1 << 62,//Preferencia de la transaccion
            trn_a_version = (ulong)1 << 63,
            /// <summary>
            /// These members are plain numbers, not single bits. Compare them by equality, not by
            /// bitwise tests, because their bits overlap with the flag members.
            /// </summary>
            multi_version = 1844674407370955161,
            trn_fe = 1844674407370955162,
            trn_label = 1844674407370955163,
            trn_aprnam = 1844674407370955164,
            trn_WasClosedPreviousBlock = 1844674407370955165,
            trn_referencia_trace = 1844674407370955166,
        }

        /// <summary>
        /// This value is kept as a SecureString field, not a string property. That is why the
        /// indexer handles its name separately.
        /// </summary>
        public SecureString usr_password_old;

        /// <summary>
        /// Metodo para obtener los valores de cada campo, se llama directamente el campo que se quiere leer
        /// </summary>
        /// <param name="propertyName">Nombre definido por los parametros KEY</param>
        public object this[string propertyName]
        {
            get
            {
                // Reflection below only finds properties. This name refers to a field, so it is
                // routed to the SecureString helpers instead.
                if (propertyName.Equals("usr_password_old"))
                {
                    return getImmutableStringUsrPasswordOld();
                }
                else
                {
                    // A name with no matching public property makes GetProperty return null, and
                    // the GetValue call then throws.
                    return this.GetType().GetProperty(propertyName).GetValue(this, null);
                }
            }
            set
            {
                if (propertyName.Equals("usr_password_old"))
                {
                    // value.ToString() throws on null. Clearing this field must therefore go
                    // through clear() or pass an empty string.
                    setImmutableStringToPassWd2(value.ToString());
                }
                else
                {
                    // SetValue needs a string value here, since every property is a string. Any
                    // other type throws at run time.
                    this.GetType().GetProperty(propertyName).SetValue(this, value, null);
                }
            }
        }

        #region Variables para DATA TRANSACCIONES

        /// <summary>
        /// valor enviado por el dispositivo medianteString
        /// </summary>
        public string trn_internal_mer_id { set; get; }//Comercio unicamente en conexiones directas
        /// <summary>
        /// valor enviado por el dispositivo medianteString
        /// </summary>
        public string usr_id { set; get; }
        /// <summary>
        /// Terminal unicamente en conexiones directas
        /// </summary>
        public string trn_internal_ter_id { set; get; }
        /// <summary>
        /// Tipo de la TRN, 30-Venta, 37-Cancelacion NEXTID, 33-Redencion NEXTID, 160-Poll, 120-Update Host Configuration, . Valor enviado por el dispositivo mediante Integer
        /// </summary>
        public string trn_type_id { set; get; }
        public string trn_subtype_id { set; get; }
        //usr_password viene de la tecla amarilla.
        public string usr_pss { set; get; }
        public string trn_input_mode { set; get; }
        public string trn_amount { set; get; }
        public string trn_tip_amount { set; get; }
        public string trn_capx { set; get; }
        public string trn_ukey { set; get; }//UID, el lector se encargar de generarlo
        /// <summary>
        /// valor enviado por el dispositivo medianteString
        /// </summary>
        public string trn_internal_trace { set; get; }
        public string trn_cur_id1 { set; get; }
        public string trn_emv_icc { set; get; }
        public string trn_qty_pay { set; get; }
        public string trn_card_number { set; get; }
        public string trn_token_EX { set; get; }
        public string trn_token_ER { set; get; }
        public string trn_plan_id { set; get; }//Plan de pago seleccionado
        public string trn_sess_id { set; get; }
        public string trn_name { set; get; }//Nombre del tarjetabiente
        public string trn_emv_cryptogram { set; get; }
        public string trn_id { set; get; }
        public string trn_external_mer_id { set; get; }//Comercio para configuracion proxy
        public string trn_external_ter_id { set; get; }//Comercio para configuracion proxy
        public string trn_grace_numbers { set; get; }
        public string trn_tracki { set; get; }//Track1
        public string trn_trackii { set; get; }//track2
        public string trn_cvc { set; get; }
        public string flag_cvc { set; get; }
        public string trn_exp_date { set; get; }//Informacion de la banda
        public string trn_orig_id { set; get; }
        public string trn_cashback_amount { set; get; }
        public string op_trn_search { set; get; }//Ambiente del TRN NormalWithRange/Activation
        public string trn_auth_code { set; get; }
        public string mer_legend1 { set; get; }//3era leyenda de la configuracion del comercio
        public string mer_legend2 { set; get; }//2da leyenda de la configuracion del comercio
        public string mer_legend3 { set; get; }//1era leyenda de la configuracion del comercio
        public string fmi_key { set; get; }
        public string fmi_table { set; get; }
        public string trn_key { set; get; }
        public string usr_pss2 { set; get; }
        /// <summary>
        /// If the field is null, it is first set to an empty SecureString, so a value always exists
        /// to convert. An unset password reads back as "".
        /// </summary>
        public string getImmutableStringUsrPasswordOld()
        {
            if (usr_password_old == null)
            {
                setImmutableStringToPassWd2("");
            }

            // The secret is copied into an unmanaged BSTR and then into a managed string, so its
            // plain text exists in memory after this call.
            IntPtr bstr = Marshal.SecureStringToBSTR(this.usr_password_old);
            try
            {
                return Marshal.PtrToStringBSTR(bstr);
            }
            finally
            {
                Marshal.ZeroFreeBSTR(bstr);
            }
        }

        public void setImmutableStringToPassWd2(string immutableString)
        {
            // Each call replaces the field with a new instance. Characters are appended one by one
            // because SecureString has no constructor that takes a string.
            this.usr_password_old = new SecureString();

            foreach (char c in immutableString.ToCharArray())
            {
                this.usr_password_old.AppendChar(c);
            }
        }

        public string trn_delivery_amount { set; get; }//Monto de la entrega
        public string trn_pro_id { set; get; }
        public string trn_sucursal { set; get; }
        public string trn_cuenta { set; get; }
        public string trn_usr_id { set; get; }
        public string trn_pro_name { set; get; }
        public string reauths { set; get; }
        public string trn_total_amount { set; get; }//Monto total de la compra
        public string trn_ses_id { set; get; }
        public string trn_new_room { set; get; }//Numero de habitacion del Hotel
        public string trn_internal_respcode { set; get; }//Codigo de respuesta
        public string trn_msg_host { set; get; }//Mensaje de respuesta del host
        public string key1 { set; get; }
        public string key2 { set; get; }
        public string data1 { set; get; }
        public string data2 { set; get; }

        /// <summary>
        /// valor enviado por el dispositivo medianteString
        /// </summary>
        public string trn_internal_bat_number { set; get; }
        public string mer_legend8 { set; get; }//Leyenda desde el host al consultar Business Info
        public string mer_legend7 { set; get; }//Addendum para ticket de venta
        public string trn_referencia_1 { set; get; }//Referencia de uso general
        public string trn_moto { set; get; }//Negocio de comercio electronico
        public string trn_pre_type { set; get; }//Preferencia de la transaccion
        public string trn_a_version { get; set; }
        public string multi_negocio { get; set; }
        public string multi_version { get; set; }
        public string trn_fe { get; set; }
        public string trn_label { get; set; }
        public string trn_aprnam { get; set; }

        #endregion

        #region Variables para configuración
        public string trn_referencia_2 { set; get; }//Referencia de uso general
        public string trn_referencia_3 { set; get; }//Referencia de uso general
        public string trn_referencia_4 { set; get; }//Referencia de uso general
        public string trn_referencia_5 { set; get; }//Referencia de uso general
        public string trn_referencia_6 { set; get; }//Referencia de uso general
        public string trn_referencia_7 { set; get; }//Referencia de uso general
        public string trn_referencia_8 { set; get; }//Referencia de uso general
        public string trn_referencia_9 { set; get; }//Referencia de uso general
        public string trn_referencia_10 { set; get; }//Referencia de uso general
        public string HOST { set; get; }
        public string PORT { set; get; }
        public string hostStunnel { set; get; }
        public string portStunnel { set; get; }
        public string llave { set; get; }
        public string ter_id { set; get; }
        public string mer_id { set; get; }
        public string terUSD_id { set; get; }
        public string merUSD_id { set; get; }
        public string terBINABANA_id { set; get; }
        public string merBINABANA_id { set; get; }
        public string puertoCom { set; get; }
        public string WSFiltrosBM { set; get; }
        public string TIMEOUT { set; get; }
        public string trn_host_date { set; get; }//El host no mando la fecha, pero se consulta como informacion a mostrar
        public string trn_host_hour { set; get; }//El host no mando la hora, pero se consulta como informacion a mostrar
        public string trn_WasClosedPreviousBlock { set; get; }//Uso interno del lector, no lo envia el host
        public string trn_referencia_trace { set; get; }//Replica del UID
        #endregion



        /*Al momento de realizar una transacción en el lector,
        limpiará la memoria utilizada para el tiempo de la transacción.*/
        public void clear()
        {
            trn_internal_mer_id = string.Empty;
            usr_id = string.Empty;

            trn_internal_ter_id = string.Empty;
            trn_type_id = string.Empty;
            trn_subtype_id = string.Empty;
            usr_pss = string.Empty;
            trn_input_mode = string.Empty;
            trn_amount = string.Empty;
            trn_tip_amount = string.Empty;
            trn_capx = string.Empty;
            trn_ukey = string.Empty;
            trn_internal_trace = string.Empty;
            trn_cur_id1 = string.Empty;

            trn_emv_icc = string.Empty;
            trn_qty_pay = string.Empty;
            trn_card_number = string.Empty;
            trn_token_EX = string.Empty;
            trn_token_ER = string.Empty;
            trn_plan_id = string.Empty;
            trn_sess_id = string.Empty;
            trn_name = string.Empty;
            trn_emv_cryptogram = string.Empty;
            trn_id = string.Empty;
            trn_external_mer_id = string.Empty;
            trn_external_ter_id = string.Empty;

            trn_grace_numbers = string.Empty;
            trn_tracki = string.Empty;
            trn_trackii = string.Empty;
            trn_cvc = string.Empty;
            flag_cvc = string.Empty;
            trn_exp_date = string.Empty;
            trn_orig_id = string.Empty;
            trn_cashback_amount = string.Empty;
            op_trn_search = string.Empty;
            trn_auth_code = string.Empty;

            mer_legend1 = string.Empty;
            mer_legend2 = string.Empty;
            mer_legend3 = string.Empty;
            fmi_key = string.Empty;
            fmi_table = string.Empty;
            trn_key = string.Empty;
            usr_pss2 = string.Empty;
            // Goes through the setter helper so the password field holds a new, empty
            // SecureString, not null.
            setImmutableStringToPassWd2("");
            trn_delivery_amount = string.Empty;
            trn_pro_id = string.Empty;
            trn_sucursal = string.Empty;
            trn_cuenta = string.Empty;

            trn_usr_id = string.Empty;
            trn_pro_name = string.Empty;
            trn_ses_id = string.Empty;
            trn_new_room = string.Empty;
            reauths = string.Empty;
            trn_total_amount = string.Empty;
            trn_internal_respcode = string.Empty;
            trn_msg_host = string.Empty;
            key1 = string.Empty;
            key2 = string.Empty;
            data1 = string.Empty;
            data2 = string.Empty;
            trn_internal_bat_number = string.Empty;

            mer_legend8 = string.Empty;
            mer_legend7 = string.Empty;
            trn_referencia_1 = string.Empty;
            trn_moto = string.Empty;
            trn_pre_type = string.Empty;
            trn_a_version = string.Empty;
            multi_negocio = string.Empty;
            multi_version = string.Empty;
            trn_fe = string.Empty;
            trn_label = string.Empty;
            trn_aprnam = string.Empty;
            trn_referencia_2 = string.Empty;
            trn_referencia_3 = string.Empty;
            trn_referencia_4 = string.Empty;
            trn_referencia_5 = string.Empty;

            trn_referencia_6 = string.Empty;
            trn_referencia_7 = string.Empty;
            trn_referencia_8 = string.Empty;
            trn_referencia_9 = string.Empty;
            trn_referencia_10 = string.Empty;
            HOST = string.Empty;
            PORT = string.Empty;
            hostStunnel = string.Empty;
            portStunnel = string.Empty;
            llave = string.Empty;
            ter_id = string.Empty;

            mer_id = string.Empty;
            terUSD_id = string.Empty;
            merUSD_id = string.Empty;
            puertoCom = string.Empty;
            TIMEOUT = string.Empty;
            WSFiltrosBM = string.Empty;
            trn_host_date = string.Empty;
            trn_host_hour = string.Empty;
            trn_WasClosedPreviousBlock = string.Empty;
            trn_referencia_trace = string.Empty;

        }

        /// <summary>
        /// Arreglo para encontrar los datos a partir de la key de la libreria TalneRo
        /// </summary>
        public static string[,] trnKeys ={
            {"trn_internal_mer_id", "trn_internal_mer_id", "S"},//Comercio unicamente en conexiones directas
			{"usr_id", "usr_id", "S"},
			{"trn_internal_ter_id", "trn_internal_ter_id", "S"},//Terminal unicamente en conexiones directas
			{"trn_type_id", "trn_type_id", "I"},//Tipo de la TRN, 30-Venta, 37-Cancelacion NEXTID, 33-Redencion NEXTID, 160-Poll
			{"trn_subtype_id", "trn_subtype_id", "I"},
			{"usr_password", "usr_password", "S"},
			{"trn_input_mode", "trn_input_mode", "I"},
			{"trn_amount", "trn_amount", "S"},//Monto de la compra o disposición
			{"trn_capx", "trn_capx", "S"},
			{"trn_ukey", "trn_ukey", "S"},//UID, el lector se encargar de generarlo
			{"trn_internal_trace", "trn_internal_trace", "S"},
			{"trn_cur_id1", "trn_cur_id1", "I"},
			{"trn_token_ER", "trn_token_ER", "S"},
			{"trn_emv_icc", "trn_emv_icc", "S"},
			{"trn_qty_pay", "trn_qty_pay", "S"},//Cantidad de pagos
			{"trn_card_number", "trn_card_number", "S"},//Numero de tarjeta
			{"trn_token_EX", "trn_token_EX", "S"},
			{"trn_tip_amount", "trn_tip_amount", "S"},//Monto de la propina
			{"trn_grace_numbers", "trn_grace_numbers", "I"},
			{"trn_name", "trn_name", "S"},//Nombre del tarjetabiente
			{"trn_plan_id", "trn_plan_id", "S"},//Plan de pago seleccionado
			{"trn_emv_cryptogram", "trn_emv_cryptogram", "S"},
			{"trn_tracki", "trn_tracki", "S"},//Track1
			{"trn_trackii", "trn_trackii", "S"},//track2
			{"trn_sess_id", "trn_sess_id", "S"},
			{"trn_cvc", "trn_cvc", "S"},
			{"flag_cvc", "flag_cvc", "S"},
			{"trn_exp_date", "trn_exp_date", "S"},//Informacion de la banda
			{"trn_cashback_amount", "trn_cashback_amount", "S"},
			{"op_trn_search", "op_trn_search", "S"},//Ambiente del TRN NormalWithRange/Activation
			{"trn_auth_code", "trn_auth_code", "S"},
			{"trn_orig_id", "trn_orig_id", "S"},
			{"mer_legend1", "mer_legend1", "S"},//3era leyenda de la configuracion del comercio
			{"mer_legend2", "mer_legend2", "S"},//2da leyenda de la configuracion del comercio
			{"mer_legend3", "mer_legend3", "S"},//1era leyenda de la configuracion del comercio
			{"fmi_key", "fmi_key", "S"},
			{"fmi_table", "fmi_table", "S"},
			{"trn_external_ter_id", "trn_external_ter_id", "S"},//Terminal para configuracion proxy
			{"trn_key", "trn_key", "S"},
			{"usr_password2", "usr_password2", "S"},
			{"usr_password_old", "usr_password_old", "S"},
			{"trn_delivery_amount", "trn_delivery_amount", "S"},//Monto de la entrega
            {"trn_pro_id", "trn_pro_id", "S"},
            {"trn_sucursal", "trn_sucursal", "S"},
            {"trn_cuenta", "trn_cuenta", "S"},
            {"trn_usr_id", "trn_usr_id", "S"},
            {"reauths", "reauths", "S"},
                {"trn_total_amount","trn_total_amount","S"},//Monto total de la compra
                {"trn_ses_id","trn_ses_id","S"},
                {"trn_new_room","trn_new_room","S"},//Numero de habitacion del Hotel
                {"trn_internal_respcode","trn_internal_respcode","S"},//Codigo de respuesta
            {"trn_msg_host","trn_msg_host","S"},//Mensaje de respuesta del host
                {"key1", "key1", "S"},
                {"key2", "key2", "S"},
                {"data1", "data1", "S"},
                {"data2", "data2", "S"},
            {"trn_internal_bat_number","trn_internal_bat_number","S"},//Numero del batch de transaccion
            {"mer_legend8","mer_legend8","S"},//Leyenda desde el host al consultar Business Info
            {"mer_legend7","mer_legend7","S"},//Addendum para ticket de venta
            {"trn_referencia_1", "trn_referencia_1", "S"},//Referencia de uso general
            {"trn_moto", "trn_moto", "S"},//Negocio de comercio electronico
            {"trn_pre_type", "trn_pre_type", "S"},//Preferencia de la transaccion
            {"trn_a_version", "trn_a_version", "S"},
            {"multi_version","multi_version","S"},
            {"trn_fe","trn_fe","S"},
            {"trn_label","trn_label","S"},
            {"trn_aprnam","trn_aprnam","S"},
                {"trn_WasClosedPreviousBlock", "trn_WasClosedPreviousBlock", "S"},//Uso interno del lector, no lo envia el host
                {"trn_referencia_trace","trn_referencia_trace","S"},//Replica del UID
            };
    }
}
