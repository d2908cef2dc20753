/*
 * Exercises the genFunctions helpers once from the console and returns 0 at the end. The card
 * number is the first argument, or a built-in test number when no argument is given. That same
 * card string feeds the masking, the Luhn checks, the MD5 hash and the stored setting. The key
 * made in the named container is read back from that container for decryption and deleted
 * afterwards. The settings and file steps both name ejemplo.xml in the startup folder.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace genFunctions.Example
{
    /// <summary>
    /// Calls the public jobs of genFunctions once each: card number check and masking, RSA
    /// encryption round trip and MD5, grouper, XML settings and file IO.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            string tarjeta = args.Length > 0 ? args[0] : "4111111111111111";

            creditCard cc = new creditCard();
            Console.WriteLine("Tarjeta " + cc.mask(tarjeta) + " Luhn: " + cc.PassesLuhnTest(tarjeta) + " / " + cc.isCreditCardNumberValid(tarjeta));

            encryption enc = new encryption();
            string contenedor = "genFunctionsExample";
            string llave = enc.GenKey_SaveInContainer(1024, contenedor);
            string cifrado = enc.EncryptString("Texto de prueba para cifrar en bloques", 1024, llave);
            Console.WriteLine("Descifrado: " + enc.DecryptString(cifrado, 1024, enc.GetKeyFromContainer(contenedor)));
            // Deletion comes after decryption because the decrypt call above fetches its key from
            // this container.
            enc.DeleteKeyFromContainer(contenedor);
            Console.WriteLine("MD5: " + enc.GetMd5Hash(tarjeta));

            grouper agrupador = new grouper();
            agrupador.group("VISA", 100.50m);
            agrupador.group("MC", 20m);
            agrupador.group("VISA", 9.50m);
            foreach (string grupo in agrupador.getGroups())
            {
                Console.WriteLine("Grupo " + grupo);
            }

            settings config = new settings { directory = Application.StartupPath, xmlFile = "ejemplo.xml" };
            config.Set("ultimaTarjeta", cc.mask(tarjeta));
            Console.WriteLine("Config moneda=" + config.Get("moneda") + " ultimaTarjeta=" + config.Get("ultimaTarjeta"));

            fileIO archivos = new fileIO();
            string ruta = Path.Combine(Application.StartupPath, "ejemplo.xml");
            Console.WriteLine("Archivo ." + archivos.getFileExtension(ruta) + ": " + archivos.open(ruta).Count + " lineas");
            return 0;
        }
    }
}
