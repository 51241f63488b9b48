/*
 * Formats US-style numbers into a four-character last block and a three-character block before it.
 * When ten or more characters are present, it adds a parenthesised three-character area code. Any
 * extra leading characters are put in front.
 */
using System;

namespace ZentaTor.BriraTia.Utils.TAPI.Formatters
{
    public sealed class USPhoneNumberFormatter : IPhoneNumberFormatter
    {

        private static readonly IPhoneNumberFormatter _instance = new USPhoneNumberFormatter();
        public static IPhoneNumberFormatter Instance
        {
            get { return _instance; }
        }

        private USPhoneNumberFormatter()
        {
        }

        #region IPhoneNumberFormatter Members

        public string Format(string number)
        {

            string retVal = String.Empty;

            // Requires at least seven characters; shorter input makes Substring throw
            // ArgumentOutOfRangeException.
            retVal = number.Substring(number.Length - 4, 4);
            retVal = number.Substring(number.Length - 7, 3) + " " + retVal;
            if (number.Length >= 10)
            {
                // "12125551234" gives "1234", then "555 1234", then "(212) 555 1234", and the
                // prefix makes it "1 (212) 555 1234".
                retVal = "(" + number.Substring(number.Length - 10, 3).Trim() + ") " + retVal;
                if (number.Length > 10)
                {
                    retVal = number.Substring(0, number.Length - 10) + " " + retVal;
                    // Adds a space after the first character. The doubled space this makes for a
                    // one-character prefix is collapsed below; a prefix "+1" becomes "+ 1".
                    retVal = retVal.Insert(1, " ");
                }
            }
            else
            {
                retVal = number.Substring(0, number.Length - 7) + " " + retVal;
            }
            retVal = retVal.Replace("  ", " ");
            return retVal;
           


        }

        #endregion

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
