/*
 * Supplies Swedish to the localization layer by overriding the two LanguageBase members: the
 * Swedish language id and the ResourceManager exposed by Dictionary.
 */
using System.Collections.Generic;
using System.Resources;
using ZentaTor.Localization;
using ZentaTor.BriraTia.Conf;

namespace ZentaTor.BriraTia.SwedishLocalization
{
    class Swedish : LanguageBase
    {
        protected override ResourceManager GetResourceManager()
        {
            return Dictionary.ResourceManager;
        }

        public override LanguageId LanguageId
        {
            get { return LanguageId.Swedish; }
        }
    }
}
