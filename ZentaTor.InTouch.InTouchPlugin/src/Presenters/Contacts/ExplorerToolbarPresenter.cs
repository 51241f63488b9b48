/*
 * Drives the telephony part of an Outlook explorer's toolbar from the current call-control device,
 * on top of the contact toolbar handled by the base class. The constructor subscribes to
 * device-list changes from the LANCTE facility and to configuration changes. It then runs one
 * contact refresh, one telephony refresh, and a replay of every configuration section. Whenever
 * the device list, the device's presence or the LANCTE options change,
 * UpdateTelephonyToolbarSection relabels the forward-to-voicemail, forward-to menu, do-not-disturb
 * and clear-forward controls. That method also rebuilds the actions behind them in a private
 * button map, which HandleButtonClick consults after the base map. Dispose detaches every
 * subscription and releases the explorer COM object.
 */
using System;
using System.Collections.Generic;
using Outlook = Microsoft.Office.Interop.Outlook;

using ZentaTor.BriraTia.LANCTE.Service;
using ZentaTor.BriraTia.LANCTE.Telephony;

using ZentaTor.Localization;

using ZentaTor.BriraTia.Host;
using ZentaTor.BriraTia.LogUtils;
using ZentaTor.BriraTia.Model;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Model.Facilities;
using ZentaTor.BriraTia.Model.Services;

using ZentaTor.BriraTia.Conf;
using ZentaTor.BriraTia.UI.Controls.ImageMaps;
using ZentaTor.BriraTia.UI.Presenters.Contacts;
using ZentaTor.BriraTia.UI.Presenters.Contacts.Actions;

using Office = Microsoft.Office.Core;

using ZentaTor.InTouch.InTouchPlugin.Adapters;
using ZentaTor.InTouch.InTouchPlugin.Adapters.InTouchAdapters;


namespace ZentaTor.InTouch.InTouchPlugin.Presenters.Contacts
{
    /// <summary>
    /// Keeps its own button-to-action map next to the base class's private one, so telephony
    /// buttons and contact menu items are dispatched independently.
    /// </summary>
    public class ExplorerToolbarPresenter : ToolbarPresenterBase, IDisposable
    {
        /// <summary>
        /// Device whose presence state drives the telephony controls, or null when no open device
        /// is known, which disables them. Its Presence.Changed event is subscribed only while the
        /// device is held here.
        /// </summary>
        private BcmDevice _controlledBcmDevice;

        /// <summary>
        /// The same adapter object passed to the base constructor, viewed through the extension
        /// interface that exposes the telephony buttons.
        /// </summary>
        private IInTouchToolbarExtension _toolbarExtension;

        private LANCTETelephonyFacility _lancteFacility;

        /// <summary>
        /// Holds the voicemail, do-not-disturb and clear-forward buttons plus the forward-to menu
        /// items; entries are replaced in place on every telephony refresh.
        /// </summary>
        private Dictionary<OutlookToolbarButtonAdapter, ActionBase> _actionMap = new Dictionary<OutlookToolbarButtonAdapter, ActionBase>();
        /// <summary>
        /// Forward target number mapped to its label; the menu text is built as "label (number)",
        /// so key "200" with value "Desk" shows "Desk (200)".
        /// </summary>
        private Dictionary<string, string> _forwardTargets = new Dictionary<string, string>();
        /// <summary>
        /// Copied from the LANCTE configuration section; while it is empty the forward-to-voicemail
        /// button is disabled.
        /// </summary>
        private string _voicemail_number = string.Empty;

        #region Addin Object Cleanup

        private Outlook.Explorer _explorer;
        private Outlook2003ContextPopup _outlook2003ContextPopup;

        /// <summary>
        /// Reads _explorer, so it works only between the constructor storing it and Dispose
        /// clearing it.
        /// </summary>
        protected override Office.CommandBars OnGetCommandBars()
        {
            return _explorer.CommandBars;
        }

