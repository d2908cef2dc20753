/*
 * Holds a host response split into eight groups, one per table, and trnResponse, which selects the
 * fields to read from each table. The trnResponseValues constructor creates every group, so no
 * group is null right after construction. The groups defined here (comercio, operación and llaves)
 * reach their string properties by name through a reflection indexer. Their property names match
 * the members of the corresponding [Flags] enum in trnResponse, so a flag's name can serve
 * directly as a property name. Each flags enum is a ulong, so one field selects up to 64 names
 * from its table.
 */
using System;

namespace SylaRix
{
    /// <summary>
    /// Valores de respuesta del host agrupados por tabla. Cada grupo se llena por nombre de campo
    /// (trnGetResponseValues) con los campos que clsDefineMensajes.defineRespuesta pide leer.
    /// </summary>
    internal class trnResponseValues
    {
        public trnResponseTrnValues trnValues { get; set; }
        public trnResponseTerValues terValues { get; set; }
        public trnResponseUsrValues usrValues { get; set; }
        public trnResponseBatValues batValues { get; set; }
        public trnResponseDataValues dataValues { get; set; }
        public trnResponseMerValues merValues { get; set; }
        public trnResponseOpValues opValues { get; set; }
        public trnResponseKeyValues keyValues { get; set; }

        /// <summary>
        /// Because all eight groups are created here, a caller can index into any of them, for
        /// example opValues["op_val_status"], without creating the group first.
        /// </summary>
        public trnResponseValues()
        {
            trnValues = new trnResponseTrnValues();
            terValues = new trnResponseTerValues();
            usrValues = new trnResponseUsrValues();
            batValues = new trnResponseBatValues();
            dataValues = new trnResponseDataValues();
            merValues = new trnResponseMerValues();
            opValues = new trnResponseOpValues();
            keyValues = new trnResponseKeyValues();
        }
    }

    /// <summary>
    /// Campos del comercio que regresa el host (leyendas, propietario y versión).
    /// </summary>
    internal class trnResponseMerValues
    {
        /// <summary>
        /// Looks up the exact, case-sensitive property name with reflection. For an unknown name
        /// GetProperty returns null and the access throws NullReferenceException. Assigning a value
        /// that is not a string makes SetValue throw ArgumentException.
        /// </summary>
        public Object this[string propertyName]
        {
            get { return this.GetType().GetProperty(propertyName).GetValue(this, null); }
            set { this.GetType().GetProperty(propertyName).SetValue(this, value, null); }
        }

        /// <summary>
        /// Nothing here sets an initial value, so every field reads null until it is assigned,
        /// unlike trnRequestValues, whose clear sets empty strings.
        /// </summary>
        public string mer_legend1 { get; set; }
        public string mer_legend2 { get; set; }
        public string mer_legend3 { get; set; }
        public string mer_legend4 { get; set; }
        public string mer_legend5 { get; set; }
        public string mer_legend6 { get; set; }
        public string mer_legend7 { get; set; }
        public string mer_legend8 { get; set; }
        public string mer_owner_id { get; set; }
        public string mer_version_ { get; set; }
    }

    /// <summary>
    /// Campos de la operación: estatus y mensaje de validación y referencias.
    /// </summary>
    internal class trnResponseOpValues
    {
        /// <summary>
        /// Same name lookup and the same failures as the indexer of trnResponseMerValues.
        /// </summary>
        public Object this[string propertyName]
        {
            get { return this.GetType().GetProperty(propertyName).GetValue(this, null); }
            set { this.GetType().GetProperty(propertyName).SetValue(this, value, null); }
        }

        /// <summary>
        /// op_error_msg and op_val_status are respuestaOp bits 0 and 1; the ten trn_referencia_N
        /// fields follow as bits 2 to 11.
        /// </summary>
        public string op_error_msg { get; set; }
        public string op_val_status { get; set; }
        public string trn_referencia_1 { get; set; }
        public string trn_referencia_2 { get; set; }
        public string trn_referencia_3 { get; set; }
        public string trn_referencia_4 { get; set; }
        public string trn_referencia_5 { get; set; }
        public string trn_referencia_6 { get; set; }
        public string trn_referencia_7 { get; set; }
        public string trn_referencia_8 { get; set; }
        public string trn_referencia_9 { get; set; }
        public string trn_referencia_10 { get; set; }
    }

