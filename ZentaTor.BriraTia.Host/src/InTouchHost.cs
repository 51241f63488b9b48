/*
 * Builds and runs the host that links every child service of a LANCTE dependency tree. The
 * constructor wires everything up on the constructing thread's dispatcher: the log level from the
 * registry, each child node's contact provider, service-fault and node-state events, and LANCTE
 * missed-call listeners. Initialize and Uninitialize then start and stop the providers, the shared
 * MultiTimer and the tree in a fixed order. The query members (services, facilities) scan the
 * tree's child nodes on every call. Configuration changes are routed by section type through two
 * dictionaries: a validator first, then a change handler.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Threading;

using Microsoft.Win32;
using ZentaTor.BriraTia.Conf;
using ZentaTor.BriraTia.Host.Construction;
using ZentaTor.BriraTia.Host.HostConfiguration;
using ZentaTor.BriraTia.LogUtils;
using ZentaTor.BriraTia.Model;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Model.MissedCalls;
using ZentaTor.BriraTia.Model.Services;
using ZentaTor.BriraTia.Outlook;
using ZentaTor.BriraTia.Outlook.Contacts;
using ZentaTor.BriraTia.Skype;
using ZentaTor.Localization;
using ZentaTor.BriraTia.LANCTE;
using ZentaTor.BriraTia.LANCTE.MissedCalls;
using ZentaTor.BriraTia.Utils;
using ZentaTor.BriraTia.LANCTE.Telephony;
using ZentaTor.BriraTia.Utils.Timers;
using ZentaTor.BriraTia.Model.Facilities;
using Microsoft.Office.Interop.Outlook;

namespace ZentaTor.BriraTia.Host
{
    /// <summary>
    /// Represents the PhoneStar host...
    /// </summary>
    public class InTouchHost : IPhoneStarHost
    {
        // The root of the dependency tree for our services...
        private LancteDependencyNode _inTouchServiceDependencyTree = null;

        // Our root contact provider...
        private RootContactProvider _rootContactProvider = null;
        // Our missed calls provider...
        private MissedCallsProvider _missedCallsProvider = null;

        // Some IModel utility functions:
        private ModelHelpers _helperFunctions = null;

        // Called to gracefully handle faults...
        public event ServiceAPIStateChanged ServiceFaulting;

        // Called to indicate the current status of the plugin.
        public event EventHandler<InitializationActivityEventArgs> InitializationActivity;

        /// <summary>
        /// Our PhoneStar object...
        /// </summary>
        public InTouchHost()
        {
            // Runs first so that the startup trace entry below is filtered by the level configured
            // in the registry, not by the logs' defaults.
            InTouchHost.UpdateLogDetailLevelFromRegistry();

            string version = "";
            try
            {
                Assembly asm = null;
                // The plugin version comes from InTouchPlugin.dll in this assembly's folder,
                // loaded reflection-only. Any failure, such as a missing file, leaves "Unknown" in
                // the startup and shutdown entries.
                asm = Assembly.ReflectionOnlyLoadFrom(_resolveRealCodeBase() + "\\InTouchPlugin.dll");
                AssemblyName asmName = asm.GetName();
                version = asmName.Version.ToString();
            }
            catch(Exception e)
            {
                e.ToString();
                version = "Unknown";
            }

            string startTime = string.Empty;
            try
            {
                // Gives the local date and long time joined by one space; any exception gives
                // "Unknown" instead.
                startTime = DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString();
            }
            // Don't trust the built in culture info code, if this doesn't work (which it might for some windows versions), then that's it...
            // We'll still be able to run....
            catch
            {
                startTime = "Unknown";
            }

            InTouchApplicationLog.WriteTraceEntry("InTouch starting...\n" +
                "    Version: " + version + "\n" +
                "    Local time: " + startTime,
                LogDetailLevel.DetailLevel2,
                InTouchLogCategory.InTouchHost,
                InTouchEventIdOperation.Other,
                System.Diagnostics.EventLogEntryType.Information);

            // Any exception in this block is logged and swallowed, so the host object is still
            // created, and fields assigned after the failing step stay null.
            try
            {
                // The tree is bound to the dispatcher of the thread running this constructor, so
                // that thread becomes the main thread for the providers, missed calls and the BLF
                // manager.
                _inTouchServiceDependencyTree = new LancteDependencyNode(System.Windows.Threading.Dispatcher.CurrentDispatcher);
                // Exceptions that reach the main dispatcher are logged and marked handled instead
                // of ending the process.
                _inTouchServiceDependencyTree.MainThreadDispatcher.UnhandledException += _handleDispatcherException;
                _inTouchServiceDependencyTree.StateChanged += _handleLancteNodeStateChange;

                // Setup all the PhoneStarConfiguration change handlers...
                _initializeOptionsHandlers();

                // The missed-calls provider is built on the root contact provider, so the root
                // must exist first, and both share the tree's main dispatcher.
                _rootContactProvider = new RootContactProvider(_inTouchServiceDependencyTree.MainThreadDispatcher);
                _missedCallsProvider = new MissedCallsProvider(_rootContactProvider);

                _missedCallsProvider.MainThreadDispatcher = _inTouchServiceDependencyTree.MainThreadDispatcher;

                // Create helper functions for 3rd parties...
                _helperFunctions = new ModelHelpers(this);

                // Each of our direct children 
                // (whose names are specified in the phonestar.conf configuration object)...
                IServiceDependencyTree[] nodes = _inTouchServiceDependencyTree.ToArray();

                // Visits every child node of the root, so each child's contact provider, events
                // and missed-call listener are registered exactly once during construction.
                foreach (IServiceDependencyTree node in nodes)
                {
                    // Add the contact provider from this node...
                    if (node.Application.ContactProvider != null)
                    {
                        // Child contact providers are merged under the root. An Outlook provider
                        // also gets a reference back to the root.
                        _rootContactProvider.AddContactProvider(node.Application.ContactProvider);
                        if (node.Application.ContactProvider is OutlookContactProvider)
                            (node.Application.ContactProvider as OutlookContactProvider).RootContactProvider = _rootContactProvider;
                    }

                    // Listen for service events...
                    node.Application.Service.ServiceAPIStateChanged += new ServiceAPIStateChanged(_handleServiceApiStateChanged);

                    // Register for dependency tree state changed events (so we can report on dependency tree startup && shutdown...)
                    node.StateChanged += _handleDependencyNodeStateChanged;

                    // Missed calls listener for the phone system...
                    if (node.Application.ServiceType == ServiceType.LANCTE)
                    {
                        // Only LANCTE nodes contribute a missed-call listener, built on that
                        // node's telephony facility.
                        LANCTETelephonyFacility lanctePhonesys =
                            node.Application.GetFacilityByClrType<LANCTETelephonyFacility>();
                        MissedCallsProvider.MissedCallListeners.Add(new LANCTEMissedCallsListener(lanctePhonesys));
                    }
                }

                // Presence is tracked for the root provider's own contact, which exists once the
                // child providers have been added.
                _presenceController = new PresenceController(_rootContactProvider.MyContact);
                // Set the BLF manager to use the host's main thread dispatcher
                Utils.BLFManager.BLFManager.Instance.MainThreadDispatcher = _inTouchServiceDependencyTree.MainThreadDispatcher;
            }
            catch (Exception e)
            {
                // Construction failures go only to the host log at level 1 and are not rethrown.
                ApplicationLog<HostLogCategories>.WriteEntry(
                "Unhandled exception while constructing host: " + e,
                LogDetailLevel.DetailLevel1, HostLogCategories.HostConstruction,
                0, System.Diagnostics.EventLogEntryType.Error);
            }
        }

        // Gracefully handle dispatcher exceptions in the main thread...
        private void _handleDispatcherException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Setting Handled keeps the dispatcher running after the failure has been logged.
            ApplicationLog<HostLogCategories>.WriteEntry("Unhandled exception in main thread dispatcher: " + e.Exception, LogDetailLevel.DetailLevel1, HostLogCategories.MainThread, 0, System.Diagnostics.EventLogEntryType.Error);
            // Just catch it so we don't crash InTouch!!
            e.Handled = true;
        }

        /// <summary>
        /// Forwards only a change into Faulted from some other state. Faulted to Faulted and every
        /// other state are dropped, so services starting in an invalid state raise nothing.
        /// </summary>
        private void _handleServiceApiStateChanged(IThirdPartyService sender, ServiceAPIState old_state, ServiceAPIState new_state)
        {
            // The LANCTE and Skype services start in an invalid state, but we don't want to treat them as faulted...
            if (old_state != new_state && new_state == ServiceAPIState.Faulted)
                if (ServiceFaulting != null)
                    ServiceFaulting(sender, old_state, new_state);
        }

        // Handle state changes to the service tree...
        private void _handleDependencyNodeStateChanged(object sender, ServiceDependencyTreeStateChangedEventArgs e)
        {
            // Every node state change is re-raised as InitializationActivity, carrying the node
            // cast to IServiceDependencyTree (null if the sender is not one).
            if (InitializationActivity != null)
                InitializationActivity(this, new InitializationActivityEventArgs(sender as IServiceDependencyTree));
        }

        /// <summary>
        /// Created in the constructor from the root contact provider's own contact.
        /// </summary>
        private PresenceController _presenceController = null;

        // Currently unused..
        private void _handleLancteNodeStateChange(object sender, ServiceDependencyTreeStateChangedEventArgs e)
        {
        }

        /// <summary>
        /// Gets the root of the service dependency tree.
        /// </summary>
        public IServiceDependencyTree RootNode
        {
            get { return _inTouchServiceDependencyTree; }
        }

        public IMissedCallsProvider MissedCallsProvider
        {
            get { return _missedCallsProvider; }
        }

        public IRootContactProvider RootContactProvider
        {
            get { return _rootContactProvider; }
        }

        /// <summary>
        /// Walks every child node and merges all of its facilities of the given type into a new
        /// list, in node order. The list is empty when no node has one.
        /// </summary>
        public IEnumerable<IFacility> Facilities(FacilityType facility_type)
        {
            List<IFacility> returned_facilities = new List<IFacility>();

            IServiceDependencyTree[] service_nodes = _inTouchServiceDependencyTree.ToArray();
            
            foreach (IServiceDependencyTree node in service_nodes)
            {
                IEnumerable<IFacilityByFacilityType> facilities = node.Application.GetFacilityByFacilityType(facility_type);
                foreach (IFacilityByFacilityType service_facility in facilities)
                {
                    returned_facilities.Add(service_facility.Facility);
                }
            }

            return returned_facilities;
        }

        /// <summary>
        /// Builds a new list on each read, with one service per child node in node order.
        /// </summary>
        public IEnumerable<IThirdPartyService> Services
        {
            get
            {
                List<IThirdPartyService> returned_services = new List<IThirdPartyService>();
                IServiceDependencyTree[] service_nodes = _inTouchServiceDependencyTree.ToArray();
                foreach (var node in service_nodes)
                    returned_services.Add(node.Application.Service);
                return returned_services;
            }
        }

        /// <summary>
        /// Returns the first node's service whose runtime type is the given class or derives from
        /// it or implements it, and null when none matches.
        /// </summary>
        public IThirdPartyService GetServiceByType(Type service_class_or_interface)
        {
            IThirdPartyService returned_service = null;
            IServiceDependencyTree[] service_nodes = _inTouchServiceDependencyTree.ToArray();

            foreach (var node in service_nodes)
            {
                if (service_class_or_interface.IsAssignableFrom(node.Application.Service.GetType()))
                {
                    returned_service = node.Application.Service;
                    break;
                }
            }
            return returned_service;
        }

        /// <summary>
        /// Gathers every facility of every node whose ServiceType equals the argument, so several
        /// nodes of one type all contribute.
        /// </summary>
        public IEnumerable<IFacility> GetFacilitiesByServiceType(ServiceType type)
        {
            List<IFacility> returned_facilities = new List<IFacility>();
            IServiceDependencyTree[] service_nodes = _inTouchServiceDependencyTree.ToArray();

            foreach (var node in service_nodes)
            {
                if (node.Application.ServiceType == type)
                {
                    IEnumerable<IFacilityByFacilityType> facilities = node.Application.Facilities;
                    foreach (var node_facility in facilities)
                        returned_facilities.Add(node_facility.Facility);
                }
            }

            return returned_facilities;
        }

        public IModelHelpers HelperFunctions
        {
            get { return _helperFunctions; }
        }

        /// <summary>
        /// Matches exact runtime types only, not subclasses. The break leaves only the inner loop,
        /// so when several nodes have a match, the facility from the last such node is returned.
        /// Null when none matches.
        /// </summary>
        public IFacility GetFacilityByClrType(Type facility_type)
        {
            IFacility returned_facility = null;
            IServiceDependencyTree[] service_nodes = _inTouchServiceDependencyTree.ToArray();
            foreach (var node in service_nodes)
            {
                var facilities = node.Application.Facilities;
                foreach (var node_facility in facilities)
                {
                    if (node_facility.Facility.GetType() == facility_type)
                    {
                        returned_facility = node_facility.Facility;
                        break;
                    }
                }
            }
            return returned_facility;
        }

        /// <summary>
        /// Set either by SetOutlookApp before Initialize or by Initialize itself, then handed to
        /// every Outlook node.
        /// </summary>
        private _Application _outlookApp;

        /// <summary>
        /// Expected to run after construction and before Uninitialize. Steps run in order: timers,
        /// Outlook application, contact and missed-call providers, Outlook nodes, then the tree.
        /// </summary>
        public void Initialize()
        {
            MultiTimer.Instance.Start();

            // A new Outlook application is created only when SetOutlookApp has not already
            // supplied one. If creation fails, the error is logged and the field stays null.
            if (_outlookApp == null)
            {
                try
                {
                    _outlookApp = new ApplicationClass();
                }
                catch (Exception ex)
                {
                    ApplicationLog<HostLogCategories>.WriteEntry(
                        "Unhandled exception while initializeing the model: " + ex,
                        LogDetailLevel.DetailLevel1, HostLogCategories.HostConstruction,
                        0, System.Diagnostics.EventLogEntryType.Error);
                }
            }

            try
            {
                // Contacts initialize before missed calls. Uninitialize shuts them down in the
                // reverse order.
                _rootContactProvider.Initialize();
                _missedCallsProvider.Initialize();

                // Outlook nodes receive the application, which may be null after a failed
                // creation, before the tree's Initialize runs.
                OutlookDependencyNode[] outlookNodes = _inTouchServiceDependencyTree.GetChildNodesByType<OutlookDependencyNode>();
                if (outlookNodes.Length > 0)
                {
                    foreach (OutlookDependencyNode outlookNode in outlookNodes)
                        outlookNode.SetOutlookApp(_outlookApp);
                }

                _inTouchServiceDependencyTree.Initialize();
            }
            catch(Exception e)
            {
                // Any failure here is logged and stops the remaining steps, including tree
                // initialization.
                ApplicationLog<HostLogCategories>.WriteEntry("The following error occurred during host object initialization: " + e,
                    LogDetailLevel.DetailLevel1, HostLogCategories.HostConstruction, 0, System.Diagnostics.EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Providers are shut down first, then the tree, then the shared timer; finally the
        /// shutdown entry is traced.
        /// </summary>
        public void Uninitialize()
        {
            try
            {
                // Providers are uninitialized only while the root contact provider reports
                // Available.
                if (_rootContactProvider.Available == ServiceAvailabilityStatus.Available)
                {
                    _missedCallsProvider.Uninitialize();
                    _rootContactProvider.Uninitialize();
                }
            }
            catch (Exception e)
            {
                ApplicationLog<HostLogCategories>.WriteEntry(
                    "The following error occurred during host object un-initialization: " + e,
                    LogDetailLevel.DetailLevel1, HostLogCategories.HostConstruction, 0, System.Diagnostics.EventLogEntryType.Error);
            }

            // The tree is uninitialized even when the provider step above threw.
            if (_inTouchServiceDependencyTree != null)
                _inTouchServiceDependencyTree.Uninitialize();

            MultiTimer.Instance.Stop();
            string version = "";
            try
            {
                Assembly asm = null;
                // Reads the plugin version the same way the constructor does, giving "Unknown" on
                // any failure.
                asm = Assembly.ReflectionOnlyLoadFrom(_resolveRealCodeBase() + "\\InTouchPlugin.dll");
                AssemblyName asmName = asm.GetName();
                version = asmName.Version.ToString();
            }
            catch (Exception e)
            {
                e.ToString();
                version = "Unknown";
            }

            InTouchApplicationLog.WriteTraceEntry("InTouch Shutdown, Version: " + version,
                LogDetailLevel.DetailLevel2,
                InTouchLogCategory.InTouchHost,
                InTouchEventIdOperation.Other,
                System.Diagnostics.EventLogEntryType.Information);
        }

        /// <summary>
        /// Has effect only if called before Initialize, which creates its own application only when
        /// none is set. Null is rejected with ArgumentNullException.
        /// </summary>
        public void SetOutlookApp(_Application outlook_app)
        {
            if (outlook_app == null)
                throw new ArgumentNullException();

            _outlookApp = outlook_app;
        }

        /// <summary>
        /// This method gets the registry entry specifying the default Logging level
        /// </summary>
        public static void UpdateLogDetailLevelFromRegistry()
        {
            try
            {
                string subkey;

                // Registry.GetValue with a full key path returns null when the key does not exist,
                // and the default DetailLevel1 name when only the value is absent.
                subkey = "HKEY_CURRENT_USER\\SOFTWARE\\Minotra\\InTouch";

                // Strongly typed retrieval of the log level...
                object logLevelObj = Registry.GetValue(subkey, "Logging level", LogDetailLevel.DetailLevel1.ToString());

                // A string is matched against the LogDetailLevel names ignoring case. For example,
                // "detaillevel2" matches DetailLevel2 and sets all nine logs. A string that
                // matches no name changes nothing.
                if (logLevelObj is string)
                {
                    foreach (var level in Enum.GetValues(typeof(LogDetailLevel)))
                    {
                        if (level.ToString().ToLowerInvariant() == ((string)logLevelObj).ToLowerInvariant())
                        {
                            InTouchApplicationLog.LogLevel = (LogDetailLevel)level;
                            ApplicationLog<HostLogCategories>.LogLevel = (LogDetailLevel)level;
                            ApplicationLog<ConfLogCategories>.LogLevel = (LogDetailLevel)level;
                            ApplicationLog<LangLogCategories>.LogLevel = (LogDetailLevel)level;
                            ApplicationLog<OutlookLogCategories>.LogLevel = (LogDetailLevel)level;
                            ApplicationLog<ModelLogCategories>.LogLevel = (LogDetailLevel)level;
                            ApplicationLog<SkypeLogCategories>.LogLevel = (LogDetailLevel)level;
                            ApplicationLog<UtilsLogCategories>.LogLevel = (LogDetailLevel)level;
                            ApplicationLog<LogCategories>.LogLevel = (LogDetailLevel)level;
                            break;
                        }
                    }
                }
                else
                {
                    // Force the log level to detail 1, if not set...
                    Registry.SetValue(subkey, "Logging level", LogDetailLevel.DetailLevel1.ToString());
                    // A missing key or a non-string value is overwritten with the DetailLevel1
                    // name, but only the InTouch and host logs are reset here; the other logs keep
                    // their levels.
                    InTouchApplicationLog.LogLevel = LogDetailLevel.DetailLevel1;
                    ApplicationLog<HostLogCategories>.LogLevel = LogDetailLevel.DetailLevel1;
                }
            }
            catch
            {
                // Any registry failure falls back to level 1 for the InTouch and host logs only.
                InTouchApplicationLog.LogLevel = LogDetailLevel.DetailLevel1;
                ApplicationLog<HostLogCategories>.LogLevel = LogDetailLevel.DetailLevel1;
            }
        }

        #region PhoneStarConfiguration dynamic change handlers

        /// <summary>
        /// The three validators are empty and never throw, so each registered section always
        /// reaches its change handler.
        /// </summary>
        private void _validateLANCTESection(ConfigSectionBase section)
        {

        }

        private void _validateLangSection(ConfigSectionBase section)
        {
        }
        
        private void _validateDialingRulesSection(ConfigSectionBase section)
        {
        }

        /// <summary>
        /// Syncs the telephony facility's extensions with the new LANCTE section. Extensions whose
        /// raw number is not in the section are removed, then every non-empty number in the section
        /// is added as a local extension.
        /// </summary>
        private void _handleLANCTESectionChange(ConfigSectionBase section)
        {
            LANCTESection lanctesettings = section as LANCTESection;
            LANCTETelephonyFacility telephone = GetFacilityByClrType(typeof(LANCTETelephonyFacility)) as LANCTETelephonyFacility;
            var extns = telephone.Extensions;
            foreach (var e in extns)
            {                               
                if(!lanctesettings.Extensions.Contains(e.RawPhoneNumber))
                {
                    telephone.RemoveExtension(e);
                }                                
            }

            foreach (var e in lanctesettings.Extensions)
            {                
                if (!string.IsNullOrEmpty(e))
                {
                    telephone.AddLocalExtension(new PhoneNumberContactEntry(null, e));
                }
            }
        }
        private void _handleLangSectionChange(ConfigSectionBase section)
        {
            // Loads whatever language the section marks as active.
            LanguageSection languagesettings = section as LanguageSection;
            LanguageManager.Instance.LoadLanguage(languagesettings.ActiveLanguage);
        }
        private void _handleDialingRulesSectionChange(ConfigSectionBase section)
        {
            // Sections of any other type are ignored. Otherwise the three intra-company dialing
            // settings are copied into the static translation manager shared by all phone number
            // entries, with the length cast to int.
            DialingRulesSection dr_section = section as DialingRulesSection;
            if (dr_section != null)
            {
                PhoneNumberContactEntry.DialingTranslationManager.IntracompanyDialingEnabled = dr_section.IntraBCMDialingRulesEnabled;
                PhoneNumberContactEntry.DialingTranslationManager.IntracompanyPhoneNumberLength = (int)dr_section.IntraBCMLength;
                PhoneNumberContactEntry.DialingTranslationManager.IntracompanyDialingPrefix = dr_section.IntraBCMPrefix;
            }
        }

        /// <summary>
        /// Raised by the configuration singleton for every changed section. Sections without a
        /// registered validator are ignored even when a change handler exists.
        /// </summary>
        private void _handleConfigChanged(ConfigSectionBase section)
        {
            Type section_type = section.GetType();
            ILanguage lang = LanguageManager.Instance.CurrentLanguage;

            if (_optionsValidators.ContainsKey(section_type))
            {
                try
                {
                    // The validator runs before the change handler, so a throwing validator
                    // prevents the change from being applied.
                    _optionsValidators[section_type](section);

                    if (_optionsChangeHandlers.ContainsKey(section_type))
                    {
                        // The configuration cannot be rolled back if applying the change fails...
                        try
                        {
                            // A failure while applying the change is logged at level 2 and is not
                            // shown to the user.
                            _optionsChangeHandlers[section_type](section);
                        }
                        catch (Exception e)
                        {
                            InTouchApplicationLog.WriteEntry("Unhandled Exception Changing Options: " + e.ToString(),
                                LogDetailLevel.DetailLevel2,
                                InTouchLogCategory.InTouchHost,
                                InTouchEventIdOperation.Other,
                                System.Diagnostics.EventLogEntryType.Error);
                        }
                    }
                }
                catch (OptionsValidationException e)
                {
                    // Validation failures are shown to the user with localized text; the
                    // exception's MessageId selects the detail string.
                    System.Windows.Forms.MessageBox.Show(
                        string.Format(lang["Options_Validation_Error"], lang[e.MessageId]),
                        lang["Options_Validation_Failure"]);
                    InTouchApplicationLog.WriteEntry("OptionsValidationException thrown: " + e.ToString(),
                        LogDetailLevel.DetailLevel2,
                        InTouchLogCategory.InTouchHost,
                        InTouchEventIdOperation.Other,
                        System.Diagnostics.EventLogEntryType.Error);
                }
                catch (Exception e)
                {
                    InTouchApplicationLog.WriteEntry("Unhandled Options Validation Exception: " + e.ToString(),
                        LogDetailLevel.DetailLevel2,
                        InTouchLogCategory.InTouchHost,
                        InTouchEventIdOperation.Other,
                        System.Diagnostics.EventLogEntryType.Error);
                }
            }
        }

        /// <summary>
        /// Called from the constructor before the providers exist. Each of the three section types
        /// gets both a validator and a change handler, keyed by its exact runtime type.
        /// </summary>
        private void _initializeOptionsHandlers()
        {
            PhoneStarConfiguration.Instance.Changed += new OptionsChangedEventHandler(_handleConfigChanged);

            _optionsValidators = new Dictionary<Type, OptionsChangedEventHandler>();
            _optionsChangeHandlers = new Dictionary<Type, OptionsChangedEventHandler>();

            _optionsChangeHandlers.Add(typeof(LANCTESection), _handleLANCTESectionChange);
            _optionsChangeHandlers.Add(typeof(LanguageSection), _handleLangSectionChange);
            _optionsChangeHandlers.Add(typeof(DialingRulesSection), _handleDialingRulesSectionChange);

            _optionsValidators.Add(typeof(LANCTESection), _validateLANCTESection);
            _optionsValidators.Add(typeof(LanguageSection), _validateLangSection);
            _optionsValidators.Add(typeof(DialingRulesSection), _validateDialingRulesSection);
        }
        private static string _resolveRealCodeBase()
        {
            string codeBase = Assembly.GetExecutingAssembly().CodeBase;
            codeBase = codeBase.Replace("file:///", "");
            int strLastIndex = codeBase.LastIndexOf('/');
            codeBase = codeBase.Substring(0,strLastIndex);

            // convert '/' to '\'
            codeBase = codeBase.Replace("/", "\\");
            return codeBase;
        }
        #endregion

        /// <summary>
        /// Keyed by the section's exact runtime type and filled only by _initializeOptionsHandlers.
        /// </summary>
        private Dictionary<Type, OptionsChangedEventHandler> _optionsValidators = null;
        private Dictionary<Type, OptionsChangedEventHandler> _optionsChangeHandlers = null;
    }

}
