/*
 * Holds plain data classes: an empty internal class, a set of amount formatting settings, and a
 * month-day-year date that converts to and from an eight-digit MMddyyyy string.
 */
using System;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Xml.Serialization;



namespace IxriZa
{
    internal class ElravioData
    {
        internal ElravioData()
        {
        }
    }

#region Excel Classes

    // Put Format of Data into Class
    internal class AmountFormat
    {
        /// <summary>
        /// All fields are public with no checks, so until set DecimalPlaces is 0, the flags are
        /// false and the strings are null.
        /// </summary>
        public string CurrencySymbol;
        public bool CurrencySymbolBeforeAmount;
        public bool CurrencySymbolSpace;
        public int DecimalPlaces;
        public string DecimalSymbol;
        public string ThousandsSymbol;
        public string NegationSymbol;
        public bool NegativeBeforeAmount;
        public bool NegativeBeforeCurrency;
    }

    internal class DataDate // Data_Date Class
    {
        public int Month;
        public int Day;
        public int Year;
        /// <summary>
        /// Simple Constructor
        /// </summary>
        public DataDate()
        {
        }

        /// <summary>
        /// Converts Formatted Date String to Class
        /// </summary>
        /// <param name="formattedDate">Formatted Date. Used by Date Class</param>
        public DataDate(string formattedDate)
        {
            try
            {
                // Characters 0-1 are the month, 2-3 the day and 4-7 the year; anything after the
                // eighth character is ignored. A non-numeric part becomes a FormatException with
                // the format hint. A string shorter than eight characters throws
                // ArgumentOutOfRangeException from Substring, which is not caught. The values are
                // not range-checked.
                Month = Convert.ToInt32(formattedDate.Substring(0, 2), ElravioMain.appCulture);
                Day = Convert.ToInt32(formattedDate.Substring(2, 2), ElravioMain.appCulture);
                Year = Convert.ToInt32(formattedDate.Substring(4, 4), ElravioMain.appCulture);
            }
            catch (FormatException)
            {
                throw (new FormatException("String not formatted to MMddYYYY"));
            }
        }

        /// <summary>
        /// Converts DataDate to String
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Pads month and day to two digits and the year to four, e.g. Month 7 gives "07", so
            // the output has the layout the string constructor reads.
            return (Month.ToString("D2", ElravioMain.appCulture) + Day.ToString("D2", ElravioMain.appCulture) + Year.ToString("D4", ElravioMain.appCulture));
        }
    }

#endregion

}