    /// <summary>
    /// Nombres de las llaves que regresa el host; el valor de keyN viene en dataN.
    /// </summary>
    internal class trnResponseKeyValues
    {
        /// <summary>
        /// Same reflection lookup as the other groups. key0 to key63 line up one to one with the
        /// respuestaKey bits and, by number, with the data0 to data63 bits of respuestaData.
        /// </summary>
        public Object this[string propertyName]
        {
            get { return this.GetType().GetProperty(propertyName).GetValue(this, null); }
            set { this.GetType().GetProperty(propertyName).SetValue(this, value, null); }
        }

        /// <summary>
        /// Sixty-four names, key0 to key63, so a full set of keys fills every bit of respuestaKey.
        /// </summary>
        public string key0 { get; set; }
        public string key1 { get; set; }
        public string key2 { get; set; }
        public string key3 { get; set; }
        public string key4 { get; set; }
        public string key5 { get; set; }
        public string key6 { get; set; }
        public string key7 { get; set; }
        public string key8 { get; set; }
        public string key9 { get; set; }
        public string key10 { get; set; }
        public string key11 { get; set; }
        public string key12 { get; set; }
        public string key13 { get; set; }
        public string key14 { get; set; }
        public string key15 { get; set; }
        public string key16 { get; set; }
        public string key17 { get; set; }
        public string key18 { get; set; }
        public string key19 { get; set; }
        public string key20 { get; set; }
        public string key21 { get; set; }
        public string key22 { get; set; }
        public string key23 { get; set; }
        public string key24 { get; set; }
        public string key25 { get; set; }
        public string key26 { get; set; }
        public string key27 { get; set; }
        public string key28 { get; set; }
        public string key29 { get; set; }
        public string key30 { get; set; }
        public string key31 { get; set; }
        public string key32 { get; set; }
        public string key33 { get; set; }
        public string key34 { get; set; }
        public string key35 { get; set; }
        public string key36 { get; set; }
        public string key37 { get; set; }
        public string key38 { get; set; }
        public string key39 { get; set; }
        public string key40 { get; set; }
        public string key41 { get; set; }
        public string key42 { get; set; }
        public string key43 { get; set; }
        public string key44 { get; set; }
        public string key45 { get; set; }
        public string key46 { get; set; }
        public string key47 { get; set; }
        public string key48 { get; set; }
        public string key49 { get; set; }
        public string key50 { get; set; }
        public string key51 { get; set; }
        public string key52 { get; set; }
        public string key53 { get; set; }
        public string key54 { get; set; }
        public string key55 { get; set; }
        public string key56 { get; set; }
        public string key57 { get; set; }
        public string key58 { get; set; }
        public string key59 { get; set; }
        public string key60 { get; set; }
        public string key61 { get; set; }
        public string key62 { get; set; }
        public string key63 { get; set; }
    }

    /// <summary>
    /// Campos que se leen de la respuesta del host, por tabla. El nombre de cada miembro es a la vez
    /// el nombre del campo en el mensaje y el de la propiedad del grupo en trnResponseValues.
    /// Ningún miembro vale 0.
    /// </summary>
    internal class trnResponse
    {
        /// <summary>
        /// Campos de trnResponseMerValues.
        /// </summary>
        [Flags]
        public enum respuestaComercio : ulong
        {
            /// <summary>
            /// The cast to ulong comes before the shift, so the shift runs in 64 bits. Each member
            /// is a distinct bit, from 1 for mer_legend1 up to 512 for mer_version_.
            /// </summary>
            mer_legend1 = (ulong)1 << 0,
            mer_legend2 = (ulong)1 << 1,
            mer_legend3 = (ulong)1 << 2,
            mer_legend4 = (ulong)1 << 3,
            mer_legend5 = (ulong)1 << 4,
            mer_legend6 = (ulong)1 << 5,
            mer_legend7 = (ulong)1 << 6,
            mer_legend8 = (ulong)1 << 7,
            mer_owner_id = (ulong)1 << 8,
            mer_version_ = (ulong)1 << 9,
        };

