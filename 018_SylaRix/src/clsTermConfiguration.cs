/*
 * Holds the terminal attributes, merchant legends and user values as process-wide static fields,
 * so every caller sees one shared copy. The ter_* and mer_legend* names match the terminal and
 * merchant flags that defineRespuesta requests for login, including the absence of mer_legend5.
 */
namespace SylaRix
{
    /// <summary>
    /// Configuración de la terminal que deja el último login (getTermConfig): datos de la terminal,
    /// leyendas del comercio, usuario y si se usan referencias. Estado de todo el proceso.
    /// </summary>
    internal static class termConfiguration
    {
        /// <summary>
        /// One string per ter_* flag of the login terminal mask, so flag-like values are kept as
        /// text.
        /// </summary>
        public static string ter_chip;
        public static string ter_double;
        public static string ter_enabled;
        public static string ter_ext_int_type;
        public static string ter_id;
        public static string ter_keyboard;
        public static string ter_loc_id;
        public static string ter_name;
        public static string ter_pinpad;
        public static string ter_printer;
        public static string ter_tgi_id;
        public static string ter_time_stamp;
        public static string ter_track1;
        public static string ter_track2;
        public static string ter_track3;
        public static string ter_version_;
        public static string ter_virtualized;
        /// <summary>
        /// Merchant legends 1 to 4 and 6 to 8. There is no mer_legend5 field, matching the login
        /// merchant mask.
        /// </summary>
        public static string mer_legend1;
        public static string mer_legend2;
        public static string mer_legend3;
        public static string mer_legend4;
        public static string mer_legend6;
        public static string mer_legend7;
        public static string mer_legend8;
        public static string usr_process;
        public static string usr_id;
        public static bool referencias;
        /// <summary>
        /// El host pidió cambiar la contraseña del usuario (op_val_status -2 en el login).
        /// </summary>
        public static bool requestNewPassword;

        /// <summary>
        /// Resets every string to string.Empty and both bools to false. Before the first call the
        /// strings hold the static default null, so running clear first lets readers compare with
        /// string.Empty without null checks.
        /// </summary>
        public static void clear()
        {
            ter_chip = string.Empty;
            ter_double = string.Empty;
            ter_enabled = string.Empty;
            ter_ext_int_type = string.Empty;
            ter_id = string.Empty;
            ter_keyboard = string.Empty;
            ter_loc_id = string.Empty;
            ter_name = string.Empty;
            ter_pinpad = string.Empty;
            ter_printer = string.Empty;
            ter_tgi_id = string.Empty;
            ter_time_stamp = string.Empty;
            ter_track1 = string.Empty;
            ter_track2 = string.Empty;
            ter_track3 = string.Empty;
            ter_version_ = string.Empty;
            ter_virtualized = string.Empty;
            mer_legend1 = string.Empty;
            mer_legend2 = string.Empty;
            mer_legend3 = string.Empty;
            mer_legend4 = string.Empty;
            mer_legend6 = string.Empty;
            mer_legend7 = string.Empty;
            mer_legend8 = string.Empty;
            usr_process = string.Empty;
            usr_id = string.Empty;
            referencias = false;
            requestNewPassword = false;
        }
    }
}
