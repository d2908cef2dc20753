/*
 * Maps each pinpad transaction kind to two sets of bit flags: the request fields sent to the host
 * and the response fields read back. The aliases campos and transacciones shorten the
 * request-field enum and the transaction enum that both switches use. Reusable groups are
 * OR-combined constants, and each case forms its mask as a union of those groups plus flags
 * specific to that transaction. Repeating a flag that a group already holds changes nothing.
 * defineTransaccion and defineRespuesta are independent static lookups with no shared state, so
 * they can be called in any order.
 */
using campos = SylaRix.trnMessageValues.camposTRN;
using transacciones = SylaRix.funcionesPinpad.transacciones;

namespace SylaRix
{
    /// <summary>
    /// Define, por transacción, los campos que se envían al host (defineTransaccion) y los que se
    /// leen de su respuesta (defineRespuesta). Solo se envían campos que la transacción llena.
    /// </summary>
    public class clsDefineMensajes
    {       
        /// <summary>
        /// Every member is static, so an instance carries no state and this constructor does
        /// nothing.
        /// </summary>
        public clsDefineMensajes()
        {
        }

        #region Campos enviados
        // Comercio, terminal y tipo de transacción: van en todos los mensajes.
        private const campos camposConexion = campos.trn_internal_mer_id | campos.trn_internal_ter_id | campos.trn_type_id | campos.trn_subtype_id;

        // Campos de toda transacción con tarjeta (los llena fillTrnMV, informacionTarjetaManual y la operación).
        private const campos camposTarjeta = camposConexion | campos.trn_usr_id | campos.trn_ses_id | campos.trn_sess_id |
            campos.trn_input_mode | campos.trn_cur_id1 | campos.trn_card_number | campos.trn_name | campos.trn_exp_date |
            campos.trn_cvc | campos.flag_cvc | campos.trn_moto | campos.trn_capx | campos.trn_ukey | campos.trn_internal_trace |
            campos.trn_emv_icc | campos.trn_emv_cryptogram | campos.trn_grace_numbers | campos.trn_referencia_1 | campos.trn_a_version;

        // Importe y forma de pago.
        private const campos camposImporte = campos.trn_amount | campos.trn_qty_pay | campos.trn_plan_id;
        #endregion

        /// <summary>
        /// Campos que se envían al host para la transacción.
        /// </summary>
        internal static campos defineTransaccion(transacciones transaccion)
        {
            // A transaction not named in the switch falls back to just the connection fields. Each
            // case assigns rather than ORs, so it brings in camposConexion again itself, either
            // directly or through camposTarjeta.
            campos result = camposConexion;
            switch (transaccion)
            {
                case transacciones.login:
                    // Login sends the user id and password instead of card data. It is the only
                    // case that sends usr_id and usr_password.
                    result = camposConexion | campos.usr_id | campos.usr_password | campos.trn_input_mode;
                    break;
                case transacciones.getKey:
                    result = camposConexion | campos.trn_input_mode;
                    break;
                case transacciones.setKey:
                    // setKey sends the two key/data pairs and, unlike getKey, no input mode.
                    result = camposConexion | campos.key1 | campos.data1 | campos.key2 | campos.data2;
                    break;
                case transacciones.debitCheck:
                    result = camposConexion | campos.trn_input_mode | campos.trn_card_number;
                    break;
                case transacciones.sessionControl:
                    result = camposConexion | campos.trn_sess_id | campos.trn_ses_id | campos.trn_cur_id1;
                    break;
                case transacciones.reverseControl:
                    // Same fields as sessionControl plus trn_usr_id.
                    result = camposConexion | campos.trn_sess_id | campos.trn_ses_id | campos.trn_cur_id1 | campos.trn_usr_id;
                    break;
                case transacciones.keyInit:
                    // keyInit does not build on camposTarjeta. It names its own subset, without
                    // the user, session, name or expiry fields, and it is the only case that sends
                    // trn_token_ER and trn_token_EX.
                    result = camposConexion | campos.trn_input_mode | campos.trn_card_number | campos.trn_amount | campos.trn_capx |
                        campos.trn_ukey | campos.trn_internal_trace | campos.trn_cur_id1 | campos.trn_qty_pay | campos.trn_emv_icc |
                        campos.trn_token_ER | campos.trn_token_EX;
                    break;
                case transacciones.rePrint:
                    // rePrint is the only case that sends fmi_table and fmi_key. It carries no
                    // card number and no amount.
                    result = camposConexion | campos.trn_usr_id | campos.trn_ses_id | campos.trn_input_mode | campos.trn_cur_id1 |
                        campos.fmi_table | campos.fmi_key;
                    break;
                case transacciones.venta:
                case transacciones.VentaManual:
                    // Both sale kinds share one mask and are the only cases that add
                    // trn_cashback_amount.
                    result = camposTarjeta | camposImporte | campos.trn_tip_amount | campos.trn_cashback_amount;
                    break;
                case transacciones.noShow:
                case transacciones.depositoAdelantado:
                    result = camposTarjeta | camposImporte;
                    break;
                case transacciones.MerchandiseReturn:
                    // A return points at the original operation through trn_orig_id and
                    // trn_auth_code. It is the only case that sends trn_auth_code and
                    // op_trn_search.
                    result = camposTarjeta | camposImporte | campos.trn_tip_amount | campos.trn_orig_id | campos.trn_auth_code | campos.op_trn_search;
                    break;
                case transacciones.cancelation:
                    result = camposTarjeta | camposImporte | campos.trn_orig_id;
                    break;
                case transacciones.adjustTip:
                    result = camposTarjeta | camposImporte | campos.trn_tip_amount | campos.trn_orig_id;
                    break;
                case transacciones.checkIn:
                    // checkIn is the only case that sends trn_delivery_amount. It and the hotel
                    // cases below identify the stay through trn_key.
                    result = camposTarjeta | camposImporte | campos.trn_key | campos.trn_delivery_amount;
                    break;
                case transacciones.checkOut:
                case transacciones.checkOutExpress:
                case transacciones.reAuthorization:
                    result = camposTarjeta | camposImporte | campos.trn_key;
                    break;
                case transacciones.CancelCheckIn:
                    // Cancelling a check-in keeps trn_qty_pay and trn_plan_id from camposImporte
                    // but leaves out trn_amount.
                    result = camposTarjeta | campos.trn_qty_pay | campos.trn_plan_id | campos.trn_key;
                    break;
                case transacciones.cambioCuarto:
                    // A room change sends no amount fields at all, only trn_key and the new room
                    // on top of the card fields.
                    result = camposTarjeta | campos.trn_key | campos.trn_new_room;
                    break;
                case transacciones.adjustCheckout:
                    // Unlike the other card cases, this one sends trn_amount without trn_qty_pay
                    // and trn_plan_id. It is the only case that adds trn_total_amount.
                    result = camposTarjeta | campos.trn_amount | campos.trn_tip_amount | campos.trn_total_amount | campos.trn_key | campos.trn_orig_id;
                    break;
            }
            return result;
        }

