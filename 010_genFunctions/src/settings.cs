/*
 * Reads and writes values stored as child elements of a ConfigApp root, in the XML file named by
 * xmlFile under the application's startup directory. Get and Set go through getXMLValue and
 * setXMLValue, which reload the file on every call. Both add a missing element and save the file
 * before using it. Only Set validates directory and xmlFile first, and it reports any failure by
 * returning false instead of throwing.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Forms;
using System.Xml;
using System.IO;

namespace genFunctions
{
    /// <summary>
    /// Clase para trabajar con los archivos de configuración
    /// del sistema.
    /// </summary>
    public class settings
    {
        /// <summary>
        /// Path del los archivos del programa.
        /// </summary>
        public string directory
        {
            get;
            set;
        }
        /// <summary>
        /// Path del los archivo de configuración.
        /// </summary>
        public string xmlFile
        {
            get;
            set;
        }
        public string Get(string key)
        {
            return getXMLValue(key);
        }
        public bool Set(string key, string valor)
        {
            return setXMLValue(key, valor);
        }
        /// <summary>
        /// Uses Application.StartupPath, falling back to the assembly's CodeBase, which is in URI
        /// form, when that directory does not exist. The directory property is never used to build
        /// paths.
        /// </summary>
        internal string filesPath
        {
            get
            {
                string currentPath = Application.StartupPath;
                if (!Directory.Exists(currentPath))
                    currentPath = Assembly.GetExecutingAssembly().CodeBase;

                return currentPath;
            }
        }
        private string getXMLValue(string campo)
        {
            string returnValue = "";

            XmlDocument doc = new XmlDocument();
            // A null XmlResolver stops the loader from fetching external resources, such as DTDs,
            // that the file references.
            doc.XmlResolver = null;

            string currentPath = filesPath;
            doc.Load(currentPath + @"\" + xmlFile);

            // campo is placed into an XPath and used as an element name, so it must be a plain XML
            // name. "Server" selects ConfigApp/Server.
            if (doc.SelectSingleNode("ConfigApp/" + campo) != null)
            {
                returnValue = doc.SelectSingleNode("ConfigApp/" + campo).InnerText;
            }
            else
            {
                // A missing key is added as an empty element and saved, so Get returns "" and the
                // file keeps the new element. If the root is not ConfigApp, node is null here and
                // the call throws.
                XmlNode node = doc.SelectSingleNode("ConfigApp");
                XmlElement child = doc.CreateElement(campo);
                node.AppendChild(child);
                doc.Save(currentPath + @"\" + xmlFile);
                doc.Load(currentPath + @"\" + xmlFile);
                node = doc.SelectSingleNode("ConfigApp/" + campo);
                returnValue = node.InnerText;
            }

            return returnValue;
        }
        private bool setXMLValue(string campo, string valor)
        {
            bool successFlag = true;

            try
            {
                validateParameters();

                // A null or empty valor writes nothing, yet the method still returns true.
                if (valor != null & valor != "")
                {
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;

                    string currentPath = filesPath;
                    doc.Load(currentPath + @"\" + xmlFile);

                    if (doc.SelectSingleNode("ConfigApp/" + campo) != null)
                    {
                        doc.SelectSingleNode("ConfigApp/" + campo).InnerText = valor;
                    }
                    else
                    {
                        XmlNode node = doc.SelectSingleNode("ConfigApp");
                        XmlElement child = doc.CreateElement(campo);
                        node.AppendChild(child);
                        doc.Save(currentPath + @"\" + xmlFile);
                        doc.Load(currentPath + @"\" + xmlFile);
                        node = doc.SelectSingleNode("ConfigApp/" + campo);
                        node.InnerText = valor;
                    }
                    // This save stores the new text for both branches, including the element
                    // created just above.
                    doc.Save(currentPath + @"\" + xmlFile);
                }

            }
            catch
            {
                // Any exception, including the ArgumentExceptions from validateParameters and XML
                // load errors, is turned into false.
                successFlag = false;
            }

            return successFlag;
        }

        private void validateParameters()
        {
            // directory is only compared with "", and null passes. The existence check is on
            // filesPath, not on directory.
            if (directory != string.Empty)
            {
                if (!System.IO.Directory.Exists(filesPath))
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
                // The file must already exist. Set adds elements to it but never creates it.
                if (!System.IO.File.Exists(filesPath + @"\" + xmlFile))
                {
                    throw new ArgumentException("El archivo de configuración no existe.", "xmlFile");
                }


            }
            else
            {
                throw new ArgumentException("El parametro no puede estar vacío.", "xmlFile");
            }
        }
    }
}
