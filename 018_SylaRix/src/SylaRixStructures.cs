/*
 * Five plain record classes hold response values as strings: terminal fields (ter_), transaction
 * fields (trn_ plus mer_legend), user fields (usr_), batch fields (bat_ plus batcur_id1) and a
 * generic slot set data0 to data64. Every class has the same two helpers. A string indexer reads
 * or writes a property by its exact name through reflection, so callers can fill or read fields
 * from column or key names held as text. clear() resets the class's fields to empty strings. A new
 * instance holds null in every property until clear() runs or each property is assigned, so
 * callers that expect "" should call clear() first.
 */
using System;

namespace SylaRix
{
    /// <summary>
    /// Terminal record whose 23 string properties share the ter_ prefix. They are read and written
    /// either directly or by name through the reflection indexer.
    /// </summary>
    internal class trnResponseTerValues
    {
        /// <summary>
        /// Indexador.
        /// Permite un mayor acceso a las propiedades de los campos de la tabla
        /// </summary>
        /// <param name="propertyName">Nombre de la propiedad</param>
        /// <returns></returns>
        public Object this[string propertyName]
        {
            // Looks up a public property whose name matches propertyName exactly, case included,
            // and boxes its value; for example this["ter_name"] returns ter_name, but
            // this["TER_NAME"] finds no property, so GetProperty returns null and the GetValue
            // call throws NullReferenceException.
            get { return this.GetType().GetProperty(propertyName).GetValue(this, null); }
            // Writes through the same exact-name lookup; the value must be a string or null,
            // because SetValue on these string properties throws ArgumentException for any other
            // type, such as a boxed int, and an unknown name throws NullReferenceException as in
            // the getter.
            set { this.GetType().GetProperty(propertyName).SetValue(this, value, null); }
        }
        /// <summary>
        /// Sets each of the 23 ter_ properties to "", so after this call no terminal field is null
        /// and string operations on them will not throw.
        /// </summary>
        public void clear()
        {
            ter_chip = "";
            ter_double = "";
            ter_enabled = "";
            ter_ext_int_type = "";
            ter_id = "";
            ter_keyboard = "";
            ter_loc_id = "";
            ter_name = "";
            ter_pinpad = "";
            ter_printer = "";
            ter_tgi_id = "";
            ter_time_stamp = "";
            ter_track1 = "";
            ter_track2 = "";
            ter_track3 = "";
            ter_version_ = "";
            ter_virtualized = "";
            ter_city = "";
            ter_country = "";
            ter_pseudo_id = "";
            ter_state = "";
            ter_time_offset = "";
            ter_zipcode = "";
        }

        /// <summary>
        /// Auto-properties start as null on a new instance; only clear() or an explicit assignment
        /// gives them a value.
        /// </summary>
        public string ter_chip { get; set; }
        public string ter_double { get; set; }
        public string ter_enabled { get; set; }
        public string ter_ext_int_type { get; set; }
        public string ter_id { get; set; }
        public string ter_keyboard { get; set; }
        public string ter_loc_id { get; set; }
        public string ter_name { get; set; }
        public string ter_pinpad { get; set; }
        public string ter_printer { get; set; }
        public string ter_tgi_id { get; set; }
        public string ter_time_stamp { get; set; }
        public string ter_track1 { get; set; }
        public string ter_track2 { get; set; }
        public string ter_track3 { get; set; }
        public string ter_version_ { get; set; }
        public string ter_virtualized { get; set; }
        public string ter_city { get; set; }
        public string ter_country { get; set; }
        public string ter_pseudo_id { get; set; }
        public string ter_state { get; set; }
        public string ter_time_offset { get; set; }
        public string ter_zipcode { get; set; }
    }