        /// <summary>
        /// Campos de trnResponseOpValues.
        /// </summary>
        [Flags]
        public enum respuestaOp : ulong
        {
            /// <summary>
            /// Bits follow the property order of trnResponseOpValues, so op_val_status is 2 and
            /// trn_referencia_10 is 2048.
            /// </summary>
            op_error_msg = (ulong)1 << 0,
            op_val_status = (ulong)1 << 1,
            trn_referencia_1 = (ulong)1 << 2,
            trn_referencia_2 = (ulong)1 << 3,
            trn_referencia_3 = (ulong)1 << 4,
            trn_referencia_4 = (ulong)1 << 5,
            trn_referencia_5 = (ulong)1 << 6,
            trn_referencia_6 = (ulong)1 << 7,
            trn_referencia_7 = (ulong)1 << 8,
            trn_referencia_8 = (ulong)1 << 9,
            trn_referencia_9 = (ulong)1 << 10,
            trn_referencia_10 = (ulong)1 << 11,
        };

        /// <summary>
        /// Campos de trnResponseTerValues.
        /// </summary>
        [Flags]
        public enum respuestaTerminal : ulong
        {
            /// <summary>
            /// The 23 terminal fields take bits 0 to 22: ter_id is 16 and ter_zipcode is 4194304.
            /// </summary>
            ter_chip = (ulong)1 << 0,
            ter_double = (ulong)1 << 1,
            ter_enabled = (ulong)1 << 2,
            ter_ext_int_type = (ulong)1 << 3,
            ter_id = (ulong)1 << 4,
            ter_keyboard = (ulong)1 << 5,
            ter_loc_id = (ulong)1 << 6,
            ter_name = (ulong)1 << 7,
            ter_pinpad = (ulong)1 << 8,
            ter_printer = (ulong)1 << 9,
            ter_tgi_id = (ulong)1 << 10,
            ter_time_stamp = (ulong)1 << 11,
            ter_track1 = (ulong)1 << 12,
            ter_track2 = (ulong)1 << 13,
            ter_track3 = (ulong)1 << 14,
            ter_version_ = (ulong)1 << 15,
            ter_virtualized = (ulong)1 << 16,
            ter_city = (ulong)1 << 17,
            ter_country = (ulong)1 << 18,
            ter_pseudo_id = (ulong)1 << 19,
            ter_state = (ulong)1 << 20,
            ter_time_offset = (ulong)1 << 21,
            ter_zipcode = (ulong)1 << 22,
        };

