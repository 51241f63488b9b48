using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using ZentaTor.BriraTia.Model.Services;
using ZentaTor.BriraTia.Model.Facilities;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Host;
using ZentaTor.BriraTia.Outlook.Service;
using ZentaTor.BriraTia.Outlook.Contacts;
using ZentaTor.BriraTia.Outlook.Contacts.Events;
using ZentaTor.BriraTia.LANCTE.Service;
using ZentaTor.BriraTia.UI.Dialogs;
using ZentaTor.BriraTia.LANCTE.Telephony;
using ZentaTor.BriraTia.Conf;
using ZentaTor.BriraTia.Outlook.Contacts.Types;
using ZentaTor.BriraTia.Utils.Timers;
using ZentaTor.BriraTia.LogUtils;

namespace ZentaTor.BriraTia.UI.Presenters
{
    /// <summary>
    /// This presenter is designed to keep track of information needed to 
    /// determine the current user's phone extension.  It does this by
    /// coordinating data from the LANCTE service (which looks at
    /// the more authoritative call manager information) with a backup
    /// source coming from Outlook's GAL, handling each case of all or 
    /// none being available to some being available to all being available
    /// properly.
    /// 
    /// The goal of the presenter is to only prompt the user when absolutely
    /// necessary (multiple extensions) to lessen the burden; also, there's
    /// special logic should the extensions become unavailable (which means
    /// the service went down and we need to assume the group may have changed)
    /// which forces a re-prompt just like we were coming up fresh for the first time.
    /// </summary>
    public class PromptForExtensionPresenter
    {
        /// <summary>
        /// Flow is: Initialize collects the two readiness flags, _newExtensionInformationKnown runs
        /// the first selection when both flags are set or the timeout fires, and later events run
        /// it again with startingUpInTouch false.
        /// </summary>
        private IPhoneStarHost _model;
        /// <summary>
        /// Set once by the first selection and cleared only by Initialize; until then, device list
        /// changes are ignored.
        /// </summary>
        private bool _checkedForExtension;
        /// <summary>
        /// True only while _selectExtensionsToUse runs, so device list events raised during its
        /// dialogs do not start a nested selection.
        /// </summary>
        private bool _selectionInProgress;
        /// <summary>
        /// Five minutes after LAN/CTE reports Available, the first selection runs even if Outlook
        /// never reported.
        /// </summary>
        private readonly TimeSpan cPromptForExtensionTimeout = new TimeSpan(0, 5, 0);
        /// <summary>
        /// Flags only accumulate and are reset only in Initialize.
        /// </summary>
        private PromptForExtensionFlags _promptForExtensionFlags;
        private Timeoutable _promptForExtensionTimeoutable;
       

        public PromptForExtensionPresenter(IPhoneStarHost model)
        {
            // No parameter name is passed to the exception.
            if (model == null) throw new ArgumentNullException();
            
            _model = model;            
        }        

        /// <summary>
        /// Removes itself, so only the first current-user change from Outlook sets the flag.
        /// </summary>
        private void _handle_OutlookCurrentUserChangedEvent(object sender, EventArgs e)
        {
            //This code runs on the UI thread.
            ((IOutlookService)sender).OutlookCurrentUserChangedEvent -= 
                new EventHandler<OutlookCurrentUserChangedEventArgs>
                (_handle_OutlookCurrentUserChangedEvent);
            _newExtensionInformationKnown(PromptForExtensionFlags.OutlookCurrentUserAvailable, false);
        }

        private void _handle_lancteService_AvailabilityChanged(
            IThirdPartyService sender, 
            ServiceAvailabilityStatus old_status, 
            ServiceAvailabilityStatus new_status)
        {
            //Do not have to run this thread on the UI thread, though any code
            //that it calls will (be sent the the UI thra)
            switch (new_status)
            {
                // Each Available restarts the five-minute countdown; unscheduling first keeps a
                // single pending timeout.
                case ServiceAvailabilityStatus.Available:
                    // Once both flags are already set, a repeated Available runs selection again
                    // with startingUpInTouch false.
                    _newExtensionInformationKnown(PromptForExtensionFlags.LanCteExtensionAvailable, false);
                    MultiTimer.Instance.UnScheduleObject(_promptForExtensionTimeoutable);
                    MultiTimer.Instance.ScheduleObject(
                        _promptForExtensionTimeoutable, 
                        new TimerCounter(cPromptForExtensionTimeout));
                    break;

                case ServiceAvailabilityStatus.Unavailable:
                    // Flags are not cleared here; only the pending timeout is cancelled.
                    MultiTimer.Instance.UnScheduleObject(_promptForExtensionTimeoutable);
                    break;
            }
        }