    /// <summary>
    /// Transaction record whose string properties carry trn_ names plus four mer_legend fields,
    /// with the same by-name indexer and reset method as the other records.
    /// </summary>
    internal class trnResponseTrnValues
    {
        /// <summary>
        /// Indexador.
        /// Permite un mayor acceso a las propiedades de los campos de la tabla
        /// </summary>
        /// <param name="propertyName">Nombre de la propiedad</param>
        /// <returns></returns>
        public Object this[string propertyName]
        {
            // Reads by exact, case-sensitive property name through reflection; a name with no
            // matching property throws NullReferenceException because GetProperty returns null.
            get { return this.GetType().GetProperty(propertyName).GetValue(this, null); }
            // Writes by exact name; only string or null values fit these properties, and other
            // types make SetValue throw ArgumentException.
            set { this.GetType().GetProperty(propertyName).SetValue(this, value, null); }
        }

        /// <summary>
        /// Resets the transaction fields assigned below to "". Any property added to the class
        /// stays null after this call unless a matching line is added here.
        /// </summary>
        public void clear()
        {
            trn_aco_type = "";
            trn_ajuste_tip = "";
            trn_ajuste_tope = "";
            trn_amount = "";
            trn_amount_adquiere = "";
            trn_amount_merchant = "";
            trn_auth_code = "";
            trn_bat_number_external = "";
            trn_bat_number_internal = "";
            trn_bol_number = "";
            trn_brd_id = "";
            trn_card_number = "";
            trn_cashback_amount = "";
            trn_close = "";
            trn_context = "";
            trn_context_key = "";
            trn_context_out = "";
            trn_cur_id1 = "";
            trn_cvc = "";
            trn_delivery_amount = "";
            trn_dto_adquiere = "";
            trn_dto_merchant = "";
            trn_emi_id = "";
            trn_emv_icc = "";
            trn_external_mer_id = "";
            trn_external_mer_id_close = "";
            trn_external_respcode = "";
            trn_external_ter_id = "";
            trn_external_trace = "";
            trn_grace_numbers = "";
            trn_group_close = "";
            trn_host_date = "";
            trn_host_hour = "";
            trn_host_time_stamp = "";
            trn_hst_id = "";
            trn_id = "";
            trn_input_mode = "";
            trn_input_time_stamp = "";
            trn_internal_trace = "";
            trn_last_adj_amount = "";
            trn_last_adj_external_trace = "";
            trn_msg_host = "";
            trn_msg_type = "";
            trn_notif = "";
            trn_notif_amount = "";
            trn_ope_mode_id = "";
            trn_orig_amount = "";
            trn_orig_bat_number_external = "";
            trn_orig_external_trace = "";
            trn_orig_id = "";
            trn_orig_msg_type = "";
            trn_orig_ticket = "";
            trn_plan_id = "";
            trn_pre_type = "";
            trn_priority = "";
            trn_pro_id = "";
            trn_pro_name = "";
            trn_processcode = "";
            trn_capx = "";
            trn_qty_pay = "";
            trn_quo_value = "";
            trn_reception_time_stamp = "";
            trn_retries = "";
            trn_return = "";
            trn_reverse = "";
            trn_sequ_number = "";
            trn_smartvalue = "";
            trn_ter_assign_method = "";
            trn_tgi_id = "";
            trn_ticket_number = "";
            trn_time_stamp = "";
            trn_tip_amount = "";
            trn_trackii = "";
            trn_ukey = "";
            trn_version = "";
            trn_version_ = "";
            trn_void = "";
            trn_internal_mer_id = "";
            trn_internal_respcode = "";
            trn_internal_ter_id = "";
            trn_sess_id = "";
            trn_subtype_id = "";
            trn_type_id = "";
            trn_usr_pss = "";
            // trn_token_EX, trn_token_er and trn_token_ER are separate properties, since C# names
            // are case-sensitive, so each is cleared on its own line.
            trn_token_EX = "";
            trn_token_er = "";
            trn_orig_date = "";
            trn_orig_retrieval = "";
            trn_tmp_tgi_id = "";
            trn_orig_input_mode = "";
            // trn_token_ER differs from trn_token_er only in case; the indexer reaches each one
            // only with the exact spelling.
            trn_token_ER = "";
            trn_orig_auth_code = "";
            trn_aco_id = "";
            trn_exp_date = "";
            trn_key = "";
            trn_name = "";
            trn_ses_id = "";
            trn_token_3 = "";
            trn_usr_cat_id = "";
            trn_usr_id = "";
            trn_business_date = "";
            trn_orig_business_date = "";
            trn_pre_name = "";
            trn_retrieval = "";
            trn_version_mode = "";
            trn_token_1 = "";
            trn_token_2 = "";
            trn_close_time_stamp = "";
            trn_sess_num = "";
            trn_amount_accum = "";
            trn_chekout_date_1 = "";
            trn_checkout_count = "";
            trn_chekout_amount_1 = "";
            trn_reauths = "";
            trn_new_room = "";
            trn_token_ET = "";
            trn_token_B5 = "";
            trn_token_B6 = "";
            trn_emv_cryptogram = "";
            // The four mer_legend properties live in this transaction record and are reset
            // together with the trn_ fields.
            mer_legend1 = "";
            mer_legend2 = "";
            mer_legend3 = "";
            mer_legend4 = "";
            trn_token_4 = "";
            trn_WasClosedPreviousBlock = "";
        }

