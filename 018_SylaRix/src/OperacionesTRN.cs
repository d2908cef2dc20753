/*
 * Opens a TCP session with the payment server through one shared GPAY context, sends a request
 * built from the stored merchant and terminal IDs plus an EMV string, and turns the reply into a
 * string. opinicia calls abrirConexion first, which clears the context's fields, applies host,
 * port and timeout, and opens the socket. The reply comes back in one of three forms:
 * "trn_internal_respcode=X&trn_msg_host=Y", a raw trn_token_EX value, or a plain timeout message.
 */
using System;
using System.Text;
using System.Diagnostics;
using talnero;
using System.Windows.Forms;

namespace SylaRix
{
    /// <summary>
    /// Clase que recibe las peticiones de las aplicaciones en PHP que realicen el uso de esta DLL
    /// </summary>
    class OperacionesTRN
    {
        /// <summary>
        /// Static, so each call overwrites it. It holds "184" after local failures, the timeout
        /// text when the reply has no code, and otherwise the host's code.
        /// </summary>
        public static string respcode = "";
        public static string ER = "00";
        public static string ET = "";
        public static string sessid = "";
        public static string merid = "";
        public static string terid = "";
        /// <summary>
        /// Shared by both methods. Fields set on it persist until ClearFields runs, which
        /// abrirConexion does at the start of every request.
        /// </summary>
        static GPAY ctx = new GPAY();
        public static string sSource = "caltaZoService";
        public static string sLog = "Application";

        class respuestaRecibida
        {

            public static bool flag;
        }

        /// <summary>
        /// Esta operacion se encarga de abir una conexion via TCP/IP con el servidor de comercio.
        /// </summary>
        /// <returns>String con respuesta del servidor</returns>
        public static string opinicia(string emv)
        {
            string respuestaOper = "";
            string serverIP = "";
            string lServerPort = "";
            string sdBm1 = "";            
            string mystan = "";
            string myutid = "";

            // A random double in [0,1) is scaled by 1,000,000 and rounded by Convert.ToInt32,
            // giving 0 to 1000000 with no zero padding. For example, 0.0456789 becomes 45678.9 and
            // then "45679". The unique key appends this to the terminal ID, so terminal "T01"
            // gives "T0145679".
            mystan = Convert.ToString(Convert.ToInt32(new Random().NextDouble() * 1000000));
            myutid = settings.terID + mystan;

            // A socket left open by an earlier call is closed here, so abrirConexion's
            // not-connected check makes it open a fresh one.
            if (ctx.isConnected())
                ctx.TCP_Close();

            respuestaOper = abrirConexion();
            if (respuestaOper != "")
            {
                return respuestaOper;
            }

            ctx.SetString("trn_internal_mer_id", settings.merID);
            ctx.SetString("trn_internal_ter_id", settings.terID);
            ctx.SetString("trn_type_id", "60");
            ctx.SetString("trn_subtype_id", "0");
            ctx.SetString("trn_card_number", "4931610259645317");
            
            ctx.SetString("trn_amount", "0.0");
            ctx.SetString("trn_input_mode", "9");
            ctx.SetString("trn_qty_pay", "1");
            ctx.SetString("trn_plan_id", "0");
            ctx.SetString("trn_internal_trace", mystan);
            ctx.SetString("trn_ukey", myutid);
            ctx.SetString("trn_capx", "1");
            ctx.SetString("trn_emv_icc", emv);
            ctx.SetString("trn_cur_id1", "484");


            // A non-zero Execute result counts as a failed exchange. It is logged, the socket is
            // closed, the fields are cleared and the code 184 message is returned.
            if (ctx.Execute() != 0)
            {
                EventLog.WriteEntry(sSource, "No se pudo comunicar con el servidor Multipay");
                Caltazo.log("No se pudo comunicar con el servidor Multipay");
                respcode = "184";
                if (ctx.isConnected())
                    ctx.TCP_Close();
                ctx.ClearFields();
                respuestaOper = "trn_internal_respcode=184&trn_msg_host=Error: Conexión rechazada. Verifique que el nombre del Host y el puerto sean correctos y que postmaster este aceptando conexiones TCP/IP.";
                return respuestaOper;
            }

            // A missing response code is treated as no reply. The return value is then the timeout
            // text itself, not the key=value form, and respcode gets the same text.
            if (ctx.GetString("trn_internal_respcode") == null)
            {
                ctx.ClearFields();
                Console.WriteLine("El servidor no responde");
                respcode = "Tiempo de respuesta agotado";
                return respcode;
            }
            else if (ctx.GetString("trn_internal_respcode").Equals("-1"))
            {
                if (ctx.GetString("trn_token_EX") == null)
                {
                    ctx.ClearFields();
                    Console.WriteLine("El servidor no responde");
                    respcode = "Tiempo de respuesta agotado";
                    return respcode;
                }
                else if (ctx.GetString("trn_token_EX").Length > 0)
                {
                    respuestaOper = ctx.GetString("trn_token_EX");
                    if (ctx.isConnected())
                    {
                        ctx.TCP_Close();
                    }
                }
                else
                {
                    ctx.ClearFields();
                    Console.WriteLine("El servidor no responde");
                    respcode = "Tiempo de respuesta agotado";
                    return respcode;
                }
                return respuestaOper;
            }
            else
            {
                // Any other code is joined to the host message without encoding. For example, code
                // "05" with message "DENEGADA" gives
                // "trn_internal_respcode=05&trn_msg_host=DENEGADA".
                respcode = ctx.GetString("trn_internal_respcode");
                sdBm1 = ctx.GetString("trn_msg_host");
                if (ctx.isConnected())
                {
                    ctx.TCP_Close();
                }
                respuestaOper = "trn_internal_respcode=" + respcode + "&trn_msg_host=" + sdBm1;


                return respuestaOper;
            }
        }