        /// <summary>
        /// Campos de trnResponseTrnValues (primeros 64).
        /// </summary>
        [Flags]
        public enum respuestaTRN : ulong
        {
            /// <summary>
            /// This enum uses all 64 bits of a ulong, from trn_aco_type = 1 up to trn_return =
            /// 2^63. The remaining transaction fields therefore continue in respuestaTRN2, starting
            /// again at bit 0.
            /// </summary>
            trn_aco_type = (ulong)1 << 0,
            trn_ajuste_tip = (ulong)1 << 1,
            trn_ajuste_tope = (ulong)1 << 2,
            trn_amount = (ulong)1 << 3,
            trn_amount_adquiere = (ulong)1 << 4,
            trn_amount_merchant = (ulong)1 << 5,
            trn_auth_code = (ulong)1 << 6,
            trn_bat_number_external = (ulong)1 << 7,
            trn_bat_number_internal = (ulong)1 << 8,
            trn_bol_number = (ulong)1 << 9,
            trn_brd_id = (ulong)1 << 10,
            trn_card_number = (ulong)1 << 11,
            trn_cashback_amount = (ulong)1 << 12,
            trn_close = (ulong)1 << 13,
            trn_context = (ulong)1 << 14,
            trn_context_key = (ulong)1 << 15,
            trn_context_out = (ulong)1 << 16,
            trn_cur_id1 = (ulong)1 << 17,
            trn_cvc = (ulong)1 << 18,
            trn_delivery_amount = (ulong)1 << 19,
            trn_dto_adquiere = (ulong)1 << 20,
            trn_dto_merchant = (ulong)1 << 21,
            trn_emi_id = (ulong)1 << 22,
            trn_emv_icc = (ulong)1 << 23,
            trn_external_mer_id = (ulong)1 << 24,
            trn_external_mer_id_close = (ulong)1 << 25,
            trn_external_respcode = (ulong)1 << 26,
            trn_external_ter_id = (ulong)1 << 27,
            trn_external_trace = (ulong)1 << 28,
            trn_grace_numbers = (ulong)1 << 29,
            trn_group_close = (ulong)1 << 30,
            /// <summary>
            /// From here on the (ulong) cast matters. As int, 1 &lt;&lt; 31 is negative, and 1
            /// &lt;&lt; 32 wraps to 1 because an int shift count is taken mod 32, so trn_host_hour
            /// would collide with trn_aco_type.
            /// </summary>
            trn_host_date = (ulong)1 << 31,
            trn_host_hour = (ulong)1 << 32,
            trn_host_time_stamp = (ulong)1 << 33,
            trn_hst_id = (ulong)1 << 34,
            trn_id = (ulong)1 << 35,
            trn_input_mode = (ulong)1 << 36,
            trn_input_time_stamp = (ulong)1 << 37,
            trn_internal_trace = (ulong)1 << 38,
            trn_last_adj_amount = (ulong)1 << 39,
            trn_last_adj_external_trace = (ulong)1 << 40,
            trn_msg_host = (ulong)1 << 41,
            trn_msg_type = (ulong)1 << 42,
            trn_notif = (ulong)1 << 43,
            trn_notif_amount = (ulong)1 << 44,
            trn_ope_mode_id = (ulong)1 << 45,
            trn_orig_amount = (ulong)1 << 46,
            trn_orig_bat_number_external = (ulong)1 << 47,
            trn_orig_external_trace = (ulong)1 << 48,
            trn_orig_id = (ulong)1 << 49,
            trn_orig_msg_type = (ulong)1 << 50,
            trn_orig_ticket = (ulong)1 << 51,
            trn_plan_id = (ulong)1 << 52,
            trn_pre_type = (ulong)1 << 53,
            trn_priority = (ulong)1 << 54,
            trn_pro_id = (ulong)1 << 55,
            trn_pro_name = (ulong)1 << 56,
            trn_processcode = (ulong)1 << 57,
            trn_capx = (ulong)1 << 58,
            trn_qty_pay = (ulong)1 << 59,
            trn_quo_value = (ulong)1 << 60,
            trn_reception_time_stamp = (ulong)1 << 61,
            trn_retries = (ulong)1 << 62,
            /// <summary>
            /// Bit 63 gives 9223372036854775808, which fits only an unsigned 64-bit type; it is the
            /// last free bit of respuestaTRN.
            /// </summary>
            trn_return = (ulong)1 << 63,
        };