        /// <summary>
        /// All transaction values, amounts and dates included, are kept as strings, so any numeric
        /// or date handling has to parse them elsewhere.
        /// </summary>
        public string trn_aco_type { get; set; }
        public string trn_ajuste_tip { get; set; }
        public string trn_ajuste_tope { get; set; }
        public string trn_amount { get; set; }
        public string trn_amount_adquiere { get; set; }
        public string trn_amount_merchant { get; set; }
        public string trn_auth_code { get; set; }
        public string trn_bat_number_external { get; set; }
        public string trn_bat_number_internal { get; set; }
        public string trn_bol_number { get; set; }
        public string trn_brd_id { get; set; }
        public string trn_card_number { get; set; }
        public string trn_cashback_amount { get; set; }
        public string trn_close { get; set; }
        public string trn_context { get; set; }
        public string trn_context_key { get; set; }
        public string trn_context_out { get; set; }
        public string trn_cur_id1 { get; set; }
        public string trn_cvc { get; set; }
        public string trn_delivery_amount { get; set; }
        public string trn_dto_adquiere { get; set; }
        public string trn_dto_merchant { get; set; }
        public string trn_emi_id { get; set; }
        public string trn_emv_icc { get; set; }
        public string trn_external_mer_id { get; set; }
        public string trn_external_mer_id_close { get; set; }
        public string trn_external_respcode { get; set; }
        public string trn_external_ter_id { get; set; }
        public string trn_external_trace { get; set; }
        public string trn_grace_numbers { get; set; }
        public string trn_group_close { get; set; }
        public string trn_host_date { get; set; }
        public string trn_host_hour { get; set; }
        public string trn_host_time_stamp { get; set; }
        public string trn_hst_id { get; set; }
        public string trn_id { get; set; }
        public string trn_input_mode { get; set; }
        public string trn_input_time_stamp { get; set; }
        public string trn_internal_trace { get; set; }
        public string trn_last_adj_amount { get; set; }
        public string trn_last_adj_external_trace { get; set; }
        public string trn_msg_host { get; set; }
        public string trn_msg_type { get; set; }
        public string trn_notif { get; set; }
        public string trn_notif_amount { get; set; }
        public string trn_ope_mode_id { get; set; }
        public string trn_orig_amount { get; set; }
        public string trn_orig_bat_number_external { get; set; }
        public string trn_orig_external_trace { get; set; }
        public string trn_orig_id { get; set; }
        public string trn_orig_msg_type { get; set; }
        public string trn_orig_ticket { get; set; }
        public string trn_plan_id { get; set; }
        public string trn_pre_type { get; set; }
        public string trn_priority { get; set; }
        public string trn_pro_id { get; set; }
        public string trn_pro_name { get; set; }
        public string trn_processcode { get; set; }
        public string trn_capx { get; set; }
        public string trn_qty_pay { get; set; }
        public string trn_quo_value { get; set; }
        public string trn_reception_time_stamp { get; set; }
        public string trn_retries { get; set; }
        public string trn_return { get; set; }
        public string trn_reverse { get; set; }
        public string trn_sequ_number { get; set; }
        public string trn_smartvalue { get; set; }
        public string trn_ter_assign_method { get; set; }
        public string trn_tgi_id { get; set; }
        public string trn_ticket_number { get; set; }
        public string trn_time_stamp { get; set; }
        public string trn_tip_amount { get; set; }
        /// <summary>
        /// trn_token_er here and trn_token_ER further down are two distinct properties; a by-name
        /// lookup in the indexer returns whichever one matches the exact case given.
        /// </summary>
        public string trn_token_er { get; set; }
        public string trn_token_EX { get; set; }
        public string trn_trackii { get; set; }
        public string trn_ukey { get; set; }
        public string trn_version { get; set; }
        public string trn_version_ { get; set; }
        public string trn_void { get; set; }
        public string trn_internal_mer_id { get; set; }
        public string trn_internal_respcode { get; set; }
        public string trn_internal_ter_id { get; set; }
        public string trn_sess_id { get; set; }
        public string trn_subtype_id { get; set; }
        public string trn_type_id { get; set; }
        public string trn_usr_pss { get; set; }
        public string trn_orig_date { get; set; }
        public string trn_orig_retrieval { get; set; }
        public string trn_tmp_tgi_id { get; set; }
        public string trn_orig_input_mode { get; set; }
        /// <summary>
        /// Uppercase twin of trn_token_er; both are reset by clear().
        /// </summary>
        public string trn_token_ER { get; set; }
        public string trn_orig_auth_code { get; set; }
        public string trn_aco_id { get; set; }
        public string trn_exp_date { get; set; }
        public string trn_key { get; set; }
        public string trn_name { get; set; }
        public string trn_ses_id { get; set; }
        public string trn_token_3 { get; set; }
        public string trn_usr_cat_id { get; set; }
        public string trn_usr_id { get; set; }
        public string trn_business_date { get; set; }
        public string trn_orig_business_date { get; set; }
        public string trn_pre_name { get; set; }
        public string trn_retrieval { get; set; }
        public string trn_version_mode { get; set; }
        public string trn_token_1 { get; set; }
        public string trn_token_2 { get; set; }
        public string trn_close_time_stamp { get; set; }
        public string trn_sess_num { get; set; }
        public string trn_amount_accum { get; set; }
        public string trn_chekout_date_1 { get; set; }
        public string trn_checkout_count { get; set; }
        public string trn_chekout_amount_1 { get; set; }
        public string trn_reauths { get; set; }
        public string trn_new_room { get; set; }
        public string trn_token_ET { get; set; }
        public string trn_token_B5 { get; set; }
        public string trn_token_B6 { get; set; }
        public string trn_emv_cryptogram { get; set; }
        /// <summary>
        /// mer_legend1 to mer_legend4 are numbered so a caller can build their names as text, for
        /// example "mer_legend" + 2 gives "mer_legend2" for the indexer.
        /// </summary>
        public string mer_legend1 { get; set; }
        public string mer_legend2 { get; set; }
        public string mer_legend3 { get; set; }
        public string mer_legend4 { get; set; }
        public string trn_token_4 { get; set; }
        public string trn_WasClosedPreviousBlock { get; set; }
    }

