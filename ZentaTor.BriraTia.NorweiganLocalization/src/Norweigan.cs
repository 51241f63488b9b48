/*
 * Plugs a language into LanguageBase by returning Dictionary's ResourceManager from the override
 * and reporting Conf.LanguageId.Norweigan as its identifier.
 */
using ZentaTor.Localization;

namespace ZentaTor.BriraTia.NorweiganLocalization
{
    internal class Norweigan : LanguageBase
    {
        protected override System.Resources.ResourceManager GetResourceManager()
        {
            return Dictionary.ResourceManager;
        }

        public override Conf.LanguageId LanguageId
        {
            get { return Conf.LanguageId.Norweigan; }
        }
    }
}
