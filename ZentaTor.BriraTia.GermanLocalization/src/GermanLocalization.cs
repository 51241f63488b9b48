/*
 * Provides German as a localization language: its resources come from the Dictionary resource
 * manager, and LanguageId reports German.
 */
using System.Resources;
using Conf = ZentaTor.BriraTia.Conf;

namespace ZentaTor.BriraTia.GermanLocalization {
  class GermanLocalization : Localization.LanguageBase {
    protected override ResourceManager GetResourceManager() {
      return Dictionary.ResourceManager;
    }
    public override Conf.LanguageId LanguageId {
      get { return Conf.LanguageId.German; }
    }
  }
}
