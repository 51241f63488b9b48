using System.Resources;

using ZentaTor.BriraTia.Conf;

namespace ZentaTor.Localization
{
	/// <summary>
	/// The built-in default language, with LanguageId.none marking it as the fallback that every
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
            get {return LanguageId.none;}
        }
        #endregion

        internal Language() {}
    }
}
