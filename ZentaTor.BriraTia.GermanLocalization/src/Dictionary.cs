using System.Resources;

namespace ZentaTor.BriraTia.GermanLocalization
{
    /// <summary>
    /// The phrases of this language, embedded as Dictionary.resx; the language class reads them through ResourceManager.
    /// </summary>
    internal class Dictionary
    {
        private static ResourceManager _resourceManager;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (_resourceManager == null)
                    _resourceManager = new ResourceManager("ZentaTor.BriraTia.GermanLocalization.Dictionary", typeof(Dictionary).Assembly);
                return _resourceManager;
            }
        }
    }
}
