/*
 * Reads a text file into a list of lines, and extracts the extension from a file name.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace genFunctions
{
    public class fileIO
    {
        public List<string> open(string fileName)
        {
            List<string> data = new List<string>();
            string sLine = string.Empty;

            // A missing file yields an empty list instead of an exception.
            if (File.Exists(fileName))
            {
                StreamReader file = new StreamReader(fileName);
                while ((sLine = file.ReadLine()) != null)
                {
                    data.Add(sLine);
                }
                file.Close();
            }
            return data;
        }
        public string getFileExtension(string fileName)
        {
            Int32 lastIndex = 0;
            string extension = string.Empty;
            Int32 numCharacters = 0;
            
            lastIndex = fileName.LastIndexOf('.');
            numCharacters = fileName.Length - (lastIndex + 1);

            // "a.txt" gives "txt". A name with no dot (-1) or only a leading dot, such as ".cfg"
            // (0), gives "", and "a." gives "".
            if (lastIndex > 0)
            {
                extension = fileName.Substring((lastIndex + 1), numCharacters);
            }

            return extension;
        }
    }
}