        /// <summary>
        /// Operacion que se encarga de abrir conexion con el servidor
        /// </summary>
        /// <returns>Retorna respuesta del servidor</returns>
        public static string abrirConexion()
        {
            string respuestaOper = "";
            ///SE LIMPIAN LOS VALORES ANTERIORES
            ctx.ClearFields();
            // An empty return means the socket is ready, and opinicia depends on that. Host, port
            // and timeout must all be non-empty. If any is missing, no connection is attempted and
            // the encoded 184 error is returned.
            if (string.IsNullOrEmpty(settings.host) || string.IsNullOrEmpty(settings.port) || string.IsNullOrEmpty(settings.timeout))
            {
                EventLog.WriteEntry(sSource, "No se pudo comunicar con el servidor Multipay");
                Caltazo.log("No se pudo comunicar con el servidor Multipay");
                respcode = "184";
                if (ctx.isConnected())
                    ctx.TCP_Close();
                respuestaOper = "trn_internal_respcode=" + respcode + "&trn_msg_host=Error: Conexión rechazada. Verifique que el nombre del Host y el puerto sean correctos y que postmaster este aceptando conexiones TCP/IP.";
                return respuestaOper;
            }

            /// SE CONFIGURAN LOS PARAMETROS PARA LOS DATOS A SOLICITAR
            ctx.SetAttribute("HOST", settings.host);
            ctx.SetAttribute("PORT", settings.port);
            ctx.SetAttribute("TIMEOUT", settings.timeout);
            // TCP_Open is only attempted when no socket is open, so an already open socket is kept
            // with the newly set attributes. A non-zero TCP_Open result takes the 184 error path.
            if (!ctx.isConnected())
            {

                if (ctx.TCP_Open() != 0)
                {
                    EventLog.WriteEntry(sSource, "No se pudo comunicar con el servidor Multipay");
                    Caltazo.log("No se pudo comunicar con el servidor Multipay");
                    respcode = "184";
                    if (ctx.isConnected())
                        ctx.TCP_Close();
                    ctx.ClearFields();
                    respuestaOper = "trn_internal_respcode=" + respcode + "&trn_msg_host=Error: Conexión rechazada. Verifique que el nombre del Host y el puerto sean correctos y que postmaster este aceptando conexiones TCP/IP.";
                    return respuestaOper;
                }

            }

            return respuestaOper;
        }
    }
}