    /// <summary>
    /// User record with usr_ fields, using the same exact-name reflection indexer and clear() reset
    /// as the other records.
    /// </summary>
    internal class trnResponseUsrValues
    {
        /// <summary>
        /// Indexador.
        /// Permite un mayor acceso a las propiedades de los campos de la tabla
        /// </summary>
        /// <param name="propertyName">Nombre de la propiedad</param>
        /// <returns></returns>
        public Object this[string propertyName]
        {
            // Returns the named usr_ property boxed as Object; an unmatched or wrongly cased name
            // throws NullReferenceException.
            get { return this.GetType().GetProperty(propertyName).GetValue(this, null); }
            // Assigns the named usr_ property; a non-string value makes SetValue throw
            // ArgumentException.
            set { this.GetType().GetProperty(propertyName).SetValue(this, value, null); }
        }

        /// <summary>
        /// Sets all ten usr_ properties to the empty string.
        /// </summary>
        public void clear()
        {
            usr_cat_id = "";
            usr_id = "";
            usr_menu = "";
            usr_mer_id = "";
            usr_name = "";
            usr_times_change_pss = "";
            usr_version = "";
            usr_version_mode = "";
            usr_write_log_flag = "";
            // string.Empty and "" are the same value, so usr_process ends up empty like the other
            // fields.
            usr_process = string.Empty;
        }

