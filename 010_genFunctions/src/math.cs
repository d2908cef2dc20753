using System;

namespace genFunctions
{
    public class math
    {
        public bool isDoubleNumber(string sDouble)
        {
            double value = 0;
            bool isDoubleBool = false;
            if (double.TryParse(sDouble, out value))
            {
                isDoubleBool = true;
            }
            
            return isDoubleBool;
        }
        public bool isInteger(string sInteger)
        {
            int value = 0;
            if(int.TryParse(sInteger, out value))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Booleans count as numeric; any other object is tested by parsing its ToString text.
        /// </summary>
        public bool IsNumeric(object Expression)
        {
            // The IsNumeric assembler instruction returns true for a number of input values.
            // Not all of them are considered to be numeric by the VB.NET IsNumeric function.
            // This function replicates the way the VB.NET IsNumeric function works.

            // DateTime values are considered to be non-numeric
            if (Expression == null || Expression is DateTime)
                return false;

            // these types are always considered numeric
            if (Expression is Int16 || Expression is Int32 ||
                Expression is Int64 || Expression is Decimal ||
                Expression is Single || Expression is Double ||
                Expression is Boolean)
                return true;

            // try for strings
            try
            {
                if (Expression is string)
                    System.Double.Parse(Expression as string);
                else
                    System.Double.Parse(Expression.ToString());

                return true;
            }
            catch { } // just dismiss errors but return false

            return false;
        }
    }
}
