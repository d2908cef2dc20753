/*
 * Reads and writes configuration values kept in an encrypted XML file. Each Get or Set decrypts
 * AppConfigEncryp.xml into a plain XML file under filesPath, reads or edits a child element of the
 * ConfigApp root, then encrypts the plain file back and deletes it. The key string is the CVLENDES
 * element of a separate, unencrypted ConfigCVL.xml, read through getXMLValueCVL on a fresh
 * settings instance. Its UTF-16 bytes serve as both the Rijndael key and the IV. The static
 * eventLog is shared by all instances and is used only when decryption hits an I/O error.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Security;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Diagnostics;

namespace IngenicoPCLPinPad.Pinpad
{
    public class settings
    {
        public string directory { get; set; }

        public string xmlFile { get; set; }
        /// <summary>
        /// Static and shared; DecryptFile writes to it only from its IOException handler, so it has
        /// to be assigned before such an error can be logged.
        /// </summary>
        public static EventLog eventLog;

        #region Métodos públicos

        public string Get(string key)
        {
            return getXMLValue(key);
        }

        public bool Set(string key, string valor)
        {
            return setXMLValue(key, valor);
        }
        #endregion
        #region Métodos internos

        /// <summary>
        /// Builds the path as the startup folder plus directory, e.g. directory "cfg" gives
        /// StartupPath\cfg. If that folder does not exist, it uses the folder of the executing
        /// assembly's CodeBase instead, with the "file:\" prefix stripped so the result is a plain
        /// local path.
        /// </summary>
        internal string filesPath
        {
            get
            {
                string path = string.Empty;
                path = Application.StartupPath + @"\" + directory;

                if (!Directory.Exists(path))
                {
                    path = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().CodeBase);
                    path = path.Replace(@"file:\", "");
                    return path;
                }

                return path;
            }
        }
        #endregion
        #region Métodos privados
        /// <summary>
        /// Defaults xmlFile to AppConfig.xml when it is null, so later Set calls on the same
        /// instance use that name too.
        /// </summary>
        private string getXMLValue(string campo)
        {
            string result = "";
            XmlDocument xml = new XmlDocument();
            string path = filesPath;

            if (xmlFile==null)
            {
                xmlFile = "AppConfig.xml";
            }

            // The plain file exists only between this decryption and the EncryptFile call below.
            DecryptFile(path + "\\" + "AppConfigEncryp.xml", path + "\\" + xmlFile);
            xml.Load(path + "\\" + xmlFile);

            if (xml.SelectSingleNode("ConfigApp/" + campo) != null)
            {
                result = xml.SelectSingleNode("ConfigApp/" + campo).InnerText;
            }
            else
            {
                // A missing field is appended as an empty element, then saved and reloaded, so the
                // first read of a new key returns an empty string and the key appears in the file
                // from then on.
                XmlNode nodo = xml.SelectSingleNode("ConfigApp");
                XmlElement ele = xml.CreateElement(campo);
                nodo.AppendChild(ele);
                xml.Save(path + "\\" + xmlFile);
                xml.Load(path + "\\" + xmlFile);
                nodo = xml.SelectSingleNode("ConfigApp/" + campo);
                result = nodo.InnerText;
            }
            EncryptFile(path + "\\" + xmlFile, path + "\\AppConfigEncryp.xml");
            return result;
        }

        /// <summary>
        /// Reads ConfigCVL.xml as plain XML under the properties root and creates the element empty
        /// when it is missing. Any exception shows a message box and returns an empty string, which
        /// makes EncryptFile and DecryptFile skip their work.
        /// </summary>
        public string getXMLValueCVL(string campo)
        {
            string result = "";
            XmlDocument xml = new XmlDocument();
            string path = filesPath;

            try
            {
                    xml.Load(path + "\\ConfigCVL.xml");

                    if (xml.SelectSingleNode("properties/" + campo) != null)
                    {
                        result = xml.SelectSingleNode("properties/" + campo).InnerText;
                    }
                    else
                    {
                        XmlNode nodo = xml.SelectSingleNode("properties");
                        XmlElement ele = xml.CreateElement(campo);
                        nodo.AppendChild(ele);
                        xml.Save(path + "\\ConfigCVL.xml");
                        xml.Load(path + "\\ConfigCVL.xml");
                        nodo = xml.SelectSingleNode("properties/"+campo);
                        result = nodo.InnerText;
                    }

                return result;
            }
            catch (Exception)
            {
                MessageBox.Show("Error al obtener dato del xml", "Error");
            }

            return result;

        }
        /// <summary>
        /// Encrypts inputFile into outputFile and then deletes inputFile.
        /// </summary>
        public static void EncryptFile(string inputFile, string outputFile)
        {
            try{
                settings setXML = new settings();
                string ENDES = setXML.getXMLValueCVL("CVLENDES");

                // With CVLENDES missing or empty, nothing is written and the plain input file
                // stays on disk. The key is the string's UTF-16 bytes, two per character, so 8
                // characters give a 16-byte key.
                if (String.IsNullOrEmpty(ENDES) == false)
                {
                    UnicodeEncoding UE = new UnicodeEncoding();
                    byte[] key = UE.GetBytes(ENDES);

                    // The input opens first: Create truncates an existing output file, so a
                    // missing input must fail before that. Each stream is closed on failure too.
                    using FileStream fsIn = new FileStream(inputFile, FileMode.Open);

                    using FileStream fsCrypt = new FileStream(outputFile, FileMode.Create);

                    RijndaelManaged RMCrypto = new RijndaelManaged();

                    using CryptoStream cs = new CryptoStream(fsCrypt, RMCrypto.CreateEncryptor(key, key), CryptoStreamMode.Write);

                    int data;
                    // Copies one byte at a time; the CryptoStream collects the bytes into blocks.
                    while ((data = fsIn.ReadByte()) != -1)
                        cs.WriteByte((byte)data);

                    fsIn.Close();
                    // Closing the CryptoStream writes the last, padded block, so the cipher file
                    // is complete before the plain input is deleted.
                    cs.Close();
                    fsCrypt.Close();
                    if (File.Exists(inputFile))
                    {
                        File.Delete(inputFile);
                    }
                }
            }

            catch
            {
                MessageBox.Show("Encryption failed!", "Error");
            }
        }

        /// <summary>
        /// Decrypts inputFile into outputFile with the same key as EncryptFile. A
        /// CryptographicException is rethrown after the output is removed. An IOException, such as
        /// a missing AppConfigEncryp.xml, is only logged, so callers go on with whatever plain file
        /// is on disk. Any other exception reaches the caller.
        /// </summary>
        public static void DecryptFile(string inputFile, string outputFile)
        {
            try
            {
                settings setXML = new settings();
                string ENDES = setXML.getXMLValueCVL("CVLENDES");

                // An empty key leaves outputFile untouched.
                if (String.IsNullOrEmpty(ENDES) == false)
                {
                    UnicodeEncoding UE = new UnicodeEncoding();
                    byte[] key = UE.GetBytes(ENDES);

                    using FileStream fsCrypt = new FileStream(inputFile, FileMode.Open);

                    RijndaelManaged RMCrypto = new RijndaelManaged();

                    using CryptoStream cs = new CryptoStream(fsCrypt, RMCrypto.CreateDecryptor(key, key), CryptoStreamMode.Read);

                    using FileStream fsOut = new FileStream(outputFile, FileMode.Create);

                    int data;
                    // Reading through the decrypting stream strips the padding, so the output has
                    // the original length.
                    while ((data = cs.ReadByte()) != -1)
                        fsOut.WriteByte((byte)data);

                    fsOut.Close();
                    cs.Close();
                    fsCrypt.Close();


                }

            }
            catch (CryptographicException)
            {
                // A wrong key or damaged file leaves a partial plain copy: it is deleted, so it is
                // neither read nor encrypted back over the good file.
                File.Delete(outputFile);
                throw;
            }
            catch (IOException)
            {
                
                eventLog.WriteEntry("Desencryption failed!", EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Returns false when any step throws, validation failures included. A null or empty valor
        /// leaves the file unchanged but still returns true.
        /// </summary>
        private bool setXMLValue(string campo, string valor)
        {
            bool result = true;
            string path = filesPath;

            try
            {
                // Decryption runs before validation, so it uses xmlFile exactly as it is set; a
                // failure there also returns false.
                DecryptFile(path + "\\" + "AppConfigEncryp.xml", path + "\\" + xmlFile);
                validateParameters();
                // Both comparisons are evaluated because of the non-short-circuit &, and either
                // one alone is enough to skip the write.
                if (valor != null & valor != "")
                {
                    XmlDocument xml = new XmlDocument();
                    xml.Load(path + "\\" + xmlFile);

                    if (xml.SelectSingleNode("ConfigApp/" + campo) != null)
                    {
                        xml.SelectSingleNode("ConfigApp/" + campo).InnerText = valor;
                    }
                    else
                    {
                        // As in getXMLValue, a missing element is created under ConfigApp before
                        // its text is set.
                        XmlNode nodo = xml.SelectSingleNode("ConfigApp");
                        XmlElement ele = xml.CreateElement(campo);
                        nodo.AppendChild(ele);
                        xml.Save(path + "\\" + xmlFile);
                        xml.Load(path + "\\" + xmlFile);
                        nodo = xml.SelectSingleNode("ConfigApp/" + campo);
                        nodo.InnerText = valor;
                    }

                    // Saves to the plain file, which EncryptFile then turns back into
                    // AppConfigEncryp.xml.
                    xml.Save(path + "\\" + xmlFile);
                }
            }
            catch
            {
                result = false;
            }
            // Encrypted once, on every path, after the try block: a second run would find the plain
            // file gone and truncate AppConfigEncryp.xml.
            EncryptFile(path + "\\" + xmlFile, path + "\\AppConfigEncryp.xml");

            return result;
        }

        /// <summary>
        /// Throws ArgumentException, naming the parameter, when directory or xmlFile is empty or
        /// cannot be found; setXMLValue turns any of these into a false result.
        /// </summary>
        private void validateParameters()
        {
            if (directory != string.Empty)
            {
                // filesPath already falls back to the assembly folder when the startup subfolder
                // is missing, so this check tests that resolved folder.
                if (!Directory.Exists(this.filesPath))
                {
                    throw new ArgumentException("El directorio no existe.", "directory");
                }
            }
            else
            {
                throw new ArgumentException("El parametro no puede estar vacío.", "directory");
            }

            if (xmlFile != string.Empty)
            {
                // Looks for the decrypted plain file, which DecryptFile has just written when the
                // key is set.
                if (!File.Exists(this.filesPath + @"\" + xmlFile))
                {
                    throw new ArgumentException("El archivo de configuración no existe.", "xmlFile");
                }
            }
            else
            {
                throw new ArgumentException("El parametro no puede estar vacío.", "xmlFile");
            }
        }
        #endregion
    }
}
