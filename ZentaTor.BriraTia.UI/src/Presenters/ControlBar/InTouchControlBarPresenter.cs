/*
 * Keeps the service control bar's presence indicators and button tooltips in step with the self
 * contact and the current language, and handles the bar's button clicks. The constructor stores
 * the model, bar and contact, subscribes to language changes, button clicks and contact changes,
 * then fills tooltips and indicators once. Each contact change is moved to the bar's thread before
 * the indicators are rebuilt. A language change swaps the cached language and rewrites both
 * tooltips and hints. UnInitialize removes the three subscriptions, so the language manager
 * singleton and the contact stop calling into the presenter.
 */
using System;
using ZentaTor.BriraTia.Host;
using ZentaTor.BriraTia.MSN.Contacts;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Outlook.Contacts;
using ZentaTor.BriraTia.Outlook.Contacts.Presence;
using ZentaTor.BriraTia.UI.Controls.ControlBar;
using ZentaTor.BriraTia.UI.Controls.ImageMaps;
using ZentaTor.BriraTia.UI.Dialogs;
using ZentaTor.BriraTia.LANCTE.Contacts;

using System.ComponentModel;
using System.Diagnostics;
using System.IO;

using ZentaTor.BriraTia.LogUtils;
using ZentaTor.BriraTia.Conf;
using ZentaTor.Localization;

using System.Reflection;
using System.Windows.Forms;
using ZentaTor.BriraTia.Skype.Contacts;


namespace ZentaTor.BriraTia.UI.Presenters.ControlBar
{
    /// <summary>
    /// This object is the presentation level controller for the service control bar that is placed at the top of the prime contacts panel.
    /// </summary>
    public class InTouchControlBarPresenter
    {
        /// <summary>
        /// The view written by every refresh: hint properties take localized strings, and image
        /// properties take an image or null to clear the indicator.
        /// </summary>
        private InTouchControlBar _controlBar;

        /// <summary>
        /// This is the contact on whose behalf we work.
        /// </summary>
        private IAmalgamatedContact _myContact;

        /// <summary>
        /// This is the model that this object fronts.
        /// </summary>
        private IPhoneStarHost _model;

