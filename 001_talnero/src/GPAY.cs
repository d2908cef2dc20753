/*
 * Keeps a table of up to 256 name/value text pairs, writes it as a "|name=value|" message with a
 * four-digit length prefix, sends it over TCP and parses the reply back into the same table.
 * Connection settings go in through SetAttribute, then TCP_Open connects, and Execute needs that
 * open connection. Execute also adds a terminal id read from an encrypted XML file. That file is
 * decrypted to a plain copy, one node is read, and the copy is encrypted again. The key comes from
 * ConfigCVL.xml in the application folder. Status is mostly reported as integer codes rather than
 * exceptions.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Diagnostics;

namespace talnero
{
    /// <summary>
    /// Field and Value are parallel arrays kept packed from index 0. _encode stops at the first
    /// empty slot, so gaps would hide the entries after them.
    /// </summary>
    public class GPAY
    {
        /// <summary>
        /// Shared by every instance and by both file methods. EncryptFile replaces it on each call,
        /// while DecryptFile creates it only when it is still null.
        /// </summary>
        public static EventLog eventLog;
        /// <summary>
        /// Caps the table: once all 256 name slots are taken, _newField returns -1 and the Set
        /// methods return -1.
        /// </summary>
        const int MAX_FIELDS = 256;

        /// <summary>
        /// The numeric codes stored in _GPAY_Type; GetAttribute and SetAttribute translate them to
        /// and from the texts "SYNC" and "ASYNC".
        /// </summary>
        const int _SYNC = 0;
        const int _ASYNC = 1;
        string _GPAY_Host = null;
        int _GPAY_Port = 0;
        int _GPAY_Type = 0;
        /// <summary>
        /// Applied as TcpClient.ReceiveTimeout, which is in milliseconds, and only when greater
        /// than zero; zero leaves the default blocking read.
        /// </summary>
        int _GPAY_TimeOut = 0;

        TcpClient _tcpclient = null;
        bool _isConnected = false;
        /// <summary>
        /// A name at Field[i] owns Value[i]. _newField fills only the name, so a slot can hold a
        /// name with a null value until a Set method writes it.
        /// </summary>
        string[] Field = new string[MAX_FIELDS];
        string[] Value = new string[MAX_FIELDS];

       
        /// <summary>
        /// Scans all 256 slots with a case-sensitive, culture-aware comparison. Empty slots never
        /// match a non-null name, and -1 means not found.
        /// </summary>
        int _findField(string f)
        {
            for (int i = 0; i < MAX_FIELDS; i++)
                if (string.Compare(Field[i], f, false) == 0)
                    return i;
            return -1;
        }

        /// <summary>
        /// Shifts every later pair one slot left so the table stays packed, then clears the last
        /// slot. For example a,b,c with b deleted becomes a,c,null, and the old index of b is
        /// returned.
        /// </summary>
        int _deleteField(string f)
        {
            int index = -1;
            int i = 0;

            if ((index = _findField(f)) > -1)
            {
                i = index;
                while (i < MAX_FIELDS - 1)
                {
                    Field[i] = Field[i + 1];
                    Value[i] = Value[i + 1];
                    i++;
                }
                Field[i] = null;
                Value[i] = null;
            }
            return index;
        }

        /// <summary>
        /// The default framing puts the separator at both ends, so pairs x=1 and y=2 become
        /// "|x=1|y=2|", and an empty table gives "|".
        /// </summary>
        string _encode()
        {
            return _encode("|", "=", true, true);
        }

        /// <summary>
        /// Builds the text pair by pair until the first slot whose name or value is null. With
        /// sepEnd false the final sepName is cut off, giving "x=1|y=2" when sepBegin is also false.
        /// </summary>
        string _encode(string sepName, string sepField, bool sepBegin, bool sepEnd)
        {
            string mensagem = null;
            int i = 0;

            if (sepBegin)
                mensagem = string.Copy(sepName);
            else
                mensagem = string.Copy("");

            while (i < MAX_FIELDS)
            {
                if (Field[i] == null || Value[i] == null)
                    break;

		      mensagem += Field[i].ToString();
		      mensagem += sepField;
                mensagem += Value[i].ToString();
                mensagem += sepName;
                i++;
            }
		      
            if (! sepEnd)
                mensagem = mensagem.Substring(0, mensagem.Length - sepName.Length);

            return mensagem;
        }

        /// <summary>
        /// Uses the same separators as the default _encode, so an encoded table decodes back to the
        /// same pairs.
        /// </summary>
        int _decode(string source)
        {
            return _decode(source, "|", "=", true, true);
        }
        
        /// <summary>
        /// Splits on sepName and then on the first sepField of each piece, so a value may itself
        /// contain "=". Pieces without sepField are skipped and not counted. Pairs are stored
        /// through SetString, which overwrites existing names and appends new ones without clearing
        /// the table. For example "|rc=00|msg=OK|" sets rc to "00" and msg to "OK" and returns 2.
        /// </summary>
        int _decode(string source, string sepName, string sepField, bool sepBegin, bool sepEnd)
        {
            string campo = null;
            string valor = null;
            int index;
            int sepNameLength = sepName.Length;
            int sepFieldLength = sepField.Length;
            int fields = 0;

            // Trimming first lets a reply with surrounding whitespace or line endings still match
            // the leading and trailing separator checks.
            source = string.Copy(source.Trim());

            if (sepBegin && (source.IndexOf(sepName) == 0))
                source = string.Copy(source.Substring(sepNameLength));

            // Only a separator that ends the text exactly is removed, and only one, so the split
            // loop does not see an empty final piece.
            if (sepEnd && ((index = source.LastIndexOf(sepName)) != -1) && (index == source.Length - sepNameLength))
                source = string.Copy(source.Substring(0, index));

            while (source.Length > 0)
            {
                index = source.IndexOf(sepName);

                if (index == -1)
                {
                    campo = source;
                    source = "";
                }
                else
                {
                    campo = string.Copy(source.Substring(0, index));
                    source = string.Copy(source.Substring(index + sepNameLength));
                }

                index = campo.IndexOf(sepField);
                if (index != -1)
                {
                    valor = campo.Substring(index + sepFieldLength);
                    campo = campo.Substring(0, index);
                    SetString(campo, valor);
                    fields++;
                }
            }
            return fields;
        }

        /// <summary>
        /// Claims the first free name slot. The value stays null until the caller sets it, and -1
        /// is returned when all slots are used.
        /// </summary>
        int _newField(string f)
        {
            for (int i = 0; i < MAX_FIELDS; i++)
                if (Field[i] == null)
                {
                    Field[i] = string.Copy(f);
                    return i;
                }
            return -1;
        }

        /// <summary>
        /// Receives the raw reply text of the last Execute call, or "" when nothing was received.
        /// </summary>
        private string tipOperation = "";

        /// <summary>
        /// Both arrays start as null already; the loop resets them explicitly.
        /// </summary>
        public GPAY()
        {
            for (int i = 0; i < MAX_FIELDS; i++)
            {
                Field[i] = null;
                Value[i] = null;
            }
        }

        ~GPAY()
        {
        }

        /// <summary>
        /// Clears every pair. Because _decode merges reply pairs into the table, calling this
        /// between transactions keeps old fields from being sent again.
        /// </summary>
        public void ClearFields()
        {
            for (int i = 0; i < MAX_FIELDS; i++)
            {
                if (Field[i] != null)
                {
                    Field[i] = null;
                    Value[i] = null;
                }
            }
        }

        /// <summary>
        /// Resets only the stored settings; an already open TcpClient stays connected.
        /// </summary>
        public void ClearAttributes()
        {
            _GPAY_Host = null;
            _GPAY_Port = 0;
            _GPAY_Type = 0;
            _GPAY_TimeOut = 0;
        }

        
        /// <summary>
        /// Uses the Windows Forms startup folder when it exists, else the folder of the assembly
        /// CodeBase. CodeBase is a URI, and Path.GetDirectoryName turns it into text starting with
        /// "file:\", which the Replace strips.
        /// </summary>
        internal static String filesPath
        {

            get
            {
                string path= string.Empty;
                   
                    path = System.Windows.Forms.Application.StartupPath;
                    if (!System.IO.Directory.Exists(path))
                    {

                        path = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().CodeBase);
                    }
                        

                    path = path.Replace(@"file:\", "");
                return path;
            }
        }

        public string TipOperation 
        { 
            get { return tipOperation; } 
            set { tipOperation = value; } 
        }

        /// <summary>
        /// Names are matched exactly and case-sensitively; any other name returns null.
        /// </summary>
        public string GetAttribute(string variable)
        {
            if (variable.Equals("HOST"))
                return _GPAY_Host;
            else if (variable.Equals("PORT"))
                return _GPAY_Port.ToString();
            else if (variable.Equals("TIMEOUT"))
                return (Convert.ToString(_GPAY_TimeOut));
            else if (variable.Equals("TYPE"))
            {
                if (_GPAY_Type == _SYNC)
                    return "SYNC";
                if (_GPAY_Type == _ASYNC)
                    return "ASYNC";
            }
            return null;
        }

        /// <summary>
        /// Returns 0 when the setting is accepted, and -1 for an unknown name or a TYPE other than
        /// "SYNC" or "ASYNC". Non-numeric PORT or TIMEOUT text throws from Convert.ToInt32.
        /// </summary>
        public int SetAttribute(string variable, string valor)
        {
            if (variable.Equals("HOST"))
            {
                _GPAY_Host = string.Copy(valor);
                return 0;
            }
            else if (variable.Equals("PORT"))
            {
                _GPAY_Port = Convert.ToInt32(valor);
                return 0;
            }
            else if (variable.Equals("TIMEOUT"))
            {
                _GPAY_TimeOut = Convert.ToInt32(valor);
                return 0;
            }
            else if (variable.Equals("TYPE"))
            {
                if (valor.Equals("SYNC"))
                {
                    _GPAY_Type = _SYNC;
                    return 0;
                }
                else if (valor.Equals("ASYNC"))
                {
                    _GPAY_Type = _ASYNC;
                    return 0;
                }
            }
            return -1;
        }

        /// <summary>
        /// Only PORT and TIMEOUT take numbers here; HOST and TYPE return -1 from this overload.
        /// </summary>
        public int SetAttribute(string variable, int valor)
        {
            if (variable.Equals("PORT"))
            {
                _GPAY_Port = valor;
                return 0;
            }
            else if (variable.Equals("TIMEOUT"))
            {
                _GPAY_TimeOut = valor;
                return 0;
            }
            return -1;
        }

        public bool isConnected()
        {
            return _isConnected;
        }

        /// <summary>
        /// Connect blocks until it succeeds or throws. Any exception, such as an unset host or a
        /// refused connection, leaves the instance disconnected and returns -1.
        /// </summary>
        public int TCP_Open()
        {
            int result = -1;
            try
            {
                _tcpclient = new TcpClient();
                if (_GPAY_TimeOut > 0)
                    _tcpclient.ReceiveTimeout = _GPAY_TimeOut;
                _tcpclient.Connect(_GPAY_Host, _GPAY_Port);
                _isConnected = true;
                result = 0;
            }
            catch
            {
                _isConnected = false;
                result = -1;
            }
            return result;
        }


        /// <summary>
        /// Decrypts the config to a plain file, loads it and reads ConfigApp/&lt;campo&gt;, then
        /// encrypts the plain file again. EncryptFile deletes its input, so the plain copy is
        /// removed at the end.
        /// </summary>
        static string getXMLValue(string campo)
        {
         
            XmlDocument xDoc = new XmlDocument();
            xDoc.XmlResolver = null;
            string executionFolder= Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\caltaZo";
            // Sin ensamblado de entrada (COM, hosts de pruebas) se usa la carpeta de inicio.
            executionFolder = Assembly.GetEntryAssembly() != null ? Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) : filesPath;
            string xmlValue;
            // Must run before Load because only the encrypted file is kept between calls.
            DecryptFile(executionFolder + "\\AppConfigEncryp.xml", executionFolder + "\\AppConfig.xml");
            xDoc.Load(executionFolder + "\\AppConfig.xml");
            // Reads the node from memory, so the file can be encrypted again right after.
            xmlValue = xDoc.SelectSingleNode("ConfigApp/" + campo).InnerText;
            EncryptFile(executionFolder + "\\AppConfig.xml", executionFolder + "\\AppConfigEncryp.xml");
            return xmlValue;

        }

        /// <summary>
        /// Reads properties/&lt;campo&gt; from ConfigCVL.xml. When the node is missing, an empty
        /// element is added and saved, so the value is "" now and the node exists on later calls.
        /// Any error shows a message box and returns "".
        /// </summary>
        public string getXMLValueCVL(string campo)
        {
            string value = "";
            XmlDocument XmlDoc = new XmlDocument();
            XmlDoc.XmlResolver = null;
            string gpayPath = filesPath;
            try
            {
                XmlDoc.Load(gpayPath + "\\ConfigCVL.xml");
                if (XmlDoc.SelectSingleNode("properties/" + campo) != null)
                {
                    value = XmlDoc.SelectSingleNode("properties/" + campo).InnerText;
                }
                else
                {
                    XmlNode nodo = XmlDoc.SelectSingleNode("properties");
                    XmlElement elemento = XmlDoc.CreateElement(campo);
                    nodo.AppendChild(elemento);
                    XmlDoc.Save(gpayPath + "\\ConfigCVL.xml");
         
                    XmlDoc.Load(gpayPath + "\\ConfigCVL.xml");
                    nodo = XmlDoc.SelectSingleNode("properties/" + campo);
                    value=nodo.InnerText;
                   
                    
                }
                return value;
            }
            
            catch (System.Exception)
            {
                 System.Windows.Forms.MessageBox.Show("Error al obtener dato del xml", "Error");
            }
            return value;
        }

        /// <summary>
        /// Sends the table and replaces it with the merged reply. It returns 0 on success, -1 when
        /// not connected, -2 when the send fails, -3 when the peer closes before the header, -4 on
        /// a read error or timeout, and -5 when the reply holds no pairs. Error paths call
        /// TCP_Close, so the caller must TCP_Open again.
        /// </summary>
        public int Execute()
        {
            int i = 0;
            string message = "";
            string data = "";
            Stream tcpstream = null;
            int result = -1;  

            if (_isConnected)
            {
                bool flagDeal = true;
                message = string.Copy(_encode());
                // The terminal id is appended after the table, so it is sent even when the table
                // already holds other fields.
                message += "trn_orig_ter_id=" + getXMLValue("ter_id") + "|";
                // The prefix counts its own four digits: body "|a=1|trn_orig_ter_id=7|" is 23
                // characters, so the message starts with "0027".
                message = (message.Length + 4).ToString("D4") + message;
                try
                {
                    tcpstream = _tcpclient.GetStream();
                    ASCIIEncoding ascii = new ASCIIEncoding();
                    // ASCII encoding gives one byte per character, so the character count in the
                    // prefix equals the byte count sent.
                    byte[] outStream = ascii.GetBytes(message);
                    tcpstream.Write(outStream, 0, outStream.Length);
                }
                catch
                {
                    flagDeal = false;
                    result = -2;
                    TCP_Close();
                }


                if (flagDeal)
                {
                    bool flagReceived = true;
                    // The payload is read into this buffer from index 0, overwriting the four
                    // header bytes, so byteBuffer[0..k) is the reply body.
                    byte[] byteBuffer = new byte[9999];
                    int k = 0;
                    try
                    {
                        int byteRead = tcpstream.Read(byteBuffer, 0, 4);
                        if (byteRead == 0)
                        {
                            result = -3;
                            TCP_Close();
                        }
                        else
                        {
                            // Turns the four ASCII digits into a number and removes the header
                            // length, so "0027" means 23 payload bytes.
                            k = (byteBuffer[0] - 0x30) * 1000 + (byteBuffer[1] - 0x30) * 100 + (byteBuffer[2] - 0x30) * 10 + (byteBuffer[3] - 0x30) - 4;
                            int pos = 0;
                            // Read may return fewer bytes than asked, so the loop keeps reading at
                            // pos until k bytes arrive or the stream ends.
                            while ((byteRead != 0) && (pos < k))
                            {
                                byteRead = tcpstream.Read(byteBuffer, pos, k - pos);
                                if (byteRead > 0)
                                    pos += byteRead;
                                else if (byteRead == 0)
                                    break;
                            }
                        }
                    }
                    catch
                    {
                        flagReceived = false;
                        result = -4;
                        TCP_Close();
                    }
                        
                    

                    if (flagReceived)
                    {
                        data = "";
                        for (i = 0; i < k; i++)
                        {
                           
                            // Each byte becomes the char with the same code, so byte values map
                            // one to one onto characters.
                            data += Convert.ToChar(byteBuffer[i]);
                           
                        }
                        // Merges the reply into the same table as the request. Reply names
                        // overwrite request names, and request-only fields stay.
                        if (_decode(data) > 0)
                        {
                            result = 0;
                        }
                        else
                        {
                            result = -5;
                        }
                    }
                }
                else
                    result = -1;


            }
            // Runs on every path, so a failed call leaves TipOperation as "" or as whatever reply
            // text was already built.
            TipOperation = data;
            
            return result;
        }

        /// <summary>
        /// Returns -6 when not connected or when Close throws. On success it returns 0 and clears
        /// the flag.
        /// </summary>
        public int TCP_Close()
        {
            int result = -6;
            if (_isConnected)
            {
                try
                {
                    _tcpclient.Close();
                    result = 0;
                    _isConnected = false;
                }
                catch
                {
                    result = -6;
                }
            }
            return result;
        }

     

        /// <summary>
        /// A missing name gives 0.0. The text is parsed with the current culture, matching how
        /// SetFloat wrote it, and non-numeric text throws.
        /// </summary>
        public double GetFloat(string variable)
        {
            int index = -1;

            if ((index = _findField(variable)) > -1)
                return Convert.ToDouble(Value[index]);
            return 0.0;
        }

        /// <summary>
        /// A missing name gives 0; a value that is not an integer throws from Convert.ToInt32.
        /// </summary>
        public int GetInteger(string variable)
        {
            int index = -1;

            if ((index = _findField(variable)) > -1)
                return Convert.ToInt32(Value[index]);
            return 0;
        }

        /// <summary>
        /// Returns a copy so callers cannot change the stored value; null means the name is absent.
        /// </summary>
        public string GetString(string variable)
        {
            int index = -1;
            if ((index = _findField(variable)) > -1)
                return string.Copy(Value[index]);
            return null;
        }

        /// <summary>
        /// Updates the existing slot or claims a new one. Only a full table returns -1.
        /// </summary>
        public int SetFloat(string variable, double valor)
        {
            int index = -1;

            if ((index = _findField(variable)) == -1)
                index = _newField(variable);

            if (index > -1)
            {
                Value[index] = Convert.ToString(valor);
                return 0;
            }
            return -1;
        }

        public int SetInteger(string variable, int valor)
        {
            int index = -1;

            if ((index = _findField(variable)) == -1)
                index = _newField(variable);

            if (index > -1)
            {
                Value[index] = Convert.ToString(valor);
                return 0;
            }
            return -1;
        }

        /// <summary>
        /// _decode stores every parsed pair through this method, so a full table also limits how
        /// many reply pairs are kept.
        /// </summary>
        public int SetString(string variable, string valor)
        {
            int index = -1;

            if ((index = _findField(variable)) == -1)
                index = _newField(variable);

            if (index > -1)
            {
                Value[index] = string.Copy(valor);
                return 0;
            }
            return -1;
        }


        /// <summary>
        /// Reads ProductVersion from the file that holds this assembly.
        /// </summary>
        public static string version()
        {
            return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion; 
        }

        /// <summary>
        /// Encrypts inputFile into outputFile and then deletes inputFile. The key text from
        /// CVLENDES is turned into UTF-16 bytes, two per character, and those bytes are passed as
        /// both key and IV. So 8 characters give a 16-byte Rijndael key. Every failure is only
        /// logged, not thrown.
        /// </summary>
        public static void EncryptFile(string inputFile, string outputFile)
        {
            FileStream fsOut = null;
            RijndaelManaged provider = null;
            CryptoStream cStream = null;
            FileStream fsIn = null;

            eventLog = new EventLog();
            try
            {
                // Creating an event source can throw without enough rights; that is ignored and
                // the source name is set anyway.
                if (!EventLog.SourceExists("caltaZoService"))
                {
                    EventLog.CreateEventSource("caltaZoService", "Application");
                }
            }
            catch (Exception) { }
            eventLog.Source = "caltaZoService";
            try
            {

                GPAY gpx = new GPAY();
                string endes = gpx.getXMLValueCVL("CVLENDES");

                if (!string.IsNullOrEmpty(endes))
                {

                    byte[] vector = new UnicodeEncoding().GetBytes(endes);
                    fsOut = new FileStream(outputFile, FileMode.Create);
                    provider = new RijndaelManaged();

                    cStream = new CryptoStream(fsOut, provider.CreateEncryptor(vector, vector), CryptoStreamMode.Write);


                    fsIn = new FileStream(inputFile, FileMode.Open);
                    int data;

                    while((data = fsIn.ReadByte()) != -1)
                    {

                        // Bytes are written one at a time through the CryptoStream, which pads and
                        // encrypts them in blocks.
                        cStream.WriteByte((byte)data);
                    }

                    if (fsIn != null)
                        fsIn.Close();

                    // The CryptoStream must be closed before fsOut so its final padded block
                    // reaches the file.
                    if (cStream != null)
                        cStream.Close();

                    if (fsOut != null)
                        fsOut.Close();

                    if (provider != null)
                        provider.Clear();

                    if (File.Exists(inputFile))
                        File.Delete(inputFile);
                }
                else
                {
                    // An empty key writes nothing, but the finally block still deletes inputFile.
                    eventLog.WriteEntry("Error de contraseña del archivo de configuracion", EventLogEntryType.Error);
                }
               
            }
            catch (IOException)
            {
                eventLog.WriteEntry("Encryption failed!", EventLogEntryType.Error);
            }
            catch (Exception)
            {
                eventLog.WriteEntry("Encryption failed!", EventLogEntryType.Error);
            }
            finally
            {
                // Repeats the cleanup for paths that threw before the inline closes; closing an
                // already closed stream has no effect.
                if (fsOut != null)
                {
                    try
                    {
                        fsOut.Close();
                    }
                    catch (IOException)
                    {
                        eventLog.WriteEntry("Desencryption failed!", EventLogEntryType.Error);
                    }
                }
                if (provider != null)
                {
                    try
                    {
                        provider.Clear();
                    }
                    catch (Exception)
                    {
                        eventLog.WriteEntry("Desencryption failed!", EventLogEntryType.Error);
                    }
                }

                if (cStream != null)
                {
                    try
                    {
                        cStream.Dispose();
                    }
                    catch (Exception)
                    {
                        eventLog.WriteEntry("Desencryption failed!", EventLogEntryType.Error);
                    }
                }

                if (fsIn != null)
                {
                    try
                    {
                        fsIn.Dispose();
                    }
                    catch (IOException)
                    {
                        eventLog.WriteEntry("Desencryption failed!", EventLogEntryType.Error);
                    }
                }

                // Runs on every path, so the plain input is removed whether or not encryption
                // succeeded.
                if (File.Exists(inputFile))
                    File.Delete(inputFile);
            }
        }

        //Function to decrypt a file
        public static void DecryptFile(string inputFile, string outputFile)
        {

            // Reverses EncryptFile with the same CVLENDES key and IV, reading ciphertext through a
            // CryptoStream and writing plain bytes to outputFile. The encrypted input file is
            // kept. A wrong key or damaged data throws during the read and is only logged, which
            // can leave a partial outputFile.
            FileStream fsIn = null;
            RijndaelManaged provider = null;
            CryptoStream cStream = null;
            FileStream fsOut = null;
            // Unlike EncryptFile, this does not create the event source; it only reuses or creates
            // the shared log object.
            if (eventLog == null)
            {
                eventLog = new EventLog();
                eventLog.Source = "caltaZoService";
            }

            try
            {
                GPAY gpx = new GPAY();
                string endes = gpx.getXMLValueCVL("CVLENDES");
                
                if (!string.IsNullOrEmpty(endes))
                {
                    byte[] vector = new UnicodeEncoding().GetBytes(endes);
                    fsIn = new FileStream(inputFile, FileMode.Open);
                    provider = new RijndaelManaged();
                    cStream = new CryptoStream(fsIn, provider.CreateDecryptor(vector, vector), CryptoStreamMode.Read);
                    fsOut = new FileStream(outputFile, FileMode.Create);
                    int data;

                    // ReadByte returns -1 after the final block has been decrypted and its padding
                    // removed, so fsOut gets only the original bytes.
                    while ((data = cStream.ReadByte()) != -1)
                    {
                        fsOut.WriteByte((byte)data);
                    }

                }
                else
                {
                    eventLog.WriteEntry("Error de contraseña del archivo de configuracion", EventLogEntryType.Error);
                }
                // Closing fsOut here flushes the plain file before getXMLValue loads it.
                if (fsOut != null)
                    fsOut.Close();

                if (cStream != null)
                    cStream.Close();

                if (fsIn != null)
                    fsIn.Close();

                if (provider != null)
                    provider.Clear();

                        
            }
            catch (IOException)
            {
                eventLog.WriteEntry("Desencryption failed!", EventLogEntryType.Error);
            }
            catch (Exception)
            {
                eventLog.WriteEntry("Desencryption failed!", EventLogEntryType.Error);
            }
            finally
            {
                // Closes again on exception paths; streams already closed above are not affected.
                if (fsIn != null)
                {
                    try
                    {
                        fsIn.Close();
                    }
                    catch (IOException)
                    {
                        eventLog.WriteEntry("Desencryption failed!", EventLogEntryType.Error);
                    }
                }
                if (provider != null)
                {
                    try
                    {
                        provider.Clear();
                    }
                    catch (Exception)
                    {
                        eventLog.WriteEntry("Desencryption failed!", EventLogEntryType.Error);
                    }
                }

                if (cStream != null)
                {
                    try
                    {
                        cStream.Dispose();
                    }
                    catch (Exception)
                    {
                        eventLog.WriteEntry("Desencryption failed!", EventLogEntryType.Error);
                    }
                }

                if (fsOut != null)
                {
                    try
                    {
                        fsOut.Dispose();
                    }
                    catch (IOException)
                    {
                        eventLog.WriteEntry("Desencryption failed!", EventLogEntryType.Error);
                    }
                }
                
            }
        }

    }
}