        #region Campos leídos
        // Código y mensaje del host: se leen en todas las respuestas.
        private const trnResponse.respuestaTRN2 respuestaBase = trnResponse.respuestaTRN2.trn_internal_respcode |
            trnResponse.respuestaTRN2.trn_type_id | trnResponse.respuestaTRN2.trn_subtype_id;

        // Datos de la transacción con tarjeta que usan interpretaRespuesta, getTicketData e imprimeTicket.
        private const trnResponse.respuestaTRN respuestaTarjeta = trnResponse.respuestaTRN.trn_msg_host |
            trnResponse.respuestaTRN.trn_id | trnResponse.respuestaTRN.trn_auth_code | trnResponse.respuestaTRN.trn_amount |
            trnResponse.respuestaTRN.trn_cashback_amount | trnResponse.respuestaTRN.trn_host_date | trnResponse.respuestaTRN.trn_host_hour |
            trnResponse.respuestaTRN.trn_pro_name | trnResponse.respuestaTRN.trn_pro_id | trnResponse.respuestaTRN.trn_input_mode |
            trnResponse.respuestaTRN.trn_qty_pay | trnResponse.respuestaTRN.trn_cur_id1 | trnResponse.respuestaTRN.trn_pre_type |
            trnResponse.respuestaTRN.trn_external_mer_id | trnResponse.respuestaTRN.trn_external_ter_id |
            trnResponse.respuestaTRN.trn_bat_number_internal;

        /// <summary>
        /// This is a respuestaTRN2 mask, so it can include respuestaBase. respuestaTarjeta above is
        /// a respuestaTRN mask and cannot, which is why the card data is split across two constants
        /// of different enum types.
        /// </summary>
        private const trnResponse.respuestaTRN2 respuestaTarjeta2 = respuestaBase | trnResponse.respuestaTRN2.trn_tip_amount |
            trnResponse.respuestaTRN2.trn_internal_ter_id | trnResponse.respuestaTRN2.trn_key | trnResponse.respuestaTRN2.trn_token_ER |
            trnResponse.respuestaTRN2.trn_token_ET | trnResponse.respuestaTRN2.trn_token_B5 | trnResponse.respuestaTRN2.trn_token_B6 |
            trnResponse.respuestaTRN2.trn_token_1 | trnResponse.respuestaTRN2.trn_token_2 | trnResponse.respuestaTRN2.trn_token_3 |
            trnResponse.respuestaTRN2.trn_emv_cryptogram | trnResponse.respuestaTRN2.trn_WasClosedPreviousBlock |
            trnResponse.respuestaTRN2.mer_legend1 | trnResponse.respuestaTRN2.mer_legend2 | trnResponse.respuestaTRN2.mer_legend3;