        /// <summary>
        /// Campos de trnResponseTrnValues (resto).
        /// </summary>
        [Flags]
        public enum respuestaTRN2 : ulong
        {
            /// <summary>
            /// A bit in respuestaTRN2 is independent of the same bit in respuestaTRN: trn_reverse
            /// and trn_aco_type are both 1. The two sets therefore live in separate fields, trn and
            /// trn2, and combining them with | would lose which field was meant.
            /// </summary>
            trn_reverse = (ulong)1 << 0,
            trn_sequ_number = (ulong)1 << 1,
            trn_smartvalue = (ulong)1 << 2,
            trn_ter_assign_method = (ulong)1 << 3,
            trn_tgi_id = (ulong)1 << 4,
            trn_ticket_number = (ulong)1 << 5,
            trn_time_stamp = (ulong)1 << 6,
            trn_tip_amount = (ulong)1 << 7,
            /// <summary>
            /// trn_token_er here and trn_token_ER at bit 26 differ only in case. Enum names and
            /// reflection lookups are case-sensitive, so they are two distinct fields.
            /// </summary>
            trn_token_er = (ulong)1 << 8,
            trn_token_EX = (ulong)1 << 9,
            trn_trackii = (ulong)1 << 10,
            trn_ukey = (ulong)1 << 11,
            trn_version = (ulong)1 << 12,
            trn_version_ = (ulong)1 << 13,
            trn_void = (ulong)1 << 14,
            trn_internal_mer_id = (ulong)1 << 15,
            trn_internal_respcode = (ulong)1 << 16,
            trn_internal_ter_id = (ulong)1 << 17,
            /// <summary>
            /// trn_sess_id and trn_ses_id at bit 32 are likewise separate names with separate bits.
            /// </summary>
            trn_sess_id = (ulong)1 << 18,
            trn_subtype_id = (ulong)1 << 19,
            trn_type_id = (ulong)1 << 20,
            trn_usr_pss = (ulong)1 << 21,
            trn_orig_date = (ulong)1 << 22,
            trn_orig_retrieval = (ulong)1 << 23,
            trn_tmp_tgi_id = (ulong)1 << 24,
            trn_orig_input_mode = (ulong)1 << 25,
            trn_token_ER = (ulong)1 << 26,
            trn_orig_auth_code = (ulong)1 << 27,
            trn_aco_id = (ulong)1 << 28,
            trn_exp_date = (ulong)1 << 29,
            trn_key = (ulong)1 << 30,
            trn_name = (ulong)1 << 31,
            trn_ses_id = (ulong)1 << 32,
            trn_token_3 = (ulong)1 << 33,
            trn_usr_cat_id = (ulong)1 << 34,
            trn_usr_id = (ulong)1 << 35,
            trn_business_date = (ulong)1 << 36,
            trn_orig_business_date = (ulong)1 << 37,
            trn_pre_name = (ulong)1 << 38,
            trn_retrieval = (ulong)1 << 39,
            trn_version_mode = (ulong)1 << 40,
            trn_token_1 = (ulong)1 << 41,
            trn_token_2 = (ulong)1 << 42,
            trn_close_time_stamp = (ulong)1 << 43,
            trn_sess_num = (ulong)1 << 44,
            trn_amount_accum = (ulong)1 << 45,
            trn_chekout_date_1 = (ulong)1 << 46,
            trn_checkout_count = (ulong)1 << 47,
            trn_chekout_amount_1 = (ulong)1 << 48,
            trn_reauths = (ulong)1 << 49,
            trn_new_room = (ulong)1 << 50,
            trn_token_ET = (ulong)1 << 51,
            trn_token_B5 = (ulong)1 << 52,
            trn_token_B6 = (ulong)1 << 53,
            trn_emv_cryptogram = (ulong)1 << 54,
            /// <summary>
            /// These four names repeat members of respuestaComercio. The same field name can be
            /// requested under trn2 with bits 55 to 58 and under comercio with bits 0 to 3.
            /// </summary>
            mer_legend1 = (ulong)1 << 55,
            mer_legend2 = (ulong)1 << 56,
            mer_legend3 = (ulong)1 << 57,
            mer_legend4 = (ulong)1 << 58,
            trn_token_4 = (ulong)1 << 59,
            /// <summary>
            /// The last member sits at bit 60, leaving bits 61 to 63 free for three more fields.
            /// </summary>
            trn_WasClosedPreviousBlock = (ulong)1 << 60,
        };

        /// <summary>
        /// Campos de trnResponseUsrValues.
        /// </summary>
        [Flags]
        public enum respuestaUser : ulong
        {
            /// <summary>
            /// User fields take bits 0 to 9, so a request for all of them is 1023.
            /// </summary>
            usr_cat_id = (ulong)1 << 0,
            usr_id = (ulong)1 << 1,
            usr_menu = (ulong)1 << 2,
            usr_mer_id = (ulong)1 << 3,
            usr_name = (ulong)1 << 4,
            usr_times_change_pss = (ulong)1 << 5,
            usr_version = (ulong)1 << 6,
            usr_version_mode = (ulong)1 << 7,
            usr_write_log_flag = (ulong)1 << 8,
            usr_process = (ulong)1 << 9,
        };