        /// <summary>
        /// Update the indicators from the self contact.
        /// We assign our own self contact - this represents the me contact as configured in the address book.
        /// It is an amalgamated contact.  Beneath this are multiple unassociated contacts.
        /// Within each unassociated contact is a list of contact entries.  These are the services
        /// that the contact will use based on the ordering.  We don't check ordering here.
        /// </summary>
        private void _updateIndicatorsFromContact()
        {
            // One flag per service records whether an entry of that type was seen during the walk,
            // so indicators for absent services can be cleared afterwards.
            bool msn_found = false;
            bool skype_found = false;
            bool outlook_found = false;
            bool telephony_found = false;
            // Every entry of every unassociated contact is visited; when several entries share a
            // service type, the last one visited decides the indicator.
            foreach (IUnassociatedContact unassoc in _myContact.Contacts)
            {
                foreach (IContactEntry entry in unassoc.Entries)
                {
                    if (entry is IMSNServicePresenceContactEntry)
                    {
                        IMSNServicePresenceContactEntry msn_entry = entry as IMSNServicePresenceContactEntry;
                        // A faulted API shows the service's error hint and image instead of
                        // presence; any other API state maps the presence through the image map to
                        // a hint key and an image.
                        if (msn_entry.APIState != ZentaTor.BriraTia.Model.Services.ServiceAPIState.Faulted)
                        {
                            _controlBar.MSNHint = _lang[InTouchImageMaps.Instance.GetHintID(msn_entry.Presence)];
                            _controlBar.MSNImage = InTouchImageMaps.Instance.GetImage(msn_entry.Presence);
                        }
                        else
                        {
                            _controlBar.MSNHint = _lang["UI_MSNPresenceErrorHint"];
                            _controlBar.MSNImage = InTouchImageMapResources.msnError;
                        }
                        msn_found = true;
                    }
                    else if (entry is ISkypeServicePresenceContactEntry)
                    {
                        ISkypeServicePresenceContactEntry skype_entry = entry as ISkypeServicePresenceContactEntry;
                        if (skype_entry.APIState != Model.Services.ServiceAPIState.Faulted)
                        {
                            _controlBar.SkypeHint = _lang[InTouchImageMaps.Instance.GetHintID(skype_entry.Presence)];
                            _controlBar.SkypeImage = InTouchImageMaps.Instance.GetImage(skype_entry.Presence);
                        }
                        else
                        {
                            _controlBar.SkypeHint = _lang["UI_SkypePresenceErrorHint"];
                            _controlBar.SkypeImage = InTouchImageMapResources.skypeError;
                        }
                        skype_found = true;
                    }
                    else if (entry is ILANCTEServicePresenceContactEntry)
                    {
                        ILANCTEServicePresenceContactEntry lan_entry = entry as ILANCTEServicePresenceContactEntry;
                        if (lan_entry.APIState != ZentaTor.BriraTia.Model.Services.ServiceAPIState.Faulted)
                        {
                            // Telephony shows its state only when the service reports Available;
                            // otherwise the hint and image are blanked, but the service still
                            // counts as found.
                            if (lan_entry.Status == Model.Services.ServiceAvailabilityStatus.Available)
                            {
                                _controlBar.TelephonyHint = _lang[InTouchImageMaps.Instance.GetHintID(lan_entry.State)];
                                // For a telephony state the image map returns a pair whose Key is
                                // the image.
                                _controlBar.TelephonyImage = InTouchImageMaps.Instance.GetImage(lan_entry.State).Key;
                            }
                            else
                            {
                                _controlBar.TelephonyHint = string.Empty;
                                _controlBar.TelephonyImage = null;
                            }
                        }
                        else
                        {
                            _controlBar.TelephonyHint = _lang["UI_TelephonyPresenceErrorHint"];
                            _controlBar.TelephonyImage = InTouchImageMapResources.error;
                        }
                        telephony_found = true;
                    }
                    else if (entry is IOutlookServicePresenceContactEntry)
                    {
                        IOutlookServicePresenceContactEntry outlook_entry = entry as IOutlookServicePresenceContactEntry;


                        // The Outlook image reflects the most severe meeting state, starting from
                        // Free and relying on the enumeration's ordering for the comparison; with
                        // no meetings it stays Free. The hint further down uses the entry's own
                        // Presence instead.
                        OutlookPresenceEnumeration meeting_state = OutlookPresenceEnumeration.Free;

                        foreach (IOutlookPresence presence in outlook_entry.Meetings)
                        {
                            if (presence.PresenceState > meeting_state)
                            {
                                meeting_state = presence.PresenceState;

                                // The best nothing can get is busy.  So stop looking
                                if (meeting_state == OutlookPresenceEnumeration.Busy)
                                    break;
                            }
                        }

                        if (outlook_entry.APIState != ZentaTor.BriraTia.Model.Services.ServiceAPIState.Faulted)
                        {
                            // Only a Busy or Away presence with at least one meeting gets an end
                            // time placed into its hint.
                            if ((outlook_entry.Presence == OutlookPresenceEnumeration.Busy ||
                                outlook_entry.Presence == OutlookPresenceEnumeration.Away) &&
                                (outlook_entry.Meetings.Length > 0))
                            {
                                DateTime moment = DateTime.Now;
                                string finishString = string.Empty;

                                // Pushes the moment forward through overlapping or back-to-back
                                // meetings until no meeting covers it. Example: at 10:30 with
                                // meetings 10:00–11:00 and 10:45–12:00, the first pass moves the
                                // moment to 11:00 and then 12:00. The second pass finds nothing
                                // covering 12:00 and stops, so the result is 12:00. If no meeting
                                // covers the current time, the moment stays at now.
                                bool go = true;
                                while (go)
                                {
                                    go = false;
                                    foreach (IOutlookPresence meeting in outlook_entry.Meetings)
                                    {
                                        if (meeting.Start <= moment && meeting.Start + meeting.Duration > moment)
                                        {
                                            moment = meeting.Start + meeting.Duration;
                                            go = true;
                                        }
                                    }
                                }

                                // An end time on today's day of year shows only the time of day,
                                // such as 12:00:00; any other end shows the full date and time.
                                if (moment.DayOfYear == DateTime.Today.DayOfYear)
                                {
                                    finishString = moment.TimeOfDay.ToString();
                                }
                                else
                                {
                                    finishString = moment.ToString();
                                }

                                // The localized hint serves as a format string, and the end time
                                // fills its placeholder.
                                _controlBar.OutlookHint = string.Format(_lang[InTouchImageMaps.Instance.GetHintID(outlook_entry.Presence)], finishString);
                            }
                            else
                            {
                                _controlBar.OutlookHint = _lang[InTouchImageMaps.Instance.GetHintID(outlook_entry.Presence)];
                            }
                            _controlBar.OutlookImage = InTouchImageMaps.Instance.GetImage(meeting_state);
                        }
                        else
                        {
                            _controlBar.OutlookHint = _lang["UI_OutlookPresenceErrorHint"];
                            _controlBar.OutlookImage = InTouchImageMapResources.error;
                        }
                        outlook_found = true;
                    }
                }
            }

            // Images for services with no entry anywhere in the contact are cleared, so an
            // indicator does not stay after its entry goes away; the hints are left as they were.
            if (!msn_found)
            {
                _controlBar.MSNImage = null;
            }

            if (!skype_found)
            {
                _controlBar.SkypeImage = null;
            }

            if (!outlook_found)
            {
                _controlBar.OutlookImage = null;
            }

            if (!telephony_found)
            {
                _controlBar.TelephonyImage = null;
            }
        }


