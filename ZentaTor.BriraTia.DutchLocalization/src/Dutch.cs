/*
 * Defines the Dutch language for the base class by supplying the Dictionary resource manager as
 * its string source and reporting LanguageId.Dutch.
 */
using System.Collections.Generic;
using ZentaTor.Localization;
using System.Resources;
using ZentaTor.BriraTia.Conf;

namespace ZentaTor.BriraTia.DutchLocalization
{
    class Dutch :LanguageBase
    {
        protected override ResourceManager GetResourceManager()
        {
            return Dictionary.ResourceManager;
        }

        public override LanguageId LanguageId
	    {
            get { return LanguageId.Dutch; }
	    }
    }
}