        /// <summary>
        /// Campos de trnResponseBatValues.
        /// </summary>
        [Flags]
        public enum respuestaBAT : ulong
        {
            /// <summary>
            /// Batch fields take bits 0 to 34. Names such as batcur_id1 are matched exactly as
            /// written, so the field name must be spelled the same way.
            /// </summary>
            bat_version_ = (ulong)1 << 0,
            bat_external_mer_id = (ulong)1 << 1,
            bat_pro_id = (ulong)1 << 2,
            bat_hst_id0 = (ulong)1 << 3,
            batcur_id1 = (ulong)1 << 4,
            bat_external_ter_id = (ulong)1 << 5,
            bat_number = (ulong)1 << 6,
            bat_status = (ulong)1 << 7,
            bat_time_stamp = (ulong)1 << 8,
            bat_open_time_stamp = (ulong)1 << 9,
            bat_close_time_stamp = (ulong)1 << 10,
            bat_close_tries = (ulong)1 << 11,
            bat_forced_close = (ulong)1 << 12,
            bat_upload_counter = (ulong)1 << 13,
            bat_counter_1 = (ulong)1 << 14,
            bat_counter_2 = (ulong)1 << 15,
            bat_counter_3 = (ulong)1 << 16,
            bat_counter_4 = (ulong)1 << 17,
            bat_counter_5 = (ulong)1 << 18,
            bat_counter_6 = (ulong)1 << 19,
            bat_counter_7 = (ulong)1 << 20,
            bat_counter_8 = (ulong)1 << 21,
            bat_counter_9 = (ulong)1 << 22,
            bat_counter_10 = (ulong)1 << 23,
            bat_total_1 = (ulong)1 << 24,
            bat_total_2 = (ulong)1 << 25,
            bat_total_3 = (ulong)1 << 26,
            bat_total_4 = (ulong)1 << 27,
            bat_total_5 = (ulong)1 << 28,
            bat_total_6 = (ulong)1 << 29,
            bat_total_7 = (ulong)1 << 30,
            bat_total_8 = (ulong)1 << 31,
            /// <summary>
            /// bat_total_9 at bit 32 is the first batch bit beyond the 32-bit range, equal to
            /// 4294967296.
            /// </summary>
            bat_total_9 = (ulong)1 << 32,
            bat_total_10 = (ulong)1 << 33,
            bat_concil = (ulong)1 << 34,
        };

        /// <summary>
        /// Campos de trnResponseKeyValues.
        /// </summary>
        [Flags]
        public enum respuestaKey : ulong
        {
            /// <summary>
            /// key0 to key63 use every bit, so the all-ones value 18446744073709551615 selects the
            /// full set of key names.
            /// </summary>
            key0 = (ulong)1 << 0,
            key1 = (ulong)1 << 1,
            key2 = (ulong)1 << 2,
            key3 = (ulong)1 << 3,
            key4 = (ulong)1 << 4,
            key5 = (ulong)1 << 5,
            key6 = (ulong)1 << 6,
            key7 = (ulong)1 << 7,
            key8 = (ulong)1 << 8,
            key9 = (ulong)1 << 9,
            key10 = (ulong)1 << 10,
            key11 = (ulong)1 << 11,
            key12 = (ulong)1 << 12,
            key13 = (ulong)1 << 13,
            key14 = (ulong)1 << 14,
            key15 = (ulong)1 << 15,
            key16 = (ulong)1 << 16,
            key17 = (ulong)1 << 17,
            key18 = (ulong)1 << 18,
            key19 = (ulong)1 << 19,
            key20 = (ulong)1 << 20,
            key21 = (ulong)1 << 21,
            key22 = (ulong)1 << 22,
            key23 = (ulong)1 << 23,
            key24 = (ulong)1 << 24,
            key25 = (ulong)1 << 25,
            key26 = (ulong)1 << 26,
            key27 = (ulong)1 << 27,
            key28 = (ulong)1 << 28,
            key29 = (ulong)1 << 29,
            key30 = (ulong)1 << 30,
            key31 = (ulong)1 << 31,
            key32 = (ulong)1 << 32,
            key33 = (ulong)1 << 33,
            key34 = (ulong)1 << 34,
            key35 = (ulong)1 << 35,
            key36 = (ulong)1 << 36,
            key37 = (ulong)1 << 37,
            key38 = (ulong)1 << 38,
            key39 = (ulong)1 << 39,
            key40 = (ulong)1 << 40,
            key41 = (ulong)1 << 41,
            key42 = (ulong)1 << 42,
            key43 = (ulong)1 << 43,
            key44 = (ulong)1 << 44,
            key45 = (ulong)1 << 45,
            key46 = (ulong)1 << 46,
            key47 = (ulong)1 << 47,
            key48 = (ulong)1 << 48,
            key49 = (ulong)1 << 49,
            key50 = (ulong)1 << 50,
            key51 = (ulong)1 << 51,
            key52 = (ulong)1 << 52,
            key53 = (ulong)1 << 53,
            key54 = (ulong)1 << 54,
            key55 = (ulong)1 << 55,
            key56 = (ulong)1 << 56,
            key57 = (ulong)1 << 57,
            key58 = (ulong)1 << 58,
            key59 = (ulong)1 << 59,
            key60 = (ulong)1 << 60,
            key61 = (ulong)1 << 61,
            key62 = (ulong)1 << 62,
            key63 = (ulong)1 << 63,
        };

