/*
 * Keeps one process-wide presenter that owns every InTouch part for the life of an Outlook
 * session. SetAddinModule must be called first: it stores the module and subscribes the handlers,
 * and nothing else runs until AddinStartupComplete. The _started flag is the shared gate. Startup
 * sets it only after every part exists, and each explorer and inspector handler does nothing while
 * it is false. _shutdown clears it first, so the two shutdown paths run the teardown at most once.
 */
using System;
using Outlook = Microsoft.Office.Interop.Outlook;
using ZentaTor.BriraTia.Host;
using ZentaTor.BriraTia.LANCTE.Service;
using ZentaTor.BriraTia.LANCTE.Telephony;
using ZentaTor.BriraTia.LANCTE.Telephony.Events;
using ZentaTor.BriraTia.LogUtils;
using ZentaTor.BriraTia.UI.Forms;
using ZentaTor.BriraTia.UI.Presenters;
using ZentaTor.InTouch.InTouchPlugin.Options;
using ZentaTor.InTouch.InTouchPlugin.Presenters;
using ZentaTor.InTouch.InTouchPlugin.Presenters.Contacts;
using ZentaTor.InTouch.InTouchPlugin.Presenters.Panel;

namespace ZentaTor.InTouch.InTouchPlugin
{
    /// <summary>
    /// Joins the add-in module to the rest of InTouch. The controls presenter is made as soon as
    /// the module is given, so its command bars exist before Outlook connects them. At Outlook's
    /// start the host, the LANCTE API, the panel and the notification presenters are made on
    /// Outlook's thread; the module's explorer and inspector events are passed on to them; when
    /// the last explorer closes, or Outlook shuts down, all of it is taken down again.
    /// </summary>
    public class InTouchSystemPresenter
    {
        /// <summary>
        /// Made on the first read of Instance; the null check and the assignment take no lock.
        /// </summary>
        private static InTouchSystemPresenter _instance;

        private AddinModule _module;
        private ADXControlsPresenter _controls;
        private InTouchHost _host;
        private OutlookInTouchPanelPresenter _panel;
        private InTouchBalloonErrorPresenter _balloonErrors;
        private PromptForExtensionPresenter _extensionPrompt;
        private IncomingCallPopupManager _incomingCalls;
        private LANCTETelephonyFacility _lancteFacility;
        private InTouchOptionsPresenter _optionsPresenter;
        /// <summary>
        /// True from the end of startup until _shutdown begins; handlers check it so that events
        /// before startup or after teardown touch no null presenter.
        /// </summary>
        private bool _started;

