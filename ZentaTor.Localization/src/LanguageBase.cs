/*
 * Implements phrase lookup by id on top of a resource manager that each concrete language supplies
 * through GetResourceManager. The indexer asks that manager for the phrase. A missing or failed
 * lookup is logged and, in a non-default language, answered by
 * LanguageManager.Instance.DefaultLanguage, while the default language itself answers with "???".
 * FormWithCount builds counted phrases through the indexer, first trying a separate singular entry
 * when the count is one.
 */
using System;
using System.Resources;
using System.Diagnostics;

using ZentaTor.BriraTia.Conf;
using ZentaTor.BriraTia.LogUtils;

namespace ZentaTor.Localization
{
    public abstract class LanguageBase : ILanguage
    {
        #region ILanguage Members

        #region Abstract methods (such as GetResourceManager())
        /// <summary>
        /// The concrete Language deriving from LanguageBase, must implement this method.
        /// </summary>
        protected abstract ResourceManager GetResourceManager();
        public abstract LanguageId LanguageId
        {
            get;
        }
        #endregion

        //Provide the String[string] index to fetch phrases from the dictionary:
        public string this[string phrase_id]
        {
            get
            {
                ResourceManager resourceManager = GetResourceManager();
                if(resourceManager != null)
                {
                    string retVal = string.Empty;
                    bool whine_about_missing_phrase = false;
                    try
                    {
                        retVal = GetResourceManager().GetString(phrase_id);
                        // An empty string counts as missing just like null, so a blank resource
                        // entry also triggers logging and fallback.
                        whine_about_missing_phrase = (retVal == null || retVal.Length == 0);
                    }
                    catch
                    {
                        // Any exception from the lookup is handled as a missing phrase rather than
                        // passed to the caller.
                        whine_about_missing_phrase = true;
                    }
                    if(whine_about_missing_phrase)
                    {
                        if(LanguageId == LanguageId.Default)
                        {
                            InTouchApplicationLog.WriteEntry("No string with id [" + phrase_id + "] was found in " + this.GetType().Name, LogDetailLevel.NORMAL, InTouchLogCategory.Localization, InTouchEventIdOperation.Add, EventLogEntryType.Error);
                            retVal = "???";
                        }
                        else
                        {
                            InTouchApplicationLog.WriteEntry(string.Format("Phrase [{0}] not found in {1} dictionary, fell back to default", phrase_id, LanguageId.ToString()), LogDetailLevel.NORMAL, InTouchLogCategory.Localization, InTouchEventIdOperation.Add, EventLogEntryType.Warning);
                            // The manager's default language is a Language whose id is Default, so
                            // this second lookup ends at most in "???" and never falls back again.
                            retVal = LanguageManager.Instance.DefaultLanguage[phrase_id];
                        }
                    }
                    return retVal;
                }
                throw new LanguageError("The implementation of ResourceManager.GetResourceManager() has returned null. This is considered to be a nasty BUG! Fix it momentarily.");
            }
        }

        public virtual string FormWithCount(string phraseBase_id, int number)
        {
            // For number 1 a singular entry named by appending "One" is tried first, e.g.
            // "FilesOne" for base id "Files"; it is read only from this language's own resources,
            // with no logging or fallback.
            if(number == 1)
            {
                string retVal = string.Empty; //default value when there is no such phrase:

                //Try the "One" form:
                try
                {
                    retVal = GetResourceManager().GetString(phraseBase_id + "One");
                }
                catch {} //do nothing

                if(retVal != null && retVal.Length > 0)
                    return retVal;
            }
            // Otherwise the base phrase is a format string with the count as argument 0, e.g. "{0}
            // files" with 3 gives "3 files".
            return string.Format(this[phraseBase_id], number);
        }

        #endregion

        protected LanguageBase() {}
    }

}
