/*
 * Turns typed characters into keypad dial strings. Letters become the digit of their telephone
 * keypad group, digits, '*' and '#' pass through unchanged, and all other characters are dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZentaTor.BriraTia.UI.Presenters.Panel
{
    public class PhoneNumberValidator
    {
        private Dictionary<char, string> _abcDigitMap;
        /// <summary>
        /// Checked after lower-casing, so upper-case letters are accepted too.
        /// </summary>
        private string _allowedChars = "0123456789*#qwertyuiopasdfghjklzxcvbnm";

        public PhoneNumberValidator()
        {
            _abcDigitMap = new Dictionary<char, string>();

            _abcDigitMap.Add('a', "2");
            _abcDigitMap.Add('b', "2");
            _abcDigitMap.Add('c', "2");

            _abcDigitMap.Add('d', "3");
            _abcDigitMap.Add('e', "3");
            _abcDigitMap.Add('f', "3");

            _abcDigitMap.Add('g', "4");
            _abcDigitMap.Add('h', "4");
            _abcDigitMap.Add('i', "4");

            _abcDigitMap.Add('j', "5");
            _abcDigitMap.Add('k', "5");
            _abcDigitMap.Add('l', "5");

            _abcDigitMap.Add('m', "6");
            _abcDigitMap.Add('n', "6");
            _abcDigitMap.Add('o', "6");

            _abcDigitMap.Add('p', "7");
            _abcDigitMap.Add('q', "7");
            _abcDigitMap.Add('r', "7");
            _abcDigitMap.Add('s', "7");

            _abcDigitMap.Add('t', "8");
            _abcDigitMap.Add('u', "8");
            _abcDigitMap.Add('v', "8");

            _abcDigitMap.Add('w', "9");
            _abcDigitMap.Add('x', "9");
            _abcDigitMap.Add('y', "9");
            _abcDigitMap.Add('z', "9");
        }

        /// <summary>
        /// Characters not in the letter map are returned as they are. For example, 'K' lowers to
        /// 'k' and gives "5", while '7' gives "7".
        /// </summary>
        private string _extractDigit(char c)
        {
            string ret = string.Empty;
            if (!_abcDigitMap.TryGetValue(char.ToLowerInvariant(c), out ret))
                ret = c.ToString();
            return ret;
        }

        /// <summary>
        /// A character outside the allowed set gives an empty string. For example, '-' gives "" and
        /// 'Q' gives "7".
        /// </summary>
        public string TranslateChar(char c)
        {
            string ret = string.Empty;

            char c2 = char.ToLowerInvariant(c);
            if (  _allowedChars.IndexOf(c2) >= 0  )
            {
                ret = _extractDigit(c2);
            }

            return ret;
        }

        /// <summary>
        /// Filters and translates each character, then joins the results. For example,
        /// "1-800-Flowers" lowers and filters to "1800flowers" and becomes "18003569377". Aggregate
        /// without a seed throws on an empty sequence, and null input also throws, and both cases
        /// end in the catch and return string.Empty.
        /// </summary>
        public string TranslateString(string s)
        {
            string ret = string.Empty;
            try
            {
                string s2 = s.ToLower();

                ret = s2.Where<char>(c => _allowedChars.IndexOf(c) >= 0)                 // first take only valid chars
                        .Select(c => _extractDigit(c))                    // then extract the digit for said char
                        .Aggregate<string>((s1, s3) => s1 + s3);  // and then append it to the total return value
            }
            catch {}
            return ret;
        }


    }
}
