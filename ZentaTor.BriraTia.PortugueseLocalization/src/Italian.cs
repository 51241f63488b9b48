/*
 * Defines a language whose strings come from the Portuguese dictionary resources and which reports
 * the Portuguese language identifier.
 */
namespace ZentaTor.BriraTia.PortugueseLocalization
{
    internal class Italian : ZentaTor.Localization.LanguageBase
    {

        #region LanguageBase Overrides
        protected override System.Resources.ResourceManager GetResourceManager()
        {
            // The shared resource manager of the Portuguese Dictionary resources is returned, so
            // string lookups made through this override resolve against those resources.
            return BriraTia.Portuguese.Dictionary.ResourceManager;
        }
        #endregion

        #region ILanguage Members
        public override ZentaTor.BriraTia.Conf.LanguageId LanguageId
        {
            // The language is registered and selected under the Portuguese identifier.
            get { return ZentaTor.BriraTia.Conf.LanguageId.Portuguese; }
        }
        #endregion
    }
}