        /// <summary>
        /// The self contact has changed. Changes can arrive on a service's own thread, so the
        /// indicators are updated on the control bar's thread.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _myContact_Changed(object sender, EventArgs e)
        {
            // When the event is raised off the bar's thread, the same handler is queued to the
            // bar's thread with BeginInvoke and this call returns at once. The queued call then
            // sees InvokeRequired as false and performs the update.
            if (_controlBar.InvokeRequired)
            {
                _controlBar.BeginInvoke(new EventHandler(_myContact_Changed), sender, e);
                return;
            }
            _updateIndicatorsFromContact();
        }


        /// <summary>
        /// Handler for changing language
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="old_lang"></param>
        /// <param name="new_lang"></param>
        private void _LanguageChangedHandler(ILanguageManager sender, LanguageId old_lang, LanguageId new_lang)
        {
            // Hints are stored on the bar as already-resolved strings, so after the cached
            // language is refreshed both the tooltips and the presence hints must be rewritten.
            _lang = LanguageManager.Instance.CurrentLanguage;
            _initialiseToolTips();
            _updateIndicatorsFromContact();
        }






        /// <summary>
        /// Field initializers run before the constructor body, so the language is already set when
        /// the constructor fills tooltips and hints.
        /// </summary>
        private ILanguage _lang = LanguageManager.Instance.CurrentLanguage;


        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="model">The phone star host model that we will use.</param>
        /// <param name="controlBar">The control bar that we will present to the user.</param>
        /// <param name="myContact">The contact that we will describe the state of.</param>
        public InTouchControlBarPresenter(IPhoneStarHost model, InTouchControlBar controlBar, IContact myContact)
        {
            // Validate the parameters
            if ((controlBar != null) && (myContact != null) && (model != null))
            {
                _model = model;

                LanguageManager.Instance.LanguageChanged += new LanguageManagerEventHandler(_LanguageChangedHandler);

                _controlBar = controlBar;

                controlBar.ButtonClick += new EventHandler<ButtonClickEventArgs>(controlBar_ButtonClick);

                _myContact = myContact as IAmalgamatedContact;
                _myContact.Changed += _myContact_Changed;

                // Tooltips and indicators are filled once here; after this, only contact and
                // language events refresh them.
                _initialiseToolTips();
                _updateIndicatorsFromContact();
            }
            else
            {
                // When any argument is null, nothing is stored or subscribed; the failure is only
                // logged as a critical entry, and no exception is raised.
                InTouchApplicationLog.WriteCriticalEntry("Parameters validation failed. The parameters are validated against null.",
                    LogDetailLevel.One, InTouchLogCategory.UI,
                    InTouchEventIdOperation.Operation_Presenting_ControlBarDisplay,
                    EventLogEntryType.Error);
            }
        }