        private void _handle_lancteService_BcmDeviceListChanged(object sender, BcmDeviceEventArgs e)
        {
            //ONLY call this if we already prompted the user; otherwise will trigger
            //an unnecessary promp with no context.
            if (!_checkedForExtension)
            {
                return;
            }

            //We aren't always in a state where we actually determine the extension; 
            //let's ignore those changes 
            if (!_selectionInProgress)
            {
                // Bulk UpdatedAllDevices notifications never trigger a selection; only other list
                // operations do.
                if (e.ListOperatoin != BcmDeviceListOperation.PermissionChanged)
                {
                    _selectExtensionsToUse(false);     
                }
            }
        }

        /// <summary>
        /// Picks the user's extension from the authorized, open LAN/CTE devices. A saved extension
        /// that is still on the server wins without a prompt. Otherwise, with startingUpInTouch, a
        /// lone device is taken silently and several lead to ChooseInitialExtension. Without it,
        /// ChooseNewExtension is shown. Any choice is saved, and the facility ends up holding only
        /// the selected extension.
        /// </summary>
        private void _selectExtensionsToUse(bool startingUpInTouch)
        {
            //If the user is canceling out as we try again, we don't want to get
            //notified about the service becoming unavailable and thus trying
            //re-entrantly.
            _selectionInProgress = true;

            // The finally block clears the re-entrancy guard even if a dialog, the save or the
            // facility update throws.
            try
            {
                string log_message = "Extension prompt - ";
                LogDetailLevel log_detail_level = LogDetailLevel.Basic;

                ILANCTEService lan_cte_service =
                    _model.GetServiceByType(typeof(ILANCTEService)) as ILANCTEService;

                LANCTESection lan_cte_section =
                    (LANCTESection)PhoneStarConfiguration.Instance;

                LANCTETelephonyFacility facility = null;
                // Only the first LANCTETelephonyFacility found is updated.
                foreach (
                    IFacility telephony_facility in
                        _model.GetFacilitiesByServiceType(ServiceType.LANCTE))
                {
                    if (telephony_facility is LANCTETelephonyFacility)
                    {
                        facility = telephony_facility as LANCTETelephonyFacility;
                        break;
                    }
                }

                // If the service, configuration or facility is missing, only a Minimal log entry
                // is written and nothing changes.
                if (
                    lan_cte_service != null &&
                    lan_cte_section != null &&
                    facility != null)
                {
                    //Get the selection of valid extensions from the LAN/CTE server
                    List<string> lan_cte_extensions = new List<string>();
                    foreach (BcmDevice bcm_device in lan_cte_service.BcmDevices)
                    {
                        // Extensions that are unauthorized or closed are never offered or matched.
                        if (bcm_device.AuthorizedForThisUser &&
                            !bcm_device.IsClosed)
                        {
                            lan_cte_extensions.Add(bcm_device.Extension);
                        }
                    }
                    // With no usable device, the facility's current extensions are left unchanged.
                    if (lan_cte_extensions.Count > 0)
                    {
                        //Find a common extension (set we are configured to use compared to
                        //the user's current extension list at the LAN/CTE server)
                        //By this point, we do have a nonzero set of valid extensions

                        List<string> stored_extensions =
                            new List<string>(lan_cte_section.Extensions);
                        // Intersect keeps server order and drops duplicates, for example server
                        // ["201","305"] and stored ["305","410"] give ["305"].
                        List<string> common_extensions =
                            new List<string>(lan_cte_extensions.Intersect(stored_extensions));

                        string selected_extension = null;

                        if (common_extensions.Count == 0)
                        {
                            if (startingUpInTouch)
                            {
                                //If only on extension is set, and only one valid extension from the
                                //LAN/CTE server is set, then that is an easy determination!
                                if (lan_cte_extensions.Count == 1)
                                {
                                    // A single device is used and saved without prompting.
                                    selected_extension = lan_cte_extensions[0];
                                    log_message += "Only one extension available, so using " + selected_extension;
                                    log_detail_level = LogDetailLevel.Minimal;
                                }
                                else
                                {
                                    //Otherwise, with entirely different extensions at varying servers, found that some
                                    //customers were very unhappy if we just guessed, even if it was a hard guess
                                    //of trying to match the extension they had at Outlook's contact server,
                                    //where those don't always even match.
                                    //
                                    //This is the better experience, though this could be refined/tweaked in the future if necessary.
                                    //
                                    //First, though, just while we are at this point, it provides more value to the customer
                                    //if we guess likewise, but don't persist our guess, in case we happen to guess
                                    //the wrong one (where the user will be prompted again later).                        
                                    IOutlookService outlook_service =
                                        _model.GetServiceByType(typeof(IOutlookService)) as IOutlookService;
                                    if (outlook_service != null)
                                    {
                                        OutlookIntermediateContact outlook_contact;
                                        outlook_service.GetCurrentUser(out outlook_contact);
                                        if (outlook_contact != null)
                                        {
                                            string phone_number_in_outlook = string.Empty;
                                            // The Outlook primary number is used only as the
                                            // dialog's preselection, and only when its trimmed
                                            // value is exactly one of the server extensions.
                                            if (outlook_contact.PhoneNumbers.TryGetValue(OutlookPhoneType.PRIMARY_TELEPHONE_NUMBER, out phone_number_in_outlook))
                                            {
                                                phone_number_in_outlook = phone_number_in_outlook.Trim();
                                                if (lan_cte_extensions.Contains(phone_number_in_outlook))
                                                {
                                                    selected_extension = phone_number_in_outlook;
                                                }
                                            }
                                        }
                                    }

                                    if (string.IsNullOrEmpty(selected_extension))
                                    {
                                        //Well, that didn't pan out, use the first sorted item
                                        selected_extension = PromptForExtensionForm.ChooseInitialExtension(lan_cte_extensions);
                                    }
                                    else
                                    {
                                        selected_extension = PromptForExtensionForm.ChooseInitialExtension(lan_cte_extensions, selected_extension);
                                    }

                                    // An empty selection here is logged as the user cancelling.
                                    log_message += "More than one extension available, user was prompted" +
                                        (string.IsNullOrEmpty(selected_extension) ?
                                        " but cancelled dialog" : ", selected: " + selected_extension);
                                }
                            }
                            else
                            {
                                selected_extension = PromptForExtensionForm.ChooseNewExtension(lan_cte_extensions);
                                log_message += "User was prompted for a new extension" +
                                    (string.IsNullOrEmpty(selected_extension) ?
                                    " but cancelled dialog" : ", selected: " + selected_extension);
                            }

                            //Don't bother saving if the user hit "cancel"
                            if (!string.IsNullOrEmpty(selected_extension))
                            {
                                // The saved list is replaced by the single choice. When the user
                                // cancels, the stored configuration stays unchanged.
                                lan_cte_section.Extensions.Clear();
                                lan_cte_section.Extensions.Add(selected_extension);
                                PhoneStarConfiguration.Instance.Save();
                            }
                        }
                        else
                        {
                            //common_extensions.Count > 0, so extensions configured
                            //to use that are also on the phone server.  Use the one
                            //that was added last (arbitrarily) on the grounds that
                            //nobody reads the Help anyway, so that when they expect it
                            //to try guessing something new, it will.
                            int last_extension_index = -1;
                            // Takes the common extension stored last, for example stored
                            // ["201","305","410"] with common ["410","201"] gives "410" (index 2).
                            // This branch does not save the configuration.
                            foreach (string common_extension in common_extensions)
                            {
                                int current_index =
                                    stored_extensions.IndexOf(common_extension);
                                if (current_index > last_extension_index)
                                {
                                    last_extension_index = current_index;
                                    selected_extension = common_extension;
                                }
                            }

                            log_message += "Extension already set - no need to prompt, using: " +
                                (string.IsNullOrEmpty(selected_extension) ?
                                " error P2387" : selected_extension);
                        }

                        //Update the telephony facility with the information that we know the current user's
                        //extension information.
                        bool add_extension = !string.IsNullOrEmpty(selected_extension);
                        // Works on a copy, so removing from the facility below does not change the
                        // list being walked.
                        List<IPhoneNumberContactEntry> extensions =
                            new List<IPhoneNumberContactEntry>(facility.Extensions);
                        // Walks backwards so RemoveAt does not skip entries. Entries already
                        // matching the selection stay in the facility, and a duplicate is not
                        // added. With a cancelled (null) selection, every entry is removed and
                        // nothing is added.
                        for (int i = extensions.Count - 1; i >= 0; i--)
                        {
                            if (extensions[i].RawPhoneNumber == selected_extension)
                            {
                                add_extension = false;
                                extensions.RemoveAt(i);
                            }
                        }

                        //Remove the old ones no longer in use.
                        foreach (IPhoneNumberContactEntry extension in extensions)
                        {
                            facility.RemoveExtension(extension);
                        }

                        //Add a new one if we need to.
                        if (add_extension)
                        {
                            facility.AddLocalExtension(new PhoneNumberContactEntry(null,
                                selected_extension));
                        }
                    }
                    else
                    {
                        log_message += "No extensions available (service may be going offline)";
                    }
                }
                else
                {
                    log_message += "P6785";
                    log_detail_level = LogDetailLevel.Minimal;
                }

                // One trace entry per call, at Basic unless the lone-device or missing-piece path
                // lowered it to Minimal.
                InTouchApplicationLog.WriteTraceEntry(
                    log_message,
                    log_detail_level,
                    InTouchLogCategory.Application,
                    InTouchEventIdOperation.LogApplicationEvent,
                    EventLogEntryType.Information);
            }
            finally
            {
                _selectionInProgress = false;
            }
        }

