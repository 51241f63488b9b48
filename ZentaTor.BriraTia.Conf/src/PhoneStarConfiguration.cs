/*
 * Provides the process-wide configuration root: a static singleton that owns five sections, loads
 * them from a main XML file in a per-user application-data folder and writes them back. A second
 * instance, built without file access, serves as a cached copy. Load and each forced save copy the
 * current state into it, and Modified compares against it through Equals, so Save writes only when
 * something differs. Loading tries the main file, then the copy file, and otherwise writes the
 * current values out. Saving writes the copy file first and then copies it over the main file.
 */
using System;
using System.Xml;
using System.IO;

namespace ZentaTor.BriraTia.Conf
{
    #region Log
	/// <summary>
	/// The categories that the Options class uses.
	/// </summary>
	[ZentaTor.BriraTia.LogUtils.EventLogCategory]
	public enum	ConfLogCategories : short
    {
	    /// <summary>
	    /// Unable to create directory or a load/save error occurs.
	    /// </summary>
	    Critical_error = 0,

	    /// <summary>
	    /// Saving or loading configuration.
	    /// </summary>
	    Saving_and_Loading = 1,


	    /// <summary>
	    /// Unable to save a *.cfg file. Only happens when a disaster occurs.
	    /// </summary>
	    Noncritical_error = 2,
    }
    #endregion

    #region PhoneStarConfiguration class

    /// <summary>
    /// Receives the section that was passed to FireModifiedEvent.
    /// </summary>
    public delegate void OptionsChangedEventHandler(ConfigSectionBase section);

    public class PhoneStarConfiguration : ConfigSectionBase
    {
        #region Public constants List
        /// <summary>
        /// File names are appended directly to ConfigDir, which ends in a directory separator.
        /// </summary>
        public const String FileName = "SettingsMain.xml";
        public const String CacheFileName = "SettingsCopy.xml";
        public const String CompanyName = "Minotra";
        public const String ProductName = "InTouch";
        #endregion

        #region Singleton & Destructor
        /// <summary>
        /// The static initializer builds this, so the first use of the type runs the full load and
        /// save, including file access; an exception there surfaces as a
        /// TypeInitializationException.
        /// </summary>
        private static PhoneStarConfiguration _Instance = new PhoneStarConfiguration(); // initalize the singleton

        /// <summary>
        /// The cached copy must exist before Load, because Load and _ForceSaveOptions finish by
        /// copying into it. The sections must be added before Load so that there is something to
        /// fill. Save then writes only if the loaded state differs from that copy.
        /// </summary>
        protected PhoneStarConfiguration() : base(null) // singleton
        {
            _ChachedCopy = new PhoneStarConfiguration(true);
            _AddSections();
            this.Load();	// Load
            this.Save();	// Save
        }

        /// <summary>
        /// The flag only selects this overload: it adds sections but creates no cached copy and
        /// touches no file, which keeps the copy from building a copy of its own.
        /// </summary>
        private PhoneStarConfiguration(Boolean isCachedCopy) : base(null)
        {
            _AddSections();
        }
        #endregion

        #region Public properties
        /// <summary>
        /// The directory where all config files are loaded/saved from.
        /// </summary>
        public String ConfigDir
        {
            get
            {
                // The folder is worked out on first use and cached only once it exists; if that
                // fails, .\ is returned and the next call tries again.
                if (String.IsNullOrEmpty(_ConfigDir))
                {
                    // Use %appdata% as a configdir first, otherwise the .dll that loads confdll can't be overwritten
                    String configDir = System.IO.Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                        PhoneStarConfiguration.CompanyName + Path.DirectorySeparatorChar + PhoneStarConfiguration.ProductName + Path.DirectorySeparatorChar);
                    // The combined path ends with a separator, so ConfigDir + FileName gives a
                    // file inside the folder; the .\ fallback keeps that shape.
                    try
                    {
                        System.IO.Directory.CreateDirectory(configDir);
                    }
                    catch (Exception x)
                    {
                        ZentaTor.BriraTia.LogUtils.InTouchApplicationLog.WriteEntry("Unable to create application-data directory '" + configDir + ": " + x.Message,
                            ZentaTor.BriraTia.LogUtils.LogDetailLevel.Medium,
                            ZentaTor.BriraTia.LogUtils.InTouchLogCategory.UC_PhoneStar_Configuration,
                            ZentaTor.BriraTia.LogUtils.InTouchEventIdOperation.OperationError,
                            System.Diagnostics.EventLogEntryType.Error);
                    }

                    // Good lets assign this as the configdir
                    if (System.IO.Directory.Exists(configDir))
                    {
                        _ConfigDir = configDir;
                    }
                }

                if (String.IsNullOrEmpty(_ConfigDir))
                {
                    return @".\"; // Well all this has failed
                }
                return _ConfigDir;
            }
        }


        #endregion

        #region Singleton access methods
        public static PhoneStarConfiguration Instance
        {
            get { return _Instance; }
        }
        #endregion

