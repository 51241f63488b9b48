/*
 * Plugs Italian into the localization framework by giving it the resource manager for Italian
 * strings and reporting the Italian language identifier.
 */
using System.Resources;
using ZentaTor.Localization;
using ZentaTor.BriraTia.Conf;

namespace ZentaTor.BriraTia.ItalianLocalization {
    class Italian : LanguageBase {
        protected override ResourceManager GetResourceManager() {
            return Dictionary.ResourceManager;
        }
        public Italian() {
        }

        /// <summary>
        /// Returns the same fixed identifier on every call.
        /// </summary>
        public override LanguageId LanguageId {
            get { return LanguageId.Italian; }
        }
    }
}