        public ExplorerToolbarPresenter(IPhoneStarHost model,  InTouchExplorerToolbarAdapter explorer_toolbar_adapter, Outlook.Explorer explorer)
            : base(model, explorer_toolbar_adapter)
        {

            // The next line dereferences the result, so the host must register this facility for
            // construction to succeed.
            _lancteFacility = model.GetFacilityByClrType(typeof(LANCTETelephonyFacility)) as LANCTETelephonyFacility;

            _lancteFacility.BcmDeviceListChanged += _handleBcmDeviceListChanged;

            // Stored before the refresh calls below, since both reach OnGetCommandBars, which
            // reads this field.
            _explorer = explorer;

            _toolbarExtension = explorer_toolbar_adapter;

            DoContactChanged();

            // No device is held yet, so this first pass sets the captions and disables the
            // telephony controls; they are enabled once BcmDeviceListChanged reports an open
            // device.
            _handleBcmDevicePresenceChanged(_lancteFacility, null);

            // Subscribing first and then replaying every current section loads the forward targets
            // and voicemail number without waiting for a change event; each LANCTE section
            // replayed triggers another telephony refresh.
            PhoneStarConfiguration.Instance.Changed += this._handleOptionsChanged;

            foreach (ConfigSectionBase section in PhoneStarConfiguration.Instance.Sections)
            {
                _handleOptionsChanged(section);
            }
        }

        /// <summary>
        /// Moves the presence subscription to the reported device and refreshes the telephony
        /// controls.
        /// </summary>
        private void _handleBcmDeviceListChanged(object sender, BcmDeviceEventArgs e)
        {
            try
            {
                BcmDevice bcm_device = null;

                // A closed device is treated as no device, so the old subscription is dropped and
                // the controls get disabled.
                if (!e.BcmDevice.IsClosed)
                {
                    bcm_device = e.BcmDevice;
                }

                // The subscription is switched only when the device really changes, so the handler
                // is never attached twice to the same device.
                if (bcm_device != _controlledBcmDevice)
                {
                    if (_controlledBcmDevice != null)
                    {
                        _controlledBcmDevice.Presence.Changed -= this._handleBcmDevicePresenceChanged;
                    }

                    _controlledBcmDevice = bcm_device;

                    if (_controlledBcmDevice != null)
                    {
                        _controlledBcmDevice.Presence.Changed += new EventHandler(this._handleBcmDevicePresenceChanged);
                    }
                }

                // Runs even when the device is unchanged, so the controls reflect the state of
                // whatever device was reported.
                _handleBcmDevicePresenceChanged(this, EventArgs.Empty);
            }
            catch (Exception exception)
            {
                // Exceptions are logged as errors and not rethrown into the facility that raised
                // the event.
                ApplicationLog<InTouchAddinLogCategories>.WriteEntry("Unhandled exception during toolbar update by" +
                    " controlled BCM Device presence state change: " + exception,
                    ZentaTor.BriraTia.LogUtils.LogDetailLevel.Standard,
                    InTouchAddinLogCategories.UiPresenters,
                    0,
                    System.Diagnostics.EventLogEntryType.Error);
            }
        }

        private void _handleBcmDevicePresenceChanged(object sender, EventArgs e)
        {
            UpdateTelephonyToolbarSection();
        }

