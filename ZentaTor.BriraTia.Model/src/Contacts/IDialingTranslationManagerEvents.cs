/*
 * Callback a registered listener receives when the dialing translation rules change.
 */
namespace ZentaTor.BriraTia.Model.Contacts
{
    public interface IDialingTranslationManagerEvents
    {
        void DialingTranslationManager_RulesChanged(object sender, TranslationRulesChangedArgs e);
    }
}
