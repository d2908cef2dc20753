using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Reflection;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Diagnostics;

namespace Pinpad
{
    /// <summary>
    /// Reads and writes the settings kept encrypted in AppConfigEncryp.xml. Each access first
    /// decrypts that file to the plain file named by xmlFile. It then works on that copy and
    /// encrypts it back, which deletes the plain copy. The key is the CVLENDES value from the plain
    /// ConfigCVL.xml in the same folder.
    /// </summary>
    public class settings
    {
        /// <summary>
        /// Se obtiene o establece el directorio donde se encuentra el archivo de configuración.
        /// </summary>
        public string directory { get; set; }
        /// <summary>
        /// Se obtiene o establece el nombre (ruta) del archivo de configuración.
        /// </summary>
        public string xmlFile { get; set; }

        /// <summary>
        /// Shared by all instances. EncryptFile replaces it on every call, while DecryptFile only
        /// creates it when it is still null.
        /// </summary>
        public static EventLog eventLog;

        /// <summary>
        /// Método no estático que permite obtener un valor determinado de configuración del archivo XML.
        /// </summary>
        /// <param name="key">Nodo del XML donde se desea obtener el valor.</param>
        /// <returns>Retorna el texto correspondiente al valor contenido en el archivo XML.</returns>
        public string Get(string key)
        {
            return getXMLValue(key);
        }

        /// <summary>
        /// Método no estático que permite establecer un valor determinado de configuración en el archivo XML.  Los valores que recibe retorna como respuesta el valor asignado si no existe error.
        /// </summary>
        /// <param name="key">Nodo del XML donde se desea obtener el valor.</param>
        /// <param name="valor">Valor que se desea establecer o sobre escribir al key del archivo XML.</param>
        /// <returns>Retorna el valor texto establecido.</returns>
        public Boolean Set(string key, string valor)
        {
            return setXMLValue(key, valor);
        }


        /// <summary>
        /// Propiedad de lectura que devuelve la ruta de la aplicación junto con el directorio donde se encuentra.
        /// </summary>
        internal string filesPath
        {
            get
            {
                string fPath = string.Empty;
                // The path is relative to the executable's folder, so directory is a subfolder
                // name. A null or empty directory gives the startup folder itself with a trailing
                // separator, and the doubled separator in the paths built from it still resolves
                // on Windows.
                fPath = Application.StartupPath + @"\" + directory;
                if (!System.IO.Directory.Exists(fPath))
                {
                    fPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().CodeBase);
                    fPath = fPath.Replace("file:\\", "");
                    return fPath;
                }
                else
                {
                    return fPath;
                }
            }
        }