        /// <summary>
        /// Called from the constructor, presence changes, device-list changes and option changes;
        /// captions are always rewritten, while enablement and actions depend on whether a device
        /// is held.
        /// </summary>
        public void UpdateTelephonyToolbarSection()
        {
            bool can_update = true;
            // If BeforeUpdate throws, the whole refresh is skipped, so AfterUpdate only ever runs
            // after a successful BeforeUpdate.
            try
            {
                _toolbarExtension.BeforeUpdate(OnGetCommandBars());
            }
            catch
            {
                can_update = false;
            }

            if (can_update)
            {
                try
                {
                    ILanguage lang = LanguageManager.Instance.CurrentLanguage;
                    _toolbarExtension.ForwardToVoicemailButton.Text = lang["UI_Explorer_toolbar_Forward_VM_Caption"];
                    _toolbarExtension.ForwardToVoicemailButton.ToolTip = lang["UI_Explorer_toolbar_Forward_VM_Hint"];

                    _toolbarExtension.ForwardToOtherMenu.Text = lang["UI_Explorer_toolbar_Forward_to_Caption"];
                    _toolbarExtension.ForwardToOtherMenu.Hint = lang["UI_Explorer_toolbar_Forward_to_Hint"];

                    _toolbarExtension.DoNotDisturbButton.Text = lang["UI_Explorer_toolbar_Do_Not_Disturb_Caption"];

                    _toolbarExtension.ClearForwardButton.Text = lang["UI_Explorer_toolbar_Clear_Forward_Caption"];
                    _toolbarExtension.ClearForwardButton.ToolTip = lang["UI_Explorer_toolbar_Clear_Forward_Hint"];

                    if (_controlledBcmDevice != null)
                    {
                        LANCTETelephonyFacility lancte_facility = _lancteFacility;


                        // The action below is registered even when no voicemail number exists; the
                        // disabled button keeps it from being clicked.
                        _toolbarExtension.ForwardToVoicemailButton.Enabled = !string.IsNullOrEmpty(_voicemail_number);

                        // Remove-then-add replaces the previous action so a click uses the current
                        // voicemail number.
                        if (_actionMap.ContainsKey(_toolbarExtension.ForwardToVoicemailButton))
                        {
                            _actionMap.Remove(_toolbarExtension.ForwardToVoicemailButton);
                        }

                        _actionMap.Add(_toolbarExtension.ForwardToVoicemailButton, new SetCallForwardAction(new ModelActionPair(lancte_facility, null), _voicemail_number, _toolbarExtension.ClearForwardButton.ToolTip));




                        List<ActionBase> action_list = new List<ActionBase>();

                        ActionBase action;

                        // One action per target in dictionary order, stopping once the list holds
                        // 49; with 60 targets only the first 49 enumerated appear, and the
                        // forward-to-other entry makes 50 menu items.
                        foreach (KeyValuePair<string, string> entry in _forwardTargets)
                        {
                            action = new SetCallForwardAction(new ModelActionPair(lancte_facility, new PhoneNumberContactEntry(null, entry.Key)),
                                entry.Key, string.Format("{0} ({1})", entry.Value, entry.Key));

                            action_list.Add(action);
                            if (action_list.Count == 7 * 7)
                            {
                                break;
                            }
                        }
                        // The forward-to-other action is always appended last, after the capped
                        // target list.
                        action = new SetCallForwardOtherAction(new ModelActionPair(lancte_facility, null));

                        action_list.Add(action);
                        

                        // The menu items are recreated for the action count and paired with
                        // actions by position, so item i runs action_list[i].
                        OutlookToolbarButtonAdapter[] toolbar_items = _prepareMenu(_toolbarExtension.ForwardToOtherMenu, action_list.Count);
                        {
                            int index = 0;
                            foreach (OutlookToolbarButtonAdapter adapter in toolbar_items)
                            {
                                action = action_list[index];
                                adapter.Text = action.LocalizedDescription;

                                // Adapters can already be keys from an earlier refresh, so
                                // existing entries are overwritten instead of added.
                                if (_actionMap.ContainsKey(adapter))
                                {
                                    _actionMap[adapter] = action;
                                }
                                else
                                {
                                    _actionMap.Add(adapter, action);
                                }

                                index++;
                            }

                            _toolbarExtension.DoNotDisturbButton.Enabled = true;

                            // Tooltip and pressed state mirror the device's current do-not-disturb
                            // flag.
                            if (_controlledBcmDevice.Presence.DoNotDisturb)
                            {
                                _toolbarExtension.DoNotDisturbButton.ToolTip = lang["UI_Explorer_toolbar_Do_Not_Disturb_clear_Hint"];
                                _toolbarExtension.DoNotDisturbButton.Down = true;
                            }
                            else
                            {
                                _toolbarExtension.DoNotDisturbButton.ToolTip = lang["UI_Explorer_toolbar_Do_Not_Disturb_set_Hint"];
                                _toolbarExtension.DoNotDisturbButton.Down = false;
                            }


                            // Rebuilt on every refresh with the inverse of the current flag, so a
                            // click toggles: with do-not-disturb on, the stored action sets it
                            // off.
                            if (!_actionMap.ContainsKey(_toolbarExtension.DoNotDisturbButton))
                            {
                                _actionMap.Add(_toolbarExtension.DoNotDisturbButton, new SetDNDAction(new ModelActionPair(lancte_facility, null),
                                    !_controlledBcmDevice.Presence.DoNotDisturb, _toolbarExtension.DoNotDisturbButton.ToolTip));
                            }
                            else
                            {
                                _actionMap[_toolbarExtension.DoNotDisturbButton] = new SetDNDAction(new ModelActionPair(lancte_facility, null),
                                    !_controlledBcmDevice.Presence.DoNotDisturb, _toolbarExtension.DoNotDisturbButton.ToolTip);
                            }


                            _toolbarExtension.ClearForwardButton.Enabled = true;

                            // Unlike the other buttons, this action is created once and kept
                            // across refreshes.
                            if (!_actionMap.ContainsKey(_toolbarExtension.ClearForwardButton))
                            {
                                _actionMap.Add(_toolbarExtension.ClearForwardButton, new SetCallForwardAction(new ModelActionPair(lancte_facility, null), "",
                                    _toolbarExtension.ClearForwardButton.ToolTip));
                            }
                        }
                    }
                    else
                    {
                        // Without a device the four controls are disabled; the map keeps its
                        // earlier entries.
                        _toolbarExtension.ForwardToVoicemailButton.Enabled = false;

                        _toolbarExtension.DoNotDisturbButton.Enabled = false;

                        _toolbarExtension.ClearForwardButton.Enabled = false;

                        _toolbarExtension.ForwardToOtherMenu.Enabled = false;
                    }
                }
                finally
                {
                    // Runs even if relabeling throws, closing the BeforeUpdate that succeeded
                    // above.
                    _toolbarExtension.AfterUpdate();
                }
            }
        }

