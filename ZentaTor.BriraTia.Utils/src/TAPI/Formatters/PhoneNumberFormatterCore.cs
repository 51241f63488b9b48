/*
 * Cleans a raw phone number and chooses a formatter by its leading digits. Spaces and a leading
 * '+' are ignored when reading the prefix. Only a leading 1 (US formatter) and 61 (Australian
 * formatter) get special handling; every other prefix goes to the basic formatter. The formatter
 * receives the cleaned number with its spaces.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace ZentaTor.BriraTia.Utils.TAPI.Formatters
{
    public static class PhoneNumberFormatterCore
    {
        
        #region private static data members

        /// <summary>
        /// The arrays are copied into the lists below so that prefixes can be checked with
        /// Contains.
        /// </summary>
        static int[] cOneDigitCountryCodes = {1, 8};
        static int[] cTwoDigitCountryCodes =  {20, 27, 28, 30, 31, 32, 33, 34, 36, 38, 39, 40, 41, 43, 44, 45, 46, 47, 48, 49, 
										51, 52, 53, 54, 55, 56, 57, 58, 60, 61, 62, 63, 64, 65, 66, 81, 82, 83, 84, 86, 
										89, 91, 92, 93, 94, 95, 98, 99};
        static int[] cThreeDigitCountryCodes = {21, 22, 23, 24, 25, 26, 29, 35, 37, 42, 50, 59, 67, 68, 69, 80, 85, 87, 88, 90, 96, 95};


        static List<int> oneDigitCountryCodes = new List<int>(cOneDigitCountryCodes);
        static List<int> twoDigitCountryCodes = new List<int>(cTwoDigitCountryCodes);
        static List<int> threeDigitCountryCodes = new List<int>(cThreeDigitCountryCodes);
     
        #endregion

        public static string Format(string number)
        {
            // strip the number of nastys; the formatters get the stripped number, so their
            // groups count digits only
            Regex rx = new Regex("[^0-9+#* ]");
            // Keeps only digits, '+', '#', '*' and spaces.
            string remainder = rx.Replace(number, "");
            // Spaces are removed only for prefix detection; remainder still has them.
            string numberWithoutSpaces = remainder.Replace(" ", "");
            int firstDigit = 0;
            int firstTwoDigits = 0;
            int firstThreeDigits = 0;
            // Each Substring is limited to the characters that remain after stripping; a
            // leading '+' is skipped so the country code is still read.
            string digits = numberWithoutSpaces.TrimStart('+');
            // TryParse leaves 0 when the text is empty or starts with '#' or '*'. 0 is in no list,
            // so such input goes to the basic formatter.
            int.TryParse(digits.Substring(0, Math.Min(1, digits.Length)), out firstDigit);
            int.TryParse(digits.Substring(0, Math.Min(2, digits.Length)), out firstTwoDigits);
            int.TryParse(digits.Substring(0, Math.Min(3, digits.Length)), out firstThreeDigits);
            // The one-digit check runs first, so any number starting with 1 goes to the US
            // formatter. "+61 2 9876 5432" gives firstDigit 6 (no match) and firstTwoDigits 61,
            // which is Australian.
            if (oneDigitCountryCodes.Contains(firstDigit)) // we use 1 as USA code
            {
                switch (firstDigit)
                {
                    case 1: return USPhoneNumberFormatter.Instance.Format(remainder);
                    default: return BasicPhoneNumberFormatter.Instance.Format(remainder);
                }
            }
            else if (twoDigitCountryCodes.Contains(firstTwoDigits))
            {
                switch (firstTwoDigits)
                {
                    case 61: return  AustralianPhoneNumberFormatter.Instance.Format(remainder);
                    default: return BasicPhoneNumberFormatter.Instance.Format(remainder);

                }

            }
            else if (threeDigitCountryCodes.Contains(firstTwoDigits))
            {
                return BasicPhoneNumberFormatter.Instance.Format(remainder);
            }
            else
            {
                return BasicPhoneNumberFormatter.Instance.Format(remainder);
            }
        }
 
    }

    // http://en.wikipedia.org/wiki/List_of_country_calling_codes
}
