// Stand-in for the JulMar ATAPI library's TapiManager: Windows telephony (TAPI) and its dialling locations are an
// operating-system service that this machine lacks. It reports what TAPI reports on a machine with no telephony
// lines and no dialling location set: no current location, no lines.
using System;

namespace JulMar.Atapi
{
    public enum TranslationOptions
    {
        None = 0
    }

    public class NumberInfo
    {
        public string DisplayNumber { get; internal set; }
    }

    public class TapiLine
    {
        public NumberInfo TranslateNumber(string address, TranslationOptions options)
        {
            return new NumberInfo { DisplayNumber = address };
        }
    }

    public class TapiCountry
    {
        public int CountryCode { get; internal set; }
        public string SameAreaCodeRules { get; internal set; }
        public string LongDistanceRules { get; internal set; }
        public string InternationalRules { get; internal set; }
    }

    public class TapiLocation
    {
        public string CityCode { get; internal set; }
        public TapiCountry Country { get; internal set; }
        public string LocalAccessCode { get; internal set; }
        public string LongDistanceAccessCode { get; internal set; }
    }

    public class LocationInformation
    {
        public TapiLocation CurrentLocation { get; internal set; }
    }

    public class TapiManager
    {
        public TapiManager(string appName, bool useLatestVersion)
        {
            Lines = new TapiLine[0];
            LocationInformation = new LocationInformation();
        }

        public TapiLine[] Lines { get; private set; }

        public LocationInformation LocationInformation { get; private set; }

        public bool Initialize()
        {
            return true;
        }

        /// <summary>Would show the Windows dialling properties dialog; there is none here.</summary>
        public void TranslateDialog(IntPtr owner)
        {
        }
    }
}
