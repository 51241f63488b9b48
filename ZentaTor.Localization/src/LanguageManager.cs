/*
 * Holds the process-wide language state: a built-in default language and the currently active one,
 * owned by a singleton whose constructor loads the language named in configuration. LoadLanguage
 * switches languages by loading a separate assembly from the configured localization directory,
 * instantiating the first concrete class in it that implements an interface named ILanguage, then
 * raising LanguageChanged with the old and new ids. Switching to LanguageId.Default reuses the
 * built-in instance, which is also what LanguageBase falls back to for missing phrases.
 */
using System;
using System.IO;
using System.Reflection;
using System.Diagnostics;

using ZentaTor.BriraTia.Conf;
using ZentaTor.BriraTia.LogUtils;


namespace ZentaTor.Localization
{
    [EventLogCategory]
    public enum LangLogCategories : short
    {
        CriticalError = 00,
        NonCriticalError = 01,
        MissingNonDefaultStringError = 02
    }

    /// <summary>
    /// Handlers receive the id that was current before the switch and the id of the language now
    /// current.
    /// </summary>
    public delegate void LanguageManagerEventHandler(ILanguageManager sender, LanguageId old_lang, LanguageId new_lang);

    public interface ILanguageManager
    {
        /// <summary>
        /// Should be implemented as a <c>synchronized</c> function!
        /// </summary>
        event LanguageManagerEventHandler LanguageChanged;

        ILanguage DefaultLanguage {get;}
        ILanguage CurrentLanguage {get;}

        void LoadLanguage(LanguageId lang_id);
    }

	public class LanguageManager : ILanguageManager
    {
        #region ILanguageManager Members
        public event LanguageManagerEventHandler LanguageChanged;

        public ILanguage DefaultLanguage
        {
            get
            {
                return _defaultLanguage;
            }
        }

        public ILanguage CurrentLanguage
        {
            get
            {
                return _currentLanguage;
            }
        }

        /// <summary>
        /// Passing LanguageId.Default, or the id already loaded, does nothing except when switching
        /// back to the default. Every loading failure, including one thrown by a LanguageChanged
        /// handler, reaches callers as a LanguageError.
        /// </summary>
        public void LoadLanguage(LanguageId lang_id)
        {
            // Captured before any swap so the handler can be told which language was replaced.
            LanguageId oldLangId = _currentLanguage.LanguageId;
            if(lang_id != LanguageId.Default)
            {
                if(lang_id != _currentLanguage.LanguageId)
                {
                    LanguageSection langSection = (LanguageSection) PhoneStarConfiguration.Instance;
                    // The file name comes from the configuration entry for lang_id and is resolved
                    // relative to the configured localization directory.
                    string assemblyPath = Path.Combine(langSection.LocalizationDir, langSection[lang_id].AssemblyName);
                    if(File.Exists(assemblyPath))
                    {
                        try
                        {
                            Assembly newLanguageAssembly = Assembly.LoadFile(Path.GetFullPath(assemblyPath));
                            Type[] allTypes = newLanguageAssembly.GetTypes();
                            bool languageFound = false;
                            try
                            {
                                foreach(Type type in allTypes)
                                {
                                    // GetInterface matches the interface by its simple name, and
                                    // the loop stops at the first match, so an assembly with
                                    // several implementations uses whichever type GetTypes lists
                                    // first.
                                    if(type.IsClass && !type.IsAbstract && type.GetInterface(typeof(ILanguage).Name) != null)
                                    {
                                        // Activator.CreateInstance needs a public parameterless
                                        // constructor; without one the exception is caught below.
                                        _currentLanguage = (ILanguage) Activator.CreateInstance(type);
                                        languageFound = true;
                                        break;
                                    }
                                }
                            }
                            catch(Exception instantiationError)
                            {
                                throw new LanguageError("Could not instantiate the ILanguage object [assembly:" + assemblyPath + ",error:" + instantiationError.Message + "]");
                            }
                            if(!languageFound)
                                throw new LanguageError("Assembly [" + assemblyPath + "] does not contain non-abstract classes that implement ILanguage.");

                            //Send notification if necessary:
                            if(LanguageChanged != null)
                                LanguageChanged(this, oldLangId, _currentLanguage.LanguageId);
                        }
                        catch(Exception ex)
                        {
                            // This catch also wraps the LanguageErrors thrown above and any
                            // exception from a LanguageChanged handler; in the handler case the
                            // new language was already assigned and stays current.
                            throw new LanguageError("Could not load localization assembly [" + assemblyPath + "] because of the following error: [" + ex.Message + "].");
                        }
                    }
                    else
                        throw new LanguageError("Assembly path for [" + lang_id + "] is misconfigured: [" + assemblyPath + "].");
                }
            }
            else //Fall back to "default" (NO_LANGUAGE)
            {
                // Raises the event only when leaving a loaded language; asking for the default
                // while it is current does nothing.
                if(lang_id != oldLangId)
                {
                    _currentLanguage = _defaultLanguage;
                    if(LanguageChanged != null)
                        LanguageChanged(this, oldLangId, _currentLanguage.LanguageId);
                }
            }
        }
        #endregion

        /// <summary>
        /// Implement singleton:
        /// </summary>
        public static LanguageManager Instance {get {return _instance;}}
        private static LanguageManager _instance = new LanguageManager();

        /// <summary>
        /// Field initializers run before the constructor body, so the configuration is available
        /// when the active language is checked.
        /// </summary>
        private LanguageSection _langConf = (LanguageSection) PhoneStarConfiguration.Instance;

        private LanguageManager()
		{
            //Load default language:
            try
            {
                _defaultLanguage = new Language();

                //Once the default language is loaded, force-load the secondary language
                //specified in the configuration:
                _currentLanguage = _defaultLanguage;
                if(_langConf.ActiveLanguage != _currentLanguage.LanguageId && _langConf.ActiveLanguage != LanguageId.Default)
                {
                    // No LanguageChanged subscriber can exist yet, because the instance is not
                    // reachable until the constructor returns.
                    LoadLanguage(_langConf.ActiveLanguage);
                }
                
            }
            catch(Exception e)
            {
                // Failures are logged rather than thrown, so the singleton is still created even
                // when the configured language cannot be loaded.
                InTouchApplicationLog.WriteEntry("Could not load language dll: " + e, LogDetailLevel.NORMAL, InTouchLogCategory.LanguageLoad, InTouchEventIdOperation.Add, EventLogEntryType.Error);
            }
		}

        #region Private props:
        private ILanguage _defaultLanguage;
        private ILanguage _currentLanguage;
        #endregion
    }
}
