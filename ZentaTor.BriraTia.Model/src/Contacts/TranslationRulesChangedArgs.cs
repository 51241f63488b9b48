/*
 * Event data naming which dialing translation types a rules change affected; the value is set once
 * in the constructor and exposed read-only.
 */
using System;

namespace ZentaTor.BriraTia.Model.Contacts
{
    public class TranslationRulesChangedArgs: EventArgs
    {
        private DialingTranslation _translationTypesAffected;

        public DialingTranslation TranslationTypesAffected
        {
            get
            {
                return _translationTypesAffected;
            }
        }

        public TranslationRulesChangedArgs(DialingTranslation ATranslationTypesAffected)
        {
            _translationTypesAffected = ATranslationTypesAffected;
        }
    }
}