        /// <summary>
        /// Marks AInfoType as known. The first call that completes both flags, or the first
        /// timeout, runs the startup selection exactly once. After that, a non-timeout call runs
        /// selection again when both flags were already set before it. A call that first completes
        /// the flags after a timeout only logs. For example, the timeout fires with only LanCte
        /// set, and a later Outlook change then just writes the P8762 entry.
        /// </summary>
        private void _newExtensionInformationKnown(PromptForExtensionFlags AInfoType, bool ATimedOutWaiting)
        {
            PromptForExtensionFlags old_flags = _promptForExtensionFlags;
            _promptForExtensionFlags |= AInfoType;

                // Both sources must have reported before the startup selection runs without a
                // timeout.
                PromptForExtensionFlags desired =
                PromptForExtensionFlags.OutlookCurrentUserAvailable | PromptForExtensionFlags.LanCteExtensionAvailable;

            if (ATimedOutWaiting || (_promptForExtensionFlags & desired) == desired)
            {
                if (!_checkedForExtension)
                {
                    _checkedForExtension = true;
                    // A timeout that arrives after the check has already run does nothing.
                    if (ATimedOutWaiting)
                    {
                        InTouchApplicationLog.WriteTraceEntry(
                            "Timed out waiting for extension information, flags: " +
                            _promptForExtensionFlags,
                            LogDetailLevel.Basic,
                            InTouchLogCategory.Application,
                            InTouchEventIdOperation.LogApplicationEvent,
                            EventLogEntryType.Error);
                    }
                    _selectExtensionsToUse(true);
                }
                else if (!ATimedOutWaiting)
                {
                    //Detecting switch to another phone server
                    if ((old_flags & desired) != desired)
                    {
                        string log = string.Format("P8762: {0}, added {1}", old_flags, AInfoType);
                        InTouchApplicationLog.WriteTraceEntry(
                            log,
                            LogDetailLevel.Basic,
                            InTouchLogCategory.Application,
                            InTouchEventIdOperation.LogApplicationEvent,
                            EventLogEntryType.Information);
                    }
                    else
                    {
                        _selectExtensionsToUse(false);
                    }
                }
            }
        }