        /// <summary>
        /// Método no estático que permite obtener un valor determinado de configuración del archivo XML que se le especifique.
        /// </summary>
        /// <param name="campo">Nodo del XML donde se desea obtener el valor.</param>
        /// <returns>Retorna el texto correspondiente al valor contenido en el archivo XML.</returns>
        private string getXMLValue(string campo)
        {
            string result = "";
            XmlDocument xmlDoc = new XmlDocument();
            string fpath = filesPath;
            if (this.xmlFile == null)
            {
                // Default plain file name, used only on reads; setXMLValue does not apply it.
                this.xmlFile = "AppConfig.xml";
            }
           
            // Overwrites any earlier plain copy. The plain file exists only between this step and
            // the EncryptFile call below.
            DecryptFile(fpath + @"\AppConfigEncryp.xml", fpath + @"\" + this.xmlFile);
            xmlDoc.Load(fpath + @"\" + this.xmlFile);
            
            if (xmlDoc.SelectSingleNode("ConfigApp/" + campo) != null)
            {
                result = xmlDoc.SelectSingleNode("ConfigApp/" + campo).InnerText;
            }
            else
            {
                // A missing key is added as an empty child of the ConfigApp root and saved, so an
                // unknown key reads as "" and stays in the file afterwards. The root must be
                // ConfigApp, and campo must be a valid XML element name or CreateElement throws.
                XmlNode node = xmlDoc.SelectSingleNode("ConfigApp");
                XmlElement element1 = xmlDoc.CreateElement(campo);             
                node.AppendChild(element1);
                xmlDoc.Save(fpath + @"\" + this.xmlFile);               
                xmlDoc.Load(fpath + @"\" + this.xmlFile);             
                node = xmlDoc.SelectSingleNode("ConfigApp/" + campo);
                result = node.InnerText;
            }
            // EncryptFile also deletes the plain file.
            EncryptFile(fpath + @"\" + this.xmlFile, fpath + @"\AppConfigEncryp.xml");
            return result;
        }

        /// <summary>
        /// Reads a value from the unencrypted ConfigCVL.xml, whose root is properties, and adds a
        /// missing key as an empty element. Any failure, including a missing file, shows a message
        /// box and returns "", so callers see the same result as for an empty value.
        /// </summary>
        public string getXMLValueCVL(string campo)
        {
            string result = "";
            XmlDocument xmlDoc = new XmlDocument();
            string fpath = filesPath;
            try
            {
                xmlDoc.Load(fpath + @"\" + "ConfigCVL.xml");
                if (xmlDoc.SelectSingleNode("properties/" + campo) != null)
                {
                    result = xmlDoc.SelectSingleNode("properties/" + campo).InnerText;                        
                }
                else {
                    XmlNode node = xmlDoc.SelectSingleNode("properties");
                    XmlElement element1 = xmlDoc.CreateElement(campo);
                    node.AppendChild(element1);
                    xmlDoc.Save(fpath + @"\" + "ConfigCVL.xml");
                    xmlDoc.Load(fpath + @"\" + "ConfigCVL.xml");
                    node = xmlDoc.SelectSingleNode("properties/" + campo);
                    result = node.InnerText;
                }
                return result;
            }
            catch (Exception e)
            {
                MessageBox.Show("Error al obtener dato del xml", "Error");
            }
            return result;

        }       

        /// <summary>
        /// Encrypts inputFile into outputFile with Rijndael, then deletes inputFile. The CVLENDES
        /// value is used as both key and IV. Failures go to the Application event log under the
        /// source caltaZoService and are not rethrown.
        /// </summary>
        public static void EncryptFile(string inputFile, string outputFile)
        {           

            {              
                FileStream fsOutput = null;
                RijndaelManaged RMCrypto = null;
                CryptoStream cs = null ;
                FileStream fsInput = null ;                
                eventLog = new System.Diagnostics.EventLog();
                // Creating an event source needs administrative rights; a failure there is ignored
                // so the encryption still runs.
                try
                {
                    if (!System.Diagnostics.EventLog.SourceExists("caltaZoService"))
                    {
                        System.Diagnostics.EventLog.CreateEventSource("caltaZoService",
                            "Application");
                    }
                }
                catch (Exception) { }
                eventLog.Source = "caltaZoService";
                try
                {                   
                    settings cv1 = new settings();
                    string key = cv1.getXMLValueCVL("CVLENDES");
                    if (!String.IsNullOrEmpty(key))
                    {
                        // UTF-16 gives two bytes per character, so an 8-character key becomes 16
                        // bytes. The key must be 16, 24 or 32 bytes and the IV must match the
                        // 16-byte default block. Only an 8-character key passes both checks; other
                        // lengths throw and end in the catch below.
                        byte[] pass = new UnicodeEncoding().GetBytes(key );
                        // The input opens first: Create truncates an existing output file, so a
                        // missing input must fail before that.
                        fsInput = new FileStream(inputFile, FileMode.Open);
                        fsOutput = new FileStream(outputFile, FileMode.Create);
                        RMCrypto = new RijndaelManaged();
                        cs = new CryptoStream(fsOutput, RMCrypto.CreateEncryptor(pass, pass), CryptoStreamMode.Write);
                        int data;
                        while ((data = fsInput.ReadByte()) != -1)
                        {
                            cs.WriteByte((byte)data);
                        }
                        if (fsInput != null)
                        {
                            fsInput.Close();
                        }
                        // The CryptoStream must close before fsOutput: closing it writes the final
                        // padded block and then closes fsOutput too.
                        if (cs != null)
                        {
                            cs.Close();
                        }
                        if (fsOutput != null)
                        {
                            fsOutput.Close();
                        }
                        if (RMCrypto != null)
                        {
                            RMCrypto.Clear();
                        }
                        if (File.Exists(inputFile))
                        {
                            File.Delete(inputFile);
                        }
                    }
                    else {
                        eventLog.WriteEntry("Error de contraseña del archivo de configuracion", EventLogEntryType.Error);
                    }
                }           
                catch (IOException ex)
                {
                    eventLog.WriteEntry("Encryption failed!", EventLogEntryType.Error);                   
                }
                catch (Exception ex)
                {
                    eventLog.WriteEntry("Encryption failed!", EventLogEntryType.Error);
                }

                finally
                {
                    // On the success path these objects are already closed, and closing a closed
                    // stream does nothing.
                    if (fsOutput != null)
                    {
                        try
                        {
                            fsOutput.Close();
                        }
                        catch (IOException ex)
                        {
                            eventLog.WriteEntry("Desencryption failed!", EventLogEntryType.Error);
                        }
                    }
                    if (RMCrypto != null)
                    {
                        try
                        {
                            RMCrypto.Clear();
                        }
                        catch (Exception ex)
                        {
                            eventLog.WriteEntry("Desencryption failed!", EventLogEntryType.Error);
                        }
                    }
                    if (cs != null)
                    {
                        try
                        {
                            cs.Dispose();
                        }
                        catch (Exception ex)
                        {
                            eventLog.WriteEntry("Desencryption failed!", EventLogEntryType.Error);
                        }
                    }
                    if (fsInput != null)
                    {
                        try
                        {
                            fsInput.Dispose();
                        }
                        catch (IOException ex)
                        {
                            eventLog.WriteEntry("Desencryption failed!", EventLogEntryType.Error);
                        }
                    }
                    // Runs on every path, so inputFile is deleted even when the key was empty or
                    // encryption failed.
                    if (File.Exists(inputFile))
                    {
                        File.Delete(inputFile);
                    } 

                }
            }
          

        }

        /// <summary>
        /// Reverses EncryptFile with the same key and IV and leaves inputFile in place. A wrong key
        /// or damaged file usually surfaces as a CryptographicException on the last block, which is
        /// logged; the partial plain file is then deleted, so it is neither read nor encrypted back.
        /// </summary>
        public static void DecryptFile(string inputFile, string outputFile)
        {
            {
                FileStream fsInput = null;
                RijndaelManaged RMCrypto = null;
                CryptoStream cs = null; ;               
                FileStream fsOutput = null;
                if (eventLog == null)
                {
                    eventLog = new System.Diagnostics.EventLog();
                    try
                    {
                        if (!System.Diagnostics.EventLog.SourceExists("caltaZoService"))
                        {
                            System.Diagnostics.EventLog.CreateEventSource("caltaZoService",
                                "Application");
                        }
                    }
                    catch (Exception) { }
                    eventLog.Source = "caltaZoService";
                }

                try
                {
                    settings cv = new settings();
                    string key = cv.getXMLValueCVL("CVLENDES");
                    if (!String.IsNullOrEmpty(key))
                    {
                        byte[] pass = new UnicodeEncoding().GetBytes(key);
                        fsInput = new FileStream(inputFile, FileMode.Open);
                        RMCrypto = new RijndaelManaged();
                        cs = new CryptoStream(fsInput, RMCrypto.CreateDecryptor(pass, pass), CryptoStreamMode.Read);
                        // Create empties an existing plain file before reading starts; the catch
                        // blocks delete it again when decryption fails.
                        fsOutput = new FileStream(outputFile, FileMode.Create);
                        int data;
                        while ((data = cs.ReadByte()) != -1)
                        {
                            fsOutput.WriteByte((byte)data);
                        }
                    }
                    else 
                    {
                        eventLog.WriteEntry("Error de contraseña del archivo de configuracion", EventLogEntryType.Error);
                    }

                    if (fsOutput != null)
                    {
                        fsOutput.Close();
                    }
                    if (cs != null)
                    {
                        cs.Close();
                    }
                    if (fsInput != null)
                    {
                        fsInput.Close();
                    }
                    if (RMCrypto != null)
                    {
                        RMCrypto.Clear();

                    }
                        
                }
                catch (IOException a)
                {
                    if (fsOutput != null)
                    {
                        fsOutput.Close();
                        File.Delete(outputFile);
                    }
                    eventLog.WriteEntry("Desencryption failed!", EventLogEntryType.Error);
                }
                catch (Exception b)
                {
                    if (fsOutput != null)
                    {
                        fsOutput.Close();
                        File.Delete(outputFile);
                    }
                    eventLog.WriteEntry("Desencryption failed!", EventLogEntryType.Error);
                }

                
                finally
                {
                    if (fsInput != null)
                    {
                        try
                        {
                            fsInput.Close();
                        }
                        catch (IOException d)
                        {
                            eventLog.WriteEntry("Desencryption failed!", EventLogEntryType.Error);
                        }
                    }
                    if (RMCrypto != null)
                    {
                        try
                        {
                            RMCrypto.Clear();
                        }
                        catch (Exception d)
                        {
                            eventLog.WriteEntry("Desencryption failed!", EventLogEntryType.Error);
                        }
                    }
                    if (cs != null)
                    {
                        try
                        {
                            cs.Dispose();
                        }
                        catch (Exception d)
                        {
                            eventLog.WriteEntry("Desencryption failed!", EventLogEntryType.Error);
                        }
                    }
                    if (fsOutput != null)
                    {
                        try
                        {
                            fsOutput.Dispose();
                        }
						catch (IOException e)
						{
							eventLog.WriteEntry("Desencryption failed!", EventLogEntryType.Error);
                        }

					}
                }
            }
        }



        
        /// <summary>
        /// Writes one setting by decrypting, editing the plain copy, saving and encrypting. Returns
        /// false when validateParameters rejects the folder or file, or anything else in the try
        /// throws. A null or empty valor changes nothing and returns true. A null xmlFile fails
        /// validation and gives false.
        /// </summary>
        private Boolean setXMLValue(string campo, string valor)
        {
			bool result = true;
			string fpath = filesPath;          
            // Runs before the try so that the plain file exists when validateParameters checks for
            // it.
            DecryptFile(fpath + @"\" + "AppConfigEncryp.xml", fpath + @"\" + this.xmlFile);
            try
			{
                validateParameters();
                if (valor != null & valor != "") 
					{
                         XmlDocument xmlDoc = new XmlDocument();
						xmlDoc.Load(fpath + @"\" + this.xmlFile);					
						if (xmlDoc.SelectSingleNode("ConfigApp/" + campo) != null)
						{
							xmlDoc.SelectSingleNode("ConfigApp/" + campo).InnerText = valor;
						}
						else
						{
							XmlNode node = xmlDoc.SelectSingleNode("ConfigApp");
							XmlElement element1 = xmlDoc.CreateElement(campo);
							node.AppendChild(element1);
							xmlDoc.Save(fpath + @"\" + this.xmlFile);
							xmlDoc.Load(fpath + @"\" + this.xmlFile);
							node = xmlDoc.SelectSingleNode("ConfigApp/" + campo);
							node.InnerText = valor;
						}
						xmlDoc.Save(fpath + @"\" + this.xmlFile);
                }
			}
			catch
			{
                result = false;
			}
            // Encrypted once, on every path: a second run would find the plain file gone and
            // truncate AppConfigEncryp.xml.
            EncryptFile(fpath + @"\" + this.xmlFile, fpath + @"\AppConfigEncryp.xml");
            return result;
            
        }

        /// <summary>
        /// Método no estático que valida si las configuraciones de la clase son correctas.
        /// </summary>
        /// <exception cref="System.ArgumentException">
        /// Si el directorio o el archivo de configuración están vacíos o no existen.
        /// </exception>
        private void validateParameters()
        {
            // Only an empty string is rejected, so a null directory passes. filesPath also falls
            // back to the assembly folder, so this check fails only when that folder is missing
            // too.
            if (this.directory != string.Empty)
            {
                if (!System.IO.Directory.Exists(this.filesPath))
                {
                    throw new System.ArgumentException("El directorio no existe.", "directory");
                }
            }
            else
            {
                throw new System.ArgumentException("El parametro no puede estar vacío.", "directory");
            }
            if (this.xmlFile != string.Empty)
            {
                // Checks the plain copy, which exists only between DecryptFile and EncryptFile in
                // setXMLValue.
                if (!System.IO.File.Exists(this.filesPath + @"\" + this.xmlFile))
                {
                    throw new System.ArgumentException("El archivo de configuración no existe.", "xmlFile");
                }
            }
            else
            {
                throw new System.ArgumentException("El parametro no puede estar vacío.", "xmlFile");
            }
        }
    }
}