        void controlBar_ButtonClick(object sender, ButtonClickEventArgs e)
        {
            switch (e.Clicked)
            {
                case ButtonEnum.btnAbout:
                    AboutInTouch about = new AboutInTouch();
                    // The diagnostics dialog opens modally, using the host model, only when the
                    // about box raises SpawnDiagnostics.
                    about.SpawnDiagnostics += delegate(object s, EventArgs a)
                    {
                        DiagnosticsDialog d = new DiagnosticsDialog(_model);
                        d.ShowDialog();
                    };
                    about.ShowDialog();
                    break;

                case ButtonEnum.btnHelp:
                    {
                        // The configuration singleton is cast to its language section to find the
                        // help files registered for the current language.
                        LanguageSection language_section = (LanguageSection)PhoneStarConfiguration.Instance;
                        AssemblyHelpPair pair = language_section[LanguageManager.Instance.CurrentLanguage.LanguageId];
                        string relative_real_path = pair.HelpFile;

                        string exe_path = Assembly.GetExecutingAssembly().CodeBase;
                        exe_path = exe_path.Replace("file:///", "");


                        int last_slash = exe_path.LastIndexOf('/');
                        exe_path = exe_path.Substring(0, last_slash);
                        exe_path = exe_path.Replace("/", "\\");

                        // Try the preferred help file, failing over to the native help
                        // file if it is not available
                        try
                        {
                            string effective_real_path = 
                                Path.Combine(exe_path, relative_real_path);

                            // The fallback replaces the preferred file only when the preferred
                            // file is missing and a named fallback exists. If neither exists, the
                            // preferred path is still started, and its failure is handled below.
                            if (!File.Exists(effective_real_path) 
                                && !string.IsNullOrEmpty(pair.FallbackHelpFile)
                                && File.Exists(Path.Combine(exe_path, pair.FallbackHelpFile)))
                            {
                                effective_real_path = Path.Combine(exe_path, pair.FallbackHelpFile);
                            }

                            Process.Start(effective_real_path);
                        }
                        catch (Exception ex)
                        {
                            ILanguage lang = LanguageManager.Instance.CurrentLanguage;

                            Win32Exception win_ex = ex as Win32Exception;
                            // Native error 2 is the Win32 file-not-found code. Only that case
                            // retries with the default language's help file, with no fallback
                            // check; every other failure is logged as a warning.
                            if (win_ex != null && win_ex.NativeErrorCode == 2)
                            {
                                try
                                {
                                    // try the default language
                                    pair = language_section[LanguageManager.Instance.DefaultLanguage.LanguageId];
                                    string default_real_path = pair.HelpFile;
                                    Process.Start(exe_path + "\\" + default_real_path);
                                }
                                catch (Exception ex2)
                                {
                                    win_ex = ex2 as Win32Exception;
                                    if (win_ex != null && win_ex.NativeErrorCode == 2)
                                    {
                                        // The message names the current language's help path, not
                                        // the default-language path that failed last.
                                        MessageBox.Show(string.Format(lang["InTouchPlugin_MissingHelpFile"], exe_path + "\\" + relative_real_path), lang["InTouchPlugin_ErrorDialogCaption"]);
                                    }
                                    else
                                    {
                                        InTouchApplicationLog.WriteEntry("Help failed: \n" + ex2.ToString(), LogDetailLevel.One, InTouchLogCategory.UI,
                                            InTouchEventIdOperation.Operation_Presenting_Configuration, EventLogEntryType.Warning);

                                    }
                                }
                            }
                            else
                            {
                                InTouchApplicationLog.WriteEntry("Help failed: \n" + ex.ToString(), LogDetailLevel.One, InTouchLogCategory.UI,
                                    InTouchEventIdOperation.Operation_Presenting_Configuration, EventLogEntryType.Warning);

                            }

                            break;
                        }
                    }
                    break;
                // The wizard button and any other button do nothing.
                case ButtonEnum.btnWizard:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Tidy up this presentation.
        /// </summary>
        public void UnInitialize()
        {
            // Removing with a new delegate instance works because delegates compare equal by
            // target and method.
            _controlBar.ButtonClick -= new EventHandler<ButtonClickEventArgs>(controlBar_ButtonClick);

            _myContact.Changed -= _myContact_Changed;

            LanguageManager.Instance.LanguageChanged -= new LanguageManagerEventHandler(_LanguageChangedHandler);

        }

        /// <summary>
        /// Initialise our tool tips.
        /// </summary>
        private void _initialiseToolTips()
        {

            _controlBar.HelpHint = _lang["UI_ControlBarHelpButtonHint"];
            _controlBar.AboutHint = _lang["UI_ControlBarAboutButtonHint"];
            _controlBar.WizardHint = _lang["UI_ControlBarWizardButtonHint"];
        }
    }
}
