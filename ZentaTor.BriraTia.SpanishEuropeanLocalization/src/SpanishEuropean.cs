/*
 * Defines a LanguageBase subtype that pairs the LanguageId.SpanishEuropean identifier with the
 * resource manager exposed by Dictionary.
 */
using ZentaTor.BriraTia.Conf;
using ZentaTor.Localization;
using System.Resources;

namespace ZentaTor.BriraTia.SpanishEuropeanLocalization
{
    class SpanishEuropean : LanguageBase
    {
        protected override ResourceManager GetResourceManager() 
        {
            return Dictionary.ResourceManager; 
        }

        public override LanguageId LanguageId 
        {
            get { return LanguageId.SpanishEuropean; } 
        }
    }
}