        public string usr_cat_id { get; set; }
        public string usr_id { get; set; }
        public string usr_menu { get; set; }
        public string usr_mer_id { get; set; }
        public string usr_name { get; set; }
        public string usr_times_change_pss { get; set; }
        public string usr_version { get; set; }
        public string usr_version_mode { get; set; }
        public string usr_write_log_flag { get; set; }
		public string usr_process { get; set; }
    }

    /// <summary>
    /// Batch record with bat_ fields, ten numbered counters and ten numbered totals, sharing the
    /// by-name indexer and clear() reset.
    /// </summary>
    internal class trnResponseBatValues
    {
        /// <summary>
        /// Indexador.
        /// Permite un mayor acceso a las propiedades de los campos de la tabla
        /// </summary>
        /// <param name="propertyName">Nombre de la propiedad</param>
        /// <returns></returns>
        public Object this[string propertyName]
        {
            // Reads the named batch property through reflection, with exact case-sensitive
            // matching.
            get { return this.GetType().GetProperty(propertyName).GetValue(this, null); }
            // Writes the named batch property; values must be strings or null.
            set { this.GetType().GetProperty(propertyName).SetValue(this, value, null); }
        }
        /// <summary>
        /// Resets all 35 batch properties to "", counters and totals included, so they never read
        /// as null after this call.
        /// </summary>
        public void clear()
        {
            bat_version_ = "";
            bat_external_mer_id = "";
            bat_pro_id = "";
            bat_hst_id0 = "";
            // batcur_id1 has no underscore after bat, so by-name access must use exactly
            // "batcur_id1".
            batcur_id1 = "";
            bat_external_ter_id = "";
            bat_number = "";
            bat_status = "";
            bat_time_stamp = "";
            bat_open_time_stamp = "";
            bat_close_time_stamp = "";
            bat_close_tries = "";
            bat_forced_close = "";
            bat_upload_counter = "";
            // Counters 1 to 10 are cleared one per line, matching the numbered properties below.
            bat_counter_1 = "";
            bat_counter_2 = "";
            bat_counter_3 = "";
            bat_counter_4 = "";
            bat_counter_5 = "";
            bat_counter_6 = "";
            bat_counter_7 = "";
            bat_counter_8 = "";
            bat_counter_9 = "";
            bat_counter_10 = "";
            // Totals 1 to 10 are cleared in the same numbered order as the counters.
            bat_total_1 = "";
            bat_total_2 = "";
            bat_total_3 = "";
            bat_total_4 = "";
            bat_total_5 = "";
            bat_total_6 = "";
            bat_total_7 = "";
            bat_total_8 = "";
            bat_total_9 = "";
            bat_total_10 = "";
            bat_concil = "";
        }


