/*
 * Fills a trnRequestValues with settings through Caltazo.opgetconfiguracion and listens on the
 * configured address. It then serves TCP clients one at a time: each connection carries one
 * length-prefixed request, which leeTrama reads whole through leeBytes, and atiende runs it
 * through localFunctions before the reply is written back in ISO-8859-1. An exception while
 * serving one client is logged, and the loop goes on to the next client.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using SylaRix;

namespace CaltaZo.Data.Layer
{
    /// <summary>
    /// Servicio de socket del relay (RelaySinPantallas): escucha en socketIp:socketPort de AppConfig y
    /// atiende cada petición "NNNN|dcs_form=...|campo=valor|" con procesaDatos, getConfiguracion,
    /// operativas, validar y ejecutaLlamada. Una petición por conexión, una a la vez.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// ISO-8859-1 maps each byte to one char and back, so the 4-byte prefix gives exactly 4
        /// chars and byte counts equal string lengths.
        /// </summary>
        static readonly Encoding latin1 = Encoding.GetEncoding("ISO-8859-1");

        static void Main(string[] args)
        {
            trnRequestValues configuracion = new trnRequestValues();
            new Caltazo().opgetconfiguracion(configuracion);
            // An empty or non-numeric settingsocketport makes Convert.ToInt32 throw here, outside
            // the try, so Main ends before it listens.
            TcpListener listener = new TcpListener(IPAddress.Parse(configuracion.settingsocketip), Convert.ToInt32(configuracion.settingsocketport));
            listener.Start();
            Console.WriteLine("RelaySinPantallas escuchando en " + configuracion.settingsocketip + ":" + configuracion.settingsocketport);
            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    try
                    {
                        NetworkStream stream = client.GetStream();
                        string data = leeTrama(stream);
                        // A connection that closes before sending 4 bytes is dropped with no
                        // reply; continue still disposes the client through using.
                        if (data == null)
                            continue;
                        Console.WriteLine("Petición: " + data);
                        byte[] respuesta = latin1.GetBytes(atiende(data));
                        stream.Write(respuesta, 0, respuesta.Length);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Exception" + ex.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Lee una trama: 4 dígitos con la longitud total (incluidos los 4) y el resto del mensaje.
        /// </summary>
        static string leeTrama(NetworkStream stream)
        {
            byte[] longitud = new byte[4];
            if (leeBytes(stream, longitud) < 4)
                return null;
            // The prefix counts itself: "0010ABCDEF" gives total 10, so 6 more bytes are read and
            // the returned string keeps the prefix. A non-digit prefix makes Convert.ToInt32
            // throw, which Main catches; a total below 4 reads nothing more.
            int total = Convert.ToInt32(latin1.GetString(longitud));
            byte[] resto = new byte[Math.Max(total - 4, 0)];
            int leidos = leeBytes(stream, resto);
            return latin1.GetString(longitud) + latin1.GetString(resto, 0, leidos);
        }

        /// <summary>
        /// Read may return fewer bytes than asked, so this loops until the buffer is full or Read
        /// returns 0 at end of stream. It returns the count actually read, which can be short.
        /// </summary>
        static int leeBytes(NetworkStream stream, byte[] buffer)
        {
            int pos = 0;
            while (pos < buffer.Length)
            {
                int n = stream.Read(buffer, pos, buffer.Length - pos);
                if (n <= 0)
                    break;
                pos += n;
            }
            return pos;
        }

        /// <summary>
        /// Atiende una petición y regresa la respuesta "|Respuesta=...|dcs_form=...|".
        /// </summary>
        internal static string atiende(string data)
        {
            // Each request gets fresh localFunctions and trnRequestValues objects, so nothing set
            // for one connection reaches the next.
            localFunctions funciones = new localFunctions(null);
            trnRequestValues requestValues = new trnRequestValues();
            funciones.procesaDatos(requestValues, data);
            funciones.getConfiguracion(requestValues);
            funciones.operativas(requestValues);
            string validacion = funciones.validar(requestValues);
            // Any validar result other than the exact string "Correcto" is sent back as the reply,
            // and ejecutaLlamada is not called.
            if (!validacion.Equals("Correcto"))
                return validacion;
            return funciones.ejecutaLlamada(requestValues);
        }
    }
}