        /// <summary>
        /// Only the LANCTE section matters here; any other section passed in is ignored.
        /// </summary>
        private void _handleOptionsChanged(ConfigSectionBase section)
        {
            LANCTESection lanctesection = section as LANCTESection;

            if (lanctesection != null)
            {
                // Clearing before refilling drops targets removed from the configuration; a key
                // repeated in the section would make Add throw.
                this._forwardTargets.Clear();
                
                foreach (KeyValuePair<string, string> pair in lanctesection.ForwardTargets)
                {
                    this._forwardTargets.Add(pair.Key, pair.Value);
                }

                this._voicemail_number = lanctesection.VoicemailNumber;
                
                // Refreshes at once so new targets and the voicemail number show without waiting
                // for a device event.
                this.UpdateTelephonyToolbarSection();
            }
        }
        #endregion

        /// <summary>
        /// The base map (contact menu actions) is checked first, then this class's telephony map.
        /// </summary>
        public override void HandleButtonClick(OutlookToolbarButtonAdapter button)
        {
            base.HandleButtonClick(button);
            if (_actionMap.ContainsKey(button))
            {
                _actionMap[button].Invoke();
            }
        }

        /// <summary>
        /// The popup is created only on the first call; while it exists, later calls are ignored
        /// along with their delegate.
        /// </summary>
        public void SubscribeContextMenu(ItemContextMenu2007Delegate ADelegate)
        {
            if (_outlook2003ContextPopup == null)
            {
                _outlook2003ContextPopup = new Outlook2003ContextPopup(this.OnGetCommandBars());

                _outlook2003ContextPopup.ContextMenuDisplay += ADelegate;
            }
        }

        /// <summary>
        /// Disposing the popup and clearing the field lets a later SubscribeContextMenu create a
        /// fresh popup with its own delegate.
        /// </summary>
        public void UnsubscribeContextMenu(ItemContextMenu2007Delegate ADelegate)
        {
            if (_outlook2003ContextPopup != null)
            {
                _outlook2003ContextPopup.ContextMenuDisplay -= ADelegate;

                _outlook2003ContextPopup.Dispose();

                _outlook2003ContextPopup = null;
            }

        }


        /// <summary>
        /// Detaches from the language manager, host, contact, configuration, facility and device,
        /// then releases the explorer.
        /// </summary>
        public void Dispose()
        {
            UnhookBaseHandlers();
            PhoneStarConfiguration.Instance.Changed -= this._handleOptionsChanged;

            if (_lancteFacility != null)
            {
                _lancteFacility.BcmDeviceListChanged -= _handleBcmDeviceListChanged;
            }

            if (_controlledBcmDevice != null)
            {
                _controlledBcmDevice.Presence.Changed -= this._handleBcmDevicePresenceChanged;
                _controlledBcmDevice = null;
            }

            if (_explorer != null)
            {
                // ReleaseComObject is called only for a real COM object, which lowers the
                // reference count held by this presenter.
                if (System.Runtime.InteropServices.Marshal.IsComObject(this._explorer)) System.Runtime.InteropServices.Marshal.ReleaseComObject(this._explorer);

                _explorer = null;
            }
        }


    }
}