        public string bat_version_ { get; set; }
        public string bat_external_mer_id { get; set; }
        public string bat_pro_id { get; set; }
        public string bat_hst_id0 { get; set; }
        /// <summary>
        /// Declared as batcur_id1, without the bat_ underscore used by the other fields; the
        /// indexer lookup needs this exact spelling.
        /// </summary>
        public string batcur_id1 { get; set; }
        public string bat_external_ter_id { get; set; }
        public string bat_number { get; set; }
        public string bat_status { get; set; }
        public string bat_time_stamp { get; set; }
        public string bat_open_time_stamp { get; set; }
        public string bat_close_time_stamp { get; set; }
        public string bat_close_tries { get; set; }
        public string bat_forced_close { get; set; }
        public string bat_upload_counter { get; set; }
        /// <summary>
        /// Numbered counters let a caller reach them in a loop through the indexer; for i = 3,
        /// "bat_counter_" + i gives "bat_counter_3". Index 0 or 11 finds no property and throws
        /// NullReferenceException.
        /// </summary>
        public string bat_counter_1 { get; set; }
        public string bat_counter_2 { get; set; }
        public string bat_counter_3 { get; set; }
        public string bat_counter_4 { get; set; }
        public string bat_counter_5 { get; set; }
        public string bat_counter_6 { get; set; }
        public string bat_counter_7 { get; set; }
        public string bat_counter_8 { get; set; }
        public string bat_counter_9 { get; set; }
        public string bat_counter_10 { get; set; }
        /// <summary>
        /// Numbered totals follow the same pattern as the counters; for i = 10, "bat_total_" + i
        /// names bat_total_10.
        /// </summary>
        public string bat_total_1 { get; set; }
        public string bat_total_2 { get; set; }
        public string bat_total_3 { get; set; }
        public string bat_total_4 { get; set; }
        public string bat_total_5 { get; set; }
        public string bat_total_6 { get; set; }
        public string bat_total_7 { get; set; }
        public string bat_total_8 { get; set; }
        public string bat_total_9 { get; set; }
        public string bat_total_10 { get; set; }
        public string bat_concil { get; set; }
    }

