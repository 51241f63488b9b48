/*
 * Groups a number from the right. The last eight characters form two blocks of four. When ten or
 * more characters are present, the two before those become a parenthesised area part. Anything
 * further left leads, separated by a space.
 */
using System;

namespace ZentaTor.BriraTia.Utils.TAPI.Formatters
{
    /// <summary>
    /// This class is used to format a raw string of digits to
    /// a generic grouped phone number format.
    /// </summary>
    public class BasicPhoneNumberFormatter : IPhoneNumberFormatter
    {
        
        // Singleton
        private static readonly IPhoneNumberFormatter _instance = new BasicPhoneNumberFormatter();
        public static IPhoneNumberFormatter Instance
        {
            get { return _instance; }
        }

        private BasicPhoneNumberFormatter()
        {
        }

        /// <summary>
        /// Actual formatting method.
        /// </summary>
        public  string Format (string number)
        {
            string retVal = String.Empty;
       
            // Input shorter than eight characters is returned unchanged.
            if (number.Length >= 8)
            {
                retVal = number.Substring(number.Length - 4, 4);
                retVal = number.Substring(number.Length - 8, 4) + " " + retVal;
                // number[9] is counted from the start of the string. If it is a space, the area
                // part is skipped.
                if (number.Length >= 10 && number[9] != ' ')
                {
                    // "0298765432" gives "5432", then "9876", then "(02) 9876 5432".
                    retVal = "(" + number.Substring(number.Length - 10, 2).Trim() + ") " + retVal;
                    if (number.Length > 10)
                    {
                        retVal = number.Substring(0, number.Length - 10) + " " + retVal;
                    }
                }
                else
                {
                    // "12345678" gives " 1234 5678", which Trim turns into "1234 5678".
                    retVal = number.Substring(0, number.Length - 8) + " " + retVal;
                    retVal = retVal.Trim();
                }
            }
            else
            {
                retVal = number;
            }
            // A single pass, so a run of four spaces leaves two.
            retVal = retVal.Replace("  ", " ");
            return retVal;
        }
        #region IPhoneNumberFormatter Members


        public bool CheckExcept(string phoneNumber)
        {
            return false;
        }

        #endregion

        #region IPhoneNumberFormatter Members


        public string PostProcess(string phoneNumber)
        {
            return phoneNumber.Replace("  ", " ");
        }

        #endregion
    }
}
