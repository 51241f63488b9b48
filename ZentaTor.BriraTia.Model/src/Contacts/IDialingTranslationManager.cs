/*
 * Declares the dialing service: intra-company settings, canonical and dialable forms of raw
 * numbers, and per-entry overrides keyed by PhoneNumberContactEntryID.
 */
namespace ZentaTor.BriraTia.Model.Contacts
{
    /// <summary>
    /// Turns phone numbers into dialable ones and keeps per-number overrides.
    /// </summary>
    public interface IDialingTranslationManager
    {
        bool IntracompanyDialingEnabled { get; set; }
        int IntracompanyPhoneNumberLength { get; set; }
        string IntracompanyDialingPrefix { get; set; }

        string GetFullCanonical(string ARawPhoneNumber);
        DialingTranslation TranslationRequired(string ARawPhoneNumber);
        /// <summary>
        /// Returns the dialable number and reports through the out parameter which translation was
        /// applied.
        /// </summary>
        string TranslateNumberForDialing(string ARawPhoneNumber, out DialingTranslation ATranslationPerformed);

        string GetOverrideForPhoneNumber(PhoneNumberContactEntryID ID);
        bool SetOverrideForPhoneNumber(PhoneNumberContactEntryID ID, string AOverridePhoneNumber);
        void ClearOverrideForPhoneNumber(PhoneNumberContactEntryID ID);

        /// <summary>
        /// Registers an object whose DialingTranslationManager_RulesChanged method receives rule
        /// changes.
        /// </summary>
        void RegisterWeakReferencedEventHandlers(IDialingTranslationManagerEvents AEventHandlers);
    }
}
