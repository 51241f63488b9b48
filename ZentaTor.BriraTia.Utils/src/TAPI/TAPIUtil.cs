/*
 * Turns phone numbers into a canonical international form using the Windows dialing location that
 * TAPI reports, and into display strings through TAPI translation. A single instance, built on
 * first use, initialises its TapiManager, copies the current location's area code, country code,
 * access codes and dialing rules into fields, and fills a shared map from country code to
 * formatter. TranslateAddress canonicalises through GetFullCanonical, picks a formatter from the
 * number's leading country code, translates on the first TAPI line and post-processes the result.
 * GetFullCanonical strips prefixes with regexes built from the rules, and Reinit refreshes the
 * fields. Failures are logged and an unchanged input returned.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Runtime.InteropServices;
using ZentaTor.BriraTia.Utils.TAPI.Formatters;
using ZentaTor.BriraTia.LogUtils;
using JulMar.Atapi;

namespace ZentaTor.BriraTia.Utils.TAPI
{
    public sealed class TAPIUtil
    {
        #region Init
        /// <summary>
        /// These are copied from the current TAPI location by _getTAPIData and stay null or zero
        /// until a location is found; _intlAccessCode takes the location's long-distance access
        /// code, and GetFullCanonical treats a null _intlRule as "location not set".
        /// </summary>
        private string _intlAccessCode;
        private string _localAccessCode;
        private string _intlRule;
        private string _localRule;
        private string _longDistanceRule;
        private string _areaCode;
        private int _areaCodeLength;
        private int _countryCode;
        /// <summary>
        /// Created by the field initializer, so it already exists when the constructor body runs;
        /// Initialize is called there and again by Reinit.
        /// </summary>
        private TapiManager _mgr = new TapiManager("In-Touch", true);

        /// <summary>
        /// Runs once, from the static _instance initializer. Initialize is called before the
        /// location is read, and the formatter map is filled last, so the map exists even when no
        /// location is set or reading it throws TypeInitializationException.
        /// </summary>
        private TAPIUtil()
        {
            /*Initializing here to avoid TypeInitializationExceptions on
             *platforms/devices that are unable to work around a TAPI init
             *requiring the location information to be set.*/
            if (_mgr != null)
            {
                _mgr.Initialize();
                try
                {
                     // With no location the fields keep their defaults, so every GetFullCanonical
                     // call logs a warning and returns its default address until Reinit reads a
                     // location.
                     if(!_getTAPIData()) //TAPI settings are not available
                        InTouchApplicationLog.WriteEntry("Location information in Phone and Modem Options is NOT SET", LogDetailLevel.Level_2, InTouchLogCategory.TAPI_Utility, InTouchEventIdOperation.TAPI_Settings, EventLogEntryType.Warning);
                }
                catch (System.TypeInitializationException et)
                {
                    et.ToString();  //Ignore
                }
                #region Country Code Formatter map initialization
                // Keys are country codes; 0 is the basic fallback used when no key matches, and
                // keys 1 and 107 share the US formatter.
                _countryCodeFormatterMap = new Dictionary<int, IPhoneNumberFormatter>();
                _countryCodeFormatterMap.Add(0, BasicPhoneNumberFormatter.Instance);
                _countryCodeFormatterMap.Add(1, USPhoneNumberFormatter.Instance);
                _countryCodeFormatterMap.Add(107, USPhoneNumberFormatter.Instance);
                _countryCodeFormatterMap.Add(61, AustralianPhoneNumberFormatter.Instance);
                #endregion
            }
        }
        #endregion

        #region Instance
        /// <summary>
        /// Built by the static initializer on first use of the type; an exception escaping the
        /// constructor surfaces as a TypeInitializationException.
        /// </summary>
        private static readonly TAPIUtil _instance = new TAPIUtil();

        public static TAPIUtil Instance
        {
            get
            {
                return _instance;
            }
        }
        #endregion

        /// <summary>
        /// On any failure this returns the original input, because translated is set from address
        /// before address is reassigned to its canonical form.
        /// </summary>
        public string TranslateAddress(string address)
        {
            IPhoneNumberFormatter pnf = _countryCodeFormatterMap[0]; // basic formatter as default
            string translated = address; //fallback on displaying the basic un-translated string

            try
            {
                #region Determine the formmter, TAPI does not handle 3 digit country code properly.
                Int16 iCountryCode = 0;
                
                //canonise the phone number
                address = GetFullCanonical(address, false, address);

                // if country code is not US or Australia, go to the formatter map
                if (address.StartsWith("+"))
                {
                    // Reads the two characters after "+" and widens or narrows them using the
                    // prefix lists. Traces: "+353 1..." reads 35, found in the three-digit list,
                    // so 353; "+1 212..." reads "1 ", which parses as 1 because trailing white
                    // space is allowed, found in the one-digit list, so 1; "+61 2..." stays 61. A
                    // failed parse leaves 0, and a number shorter than three characters throws
                    // into the catch.
                    Int16.TryParse(address.Substring(1, 2), out iCountryCode);
                    if (threeDigitCountryCodes.Contains(iCountryCode))
                    {
                        Int16.TryParse(address.Substring(1, 3), out iCountryCode);
                    }
                    else if (oneDigitCountryCodes.Contains(iCountryCode))
                    {
                        Int16.TryParse(address.Substring(1, 1), out iCountryCode);
                    }
                }
                // TryGetValue sets pnf to null when the code has no entry, for example 44, so such
                // numbers take the else branch and keep TAPI's display number as is; without a
                // leading "+" the code stays 0 and the basic formatter is used.
                _countryCodeFormatterMap.TryGetValue(iCountryCode, out pnf);
                #endregion
                
                // Translation uses the first entry of TapiManager.Lines; any exception here is
                // caught below.
                NumberInfo num = _mgr.Lines[0].TranslateNumber(address, TranslationOptions.None);

                if (pnf != null)        //this should always be true as we have a basic formatter
                {
                    translated = pnf.PostProcess(num.DisplayNumber);
                }
                else
                {
                    translated = num.DisplayNumber;
                }
            }
            catch (Exception e)
            {
                // The message shows the canonicalised address if canonicalisation already ran,
                // while the method still returns the original input.
                InTouchApplicationLog.WriteCriticalEntry("TAPI is not configured, the number \"" + address + "\" is not translated. Error: " + e,
                                    LogDetailLevel.Level_1, InTouchLogCategory.TAPI_Utility, InTouchEventIdOperation.TAPI_Not_Configured, EventLogEntryType.Error);
            }
            return translated;
        }

        /// <summary>
        /// The result is "+country area number", passed through _addBrackets, when an international
        /// prefix, a leading "+" or eight or more digits is recognised, and otherwise the cleaned
        /// digits. defaultAddress is returned when no location is set or any step throws.
        /// </summary>
        public string GetFullCanonical(string address, bool stripTrunkCode, string defaultAddress)
        {
            //Note that this logic only applies to numbers dialled from the same country

            String formattedNo = defaultAddress;

            try
            {
                if (_intlRule == null)
                    InTouchApplicationLog.WriteEntry("Could not canonise number: " + address + "\nThe current location details are not set in Windows Phone and Modem options.",
                                                        LogDetailLevel.Level_2, InTouchLogCategory.TAPI_Utility, InTouchEventIdOperation.Location_Not_Set, EventLogEntryType.Warning);
                else
                {
                    Regex intlRuleRegex = _generateIntlRuleRegex(this._intlRule);
                    Regex localRuleRegex = null;
                    // The long-distance rule is preferred; the same-area rule is used only when
                    // the long-distance rule is empty.
                    if (!String.IsNullOrEmpty(this._longDistanceRule))
                    {
                        localRuleRegex = _generateLocalRuleRegex(this._longDistanceRule);
                    }
                    else
                    {
                        localRuleRegex = _generateLocalRuleRegex(this._localRule);
                    }
                    // Only this working copy loses its spaces; CheckExcept and the two prefix
                    // matches below test the original address, while the replacements act on the
                    // copy.
                    formattedNo = address.Replace(" ", "");
                    bool foundSpecialFormat = false;
                    IPhoneNumberFormatter pnf;
                    // The formatter comes from the location's country code, not the number's,
                    // falling back to the basic formatter at key 0.
                    if (!_countryCodeFormatterMap.TryGetValue(this._countryCode, out pnf))
                        pnf = _countryCodeFormatterMap[0];

                    // Branches are tried in order: formatter exception, international prefix,
                    // local or long-distance prefix, then plain digits. In the exception case each
                    // "T" in the formatter's output becomes the local access code.
                    if (pnf.CheckExcept(address))
                    {
                        formattedNo = pnf.Format(formattedNo);
                        formattedNo = formattedNo.Replace("T", this._localAccessCode);
                    }
                    else if (!String.IsNullOrEmpty(intlRuleRegex.Match(address, 0, address.Length).Value))
                    {
                        // Once the prefix is stripped the number starts with its country code,
                        // which _formatCountryCode separates with a space.
                        formattedNo = intlRuleRegex.Replace(formattedNo, "");
                        formattedNo = _formatCountryCode(formattedNo);
                        foundSpecialFormat = true;
                    }
                    else if (!String.IsNullOrEmpty(localRuleRegex.Match(address, 0, address.Length).Value))
                    {
                        // Trace with country code 61 and area code "2": "98765432" becomes "61
                        // 298765432" in _buildNumber, "61  298765432" with a second space in
                        // _formatCountryCode, and "61 298765432" again after _formatAreaCode drops
                        // the first space. _formatCountryCode also runs on short numbers
                        // _buildNumber left without a country code, and throws if they start no
                        // listed code, so defaultAddress is returned.
                        formattedNo = localRuleRegex.Replace(formattedNo, "");
                        formattedNo = _buildNumber(formattedNo, out foundSpecialFormat);
                        formattedNo = _formatCountryCode(formattedNo);
                        formattedNo = _formatAreaCode(formattedNo);
                    }
                    else
                    {
                        // With no recognised prefix the digits are expanded by length using the
                        // location's country and area codes, or kept as they are.
                        formattedNo = _buildNumber(formattedNo, out foundSpecialFormat);
                    }

                    // Set for an international prefix, a leading "+", or eight or more digits.
                    if (foundSpecialFormat)
                    {
                        formattedNo = _addBrackets(formattedNo);
                        formattedNo = "+" + formattedNo;
                    }
                    // One pass replaces each pair of spaces with one, so a run of three spaces
                    // becomes two.
                    formattedNo = formattedNo.Replace("  ", " ");
                }
            }
            catch (Exception e)
            {
                InTouchApplicationLog.WriteEntry("Failed to canonise number: " + address + "\nException:\n" + e,
                                                    LogDetailLevel.Level_2, InTouchLogCategory.TAPI_Utility, InTouchEventIdOperation.Canonise_Failed, EventLogEntryType.Error);
                formattedNo = defaultAddress;
            }
            return formattedNo;
        }

        /// <summary>
        /// The three appended pieces are adjacent, so the result is the input with its first space
        /// removed, e.g. "61  298765432" becomes "61 298765432". It throws if there is no space or
        /// if fewer than _areaCodeLength characters follow it.
        /// </summary>
        private string _formatAreaCode(string address)
        {
            StringBuilder newAddress = new StringBuilder();
            newAddress.Append(address.Substring(0, address.IndexOf(' ')));
            newAddress.Append(address.Substring(address.IndexOf(' ') + 1, this._areaCodeLength));
            newAddress.Append(address.Substring(address.IndexOf(' ') + 1 + this._areaCodeLength));
            return newAddress.ToString();
        }

        /// <summary>
        /// Inserts a space after the country code at the start of a number stripped of its international prefix.
        /// </summary>
        private static string _formatCountryCode(string strippedNumber)
        {
            string formatted = "";
            Int16 oneDigitCode = 0;
            Int16 twoDigitCode = 0;
            // A failed parse leaves 0, which no list contains; input shorter than two characters
            // throws ArgumentOutOfRangeException here.
            Int16.TryParse(strippedNumber.Substring(0, 1), out oneDigitCode);
            Int16.TryParse(strippedNumber.Substring(0, 2), out twoDigitCode);

            // A one-digit code is used only when the first two digits do not start a listed
            // two- or three-digit code.
            if (oneDigitCountryCodes.Contains(oneDigitCode)
                && !twoDigitCountryCodes.Contains(twoDigitCode)
                && !threeDigitCountryCodes.Contains(twoDigitCode))
            {
                // "12345" gives "1 2345", while "81234" gives "81 234" because 81 is listed as a
                // two-digit code.
                formatted = strippedNumber.Insert(1, " ");
            }
            else if (twoDigitCountryCodes.Contains(twoDigitCode))
            {
                formatted = strippedNumber.Insert(2, " ");
            }
            else if (threeDigitCountryCodes.Contains(twoDigitCode))
            {
                // Three-digit codes are recognised by their first two digits, so "35312" gives
                // "353 12".
                formatted = strippedNumber.Insert(3, " ");
            }
            else
            {
                throw new ArgumentException("Invalid stripped number passed to _formatCountryCode(" + strippedNumber + "), country code not found");
            }
            return formatted;
        }

        /// <summary>
        /// The one- and two-digit lists hold whole country codes; the three-digit list holds the
        /// first two digits of three-digit codes.
        /// </summary>
        private static int[] cOneDigitCountryCodes = { 1, 8 };
        private static List<int> oneDigitCountryCodes = new List<int>(cOneDigitCountryCodes);
        private static int[] cTwoDigitCountryCodes = { 20, 27, 28, 30, 31
            , 32, 33, 34, 36, 38, 39, 40, 41, 43, 44, 45, 46, 47, 48, 49
            , 51, 52, 53, 54, 55, 56, 57, 58
            , 60, 61, 62, 63, 64, 65, 66
            , 81, 82, 83, 84, 86, 89
            , 91, 92, 93, 94, 95, 98, 99 };
        private static List<int> twoDigitCountryCodes = new List<int>(cTwoDigitCountryCodes);
        /// <summary>
        /// 95 is in both this list and the two-digit list; _formatCountryCode checks the two-digit
        /// list first, while TranslateAddress checks only this list.
        /// </summary>
        private static int[] cThreeDigitCountryCodes = { 21, 22, 23, 24, 25
            , 26, 29, 35, 37, 42, 50, 59, 67, 68, 69
            , 80, 85, 87, 88, 90, 96, 95 };
        private static List<int> threeDigitCountryCodes = new List<int>(cThreeDigitCountryCodes);
        /// <summary>
        /// Location country codes whose international prefix pattern is fixed in
        /// _generateIntlRuleRegex instead of being derived from the TAPI rule.
        /// </summary>
        private static int[] cExceptionCountryCodes = { 33, 55, 82, 591, 886 };
        private static List<int> exceptionCountryCodes = new List<int>(cExceptionCountryCodes);

        /// <summary>
        /// Build the number based on next 3 digits as country code, followed by 2 digits as area code, then the phone number
        /// </summary>
        /// <param name="number"></param>
        /// <returns></returns>
        private string _buildNumber(string number, out bool foundSpecialFormat)
        {
            // Expansion works from the end: the last eight digits form the local part, a ninth or
            // tenth digit before them is kept, and digits before the last ten are dropped; exactly
            // eight digits get the location's area code in front. Numbers of eight or more digits
            // get "<country code> " prepended and set foundSpecialFormat.
            foundSpecialFormat = false;
            // Keeps only digits, '*', '#' and '+', so separators and letters vanish; an empty
            // result makes the index below throw, which GetFullCanonical catches.
            Regex numericPlusStar = new Regex("[^0-9*#+]");
            string formattedNumber = numericPlusStar.Replace(number, "");

            if (formattedNumber[0] == '+')
            {
                formattedNumber = formattedNumber.Remove(0, 1);
                formattedNumber = _formatCountryCode(formattedNumber);
                foundSpecialFormat = true;
            }
            else if (formattedNumber[0] != '*' && formattedNumber[0] != '#')
            {
                string localPart = formattedNumber;
                if (formattedNumber.Length >= 4)
                {
                    localPart = formattedNumber.Substring(formattedNumber.Length - 4, 4);
                    if (formattedNumber.Length >= 8)
                    {
                        foundSpecialFormat = true;
                        localPart = formattedNumber.Substring(formattedNumber.Length - 8, 4) + localPart;
                        if (formattedNumber.Length >= 9)
                        {
                            // Both ten-digit branches take the same two digits, so any length of
                            // ten or more keeps exactly the last ten: "610298765432" gives local
                            // part "0298765432".
                            if (formattedNumber.Length >= 10 && formattedNumber.Length - this._areaCode.Length >= 10)
                                localPart = formattedNumber.Substring(formattedNumber.Length - 10, 2) + localPart;
                            else if (formattedNumber.Length >= 10)
                                localPart = formattedNumber.Substring(formattedNumber.Length - 10, 2) + localPart;
                            else
                                localPart = formattedNumber.Substring(formattedNumber.Length - 9, 1) + localPart;
                        }
                        else    // length = 8
                        {
                            // With exactly eight digits the Substring is empty, so only the area
                            // code is prefixed: "98765432" with area "2" gives "298765432".
                            localPart = this._areaCode + formattedNumber.Substring(0, formattedNumber.Length - 8) + localPart;
                        }
                        // The int country code is written without "+", e.g. "61 298765432";
                        // GetFullCanonical adds the "+".
                        formattedNumber = this._countryCode + " " + localPart;

                    }
                    else    // length = 4
                    {
                        // Fewer than eight digits leaves the number unchanged and foundSpecialFormat
                        // false, so no "+" is added.
                        formattedNumber = formattedNumber.Substring(0, formattedNumber.Length - 4) + localPart;
                    }
                }
            }
            return formattedNumber;
        }

        /// <summary>
        /// Only numbers containing a space, that is already split after the country code, go to
        /// PhoneNumberFormatterCore.Format; others are returned unchanged.
        /// </summary>
        private static string _addBrackets(string formattedNumber)
        {
            string newNumber = formattedNumber;
            if (newNumber.Contains(" "))
            {
                //GetFullCanonical has already conducted country specific processing
                //so we can call the base formatter directly
                newNumber = PhoneNumberFormatterCore.Format(formattedNumber);
            }
            return newNumber;
        }

        /// <summary>
        /// Builds the start-anchored regex for the international dialing prefix that
        /// GetFullCanonical detects and strips.
        /// </summary>
        private Regex _generateIntlRuleRegex(string intlRule)
        {
            string pattern = "^";

            // For these location countries the pattern is fixed and intlRule is ignored.
            if (exceptionCountryCodes.Contains(this._countryCode))
            {
                switch (this._countryCode)
                {
                    case 33:        //France flight international code = 00
                        pattern += "00[0-9]{1}";
                        break;
                    case 55:        //Brazil has 8 as part of the International Access Code  i.e. 81[0-9]{2}
                        pattern += "00[0-9]{2}";   // no trunk code
                        break;
                    case 82:        // South Korea
                        pattern += "00([3,7]{1}[0-9]{2}|[1,2,5,6,8]{1})";
                        break;
                    case 886:       //Taiwan international code = 02 05 06 07 09 19
                        pattern += "0(02|05|06|07|09|19)";
                        break;
                    case 591:       //Bolivia LCA is four digits, international rule is 001[0-9]{1}, so specify country code as exception
                        pattern += "001[0-9]{1}";   // no trunk code
                        break;
                    default:
                        break;
                }
                return new Regex(pattern);
            }

            // Rule letters and symbols in this class are removed, and "S" is then widened to up to
            // five arbitrary characters. E.g. access code "9" and rule "0011EFG" give
            // "^(9){0,1}0011", matching both "0011..." and "90011...".
            Regex metaCharacters = new Regex("[ABCDEFGHIPTW*#,!@$?]");
            //intlAccessCode may appear in the phone number and should be optional.
            pattern += "(" + this._intlAccessCode + "){0,1}";
            string intRuleWithoutMetaChars = metaCharacters.Replace(intlRule, "");
            intRuleWithoutMetaChars = intRuleWithoutMetaChars.Replace("S", ".{0,5}");   // field width from 0 to 5 digits
            pattern += intRuleWithoutMetaChars;

            return new Regex(pattern);
        }

        private Regex _generateLocalRuleRegex(string localRule)
        {
            string pattern = "^";
            Regex metaCharacters = new Regex("[ABCDEFGHIPTW*#,!@$?]");
            //localAccessCode may appear in the phone number and should be optional.
            pattern += this._localAccessCode + "{0,1}";
            string localRuleWithoutMetaChars = metaCharacters.Replace(localRule, "");
            localRuleWithoutMetaChars = localRuleWithoutMetaChars.Replace("N", ".{0,5}");   // field width from 0 to 5 digits
            pattern += localRuleWithoutMetaChars;

            return new Regex(pattern);
        }

        /// <summary>
        /// Returns false and leaves every field unchanged when no current location exists, so
        /// values from an earlier read stay in use.
        /// </summary>
        private bool _getTAPIData()
        {
            if (_mgr.LocationInformation.CurrentLocation != null)
            {
                this._areaCode = _mgr.LocationInformation.CurrentLocation.CityCode.ToString();
                this._areaCodeLength = _mgr.LocationInformation.CurrentLocation.CityCode.Length;
                this._countryCode = _mgr.LocationInformation.CurrentLocation.Country.CountryCode;
                this._localAccessCode = _mgr.LocationInformation.CurrentLocation.LocalAccessCode;
                this._intlAccessCode = _mgr.LocationInformation.CurrentLocation.LongDistanceAccessCode;
                this._localRule = _mgr.LocationInformation.CurrentLocation.Country.SameAreaCodeRules;
                this._longDistanceRule = _mgr.LocationInformation.CurrentLocation.Country.LongDistanceRules;
                this._intlRule = _mgr.LocationInformation.CurrentLocation.Country.InternationalRules;
                return true;
            }
            return false;
        }


        /// <summary>
        /// Synchronises the Tapi settings with those held in Windows.
        /// </summary>
        public void Reinit()
        {
            try
            {
                // Only TypeInitializationException is caught; other exceptions reach the caller.
                _mgr.Initialize();
                if (!_getTAPIData())
                {
                    // With no location, TAPI's translate dialog is shown with no owner window and
                    // the location is read again; a second failure is not reported.
                    _mgr.TranslateDialog(IntPtr.Zero);
                    _getTAPIData();
                }
            }
            catch (System.TypeInitializationException e)
            {
                e.ToString();  //Remove exception in static constructor
            }
        }

        /// <summary>
        /// Static, but filled by the private constructor when the single instance is built; both
        /// public methods look formatters up in it.
        /// </summary>
        private static Dictionary<int, IPhoneNumberFormatter> _countryCodeFormatterMap;
    }
}
