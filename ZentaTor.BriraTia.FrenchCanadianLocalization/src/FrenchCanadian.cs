/*
 * Plugs French Canadian into the localization base class by pairing the project's Dictionary
 * resource strings with the FrenchCanadian language id.
 */
using System.Collections.Generic;
using System.Resources;

namespace ZentaTor.BriraTia.FrenchCanadianLocalization
{
    class FrenchCanadian : ZentaTor.Localization.LanguageBase
    {
        protected override ResourceManager GetResourceManager()
        {
            // Returns the shared manager from the generated resources class rather than creating a
            // new one.
            return Properties.Dictionary.ResourceManager;
        }

        public override ZentaTor.BriraTia.Conf.LanguageId LanguageId
        {
            get
            {
                return BriraTia.Conf.LanguageId.FrenchCanadian;
            }
        }
    }
}