        /// <summary>
        /// Campos de trnResponseDataValues.
        /// </summary>
        [Flags]
        public enum respuestaData : ulong
        {
            /// <summary>
            /// dataN shares bit N with keyN, so one mask value works for both: key3 and data3 are
            /// both 8.
            /// </summary>
            data0 = (ulong)1 << 0,
            data1 = (ulong)1 << 1,
            data2 = (ulong)1 << 2,
            data3 = (ulong)1 << 3,
            data4 = (ulong)1 << 4,
            data5 = (ulong)1 << 5,
            data6 = (ulong)1 << 6,
            data7 = (ulong)1 << 7,
            data8 = (ulong)1 << 8,
            data9 = (ulong)1 << 9,
            data10 = (ulong)1 << 10,
            data11 = (ulong)1 << 11,
            data12 = (ulong)1 << 12,
            data13 = (ulong)1 << 13,
            data14 = (ulong)1 << 14,
            data15 = (ulong)1 << 15,
            data16 = (ulong)1 << 16,
            data17 = (ulong)1 << 17,
            data18 = (ulong)1 << 18,
            data19 = (ulong)1 << 19,
            data20 = (ulong)1 << 20,
            data21 = (ulong)1 << 21,
            data22 = (ulong)1 << 22,
            data23 = (ulong)1 << 23,
            data24 = (ulong)1 << 24,
            data25 = (ulong)1 << 25,
            data26 = (ulong)1 << 26,
            data27 = (ulong)1 << 27,
            data28 = (ulong)1 << 28,
            data29 = (ulong)1 << 29,
            data30 = (ulong)1 << 30,
            data31 = (ulong)1 << 31,
            data32 = (ulong)1 << 32,
            data33 = (ulong)1 << 33,
            data34 = (ulong)1 << 34,
            data35 = (ulong)1 << 35,
            data36 = (ulong)1 << 36,
            data37 = (ulong)1 << 37,
            data38 = (ulong)1 << 38,
            data39 = (ulong)1 << 39,
            data40 = (ulong)1 << 40,
            data41 = (ulong)1 << 41,
            data42 = (ulong)1 << 42,
            data43 = (ulong)1 << 43,
            data44 = (ulong)1 << 44,
            data45 = (ulong)1 << 45,
            data46 = (ulong)1 << 46,
            data47 = (ulong)1 << 47,
            data48 = (ulong)1 << 48,
            data49 = (ulong)1 << 49,
            data50 = (ulong)1 << 50,
            data51 = (ulong)1 << 51,
            data52 = (ulong)1 << 52,
            data53 = (ulong)1 << 53,
            data54 = (ulong)1 << 54,
            data55 = (ulong)1 << 55,
            data56 = (ulong)1 << 56,
            data57 = (ulong)1 << 57,
            data58 = (ulong)1 << 58,
            data59 = (ulong)1 << 59,
            data60 = (ulong)1 << 60,
            data61 = (ulong)1 << 61,
            data62 = (ulong)1 << 62,
            data63 = (ulong)1 << 63,
        };

        /// <summary>
        /// Each field defaults to 0, which selects no field of its table. A selection is built with
        /// |: op = respuestaOp.op_error_msg | respuestaOp.op_val_status holds 3 and prints as
        /// "op_error_msg, op_val_status".
        /// </summary>
        public respuestaComercio comercio;
        public respuestaOp op;
        public respuestaTerminal terminal;
        /// <summary>
        /// trn and trn2 together cover the transaction table. A single flag's ToString, such as
        /// respuestaTRN.trn_amount giving "trn_amount", is the field name.
        /// </summary>
        public respuestaTRN trn;
        public respuestaTRN2 trn2;
        public respuestaUser user;
        public respuestaBAT bat;
        /// <summary>
        /// key and data select from the tables held in keyValues and dataValues, and their bit
        /// numbers pair up.
        /// </summary>
        public respuestaKey key;
        public respuestaData data;
    }
}