        /// <summary>
        /// The ten trn_referencia flags of respuestaOp, which every transaction reaching the
        /// default case below reads.
        /// </summary>
        private const trnResponse.respuestaOp respuestaReferencias = trnResponse.respuestaOp.trn_referencia_1 |
            trnResponse.respuestaOp.trn_referencia_2 | trnResponse.respuestaOp.trn_referencia_3 | trnResponse.respuestaOp.trn_referencia_4 |
            trnResponse.respuestaOp.trn_referencia_5 | trnResponse.respuestaOp.trn_referencia_6 | trnResponse.respuestaOp.trn_referencia_7 |
            trnResponse.respuestaOp.trn_referencia_8 | trnResponse.respuestaOp.trn_referencia_9 | trnResponse.respuestaOp.trn_referencia_10;
        #endregion

        /// <summary>
        /// Campos que se leen de la respuesta del host para la transacción.
        /// </summary>
        internal static trnResponse defineRespuesta(transacciones transaccion)
        {
            // Every transaction reads at least trn_msg_host and respuestaBase. The masks not
            // assigned in a case keep whatever the trnResponse constructor gives them.
            trnResponse result = new trnResponse();
            result.trn = trnResponse.respuestaTRN.trn_msg_host;
            result.trn2 = respuestaBase;
            switch (transaccion)
            {
                case transacciones.login:
                    // Login adds trn_ses_id. It is the only case that sets the user and terminal
                    // masks, and it reads merchant legends 1 to 4 and 6 to 8 plus mer_version_.
                    result.trn2 = respuestaBase | trnResponse.respuestaTRN2.trn_ses_id;
                    result.user = trnResponse.respuestaUser.usr_cat_id | trnResponse.respuestaUser.usr_process;
                    result.comercio = trnResponse.respuestaComercio.mer_legend1 | trnResponse.respuestaComercio.mer_legend2 |
                        trnResponse.respuestaComercio.mer_legend3 | trnResponse.respuestaComercio.mer_legend4 |
                        trnResponse.respuestaComercio.mer_legend6 | trnResponse.respuestaComercio.mer_legend7 |
                        trnResponse.respuestaComercio.mer_legend8 | trnResponse.respuestaComercio.mer_version_;
                    result.terminal = trnResponse.respuestaTerminal.ter_chip | trnResponse.respuestaTerminal.ter_double |
                        trnResponse.respuestaTerminal.ter_enabled | trnResponse.respuestaTerminal.ter_ext_int_type |
                        trnResponse.respuestaTerminal.ter_id | trnResponse.respuestaTerminal.ter_keyboard |
                        trnResponse.respuestaTerminal.ter_loc_id | trnResponse.respuestaTerminal.ter_name |
                        trnResponse.respuestaTerminal.ter_pinpad | trnResponse.respuestaTerminal.ter_printer |
                        trnResponse.respuestaTerminal.ter_tgi_id | trnResponse.respuestaTerminal.ter_time_stamp |
                        trnResponse.respuestaTerminal.ter_track1 | trnResponse.respuestaTerminal.ter_track2 |
                        trnResponse.respuestaTerminal.ter_track3 | trnResponse.respuestaTerminal.ter_version_ |
                        trnResponse.respuestaTerminal.ter_virtualized;
                    // For login, op holds the validation status and error message rather than the
                    // references read in the default case.
                    result.op = trnResponse.respuestaOp.op_val_status | trnResponse.respuestaOp.op_error_msg;
                    break;
                case transacciones.getKey:
                    // getKey is the only case that reads the key and data pairs.
                    result.key = trnResponse.respuestaKey.key1 | trnResponse.respuestaKey.key2;
                    result.data = trnResponse.respuestaData.data1 | trnResponse.respuestaData.data2;
                    break;
                // These empty cases keep the base masks. Without them, setKey would fall into
                // default and read the full card masks.
                case transacciones.setKey:
                    break;
                case transacciones.debitCheck:
                    result.trn = trnResponse.respuestaTRN.trn_msg_host | trnResponse.respuestaTRN.trn_pre_type;
                    break;
                case transacciones.sessionControl:
                case transacciones.reverseControl:
                    // Both session cases read the session id and trn_WasClosedPreviousBlock.
                    result.trn2 = respuestaBase | trnResponse.respuestaTRN2.trn_sess_id | trnResponse.respuestaTRN2.trn_WasClosedPreviousBlock;
                    break;
                case transacciones.keyInit:
                    // keyInit reads back the same two tokens that defineTransaccion sends for it.
                    result.trn2 = respuestaBase | trnResponse.respuestaTRN2.trn_token_EX | trnResponse.respuestaTRN2.trn_token_ER;
                    break;
                // Like setKey, rePrint keeps only the base masks instead of falling into default.
                case transacciones.rePrint:
                    break;
                default:
                    // All remaining transactions, meaning the card operations of defineTransaccion
                    // and any kind not named here, read both card masks, the ten references and
                    // mer_owner_id.
                    result.trn = respuestaTarjeta;
                    result.trn2 = respuestaTarjeta2;
                    result.op = respuestaReferencias;
                    result.comercio = trnResponse.respuestaComercio.mer_owner_id;
                    break;
            }
            return result;
        }
    }
}
