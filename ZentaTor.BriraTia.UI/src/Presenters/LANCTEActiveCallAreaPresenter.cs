/*
 * Maintains one call panel per active telephony call inside a stacking area. The constructor picks
 * the first LANCTETelephonyFacility among the host's telephony facilities and subscribes to its
 * call list notifications. Each notification for a call not in ClosedState builds a CallView with
 * its CallViewPresenter, files the presenter under the call's workflow instance id and adds the
 * view to the area. A presenter's Closed event undoes that registration, and UnInitialize detaches
 * every subscription and empties the dictionary.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ZentaTor.BriraTia.Host;
using ZentaTor.BriraTia.LANCTE.Telephony;
using ZentaTor.BriraTia.LANCTE.Telephony.Events;
using ZentaTor.BriraTia.LogUtils;

using ZentaTor.BriraTia.Model.Facilities;
using ZentaTor.BriraTia.UI.Controls;
using ZentaTor.BriraTia.UI.Controls.Calls;

namespace ZentaTor.BriraTia.UI.Presenters
{
    public class LANCTEActiveCallAreaPresenter
    {
        /// <summary>
        /// Number of call panels the area may grow to show before its height stops increasing;
        /// multiplied by the newest view's height to form the cap.
        /// </summary>
        private const int cMaximumVisibleCalls = 2;

        private IPhoneStarHost _model;
        /// <summary>
        /// Keyed by the call's workflow instance id; Dictionary.Add throws if a notification
        /// arrives for an id that is already present.
        /// </summary>
        private Dictionary<IComparable, CallViewPresenter> _callViewPresenterList = new Dictionary<IComparable, CallViewPresenter>();
        private LANCTETelephonyFacility _LANCTETelephonyFacility;
        private AutosizingStackView _activeCallArea;

        private void _callViewPresenterClosed(object sender, EventArgs e)
        {
            CallViewPresenter _presenter = sender as CallViewPresenter;

            // Handlers are detached so the presenter no longer calls back into this object once
            // its panel is gone.
            _presenter.Closed -= _callViewPresenterClosed;
            _presenter.RefreshMenuContent -= _updateMenus;

            // Uses the same key that the presenter was filed under when it was added; Remove on a
            // missing key just returns false.
            _callViewPresenterList.Remove(_presenter.Call.WorkflowInstance.InstanceId);
            _activeCallArea.Controls.Remove(_presenter.View);
        }

        private void _updateMenus(object sender, EventArgs e)
        {
            List<CallViewPresenter> _holding = new List<CallViewPresenter>();
            foreach (CallViewPresenter _cpr in _callViewPresenterList.Values)
            {
                if (_cpr.Call.State != LANCTECallState.TerminatedCallState)
                {
                    _holding.Add(_cpr);
                }
            }
        }

        private void _callListUpdated(object sender, LANCTECallEventArgs e)
        {
            // Calls already completed get no panel; a new call is listed in its initial state.
            if (e.Call.State != LANCTECallState.ClosedState)
            {
                CallView _view = new CallView();
                CallViewPresenter _cpr = new CallViewPresenter(e.Call, _view, _model);

                _cpr.Closed += _callViewPresenterClosed;
                _cpr.RefreshMenuContent += _updateMenus;

                _callViewPresenterList.Add(e.Call.WorkflowInstance.InstanceId, _cpr);
                if (_activeCallArea.Parent != null)
                {
                    // A width of 0 leaves the width unlimited, while the height is capped at the
                    // smaller of the parent's client height and two view heights; for example, 80
                    // px views in a 300 px parent give 160.
                    _activeCallArea.MaximumSize = new Size(0, Math.Min(_activeCallArea.Parent.ClientSize.Height, _view.Height * cMaximumVisibleCalls));
                }

                _activeCallArea.Controls.Add(_view);
            }
        }

        public void UnInitialize()
        {
            _LANCTETelephonyFacility.CallListChanged -= this._callListUpdated;
            foreach (CallViewPresenter _cpr in _callViewPresenterList.Values)
            {
                _cpr.Closed -= _callViewPresenterClosed;
                _cpr.RefreshMenuContent -= _updateMenus;
            }
            _callViewPresenterList.Clear();
        }

        public LANCTEActiveCallAreaPresenter(IPhoneStarHost AModel, AutosizingStackView AActiveCallArea)
        {
            _model = AModel;

            _activeCallArea = AActiveCallArea;

            foreach (IFacility _facility in _model.Facilities(FacilityType.Telephony))
            {
                if (_facility is LANCTETelephonyFacility)
                {
                     // Only the first matching facility is used; if none matches, no call
                     // notifications are received.
                     _LANCTETelephonyFacility = (LANCTETelephonyFacility)_facility;
                    _LANCTETelephonyFacility.CallListChanged += this._callListUpdated;
                    break;
                }
            }
            
        }
    }
}
