using System.Resources;

using ZentaTor.BriraTia.Conf;

namespace ZentaTor.Localization
{
	/// <summary>
	/// The built-in default language, with LanguageId.Default marking it as the fallback that every
	/// other language ends in.
	/// </summary>
	public class Language : LanguageBase
    {
        #region LanguageBase Members

        protected override ResourceManager GetResourceManager()
        {
            return DefaultLanguage.ResourceManager;
        }

        public override LanguageId LanguageId
        {
            get {return LanguageId.Default;}
        }
        #endregion

        internal Language() {}
    }
}
