using System;
using System.Text.RegularExpressions;

namespace ZentaTor.BriraTia.Utils.TAPI.Formatters
{
    /// <summary>
    /// This class is used to format a raw string of digits to
    /// the correct Australian Phone number format.
    /// 
    /// This class is a singleton.
    /// </summary>
    public sealed class AustralianPhoneNumberFormatter : IPhoneNumberFormatter
    {
        /// <summary>
        /// the single instance of this class.
        /// </summary>
        private static readonly IPhoneNumberFormatter _instance = new AustralianPhoneNumberFormatter();
        /// <summary>
        /// Gets the single instance of this formatter.
        /// </summary>
        public static IPhoneNumberFormatter Instance
        {
            get { return _instance; }
        }

        private AustralianPhoneNumberFormatter()
        {
        }
        
        /// <summary>
        /// Formats the given input string of raw digits to a phone number
        /// in Australian format.
        /// </summary>
        /// <param name="number">the input string to format.</param>
        /// <returns>The formatted phone number.</returns>
        public string Format(string number)
        {
   
            if (_isException(number))
            {
                return _processExceptionNumber(number);
            }

            return BasicPhoneNumberFormatter.Instance.Format(number);

        }

        #region IPhoneNumberFormatter Members


        /// <summary>
        /// The pattern is anchored only at the start, so this reports a 13, 18 or 19 prefix,
        /// optionally after 61 and 0, regardless of what follows.
        /// </summary>
        public bool CheckExcept(string phoneNumber)
        {
            Regex rx = new Regex(@"^(61)?\s?(0)?(1[3,8,9])");
            string match = rx.Match(phoneNumber).Value;

            if (String.IsNullOrEmpty(match))
                return false;

            return true;
        }

        #endregion

        /// <summary>
        /// determines if the given phone number requires special formatting 
        /// if it does then the input number is formatted as such.
        /// </summary>
        /// <param name="phoneNumber">the input phone number</param>
        /// <returns>true if the number requires special formatting.</returns>
        private static bool _isException(string phoneNumber)
        {
            // Numbers starting with 04 or 4, or with 13, 18 or 19, optionally after 61 and one or
            // two zeros, get the special formats; anything else uses the basic formatter.
            Regex rx = new Regex(@"^(61)?\s?(0)?\s?(0)?((0?4)|(1[3,8,9]))");
            string match = rx.Match(phoneNumber).Value;
            if (String.IsNullOrEmpty(match))
                return false;
            return true;
        }
        /// <summary>
        /// Formats the phone number to a propertly formatted 4*3*3 if it is in
        /// the format 0*4(0*8) or 13000 hours line.
        /// </summary>
        /// <param name="phoneNumber">the phone number to format </param>
        /// <returns>the formatted phone number if it is in correct form</returns>
        private static string _processExceptionNumber(string phoneNumber)
        {
            // Six-digit hours lines such as 131234 are formatted 3*3.
            Regex rx13 = new Regex(@"^(61)?(0)?\s?(0)?\s?(13)\d{4}$");
            Regex rx4 = new Regex(@"^(61)?(0)?\s?(0)?\s?((0?4)|(1[3,8,9]))\d{8}$");
            
            if (!String.IsNullOrEmpty(rx13.Match(phoneNumber).Value))
            {
                if (phoneNumber.StartsWith("13"))
                {
                    // The T prefix moves the 13 out of the leading group, so it is grouped with
                    // the last six digits.
                    phoneNumber = "T" + phoneNumber;
                }
                return _formatThreeThree(phoneNumber);
            }
            else if (!String.IsNullOrEmpty(rx4.Match(phoneNumber).Value))
            {
                bool leadingZero = true;
                Regex rx04 = new Regex(@"^(61)?(0)?\s?(0?4)\d{8}$");
                if (String.IsNullOrEmpty(rx04.Match(phoneNumber).Value))
                {
                    leadingZero = false;
                    Regex rxOther = new Regex(@"^(1[3,8,9])");
                    if (!String.IsNullOrEmpty(rxOther.Match(phoneNumber).Value))
                    {
                        phoneNumber = "T" + phoneNumber;
                    }
                    
                }
                // For a mobile such as 0412345678 this gives "0412 345 678", and the bracket step
                // below then makes it "0(412) 345 678".
                string formattedNumber = _formatFourThreeThree(phoneNumber);
                if (leadingZero)
                {
                    // The brackets go around the first '4' and the two characters after it, so a
                    // '4' that appears earlier in a longer prefix shifts them.
                    int posOfFour = formattedNumber.IndexOf('4');
                    formattedNumber = formattedNumber.Insert(posOfFour, "(");
                    formattedNumber = formattedNumber.Insert(posOfFour + 4, ")");
                }
                return formattedNumber;
            }
            else
            {
                return phoneNumber;
            }
        }
        /// <summary>
        /// Formats the given input phone number to a 4*3*3 format.
        /// If the number is less than 10 digits then no formatting will be performed.
        /// </summary>
        /// <param name="phoneNumber">the number to format to 4*3*3 format</param>
        /// <returns>the formatted number</returns>
        private static string _formatFourThreeThree(string phoneNumber)
        {
            string retVal = "";

            // Groups from the right end: the last three, the three before them, then four, with
            // any remainder kept in front.
            if (phoneNumber.Length >= 10)
            {
                retVal = phoneNumber.Substring(phoneNumber.Length - 3, 3);
                retVal = phoneNumber.Substring(phoneNumber.Length - 6, 3) + " " + retVal;                
                retVal = phoneNumber.Substring(phoneNumber.Length - 10, 4) + " " + retVal;
                if (phoneNumber.Length > 10)
                {
                    retVal = phoneNumber.Substring(0, phoneNumber.Length - 10) + " " + retVal;
                }
            }
            else
            {
                retVal = phoneNumber;
            }
            return retVal;
            
        }
        /// <summary>
        /// Formats the given input phone number to a 3*3 format.
        /// If the number is less than 6 digits then no formatting will be performed.
        /// </summary>
        /// <param name="phoneNumber">the number to format to 3*3 format</param>
        /// <returns>the formatted number</returns>
        private static string _formatThreeThree(string phoneNumber)
        {
            string retVal = "";

            if (phoneNumber.Length >= 6)
            {
                retVal = phoneNumber.Substring(phoneNumber.Length - 3, 3);
                retVal = phoneNumber.Substring(phoneNumber.Length - 6, 3) +  " " + retVal;                              
                if (phoneNumber.Length > 6)
                {
                    retVal = phoneNumber.Substring(0, phoneNumber.Length - 6)  + " " +  retVal;
                }
            }
            else
            {
                retVal = phoneNumber;
            }
            return retVal;

        }

        #region IPhoneNumberFormatter Members


        public string PostProcess(string phoneNumber)
        {
            // Needs at least four characters; a space at index 3 is taken to mean a 3-3 hours
            // number and is removed from there.
            if (phoneNumber[3] == ' ') // assume hours number 
            {
                string str = phoneNumber.Substring(0, 3);
                str += phoneNumber.Substring(4);
                phoneNumber = str;
            }
            return phoneNumber;
        }

        #endregion
    }
}
