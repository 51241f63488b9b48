using System.Resources;

namespace ZentaTor.Localization
{
    /// <summary>
    /// The default (English) phrases, embedded as DefaultLanguage.resx; Language reads them through ResourceManager.
    /// </summary>
    internal class DefaultLanguage
    {
        private static ResourceManager _resourceManager;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (_resourceManager == null)
                    _resourceManager = new ResourceManager("ZentaTor.Localization.DefaultLanguage", typeof(DefaultLanguage).Assembly);
                return _resourceManager;
            }
        }
    }
}
