/*
 * Holds an error number, an iTipo code and a message whose getter prefixes the number.
 */
using System;

namespace genFunctions
{
    public class errMessage
    {
        
        public errMessage()
        {
            
        }
        private string _sError;
        public int iError { get; set; }
        public string sError
        {
            get
            {
                // The getter rewrites the stored field. For iError 5, a message without ':' such
                // as "Not found" becomes "5 : Not found", and null becomes " : ". Later reads
                // return that text.
                if (_sError != null)
                {
                    if (_sError.IndexOf(":") == -1)
                    {
                        _sError = iError.ToString() + " : " + _sError;
                    }
                }
                else
                {
                    _sError = " : ";
                }

                return _sError;
            }
            set { _sError = value; }
        }
        public int iTipo { get; set; }
        
        
        public void clear()
        {
            iError = 0;
            iTipo = 0;
            sError = "";
        }
        

    }
}
