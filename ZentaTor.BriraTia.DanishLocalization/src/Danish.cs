/*
 * Plugs Danish into the localization layer by overriding LanguageBase with the Dictionary
 * resources and the Danish language id.
 */
using System.Resources;
using ZentaTor.Localization;
using ZentaTor.BriraTia.Conf;
using ZentaTor.BriraTia.DanishLocalization.Properties;

namespace ZentaTor.BriraTia.DanishLocalization
{
	/// <summary>
	/// Summary description for Danish.
	/// </summary>
	internal class Danish : LanguageBase
	{
		protected override ResourceManager GetResourceManager()
		{
			// Danish strings are looked up through this resource manager.
			return Dictionary.ResourceManager;
		}

		public override LanguageId LanguageId => LanguageId.Danish;
	}
}
