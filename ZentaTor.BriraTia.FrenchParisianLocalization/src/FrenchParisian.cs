using System.Resources;
using System.Collections.Generic;
using ZentaTor.Localization;
using ZentaTor.BriraTia.FrenchParisianLocalization.Properties;

namespace ZentaTor.BriraTia.FrenchParisianLocalization
{
    /// <summary>
    /// Representation of the FrenchParisian localization
    /// </summary>
    class FrenchParisian : LanguageBase
    {
        /// <summary>
        /// return the ResourceManager of the FrenchParisian resource
        /// </summary>
        /// <returns>ResourceManager</returns>
        protected override ResourceManager GetResourceManager()
        {
            // Dictionary is the generated resource class from this assembly's Properties, so the
            // French strings come from its embedded resources rather than from the shared
            // localization assembly.
            return Dictionary.ResourceManager;
        }

        /// <summary>
        /// return the Language Id of this local
        /// </summary>
        public override ZentaTor.BriraTia.Conf.LanguageId LanguageId
        {
            get
            {
                // This value must match the French entry in Conf.LanguageId, or the wrong pack is
                // chosen.
                return ZentaTor.BriraTia.Conf.LanguageId.FrenchParisian;
            }
        }
    }
}
