/*
 * Keeps, for each LanguageId, a localization assembly name and help file names, along with a
 * readable language name, the localization directory and the active language, and moves them to
 * and from an XML section. _setDefaults builds one entry for every LanguageId member and derives
 * the directory from the executing assembly's location. Load replaces the entries from Assembly
 * elements and falls back to the defaults when none are usable. Save writes the table back as
 * Assembly elements. Readable names come only from _setDefaults. The indexer and the
 * LocalizationDir and ActiveLanguage setters call FireModifiedEvent after storing a changed value.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;

namespace ZentaTor.BriraTia.Conf
{
    /// <summary>
    /// Save, Equals and CopyTo go over the keys present in the table, so the keys may have gaps
    /// from Default upward.
    /// </summary>
    public enum LanguageId
    {
        /// <summary>
        /// Members are stored in the LangId attribute by name (ToString on save, Enum.Parse on
        /// load), so renaming a member makes saved entries with the old name fail to parse, and
        /// Load skips them.
        /// </summary>
        Default,
        Danish,
        Dutch,
        FrenchCanadian,
        FrenchParisian,
        German,
        Italian,
        Norweigan,
        Portuguese,
        SpanishEuropean,
        SpanishLatin,
        Swedish
    }

    public class LanguageSection : ConfigSectionBase
    {
        #region Constructors & Destructors
        internal LanguageSection(PhoneStarConfiguration config)
            : base(config)
        {
            _setDefaults();
        }
        #endregion

        #region Private fields
        private Dictionary<LanguageId, AssemblyHelpPair> _localizationAssemblies = new Dictionary<LanguageId, AssemblyHelpPair>();
        /// <summary>
        /// Only _setDefaults fills this; Load and CopyTo do not touch it.
        /// </summary>
        private Dictionary<LanguageId ,string> _languageIdToReadableName = new Dictionary<LanguageId ,string>();

        /// <summary>
        /// The constructor replaces this value through _setDefaults, which builds the path from the
        /// assembly location.
        /// </summary>
        String _localizationDir = ".\\localization";
        /// <summary>
        /// Starts as LanguageId.Default, the zero value, until Load finds an entry marked Active or
        /// the setter changes it; _setDefaults does not reset it.
        /// </summary>
        LanguageId _activeLanguage;
        #endregion

        #region Private methods
        private void _setDefaults()
        {
            // Localization Files
            String localizationShort = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
            // The executing assembly's CodeBase URI is turned into a local file path, and a
            // localization subfolder is added to that path's directory.
            _localizationDir = Path.Combine(localizationShort, "localization");
     
            // Both tables are cleared before they are refilled, so repeated calls leave exactly
            // one entry per LanguageId member in each, twelve in all.
            _localizationAssemblies.Clear();
            _languageIdToReadableName.Clear();

            _localizationAssemblies.Add(LanguageId.Default, new AssemblyHelpPair("Default", "InTouch.pdf"));
            _languageIdToReadableName.Add(LanguageId.Default, "English (United States)");

            _localizationAssemblies.Add(LanguageId.Danish, new AssemblyHelpPair("Language(da-DK).dll", "InTouch(da-DK).pdf"));
            _languageIdToReadableName.Add(LanguageId.Danish, "Danish (Denmark)");

            _localizationAssemblies.Add(LanguageId.Dutch, new AssemblyHelpPair("Language(nl-NL).dll", "InTouch(nl-NL).pdf"));
            _languageIdToReadableName.Add(LanguageId.Dutch, "Dutch (Netherlands)");

            // The French and Spanish variants name the other variant's help file as a fallback;
            // the other languages pass only two names.
            _localizationAssemblies.Add(LanguageId.FrenchCanadian, new AssemblyHelpPair("Language(fr-CA).dll", "InTouch(fr-CA).pdf", "InTouch(fr-FR).pdf"));
            _languageIdToReadableName.Add(LanguageId.FrenchCanadian, "French (Canada)");

            _localizationAssemblies.Add(LanguageId.FrenchParisian, new AssemblyHelpPair("Language(fr-FR).dll", "InTouch(fr-FR).pdf", "InTouch(fr-CA).pdf"));
            _languageIdToReadableName.Add(LanguageId.FrenchParisian, "French (France)");

            _localizationAssemblies.Add(LanguageId.German, new AssemblyHelpPair("Language(de-DE).dll", "InTouch(de-DE).pdf"));
            _languageIdToReadableName.Add(LanguageId.German, "German (Germany)");

            _localizationAssemblies.Add(LanguageId.Italian, new AssemblyHelpPair("Language(it-IT).dll", "InTouch(it-IT).pdf"));
            _languageIdToReadableName.Add(LanguageId.Italian, "Italian (Italy)");

            _localizationAssemblies.Add(LanguageId.Norweigan, new AssemblyHelpPair("Language(no-bok).dll", "InTouch(no-bok).pdf"));
            _languageIdToReadableName.Add(LanguageId.Norweigan, "Norwegian (Bokm\u00e5l)");

            _localizationAssemblies.Add(LanguageId.Portuguese, new AssemblyHelpPair("Language(pt-PT).dll", "InTouch(pt-PT).pdf"));
            _languageIdToReadableName.Add(LanguageId.Portuguese, "Portuguese (Portugal)");

            _localizationAssemblies.Add(LanguageId.SpanishEuropean, new AssemblyHelpPair("Language(es-ES).dll", "InTouch(es-ES).pdf", "InTouch(es-MX).pdf"));
            _languageIdToReadableName.Add(LanguageId.SpanishEuropean, "Spanish (Spain)");

            _localizationAssemblies.Add(LanguageId.SpanishLatin, new AssemblyHelpPair("Language(es-MX).dll", "InTouch(es-MX).pdf", "InTouch(es-ES).pdf"));
            _languageIdToReadableName.Add(LanguageId.SpanishLatin, "Spanish (Mexico)");

            _localizationAssemblies.Add(LanguageId.Swedish, new AssemblyHelpPair("Language(sv-SE).dll", "InTouch(sv-SE).pdf"));
            _languageIdToReadableName.Add(LanguageId.Swedish, "Swedish");
        }
        #endregion

        #region Protected methods

        /// <summary>
        /// Clears only the assembly table; the readable names keep their values, and so does the
        /// directory unless a Dir attribute is present.
        /// </summary>
        protected override void Load(XmlElement xml_element)
        {
            _localizationAssemblies.Clear();
            XmlElement element = GetElement(xml_element);

            XmlAttribute locdirAttr = element.Attributes["Dir"];
            if (locdirAttr != null)
            {
                _localizationDir = locdirAttr.Value;
            }

            XmlNodeList nodeList = element.GetElementsByTagName("Assembly");
            // Each Assembly element, searched among all descendants, becomes one entry. Any
            // exception inside the try drops that element and the loop continues, for example a
            // missing LangId, Active, FileName or HelpFile attribute, an unknown language name, or
            // a second entry for the same language.
            for (int i = 0; i < nodeList.Count; i++)
            {
                try
                {
                    XmlElement childElement = (XmlElement)nodeList[i];
                    XmlAttribute langAttr = childElement.Attributes["LangId"];
                    XmlAttribute activeAttr = childElement.Attributes["Active"];
                    LanguageId lang = (LanguageId)Enum.Parse(typeof(LanguageId), langAttr.Value);
                    // The match on "true" is exact and case-sensitive, and with several active
                    // entries the last one wins. The language becomes active before the rest of
                    // the element is read, so it stays active even if the element is then dropped.
                    if (activeAttr.Value == "true")
                    {
                        _activeLanguage = lang;
                    }
                    XmlAttribute fileAttr = childElement.Attributes["FileName"];
                    XmlAttribute helpFileAttr = childElement.Attributes["HelpFile"];
                    String fallbackHelpFile = String.Empty;
                    if (childElement.HasAttribute("FallbackHelpFile"))
                    {
                        fallbackHelpFile = childElement.Attributes["FallbackHelpFile"].Value;
                    }
                    // just to make sure the attribute is correct
                    if (locdirAttr != null)
                    {
                        _localizationAssemblies.Add(lang, new AssemblyHelpPair(fileAttr.Value, helpFileAttr.Value, fallbackHelpFile));
                    }
                }
                catch (Exception)
                {
                }
            }

            // With no usable entry the defaults are rebuilt, and that also resets the directory.
            // For example, a Dir attribute present with every Assembly element malformed ends with
            // the assembly-based path, not the Dir just read.
            if (_localizationAssemblies.Count == 0)
            {
                _setDefaults();
            }

            base.Load(element);
        }

        /// <summary>
        /// Adjusts the state before writing: an empty directory becomes .\ and an empty table is
        /// refilled from the defaults, so there is content to write.
        /// </summary>
        protected override void Save(XmlElement xml_element)
        {
            if (String.IsNullOrEmpty(_localizationDir))
            {
                _localizationDir = @".\";
            }

            if (_localizationAssemblies.Count == 0)
            {
                _setDefaults();
            }

            XmlElement element = GetElement(xml_element);

            XmlAttribute locdirAttr = element.Attributes["Dir"];
            if (locdirAttr == null)
            {
                locdirAttr = element.OwnerDocument.CreateAttribute("Dir");
                element.Attributes.Append(locdirAttr);
            }
            locdirAttr.Value = _localizationDir;

            // Live node list: removing from the end keeps the indices of the remaining elements valid.
            XmlNodeList nodeList = element.GetElementsByTagName("Assembly");
            if (nodeList != null)
            {
                for (int i = nodeList.Count - 1; i >= 0; i--)
                {
                    element.RemoveChild(nodeList[i]);
                }
            }
            foreach (LanguageId key in _localizationAssemblies.Keys)
            {
                // Goes over the keys present, so a table with gaps saves the entries it holds.
                String fileName = _localizationAssemblies[key].AssemblyName;
                String helpFile = _localizationAssemblies[key].HelpFile;
                String fallbackHelpFile = _localizationAssemblies[key].FallbackHelpFile;
                // Entries without an assembly name are not written, so they are gone after the
                // next Load.
                if (!String.IsNullOrEmpty(fileName))
                {
                    XmlElement childElement = element.OwnerDocument.CreateElement("Assembly");
                    XmlAttribute fileNameAttr = element.OwnerDocument.CreateAttribute("FileName");
                    XmlAttribute helpFileAttr = element.OwnerDocument.CreateAttribute("HelpFile");
                    XmlAttribute fallbackHelpFileAttr = element.OwnerDocument.CreateAttribute("FallbackHelpFile");
                    XmlAttribute languageIdAttr = element.OwnerDocument.CreateAttribute("LangId");
                    XmlAttribute activeAttr = element.OwnerDocument.CreateAttribute("Active");
                    childElement.Attributes.Append(fileNameAttr);
                    childElement.Attributes.Append(helpFileAttr);
                    // FallbackHelpFile is attached only when non-empty; the value set on it below
                    // has no effect on the output if it was not attached.
                    if (!String.IsNullOrEmpty(fallbackHelpFile))
                    {
                        childElement.Attributes.Append(fallbackHelpFileAttr);
                    }
                    childElement.Attributes.Append(languageIdAttr);
                    childElement.Attributes.Append(activeAttr);
                    element.AppendChild(childElement);
                    fileNameAttr.Value = fileName;
                    helpFileAttr.Value = helpFile;
                    fallbackHelpFileAttr.Value = fallbackHelpFile;
                    // Only the entry equal to _activeLanguage is marked true; if that language has
                    // no entry in the table, every entry is written as false.
                    activeAttr.Value = (key == _activeLanguage) ? "true" : "false";
                    languageIdAttr.Value = key.ToString();
                }
            }
            base.Save(element);
        }

        /// <summary>
        /// Equal when base.Equals holds, the directories and entry counts match, and each language
        /// here maps to the very same AssemblyHelpPair instance in the other table
        /// (ReferenceEquals). So a CopyTo result compares equal, while a newly built pair with the
        /// same content does not. Throws ConfigException for an object that passes base.Equals but
        /// is not a LanguageSection.
        /// </summary>
        public override bool Equals(object obj)
        {
            Boolean _equals = false;
            if (base.Equals(obj))
            {
                LanguageSection obj_sec = obj as LanguageSection;
                if (obj_sec == null) throw new ConfigException("LanguageSection.Equals() has encountered a nasty bug! An object of different type was passed for comparison! Needs to be fixed momentarily.");
                if ((obj_sec._localizationAssemblies.Count == _localizationAssemblies.Count) && (obj_sec._localizationDir == this._localizationDir))
                {
                    _equals = true;
                    foreach (LanguageId key in _localizationAssemblies.Keys)
                        if (!obj_sec._localizationAssemblies.ContainsKey(key) || !ReferenceEquals(obj_sec._localizationAssemblies[key], _localizationAssemblies[key]))
                        {
                            _equals = false;
                            break;
                        }
                }
            }
            return _equals;
        }

        /// <summary>
        /// Copies the directory, the active language and the table entries; the destination's table
        /// is refilled with the same AssemblyHelpPair references, which is what lets Equals match
        /// afterwards.
        /// </summary>
        public override void CopyTo(ConfigSectionBase section)
        {
            base.CopyTo(section);
            LanguageSection dest_obj = section as LanguageSection;
            if (section == null) throw new ConfigException("LanguageSection.CopyTo() has encountered a nasty bug! An object of different type was passed for comparison! Needs to be fixed momentarily.");
            dest_obj._localizationDir = this._localizationDir;
            dest_obj._localizationAssemblies.Clear();
            foreach (KeyValuePair<LanguageId, AssemblyHelpPair> pair in _localizationAssemblies)
            {
                dest_obj._localizationAssemblies.Add(pair.Key, pair.Value);
            }
            dest_obj._activeLanguage = _activeLanguage;
        }
        #endregion

        #region Public properties

        public AssemblyHelpPair this[LanguageId lang_id]
        {
            get
            {
                // A language without an entry throws KeyNotFoundException from the dictionary.
                return _localizationAssemblies[lang_id];
            }
            set
            {
                // A pair with an empty AssemblyName or HelpFile is rejected with ConfigException.
                // A different pair for a language already present replaces the old one, and a
                // language not yet present is added; both paths call FireModifiedEvent.
                if (!String.IsNullOrEmpty(value.AssemblyName) && !String.IsNullOrEmpty(value.HelpFile))
                {
                    if (_localizationAssemblies.ContainsKey(lang_id) && (!ReferenceEquals(_localizationAssemblies[lang_id], value)))
                    {
                        _localizationAssemblies[lang_id] = value;
                        this.FireModifiedEvent(this);
                    }
                    else
                    {
                        _localizationAssemblies.Add(lang_id, value);
                        this.FireModifiedEvent(this);
                    }
                }
                else throw new ConfigException("A localization assembly must not be null or String.Empty!");
            }
        }

        /// <summary>
        /// Returns null for a language that has no readable name.
        /// </summary>
        public String GetReadableLanguageName(LanguageId lang)
        {
            if(_languageIdToReadableName.ContainsKey(lang))
            {
                return _languageIdToReadableName[lang];
            }
            return null;
        }

        public String LocalizationDir
        {
            get { return _localizationDir; }
            set
            {
                // Only a changed value is stored and reported, so assigning the same path raises
                // no modification.
                if (this._localizationDir != value)
                {
                    _localizationDir = value;
                    this.FireModifiedEvent(this);
                }
            }
        }

        public LanguageId ActiveLanguage
        {
            get { return _activeLanguage; }
            set
            {
                // The value is not checked against the table, so a language without an entry can
                // be made active, and Save then marks no entry as active.
                if (_activeLanguage != value)
                {
                    _activeLanguage = value;
                    this.FireModifiedEvent(this);
                }
            }
        }

        public IEnumerable<LanguageId> Languages
        {
            // A live view of the table's keys; adding a language through the indexer while
            // enumerating this view throws.
            get { return _localizationAssemblies.Keys; }
        }

        public override String ReadableName
        {
            get { return "Conf_LanguageSectionTitle"; }
        }

        public override String HelpMessage
        {
            get { return "Conf_LanguageSectionHelp"; }
        }
        #endregion
    }
}