        #region Section access operators
        /// <summary>
        /// Each operator returns the first section of the requested type, e.g.
        /// (LanguageSection)PhoneStarConfiguration.Instance.
        /// </summary>
        public static explicit operator LanguageSection(PhoneStarConfiguration o)
        {
            return (LanguageSection)o.GetSectionByType(typeof(LanguageSection))[0];
        }

        public static explicit operator HttpSMSSection(PhoneStarConfiguration o)
        {
            return (HttpSMSSection)o.GetSectionByType(typeof(HttpSMSSection))[0];
        }

        public static explicit operator VersionSection(PhoneStarConfiguration o)
        {
            return (VersionSection)o.GetSectionByType(typeof(VersionSection))[0];
        }

        public static explicit operator LANCTESection(PhoneStarConfiguration o)
        {
            return (LANCTESection)o.GetSectionByType(typeof(LANCTESection))[0];
        }

        public static explicit operator DialingRulesSection(PhoneStarConfiguration o)
        {
            return (DialingRulesSection)o.GetSectionByType(typeof(DialingRulesSection))[0];
        }
        #endregion

        #region Private methods
        private String _ConfigDir;
        private PhoneStarConfiguration _ChachedCopy;

        /// <summary>
        /// Populates the local section list with the configuration sections.
        /// </summary>
        private void _AddSections()
        {
            // Each configuration instance, the singleton and its cached copy alike, gets its own
            // section objects bound to itself.
            base.InnerSectionList.Add(new LanguageSection(this));
            base.InnerSectionList.Add(new LANCTESection(this));
            base.InnerSectionList.Add(new HttpSMSSection(this));
            base.InnerSectionList.Add(new VersionSection(this));
            base.InnerSectionList.Add(new DialingRulesSection(this));
        }

        private void _ForceSaveOptions()
        {
            ZentaTor.BriraTia.LogUtils.InTouchApplicationLog.WriteEntry("Saving config",
                ZentaTor.BriraTia.LogUtils.LogDetailLevel.Medium,
                ZentaTor.BriraTia.LogUtils.InTouchLogCategory.UC_PhoneStar_Configuration,
                ZentaTor.BriraTia.LogUtils.InTouchEventIdOperation.OperationInformation,
                System.Diagnostics.EventLogEntryType.Information);

            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("InTouchConfiguration");
            doc.AppendChild(root);
            this.Save(root);
            // The copy file is written completely before the main file is deleted and replaced by
            // a copy of it, so the copy file remains for Load's fallback if the main file goes
            // missing; file errors propagate to the caller.
            if (File.Exists(this.ConfigDir + PhoneStarConfiguration.CacheFileName))
                File.Delete(this.ConfigDir + PhoneStarConfiguration.CacheFileName);
            doc.Save(this.ConfigDir + PhoneStarConfiguration.CacheFileName);
            if (File.Exists(this.ConfigDir + PhoneStarConfiguration.FileName))
                File.Delete(this.ConfigDir + PhoneStarConfiguration.FileName);
            File.Copy(this.ConfigDir + PhoneStarConfiguration.CacheFileName,
                this.ConfigDir + PhoneStarConfiguration.FileName);
            // Save the cached version
            this.CopyTo(_ChachedCopy);
        }
        #endregion

        #region Private properties

        #endregion

        #region ConfigSectionBase overrides

        protected override void FireModifiedEvent(ConfigSectionBase section)
        {
            // Changed is raised only when there are subscribers.
            if (_Changed != null)
                _Changed(section);
        }

        public override String ReadableName
        {
            get { return String.Empty; }
        }

        public override String HelpMessage
        {
            get { return String.Empty; }
        }
        #endregion

        #region Public methods
        public void Load()
        {
            XmlDocument doc = new XmlDocument();
            try
            {
                // If neither file loads, the current in-memory values, which are the section
                // defaults at startup, are written to both files before loading continues.
                doc.Load(this.ConfigDir + PhoneStarConfiguration.FileName);
            }
            catch
            {
                try
                {
                    doc.Load(this.ConfigDir + PhoneStarConfiguration.CacheFileName);
                }
                catch
                {
                    _ForceSaveOptions(); // force a save of the default options
                }
            }

            // A document without this root element gets an empty one, so Load(root) runs on an
            // empty element.
            XmlElement root = doc["InTouchConfiguration"];
            if (root == null)
            {
                root = doc.CreateElement("InTouchConfiguration");
                doc.AppendChild(root);
            }
            this.Load(root);
            // The copy taken here is the baseline that Modified compares against.
            this.CopyTo(_ChachedCopy);
        }

        public void Save()
        {
            if (this.Modified)
            {
                _ForceSaveOptions();
            }
        }

        public Boolean Modified
        {
            // Compares the whole configuration with the cached copy through Equals, so it reflects
            // only what the sections' Equals methods check.
            get { return (!this.Equals(_ChachedCopy)); }
        }
        #endregion

        #region Events
        private OptionsChangedEventHandler _Changed;
        /// <summary>
        /// These explicit accessors wrap _Changed, which FireModifiedEvent invokes.
        /// </summary>
        public event OptionsChangedEventHandler Changed
        {
            add { _Changed += value; }
            remove { _Changed -= value; }
        }
        #endregion
    }
    #endregion
}