        /// <summary>
        /// Resets the state, then sets the Outlook flag right away unless the handler has to wait
        /// for Outlook's current-user change.
        /// </summary>
        public void Initialize()
        {
            _checkedForExtension = false;
            _promptForExtensionFlags = PromptForExtensionFlags.None;
            bool outlook_available = false;

            IOutlookService outlook_service =
                _model.GetServiceByType(typeof(IOutlookService)) as IOutlookService;
            if (outlook_service != null)
            {
                //Check Outlook to see if its got data                    
                outlook_available = true;
                OutlookIntermediateContact outlook_contact;
                outlook_service.GetCurrentUser(out outlook_contact);
                if (outlook_contact != null)
                {
                    string phone_number_in_outlook = string.Empty;
                    // A primary number of at most 6 characters after trimming counts as already
                    // known, so no change event is awaited. For example, a 4-character number sets
                    // the flag now, while a 12-character one waits for the event. A missing
                    // contact or number also waits.
                    if (outlook_contact.PhoneNumbers.TryGetValue(OutlookPhoneType.PRIMARY_TELEPHONE_NUMBER, out phone_number_in_outlook) &&
                        phone_number_in_outlook.Trim().Length <= 6)
                    {
                            outlook_available = false;
                    }
                }
                
                if (outlook_available)
                {
                    //Outlook has information to change                        
                    outlook_service.OutlookCurrentUserChangedEvent += _handle_OutlookCurrentUserChangedEvent;    
                }
            }
            else
            {
                outlook_available = false;
            }

            // Here outlook_available being false means the Outlook flag is set immediately.
            if (!outlook_available)
            {
                _newExtensionInformationKnown(PromptForExtensionFlags.OutlookCurrentUserAvailable, false);
            }

            ILANCTEService lan_cte_service = 
                _model.GetServiceByType(typeof(ILANCTEService)) as ILANCTEService;
            // Without the LAN/CTE service, no timeout exists and the LanCte flag is never set, so
            // selection never runs.
            if (lan_cte_service != null)
            {
                // Created before subscribing, so the Available handler always has an object to
                // schedule. The timeout passes None, so the flags are not changed.
                _promptForExtensionTimeoutable = new Timeoutable(
                    delegate {
                        _newExtensionInformationKnown(PromptForExtensionFlags.None, true);
                    });

                lan_cte_service.ServiceAvailabilityChanged += _handle_lancteService_AvailabilityChanged;
                lan_cte_service.BcmDeviceListChanged += _handle_lancteService_BcmDeviceListChanged;

                // When the service is not yet Available, the flag and the countdown wait for the
                // availability handler.
                if (lan_cte_service.Status == ServiceAvailabilityStatus.Available)
                {
                    // With Outlook already flagged, this call may run the selection, and a prompt,
                    // before Initialize returns.
                    _newExtensionInformationKnown(PromptForExtensionFlags.LanCteExtensionAvailable, false);

                    //If some extension information is already known, we don't bother waiting for it, and update our state right away.
                    //Thus, prompting can happen right in this method.
                    MultiTimer.Instance.ScheduleObject(
                        _promptForExtensionTimeoutable,
                        new TimerCounter(cPromptForExtensionTimeout));
                }
            }
        }

        public void Uninitialize()
        {
            IOutlookService outlook_service =
                _model.GetServiceByType(typeof(IOutlookService)) as IOutlookService;
            if (outlook_service != null)
            {
                outlook_service.OutlookCurrentUserChangedEvent -= _handle_OutlookCurrentUserChangedEvent;
            }

            ILANCTEService lan_cte_service = 
                _model.GetServiceByType(typeof(ILANCTEService)) as ILANCTEService;
            if (lan_cte_service != null)
            {
                lan_cte_service.ServiceAvailabilityChanged -= _handle_lancteService_AvailabilityChanged;
                lan_cte_service.BcmDeviceListChanged -= _handle_lancteService_BcmDeviceListChanged;
            }

            // Cancels any pending timeout, so the selection cannot start after teardown.
            MultiTimer.Instance.UnScheduleObject(_promptForExtensionTimeoutable);
        }

    }
}
