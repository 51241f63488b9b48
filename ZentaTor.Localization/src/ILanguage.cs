using ZentaTor.BriraTia.Conf;

namespace ZentaTor.Localization
{
	/// <summary>
	/// Contract for a language dictionary that a library must implement before LanguageManager can
	/// load it.
	/// </summary>
	public interface ILanguage
	{
        /// <summary>
        /// Provides translation service for the containing application.
        /// </summary>
        string this[string phrase_id] {get;}
        LanguageId LanguageId {get;}
        
        /// <summary>
        /// Picks the singular form when number is 1; otherwise number fills the {0} placeholder.
        /// </summary>
        string FormWithCount(string phraseBase_id, int number);
    }

}