    /// <summary>
    /// Generic record of string slots data0 to data64 with no field meanings of its own; callers
    /// address slots by index through names built for the indexer.
    /// </summary>
    internal class trnResponseDataValues
    {
        /// <summary>
        /// Indexador.
        /// Permite un mayor acceso a las propiedades de los campos de la tabla
        /// </summary>
        /// <param name="propertyName">Nombre de la propiedad</param>
        /// <returns></returns>
        public Object this[string propertyName]
        {
            // Reads a slot by exact name; "data" + 12 gives "data12", while "data65" has no
            // property, so GetProperty returns null and the call throws NullReferenceException.
            get { return this.GetType().GetProperty(propertyName).GetValue(this, null); }
            // Writes a slot by exact name; only string or null values fit these string properties.
            set { this.GetType().GetProperty(propertyName).SetValue(this, value, null); }
        }
        /// <summary>
        /// Sets every slot from data0 to data64 to string.Empty, so no slot reads as null after the
        /// call.
        /// </summary>
        public void clear()
        {
            data0 = string.Empty;
            data1 = string.Empty;
            data2 = string.Empty;
            data3 = string.Empty;
            data4 = string.Empty;
            data5 = string.Empty;
            data6 = string.Empty;
            data7 = string.Empty;
            data8 = string.Empty;
            data9 = string.Empty;
            data10 = string.Empty;
            data11 = string.Empty;
            data12 = string.Empty;
            data13 = string.Empty;
            data14 = string.Empty;
            data15 = string.Empty;
            data16 = string.Empty;
            data17 = string.Empty;
            data18 = string.Empty;
            data19 = string.Empty;
            data20 = string.Empty;
            data21 = string.Empty;
            data22 = string.Empty;
            data23 = string.Empty;
            data24 = string.Empty;
            data25 = string.Empty;
            data26 = string.Empty;
            data27 = string.Empty;
            data28 = string.Empty;
            data29 = string.Empty;
            data30 = string.Empty;
            data31 = string.Empty;
            data32 = string.Empty;
            data33 = string.Empty;
            data34 = string.Empty;
            data35 = string.Empty;
            data36 = string.Empty;
            data37 = string.Empty;
            data38 = string.Empty;
            data39 = string.Empty;
            data40 = string.Empty;
            data40 = string.Empty;
            data41 = string.Empty;
            data42 = string.Empty;
            data43 = string.Empty;
            data44 = string.Empty;
            data45 = string.Empty;
            data46 = string.Empty;
            data47 = string.Empty;
            data48 = string.Empty;
            data49 = string.Empty;
            data50 = string.Empty;
            data51 = string.Empty;
            data52 = string.Empty;
            data53 = string.Empty;
            data54 = string.Empty;
            data55 = string.Empty;
            data56 = string.Empty;
            data57 = string.Empty;
            data58 = string.Empty;
            data59 = string.Empty;
            data60 = string.Empty;
            data61 = string.Empty;
            data62 = string.Empty;
            data63 = string.Empty;
            data64 = string.Empty;
        }
        /// <summary>
        /// Slots run from data0 to data64, 65 in all; valid indexes for names built as "data" + n
        /// are 0 to 64.
        /// </summary>
        public string data0 { get; set; }
        public string data1 { get; set; } 
        public string data2 { get; set; } 
        public string data3 { get; set; } 
        public string data4 { get; set; } 
        public string data5 { get; set; } 
        public string data6 { get; set; } 
        public string data7 { get; set; } 
        public string data8 { get; set; } 
        public string data9 { get; set; } 
        public string data10 { get; set; }
        public string data11 { get; set; }
        public string data12 { get; set; }
        public string data13 { get; set; }
        public string data14 { get; set; }
        public string data15 { get; set; }
        public string data16 { get; set; }
        public string data17 { get; set; }
        public string data18 { get; set; }
        public string data19 { get; set; }
        public string data20 { get; set; }
        public string data21 { get; set; }
        public string data22 { get; set; }
        public string data23 { get; set; }
        public string data24 { get; set; }
        public string data25 { get; set; }
        public string data26 { get; set; }
        public string data27 { get; set; }
        public string data28 { get; set; }
        public string data29 { get; set; }
        public string data30 { get; set; }
        public string data31 { get; set; }
        public string data32 { get; set; }
        public string data33 { get; set; }
        public string data34 { get; set; }
        public string data35 { get; set; }
        public string data36 { get; set; }
        public string data37 { get; set; }
        public string data38 { get; set; }
        public string data39 { get; set; }
        /// <summary>
        /// data40 sits between data39 and data41 like every other slot; numbering has no gaps from
        /// 0 to 64.
        /// </summary>
        public string data40 { get; set; }
        public string data41 { get; set; }
        public string data42 { get; set; }
        public string data43 { get; set; }
        public string data44 { get; set; }
        public string data45 { get; set; }
        public string data46 { get; set; }
        public string data47 { get; set; }
        public string data48 { get; set; }
        public string data49 { get; set; }
        public string data50 { get; set; }
        public string data51 { get; set; }
        public string data52 { get; set; }
        public string data53 { get; set; }
        public string data54 { get; set; }
        public string data55 { get; set; }
        public string data56 { get; set; }
        public string data57 { get; set; }
        public string data58 { get; set; }
        public string data59 { get; set; }
        public string data60 { get; set; }
        public string data61 { get; set; }
        public string data62 { get; set; }
        public string data63 { get; set; }
        /// <summary>
        /// data64 is the highest slot; any higher index has no property behind it.
        /// </summary>
        public string data64 { get; set; }
    }
}
