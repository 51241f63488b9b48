/*
 * Defines a language for the localization base class that reports the SpanishLatin identifier and
 * takes its strings from the resource manager of Dictionary.
 */
using System.Collections.Generic;
using System.Resources;

using ZentaTor.Localization;
using ZentaTor.BriraTia.Conf;

namespace ZentaTor.BriraTia.SpanishLatinLocalization
{
    class SpanishLatin : LanguageBase
    {
        protected override ResourceManager GetResourceManager()
        {
            return Dictionary.ResourceManager;
        }

        public override LanguageId LanguageId
        {
            get { return LanguageId.SpanishLatin; }
        }
    }
}