        public static InTouchSystemPresenter Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new InTouchSystemPresenter();
                }
                return _instance;
            }
        }

        /// <summary>The running host; null before Outlook's start and after shutdown.</summary>
        public IPhoneStarHost Host
        {
            get { return _host; }
        }

        public void SetAddinModule(AddinModule module)
        {
            _module = module;
            // The controls presenter needs only the module here; it gets its host later, through
            // Initialize at startup.
            _controls = new ADXControlsPresenter(module);

            module.AddinStartupComplete += _handleStartupComplete;
            module.AddinBeginShutdown += _handleBeginShutdown;
            module.ExplorerAdded += _handleExplorerAdded;
            module.ExplorerSelectionChanged += _handleExplorerSelectionChanged;
            module.ExplorerAddCommandBars += _handleExplorerAddCommandBars;
            module.ExplorerDisposed += _handleExplorerDisposed;
            module.InspectorAdded += _handleInspectorAdded;
            module.InspectorActivated += _handleInspectorActivated;
            module.InspectorDisposed += _handleInspectorDisposed;
        }

        #region Start and shutdown

        private void _handleStartupComplete(object sender, EventArgs e)
        {

            // The host gets Outlook's application before anything else is built on it.
            _host = new InTouchHost();
            _host.SetOutlookApp(_module.OutlookApp);
            // A failure to start LANCTE is logged and startup goes on, so the rest of InTouch
            // still comes up.
            try
            {
                LancteService.StartupApi();
            }
            catch (Exception ex)
            {
                _logError("Could not start the LANCTE API: " + ex);
            }

            _balloonErrors = new InTouchBalloonErrorPresenter(_host);
            _incomingCalls = new IncomingCallPopupManager();
            // The cast with as yields null when the host has no LANCTE facility, and incoming-call
            // popups are then never hooked.
            _lancteFacility = _host.GetFacilityByClrType(typeof(LANCTETelephonyFacility)) as LANCTETelephonyFacility;
            if (_lancteFacility != null)
            {
                // Subscribed before _host.Initialize is called, so call list changes raised during
                // initialization already reach the handler.
                _lancteFacility.CallListChanged += _handleCallListChanged;
            }

            _host.Initialize();

            _extensionPrompt = new PromptForExtensionPresenter(_host);
            _extensionPrompt.Initialize();

            // The controls get the host only now, after the host and the extension prompt are
            // initialized.
            _controls.Initialize(_host);
            _panel = new OutlookInTouchPanelPresenter(_host);
            // Set after every part exists; from here on the module's explorer and inspector events
            // are passed on.
            _started = true;

            // Outlook raises no NewExplorer for the window that is already open at its start.
            Outlook.Explorer explorer = _module.OutlookApp.ActiveExplorer();
            if (explorer != null)
            {
                _newExplorer(explorer);
            }
        }

        private void _handleBeginShutdown(object sender, EventArgs e)
        {
            _shutdown();
        }

        private void _shutdown()
        {
            // Both AddinBeginShutdown and the last explorer closing lead here; the flag makes the
            // second call a no-op, as it does for a shutdown that comes before startup finished.
            if (!_started)
            {
                return;
            }
            // Cleared before teardown, so event handlers that fire while the parts are taken down
            // do nothing.
            _started = false;

            _panel.UnInitialize();
            _extensionPrompt.Uninitialize();
            _balloonErrors.Dispose();
            if (_lancteFacility != null)
            {
                _lancteFacility.CallListChanged -= _handleCallListChanged;
            }

            // The host is uninitialized before the LANCTE API is shut down, the reverse of the
            // startup order.
            _host.Uninitialize();
            try
            {
                LancteService.ShutdownApi();
            }
            catch (Exception ex)
            {
                _logError("Could not shut the LANCTE API down: " + ex);
            }
            // Clearing the field makes Host return null after shutdown.
            _host = null;
        }

        #endregion

        #region Incoming calls

        private void _handleCallListChanged(object sender, LANCTECallEventArgs e)
        {
            // Only incoming calls are followed; outgoing ones never pop up.
            if (e.Call.Direction == CallDirection.Incoming)
            {
                // Removing before adding keeps one subscription per call, even when the list
                // reports the same call more than once.
                e.Call.StateChanged -= _handleCallStateChanged;
                e.Call.StateChanged += _handleCallStateChanged;
                // The state is checked at once, because a call may already be ringing when it
                // joins the list.
                _handleCallStateChanged(e.Call, EventArgs.Empty);
            }
        }

        /// <summary>A ringing incoming call pops up once. The call list and state events come on the host's main
        /// thread, which is Outlook's.</summary>
        private void _handleCallStateChanged(object sender, EventArgs e)
        {
            LANCTECall call = (LANCTECall)sender;
            if (call.State == LANCTECallState.IncomingCallState)
            {
                // Unsubscribing on the first ringing state is what makes the popup show once per
                // call; any later ringing-state events for the same call raise nothing.
                call.StateChanged -= _handleCallStateChanged;
                _incomingCalls.NewCall(call.RemoteName, call.CallNumber);
            }
        }

        #endregion

        #region Explorer and inspector events

        /// <summary>
        /// Both the controls and the panel see each explorer, the one already open at startup as
        /// well as later ones.
        /// </summary>
        private void _newExplorer(Outlook.Explorer explorer)
        {
            _controls.NewExplorer(explorer);
            _panel.HandleNewExplorer(explorer);
        }

        private void _handleExplorerAdded(object sender, OutlookExplorerEventArgs e)
        {
            if (_started)
            {
                _newExplorer(e.Explorer);
            }
        }

        private void _handleExplorerSelectionChanged(object sender, OutlookExplorerEventArgs e)
        {
            if (_started)
            {
                _controls.SelectionChange(e.Explorer);
            }
        }

        private void _handleExplorerAddCommandBars(object sender, OutlookExplorerEventArgs e)
        {
            if (_started)
            {
                _controls.ExplorerAddCommandBars(e.Explorer);
            }
        }

        /// <summary>The last explorer closing ends InTouch, as it ends Outlook.</summary>
        private void _handleExplorerDisposed(object sender, OutlookExplorerEventArgs e)
        {
            if (!_started)
            {
                return;
            }
            // The controls presenter reports whether this explorer was the last one; the answer is
            // kept before the panel removal, which may throw.
            bool last = _controls.ExplorerClosed(e.Explorer);
            // A failure removing the panel is logged, so that shutdown still runs for the last
            // explorer.
            try
            {
                _panel.HandleExplorerDisposed(e.Explorer);
            }
            catch (Exception ex)
            {
                _logError("Could not remove the InTouch panel: " + ex);
            }
            if (last)
            {
                _shutdown();
            }
        }

        private void _handleInspectorAdded(object sender, OutlookInspectorEventArgs e)
        {
            if (_started)
            {
                _controls.NewInspector(e.Inspector);
            }
        }

        private void _handleInspectorActivated(object sender, OutlookInspectorEventArgs e)
        {
            if (_started)
            {
                _controls.InspectorActivate(e.Inspector);
            }
        }

        private void _handleInspectorDisposed(object sender, OutlookInspectorEventArgs e)
        {
            if (_started)
            {
                _controls.InspectorClosed(e.Inspector);
            }
        }

        #endregion

        #region Options page

        public void PropertyPageCreated(InTouchOptions page)
        {
            // Uses the current _host, which is null when the page is made before startup or after
            // shutdown.
            _optionsPresenter = new InTouchOptionsPresenter(page, _host);
            _optionsPresenter.Reset();
        }

        public void PropertyPageDisposed()
        {
            // Tolerates a dispose when no page was made, and clears the field so that a second
            // call does nothing.
            if (_optionsPresenter != null)
            {
                _optionsPresenter.Dispose();
                _optionsPresenter = null;
            }
        }

        #endregion

        private static void _logError(string message)
        {
            // Every error in this class is written at basic detail, under the system error
            // category, with the runtime error id.
            ApplicationLog<InTouchAddinLogCategories>.WriteEntry(message, LogDetailLevel.Basic,
                InTouchAddinLogCategories.SystemError, (int)InTouchEventId.RuntimeErrorId,
                System.Diagnostics.EventLogEntryType.Error);
        }
    }
}
