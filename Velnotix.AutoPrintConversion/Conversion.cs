/*
 * Provides lenient parsing helpers: dates are read using the current thread culture, and floats
 * have their decimal mark rewritten to that culture's separator first. On a parse failure both
 * return a fallback value instead of throwing.
 */
using System;
using System.Linq;
using Velnotix.Logging;
using System.Threading;

namespace Velnotix.AutoPrintConversion
{
    class Conversion
    {
        private const string PERIOD_DECIMAL_POINT = ".";
        private const string COMMA_DECIMAL_POINT = ",";

        // Public Functions
        public static DateTime ConvertToDateTime(string P_strDateTime)
        {
            // This is the fallback returned when the text does not parse.
            DateTime dtmDateTime = DateTime.Now;
            try
            {
                dtmDateTime = DateTime.Parse(P_strDateTime, Thread.CurrentThread.CurrentCulture);
            }
            catch { }

            return dtmDateTime;
        }

        public static float ConvertToFloatingPoint(string P_strDecimalNumber)
        {
            float sngNumber = 0;
            string strDecimalNumber = P_strDecimalNumber;
            string strDecimalPoint = Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator;

            // When the culture's separator is absent, '.' is tried before ','. Under a culture
            // using ',', "123.53" becomes "123,53" and parses as 123.53; every occurrence is
            // replaced, and a parse failure returns 0.
            if (strDecimalNumber.Contains(strDecimalPoint) == false)
            {
                if (strDecimalNumber.Contains(PERIOD_DECIMAL_POINT) == true)
                {
                    strDecimalNumber = strDecimalNumber.Replace(PERIOD_DECIMAL_POINT, strDecimalPoint);
                }
                else if (strDecimalNumber.Contains(COMMA_DECIMAL_POINT) == true)
                {
                    strDecimalNumber = strDecimalNumber.Replace(COMMA_DECIMAL_POINT, strDecimalPoint);
                }
            }
            try
            {
                sngNumber = float.Parse(strDecimalNumber);
            }
            catch { }

            return sngNumber;
        }
    }
}
